using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The driver in the cockpit: seated and let out, the hands on the wheel, shifter, handbrake
    /// and horn, the feet on the pedals.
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
        /// A driver whose rig has the hips 0.9 above the avatar's origin, eyes and lower legs.
        /// </summary>
        private static DriverAnimator Avatar()
        {
            var avatar = new GameObject("Driver");
            var character = new GameObject("Character");
            character.transform.SetParent(avatar.transform, false);
            foreach (string bone in new[] { "Hips", "LeftEye", "RightEye", "LeftLowerLeg", "RightLowerLeg" })
            {
                new GameObject(bone).transform.SetParent(character.transform, false);
            }
            character.transform.Find("Hips").localPosition = new Vector3(0f, 0.9f, 0f);
            character.transform.Find("LeftEye").localPosition = new Vector3(-0.03f, 1.5f, 0.1f);
            character.transform.Find("RightEye").localPosition = new Vector3(0.03f, 1.5f, 0.1f);
            var animator = avatar.AddComponent<DriverAnimator>();
            animator.animator = avatar.AddComponent<Animator>();
            DriverAvatar driver = avatar.AddComponent<DriverAvatar>();
            driver.character = character;
            driver.DriverAnimator = animator;
            return animator;
        }

        [Fact]
        public void TheDriverIsSeatedAndHisHandsFollowTheWheelShifterHandbrakeAndHornUntilLetOut()
        {
            VFactory.Instance.Init(Profile.Instance.saveManager);
            new GameObject("Humans");
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Cockpit");
            car.transform.position = new Vector3(10f, 0f, 0f);
            var cockpit = car.gameObject.AddComponent<CarCockPitAnimator>();
            cockpit.Car = car;
            DriverAnimator driver = Avatar();
            cockpit.Driver = driver;
            Transform seat = car.body.DriverSeatGroupTransform.Find("DriversSeat_Target");
            Assert.Equal(DriverAvatarModes.Driver, driver.GetComponent<DriverAvatar>().Mode);
            Assert.Equal(seat.position, driver.animator.GetBoneTransform(HumanBodyBones.Hips).position);
            Transform wheel = car.GetComponentInChildren<SteeringWheel>().SteeringWheelCenter;
            Assert.Equal(wheel.Find("SteeringHand").position, driver.RightArm.Position);
            Assert.Equal(wheel.Find("OffHand").position, driver.LeftArm.Position);
            Run(0.1f);
            Assert.Equal(new Vector3(10f, 0.6f, 0.1f), car.body.cameraMounts.Find("Cockpit/Forward").position);

            // the wheel turns with the steering and takes the grips along; past 120 degrees it is palmed
            wheel.Find("OffHand").localPosition = new Vector3(-0.18f, 0f, 0f);
            car.SteerAngle = 4f;
            Run(0.5f);
            Assert.Equal(-60f, Mathf.DeltaAngle(0f, wheel.localEulerAngles.z), 2);
            Assert.Equal(wheel.Find("OffHand").position, driver.LeftArm.Position);
            Assert.Equal(-0.09f, driver.LeftArm.Position.x - 10f, 3);
            car.SteerAngle = 10f;
            Run(0.1f);
            Assert.Same(wheel.Find("PalmSteering"), driver.RightArm.IKGoal.Goal);
            Assert.Same(car.body.DriverSeatGroupTransform.Find("Shifter"), driver.LeftArm.IKGoal.Goal);
            car.SteerAngle = 0f;
            Run(0.1f);
            Assert.Same(wheel.Find("OffHand"), driver.LeftArm.IKGoal.Goal);

            // shifting beats the handbrake, which beats the horn; the hand goes back 0.2 s after
            car.speed = 20f;
            car.Gear = (int)GearBox.Gears.First;
            car.handbrake = 1f;
            car.hornSwitch = true;
            Run(0.1f);
            Assert.Equal("Shifter", driver.LeftArm.IKGoal.Goal.name);
            Run(0.3f);
            Assert.Equal("HandBrake", driver.LeftArm.IKGoal.Goal.name);
            car.handbrake = 0f;
            Run(0.1f);
            Assert.Equal("Horn", driver.LeftArm.IKGoal.Goal.name);
            car.hornSwitch = false;
            Run(0.15f);
            Assert.Equal("Horn", driver.LeftArm.IKGoal.Goal.name);
            Run(0.1f);
            Assert.Same(wheel.Find("OffHand"), driver.LeftArm.IKGoal.Goal);

            // slow, a hand left on the handbrake stays there
            car.speed = 2f;
            car.handbrake = 1f;
            Run(0.1f);
            car.handbrake = 0f;
            Run(0.5f);
            Assert.Equal("HandBrake", driver.LeftArm.IKGoal.Goal.name);
            Assert.Equal((int)DriverHandStates.Grab, driver.animator.GetInteger("LeftHand"));

            cockpit.Driver = null;
            Assert.Equal(DriverAvatarModes.LOCO, driver.GetComponent<DriverAvatar>().Mode);
            Assert.Equal("Humans", driver.transform.parent.name);
            Assert.Equal(new Vector3(11.5f, 0f, 0f), driver.transform.position);
        }
    }
}
