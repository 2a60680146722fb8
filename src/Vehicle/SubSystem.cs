namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The system of the car a part belongs to; the battery and generator serve the Electric ones.
    /// </summary>
    public enum SubSystem
    {
        None,
        Electric,
        Cooling,
        Hull
    }
}
