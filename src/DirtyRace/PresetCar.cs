namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The state a made-up car is made in.
    /// </summary>
    public enum PresetCar
    {
        GOOD
    }
}
