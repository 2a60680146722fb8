namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// What a parking place is for; saved by name.
    /// </summary>
    public enum PlaceType
    {
        Parking,
        Lift
    }
}
