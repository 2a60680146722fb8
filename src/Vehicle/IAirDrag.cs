/*
 * An empty marker interface; implementing it adds no members.
 */
namespace JALVIVIK.Vehicle
{
    public interface IAirDrag
    {
    }
}
