/*
 * Builds cars through VFactory and sets paint, stripe, rust and dirt on their paintable parts.
 * After each change it steps a frame, or for the bed calls UpdateProceduralTextures directly, and
 * then reads pixels back from the renderer's shared material. Albedo reads that material's main
 * texture. The tests compare it by reference with the material graph's named outputs to tell which
 * output the material is showing.
 */
using JALVIVIK.MaterialGraph;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// Painted parts build their textures through their shipped graph onto their own material,
    /// and switch between the Paintshop preview and the Normal look.
    /// </summary>
    public class PaintTests : Game
    {
        /// <summary>
        /// The albedo colour a fully rusted body shows.
        /// </summary>
        private static readonly Color32 Rust = new Color32(107, 51, 22, 255);

        /// <summary>
        /// The shipped part of that type on a new car of the blueprint, as VFactory builds it:
        /// the sedan's Body_sedan, the pickup's Bed_normal.
        /// </summary>
        private static T Part<T>(string blueprint) where T : VCompPaintable
        {
            return VFactory.Instance.CreateCar(blueprint, "Painted").GetComponentInChildren<T>();
        }

        private static Texture2D Albedo(VCompPaintable part)
        {
            return (Texture2D)part.meshRenderer.sharedMaterial.GetTexture(ShaderTexture.main);
        }

        /// <summary>
        /// Compares the four byte channels as one tuple, so a mismatch reports all of them. Color
        /// arguments convert to Color32 implicitly; for example, Color.red becomes (255, 0, 0,
        /// 255).
        /// </summary>
        private static void AssertPixel(Color32 expected, Texture2D texture, int x, int y)
        {
            Color32 pixel = texture.GetPixel(x, y);
            Assert.Equal((expected.r, expected.g, expected.b, expected.a), (pixel.r, pixel.g, pixel.b, pixel.a));
        }

        [Fact]
        public void BodyShowsPaintAndTheFlaggedStripeThenRustThenDirtOverIt()
        {
            Body body = Part<Body>("Sedan");
            body.PaintColor = Color.red;
            body.Stripecolor = Color.white;
            body.Stripetype = 2;
            // All properties are set first, then one frame is stepped before any texture is read.
            EngineHost.Step(1f / 60f);

            Material material = body.meshRenderer.sharedMaterial;
            // The material holds the graph's own texture objects, compared by reference, and has
            // the metallic-smoothness keyword enabled with them.
            Assert.Same(body.materialGraph.GetTexture("Albedo"), Albedo(body));
            Assert.Same(body.materialGraph.GetTexture("MetallicSmoothness"), material.GetTexture(ShaderTexture.metallicSmoothness));
            Assert.True(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));
            // Stripetype 2 turns on the second stripe (a band across rows 40 to 47), not the first
            // (a band down columns 26 to 37).
            AssertPixel(Color.white, Albedo(body), 5, 42);
            AssertPixel(Color.red, Albedo(body), 30, 10);

            // Full rust covers the stripe with the rust colour and makes metallic-smoothness zero
            // there.
            body.Rust = 1f;
            EngineHost.Step(1f / 60f);
            AssertPixel(Rust, Albedo(body), 5, 42);
            AssertPixel(new Color32(0, 0, 0, 0), (Texture2D)material.GetTexture(ShaderTexture.metallicSmoothness), 5, 42);

            // Full dirt covers both the stripe pixel and a plain paint pixel.
            body.Dirt = 1f;
            EngineHost.Step(1f / 60f);
            AssertPixel(Body.dirtColor, Albedo(body), 5, 42);
            AssertPixel(Body.dirtColor, Albedo(body), 30, 10);
        }

        [Fact]
        public void BodyPaintshopPreviewsTheCleanPaintAndNormalRestoresTheSavedPaint()
        {
            Body body = Part<Body>("Sedan");
            body.PaintColor = Color.red;
            EngineHost.Step(1f / 60f);

            // In Paintshop the material shows AlbedoSimple: the new colour with the dirt ignored,
            // metallic-smoothness switched off and the fixed Body.smoothness value. In this
            // preview, pixel (30, 10) reads black.
            body.PaintMode = PaintModes.Paintshop;
            body.PaintColor = Color.blue;
            body.Dirt = 1f;
            EngineHost.Step(1f / 60f);
            Material material = body.meshRenderer.sharedMaterial;
            Assert.Same(body.materialGraph.GetTexture("AlbedoSimple"), Albedo(body));
            AssertPixel(Color.blue, Albedo(body), 5, 10);
            AssertPixel(Color.black, Albedo(body), 30, 10);
            Assert.False(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));
            Assert.Equal(Body.smoothness, material.GetFloat(ShaderParam.smoothness));

            // Returning to Normal drops what was set in Paintshop: the earlier red comes back and
            // Dirt reads 0.
            body.PaintMode = PaintModes.Normal;
            EngineHost.Step(1f / 60f);
            Assert.Equal(Color.red, body.PaintColor);
            Assert.Equal(0f, body.Dirt);
            Assert.Same(body.materialGraph.GetTexture("Albedo"), Albedo(body));
            AssertPixel(Color.red, Albedo(body), 5, 10);
        }

        [Fact]
        public void BedShowsDirtyPaintAndItsPaintshopShowsTheFlatColourUntilNormalRestoresIt()
        {
            Bed bed = Part<Bed>("Pickup");
            bed.PaintColor = Color.green;
            bed.Dirt = 0.5f;
            bed.UpdateProceduralTextures();
            // Dirt 0.5 cubed covers 31/256 of the way from green to the dirt colour.
            var dirtyGreen = new Color32(17, 237, 11, 255);
            AssertPixel(dirtyGreen, Albedo(bed), 20, 20);

            // In Paintshop the bed clears its main texture and shows the flat colour through the
            // material's colour parameter.
            bed.PaintMode = PaintModes.Paintshop;
            bed.PaintColor = Color.blue;
            bed.UpdateProceduralTextures();
            Material material = bed.meshRenderer.sharedMaterial;
            Assert.Null(material.GetTexture(ShaderTexture.main));
            Assert.Equal(Color.blue, material.GetColor(ShaderParam.color));
            Assert.False(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));

            // Normal sets the colour back to white, so the regenerated albedo shows untinted, with
            // the same dirty green as before.
            bed.PaintMode = PaintModes.Normal;
            bed.UpdateProceduralTextures();
            Assert.Equal(Color.white, material.GetColor(ShaderParam.color));
            Assert.Same(bed.materialGraph.GetTexture("Albedo"), Albedo(bed));
            AssertPixel(dirtyGreen, Albedo(bed), 20, 20);
        }

        [Fact]
        public void RimWingAndAirIntakeOfABuiltCarWearTheirPaint()
        {
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Painted");
            VCompPaintable[] parts = { car.GetComponentInChildren<Rim>(), car.GetComponentInChildren<Wing>(), car.GetComponentInChildren<AirIntake>() };
            foreach (VCompPaintable part in parts)
            {
                part.PaintColor = Color.blue;
            }
            // Runs 0.1 seconds in 60 Hz steps, giving the whole built car several frames before
            // its parts are read.
            EngineHost.Run(0.1f, 1f / 60f);

            foreach (VCompPaintable part in parts)
            {
                Assert.Same(part.materialGraph.GetTexture("Albedo"), Albedo(part));
                AssertPixel(Color.blue, Albedo(part), 10, 10);
            }
        }
    }
}
