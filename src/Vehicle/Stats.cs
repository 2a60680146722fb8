namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The car's record: number plate and the dirt, wear and rust it gathers, which the painted
    /// parts take over on UpdateMaterials.
    /// </summary>
    public class Stats : VComp
    {
        public string NumberPlate = "";
        public float Dirt;
        public float Wear;
        public float Rust;
        public int ModelYear;
        /// <summary>
        /// Kilometres on the clock and top speed in km/h, which the car adds to as it is driven.
        /// </summary>
        public float Mileage;
        public float TopSpeed;

        /// <summary>
        /// The car's rating for races.
        /// </summary>
        public float RacePoints { get; set; }

        public override void SetProp(VProp newProp)
        {
            base.SetProp(newProp);
            NumberPlate = newProp.GetString("numberPlate", NumberPlate);
            Dirt = newProp.GetFloat("dirt", Dirt);
            Wear = newProp.GetFloat("wear", Wear);
            Rust = newProp.GetFloat("rust", Rust);
            RacePoints = newProp.GetFloat("racePoints", RacePoints);
            ModelYear = newProp.GetInt("modelYear", ModelYear);
            Mileage = newProp.GetFloat("mileage", Mileage);
            TopSpeed = newProp.GetFloat("topSpeed", TopSpeed);
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();
            prop.SetString("numberPlate", NumberPlate);
            prop.SetFloat("dirt", Dirt);
            prop.SetFloat("wear", Wear);
            prop.SetFloat("rust", Rust);
            prop.SetFloat("racePoints", RacePoints);
            prop.SetInt("modelYear", ModelYear);
            prop.SetFloat("mileage", Mileage);
            prop.SetFloat("topSpeed", TopSpeed);
            return prop;
        }
    }
}
