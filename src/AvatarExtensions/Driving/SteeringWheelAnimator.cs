using System;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// Turns the steering wheel's rim with the car's steering and holds the hands' goals on it.
    /// Turned past palmAngle the wheel is palm steered, and held with both hands again once back
    /// within twoHandedAngle; a car without a wheel has the MissingWheel mode.
    /// </summary>
    public class SteeringWheelAnimator
    {
        /// <summary>
        /// Degrees the wheel turns for a degree of the front wheels.
        /// </summary>
        private const float steeringRatio = 15f;
        private const float palmAngle = 120f;
        private const float twoHandedAngle = 90f;

        private SteeringWheel steeringWheel;
        private SteeringModes steeringMode = SteeringModes.MissingWheel;

        public event Action<SteeringModes> OnSteeringModeChanged;

        public IKGoal SteeringHandIKGoal { get; private set; }
        public IKGoal OffHandIKGoal { get; private set; }
        public IKGoal PalmSteeringIKGoal { get; private set; }
        public IKGoal HornIKGoal { get; private set; }

        public SteeringWheel SteeringWheel
        {
            get { return steeringWheel; }
            set
            {
                steeringWheel = value;
                if (value != null)
                {
                    SteeringHandIKGoal = IKGoalHelper.Find(value.SteeringWheelCenter, "SteeringHand");
                    OffHandIKGoal = IKGoalHelper.Find(value.SteeringWheelCenter, "OffHand");
                    PalmSteeringIKGoal = IKGoalHelper.Find(value.SteeringWheelCenter, "PalmSteering");
                    HornIKGoal = IKGoalHelper.Find(value.transform, "Horn");
                }
                SteeringMode = value != null ? SteeringModes.TwoHanded : SteeringModes.MissingWheel;
            }
        }

        public SteeringModes SteeringMode
        {
            get { return steeringMode; }
            private set
            {
                if (steeringMode != value)
                {
                    steeringMode = value;
                    if (OnSteeringModeChanged != null)
                    {
                        OnSteeringModeChanged(value);
                    }
                }
            }
        }

        public void Update()
        {
            if (steeringWheel == null || steeringWheel.car == null)
            {
                return;
            }
            float angle = steeringWheel.car.SteerAngle * steeringRatio;
            steeringWheel.SteeringWheelCenter.localRotation = Quaternion.Euler(0f, 0f, -angle);
            if (Mathf.Abs(angle) > palmAngle)
            {
                SteeringMode = SteeringModes.PalmSteering;
            }
            else if (Mathf.Abs(angle) < twoHandedAngle)
            {
                SteeringMode = SteeringModes.TwoHanded;
            }
        }
    }
}
