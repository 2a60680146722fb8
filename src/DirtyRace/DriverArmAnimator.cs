/*
 * Chooses where each of the driver's two arms reaches. The steering mode from
 * SteeringWheelAnimator sets a base layout: both hands on the wheel, palm steering, or no wheel.
 * Update then moves the off hand to the shifter, handbrake or horn while those inputs are active,
 * and brings it back after a short timer. Three private properties hold the mode and the two hand
 * positions. Their setters apply IK goals, hint use and hand shapes only when the value changes.
 * Init must run before InitDriver, since InitDriver reads the wheel animator's mode and goals.
 */
namespace JALVIVIK.DirtyRace
{
	using JALVIVIK.AvatarExtensions.Driving;
	using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
	using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
	using JALVIVIK.Utility;
	using System;
	using UnityEngine;

	[Serializable]//not meant to be serialized, just to be easy to debug
	public class DriverArmAnimator
	{
		public IKGoal ShifterIKGoal { get; set; } = null;
		public IKGoal HandBrakeIKGoal { get; set; } = null;
		public IKGoal OffHandRestIKGoal { get; set; } = null;
		public IKGoal SteeringHandRestIKGoal { get; set; } = null;

		public Transform SteeringHandElbowHint { get; set; } = null;
		public Transform OffHandElbowHint { get; set; } = null;

		public bool Shifting { get; set; } = false;
		public bool HandBraking { get; set; } = false;
		public bool Honking { get; set; } = false;

		public bool LazyReaction { get; set; } = false;

		OffHandPositions offHandPositions;
		SteeringModes steeringMode = SteeringModes.MissingWheel;
		SteeringHandPositions steeringHandPosition;

		ArmIKAnimator offHandAnimator;
		ArmIKAnimator steeringHandAnimator;

		SteeringWheelAnimator steeringWheel;

		private Timer offhandTimer = new Timer();

