using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
    /// <summary>
    /// One limb of the driver: the goal it reaches for, the hint its middle joint bends towards,
    /// and the orientation its end takes, turned by RotationOffset.
    /// </summary>
    public class IKAnimator
    {
        public IKGoal IKGoal { get; set; }
        public Transform IKHint { get; set; }
        public Transform OrientationGoal { get; set; }
        public Quaternion RotationOffset { get; set; } = Quaternion.identity;
    }
}
