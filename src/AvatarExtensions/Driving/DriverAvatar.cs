using UnityEngine;

namespace JALVIVIK.AvatarExtensions.Driving
{
    /// <summary>
    /// The player's avatar, seated in a car's cockpit or walking.
    /// </summary>
    public class DriverAvatar : MonoBehaviour
    {
        public DriverAvatarModes Mode { get; set; } = DriverAvatarModes.LOCO;
    }
}
