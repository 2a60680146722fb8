/*
 * Drives a seated driver's IK from the car's live controls. Each frame Update copies speed,
 * shifting, handbrake, horn and pedal values from CarLogic into the steering wheel, arm and leg
 * animators. ReInitialize finds the seat, shifter, handbrake, pedal and rest goals under the
 * body's driver seat group and wires them into those animators. It must run before a driver is
 * assigned, because seating uses the seat transform and the wheel it set up. Assigning Driver
 * drops any current driver, binds the new avatar's limbs and parents it to the seat. Two frames
 * later it sets the head limit and moves the cockpit camera to the eyes.
 */
using UnityEngine;
namespace JALVIVIK.DirtyRace
{
	using System.Collections;
	using JALVIVIK.AvatarExtensions.Driving;
	using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
	using JALVIVIK.Vehicle;
	public class CarCockPitAnimator : MonoBehaviour
	{
		private CarLogic car;
		private DriverAnimator driver;

		private Transform driversSeat;
		private Transform driverSeatGroup;
		private DriverArmAnimator armAnimator = new DriverArmAnimator();
		private DriverLegAnimator legAnimator = new DriverLegAnimator();

		public SteeringWheelAnimator steeringWheelAnimator = new SteeringWheelAnimator();

		private PedalAnimationData clutch = new PedalAnimationData();
		private PedalAnimationData brake = new PedalAnimationData();
		private PedalAnimationData throttle = new PedalAnimationData();

		public CarLogic Car {
			get { return car; }
			set
			{
				// Only a different car triggers a rebuild, and ReInitialize then reloads car from
				// the CarLogic on this GameObject, so that component is the one actually used.
				if (car != value)
				{
					car = value;
					ReInitialize();
				}
			}
		}

		public DriverAnimator Driver {
			get { return driver; }
			set
			{
				// The old driver is dropped while the driver field still points to it, since
				// DropDriver reads that field.
				if (driver != null)
				{
					DropDriver();
				}
				if (value != null)
				{
					InitDriver(value);
				}
				driver = value;
			}
		}

		public bool LeftHandSteering { get; set; } = false;

		private void Update()
		{
			// Without a driver nothing is updated, not even the steering wheel animator.
			if (Driver != null)
			{
				steeringWheelAnimator.Update();
				// Below speed 5 the arm animator leaves the off hand on the shifter or handbrake
				// instead of bringing it back; only a hand on the horn still returns.
				armAnimator.LazyReaction = Car.speed < 5f;
				armAnimator.Shifting = car.shiftInProgress;
				armAnimator.HandBraking = (car.handbrake != 0);
				armAnimator.Honking = car.hornSwitch;
				armAnimator.Update();

				// These are the same pedal objects handed to legAnimator.Init, so writing their
				// press values here is how the leg animator sees the inputs.
				clutch.PressValue = Car.clutch;
				brake.PressValue = Car.brake;
				throttle.PressValue = Car.acceleration;
				legAnimator.Update();
			}
		}

