using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.MaterialGraph;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The garage's work on the player's car, done by clicking the garage's icons and the rows of
    /// the car's and the storage's parts, as the tutorial and the first car's mission ask for it.
    /// </summary>
    public class GarageTests : Game
    {
        private const string Box = "Game/Canvas/Dialogs/DialogBox/";
        private const string Service = "GarageMode/Service/";
        private const string LookAround = "Have a look around first. The newspaper on the table has cars and parts for sale.";

        private static Driver Player
        {
            get { return GM.Instance.Player; }
        }

        private static Mission Tutorial
        {
            get { return MissionControl.Instance.Mission; }
        }

        private static ParkingHouse Storage
        {
            get { return ParkingManager.Instance.GetParkingHouse("garage"); }
        }

        internal static void Click(string path)
        {
            EngineHost.Click(EngineHost.FindByPath(path));
            Run(0.2f);
        }

        /// <summary>
        /// Waits for the dialog box to say the text, then gives its first answer.
        /// </summary>
        internal static void Answer(string text, int answer = 1)
        {
            for (int i = 0; i < 600 && !(Shown("DialogBox") && TextAt(Box + "Message") == text); i++)
            {
                Run(0.1f);
            }
            Assert.Equal(text, TextAt(Box + "Message"));
            Click(Box + "Action" + answer);
        }

        /// <summary>
        /// Waits for Charlie to say the text in his bubble.
        /// </summary>
        internal static void Said(string text)
        {
            const string Bubble = "Game/Canvas/Dialogs/SpeechBubble/Message";
            for (int i = 0; i < 100 && !(Shown("SpeechBubble") && TextAt(Bubble) == text); i++)
            {
                Run(0.1f);
            }
            Assert.Equal(text, TextAt(Bubble));
        }

        /// <summary>
        /// Buys the ad in the newspaper the icon opens, looking through its pages, and closes it.
        /// </summary>
        internal static void Buy(string icon, params string[] ads)
        {
            Run(1.2f);
            Click(icon);
            foreach (string id in ads)
            {
                for (int page = 0; page < 12 && !EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().Any(a => a.id == id); page++)
                {
                    Click(page < 4 ? "Newspaper/Next" : "Newspaper/Prev");
                }
                EngineHost.Click(EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().First(a => a.id == id).gameObject);
                Run(0.2f);
                Click("Dialog_Newspaper_Parts/Buy");
            }
            Input.PressKey(KeyCode.Escape);
            Run(0.2f);
        }

        internal static void Row(string list, string part, string work)
        {
            Click("GarageMode/Car/" + list + "/" + part + "/" + work);
        }

        private static bool Has(string part)
        {
            return Player.car.Parts.Any(p => p.name == part);
        }

        private static bool Stored(string part)
        {
            return Player.GetFromInventory(null).Any(p => p.name == part);
        }

        /// <summary>
        /// From the title to the garage with a new profile, in English, and the tutorial taken.
        /// </summary>
        internal static void NewProfile(bool tutorial, string name = "Ann")
        {
            PlayerCarTests.NewProfile(name);
            Click(Box + (tutorial ? "Action2" : "Action1"));
            if (tutorial)
            {
                Answer(LookAround);
            }
        }

        /// <summary>
        /// Buys the used sedan of the ad on the newspaper's first page, in the next issues until it is there.
        /// </summary>
        internal static void BuyUsed(string id)
        {
            Click("GarageMode/Main/MainIcon_Newspaper");
            System.Func<AdvertTemplate> ad = () => EngineHost.FindByPath("Newspaper/Pages/LayoutCars").GetComponentsInChildren<AdvertTemplate>()
                .FirstOrDefault(a => a.id == id);
            for (int issue = 0; ad() == null; issue++)
            {
                Assert.True(issue < 100);
                Run(61f);
                Click("Newspaper/BuyIssue");
            }
            EngineHost.Click(ad().gameObject);
            Run(0.2f);
            Click("Dialog_Newspaper_Car/Buy");
        }

        /// <summary>
        /// The tutorial's car bought and looked at, in the workshop, washed and up on the lift.
        /// </summary>
        internal static CarLogic Workshop()
        {
            NewProfile(true);
            BuyUsed("newspaper_used.Sedan");
            Answer("Good buy. Let's look at it.");
            Click("GarageMode/Main/Button_Car");
            Answer("Here is what is wrong with the car.");
            Click("CarInfo/Outside");
            Click("GarageMode/Main/Button_Mission");
            Input.PressKey(KeyCode.Escape);
            Answer("Into the workshop.");
            Click("GarageMode/Main/MainIcon_Repair");
            Answer(LookAround);
            Run(6.5f);
            Click(Service + "ServiceIconWash");
            Answer("Rusty. Let's lift it up.");
            Click(Service + "ServiceIconLift");
            Answer("The car is up. Look underneath.");
            Run(0.5f);
            return Player.car;
        }

        /// <summary>
        /// The tutorial's engine step up to the old midpipe taken off, with the V6 fitted and fixed,
        /// and the parts bought.
        /// </summary>
        private static void EngineIn(params string[] ads)
        {
            Workshop();
            Row("Parts", "Motor_Flat6", "Remove");
            Run(1.2f);
            Click(Service + "ServiceIconStorage");
            Click("GarageMode/Storage/Close");
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.Motor_SV6_Walea_complete");
            Row("Stored", "Engine_SV6", "Fit");
            Row("Parts", "Engine_SV6", "Fix");
            Row("Parts", "Midpipe_rear", "Remove");
            Buy(Service + "ServiceIconNewspaper", ads);
        }

        /// <summary>
        /// The tutorial's engine step done: the V6, its manifold and midpipe and new filters
        /// fitted, and the car let down for the service.
        /// </summary>
        private static CarLogic EngineDone()
        {
            EngineIn("newspaper_walea.ExhaustManifold_V6_Walea_new", "newspaper_walea.Exhaust_Walea_V_single");
            Row("Stored", "Manifold_V6", "Fit");
            Row("Stored", "Midpipe_V_single", "Fit");
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.Airfilter_Walea_new", "newspaper_walea.OilFilter_Walea_new");
            Row("Parts", "AirFilter_inline", "Remove");
            Row("Parts", "OilFilter", "Remove");
            Row("Stored", "AirFilter_inline", "Fit");
            Row("Stored", "OilFilter", "Fit");
            Run(1.2f);
            Click(Service + "ServiceIconLift");
            return Player.car;
        }

        /// <summary>
        /// A new profile that skipped the tutorial, in the first car's mission with the icons
        /// on, and the used sedan bought.
        /// </summary>
        internal static CarLogic FreeGarage(string name = "Ann")
        {
            NewProfile(false, name);
            return FirstCar();
        }

        /// <summary>
        /// With the tutorial skipped, the first car's mission taken and the used sedan bought.
        /// </summary>
        internal static CarLogic FirstCar()
        {
            Input.PressKey(KeyCode.Escape);
            Answer("Time you had a car of your own. Have a look in the newspaper.", 2);
            BuyUsed("newspaper_cars.Sedan_used");
            return Player.car;
        }

        [Fact]
        public void TheTutorialsWashCleansTheCarAndItsLiftRaisesItForTheWork()
        {
            CarLogic car = Workshop();
            // the used car came with the dirt and rust of its record: the dirt is washed off, the rust stays
            Stats record = car.GetComponentInChildren<Stats>();
            Assert.True(record.Dirt > 0f && record.Rust > 0f);
            Assert.Equal((0f, record.Rust), (car.body.Dirt, car.body.Rust));
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("washed"));
            Assert.Equal(CarEditMode.LIFT, car.EditMode);
            Assert.Equal(GameObject.Find("garage_0").transform.position + Vector3.up * 1.8f, car.transform.position);
            // on the lift its parts show their wear
            Assert.Matches("^flat six engine [0-9]{1,2}%$", TextAt("GarageMode/Car/Parts/Motor_Flat6"));
            Assert.Matches("^.* [0-9]{1,2}%$", TextAt("GarageMode/Car/Parts/Radiator"));
            Assert.Equal(3, Tutorial.stateId);
        }

        [Fact]
        public void TheIconsAMissionSwitchesOffCannotBePressedAndTheOneItFlashesFlashesUntilPressed()
        {
            NewProfile(true);
            Run(0.5f);
            Image newspaper = EngineHost.FindByPath("GarageMode/Main/MainIcon_Newspaper").GetComponent<Image>();
            var seen = new System.Collections.Generic.HashSet<bool>();
            for (int i = 0; i < 10; i++)
            {
                Run(0.1f);
                seen.Add(newspaper.enabled);
            }
            Assert.Equal(2, seen.Count);
            Click("GarageMode/Main/MainIcon_Repair");
            Assert.False(Shown("Service"));
            Click("GarageMode/Main/MainIcon_Newspaper");
            Assert.True(Shown("Newspaper"));
            Run(0.5f);
            Assert.True(newspaper.enabled);
        }

        [Fact]
        public void FaultsAPartGoesOnlyWhereTheCarHasAPlaceRepairAndPaintNeedTheMoneyAndTheLiftComesDown()
        {
            CarLogic car = FreeGarage();
            Vector3 place = car.transform.position;
            Color paint = car.body.PaintColor;
            // a pickup's bed kept in the storage
            Storage.AddItemToStore(null, VFactory.Instance.CreatePart("Bed", "Bed_normal", "Walea"));
            Click("GarageMode/Main/MainIcon_Repair");
            Click(Service + "ServiceIconLift");
            Row("Stored", "Bed_normal", "Fit");
            Assert.True(Stored("Bed_normal") && !Has("Bed_normal"));
            // a tyre for a car with all four takes the place of the first, which is stored
            Buy(Service + "ServiceIconNewspaper", "newspaper_tires.Tire_offroad_new");
            Row("Stored", "Tire_offroad", "Fit");
            Assert.Equal(4, car.tires.Count);
            Assert.Equal(Tire.TireType.offroad, ((Tire)car.Get("Tire", "SuspensionMountFL")).tireType);
            Assert.True(Stored("Tire"));

            Radiator radiator = car.GetComponentInChildren<Radiator>();
            radiator.AddDamage(Vector3.zero, 0.6f);
            // each repair costs what the radiator lacks (at 40%, $300), paid until less is left than that
            for (double balance = Player.Balance; balance >= 300; balance -= 300)
            {
                radiator.Modifier = 0.4f;
                Row("Parts", "Radiator", "Fix");
                Assert.Equal((1f, 0, balance - 300), (radiator.Modifier, radiator.Damages.Count, Player.Balance));
            }
            double left = Player.Balance;
            radiator.Modifier = 0.4f;
            Row("Parts", "Radiator", "Fix");
            Assert.Equal((0.4f, left), (radiator.Modifier, Player.Balance));
            Click(Service + "ServiceIconPaint");
            Click("GarageMode/Paint/ButtonBodyColor");
            Click("GarageMode/Paint/ButtonPay");
            Click(Service + "ServiceIconLift");
            Click(Service + "ServiceIconBack");
            Assert.Equal((paint, CarEditMode.NONE, place), (car.body.PaintColor, car.EditMode, car.transform.position));
            Assert.False(Shown("Car"));
        }

        [Fact]
        public void InTheTutorialTheEngineExhaustAndFiltersComeOffIntoStorageAndTheBoughtOnesGoOn()
        {
            Workshop();
            Assert.Equal(3, Tutorial.stateId);
            Row("Parts", "Motor_Flat6", "Remove");
            Assert.False(Has("Motor_Flat6"));
            Assert.True(Stored("Motor_Flat6"));
            Run(1.2f);
            Click(Service + "ServiceIconStorage");
            Assert.Matches("^flat six engine [0-9]{1,2}%$", TextAt("GarageMode/Storage/List/Motor_Flat6"));
            Click("GarageMode/Storage/Close");
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.Motor_SV6_Walea_complete");
            Row("Stored", "Engine_SV6", "Fit");
            Assert.True(Has("Engine_SV6"));
            Assert.False(Stored("Engine_SV6"));
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("engineswap"));
            // the tutorial keeps the V6 in
            Row("Parts", "Engine_SV6", "Remove");
            Assert.True(Has("Engine_SV6"));
            Row("Parts", "Engine_SV6", "Fix");
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("enginedone"));
            Row("Parts", "Midpipe_rear", "Remove");
            Assert.True(Stored("Midpipe_rear") && Stored("Muffler_rear"));
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.ExhaustManifold_V6_Walea_new", "newspaper_walea.Exhaust_Walea_V_single");
            // the manifold stays on until the new one takes its place
            Row("Parts", "Manifold_staged", "Remove");
            Assert.True(Has("Manifold_staged"));
            Row("Stored", "Manifold_V6", "Fit");
            Row("Stored", "Midpipe_V_single", "Fit");
            Assert.True(Has("Manifold_V6") && !Has("Manifold_staged") && Stored("Manifold_staged") && Stored("Turbo"));
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("exhaustdone"));
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.Airfilter_Walea_new", "newspaper_walea.OilFilter_Walea_new");
            Row("Parts", "AirFilter_inline", "Remove");
            Row("Parts", "OilFilter", "Remove");
            Row("Stored", "AirFilter_inline", "Fit");
            Row("Stored", "OilFilter", "Fit");
            Assert.Equal("Carburetor_L4", Player.car.Get("AirFilter").transform.parent.parent.name);
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("filtersdone"));
            Run(1.2f);
            Click(Service + "ServiceIconLift");
            Assert.Equal(4, Tutorial.stateId);
            Assert.Equal((CarEditMode.NONE, GameObject.Find("garage_0").transform.position), (Player.car.EditMode, Player.car.transform.position));
        }

        /// <summary>
        /// The notepad's help, said and the notepad closed.
        /// </summary>
        private static void Hint(string text)
        {
            Click("Garage/MissionBoard");
            Click("MissionInfo/Help");
            Said(text);
            Input.PressKey(KeyCode.Escape);
            Run(1.2f);
        }

        [Fact]
        public void InTheTutorialTheFiltersFittedBeforeTheExhaustLeaveTheLiftUpUntilTheExhaustIsOn()
        {
            EngineIn("newspaper_walea.ExhaustManifold_V6_Walea_new", "newspaper_walea.Exhaust_Walea_V_single",
                "newspaper_walea.Airfilter_Walea_new", "newspaper_walea.OilFilter_Walea_new");
            Row("Stored", "AirFilter_inline", "Fit");
            Row("Stored", "OilFilter", "Fit");
            Run(1.2f);
            Click(Service + "ServiceIconLift");
            Assert.Equal((3, CarEditMode.LIFT), (Tutorial.stateId, Player.car.EditMode));
            Hint("Fit the manifold.");
            Row("Stored", "Manifold_V6", "Fit");
            Row("Stored", "Midpipe_V_single", "Fit");
            Run(1.2f);
            Click(Service + "ServiceIconLift");
            Assert.Equal((4, CarEditMode.NONE), (Tutorial.stateId, Player.car.EditMode));
        }

        /// <summary>
        /// After a restart the engine step reads the work back from the car: the fitted exhaust
        /// counts as bought and the old one as off, the newspaper is open for the filters, and the
        /// car, down, is to be lifted for them; let down before they are on, it is to be lifted again.
        /// </summary>
        [Fact]
        public void TheTutorialsEngineWorkGoesOnAfterARestartWithTheExhaustFitted()
        {
            EngineIn("newspaper_walea.ExhaustManifold_V6_Walea_new", "newspaper_walea.Exhaust_Walea_V_single");
            Row("Stored", "Manifold_V6", "Fit");
            Row("Stored", "Midpipe_V_single", "Fit");
            Restart(language: Language.AUS);
            Said("Put the car up on the hoist first.");
            Newspaper paper = GM.Instance.Newspaper;
            Assert.False(paper.Get("newspaper_walea.ExhaustManifold_V6_Walea_new").favorite || paper.Get("newspaper_walea.Exhaust_Walea_V_single").favorite);
            Run(1.2f);
            Click("GarageMode/Main/MainIcon_Repair");
            // let down again before the filters are on, the car is to go up again for them
            Click(Service + "ServiceIconLift");
            Click(Service + "ServiceIconLift");
            Assert.Equal(3, Tutorial.stateId);
            Hint("Put the car up on the hoist first.");
            Click(Service + "ServiceIconLift");
            // up again, with the old midpipe off, the filters are bought, and the help has nothing to add
            Hint("New air and oil filters now.");
            Buy(Service + "ServiceIconNewspaper", "newspaper_walea.Airfilter_Walea_new", "newspaper_walea.OilFilter_Walea_new");
            Hint("You're doing fine, mate. Nothing to add.");
            Row("Stored", "AirFilter_inline", "Fit");
            Row("Stored", "OilFilter", "Fit");
            Run(1.2f);
            Click(Service + "ServiceIconLift");
            Assert.Equal(4, Tutorial.stateId);
        }

        [Fact]
        public void TheTutorialsServiceIsTheOilWaterTyresAndTimingOfTheCar()
        {
            CarLogic car = EngineDone();
            // with nothing done yet, the service's icons wait for the answer
            Run(0.5f);
            Assert.False(EngineHost.FindByPath(Service + "ServiceIconOil").GetComponent<Button>().interactable);
            Answer("A small service: oil, water, tyres, timing.");
            Run(0.2f);
            Click(Service + "ServiceIconOil");
            Said("The oil is dark. Change it.");
            Click("GarageMode/Oil/Change");
            Assert.Equal((5f, 1f), (car.oil.Amount, car.oil.Modifier));
            Run(0.2f);
            // help asked on the way leaves the service's icons on
            Hint("Fill what the flashing icon shows.");
            Click(Service + "ServiceIconWater");
            Assert.Equal(5f, car.water.Amount);
            Run(0.2f);
            Click(Service + "ServiceIconAir");
            EngineHost.FindByPath("GarageMode/Air/Pressure").GetComponent<Slider>().value = 2.5f;
            Run(0.2f);
            Assert.All(car.tires, t => Assert.Equal(2.5f, t.AirPressure));
            Assert.Equal(4, Tutorial.stateId);
            // with only the timing left, the engine is to be started; the answer brings the icons back
            Answer("Start the engine to test it.");
            Click(Service + "ServiceIconIgnition");
            Assert.True(car.Ignition);
            EngineHost.FindByPath("GarageMode/Timing/Value").GetComponent<Slider>().value = 1f;
            Run(0.2f);
            Assert.Equal(1f, car.ignition.Modifier);
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("servicedone"));
            Assert.Equal(5, Tutorial.stateId);
        }

        [Fact]
        public void AControlWhosePartIsTakenOffDoesNothingAndCostsNothing()
        {
            FreeGarage();
            Click("GarageMode/Main/MainIcon_Repair");
            Click(Service + "ServiceIconLift");
            string ignition = TextAt("GarageMode/Car/Parts/Ignition");
            Row("Parts", "Ignition", "Remove");
            Row("Parts", "Oil", "Remove");
            Row("Parts", "Body_sedan", "Remove");
            double balance = Player.Balance;
            Click(Service + "ServiceIconSpark");
            EngineHost.FindByPath("GarageMode/Timing/Value").GetComponent<Slider>().value = 1f;
            Click(Service + "ServiceIconOil");
            Click("GarageMode/Oil/Add");
            Click("GarageMode/Oil/Change");
            Click(Service + "ServiceIconPaint");
            Click("GarageMode/Paint/ButtonBodyColor");
            Click("GarageMode/Paint/ButtonPay");
            Assert.Equal(balance, Player.Balance);
            Assert.Equal(ignition, TextAt("GarageMode/Car/Stored/Ignition"));
            Assert.True(Stored("Oil") && Stored("Body_sedan") && !Has("Oil") && Player.car.body == null);
        }

        [Fact]
        public void PartsTakenOffAreKeptInTheStorageOutOfTheLevelAndTheCarComesDownOnARimWithoutItsTyre()
        {
            CarLogic car = FreeGarage();
            Click("GarageMode/Main/MainIcon_Repair");
            Click(Service + "ServiceIconLift");
            Row("Parts", "Tire", "Remove");
            Row("Parts", "Window", "Remove");
            Row("Parts", "AirFilter_inline", "Remove");
            Click(Service + "ServiceIconStorage");
            Click(Service + "ServiceIconLift");
            // the bare rim rolls on the ground with its sounds
            Run(1f);
            Assert.Equal((3, CarEditMode.NONE), (car.tires.Count, car.EditMode));
            Assert.True(Stored("Tire") && Stored("Window") && Stored("AirFilter_inline"));
            Run(0.1f);
            Assert.DoesNotContain(Object.FindObjectsOfType<VComp>(), part => part.GetComponentInParent<CarLogic>() == null);
        }

        [Fact]
        public void APaidPaintJobCleansEveryPaintedPartOfTheCar()
        {
            CarLogic car = FreeGarage();
            VCompPaintable[] painted = car.GetComponentsInChildren<VCompPaintable>();
            Assert.Contains(painted, part => part is Rim && part.Dirt > 0f);
            Click("GarageMode/Main/MainIcon_Repair");
            Click(Service + "ServiceIconPaint");
            Click("GarageMode/Paint/ButtonBodyColor");
            Click("GarageMode/Paint/ButtonPay");
            Click(Service + "ServiceIconBack");
            Assert.All(painted, part => Assert.Equal((0f, 0f), (part.Dirt, part.Wear)));
        }

        /// <summary>
        /// The paint of the body's material where no stripe is.
        /// </summary>
        private static (int, int, int) Pixel(Body body)
        {
            Color32 pixel = ((Texture2D)body.meshRenderer.sharedMaterial.GetTexture(ShaderTexture.main)).GetPixel(5, 10);
            return (pixel.r, pixel.g, pixel.b);
        }

        [Fact]
        public void TheTutorialsPaintIsTheChosenColourPaidForAndLeavingTheWorkshopHandsTheCarOver()
        {
            CarLogic car = EngineDone();
            Answer("A small service: oil, water, tyres, timing.");
            Click(Service + "ServiceIconIgnition");
            EngineHost.FindByPath("GarageMode/Timing/Value").GetComponent<Slider>().value = 1f;
            Run(0.5f);
            Assert.Equal(5, Tutorial.stateId);
            double balance = Player.Balance;
            Click(Service + "ServiceIconPaint");
            Run(1.2f);
            Click("GarageMode/Paint/ButtonBodyColor");
            Assert.Equal((255, 0, 0), Pixel(car.body));
            Click("GarageMode/Paint/ButtonPay");
            Assert.Equal(balance - 300, Player.Balance);
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("painted"));
            // the notepad read on the board with every task ticked keeps the tutorial to its end
            Click("Garage/MissionBoard");
            Input.PressKey(KeyCode.Escape);
            Run(1.2f);
            Click(Service + "ServiceIconBack");
            Run(0.1f);
            Assert.Equal((255, 0, 0), Pixel(car.body));
            Assert.Equal(Mission.TaskState.DONE, Tutorial.GetSemaphoreValue("passcar"));
            Answer("See you tomorrow.");
            Mission.SaveData record = MissionControl.Instance.completedMissions["Tutorial"];
            Assert.Equal((Mission.Result.COMPLETED, 1, 0, 0, 0), (record.lastResult, record.successes, record.fails, record.skips, record.timeouts));
            // what the tutorial leaves buys the first car its next mission asks for, and the parts of its fix list
            Newspaper paper = GM.Instance.Newspaper;
            Assert.True(Player.Balance >= new[] { "newspaper_cars.Sedan_used", "newspaper_tires.Tire_offroad_new", "newspaper_swaybar.AntiRollBar_front_new" }.Sum(id => paper.Get(id).price));
        }
    }
}
