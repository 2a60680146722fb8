/*
 * Declares the car body classes; Sedan is the only one.
 */
namespace JALVIVIK.Vehicle
{
    public enum BodyClass
    {
        Sedan
    }
}
