using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A point of the path graph, with its edges and the state a path search leaves on it.
    /// </summary>
    public class Node : MonoBehaviour
    {
        public List<Edge> edges = new List<Edge>();

        [System.NonSerialized]
        public bool seen;
        [System.NonSerialized]
        public Node path_from;
        [System.NonSerialized]
        public float cost;
        [System.NonSerialized]
        public float predict;
        [System.NonSerialized]
        public bool next;
        [System.NonSerialized]
        public bool target;
    }
}
