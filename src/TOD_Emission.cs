/*
 * Sets _EmissionColor on this object's materials from time-of-day events. In ONOFF mode, the
 * TimeOfDay event picks nightColor for SUNSET or NIGHT and dayColor for DAWN or DAY. In MULTIPLY
 * mode, the TimeOfDay_Ambient event scales dayColor by the parsed ambient value. OnEnable replays
 * both current values through the same handler, so the emission is correct as soon as the object
 * is enabled.
 */
using UnityEngine;
using System;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class TOD_Emission : MonoBehaviour
        {
            public enum Mode
            {
                ONOFF               = 0,
                MULTIPLY            = 1
            }

            public Mode mode = Mode.ONOFF;
            public string material;

            /// <summary>
            /// HDR colors without alpha; UpdateEmission sets alpha to 1 in any case.
            /// </summary>
            [ColorUsage(false, true)]
            public Color dayColor;
            [ColorUsage(false, true)]
            public Color nightColor;

            private MeshRenderer meshRenderer;

            void Awake()
            {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();
            }

            void OnEnable()
            {
                GM.OnGameEvent += this.ProcessGameEvent;

                ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());
                // The red channel of the ambient light is sent as a string and parsed back with
                // float.TryParse, both using the current culture.
                ProcessGameEvent("TimeOfDay_Ambient", RenderSettings.ambientLight.r.ToString());
            }

            void OnDisable()
            {
                GM.OnGameEvent -= this.ProcessGameEvent;
            }

            // Event handler
            public void ProcessGameEvent(string eventName, string data)
            {

                if (mode == Mode.ONOFF)
                {
                    if (eventName == "TimeOfDay")
                    {
                        if (data == "SUNSET" || data == "NIGHT")
                        {
                            UpdateEmission(nightColor);
                        }
                        else if (data == "DAWN" || data == "DAY")
                        {
                            UpdateEmission(dayColor);
                        }
                    }
                }

                if (mode == Mode.MULTIPLY)
                {
                    if (eventName == "TimeOfDay_Ambient")
                    {
                        float ambientIntensity = 0.0f;

                        // Data that fails to parse leaves the emission unchanged.
                        if (float.TryParse(data, out ambientIntensity))
                        {
                            // If multiply, use ambient light to make it more and more strict over night
                            UpdateEmission(dayColor, ambientIntensity);
                        }
                    }
                }
            }

            private void UpdateEmission(Color color, float multiplier = 1.0f)
            {
                // Example: dayColor (2, 1, 0.5) with multiplier 0.4 gives (0.8, 0.4, 0.2, 1).
                color = new Color(color.r * multiplier, color.g * multiplier, color.b * multiplier, 1.0f);

                if (string.IsNullOrEmpty(material))
                {
                    // Renderer.material gives this renderer its own material instance, so other
                    // objects using the same asset are not affected.
                    meshRenderer.material.SetColor("_EmissionColor", color);
                }
                else
                {
                    // Prefix match, so an instance name such as Glass (Instance) still matches a
                    // material field of Glass.
                    Material[] mats = meshRenderer.materials;

                    foreach (Material m in mats)
                    {
                        // Mats with cloned (instance) names use default shader so no need to change that
                        if (m.name.StartsWith(material))
                        {
                            m.SetColor("_EmissionColor", color);
                        }
                    }
                }
            }
        }
    }
}
