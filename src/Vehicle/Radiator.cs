/*
 * Radiator that exchanges heat with the car's Water coolant and shows steam when the coolant
 * boils. FixedUpdate pulls the radiator temperature toward the coolant while the thermostat is on
 * or absent, cools it toward ambient faster at speed, and drains coolant once the modifier is at
 * or below maxDamage + 0.1. Update drives the steam particles and sound from how far the coolant
 * temperature exceeds boilingTemperature. Init needs a Water component, or the part stays
 * uninitialised. Without a WaterPump the radiator simply copies the coolant temperature.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Radiator : VComp
    {
        const float coolingTime = 0.3f;

        public ParticleSystem steam;
        public AudioSource steamSFX;
        public float steamSfxOwnVolume = 0.5f;
        public float coolingFactor = 1f;

        [SerializeField] float boilingTemperature = 115f;
        /// <summary>
        /// The span above ambient that tempDif is divided by, so 60 degrees over ambient gives a
        /// tempDif of 1.
        /// </summary>
        float optimalTemperatureOffset = 60f;

        public float temperature = 40;

        Water water;
        WaterPump pump;
        Thermostat thermostat;
        Fan fan;

        VTimer timer;

        //------------------------------------------------------------------------
        //------------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            timer = new VTimer(100);

            if (inited)
            {
                water = (Water)car.Get("Water", "Root");
                pump = (WaterPump)car.Get("WaterPump", "Root");
                thermostat = (Thermostat)car.Get("Thermostat", "Root");
                fan = (Fan)car.Get("Fan", "Root");

                if (water == null)
                    inited = false;
            }

            // Runs even when initialisation failed, so the temperature always starts at the
            // environment air temperature.
            Reset();
        }

        public override void Reset(VProp newProp = null)
        {
            temperature = VFactory.envAirTemperature;
            base.Reset(newProp);
        }

        //------------------------------------------------------------------------
        void Update()
        {
            if (inited && Time.fixedDeltaTime > 0 && water.temperature > boilingTemperature && water.Amount > 0)
            {
                if (!steam.isPlaying) steam.Play();
                if (!steamSFX.isPlaying) steamSFX.Play();

                // n is 0 at the boiling point and 1 at 150. With the default 115, coolant at 132.5
                // gives 0.5, which then scales lifetime, volume, pitch and alpha.
                float n = (water.temperature - boilingTemperature) / (150 - boilingTemperature);
                var m = steam.main;
                m.startLifetime = 3 + 3 * n;
                steamSFX.volume = VComp.sfxVolume * n * 0.7f * steamSfxOwnVolume;
                steamSFX.pitch = 1 + n;
                var e = steam.emission;
                var c = e.rateOverTime;

                // Above speed 4 the rate follows speed: 36 gives 36 / 3.6 × 20 = 200 per second.
                // Slower cars use a fixed 150.
                c.constantMax = car.speed > 4 ? car.speed / 3.6f * 20.0f : 150f;
                c.constantMin = c.constantMax;
                e.rateOverTime = c;
                m.startSize = 1.5f + car.speed / 100f;
                m.startColor = new Color(1, 1, 1, coolingTime + n * 0.7f);
            }
            else
            {
                if (steam.isPlaying) steam.Stop();
                if (steamSFX.isPlaying) steamSFX.Stop();
            }
        }


        //------------------------------------------------------------------------
        void FixedUpdate()
        {
            if (!inited) return;
            var t = Time.fixedDeltaTime;
            var tempDif = (temperature - VFactory.envAirTemperature) / optimalTemperatureOffset;

            if (pump != null)
            {
                tempDif *= pump.PumpingEffect;
            }
            else
            {
                temperature = water.temperature;
                return;
            }

            if (fan != null) tempDif *= fan.coolingFactor;

            // The blend weight is the coolant fill ratio. A full system averages radiator and
            // coolant equally, and an empty one leaves the radiator unchanged.
            if (thermostat == null || thermostat != null && thermostat.SwitchedOn)
            {
                var factor = water.Amount / water.maxAmount;
                temperature = (temperature + factor * water.temperature) / (factor + 1);
            }

            // k is 0.2 up to speed 20, then rises linearly to 1 at speed 100 and above.
            var k = Mathf.Clamp(car.speed / 100, 0.2f, 1f);

            // slowly move towards the environment temperature
            temperature = Mathf.Lerp(temperature, (temperature * 3f + VFactory.envAirTemperature * coolingFactor) / (3f + coolingFactor), k * modifier * t);

            // faster when damaged
            if (modifier > maxDamage)
            {
                var v = modifier * tempDif * coolingFactor;
                v = v + v * k;
                temperature -= v * t;
            }

            // temperature can't be below environment temperature
            temperature = Mathf.Clamp(temperature, VFactory.envAirTemperature, 150);

            // coolant consumption
            if (timer.Tick() && modifier <= maxDamage+0.1f && water.Amount > water.maxAmount*0.5f)
            {
                // Consumption grows with damage and RPM: modifier 0.5 at 5000 RPM removes 0.015
                // per tick. It stops once coolant is at or below half capacity, and the amount
                // never drops below 0.5.
                water.Amount -= (1 - modifier) * (car.RPM / 5000) * 0.03f;
                if (water.Amount < 0.5f)
                    water.Amount = 0.5f;
            }
        }

        // ----------------------------------------------------------------------
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch
            {
            }
        }

        // ----------------------------------------------------------------------
        public override VProp GetProp()
        {
            return base.GetProp();
        }

        //------------------------------------------------------------------------
        public override void OnSFXVolumeChanged(float volume)
        {
            // This sets the base steam volume. While boiling, Update overwrites it each frame with
            // the boiling-strength volume.
            if (steamSFX != null)
                steamSFX.volume = volume * steamSfxOwnVolume;
        }

        //------------------------------------------------------------------------
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            str = str.Replace("[coolingeffect]", string.Format("{0:F1}", coolingFactor));
            return str;
        }
    }
}
