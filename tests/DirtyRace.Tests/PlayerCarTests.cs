/*
 * Plays from the title screen with a fresh profile and checks the player's car end to end. The
 * tutorial sells only its marked used car; the purchase parks it in the garage and saves it as the
 * active car. Part states return after quitting and restarting, and on the road the held keys
 * drive, steer and brake through the bindings Options sets. NewProfile reaches the garage, BuyUsed
 * buys from a used slot, and OnTheRoad buys a good used car and drives out. Two data tests build
 * every advertised car and part and count stripe pixels on the shipped bodies.
 */
using System;
using System.Collections.Generic;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The player's car: bought in the newspaper, kept through a restart, driven with the keys.
    /// </summary>
    public class PlayerCarTests : Game, IDisposable
    {
        /// <summary>
        /// Prefix of the used-car slots; BuyUsed appends the slot number and /AdvCar.
        /// </summary>
        private const string Used = "Newspaper/Pages/LayoutCars/AdvSlots/Used";

        /// <summary>
        /// The key bindings live in the process: the next test starts with the default keys.
        /// </summary>
        public void Dispose()
        {
            // Clearing the keymap string and applying it resets the process-wide bindings that a
            // rebinding test may have changed.
            PlayerController.KeymapSettings = "";
            PlayerController.ApplySaveData();
        }

        private static Driver Player
        {
            get { return GM.Instance.Player; }
        }

        /// <summary>
        /// From the title to the garage with a new profile, in English.
        /// </summary>
        internal static void NewProfile(string name = "Ann")
        {
            // Boots, waits for the title, types the name, answers AnswerB in the profile dialog
            // and presses Space, with two steps for the key to be read. English is set last, so
            // every text compared afterwards is in English.
            Boot();
            Run(1.2f);
            UI("Next");
            Input.TypeText(name);
            EngineHost.Step(0.1f);
            UI("Profile", "AnswerB");
            UI("Next");
            Input.PressKey(KeyCode.Space);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            I18n.Instance.SetLang(Language.ENG);
            Run(0.5f);
        }

        private static void Click(string path)
        {
            // Runs 0.2 seconds after each click so the screens it opens have settled before the
            // next lookup.
            EngineHost.Click(EngineHost.FindByPath(path));
            Run(0.2f);
        }

        private static string Said()
        {
            return TextAt("Game/Canvas/Dialogs/SpeechBubble/Message");
        }

        /// <summary>
        /// Clicks the used-car ad of that slot and its buy button; returns the ad.
        /// </summary>
        private static Ad BuyUsed(int slot)
        {
            UI("Show", "Newspaper");
            // The ad is read from the slot before clicking, because a purchase can change which ad
            // a slot shows.
            Ad ad = GM.Instance.Newspaper.Get(EngineHost.FindByPath(Used + slot + "/AdvCar").GetComponent<AdvertTemplate>().id);
            Click(Used + slot + "/AdvCar");
            Click("Dialog_Newspaper_Car/Buy");
            return ad;
        }

        [Fact]
        public void TheTutorialsMarkedCarIsBoughtAsThePlayersCarAndTheTaskIsTicked()
        {
            NewProfile();
            // The tutorial dialog is answered twice to reach the car-buying task.
            Click("Game/Canvas/Dialogs/DialogBox/Action2");
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            // Slot 2 holds an unmarked ad. The tutorial refuses it, with no charge, no car and the
            // ad still Available.
            Ad other = BuyUsed(2);
            Assert.Equal("Not that car, the marked one.", Said());
            Assert.Equal(5000, Player.Balance);
            Assert.Null(Player.car);
            Assert.Equal(Ad.Status.Available, other.status);

            // Slot 1 holds the marked ad. Buying it charges its price, makes it the player's
            // parked car at garage_0 and ticks the Buy a car task.
            Ad marked = BuyUsed(1);
            Assert.Equal("newspaper_used.Sedan", marked.id);
            Assert.Equal(5000 - marked.price, Player.Balance, 3);
            CarLogic car = Player.car;
            Assert.Equal("Sedan", car.Name);
            Assert.Equal(AIMode.Parking, car.AiMode);
            Assert.Equal(GameObject.Find("garage_0").transform.position, car.transform.position);
            UI("Show", "CarInfo");
            Assert.Equal("Sedan", TextAt("CarInfo/Panel/CardCar/Model"));
            UI("Hide", "CarInfo");
            UI("Show", "MissionInfo");
            Assert.Equal("Buy a car", TextAt("MissionInfo/Tasks/task/Description"));
            Assert.Equal("x", TextAt("MissionInfo/Tasks/task/Checkmark"));
            // The active car is already stored under the p1 key, with no explicit save in between.
            Assert.Equal("Sedan", new SaveManager().GetString("p1.activecar", ""));
        }
        /// <summary>
        /// The true argument includes inactive children, so switched-off parts are found too.
        /// </summary>
        private static T Part<T>(CarLogic car) where T : VComp
        {
            return car.GetComponentInChildren<T>(true);
        }

        [Fact]
        public void AfterQuittingAndARestartThePlayerHasTheSameCarWithItsPartsStates()
        {
            NewProfile();
            Click("Game/Canvas/Dialogs/DialogBox/Action2");
            BuyUsed(1);
            CarLogic car = Player.car;
            // Damage is a position and an amount, expected back after the reload as four floats in
            // that order.
            Part<Radiator>(car).AddDamage(new Vector3(0.2f, 0f, 0.5f), 0.5f);
            car.GetComponentsInChildren<Turbo>()[1].Modifier = 0.6f;
            Part<Brake>(car).Modifier = 0.7f;
            Part<Oil>(car).Amount = 3f;
            // the used car's own wear is kept too
            (float radiatorState, float turboState) = (Part<Radiator>(car).modifier, car.GetComponentsInChildren<Turbo>()[0].modifier);

            UI("Show", "MainMenu");
            UI("Popup", "common.quit");
            Click("Popup/Answer2");
            // Answer2 confirms quitting, which the host records. Restart is told not to save, so
            // the state checked afterwards is the one quitting stored.
            Assert.True(EngineHost.QuitRequested);
            Restart(save: false);

            car = Player.car;
            Assert.Equal("Sedan", car.Name);
            Assert.Equal((GameObject.Find("garage_0").transform.position, AIMode.Parking), (car.transform.position, car.AiMode));
            Radiator radiator = Part<Radiator>(car);
            Assert.Equal(radiatorState, radiator.modifier);
            Assert.Equal(new[] { 0.2f, 0f, 0.5f, 0.5f }, radiator.Damages);
            // Temperature is not kept; the radiator comes back at the environment air temperature.
            Assert.Equal(VFactory.envAirTemperature, radiator.temperature);
            Turbo[] turbos = car.GetComponentsInChildren<Turbo>();
            Assert.Equal((turboState, 0.6f), (turbos[0].modifier, turbos[1].modifier));
            Assert.Equal(0.7f, Part<Brake>(car).modifier);
            Assert.Equal(3f, Part<Oil>(car).Amount);
        }
        /// <summary>
        /// A new profile past the tutorial, its first car bought (a used one in good shape, from
        /// the next issues when the first has none) and taken out on the road by the map, and the
        /// engine running.
        /// </summary>
        private static CarLogic OnTheRoad(Action inTheGarage = null)
        {
            NewProfile();
            // Action1 alone leaves the tutorial here, so any used car may be bought.
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            UI("Hide", "MissionInfo");
            Run(1f);
            UI("Show", "Newspaper");
            // Gives the 1-based slot of the first of the two used ads with modifier 0.8 or more,
            // or 0 when neither qualifies, since FindIndex returns -1. For example, modifiers 0.5
            // and 0.9 give slot 2.
            Func<int> good = () => Array.FindIndex(GM.Instance.Newspaper.GetAds(Ad.Category.Usedcar, 2), ad => ad.modifier >= 0.8f) + 1;
            // Without a good car, waits out the issue timer and buys a new issue. The 100-issue
            // bound makes the test fail rather than loop on.
            for (int issue = 0; good() == 0; issue++)
            {
                Assert.True(issue < 100);
                Run(61f);
                Click("Newspaper/BuyIssue");
            }
            BuyUsed(good());
            // The callback runs while the bought car is still parked in the garage, before
            // ToTheRoad takes it out.
            inTheGarage?.Invoke();
            ToTheRoad();
            Run(0.5f);
            // Player.car is read once the car is out; the further 2 seconds pass before the caller
            // checks the motor at idle.
            CarLogic car = Player.car;
            Run(2f);
            return car;
        }

        private static void Hold(KeyCode key, float seconds)
        {
            Input.HoldKey(key);
            Run(seconds);
            Input.ReleaseKey(key);
        }

        [Fact]
        public void OnTheRoadTheHeldKeysDriveTheCarThroughTheGearsWithTurboBoostDownforceAndBrakeHeat()
        {
            CarLogic car = OnTheRoad();
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(AIMode.Player, car.AiMode);
            Assert.Equal(MotorState.Idle, car.motor.state);
            Assert.Equal((int)GearBox.Gears.Neutral, car.Gear);

            // E shifts up one gear, from Neutral into First.
            Input.PressKey(KeyCode.E);
            Run(0.1f);
            Assert.Equal((int)GearBox.Gears.First, car.Gear);
            Input.HoldKey(KeyCode.W);
            // Eight seconds of full throttle, shifting up whenever the revs pass 5000, must exceed
            // 80 in third gear or higher, with the turbo loaded and giving air boost.
            for (int i = 0; i < 8; i++)
            {
                Run(1f);
                if (car.RPM > 5000f)
                {
                    Input.PressKey(KeyCode.E);
                }
            }
            Assert.True(car.speed > 80f, "speed " + car.speed);
            Assert.True(car.Gear >= (int)GearBox.Gears.Third, "gear " + car.Gear);
            Assert.True(car.newFrame.loadTurbo > 0f && car.newFrame.cfmTurbo > 0f && car.newFrame.airBoost > 0f);
            // Clearing the accumulated forces leaves only those of the next 0.05 seconds, whose
            // vertical part must point down at this speed.
            car.RigidBody.ClearAccumulatedForces();
            Run(0.05f);
            Assert.True(car.RigidBody.accumulatedForce.y < 0f);
            // Holding D for 0.1 seconds reaches the steering part's full angle.
            Hold(KeyCode.D, 0.1f);
            Assert.Equal(Part<Steering>(car).maxAngle, car.SteerAngle);
            Input.ReleaseKey(KeyCode.W);

            float speed = car.speed;
            // Two seconds on S must shed more than 20 of speed and heat every brake more than 20
            // degrees above the air.
            Hold(KeyCode.S, 2f);
            Assert.True(car.speed < speed - 20f, "speed " + car.speed);
            Assert.All(car.GetComponentsInChildren<Brake>(), b => Assert.True(b.Temperature > VFactory.envAirTemperature + 20f, "brake at " + b.Temperature));
            Run(0.1f);
            // With no key held, throttle, brake and steering are back to 0 within 0.1 seconds.
            Assert.Equal((0f, 0f, 0f), (car.acceleration, car.brake, car.SteerAngle));
        }
        [Fact]
        public void FaultsTheKeysMoveNoParkedCarNorOneWhileAMenuIsOpenAndFollowTheBindingsOptionsSets()
        {
            // In the garage, held W moves nothing: the car stays parked with no throttle and no
            // speed.
            CarLogic car = OnTheRoad(() =>
            {
                Input.HoldKey(KeyCode.W);
                Run(1f);
                Assert.Equal((AIMode.Parking, 0f, 0f), (Player.car.AiMode, Player.car.acceleration, Player.car.speed));
                Input.ReleaseKey(KeyCode.W);
            });
            const string Controls = "Options/Scroll/Content/Controls/";
            Rewired.Joystick wheel = Rewired.ReInput.controllers.AddJoystick("Wheel");
            UI("Show", "Options");
            // UpArrow is bound to Throttle for the keyboard. After Next, the wheel is selected and
            // its button index 1, labelled Button 2, is bound to Brake.
            Click(Controls + "Bindings/Throttle");
            Input.PressKey(KeyCode.UpArrow);
            Run(0.2f);
            Assert.Equal("UpArrow", TextAt(Controls + "Bindings/Throttle/Text_Key"));
            Click(Controls + "Controller/Next");
            Click(Controls + "Bindings/Brake");
            wheel.PressButton(1);
            Run(0.2f);
            Assert.Equal("Button 2", TextAt(Controls + "Bindings/Brake/Text_Key"));
            // While Options is open the held key gives no throttle; once it hides, the same held
            // key gives full throttle.
            Input.HoldKey(KeyCode.UpArrow);
            Run(0.2f);
            Assert.Equal(0f, car.acceleration);
            UI("Hide", "Options");
            Assert.Equal(1f, car.acceleration);
            Input.ReleaseKey(KeyCode.UpArrow);
            // W no longer throttles after the rebinding, while the wheel button now brakes fully
            // within one frame.
            Input.HoldKey(KeyCode.W);
            Run(0.2f);
            Assert.Equal(0f, car.acceleration);
            wheel.PressButton(1);
            EngineHost.Step(1f / 60f);
            Assert.Equal(1f, car.brake);

            Input.PressKey(KeyCode.I);
            Run(0.5f);
            Assert.False(car.Ignition);
            Assert.Equal(MotorState.Stop, car.motor.state);
        }
        [Fact]
        public void EveryAdNamesACarOrPartsOfTheShippedData()
        {
            // Asking for up to 100 ads per category collects every ad, 42 in all.
            DialogTests.Level();
            Newspaper paper = GM.Instance.Newspaper;
            var ads = new List<Ad>();
            var plates = new HashSet<string>();
            foreach (Ad.Category category in Enum.GetValues(typeof(Ad.Category)))
            {
                ads.AddRange(paper.GetAds(category, 100));
            }
            Assert.Equal(42, ads.Count);
            foreach (Ad ad in ads)
            {
                // No ad title or text may contain the vcomp. prefix.
                Assert.False((ad.Title + ad.Text).Contains("vcomp."), ad.Title + " " + ad.Text);
                // what BuyItem makes of the ad's items
                if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar)
                {
                    // A car ad's first item is the blueprint. The built car must match the ad's
                    // model and have a plate unique among all car ads, and every part and the ad
                    // text must carry the ad's brand.
                    CarLogic car = VFactory.Instance.CreateCar(ad.items[0], ad.id);
                    Assert.Equal(ad.model, car.Model);
                    // each car its own plate
                    Assert.True(plates.Add(car.GetComponentInChildren<Stats>().NumberPlate));
                    Assert.All(car.Parts, p => Assert.Equal(ad.brand, p.Brand.ToString()));
                    Assert.Contains(ad.brand, ad.Text);
                    continue;
                }
                foreach (string item in ad.items)
                {
                    // Each item of a part ad must build as a VComp named as the item and branded
                    // as the ad.
                    VComp part = VFactory.Instance.CreatePart("VComp", item, ad.brand);
                    Assert.Equal((item, ad.brand), (part.name, part.Brand.ToString()));
                    // the sway bar ads sell front bars
                    Assert.True(!(part is AntiRollBar) || ((AntiRollBar)part).isFront);
                }
            }
        }
        [Fact]
        public void FaultsTheTutorialRefusesASecondCarAndAPartAdWithoutDataIsNotCharged()
        {
            NewProfile();
            Click("Game/Canvas/Dialogs/DialogBox/Action2");
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            BuyUsed(1);
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            double balance = Player.Balance;
            // the bought ad, no longer marked, may have moved to either slot
            Ad second = BuyUsed(GM.Instance.Newspaper.GetAds(Ad.Category.Usedcar, 2)[0].status == Ad.Status.Sold ? 2 : 1);
            Assert.Equal("You have the car already.", TextAt("Game/Canvas/Dialogs/DialogBox/Message"));
            Assert.Equal((balance, 1, Ad.Status.Available), (Player.Balance, Player.NumberOfCars, second.status));

            Ad radiator = GM.Instance.Newspaper.Get("newspaper_parts.Radiator");
            // One item without part data makes the whole purchase fail. There is no charge,
            // storage stays empty and the ad stays Available, so the valid radiator is not stored
            // on its own.
            radiator.items = new[] { "Radiator", "Radiator_gone" };
            GM.Instance.Newspaper.BuyItem(radiator.id);
            Assert.Equal((balance, "", Ad.Status.Available), (Player.Balance, ParkingManager.Instance.GetParkingHouse("garage").storage, radiator.status));
        }
        [Fact]
        public void TheShippedBodiesShowThePaintedStripesTheStripeTypeTurnsOn()
        {
            foreach (string blueprint in new[] { "Sedan", "Pickup" })
            {
                Body body = VFactory.Instance.CreateCar(blueprint, blueprint).body;
                body.PaintColor = Color.red;
                body.Stripecolor = Color.white;
                var stripes = new List<int>();
                foreach (int type in new[] { 0, 1, 2, 3 })
                {
                    body.Stripetype = type;
                    EngineHost.Step(1f / 60f);
                    var main = (Texture2D)body.meshRenderer.sharedMaterial.GetTexture(JALVIVIK.MaterialGraph.ShaderTexture.main);
                    // Counts the pure white pixels, which only the white stripe gives over red
                    // paint. For example, type 3 gives 768 + 512 - 96 = 1184, with the crossing
                    // counted once.
                    stripes.Add(Array.FindAll(main.GetPixels32(), c => c.r == 255 && c.g == 255 && c.b == 255).Length);
                }
                // a band down the middle, one across, both where they cross once
                Assert.Equal(new[] { 0, 12 * 64, 8 * 64, 12 * 64 + 8 * 64 - 12 * 8 }, stripes);
            }
        }
    }
}
