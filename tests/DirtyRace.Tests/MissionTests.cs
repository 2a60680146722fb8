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
    public class MissionTests : Game
    {
        private static MissionControl MC
        {
            get { return MissionControl.Instance; }
        }

        private const string Box = "Game/Canvas/Dialogs/DialogBox/";
        private const string Bubble = "Game/Canvas/Dialogs/SpeechBubble/";

        /// <summary>
        /// Clicks the speech bubble on to the next remark, or away after the last.
        /// </summary>
        private static void NextRemark()
        {
            EngineHost.Click(EngineHost.FindByPath(Bubble.TrimEnd('/')));
            Run(0.1f);
        }

        /// <summary>
        /// Reads the remarks on screen until the dialog box comes; its question.
        /// </summary>
        private static string Question()
        {
            for (int i = 0; i < 10 && !Shown("DialogBox"); i++)
            {
                NextRemark();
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

        /// <summary>
        /// The notepad's cancel, and the yes to its question.
        /// </summary>
        private static void Drop()
        {
            GarageTests.Click("Garage/MissionBoard");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Run(0.1f);
            Assert.Equal("Drop this job?", Answer(2));
        }

        [Fact]
        public void ATutorialDroppedOnItsNotepadGivesTheMoneyBackThenTheFirstCarComesWhichResumesAfterARestart()
        {
            GarageTests.Workshop();
            GarageTests.Row("Parts", "Motor_Flat6", "Remove");
            Run(1.2f);
            GarageTests.Click("GarageMode/Service/ServiceIconStorage");
            GarageTests.Click("GarageMode/Storage/Close");
            GarageTests.Buy("GarageMode/Service/ServiceIconNewspaper", "newspaper_walea.Motor_SV6_Walea_complete");
            ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
            Assert.True(GM.Instance.Player.Balance < 5000 && garage.storage.Length > 0);

            Drop();
            Assert.Equal((5000.0, "", 0), (GM.Instance.Player.Balance, garage.storage, GM.Instance.Player.NumberOfCars));
            Assert.Equal(Mission.Result.SKIPPED, MC.completedMissions["Tutorial"].lastResult);
            // the notepad shows the result; closing it retires the mission
            Assert.Equal("Skipped", TextAt("MissionInfo/Result"));
            Assert.False(EngineHost.FindByPath("MissionInfo/Cancel").activeSelf);
            Assert.Equal("Tutorial", MC.MissionName);
            Escape();
            Assert.Equal("BuyFirstCar", MC.MissionName);
            GarageTests.Answer("Time you had a car of your own. Have a look in the newspaper.", 2);
            Assert.Equal(1, MC.Mission.stateId);

            Restart();
            Assert.Equal("BuyFirstCar", MC.MissionName);
            Assert.Equal(1, MC.Mission.stateId);
            Assert.Equal(Mission.TaskState.UNFINISHED, MC.Mission.GetSemaphoreValue("testrun"));
        }

        [Fact]
        public void ATutorialSkippedByItsAnswerIsRecordedOnceAndItsNotepadTakesTheClicksUntilClosed()
        {
            PlayerCarTests.NewProfile();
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
            // shown again, the notepad is known to be open
            GarageTests.Answer("Time you had a car of your own. Have a look in the newspaper.", 2);
            GarageTests.Click("GarageMode/Main/Button_Mission");
            Assert.Same(EngineHost.FindByPath("MissionInfo").GetComponent<MissionInfo>(), MC.missionInfo);
        }

        [Fact]
        public void TheTutorialsAnswersLeadThePlayerOnToTheCar()
        {
            PlayerCarTests.NewProfile();
            Answer(2);
            // the look-around box comes first, before the step's hint
            Assert.False(Shown("SpeechBubble"));
            Assert.StartsWith("Have a look around first.", Answer(1));
            Assert.Equal("Buy the marked car in the newspaper.", TextAt(Bubble + "Message"));

            // with the car bought, the answer leads to the car
            GarageTests.BuyUsed("newspaper_used.Sedan");
            Assert.Equal("Good buy. Let's look at it.", Answer(1));
            Assert.Equal("Check the car: press the car button.", TextAt(Bubble + "Message"));
        }

        [Fact]
        public void FaultsTheFirstCarsTestDriveWaitsForACarOfThePlayers()
        {
            PlayerCarTests.NewProfile();
            Answer(1);
            Escape();
            Answer(2);
            // to the track without a car: Charlie says a car is needed and asks again
            string testDrive = "dialog.buyfirstcar_testcar.text".i18n();
            Assert.Equal(testDrive, Answer(1));
            Assert.Equal(testDrive, Question());
            Assert.Equal(1, MC.Mission.stateId);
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

        /// <summary>
        /// Buys the car of the ad from the garage's newspaper, on its car pages or, when the ad is
        /// not in this issue or has run out, in one of the next issues as they come out; the
        /// bought car.
        /// </summary>
        private static CarLogic BuyCar(string id)
        {
            GarageTests.Click("GarageMode/Main/MainIcon_Newspaper");
            Ad ad = GM.Instance.Newspaper.Get(id);
            for (int issue = 0; ad.status != Ad.Status.Sold; issue++)
            {
                Assert.True(issue < 100, id);
                AdvertTemplate shown = EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().FirstOrDefault(a => a.id == id);
                if (shown != null)
                {
                    EngineHost.Click(shown.gameObject);
                    Run(0.2f);
                    GarageTests.Click("Dialog_Newspaper_Car/Buy");
                }
                if (ad.status != Ad.Status.Sold)
                {
                    Run(61f);
                    GarageTests.Click("Newspaper/BuyIssue");
                }
            }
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

        /// <summary>
        /// Out on the road, from the garage by the map's backyard or from the race lobby, the
        /// player sleeps at the motel until the three days that MissionControl leaves between two
        /// missions are over, and drives in at the garage, where the next mission is offered.
        /// </summary>
        private static void ThreeDaysLater()
        {
            if (Shown("MissionInfo"))
            {
                Escape();
            }
            if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE)
            {
                ToTheRoad();
            }
            else
            {
                Escape();
                GarageTests.Click("RaceMenu/LeaveTrack");
            }
            CarLogic car = GM.Instance.Player.car;
            Drive(car, "MotelSpot");
            while (Profile.time <= MC.LastMissionTime + 3 * GM.OneDay)
            {
                GarageTests.Click("HomeUI/Sleep");
                EngineHost.Run(10f, 0.25f);
            }
            GarageTests.Click("HomeUI/LeaveHome");
            Drive(car, "GarageSpot");
            Run(0.5f);
        }

        /// <summary>
        /// The mission on offer taken; its offer, its notepad and its help hold no placeholder
        /// left, and the notepad is closed.
        /// </summary>
        private static void Take()
        {
            var texts = new System.Collections.Generic.List<string> { Answer(2) };
            GarageTests.Click("GarageMode/Main/Button_Mission");
            texts.AddRange(EngineHost.VisibleTexts().Select(t => t.Value));
            GarageTests.Click("MissionInfo/Help");
            texts.AddRange(EngineHost.VisibleTexts().Select(t => t.Value));
            Assert.DoesNotContain(texts, t => t.Contains('['));
            for (int i = 0; i < 3 && Shown("SpeechBubble"); i++)
            {
                NextRemark();
            }
            Escape();
            Assert.False(Shown("MissionInfo") || Shown("SpeechBubble"));
        }

        /// <summary>
        /// On the road, the order's car filled up at the pump with its engine off, as an order
        /// wants the tank full, and driven onto the order's place, where it is handed over and
        /// paid: the player is back in the shed, where the car card takes a car of his in hand.
        /// </summary>
        private static void Deliver(DealerMission order, CarLogic car)
        {
            Input.PressKey(KeyCode.I);
            Run(1f);
            GarageTests.Click("PetrolPump");
            Run(10f);
            Assert.True(order.ValidateCar(), order.name);
            double paid = GM.Instance.Player.Balance + order.finishMoney;
            Drive(car, order.deliverPoi);
            Assert.Equal(paid, GM.Instance.Player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MC.completedMissions[order.name].lastResult);
            Assert.False(GM.Instance.Player.HasCar(car.Name));
            Escape();
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            GarageTests.Click("GarageMode/Main/Button_Car");
            GarageTests.Click("CarInfo/Panel/CardCar/Select");
            GarageTests.Click("CarInfo/Outside");
            Assert.NotNull(GM.Instance.Player.car);
        }

        /// <summary>
        /// The family order comes first three days after the first car's mission: priced a tenth
        /// around the list price of the ordered brand's new car, times 0.6 for a low grade and 10
        /// to 25 percent on top; its notepad's cancel asks first, and its help, in both languages,
        /// sends the player to the paper for its car. Filled with the used car of the brand's ad,
        /// fixed up in the garage and driven onto its place before the pump, it is refused for
        /// the tank; filled up, it is paid, and the player, back in the shed, takes his own car.
        /// </summary>
        [Fact]
        public void ThreeDaysAfterTheFirstCarAFamilyOrderIsOfferedPricedAskedBeforeItIsDroppedAndFilledDeliveredAndPaid()
        {
            RaceTests.FirstCarDone();
            ThreeDaysLater();
            Assert.Equal("DealerFamilyLow", MC.MissionName);
            var order = (DealerMission)MC.Mission;
            Assert.Contains(order.requestedBrand, new[] { "Buthanbang", "Wanja" });
            Assert.Contains(order.deliverPoi, new[] { "KINGS_PARK", "BIG_STONES" });
            Assert.Contains(order.client, new[] { "bruce", "sheila", "dazza" });
            float list = order.requestedBrand == "Wanja" ? 12000 : 13000;
            Assert.InRange(order.finishMoney, Mathf.Floor(list * 0.9f * 0.6f * 1.1f / 100) * 100, list * 1.1f * 0.6f * 1.25f);
            Assert.Equal(0, order.finishMoney % 100);
            Take();
            // the notepad's cancel asks first: the menu button keeps the order
            GarageTests.Click("GarageMode/Main/Button_Mission");
            EngineHost.Click(EngineHost.FindByPath("MissionInfo/Cancel"));
            Assert.Equal(("Drop this job?", "Yes, drop it"), (Question(), TextAt(Box + "Action2/Text")));
            Escape();
            Assert.False(Shown("DialogBox"));
            Assert.False(MC.completedMissions.ContainsKey("DealerFamilyLow"));
            Escape();
            foreach (var (language, help) in new[] { (Language.AUS, "Grab a car for the job out of the paper, mate."), (Language.ENG, "Buy a car for the job from the newspaper.") })
            {
                Restart(language: language);
                GarageTests.Click("GarageMode/Main/Button_Mission");
                GarageTests.Click("MissionInfo/Help");
                Assert.Equal(help, TextAt(Bubble + "Message"));
                Escape();
            }
            // the order comes back as it was offered
            var offered = (order.requestedBrand, order.deliverPoi, order.finishMoney);
            order = (DealerMission)MC.Mission;
            Assert.Equal(offered, (order.requestedBrand, order.deliverPoi, order.finishMoney));

            CarLogic car = BuyCar(order.baseAds[order.requestedBrand].Replace("_new", "_used").Replace("New", "Used"));
            Assert.Equal(car.Name, order.missionCar);
            FixUp(order);
            ToTheRoad();
            Drive(car, order.deliverPoi);
            Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));
            Assert.True(Shown("MissionInfo"));
            Transform task = EngineHost.FindByPath("MissionInfo/Tasks").transform.Cast<Transform>().First(t => TextAt(t, "Description") == "mission.task.prepare_car".i18n());
            Assert.Equal(" ", TextAt(task, "Checkmark"));
            Escape();
            Deliver(order, car);
            Assert.Equal("Sedan", GM.Instance.Player.car.Name);
            Assert.Equal(1, MC.dealerMissionPoints);
        }

        /// <summary>
        /// After the family order, dropped on its notepad for a dealer point, the missions come in
        /// turn, three days apart: the worker order, whose pickup is checked on its place (its
        /// horn taken off, it lacks a part and oil, not clean paint) and, put right, paid; the
        /// quick race, won in a car bought for it against the client, paid, the car the player's
        /// and the result kept over a restart; the original-parts order; the race order, whose car
        /// loses race points for its engine worked on and earns them in street races; and the
        /// challenge, whose client lends her car, given back on a win.
        /// </summary>
        [Fact]
        public void AfterTheFamilyOrderTheWorkerOrderTheQuickRaceTheOriginalAndTheRaceOrderAndTheChallengeComeInTurnAndArePlayed()
        {
            RaceTests.FirstCarDone();
            ThreeDaysLater();
            Take();
            Drop();
            Assert.Equal((Mission.Result.SKIPPED, -1), (MC.completedMissions["DealerFamilyLow"].lastResult, MC.dealerMissionPoints));

            ThreeDaysLater();
            Assert.Equal("DealerWorkerMedium", MC.MissionName);
            var order = (DealerMission)MC.Mission;
            Take();
            CarLogic car = BuyCar("newspaper_wanja.Wanja_pickup_used");
            Assert.Equal(car.Name, order.missionCar);
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Parts", "Horn", "Remove");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Click("GarageMode/Service/ServiceIconBack");
            ToTheRoad();
            Drive(car, order.deliverPoi);
            Assert.False(order.ValidateCar());
            // a worker order minds no dirt
            Assert.Equal((true, false), (order.missingpartProblem, order.paintProblem));
            Assert.Equal(Mission.TaskState.UNFINISHED, order.GetSemaphoreValue("missioncar_delivered"));
            Escape();
            Drive(car, "GarageSpot");
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Stored", "Horn", "Fit");
            // nor without its air filter
            GarageTests.Row("Parts", "AirFilter_inline", "Remove");
            Assert.False(order.ValidateCar());
            Assert.True(order.missingpartProblem);
            GarageTests.Row("Stored", "AirFilter_inline", "Fit");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            FixUp(order);
            ToTheRoad();
            Deliver(order, car);

            ThreeDaysLater();
            Assert.Equal("RaceQuickyRedland", MC.MissionName);
            Take();
            car = BuyCar("newspaper_cars.Sedan_used");
            Assert.Equal(car.Name, MC.Mission.missionCar);
            double balance = GM.Instance.Player.Balance;
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            RaceTheClient("Quick race");
            Assert.Equal((Mission.Result.COMPLETED, 1, balance + 800), (MC.completedMissions["RaceQuickyRedland"].lastResult, MC.raceMissionPoints, GM.Instance.Player.Balance));
            // the mission's car is the player's to keep, and the result is kept over a restart
            Assert.True(GM.Instance.Player.HasCar(car.Name));
            Escape();
            Restart();
            Assert.Equal((Mission.Result.COMPLETED, 1, 1, 1), (MC.completedMissions["RaceQuickyRedland"].lastResult, MC.completedMissions["RaceQuickyRedland"].successes, MC.raceMissionPoints, Profile.Instance.bestResults["Ann.Redland.Quicky"].position));
            Assert.Equal(balance + 800, GM.Instance.Player.Balance, 2);

            ThreeDaysLater();
            Assert.Equal("DealerOriginalNormal", MC.MissionName);
            order = (DealerMission)MC.Mission;
            Take();
            car = BuyCar(order.baseAds[order.requestedBrand].Replace("_new", "_used").Replace("New", "Used"));
            FixUp(order);
            ToTheRoad();
            Deliver(order, car);

            ThreeDaysLater();
            Assert.Equal("DealerRaceLow", MC.MissionName);
            order = (DealerMission)MC.Mission;
            Take();
            car = BuyCar("newspaper_walea.Walea_75SL4_Used");
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Row("Parts", "Motor_Flat6", "Fix");
            // Charlie's remarks clicked through to the penalty's
            string penalty = "dialog.charlie_missioncar_penalty_applied.text".i18n().Replace("[component]", "Motor");
            for (int i = 0; i < 5 && TextAt(Bubble + "Message") != penalty; i++)
            {
                NextRemark();
            }
            GarageTests.Said(penalty);
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            GarageTests.Click("GarageMode/Service/ServiceIconBack");
            ToTheRoad();
            Driver player = GM.Instance.Player;
            for (int race = 0; car.GetComponentInChildren<Stats>().RacePoints < order.requestedRacePoints; race++)
            {
                Assert.True(race < 2);
                Drive(car, "StreetRaceSpot");
                Assert.Equal("Fancy a race to the end of the strip? How much do you bet?", Question());
                RaceTests.Answer("$100.00");
                Run(3.1f);
                Driver npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
                RaceTests.Drive(60f, true, RaceTests.Gates(player, "Start", "CP1", "Finish"), RaceTests.Gates(npc, "Start"));
                Run(1.5f);
            }
            Drive(car, "GarageSpot");
            FixUp(order);
            ToTheRoad();
            Deliver(order, car);

            ThreeDaysLater();
            Assert.Equal("RaceChallengeRedland", MC.MissionName);
            Take();
            CarLogic loan = GM.Instance.Player.car;
            Assert.Equal(("loan_sheila", "Pickup", "loan_sheila"), (loan.Name, loan.blueprint, MC.Mission.missionCar));
            balance = GM.Instance.Player.Balance;
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            RaceTheClient("Challenge");
            Assert.Equal((Mission.Result.COMPLETED, balance + 1500), (MC.completedMissions["RaceChallengeRedland"].lastResult, GM.Instance.Player.Balance));
            Assert.False(GM.Instance.Player.HasCar("loan_sheila"));
            Assert.True(GM.Instance.Player.HasCar("Sedan"));
        }
    }
}
