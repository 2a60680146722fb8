namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Normal shows the generated paint textures; Paintshop previews the flat colour.
    /// </summary>
    public enum PaintModes
    {
        Normal,
        Paintshop
    }
}
