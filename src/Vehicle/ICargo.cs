/*
 * An empty marker interface; implementing types gain no members.
 */
namespace JALVIVIK.Vehicle
{
    public interface ICargo
    {
    }
}
