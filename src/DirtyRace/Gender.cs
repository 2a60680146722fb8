namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The player's gender, saved with the profile as its number.
    /// </summary>
    public enum Gender
    {
        MALE,
        FEMALE
    }
}
