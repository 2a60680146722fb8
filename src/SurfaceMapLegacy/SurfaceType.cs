namespace JALVIVIK.SurfaceMapLegacy
{
    /// <summary>
    /// The ground a car drives on.
    /// </summary>
    public enum SurfaceType
    {
        TARMAC,
        RACETARMAC,
        GRAVEL,
        DIRT,
        SAND,
        SALTLAKE,
        GRASS
    }
}
