namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// What the player is doing to a car in the garage.
    /// </summary>
    public enum CarEditMode
    {
        NONE
    }
}
