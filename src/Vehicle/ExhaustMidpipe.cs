namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The pipe between manifold and muffler; it leads to the rear or to a side skirt, and the
    /// name ends with which.
    /// </summary>
    public class ExhaustMidpipe : VComp
    {
        /// <summary>
        /// A muffler fits when it leads out the same way and is of the same brand.
        /// </summary>
        public bool CheckFit(string mufflerName, string mufflerBrand)
        {
            string outlet = name.EndsWith("skirt") ? "skirt" : "rear";
            return mufflerName.EndsWith(outlet) && mufflerBrand == brand.ToString();
        }
    }
}
