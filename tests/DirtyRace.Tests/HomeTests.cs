using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using DirtyRace.Start;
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
        /// Redland as the start program makes it, entered in home mode at that hour with the
        /// player in the car.
        /// </summary>
        private static CarLogic DriveHome(float hour)
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
            GM.Instance.Player.car = VFactory.Instance.CreateCar("Pickup", "Ute");
            Profile.time = GM.OneDay + (hour - 8f) * GM.OneHour;
            GM.Instance.travelToGameMode = GameController.Mode.HOME;
            Scenes.Create("Redland");
            EngineHost.Step(1f / 60f);
            return GM.Instance.Player.car;
        }

        [Fact]
        public void ThePlayerParksAtHomeSleepsTheNightThroughAndDrivesOut()
        {
            CarLogic car = DriveHome(22f);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal(car.name, ParkingManager.Instance.GetCarForPlace("motel_0"));
            Assert.Equal(AIMode.Stop, car.AiMode);
            Assert.Equal("HOME", Profile.lastMode);
            Assert.True(EngineHost.FindByPath("HomeUI/Image_Drive").GetComponent<Image>().enabled);
            Assert.False(EngineHost.FindByPath("HomeUI/Image_Walk").GetComponent<Image>().enabled);
            Vector3 homeView = Camera.main.transform.position;
            GameObject light = GameObject.Find("HomeMode/Motel/Light");

            // the sleep button: the camera eases to the bed, and the night passes in 5 s
            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/Sleep")));
            Run(0.9f);
            Assert.Equal(GameObject.Find("CameraSleepPosition").transform.position, Camera.main.transform.position);
            Assert.False(light.activeSelf);
            Assert.False(Shown("HomeUI"));
            Assert.True(Shown("ProgressSleep"));
            Run(5.1f);
            Assert.Equal(8f, GM.Instance.Clock, 1);
            Assert.Equal(2.0, Profile.time / GM.OneDay, 2);
            Assert.True(light.activeSelf);
            Run(0.9f);
            Assert.Equal(homeView, Camera.main.transform.position);
            Assert.True(Shown("HomeUI"));
            Assert.Null(GameObject.Find("ProgressSleep"));

            Assert.True(EngineHost.Click(EngineHost.FindByPath("HomeUI/LeaveHome")));
            EngineHost.Step(1f / 60f);
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("", ParkingManager.Instance.GetCarForPlace("motel_0"));
            Assert.Equal(GameObject.Find("ExitPosition").transform.position, car.transform.position);
            Assert.Equal(AIMode.Player, car.AiMode);
            Assert.Null(GameObject.Find("HomeUI"));
        }

        [Fact]
        public void SleepEndsAtTwoInTheAfternoonFromThreeToNineAndAtEightInTheEveningFromNineToThree()
        {
            DriveHome(3f);
            foreach (var (from, to) in new[] { (3f, 14f), (8.5f, 14f), (9f, 20f), (14.5f, 20f) })
            {
                double start = Profile.time = GM.OneDay + (from - 8f) * GM.OneHour;
                float hours = (to - from + 24f) % 24f;
                UI("sleep");
                Run(0.8f + hours * 0.5f + 1f);
                Assert.Equal(to, GM.Instance.Clock, 1);
                Assert.InRange((Profile.time - start) / GM.OneHour - hours, 0.0, 0.05);
            }
            UI("leave_home");
        }
    }
}
