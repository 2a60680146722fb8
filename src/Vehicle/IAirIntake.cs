/*
 * Implementing types expose one read-only float value, CFM.
 */
namespace JALVIVIK.Vehicle
{
    public interface IAirIntake
    {
        float CFM { get; }
    }
}
