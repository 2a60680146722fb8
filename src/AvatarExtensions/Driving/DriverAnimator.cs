using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.Arm;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// The seated driver's limbs: each frame every hand and foot moves towards its goal at
    /// limbSpeed, and the hands take the shape their state asks for.
    /// </summary>
    public class DriverAnimator : MonoBehaviour
    {
        public Animator animator;
        public float limbSpeed = 2f;

        public ArmIKAnimator LeftArm = new ArmIKAnimator();
        public ArmIKAnimator RightArm = new ArmIKAnimator();
        public IKAnimator LeftLeg = new IKAnimator();
        public IKAnimator RightLeg = new IKAnimator();
        public UpperBody UpperBody = new UpperBody();

        private void LateUpdate()
        {
            MoveLimbs(limbSpeed * Time.deltaTime);
            animator.SetInteger("LeftHand", (int)LeftArm.HandState);
            animator.SetInteger("RightHand", (int)RightArm.HandState);
        }

        /// <summary>
        /// Puts every limb at its goal at once, as when the driver is first seated.
        /// </summary>
        public void SkipLimbsTransition()
        {
            MoveLimbs(float.MaxValue);
        }

        private void MoveLimbs(float maxDistance)
        {
            LeftArm.Follow(maxDistance);
            RightArm.Follow(maxDistance);
            LeftLeg.Follow(maxDistance);
            RightLeg.Follow(maxDistance);
        }
    }
}
