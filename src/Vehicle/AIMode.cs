namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Who drives a car and how: the player, the race AI, or a parked or towed state.
    /// </summary>
    public enum AIMode
    {
        None, Player, Race, Ready, Reset, Stop, Finish, Parking, TowWait, TowPullIn, TowRelease, Towed
    }
}
