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
        /// Waits for the game clock to pass that hour (of the next day once it is past) by a few
        /// game seconds: an hour is 150 s of play.
        /// </summary>
        internal static void WaitUntil(float hour)
        {
            Run(((hour - GM.Instance.Clock + 24f) % 24f) * 150f + 0.2f);
        }

        /// <summary>
        /// A new profile in the garage, played until the game clock passes that hour.
        /// </summary>
        private static void Level(float hour)
        {
            GarageTests.NewProfile(false);
            WaitUntil(hour);
        }

        /// <summary>
        /// Steps the quality that many times by the options' button, the options opened by the main
        /// menu's Settings and both closed again.
        /// </summary>
        private static void Quality(string button, int clicks)
        {
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("MainMenu/Settings");
            for (int i = 0; i < clicks; i++)
            {
                Assert.True(EngineHost.Click(EngineHost.FindByPath("Options/Scroll/Content/Graphics/Quality/" + button)));
            }
            GarageTests.Click("Options/Close");
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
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

            WaitUntil(1.1f);
            Assert.Equal("01:06", text.text);
        }

        [Fact]
        public void SceneryFollowsModeTrackAndQuality()
        {
            GarageTests.FreeGarage();
            Terrain terrain = Find<Terrain>("Terrain");
            GameObject fence = EngineHost.FindByPath("RaceFence");
            Assert.False(terrain.enabled || fence.activeSelf);

            // Redland's race fence stands in its races, where the terrain of the road is off
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            Assert.True(fence.activeSelf && !terrain.enabled);

            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("RaceMenu/LeaveTrack");
            Assert.Equal((1200f, 300f), (terrain.basemapDistance, terrain.treeBillboardDistance));
            Assert.True(terrain.enabled && !fence.activeSelf);

            UI("Show", "Options");
            EngineHost.Click(EngineHost.FindByPath("Options/Scroll/Content/Graphics/Quality/Minus"));
            Assert.Equal(800f, terrain.basemapDistance);
            Assert.Equal(80, terrain.treeMaximumFullLODCount);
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
            // the first car driven in at the motel, where the player stays until eight in the evening
            CarLogic car = GarageTests.FreeGarage();
            ToTheRoad();
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", car.GetComponentInChildren<Collider>());
            WaitUntil(20f);
            Assert.Equal(20f, GM.Instance.Clock, 1);
            Assert.Equal(0.45f, Vignette(), 3);

            // the night passes in 6 s after the camera reaches the bed
            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/Sleep")));
            Run(0.9f + 3.5f);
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
            // the first car, at night out on the road by the map
            CarLogic car = GarageTests.FreeGarage();
            WaitUntil(22f);
            ToTheRoad();
            Run(0.5f);
            Light street = Find<Light>("StreetLamp");
            Assert.True(street.enabled);
            // from the top quality to the lowest, and up to the middle
            Quality("Minus", 5);
            Assert.False(street.enabled);
            Quality("Plus", 3);
            Assert.True(street.enabled);
            // driven in at the motel, home
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", car.GetComponentInChildren<Collider>());
            Run(0.1f);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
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
