using System;
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The world of a level: the game clock and the time of day, the clocks, the scenery and the
    /// small parts of the level.
    /// </summary>
    public class WorldTests : Game, IDisposable
    {
        private readonly List<string> events = new List<string>();

        public WorldTests()
        {
            GM.OnGameEvent += Record;
        }

        public void Dispose()
        {
            GM.OnGameEvent -= Record;
        }

        private void Record(string eventName, string data)
        {
            events.Add(eventName + " " + data);
        }

        /// <summary>
        /// Adds a component to a new object with its inspector values set before it wakes.
        /// </summary>
        private static T Make<T>(string name, Action<T> setup = null, params Type[] others) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type other in others)
            {
                go.AddComponent(other);
            }
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        private static PostProcessingProfile Look(float vignette)
        {
            var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            var settings = profile.vignette.settings;
            settings.intensity = vignette;
            profile.vignette.settings = settings;
            return profile;
        }

        /// <summary>
        /// The sky, the main camera and the time of day manager, with the game clock at that hour.
        /// </summary>
        private static TimeOfDayManager Sky(float hour)
        {
            Profile.time = (hour - 8f) * GM.OneHour;
            Make<GameController>("GameController");
            Make<EnviroSky>("EnviroSky");
            Make<PostProcessingBehaviour>("Camera", c => { c.tag = "MainCamera"; c.profile = Look(0f); }, typeof(Camera));
            return Make<TimeOfDayManager>("TimeOfDayManager", t =>
            {
                t.profileDay = Look(0.1f);
                t.profileNight = Look(0.5f);
                t.profileGarageDay = Look(0.2f);
                t.profileGarageNight = Look(0.6f);
            });
        }

        private static float Vignette()
        {
            return Camera.main.GetComponent<PostProcessingBehaviour>().profile.vignette.settings.intensity;
        }

        [Fact]
        public void NightFallsOnTheSkyTheLightsAndThePostProcessing()
        {
            var street = Make<TOD_Light>("StreetLight", l => l.lightSource = l.GetComponent<Light>(), typeof(Light));
            var probe = Make<TOD_ReflectionProbe>("Probe", null, typeof(ReflectionProbe));
            var lamp = Make<TOD_Emission>("Lamp", e =>
            {
                e.nightColor = new Color(1f, 0.8f, 0.5f);
                e.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            }, typeof(MeshRenderer));
            Sky(20f);
            Run(0.1f);

            Assert.Contains("Time 20", events);
            Assert.Contains("TimeOfDay NIGHT", events);
            Assert.Contains("TimeOfDay_DayNight 0", events);
            Assert.Contains(events, e => e.StartsWith("TimeOfDay_Ambient "));
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.Equal(0.6f, Vignette(), 3);
            Assert.True(street.lightSource.enabled);
            Assert.Equal(0.75f, probe.GetComponent<ReflectionProbe>().intensity);
            Assert.Equal(new Color(1f, 0.8f, 0.5f), lamp.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
        }

        [Fact]
        public void WallClockAndHudClockShowTheGameClock()
        {
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            DirtyRace.Start.Scenes.Create("Redland");
            GameObject clock = GameObject.Find("GarageClock");
            Transform hourHand = clock.transform.Find("HoursHandle");
            Text text = EngineHost.FindByPath("HUD/Clock").GetComponent<Text>();

            Profile.time = 6.5 * GM.OneHour;
            Run(0.1f);
            Assert.Equal("14:30", text.text);
            Assert.Equal("1430", string.Concat(Array.ConvertAll(clock.GetComponentsInChildren<TextMesh>(), t => t.text)));
            Assert.True(Quaternion.Angle(Quaternion.Euler(75f, 0f, 0f), hourHand.localRotation) < 0.1f);

            Profile.time = GM.OneDay + 17.1 * GM.OneHour;
            Run(0.1f);
            Assert.Equal("01:06", text.text);
        }

        [Fact]
        public void SceneryFollowsModeQualityAndDistance()
        {
            QualitySettings.SetQualityLevel(0);
            Make<GameController>("GameController");
            var terrain = Make<ContentVisibility>("Terrain", null, typeof(Terrain)).GetComponent<Terrain>();
            Make<ContentManager>("ContentManager");
            var fence = Make<ContentVisibility2>("Fence");
            var tree = Make<ContentVisibility2>("Tree", c => c.minimumDistance = 100f);
            var camera = Make<Camera>("Camera", c => c.tag = "MainCamera");
            Assert.Equal(150f, terrain.basemapDistance);
            Assert.Equal(10f, terrain.treeBillboardDistance);

            GM.Instance.gameController.SetMode(GameController.Mode.GARAGE);
            Run(0.2f);
            Assert.False(fence.gameObject.activeSelf);
            Assert.False(terrain.enabled);

            GM.Instance.gameController.SetMode(GameController.Mode.DRIVE);
            camera.transform.position = new Vector3(0f, 0f, 150f);
            Run(0.2f);
            Assert.True(fence.gameObject.activeSelf);
            Assert.True(terrain.enabled);
            Assert.False(tree.gameObject.activeSelf);
            camera.transform.position = new Vector3(0f, 0f, 50f);
            Run(0.1f);
            Assert.True(tree.gameObject.activeSelf);

            QualitySettings.SetQualityLevel(4);
            GM.Instance.Event(GameEventType.GAME, "QualityChanged");
            Assert.Equal(800f, terrain.basemapDistance);
            Assert.Equal(80, terrain.treeMaximumFullLODCount);
        }

        [Fact]
        public void SmallPartsSoundRepositionersPathGraphAndFpsCounter()
        {
            AudioManager.Instance.SFXVolume = 0.8f;
            var sound = Make<EnvAudio>("Wind", e => { e.sfx = e.GetComponent<AudioSource>(); e.sfxOwnVolume = 0.5f; }, typeof(AudioSource));
            Assert.Equal(0.4f, sound.sfx.volume, 4);
            AudioManager.Instance.SFXVolume = 0.5f;
            Assert.Equal(0.25f, sound.sfx.volume, 4);

            var cone = Make<ObjectRepositioner>("Cone").transform;
            var board = Make<ObjectRepositionerDriveMode>("Board").transform;
            cone.position = board.position = new Vector3(3f, 0f, 4f);
            GM.Instance.Event(GameEventType.RACE, "Restart");
            GM.Instance.Event(GameEventType.GAME, "ResetShopBoard", "OtherBoard");
            Assert.Equal(Vector3.zero, cone.position);
            Assert.Equal(new Vector3(3f, 0f, 4f), board.position);
            GM.Instance.Event(GameEventType.GAME, "ResetShopBoard", "Board");
            Assert.Equal(Vector3.zero, board.position);

            var graph = new Graph();
            var nodes = new Node[3];
            for (int i = 0; i < 3; i++)
            {
                nodes[i] = new GameObject("Node" + i).AddComponent<Node>();
                nodes[i].transform.position = new Vector3(3f * i, 4f * i, 0f);
                graph.AddNode(nodes[i]);
            }
            var edge = new Edge { first = nodes[0].gameObject, second = nodes[1].gameObject };
            graph.AddEdge(edge);
            graph.AddEdge(new Edge { first = nodes[1].gameObject, second = nodes[2].gameObject });
            Assert.Equal(3, graph.nodeCount);
            Assert.Equal(2, graph.edgeCount);
            Assert.Equal(5f, edge.cost, 4);
            Assert.Equal(2, nodes[1].edges.Count);
            nodes[2].seen = true;
            nodes[2].path_from = nodes[1];
            nodes[2].cost = 7f;
            graph.ResetNodes();
            Assert.False(nodes[2].seen);
            Assert.Null(nodes[2].path_from);
            Assert.Equal(0f, nodes[2].cost);

            var fps = Make<FPSHUD>("FPS", f => f.updateInterval = 0.5f, typeof(Text));
            EngineHost.Step(1f / 60f);
            fps.fpsText.enabled = true;
            Run(1f);
            Assert.Equal("FPS:60 LPS:50", fps.fpsText.text);
            Assert.Equal(Color.green, fps.fpsText.color);
        }

        private static Gradient Plain(Color color)
        {
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(color, 0f) }, new[] { new GradientAlphaKey(1f, 0f) });
            return gradient;
        }

        [Fact]
        public void TheSkyKeepsInStepWithTheGameClockIntoTheNight()
        {
            Sky(17.95f);
            Run(0.1f);
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);
            Run(10f);
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.Contains("Time 18", events);
            EnviroTime sky = EnviroSky.instance.GameTime;
            Assert.Equal(GM.Instance.Clock * 60f, sky.Hours * 60 + sky.Minutes + sky.Seconds / 60f, 0);
        }

        [Fact]
        public void InRealTimeModeTheSkyJumpsWithTheClockAsSleepMovesIt()
        {
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            Sky(22f);
            Run(0.1f);
            Assert.Equal(0.5f, Vignette(), 3);

            GM.Instance.Event(GameEventType.UI, "TOD_EnableRealTimeMode");
            Profile.time += 10 * GM.OneHour;
            EngineHost.Step(1f / 60f);
            Assert.Equal(8, EnviroSky.instance.GameTime.Hours);
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);
            Assert.Equal(0.1f, Vignette(), 3);
            GM.Instance.Event(GameEventType.UI, "TOD_DisableRealTimeMode");
            EngineHost.Step(1f / 60f);
            Assert.Equal(EnviroTime.TimeProgressMode.Simulated, EnviroSky.instance.GameTime.ProgressTime);
        }

        [Fact]
        public void StreetLightsShineOnlyWithinTheirQualityRangeAndInTheirModes()
        {
            Sky(22f);
            var street = Make<TOD_Light>("StreetLight", l => l.lightSource = l.GetComponent<Light>(), typeof(Light));
            street.transform.position = new Vector3(0f, 0f, 100f);
            Run(0.1f);
            Assert.True(street.lightSource.enabled);
            QualitySettings.SetQualityLevel(0);
            Run(0.1f);
            Assert.False(street.lightSource.enabled);
            street.qualityIndependent = true;
            Run(0.1f);
            Assert.True(street.lightSource.enabled);
            GM.Instance.gameController.SetMode(GameController.Mode.HOME);
            Run(0.1f);
            Assert.False(street.lightSource.enabled);
        }

        [Fact]
        public void ParticleTintsFollowTheAmbientLightAndTheSandstormTheSun()
        {
            var smoke = new Material(Shader.Find("Particles/Additive"));
            smoke.SetColor("_TintColor", Color.grey);
            var particles = Make<TOD_Particles>("Smoke", p => p.materials.Add(new TOD_MaterialProperty { material = smoke, dayColor = Color.white, nightColor = Color.black }));
            GM.Instance.Event(GameEventType.GAME, "TimeOfDay_Ambient", "0.25");
            Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 1f), smoke.GetColor("_TintColor"));
            UnityEngine.Object.Destroy(particles.gameObject);
            EngineHost.Step(1f / 60f);
            Assert.Equal(Color.grey, smoke.GetColor("_TintColor"));

            Sky(12f);
            var storm = new GameObject("Sandstorm");
            storm.SetActive(false);
            var dust = new GameObject("Dust").AddComponent<ParticleSystem>();
            dust.transform.SetParent(storm.transform, false);
            var sandstorm = storm.AddComponent<TOD_Sandstorm>();
            sandstorm.startGradient2 = Plain(Color.yellow);
            sandstorm.endGradient2 = Plain(Color.red);
            storm.SetActive(true);
            Assert.Equal(Color.yellow, dust.main.startColor.colorMin);
            Assert.Equal(Color.red, dust.main.startColor.colorMax);
        }

        [Fact]
        public void InARaceSceneryFollowsTheTrackAndQuality()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("Redland");
            EngineHost.Step(1f / 60f);
            QualitySettings.SetQualityLevel(2);
            Make<ContentManager>("ContentManager");
            var home = Make<ContentVisibility2>("HomeTrackSign", c => c.raceRedland = true);
            var fine = Make<ContentVisibility2>("FineGrass", c => { c.raceRedland = true; c.minimumQuality = QualityType.GOOD; });
            var other = Make<ContentVisibility2>("GuttaSign", c => c.raceGutta = true);
            GM.Instance.travelToGameMode = GameController.Mode.RACE;
            Make<GameController>("GameController");
            Run(0.1f);
            Assert.True(home.gameObject.activeSelf);
            Assert.False(fine.gameObject.activeSelf);
            Assert.False(other.gameObject.activeSelf);
        }

        [Fact]
        public void TheDriversLightShinesFromSunsetOnlyWhileSeatedAndNotAtHome()
        {
            Make<GameController>("GameController");
            var avatar = Make<JALVIVIK.AvatarExtensions.Driving.DriverAvatar>("Driver", null, typeof(Light));
            var light = Make<TOD_DriverAvatarLight>("DriverLight", l => { l.driver = avatar; l.lightSource = avatar.GetComponent<Light>(); });
            GM.Instance.TimeOfDay = GM.TimeOfDayEnum.SUNSET;
            Run(0.5f);
            Assert.False(light.lightSource.enabled);
            avatar.Mode = JALVIVIK.AvatarExtensions.Driving.DriverAvatarModes.Driver;
            Run(0.5f);
            Assert.True(light.lightSource.enabled);
            GM.Instance.gameController.SetMode(GameController.Mode.HOME);
            Run(0.5f);
            Assert.False(light.lightSource.enabled);
        }
    }
}
