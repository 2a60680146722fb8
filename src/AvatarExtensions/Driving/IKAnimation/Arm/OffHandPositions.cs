namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm
{
    /// <summary>
    /// Where the hand that does not steer is: on the wheel, the shifter, the handbrake, the horn,
    /// resting on the leg, or nowhere.
    /// </summary>
    public enum OffHandPositions
    {
        Steer,
        Shift,
        Brake,
        Horn,
        Rest,
        None
    }
}
