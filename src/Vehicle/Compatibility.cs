namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Whether a part fits with another, and if not, why.
    /// </summary>
    public enum Compatibility
    {
        Compatible,
        Incompatible,
        Distribution,
        Midpipe
    }
}
