namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// What the player is doing to a car in the garage.
    /// </summary>
    public enum CarEditMode
    {
        NONE,
        /// <summary>
        /// Up on the garage's lift, where its parts are taken off and fitted.
        /// </summary>
        LIFT
    }
}
