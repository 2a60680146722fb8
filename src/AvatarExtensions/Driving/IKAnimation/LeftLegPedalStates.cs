namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
    /// <summary>
    /// Where the driver's left foot is: resting beside the pedals or on the clutch.
    /// </summary>
    public enum LeftLegPedalStates
    {
        Rest,
        Clutch
    }
}
