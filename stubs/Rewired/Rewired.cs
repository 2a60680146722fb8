// Stand-in for the Rewired input plugin (not the real plugin): players, controllers, map input behaviours; buttons and axes are set by the host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    /// <summary>Settings of a map input behaviour (Rewired's defaults).</summary>
    public class InputBehavior
    {
        public int id { get; internal set; }
        public string name { get; set; } = "Default";
        public float joystickAxisSensitivity { get; set; } = 1f;
        public float digitalAxisSensitivity { get; set; } = 3f;
        public float digitalAxisGravity { get; set; } = 3f;
        public bool digitalAxisSnap { get; set; } = true;
        public bool digitalAxisInstantReverse { get; set; }
        public float mouseXYAxisSensitivity { get; set; } = 1f;
        public float mouseOtherAxisSensitivity { get; set; } = 1f;
        public float customControllerAxisSensitivity { get; set; } = 1f;
        public float buttonDeadZone { get; set; } = 0.5f;
        public float buttonDoublePressSpeed { get; set; } = 0.3f;
        public float buttonShortPressTime { get; set; } = 0.25f;
        public float buttonLongPressTime { get; set; } = 1f;
        public float buttonRepeatRate { get; set; } = 30f;
        public float buttonRepeatDelay { get; set; }
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; set; } = "";
        public string hardwareName { get; set; } = "";
        public string tag { get; set; } = "";
        public abstract ControllerType type { get; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; } = true;
        public Guid hardwareTypeGuid { get; set; }
        public int buttonCount { get; set; }
        public override string ToString() => name;
    }
    public class Keyboard : Controller { public override ControllerType type => ControllerType.Keyboard; }
    public class Mouse : Controller { public override ControllerType type => ControllerType.Mouse; }
    public class Joystick : Controller
    {
        public override ControllerType type => ControllerType.Joystick;
        public int axisCount { get => calibrationMap.axisCount; set => calibrationMap.axisCount = value; }
        public CalibrationMap calibrationMap { get; } = new CalibrationMap();
        internal readonly HashSet<int> m_ButtonsDown = new HashSet<int>();
        /// <summary>Host-facing: the button of that index is down for the next frame.</summary>
        public void PressButton(int index) => m_ButtonsDown.Add(index);
        public bool supportsVibration { get; set; }
        public void SetVibration(float leftMotorLevel, float rightMotorLevel) { }
        public void SetVibration(int motorIndex, float motorLevel) { }
        public void StopVibration() { }
    }

    public class AxisCalibration { public float deadZone { get; set; } }
    public class CalibrationMap
    {
        readonly List<AxisCalibration> m_Axes = new List<AxisCalibration>();
        public int axisCount
        {
            get => m_Axes.Count;
            set { while (m_Axes.Count < value) m_Axes.Add(new AxisCalibration()); while (m_Axes.Count > value) m_Axes.RemoveAt(m_Axes.Count - 1); }
        }
        public AxisCalibration GetAxis(int index) => m_Axes[index];
    }
    public enum ControllerElementType { Axis, Button }

    /// <summary>What a poll found: the first element pressed on a controller this frame.</summary>
    public struct ControllerPollingInfo
    {
        public bool success { get; internal set; }
        public int controllerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIndex { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public UnityEngine.KeyCode keyboardKey { get; internal set; }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; internal set; }
        public int controllerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public Controller controller { get; internal set; }
    }

    public class Player
    {
        public class MapHelper
        {
            readonly Dictionary<int, InputBehavior> m_Behaviors = new Dictionary<int, InputBehavior>();
            internal MapHelper() { m_Behaviors[0] = new InputBehavior { id = 0 }; }
            /// <summary>Behaviour 0 ("Default") always exists; other ids are created on first use.</summary>
            public InputBehavior GetInputBehavior(int inputBehaviorId)
            {
                if (!m_Behaviors.TryGetValue(inputBehaviorId, out var b)) m_Behaviors[inputBehaviorId] = b = new InputBehavior { id = inputBehaviorId };
                return b;
            }
            public InputBehavior GetInputBehavior(string name) => m_Behaviors.Values.FirstOrDefault(b => b.name == name);
            public IList<InputBehavior> GetInputBehaviors() => m_Behaviors.Values.ToList();
            public bool SetInputBehavior(int id, InputBehavior b) { m_Behaviors[id] = b; return true; }
            public void SetMapsEnabled(bool state, string categoryName) { }
            public void SetMapsEnabled(bool state, string categoryName, string layoutName) { }
            public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName) { }
            public void SetAllMapsEnabled(bool state) { }
            public void LoadDefaultMaps(ControllerType controllerType) { }
            public void ClearAllMaps(bool userAssignableOnly) { }
        }
        public class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            public MapHelper maps { get; } = new MapHelper();
            public bool hasKeyboard { get; set; } = true;
            public bool hasMouse { get; set; } = true;
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public Mouse Mouse => ReInput.controllers.Mouse;
            public int joystickCount => m_Joysticks.Count;
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            public int controllerCount => m_Joysticks.Count + (hasKeyboard ? 1 : 0) + (hasMouse ? 1 : 0);
            public void AddController(Controller controller, bool removeFromOtherPlayers) { if (controller is Joystick j && !m_Joysticks.Contains(j)) m_Joysticks.Add(j); }
            public void AddController(ControllerType type, int id, bool removeFromOtherPlayers) { var j = ReInput.controllers.GetJoystick(id); if (type == ControllerType.Joystick && j != null) AddController(j, removeFromOtherPlayers); }
            public void RemoveController(Controller controller) { if (controller is Joystick j) m_Joysticks.Remove(j); }
            public void ClearAllControllers() => m_Joysticks.Clear();
            public bool ContainsController(Controller controller) => controller is Joystick j ? m_Joysticks.Contains(j) : true;
            public Controller GetLastActiveController() => (Controller)m_Joysticks.LastOrDefault() ?? Keyboard;
            public Controller GetController(ControllerType type, int id) => type == ControllerType.Keyboard ? Keyboard : type == ControllerType.Mouse ? (Controller)Mouse : m_Joysticks.FirstOrDefault(j => j.id == id);
        }

        readonly HashSet<string> m_Held = new HashSet<string>(), m_Down = new HashSet<string>(), m_Up = new HashSet<string>(), m_Release = new HashSet<string>();
        readonly HashSet<string> m_Prev = new HashSet<string>();
        readonly Dictionary<string, float> m_Axes = new Dictionary<string, float>();
        readonly Dictionary<int, string> m_ActionNames;

        internal Player(int id, string name, Dictionary<int, string> actionNames) { this.id = id; this.name = name; descriptiveName = name; m_ActionNames = actionNames; }
        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; set; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; } = new ControllerHelper();

        // ----- host side -----
        /// <summary>Down and held for the next frame, released at its end.</summary>
        public void PressButton(string action) { m_Held.Add(action); m_Down.Add(action); m_Release.Add(action); }
        public void SetButton(string action, bool held)
        {
            if (held) { if (m_Held.Add(action)) m_Down.Add(action); m_Release.Remove(action); }
            else if (m_Held.Remove(action)) m_Up.Add(action);
        }
        /// <summary>Holds the axis value until changed.</summary>
        public void SetAxis(string action, float value) { if (value == 0f) m_Axes.Remove(action); else m_Axes[action] = value; }
        public void ClearInput() { m_Held.Clear(); m_Down.Clear(); m_Up.Clear(); m_Release.Clear(); m_Axes.Clear(); m_Prev.Clear(); }
        internal void EndFrame()
        {
            m_Prev.Clear(); foreach (var a in m_Held) m_Prev.Add(a);
            m_Down.Clear(); m_Up.Clear();
            foreach (var a in m_Release) if (m_Held.Remove(a)) m_Up.Add(a);
            m_Release.Clear();
        }

        // ----- game side -----
        string N(int actionId) => m_ActionNames.TryGetValue(actionId, out var n) ? n : actionId.ToString();
        public bool GetButton(string actionName) => m_Held.Contains(actionName) || GetAxis(actionName) > 0.5f;
        public bool GetButton(int actionId) => GetButton(N(actionId));
        public bool GetButtonDown(string actionName) => m_Down.Contains(actionName);
        public bool GetButtonDown(int actionId) => GetButtonDown(N(actionId));
        public bool GetButtonUp(string actionName) => m_Up.Contains(actionName);
        public bool GetButtonUp(int actionId) => GetButtonUp(N(actionId));
        public bool GetButtonPrev(string actionName) => m_Prev.Contains(actionName);
        public bool GetButtonDoublePressDown(string actionName) => false;
        public bool GetButtonLongPress(string actionName) => false;
        public bool GetNegativeButton(string actionName) => GetAxis(actionName) < -0.5f;
        public bool GetNegativeButton(int actionId) => GetNegativeButton(N(actionId));
        public bool GetNegativeButtonDown(string actionName) => false;
        public bool GetNegativeButtonDown(int actionId) => false;
        public bool GetNegativeButtonUp(string actionName) => false;
        public bool GetAnyButton() => m_Held.Count > 0;
        public bool GetAnyButtonDown() => m_Down.Count > 0;
        public bool GetAnyButtonUp() => m_Up.Count > 0;
        public bool GetAnyNegativeButton() => m_Axes.Values.Any(v => v < -0.5f);
        public float GetAxis(string actionName) => m_Axes.TryGetValue(actionName, out var v) ? v : 0f;
        public float GetAxis(int actionId) => GetAxis(N(actionId));
        public float GetAxisRaw(string actionName) => GetAxis(actionName);
        public float GetAxisRaw(int actionId) => GetAxis(actionId);
        public float GetAxisPrev(string actionName) => GetAxis(actionName);
        public Vector2Like GetAxis2D(string xAction, string yAction) => new Vector2Like(GetAxis(xAction), GetAxis(yAction));
    }
    public struct Vector2Like
    {
        public float x, y;
        public Vector2Like(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator UnityEngine.Vector2(Vector2Like v) => new UnityEngine.Vector2(v.x, v.y);
    }

    /// <summary>Host-facing: ReInput.players.AddPlayer, ReInput.controllers.AddJoystick/RemoveJoystick, ReInput.mapping.SetAction.</summary>
    public static class ReInput
    {
        public class PlayerHelper
        {
            internal readonly List<Player> m_Players = new List<Player>();
            internal Player m_System;
            public int playerCount => m_Players.Count;
            public int allPlayerCount => m_Players.Count + 1;
            public IList<Player> Players => m_Players.AsReadOnly();
            public IList<Player> AllPlayers => new[] { m_System }.Concat(m_Players).ToList();
            public Player GetPlayer(int playerId) => playerId == 9999999 ? m_System : m_Players.FirstOrDefault(p => p.id == playerId);
            public Player GetPlayer(string name) => m_Players.FirstOrDefault(p => p.name == name) ?? (m_System.name == name ? m_System : null);
            public Player GetSystemPlayer() => m_System;
            public Player AddPlayer(string name) { var p = new Player(m_Players.Count, name, s_Actions); m_Players.Add(p); return p; }
        }
        public class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            int m_NextId;
            public Keyboard Keyboard { get; } = new Keyboard { name = "Keyboard", hardwareName = "Keyboard" };
            public PollingHelper polling { get; } = new PollingHelper();
            public Mouse Mouse { get; } = new Mouse { name = "Mouse", hardwareName = "Mouse" };
            public int joystickCount => m_Joysticks.Count;
            public int controllerCount => m_Joysticks.Count + 2;
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            public Joystick GetJoystick(int joystickId) => m_Joysticks.FirstOrDefault(j => j.id == joystickId);
            public Controller GetController(ControllerType type, int id) => type == ControllerType.Keyboard ? Keyboard : type == ControllerType.Mouse ? (Controller)Mouse : GetJoystick(id);
            public int GetControllerCount(ControllerType type) => type == ControllerType.Joystick ? m_Joysticks.Count : type == ControllerType.Custom ? 0 : 1;
            public Controller GetLastActiveController() => (Controller)m_Joysticks.LastOrDefault() ?? Keyboard;
            public bool IsControllerAssigned(ControllerType type, int id) => s_Players.m_Players.Any(p => p.controllers.GetController(type, id) != null);
            public void AutoAssignJoysticks() { var p = s_Players.GetPlayer(0); if (p != null) foreach (var j in m_Joysticks) p.controllers.AddController(j, true); }
            /// <summary>Host-facing: connects a joystick (assigned to player 0) and raises ControllerConnectedEvent.</summary>
            public Joystick AddJoystick(string name)
            {
                var j = new Joystick { id = m_NextId++, name = name, hardwareName = name };
                m_Joysticks.Add(j);
                s_Players.GetPlayer(0)?.controllers.AddController(j, true);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
                return j;
            }
            public void RemoveJoystick(Joystick j)
            {
                if (!m_Joysticks.Remove(j)) return;
                j.isConnected = false;
                foreach (var p in s_Players.m_Players) p.controllers.RemoveController(j);
                ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = j.name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
            }
        }
        public class PollingHelper
        {
            /// <summary>The keyboard answers with a key down this frame (read from UnityEngine.Input), a joystick with a button pressed by the host.</summary>
            public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId)
            {
                if (controllerType == ControllerType.Keyboard)
                {
                    foreach (var key in UnityEngine.Input.KeysDown)
                        if (key < UnityEngine.KeyCode.Mouse0)
                            return new ControllerPollingInfo { success = true, controllerId = s_Controllers.Keyboard.id, controllerType = controllerType, elementType = ControllerElementType.Button, elementIndex = (int)key, elementIdentifierName = key.ToString(), keyboardKey = key };
                }
                else if (controllerType == ControllerType.Joystick)
                {
                    var j = s_Controllers.GetJoystick(controllerId);
                    if (j != null && j.m_ButtonsDown.Count > 0)
                    {
                        int index = j.m_ButtonsDown.Min();
                        return new ControllerPollingInfo { success = true, controllerId = j.id, controllerType = controllerType, elementType = ControllerElementType.Button, elementIndex = index, elementIdentifierName = "Button " + (index + 1) };
                    }
                }
                return new ControllerPollingInfo();
            }
        }
        public class MappingHelper
        {
            public InputAction GetAction(string name) => s_Actions.Where(kv => kv.Value == name).Select(kv => new InputAction { id = kv.Key, name = kv.Value }).FirstOrDefault();
            public InputAction GetAction(int id) => s_Actions.TryGetValue(id, out var n) ? new InputAction { id = id, name = n } : null;
            public IEnumerable<InputAction> Actions => s_Actions.Select(kv => new InputAction { id = kv.Key, name = kv.Value });
            /// <summary>Host-facing: names an action id so int-based queries match the name the host presses.</summary>
            public void SetAction(int id, string name) => s_Actions[id] = name;
        }

        static readonly Dictionary<int, string> s_Actions = new Dictionary<int, string>();
        static PlayerHelper s_Players;
        static ControllerHelper s_Controllers;
        public static bool isReady => true;
        public static PlayerHelper players => s_Players;
        public static ControllerHelper controllers => s_Controllers;
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action ShutDownEvent;

        static ReInput() { Reset(); }
        /// <summary>One player ("Player0", id 0) plus the system player, keyboard and mouse, no joysticks.</summary>
        internal static void Reset()
        {
            s_Players = new PlayerHelper();
            s_Players.m_System = new Player(9999999, "System", s_Actions);
            s_Players.AddPlayer("Player0");
            s_Controllers = new ControllerHelper();
        }
        internal static void EndFrame()
        {
            foreach (var p in s_Players.m_Players) p.EndFrame();
            foreach (var j in s_Controllers.m_Joysticks) j.m_ButtonsDown.Clear();
            s_Players.m_System.EndFrame();
        }
    }
    public class InputAction { public int id { get; internal set; } public string name { get; internal set; } public string descriptiveName => name; }

    public class InputManager : UnityEngine.MonoBehaviour { }
}
