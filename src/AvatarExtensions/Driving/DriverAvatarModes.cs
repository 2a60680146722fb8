namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// What the player's avatar is doing: seated at the wheel, or walking about.
    /// </summary>
    public enum DriverAvatarModes
    {
        Driver,
        LOCO
    }
}
