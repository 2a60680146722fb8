namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Named mounts a part is looked up by.
    /// </summary>
    public enum VMountPoint
    {
        None,
        FrameMount
    }
}
