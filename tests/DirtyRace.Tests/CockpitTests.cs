using JALVIVIK;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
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
        private static PedalAnimationData Pedal(Transform pedals, string name, Vector3 footPosition)
        {
            var pedal = new GameObject(name).transform;
            pedal.SetParent(pedals, false);
            var foot = new GameObject("Foot").transform;
            foot.SetParent(pedal, false);
            foot.position = footPosition;
            return new PedalAnimationData { PedalTransform = pedal, IKGoal = new IKGoal { Goal = foot, OrientationGoal = foot } };
        }

        [Fact]
        public void TheFeetFollowThePedalsAndAPedalCountsAsPressedWithHysteresis()
        {
            var pedals = new GameObject("PeadalsCenter").transform;
            PedalAnimationData clutch = Pedal(pedals, "Clutch", new Vector3(-0.2f, 0f, 0f));
            PedalAnimationData brake = Pedal(pedals, "Brake", Vector3.zero);
            PedalAnimationData throttle = Pedal(pedals, "Throttle", new Vector3(0.2f, 0.2f, 0f));
            var rest = new IKGoal { Goal = new GameObject("LeftLegRest").transform };
            var legs = new DriverLegAnimator { LeftLegRestGoal = rest };
            legs.Init(clutch, brake, throttle);
            var left = new IKAnimator();
            var right = new IKAnimator();
            legs.InitDriver(left, right);
            Assert.Same(clutch.IKGoal, left.IKGoal);

            throttle.PressValue = 1f;
            legs.Update();
            Assert.Same(rest, left.IKGoal);
            Assert.Same(throttle.IKGoal, right.IKGoal);

            clutch.PressValue = 0.3f;
            brake.PressValue = 0.6f;
            throttle.PressValue = 0.4f;
            legs.Update();
            Assert.Same(clutch.IKGoal, left.IKGoal);
            Assert.Equal("HeelAndToeOrientation_Target", right.OrientationGoal.name);
            Assert.Equal(0.08f, right.OrientationGoal.position.x, 4);
            Assert.Equal(45f, right.RotationOffset.eulerAngles.z, 2);

            brake.PressValue = 0.2f;
            brake.PressValue = 0.05f;
            Assert.True(brake.Pressed);
            brake.PressValue = 0.01f;
            brake.PressValue = 0.1f;
            Assert.False(brake.Pressed);
        }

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
            Input.PressKey(KeyCode.Escape);
            Run(0.2f);
            GarageTests.Click("MapIcon");
            GarageTests.Click("Map/Backyard");
            Menu("LeaveTrack");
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

        private static void Hold(KeyCode key, float seconds)
        {
            Input.HoldKey(key);
            Run(seconds);
            Input.ReleaseKey(key);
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
            Hold(KeyCode.S, 0.2f);
            Assert.Same(pedals.Find("LeftLegRest"), driver.LeftLeg.IKGoal.Goal);
            Assert.Same(pedals.Find("Brake/Foot"), driver.RightLeg.IKGoal.Goal);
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
