/*
 * Simulates a vehicle body that pushes the car down with speed-based force, plays a wind sound and
 * dust particles, tracks cargo, and builds the procedural paint and chrome materials. Init makes
 * per-body copies of the paint and chrome graphs and materials, renders a quick Paintshop preview
 * with them, then switches to Normal mode. Update calls UpdateProceduralTextures every frame;
 * there the chrome textures are rebuilt in the background when invalidChromeMaterial is set, and
 * applied once the graph reports finished. Property setters and commands mostly change levels and
 * raise invalid flags, so the texture work happens on a later frame. SetProp and GetProp store
 * paint, wear and cargo state in a VProp under the same keys, and OnDestroy frees what
 * InitPaintMaterial created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using JALVIVIK.MaterialGraph;
using JALVIVIK.SurfaceMapLegacy;

namespace JALVIVIK.Vehicle {
    public class Body : VCompPaintable, IAirIntake, IAirDrag, ICargo {
        /// <summary>
        /// Used both as grayscale inputs to the paint graph and as the flat metallic and smoothness
        /// values in the Paintshop preview, so the preview and the built textures share one surface
        /// response.
        /// </summary>
        public const float smoothness = 0.87058824f;
        public const float metallic = 0.16470589f;

        public float CFM {
            get { return cfm; }
        }

        public float Drag {
            get { return airDrag; }
        }

        [Tooltip("Class code for this vehicle.")]
        public BodyClass bodyClass = BodyClass.Sedan;

        [Tooltip("Own volume for the bodySFX, if none specified.")]
        public float bodySFXOwnVolume = 1;

        [Tooltip("Detailed Interior Enabled.")]
        public bool detailedInterior;

        [Tooltip("Allows Alternate Body setups.")]
        public BodyVariant bodyVariant;

        [Tooltip("Continuous SFX played which simulates the vehicle's air drags.")]
        public AudioSource bodySFX;

        [Tooltip("Unitless or in SI?")]
        public float airDrag;
        [Tooltip("Apply Body Downforce?")]
        public bool applyDownForce = true;
        [Tooltip("Specify the Down Force value applied to the front racing per square meter.")]
        public float downForceFront = 10;
        [Tooltip("Specify the Down Force value applied to the rear racing per square meter.")]
        public float downForceRear = 10;

        [Tooltip("The center of gravity will be computed considering the car dimension.")]
        public float length = 4f;
        public float height = 1.5f;
        public float width = 2f;
        public float cfm = 1000;
        public float maxFrontTireWidth = 245;
        public float maxRearTireWidth = 600;
        /// <summary>
        /// Set in Init from the FrameLevel child's local height plus the parent's local height; it
        /// stays 0 when no FrameLevel child exists.
        /// </summary>
        public float bottomOffset;

        public ParticleSystem dirtSmoke;
        /// <summary>
        /// Cached in Init; the module is a handle onto the particle system, so assigning
        /// rateOverTime through it in UpdateDirt changes the live emission.
        /// </summary>
        private ParticleSystem.EmissionModule dirtSmokeEmission;

        public float cargoSpaceUsed;
        public float cargoMassCapacity;
        public float cargoSpaceCapacity;

        public float cargoMass;
        /// <summary>
        /// Item names, stored in GetProp as one comma-joined string and split on commas in SetProp,
        /// so a name that contains a comma comes back as several items.
        /// </summary>
        List<string> cargoContent = new List<string>();

        /// <summary>
        /// UpdateCargoVisibility shows the first box whose capacity exceeds the used space, so the
        /// boxes act as size steps only when listed in ascending capacity.
        /// </summary>
        public CargoBox[] cargoBoxes;

        [Header("COSMETICS")]
        public Transform cameraMounts;
        public Transform lookLeftTransform;
        public Transform lookRightTransform;

        private Transform driverSeatGroup;
        private Transform driversSeatTransform;

        // Paint Layers
        [Tooltip("Rust mask created from the base model texture.")]
        public Texture2D rustMask;
        public TextAsset stripe1, stripe2, stripe3, stripe4, stripe5, stripe6, stripe7, stripe8;
        [ColorUsage(true, true)][SerializeField][UnityEngine.Serialization.FormerlySerializedAs("stripecolor")]Color stripecolor = Color.black;
        int stripetype = 1;
        /// <summary>
        /// Raises invalidMaterial only when the colour actually changes and a paint graph exists;
        /// Stripetype below raises it on any change.
        /// </summary>
        public Color Stripecolor {
            get { return stripecolor; }
            set {
                if (value != stripecolor && materialGraph != null) {
                    invalidMaterial = true;
                }
                stripecolor = value;
            }
        }
        public int Stripetype {
            get { return stripetype; }
            set {
                if (value != stripetype) {
                    invalidMaterial = true;
                }
                stripetype = value;
            }
        }
        private float chromeMetallic = 1;
        /// <summary>
        /// The chrome setters raise invalidChromeMaterial only on a real change, so setting the
        /// same value again starts no rebuild.
        /// </summary>
        public float ChromeMetallic {
            get { return chromeMetallic; }
            set {
                if (value != chromeMetallic) {
                    invalidChromeMaterial = true;
                }
                chromeMetallic = value;
            }
        }
        private float chromeRoughness = 0.15f;
        public float ChromeRoughness {
            get { return chromeRoughness; }
            set {
                if (value != chromeRoughness) {
                    invalidChromeMaterial = true;
                }
                chromeRoughness = value;
            }
        }

        // Procedural Chrome
        public MaterialGraph.Graph chromeMG;
        public MeshRenderer chromeRenderer;
        public Material chromeMaterial;
        public Texture2D chromeRustMask;
        public Texture2D chromeDirtMask;
        /// <summary>
        /// True from the moment a Normal-mode chrome build starts until UpdateProceduralTextures
        /// sees it finished and applies it; it stops a second build from starting meanwhile.
        /// </summary>
        [NonSerialized]
        bool processingChrome;
        [NonSerialized]
        bool invalidChromeMaterial;

        // Procedural Interior Dirt
        public MeshRenderer interiorRenderer;

        // util
        private Color savedStripeColor;
        private int savedStripeType;
        private float savedRust;

        private TriggerCollider[] damageColliders;
        /// <summary>
        /// Upper bound for each axle's downforce before it is scaled by the physics timestep in
        /// FixedUpdate.
        /// </summary>
        private float maxDownForce = 2500;
        private Transform downforcePositionFront;
        private Transform downforcePositionRear;

        [Header("MATERIAL GRAPH")]
        public static Color dirtColor = new Color(0.569f, 0.439f, 0.369f);

        public Transform DriverSeatGroupTransform {
            get { return driverSeatGroup; }
        }
        public Transform DriversSeatTransform {
            get { return driversSeatTransform; }
        }

        /// <summary>
        /// Hides every cargo model before Init shows the right one. cargoBoxes must not be null
        /// here. GetComponentsInChildren without includeInactive collects only active trigger
        /// colliders, so only those are toggled later by AiModeChanged.
        /// </summary>
        private void Awake() {
            for (int i = 0; i < cargoBoxes.Length; i++) {
                CargoBox cargo = cargoBoxes[i];
                if (cargo.model != null) {
                    cargo.model.SetActive(false);
                }
            }
            damageColliders = gameObject.GetComponentsInChildren<TriggerCollider>();
        }

        public override void Init() {
            base.Init();

            // Runs before the inited check, so paint materials are built even when the base class
            // leaves the component uninitialized.
            InitPaintMaterial();
            if (inited == false) return;

            if (dirtSmoke != null) {
                dirtSmoke.Stop();
                dirtSmokeEmission = dirtSmoke.emission;
            }

            Transform frameLevel = VFactory.FindChild(transform, "FrameLevel");
            if (frameLevel != null)
                bottomOffset = frameLevel.localPosition.y + transform.parent.localPosition.y;

            // Expects a child named DriversSeat holding a DriversSeat_Target; driverSeatGroup is
            // used without a null check on the next line.
            driverSeatGroup = transform.Find("DriversSeat");
            driversSeatTransform = driverSeatGroup.Find("DriversSeat_Target");

            downforcePositionFront = VFactory.FindChild(transform, "Downforce_F");
            downforcePositionRear = VFactory.FindChild(transform, "Downforce_R");

            // Shows the cargo model that matches the used space already set, for example by
            // SetProp.
            UpdateCargoVisibility(cargoSpaceUsed);
        }

        // Remove instanced procedural materials from memory when not needed anymore
        void OnDestroy() {
            if (materialGraph != null) {
                Graph.DestroyInstance(materialGraph);
            }
            if (chromeMG != null) {
                Graph.DestroyInstance(chromeMG);
            }
            // Reading material here gets the copy assigned in InitPaintMaterial, which Destroy
            // then frees together with the chrome copy.
            if (meshRenderer != null) {
                Destroy(meshRenderer.material);
            }
            if (chromeRenderer != null) {
                Destroy(chromeRenderer.material);
            }
        }

        void FixedUpdate() {
            if (inited == false) return;
            // No downforce while parked, waiting for a tow or being towed.
            if (car.AiMode == AIMode.Parking ||
                car.AiMode == AIMode.TowWait || car.AiMode == AIMode.Towed) return;

            if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded) {
                if (applyDownForce) {
                    // Scales the force to the timestep: at 60 Hz the factor is 1, at 50 Hz (0.02
                    // s) it is 1.2.
                    float fixedDeltaTimeEx = Time.fixedDeltaTime * 60f;
                    // Grows with the square of velocity and with modifier, so a lower modifier
                    // gives less downforce; each axle then takes its own coefficient times this
                    // value.
                    float df = ((car.RigidBody.velocity.sqrMagnitude * this.modifier) * VFactory.aerodynamicFactor);
                    // Example: if downForceFront times df is 3000, it is clamped to 2500, and at a
                    // 0.02 s step 2500 times 1.2 gives 3000 N along -up.
                    float downForceF = Mathf.Clamp(this.downForceFront * df, 0f, this.maxDownForce);
                    float downForceR = Mathf.Clamp(this.downForceRear * df, 0f, this.maxDownForce);
                    // Without Downforce_F or Downforce_R markers, the forces act 30 percent of the
                    // car length ahead of and behind the body origin.
                    Vector3 thrustPosition = downforcePositionFront != null ? 
                                             downforcePositionFront.position : transform.position + transform.forward * car.length * 0.3f;
                    Vector3 thrustPositionR = downforcePositionRear != null ? 
                                             downforcePositionRear.position : transform.position - transform.forward * car.length * 0.3f;
                    car.RigidBody.AddForceAtPosition(-(downForceF * fixedDeltaTimeEx) * transform.up, thrustPosition);
                    car.RigidBody.AddForceAtPosition(-(downForceR * fixedDeltaTimeEx) * transform.up, thrustPositionR);
                }
            }
        }

        void Update() {
            // Called before the inited and parking checks, so material rebuilds go on even when
            // the car is parked or not initialized.
            UpdateProceduralTextures();
            if (inited == false || car.AiMode == AIMode.Parking) {
                PlaySound(bodySFX, false);
                return;
            }

            if (car.speed > VFactory.minAerodynamicSpeed && car.IsGrounded) {
                UpdateDirt();
                // The wind sound runs only while modifier is below 1, since its volume scales with
                // 1 minus modifier and would be silent at 1.
                PlaySound(bodySFX, modifier < 1);
            }
            else {
                PlaySound(bodySFX, false);
                if (dirtSmoke != null && dirtSmoke.isPlaying) {
                    dirtSmoke.Stop();
                }
            }
        }

        /// <summary>
        /// Dust plays only on dirt, sand and salt lake. The rate uses absolute speed, doubled on
        /// sand, with the random range set from 0.8 to 1.5 times that value. Example: speed 20 on
        /// sand gives 40, so a rate between 32 and 60 per second.
        /// </summary>
        private void UpdateDirt() {
            SurfaceType surfaceType = car.Surface;
            if (dirtSmoke != null) {
                if (surfaceType == SurfaceType.DIRT || surfaceType == SurfaceType.SAND || surfaceType == SurfaceType.SALTLAKE) {
                    if (dirtSmoke.isStopped) dirtSmoke.Play();

                    if (dirtSmoke.isPlaying) {
                        float speed = car.speed >= 0 ? car.speed : -car.speed;
                        float emission = surfaceType == SurfaceType.SAND ? speed * 2 : speed;
                        var emissionRate = dirtSmokeEmission.rateOverTime;
                        emissionRate.constantMax = emission * 1.5f;
                        emissionRate.constantMin = emission * 0.8f;
                        dirtSmokeEmission.rateOverTime = emissionRate;
                    }
                }
                else {
                    if (dirtSmoke.isPlaying) dirtSmoke.Stop();
                }
            }
        }

        protected override void InternalCommand(InternalCommandType command) {
            if (car == null) return;
            switch (command) {
                // Dirt feeds the chrome graph's DirtLevel, so the chrome must be rebuilt after
                // cleaning.
                case InternalCommandType.Clean:
                    Dirt = 0;
                    invalidChromeMaterial = true;
                    break;
                case InternalCommandType.Paint:
                    Repaint();
                    break;
                case InternalCommandType.AiModeChanged:
                    // Damage triggers are off while the car is parked, stopped or finished, and on
                    // in every other mode.
                    if (car.AiMode == AIMode.Parking ||
                        car.AiMode == AIMode.Stop || car.AiMode == AIMode.Finish) {
                        ActivateDamageColliders(false);
                    }
                    else {
                        ActivateDamageColliders(true);
                    }
                    break;
                case InternalCommandType.UpdateMaterials:
                    // Adds the Stats levels to the current ones rather than replacing them; a
                    // level below 0.001 is ignored, for example Dirt 0.0005 leaves Dirt unchanged.
                    Stats stats = (Stats)car.Get("Stats", "Root");
                    if (stats != null) {
                        if (stats.Dirt >= 0.001f) Dirt += stats.Dirt;
                        if (stats.Wear >= 0.001f) Wear += stats.Wear;
                        if (stats.Rust >= 0.001f) Rust += stats.Rust;
                    }
                    break;
            }
        }

        private void ActivateDamageColliders(bool active) {
            if (damageColliders != null && damageColliders.Length > 0) {
                foreach (TriggerCollider dc in damageColliders) {
                    if (dc != null) dc.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Saves the current colours and stripe as a fresh paint job with dirt, rust and wear set
        /// to zero, so a later ApplySavedProperties restores clean paint.
        /// </summary>
        private void Repaint() {
            savedColor = PaintColor;
            savedStripeColor = stripecolor;
            savedStripeType = stripetype;
            savedDirt = 0;
            savedRust = 0;
            savedWear = 0;
            invalidChromeMaterial = true;
        }

        /// <summary>
        /// Resets mass and space to zero as well as the item list, then hides every cargo model
        /// because used space is now 0.
        /// </summary>
        public void ClearCargo() {
            cargoContent.Clear();
            cargoMass = 0;
            cargoSpaceUsed = 0;
            UpdateCargoVisibility(cargoSpaceUsed);
        }

        /// <summary>
        /// Adds only the name; cargoMass and cargoSpaceUsed are left for the caller to update.
        /// </summary>
        public void AddItem(string item) {
            cargoContent.Add(item);
        }

        public string[] GetContent() {
            return cargoContent.ToArray();
        }

        public int GetCargoItemsCount() {
            return cargoContent.Count;
        }

        /// <summary>
        /// Goes through the property setters so that changed values raise the invalid flags. Any
        /// exception ends loading at that key and is swallowed: keys read earlier keep their new
        /// values and later ones keep the old. An empty cargoContent string clears the list. Cargo
        /// visibility is not refreshed here.
        /// </summary>
        public override void SetProp(VProp newProp) {
            try {
                base.SetProp(newProp);
                PaintColor = newProp.GetColor("Paintcolor", PaintColor);
                Stripecolor = newProp.GetColor("Stripecolor", Stripecolor);
                Dirtcolor = newProp.GetColor("Dirtcolor", Dirtcolor);
                Stripetype = newProp.GetInt("Stripetype", Stripetype);
                ChromeMetallic = newProp.GetFloat("ChromeMetallic", ChromeMetallic);
                ChromeRoughness = newProp.GetFloat("ChromeRoughness", ChromeRoughness);
                Wear = newProp.GetFloat("Wear", Wear);
                Dirt = newProp.GetFloat("Dirt", Dirt);
                Rust = newProp.GetFloat("Rust", Rust);
                string cargoContentStr = newProp.GetString("cargoContent", "");
                if (cargoContentStr.Length == 0) {
                    cargoContent.Clear();
                }
                else {
                    cargoContent = new List<string>(cargoContentStr.Split(','));
                }
                cargoMass = newProp.GetFloat("cargoMass", cargoMass);
                cargoSpaceUsed = newProp.GetFloat("cargoSpaceUsed", cargoSpaceUsed);
            }
            catch {
            }
        }

        /// <summary>
        /// Writes the same keys SetProp reads, so a saved prop loads back into the same state.
        /// </summary>
        public override VProp GetProp() {
            VProp prop = base.GetProp();
            prop.SetColor("Paintcolor", PaintColor);
            prop.SetColor("Stripecolor", stripecolor);
            prop.SetColor("Dirtcolor", Dirtcolor);
            prop.SetInt("Stripetype", stripetype);
            prop.SetFloat("ChromeMetallic", ChromeMetallic);
            prop.SetFloat("ChromeRoughness", ChromeRoughness);
            prop.SetFloat("Wear", Wear);
            prop.SetFloat("Dirt", Dirt);
            prop.SetFloat("Rust", Rust);
            string cargoContentStr = string.Join(",", cargoContent.ToArray());
            prop.SetString("cargoContent", cargoContentStr);
            prop.SetFloat("cargoMass", cargoMass);
            prop.SetFloat("cargoSpaceUsed", cargoSpaceUsed);
            return prop;
        }

        void PlaySound(AudioSource source, bool play) {
            if (source != null) {
                if (play) {
                    if (!source.isPlaying) source.Play();
                    if (source == bodySFX) {
                        // Volume and pitch rise with speed and with 1 minus modifier, clamped to
                        // 1. Example: speed 50 and modifier 0.6 give 50 × 0.01 × 0.4 = 0.2, so
                        // volume is 0.2 of the base and pitch 1.1.
                        float volumeAdjust = Mathf.Clamp01(car.speed * 0.01f * (1f - modifier));
                        source.volume = sfxVolume * bodySFXOwnVolume * volumeAdjust;
                        source.pitch = 1f + volumeAdjust * 0.5f;
                    }
                }
                else {
                    if (source.isPlaying) {
                        source.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the base volume without the speed factor; while the sound plays, the next PlaySound
        /// call overwrites it.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume) {
            if (bodySFX != null) {
                bodySFX.volume = volume * bodySFXOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str) {
            // Fills the [mass] placeholder with one decimal, for example 1234.56 becomes "1234.6".
            str = str.Replace("[mass]", string.Format("{0:F1}", mass));
            return str;
        }

        public float GetCargoMassCapacity() {
            return cargoMassCapacity;
        }

        public float GetCargoSpaceCapacity() {
            return cargoSpaceCapacity;
        }

        /// <summary>
        /// Passes the stored cargoSpaceUsed to the Bed and hides every box. It returns with nothing
        /// shown when usedSpace is 0 or a Cover is mounted. Otherwise it shows the first box whose
        /// capacity exceeds usedSpace, or the last box if none does. Example: capacities 1, 2 and 4
        /// with 1.5 used shows the second box; with 5 used it shows the last.
        /// </summary>
        public void UpdateCargoVisibility(float usedSpace) {
            Bed bed = (Bed)car.Get("Bed", "Root");
            if (bed != null) {
                bed.UpdateCargoVisibility(cargoSpaceUsed);
            }
            if (cargoBoxes.Length == 0) return;

            for (int i = 0; i < cargoBoxes.Length; i++) {
                CargoBox cargo = cargoBoxes[i];
                if (cargo.model != null)  cargo.model.SetActive(false);
            }

            if (usedSpace == 0) return;
            Cover cover = (Cover)car.Get("Cover", "ChassisMount");
            if (cover != null) return;

            for (int i = 0; i < cargoBoxes.Length; i++) {
                CargoBox cargo = cargoBoxes[i];
                if (cargo.capacity > usedSpace) {
                    cargo.model.SetActive(true);
                    return;
                }
            }
            cargoBoxes[cargoBoxes.Length - 1].model.SetActive(true);
        }

        public override void InitPaintMaterial() {
            if (isPaintable == false) {
                return;
            }

            // Gives each body its own material copy so paint changes do not affect the shared
            // asset; OnDestroy frees the graph instances and material copies made here.
            meshRenderer.material = new Material(paintMaterial);
            // Replaces the field's asset reference with a per-body graph instance, which OnDestroy
            // later frees. Each mask and stripe is set only when one is assigned.
            if (materialGraph != null) {
                materialGraph = Graph.CreateInstance(materialGraph);
                materialGraph.SetColor("MainColor", paintColor);
                if (dirtMask != null) {
                    materialGraph.SetTexture("DirtMask", dirtMask);
                }
                if (rustMask != null) {
                    materialGraph.SetTexture("RustMask", rustMask);
                }
                if (stripe1 != null) {
                    materialGraph.SetStripe("Stripe1", stripe1);
                }
                if (stripe2 != null) {
                    materialGraph.SetStripe("Stripe2", stripe2);
                }
                if (stripe3 != null) {
                    materialGraph.SetStripe("Stripe3", stripe3);
                }
                if (stripe4 != null) {
                    materialGraph.SetStripe("Stripe4", stripe4);
                }
                if (stripe5 != null) {
                    materialGraph.SetStripe("Stripe5", stripe5);
                }
                if (stripe6 != null) {
                    materialGraph.SetStripe("Stripe6", stripe6);
                }
                if (stripe7 != null) {
                    materialGraph.SetStripe("Stripe7", stripe7);
                }
                if (stripe8 != null) {
                    materialGraph.SetStripe("Stripe8", stripe8);
                }

                // Runs after every input is set, so the graph starts from the full set of inputs.
                materialGraph.Init();
            }
            // The chrome masks are set without null checks; the invalid flag makes
            // UpdateChromeMaterial below and the next UpdateProceduralTextures apply the chrome.
            if (chromeMG != null) {
                chromeMG = Graph.CreateInstance(chromeMG);
                chromeRenderer.material = new Material(chromeMaterial);
                chromeMG.SetTexture("DirtMask", chromeDirtMask);
                chromeMG.SetTexture("RustMask", chromeRustMask);
                invalidChromeMaterial = true;
            }
            // Set Edit mode how to build the texture for the preview
            paintMode = PaintModes.Paintshop;
            // Now apply all changes for paintMode Paintshop
            UpdateMaterial();
            // Now apply all chrome changes.
            UpdateChromeMaterial();
            // This info no longer valid! This ensure that when read it will be reevaluated.
            invalidMaterial = true;
            // This is for the other properties they will updated after entering the Race scene.
            paintMode = PaintModes.Normal;
        }

        /// <summary>
        /// In Paintshop mode an invalid chrome material is applied at once from flat values. In
        /// Normal mode a background build starts only when none is pending, and a later frame that
        /// sees finished finalizes the graph and applies its textures. Example: invalid set, build
        /// starts with processingChrome true, then on completion processingChrome turns false and
        /// the textures are applied.
        /// </summary>
        public override void UpdateProceduralTextures() {
            base.UpdateProceduralTextures();

            if (chromeMG != null) {
                if (paintMode == PaintModes.Paintshop) {
                    if (invalidChromeMaterial) {
                        UpdateMGProperties();
                        UpdateChromeMaterial();
                        invalidChromeMaterial = false;
                        processingChrome = false;
                    }
                }
                else if (paintMode == PaintModes.Normal) {
                    if (invalidChromeMaterial && !chromeMG.finished && !processingChrome) {
                        UpdateMGProperties();
                        chromeMG.BuildTextures();
                        invalidChromeMaterial = false;
                        processingChrome = true;
                    }
                }

                if (chromeMG.finished && processingChrome) {
                    processingChrome = false;
                    chromeMG.FinalizeGraph();
                    UpdateChromeMaterial();
                }
            }
        }

        protected override void UpdateMGProperties() {
            if (materialGraph != null) {
                materialGraph.SetColor("MainColor", PaintColor);
                materialGraph.SetColor("StripeColor", Stripecolor);
                materialGraph.SetColor("DirtColor", dirtColor);
                // The stripe type goes into the graph as its Flags integer.
                materialGraph.SetInt("Flags", Stripetype);
                materialGraph.SetFloat("DirtLevel", Dirt);
                materialGraph.SetFloat("RustLevel", Rust);
                materialGraph.SetGrayscale("Metallic", metallic);
                materialGraph.SetGrayscale("Smoothness", smoothness);
            }

            if (chromeMG != null) {
                chromeMG.SetFloat("DirtLevel", Dirt);
                chromeMG.SetFloat("RustLevel", Rust);
                chromeMG.SetColor("DirtColor", dirtColor);
            }
        }

        /// <summary>
        /// The material here is this body's copy from InitPaintMaterial, so sharedMaterial edits
        /// affect only this body. Paintshop mode builds the albedo at once and uses flat metallic
        /// and smoothness with the map keywords turned off. Normal mode takes the built Albedo,
        /// MetallicSmoothness and Normal textures and turns the keywords on.
        /// </summary>
        protected override void UpdateMaterial() {
            if (meshRenderer == null || meshRenderer.sharedMaterial == null || materialGraph == null) {
                return;
            }

            if (paintMode == PaintModes.Paintshop) {
                UpdateMGProperties();
                
                // Albedo
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, materialGraph.GetTextureSync("AlbedoSimple"));

                // MetallicSmoothness
                // Fix to avoid run-time warning fpr WebGL
                // The _MetallicSmoothness property is disabled. Turn on regular metallic or smoothness texture slots instead. Please check script on object.
                meshRenderer.sharedMaterial.DisableKeyword(ShaderKeyword.metallicSmoothness);
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, null);
                // Normal
                meshRenderer.sharedMaterial.DisableKeyword(ShaderKeyword.normal);
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.normal, null);
                meshRenderer.sharedMaterial.SetFloat(ShaderParam.metallic, metallic);
                meshRenderer.sharedMaterial.SetFloat(ShaderParam.smoothness, smoothness);
            }
            else {
                materialGraph.SetColor("MainColor", PaintColor);
                // Albedo
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                meshRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
                // MetallicSmoothness
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
                meshRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.metallicSmoothness);
                // Normal
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.normal, materialGraph.GetTexture("Normal"));
                meshRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.normal);
            }
        }

        /// <summary>
        /// Paintshop mode shows the chrome as an untextured surface with fixed metallic 0.9 and
        /// smoothness 0.92. Normal mode uses the chrome graph's built textures.
        /// </summary>
        protected void UpdateChromeMaterial() {
            if (chromeRenderer == null || chromeRenderer.sharedMaterial == null || chromeMG == null) {
                return;
            }
            UpdateMGProperties();

            if (paintMode == PaintModes.Paintshop) {
                // Albedo
                chromeRenderer.sharedMaterial.SetTexture(ShaderTexture.main, null);
                chromeRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
                // MetallicSmoothness
                chromeRenderer.sharedMaterial.DisableKeyword(ShaderKeyword.metallicSmoothness);
                chromeRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, null);
                chromeRenderer.sharedMaterial.SetFloat(ShaderParam.metallic, 0.9f);
                chromeRenderer.sharedMaterial.SetFloat(ShaderParam.smoothness, 0.92f);
            }
            else {
                // Albedo
                chromeRenderer.sharedMaterial.SetTexture(ShaderTexture.main, chromeMG.GetTexture("Albedo"));
                chromeRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
                // MetallicSmoothness
                chromeRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, chromeMG.GetTexture("MetallicSmoothness"));
                chromeRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.metallicSmoothness);
            }
        }

        /// <summary>
        /// Writes backing fields directly where the setters would raise invalid flags, so
        /// invalidMaterial is set by hand before the material is refreshed.
        /// </summary>
        protected override void SavePaintProperties() {
            savedColor = paintColor;
            savedStripeColor = stripecolor;
            savedStripeType = stripetype;
            savedDirt = Dirt;
            savedRust = Rust;
            savedWear = Wear;
            invalidMaterial = true;
            UpdateMaterial();
        }

        /// <summary>
        /// Restores the snapshot from SavePaintProperties or Repaint; like saving, it bypasses the
        /// colour and stripe setters and flags the material itself.
        /// </summary>
        protected override void ApplySavedProperties() {
            paintColor = savedColor;
            stripecolor = savedStripeColor;
            stripetype = savedStripeType;
            Dirt = savedDirt;
            Rust = savedRust;
            Wear = savedWear;
            invalidMaterial = true;
            UpdateMaterial();
        }
    }
}
