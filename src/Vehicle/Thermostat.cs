namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Lets the coolant through the radiator once it is warm; a worn out thermostat stays open.
    /// </summary>
    public class Thermostat : VComp
    {
        public float openTemperature = 85f;

        private Water water;

        public bool SwitchedOn
        {
            get { return !IsGood() || water == null || water.temperature >= openTemperature; }
        }

        public override void Init()
        {
            base.Init();
            if (inited)
            {
                water = (Water)car.Get("Water", "Root");
            }
        }
    }
}
