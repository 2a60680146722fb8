namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The starter motor: while the car cranks the engine it turns it at rpm and draws its
    /// required amperes from the battery as its consumption; crankTime seconds of cranking start
    /// an engine that can run.
    /// </summary>
    public class Starter : VComp
    {
        public float rpm = 250f;
        public float crankTime = 0.8f;

        /// <summary>
        /// Switches the starter on or off; it draws current only while on.
        /// </summary>
        public bool Cranking
        {
            get { return consumption > 0f; }
            set { consumption = value ? requiredAmper : 0f; }
        }
    }
}
