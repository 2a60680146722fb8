namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The graphics quality levels, in the order of QualitySettings' levels, lowest first.
    /// </summary>
    public enum QualityType
    {
        FASTEST,
        FAST,
        SIMPLE,
        GOOD,
        BEAUTIFUL,
        FANTASTIC
    }
}
