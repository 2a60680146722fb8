/*
 * Per-quality terrain settings read by ContentManager on the same GameObject: a base map distance
 * and a set of tree parameters for each of six quality profiles. The values here are defaults that
 * can be changed per object in the inspector. ContentManager copies the chosen profile onto every
 * terrain in Awake and when quality changes.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class TerrainProfile : MonoBehaviour {
        [Header("BaseMapDistance")]
        public float fastestBMD = 150f;

        public float fastBMD = 250f;

        public float simpleBMD = 400f;

        public float goodBMD = 600f;

        public float beautifulBMD = 800f;

        public float fantasticBMD = 1200f;

        /// <summary>
        /// Billboard start and tree mesh count rise with quality, while the fade length stays 50.
        /// </summary>
        [Header("Trees")]
        public TreeParams fastest =
            new TreeParams() { treeDistance = 800f, billboardStart = 10, fadeLength = 50, maxTreeMeshes = 50 };

        public TreeParams fast =
            new TreeParams() { treeDistance = 800f, billboardStart = 50, fadeLength = 50, maxTreeMeshes = 50 };

        public TreeParams simple = new TreeParams() {
            treeDistance = 800f, billboardStart = 100, fadeLength = 50, maxTreeMeshes = 60
        };

        public TreeParams good = new TreeParams() {
            treeDistance = 800f, billboardStart = 150, fadeLength = 50, maxTreeMeshes = 70
        };

        public TreeParams beautyful = new TreeParams() {
            treeDistance = 1000f, billboardStart = 200, fadeLength = 50, maxTreeMeshes = 80
        };

        public TreeParams fantastic = new TreeParams() {
            treeDistance = 1200f, billboardStart = 300, fadeLength = 50, maxTreeMeshes = 100
        };
    }
}
