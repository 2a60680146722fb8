using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JALVIVIK.DirtyRace;
using JALVIVIK.Util;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK
{
    public enum GameEventType
    {
        UI,
        GAME,
        RACE,
        CAR,
        MENU
    }

    /// <summary>
    /// The game manager: delivers typed game events, shows the UI windows made from prefabs under
    /// Resources/UI, loads levels and holds the player's Driver. Lives on a kept root object,
    /// made on first use when the scene has none.
    /// </summary>
    public class GM : MonoBehaviour
    {
        public delegate void GameEvent(string eventName, string data);

        public static event GameEvent OnUIEvent;
        public static event GameEvent OnGameEvent;
        public static event GameEvent OnRaceEvent;
        public static event GameEvent OnCarEvent;

        public const string VersionNumber = "1.0.15";
        public const int CurrentRevision = 15;

        public const double OneSecond = 1.0;
        public const double OneMinute = 60.0 * OneSecond;
        public const double OneHour = 60.0 * OneMinute;
        public const double OneDay = 24.0 * OneHour;

        /// <summary>
        /// Profile.time 0 is 08:00 of the first day, the hour the sky is started at
        /// (TimeOfDayManager.SetProfileTime).
        /// </summary>
        private const double StartHour = 8.0;

        /// <summary>
        /// Real minutes a game day lasts: the sky's cycle length that TimeOfDayManager sets.
        /// </summary>
        private const double RealMinutesPerDay = 60.0;

        public enum TimeOfDayEnum
        {
            DAY,
            SUNSET,
            NIGHT,
            DAWN
        }

        private const string uiPath = "UI/";

        private static GM instance;

        public Driver Player;
        public Shop Shop = new Shop();
        public Newspaper Newspaper = new Newspaper();
        public GameController gameController;
        public GameController.Mode travelToGameMode = GameController.Mode.GARAGE;
        public Dictionary<string, CarLogic> loadedCars = new Dictionary<string, CarLogic>();
        public string travelToTrack = "";
        public string travelToCarPosition = "";
        /// <summary>
        /// The bosses of the tracks: racers met only once the player has beaten them.
        /// </summary>
        public List<string> trackBosses = new List<string>();

        private readonly Dictionary<string, Driver> drivers = new Dictionary<string, Driver>();

        private TimeOfDayEnum timeOfDay = TimeOfDayEnum.DAY;

        private struct DelayedEvent
        {
            public float due;
            public GameEventType type;
            public string name;
            public string data;
        }

        private readonly List<DelayedEvent> delayedEvents = new List<DelayedEvent>();
        private readonly Dictionary<string, GameObject> windows = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, GameObject> uis = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, GameObject> popups = new Dictionary<string, GameObject>();
        private readonly List<PlayerController.MenuButtonHandler> menuButtonHandlers = new List<PlayerController.MenuButtonHandler>();
        private int menuRefCount;

        public static GM Instance
        {
            get
            {
                if (instance == null)
                {
                    new GameObject("GM").AddComponent<GM>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The number of menus open. The game pauses and its sounds are muted while one is open,
        /// and runs again when the last one closes (each menu puts its own volume back).
        /// </summary>
        public int MenuRefCount
        {
            get { return menuRefCount; }
            set
            {
                int previous = menuRefCount;
                menuRefCount = Mathf.Max(0, value);
                if (previous == 0 && menuRefCount > 0)
                {
                    AudioManager.Instance.ToggleMuteSFX(true);
                    UnityEngine.Time.timeScale = 0f;
                }
                else if (previous > 0 && menuRefCount == 0)
                {
                    UnityEngine.Time.timeScale = 1f;
                }
            }
        }

        /// <summary>
        /// Seconds of play since the game started.
        /// </summary>
        public float Time
        {
            get { return UnityEngine.Time.time; }
        }

        /// <summary>
        /// The hour of the game day (0 to 24) that Profile.time has reached.
        /// </summary>
        public float Clock
        {
            get { return (float)((Profile.time + StartHour * OneHour) % OneDay / OneHour); }
        }

        /// <summary>
        /// A click on the world counts while no menu, window or popup that takes the menu button
        /// is open.
        /// </summary>
        public bool IsValidClick
        {
            get { return menuButtonHandlers.Count == 0; }
        }

        /// <summary>
        /// The part of the day the sky shows; setting it raises the game event "TimeOfDay" with its
        /// name.
        /// </summary>
        public TimeOfDayEnum TimeOfDay
        {
            get { return timeOfDay; }
            set
            {
                timeOfDay = value;
                Event(GameEventType.GAME, "TimeOfDay", value.ToString());
            }
        }

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            Player = new GameObject("Player").AddComponent<Driver>();
            Player.isPlayer = true;
            Player.transform.SetParent(transform);
        }

        private void Update()
        {
            // The game clock runs while the game does: a day in RealMinutesPerDay.
            Profile.time += UnityEngine.Time.deltaTime * OneDay / (RealMinutesPerDay * 60.0);
            for (int i = 0; i < delayedEvents.Count; i++)
            {
                DelayedEvent e = delayedEvents[i];
                if (e.due <= Time)
                {
                    delayedEvents.RemoveAt(i--);
                    Deliver(e.type, e.name, e.data);
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape) && menuButtonHandlers.Count > 0)
            {
                menuButtonHandlers[menuButtonHandlers.Count - 1]();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && gameController != null)
            {
                ShowModeMenu(gameController.ActiveMode);
            }
        }

        /// <summary>
        /// The menu button with nothing open that takes it opens the menu of the game mode: the
        /// race menu in a race, the free-ride menu (MainMenu) in the garage and on the road.
        /// </summary>
        private void ShowModeMenu(GameController.Mode mode)
        {
            if (mode == GameController.Mode.RACE)
            {
                ShowWindow("RaceMenu");
            }
            else if (mode == GameController.Mode.GARAGE || mode == GameController.Mode.DRIVE)
            {
                ShowWindow("MainMenu");
            }
        }

        /// <summary>
        /// Raises a game event now, or after delay seconds of play.
        /// </summary>
        public void Event(GameEventType type, string eventName, string data = "", float delay = 0f)
        {
            if (delay > 0f)
            {
                delayedEvents.Add(new DelayedEvent { due = Time + delay, type = type, name = eventName, data = data });
                return;
            }
            Deliver(type, eventName, data);
        }

        private void Deliver(GameEventType type, string eventName, string data)
        {
            GameEvent handlers = null;
            switch (type)
            {
                case GameEventType.UI:
                    // A popup is answered with an event named after its text; the answer closes it.
                    GameObject popup;
                    if (popups.TryGetValue(eventName, out popup))
                    {
                        popups.Remove(eventName);
                        Destroy(popup);
                    }
                    handlers = OnUIEvent;
                    break;
                case GameEventType.GAME:
                    handlers = OnGameEvent;
                    break;
                case GameEventType.RACE:
                    handlers = OnRaceEvent;
                    break;
                case GameEventType.CAR:
                    handlers = OnCarEvent;
                    break;
            }
            if (handlers != null)
            {
                handlers(eventName, data);
            }
            // The UI's buttons open and close windows by name and ask questions in popups; a UI
            // made with CreateUI is left to its own handlers, and closed on Hide.
            if (type == GameEventType.UI && eventName == "Hide" && uis.ContainsKey(data ?? ""))
            {
                DestroyUI(data);
            }
            else if (type == GameEventType.UI && !uis.ContainsKey(data ?? ""))
            {
                if (eventName == "Show")
                {
                    ShowWindow(data);
                }
                else if (eventName == "Popup")
                {
                    // A yes/no question by its key group, e.g. "common.quit"; answered as
                    // "common.quit.text" with "common.quit.no" or "common.quit.yes".
                    ShowPopup(data + ".title", data + ".text", data + ".no", data + ".yes");
                }
                else if (eventName == "Hide")
                {
                    HideWindow(data);
                }
            }
        }

        private GameObject Create(string name)
        {
            GameObject prefab = Resources.Load<GameObject>(uiPath + name);
            if (prefab == null)
            {
                Debug.LogError("No UI prefab " + uiPath + name);
                return null;
            }
            GameObject ui = Instantiate(prefab);
            ui.name = name;
            return ui;
        }

        /// <summary>
        /// Shows the named window, made from its prefab the first time, and returns it.
        /// </summary>
        public GameObject ShowWindow(string name)
        {
            GameObject window;
            if (!windows.TryGetValue(name, out window) || window == null)
            {
                window = Create(name);
                if (window == null)
                {
                    return null;
                }
                windows[name] = window;
            }
            window.SetActive(true);
            return window;
        }

        public void HideWindow(string name)
        {
            GameObject window;
            if (windows.TryGetValue(name, out window) && window != null)
            {
                window.SetActive(false);
            }
        }

        /// <summary>
        /// Makes a UI from its prefab, drawn above those of a lower order. With unique, a UI of
        /// that name that is already open is returned instead of a second one.
        /// </summary>
        public GameObject CreateUI(string name, int order = 0, bool unique = false)
        {
            GameObject ui;
            if (unique && uis.TryGetValue(name, out ui) && ui != null)
            {
                return ui;
            }
            ui = Create(name);
            if (ui != null)
            {
                Canvas canvas = ui.GetComponent<Canvas>();
                if (canvas != null)
                {
                    canvas.sortingOrder = order;
                }
                uis[name] = ui;
            }
            return ui;
        }

        public void DestroyUI(string name)
        {
            GameObject ui;
            if (uis.TryGetValue(name, out ui))
            {
                uis.Remove(name);
                if (ui != null)
                {
                    Destroy(ui);
                }
            }
        }

        /// <summary>
        /// Opens a popup; its answer comes back as a UI event named textKey with the answer's key.
        /// </summary>
        public void ShowPopup(string titleKey, string textKey, string answer1Key, string answer2Key = null)
        {
            // A popup already open under that key gives way to the new one.
            GameObject open;
            if (popups.TryGetValue(textKey, out open) && open != null)
            {
                Destroy(open);
            }
            GameObject popup = Create("Popup");
            popups[textKey] = popup;
            popup.GetComponent<Popup>().Init(titleKey, textKey, answer1Key, answer2Key);
        }

        /// <summary>
        /// Closes the popups that are open.
        /// </summary>
        public void HidePopup()
        {
            foreach (GameObject popup in popups.Values)
            {
                if (popup != null)
                {
                    Destroy(popup);
                }
            }
            popups.Clear();
        }

        /// <summary>
        /// Has the speaker say the dialog of that id, or with translate false a text as it is.
        /// </summary>
        public void Dialog(string speaker, string key, bool translate = true, float delay = 0f)
        {
            Event(GameEventType.UI, translate ? "Dialog" : "DialogNoTranslate", speaker.escape() + "," + key.escape(), delay);
        }

        /// <summary>
        /// Drops the dialogs waiting to be said.
        /// </summary>
        public void DialogClear()
        {
            Event(GameEventType.UI, "DialogClear");
        }

        /// <summary>
        /// Shows the message of that key to the player.
        /// </summary>
        public void Message(string key, float delay = 0f)
        {
            Event(GameEventType.UI, "Message", key, delay);
        }

        /// <summary>
        /// The named car, from the level or else loaded from the save; null when there is none.
        /// </summary>
        public CarLogic GetCar(string carName)
        {
            CarLogic car;
            if (string.IsNullOrEmpty(carName))
            {
                return null;
            }
            if (!loadedCars.TryGetValue(carName, out car) || car == null)
            {
                car = VFactory.Instance.LoadCar(carName);
                if (car == null)
                {
                    return null;
                }
                loadedCars[carName] = car;
            }
            return car;
        }

        /// <summary>
        /// Ids of the drivers of that skill (drivers.&lt;id&gt;.skill holds a Driver.Skills name), in
        /// random order; count of them, or all with -1.
        /// </summary>
        public string[] GetDriverNames(int count, Race.Skill skill)
        {
            var names = new List<string>();
            foreach (string id in I18n.Instance.Keys("drivers"))
            {
                string skillKey = "drivers." + id + ".skill";
                if (I18n.Instance.ContainsKey(skillKey) && IsOfSkill(skillKey.i18n().ToEnum<Driver.Skills>(), skill))
                {
                    names.Add(id);
                }
            }
            names.Shuffle();
            if (count >= 0 && names.Count > count)
            {
                names.RemoveRange(count, names.Count - count);
            }
            return names.ToArray();
        }

        private static bool IsOfSkill(Driver.Skills driverSkill, Race.Skill skill)
        {
            switch (skill)
            {
                case Race.Skill.AMATEUR_AND_PRO:
                    return driverSkill == Driver.Skills.AMATEUR || driverSkill == Driver.Skills.PRO;
            }
            return false;
        }

        /// <summary>
        /// A part's text of that kind: "id" names its type, "brand" its maker, and any other
        /// kind ("name") is looked up by the part's own name, e.g. vcomp.name.&lt;name&gt;.
        /// </summary>
        public string GetVCompData(string kind, VComp part)
        {
            string id;
            switch (kind)
            {
                case "id":
                    id = part.Id.ToString();
                    break;
                case "brand":
                    id = part.Brand.ToString();
                    break;
                default:
                    id = part.name;
                    break;
            }
            return string.Format("vcomp.{0}.{1}", kind, id).i18n();
        }

        /// <summary>
        /// Applies the profile's frame cap.
        /// </summary>
        public void ResetFPS()
        {
            Application.targetFrameRate = Profile.Instance.targetFPS;
        }

        /// <summary>
        /// Puts the list in a random order.
        /// </summary>
        public static void Randomize(List<string> list)
        {
            list.Shuffle();
        }

        /// <summary>
        /// Ids of every racer (drivers.&lt;id&gt;.skill set).
        /// </summary>
        public List<string> driverNames
        {
            get
            {
                var names = new List<string>();
                foreach (string id in I18n.Instance.Keys("drivers"))
                {
                    if (I18n.Instance.ContainsKey("drivers." + id + ".skill"))
                    {
                        names.Add(id);
                    }
                }
                return names;
            }
        }

        /// <summary>
        /// The racer of that id in the level, brought in with a car of the kind asked: with
        /// ownCar the racer's own (drivers.&lt;id&gt;.car), else the model race.cars.&lt;type&gt;
        /// gives. Null for an unknown id.
        /// </summary>
        public Driver GetDriver(Driver.CarType type, string id, bool ownCar = false)
        {
            Driver driver;
            if (drivers.TryGetValue(id, out driver) && driver != null)
            {
                return driver;
            }
            string skillKey = "drivers." + id + ".skill";
            if (!I18n.Instance.ContainsKey(skillKey))
            {
                return null;
            }
            driver = new GameObject("Driver_" + id).AddComponent<Driver>();
            driver.Id = id;
            driver.Name = ("drivers." + id + ".name").i18n();
            driver.Skill = skillKey.i18n().ToEnum<Driver.Skills>();
            driver.DefaultCar = ownCar ? ("drivers." + id + ".car").i18n() : ("race.cars." + type).i18n();
            CarLogic car = VFactory.Instance.CreateCar(driver.DefaultCar, "npc_" + id);
            if (car != null)
            {
                loadedCars[car.Name] = car;
                driver.car = car;
            }
            drivers[id] = driver;
            return driver;
        }

        /// <summary>
        /// Takes the racer and the racer's car out of the level.
        /// </summary>
        public void RemoveDriver(Driver driver)
        {
            if (driver == null || driver.isPlayer)
            {
                return;
            }
            drivers.Remove(driver.Id);
            if (driver.car != null)
            {
                RemoveCar(driver.car.Name, false);
            }
            Destroy(driver.gameObject);
        }

        /// <summary>
        /// Makes the named HUD from its prefab under Resources/UI.
        /// </summary>
        public GameObject AddHud(string name)
        {
            return CreateUI(name, 50, true);
        }

        /// <summary>
        /// The message box the messages show in, e.g. "MessageBoxRace" in the race game mode.
        /// </summary>
        public void SetMessageBox(string name)
        {
            Event(GameEventType.UI, "MessageBox", name);
        }

        /// <summary>
        /// Has the speaker say the dialog of that id with its [param] filled by value.
        /// </summary>
        public void DialogWithParam<T>(string speaker, string key, T value)
        {
            Event(GameEventType.UI, "Dialog", speaker.escape() + "," + key.escape() + "," + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).escape());
        }

        public void RegisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
        {
            menuButtonHandlers.Add(handler);
        }

        public void UnregisterMenuButtonHandler(PlayerController.MenuButtonHandler handler)
        {
            menuButtonHandlers.Remove(handler);
        }

        public void LoadLevel(string level)
        {
            // The player's car goes on to the next level without its driver: each level seats its own.
            if (Player.car != null)
            {
                Player.car.GetComponent<CarCockPitAnimator>().Driver = null;
            }
            windows.Clear();
            uis.Clear();
            popups.Clear();
            SceneManager.LoadScene(level);
        }

        /// <summary>
        /// Starts the game of a newly created profile: the player owns no car yet, and play begins
        /// in the garage.
        /// </summary>
        public void StartNewGame()
        {
            Player.RemoveCars();
            Player.Busy = false;
            travelToGameMode = GameController.Mode.GARAGE;
        }

        /// <summary>
        /// Takes the named car out of the level; with save the factory keeps it as it is.
        /// </summary>
        public void RemoveCar(string carName, bool save)
        {
            CarLogic car;
            if (loadedCars.TryGetValue(carName, out car))
            {
                loadedCars.Remove(carName);
                if (car != null)
                {
                    if (save)
                    {
                        VFactory.Instance.Save(car);
                    }
                    // Whoever sits in it gets out first, and stays in the level.
                    car.GetComponent<CarCockPitAnimator>().Driver = null;
                    Destroy(car.gameObject);
                }
            }
        }

        /// <summary>
        /// Writes what the machine reports about itself to systeminfo.txt beside the save.
        /// </summary>
        public static void GenerateSystemInfoFile()
        {
            var text = new StringBuilder();
            text.AppendLine("Version: " + VersionNumber);
            text.AppendLine("OS: " + SystemInfo.operatingSystem);
            text.AppendLine("CPU: " + SystemInfo.processorType + " x" + SystemInfo.processorCount + " @ " + SystemInfo.processorFrequency + " MHz");
            text.AppendLine("Memory: " + SystemInfo.systemMemorySize + " MB");
            text.AppendLine("GPU: " + SystemInfo.graphicsDeviceName + " (" + SystemInfo.graphicsDeviceType + ", " + SystemInfo.graphicsMemorySize + " MB)");
            text.AppendLine("Resolution: " + Screen.currentResolution);
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "systeminfo.txt"), text.ToString());
        }
    }
}
