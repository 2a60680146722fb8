namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The pipe between manifold and muffler; it leads to the rear or to a side skirt, and the
    /// name ends with which.
    /// </summary>
    public class ExhaustMidpipe : VComp
    {
        // The engines and outlets the pipe is made for: a V engine's two banks, two pipes, a
        // tip at the side skirt.
        public bool forV;
        public bool twin;
        public bool sideSkirtTip;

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
