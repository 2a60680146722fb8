using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    /// <summary>
    /// Where a limb of the driver reaches to: the goal's position, and the object whose pose it
    /// lines up with. Nothing reaches nowhere: the limb follows the animation.
    /// </summary>
    public class IKGoal
    {
        public static readonly IKGoal Nothing = new IKGoal();

        public Transform Goal { get; set; }
        public Transform OrientationGoal { get; set; }
    }
}
