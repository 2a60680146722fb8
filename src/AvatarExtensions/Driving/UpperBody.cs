namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// The driver's upper body: the height above the seat the head must stay under, and the reach
    /// of the arms.
    /// </summary>
    public class UpperBody
    {
        public float ConfinedSpace = float.MaxValue;
        public float ArmLength = 0.65f;
    }
}
