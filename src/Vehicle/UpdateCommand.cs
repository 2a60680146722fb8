namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// What a car event is about: a command for its parts, or a change of gear.
    /// </summary>
    public enum UpdateCommand
    {
        InternalCommand,
        GEAR
    }
}
