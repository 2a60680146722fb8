using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The wheel hub: it carries the wheel collider that the rim, tire and brake are set up on.
    /// Which corner it is on comes from the mount it or its suspension sits on, named with FL,
    /// FR, RL or RR at the end.
    /// </summary>
    public class Hub : VComp
    {
        public WheelCollider wheel;
        public bool IsLeft;
        public bool IsFront;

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

        /// <summary>
        /// Finds the wheel collider, adding one when the hub has none, and the corner.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (wheel == null)
            {
                wheel = GetComponentInChildren<WheelCollider>(true);
            }
            if (wheel == null)
            {
                wheel = gameObject.AddComponent<WheelCollider>();
            }
            for (Transform t = transform; t != null && (car == null || t != car.transform); t = t.parent)
            {
                VComp part = t.GetComponent<VComp>();
                if (SetCorner(part != null ? part.mountPoint : null) || SetCorner(t.name))
                {
                    break;
                }
            }
        }

        private bool SetCorner(string mount)
        {
            if (string.IsNullOrEmpty(mount) || mount.Length < 2)
            {
                return false;
            }
            string corner = mount.Substring(mount.Length - 2);
            if (corner != "FL" && corner != "FR" && corner != "RL" && corner != "RR")
            {
                return false;
            }
            IsFront = corner[0] == 'F';
            IsLeft = corner[1] == 'L';
            return true;
        }
    }
}
