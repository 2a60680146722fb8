using System.Collections;
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A race event on a track, made from its prefab by RaceManager.AddRace. On enable it takes
    /// the player and finds its checkpoints, grid and midline; then the start dialog asks for the
    /// mode (or the lobby's option gives it), the race is made ready, counts down from 3 and
    /// starts. Checkpoint race events advance the drivers; "Stop" ends the race, stores the
    /// player's result when updateResults, and cleans up.
    /// </summary>
    public class Race : MonoBehaviour
    {
        public enum Mode
        {
            TIME,
            RACE,
            SPEED,
            CHALLENGE,
            STREETRACE
        }

        /// <summary>
        /// Which drivers an event takes.
        /// </summary>
        public enum Skill
        {
            AMATEUR_AND_PRO
        }

        public Mode mode;
        public int numberOfLaps = 1;
        public Skill driverSkill = Skill.AMATEUR_AND_PRO;
        public Driver.CarType[] carTypes = { Driver.CarType.RACE };
        /// <summary>
        /// Entries "driverId,CARTYPE": the only drivers the event takes, each in that kind of car.
        /// </summary>
        public string[] limitedRaceNpcList = new string[0];
        public GameObject waypoints;
        public Transform minimap;
        public GameObject centerLine;
        public GameObject raceHUD;
        public TrackType trackType = TrackType.LOOP;
        public float trackWidth = 10f;
        public bool playerResetAllowed = true;

        [HideInInspector] public float bet;
        [HideInInspector] public List<Driver> drivers = new List<Driver>();
        [HideInInspector] public List<Midpoint> Midline = new List<Midpoint>();

        protected Driver player;
        protected List<Checkpoint> checkpoints = new List<Checkpoint>();
        protected bool updateResults = true;
        protected float startTime;
        protected float stopTime;
        protected bool running;

        private string option;
        private bool accepted;

        /// <summary>
        /// The length of one lap along the midline.
        /// </summary>
        public float MaxPositionOnTrack
        {
            get { return Midline.Count > 0 ? Midline[Midline.Count - 1].distance : 0f; }
        }

        /// <summary>
        /// The lobby's choice made before the race starts ("accept_practice", "accept_race_prize"),
        /// taken instead of the start dialog.
        /// </summary>
        public void SetOption(string raceOption)
        {
            option = raceOption;
        }

        protected virtual void OnEnable()
        {
            player = GM.Instance.Player;
            drivers.Clear();
            drivers.Add(player);
            player.result.Reset(name.Replace("(Clone)", ""), mode);
            player.result.trackID = RaceManager.Instance.TrackID;
            player.result.driver = player.Name;
            player.result.carName = player.car != null ? player.car.Name : "";
            checkpoints = new List<Checkpoint>(GetComponentsInChildren<Checkpoint>(true));
            BuildMidline();
            stopTime = 0f;
            running = false;
            accepted = false;
            GM.OnRaceEvent += ProcessRaceEvent;
            GM.OnUIEvent += ProcessUIEvent;
        }

        protected virtual void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }

        void Start()
        {
            if (!string.IsNullOrEmpty(option))
            {
                Accept(option);
            }
            else
            {
                StartDialog();
            }
        }

        /// <summary>
        /// Each frame every driver's place along the midline is found again.
        /// </summary>
        public virtual void Update()
        {
            foreach (Driver driver in drivers)
            {
                driver.UpdatePositionOnTrack();
            }
        }

        /// <summary>
        /// The midline runs through the children of "Midline" in order, each point's distance
        /// summed from the start.
        /// </summary>
        void BuildMidline()
        {
            Midline.Clear();
            Transform line = transform.Find("Midline");
            if (line == null)
            {
                return;
            }
            float distance = 0f;
            foreach (Transform point in line)
            {
                if (Midline.Count > 0)
                {
                    distance += Vector3.Distance(Midline[Midline.Count - 1].position, point.position);
                }
                Midline.Add(new Midpoint(point.position, distance));
            }
            if (trackType == TrackType.LOOP && Midline.Count > 1)
            {
                distance += Vector3.Distance(Midline[Midline.Count - 1].position, Midline[0].position);
                Midline.Add(new Midpoint(Midline[0].position, distance));
            }
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (!accepted)
            {
                Accept(eventName);
            }
        }

        void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Ready":
                    RaceReady();
                    break;
                case "Checkpoint":
                    Checkpoint(data);
                    break;
                case "Restart":
                    RestartRace();
                    break;
                case "Stop":
                    StopRace();
                    break;
                case "Cancel":
                    // The race is given up: ended as a stop that keeps no result.
                    updateResults = false;
                    StopRace();
                    break;
            }
        }

        /// <summary>
        /// A dialog answer or the lobby's option: the race kind's own modes, else practice (its
        /// laps, no stake, no result kept) or the prize race (no stake). Accepting makes the race
        /// ready.
        /// </summary>
        void Accept(string action)
        {
            if (!SetMode(action))
            {
                switch (action)
                {
                    case "accept_practice":
                        bet = 0f;
                        updateResults = false;
                        break;
                    case "accept_race_prize":
                        bet = 0f;
                        break;
                    default:
                        return;
                }
            }
            accepted = true;
            player.Balance -= bet;
            player.result.bet = bet;
            player.result.numberOfLaps = numberOfLaps;
            GM.Instance.Event(GameEventType.RACE, "Accepted", name);
            InitRace();
            GM.Instance.Event(GameEventType.RACE, "Ready", name);
        }

        protected virtual void StartDialog()
        {
            GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_start");
        }

        protected virtual bool SetMode(string action)
        {
            return false;
        }

        protected virtual void InitRace()
        {
            InitDriver(drivers.Count, player);
        }

        protected virtual void RaceReady()
        {
            StartCountDown();
        }

        /// <summary>
        /// The drivers wait at the line while the race event "Countdown" counts 3, 2, 1 a second
        /// apart, shown by a countdown of its own each time; at 0 the race starts.
        /// </summary>
        protected void StartCountDown()
        {
            GM.Instance.AddHud("Countdown");
            foreach (Driver driver in drivers)
            {
                driver.AI = AIMode.Ready;
            }
            StartCoroutine(CountDown());
        }

        IEnumerator CountDown()
        {
            for (int i = 3; i > 0; i--)
            {
                GM.Instance.Event(GameEventType.RACE, "Countdown", i.ToString());
                yield return new WaitForSeconds(1f);
            }
            GM.Instance.Event(GameEventType.RACE, "Countdown", "0");
            StartRace();
            GM.Instance.Event(GameEventType.RACE, "Start", name);
        }

        protected virtual void StartRace()
        {
            startTime = GM.Instance.Time;
            stopTime = 0f;
            running = true;
            foreach (Driver driver in drivers)
            {
                driver.AI = driver.isPlayer ? AIMode.Player : AIMode.Race;
            }
        }

        protected virtual void RestartRace()
        {
            // A countdown still running is not finished: the new one alone starts the race.
            StopAllCoroutines();
            running = false;
            stopTime = 0f;
            foreach (Driver driver in drivers)
            {
                driver.result.Reset(driver.result.race, mode);
                driver.result.restarted = true;
            }
            for (int i = 0; i < drivers.Count; i++)
            {
                InitDriver(i + 1, drivers[i]);
            }
            RaceReady();
        }

        /// <summary>
        /// The race ends: the order is taken, and the player's result is kept in the profile's
        /// best results when it beats the one there, and saved; the lobby comes back ("Next").
        /// </summary>
        void StopRace()
        {
            if (stopTime != 0f)
            {
                return;
            }
            running = false;
            stopTime = GM.Instance.Time;
            // A solo run keeps the position its scoring gave (a speed trial's medal); only a
            // field of drivers is put in order, and its winner takes twice the bet, as the
            // lobby's card shows.
            if (drivers.Count > 1)
            {
                GetRaceResult();
                player.result.money = player.result.position == 1 ? bet * 2f : 0f;
            }
            if (updateResults && accepted)
            {
                player.ApplyLastResult();
            }
            player.AI = AIMode.Player;
            RaceCleanup();
            // The race's HUD stays for the next race, hidden until it is ready; a countdown cut
            // short goes.
            if (raceHUD != null)
            {
                raceHUD.SetActive(false);
            }
            GM.Instance.DestroyUI("Countdown");
            if (RaceManager.Instance.Race == this)
            {
                RaceManager.Instance.Race = null;
            }
            Destroy(gameObject);
            // In the race game mode the lobby comes back for the next race.
            if (GM.Instance.gameController != null && GM.Instance.gameController.ActiveMode == GameController.Mode.RACE)
            {
                GM.Instance.Event(GameEventType.RACE, "Next", name);
            }
        }

        protected virtual void RaceCleanup()
        {
            foreach (Driver driver in drivers.ToArray())
            {
                if (!driver.isPlayer)
                {
                    GM.Instance.RemoveDriver(driver);
                }
            }
        }

        protected virtual void NewLap(Driver driver)
        {
            if (driver.laptimeStart == 0)
            {
                driver.laptimeStart = GM.Instance.Time;
                return;
            }
            driver.result.AddLap(driver.Laptime);
            driver.result.time += driver.Laptime;
            driver.laptimeStart = GM.Instance.Time;
        }

        protected virtual void Checkpoint(string eventData)
        {
            string[] e = eventData.Split(',');
            foreach (Driver driver in drivers)
            {
                if (driver.car != null && driver.car.Name == e[0] && driver.nextCheckpoint < checkpoints.Count
                    && checkpoints[driver.nextCheckpoint].Event == e[1])
                {
                    driver.checkpointCount++;
                    if (driver.nextCheckpoint == GetStartLine() || driver.nextCheckpoint == checkpoints.Count - 1)
                    {
                        NewLap(driver);
                        driver.nextCheckpoint = GetFirstCheckpoint();
                    }
                    else
                    {
                        driver.nextCheckpoint++;
                    }
                }
            }
        }

        /// <summary>
        /// The drivers in their finishing order.
        /// </summary>
        public virtual Driver[] GetRaceResult()
        {
            return drivers.ToArray();
        }

        /// <summary>
        /// Puts the driver on the grid place of that number ("Grid/1", "Grid/2", ...) with a
        /// fresh lap count, and into the race.
        /// </summary>
        protected void InitDriver(int slot, Driver driver)
        {
            if (!drivers.Contains(driver))
            {
                drivers.Add(driver);
            }
            driver.nextCheckpoint = GetStartLine();
            driver.checkpointCount = 0;
            driver.laptimeStart = 0f;
            driver.resultApplied = false;
            driver.Midline = Midline.ToArray();
            driver.trackType = trackType;
            driver.SetWaypoints(waypoints);
            if (driver != player)
            {
                driver.result.Reset(player.result.race, mode);
                driver.result.trackID = player.result.trackID;
                driver.result.driver = driver.Name;
                driver.result.carName = driver.car != null ? driver.car.Name : "";
            }
            driver.result.numberOfLaps = numberOfLaps;
            Transform grid = transform.Find("Grid/" + slot);
            if (driver.car != null && grid != null)
            {
                driver.car.SetPosition(grid.position, grid.rotation, 0f);
            }
        }

        /// <summary>
        /// Brings the drivers of those ids in, each parked in its car by the track until the race
        /// is ready.
        /// </summary>
        protected void InitParkingMode(string[] ids)
        {
            foreach (string id in ids)
            {
                Driver driver = GM.Instance.GetDriver(GetLimitedCarType(id, carTypes[0]), id);
                if (driver != null && !drivers.Contains(driver))
                {
                    drivers.Add(driver);
                    driver.AI = AIMode.Parking;
                }
            }
        }

        /// <summary>
        /// The kind of car limitedRaceNpcList gives the driver, or def.
        /// </summary>
        protected Driver.CarType GetLimitedCarType(string id, Driver.CarType def)
        {
            foreach (string entry in limitedRaceNpcList)
            {
                string[] parts = entry.Split(',');
                if (parts[0] == id && parts.Length > 1)
                {
                    return parts[1].ToEnum<Driver.CarType>();
                }
            }
            return def;
        }

        /// <summary>
        /// Whether the driver's car meets the event's limitations.
        /// </summary>
        protected bool ValidateCar(Driver driver)
        {
            if (driver == null || driver.car == null)
            {
                return false;
            }
            string key = string.Format("events.{0}_{1}.limitations", RaceManager.Instance.TrackID, name.Replace("(Clone)", ""));
            string limitations = I18n.Instance.ContainsKey(key) ? key.i18n() : "";
            return EventCard.IsValidRace(driver, limitations, false).Length == 0;
        }

        protected int GetStartLine()
        {
            return 0;
        }

        protected int GetFirstCheckpoint()
        {
            return checkpoints.Count > 1 ? 1 : 0;
        }
    }
}
