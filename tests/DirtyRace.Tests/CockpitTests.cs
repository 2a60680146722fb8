using JALVIVIK;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The driver in the cockpit of the car the game builds: seated while the player drives and
    /// let out in the garage, his hands on the wheel and the gear lever and his feet on the
    /// pedals as the keys work them, his lamp on at night.
    /// </summary>
    public class CockpitTests : Game
    {
        /// <summary>
        /// A new profile past the tutorial, seconds after which the newspaper's first used car is
        /// bought and driven out of the backyard onto the road; returns the car and the player's
        /// avatar, who walked in the garage.
        /// </summary>
        private static CarLogic OnTheRoad(out DriverAvatar driver, float seconds = 0f)
        {
            GarageTests.NewProfile(false);
            EngineHost.Run(seconds, 0.25f);
            Input.PressKey(KeyCode.Escape);
            GarageTests.Answer("Time you had a car of your own. Have a look in the newspaper.", 2);
            GarageTests.Click("GarageMode/Main/MainIcon_Newspaper");
            if (seconds > 0)
            {
                // its ads ran out meanwhile: a new issue
                GarageTests.Click("Newspaper/BuyIssue");
            }
            GarageTests.Click("Newspaper/Pages/LayoutCars/AdvSlots/Used1/AdvCar");
            GarageTests.Click("Dialog_Newspaper_Car/Buy");
            driver = GameObject.Find("Humans/Driver").GetComponent<DriverAvatar>();
            Assert.Equal(DriverAvatarModes.LOCO, driver.Mode);
            ToTheRoad();
            return GM.Instance.Player.car;
        }

        private static void Menu(string button)
        {
            Input.PressKey(KeyCode.Escape);
            Run(0.2f);
            GarageTests.Click("RaceMenu/" + button);
        }

        /// <summary>
        /// Goes back to the garage by the map's backyard and the race menu.
        /// </summary>
        private static void BackToTheGarage()
        {
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            Menu("Garage");
        }

        [Fact]
        public void TheDriverIsSeatedWhileThePlayerDrivesAndGetsOutBesideTheCarInTheGarage()
        {
            CarLogic car = OnTheRoad(out DriverAvatar driver);
            Transform seat = car.body.DriverSeatGroupTransform.Find("DriversSeat_Target");
            Assert.Equal(DriverAvatarModes.Driver, driver.Mode);
            Assert.Same(seat, driver.transform.parent);
            Animator body = driver.DriverAnimator.animator;
            Assert.Equal(seat.position, body.GetBoneTransform(HumanBodyBones.Hips).position);
            Assert.Equal(body.GetBoneTransform(HumanBodyBones.LeftEye).position, car.body.cameraMounts.Find("Cockpit/Forward").position);
            // by day his lamp is off
            Run(0.5f);
            Assert.False(driver.GetComponent<TOD_DriverAvatarLight>().lightSource.enabled);

            BackToTheGarage();
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);
            Assert.Equal(DriverAvatarModes.LOCO, driver.Mode);
            Assert.Equal("Humans", driver.transform.parent.name);
            Assert.Equal(car.transform.TransformPoint(Vector3.right * 1.5f), driver.transform.position);
        }

        [Fact]
        public void AfterATripTheLevelsOwnDriverIsSeatedAndBackInTheShedHeAloneGetsOut()
        {
            CarLogic car = OnTheRoad(out DriverAvatar driver);
            Collider body = car.body.transform.Find("body").GetComponent<Collider>();
            EngineHost.SendMessage(GameObject.Find("BoodjaLake"), "OnTriggerEnter", body);
            UI("Show", "Map");
            GarageTests.Click("Map/Regions/Boodja");
            GarageTests.Click("Map/DoogaMap/BoodjaLake/Icon/BulletRun");
            Run(0.5f);
            DriverAnimator there = GM.Instance.gameController.player.avatar;
            Assert.Same(there, car.GetComponent<CarCockPitAnimator>().Driver);
            Assert.Single(Object.FindObjectsOfType<DriverAvatar>());
            EngineHost.SendMessage(GameObject.Find("RaceSpot"), "OnTriggerEnter", body);
            Run(0.2f);
            Menu("Garage");
            Run(0.5f);
            driver = Assert.Single(Object.FindObjectsOfType<DriverAvatar>());
            Assert.Same(GM.Instance.gameController.player.avatar.gameObject, driver.gameObject);
            Assert.Equal((DriverAvatarModes.LOCO, "Humans"), (driver.Mode, driver.transform.parent.name));
        }

        [Fact]
        public void TheDriversHandsAndFeetFollowTheWheelTheGearLeverAndThePedalsTheKeysWork()
        {
            CarLogic car = OnTheRoad(out DriverAvatar avatar);
            DriverAnimator driver = avatar.DriverAnimator;
            Transform wheel = car.GetComponentInChildren<SteeringWheel>().SteeringWheelCenter;
            Transform pedals = car.body.DriverSeatGroupTransform.Find("PeadalsCenter");
            Assert.Same(wheel.Find("SteeringHand"), driver.RightArm.IKGoal.Goal);
            Assert.Same(wheel.Find("OffHand"), driver.LeftArm.IKGoal.Goal);
            Assert.Equal(wheel.Find("OffHand").position, driver.LeftArm.Position);

            // at full lock the wheel is palmed and the other hand waits on the gear lever
            Input.HoldKey(KeyCode.D);
            Run(0.5f);
            Assert.Equal(-35f * 15f + 360f, Mathf.DeltaAngle(0f, wheel.localEulerAngles.z), 2);
            Assert.Same(wheel.Find("PalmSteering"), driver.RightArm.IKGoal.Goal);
            Assert.Equal("Shifter", driver.LeftArm.IKGoal.Goal.name);
            Input.ReleaseKey(KeyCode.D);
            Run(0.5f);
            Assert.Same(wheel.Find("OffHand"), driver.LeftArm.IKGoal.Goal);

            // the clutch and the throttle take the feet, a change of gear the hand
            Input.HoldKey(KeyCode.LeftShift);
            Input.HoldKey(KeyCode.W);
            Input.PressKey(KeyCode.E);
            Run(0.1f);
            Assert.Equal((int)GearBox.Gears.First, car.Gear);
            Assert.Equal("Shifter", driver.LeftArm.IKGoal.Goal.name);
            Assert.Same(pedals.Find("Clutch/Foot"), driver.LeftLeg.IKGoal.Goal);
            Assert.Same(pedals.Find("Throttle/Foot"), driver.RightLeg.IKGoal.Goal);
            Input.ReleaseKey(KeyCode.LeftShift);
            Input.ReleaseKey(KeyCode.W);
            Input.HoldKey(KeyCode.S);
            Run(0.2f);
            Assert.Same(pedals.Find("LeftLegRest"), driver.LeftLeg.IKGoal.Goal);
            Assert.Same(pedals.Find("Brake/Foot"), driver.RightLeg.IKGoal.Goal);
            // braking with the throttle on the foot turns heel and toe
            Input.HoldKey(KeyCode.W);
            Run(0.1f);
            Assert.Equal("HeelAndToeOrientation_Target", driver.RightLeg.OrientationGoal.name);
            // the brake let go, the foot is on the throttle alone, its heel and toe over
            Input.ReleaseKey(KeyCode.S);
            Run(0.1f);
            Assert.Same(pedals.Find("Throttle/Foot"), driver.RightLeg.IKGoal.Goal);
            Assert.Null(driver.RightLeg.OrientationGoal);
        }

        [Fact]
        public void TheDriversLampIsOnAtNightWhileHeDrivesOffAtHomeAndOnceHeIsOut()
        {
            // a game day lasts an hour: from 08:00 the night falls at 18:00
            CarLogic car = OnTheRoad(out DriverAvatar driver, 1560f);
            Light lamp = driver.GetComponent<TOD_DriverAvatarLight>().lightSource;
            Run(0.5f);
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.True(lamp.enabled);
            // driven in at the motel he stays in the car, with the lamp off
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", car.body.transform.Find("body").GetComponent<Collider>());
            Run(0.5f);
            Assert.Equal((DriverAvatarModes.Driver, GameController.Mode.HOME, false), (driver.Mode, GM.Instance.gameController.ActiveMode, lamp.enabled));
            GarageTests.Click("HomeUI/LeaveHome");
            Run(0.5f);
            Assert.True(lamp.enabled);
            BackToTheGarage();
            Run(0.5f);
            Assert.False(lamp.enabled);
        }
    }
}
