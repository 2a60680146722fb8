using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The game mode of the level. A level starts in the mode GM.travelToGameMode asks for; each
    /// switch raises the game events "ChangeGameMode" with the new mode's name and then
    /// "GameModeChanged". In the garage the player's car stands on its garage place.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        public enum Mode
        {
            NONE,
            GARAGE,
            DRIVE,
            RACE,
            PARKING,
            SHOP,
            HOME,
            PHOTO
        }

        /// <summary>
        /// The player walking or driving in the level, set in the scene.
        /// </summary>
        public PlayerController player;
        /// <summary>
        /// The roots of what the drive and the garage mode show; tow places hang under driveMode.
        /// </summary>
        public GameObject driveMode;
        public GameObject garageMode;

        private Mode activeMode = Mode.NONE;
        private Mode previousMode = Mode.NONE;

        public Mode ActiveMode
        {
            get { return activeMode; }
        }

        public Mode PreviousMode
        {
            get { return previousMode; }
        }

        private void Awake()
        {
            GM.Instance.gameController = this;
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvent;
        }

        /// <summary>
        /// "Race" (the garage's race button, the map's backyard) takes the player to the races of
        /// the level, "GoGarage" (leaving a track without a car) to the garage.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "Race")
            {
                SwitchMode(Mode.RACE, false);
            }
            else if (eventName == "GoGarage")
            {
                SwitchMode(Mode.GARAGE, true);
            }
        }

        /// <summary>
        /// "Drive" (leaving a track in the car) puts the player on the road, "Home" (driving in at
        /// the motel) at home; "Discover" (driving in at a place's entry) makes the place known on
        /// the map.
        /// </summary>
        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "Drive")
            {
                SwitchMode(Mode.DRIVE, false);
            }
            else if (eventName == "Home")
            {
                SwitchMode(Mode.HOME, false);
            }
            else if (eventName == "Discover")
            {
                Profile.Instance.Discover(data);
            }
        }

        private void Start()
        {
            SetMode(GM.Instance.travelToGameMode);
        }

        /// <summary>
        /// Switches to the mode; with showGarage the player's car stands in the garage first.
        /// </summary>
        public void SwitchMode(Mode mode, bool showGarage, string carPosition = null, bool keepCar = false)
        {
            if (carPosition != null)
            {
                GM.Instance.travelToCarPosition = carPosition;
            }
            if (!keepCar && GM.Instance.Player.car != null && mode != Mode.GARAGE)
            {
                GM.Instance.Player.AI = Vehicle.AIMode.Player;
            }
            SetMode(mode);
        }

        public void SetMode(Mode mode)
        {
            if (mode == activeMode)
            {
                return;
            }
            previousMode = activeMode;
            activeMode = mode;
            // Saved with the profile: a player saved at home starts at home next time.
            Profile.lastMode = mode.ToString();
            foreach (Game game in FindObjectsOfType<Game>())
            {
                if (game.mode == previousMode)
                {
                    game.ExitGame();
                }
            }
            // Leaving the road takes its tow place and car away; they come back out on the road.
            if (previousMode == Mode.DRIVE && driveMode != null && garageMode != null)
            {
                TowPlaceManager.Instance.CleanupTowPlace();
            }
            // In the garage the player is out of the car, which stands parked with its engine off.
            if (mode == Mode.GARAGE && GM.Instance.Player.car != null)
            {
                ParkingManager.Instance.ParkCar(GM.Instance.Player.car);
                if (player != null)
                {
                    player.SetState(PlayerController.State.WALK);
                }
            }
            // Out on the road the player drives the car, from the place the travel names: in this
            // level, or else in the level the travel loads next.
            if (mode == Mode.DRIVE && player != null)
            {
                GameObject place = string.IsNullOrEmpty(GM.Instance.travelToCarPosition) ? null : GameObject.Find(GM.Instance.travelToCarPosition);
                if (place != null && GM.Instance.Player.car != null)
                {
                    GM.Instance.Player.car.SetPosition(place.transform.position, place.transform.rotation, 0f);
                    GM.Instance.travelToCarPosition = "";
                }
                player.SetState(PlayerController.State.DRIVE);
            }
            // The mission in progress is taken up in whatever mode the level starts, before a tow
            // job may appear; a new one is offered in the garage only.
            if (previousMode == Mode.NONE && mode != Mode.GARAGE)
            {
                MissionControl.Instance.Init();
                MissionControl.Instance.InitMission();
            }
            // Out on the road of a level with a garage a tow job appears, comes back or runs out.
            if (mode == Mode.DRIVE && driveMode != null && garageMode != null)
            {
                TowPlaceManager.Instance.Init();
                TowPlaceManager.Instance.ManageTowPlaces();
            }
            GM.Instance.Event(GameEventType.GAME, "ChangeGameMode", mode.ToString());
            foreach (Game game in FindObjectsOfType<Game>())
            {
                if (game.mode == mode)
                {
                    game.StartGame();
                }
            }
            GM.Instance.Event(GameEventType.GAME, "GameModeChanged", mode.ToString());
            // In the garage what belongs to the track closes ("Garage"), and the next mission is
            // offered, or the one in progress resumed.
            if (mode == Mode.GARAGE)
            {
                GM.Instance.Event(GameEventType.GAME, "Garage");
                MissionControl.Instance.Init();
                MissionControl.Instance.InitMission();
            }
        }
    }
}
