namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm
{
    /// <summary>
    /// The shape of a driver's hand.
    /// </summary>
    public enum DriverHandStates
    {
        Open,
        Grab,
        Palm
    }
}
