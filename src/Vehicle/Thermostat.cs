using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Lets the coolant through the radiator once it is warm: it opens when the coolant reaches
    /// openTemperature and closes again when it falls hysteresis degrees below that. A worn out
    /// thermostat stays open.
    /// </summary>
    public class Thermostat : VComp
    {
        public float openTemperature = 85f;
        public float hysteresis = 5f;

        private Water water;
        private bool open;

        public bool SwitchedOn
        {
            get { return !IsGood() || water == null || open; }
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                water = (Water)car.Get("Water", "Root");
            }
        }

        private void FixedUpdate()
        {
            if (!inited || water == null)
            {
                return;
            }
            if (water.temperature >= openTemperature)
            {
                open = true;
            }
            else if (water.temperature < openTemperature - hysteresis)
            {
                open = false;
            }
        }
    }
}
