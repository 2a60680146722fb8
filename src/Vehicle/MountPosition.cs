namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Where on the body a part sits, for parts that move to a body target there.
    /// </summary>
    public enum MountPosition
    {
        None,
        Hood,
        Roof
    }
}
