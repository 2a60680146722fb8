using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Base of every mission, the component on a mission prefab that MissionControl loads. A
    /// subclass builds its steps (states) in Start; the mission enters them one after the other,
    /// passes them the game events and the game mode, and moves on when a step is complete. After
    /// the last step, or on Finish, the result is recorded through MissionControl and the reward is
    /// paid.
    /// </summary>
    public class Mission : MonoBehaviour
    {
        /// <summary>
        /// Saved as a number with the mission results; keep the order.
        /// </summary>
        public enum Result
        {
            FAILED,
            COMPLETED,
            SKIPPED,
            TIMEOUT,
            UNFINISHED
        }

        public enum TaskState
        {
            UNFINISHED,
            DONE,
            FAILED
        }

        /// <summary>
        /// One line of the mission's task list: its text and how far it is.
        /// </summary>
        public class Task
        {
            public string name;
            public TaskState state;

            public Task(string name, TaskState state)
            {
                this.name = name;
                this.state = state;
            }
        }

        /// <summary>
        /// The record of a mission's runs kept by MissionControl: how often it ended in each way,
        /// when the last run began and ended, and how it ended.
        /// </summary>
        public class SaveData
        {
            public int successes;
            public int fails;
            public int skips;
            public int timeouts;
            public double lastBegin;
            public double lastEnd;
            public Result lastResult;

            public SaveData(int successes, int fails, int skips, int timeouts, double lastBegin, double lastEnd, Result lastResult)
            {
                this.successes = successes;
                this.fails = fails;
                this.skips = skips;
                this.timeouts = timeouts;
                this.lastBegin = lastBegin;
                this.lastEnd = lastEnd;
                this.lastResult = lastResult;
            }
        }

        public string client = "";
        public float finishMoney;
        [HideInInspector] public string missionCar;
        [HideInInspector] public string activeCarLicense = "";
        [HideInInspector] public string requestedBrand = "";
        [HideInInspector] public string deliverPoi = "";
        [HideInInspector] public int requestedRacePoints;
        [HideInInspector] public Driver.CarType carTypeForEvent = Driver.CarType.RACE;
        [HideInInspector] public string[] opponents;
        public string[] requiredParts;
        public string[] requiredCars;
        [HideInInspector] public bool newspaperEnabled = true;

        [HideInInspector] public int stateId;
        [HideInInspector] public List<MissionState> states = new List<MissionState>();
        [HideInInspector] public Dictionary<string, TaskState> semaphores = new Dictionary<string, TaskState>();

        protected Driver player;
        protected MissionControl mc;

        private double startTime;
        // The deadline; 0 when the mission has no time limit.
        private double endTime;
        private string lastDialogId = "";
        private string lastUIButton = "";
        private string lastUIButtonAction = "";
        private bool loaded;
        private bool entered;
        // Set when the current state refused to be entered in the current mode; it is tried
        // again once the mode changes or the mission is initialised again.
        private bool waitForMode;
        // Events raised while a step enters or handles an event reach the mission at once; the
        // steps move on only after the outermost call.
        private bool advancing;
        private int dispatching;
        private Result result = Result.UNFINISHED;
        // The parts' state kept by SaveCarState, by serial.
        private readonly Dictionary<int, VProp> carState = new Dictionary<int, VProp>();

        public bool InfoShown { get; set; }

        public double StartTime
        {
            get { return startTime; }
        }

        private bool IsFinished
        {
            get { return result != Result.UNFINISHED; }
        }

        private GameController.Mode Mode
        {
            get { return GM.Instance.gameController.ActiveMode; }
        }

        private MissionState ActiveState
        {
            get { return entered && stateId < states.Count ? states[stateId] : null; }
        }

        private void Awake()
        {
            player = GM.Instance.Player;
            mc = MissionControl.Instance;
        }

        private void OnEnable()
        {
            GM.OnUIEvent += OnUIEvent;
            GM.OnGameEvent += OnGameEvent;
            GM.OnCarEvent += OnCarEvent;
            GM.OnRaceEvent += OnRaceEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= OnUIEvent;
            GM.OnGameEvent -= OnGameEvent;
            GM.OnCarEvent -= OnCarEvent;
            GM.OnRaceEvent -= OnRaceEvent;
        }

        /// <summary>
        /// A mission restored by Load keeps its start time; a new one starts now.
        /// </summary>
        protected virtual void Start()
        {
            if (!loaded)
            {
                startTime = Profile.time;
            }
        }

        private void Update()
        {
            Advance();
            MissionState state = ActiveState;
            if (state != null && !state.isComplete && !IsFinished)
            {
                dispatching++;
                try
                {
                    state.OnUpdate(Mode);
                }
                finally
                {
                    dispatching--;
                }
                Advance();
            }
        }

        /// <summary>
        /// Makes the mission ready for the current level: it takes the player again, tries the
        /// current step once more and puts the garage buttons back as the mission last set them.
        /// </summary>
        public virtual void Init()
        {
            player = GM.Instance.Player;
            mc = MissionControl.Instance;
            waitForMode = false;
            if (!string.IsNullOrEmpty(lastUIButtonAction))
            {
                GM.Instance.Event(GameEventType.UI, lastUIButtonAction, lastUIButton);
            }
        }

        /// <summary>
        /// Enters the current step, and moves to the next one as long as the current one is
        /// complete. After the last step the mission finishes.
        /// </summary>
        private void Advance()
        {
            if (advancing || dispatching > 0)
            {
                return;
            }
            advancing = true;
            try
            {
                AdvanceStates();
            }
            finally
            {
                advancing = false;
            }
        }

        private void AdvanceStates()
        {
            while (!IsFinished && stateId < states.Count)
            {
                MissionState state = states[stateId];
                if (!entered)
                {
                    if (waitForMode)
                    {
                        return;
                    }
                    if (!state.OnEnter(Mode))
                    {
                        waitForMode = true;
                        return;
                    }
                    entered = true;
                }
                if (!state.isComplete || IsFinished)
                {
                    return;
                }
                state.OnExit(Mode);
                // The mission stays at its last step when it finishes: the missions judge their
                // result by the step they are at.
                if (stateId == states.Count - 1)
                {
                    Finish();
                    return;
                }
                stateId++;
                entered = false;
            }
        }

        private void OnUIEvent(string eventName, string data)
        {
            ProcessEvent(GameEventType.UI, eventName, data);
        }

        private void OnGameEvent(string eventName, string data)
        {
            ProcessEvent(GameEventType.GAME, eventName, data);
        }

        private void OnCarEvent(string eventName, string data)
        {
            ProcessEvent(GameEventType.CAR, eventName, data);
        }

        private void OnRaceEvent(string eventName, string data)
        {
            ProcessEvent(GameEventType.RACE, eventName, data);
        }

        /// <summary>
        /// The current step gets every event first. Help and cancel requests are answered by the
        /// mission; a mode change or a progress check looks whether the mission is decided.
        /// </summary>
        private void ProcessEvent(GameEventType type, string eventName, string data)
        {
            if (IsFinished)
            {
                return;
            }
            dispatching++;
            try
            {
                DispatchEvent(type, eventName, data);
            }
            finally
            {
                dispatching--;
            }
            Advance();
        }

        private void DispatchEvent(GameEventType type, string eventName, string data)
        {
            bool modeChanged = type == GameEventType.GAME && eventName == "ChangeGameMode";
            if (modeChanged)
            {
                waitForMode = false;
            }
            MissionState state = ActiveState;
            if (state != null && !state.isComplete)
            {
                state.OnEvent(type, eventName, data);
                // Some steps take the mode change as the menu's event.
                if (modeChanged)
                {
                    state.OnEvent(GameEventType.MENU, eventName, data);
                }
            }
            if (type == GameEventType.UI)
            {
                if (eventName == "mission_help")
                {
                    if (HasHelp())
                    {
                        ActiveState.Help();
                    }
                    else
                    {
                        // Without a hint of the step, the last instruction is given again.
                        Dialog(string.IsNullOrEmpty(lastDialogId) ? "mission_nohelp" : lastDialogId, true, 0f, "charlie");
                    }
                }
                else if (eventName == "mission_cancel" && IsCancellable())
                {
                    Finish(true);
                }
            }
            if (modeChanged || (type == GameEventType.GAME && eventName == "CheckMissionProgress"))
            {
                CheckProgress();
            }
            // The order is filled with the car bought for it: one that suits it becomes the
            // mission car, unless the mission already has a car.
            if (type == GameEventType.CAR && eventName == "buy_car" && GM.Instance.GetCar(missionCar) == null)
            {
                CarLogic car = GM.Instance.GetCar(data);
                if (car != null && car.body != null && isCarSuitable(car.Name, car.carBrand, car.body.bodyClass, car.body.bodyVariant))
                {
                    missionCar = data;
                }
            }
        }

        /// <summary>
        /// Once the mission is decided (done or failed) the steps in between are skipped and its
        /// last step is entered. An undecided mission past its deadline finishes.
        /// </summary>
        private void CheckProgress()
        {
            if (IsFinished || !entered)
            {
                return;
            }
            if (IsMissionComplete() == TaskState.UNFINISHED)
            {
                if (endTime > 0 && Profile.time > endTime)
                {
                    Finish();
                }
                return;
            }
            if (stateId < states.Count - 1)
            {
                states[stateId].OnExit(Mode);
                stateId = states.Count - 1;
                entered = false;
            }
        }

        /// <summary>
        /// Ends the mission once: a completed mission pays finishMoney, and the result goes to
        /// MissionControl. Cancelling an undecided mission skips it, passing the deadline times it
        /// out, anything else fails it. True when the mission is completed.
        /// </summary>
        public virtual bool Finish(bool cancel = false)
        {
            if (IsFinished)
            {
                return result == Result.COMPLETED;
            }
            switch (IsMissionComplete())
            {
                case TaskState.DONE:
                    result = Result.COMPLETED;
                    break;
                case TaskState.FAILED:
                    result = Result.FAILED;
                    break;
                default:
                    if (cancel)
                    {
                        result = Result.SKIPPED;
                    }
                    else if (endTime > 0 && Profile.time > endTime)
                    {
                        result = Result.TIMEOUT;
                    }
                    else
                    {
                        result = Result.FAILED;
                    }
                    break;
            }
            if (result == Result.COMPLETED && finishMoney > 0f)
            {
                player.Balance += finishMoney;
            }
            mc.CompleteMission(name, result);
            return result == Result.COMPLETED;
        }

        /// <summary>
        /// The offer is taken: the mission runs from now, until the deadline that
        /// mission.&lt;name&gt;.timelimit gives in days, if there is one.
        /// </summary>
        public void Accept()
        {
            startTime = Profile.time;
            endTime = 0;
            string limitKey = "mission." + name + ".timelimit";
            if (I18n.Instance.ContainsKey(limitKey))
            {
                endTime = startTime + float.Parse(I18nExtension.i18n(limitKey), CultureInfo.InvariantCulture) * GM.OneDay;
            }
            GM.Instance.Event(GameEventType.UI, "mission_updated");
        }

        /// <summary>
        /// Done when every semaphore is done, failed when one has failed.
        /// </summary>
        public virtual TaskState IsMissionComplete()
        {
            if (semaphores.Count == 0)
            {
                return TaskState.UNFINISHED;
            }
            TaskState state = TaskState.DONE;
            foreach (TaskState value in semaphores.Values)
            {
                if (value == TaskState.FAILED)
                {
                    return TaskState.FAILED;
                }
                if (value != TaskState.DONE)
                {
                    state = TaskState.UNFINISHED;
                }
            }
            return state;
        }

        /// <summary>
        /// One task per semaphore, titled mission.task.&lt;semaphore&gt;.
        /// </summary>
        public virtual Task[] GetTasklist()
        {
            var tasklist = new List<Task>();
            foreach (KeyValuePair<string, TaskState> semaphore in semaphores)
            {
                tasklist.Add(new Task(I18nExtension.i18n("mission.task." + semaphore.Key), semaphore.Value));
            }
            return tasklist.ToArray();
        }

        public TaskState GetSemaphoreValue(string semaphore)
        {
            TaskState value;
            return semaphores.TryGetValue(semaphore, out value) ? value : TaskState.UNFINISHED;
        }

        public void SetSemaphoreValue(string semaphore, TaskState value)
        {
            semaphores[semaphore] = value;
        }

        public virtual bool IsCancellable()
        {
            return !IsFinished;
        }

        /// <summary>
        /// Whether the race lobby runs the mission's race event as a practice.
        /// </summary>
        public virtual bool IsPractice()
        {
            return false;
        }

        /// <summary>
        /// Whether the race lobby keeps its other events closed while the mission runs.
        /// </summary>
        public virtual bool BlocksRaceEvents()
        {
            return false;
        }

        public virtual bool IsJobEnabled()
        {
            return true;
        }

        /// <summary>
        /// The world's buttons, such as the map, take clicks unless the mission switched the
        /// garage buttons off.
        /// </summary>
        public virtual bool AllowButtons()
        {
            return lastUIButtonAction != "button_disable";
        }

        public virtual bool AllowToBuy(Ad ad, bool dialog = false)
        {
            return true;
        }

        public virtual bool AllowToSell(VComp comp, bool dialog = false)
        {
            return true;
        }

        public virtual bool AllowPartToRemove(VComp comp, bool dialog = false)
        {
            return true;
        }

        public virtual bool AllowPartToFix(VComp comp, bool dialog = false)
        {
            return true;
        }

        /// <summary>
        /// Whether the player owns a car.
        /// </summary>
        public bool CheckPlayerCars()
        {
            return player.NumberOfCars > 0;
        }

        public virtual bool HasHelp()
        {
            MissionState state = ActiveState;
            return state != null && state.HasHelp();
        }

        /// <summary>
        /// The mission car may not be sold while the mission runs.
        /// </summary>
        public virtual bool AllowToSell(CarLogic car, bool dialog = false)
        {
            return string.IsNullOrEmpty(missionCar) || car.Name != missionCar;
        }

        /// <summary>
        /// A car suits the mission when it is of the requested brand, if one is requested.
        /// </summary>
        public virtual bool isCarSuitable(string carname, string carbrand, BodyClass bodyclass, BodyVariant bodyvariant)
        {
            return string.IsNullOrEmpty(requestedBrand) || carbrand == requestedBrand;
        }

        /// <summary>
        /// The race event the mission offers in the race lobby; none unless a mission has one.
        /// </summary>
        public virtual string GetRaceEvent()
        {
            return "";
        }

        /// <summary>
        /// The place the map marks for the mission: the track of its race event, the part of the
        /// event id before the first '_'.
        /// </summary>
        public virtual string GetMapPlace()
        {
            string raceEvent = GetRaceEvent();
            int index = raceEvent.IndexOf('_');
            return index > 0 ? raceEvent.Substring(0, index) : raceEvent;
        }

        /// <summary>
        /// The part of the mission's localisation keys, mission.&lt;key&gt;.*; the mission's own name
        /// unless a mission chooses a template.
        /// </summary>
        public virtual string GetTemplateKey()
        {
            return name;
        }

        public virtual string GetDescription()
        {
            return I18nExtension.i18n("mission." + GetTemplateKey() + ".description");
        }

        public string GetDescriptionTitle()
        {
            return I18nExtension.i18n("mission." + GetTemplateKey() + ".title");
        }

        public string GetClient()
        {
            return client;
        }

        public string GetNumberplate()
        {
            return activeCarLicense;
        }

        public string GetPrize(bool withDecimals)
        {
            return I18n.Currency(finishMoney, withDecimals);
        }

        /// <summary>
        /// The days left until the deadline, or mission.info.notimelimit without one.
        /// </summary>
        public string GetTimeLimit()
        {
            if (endTime <= 0)
            {
                return I18nExtension.i18n("mission.info.notimelimit");
            }
            double daysLeft = System.Math.Max(0.0, (endTime - Profile.time) / GM.OneDay);
            return I18nExtension.i18n("mission.info.timelimit", daysLeft);
        }

        /// <summary>
        /// Switches the garage buttons on or off; the choice is kept so that Init can put it back.
        /// </summary>
        public void SetGarageButtons(bool enable)
        {
            SetButton(enable ? "button_enable" : "button_disable", "GarageButtons");
        }

        public void EnableGarageButtons()
        {
            SetGarageButtons(true);
        }

        /// <summary>
        /// Switches the garage buttons off, after delay seconds when one is given.
        /// </summary>
        public void DisableGarageButtons(float delay = 0f)
        {
            SetButton("button_disable", "GarageButtons", delay);
        }

        /// <summary>
        /// Sends a button action ("button_enable", "button_disable") for the named button; the
        /// last one is kept so that Init can send it again.
        /// </summary>
        public void SetButton(string action, string button, float delay = 0f)
        {
            lastUIButton = button;
            lastUIButtonAction = action;
            GM.Instance.Event(GameEventType.UI, action, button, delay);
        }

        /// <summary>
        /// Switches one button on or off, after delay seconds.
        /// </summary>
        public void EnableButton(string button, float delay, bool enable)
        {
            GM.Instance.Event(GameEventType.UI, enable ? "button_enable" : "button_disable", button, delay);
        }

        /// <summary>
        /// Makes a button flash after delay seconds to show the player where to go on; with
        /// enable it is switched on too, so that it can be pressed.
        /// </summary>
        public void FlashButton(string button, float delay, bool enable = false)
        {
            if (enable)
            {
                EnableButton(button, delay, true);
            }
            GM.Instance.Event(GameEventType.UI, "button_flash", button, delay);
        }

        /// <summary>
        /// Marks a newspaper ad for the player, or takes the mark off.
        /// </summary>
        public void MarkNewspaperAd(string adId, bool marked)
        {
            Ad ad = GM.Instance.Newspaper.Get(adId);
            if (ad != null)
            {
                ad.favorite = marked;
            }
        }

        /// <summary>
        /// Keeps the state of every part of the car, to be put back by LoadCarState.
        /// </summary>
        public void SaveCarState(CarLogic car)
        {
            carState.Clear();
            if (car == null)
            {
                return;
            }
            foreach (VComp part in car.Parts)
            {
                carState[part.serial] = part.GetProp();
            }
        }

        /// <summary>
        /// Puts back the state SaveCarState kept of the car's parts, undoing what happened to it
        /// since; with forget the kept state is dropped, so it is put back only once.
        /// </summary>
        public void LoadCarState(CarLogic car, bool forget)
        {
            if (car == null)
            {
                return;
            }
            foreach (VComp part in car.Parts)
            {
                VProp prop;
                if (carState.TryGetValue(part.serial, out prop))
                {
                    part.SetProp(prop);
                }
            }
            if (forget)
            {
                carState.Clear();
            }
        }

        /// <summary>
        /// Closes the dialogs on screen and those waiting.
        /// </summary>
        public void DialogClear()
        {
            GM.Instance.Event(GameEventType.UI, "DialogClear");
        }

        /// <summary>
        /// Says a text or, when translate, the dialog of that id; the speaker is the client unless
        /// another is named. The id of the last translated dialog is kept with the progress.
        /// </summary>
        public void Dialog(string text, bool translate = true, float delay = 0f, string speaker = null)
        {
            if (translate)
            {
                lastDialogId = text;
            }
            GM.Instance.Dialog(speaker ?? client, text, translate, delay);
        }

        /// <summary>
        /// Offers a choice of two answers; each answer raises its UI event.
        /// </summary>
        public void Dialog(string text, string answer1Key, string answer1Event, string answer2Key, string answer2Event, float delay, string speaker)
        {
            string data = string.Join(",", new string[] { (speaker ?? client).escape(), text.escape(), answer1Key, answer1Event, answer2Key, answer2Event });
            GM.Instance.Event(GameEventType.UI, "Mission", data, delay);
        }

        /// <summary>
        /// A passing remark: a text already translated, not kept as the mission's last dialog.
        /// </summary>
        public void SpeechBubble(string text, float delay, string speaker)
        {
            GM.Instance.Dialog(speaker, text, false, delay);
        }

        /// <summary>
        /// The progress of the mission, written under the keys Profile's converter uses, with the
        /// semaphores and the order's details.
        /// </summary>
        public virtual VProp Save()
        {
            var prop = new VProp();
            prop.SetString("name", name);
            prop.SetFloat("startTime", (float)startTime);
            prop.SetFloat("endTime", (float)endTime);
            prop.SetString("lastDialogId", lastDialogId);
            prop.SetString("lastUIButton", lastUIButton);
            prop.SetString("lastUIButtonAction", lastUIButtonAction);
            prop.SetInt("stateId", stateId);
            prop.SetString("client", client);
            prop.SetString("missionCar", missionCar);
            prop.SetString("activeCarLicense", activeCarLicense);
            prop.SetString("requestedBrand", requestedBrand);
            prop.SetString("deliverPoi", deliverPoi);
            prop.SetFloat("finishMoney", finishMoney);
            prop.SetInt("requestedRacePoints", requestedRacePoints);
            var semaphoreValues = new List<string>();
            foreach (KeyValuePair<string, TaskState> semaphore in semaphores)
            {
                semaphoreValues.Add(semaphore.Key + ":" + (int)semaphore.Value);
            }
            prop.SetString("semaphores", string.Join(",", semaphoreValues));
            return prop;
        }

        /// <summary>
        /// Restores the progress Save wrote, before the mission starts. False when the data is of
        /// another mission.
        /// </summary>
        public virtual bool Load(VProp prop)
        {
            if (prop.GetString("name", "") != name)
            {
                return false;
            }
            startTime = prop.GetFloat("startTime", 0f);
            endTime = prop.GetFloat("endTime", 0f);
            lastDialogId = prop.GetString("lastDialogId", "");
            lastUIButton = prop.GetString("lastUIButton", "");
            lastUIButtonAction = prop.GetString("lastUIButtonAction", "");
            stateId = prop.GetInt("stateId", 0);
            client = prop.GetString("client", client);
            missionCar = prop.GetString("missionCar", missionCar);
            activeCarLicense = prop.GetString("activeCarLicense", activeCarLicense);
            requestedBrand = prop.GetString("requestedBrand", requestedBrand);
            deliverPoi = prop.GetString("deliverPoi", deliverPoi);
            finishMoney = prop.GetFloat("finishMoney", finishMoney);
            requestedRacePoints = prop.GetInt("requestedRacePoints", requestedRacePoints);
            semaphores.Clear();
            // "name:state,name:state", the state as its number
            foreach (string entry in prop.GetString("semaphores", "").Split(','))
            {
                string[] pair = entry.Split(':');
                if (pair.Length == 2)
                {
                    semaphores[pair[0]] = (TaskState)int.Parse(pair[1], CultureInfo.InvariantCulture);
                }
            }
            loaded = true;
            return true;
        }
    }
}
