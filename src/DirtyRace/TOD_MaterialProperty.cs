using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A particle material and its tint by day and by night; defaultColor keeps the tint the
    /// material had before it was changed.
    /// </summary>
    [Serializable]
    public struct TOD_MaterialProperty
    {
        public Material material;
        public Color dayColor;
        public Color nightColor;
        [NonSerialized]
        public Color defaultColor;
    }
}
