/*
 * Lists the two body variants a car can have: Normal or Pickup.
 */
namespace JALVIVIK.Vehicle
{
    public enum BodyVariant
    {
        Normal,
        Pickup
    }
}
