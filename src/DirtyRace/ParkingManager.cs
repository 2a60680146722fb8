using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The player's garage and the parking houses to rent, saved with the profile: a house under
    /// "&lt;profile&gt;.parking.&lt;house&gt;", each place under "&lt;profile&gt;.place.&lt;house&gt;_&lt;n&gt;".
    /// </summary>
    public sealed class ParkingManager
    {
        private static readonly ParkingManager instance = new ParkingManager();

        private readonly Dictionary<string, ParkingHouse> houses = new Dictionary<string, ParkingHouse>();

        public static ParkingManager Instance
        {
            get { return instance; }
        }

        private ParkingManager()
        {
            Reset();
        }

        private SaveManager Store
        {
            get { return Profile.Instance.saveManager; }
        }

        /// <summary>
        /// Only the garage is the player's at first; the others are for rent.
        /// </summary>
        public void Reset()
        {
            houses.Clear();
            Add(new ParkingHouse("garage", 11, 0f, true));
            Add(new ParkingHouse("medium_a", 4, 20000f, false));
            Add(new ParkingHouse("large_a", 6, 35000f, false));
            Add(new ParkingHouse("small_a", 2, 10000f, false));
            Add(new ParkingHouse("medium_b", 4, 20000f, false));
            Add(new ParkingHouse("small_b", 2, 10000f, false));
            Add(new ParkingHouse("large_b", 6, 35000f, false));
            Add(new ParkingHouse("motel", 1, 5000f, false));
        }

        private void Add(ParkingHouse house)
        {
            houses[house.id] = house;
        }

        public ParkingHouse GetParkingHouse(string id)
        {
            ParkingHouse house;
            return houses.TryGetValue(id, out house) ? house : null;
        }

        public void Load(string profileId)
        {
            Reset();
            foreach (ParkingHouse house in houses.Values)
            {
                var prop = new VProp();
                if (prop.Deserialize(Store.GetByteArray(string.Format("{0}.parking.{1}", profileId, house.id), null)))
                {
                    house.SetProp(prop);
                }
                foreach (ParkingPlace place in house.places)
                {
                    prop = new VProp();
                    if (prop.Deserialize(Store.GetByteArray(string.Format("{0}.place.{1}", profileId, place.id), null)))
                    {
                        place.SetProp(prop);
                    }
                }
            }
        }

        public void Save(string profileId)
        {
            foreach (ParkingHouse house in houses.Values)
            {
                Store.SetByteArray(string.Format("{0}.parking.{1}", profileId, house.id), house.GetProp().Serialize());
                foreach (ParkingPlace place in house.places)
                {
                    Store.SetByteArray(string.Format("{0}.place.{1}", profileId, place.id), place.GetProp().Serialize());
                }
            }
        }

        /// <summary>
        /// Parks the car on the first free place of the garage, lifts included.
        /// </summary>
        public void MoveCarToGarage(string carName)
        {
            ParkingPlace place = FindFreePlace(houses["garage"], false);
            if (place != null)
            {
                RemoveCar(carName);
                place.car = carName;
            }
        }

        /// <summary>
        /// Puts the car on the place it is parked on, in the garage when it has none: at the
        /// level's object named after the place, when the level has one.
        /// </summary>
        public void ParkCar(CarLogic car)
        {
            ParkingPlace place = FindPlaceOf(car.Name);
            if (place == null)
            {
                MoveCarToGarage(car.Name);
                place = FindPlaceOf(car.Name);
            }
            GameObject spot = place != null ? GameObject.Find(place.id) : null;
            if (spot != null)
            {
                car.transform.position = spot.transform.position;
                car.transform.rotation = spot.transform.rotation;
            }
        }

        /// <summary>
        /// Parks the car on the first free place of the house, when it has one.
        /// </summary>
        public void MoveCar(string carName, string houseId)
        {
            ParkingPlace place = FindFreePlace(houses[houseId], false);
            if (place != null)
            {
                RemoveCar(carName);
                place.car = carName;
            }
        }

        /// <summary>
        /// The name of the car parked on the place, "" when it is free.
        /// </summary>
        public string GetCarForPlace(string placeId)
        {
            foreach (ParkingHouse house in houses.Values)
            {
                foreach (ParkingPlace place in house.places)
                {
                    if (place.id == placeId)
                    {
                        return place.car;
                    }
                }
            }
            return "";
        }

        private ParkingPlace FindPlaceOf(string carName)
        {
            foreach (ParkingHouse house in houses.Values)
            {
                foreach (ParkingPlace place in house.places)
                {
                    if (place.car == carName)
                    {
                        return place;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Parks the car on the next free parking place of the houses the player has, those of
        /// the garage only unless skipGarage; false when none is free and the car stays.
        /// </summary>
        public bool MoveCarToNextFreeParkingPlace(string carName, bool skipGarage)
        {
            foreach (ParkingHouse house in houses.Values)
            {
                if (!house.available || (skipGarage && house.id == "garage"))
                {
                    continue;
                }
                ParkingPlace place = FindFreePlace(house, true);
                if (place != null)
                {
                    RemoveCar(carName);
                    place.car = carName;
                    return true;
                }
            }
            return false;
        }

        private static ParkingPlace FindFreePlace(ParkingHouse house, bool parkingOnly)
        {
            foreach (ParkingPlace place in house.places)
            {
                if (place.available && place.car.Length == 0 && (!parkingOnly || place.placeType == PlaceType.Parking))
                {
                    return place;
                }
            }
            return null;
        }

        /// <summary>
        /// Frees the place the car is parked on.
        /// </summary>
        public void RemoveCar(string carName)
        {
            foreach (ParkingHouse house in houses.Values)
            {
                foreach (ParkingPlace place in house.places)
                {
                    if (place.car == carName)
                    {
                        place.lastCar = carName;
                        place.car = "";
                    }
                }
            }
        }
    }
}
