namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The ignition: the engine runs only with a good one, and it draws its required amperes
    /// while the key is on.
    /// </summary>
    public class Ignition : VComp
    {
        /// <summary>
        /// The key position; on, the ignition consumes current.
        /// </summary>
        public bool SwitchedOn
        {
            get { return consumption > 0f; }
            set { consumption = value ? requiredAmper : 0f; }
        }
    }
}
