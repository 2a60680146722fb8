using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    /// <summary>
    /// Where a limb of the driver reaches to: the goal's position, and the object whose pose it
    /// lines up with.
    /// </summary>
    public class IKGoal
    {
        public Transform Goal { get; set; }
        public Transform OrientationGoal { get; set; }
    }
}
