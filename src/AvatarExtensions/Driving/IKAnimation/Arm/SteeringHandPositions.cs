namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm
{
    /// <summary>
    /// Where the steering hand is: gripping the wheel, palming it, resting on the leg, or nowhere.
    /// </summary>
    public enum SteeringHandPositions
    {
        Steer,
        Palm,
        Rest,
        None
    }
}
