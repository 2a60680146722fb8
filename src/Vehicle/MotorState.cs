namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Whether the engine is off, being started or running.
    /// </summary>
    public enum MotorState
    {
        Stop,
        Start,
        Idle
    }
}
