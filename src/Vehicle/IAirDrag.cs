namespace JALVIVIK.Vehicle
{
    public interface IAirDrag
    {
        float Drag { get; }
    }
}
