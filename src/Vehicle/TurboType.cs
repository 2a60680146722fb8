namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// How the turbos of an exhaust manifold share the exhaust: one turbo, two side by side, or a
    /// second stage that opens above a boost limit.
    /// </summary>
    public enum TurboType
    {
        SINGLE,
        TWIN,
        STAGED
    }
}
