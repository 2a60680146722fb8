using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A product of the shop: a part of a type and brand, or a whole car built from its blueprint.
    /// </summary>
    public class ShopItem
    {
        public string name;
        public VComponent type;
        public Brand brand;
        public bool blueprint;
    }
}
