namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A cover over the bed; cargo under it is not shown.
    /// </summary>
    public class Cover : VComp
    {
    }
}
