using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Ticks once every period milliseconds of game time; the first Tick starts it.
    /// </summary>
    public class VTimer
    {
        private readonly float period;
        private float next = -1f;

        public VTimer(int periodMs)
        {
            period = periodMs / 1000f;
        }

        public bool Tick()
        {
            if (next < 0f)
            {
                next = Time.time + period;
                return false;
            }
            if (Time.time < next)
            {
                return false;
            }
            next += period;
            if (next < Time.time)
            {
                next = Time.time + period;
            }
            return true;
        }
    }
}
