using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation
{
    /// <summary>
    /// One limb of the driver: the goal it reaches for, the hint its middle joint bends towards,
    /// and the orientation its end takes, turned by RotationOffset. Its end, Position, moves to a
    /// new goal rather than jumping there; a goal without a Goal leaves the limb to the animation.
    /// </summary>
    public class IKAnimator
    {
        public IKGoal IKGoal { get; set; }
        public Transform IKHint { get; set; }
        public Transform OrientationGoal { get; set; }
        public Quaternion RotationOffset { get; set; } = Quaternion.identity;

        public Vector3 Position { get; private set; }

        public bool Attached
        {
            get { return IKGoal != null && IKGoal.Goal != null && Vector3.Distance(Position, IKGoal.Goal.position) < 0.01f; }
        }

        /// <summary>
        /// Moves the limb's end towards its goal by at most maxDistance.
        /// </summary>
        public void Follow(float maxDistance)
        {
            if (IKGoal != null && IKGoal.Goal != null)
            {
                Position = Vector3.MoveTowards(Position, IKGoal.Goal.position, maxDistance);
            }
        }
    }
}
