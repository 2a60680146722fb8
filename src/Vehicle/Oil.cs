/*
 * Simulates engine oil whose amount sets the part's mass. On each physics step, and only while the
 * motor state is Idle, it blends its temperature toward the motor's and derives pressure, quality
 * and power from amount, temperature, viscosity and the inherited modifier. It also consumes oil
 * and wears the modifier according to the filter's condition. Init must find a Motor, or the part
 * stays uninitialised. Without an OilFilter the oil is drained on the next step. The amount is
 * saved and loaded under "amount".
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Oil : VComp
    {
        public const float MIN_TEMP = 40;
        public const float MAX_TEMP = 300;

        public enum OilType { Normal, Sport, Racing };
        public OilType type;

        public float temperature = 40;
        float power = 1.0f;
        public float viscosity = 0.0015f;
        [SerializeField] float amount = 5;
        float quality = 1;
        float pressure = 1;

        public AnimationCurve qualityCurve;
        public AnimationCurve pressureCurve;

        float massFactor = 1f;

        float viscosityFactor = 1;

        OilFilter filter;
        Water water;
        Motor motor;

        VTimer amountTimer;
        VTimer wearTimer;

        //------------------------------------------------------------------------

        public float Power
        {
            get { return power; }
            set { power = value; }
        }

        //------------------------------------------------------------------------
        public float Amount
        {
            get { return amount; }
            set
            {
                // Refilling from empty resets the modifier to 1, and draining to zero sets it to
                // 0. Any other change leaves the modifier alone.
                if (amount == 0 && value > 0)
                    modifier = 1;
                else if (value == 0)
                    modifier = 0;

                if (float.IsNaN(amount)) amount = MaxAmount;
                // The value is clamped to 0..MaxAmount, and mass then follows as amount ×
                // massFactor.
                amount = Mathf.Clamp(value, 0, MaxAmount);
                mass = amount * massFactor;
            }
        }

        //------------------------------------------------------------------------
        public float Quality
        {
            get { return quality; }
        }

        //------------------------------------------------------------------------
        public float Pressure
        {
            get { return pressure; }
        }

        //------------------------------------------------------------------------
        public float MaxAmount
        {
            get
            {
                // Without a motor the capacity falls back to 5.
                if (motor != null) return motor.maxOilAmount;
                return 5;
            }
        }

        // ----------------------------------------------------------------------
        void Awake()
        {
        }

        // ----------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            if (!inited) return;

            filter = (OilFilter)car.Get("OilFilter", "Root");
            motor = (Motor)car.Get("Motor", "Root");
            mass = amount * massFactor;
            temperature = Mathf.Clamp(temperature, MIN_TEMP, MAX_TEMP);
            float referenceViscosity = 0.0005f;
            // Computed as 1 − (viscosity − 0.0005) × 100, clamped to 0..1. The default 0.0015
            // gives 0.9, and any viscosity at or below 0.0005 gives 1.
            viscosityFactor = Mathf.Clamp01(1-((viscosity - referenceViscosity)*100));

            if (motor == null)
                inited = false;

            amountTimer = new VTimer(100);
            wearTimer = new VTimer(1000);
        }

        // ----------------------------------------------------------------------
        public override void Reset(VProp newProp = null)
        {
            temperature = MIN_TEMP;
            base.Reset(newProp);
        }

        // ----------------------------------------------------------------------
        void FixedUpdate()
        {
            if (!inited || motor.state != MotorState.Idle) return;

            if (!filter && amount > 0)
            {
                amount = 0;
                if (mass != 0)
                {
                    mass = 0;
                    car.SetWeight(true);
                }

                return;
            }

            float targetMass = amount * massFactor;

            // Mass and car weight are refreshed only when mass drifts more than 1 from amount ×
            // massFactor, so small drops in amount do not trigger a refresh.
            if (mass > targetMass + 1 || mass < targetMass - 1)
            {
                mass = targetMass;
                car.SetWeight(true);
            }

            // A weighted average in which the oil counts amount times and the motor counts once.
            // For example, 5 units at 40 with the motor at 100 gives (100 + 200) / 6 = 50.
            temperature = (motor.temperature + temperature * amount) / (amount + 1);

            if (temperature < MIN_TEMP)
                temperature = MIN_TEMP;
            else if (temperature > MAX_TEMP)
                temperature = MAX_TEMP;

            // f is 1 up to 85 degrees and falls above that, for example 0.5 at 170.
            float f = Mathf.Clamp01(85 / temperature);
            pressure = pressureCurve.Evaluate(amount / MaxAmount);
            quality = qualityCurve.Evaluate((modifier + f + viscosityFactor) / 3) * pressure;
            // f counts twice against the modifier, and the result is then scaled by
            // viscosityFactor. For example, f 1, modifier 0.7 and factor 0.9 give 2.7 / 3 × 0.9 =
            // 0.81.
            power = (f * 2 + modifier) / 3;
            power = Mathf.Clamp01(power * viscosityFactor);

            if (amount > 0 && motor.Wear < 0.9f)
            {
                if (amountTimer.Tick())
                {
                    // Consumption grows with temperature and the RPM ratio and shrinks as motor
                    // wear rises. No oil is consumed once wear reaches 0.9.
                    amount -= (1 - motor.Wear) * 0.0001f * temperature * (motor.RPM / motor.MaxRPM);
                    if (amount < 0) amount = 0;
                }
            }

            if (wearTimer.Tick() && modifier > 0.1f && filter)
            {
                // This equals 85 at 85 degrees (85³/7225 = 85) and grows with the cube of
                // temperature.
                float heatFactor = temperature * temperature * temperature / 7225;
                // A fully worn filter (Modifier 0) makes the oil wear fastest; without a filter
                // the oil is drained above, and nothing is left to wear.
                modifier -= motor.RPM * (1 - filter.Modifier) * heatFactor * 0.0000001f;
            }
        }

        // ----------------------------------------------------------------------
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
                Amount = newProp.GetFloat("amount", amount);
            }
            catch
            {
            }
        }

        // ----------------------------------------------------------------------
        public override VProp GetProp()
        {
            VProp prop = base.GetProp();
            prop.SetFloat("amount", amount);
            return prop;
        }

        // ----------------------------------------------------------------------
        public override bool IsGood()
        {
            // The oil counts as good only when the base check passes and it is above 98% of
            // capacity, for example above 4.9 of 5.
            return base.IsGood() && Amount > MaxAmount * 0.98f;
        }
    }
}
