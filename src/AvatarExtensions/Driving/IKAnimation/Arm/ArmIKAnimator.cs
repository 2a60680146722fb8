namespace JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm
{
    /// <summary>
    /// An arm of the driver: its elbow bends towards the hint only with UseIKHint, and the hand
    /// takes the attached state once it has reached its goal, the deattached one on the way.
    /// </summary>
    public class ArmIKAnimator : IKAnimator
    {
        public bool UseIKHint { get; set; }
        public DriverHandStates DeattachedState { get; set; }
        public DriverHandStates AttachedState { get; set; }

        public DriverHandStates HandState
        {
            get { return Attached ? AttachedState : DeattachedState; }
        }
    }
}
