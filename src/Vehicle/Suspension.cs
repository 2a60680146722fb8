using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A wheel's suspension. travelRatio is how far the spring is pressed in, 0 with the wheel
    /// hanging free to 1 fully compressed, taken from where the wheel touches the ground.
    /// </summary>
    public class Suspension : VComp
    {
        public float travelRatio;

        private Hub hub;

        public override void Init()
        {
            base.Init();
            hub = GetComponentInChildren<Hub>(true);
            if (hub == null)
            {
                inited = false;
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            WheelCollider wheel = hub.wheel;
            WheelHit hit;
            if (wheel == null || !wheel.GetGroundHit(out hit))
            {
                travelRatio = 0f;
                return;
            }
            // Extension of the spring: 0 when the wheel is pushed fully up, 1 at full drop.
            float extension = (-wheel.transform.InverseTransformPoint(hit.point).y - wheel.radius) / wheel.suspensionDistance;
            travelRatio = 1f - Mathf.Clamp01(extension);
        }
    }
}
