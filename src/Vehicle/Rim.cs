/*
 * Paintable rim that finds its Hub up the hierarchy and sizes the hub's WheelCollider from its own
 * mass and radius, or from a child Tire. Without a wheel it stays uninitialised, but its paint
 * material is still built and procedural textures still update every frame. With no tire fitted,
 * it wears down with hub RPM and plays a tarmac, dirt or grass sound picked from the surface map.
 * Colour, metallic, roughness, dirt and rust can be saved to private fields and restored, and they
 * are stored in the property bag.
 */
using System;
using UnityEngine;
using JALVIVIK.MaterialGraph;
using JALVIVIK.SurfaceMapLegacy;

namespace JALVIVIK.Vehicle
{
    public class Rim : VCompPaintable, IDrivetrain
    {
        float metallic = 0.3f;

        public float rimSFXOwnVolume = 1.0f;

        public float R = 17f; // diameter
        public float radius = 0.215f; // radius
        public float width = 200;

        float inertia;
        public RimMaterial rimMaterial;
        public Texture2D rustMask;
        float roughness;

        public AudioSource tarmacSFX;
        public AudioSource dirtSFX;
        public AudioSource grassSFX;

        [HideInInspector] public WheelCollider wheel;
        [HideInInspector] public Hub hub;

        /// <summary>
        /// This is the rim's own radius. ResetWheel uses the tire radius for the collider instead
        /// whenever a tire exists.
        /// </summary>
        public float Radius
        {
            get { return radius; }
        }

        public float Inertia
        {
            get
            {
                // Treats the rim as a thin ring (mass × radius²) and adds the tire's inertia. For
                // example, 10 kg at 0.215 m gives about 0.46 plus the tire.
                float I = mass * (radius * radius);
                if (tire != null)
                {
                    I += tire.Inertia;
                }
                return I;
            }
        }

        /// <summary>
        /// Filled by SavePaintState or by painting, and read back by ApplyPaintState.
        /// </summary>
        public float SavedRust
        {
            get { return savedRust; }
        }

        public float SavedDirt
        {
            get { return savedDirt; }
        }


        public float Roughness
        {
            get { return roughness; }
            set
            {
                // The value is clamped to 0..1, and the material is marked invalid only on a real
                // change, so setting the same value again does not mark it.
                value = value < 0 ? 0 : value;
                value = value > 1 ? 1 : value;
                if (value != roughness) invalidMaterial = true;
                roughness = value;
            }
        }

        public float Metallic
        {
            get { return metallic; }
            // Same clamp and change check as Roughness.
            set
            {
                value = value < 0 ? 0 : value;
                value = value > 1 ? 1 : value;
                if (value != metallic) invalidMaterial = true;
                metallic = value;
            }
        }

        public bool Grounded
        {
            get
            {
                if (hub != null) return hub.Grounded;
                // With no hub the rim reports itself as grounded.
                return true;
            }
        }

        public enum RimMaterial
        {
            steel,
            alloy,
            magnesium
        }

        float savedRust;
        float savedMetallic;
        float savedRoughness;

        VTimer timerDamage;
        Tire tire;

        AudioSource sfx;

        SurfaceMapLegacy.SurfaceMapLegacy surfaceMap;
        SurfaceType previousAudioSet;
        SurfaceType surfaceType;

        VTimer surfaceTimer;
        //------------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            timerDamage = new VTimer(500);

            hub = (Hub)VFactory.FindComponentUp("Hub", transform, false);
            if (hub != null)
            {
                wheel = hub.wheel;
            }

            // Without a wheel the rim skips wheel sizing. It still builds its paint material below
            // and only then returns, before the surface setup.
            if (wheel == null)
                inited = false;
            else
                ResetWheel();

            InitPaintMaterial();
            if (materialGraph != null && rustMask != null)
                materialGraph.SetTexture("RustMask", rustMask);

            if (!inited)
                return;

            surfaceTimer = new VTimer(10);

            // Looked up once. Without a surface map in the scene the surface type is never
            // sampled.
            surfaceMap = (SurfaceMapLegacy.SurfaceMapLegacy)FindObjectOfType(typeof(SurfaceMapLegacy.SurfaceMapLegacy));
        }

        //------------------------------------------------------------------------
        public void ResetWheel()
        {
            if (wheel != null)
            {
                // Heavier wheels/tires have more rotational inertia
                tire = gameObject.GetComponentInChildren<Tire>();
                if (tire != null)
                {
                    // With a tire, the collider takes the combined mass and the tire's radius in
                    // place of the rim's own radius.
                    wheel.mass = mass + tire.mass;
                    wheel.radius = tire.radius;
                }
                else
                {
                    wheel.mass = mass;
                    wheel.radius = radius;
                }


                // Damping scales with wheel mass, so 15 + 9 kg gives 24 / 300 = 0.08.
                hub.WheelDampingRate = wheel.mass / 300f;
            }
        }

