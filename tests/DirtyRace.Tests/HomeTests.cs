using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// Home: the player drives in and parks, sleeps until the next wake time with the game clock
    /// running on, and drives out again.
    /// </summary>
    public class HomeTests : Game
    {
        /// <summary>
        /// A new profile's first car, bought from the newspaper, driven out on the road by the map
        /// and in at the motel in the morning of the first day.
        /// </summary>
        private static CarLogic DriveHome()
        {
            GarageTests.FreeGarage();
            ToTheRoad();
            Run(0.5f);
            CarLogic car = GM.Instance.Player.car;
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", car.GetComponentInChildren<Collider>());
            EngineHost.Step(1f / 60f);
            return car;
        }

        [Fact]
        public void ThePlayerParksAtHomeSleepsUntilTheNextWakeTimeAndDrivesOut()
        {
            CarLogic car = DriveHome();
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal(car.name, ParkingManager.Instance.GetCarForPlace("motel_0"));
            Assert.Equal(AIMode.Stop, car.AiMode);
            Assert.Equal("HOME", Profile.lastMode);
            Assert.True(EngineHost.FindByPath("HomeUI/Image_Drive").GetComponent<Image>().enabled);
            Assert.False(EngineHost.FindByPath("HomeUI/Image_Walk").GetComponent<Image>().enabled);
            Vector3 homeView = Camera.main.transform.position;
            GameObject light = GameObject.Find("HomeMode/Motel/Light");

            // the sleep button: the camera eases to the bed, and the morning passes in 3 s
            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/Sleep")));
            Run(0.9f);
            Assert.Equal(GameObject.Find("CameraSleepPosition").transform.position, Camera.main.transform.position);
            Assert.False(light.activeSelf);
            Assert.False(Shown("HomeUI"));
            Assert.True(Shown("ProgressSleep"));
            Run(3.1f);
            Assert.Equal(14f, GM.Instance.Clock, 1);
            Assert.Equal(0.25, Profile.time / GM.OneDay, 2);
            Assert.True(light.activeSelf);
            Run(0.9f);
            Assert.Equal(homeView, Camera.main.transform.position);
            Assert.True(Shown("HomeUI"));
            Assert.Null(GameObject.Find("ProgressSleep"));
            // from the afternoon the sleep runs to eight in the evening, from the evening to eight the next morning
            foreach (float to in new[] { 20f, 8f })
            {
                double start = Profile.time;
                float hours = (to - GM.Instance.Clock + 24f) % 24f;
                EngineHost.Click(EngineHost.FindByPath("HomeUI/Sleep"));
                Run(0.8f + hours * 0.5f + 1f);
                Assert.Equal(to, GM.Instance.Clock, 1);
                Assert.InRange((Profile.time - start) / GM.OneHour - hours, 0.0, 0.05);
            }

            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/LeaveHome")));
            EngineHost.Step(1f / 60f);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("", ParkingManager.Instance.GetCarForPlace("motel_0"));
            Assert.Equal(GameObject.Find("ExitPosition").transform.position, car.transform.position);
            Assert.Equal(AIMode.Player, car.AiMode);
            Assert.Null(GameObject.Find("HomeUI"));
        }
    }
}
