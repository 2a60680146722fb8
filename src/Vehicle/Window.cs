/*
 * Draws a window's damage state and plays wind noise. Init creates a private material graph
 * instance and fresh material copies with textures cleared. FixedUpdate wears the glass while the
 * car lies upside down in an active AI mode. Update detects a change in condition, drives the
 * two-phase texture build through UpdateProceduralTextures, and plays wind noise above speed 50.
 * The graph's Flags encode the damage level, and its finished Glass texture is applied to both
 * sides of the window.
 */
using JALVIVIK.MaterialGraph;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Window : VComp
    {
        public JALVIVIK.MaterialGraph.Graph materialGraph;

        /// <summary>
        /// 车窗外侧。
        /// </summary>
        public MeshRenderer windowOutside;

        /// <summary>
        /// 车窗内侧。可能是乘客的一侧。
        /// </summary>
        public MeshRenderer windowInside;

        public Material materialOutside;
        public Material materialInside;

        public AudioSource windSFX;
        public float windSfxOwnVolume = 1;

        /// <summary>
        /// Set when condition changes, and cleared once a build has started.
        /// </summary>
        private bool invalidMaterial;

        /// <summary>
        /// True from BuildTextures until the graph reports finished. It stops a second build from
        /// starting in that time.
        /// </summary>
        private bool processing;
        private float currentModifier;

        public override void Init()
        {
            base.Init();
            if (windSFX != null)
            {
                windSFX.loop = true;
            }

            if (materialGraph != null)
            {
                materialGraph = Graph.CreateInstance(materialGraph);
                materialGraph.SetInt("Flags", 0);
            }

            InitializeMaterial();

            // -1 makes the first Update see a change and request a build, unless the condition
            // itself is -1.
            currentModifier = -1;
        }
        private void OnDestroy()
        {
            if (materialGraph != null)
            {
                // Releases the graph instance created in Init.
                Graph.DestroyInstance(materialGraph);
            }
        }
        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            if (car.IsUpside && modifier > 0.01f)
            {
                if (car.AiMode != AIMode.Parking && car.AiMode != AIMode.Stop && car.AiMode != AIMode.Finish && car.AiMode != AIMode.TowWait && car.AiMode != AIMode.Towed)
                {
                    // Wear is 0.01 per physics step while the car is upside down, stopping once
                    // condition reaches 0.01 or less. The listed AI modes are excluded.
                    modifier -= 0.01f;
                }
            }
        }
        private void Update()
        {
            // A rebuild is marked only when condition differs from the last value and also from
            // that value rounded to 1/50. With 0.5 stored, 0.505 rounds back to 0.5 and is
            // ignored.
            if (modifier != currentModifier && Mathf.Round(modifier * 50f) / 50f != currentModifier)
            {
                currentModifier = modifier;
                invalidMaterial = true;
            }

            // This runs before the inited check, so textures still update on an uninitialised
            // part.
            UpdateProceduralTextures();


            if (!inited || windSFX == null)
            {
                return;
            }
            float speed = car.speed;
            if (speed > 50)
            {
                if (!windSFX.isPlaying)
                {
                    windSFX.Play();
                }
                windSFX.pitch = 1 + speed * 0.001f;
                // Volume ramps from 0 at speed 50 to full at about 383. Pitch is 1 + speed / 1000.
                windSFX.volume = VComp.sfxVolume * windSfxOwnVolume * Mathf.Clamp01((speed - 50) * 0.003f);
            }
            else if (windSFX.isPlaying)
            {
                windSFX.Stop();
            }
        }

        public void UpdateProceduralTextures()
        {
            if (materialGraph != null)
            {
                // The first phase starts a build only when none is running. A later frame sees
                // finished, finalizes the graph and applies the texture.
                if (invalidMaterial && !materialGraph.finished && !processing)
                {
                    UpdateMGProperties();
                    materialGraph.BuildTextures();
                    invalidMaterial = false;
                    processing = true;
                }
                if (materialGraph.finished && processing)
                {
                    processing = false;
                    materialGraph.FinalizeGraph();
                    UpdateMaterial();
                }
            }
        }

        private void UpdateMGProperties()
        {
            if (materialGraph != null)
            {
                // The condition band from 1 down to maxDamage is split into a half-step offset and
                // seven steps. The level is clamped to 0..8, and Flags sets that many low bits.
                // With maxDamage 0 and condition 0.5, ref is 0.4 and the step is about 0.114,
                // giving level 3 and Flags 7.
                float stepOffset = (1f - maxDamage) / 5f;
                float refModifier = 1f - modifier - stepOffset / 2f;
                float stepState = (1f - maxDamage - stepOffset) / 7f;
                int dmgLevel = Mathf.Max(Mathf.Min(Mathf.RoundToInt(Mathf.Floor(refModifier / stepState)), 8), 0);

                int dmgFlag = (1 << dmgLevel) - 1;
                materialGraph.SetInt("Flags", dmgFlag);
            }
        }
        protected void UpdateMaterial()
        {
            if (windowOutside == null || windowInside == null || materialGraph == null)
            {
                return;
            }
            // Both sides get the same Glass texture as albedo, metallic-smoothness, occlusion and
            // emission, with emission set to grey 0.65.
            Texture2D tex = materialGraph.GetTexture("Glass");
            Material mat = windowOutside.material;
            {
                mat.SetTexture(ShaderTexture.main, tex);
                mat.SetTexture(ShaderTexture.metallicSmoothness, tex);
                mat.SetFloat(ShaderParam.glossMapScale, 0);
                mat.EnableKeyword(ShaderKeyword.metallicSmoothness);
                mat.SetTexture(ShaderTexture.occlusion, tex);
                mat.SetFloat(ShaderParam.occlusionStrength, 1);
                mat.SetTexture(ShaderTexture.emission, tex);
                mat.SetColor(ShaderParam.emissionColor, new Color(0.65f, 0.65f, 0.65f, 1));

                mat.EnableKeyword(ShaderKeyword.emission);

                mat.SetFloat(ShaderParam.srcBlend, 1);
                mat.SetFloat(ShaderParam.dstBlend, 6);
            }
            windowOutside.material = mat;
            mat = windowInside.material;
            {
                mat.SetTexture(ShaderTexture.main, tex);
                mat.SetTexture(ShaderTexture.metallicSmoothness, tex);
                mat.SetFloat(ShaderParam.glossMapScale, 0);
                mat.EnableKeyword(ShaderKeyword.metallicSmoothness);
                mat.SetTexture(ShaderTexture.occlusion, tex);
                mat.SetFloat(ShaderParam.occlusionStrength, 1);
                mat.SetTexture(ShaderTexture.emission, tex);
                mat.SetColor(ShaderParam.emissionColor, new Color(0.65f, 0.65f, 0.65f, 1));
                mat.EnableKeyword(ShaderKeyword.emission);

                mat.SetFloat(ShaderParam.srcBlend, 1);
                mat.SetFloat(ShaderParam.dstBlend, 6);
            }
            windowInside.material = mat;
        }

        private void InitializeMaterial()
        {
            Material mat;
            // Fresh copies of the assigned materials start with no textures and with those
            // keywords off. They keep that look until the first build finishes.
            mat = new Material(materialOutside);
            {
                mat.SetTexture(ShaderTexture.main, null);
                mat.SetTexture(ShaderTexture.metallicSmoothness, null);
                mat.DisableKeyword(ShaderKeyword.metallicSmoothness);
                mat.SetTexture(ShaderTexture.occlusion, null);
                mat.SetFloat(ShaderParam.occlusionStrength, 1);

                mat.DisableKeyword(ShaderKeyword.emission);

                mat.SetFloat(ShaderParam.srcBlend, 1);
                mat.SetFloat(ShaderParam.dstBlend, 6);
            }
            windowOutside.sharedMaterial = mat;
            mat = new Material(materialInside);
            {
                mat.SetTexture(ShaderTexture.main, null);
                mat.SetTexture(ShaderTexture.metallicSmoothness, null);
                mat.DisableKeyword(ShaderKeyword.metallicSmoothness);
                mat.SetTexture(ShaderTexture.occlusion, null);
                mat.SetFloat(ShaderParam.occlusionStrength, 1);

                mat.DisableKeyword(ShaderKeyword.emission);

                mat.SetFloat(ShaderParam.srcBlend, 1);
                mat.SetFloat(ShaderParam.dstBlend, 6);
            }
            windowInside.sharedMaterial = mat;
        }
        /// <summary>
        /// Sets the wind source's base volume from the global level times its own share.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (windSFX != null)
            {
                windSFX.volume = volume * windSfxOwnVolume;
            }
        }
    }
}
