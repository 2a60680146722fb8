/*
 * Tracks the water pump's condition. PumpingEffect maps condition through pumpCurve and gives 0
 * until initialised. FixedUpdate wears the pump while motor temperature is above damageTemp.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class WaterPump : VComp
    {
        public AnimationCurve pumpCurve;

        [SerializeField]
        private float damageTemp = 150f;
        private const float heatDamage = 0.01f;
        public float PumpingEffect
        {
            get
            {
                if (inited)
                {
                    return pumpCurve.Evaluate(modifier);
                }
                return 0f;
            }
        }
        private Motor motor;

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");
                if (motor == null)
                {
                    inited = false;
                }
            }
        }
        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            float deltaTime = Time.fixedDeltaTime;
            if (motor.temperature > damageTemp && modifier > maxDamage)
            {
                // Loss per second is temperature / damageTemp × 0.01. A motor at 180 against a
                // damageTemp of 150 removes 0.012 per second.
                modifier -= motor.temperature / damageTemp * heatDamage * deltaTime;
            }
        }
    }
}
