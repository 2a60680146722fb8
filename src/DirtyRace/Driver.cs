using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Someone who drives: the player, whose name and cars are the profile's, or a racer. The
    /// cars a driver brings into the level are kept in GM.loadedCars until removed.
    /// </summary>
    public class Driver : MonoBehaviour
    {
        public enum Skills
        {
            NONE,
            NOVICE,
            AMATEUR,
            PRO,
            REVHEAD
        }

        /// <summary>
        /// The kind of car a driver brings to an event.
        /// </summary>
        public enum CarType
        {
            RACE,
            OFFROAD,
            DRAG
        }

        public bool isPlayer;
        public bool Busy;
        public CarLogic car;

        private string driverName = "";
        private double balance;
        private bool autoShifter = true;
        private readonly List<string> loadedCars = new List<string>();

        public string Name
        {
            get { return isPlayer ? Profile.Instance.Name : driverName; }
            set { driverName = value; }
        }

        /// <summary>
        /// Whether the gearbox shifts by itself; the player's choice is the profile's.
        /// </summary>
        public bool AutoShifter
        {
            get { return isPlayer ? Profile.Instance.autoShifter : autoShifter; }
            set
            {
                if (isPlayer)
                {
                    Profile.Instance.autoShifter = value;
                }
                else
                {
                    autoShifter = value;
                }
            }
        }

        /// <summary>
        /// The driver's money; the player's is the profile's.
        /// </summary>
        public double Balance
        {
            get { return isPlayer ? Profile.balance : balance; }
            set
            {
                if (isPlayer)
                {
                    Profile.balance = value;
                    GM.Instance.Event(GameEventType.GAME, "Balance");
                }
                else
                {
                    balance = value;
                }
            }
        }

        /// <summary>
        /// Whether the driver owns the named car; the player's cars are the profile's.
        /// </summary>
        public bool HasCar(string carName)
        {
            if (string.IsNullOrEmpty(carName))
            {
                return false;
            }
            if (isPlayer)
            {
                return Profile.Instance.CarList != null && Profile.Instance.CarList.Contains(carName);
            }
            return loadedCars.Contains(carName);
        }

        /// <summary>
        /// Gives the named car away: it leaves the level, and the player's is deleted from the save.
        /// </summary>
        public void DeleteCar(string carName)
        {
            if (string.IsNullOrEmpty(carName))
            {
                return;
            }
            RemoveCar(carName);
            if (isPlayer && HasCar(carName))
            {
                Profile.Instance.DeleteCar(carName);
            }
        }

        public int NumberOfCars
        {
            get { return isPlayer ? Profile.Instance.NumberOfCars : loadedCars.Count; }
        }

        /// <summary>
        /// Takes the named car, or with "" the active car, out of the level.
        /// </summary>
        public void RemoveCar(string carName)
        {
            if (carName.Length == 0)
            {
                if (car == null)
                {
                    return;
                }
                carName = car.Name;
            }
            if (car != null && car.Name == carName)
            {
                car = null;
            }
            loadedCars.Remove(carName);
            GM.Instance.RemoveCar(carName, true);
        }

        public void RemoveCars()
        {
            foreach (string carName in loadedCars.ToArray())
            {
                RemoveCar(carName);
            }
        }

        /// <summary>
        /// Makes the named car this driver's active car, loading it from the save unless it is in
        /// the level already, and places it when a position is given. With drive the driver takes
        /// the wheel; otherwise the car stands parked. With keepOnLoad the car stays when the next
        /// level loads.
        /// </summary>
        public CarLogic SetActiveCar(string carName, bool drive = false, Vector3? position = null, Quaternion? rotation = null, bool keepOnLoad = false)
        {
            CarLogic newCar;
            if (!GM.Instance.loadedCars.TryGetValue(carName, out newCar) || newCar == null)
            {
                newCar = VFactory.Instance.LoadCar(carName);
                if (newCar == null)
                {
                    return null;
                }
                GM.Instance.loadedCars[carName] = newCar;
                loadedCars.Add(carName);
            }
            if (position.HasValue)
            {
                newCar.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                newCar.transform.rotation = rotation.Value;
            }
            newCar.AiMode = drive ? (isPlayer ? AIMode.Player : AIMode.Race) : AIMode.Parking;
            if (keepOnLoad)
            {
                DontDestroyOnLoad(newCar.gameObject);
            }
            car = newCar;
            return newCar;
        }
    }
}
