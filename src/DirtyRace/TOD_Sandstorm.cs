/*
 * Recolors the particle systems on the direct children by time of day. Awake collects the
 * ParticleSystem on each child. OnEnable and every tick of timer call UpdateColor, which sets each
 * system's start color range from startGradient2 and endGradient2, evaluated at EnviroSky's solar
 * time.
 */
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TOD_Sandstorm : MonoBehaviour
    {
        public Gradient startGradient;
        public Gradient endGradient;
        public Gradient startGradient2;
        public Gradient endGradient2;

        TimeOfDayManager tod;

        private List<ParticleSystem> particles = new List<ParticleSystem>();

        private VTimer timer = new VTimer(1);

        // Use this for initialization
        void Awake ()
        {
            tod = FindObjectOfType<TimeOfDayManager>();

            // Iterating a Transform visits direct children only, so deeper descendants are not
            // recolored.
            foreach (Transform child in transform)
            {
                ParticleSystem ps = child.GetComponent<ParticleSystem>();
                // Children without a ParticleSystem are left out.
                if (ps != null)
                {
                    particles.Add(ps);
                }
            }
        }

        void OnEnable()
        {
            UpdateColor();
        }
	
        // Update is called once per frame
        void Update ()
        {
            if (timer.Tick())
            {
                UpdateColor();
            }
        }

        private void UpdateColor()
        {
            // Update start color based on ambient intensity
            float solarTime = EnviroSky.instance.GameTime.solarTime;
            float lunarTime = EnviroSky.instance.GameTime.lunarTime;

            float ambientIntensity = Mathf.Lerp(EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(solarTime), EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(solarTime) * 0.25f, lunarTime * (1f - solarTime));

            ambientIntensity = 1.0f - ambientIntensity;
            ambientIntensity = solarTime;

            float t = tod.time / 24.0f;

            foreach (ParticleSystem ps in particles)
            {
                var main = ps.main;
                // The existing MinMaxGradient is copied so its mode and other values stay; only
                // colorMin and colorMax change.
                ParticleSystem.MinMaxGradient m = ps.main.startColor;
                m.colorMin = startGradient2.Evaluate(ambientIntensity);
                m.colorMax = endGradient2.Evaluate(ambientIntensity);
                // Assigning through the main module writes the new start color back to the
                // particle system.
                main.startColor = m;
            }
        }
    }
}
