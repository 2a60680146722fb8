using System.Linq;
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
        private static readonly Color32 Rust = new Color32(107, 51, 22, 255);

        /// <summary>
        /// An inactive part with a renderer, a material and the shipped graph; the test activates it.
        /// </summary>
        private static T Part<T>(string graph) where T : VCompPaintable
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T part = go.AddComponent<T>();
            part.meshRenderer = go.AddComponent<MeshRenderer>();
            part.paintMaterial = new Material(Shader.Find("Standard"));
            part.materialGraph = Graph.Load("MaterialGraph/" + graph);
            return part;
        }

        private static Body PaintedBody()
        {
            Body body = Part<Body>("Body");
            body.cargoBoxes = new CargoBox[0];
            body.stripe1 = Resources.Load<TextAsset>("MaterialGraph/Stripes/Stripe1");
            body.stripe2 = Resources.Load<TextAsset>("MaterialGraph/Stripes/Stripe2");
            body.gameObject.SetActive(true);
            body.InitPaintMaterial();
            return body;
        }

        private static Texture2D Main(VCompPaintable part)
        {
            return (Texture2D)part.meshRenderer.sharedMaterial.GetTexture(ShaderTexture.main);
        }

        private static void AssertPixel(Color32 expected, Texture2D texture, int x, int y)
        {
            Color32 pixel = texture.GetPixel(x, y);
            Assert.Equal((expected.r, expected.g, expected.b, expected.a), (pixel.r, pixel.g, pixel.b, pixel.a));
        }

        private static Texture2D Filled(TextureFormat format, System.Func<int, int, Color32> colour)
        {
            var texture = new Texture2D(64, 64, format, false);
            texture.SetPixels32(Enumerable.Range(0, 64 * 64).Select(i => colour(i % 64, i / 64)).ToArray());
            return texture;
        }

        [Fact]
        public void BodyShowsPaintAndTheFlaggedStripeThenRustThenDirtOverIt()
        {
            Body body = PaintedBody();
            body.PaintColor = Color.red;
            body.Stripecolor = Color.white;
            body.Stripetype = 2;
            EngineHost.Step(1f / 60f);

            Material material = body.meshRenderer.sharedMaterial;
            Assert.Same(body.materialGraph.GetTexture("Albedo"), Main(body));
            Assert.Same(body.materialGraph.GetTexture("MetallicSmoothness"), material.GetTexture(ShaderTexture.metallicSmoothness));
            Assert.True(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));
            // Stripetype 2 turns on the second stripe (a band across rows 40 to 47), not the first
            // (a band down columns 26 to 37).
            AssertPixel(Color.white, Main(body), 5, 42);
            AssertPixel(Color.red, Main(body), 30, 10);

            body.Rust = 1f;
            EngineHost.Step(1f / 60f);
            AssertPixel(Rust, Main(body), 5, 42);
            AssertPixel(new Color32(0, 0, 0, 0), (Texture2D)material.GetTexture(ShaderTexture.metallicSmoothness), 5, 42);

            body.Dirt = 1f;
            EngineHost.Step(1f / 60f);
            AssertPixel(Body.dirtColor, Main(body), 5, 42);
            AssertPixel(Body.dirtColor, Main(body), 30, 10);
        }

        [Fact]
        public void BodyPaintshopPreviewsTheCleanPaintAndNormalRestoresTheSavedPaint()
        {
            Body body = PaintedBody();
            body.PaintColor = Color.red;
            EngineHost.Step(1f / 60f);

            body.PaintMode = PaintModes.Paintshop;
            body.PaintColor = Color.blue;
            body.Dirt = 1f;
            EngineHost.Step(1f / 60f);
            Material material = body.meshRenderer.sharedMaterial;
            Assert.Same(body.materialGraph.GetTexture("AlbedoSimple"), Main(body));
            AssertPixel(Color.blue, Main(body), 5, 10);
            AssertPixel(Color.black, Main(body), 30, 10);
            Assert.False(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));
            Assert.Equal(Body.smoothness, material.GetFloat(ShaderParam.smoothness));

            body.PaintMode = PaintModes.Normal;
            EngineHost.Step(1f / 60f);
            Assert.Equal(Color.red, body.PaintColor);
            Assert.Equal(0f, body.Dirt);
            Assert.Same(body.materialGraph.GetTexture("Albedo"), Main(body));
            AssertPixel(Color.red, Main(body), 5, 10);
        }

        [Fact]
        public void BedShowsDirtyPaintAndItsPaintshopShowsTheFlatColourUntilNormalRestoresIt()
        {
            Bed bed = Part<Bed>("Bed");
            bed.gameObject.SetActive(true);
            bed.InitPaintMaterial();
            bed.PaintColor = Color.green;
            bed.Dirt = 0.5f;
            bed.UpdateProceduralTextures();
            // Dirt 0.5 cubed covers 31/256 of the way from green to the dirt colour.
            var dirtyGreen = new Color32(17, 237, 11, 255);
            AssertPixel(dirtyGreen, Main(bed), 20, 20);

            bed.PaintMode = PaintModes.Paintshop;
            bed.PaintColor = Color.blue;
            bed.UpdateProceduralTextures();
            Material material = bed.meshRenderer.sharedMaterial;
            Assert.Null(material.GetTexture(ShaderTexture.main));
            Assert.Equal(Color.blue, material.GetColor(ShaderParam.color));
            Assert.False(material.IsKeywordEnabled(ShaderKeyword.metallicSmoothness));

            bed.PaintMode = PaintModes.Normal;
            bed.UpdateProceduralTextures();
            Assert.Equal(Color.white, material.GetColor(ShaderParam.color));
            Assert.Same(bed.materialGraph.GetTexture("Albedo"), Main(bed));
            AssertPixel(dirtyGreen, Main(bed), 20, 20);
        }

        [Fact]
        public void BedUsingItsMaskPaintsOnlyWhereTheMaskSays()
        {
            Bed bed = Part<Bed>("BedMasked");
            bed.usingMaskInMaterial = true;
            bed.baseTexture = Filled(TextureFormat.RGB24, (x, y) => new Color32(100, 100, 100, 255));
            bed.paintMask = Filled(TextureFormat.R8, (x, y) => new Color32((byte)(x < 32 ? 255 : 0), 0, 0, 255));
            bed.smoothness = Filled(TextureFormat.R8, (x, y) => new Color32(200, 0, 0, 255));
            bed.gameObject.SetActive(true);
            bed.InitPaintMaterial();

            bed.PaintMode = PaintModes.Paintshop;
            bed.PaintColor = Color.red;
            bed.UpdateProceduralTextures();
            Material material = bed.meshRenderer.sharedMaterial;
            Assert.Same(bed.materialGraph.GetTexture("AlbedoSimple"), Main(bed));
            AssertPixel(Color.red, Main(bed), 10, 30);
            AssertPixel(new Color32(100, 100, 100, 255), Main(bed), 50, 30);
            AssertPixel(new Color32(42, 0, 0, 200), (Texture2D)material.GetTexture(ShaderTexture.metallicSmoothness), 50, 30);

            bed.PaintMode = PaintModes.Normal;
            bed.UpdateProceduralTextures();
            Assert.Same(bed.materialGraph.GetTexture("Albedo"), Main(bed));
            AssertPixel(Color.yellow, Main(bed), 10, 30);
            AssertPixel(new Color32(100, 100, 100, 255), Main(bed), 50, 30);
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
            EngineHost.Run(0.1f, 1f / 60f);

            foreach (VCompPaintable part in parts)
            {
                Assert.Same(part.materialGraph.GetTexture("Albedo"), Main(part));
                AssertPixel(Color.blue, Main(part), 10, 10);
            }
        }
    }
}
