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
        public void FaultsTheFirstCarsTestDriveWaitsForACarOfThePlayers()
        {
            Garage(() => Seen("Tutorial", Mission.Result.COMPLETED));
            Run(1.2f);
            Answer(2);
            // to the track without a car: Charlie says a car is needed and asks again
            string testDrive = "dialog.buyfirstcar_testcar.text".i18n();
            Assert.Equal(testDrive, Answer(1));
            Assert.Equal(testDrive, Question());
            Assert.Equal(1, MC.Mission.stateId);
        }

        [Fact]
        public void AfterTheStartersTheMostFrequentValidNewMissionComesThenTheLeastRepeatedWhoseCooldownIsOver()
        {
            Garage(() =>
            {
                Profile.time = 10 * GM.OneDay;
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

        /// <summary>
        /// In the race lobby: the mission's card, its race driven with the keys through the gates of
        /// both its laps.
        /// </summary>
        private static void DriveTheMissionsRace()
        {
            EngineHost.Click(UnityEngine.Object.FindObjectsOfType<EventCard>().First(c => c.mission && c.gameObject.activeInHierarchy).gameObject);
            Run(3.1f);
            RaceTests.Drive(60f, true, RaceTests.Gates(GM.Instance.Player, "Start", "CP1", "CP2"));
            Run(1.1f);
            Assert.NotNull(RaceManager.Instance.Race);
            RaceTests.Drive(60f, true, RaceTests.Gates(GM.Instance.Player, "CP1", "CP2"));
            Run(1.5f);
        }

        [Fact]
        public void TheFirstCarIsBoughtTestDrivenTwoLapsRestoredFixedToTheListAndWonOnItsShippedTrack()
        {
            CarLogic car = GarageTests.FreeGarage();
            Mission mission = MC.Mission;
            Assert.Equal(car.Name, mission.missionCar);
            Escape();
            GarageTests.Answer("Take it for a test drive on the track.");
            float fuel = car.fuel.Amount;
            Assert.Equal(2, mission.stateId);
            DriveTheMissionsRace();
            Assert.True(car.fuel.Amount < fuel - 0.01f);
            Escape();
            GarageTests.Click("RaceMenu/Garage");
            Assert.Equal(Mission.TaskState.DONE, mission.GetSemaphoreValue("testrun"));
            // the practice is not kept, and the car comes back as it went
            Assert.False(Profile.Instance.bestResults.ContainsKey("Ann.Redland.Mission_TimeLap_FirstCar"));
            Assert.Equal(fuel, car.fuel.Amount, 3);
            // back in the garage it stands parked, its engine off
            Assert.Equal((AIMode.Parking, false), (car.AiMode, car.Ignition));
            GarageTests.Answer("Not bad. Now let's fix what the laps showed.");

            FixToTheList();
            Assert.Equal(4, mission.stateId);

            // the time beaten on the same track, now for real
            GarageTests.Answer("The car is ready. Go and beat the time.");
            DriveTheMissionsRace();
            Assert.Equal(1, Profile.Instance.bestResults["Ann.Redland.Mission_TimeLap_FirstCar"].position);
            Mission.SaveData record = MC.completedMissions["BuyFirstCar"];
            Assert.Equal((Mission.Result.COMPLETED, 1), (record.lastResult, record.successes));
            Assert.All(mission.GetTasklist(), t => Assert.Equal(Mission.TaskState.DONE, t.state));
            Assert.Equal("Done", TextAt("MissionInfo/Result"));
            // the notepad shows the car's own plate; back in the garage its card shows the kilometres and the top speed of the race
            string plate = car.GetComponentInChildren<Numberplate>().GetComponentInChildren<TextMesh>().text;
            Assert.Matches("^[A-Z]{3}-[0-9]{3}$", plate);
            Assert.Equal(plate, TextAt("MissionInfo/Labels/License_value"));
            Escape();
            Escape();
            GarageTests.Click("RaceMenu/Garage");
            GarageTests.Click("GarageMode/Main/Button_Car");
            Assert.InRange(float.Parse(TextAt("CarInfo/Panel/CardCar/Mileage"), System.Globalization.CultureInfo.InvariantCulture), 1.2f, 3f);
            Assert.InRange(float.Parse(TextAt("CarInfo/Panel/CardCar/TopSpeed"), System.Globalization.CultureInfo.InvariantCulture), 60f, 300f);
        }

        /// <summary>
        /// The first car fixed to Charlie's list by the garage's work: the notepad read, the parts
        /// bought, fixed and fitted.
        /// </summary>
        internal static void FixToTheList()
        {
            GarageTests.Click("Garage/MissionBoard");
            Input.PressKey(KeyCode.Escape);
            GarageTests.Buy("GarageMode/Main/MainIcon_Newspaper", "newspaper_tires.Tire_offroad_new", "newspaper_swaybar.AntiRollBar_front_new");
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Parts", "Motor_Flat6", "Fix");
            GarageTests.Row("Parts", "Carburetor_L4", "Fix");
            GarageTests.Click("GarageMode/Service/ServiceIconSpark");
            EngineHost.FindByPath("GarageMode/Timing/Value").GetComponent<UnityEngine.UI.Slider>().value = 1f;
            Run(0.2f);
            for (int i = 0; i < 4; i++)
            {
                GarageTests.Row("Parts", "Tire", "Remove");
                GarageTests.Row("Stored", "Tire_offroad", "Fit");
            }
            GarageTests.Row("Parts", "AntiRollBar_front", "Remove");
            GarageTests.Row("Stored", "AntiRollBar_front_20", "Fit");
            GarageTests.Click("GarageMode/Service/ServiceIconAir");
            EngineHost.FindByPath("GarageMode/Air/Pressure").GetComponent<UnityEngine.UI.Slider>().value = 2.5f;
            Run(0.2f);
        }

        private static void Starters()
        {
            Profile.time = 10 * GM.OneDay;
            MC.raceMissionPoints = MC.dealerMissionPoints = 0;
            Seen("Tutorial", Mission.Result.COMPLETED);
            Seen("BuyFirstCar", Mission.Result.COMPLETED);
        }

        [Fact]
        public void ADealerOrderIsPricedAndPlacedItsCancelAsksFirstItsCarIsCheckedOnItsPlaceAndARaceOrdersCarLosesPointsForItsEngineWorkedOn()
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
            // the notepad's cancel asks first: the menu button keeps the order, the yes drops it
            UI("Show", "MissionInfo");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Assert.Equal(("Drop this job?", "Yes, drop it"), (Question(), TextAt(Box + "Action2/Text")));
            Escape();
            Assert.False(Shown("DialogBox"));
            Assert.False(MC.completedMissions.ContainsKey("DealerFamilyLow"));
            UI("Show", "MissionInfo");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Answer(2);
            Assert.Equal((Mission.Result.SKIPPED, -1), (MC.completedMissions["DealerFamilyLow"].lastResult, MC.dealerMissionPoints));

            // the worker order's pickup, bought used, is checked on its place
            Garage(() =>
            {
                Starters();
                Seen("DealerFamilyLow", Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
            });
            Run(0.1f);
            order = (DealerMission)MC.Mission;
            Answer(2);
            CarLogic car = BuyCar("newspaper_cars.Pickup_used");
            Assert.Equal(car.Name, order.missionCar);
            Part<Body>(car).Dirt = 0.8f;
            Part<Oil>(car).Amount = 1f;
            UnityEngine.Object.DestroyImmediate(car.Get(VComponent.Horn).gameObject);
            Drive(car, order.deliverPoi);
            Assert.False(order.ValidateCar());
            // a worker order minds no dirt
            Assert.Equal(new[] { true, false, true, false }, new[] { order.missingpartProblem, order.paintProblem, order.oilProblem, order.safetyProblem });
            Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));

            // the race order's car, a used sedan, loses race points for its engine worked on
            Garage(() =>
            {
                Starters();
                foreach (string done in new[] { "DealerFamilyLow", "DealerWorkerMedium", "RaceQuickyRedland", "DealerOriginalNormal" })
                {
                    Seen(done, Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
                }
            });
            Run(0.1f);
            Answer(2);
            car = BuyCar("newspaper_cars.Sedan_used");
            Assert.Equal(("DealerRaceLow", car.Name), (MC.MissionName, MC.Mission.missionCar));
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Parts", "Motor_Flat6", "Fix");
            GarageTests.Said("dialog.charlie_missioncar_penalty_applied.text".i18n().Replace("[component]", "Motor"));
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
                UI("Show", "MissionInfo");
                texts.AddRange(EngineHost.VisibleTexts().Select(t => t.Value));
                EngineHost.Click(EngineHost.FindByPath("MissionInfo/Help"));
                Escape();
            }
            GM.OnUIEvent -= said;
            Assert.Equal(6, texts.Count(t => t.StartsWith("charlie,")));
            Assert.DoesNotContain(texts, t => t.Contains('['));
        }

        /// <summary>
        /// Buys the car of the ad from the garage's newspaper, on its car pages or, when the ad is
        /// not in this issue, in one of the next issues as they come out; the bought car.
        /// </summary>
        private static CarLogic BuyCar(string id)
        {
            GarageTests.Click("GarageMode/Main/MainIcon_Newspaper");
            for (int issue = 0; !EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().Any(a => a.id == id); issue++)
            {
                Assert.True(issue < 100, id);
                Run(61f);
                GarageTests.Click("Newspaper/BuyIssue");
            }
            EngineHost.Click(EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().First(a => a.id == id).gameObject);
            Run(0.2f);
            GarageTests.Click("Dialog_Newspaper_Car/Buy");
            Escape();
            return GM.Instance.Player.car;
        }


        /// <summary>
        /// The garage's work on the order's used car, by its icons: washed, the oil topped up and
        /// the coolant filled; for an order that wants the paint, every part fixed that the lift
        /// shows below what the order asks (its safety parts new, the others good) and the body
        /// painted.
        /// </summary>
        private static void FixUp(DealerMission order)
        {
            foreach (string icon in new[] { "Main/MainIcon_Repair", "Service/ServiceIconWash", "Service/ServiceIconOil", "Oil/Add", "Service/ServiceIconWater" })
            {
                GarageTests.Click("GarageMode/" + icon);
            }
            if (order.kind == DealerMission.Kind.Original || order.kind == DealerMission.Kind.Race)
            {
                GarageTests.Click("GarageMode/Service/ServiceIconLift");
                var safety = new[] { "Brake", "Hub", "Steering", "Suspension", "HeadLight", "TailLight", "SwayBar", "Tire", "Rim" };
                Func<Transform> worn = () => EngineHost.FindByPath("GarageMode/Car/Parts").transform.Cast<Transform>().Skip(1).FirstOrDefault(row =>
                    int.Parse(System.Text.RegularExpressions.Regex.Match(row.GetComponentInChildren<UnityEngine.UI.Text>().text, "([0-9]+)%$").Groups[1].Value)
                    <= (order.kind == DealerMission.Kind.Race ? 0 : safety.Contains(row.name) ? 95 : 70));
                for (Transform row = worn(); row != null; row = worn())
                {
                    EngineHost.Click(row.Find("Fix").gameObject);
                    Run(0.1f);
                }
                foreach (string icon in new[] { "Service/ServiceIconPaint", "Paint/ButtonBodyColor", "Paint/ButtonPay", "Service/ServiceIconLift" })
                {
                    GarageTests.Click("GarageMode/" + icon);
                }
            }
            GarageTests.Click("GarageMode/Service/ServiceIconBack");
        }

        /// <summary>
        /// Each kind of dealer order the garage offers, on a profile that has done the ones before
        /// it: accepted, filled with a used car from the newspaper that suits it (the used one of
        /// the ordered brand's new-car ad, which becomes the mission car), bought and fixed up with
        /// the money of a new profile, filled up at the pump with the engine off, as the order wants
        /// the tank full, and driven onto its place, where it is paid. The race order's car first
        /// earns its race points with gold in the speed trap. The player's own car is then taken in
        /// hand again. The family car driven there before the pump is refused, the full tank named.
        /// </summary>
        [Fact]
        public void TheFamilyWorkerOriginalAndRaceOrdersAreFilledWithAUsedNewspaperCarFixedUpDeliveredAtTheirPlaceAndPaid()
        {
            var orders = new[] { ("DealerFamilyLow", 0, ""), ("DealerWorkerMedium", 1, "newspaper_wanja.Wanja_pickup_used"), ("DealerOriginalNormal", 3, ""), ("DealerRaceLow", 4, "newspaper_walea.Walea_75SL4_Used") };
            for (int i = 0; i < orders.Length; i++)
            {
                Garage(() =>
                {
                    Starters();
                    foreach (string done in new[] { "DealerFamilyLow", "DealerWorkerMedium", "RaceQuickyRedland", "DealerOriginalNormal" }.Take(orders[i].Item2))
                    {
                        Seen(done, Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
                    }
                    OwnCar("Sedan", "Sedan");
                });
                Run(0.1f);
                Assert.Equal(orders[i].Item1, MC.MissionName);
                var order = (DealerMission)MC.Mission;
                Answer(2);
                CarLogic car = BuyCar(orders[i].Item3.Length > 0 ? orders[i].Item3 : order.baseAds[order.requestedBrand].Replace("_new", "_used").Replace("New", "Used"));
                Assert.Equal(car.Name, order.missionCar);
                FixUp(order);
                if (order.kind == DealerMission.Kind.Race)
                {
                    GarageTests.Click("MapIcon");
                    GarageTests.Click("Map/Backyard");
                    for (int run = 0; car.GetComponentInChildren<Stats>().RacePoints < order.requestedRacePoints; run++)
                    {
                        Assert.True(run < 2);
                        RaceTests.Click("Redland speed trap");
                        RaceTests.Answer("Gold");
                        Run(3.1f);
                        foreach (var (gate, metres) in new[] { ("Start", 10f), ("CP1", 400f), ("CP2", 400f) })
                        {
                            RaceTests.Drive(40f, true, new[] { (GM.Instance.Player, gate, metres) });
                        }
                        Run(1.5f);
                    }
                    // back in the garage the oil the races burnt is topped up
                    Escape();
                    GarageTests.Click("RaceMenu/Garage");
                    foreach (string icon in new[] { "Main/MainIcon_Repair", "Service/ServiceIconOil", "Oil/Add", "Service/ServiceIconBack" })
                    {
                        GarageTests.Click("GarageMode/" + icon);
                    }
                }
                // by the map to the track, and from there out onto the road
                GarageTests.Click("MapIcon");
                GarageTests.Click("Map/Backyard");
                Escape();
                GarageTests.Click("RaceMenu/LeaveTrack");
                Input.PressKey(KeyCode.I);
                Run(1f);
                if (i == 0)
                {
                    Drive(car, order.deliverPoi);
                    Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));
                    Assert.True(Shown("MissionInfo"));
                    Transform task = EngineHost.FindByPath("MissionInfo/Tasks").transform.Cast<Transform>().First(t => TextAt(t, "Description") == "mission.task.prepare_car".i18n());
                    Assert.Equal(" ", TextAt(task, "Checkmark"));
                    Escape();
                }
                GarageTests.Click("PetrolPump");
                Run(10f);
                Assert.True(order.ValidateCar(), orders[i].Item1);
                double paid = GM.Instance.Player.Balance + order.finishMoney;
                Drive(car, order.deliverPoi);
                Assert.Equal(paid, GM.Instance.Player.Balance);
                Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions[orders[i].Item1].lastResult);
                Assert.Equal(1, MC.dealerMissionPoints);
                Assert.False(GM.Instance.Player.HasCar(car.Name));
                // with the car handed over, the player is back in the shed, where his own is taken in hand again by the car card
                Escape();
                Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
                GarageTests.Click("GarageMode/Main/Button_Car");
                GarageTests.Click("CarInfo/Panel/CardCar/Select");
                Assert.Equal("Sedan", GM.Instance.Player.car.Name);
            }
        }

        private static string TextAt(Transform row, string child)
        {
            return row.Find(child).GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>
        /// In the race lobby: the race mission's card, its race against the client driven with the
        /// keys, both cars passing the gates at their own speed (the slower client is past its
        /// first gates when the player finishes), and back to the garage.
        /// </summary>
        private static void RaceTheClient(string card)
        {
            RaceTests.Click(card);
            Run(3.5f);
            Driver npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
            Assert.Equal(MC.Mission.client, npc.Id);
            RaceTests.Drive(120f, true, RaceTests.Gates(GM.Instance.Player, "Start", "CP1", "CP2", "CP1", "CP2"), RaceTests.Gates(npc, "Start", "CP1"));
            Run(1.5f);
            Assert.Equal(1, GM.Instance.Player.result.position);
            // the race mission is judged back in the garage
            Escape();
            GarageTests.Click("RaceMenu/Garage");
        }

        [Fact]
        public void AQuickRaceMissionIsRunInABoughtCarWonAgainstTheClientPaidAndItsResultAndPointsKeptAfterARestart()
        {
            Garage(() =>
            {
                Starters();
                Seen("DealerFamilyLow", Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
                Seen("DealerWorkerMedium", Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
            });
            Run(0.1f);
            Assert.Equal("RaceQuickyRedland", MC.MissionName);
            Answer(2);
            CarLogic car = BuyCar("newspaper_cars.Sedan_used");
            Assert.Equal(car.Name, MC.Mission.missionCar);
            double balance = GM.Instance.Player.Balance;
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            RaceTheClient("Quick race");
            Mission.SaveData record = MC.completedMissions["RaceQuickyRedland"];
            Assert.Equal((Mission.Result.COMPLETED, 1, balance + 800), (record.lastResult, MC.raceMissionPoints, GM.Instance.Player.Balance));
            // the mission's car is the player's to keep
            Assert.True(GM.Instance.Player.HasCar(car.Name));

            Escape();
            Garage(create: false);
            record = MC.completedMissions["RaceQuickyRedland"];
            Assert.Equal((Mission.Result.COMPLETED, 1, 1, 1), (record.lastResult, record.successes, MC.raceMissionPoints, Profile.Instance.bestResults["Flo.Redland.Quicky"].position));
            Assert.Equal((Mission.Result.COMPLETED, 1), (MC.completedMissions["DealerWorkerMedium"].lastResult, MC.completedMissions["DealerWorkerMedium"].successes));
            Assert.Equal(balance + 800, GM.Instance.Player.Balance, 2);
        }

        /// <summary>
        /// The challenge's client lends a car of the client's own: it is the mission car the lobby
        /// asks for while the player's own car is parked, and the one given back on a win.
        /// </summary>
        [Fact]
        public void AChallengesClientLendsHerCarWhichGoesBackOnAWinWhileThePlayersOwnCarStays()
        {
            Garage(() =>
            {
                Starters();
                foreach (string done in new[] { "DealerFamilyLow", "DealerWorkerMedium", "DealerOriginalNormal", "DealerRaceLow", "RaceQuickyRedland" })
                {
                    Seen(done, Mission.Result.COMPLETED, 1, 9 * GM.OneDay);
                }
                OwnCar("Sedan", "Sedan");
            });
            Run(0.1f);
            Assert.Equal("RaceChallengeRedland", MC.MissionName);
            Answer(2);
            CarLogic loan = GM.Instance.Player.car;
            Assert.Equal(("loan_sheila", "Pickup", "loan_sheila"), (loan.Name, loan.blueprint, MC.Mission.missionCar));
            Assert.True(GM.Instance.Player.HasCar("loan_sheila") && GM.Instance.Player.HasCar("Sedan"));
            double balance = GM.Instance.Player.Balance;
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            RaceTheClient("Challenge");
            Assert.Equal((Mission.Result.COMPLETED, balance + 1500), (MC.completedMissions["RaceChallengeRedland"].lastResult, GM.Instance.Player.Balance));
            Assert.False(GM.Instance.Player.HasCar("loan_sheila"));
            Assert.True(GM.Instance.Player.HasCar("Sedan"));
        }
    }
}
