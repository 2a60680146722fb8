using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The engine. The car runs its state and RPM from the controls; the engine heats with RPM and
    /// throttle, more with poor oil, and gives its heat to the air and, through the coolant, to
    /// the radiator: how much depends on the coolant level, the pump, the thermostat, the fan,
    /// the radiator's condition and the car's speed.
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
        public float exhaustTemperature = VFactory.envAirTemperature;
        public float maxOilAmount = 5f;
        [SerializeField] private float maxRPM = 6000f;
        public float idleRPM = 800f;
        /// <summary>
        /// Torque in Nm at full throttle with all its air.
        /// </summary>
        public float maxTorque = 160f;
        /// <summary>
        /// Swept volume in litres; the engine draws it in every second turn.
        /// </summary>
        public float displacement = 2f;
        /// <summary>
        /// Litres of fuel a second at full throttle and maximum RPM.
        /// </summary>
        public float fuelConsumption = 0.004f;
        /// <summary>
        /// Degrees a second the engine heats at full throttle and maximum RPM.
        /// </summary>
        public float heatPower = 2f;
        /// <summary>
        /// Share of the heat above the air temperature the coolant carries away each second with
        /// a full, good cooling system at maximum RPM and no fan.
        /// </summary>
        public float coolingRate = 0.012f;
        /// <summary>
        /// Share of the heat above the air temperature the engine block loses to the air each
        /// second.
        /// </summary>
        public float airCoolingRate = 0.003f;

        private Oil oil;
        private Water water;
        private Radiator radiator;
        private WaterPump pump;
        private Thermostat thermostat;
        private Fan fan;

        public float MaxRPM
        {
            get { return maxRPM; }
        }

        /// <summary>
        /// The revs a start is best made at, midway between idle and the top.
        /// </summary>
        public float BestRPM
        {
            get { return (idleRPM + maxRPM) / 2f; }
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

        /// <summary>
        /// Air in cubic feet a minute the engine asks for at rpm.
        /// </summary>
        public float RequiredFlow(float rpm)
        {
            return displacement * 0.0353147f * rpm * 0.5f;
        }

        /// <summary>
        /// Torque at the crank at that throttle when it gets airRatio of the air it asks for; poor
        /// oil and wear take from it.
        /// </summary>
        public float Torque(float throttle, float airRatio)
        {
            if (state != MotorState.Idle)
            {
                return 0f;
            }
            float oilPower = oil != null ? oil.Power : 0f;
            return maxTorque * throttle * Mathf.Clamp(airRatio, 0f, 2f) * (0.5f + 0.5f * oilPower) * modifier;
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                oil = (Oil)car.Get("Oil", "Root");
                water = (Water)car.Get("Water", "Root");
                radiator = (Radiator)car.Get("Radiator", "Root");
                pump = (WaterPump)car.Get("WaterPump", "Root");
                thermostat = (Thermostat)car.Get("Thermostat", "Root");
                fan = (Fan)car.Get("Fan", "Root");
            }
        }

        /// <summary>
        /// One step of dt seconds of heating and cooling at the car's RPM and throttle.
        /// </summary>
        public void UpdateTemperature(float throttle, float dt)
        {
            float env = VFactory.envAirTemperature;
            float rpmRatio = Mathf.Clamp01(RPM / maxRPM);
            float heat = 0f;
            float exhaustTarget = env;
            if (state == MotorState.Idle)
            {
                float oilPower = oil != null && oil.Amount > 0f ? oil.Power : 0f;
                heat = heatPower * (0.25f + 0.75f * rpmRatio) * (0.4f + 0.6f * throttle) * (2f - oilPower);
                exhaustTarget = 200f + 600f * rpmRatio * (0.5f + 0.5f * throttle);
            }
            exhaustTemperature = Mathf.Lerp(exhaustTemperature, exhaustTarget, dt);
            float cooling = airCoolingRate + CoolantRate(rpmRatio);
            temperature += (heat - cooling * (temperature - env)) * dt;
            if (temperature < env)
            {
                temperature = env;
            }
        }

        /// <summary>
        /// Share of the heat above air temperature the coolant takes away each second.
        /// </summary>
        private float CoolantRate(float rpmRatio)
        {
            if (water == null || radiator == null || water.maxAmount <= 0f || water.Amount <= 0f)
            {
                return 0f;
            }
            float rate = coolingRate * Mathf.Clamp01(water.Amount / water.maxAmount) * radiator.modifier;
            // The pump turns with the engine; without one the coolant only creeps round.
            rate *= (pump != null ? pump.PumpingEffect : 0.2f) * (0.3f + 0.7f * rpmRatio);
            // A closed thermostat keeps the coolant off the radiator.
            if (thermostat != null && !thermostat.SwitchedOn)
            {
                rate *= 0.1f;
            }
            rate *= fan != null ? fan.coolingFactor : 1f;
            rate *= 1f + Mathf.Clamp01(Mathf.Abs(car.speed) / 100f);
            return rate;
        }
    }
}
