/*
 * Turns the three pedal press values into leg IK targets. Update compares each value with
 * PressTreshold. It puts the left foot on the clutch or at rest, and the right foot on the
 * throttle, the brake, or a heel-and-toe stance when both are pressed. Init stores the shared
 * pedal objects and creates the heel-and-toe orientation target. It must precede InitDriver, whose
 * initial states read the pedals' IK goals.
 */
using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using UnityEngine;
using UnityEngine.Assertions;

namespace JALVIVIK.DirtyRace
{
	[System.Serializable]//not meant to be serialized, just to be easy to debug
	[System.Diagnostics.DebuggerStepThrough]
	public class DriverLegAnimator
	{
		public IKGoal LeftLegRestGoal { get; set; } = null;

		public Transform RightKneeHint { get; set; } = null;
		public Transform LeftKneeHint { get; set; } = null;

		public float PressTreshold { get; set; }
		public float HeelAndToeMovementRange { get; set; } = 0.5f;

		LeftLegPedalStates leftLegState;
		RightLegPedalStates rightLegState;

		private PedalAnimationData clutch;
		private PedalAnimationData brake;
		private PedalAnimationData throttle;

		private IKAnimator leftLeg;
		private IKAnimator rightLeg;

		private Transform heelAndToeOrientationGoal;

		private LeftLegPedalStates LeftLegState
		{
			get { return leftLegState; }
			set
			{
				if (leftLegState != value)
				{
					leftLegState = value;
					switch (value)
					{
						case LeftLegPedalStates.Rest:
							leftLeg.IKGoal = LeftLegRestGoal;
							break;

						case LeftLegPedalStates.Clutch:
							leftLeg.IKGoal = clutch.IKGoal;
							break;

						default:
							break;
					}
				}
			}
		}
		private RightLegPedalStates RightLegState
		{
			get { return rightLegState; }
			set
			{
				if (rightLegState != value)
				{
					rightLegState = value;
					switch (value)
					{
						case RightLegPedalStates.Brake:
							rightLeg.IKGoal = brake.IKGoal;
							// Brake and throttle clear the roll offset and orientation goal that
							// heel-and-toe leaves behind.
							rightLeg.RotationOffset = Quaternion.identity;
							rightLeg.OrientationGoal = null;
							break;

						case RightLegPedalStates.Throttle:
							rightLeg.IKGoal = throttle.IKGoal;
							rightLeg.RotationOffset = Quaternion.identity;
							rightLeg.OrientationGoal = null;
							break;

						case RightLegPedalStates.HeelAndToe:
							// Heel-and-toe keeps the IK goal of the previous state and only adds
							// the orientation target that Update moves each frame.
							rightLeg.OrientationGoal = heelAndToeOrientationGoal;
							break;

						default:
							break;
					}
				}
			}
		}

		public void Update()
		{
			// The comparison is strict, so with PressTreshold left at its default of 0 any
			// positive value counts as pressed. The pedals' own Pressed flags are not used here.
			var isClutchPressed = clutch.PressValue > PressTreshold;
			var isBrakePressed = brake.PressValue > PressTreshold;
			var isThrottlePressed = throttle.PressValue > PressTreshold;

			UpdateLeftLegState(isClutchPressed);
			UpdateRightLegState(isBrakePressed, isThrottlePressed);

			if (RightLegState == RightLegPedalStates.HeelAndToe)
			{
				UpdateHeelAndToePosition();
				UpdateHeelAndToeRotation();
			}
		}

		public void Init(PedalAnimationData clutch, PedalAnimationData brake, PedalAnimationData throttle)
		{
			this.clutch = clutch;
			this.brake = brake;
			this.throttle = throttle;
			InitHeelAndToeIKGoal();
		}

		private void InitHeelAndToeIKGoal()
		{
			// Re-running Init destroys the earlier target so only one exists. The new one is
			// parented under the throttle pedal's parent, which is why the pedals must be stored
			// first.
			if (heelAndToeOrientationGoal != null)
			{
				GameObject.Destroy(heelAndToeOrientationGoal.gameObject);
			}
			var o = new GameObject();
			o.name = "HeelAndToeOrientation_Target";
			heelAndToeOrientationGoal = o.transform;
			heelAndToeOrientationGoal.parent = throttle.PedalTransform.parent;
		}

		public void InitDriver(IKAnimator leftLeg, IKAnimator rightLeg)
		{
			this.leftLeg = leftLeg;
			this.rightLeg = rightLeg;

			leftLeg.IKHint = LeftKneeHint;
			rightLeg.IKHint = RightKneeHint;
			LeftLegState = LeftLegPedalStates.Clutch;
			RightLegState = RightLegPedalStates.Brake;
		}

		private void UpdateLeftLegState(bool clutchPressed)
		{
			if (clutchPressed)
			{
				LeftLegState = LeftLegPedalStates.Clutch;
			}
			else
			{
				LeftLegState = LeftLegPedalStates.Rest;
			}
		}

		private void UpdateRightLegState(bool brakePressed, bool throttlePressed)
		{
			// When neither pedal is pressed, the code falls back to Throttle, so the right foot
			// idles on the accelerator.
			if (throttlePressed && (!brakePressed))
			{
				RightLegState = RightLegPedalStates.Throttle;
			}
			else if ((!throttlePressed) & brakePressed)
			{
				RightLegState = RightLegPedalStates.Brake;
			}
			else if (brakePressed & throttlePressed)
			{
				RightLegState = RightLegPedalStates.HeelAndToe;
			}
			else
			{
				RightLegState = RightLegPedalStates.Throttle;
			}
		}

		private void UpdateHeelAndToePosition()
		{
			var brakeGoalPosition = brake.IKGoal.OrientationGoal.position;
			var throttleGoalPosition = throttle.IKGoal.OrientationGoal.position;

			// The blend factor is t = (throttle - brake) × range + 0.5, clamped to 0..1 by
			// Vector3.Lerp. With brake 0.8, throttle 0.4 and range 0.5, t = -0.2 + 0.5 = 0.3, so
			// the target sits 30% of the way from the brake goal toward the throttle goal.
			float value = -brake.PressValue + throttle.PressValue;
			value *= HeelAndToeMovementRange;
			value += 0.5f;
			heelAndToeOrientationGoal.position = Vector3.Lerp(brakeGoalPosition, throttleGoalPosition, value);
		}

		private void UpdateHeelAndToeRotation()
		{
			var brakeGoalPosition = brake.IKGoal.OrientationGoal.position;
			var throttleGoalPosition = throttle.IKGoal.OrientationGoal.position;
			Vector3 direction = (throttleGoalPosition - brakeGoalPosition).normalized;
			Quaternion rotation = Quaternion.identity;

			// The roll is the signed angle, about the brake orientation goal's forward axis, from
			// the brake goal's right axis to the brake-to-throttle direction. It is applied as a z
			// rotation so the foot tilts across both pedals.
			var xyAngle = Vector3.SignedAngle(brake.IKGoal.Goal.right, direction, brake.IKGoal.OrientationGoal.forward);
			rotation = Quaternion.Euler(0, 0, xyAngle);
			rightLeg.RotationOffset = rotation;
		}
	}
}
