using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The garage mode's icons and the work they do on the player's active car: the workshop
    /// (mechanic mode Editing) with the lift, taking parts off into the garage's storage and
    /// fitting stored ones onto their mounts, repairs, oil, water, tyre pressure, ignition timing,
    /// the wash and the paint. After each piece of work it raises the event the missions wait for.
    /// The missions switch the icons on and off by name ("GarageButtons" for all of them) and make
    /// one flash until it is pressed or switched off.
    /// </summary>
    public class Garage : MonoBehaviour
    {
        public enum MechanicMode
        {
            Normal,
            Editing
        }

        /// <summary>
        /// The icons the missions switch and flash by name.
        /// </summary>
        public Button[] buttons;
        /// <summary>
        /// The garage's icons, shown in the garage outside the workshop, and the workshop's.
        /// </summary>
        public GameObject mainIcons;
        public GameObject serviceIcons;
        /// <summary>
        /// Shown while the car is up on the lift: the car's parts and the stored parts, each list
        /// with its first child as the template of a row.
        /// </summary>
        public GameObject carWindow;
        public Transform partList;
        public Transform storedList;
        /// <summary>
        /// The storage, opened and closed by its icon.
        /// </summary>
        public GameObject storageWindow;
        public Transform storageList;
        /// <summary>
        /// The panels Check opens one at a time, by name (Oil, Air, Timing, Paint).
        /// </summary>
        public GameObject[] panels;
        public Slider pressure;
        public Slider timing;
        /// <summary>
        /// The body colours the paint shop offers, in turn.
        /// </summary>
        public Color[] colors;
        public float liftHeight = 1.8f;
        /// <summary>
        /// A repair costs repairPrice for a part in ruins, less for one in better condition; a
        /// paint job paintPrice.
        /// </summary>
        public float repairPrice = 500f;
        public float paintPrice = 300f;
        public float flashTime = 0.4f;

        private MechanicMode mode = MechanicMode.Normal;
        private bool inGarage;
        private int nextColor;
        private readonly List<Button> flashing = new List<Button>();

        private CarLogic Car
        {
            get { return GM.Instance.Player.car; }
        }

        private static ParkingHouse Storage
        {
            get { return ParkingManager.Instance.GetParkingHouse("garage"); }
        }

        private void Awake()
        {
            foreach (Button button in buttons)
            {
                Button pressed = button;
                pressed.onClick.AddListener(() => Flash(pressed, false));
            }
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

        private void Update()
        {
            bool on = Mathf.Repeat(Time.time, 2f * flashTime) < flashTime;
            foreach (Button button in flashing)
            {
                button.image.enabled = on;
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "button_enable":
                case "button_disable":
                    foreach (Button button in buttons)
                    {
                        if (data == "GarageButtons" || button.name == data)
                        {
                            button.interactable = eventName == "button_enable";
                            Flash(button, button.interactable && flashing.Contains(button));
                        }
                    }
                    break;
                case "button_flash":
                    foreach (Button button in buttons)
                    {
                        if (button.name == data)
                        {
                            Flash(button, true);
                        }
                    }
                    break;
                case "SetMechanicMode":
                    SetMechanicMode(data.ToEnum<MechanicMode>());
                    break;
                // What is bought goes into the storage.
                case "newspaper_ad_bought":
                    if (carWindow.activeSelf || storageWindow.activeSelf)
                    {
                        Refresh();
                    }
                    break;
                // The end of a mission brings the car down.
                case "carlift_position_down":
                    SetLift(false);
                    break;
            }
        }

        /// <summary>
        /// Leaving the garage leaves the workshop.
        /// </summary>
        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "ChangeGameMode")
            {
                inGarage = data == GameController.Mode.GARAGE.ToString();
                if (!inGarage)
                {
                    SetMechanicMode(MechanicMode.Normal);
                }
                mainIcons.SetActive(inGarage && mode == MechanicMode.Normal);
            }
        }

        private void Flash(Button button, bool flash)
        {
            flashing.Remove(button);
            button.image.enabled = true;
            if (flash)
            {
                flashing.Add(button);
            }
        }

        /// <summary>
        /// Into the workshop (Editing) or out of it (Normal), raising NewMechanicMode; leaving it
        /// brings the car down, closes what is open and raises garage_no_service.
        /// </summary>
        public void SetMechanicMode(MechanicMode next)
        {
            if (next == mode)
            {
                return;
            }
            if (next == MechanicMode.Normal)
            {
                SetLift(false);
                Check("");
                if (storageWindow.activeSelf)
                {
                    ToggleStorage();
                }
            }
            mode = next;
            mainIcons.SetActive(inGarage && mode == MechanicMode.Normal);
            serviceIcons.SetActive(mode == MechanicMode.Editing);
            GM.Instance.Event(GameEventType.UI, "NewMechanicMode", mode.ToString());
            if (mode == MechanicMode.Normal)
            {
                GM.Instance.Event(GameEventType.UI, "garage_no_service");
            }
        }

        /// <summary>
        /// The car card, and UI car_info.
        /// </summary>
        public void ShowCarInfo()
        {
            GM.Instance.ShowWindow("CarInfo");
            GM.Instance.Event(GameEventType.UI, "car_info");
        }

        /// <summary>
        /// The workshop's newspaper opens while the mission lets the player buy in it.
        /// </summary>
        public void ShowNewspaper()
        {
            Mission mission = MissionControl.Instance.Mission;
            if (mission != null && !mission.newspaperEnabled)
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                return;
            }
            GM.Instance.Event(GameEventType.UI, "Show", "Newspaper");
        }

        /// <summary>
        /// The lift up or down; up, the car is worked on and its parts and the stored ones are
        /// listed. Raises carlift_position_up or carlift_position_down, then CarLift "Raised" or
        /// "Lowered".
        /// </summary>
        public void Lift()
        {
            SetLift(Car != null && Car.EditMode != CarEditMode.LIFT);
        }

        private void SetLift(bool up)
        {
            CarLogic car = Car;
            if (car == null || up == (car.EditMode == CarEditMode.LIFT))
            {
                return;
            }
            car.EditMode = up ? CarEditMode.LIFT : CarEditMode.NONE;
            ParkingManager.Instance.ParkCar(car);
            if (up)
            {
                car.transform.position += Vector3.up * liftHeight;
                Refresh();
            }
            carWindow.SetActive(up);
            GM.Instance.Event(GameEventType.UI, up ? "carlift_position_up" : "carlift_position_down");
            GM.Instance.Event(GameEventType.UI, "CarLift", up ? "Raised" : "Lowered");
        }

        /// <summary>
        /// Lists the car's parts, each with Remove and Fix, and the stored ones, each with Fit,
        /// and the storage.
        /// </summary>
        private void Refresh()
        {
            IEnumerable<VComp> stored = GM.Instance.Player.GetFromInventory(null);
            Fill(partList, Car != null ? Car.Parts : new VComp[0]);
            Fill(storedList, stored);
            Fill(storageList, stored);
        }

        /// <summary>
        /// A row for each part, made from the list's template and named after the part; its
        /// buttons do the work they are named after on the part.
        /// </summary>
        private void Fill(Transform list, IEnumerable<VComp> parts)
        {
            Transform template = list.GetChild(0);
            var rows = new List<Transform>();
            foreach (Transform row in list)
            {
                if (row != template)
                {
                    rows.Add(row);
                }
            }
            foreach (Transform row in rows)
            {
                row.SetParent(null);
                Destroy(row.gameObject);
            }
            foreach (VComp part in parts)
            {
                Transform row = Instantiate(template, list);
                row.name = part.name;
                string key = "vcomp.name." + part.name;
                row.GetComponentInChildren<Text>(true).text = string.Format("{0} {1:0}%", I18n.Instance.ContainsKey(key) ? key.i18n() : part.name, part.Modifier * 100f);
                foreach (Button button in row.GetComponentsInChildren<Button>(true))
                {
                    VComp worked = part;
                    string work = button.name;
                    button.onClick.AddListener(() => Work(work, worked));
                }
                row.gameObject.SetActive(true);
            }
        }

        private void Work(string work, VComp part)
        {
            switch (work)
            {
                case "Remove":
                    if (MissionControl.Instance.Mission == null || MissionControl.Instance.Mission.AllowPartToRemove(part, true))
                    {
                        TakeOff(part);
                    }
                    break;
                case "Fix":
                    Fix(part);
                    break;
                // The stored part as it is now: a bought one is kept only in the save.
                case "Fit":
                    Fit(VFactory.Instance.GetPart(part.serial));
                    break;
            }
            Refresh();
        }

        /// <summary>
        /// Takes the part, with the parts on it, off the car into the storage; raises CAR
        /// remove_part with its kind and UI remove_component with the serials.
        /// </summary>
        private void TakeOff(VComp part)
        {
            CarLogic car = Car;
            var serials = new List<string>();
            foreach (VComp each in part.Parts)
            {
                serials.Add(each.serial.ToString());
            }
            part.transform.SetParent(null);
            Storage.AddItemToStore(null, part);
            Destroy(part.gameObject);
            Changed(car);
            GM.Instance.Event(GameEventType.CAR, "remove_part", part.Id.ToString());
            GM.Instance.Event(GameEventType.UI, "remove_component", string.Join(",", serials));
        }

        /// <summary>
        /// Fits the stored part where the car's data mounts a part of its kind: a free place, or
        /// else in place of the part there, which goes into the storage. Not on a part it does
        /// not fit. Raises UI install_component with its serial.
        /// </summary>
        private void Fit(VComp part)
        {
            CarLogic car = Car;
            VComp parent;
            string mount;
            VComp taken;
            if (!FindPlace(car, part, out parent, out mount, out taken) || (parent != null && part.CheckCompatibility(parent) != Compatibility.Compatible))
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                return;
            }
            if (taken != null)
            {
                TakeOff(taken);
            }
            Storage.RemoveItemFromStore(part.serial);
            if (parent != null)
            {
                VFactory.Mount(part, parent, mount);
            }
            else
            {
                part.parentSerial = 0;
                part.MountPoint = "";
                part.transform.SetParent(car.transform, false);
            }
            Changed(car);
            GM.Instance.Event(GameEventType.UI, "install_component", part.serial.ToString());
        }

        /// <summary>
        /// The car's data lists each part as "mount path, kind, name, brand": a part of the kind
        /// goes on a part of the kind the path's parent is, at the mount the path ends in, or on
        /// the car itself for a path without a parent. Finds such a place that is free, else the
        /// first one, with the part on it in taken; false when the car has none.
        /// </summary>
        private static bool FindPlace(CarLogic car, VComp part, out VComp parent, out string mount, out VComp taken)
        {
            parent = null;
            mount = "";
            taken = null;
            var kinds = new Dictionary<string, string>();
            var places = new List<string>();
            foreach (string line in Resources.Load<TextAsset>("Cars/" + car.blueprint).text.Split('\n'))
            {
                string[] fields = line.Trim().Split(' ');
                if (fields.Length == 4)
                {
                    kinds[fields[0]] = fields[1];
                    if (fields[1] == part.Id.ToString())
                    {
                        places.Add(fields[0]);
                    }
                }
            }
            var counted = new List<VComp>();
            var seen = new List<string>();
            bool found = false;
            foreach (string path in places)
            {
                int slash = path.LastIndexOf('/');
                foreach (VComp on in slash < 0 ? new VComp[] { null } : car.Parts)
                {
                    string at = slash < 0 ? "" : path.Substring(slash + 1);
                    string place = on == null ? path : on.serial + "/" + at;
                    if ((on != null && on.Id.ToString() != kinds[path.Substring(0, slash)]) || seen.Contains(place))
                    {
                        continue;
                    }
                    seen.Add(place);
                    VComp there = null;
                    foreach (VComp other in car.Parts)
                    {
                        bool here = on == null ? other.transform.parent == car.transform : other.parentSerial == on.serial && other.MountPoint == at;
                        if (here && other.Id == part.Id && !counted.Contains(other) && there == null)
                        {
                            there = other;
                        }
                    }
                    if (there == null || !found)
                    {
                        parent = on;
                        mount = at;
                        taken = there;
                        found = true;
                    }
                    if (there == null)
                    {
                        return true;
                    }
                    counted.Add(there);
                }
            }
            return found;
        }

        /// <summary>
        /// Repairs the part to new, for what the mission allows and the player can pay; raises
        /// UI ComponentChanged with its kind.
        /// </summary>
        private void Fix(VComp part)
        {
            Mission mission = MissionControl.Instance.Mission;
            if ((mission != null && !mission.AllowPartToFix(part, true)) || !Pay(Mathf.Round(repairPrice * (1f - part.Modifier))))
            {
                return;
            }
            part.Modifier = 1f;
            part.Damages.Clear();
            Changed(Car);
            GM.Instance.Event(GameEventType.UI, "ComponentChanged", part.Id.ToString());
        }

        /// <summary>
        /// Takes the price from the player's money, or says it is too little.
        /// </summary>
        private static bool Pay(float price)
        {
            Driver player = GM.Instance.Player;
            if (player.Balance < price)
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                GM.Instance.Dialog("charlie", "item_nomoney", true);
                return false;
            }
            player.Balance -= price;
            return true;
        }

        /// <summary>
        /// The car's parts are set up again and the car weighed and saved with the storage.
        /// </summary>
        private static void Changed(CarLogic car)
        {
            VFactory.InitParts(car);
            car.SetWeight(true);
            Profile.Instance.Save();
        }

        /// <summary>
        /// Opens the storage, or closes it and raises store_close.
        /// </summary>
        public void ToggleStorage()
        {
            if (storageWindow.activeSelf)
            {
                storageWindow.SetActive(false);
                GM.Instance.Event(GameEventType.UI, "store_close");
                return;
            }
            Refresh();
            storageWindow.SetActive(true);
        }

        /// <summary>
        /// Opens the named panel, closing the others, and raises UI Check with its name; the
        /// paint shop shows the paint of the car's paintable parts as it will be, until it closes.
        /// </summary>
        public void Check(string panel)
        {
            CarLogic car = Car;
            bool painting = false;
            foreach (GameObject each in panels)
            {
                painting |= each.name == "Paint" && each.activeSelf;
                each.SetActive(car != null && each.name == panel);
            }
            if (car == null)
            {
                return;
            }
            if (painting != (panel == "Paint"))
            {
                foreach (VComp part in car.Parts)
                {
                    if (part is VCompPaintable paintable)
                    {
                        paintable.PaintMode = painting ? PaintModes.Normal : PaintModes.Paintshop;
                    }
                }
            }
            if (car.tires.Count > 0)
            {
                pressure.SetValueWithoutNotify(car.tires[0].AirPressure);
            }
            if (car.ignition != null)
            {
                timing.SetValueWithoutNotify(car.ignition.Modifier);
            }
            if (panel.Length > 0)
            {
                GM.Instance.Event(GameEventType.UI, "Check", panel);
            }
        }

        /// <summary>
        /// Cleans every part through its Clean command; raises CAR wash_car.
        /// </summary>
        public void Wash()
        {
            if (Car != null)
            {
                Car.Command(InternalCommandType.Clean);
                GM.Instance.Event(GameEventType.CAR, "wash_car");
            }
        }

        /// <summary>
        /// Tops the oil up; raises CAR add_oil_car with the amount.
        /// </summary>
        public void AddOil()
        {
            Oil oil = Car.oil;
            if (oil == null)
            {
                return;
            }
            oil.Amount = oil.MaxAmount;
            GM.Instance.Event(GameEventType.CAR, "add_oil_car", Amount(oil.Amount));
        }

        /// <summary>
        /// Drains the oil and fills new; raises CAR full_oil_car with the amount.
        /// </summary>
        public void ChangeOil()
        {
            Oil oil = Car.oil;
            if (oil == null)
            {
                return;
            }
            oil.Amount = 0f;
            oil.Amount = oil.MaxAmount;
            GM.Instance.Event(GameEventType.CAR, "full_oil_car", Amount(oil.Amount));
        }

        /// <summary>
        /// Fills the coolant; raises CAR add_water_car with the amount.
        /// </summary>
        public void FillWater()
        {
            if (Car != null && Car.water != null)
            {
                Car.water.Amount = Car.water.maxAmount;
                GM.Instance.Event(GameEventType.CAR, "add_water_car", Amount(Car.water.Amount));
            }
        }

        /// <summary>
        /// Pumps every tyre up or lets air out to the pressure (bar); raises CAR add_air_car or
        /// remove_air_car with it.
        /// </summary>
        public void SetPressure(float bar)
        {
            List<Tire> tires = Car.tires;
            bool more = tires.Count > 0 && bar > tires[0].AirPressure;
            foreach (Tire tire in tires)
            {
                tire.Refill(bar - tire.AirPressure);
            }
            GM.Instance.Event(GameEventType.CAR, more ? "add_air_car" : "remove_air_car", Amount(bar));
        }

        /// <summary>
        /// The ignition's condition is its timing, right at 1; raises CAR ignition_timing_car with
        /// it.
        /// </summary>
        public void SetTiming(float value)
        {
            if (Car.ignition == null)
            {
                return;
            }
            Car.ignition.Modifier = value;
            GM.Instance.Event(GameEventType.CAR, "ignition_timing_car", Amount(Car.ignition.Modifier));
        }

        /// <summary>
        /// The key: the engine is started, with the timing at hand, or stopped.
        /// </summary>
        public void SwitchIgnition()
        {
            if (Car != null)
            {
                Car.Ignition = !Car.Ignition;
                if (Car.Ignition)
                {
                    Check("Timing");
                }
            }
        }

        /// <summary>
        /// The paint shop's next body colour, shown until paid for.
        /// </summary>
        public void NextColor()
        {
            if (Car.body == null)
            {
                return;
            }
            Car.body.PaintColor = colors[nextColor++ % colors.Length];
        }

        /// <summary>
        /// Paints the car in the colour shown, for paintPrice; raises CAR paint_car.
        /// </summary>
        public void PayPaint()
        {
            if (Car.body != null && Pay(paintPrice))
            {
                Car.Command(InternalCommandType.Paint);
                Profile.Instance.Save();
                GM.Instance.Event(GameEventType.CAR, "paint_car");
            }
        }

        private static string Amount(float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
