/*
 * Tints particle materials between night and day colors from the TimeOfDay_Ambient event. Awake
 * stores each material's original _TintColor, OnEnable applies the current red channel of the
 * ambient light, and OnDestroy puts the stored tint back.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class TOD_Particles : MonoBehaviour
        {
            public List<TOD_MaterialProperty> materials = new List<TOD_MaterialProperty>();

            void Awake()
            {
                // Register default color
                for (int i = 0; i < materials.Count; i++)
                {
                    TOD_MaterialProperty mp = materials[i];
                    mp.defaultColor = mp.material.GetColor("_TintColor");
                    // The edited copy is written back so the stored default is kept even if
                    // TOD_MaterialProperty is a value type.
                    materials[i] = mp;
                }
            }

            void OnEnable()
            {
                GM.OnGameEvent += this.ProcessGameEvent;

                UpdateColor(RenderSettings.ambientLight.r);
            }

            void OnDisable()
            {
                GM.OnGameEvent -= this.ProcessGameEvent;
            }

            void OnDestroy()
            {
                foreach (TOD_MaterialProperty mp in materials)
                {
                    // The tint is set on the referenced Material objects themselves, not on
                    // per-renderer instances, so this restores them to the value read in Awake.
                    mp.material.SetColor("_TintColor", mp.defaultColor);
                }
            }

            // Event handler
            public void ProcessGameEvent(string eventName, string data)
            {
                if (eventName == "TimeOfDay_Ambient")
                {
                    float ambientIntensity = 0.0f;

                    if (float.TryParse(data, out ambientIntensity))
                    {
                        UpdateColor(ambientIntensity);
                    }
                }
            }

            private void UpdateColor(float ambient)
            {
                foreach (TOD_MaterialProperty mp in materials)
                {
                    // Color.Lerp clamps the ambient value to 0..1: 0 gives nightColor, 1 gives
                    // dayColor and 0.5 gives the midpoint.
                    mp.material.SetColor("_TintColor", Color.Lerp(mp.nightColor, mp.dayColor, ambient));
                }
            }
        }
    }
}