		/// <summary>
		/// Returns false when this GameObject has no CarLogic, or when wiring throws, for example
		/// when a Transform.Find returns null and the next call on it fails. The seat lookups just
		/// below sit outside the try, so errors there propagate.
		/// </summary>
		public bool ReInitialize()
		{
			car = GetComponent<CarLogic>();
			if (car == null)
			{
				return false;
			}
			driverSeatGroup = car.body.DriverSeatGroupTransform;
			driversSeat = driverSeatGroup.Find("DriversSeat_Target");

			try
			{
				InitArmAnimator(car);
				InitLegAnimator();
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}

		private void InitArmAnimator(CarLogic car)
		{
			// The wheel must be set before armAnimator.Init, which subscribes to this wheel
			// animator's mode changes and later reads its goals.
			steeringWheelAnimator.SteeringWheel = car.Get("SteeringWheel", "Root") as SteeringWheel;

			armAnimator.ShifterIKGoal = IKGoalHelper.Find(driverSeatGroup, "Shifter");
			armAnimator.HandBrakeIKGoal = IKGoalHelper.Find(driverSeatGroup, "HandBrake");

			armAnimator.Init(steeringWheelAnimator);
		}

		private void InitLegAnimator()
		{
			// The pedals, their foot goals and the left leg rest goal are all looked up beneath
			// this one child. The pedals must be filled before legAnimator.Init, which parents its
			// heel-and-toe target under the throttle pedal's parent.
			Transform pedalCenterTransform = driverSeatGroup.Find("PeadalsCenter");
			InitPedals(pedalCenterTransform);

			legAnimator.Init(clutch, brake, throttle);
			legAnimator.LeftLegRestGoal = IKGoalHelper.Find(pedalCenterTransform, "LeftLegRest");
		}

		private void InitPedals(Transform pedalCenterTransform)
		{
			InitPedal(pedalCenterTransform, clutch, "Clutch");
			InitPedal(pedalCenterTransform, brake, "Brake");
			InitPedal(pedalCenterTransform, throttle, "Throttle");
		}

		private void InitPedal(Transform pedalCenterTransform, PedalAnimationData pedal, string pedalName)
		{
			Transform pedalTransform = pedalCenterTransform.Find(pedalName);
			pedal.PedalTransform = pedalTransform;
			pedal.IKGoal = IKGoalHelper.Find(pedalTransform, "Foot");
		}

		private void InitDriver(DriverAnimator avatar)
		{
			armAnimator.InitDriver(avatar, LeftHandSteering);
			legAnimator.InitDriver(avatar.LeftLeg, avatar.RightLeg);

			SitDriver(avatar);
		}

		private void SitDriver(DriverAnimator driverAnimator)
		{
			DriverAvatar driverAvatar = driverAnimator.GetComponent<DriverAvatar>();

			driverAvatar.Mode = DriverAvatarModes.Driver;
			driverAvatar.Show();

			// The head limit is lifted while seating, and the Animator is advanced by one second
			// so the pose settles before PlaceDriverInSeat reads the hip bone.
			driverAnimator.UpperBody.ConfinedSpace = float.MaxValue;

			driverAnimator.animator.Update(1);

			PlaceDriverInSeat(driverAvatar);
			driverAvatar.DriverAnimator.SkipLimbsTransition();


			//still figuring out why it is needed, but without the 'delayedInit' the driver triggers the
			//switch order, shifting protection and anti stall
			//(the symptom is that car won't start)
			StartCoroutine(DelayedInit(driverAnimator));
		}

		private void PlaceDriverInSeat(DriverAvatar driverAvatar)
		{
			Transform hips = driverAvatar.DriverAnimator.animator.GetBoneTransform(HumanBodyBones.Hips);
			// The hip position is taken in the character's local space and only its height is
			// kept, negated, so the avatar is lowered by its hip height relative to the seat
			// target. For hips at local (0.1, 0.9, 0), the offset passed to ChangeParent is (0,
			// -0.9, 0).
			var weirdOffset = driverAvatar.character.transform.InverseTransformPoint(hips.position);
			var fix = Vector3.Scale(Vector3.up, -weirdOffset);
			driverAvatar.ChangeParent(driversSeat, fix, Quaternion.identity);
		}

		private void ConfineSpace(DriverAnimator driverAnimator)
		{
			Transform headLimit = driverSeatGroup.Find("HeadLimit_Target");

			// The head limit becomes the local height of HeadLimit_Target within the seat group,
			// replacing the float.MaxValue used while seating.
			driverAnimator.UpperBody.ConfinedSpace = headLimit.localPosition.y;
		}

		private IEnumerator DelayedInit(DriverAnimator driverAnimator)
		{
			// Two end-of-frame waits let two full frames finish before the head limit and camera
			// are set.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			ConfineSpace(driverAnimator);

			// A second one-second Animator update re-poses the driver under the new head limit, so
			// the eye bones read by PositionCamera reflect that limit.
			driverAnimator.animator.Update(1);

			PositionCamera(driverAnimator);

		}

		private void MoveSeatForward(Transform seatTransform, DriverAnimator driverAnimator)
		{
			if (steeringWheelAnimator.SteeringMode == SteeringModes.MissingWheel)
			{
				return;
			}
			Transform steeringUpperArm = driverAnimator.animator.GetBoneTransform(LeftHandSteering ? HumanBodyBones.LeftUpperArm : HumanBodyBones.RightUpperArm);

			IKGoal palmSteeringGoal = steeringWheelAnimator.PalmSteeringIKGoal;
			Transform steeringWheel = steeringWheelAnimator.SteeringWheel.SteeringWheelCenter;

			Vector3 localDirection = Quaternion.Inverse(steeringWheel.localRotation) * palmSteeringGoal.Goal.localPosition;
			Vector3 target = steeringWheel.TransformPoint(localDirection);

			int maxIter = Mathf.CeilToInt(100f);

			Vector3 startPosition = seatTransform.localPosition;

			var distance = Vector3.Distance(steeringUpperArm.position, target);

			var startDistance = distance;

			for (int i = 0; i < maxIter; i++)
			{
				if (distance < driverAnimator.UpperBody.ArmLength)
				{
					return;
				}
				seatTransform.localPosition += 0.01f * Vector3.forward;
				distance = Vector3.Distance(steeringUpperArm.position, target);
				if (distance < startDistance)
				{
					startPosition = seatTransform.localPosition;
				}
			}

			seatTransform.localPosition = startPosition;
		}

		private void PositionCamera(DriverAnimator driverAnimator)
		{
			Transform cockpitCameraMount = car.body.cameraMounts.Find("Cockpit").Find("Forward");

			Transform leftEye = driverAnimator.animator.GetBoneTransform(HumanBodyBones.LeftEye);
			// The cockpit camera mount is placed at the midpoint of the two eye bones.
			Vector3 eyes = (driverAnimator.animator.GetBoneTransform(HumanBodyBones.RightEye).position + leftEye.position) / 2f;
			cockpitCameraMount.position = eyes;
		}

		private void DropDriver()
		{
			DriverAvatar driverAvatar = driver.GetComponent<DriverAvatar>();
			driverAvatar.ResetChildPosition();
			// The avatar is re-parented under the scene object named Humans at 1.5 units to the
			// car's right, then faces the car's forward direction and returns to LOCO mode.
			driverAvatar.ChangeParent(GameObject.Find("Humans").transform, transform.TransformPoint(Vector3.right * 1.5f), Quaternion.identity);
			driver.transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
			driverAvatar.Mode = DriverAvatarModes.LOCO;
		}
	}
}
