using System;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// How far trees are drawn, where they turn to billboards, how long the fade between the two
    /// is, and how many are drawn as full meshes, for one quality level.
    /// </summary>
    [Serializable]
    public class TreeParams
    {
        public float treeDistance;
        public float billboardStart;
        public float fadeLength;
        public int maxTreeMeshes;
    }
}
