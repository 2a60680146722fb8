using System;
using UnityEngine;

namespace JALVIVIK.SurfaceMapLegacy
{
    /// <summary>
    /// Top view of the level's ground: the red channel of a pixel of map holds the number of the
    /// SurfaceType there. The map covers size metres from origin along x and z.
    /// </summary>
    public class SurfaceMapLegacy : MonoBehaviour
    {
        public Texture2D map;
        public Vector3 origin;
        public Vector2 size = new Vector2(1000f, 1000f);
        public SurfaceType outside = SurfaceType.GRASS;

        public SurfaceType GetSurfaceType(Vector3 position)
        {
            float u = (position.x - origin.x) / size.x;
            float v = (position.z - origin.z) / size.y;
            if (map == null || u < 0f || u >= 1f || v < 0f || v >= 1f)
            {
                return outside;
            }
            int index = Mathf.RoundToInt(map.GetPixel((int)(u * map.width), (int)(v * map.height)).r * 255f);
            return Enum.IsDefined(typeof(SurfaceType), index) ? (SurfaceType)index : outside;
        }
    }
}
