using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A point of a track's midline and its distance along the midline from the start.
    /// </summary>
    public class Midpoint
    {
        public Vector3 position;
        public float distance;

        public Midpoint(Vector3 position, float distance)
        {
            this.position = position;
            this.distance = distance;
        }
    }
}
