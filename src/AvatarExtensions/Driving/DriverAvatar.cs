using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// The player's avatar, seated in a car's cockpit or walking: seated, the driver animator
    /// moves it and the walking character takes no input.
    /// </summary>
    public class DriverAvatar : MonoBehaviour
    {
        public GameObject character;
        public DriverAnimator DriverAnimator;

        private DriverAvatarModes mode = DriverAvatarModes.LOCO;

        public DriverAvatarModes Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                if (DriverAnimator != null)
                {
                    DriverAnimator.enabled = value == DriverAvatarModes.Driver;
                }
                LocoAvatar loco = GetComponent<LocoAvatar>();
                if (loco != null)
                {
                    loco.isProcessInput = value == DriverAvatarModes.LOCO;
                }
            }
        }

        public void Show()
        {
            character.SetActive(true);
        }

        /// <summary>
        /// Moves the avatar under parent, at that local position and rotation.
        /// </summary>
        public void ChangeParent(Transform parent, Vector3 localPosition, Quaternion localRotation)
        {
            transform.SetParent(parent, false);
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
        }

        /// <summary>
        /// Puts the character back on the avatar's origin, where the seated pose may have moved it.
        /// </summary>
        public void ResetChildPosition()
        {
            character.transform.localPosition = Vector3.zero;
            character.transform.localRotation = Quaternion.identity;
        }
    }
}