        //------------------------------------------------------------------------
        void FixedUpdate()
        {
            // The rim wears on its own only when no tire is fitted. With a tire it returns at
            // once.
            if (!inited || hub == null || tire != null)
                return;

            // timeFactor is 1 at a fixed step of 1/60 s and scales the wear with the step length.
            var timeFactor = Time.fixedDeltaTime * 60f;

            if (timerDamage.Tick() && modifier > 0 && hub.rpm != 0)
            {
                // For example, 500 hub RPM with both damage factors at 1 and timeFactor 1 removes
                // 0.25 per tick.
                modifier -= Mathf.Abs(hub.rpm) * 0.0005f * damageFactor * VFactory.damageFactor * timeFactor;
            }
        }

        // ----------------------------------------------------------------------
        // ----------------------------------------------------------------------
        void Update()
        {
            // Called before the inited check, so it also runs for a rim that found no wheel.
            UpdateProceduralTextures();

            if (!inited)
                return;

            if (tire != null)
            {
                return;
            }

            // The surface is sampled only on a timer tick while the car is faster than 5 and
            // neither parking nor stopped. Otherwise surfaceType keeps its last value.
            if (surfaceTimer.Tick() && car.speed > 5 && car.AiMode != AIMode.Parking && car.AiMode != AIMode.Stop && surfaceMap != null)
            {
                surfaceType = surfaceMap.GetSurfaceType(transform.position);
            }

            if (hub != null && hub.Grounded)
            {
                UpdateSounds();
                UpdateAudiosources();
            }
            else
            {
                // Off the ground, the current rolling sound is stopped.
                if (sfx != null)
                    PlaySound(sfx, false);
            }
        }

        //------------------------------------------------------------------------
        protected override void InternalCommand(InternalCommandType command)
        {
            switch (command)
            {
                case InternalCommandType.Paint:
                    // Painting stores the new look as the saved state and clears saved dirt, rust
                    // and wear, so a later ApplyPaintState restores the new colour without dirt or
                    // rust.
                    savedColor = PaintColor;
                    savedMetallic = Metallic;
                    savedRoughness = Roughness;
                    savedDirt = 0;
                    savedRust = 0;
                    savedWear = 0;
                    SetColor(PaintColor, Metallic, Roughness);
                    break;

                case InternalCommandType.Clean:
                    Dirt = 0;
                    break;

                case InternalCommandType.UpdateMaterials:
                    var stats = (Stats)car.Get("Stats", "Root");
                    if (stats != null)
                    {
                        // Dirt and wear values from Stats below 0.001 are ignored. Larger values
                        // add onto the current levels.
                        if (stats.Dirt >= 0.001f)
                        {
                            Dirt += stats.Dirt;
                        }

                        if (stats.Wear >= 0.001f)
                        {
                            Wear += stats.Wear;
                        }
                    }
                    break;
            }
        }

