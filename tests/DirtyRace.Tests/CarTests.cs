/*
 * Exercises cars and loose parts made by VFactory, each test starting from a factory bound to the
 * profile's save and reset. Most tests build a car by blueprint name, change values on its parts,
 * then advance the simulation with EngineHost.Run or EngineHost.Step and assert on the parts'
 * state. Driving builds the common starting point of a car idling on Redland's ground, in first
 * gear at full throttle. Get picks a single part of a type anywhere under a car, and Layout turns
 * a car into comparable text so a saved and reloaded car can be checked against the original.
 */
using System;
using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.MaterialGraph;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// Cars built by the factory from the shipped car data: saved and loaded back, their parts'
    /// simulation with the engine running, the parts' info texts, fitting rules and order, and
    /// cargo.
    /// </summary>
    public class CarTests : Game, IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test and disposes it afterwards, so this runs
        /// before each test; Reset keeps cars and state from an earlier test out of the next one.
        /// </summary>
        public CarTests()
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
            VFactory.Instance.Reset();
        }

        /// <summary>
        /// A test that restarts binds the factory to the restarted save; the next test gets the
        /// profile's again.
        /// </summary>
        public void Dispose()
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
        }

        /// <summary>
        /// Passing true includes parts on inactive objects; only one match comes back, so for parts
        /// a car has several of (rims, brakes, turbos) this gives just one of them.
        /// </summary>
        private static T Get<T>(CarLogic car) where T : VComp
        {
            return car.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// A new car on Redland's ground with its engine started, in first gear at full throttle.
        /// </summary>
        private static CarLogic Driving()
        {
            // A fresh profile and the Redland scene are made first so the car has ground under it
            // before it is driven.
            Profile.Instance.CreateProfile(1);
            DirtyRace.Start.Scenes.Create("Redland");
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Test");
            car.Ignition = true;
            // The short run before the assertion lets the starter bring the motor to idle; gear
            // and throttle are set only afterwards, so callers start from a running engine and not
            // one still cranking.
            EngineHost.Run(2f, 0.1f);
            Assert.Equal(MotorState.Idle, Get<Motor>(car).state);
            car.Gear = (int)GearBox.Gears.First;
            car.acceleration = 1f;
            return car;
        }

        private static string[] Layout(CarLogic car)
        {
            // Each entry is the part's hierarchy path, its serial and its parent's serial; sorting
            // makes the result independent of the order Parts returns, so a car before a save and
            // after a load can be compared entry by entry.
            return car.Parts.Select(p => EngineHost.GetPath(p.gameObject) + " " + p.serial + " on " + p.parentSerial).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ACarFromTheShippedDataKeepsItsPartsAndTheirStatesThroughASaveAndARestart()
        {
            CarLogic car = VFactory.Instance.CreateCar("Pickup", "Mine");
            VComp[] parts = car.Parts;
            // Sorted serials equal to 1 through 73 means every serial is used exactly once, with
            // no gaps and no duplicates.
            Assert.Equal(Enumerable.Range(1, 73), parts.Select(p => p.serial).OrderBy(s => s));
            // A part directly under the car root must have parentSerial 0; any other must carry
            // the serial of the nearest part above its own parent.
            Assert.All(parts, p => Assert.Equal(p.transform.parent == car.transform ? 0 : p.transform.parent.GetComponentInParent<VComp>().serial, p.parentSerial));
            Assert.All(parts, p => Assert.True(p.inited, p.name));

            // Every value set here differs from a fresh car's so that each one is shown to survive
            // the save and the load.
            Get<Oil>(car).Amount = 3.5f;
            Get<Water>(car).Amount = 4f;
            Get<Battery>(car).ChargeLevel = 0.4f;
            Get<OilFilter>(car).modifier = 0.6f;
            Get<Stats>(car).NumberPlate = "RUST-42";
            Body body = Get<Body>(car);
            body.PaintColor = Color.red;
            body.Stripecolor = Color.white;
            body.Dirt = 0.3f;
            body.Wear = 0.2f;
            body.Rust = 0.1f;
            // The test later expects this damage stored as the four floats 1, 0, 2, 0.25 and the
            // body's modifier at 0.75 after this one damage of 0.25.
            body.AddDamage(new Vector3(1f, 0f, 2f), 0.25f);
            body.AddItem("Tire");
            body.AddItem("Oil can");
            body.cargoMass = 30f;
            body.cargoSpaceUsed = 120f;
            Get<Bed>(car).PaintColor = Color.blue;
            Get<Rim>(car).SetColor(Color.green, 0.8f, 0.2f);
            // The layout is taken before the save so the loaded car is compared with the car as
            // built, not with itself.
            string[] layout = Layout(car);
            VFactory.Instance.Save(car);

            // Resetting the host drops every live object and the Resources cache, and the new
            // SaveManager is bound as after a restart, so the loaded car can only come from what
            // Save wrote; Dispose binds the profile's save again afterwards.
            EngineHost.Reset();
            VFactory.Instance.Init(new SaveManager());
            CarLogic loaded = VFactory.Instance.LoadCar("Mine");

            Assert.Equal("Pickup", loaded.blueprint);
            Assert.Equal(layout, Layout(loaded));
            Assert.All(loaded.Parts, p => Assert.True(p.inited, p.name));
            Assert.Equal(3.5f, Get<Oil>(loaded).Amount);
            Assert.Equal(4f, Get<Water>(loaded).Amount);
            Assert.Equal(0.4f, Get<Battery>(loaded).ChargeLevel);
            Assert.Equal(0.6f, Get<OilFilter>(loaded).modifier);
            // The plate text set on Stats must reappear as the text of the TextMesh under the
            // Numberplate part.
            Assert.Equal("RUST-42", Get<Numberplate>(loaded).GetComponentInChildren<TextMesh>().text);
            body = Get<Body>(loaded);
            Assert.Equal((Color.red, Color.white, 0.3f, 0.2f, 0.1f), (body.PaintColor, body.Stripecolor, body.Dirt, body.Wear, body.Rust));
            Assert.Equal(new[] { 1f, 0f, 2f, 0.25f }, body.Damages);
            Assert.Equal(0.75f, body.modifier);
            Assert.Equal(new[] { "Tire", "Oil can" }, body.GetContent());
            Assert.Equal((30f, 120f), (body.cargoMass, body.cargoSpaceUsed));
            Assert.Equal(Color.blue, Get<Bed>(loaded).PaintColor);
            Rim rim = Get<Rim>(loaded);
            Assert.Equal((Color.green, 0.8f, 0.2f), (rim.PaintColor, rim.Metallic, rim.Roughness));
        }

        [Fact]
        public void WithTheEngineRunningEachPartDoesItsWorkOverTime()
        {
            CarLogic car = Driving();
            Battery battery = Get<Battery>(car);
            // Starting at half charge leaves room to show the battery charging while the engine
            // runs.
            battery.ChargeLevel = 0.5f;
            EngineHost.Run(45f, 0.1f);

            Motor motor = Get<Motor>(car);
            Assert.True(car.speed > 40f, "speed " + car.speed);
            Oil oil = Get<Oil>(car);
            // Oil temperature has to follow the motor's to within 1 degree.
            Assert.Equal(motor.temperature, oil.temperature, 1f);
            Assert.True(oil.temperature > 90f, "oil at " + oil.temperature);
            Assert.True(oil.Amount < 4f, "oil left " + oil.Amount);
            // Pressure must match the oil's pressure curve at the fill fraction; with 3 of a
            // maximum of 4, for example, the curve is read at 0.75.
            Assert.Equal(oil.pressureCurve.Evaluate(oil.Amount / oil.MaxAmount), oil.Pressure, 0.02f);

            Water water = Get<Water>(car);
            Radiator radiator = Get<Radiator>(car);
            // With the thermostat open the heat runs down a chain: motor above water above
            // radiator, with the water over 80 and the radiator over 60 degrees.
            Assert.True(Get<Thermostat>(car).SwitchedOn);
            Assert.True(water.temperature > 80f && water.temperature < motor.temperature, "water at " + water.temperature);
            Assert.True(radiator.temperature > 60f && radiator.temperature < water.temperature, "radiator at " + radiator.temperature);
            Assert.True(battery.ChargeLevel > 0.5f);

            VFrame frame = car.newFrame;
            AirFilter filter = Get<AirFilter>(car);
            Assert.True(frame.cfmTurbo > 0f && frame.airBoost > 0f);
            // The filter's flow is the carburetor air plus the turbo flow, scaled by the filter's
            // damage curve at its modifier, and the frame must carry that same value.
            Assert.Equal((frame.airCarb + frame.cfmTurbo) * filter.damageCurve.Evaluate(filter.modifier), filter.airFlow, 0.01f);
            Assert.Equal(filter.airFlow, frame.airFlow);

            // Filters, the muffler and every turbo must have worn below 1 after the long run.
            Assert.All(new VComp[] { filter, Get<OilFilter>(car), Get<Muffler>(car) }.Concat(car.GetComponentsInChildren<Turbo>()),
                p => Assert.True(p.modifier < 1f, p.name));
            // below 150 and 300 degrees the pump and the sparks do not wear
            Assert.Equal((1f, 1f), (Get<WaterPump>(car).modifier, Get<Sparks>(car).modifier));
        }

        [Fact]
        public void WithoutAnOilFilterTheOilRunsOutAndNothingIsLeftToWear()
        {
            CarLogic car = Driving();
            Oil oil = Get<Oil>(car);
            float wear = oil.Modifier;
            // taken off as the garage does it, and the parts set up again
            OilFilter filter = Get<OilFilter>(car);
            // Detaching the filter before Destroy takes it out of the car at once; other tests
            // only check a destroyed object after a step, and InitParts runs right away here.
            filter.transform.SetParent(null);
            UnityEngine.Object.Destroy(filter.gameObject);
            VFactory.InitParts(car);
            EngineHost.Run(3f, 0.1f);
            Assert.Equal(MotorState.Idle, Get<Motor>(car).state);
            // With no filter the oil amount drops to 0, yet the modifier read before the removal
            // is unchanged, while the motor still idles.
            Assert.Equal((0f, wear), (oil.Amount, oil.Modifier));
        }

        [Fact]
        public void BrakesSlowTheCarAndHeatAndWearAndTheHandbrakeHoldsOnlyTheRearWheels()
        {
            CarLogic car = Driving();
            // The car gathers speed first so the brakes have something to slow; throttle is then
            // cut before the handbrake is pulled.
            EngineHost.Run(8f, 0.1f);
            Brake[] brakes = car.GetComponentsInChildren<Brake>();
            car.acceleration = 0f;
            car.handbrake = 1f;
            EngineHost.Step(0.05f);
            // After one short step only the rear brakes hold: a brake shows zero torque exactly
            // when it is a front one.
            Assert.All(brakes, b => Assert.Equal(b.IsFront, b.brakeTorque == 0f));

            car.handbrake = 0f;
            car.brake = 1f;
            EngineHost.Run(1f, 0.1f);
            Assert.True(car.brakeLightSwitch);
            // With the foot brake every brake must have torque, sit more than 5 degrees above the
            // environment air and have worn below 1.
            Assert.All(brakes, b => Assert.True(b.brakeTorque > 0f && b.Temperature > VFactory.envAirTemperature + 5f && b.modifier < 1f));
            EngineHost.Run(3f, 0.1f);
            // Three more runs of braking must bring the speed to exactly 0, and brakeLightSwitch
            // already shows the pedal.
            Assert.Equal(0f, car.speed);
        }

        [Fact]
        public void AnOverheatedEngineWearsThePumpAndTheSparksDownToTheirLimit()
        {
            CarLogic car = Driving();
            // Emptied water and a motor at 350 degrees put the engine above both the 150 and 300
            // degree limits noted in the running test.
            Get<Water>(car).Amount = 0f;
            Get<Motor>(car).temperature = 350f;
            Sparks sparks = Get<Sparks>(car);
            sparks.modifier = 0.2f;
            EngineHost.Run(12f, 0.1f);
            Assert.True(Get<WaterPump>(car).modifier < 0.9f);
            // The sparks' modifier must end at maxDamage, allowing up to 0.002 below it, so wear
            // stops at that limit instead of going further.
            Assert.InRange(sparks.modifier, sparks.maxDamage - 0.002f, sparks.maxDamage);
        }

        [Fact]
        public void TheStarterDrainsTheBatteryUntilItGivesUpOnAnEngineWithoutFuel()
        {
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Test");
            // With no fuel the motor can never catch, so the starter keeps drawing on the battery
            // until it stops cranking.
            Get<Fuel>(car).Amount = 0f;
            car.Ignition = true;
            EngineHost.Run(7f, 0.1f);
            Battery battery = Get<Battery>(car);
            Assert.Equal(MotorState.Stop, Get<Motor>(car).state);
            Assert.False(Get<Starter>(car).Cranking);
            // The charge must have fallen below 0.995 while cranking.
            Assert.True(battery.ChargeLevel < 0.995f, "charge " + battery.ChargeLevel);

            car.Ignition = false;
            float charge = battery.ChargeLevel;
            EngineHost.Run(2f, 0.1f);
            // With the ignition off nothing may draw on the battery: the charge after a further
            // run has to equal the value read just before it.
            Assert.Equal(charge, battery.ChargeLevel);
        }

        [Fact]
        public void TheSecondStageTurboRunsOnlyAboveTheStagePipesBypassLimit()
        {
            CarLogic car = Driving();
            StagePipe pipe = Get<StagePipe>(car);
            // A limit of 5 is not reached in this run, so the stage valve stays shut and only the
            // first turbo wears while the second keeps modifier 1.
            pipe.bypassLimit = 5f;
            EngineHost.Run(10f, 0.1f);
            Turbo[] turbos = car.GetComponentsInChildren<Turbo>();
            Assert.False(Get<ExhaustManifold>(car).StageByPassValve);
            Assert.Equal((true, 1f), (turbos[0].modifier < 1f, turbos[1].modifier));

            // At 0.7, the value the detailed-info test expects in the second stage's text, the
            // second turbo takes part and wears.
            pipe.bypassLimit = 0.7f;
            EngineHost.Run(10f, 0.1f);
            Assert.True(turbos[1].modifier < 1f);
        }

        [Fact]
        public void AWindowCracksWhileTheCarIsUpsideDownUnlessItIsParked()
        {
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Test");
            Window window = Get<Window>(car);
            // Counts pixels whose red channel is over 128 in the main texture of the window's
            // outside material; the test takes any such pixel as a crack.
            Func<int> cracked = () => ((Texture2D)window.windowOutside.sharedMaterial.GetTexture(ShaderTexture.main)).GetPixels32().Count(p => p.r > 128);
            EngineHost.Step(0.1f);
            Assert.Equal(0, cracked());

            // A roll of 180 degrees about z puts the car on its roof.
            car.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            car.AiMode = AIMode.Parking;
            EngineHost.Run(0.5f, 0.1f);
            // While parked the window must keep modifier 1 even upside down.
            Assert.Equal(1f, window.modifier);

            car.AiMode = AIMode.None;
            EngineHost.Run(0.5f, 0.1f);
            // Without the parking mode the same half run leaves the window at 0.75, to within
            // 0.001, and cracked pixels appear.
            Assert.Equal(0.75f, window.modifier, 0.001f);
            Assert.True(cracked() > 0);
        }

        [Fact]
        public void EveryPartsDetailedInfoHasItsPlaceholdersFilled()
        {
            CarLogic car = VFactory.Instance.CreateCar("Pickup", "Mine");
            // Only parts whose Id has a "vcomp.info." text are asked; equal texts from parts
            // alike, such as the four rims, collapse through Distinct, and the default string
            // ordering sorts them, which the expected list follows.
            string[] texts = car.Parts.Where(p => I18n.Instance.ContainsKey("vcomp.info." + p.Id))
                .Select(p => p.GetDetailedInfo(("vcomp.info." + p.Id).i18n())).Distinct().OrderBy(t => t).ToArray();
            Assert.Equal(new[]
            {
                "12 V, 55 Ah, 650 A",
                "300.0 cfm Stage 1",
                "300.0 cfm Stage 2 from 0.7 bar",
                "Air intake, 400.0 cfm",
                "Alloy rim, 17 inch, width 200 mm",
                "Diameter 12 mm",
                "Diameter 250 mm, force 500 Nm, damage above 300 °C",
                "Inline engine air filter, 500.0 cfm, performance -",
                "Mass 300.0 kg",
                "Mass 8.0 kg, cooling 1.0",
                "Mass 90.0 kg",
                "Performance 10%",
                "Stage pipe of a staged turbo",
                "Type: Rear, performance 15%"
            }, texts);
        }

        [Fact]
        public void AirFiltersFitByEngineLayoutAndMufflersByTheirMidpipe()
        {
            VFactory factory = VFactory.Instance;
            // The third argument is the one that differs for otherBrand below; the muffler pair is
            // checked against it.
            var filter = (AirFilter)factory.CreatePart("AirFilter", "AirFilter_inline", "Walea");
            var carburetor = (Carburetor)factory.CreatePart("Carburetor", "Carburetor_L4", "Walea");
            var muffler = (Muffler)factory.CreatePart("Muffler", "Muffler_rear", "Walea");
            var midpipe = (ExhaustMidpipe)factory.CreatePart("ExhaustMidpipe", "Midpipe_rear", "Walea");
            var otherBrand = (Muffler)factory.CreatePart("Muffler", "Muffler_rear", "Wanja");

            Assert.Equal(Compatibility.Compatible, filter.CheckCompatibility(carburetor));
            filter.forV = true;
            // Once the filter is for a V layout, an L4 carburetor gives Distribution, while V6 and
            // V8 ones are compatible again.
            Assert.Equal(Compatibility.Distribution, filter.CheckCompatibility(carburetor));
            carburetor.distribution = Motor.Distributions.V6;
            Assert.Equal(Compatibility.Compatible, filter.CheckCompatibility(carburetor));
            carburetor.distribution = Motor.Distributions.V8;
            Assert.Equal(Compatibility.Compatible, filter.CheckCompatibility(carburetor));
            Assert.Equal(Compatibility.Incompatible, filter.CheckCompatibility(muffler));

            Assert.Equal(Compatibility.Compatible, muffler.CheckCompatibility(midpipe));
            // The same muffler from the other brand does not fit this midpipe and reports Midpipe.
            Assert.Equal(Compatibility.Midpipe, otherBrand.CheckCompatibility(midpipe));
            midpipe.name = "Midpipe_skirt";
            // Renaming the midpipe changes the result, so the muffler's check reads the midpipe's
            // object name.
            Assert.Equal(Compatibility.Midpipe, muffler.CheckCompatibility(midpipe));
            Assert.Equal(Compatibility.Incompatible, muffler.CheckCompatibility(filter));
            // a part without rules of its own fits anything
            Assert.Equal(Compatibility.Compatible, carburetor.CheckCompatibility(muffler));
        }

        [Fact]
        public void PartsAreSetUpAndSavedInTheComparersOrder()
        {
            CarLogic car = VFactory.Instance.CreateCar("Pickup", "Mine");
            // each hub gives its wheel before the rim and the tire on it are set up
            Assert.All(car.GetComponentsInChildren<Rim>(), r => Assert.True(r.inited && r.wheel.radius == 0.3f));

            VFactory.Instance.Save(car, false);
            SaveManager save = Profile.Instance.saveManager;
            string profile = VFactory.Instance.Profile + ".";
            // The car's entry is a comma list whose first item is skipped and whose rest are
            // serials; each serial's bytes are read back as a VProp and its "id" is mapped to its
            // place in VCompComparer.initOrder.
            int[] order = save.GetString(profile + "Mine").Split(',').Skip(1).Select(serial =>
            {
                var prop = new VProp();
                prop.Deserialize(save.GetByteArray(profile + serial));
                return Array.IndexOf(VCompComparer.initOrder, prop.GetString("id", "").ToEnum<VComponent>());
            }).ToArray();
            Assert.Equal(73, order.Length);
            // The places must never go down in save order: for example 0, 0, 3, 5 passes but 3, 0
            // fails; an id missing from initOrder gives -1 and would have to come first.
            Assert.Equal(order.OrderBy(i => i), order);
        }

        [Fact]
        public void ACarTakenOutOfTheLevelTakesItsBodysOwnMaterialWithIt()
        {
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Test");
            Material paint = Get<Body>(car).meshRenderer.sharedMaterial;
            UnityEngine.Object.Destroy(car.gameObject);
            EngineHost.Step(0.1f);
            // The body's material must be gone once the car is destroyed and a step has passed, so
            // it belongs to that car and is not shared.
            Assert.True(paint == null);
        }

        [Fact]
        public void TheBodyShowsTheFirstCargoBoxBigEnoughForTheLoad()
        {
            Body body = Get<Body>(VFactory.Instance.CreateCar("Sedan", "Test"));
            // Lists the names of the cargo box models that are active, so "" means none is shown.
            Func<string> shown = () => string.Join(",", body.cargoBoxes.Where(b => b.model.activeSelf).Select(b => b.model.name));
            Assert.Equal("", shown());
            body.AddItem("Crate");
            // Each step sets the used space and shows the box for it: 20 and 30 give Medium, 50
            // and 150 Large, and 5 Small, with exactly one box shown at a time.
            foreach (var (used, box) in new[] { (30f, "Medium"), (20f, "Medium"), (50f, "Large"), (150f, "Large"), (5f, "Small") })
            {
                body.cargoSpaceUsed = used;
                body.UpdateCargoVisibility(used);
                Assert.Equal(box, shown());
            }
            body.ClearCargo();
            // Clearing must hide every box and bring both the item count and the used space back
            // to 0.
            Assert.Equal(("", 0, 0f), (shown(), body.GetCargoItemsCount(), body.cargoSpaceUsed));
        }

        [Fact]
        public void TheBedLosesTheTowsSpaceAndMassAndItsCoverHidesTheCargo()
        {
            CarLogic car = VFactory.Instance.CreateCar("Pickup", "Mine");
            Bed bed = Get<Bed>(car);
            Body body = Get<Body>(car);
            Func<string> shown = () => string.Join(",", bed.cargoBoxes.Where(b => b.model.activeSelf).Select(b => b.model.name));
            // The bed's own capacities are checked first: 300 of space and 560 of mass.
            Assert.Equal((300f, 560f), (bed.GetCargoSpaceCapacity(), bed.GetCargoMassCapacity()));

            body.cargoSpaceUsed = 120f;
            body.UpdateCargoVisibility(120f);
            // While the cover is on, no box is shown even with 120 used.
            Assert.Equal("", shown());

            UnityEngine.Object.Destroy(Get<Cover>(car).gameObject);
            // The step lets the destroyed cover take effect before visibility is worked out again.
            EngineHost.Step(0.1f);
            body.UpdateCargoVisibility(120f);
            Assert.Equal("Large", shown());
            body.cargoSpaceUsed = 80f;
            body.UpdateCargoVisibility(80f);
            // On the bed, 80 gives Small, where 50 already gave Large on the sedan's body, so each
            // part's boxes carry their own sizes.
            Assert.Equal("Small", shown());
        }
    }
}
