namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement
{
    /// <summary>
    /// Where a limb of the driver reaches to.
    /// </summary>
    public class IKGoal
    {
    }
}
