using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The wheel hub: it carries the wheel collider that the rim, tire and brake are set up on.
    /// </summary>
    public class Hub : VComp
    {
        public WheelCollider wheel;

        public bool Grounded
        {
            get { return wheel != null && wheel.isGrounded; }
        }

        /// <summary>
        /// Revolutions per minute of the wheel.
        /// </summary>
        public float rpm
        {
            get { return wheel != null ? wheel.rpm : 0f; }
        }

        public float WheelDampingRate
        {
            set
            {
                if (wheel != null)
                {
                    wheel.wheelDampingRate = value;
                }
            }
        }
    }
}
