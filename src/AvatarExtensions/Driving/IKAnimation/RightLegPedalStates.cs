namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
    /// <summary>
    /// Where the driver's right foot is: on the brake, on the throttle, or on both at once.
    /// </summary>
    public enum RightLegPedalStates
    {
        Brake,
        Throttle,
        HeelAndToe
    }
}
