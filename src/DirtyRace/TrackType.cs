namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A loop is driven round for laps; a stage runs from the start line to the last checkpoint.
    /// </summary>
    public enum TrackType
    {
        LOOP,
        STAGE
    }
}
