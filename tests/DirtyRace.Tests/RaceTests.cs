using System.Collections.Generic;
using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class RaceTests : Game
    {
        private const string Box = "Game/Canvas/Dialogs/";

        /// <summary>
        /// A new profile's first car, a used sedan, out on the road from the backyard's track with
        /// no mission running.
        /// </summary>
        internal static Driver Road(string name = "Ann")
        {
            GarageTests.FreeGarage(name);
            Input.PressKey(KeyCode.Escape);
            TowTests.WithoutAMission();
            Menu("LeaveTrack");
            return GM.Instance.Player;
        }

        /// <summary>
        /// Back in the backyard's race lobby by the map, on its first page.
        /// </summary>
        private static Driver RaceMode(string name = "Ann")
        {
            Driver player = Road(name);
            ComeBack();
            return player;
        }

        private static Collider Body(Driver driver)
        {
            return driver.car.body.transform.Find("body").GetComponent<Collider>();
        }

        /// <summary>
        /// The gates of a Redland race in the order they are passed, each at its distance from the
        /// grid along the track (the loop's second lap comes round by the far side).
        /// </summary>
        internal static (Driver, string, float)[] Gates(Driver driver, params string[] gates)
        {
            float[] metres = { 10f, 410f, 810f, 2410f, 2810f };
            return gates.Select((gate, i) => (driver, gate, metres[i])).ToArray();
        }

        /// <summary>
        /// For at most that long, until the race is over or the cars have passed every gate given,
        /// the player holds the throttle (with throttle), changing up near the red line, while the
        /// test plays the physics engine's part: each car covers the way its own speed takes it and
        /// enters each of its gates on reaching it.
        /// </summary>
        internal static void Drive(float seconds, bool throttle, params (Driver driver, string gate, float metres)[][] gates)
        {
            var ahead = gates.SelectMany(g => g).ToList();
            var covered = ahead.Select(g => g.driver).Distinct().ToDictionary(d => d, d => 0f);
            Transform race = RaceManager.Instance.Race.transform;
            CarLogic car = GM.Instance.Player.car;
            if (throttle)
            {
                Input.HoldKey(KeyCode.W);
            }
            for (int frame = 0; frame < seconds * 60f && ahead.Count > 0 && RaceManager.Instance.Race != null; frame++)
            {
                if (throttle && frame % 15 == 0 && car.RPM > 5500f)
                {
                    Input.PressKey(KeyCode.E);
                }
                EngineHost.Step(1f / 60f);
                foreach (Driver driver in covered.Keys.ToArray())
                {
                    covered[driver] += driver.car.speed / 3.6f / 60f;
                }
                foreach (var passed in ahead.Where(g => covered[g.driver] >= g.metres).ToArray())
                {
                    EngineHost.SendMessage(race.Find(passed.gate).gameObject, "OnTriggerEnter", Body(passed.driver));
                    ahead.Remove(passed);
                }
            }
            Input.ReleaseKey(KeyCode.W);
        }

        private static EventCard[] Cards()
        {
            return System.Array.FindAll(Object.FindObjectsOfType<EventCard>(), c => c.gameObject.activeInHierarchy);
        }

        [Fact]
        public void TheLobbyListsEventsByGroupAndPageAndStartsOnlyConformingCars()
        {
            RaceMode();
            RaceLobby lobby = Object.FindObjectOfType<RaceLobby>();
            Assert.Equal("Speed trials", lobby.groupText.text);
            EventCard[] cards = Cards();
            Assert.Equal(new[] { "Redland speed trap: practice", "Redland speed trap", "Redland speed duel", "Redland small engines" }, System.Array.ConvertAll(cards, c => c.title.text));
            Assert.False(cards[1].locked);
            Assert.Equal("$100.00 - $400.00", cards[1].bet.text);
            Assert.True(cards[2].locked);
            Assert.Equal("Finish 3. or better in Redland: Redland speed trap", cards[2].lockedText.text);
            Assert.Equal(0, new EventCardComparer().Compare(cards[0], cards[0]));
            // the open card given a locked event shows it locked
            cards[1].eventID = cards[2].eventID;
            Assert.True(cards[1].locked);
            Assert.True(lobby.nextButton.enabled);
            EngineHost.Click(lobby.nextButton.gameObject);
            Assert.Equal("Redland long run", Assert.Single(Cards()).title.text);
            Assert.Equal(1, RaceManager.Instance.raceLobbyPage["Redland_0"]);

            EngineHost.Click(lobby.prevButton.gameObject);
            EngineHost.Click(lobby.nextGroupButton.gameObject);
            EngineHost.Step(0.1f);
            Assert.Equal("Convertibles", lobby.groupText.text);
            Assert.All(Cards(), c => Assert.Equal("Needs the Convertible pack", c.lockedText.text));
            Assert.Equal(2, Cards().Length);
            EngineHost.Click(lobby.prevGroupButton.gameObject);
            EngineHost.Step(0.1f);
            EngineHost.Click(Cards()[1].gameObject);
            EngineHost.Step(0.1f);
            Assert.Null(Object.FindObjectOfType<RaceLobby>());
            Assert.Equal("TimeLap", RaceManager.Instance.Race.name);
        }

        /// <summary>
        /// Opens the race mode's menu with the menu key and clicks its button of that name.
        /// </summary>
        private static void Menu(string button)
        {
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(0.1f);
            EngineHost.Click(GameObject.Find("RaceMenu/" + button));
            EngineHost.Step(0.1f);
        }

        [Fact]
        public void ThePlayerQuitsARaceLeavesTheTrackAndComesBackByTheMap()
        {
            Driver player = RaceMode();
            double balance = Profile.balance;
            Click("Redland speed trap");
            Answer("Bronze");
            Run(1f);
            EngineHost.Click(GameObject.Find("SpeedRaceInfo/Cancel"));
            EngineHost.Step(0.1f);
            Assert.Equal((false, balance - 100.0, false), (RaceManager.Instance.IsRacing, Profile.balance, Profile.Instance.bestResults.ContainsKey("Ann.Redland.TimeLap")));
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
            Menu("LeaveTrack");
            Assert.Null(Object.FindObjectOfType<RaceLobby>());
            Assert.Equal((GameObject.Find("Backyard").transform.position, GameController.Mode.DRIVE, AIMode.Player, false), (player.car.transform.position, GM.Instance.gameController.ActiveMode, player.AI, Shown("RaceMenu")));
            ComeBack();
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }

        [Fact]
        public void ResultsKeepTheirKeysAndBestLapAndSurviveSaveLoadAndTheCsvForm()
        {
            var result = new RaceResult { driver = "Ann", trackID = "Redland", race = "TimeLap", mode = Race.Mode.SPEED, position = 2, money = 150f, carName = "Car1", numberOfLaps = 3, topSpeed = 181.5f };
            result.AddLap(61f);
            result.AddLap(58f);
            result.AddLap(58f);
            Assert.Equal("Ann.Redland.TimeLap", result.Key);
            Assert.Equal(1, result.BestLap);
            Assert.Equal(58f, result.BestLaptime);
            var copy = new RaceResult(result);
            copy.Reset("", Race.Mode.STREETRACE);
            Assert.Equal("Ann.Redland.STREETRACE", copy.Key);
            Assert.Equal(0f, copy.LastLaptime);
            Assert.Equal(3, result.laps.Count);
            Assert.Equal("Redland,Ann,TimeLap,SPEED,0,0,2,150,Car1,,,3", result.ToString());

            Profile.Instance.CreateProfile(1);
            Profile.Instance.Name = "Ann";
            Profile.Instance.bestResults.Add(result.Key, result);
            Profile.Instance.Save();
            Profile.Instance.LoadProfile(1);
            RaceResult loaded = Profile.Instance.bestResults["Ann.Redland.TimeLap"];
            Assert.Equal(2, loaded.position);
            Assert.Equal(181.5f, loaded.topSpeed);
            Assert.Equal(Race.Mode.SPEED, loaded.mode);

            SaveManager store = Profile.Instance.saveManager;
            store.SetInt("p1.version", 4);
            store.SetString("p1.results", "Bo.Gutta.RaceLap");
            store.SetString("p1.Bo.Gutta.RaceLap", "Gutta,Bo,RaceLap,RACE,0,95,1,400,Car2,Car3,Cy,2");
            Profile.Instance.LoadProfile(1);
            loaded = Profile.Instance.bestResults["Bo.Gutta.RaceLap"];
            Assert.Equal(400f, loaded.money);
            Assert.Equal("Cy", loaded.otherDriver);
            Assert.Equal(BinaryTypes.ByteArray, store.GetTypeOfKey("p1.Bo.Gutta.RaceLap"));
        }

        [Fact]
        public void AGoldSpeedTrialDrivenWithTheKeysShowsEachCheckpointsSpeedPaysByTopSpeedAndWhatItUnlockedStaysUnlockedAfterARestart()
        {
            Driver player = RaceMode();
            GameObject barrier = EngineHost.FindByPath("RoadBlockGutta/Barrier");
            Assert.True(barrier.activeSelf);
            double balance = Profile.balance;
            Click("Redland speed trap");
            Assert.Equal("Beat the speed limit at the checkpoints. Which medal do you go for?", TextAt(Box + "DialogBox/Message"));
            var counts = new List<string>();
            GM.OnRaceEvent += (name, data) => { if (name == "Countdown") counts.Add(data); };
            Answer("Gold");
            Assert.Equal(balance - 400.0, Profile.balance);
            Run(3.1f);
            Assert.Equal(new[] { "3", "2", "1", "0" }, counts);
            var shown = new List<string>();
            // from gate to gate, the speed shown as each is passed
            foreach (var (gate, metres) in new[] { ("Start", 10f), ("CP1", 400f), ("CP2", 400f) })
            {
                Drive(40f, true, new[] { (player, gate, metres) });
                shown.Add(TextAt("SpeedRaceInfo/CheckpointSpeed"));
            }
            List<float> speeds = player.result.checkpoints;
            Assert.True(speeds[1] > 120f && speeds[2] > 160f, string.Join(" ", speeds));
            Assert.Equal(new[] { "", speeds[1] + " km/h", speeds[2] + " km/h" }, shown);
            Run(1.5f);
            Assert.Null(RaceManager.Instance.Race);
            RaceResult best = Profile.Instance.bestResults["Ann.Redland.TimeLap"];
            Assert.Equal((1, speeds.Max(), 800f), (best.position, best.topSpeed, best.money));
            Assert.Equal(balance + 400.0, Profile.balance);
            // the road to Gutta is open until a race is accepted
            Assert.False(Card("Redland speed duel").locked || barrier.activeSelf);
            Click("Redland speed duel");
            Run(1f);
            Answer("$50.00");
            Assert.True(barrier.activeSelf);
            Restart();
            Assert.False(RaceManager.Instance.IsLocked("Gutta"));
            UI("Show", "PlayerInfo");
            Assert.Equal("1 gold, 0 silver, 0 bronze", TextAt("PlayerInfo/Panel/CardPlayer/Rewards"));
            UI("Hide", "PlayerInfo");
            UI("Race");
            Assert.Equal((false, false, true), (Card("Redland speed duel").locked, Card("Redland small engines").locked, RaceManager.Instance.IsLocked("Imalona")));
        }

        [Fact]
        public void AResultOfAPlayerWithACommaInTheNameLetsTheRestOfTheProfileLoadAfterARestart()
        {
            Bronze(RaceMode("Al, Jr"));
            string[] ended = MissionControl.Instance.completedMissions.Keys.ToArray();
            Assert.NotEmpty(ended);
            Restart();
            Assert.Equal("Al, Jr", GM.Instance.Player.Name);
            Assert.Equal(ended, MissionControl.Instance.completedMissions.Keys.ToArray());
        }

        [Fact]
        public void TheRaceModeSwitchesLobbyAndRaceCamerasAndGoesBackToTheGarage()
        {
            RaceMode();
            Assert.Equal(("LobbyRedland", "Panorama1"), (CameraManager.Instance.cameraSet, CameraManager.Instance.activeCameraName));
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
            Click("Redland speed trap: practice");
            Assert.Equal((CameraManager.CMMode.Drive, "Race"), (CameraManager.Instance.mode, CameraManager.Instance.cameraSet));
            Assert.Equal(PlayerController.State.DRIVE, GM.Instance.gameController.player.state);
            Run(4.5f);
            Menu("Garage");
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Null(Object.FindObjectOfType<RaceLobby>());
        }

        /// <summary>
        /// A duel on Redland's loop under way, its card opened by a bronze: the player against an
        /// NPC in a sedan; at night, after two sleeps at the motel.
        /// </summary>
        private static Driver Duel(out Driver npc, bool night = false)
        {
            Driver player = Road();
            if (night)
            {
                TowTests.EveningAtTheMotel(player.car);
            }
            ComeBack();
            Bronze(player);
            Click("Redland speed duel");
            Run(1f);
            Answer("$50.00");
            Run(3.5f);
            npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
            return player;
        }

        [Fact]
        public void TheAIDrivesAnNpcAlongTheWaypointsOfTheTrack()
        {
            Duel(out Driver npc);
            CarLogic car = npc.car;
            Assert.Equal((AIMode.Race, false, true), (npc.AI, car.brakeLock, car.Ignition));
            Run(4f);
            Assert.True(car.IsMotorRunning && car.speed > 20f && car.Gear > 2);
            CarAI ai = car.GetAI();
            // on the grid left of the line through the waypoints: the first one ahead, steering right
            Assert.Equal("0", ai.activeWaypoint.name);
            Assert.True(car.transform.position.x < 0f && car.SteerAngle > 0f && car.SteerAngle < 10f);
        }

        [Fact]
        public void TheAIClosesTheThrottleTheMoreTheRearWheelsSlide()
        {
            Duel(out Driver npc);
            CarLogic car = npc.car;
            Run(1.5f);
            // the physics engine's part: the rear wheels slide sideways, just past the sedan's
            // limit on tarmac (0.13), then far past it
            var throttle = new List<float>();
            foreach (float slip in new[] { 0.14f, 1.5f })
            {
                foreach (Hub hub in car.GetComponentsInChildren<Hub>().Where(h => !h.IsFront))
                {
                    hub.wheel.groundHit = new WheelHit { sidewaysSlip = slip };
                }
                Run(0.1f);
                throttle.Add(car.acceleration);
            }
            Assert.True(throttle[0] > 0.8f && throttle[1] < 0.2f, string.Join(" ", throttle));
        }

        [Fact]
        public void EachAIModeSetsTheCarsControls()
        {
            Duel(out Driver npc);
            CarLogic car = npc.car;
            npc.AI = AIMode.Stop;
            Assert.Equal((1f, true, false, false, 1), (car.handbrake, car.brakeLock, car.Ignition, car.ShiftAllowed, car.Gear));
            npc.AI = AIMode.Ready;
            Assert.Equal((true, 1f, 2, 0f), (car.brakeLock, car.clutch, car.Gear, car.handbrake));
            npc.AI = AIMode.Finish;
            Assert.Equal((false, 0f, 0f, true), (car.brakeLock, car.acceleration, car.clutch, car.ShiftAllowed));
            car.lightSwitch = true;
            npc.AI = AIMode.Parking;
            Assert.Equal((false, 1f, false), (car.Ignition, car.handbrake, car.lightSwitch));
            // a tow mode without a hooked car goes back to the driver
            npc.AI = AIMode.TowPullIn;
            Assert.Equal(AIMode.Player, npc.AI);
        }

        [Fact]
        public void TheAIFollowsTheMidlineOvertakesAndIsResetWhenStuck()
        {
            Driver player = Duel(out Driver npc);
            CarLogic car = npc.car;
            // 90 along the midline from its start at z -100, 3 left of it
            Assert.Equal((90f, 3f), (npc.positionOnTrack, npc.distanceFromMidline));
            Assert.Equal(200f, RaceManager.Instance.Race.waypoints.transform.Find("0").GetComponent<AIWaypoint>().positionOnTrack);
            car.SetPosition(new Vector3(0f, 0f, 100f), Quaternion.identity, 80f);
            player.car.SetPosition(new Vector3(0f, 0f, 115f), Quaternion.identity, 20f);
            Run(0.1f);
            Assert.True(npc.IsOvertaking && (npc.overtakeLeft || npc.overtakeRight));
            player.car.SetPosition(new Vector3(0f, 0f, 400f), Quaternion.identity, 0f);
            car.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            Run(7f);
            // put back upright on its lane beside the midline, half a car back, and racing again
            Assert.Equal((false, AIMode.Race), (car.IsUpside, npc.AI));
            Assert.Equal(-1.45f, car.transform.position.x, 2);
            Assert.Equal(98f, car.transform.position.z, 2);
            // upside down again with the player's car parked on that spot: put back a car length
            // at a time until clear of it
            player.car.SetPosition(new Vector3(-1.45f, 0f, 96f), Quaternion.identity, 0f);
            car.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            Run(7f);
            Assert.Equal((false, AIMode.Race), (car.IsUpside, npc.AI));
            Assert.Equal(88f, car.transform.position.z, 2);
        }

        [Fact]
        public void TheNpcGetsPitWorkOnANewLapAndLightsAfterDark()
        {
            Driver player = Duel(out Driver npc, true);
            CarLogic car = npc.car;
            Assert.Equal((true, false), (car.lightSwitch, player.car.lightSwitch));
            car.fuel.Amount = 5f;
            car.oil.Amount = 0f;
            car.motor.Modifier = 0.5f;
            // the start line passed at its own speed opens its first lap
            Drive(10f, false, Gates(npc, "Start"));
            Assert.Equal((car.oil.MaxAmount, 0.9f, 0.9f), (car.oil.Amount, car.oil.Modifier, car.motor.Modifier));
            Assert.InRange(car.fuel.Amount, 19.9f, 20f);
        }

        /// <summary>
        /// Out on the road the player drives onto the street race's spot and bets $200 against the
        /// opponent it picked; the first of the two to pass start, CP1 and the finish wins.
        /// </summary>
        private static Driver StreetRace(out Driver npc)
        {
            Driver player = Road();
            double balance = Profile.balance;
            EngineHost.SendMessage(GameObject.Find("StreetRaceSpot"), "OnTriggerEnter", Body(player));
            EngineHost.Step(0.1f);
            npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
            Assert.Equal((AIMode.Parking, "Fancy a race to the end of the strip? How much do you bet?"), (npc.AI, TextAt(Box + "DialogBox/Message")));
            Answer("$200.00");
            Assert.Equal(balance - 200.0, Profile.balance);
            Run(3.1f);
            return player;
        }

        [Fact]
        public void AStreetRaceFromItsSpotPaysItsWinnerTwiceTheBet()
        {
            Driver player = StreetRace(out Driver npc);
            double balance = Profile.balance;
            Assert.Contains(npc.Id, new[] { "bruce", "sheila", "dazza" });
            Assert.Equal((AIMode.Race, 2), (npc.AI, RaceManager.Instance.Race.drivers.Count));
            Drive(60f, true, Gates(player, "Start", "CP1", "Finish"), Gates(npc, "Start"));
            Run(0.5f);
            string shown = TextAt("StreetRaceInfo/Result");
            Run(1f);
            Assert.Null(RaceManager.Instance.Race);
            RaceResult best = Profile.Instance.bestResults["Ann.Redland.StreetSprint"];
            Assert.Equal((1, 400f, npc.Id, shown), (best.position, best.money, best.otherDriver, best.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(balance + 400.0, Profile.balance);
            // the next race from the spot shows no time before it is driven; given up, on to the
            // track by the map, the street race's waypoints gone
            EngineHost.SendMessage(GameObject.Find("StreetRaceSpot"), "OnTriggerEnter", Body(player));
            EngineHost.Step(0.1f);
            Answer("$100.00");
            Assert.Equal("", TextAt("StreetRaceInfo/Result"));
            EngineHost.Click(GameObject.Find("StreetRaceInfo/Cancel"));
            EngineHost.Step(0.1f);
            ComeBack();
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }

        [Fact]
        public void AStreetRaceTheNpcWinsEndsTenSecondsLater()
        {
            Driver player = StreetRace(out Driver npc);
            double balance = Profile.balance;
            Drive(180f, false, Gates(npc, "Start", "CP1", "Finish"));
            Assert.Equal("The race ends in 10 seconds!", TextAt("Game/Canvas/Messages/MessageBox"));
            Run(9.5f);
            Assert.NotNull(RaceManager.Instance.Race);
            Run(0.6f);
            Assert.Null(RaceManager.Instance.Race);
            Assert.Equal((2, 0f), (Profile.Instance.bestResults["Ann.Redland.StreetSprint"].position, Profile.Instance.bestResults["Ann.Redland.StreetSprint"].money));
            Assert.Equal(balance, Profile.balance);
        }

        [Fact]
        public void FaultsAStreetRaceQuitFromItsHudEndsCleanlyAndTheRaceModeLeftBeforeStaysOut()
        {
            Driver player = Road();
            double balance = Profile.balance;
            EngineHost.SendMessage(GameObject.Find("StreetRaceSpot"), "OnTriggerEnter", Body(player));
            EngineHost.Step(0.1f);
            Driver npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
            CarLogic npcCar = npc.car;
            Answer("$100.00");
            Run(1.5f);
            EngineHost.Click(GameObject.Find("StreetRaceInfo/Cancel"));
            EngineHost.Step(0.1f);
            // given up in the countdown: the bet is lost, the opponent and its car, the HUD and the
            // countdown go, and the player drives on with the driving camera
            Assert.Equal((false, balance - 100.0, AIMode.Player, true, true), (RaceManager.Instance.IsRacing, Profile.balance, player.AI, npc == null, npcCar == null));
            Assert.Equal((false, false), (Shown("StreetRaceInfo"), Shown("Countdown")));
            Assert.Equal((GameController.Mode.DRIVE, "Race", CameraManager.CMMode.Drive), (GM.Instance.gameController.ActiveMode, CameraManager.Instance.cameraSet, CameraManager.Instance.mode));
            Assert.Null(Object.FindObjectOfType<RaceLobby>());
        }

        [Fact]
        public void TheDuelAgainstTheAIDriverRanksByTopSpeedAndPaysItsWinnerTwiceTheBet()
        {
            Driver player = Duel(out Driver npc);
            double balance = Profile.balance;
            Drive(120f, true, Gates(player, "Start", "CP1", "CP2", "CP1", "CP2"), Gates(npc, "Start", "CP1", "CP2", "CP1", "CP2"));
            Assert.Null(RaceManager.Instance.Race);
            // the AI drove its car through the gates it reached at its own speed, slower
            Assert.True(npc.result.topSpeed > 20f && npc.result.topSpeed < player.result.topSpeed, npc.result.topSpeed + " " + player.result.topSpeed);
            Assert.Equal((2, 1), (npc.result.position, player.result.position));
            RaceResult best = Profile.Instance.bestResults["Ann.Redland.SpeedDuel"];
            Assert.Equal((1, player.result.topSpeed, 100f), (best.position, best.topSpeed, best.money));
            Assert.Equal(balance + 100.0, Profile.balance);
        }

        [Fact]
        public void ARestartFromTheRaceHudCountsDownAgainWithNoSpeedOfTheGoBeforeAndTheMenuKeyPausesTheRace()
        {
            Driver player = RaceMode();
            Click("Redland speed trap: practice");
            Countdown countdown = Object.FindObjectOfType<Countdown>();
            Assert.Equal("3", countdown.counter.text);
            Run(1f);
            Assert.Equal("2", countdown.counter.text);
            Run(2f);
            Assert.Equal("GO!", countdown.counter.text);
            Run(1.1f);
            Assert.True(countdown == null);
            Drive(40f, true, Gates(player, "Start", "CP1"));
            Assert.EndsWith(" km/h", TextAt("SpeedRaceInfo/CheckpointSpeed"));
            EngineHost.Click(GameObject.Find("SpeedRaceInfo/Restart"));
            EngineHost.Step(0.1f);
            Assert.Equal(("3", AIMode.Ready, 0, 0f), (Object.FindObjectOfType<Countdown>().counter.text, player.AI, player.checkpointCount, player.car.speed));
            Assert.Equal("", TextAt("SpeedRaceInfo/CheckpointSpeed"));
            Assert.Equal(new Vector3(0f, 0f, -10f), player.car.transform.position);
            // restarted again while counting down: the new countdown alone starts the race
            Run(1.5f);
            EngineHost.Click(GameObject.Find("SpeedRaceInfo/Restart"));
            Run(2.8f);
            Assert.Equal(AIMode.Ready, player.AI);
            Run(0.3f);
            Assert.Equal(AIMode.Player, player.AI);

            Run(1.1f);
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(0.1f);
            Assert.Equal((true, 1, 0f), (Shown("RaceMenu"), GM.Instance.MenuRefCount, Time.timeScale));
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(0.1f);
            Assert.Equal((false, 0, 1f), (Shown("RaceMenu"), GM.Instance.MenuRefCount, Time.timeScale));
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(0.1f);
            EngineHost.Click(GameObject.Find("RaceMenu/Resume"));
            Assert.False(Shown("RaceMenu"));
        }

        private static EventCard Card(string title)
        {
            return System.Array.Find(Cards(), c => c.title.text == title);
        }

        /// <summary>
        /// Clicks the card of that title in the lobby on screen.
        /// </summary>
        internal static void Click(string title)
        {
            EngineHost.Click(Card(title).gameObject);
            EngineHost.Step(0.1f);
        }

        /// <summary>
        /// Clicks the answer of that text in the dialog box.
        /// </summary>
        internal static void Answer(string text)
        {
            int n = 1;
            while (TextAt(Box + "DialogBox/Action" + n + "/Text") != text)
            {
                n++;
            }
            EngineHost.Click(GameObject.Find(Box + "DialogBox/Action" + n));
            EngineHost.Step(0.1f);
        }

        /// <summary>
        /// A bronze in Redland's speed trap from its card, driven with the keys.
        /// </summary>
        private static void Bronze(Driver player)
        {
            Click("Redland speed trap");
            Answer("Bronze");
            Run(3.1f);
            Drive(40f, true, Gates(player, "Start", "CP1", "CP2"));
            Run(1.5f);
        }

        /// <summary>
        /// Back to the track from the garage or the road: the map's backyard.
        /// </summary>
        private static void ComeBack()
        {
            UI("Show", "Map");
            EngineHost.Click(GameObject.Find("Map/Backyard"));
            EngineHost.Step(0.1f);
        }

        [Fact]
        public void EveryRedlandLobbyCardStartsItsRaceOrSaysWhyNot()
        {
            Driver player = RaceMode();
            Click("Redland speed duel");
            Assert.False(RaceManager.Instance.IsRacing);

            Bronze(player);
            Assert.Equal(3, Profile.Instance.bestResults["Ann.Redland.TimeLap"].position);
            Click("Redland speed duel");
            Run(1f);
            Assert.Equal(("SpeedDuel", "How much do you bet?"), (RaceManager.Instance.Race.name, TextAt(Box + "DialogBox/Message")));
            Answer("$50.00");
            Run(3.1f);
            Drive(120f, true, Gates(player, "Start", "CP1", "CP2", "CP1", "CP2"));
            Run(1.5f);
            Assert.Equal(1, Profile.Instance.bestResults["Ann.Redland.SpeedDuel"].position);

            Run(10f);
            Click("Redland small engines");
            Assert.False(RaceManager.Instance.IsRacing);
            Assert.StartsWith("Your car does not meet the rules of this event:\n- Power: max. 60 kW", TextAt(Box + "SpeechBubble/Message"));
            Click("Redland speed trap: practice");
            Assert.Equal("TimeLap", RaceManager.Instance.Race.name);
            Run(3.1f);
            EngineHost.Click(GameObject.Find("SpeedRaceInfo/Cancel"));
            Run(1.5f);
            EngineHost.Click(Object.FindObjectOfType<RaceLobby>().nextButton.gameObject);
            Click("Redland long run");
            Run(8f);
            Assert.Equal(("Marathon", "Beat the speed limit at the checkpoints. Which medal do you go for?"), (RaceManager.Instance.Race.name, TextAt(Box + "DialogBox/Message")));
        }

        /// <summary>
        /// Each track the map travels to offers its speed trial, with its bets and its medal
        /// question: with Redland's bronze won and Gutta and Boodja Lake found on the road, each is
        /// travelled to by its icon and driven in at its race spot, and left for the road again.
        /// </summary>
        [Fact]
        public void TheCardsOfTheOtherTracksOfferTheirSpeedTrials()
        {
            Bronze(RaceMode());
            Menu("LeaveTrack");
            Reach("Gutta");
            Reach("BoodjaLake");
            foreach (var (icon, title, bets) in new[] { ("NoorduMap/Gutta/Icon", "Gutta sprint", "$100.00 - $400.00"), ("DoogaMap/BoodjaLake/Icon/BulletRun", "Bullet Run top speed", "$100.00 - $500.00"), ("DoogaMap/BoodjaLake/Icon/BoodjaLake400", "Boodja Lake 400 m drag", "$75.00 - $300.00"), ("DoogaMap/BoodjaLake/Icon/BoodjaLake800", "Boodja Lake 800 m drag", "$100.00 - $400.00"), ("DoogaMap/BoodjaLake/Icon/BoodjaLake1600", "Boodja Lake mile drag", "$125.00 - $500.00") })
            {
                UI("Show", "Map");
                GarageTests.Click("Map/Regions/" + (icon.StartsWith("Noordu") ? "Noordu" : "Boodja"));
                GarageTests.Click("Map/" + icon);
                Reach("RaceSpot");
                EventCard card = Assert.Single(Cards());
                Assert.Equal((title, false, bets), (card.title.text, card.locked, card.bet.text));
                Click(title);
                Run(1f);
                Assert.Equal("Beat the speed limit at the checkpoints. Which medal do you go for?", TextAt(Box + "DialogBox/Message"));
                Menu("LeaveTrack");
            }
        }

        [Fact]
        public void EveryEventOfTheDataHasItsRaceWithGatesAGridAMidlineAndWaypoints()
        {
            foreach (string id in I18n.Instance.Keys("events"))
            {
                string track = EventCard.GetTrackName(id);
                GameObject race = Resources.Load<GameObject>("Races/" + track + "/" + id.Substring(track.Length + 1));
                Assert.True(race != null, id);
                Assert.True(race.GetComponentsInChildren<Checkpoint>(true).Length >= 2, id);
                Assert.True(race.transform.Find("Grid/1") != null && race.transform.Find("Midline").childCount >= 2, id);
                Assert.Equal(race.transform.Find("Waypoints").childCount, race.GetComponentsInChildren<AIWaypoint>(true).Length);
            }
        }
        /// <summary>
        /// The first car's test drive on the backyard's track, counted down and under way.
        /// </summary>
        private static Driver TestDrive()
        {
            GarageTests.FreeGarage();
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Answer("Take it for a test drive on the track.");
            EngineHost.Click(Cards().First(c => c.mission).gameObject);
            Run(3.1f);
            return GM.Instance.Player;
        }

        [Fact]
        public void LeavingTheTrackDuringARaceEndsItAndPutsTheCarOnTheRoad()
        {
            Driver player = TestDrive();
            Drive(10f, true, Gates(player, "Start"));
            Menu("LeaveTrack");
            Assert.Equal((false, GameController.Mode.DRIVE, false, false), (RaceManager.Instance.IsRacing, GM.Instance.gameController.ActiveMode, Shown("SpeedRaceInfo"), Shown("RaceLobby")));
            Assert.Equal(GameObject.Find("Backyard").transform.position, player.car.transform.position);
        }
        /// <summary>
        /// The car drives onto the level's spot of that name.
        /// </summary>
        private static void Reach(string spot)
        {
            EngineHost.SendMessage(GameObject.Find(spot), "OnTriggerEnter", Body(GM.Instance.Player));
            Run(0.2f);
        }

        /// <summary>
        /// Two laps of the first car's track from its card, driven with the keys.
        /// </summary>
        private static void TwoLaps(Driver player)
        {
            Drive(60f, true, Gates(player, "Start", "CP1", "CP2"));
            Run(1.1f);
            Drive(60f, true, Gates(player, "CP1", "CP2"));
            Run(1.5f);
        }

        /// <summary>
        /// The first car's mission done as Charlie asks: test-driven, fixed to his list and its
        /// time beaten, which leaves the player in the backyard's lobby.
        /// </summary>
        internal static Driver FirstCarDone()
        {
            Driver player = TestDrive();
            TwoLaps(player);
            Menu("Garage");
            GarageTests.Answer("Not bad. Now let's fix what the laps showed.");
            MissionTests.FixToTheList();
            GarageTests.Answer("The car is ready. Go and beat the time.");
            EngineHost.Click(Cards().First(c => c.mission).gameObject);
            Run(3.1f);
            TwoLaps(player);
            return player;
        }

        /// <summary>
        /// A bronze in the speed trial of that card, a stage of start, CP1 and finish.
        /// </summary>
        private static void StageBronze(Driver player, string card)
        {
            Click(card);
            Answer("Bronze");
            Run(3.1f);
            Drive(40f, true, Gates(player, "Start", "CP1", "Finish"));
            Run(1.5f);
        }

        /// <summary>
        /// On the map's Boodja region, travels to the place of that path, and drives in to its races.
        /// </summary>
        private static void ToBoodja(string place)
        {
            UI("Show", "Map");
            GarageTests.Click("Map/Regions/Boodja");
            GarageTests.Click("Map/DoogaMap/" + place);
            Reach("RaceSpot");
        }

        /// <summary>
        /// Boodja Lake found on the road, its Bullet Run is travelled to and left: the car lands in
        /// the Dooga Mine level at the run's place, from where the mine's entry is reached, the mine
        /// still locked. A bronze on the Bullet Run opens it, and the map travels there for its race.
        /// </summary>
        [Fact]
        public void TheBulletRunIsLeftForDoogaMineWhichItsBronzeOpensAndWhichIsThenRaced()
        {
            Driver player = FirstCarDone();
            Menu("LeaveTrack");
            Reach("BoodjaLake");
            ToBoodja("BoodjaLake/Icon/BulletRun");
            Menu("LeaveTrack");
            Assert.Equal(("DoogaMine", GameController.Mode.DRIVE), (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, GM.Instance.gameController.ActiveMode));
            Assert.Equal(GameObject.Find("BulletRun").transform.position, player.car.transform.position);
            Reach("DoogaMine");
            ToBoodja("BoodjaLake/Icon/BulletRun");
            Assert.True(RaceManager.Instance.IsLocked("DoogaMine"));
            StageBronze(player, "Bullet Run top speed");
            Assert.Equal(3, Profile.Instance.bestResults["Ann.BulletRun.HitTheSpeed"].position);

            ToBoodja("DoogaMine/Icon");
            double balance = Profile.balance;
            StageBronze(player, "Dooga mine run");
            RaceResult best = Profile.Instance.bestResults["Ann.DoogaMine.MineRun"];
            Assert.Equal((3, 300f, balance + 150.0), (best.position, best.money, Profile.balance));
        }
    }
}