		/// <summary>
		/// Setting the same mode again is ignored; a new mode reassigns both hands through the
		/// position setters below.
		/// </summary>
		private SteeringModes SteeringMode
		{
			set
			{
				if (steeringMode != value)
				{
					steeringMode = value;
					switch (value)
					{
						case SteeringModes.MissingWheel:
							SwitchToMissingWheel();
							break;

						case SteeringModes.TwoHanded:
							SwitchToTwoHandedSteering();
							break;

						case SteeringModes.PalmSteering:
							SwitchToPalmSteering();
							break;

						default:
							break;
					}
				}
			}
			get { return steeringMode; }
		}
		/// <summary>
		/// Each target sets the off hand's IK goal, whether its elbow hint is used, and its hand
		/// shape away from and at the goal. Repeating the current position does nothing.
		/// </summary>
		private OffHandPositions OffHandPosition
		{
			get { return offHandPositions; }
			set
			{
				if (offHandPositions != value)
				{
					offHandPositions = value;
					switch (offHandPositions)
					{
						case OffHandPositions.Steer:
							OffHandToSteeringPosition();
							break;

						case OffHandPositions.Shift:
							OffHandToShiftPosition();
							break;

						case OffHandPositions.Brake:
							OffHandToBrakePosition();
							break;

						case OffHandPositions.Horn:
							OffHandToHornPosition();
							break;

						case OffHandPositions.Rest:
							OffHandToRestPosition();
							break;

						case OffHandPositions.None:
							OffHandPositionToNone();
							break;

						default:
							break;
					}
				}
			}
		}
		private SteeringHandPositions SteeringHandPosition
		{
			get { return steeringHandPosition; }
			set
			{
				if (steeringHandPosition != value)
				{
					steeringHandPosition = value;
					switch (steeringHandPosition)
					{
						case SteeringHandPositions.Steer:
							SteeringHandToSteerPosition();
							break;

						case SteeringHandPositions.Palm:
							SteeringhandToPalmPosition();
							break;

						case SteeringHandPositions.Rest:
							SteeringhandToRestPosition();
							break;

						case SteeringHandPositions.None:
							SteeringHandPositionToNone();
							break;

						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// The finalizer unsubscribes from the last wheel animator so its event stops calling into
		/// this instance.
		/// </summary>
		~DriverArmAnimator()
		{
			if (steeringWheel != null)
			{
				steeringWheel.OnSteeringModeChanged -= HandleSteeringModeChange;
			}
		}

		public void Init(SteeringWheelAnimator steeringWheel)
		{
			// The wheel of an earlier Init lets go of this instance, so it reacts to one wheel once.
			if (this.steeringWheel != null)
			{
				this.steeringWheel.OnSteeringModeChanged -= HandleSteeringModeChange;
			}
			this.steeringWheel = steeringWheel;
			// This is the off-hand return delay; the timer is ticked with Time.deltaTime in
			// Update.
			offhandTimer.Interval = 0.2f;
			steeringWheel.OnSteeringModeChanged += HandleSteeringModeChange;
		}

		public void Update()
		{
			// Priority is shift, then handbrake, then horn. Each resets the timer, so the hand
			// returns only after none of them has been active for a full interval.
			offhandTimer.Tick(Time.deltaTime);
			if (Shifting)
			{
				OffHandPosition = OffHandPositions.Shift;
				offhandTimer.Reset();
			}
			else if (HandBraking)
			{
				OffHandPosition = OffHandPositions.Brake;
				offhandTimer.Reset();
			}
			else if (Honking)
			{
				OffHandPosition = OffHandPositions.Horn;
				offhandTimer.Reset();
			}
			else if (offhandTimer.Elapsed)
			{
				// At low speed the off hand stays where it is unless it is on the horn. For
				// example, after a shift at speed 3 the hand keeps holding the shifter, while
				// after honking it goes back.
				if (OffHandPosition != OffHandPositions.Horn && LazyReaction == true)
				{
					return;
				}
				// Without two-handed steering, the shifter is the off hand's idle place.
				if (SteeringMode == SteeringModes.TwoHanded)
				{
					OffHandPosition = OffHandPositions.Steer;
				}
				else
				{
					OffHandPosition = OffHandPositions.Shift;
				}
			}
		}

		public void InitDriver(DriverAnimator avatar, bool leftHandSteering)
		{
			// The steering arm and off arm are picked by side, and each hand's rest goal is the
			// lower leg bone on its own side.
			if (leftHandSteering)
			{
				steeringHandAnimator = avatar.LeftArm;
				offHandAnimator = avatar.RightArm;
				OffHandRestIKGoal = new IKGoal()
				{
					Goal = avatar.animator.GetBoneTransform(HumanBodyBones.RightLowerLeg)
				};
				SteeringHandRestIKGoal = new IKGoal()
				{
					Goal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg)
				};
			}
			else
			{
				steeringHandAnimator = avatar.RightArm;
				offHandAnimator = avatar.LeftArm;
				OffHandRestIKGoal = new IKGoal()
				{
					Goal = avatar.animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg)
				};
				SteeringHandRestIKGoal = new IKGoal()
				{
					Goal = avatar.animator.GetBoneTransform(HumanBodyBones.RightLowerLeg)
				};
			}

			steeringHandAnimator.IKHint = SteeringHandElbowHint;
			steeringHandAnimator.UseIKHint = true;

			offHandAnimator.IKHint = OffHandElbowHint;
			offHandAnimator.UseIKHint = true;

			// OffHandPosition goes through its setter and clears the off hand's goal. The steering
			// position is reset on the field only, so the next steering-position assignment always
			// applies its goal.
			OffHandPosition = OffHandPositions.None;
			steeringHandPosition = SteeringHandPositions.None;

			// The mode setter acts only on a change, so the matching Switch call is repeated to
			// apply the layout even when the mode is unchanged. When the mode did change, the
			// repeat does nothing because the position setters skip equal values.
			if (steeringWheel.SteeringMode == SteeringModes.MissingWheel)
			{
				SteeringMode = SteeringModes.MissingWheel;
				SwitchToMissingWheel();
			}
			else if (steeringWheel.SteeringMode == SteeringModes.PalmSteering)
			{
				SteeringMode = SteeringModes.PalmSteering;
				SwitchToPalmSteering();
			}
			else
			{
				SteeringMode = SteeringModes.TwoHanded;
				SwitchToTwoHandedSteering();
			}
		}
		private void HandleSteeringModeChange(SteeringModes mode)
		{
			// Mode events that arrive before InitDriver has assigned both arms are ignored;
			// InitDriver later reads the wheel's mode itself.
			if (offHandAnimator == null || steeringHandAnimator == null)
			{
				return;
			}
			SteeringMode = mode;
		}

		private void SwitchToTwoHandedSteering()
		{
			SteeringHandPosition = SteeringHandPositions.Steer;
			OffHandPosition = OffHandPositions.Steer;
		}

		private void SwitchToPalmSteering()
		{
			OffHandPosition = OffHandPositions.Shift;
			SteeringHandPosition = SteeringHandPositions.Palm;
		}

		private void SwitchToMissingWheel()
		{
			OffHandPosition = OffHandPositions.Shift;
			SteeringHandPosition = SteeringHandPositions.Rest;
		}

		private void OffHandPositionToNone()
		{
			// Only the None targets check for missing arms; every other target needs InitDriver to
			// have run.
			if (offHandAnimator == null) return;
			offHandAnimator.IKGoal = IKGoal.Nothing;
		}

		private void OffHandToShiftPosition()
		{
			offHandAnimator.IKGoal = ShifterIKGoal;
			offHandAnimator.UseIKHint = false;
			offHandAnimator.DeattachedState = DriverHandStates.Open;
			offHandAnimator.AttachedState = DriverHandStates.Grab;
		}

		private void OffHandToBrakePosition()
		{
			offHandAnimator.IKGoal = HandBrakeIKGoal;
			offHandAnimator.UseIKHint = false;
			offHandAnimator.DeattachedState = DriverHandStates.Open;
			offHandAnimator.AttachedState = DriverHandStates.Grab;
		}

		private void OffHandToHornPosition()
		{
			offHandAnimator.IKGoal = steeringWheel.HornIKGoal;
			offHandAnimator.UseIKHint = false;
			offHandAnimator.DeattachedState = DriverHandStates.Open;
			offHandAnimator.AttachedState = DriverHandStates.Grab;
		}

		private void OffHandToSteeringPosition()
		{
			offHandAnimator.IKGoal = steeringWheel.OffHandIKGoal;
			// Only the steering-wheel grip uses the elbow hint; the shifter, handbrake, horn and
			// rest targets turn it off.
			offHandAnimator.UseIKHint = true;
			offHandAnimator.DeattachedState = DriverHandStates.Open;
			offHandAnimator.AttachedState = DriverHandStates.Grab;
		}

		private void OffHandToRestPosition()
		{
			offHandAnimator.IKGoal = OffHandRestIKGoal;
			offHandAnimator.UseIKHint = false;
			offHandAnimator.DeattachedState = DriverHandStates.Open;
			// At rest the hand stays open even after reaching the goal.
			offHandAnimator.AttachedState = DriverHandStates.Open;
		}

		private void SteeringHandPositionToNone()
		{
			if (steeringHandAnimator == null) return;
			steeringHandAnimator.IKGoal = IKGoal.Nothing;
		}

		private void SteeringHandToSteerPosition()
		{
			steeringHandAnimator.IKGoal = steeringWheel.SteeringHandIKGoal;
			steeringHandAnimator.DeattachedState = DriverHandStates.Open;
			steeringHandAnimator.AttachedState = DriverHandStates.Grab;
		}

		private void SteeringhandToPalmPosition()
		{
			steeringHandAnimator.IKGoal = steeringWheel.PalmSteeringIKGoal;
			// Palm steering and rest keep the palm shape in both states, and none of the
			// steering-hand targets change the hint setting made in InitDriver.
			steeringHandAnimator.DeattachedState = DriverHandStates.Palm;
			steeringHandAnimator.AttachedState = DriverHandStates.Palm;
		}

		private void SteeringhandToRestPosition()
		{
			steeringHandAnimator.IKGoal = SteeringHandRestIKGoal;
			steeringHandAnimator.DeattachedState = DriverHandStates.Palm;
			steeringHandAnimator.AttachedState = DriverHandStates.Palm;
		}



	}

}
