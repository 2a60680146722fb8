using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The dashboard; gfx2d is its flat picture, shown where the part is on a card.
    /// </summary>
    public class Dashboard : VComp
    {
        public RectTransform gfx2d;
    }
}
