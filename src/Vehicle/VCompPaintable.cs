/*
 * Holds the paint color, dirt, wear and rust of a vehicle part and switches its material between
 * two modes. In Paintshop the renderer shows a flat color using Body's metallic and smoothness
 * values; in Normal a per-part material graph builds Albedo and MetallicSmoothness textures.
 * Setters only mark the material invalid, and UpdateProceduralTextures, called repeatedly, acts on
 * that flag: it refreshes the flat color or starts a graph build, then applies the textures once
 * the graph reports finished. InitPaintMaterial must run first to create the material copy and the
 * graph instance, and SetProp and GetProp carry the values through VProp.
 */
using UnityEngine;
using JALVIVIK.MaterialGraph;

namespace JALVIVIK.Vehicle
{
    public class VCompPaintable : VComp
    {
        /// <summary>
        /// The side effects run before paintMode is assigned, so ApplySavedProperties and
        /// SavePaintProperties still see the previous mode. Any value other than Normal or
        /// Paintshop only changes the mode. The property has no getter.
        /// </summary>
        public PaintModes PaintMode { 
            set {
                if (value == PaintModes.Normal) {
                    ApplySavedProperties();
                }
                else if (value == PaintModes.Paintshop) {
                    SavePaintProperties();
                }
                paintMode = value;
            }
        }

        public float Dirt {
            get {
                return dirt;
            }
            set {
                // The comparison uses the unclamped value: with dirt already at 1, setting 1.5
                // still flags the material although dirt stays 1. Outside Normal mode, or without
                // a renderer, the flag is left unchanged. Wear and Rust follow the same rule.
                if (value != dirt && paintMode == PaintModes.Normal && meshRenderer != null) {
                    invalidMaterial = true;
                }
                dirt = Mathf.Clamp01(value);
            }
        }
        public float Wear {
            get {
                return wear;
            }
            set {
                if (value != wear && paintMode == PaintModes.Normal && meshRenderer != null) {
                    invalidMaterial = true;
                }
                wear = Mathf.Clamp01(value);
            }
        }
        public float Rust {
            get {
                return rust;
            }
            set {
                if (value != rust && paintMode == PaintModes.Normal && meshRenderer != null) {
                    invalidMaterial = true;
                }
                rust = Mathf.Clamp01(value);
            }
        }
        public Color Dirtcolor {
            get {
                return dirtcolor;
            }
            set {
                // Unlike the float setters, this flags the material on any assignment in Normal
                // mode, even when the color is unchanged.
                if (paintMode == PaintModes.Normal && meshRenderer != null) {
                    invalidMaterial = true;
                }
                dirtcolor = value;
            }
        }
        public Color PaintColor {
            get {
                return paintColor;
            }
            set {
                // Flags the material in either mode and without a renderer, but only when the
                // color actually changes.
                if (value != paintColor) {
                    invalidMaterial = true;
                }
                paintColor = value;
            }
        }
        public bool isPaintable = true;

        /// <summary>
        /// The part starts in Paintshop, so dirt and wear changes made before InitPaintMaterial
        /// leave the flag alone; the flag itself starts true.
        /// </summary>
        protected PaintModes paintMode = PaintModes.Paintshop;
        private Color dirtcolor = new Color(0.254901975f, 0.117647059f, 0.0117647061f, 1f);
        private float dirt;
        private float wear;
        private float rust;
        /// <summary>
        /// Snapshot taken on entering Paintshop and restored on returning to Normal.
        /// </summary>
        protected float savedDirt;
        protected float savedWear;
        [SerializeField] protected Color paintColor = Color.yellow;
        protected Color savedColor = Color.black;

        public Graph materialGraph;
        public Material paintMaterial;
        public MeshRenderer meshRenderer;
        public Texture2D dirtMask;

        protected bool invalidMaterial = true;
        /// <summary>
        /// True while a graph build started by UpdateProceduralTextures is waiting to be finalized.
        /// </summary>
        private bool processing;

        /// <summary>
        /// Needs meshRenderer and paintMaterial set when isPaintable is true. Assigns a new copy of
        /// paintMaterial to the renderer and replaces materialGraph with a fresh instance, so later
        /// edits affect only this part. Renders once in Paintshop to put the flat color on the
        /// material, then sets invalidMaterial and switches to Normal, so the next
        /// UpdateProceduralTextures starts a texture build.
        /// </summary>
        public virtual void InitPaintMaterial() {
            if (!isPaintable) {
                return;
            }
            bool playing = Application.isPlaying;
            meshRenderer.material = new Material(paintMaterial);
            if (materialGraph != null) {
                materialGraph = Graph.CreateInstance(materialGraph);
                materialGraph.SetColor("MainColor", paintColor);
                if (dirtMask != null) {
                    materialGraph.SetTexture("DirtMask", dirtMask);
                }
            }
            paintMode = PaintModes.Paintshop;
            UpdateMaterial();
            invalidMaterial = true;
            paintMode = PaintModes.Normal;
        }

        /// <summary>
        /// Releases the per-part graph instance and material copy created in InitPaintMaterial.
        /// </summary>
        private void OnDestroy() {
            if (materialGraph != null) {
                Graph.DestroyInstance(materialGraph);
            }
            if (meshRenderer != null) {
                Destroy(meshRenderer.material);
            }
        }

        /// <summary>
        /// Returns at once for an unchanged color. Otherwise, when both renderer and graph exist,
        /// it pushes the color into the graph and refreshes the material immediately.
        /// </summary>
        public void SetColor(Color color) {
            if (color == paintColor) {
                return;
            }
            paintColor = color;
            if (meshRenderer != null && materialGraph != null) {
                UpdateMGProperties();
                UpdateMaterial();
            }
        }

