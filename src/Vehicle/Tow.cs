namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A tow rig; it takes cargo space and mass capacity from the bed it is fitted on.
    /// </summary>
    public class Tow : VComp
    {
        public float requiredSpace;
    }
}
