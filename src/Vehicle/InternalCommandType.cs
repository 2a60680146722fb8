namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Commands a car sends to its parts; sent as numbers, so AiModeChanged stays 10.
    /// </summary>
    public enum InternalCommandType
    {
        Paint = 0,
        Clean = 1,
        UpdateMaterials = 2,
        AiModeChanged = 10
    }
}
