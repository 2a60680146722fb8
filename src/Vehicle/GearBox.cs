namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The gearbox: a ratio for each gear and the final drive ratio behind it.
    /// </summary>
    public class GearBox : VComp
    {
        /// <summary>
        /// The car's gear number: 0 reverse, 1 neutral, 2 and up the forward gears.
        /// </summary>
        public enum Gears
        {
            Reverse,
            Neutral,
            First,
            Second,
            Third,
            Fourth,
            Fifth,
            Sixth
        }

        /// <summary>
        /// Ratio of each gear, indexed by Gears; reverse is negative and neutral 0.
        /// </summary>
        public float[] ratios = { -3.4f, 0f, 3.5f, 2.1f, 1.4f, 1.05f, 0.85f };
        public float finalRatio = 4.1f;

        /// <summary>
        /// Whether a change of gear is under way.
        /// </summary>
        public bool Shifting
        {
            get { return car != null && car.shiftInProgress; }
        }

        /// <summary>
        /// The highest gear number this box has.
        /// </summary>
        public int TopGear
        {
            get { return ratios.Length - 1; }
        }

        /// <summary>
        /// Engine turns per wheel turn in that gear; 0 in neutral or a gear the box lacks.
        /// </summary>
        public float Ratio(int gear)
        {
            if (gear < 0 || gear >= ratios.Length)
            {
                return 0f;
            }
            return ratios[gear] * finalRatio;
        }
    }
}
