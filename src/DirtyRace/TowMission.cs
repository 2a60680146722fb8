using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Bringing a customer's car in from a roadside tow place; with mechanic, the car also needs
    /// repairs. The map marks the tow place.
    /// </summary>
    public class TowMission : Mission
    {
        private static readonly string[] blueprints = { "Sedan", "Pickup" };

        [HideInInspector] public TowPlace towPlace;
        [HideInInspector] public bool mechanic;
        [HideInInspector] public string towPoi = "";
        [HideInInspector] public float carValue;
        [HideInInspector] public float corruptedCarValue;
        [HideInInspector] public CarLogic car;
        [HideInInspector] public Vector3 carPosition;
        [HideInInspector] public Quaternion carRotation;

        public override string GetMapPlace()
        {
            return towPoi;
        }

        /// <summary>
        /// A new car of a random blueprint under a free name, in the level and in the save. A GOOD
        /// car has every part between 80 and 100 percent.
        /// </summary>
        public static CarLogic CreateRandomCar(PresetCar preset)
        {
            string carName;
            do
            {
                carName = "Tow" + Random.Range(1000, 10000);
            } while (GM.Instance.GetCar(carName) != null);
            CarLogic car = VFactory.Instance.CreateCar(blueprints[Random.Range(0, blueprints.Length)], carName);
            foreach (VComp part in car.Parts)
            {
                part.Modifier = Random.Range(0.8f, 1f);
            }
            VFactory.Instance.Save(car);
            GM.Instance.loadedCars[carName] = car;
            return car;
        }

        /// <summary>
        /// Wears three random parts down to 20–50 percent; returns what the repair is worth, the
        /// value the car lost.
        /// </summary>
        public static float CorruptCar(CarLogic car)
        {
            float value = car.SellPrice;
            VComp[] parts = car.Parts;
            for (int i = 0; i < 3; i++)
            {
                parts[Random.Range(0, parts.Length)].Modifier = Random.Range(0.2f, 0.5f);
            }
            return value - car.SellPrice;
        }
    }
}
