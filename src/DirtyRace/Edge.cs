using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A way between the objects of two nodes of the path graph; cost is its length.
    /// </summary>
    public class Edge
    {
        public GameObject first;
        public GameObject second;
        public float cost;
    }
}
