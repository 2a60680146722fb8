using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Orders drivers by their top speed, the fastest first.
    /// </summary>
    public class SpeedComparer : IComparer<Driver>
    {
        public int Compare(Driver a, Driver b)
        {
            return b.result.topSpeed.CompareTo(a.result.topSpeed);
        }
    }
}
