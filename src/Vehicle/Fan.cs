namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The radiator fan; it multiplies how fast the radiator cools.
    /// </summary>
    public class Fan : VComp
    {
        public float coolingFactor = 1.5f;
    }
}
