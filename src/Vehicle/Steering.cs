using UnityEngine;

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

        /// <summary>
        /// The largest angle in degrees the front wheels turn.
        /// </summary>
        public float maxAngle = 35f;

        /// <summary>
        /// The steer from -1 (full left) to 1 (full right): it turns the car's front wheels by
        /// that share of maxAngle.
        /// </summary>
        public float SteerAngle
        {
            get { return car != null && maxAngle > 0f ? car.SteerAngle / maxAngle : 0f; }
            set
            {
                if (car != null)
                {
                    car.SteerAngle = Mathf.Clamp(value, -1f, 1f) * maxAngle;
                }
            }
        }
    }
}
