/*
 * Simulates the engine coolant's temperature and amount. Init finds the motor, radiator and
 * thermostat, drains the coolant when there is no radiator, and disables the part when there is no
 * motor. On each physics step with coolant present, the temperature moves toward a blend with the
 * motor. At MAX_TEMP coolant boils off. While the thermostat is absent or switched on, the
 * temperature is pulled toward the radiator. mass follows amount, and the amount is saved and
 * loaded through props.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Water : VComp
    {
        /// <summary>
        /// 防冻液温度范围为40～150度。
        /// </summary>
        public const float MIN_TEMP = 40f, MAX_TEMP = 150f;
        public float temperature = MIN_TEMP;

        [SerializeField]
        private float amount;
        /// <summary>
        /// Without a radiator, writes are ignored. Otherwise the value is clamped to the range from
        /// 0 to maxAmount and copied into mass.
        /// </summary>
        public float Amount
        {
            get => amount;
            set
            {
                if (radiator != null)
                {
                    if (float.IsNaN(amount))
                    {
                        amount = maxAmount;
                    }
                    amount = Mathf.Clamp(value, 0, maxAmount);
                    mass = amount;
                }
            }
        }
        public float maxAmount;
        private Motor motor;
        private Radiator radiator;
        private Thermostat thermostat;

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");
                radiator = (Radiator)car.Get("Radiator", "Root");
                thermostat = (Thermostat)car.Get("Thermostat", "Root");
            }
            temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
            if (radiator == null && amount > 0)
            {
                amount = 0;
            }
            mass = amount;
            if (motor == null)
            {
                inited = false;
            }
        }
        public override void Reset(VProp newProp)
        {
            temperature = MIN_TEMP;
            mass = amount;
            base.Reset(newProp);
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                temperature = MIN_TEMP;
                return;
            }

            float deltaTime = Time.fixedDeltaTime;
            // With no coolant, the temperature cools slowly, 0.1 per second, and mass and car
            // weight are cleared once.
            if (amount <= 0)
            {
                amount = 0;
                if (temperature > MIN_TEMP)
                {
                    temperature -= 0.1f * deltaTime;
                    temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
                }
                if (mass != 0f)
                {
                    mass = 0;
                    car.SetWeight(true);
                }
                return;
            }
            // Car weight is recalculated only when mass and amount differ by more than 1.
            if (mass > amount + 1f || mass < amount - 1f)
            {
                mass = amount;
                car.SetWeight(true);
            }

            if (amount > 0f)
            {
                // The current temperature is weighted by amount against the motor temperature's
                // weight of 1. A motor at 100, coolant at 60 and an amount of 3 give (100 + 180) /
                // 4 = 70.
                float motorBlend = (motor.temperature + temperature * amount) / (amount + 1f);
                float factor = 1f;
                temperature = Mathf.Lerp(temperature, motorBlend, deltaTime * factor);
            }
            if (temperature >= MAX_TEMP && amount > 0f)
            {
                // The loss per second is 0.01 / amount, so it grows as coolant runs low. An amount
                // of 0.5 loses 0.02 per second.
                amount -= 0.01f / amount * deltaTime;
                if (amount < 0f)
                {
                    amount = 0;
                }
            }
            if (radiator != null && amount > 0f && (thermostat == null || (thermostat != null && thermostat.SwitchedOn)))
            {
                // The radiator's pull is weighted by fill fraction × rpm fraction. A full system
                // at half of max RPM targets the midpoint, and deltaTime sets the rate.
                float radiatorBlend = Mathf.Lerp(temperature, radiator.temperature, amount / maxAmount * (motor.RPM / motor.MaxRPM));
                temperature = Mathf.Lerp(temperature, radiatorBlend, deltaTime);
            }
            temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
        }
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                // Any exception is swallowed. The current amount is passed as the fallback for a
                // missing key.
                amount = newProp.GetFloat("amount", amount);
            }
            catch { }
        }
        public override VProp GetProp()
        {
            VProp newProp = base.GetProp();
            newProp.SetFloat("amount", amount);
            return newProp;
        }
        public override bool IsGood()
        {
            // The part counts as good only when it is filled exactly to maxAmount.
            return base.IsGood() && amount == maxAmount;
        }
    }
}