        /// <summary>
        /// Does nothing without a renderer, a material or a graph, so a part with no graph keeps
        /// whatever paintMaterial shows. Paintshop clears both textures and disables the keyword to
        /// get a flat color. Normal reads the graph's textures, which must already be built.
        /// </summary>
        protected virtual void UpdateMaterial() {
            if (meshRenderer == null || meshRenderer.sharedMaterial == null || materialGraph == null) {
                return;
            }
            if (paintMode == PaintModes.Paintshop) {
                UpdateMGProperties();
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, null);
                meshRenderer.sharedMaterial.SetColor(ShaderParam.color, paintColor);
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, null);
                meshRenderer.sharedMaterial.DisableKeyword(ShaderKeyword.metallicSmoothness);
                meshRenderer.sharedMaterial.SetFloat(ShaderParam.metallic, Body.metallic);
                meshRenderer.sharedMaterial.SetFloat(ShaderParam.smoothness, Body.smoothness);
            }
            else {
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.main, materialGraph.GetTexture("Albedo"));
                meshRenderer.sharedMaterial.SetColor(ShaderParam.color, Color.white);
                meshRenderer.sharedMaterial.SetTexture(ShaderTexture.metallicSmoothness, materialGraph.GetTexture("MetallicSmoothness"));
                meshRenderer.sharedMaterial.EnableKeyword(ShaderKeyword.metallicSmoothness);
            }
        }

        /// <summary>
        /// In Paintshop an invalid material is redrawn at once and processing is cleared, which
        /// drops any pending build result. In Normal a build starts only when the material is
        /// invalid, the graph is not finished and no build is pending. The last block finalizes and
        /// applies the textures once the graph reports finished; if the build completes inside
        /// BuildTextures, this happens in the same call.
        /// </summary>
        public virtual void UpdateProceduralTextures() {
            if (paintMode == PaintModes.Paintshop) {
                if (invalidMaterial) {
                    UpdateMGProperties();
                    UpdateMaterial();
                    invalidMaterial = false;
                    processing = false;
                }
            }
            else if (paintMode == PaintModes.Normal && invalidMaterial) {
                if (materialGraph != null && !materialGraph.finished && processing == false) {
                    UpdateMGProperties();
                    materialGraph.BuildTextures();
                    invalidMaterial = false;
                    processing = true;
                }
            }
            if (materialGraph != null && materialGraph.finished && processing == true) {
                processing = false;
                materialGraph.FinalizeGraph();
                UpdateMaterial();
            }
        }

        protected virtual void UpdateMGProperties() {
            if (isPaintable && materialGraph != null) {
                materialGraph.SetColor("MainColor", paintColor);
                // The dirt color sent to the graph comes from Body.dirtColor, not from this part's
                // Dirtcolor field.
                materialGraph.SetColor("DirtColor", Body.dirtColor);
                materialGraph.SetFloat("DirtLevel", Dirt);
            }
        }

        protected override void InternalCommand(InternalCommandType command) {
            switch (command) {
                case InternalCommandType.Paint:
                    // Paint sets the saved dirt and wear to zero, so the next switch back to
                    // Normal restores the part clean in its current color.
                    savedColor = paintColor;
                    savedDirt = 0;
                    savedWear = 0;
                    SetColor(paintColor);
                    break;
                case InternalCommandType.Clean:
                    Dirt = 0;
                    break;
                case InternalCommandType.UpdateMaterials:
                    // Adds the Stats part's dirt and wear when each is at least 0.001. The setters
                    // clamp, so 0.95 plus 0.1 gives 1.
                    Stats stats = (Stats)car.Get("Stats", "Root");
                    if (stats != null) {
                        if (stats.Dirt >= 0.001f) Dirt += stats.Dirt;
                        if (stats.Wear >= 0.001f) Wear += stats.Wear;
                    }
                    break;
            }
        }

        public override void SetProp(VProp newProp) {
            // Any exception from the base call or the paint keys is swallowed, and values applied
            // before the throw stay in place.
            try {
                base.SetProp(newProp);
                GetPaintProperties(ref newProp);
            }
            catch { }
        }

        public override VProp GetProp() {
            var prop = base.GetProp();
            SetPaintProperties(ref prop);
            return prop;
        }

        /// <summary>
        /// Reads from prop into this part through the setters, with the current values as defaults,
        /// so absent keys keep them. The key names must match those in SetPaintProperties.
        /// </summary>
        protected virtual void GetPaintProperties(ref VProp prop) {
            PaintColor = prop.GetColor("Paintcolor", PaintColor);
            Dirtcolor = prop.GetColor("Dirtcolor", Dirtcolor);
            Dirt = prop.GetFloat("Dirt", Dirt);
            Wear = prop.GetFloat("Wear", Wear);
            Rust = prop.GetFloat("Rust", Rust);
        }

        /// <summary>
        /// Writes this part's raw values into prop under the same keys that GetPaintProperties
        /// reads.
        /// </summary>
        protected virtual void SetPaintProperties(ref VProp prop) {
            prop.SetColor("Paintcolor", PaintColor);
            prop.SetColor("Dirtcolor", Dirtcolor);
            prop.SetFloat("Dirt", dirt);
            prop.SetFloat("Wear", wear);
            prop.SetFloat("Rust", rust);
        }

        protected virtual void SavePaintProperties() {
            savedColor = paintColor;
            savedDirt = Dirt;
            savedWear = Wear;
            invalidMaterial = true;
            UpdateMaterial();
        }

        protected virtual void ApplySavedProperties() {
            paintColor = savedColor;
            Dirt = savedDirt;
            Wear = savedWear;
            invalidMaterial = true;
            SetColor(paintColor);
        }
    }
}
