using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    public static class IKGoalHelper
    {
        /// <summary>
        /// The goal at the named child of parent, lined up with that child.
        /// </summary>
        public static IKGoal Find(Transform parent, string name)
        {
            Transform goal = parent.Find(name);
            return new IKGoal { Goal = goal, OrientationGoal = goal };
        }
    }
}
