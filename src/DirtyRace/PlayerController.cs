using System.Collections;
using System.Collections.Generic;
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The player's input over Rewired's player 0: the controllers, the joystick dead zone and
    /// the key bindings saved with the profile as "action=key;action=key". A keyboard binding is
    /// kept under the action's name, a joystick's under "Joystick.action"; with nothing saved the
    /// keyboard has its default keys.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public delegate void MenuButtonHandler();

        public enum State
        {
            WALK,
            DRIVE
        }

        public static string KeymapSettings = "";

        /// <summary>
        /// The actions the player can bind, in the order the options screen lists them.
        /// </summary>
        public static readonly string[] KeymapActions =
        {
            "Throttle", "Brake", "SteerLeft", "SteerRight", "Clutch", "HandBrake",
            "ShiftUp", "ShiftDown", "Ignition", "Horn", "Lights", "Camera"
        };

        private static readonly string[] defaultKeys =
        {
            "W", "S", "A", "D", "LeftShift", "Space",
            "E", "Q", "I", "H", "L", "C"
        };

        /// <summary>
        /// Litres a petrol pump gives per second.
        /// </summary>
        public const float PetrolFlow = 2f;
        public State state = State.WALK;
        /// <summary>
        /// The player's avatar in the level, set in the scene: seated in the car while he drives.
        /// </summary>
        public DriverAnimator avatar;

        private static readonly Dictionary<string, string> keymap = new Dictionary<string, string>();
        private static readonly List<Controller> controllers = new List<Controller>();
        /// <summary>
        /// The cockpit of the car the avatar was last seated in.
        /// </summary>
        private CarCockPitAnimator cockpit;

        /// <summary>
        /// The controller whose settings and bindings the options screen shows; null when the
        /// player has none.
        /// </summary>
        public static Controller currentController;

        /// <summary>
        /// Whether the player's own input moves the player; menus turn it off while open.
        /// </summary>
        public bool IsActive
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public static Player playerInput
        {
            get { return ReInput.players.GetPlayer(0); }
        }

        /// <summary>
        /// The player walks, or sits in the car and drives it: the avatar gets out of the car he
        /// leaves and is seated in the cockpit of the one he drives, unless someone sits there.
        /// </summary>
        public void SetState(State newState)
        {
            state = newState;
            CarLogic car = GM.Instance.Player.car;
            CarCockPitAnimator seat = car != null ? car.GetComponent<CarCockPitAnimator>() : null;
            if (car != null)
            {
                GM.Instance.Player.AI = newState == State.DRIVE ? Vehicle.AIMode.Player : Vehicle.AIMode.Parking;
            }
            if (cockpit != null && cockpit != seat)
            {
                cockpit.Driver = null;
            }
            cockpit = seat;
            if (seat != null && newState == State.WALK)
            {
                seat.Driver = null;
            }
            else if (seat != null && seat.Driver == null && seat.ReInitialize())
            {
                seat.Driver = avatar;
            }
        }

        /// <summary>
        /// While the player drives the car, the bound actions work it: the pedals, the steering,
        /// the gears, the key, the horn and the lights.
        /// </summary>
        private void Update()
        {
            CarLogic car = GM.Instance.Player.car;
            if (car == null || car.AiMode != AIMode.Player)
            {
                return;
            }
            car.acceleration = Held("Throttle") ? 1f : 0f;
            car.brake = Held("Brake") ? 1f : 0f;
            car.clutch = Held("Clutch") ? 1f : 0f;
            car.handbrake = Held("HandBrake") ? 1f : 0f;
            car.hornSwitch = Held("Horn");
            if (car.steering != null)
            {
                car.steering.SteerAngle = (Held("SteerRight") ? 1f : 0f) - (Held("SteerLeft") ? 1f : 0f);
            }
            if (Held("ShiftUp", true))
            {
                car.Gear++;
            }
            if (Held("ShiftDown", true))
            {
                car.Gear--;
            }
            if (Held("Ignition", true))
            {
                car.Ignition = !car.Ignition;
            }
            if (Held("Lights", true))
            {
                car.lightSwitch = !car.lightSwitch;
            }
        }

        /// <summary>
        /// Whether the key bound to the action is held on the keyboard, or its button on one of
        /// the player's joysticks; with down, only in the frame it goes down.
        /// </summary>
        private static bool Held(string action, bool down = false)
        {
            string binding;
            if (keymap.TryGetValue(action, out binding))
            {
                KeyCode key = binding.ToEnum<KeyCode>();
                if (down ? playerInput.controllers.Keyboard.GetKeyDown(key) : playerInput.controllers.Keyboard.GetKey(key))
                {
                    return true;
                }
            }
            if (keymap.TryGetValue(ControllerType.Joystick + "." + action, out binding))
            {
                int button = int.Parse(binding.Substring(binding.LastIndexOf(' ') + 1)) - 1;
                foreach (Joystick joystick in playerInput.controllers.Joysticks)
                {
                    if (down ? joystick.GetButtonDown(button) : joystick.GetButton(button))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the bindings of KeymapSettings in place of the current ones.
        /// </summary>
        public static void ApplySaveData()
        {
            keymap.Clear();
            if (KeymapSettings.Length == 0)
            {
                for (int i = 0; i < KeymapActions.Length; i++)
                {
                    keymap[KeymapActions[i]] = defaultKeys[i];
                }
                return;
            }
            foreach (string binding in KeymapSettings.Split(';'))
            {
                string[] pair = binding.Split('=');
                if (pair.Length == 2 && pair[0].Length > 0)
                {
                    keymap[pair[0]] = pair[1];
                }
            }
        }

        public static string CreateSaveData()
        {
            var bindings = new List<string>();
            foreach (KeyValuePair<string, string> binding in keymap)
            {
                bindings.Add(binding.Key + "=" + binding.Value);
            }
            KeymapSettings = string.Join(";", bindings);
            return KeymapSettings;
        }

        /// <summary>
        /// Gives every axis of the player's joysticks the profile's dead zone.
        /// </summary>
        public static void SetJoystickDeadzone()
        {
            if (playerInput == null)
            {
                return;
            }
            foreach (Joystick joystick in playerInput.controllers.Joysticks)
            {
                for (int i = 0; i < joystick.calibrationMap.axisCount; i++)
                {
                    joystick.calibrationMap.GetAxis(i).deadZone = Profile.JoystickDeadzone;
                }
            }
        }

        /// <summary>
        /// Lists the keyboard and the player's joysticks, and takes the bindings from
        /// KeymapSettings, so a reset of the settings shows at once.
        /// </summary>
        public static void CollectControllers()
        {
            controllers.Clear();
            if (playerInput.controllers.hasKeyboard)
            {
                controllers.Add(playerInput.controllers.Keyboard);
            }
            foreach (Joystick joystick in playerInput.controllers.Joysticks)
            {
                controllers.Add(joystick);
            }
            ApplySaveData();
            InitActiveController();
        }

        /// <summary>
        /// Keeps the current controller while it is still there, or else takes the first one.
        /// </summary>
        public static void InitActiveController()
        {
            if (currentController == null || !controllers.Contains(currentController) || !currentController.isConnected)
            {
                currentController = controllers.Count > 0 ? controllers[0] : null;
            }
        }

        /// <summary>
        /// Steps through the controllers by direction, round from the last to the first; 0
        /// keeps the current one.
        /// </summary>
        public static void SetActiveController(int direction)
        {
            InitActiveController();
            if (currentController == null)
            {
                return;
            }
            int index = (controllers.IndexOf(currentController) + direction) % controllers.Count;
            if (index < 0)
            {
                index += controllers.Count;
            }
            currentController = controllers[index];
        }

        private static string KeymapKey(string action)
        {
            if (currentController == null || currentController.type == ControllerType.Keyboard)
            {
                return action;
            }
            return currentController.type + "." + action;
        }

        /// <summary>
        /// The element bound to the action on the current controller, or null.
        /// </summary>
        public static string BindingForAction(string action)
        {
            string binding;
            return keymap.TryGetValue(KeymapKey(action), out binding) ? binding : null;
        }

        /// <summary>
        /// What the binding row shows while it waits for the new key.
        /// </summary>
        public static string PollingLabelForAction(string action)
        {
            return "options.press_key".i18n(("options.actions." + action).i18n());
        }

        /// <summary>
        /// Asks the current controller for the first element pressed this frame.
        /// </summary>
        public static ControllerPollingInfo RequestPollingInfo()
        {
            if (currentController == null)
            {
                return new ControllerPollingInfo();
            }
            return ReInput.controllers.polling.PollControllerForFirstElementDown(currentController.type, currentController.id);
        }

        /// <summary>
        /// Binds the polled element to the action, taking it from any other action of the same
        /// controller. Escape opens the menus and cannot be bound; false when the poll is refused.
        /// </summary>
        public static bool ValidatePoll(string action, ControllerPollingInfo info)
        {
            if (!info.success || currentController == null || info.controllerType != currentController.type)
            {
                return false;
            }
            if (info.controllerType == ControllerType.Keyboard && info.keyboardKey == KeyCode.Escape)
            {
                return false;
            }
            foreach (string other in KeymapActions)
            {
                if (other != action && BindingForAction(other) == info.elementIdentifierName)
                {
                    keymap.Remove(KeymapKey(other));
                }
            }
            keymap[KeymapKey(action)] = info.elementIdentifierName;
            CreateSaveData();
            return true;
        }

        /// <summary>
        /// Removes the action's binding from the current controller.
        /// </summary>
        public static void DeleteAemForAction(string action)
        {
            keymap.Remove(KeymapKey(action));
            CreateSaveData();
        }

        /// <summary>
        /// Fills the tank of the car the player drives, or else the garage's petrol can, as long
        /// as the player can pay the price a litre; then the pump attendant says what it came to.
        /// </summary>
        public static void StartBuyingPetrol(string petrolMan, float price)
        {
            // The player is busy at the pump; a second start while pumping is ignored.
            if (!GM.Instance.Player.Busy)
            {
                GM.Instance.StartCoroutine(BuyPetrol(petrolMan, price));
            }
        }

        private static IEnumerator BuyPetrol(string petrolMan, float price)
        {
            Driver player = GM.Instance.Player;
            player.Busy = true;
            Fuel tank = player.car != null && player.car.AiMode == AIMode.Player ? (Fuel)player.car.Get(VComponent.Fuel) : null;
            ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
            float litres = 0f;
            float cost = 0f;
            float room;
            // The room left is read each step, so the tank ends full, not a rounding short of it.
            while ((room = tank != null ? tank.Reservoir - tank.Amount : garage.canVolume - garage.petrolInCan) > 0f && player.Balance >= price * 0.01f)
            {
                float step = Mathf.Min(PetrolFlow * Time.deltaTime, room, (float)player.Balance / price);
                if (tank != null)
                {
                    tank.Amount += step;
                }
                else
                {
                    garage.petrolInCan += step;
                }
                litres += step;
                cost += step * price;
                player.Balance -= step * price;
                yield return null;
            }
            player.Busy = false;
            if (litres > 0f)
            {
                GM.Instance.DialogWithParam(petrolMan, "petrol_bought", I18n.Currency(cost));
            }
            else
            {
                GM.Instance.Dialog(petrolMan, room > 0f ? "petrol_nomoney" : "petrol_full");
            }
        }

        public static int GetControllersCount()
        {
            return ReInput.controllers.joystickCount;
        }

        public static string GetControllersName()
        {
            var names = new List<string>();
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                names.Add(joystick.name);
            }
            return string.Join(",", names);
        }
    }
}
