using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The engine.
    /// </summary>
    public class Motor : VComp
    {
        public enum Distributions
        {
            L4,
            L6,
            V6,
            V8,
            Flat6
        }

        public Distributions distribution;
        public MotorState state = MotorState.Stop;
        public float temperature = VFactory.envAirTemperature;
        public float maxOilAmount = 5f;
        [SerializeField] private float maxRPM = 6000f;

        public float MaxRPM
        {
            get { return maxRPM; }
        }

        /// <summary>
        /// The engine turns with the car's RPM.
        /// </summary>
        public float RPM
        {
            get { return car != null ? car.RPM : 0f; }
        }

        /// <summary>
        /// How worn the engine is, 0 new to 1 worn out.
        /// </summary>
        public float Wear
        {
            get { return 1f - modifier; }
        }
    }
}
