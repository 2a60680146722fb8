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
        /// Redland as the start program makes it with a new profile, entered in that game mode
        /// with the game clock at that hour, the player in a pickup of his own.
        /// </summary>
        private static void Level(float hour, GameController.Mode mode = GameController.Mode.DRIVE)
        {
            Profile.Instance.CreateProfile(1);
            GM.Instance.Player.car = VFactory.Instance.CreateCar("Pickup", "Ute");
            Profile.time = GM.OneDay + (hour - 8f) * GM.OneHour;
            GM.Instance.travelToGameMode = mode;
            DirtyRace.Start.Scenes.Create("Redland");
        }

        private static T Find<T>(string name) where T : Component
        {
            return GameObject.Find(name).GetComponent<T>();
        }

        private static float Vignette()
        {
            return Camera.main.GetComponent<PostProcessingBehaviour>().profile.vignette.settings.intensity;
        }

        [Fact]
        public void NightFallsOnTheSkyTheLightsAndThePostProcessing()
        {
            Level(20f);
            Run(0.1f);

            Assert.Contains("Time 20", events);
            Assert.Contains("TimeOfDay NIGHT", events);
            Assert.Contains("TimeOfDay_DayNight 0", events);
            Assert.Contains(events, e => e.StartsWith("TimeOfDay_Ambient "));
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.Equal(0.45f, Vignette(), 3);
            Assert.True(Find<Light>("StreetLamp").enabled);
            Assert.Equal(0.75f, Find<ReflectionProbe>("ReflectionProbe").intensity);
            Assert.Equal(new Color(1f, 0.85f, 0.6f), Find<MeshRenderer>("StreetLamp").material.GetColor("_EmissionColor"));
        }

        [Fact]
        public void WallClockAndHudClockShowTheGameClock()
        {
            Level(14.5f);
            GameObject clock = GameObject.Find("GarageClock");
            Transform hourHand = clock.transform.Find("HoursHandle");
            Text text = EngineHost.FindByPath("HUD/Clock").GetComponent<Text>();

            Run(0.1f);
            Assert.Equal("14:30", text.text);
            Assert.Equal("1430", string.Concat(Array.ConvertAll(clock.GetComponentsInChildren<TextMesh>(), t => t.text)));
            Assert.True(Quaternion.Angle(Quaternion.Euler(75f, 0f, 0f), hourHand.localRotation) < 0.1f);

            Profile.time = 2 * GM.OneDay + 17.1 * GM.OneHour;
            Run(0.1f);
            Assert.Equal("01:06", text.text);
        }

        [Fact]
        public void SceneryFollowsModeTrackAndQuality()
        {
            Level(12f);
            Terrain terrain = Find<Terrain>("Terrain");
            GameObject fence = EngineHost.FindByPath("RaceFence");
            Run(0.2f);
            Assert.Equal(1200f, terrain.basemapDistance);
            Assert.Equal(300f, terrain.treeBillboardDistance);
            Assert.True(terrain.enabled);
            Assert.False(fence.activeSelf);

            GM.Instance.gameController.SetMode(GameController.Mode.GARAGE);
            Run(0.2f);
            Assert.False(terrain.enabled);
            Assert.False(fence.activeSelf);

            // Redland's race fence stands in its races, where the terrain of the road is off
            GM.Instance.gameController.SwitchMode(GameController.Mode.RACE, false);
            Run(0.2f);
            Assert.True(fence.activeSelf);
            Assert.False(terrain.enabled);

            UI("Show", "Options");
            EngineHost.Click(EngineHost.FindByPath("Options/Scroll/Content/Graphics/Quality/Minus"));
            Assert.Equal(800f, terrain.basemapDistance);
            Assert.Equal(80, terrain.treeMaximumFullLODCount);
        }

        [Fact]
        public void TheWindFollowsTheEffectsVolume()
        {
            Level(12f);
            AudioSource wind = Find<EnvAudio>("Wind").sfx;
            AudioManager.Instance.SFXVolume = 0.8f;
            Assert.Equal(0.4f, wind.volume, 4);
            AudioManager.Instance.SFXVolume = 0.5f;
            Assert.Equal(0.25f, wind.volume, 4);
        }

        [Fact]
        public void AReadyRacePutsTheConeBackAndAChangeOfModeTheShopBoard()
        {
            Level(12f);
            Transform cone = GameObject.Find("Cone").transform;
            Transform board = GameObject.Find("ShopBoard").transform;
            Vector3 coneHome = cone.position, boardHome = board.position;
            cone.position = board.position = new Vector3(3f, 0f, 4f);

            GM.Instance.gameController.SwitchMode(GameController.Mode.RACE, false);
            Run(0.1f);
            Assert.Equal(boardHome, board.position);
            Assert.Equal(new Vector3(3f, 0f, 4f), cone.position);
            RaceManager.Instance.AddRace("TimeLap", false, "accept_practice");
            Run(0.1f);
            Assert.Equal(coneHome, cone.position);
        }

        [Fact]
        public void TheSkyKeepsInStepWithTheGameClockIntoTheNight()
        {
            Level(17.95f);
            Run(0.1f);
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);
            Run(10f);
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.Contains("Time 18", events);
            EnviroTime sky = EnviroSky.instance.GameTime;
            Assert.Equal(GM.Instance.Clock * 60f, sky.Hours * 60 + sky.Minutes + sky.Seconds / 60f, 0);
        }

        [Fact]
        public void WhileThePlayerSleepsTheSkyJumpsWithTheClockIntoTheMorning()
        {
            Level(22f, GameController.Mode.HOME);
            Run(0.1f);
            Assert.Equal(0.45f, Vignette(), 3);

            // the night passes in 5 s after the camera reaches the bed
            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/Sleep")));
            Run(0.9f + 2.5f);
            Assert.Equal(EnviroTime.TimeProgressMode.None, EnviroSky.instance.GameTime.ProgressTime);
            Assert.Equal(Mathf.Floor(GM.Instance.Clock), EnviroSky.instance.GameTime.Hours);
            Assert.InRange(GM.Instance.Clock, 2f, 4f);
            Run(2.6f);
            Assert.Equal(8, EnviroSky.instance.GameTime.Hours);
            Assert.Equal(GM.TimeOfDayEnum.DAY, GM.Instance.TimeOfDay);
            Assert.Equal(0.2f, Vignette(), 3);
            Assert.Equal(EnviroTime.TimeProgressMode.Simulated, EnviroSky.instance.GameTime.ProgressTime);
        }

        [Fact]
        public void StreetLightsShineOnlyWithinTheirQualityRangeAndInTheirModes()
        {
            Level(22f);
            Light street = Find<Light>("StreetLamp");
            Run(0.1f);
            Assert.True(street.enabled);
            QualitySettings.SetQualityLevel(0);
            Run(0.1f);
            Assert.False(street.enabled);
            QualitySettings.SetQualityLevel(3);
            Run(0.1f);
            Assert.True(street.enabled);
            GM.Instance.gameController.SetMode(GameController.Mode.HOME);
            Run(0.1f);
            Assert.False(street.enabled);
        }

        [Fact]
        public void ParticleTintsFollowTheAmbientLightAndTheSandstormTheSun()
        {
            Level(12f);
            Run(0.1f);
            Material smoke = Find<TOD_Particles>("ChimneySmoke").materials[0].material;
            ParticleSystem dust = GameObject.Find("Sandstorm/Dust").GetComponent<ParticleSystem>();
            Assert.Contains("TimeOfDay_Ambient 1", events);
            Assert.Equal(Color.white, smoke.GetColor("_TintColor"));
            Assert.Equal((Color32)new Color(0.85f, 0.6f, 0.35f), (Color32)dust.main.startColor.colorMin);
            Assert.Equal((Color32)new Color(0.7f, 0.45f, 0.25f), (Color32)dust.main.startColor.colorMax);

            UnityEngine.Object.Destroy(GameObject.Find("ChimneySmoke"));
            EngineHost.Step(1f / 60f);
            Assert.Equal(Color.grey, smoke.GetColor("_TintColor"));
        }
    }
}
