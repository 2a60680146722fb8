/*
 * Walks from boot through the title, a new profile and the intro into the garage while recording
 * every game event. It then presses Race and checks the switch to RACE, the remembered previous
 * mode, the announcement and the race lobby.
 */
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class LevelTests : Game
    {
        [Fact]
        public void TheRaceButtonTakesThePlayerToTheRacesOfTheLevelAndModeSwitchesAreAnnounced()
        {
            var events = new List<string>();
            // The delegate is kept in a variable so that the same one can be unsubscribed later.
            GM.GameEvent record = (name, data) => events.Add(name + " " + data);
            GM.OnGameEvent += record;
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
            // Entering a mode is announced by ChangeGameMode and then GameModeChanged, in that
            // order.
            Assert.Equal(new[] { "ChangeGameMode GARAGE", "GameModeChanged GARAGE" }, events.FindAll(e => e.Contains("GameMode")));

            UI("Race");
            EngineHost.Step(0.1f);
            // It is unsubscribed before the asserts, so a failing assert cannot leave the handler
            // attached to the static event.
            GM.OnGameEvent -= record;
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.PreviousMode);
            Assert.Contains("ChangeGameMode RACE", events);
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }
    }
}
