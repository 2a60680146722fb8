using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Places points on the ground of the level's terrain.
    /// </summary>
    public static class TerrainTools
    {
        /// <summary>
        /// The point straight below or above position on the active terrain; the point itself
        /// where there is no terrain.
        /// </summary>
        public static Vector3 GetGroundPosition(Vector3 position)
        {
            Terrain terrain = Terrain.activeTerrain;
            if (terrain == null)
            {
                return position;
            }
            position.y = terrain.SampleHeight(position) + terrain.transform.position.y;
            return position;
        }
    }
}
