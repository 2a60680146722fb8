using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A tire on a rim: its rubber compound, size and mass, which the rim adds to the wheel.
    /// </summary>
    public class Tire : VComp
    {
        /// <summary>
        /// The rubber compound; race cars run soft tires, road cars hard ones.
        /// </summary>
        public enum MaterialType
        {
            HARD,
            SOFT
        }

        /// <summary>
        /// The tread: the ground the tire is made for.
        /// </summary>
        public enum TireType
        {
            street,
            offroad,
            drag
        }

        public MaterialType Type = MaterialType.HARD;
        public TireType tireType = TireType.street;
        public float radius = 0.3f;
        public float maxPressure = 4f;

        private float pressure;

        /// <summary>
        /// The air pressure in bar.
        /// </summary>
        public float AirPressure
        {
            get { return pressure; }
        }

        /// <summary>
        /// Lets amount bar of air in, or out when negative, within 0 and maxPressure.
        /// </summary>
        public void Refill(float amount)
        {
            pressure = Mathf.Clamp(pressure + amount, 0f, maxPressure);
        }

        public override void SetProp(VProp newProp)
        {
            base.SetProp(newProp);
            pressure = newProp.GetFloat("pressure", pressure);
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();
            prop.SetFloat("pressure", pressure);
            return prop;
        }

        /// <summary>
        /// The wheel collider of the hub the tire turns on.
        /// </summary>
        public WheelCollider WheelC
        {
            get
            {
                Hub hub = GetComponentInParent<Hub>();
                return hub != null ? hub.wheel : null;
            }
        }

        /// <summary>
        /// Rotational inertia of the tire as a thin ring, m·r².
        /// </summary>
        public float Inertia
        {
            get { return mass * radius * radius; }
        }
    }
}
