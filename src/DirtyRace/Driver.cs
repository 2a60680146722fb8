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
        public string Id = "";
        public Skills Skill = Skills.NONE;
        /// <summary>
        /// The model of the car the driver brings to races.
        /// </summary>
        public string DefaultCar = "";
        public RaceResult result = new RaceResult();

        // The race: when the lap began, the checkpoint to reach next and those passed, and the
        // track's midline with the car's place along it.
        public float laptimeStart;
        public bool resultApplied;
        public int nextCheckpoint;
        public int checkpointCount;
        public TrackType trackType;
        /// <summary>
        /// Where the car is along the midline, the point of the midline beside it, the next
        /// midline point ahead, the normal to the left of the midline there, and the car's signed
        /// offset from it; the race updates them each frame.
        /// </summary>
        public float positionOnTrack;
        public Vector3 positionOnMidline;
        public Vector3 nextMidPoint;
        public Vector3 overtakeNormal;
        public float distanceFromMidline;

        // What the AI sees on the track: curves, the sides blocked by other cars, and the side it
        // overtakes on.
        public bool leftCurve;
        public bool rightCurve;
        public bool noOvertake;
        public bool blockedLeft;
        public bool blockedRight;
        public bool overtakeLeft;
        public bool overtakeRight;
        public bool canOvertakeLeft;
        public bool canOvertakeRight;

        /// <summary>
        /// The work the driver is busy with by hand, null while free; the map and help icons
        /// take no clicks meanwhile.
        /// </summary>
        public Mission job;

        private string driverName = "";
        private double balance;
        private bool autoShifter = true;
        private Midpoint[] midline;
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
        /// Who drives the car: the player, the race AI, or nobody while parked or stopped; the
        /// car's AI sets the controls for each.
        /// </summary>
        public AIMode AI
        {
            get { return car != null ? car.GetAI().Mode : AIMode.None; }
            set
            {
                if (car != null)
                {
                    car.GetAI().Mode = value;
                }
            }
        }

        /// <summary>
        /// Whether the racer of that id is the player's friend; only the player has friends.
        /// </summary>
        public bool IsFriend(string id)
        {
            return isPlayer && Profile.Instance.friends.Contains(id);
        }

        public bool IsOvertaking
        {
            get { return car != null && car.GetAI().IsOvertaking; }
        }

        /// <summary>
        /// The AI follows the AIWaypoint children of wpList.
        /// </summary>
        public void SetWaypoints(GameObject wpList)
        {
            if (car != null)
            {
                car.GetAI().SetWaypoints(wpList);
            }
        }

        /// <summary>
        /// Finds the car's place along the midline: how far along, the point beside it, the next
        /// point ahead, the left normal of that stretch and the offset from it.
        /// </summary>
        public void UpdatePositionOnTrack()
        {
            if (car == null || midline == null || midline.Length < 2)
            {
                return;
            }
            positionOnTrack = car.GetAI().GetPositionOnTrack(car.transform.position, ref distanceFromMidline);
            int i = 0;
            while (i < midline.Length - 2 && midline[i + 1].distance < positionOnTrack)
            {
                i++;
            }
            Vector3 a = midline[i].position;
            nextMidPoint = midline[i + 1].position;
            float stretch = midline[i + 1].distance - midline[i].distance;
            positionOnMidline = Vector3.Lerp(a, nextMidPoint, stretch > 0f ? (positionOnTrack - midline[i].distance) / stretch : 0f);
            Vector3 along = nextMidPoint - a;
            overtakeNormal = new Vector3(-along.z, 0f, along.x).normalized;
        }

        public Midpoint[] Midline
        {
            get { return midline; }
            set { midline = value; }
        }

        /// <summary>
        /// Seconds since the driver's current lap began.
        /// </summary>
        public float Laptime
        {
            get { return GM.Instance.Time - laptimeStart; }
        }

        /// <summary>
        /// Keeps the result of the race just driven, once it is finished; once a race.
        /// </summary>
        public void ApplyLastResult()
        {
            if (result.finished && !resultApplied)
            {
                resultApplied = true;
                RaceManager.Instance.ApplyResult(this, result);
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
        /// The player who hands over the car he drives on the road goes back to the shed.
        /// </summary>
        public void DeleteCar(string carName)
        {
            if (string.IsNullOrEmpty(carName))
            {
                return;
            }
            bool driven = car != null && car.Name == carName;
            RemoveCar(carName);
            if (isPlayer && HasCar(carName))
            {
                Profile.Instance.DeleteCar(carName);
            }
            GameController level = GM.Instance.gameController;
            if (isPlayer && driven && level != null && level.ActiveMode == GameController.Mode.DRIVE)
            {
                GM.Instance.Event(GameEventType.UI, "GoGarage");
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
            GM.Instance.RemoveCar(carName, false);
        }

        /// <summary>
        /// Gives every car away.
        /// </summary>
        public void DeleteCars()
        {
            var carNames = new List<string>(loadedCars);
            if (isPlayer && Profile.Instance.CarList != null)
            {
                carNames.AddRange(Profile.Instance.CarList);
            }
            foreach (string carName in carNames)
            {
                DeleteCar(carName);
            }
        }

        /// <summary>
        /// The loose parts of that id (a VComponent name) in the garage's storage; all of them
        /// for null. They are read from the save, switched off and gone at the end of the frame:
        /// a stored part is not in the level.
        /// </summary>
        public IEnumerable<VComp> GetFromInventory(string compId)
        {
            var found = new List<VComp>();
            foreach (string serial in ParkingManager.Instance.GetParkingHouse("garage").storage.Split(','))
            {
                VComp part = serial.Length > 0 ? VFactory.Instance.Load(int.Parse(serial)) : null;
                if (part == null)
                {
                    continue;
                }
                part.gameObject.SetActive(false);
                Destroy(part.gameObject);
                if (compId == null || part.Id.ToString() == compId)
                {
                    found.Add(part);
                }
            }
            return found;
        }

        /// <summary>
        /// Takes the car in the level as this driver's.
        /// </summary>
        public void AddCar(CarLogic newCar)
        {
            if (!loadedCars.Contains(newCar.Name))
            {
                loadedCars.Add(newCar.Name);
            }
            GM.Instance.loadedCars[newCar.Name] = newCar;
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
