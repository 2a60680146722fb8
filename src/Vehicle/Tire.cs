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

        public MaterialType Type = MaterialType.HARD;
        public float radius = 0.3f;

        /// <summary>
        /// Rotational inertia of the tire as a thin ring, m·r².
        /// </summary>
        public float Inertia
        {
            get { return mass * radius * radius; }
        }
    }
}
