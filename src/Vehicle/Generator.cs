using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The generator, driven by the engine: it gives up to MaxAmper from ratedRPM on, and what it
    /// gives beyond the car's electric load charges the battery; below the load the battery pays
    /// the rest.
    /// </summary>
    public class Generator : VComp
    {
        public float MaxAmper = 60f;
        public float ratedRPM = 3000f;

        private List<VComp> loads = new List<VComp>();

        /// <summary>
        /// Amperes left for the battery: the output at the engine's RPM less what the switched-on
        /// electric parts draw; negative when they draw more.
        /// </summary>
        public float ChargeRate
        {
            get
            {
                if (!inited)
                {
                    return 0f;
                }
                float output = MaxAmper * modifier * Mathf.Clamp01(car.RPM / ratedRPM);
                return output - Load();
            }
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                loads = car.GetComponentsByType("Electric");
            }
        }

        /// <summary>
        /// What the electric parts draw, counted as the battery counts it: the starter by its
        /// consumption, the others by their required amperes while they consume.
        /// </summary>
        private float Load()
        {
            float load = 0f;
            foreach (VComp item in loads)
            {
                if (item == null || item.consumption <= 0f)
                {
                    continue;
                }
                load += item.Id == VComponent.Starter ? item.consumption : item.requiredAmper;
            }
            return load;
        }
    }
}
