namespace JALVIVIK.Utility
{
    /// <summary>
    /// Counts the time it is ticked; Elapsed once Interval seconds have passed since the last
    /// Reset.
    /// </summary>
    public class Timer
    {
        private float time;

        public float Interval { get; set; }

        public bool Elapsed
        {
            get { return time >= Interval; }
        }

        public void Tick(float dt)
        {
            time += dt;
        }

        public void Reset()
        {
            time = 0f;
        }
    }
}
