using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The carburetor: its throttle opens the engine's air intake. It is built for an engine
    /// layout, and lets through at most cfm, less when worn.
    /// </summary>
    public class Carburetor : VComp
    {
        /// <summary>
        /// The share of the throttle that stays open with the pedal up, so the engine idles.
        /// </summary>
        private const float idleOpening = 0.1f;

        public Motor.Distributions distribution;
        public float cfm = 400f;

        /// <summary>
        /// How far the throttle is open for a pedal of 0..1.
        /// </summary>
        private float Opening(float pedal)
        {
            return Mathf.Lerp(idleOpening, 1f, pedal);
        }

        /// <summary>
        /// The air the engine draws through the carburetor when it asks for required cfm with the
        /// pedal at pedal; capped by the carburetor's own worn flow.
        /// </summary>
        public float Flow(float required, float pedal)
        {
            return Mathf.Min(required * Opening(pedal), cfm * modifier);
        }
    }
}
