namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// How the driver holds the wheel: not at all when the car has none, with both hands, or
    /// with the palm of one hand while the wheel is turned far.
    /// </summary>
    public enum SteeringModes
    {
        MissingWheel,
        TwoHanded,
        PalmSteering
    }
}
