using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    public static class IKGoalHelper
    {
        /// <summary>
        /// The goal at the named child of parent, lined up with that child; throws when there is
        /// no such child, so a cockpit without it fails to set up.
        /// </summary>
        public static IKGoal Find(Transform parent, string name)
        {
            Transform goal = parent.Find(name);
            if (goal == null)
            {
                throw new MissingReferenceException(string.Format("No IK goal {0} under {1}", name, parent.name));
            }
            return new IKGoal { Goal = goal, OrientationGoal = goal };
        }
    }
}
