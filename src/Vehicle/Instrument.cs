using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A gauge on the dashboard; gfx2d is its flat picture, shown where the part is on a card.
    /// </summary>
    public class Instrument : VComp
    {
        public RectTransform gfx2d;
    }
}
