using System;
using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The missions as the garage offers them, driven by the game events their steps wait for.
    /// </summary>
    public class MissionTests : Game, IDisposable
    {
        private static MissionControl MC
        {
            get { return MissionControl.Instance; }
        }

        public MissionTests()
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
            VFactory.Instance.Reset();
        }

        public void Dispose()
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
        }

        /// <summary>
        /// Saves the profile "Flo" (set up by setup) and loads it into the garage, as a restart.
        /// </summary>
        private static void Garage(Action setup = null, bool create = true)
        {
            if (create)
            {
                Profile.Instance.CreateProfile(1);
                Profile.Instance.Name = "Flo";
                setup?.Invoke();
            }
            Restart();
        }

        private static void Seen(string mission, Mission.Result result, int runs = 0, double lastEnd = 0)
        {
            MC.completedMissions[mission] = new Mission.SaveData(runs, 0, 0, 0, 0, lastEnd, result);
        }

        /// <summary>
        /// A car of the player's, built from a blueprint and standing in the garage as the active car.
        /// </summary>
        private static CarLogic OwnCar(string blueprint, string name)
        {
            CarLogic car = VFactory.Instance.CreateCar(blueprint, name);
            VFactory.Instance.Save(car);
            Profile.Instance.AddCar(name);
            GM.Instance.loadedCars[name] = car;
            return GM.Instance.Player.SetActiveCar(name);
        }

        private static void Car(string name, string data = "")
        {
            GM.Instance.Event(GameEventType.CAR, name, data);
            EngineHost.Step(1f / 60f);
        }

        private static T Part<T>(CarLogic car) where T : VComp
        {
            return car.GetComponentInChildren<T>(true);
        }

        private const string Box = "Game/Canvas/Dialogs/DialogBox/";
        private const string Bubble = "Game/Canvas/Dialogs/SpeechBubble/";

        /// <summary>
        /// Reads the remarks on screen until the dialog box comes; its question.
        /// </summary>
        private static string Question()
        {
            for (int i = 0; i < 10 && !Shown("DialogBox"); i++)
            {
                EngineHost.Click(EngineHost.FindByPath(Bubble.TrimEnd('/')));
                Run(0.1f);
            }
            return TextAt(Box + "Message");
        }

        /// <summary>
        /// Clicks the answer n of the dialog box once it comes; its question.
        /// </summary>
        private static string Answer(int n)
        {
            string question = Question();
            Assert.True(EngineHost.Click(EngineHost.FindByPath(Box + "Action" + n)));
            Run(0.1f);
            return question;
        }

        /// <summary>
        /// The car drives onto the level's spot of that name.
        /// </summary>
        private static void Drive(CarLogic car, string spot)
        {
            EngineHost.SendMessage(GameObject.Find(spot), "OnTriggerEnter", car.GetComponentInChildren<Collider>());
            Run(0.1f);
        }

        private static void Escape()
        {
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
        }

        [Fact]
        public void ANewProfileGetsTheTutorialThenTheFirstCarWhichResumesAfterARestartAndTheNotepadShowsTheResult()
        {
            Garage();
            Assert.Equal("Tutorial", MC.MissionName);
            Profile.balance = 5000;
            Run(0.1f);
            ParkingManager.Instance.GetParkingHouse("garage").storage = "7,8";
            GM.Instance.Player.Balance -= 1200;

            UI("Show", "MissionInfo");
            Assert.Equal("Charlie", TextAt("MissionInfo/Labels/Customer_value"));
            Assert.True(EngineHost.FindByPath("MissionInfo/Cancel").activeSelf);
            UI("tutorial_cancel");
            Assert.Equal(5000, GM.Instance.Player.Balance);
            Assert.Equal("", ParkingManager.Instance.GetParkingHouse("garage").storage);
            Assert.Equal(Mission.Result.SKIPPED, MC.completedMissions["Tutorial"].lastResult);
            UI("Hide", "MissionInfo");
            Assert.Equal("Tutorial", MC.MissionName);

            // a notepad opened on an ended mission shows its result; closing it retires the mission
            UI("Show", "MissionInfo");
            Assert.Equal("Skipped", TextAt("MissionInfo/Result"));
            Assert.False(EngineHost.FindByPath("MissionInfo/Cancel").activeSelf);
            UI("Hide", "MissionInfo");
            Assert.Equal("BuyFirstCar", MC.MissionName);
            Run(0.2f);
            UI("getfirstcar_start");
            Assert.Equal(1, MC.Mission.stateId);

            Garage(create: false);
            Assert.Equal("BuyFirstCar", MC.MissionName);
            Assert.Equal(1, MC.Mission.stateId);
            Assert.Equal(Mission.TaskState.UNFINISHED, MC.Mission.GetSemaphoreValue("testrun"));
        }

        [Fact]
        public void ATutorialSkippedByItsAnswerIsRecordedOnceAndItsNotepadTakesTheClicksUntilClosed()
        {
            Garage();
            Run(0.2f);
            Answer(1);
            Mission.SaveData record = MC.completedMissions["Tutorial"];
            Assert.Equal((0, 0, 1, 0), (record.successes, record.fails, record.skips, record.timeouts));
            // the notepad shows the skip; the ended tutorial stays until the notepad is closed
            Assert.True(Shown("MissionInfo"));
            Assert.False(GM.Instance.IsValidClick);
            Assert.Equal("Tutorial", MC.MissionName);
            Escape();
            Assert.Equal("BuyFirstCar", MC.MissionName);
            Assert.True(GM.Instance.IsValidClick);
        }

        [Fact]
        public void TheTutorialsAnswersLeadThePlayerOnToTheCar()
        {
            Garage();
            Run(0.2f);
            Answer(2);
            // the look-around box comes first, before the step's hint
            Assert.False(Shown("SpeechBubble"));
            Assert.StartsWith("Have a look around first.", Answer(1));
            Assert.Equal("Buy the marked car in the newspaper.", TextAt(Bubble + "Message"));

            // with the car in the garage, a second one is refused, and the answer leads to the car
            OwnCar("Sedan", "Sedan");
            Assert.False(MC.Mission.AllowToBuy(GM.Instance.Newspaper.Get("newspaper_used.Sedan"), true));
            Answer(1);
            Assert.Equal("Check the car: press the car button.", TextAt(Bubble + "Message"));
        }

        [Fact]
        public void AFirstCarOfAnotherModelThanTheStartCarIsTheFirstCarMissionsCar()
        {
            Garage(() =>
            {
                Seen("Tutorial", Mission.Result.COMPLETED);
                OwnCar("Sedan", "Sedan");
            });
            Run(0.1f);
            Assert.Equal("BuyFirstCar", MC.MissionName);
            Assert.Equal("Sedan", MC.Mission.missionCar);
            Assert.False(MC.Mission.AllowToSell(GM.Instance.Player.car));
        }

        [Fact]
        public void AfterTheStartersTheMostFrequentValidNewMissionComesThenTheLeastRepeatedWhoseCooldownIsOver()
        {
            Garage(() =>
            {
                Profile.time = 10 * GM.OneDay;
                Profile.Instance.skill = Driver.Skills.AMATEUR;
                Seen("Tutorial", Mission.Result.COMPLETED);
                Seen("BuyFirstCar", Mission.Result.COMPLETED);
            });
            Assert.Equal("DealerFamilyLow", MC.MissionName);

            Garage(() =>
            {
                Profile.time = 10 * GM.OneDay;
                MC.LastMissionTime = 0;
                foreach (string mission in "common.mission.missions".i18n().Split(','))
                {
                    Seen(mission, Mission.Result.COMPLETED, 6);
                }
                // two runs at frequency 2 count one repeat; the family order's cooldown is not over
                Seen("DealerWorkerMedium", Mission.Result.FAILED, 2);
                Seen("DealerFamilyLow", Mission.Result.FAILED, 0, 9 * GM.OneDay);
            });
            Assert.Equal("DealerWorkerMedium", MC.MissionName);
        }

        [Fact]
        public void TheFirstCarIsTestDrivenRestoredAfterTheLapsFixedToTheListAndWonOnTheTrack()
        {
            CarLogic car = null;
            Garage(() =>
            {
                Seen("Tutorial", Mission.Result.COMPLETED);
                car = OwnCar("Pickup", "Pickup");
                Part<Stats>(car).NumberPlate = "FIRST-1";
                VFactory.Instance.Save(car);
            });
            car = GM.Instance.Player.car;
            Run(0.1f);
            Mission mission = MC.Mission;
            UI("getfirstcar_start");
            Assert.Equal("FIRST-1", mission.GetNumberplate());
            UI("go_to_track");
            Run(0.1f);
            Assert.Equal(2, mission.stateId);

            RaceManager.Instance.Race = new GameObject("Mission_TimeLap_FirstCar").AddComponent<Race>();
            GM.Instance.gameController.SetMode(GameController.Mode.RACE);
            GM.Instance.Event(GameEventType.RACE, "NewLap");
            Part<Oil>(car).Amount = 1f;
            GM.Instance.gameController.SetMode(GameController.Mode.GARAGE);
            Assert.Equal(Mission.TaskState.UNFINISHED, mission.GetSemaphoreValue("testrun"));
            GM.Instance.gameController.SetMode(GameController.Mode.RACE);
            RaceManager.Instance.Race = new GameObject("Mission_TimeLap_FirstCar").AddComponent<Race>();
            GM.Instance.Event(GameEventType.RACE, "NewLap");
            Part<Oil>(car).Amount = 1f;
            GM.Instance.gameController.SetMode(GameController.Mode.GARAGE);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("testrun"));
            Assert.NotEqual(1f, Part<Oil>(car).Amount);
            UI("fix_first_car");
            Run(0.1f);

            // the list by the garage's work: the notepad read, the parts bought, fixed and fitted
            GarageTests.Click("Garage/MissionBoard");
            Input.PressKey(KeyCode.Escape);
            GarageTests.Buy("GarageMode/Main/MainIcon_Newspaper", "newspaper_tires.Tire_offroad_new", "newspaper_swaybar.AntiRollBar_front_new");
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Parts", "Motor_L4", "Fix");
            GarageTests.Row("Parts", "Carburetor_L4", "Fix");
            GarageTests.Click("GarageMode/Service/ServiceIconIgnition");
            EngineHost.FindByPath("GarageMode/Timing/Value").GetComponent<UnityEngine.UI.Slider>().value = 1f;
            Run(0.2f);
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("ignitionfix"));
            for (int i = 0; i < 4; i++)
            {
                GarageTests.Row("Parts", "Tire", "Remove");
                GarageTests.Row("Stored", "Tire_offroad", "Fit");
            }
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("tirechanged"));
            GarageTests.Row("Parts", "AntiRollBar_front", "Remove");
            GarageTests.Row("Stored", "AntiRollBar_front_20", "Fit");
            Assert.Equal(3, mission.stateId);
            GarageTests.Click("GarageMode/Service/ServiceIconAir");
            EngineHost.FindByPath("GarageMode/Air/Pressure").GetComponent<UnityEngine.UI.Slider>().value = 2.5f;
            Run(0.2f);
            Assert.Equal(4, mission.stateId);

            Profile.Instance.bestResults["Flo.Redland.Mission_TimeLap_FirstCar"] = new RaceResult { position = 1 };
            UI("buyfirstcar_done");
            Run(0.1f);
            Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions["BuyFirstCar"].lastResult);
            Assert.Equal(Mission.TaskState.DONE, mission.GetTasklist().Last().state);
        }

        private static void Starters()
        {
            Profile.time = 10 * GM.OneDay;
            MC.raceMissionPoints = MC.dealerMissionPoints = 0;
            Seen("Tutorial", Mission.Result.COMPLETED);
            Seen("BuyFirstCar", Mission.Result.COMPLETED);
        }

        [Fact]
        public void ADealerOrderIsPricedAndPlacedThenTheCarIsCheckedDeliveredAndPaidAndRaceOrdersLosePointsForSwaps()
        {
            Garage(Starters);
            Run(0.1f);
            var order = (DealerMission)MC.Mission;
            Assert.Contains(order.requestedBrand, new[] { "Buthanbang", "Wanja" });
            Assert.Contains(order.deliverPoi, new[] { "KINGS_PARK", "BIG_STONES" });
            Assert.Contains(order.client, new[] { "bruce", "sheila", "dazza" });
            // a tenth around the list price, times 0.6 for a low grade, 10 to 25 percent on top
            float list = order.requestedBrand == "Wanja" ? 12000 : 13000;
            Assert.InRange(order.finishMoney, Mathf.Floor(list * 0.9f * 0.6f * 1.1f / 100) * 100, list * 1.1f * 0.6f * 1.25f);
            Assert.Equal(0, order.finishMoney % 100);
            Answer(2);
            Run(0.1f);

            CarLogic car = OwnCar("Sedan", "Family");
            order.missionCar = "Family";
            Part<Body>(car).Dirt = 0.8f;
            Part<Oil>(car).Amount = 1f;
            UnityEngine.Object.DestroyImmediate(car.Get(VComponent.Horn).gameObject);
            Drive(car, order.deliverPoi);
            Assert.False(order.ValidateCar());
            Assert.Equal(new[] { true, true, true, false }, new[] { order.missingpartProblem, order.paintProblem, order.oilProblem, order.safetyProblem });
            Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));

            // an order delivered before a restart finishes on load: paid and counted
            order.SetSemaphoreValue("missioncar_delivered", Mission.TaskState.DONE);
            double paid = GM.Instance.Player.Balance + order.finishMoney;
            Garage(create: false);
            Assert.Equal(paid, GM.Instance.Player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions["DealerFamilyLow"].lastResult);
            Assert.Equal(1, MC.dealerMissionPoints);
            Assert.False(GM.Instance.Player.HasCar("Family"));

            Escape();
            MC.Load("DealerRaceLow");
            Run(0.1f);
            var race = (DealerMission)MC.Mission;
            Assert.InRange(race.requestedRacePoints, 2, 5);
            Answer(2);
            Run(0.1f);
            car = OwnCar("Sedan", "Racer");
            race.missionCar = "Racer";
            Part<Stats>(car).RacePoints = 20;
            UI("ComponentChanged", "Motor");
            Assert.Equal(13, Part<Stats>(car).RacePoints, 3);
            // the notepad's cancel asks first: the menu button keeps the order, the yes drops it
            UI("Show", "MissionInfo");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Assert.Equal(("Drop this job?", "Yes, drop it"), (Question(), TextAt(Box + "Action2/Text")));
            Escape();
            Assert.False(Shown("DialogBox"));
            Assert.False(MC.completedMissions.ContainsKey("DealerRaceLow"));
            UI("Show", "MissionInfo");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Answer(2);
            Assert.Equal(Mission.Result.SKIPPED, MC.completedMissions["DealerRaceLow"].lastResult);
            Assert.Equal(0, MC.dealerMissionPoints);
        }

        [Fact]
        public void EveryOrdersOfferNotepadAndHelpHoldNoPlaceholderLeft()
        {
            Garage(Starters);
            OwnCar("Sedan", "Mine");
            var texts = new System.Collections.Generic.List<string>();
            GM.GameEvent said = (name, data) => { if (name == "DialogNoTranslate") texts.Add(data); };
            GM.OnUIEvent += said;
            foreach (string name in new[] { "DealerFamilyLow", "DealerWorkerMedium", "DealerOriginalNormal", "DealerRaceLow", "RaceQuickyRedland", "RaceChallengeRedland" })
            {
                if (MC.MissionName != name)
                {
                    MC.Load(name);
                }
                Run(0.1f);
                texts.Add(Answer(2));
                MC.Mission.missionCar = "Mine";
                UI("Show", "MissionInfo");
                texts.AddRange(EngineHost.VisibleTexts().Select(t => t.Value));
                EngineHost.Click(EngineHost.FindByPath("MissionInfo/Help"));
                Escape();
            }
            GM.OnUIEvent -= said;
            Assert.Equal(6, texts.Count(t => t.StartsWith("charlie,")));
            Assert.DoesNotContain(texts, t => t.Contains('['));
        }

        [Fact]
        public void AWorkerOrderIsMetByTheShippedPickupWithAFullTankAndDeliveredAtItsPlace()
        {
            Garage(Starters);
            MC.Load("DealerWorkerMedium");
            Run(0.1f);
            var order = (DealerMission)MC.Mission;
            Answer(2);
            // before a car is chosen the notepad gives the order's levels
            UI("Show", "MissionInfo");
            Assert.Contains(EngineHost.VisibleTexts(), t => t.Value == "Every other part at least used");
            Escape();
            CarLogic car = OwnCar("Pickup", "Work");
            order.missionCar = "Work";
            Assert.False(order.ValidateCar());
            Assert.True(order.fuelProblem);
            Part<Fuel>(car).Amount = 40f;
            Assert.True(order.ValidateCar());

            double paid = GM.Instance.Player.Balance + order.finishMoney;
            Drive(car, order.deliverPoi == "BABYROO" ? "MOZZIE_SERVO" : "BABYROO");
            Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));
            Drive(car, order.deliverPoi);
            Run(0.2f);
            Assert.Equal(paid, GM.Instance.Player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions["DealerWorkerMedium"].lastResult);
            Assert.Equal(1, MC.dealerMissionPoints);
            Assert.False(GM.Instance.Player.HasCar("Work"));
        }

        [Fact]
        public void ARaceMissionIsDoneWhenTheBestResultReachesThePlaceAndAsksForACarUntilOneIsSet()
        {
            Garage(Starters);
            MC.Load("RaceQuickyRedland");
            Run(0.1f);
            Mission race = MC.Mission;
            UI("mission_start");
            Run(0.1f);
            Assert.Equal(1, race.stateId);
            Assert.Equal(Mission.TaskState.UNFINISHED, race.GetTasklist()[0].state);
            Assert.True(race.HasHelp());

            Profile.Instance.bestResults["Flo.Redland.Quicky"] = new RaceResult { position = 2 };
            GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress");
            Run(0.1f);
            Assert.Equal(1, race.stateId);
            Profile.Instance.bestResults["Flo.Redland.Quicky"] = new RaceResult { position = 1 };
            double paid = GM.Instance.Player.Balance + 800;
            GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress");
            Run(0.1f);
            Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions["RaceQuickyRedland"].lastResult);
            Assert.Equal(1, MC.raceMissionPoints);
            Assert.Equal(paid, GM.Instance.Player.Balance);
        }
    }
}
