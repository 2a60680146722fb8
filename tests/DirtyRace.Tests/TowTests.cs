using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// Tow jobs: a tow place appears on the road with a customer and a car, runs out into a
    /// cooldown, comes back after a restart, and starts the tow mission, which the player's
    /// pickup plays through to the payment.
    /// </summary>
    public class TowTests : Game
    {
        private static void Escape()
        {
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
        }

        /// <summary>
        /// The car drives into the object's trigger, or the rig meets the car.
        /// </summary>
        private static void Trigger(GameObject at, CarLogic car)
        {
            EngineHost.SendMessage(at, "OnTriggerEnter", car.body.transform.Find("body").GetComponent<Collider>());
            Run(0.2f);
        }

        /// <summary>
        /// A new profile past the tutorial, in the first car's mission, with a used pickup bought
        /// in the newspaper.
        /// </summary>
        private static CarLogic BuyPickup()
        {
            GarageTests.NewProfile(false);
            Escape();
            GarageTests.Answer("Time you had a car of your own. Have a look in the newspaper.", 2);
            GarageTests.BuyUsed("newspaper_cars.Pickup_used");
            Escape();
            return GM.Instance.Player.car;
        }

        private static CarLogic PickupWithoutAMission()
        {
            CarLogic pickup = BuyPickup();
            WithoutAMission();
            return pickup;
        }

        /// <summary>
        /// With the first car bought, an engine is bought too, which leaves too little money for the
        /// first car's mission: it is dropped on the notepad once its test drive has opened the race
        /// lobby, where the player is left.
        /// </summary>
        internal static void WithoutAMission()
        {
            GarageTests.Buy("GarageMode/Main/MainIcon_Newspaper", "newspaper_parts.Motor");
            GarageTests.Click("GarageMode/Main/Button_Mission");
            GarageTests.Click("MissionInfo/Cancel");
            GarageTests.Answer("Take it for a test drive on the track.");
            GarageTests.Answer("Drop this job?", 2);
            Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions["BuyFirstCar"].lastResult);
            Escape();
            Assert.Null(MissionControl.Instance.Mission);
        }

        /// <summary>
        /// From the race lobby out onto the road, where the pickup takes the tow job at its place.
        /// A job of the other kind, or with dropFirst the first job, is dropped on the notepad,
        /// which gives the car back to its customer; a sleep at the motel sees the cooldown out,
        /// and the next job is on the road.
        /// </summary>
        private static TowMission TakeJob(CarLogic pickup, bool mechanic, bool dropFirst = false)
        {
            Escape();
            GarageTests.Click("RaceMenu/LeaveTrack");
            for (int tries = 0; ; tries++)
            {
                Assert.True(tries < 15);
                Trigger(GameObject.Find("DriveMode/TowPlace"), pickup);
                var job = (TowMission)MissionControl.Instance.Mission;
                if (job.mechanic == mechanic && !(dropFirst && tries == 0))
                {
                    return job;
                }
                string customersCar = job.missionCar;
                UI("Show", "MissionInfo");
                GarageTests.Click("MissionInfo/Cancel");
                GarageTests.Answer("Drop this job?", 2);
                Assert.Equal(Mission.Result.SKIPPED, MissionControl.Instance.completedMissions[job.name].lastResult);
                Assert.Null(GM.Instance.GetCar(customersCar));
                Escape();
                Sleep(pickup, 1);
            }
        }

        /// <summary>
        /// The notepad's tasks, each with its tick.
        /// </summary>
        private static string[] Tasks()
        {
            UI("Show", "MissionInfo");
            string[] tasks = EngineHost.FindByPath("MissionInfo/Tasks").GetComponentsInChildren<UnityEngine.UI.Text>()
                .Select(t => t.text).ToArray();
            Escape();
            return tasks;
        }

        /// <summary>
        /// The customer's car hooked by the pickup's rig and pulled in, towed in at the garage and
        /// let down there by a click on the rig.
        /// </summary>
        private static void TowIn(CarLogic pickup, CarLogic towed)
        {
            Trigger(pickup.tow.gameObject, towed);
            Run(3.5f);
            Assert.Equal((Tow.State.TOWING, AIMode.Towed, AIMode.Player), (pickup.tow.CurrentState, towed.AiMode, pickup.AiMode));
            Trigger(GameObject.Find("GarageSpot"), pickup);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            EngineHost.Click(pickup.tow.gameObject);
            Run(0.5f);
            Assert.Equal((Tow.State.EMPTY, AIMode.TowWait), (pickup.tow.CurrentState, towed.AiMode));
        }

        [Fact]
        public void ATowJobIsDroppedOnTheNotepadOrHookedTowedToTheGarageUnhookedThereAndPaidAndItsNotepadTicksTheTasks()
        {
            CarLogic pickup = PickupWithoutAMission();
            TowMission job = TakeJob(pickup, false, true);
            CarLogic towed = job.car;
            Assert.Equal(new[] { "Hook the car with your tow rig", " ", "Tow it to the garage", " ", "Unhook it in the garage", " " }, Tasks());
            double paid = GM.Instance.Player.Balance + job.finishMoney;
            TowIn(pickup, towed);
            Assert.Equal(paid, GM.Instance.Player.Balance);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["TowMission"].lastResult);
            Assert.Equal(new[] { "Hook the car with your tow rig", "x", "Tow it to the garage", "x", "Unhook it in the garage", "x" }, Tasks());
            // the customer has the car back; the notepad read, no job is left
            Assert.Null(GM.Instance.GetCar(towed.Name));
            Assert.Null(MissionControl.Instance.Mission);
        }

        [Fact]
        public void ATowAndRepairJobsCarIsTakenInHandInTheGarageRepairedToItsValueAndPaidAndThePickupComesBack()
        {
            CarLogic pickup = PickupWithoutAMission();
            TowMission job = TakeJob(pickup, true);
            CarLogic towed = job.car;
            double paid = GM.Instance.Player.Balance + job.finishMoney;
            TowIn(pickup, towed);
            Assert.Same(towed, GM.Instance.Player.car);
            Assert.Equal(new[] { "x", "x", "x", " " }, Tasks().Where((text, i) => i % 2 == 1).ToArray());
            // up on the lift the damaged parts are repaired, paid for by the player
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            GarageTests.Click("GarageMode/Service/ServiceIconLift");
            var repairs = towed.Parts.Where(p => p.Modifier < 0.8f).ToList();
            Assert.NotEmpty(repairs);
            double cost = repairs.Sum(p => Mathf.Round(500f * (1f - p.Modifier)));
            foreach (VComp part in repairs)
            {
                Transform row = EngineHost.FindByPath("GarageMode/Car/Parts").transform.Cast<Transform>()
                    .First(r => r.gameObject.activeSelf && r.name == part.name && r.GetComponentInChildren<UnityEngine.UI.Text>().text.EndsWith(string.Format(" {0:0}%", part.Modifier * 100f)));
                EngineHost.Click(row.Find("Fix").gameObject);
                Run(0.2f);
            }
            Run(0.5f);
            Assert.Equal(paid - cost, GM.Instance.Player.Balance, 0);
            Assert.Equal(Mission.Result.COMPLETED, MissionControl.Instance.completedMissions["TowMechanicMission"].lastResult);
            Assert.Same(pickup, GM.Instance.Player.car);
            Assert.Null(GM.Instance.GetCar(towed.Name));
        }

        [Fact]
        public void AGameQuitAtHomeInTheFirstCarsMissionGoesOnWithItWhenLoadedAndNoTowJobTakesItsPlace()
        {
            CarLogic pickup = BuyPickup();
            // by the map to the backyard, out onto the road and in at the motel, where the game is quit
            ToTheRoad();
            Trigger(GameObject.Find("MotelSpot"), pickup);
            Escape();
            GarageTests.Click("MainMenu/Quit");
            GarageTests.Click("Popup/Answer2");
            Assert.True(EngineHost.QuitRequested);
            Restart(save: false);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Mission mission = MissionControl.Instance.Mission;
            Assert.Equal(("BuyFirstCar", 1), (mission.name, mission.stateId));
            // in the language the profile keeps, Australian English
            Assert.Equal("Take it for a spin on the track.", TextAt("Game/Canvas/Dialogs/DialogBox/Message"));
            // out on the road no tow job is offered while it runs
            GarageTests.Click("HomeUI/LeaveHome");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Null(TowPlaceManager.Instance.GetActiveTowPlace());
            Assert.Same(mission, MissionControl.Instance.Mission);
        }
        /// <summary>
        /// In at the motel, sleeping that many times (from the morning to two, to eight in the
        /// evening, to the next morning), and out on the road again.
        /// </summary>
        internal static void Sleep(CarLogic car, int times)
        {
            Trigger(GameObject.Find("MotelSpot"), car);
            for (int i = 0; i < times; i++)
            {
                GarageTests.Click("HomeUI/Sleep");
                Run(10f);
            }
            GarageTests.Click("HomeUI/LeaveHome");
        }

        /// <summary>
        /// In at the motel until eight in the evening, and out on the road again.
        /// </summary>
        internal static void EveningAtTheMotel(CarLogic car)
        {
            Trigger(GameObject.Find("MotelSpot"), car);
            WorldTests.WaitUntil(20f);
            GarageTests.Click("HomeUI/LeaveHome");
        }

        [Fact]
        public void ATowPlaceOnTheRoadComesBackAfterARestartRunsOutAfterHalfADayAndAnotherComesAfterItsCooldown()
        {
            CarLogic pickup = PickupWithoutAMission();
            Escape();
            GarageTests.Click("RaceMenu/LeaveTrack");
            TowPlaceManager tows = TowPlaceManager.Instance;
            TowPlace place = tows.GetActiveTowPlace();
            Assert.Equal("DriveMode", place.transform.parent.name);
            VProp props = tows.GetTowPlaceProps();
            Vector3 roadside = GameObject.Find(props.GetString("poi", "")).transform.position;
            Assert.Equal(roadside, place.transform.position);
            CarLogic car = GM.Instance.GetCar(props.GetString("car", ""));
            Assert.Equal(place.carposition.position, car.transform.position);
            Assert.Equal(place.customer.Name, place.customerText.text);
            Assert.Equal(tows.Customer, I18nExtension.i18n("drivers." + car.Owner + ".name"));
            // 300 and 30 a km from the garage, the level's tow places a km apart down the road;
            // a mechanic job adds the repairs and 100
            float repairs = tows.IsMechanic ? props.GetFloat("carValue", 0f) - props.GetFloat("corruptedCarValue", 0f) + 100f : 0f;
            Assert.Equal((int)(repairs + 300f + 30f * roadside.z / 1000f), tows.Budget);
            double expiry = props.GetDouble("expiry", 0);
            Assert.InRange(expiry - Profile.time, 0.5 * GM.OneDay - GM.OneMinute, 0.5 * GM.OneDay);

            // a restart within the half day: the same place, customer and car come back
            string customer = tows.Customer, towed = car.Name;
            Restart();
            ToTheRoad();
            Assert.Equal((customer, expiry), (tows.Customer, tows.GetTowPlaceProps().GetDouble("expiry", 0)));
            Assert.Equal(tows.GetActiveTowPlace().carposition.position, GM.Instance.GetCar(towed).transform.position);

            // still there at eight in the evening; past the expiry it goes, into a cooldown
            pickup = GM.Instance.Player.car;
            EveningAtTheMotel(pickup);
            Assert.NotNull(tows.GetActiveTowPlace());
            // one place and one car on the road, however often the player comes back to it
            Assert.Equal((1, 1), OnTheRoad());
            Trigger(GameObject.Find("MotelSpot"), pickup);
            Run((float)((expiry - Profile.time) / GM.OneHour) * 150f + 30f);
            GarageTests.Click("HomeUI/LeaveHome");
            Assert.Null(tows.GetActiveTowPlace());
            Assert.Equal((0, 0), OnTheRoad());
            Assert.Equal(0f, tows.Budget);
            Assert.Equal(expiry + 0.15 * GM.OneDay, tows.GetTowPlaceProps().GetDouble("cooldownExpiry", 0), 0);
            // which the night sees out
            Sleep(pickup, 1);
            Assert.NotNull(tows.GetActiveTowPlace());
            Assert.Equal((1, 1), OnTheRoad());
        }

        /// <summary>
        /// The tow places on the road, and the customers' cars in the level.
        /// </summary>
        private static (int, int) OnTheRoad()
        {
            return (GameObject.Find("DriveMode").GetComponentsInChildren<TowPlace>().Length,
                Object.FindObjectsOfType<CarLogic>().Count(car => car.name.StartsWith("Tow")));
        }
    }
}