        // ----------------------------------------------------------------------
        protected override void UpdateMaterial()
        {
            if (meshRenderer == null || meshRenderer.sharedMaterial == null)
                return;

            // Paintshop mode clears the textures and sets flat colour, metallic and smoothness (1
            // − roughness) directly. Any other mode uses the albedo and metallic-smoothness
            // textures from the material graph with a white tint.
            if (paintMode == PaintModes.Paintshop)
            {
                meshRenderer.sharedMaterial.SetTexture(MaterialGraph.ShaderTexture.main, null);
                meshRenderer.sharedMaterial.SetColor(MaterialGraph.ShaderParam.color, PaintColor);
                meshRenderer.sharedMaterial.SetTexture(MaterialGraph.ShaderTexture.metallicSmoothness, null);
                meshRenderer.sharedMaterial.DisableKeyword(MaterialGraph.ShaderKeyword.metallicSmoothness);
                meshRenderer.sharedMaterial.SetFloat(MaterialGraph.ShaderParam.metallic, Metallic);
                meshRenderer.sharedMaterial.SetFloat(MaterialGraph.ShaderParam.smoothness, 1 - Roughness);
            }
            else
            {
                meshRenderer.sharedMaterial.SetTexture(MaterialGraph.ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                meshRenderer.sharedMaterial.SetColor(MaterialGraph.ShaderParam.color, Color.white);
                meshRenderer.sharedMaterial.SetTexture(MaterialGraph.ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
                meshRenderer.sharedMaterial.EnableKeyword(MaterialGraph.ShaderKeyword.metallicSmoothness);
            }
        }

        // ----------------------------------------------------------------------
        public void SetColor(Color color, float m, float r)
        {
            PaintColor = color;
            Metallic = m;
            Roughness = r;
        }

        // ----------------------------------------------------------------------
        //------------------------------------------------------------------------
        public void SavePaintState()
        {
            savedColor = PaintColor;
            savedMetallic = Metallic;
            savedRoughness = Roughness;
            savedDirt = Dirt;
            savedRust = Rust;
        }

        //------------------------------------------------------------------------
        public void ApplyPaintState()
        {
            PaintColor = savedColor;
            Metallic = savedMetallic;
            Roughness = savedRoughness;
            Dirt = savedDirt;
            Rust = savedRust;
        }

        // ----------------------------------------------------------------------
        //------------------------------------------------------------------------
        public override string GetDetailedInfo(string str)
        {
            // The material enum name forms the label key, so alloy looks up "material.alloy".
            // Width and diameter below are shown as whole numbers.
            str = str.Replace("[type]", GetLabelForDetailedInfo(string.Format("material.{0}", rimMaterial.ToString())));
            str = str.Replace("[width]", string.Format("{0:F0}", width));
            str = str.Replace("[r]", string.Format("{0:F0}", R));
            return str;
        }

        //------------------------------------------------------------------------
        public void ApplyTorque(float tq, float bq, float ic)
        {
        }

        //------------------------------------------------------------------------
        //------------------------------------------------------------------------
        void UpdateSounds()
        {
            if (sfx == null)
                return;

            if (car.speed > 2)
                PlaySound(sfx, true);
            else
                PlaySound(sfx, false);
        }

        //------------------------------------------------------------------------
        void UpdateAudiosources()
        {
            // The source is switched when the surface changes or no source is chosen yet. A
            // surface not listed below keeps the previous, now stopped, source.
            if (surfaceType != previousAudioSet || sfx == null)
            {
                previousAudioSet = surfaceType;

                if (sfx != null)
                    PlaySound(sfx, false);

                switch (surfaceType)
                {
                    case SurfaceType.TARMAC:
                    case SurfaceType.RACETARMAC:
                        sfx = tarmacSFX;
                        break;

                    case SurfaceType.GRAVEL:
                    case SurfaceType.DIRT:
                    case SurfaceType.SAND:
                    case SurfaceType.SALTLAKE:
                        sfx = dirtSFX;
                        break;

                    case SurfaceType.GRASS:
                        sfx = grassSFX;
                        break;
                }

                if (sfx != null)
                {
                    sfx.Play();
                    sfx.Stop();
                }
            }
        }

        //------------------------------------------------------------------------
        void PlaySound(AudioSource source, bool play, float volume = 1.0f)
        {
            if (source != null)
            {
                if (play)
                {
                    if (!source.isPlaying)
                    {
                        source.Play();
                    }
                    // Pitch rises by 0.003 per unit of speed, and volume reaches full at speed
                    // 200. At speed 100 the pitch is 1.3 and the volume is half the scaled SFX
                    // volume.
                    source.pitch = 1 + car.speed * 0.003f;
                    source.volume = VComp.sfxVolume * rimSFXOwnVolume * Mathf.Clamp(car.speed * 0.005f, 0, 1) * volume;
                }
                else
                {
                    if (source.isPlaying)
                    {
                        source.Stop();
                    }
                }
            }
        }

        //------------------------------------------------------------------------
        public override void OnSFXVolumeChanged(float volume)
        {
            if (tarmacSFX != null)
            {
                tarmacSFX.volume = volume * rimSFXOwnVolume;
                // Each surface source is also muted when the global volume is 0.
                tarmacSFX.mute = volume == 0;
            }
            if (dirtSFX != null)
            {
                dirtSFX.volume = volume * rimSFXOwnVolume;
                dirtSFX.mute = volume == 0;
            }
            if (grassSFX != null)
            {
                grassSFX.volume = volume * rimSFXOwnVolume;
                grassSFX.mute = volume == 0;
            }
        }

        //------------------------------------------------------------------------
        protected override void UpdateMGProperties()
        {
            materialGraph.SetColor("MainColor", PaintColor);
            materialGraph.SetColor("DirtColor", Body.dirtColor);
            materialGraph.SetFloat("DirtLevel", Dirt);
            materialGraph.SetFloat("RustLevel", Rust);

            // The graph expects smoothness, so roughness is inverted.
            materialGraph.SetGrayscale("Smoothness", 1 - Roughness);
            materialGraph.SetGrayscale("Metallic", Metallic);
        }

        //------------------------------------------------------------------------
        protected override void GetPaintProperties(ref VProp prop)
        {
            // Missing keys keep the current values. Metallic and Roughness pass through their
            // clamping setters.
            PaintColor = prop.GetColor("Rimcolor", PaintColor);

            Metallic = prop.GetFloat("Metallic", Metallic);
            Roughness = prop.GetFloat("Roughness", Roughness);
            Dirtcolor = prop.GetColor("Dirtcolor", Dirtcolor);
            Dirt = prop.GetFloat("Dirt", Dirt);
            Rust = prop.GetFloat("Rust", Rust);
        }

        //------------------------------------------------------------------------
        protected override void SetPaintProperties(ref VProp prop)
        {
            // The key names match GetPaintProperties, so saved paint loads back into the same
            // fields.
            prop.SetColor("Rimcolor", PaintColor);

            prop.SetFloat("Metallic", Metallic);
            prop.SetFloat("Roughness", Roughness);
            prop.SetColor("Dirtcolor", Dirtcolor);
            prop.SetFloat("Dirt", Dirt);
            prop.SetFloat("Rust", Rust);
        }
    }
}
