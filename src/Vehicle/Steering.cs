namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The steering; the player's sensitivity and gamma apply to every car's steering.
    /// </summary>
    public class Steering : VComp
    {
        public static float globalSensitivity = 0.425f;
        public static float globalGamma = 0.5f;
        public static bool directSteering = true;
    }
}
