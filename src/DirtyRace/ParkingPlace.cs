/*
 * Holds the state of one parking place and turns it into a VProp and back, so the place can be
 * saved with VProp.Serialize and restored later.
 */
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// One place of a parking house and the car parked on it.
    /// </summary>
    public class ParkingPlace
    {
        public string id;
        public PlaceType placeType;
        public bool available = true;
        public string car = "";
        public string lastCar = "";

        public VProp GetProp()
        {
            var prop = new VProp();
            prop.SetString("id", id);
            prop.SetString("placeType", placeType.ToString());
            prop.SetBool("available", available);
            prop.SetString("car", car);
            prop.SetString("lastCar", lastCar);
            return prop;
        }

        /// <summary>
        /// SetProp never reads "id", so the place keeps the id it already has; a key that is
        /// missing from prop, or stored under another type, leaves that field unchanged.
        /// </summary>
        public void SetProp(VProp prop)
        {
            placeType = prop.GetString("placeType", placeType.ToString()).ToEnum<PlaceType>();
            available = prop.GetBool("available", available);
            car = prop.GetString("car", car);
            lastCar = prop.GetString("lastCar", lastCar);
        }
    }
}
