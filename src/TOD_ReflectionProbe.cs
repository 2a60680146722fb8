/*
 * Sets the intensity of the ReflectionProbe on this object from the TimeOfDay_DayNight event,
 * lerping from nightIntensity at 0 to dayIntensity at 1; Mathf.Lerp clamps the value. Nothing is
 * applied on enable, so the probe keeps its intensity until the next such event.
 */
using UnityEngine;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class TOD_ReflectionProbe : MonoBehaviour
        {
            public float dayIntensity = 1.0f;
            public float nightIntensity = 0.75f;

            ReflectionProbe reflectionProbe;

            void Awake()
            {
                reflectionProbe = gameObject.GetComponent<ReflectionProbe>();
            }

            void OnEnable()
            {
                GM.OnGameEvent += this.ProcessGameEvent;
            }

            void OnDisable()
            {
                GM.OnGameEvent -= this.ProcessGameEvent;
            }

            // Event handler
            public void ProcessGameEvent(string eventName, string data)
            {
                if (eventName == "TimeOfDay_DayNight")
                {
                    float dayNightIntensity = 0.0f;

                    // Data that fails to parse is ignored.
                    if (float.TryParse(data, out dayNightIntensity))
                    {
                        reflectionProbe.intensity = Mathf.Lerp(nightIntensity, dayIntensity, dayNightIntensity);
                    }
                }
            }
        }
    }
}
