using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class LevelTests : Game
    {
        [Fact]
        public void TheLoadedProfilesCarStandsInTheGarageAndModeSwitchesAreAnnounced()
        {
            Profile.Instance.CreateProfile(1);
            Profile.Instance.Name = "Flo";
            Profile.Instance.AddCar("Ute");
            CarLogic built = VFactory.Instance.CreateCar("Pickup", "Ute");
            VFactory.Instance.Save(built);
            GM.Instance.loadedCars["Ute"] = built;
            GM.Instance.Player.SetActiveCar("Ute");
            Profile.Instance.Save();
            GM.Instance.Player.RemoveCars();

            EngineHost.Reset();
            var events = new List<string>();
            GM.GameEvent record = (name, data) => events.Add(name + " " + data);
            GM.OnGameEvent += record;
            Boot();
            Run(1.2f);
            UI("Next");
            UI("SelectProfile", "1");
            UI("Profile", "AnswerB");
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);

            CarLogic car = GM.Instance.Player.car;
            Assert.Equal("Ute", car.Name);
            Assert.Equal(GameObject.Find("garage_0").transform.position, car.transform.position);
            Assert.Equal(AIMode.Parking, car.AiMode);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(new[] { "ChangeGameMode GARAGE", "GameModeChanged GARAGE" }, events.FindAll(e => e.Contains("GameMode")));

            GM.Instance.gameController.SetMode(GameController.Mode.DRIVE);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.PreviousMode);
            GM.OnGameEvent -= record;
            Assert.Contains("ChangeGameMode DRIVE", events);
        }

        [Fact]
        public void TheRaceButtonTakesThePlayerToTheRacesOfTheLevel()
        {
            Boot();
            Run(1.2f);
            UI("Next");
            Input.TypeText("Gus");
            EngineHost.Step(0.1f);
            UI("Profile", "AnswerB");
            UI("Next");
            Input.PressKey(KeyCode.Space);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);

            UI("Race");
            EngineHost.Step(0.1f);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }
    }
}
