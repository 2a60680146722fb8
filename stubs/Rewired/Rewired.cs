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
        public float buttonDeadZone { get; set; } = 0.5f;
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
        public override string ToString() => name;
    }
    public class Keyboard : Controller
    {
        public override ControllerType type => ControllerType.Keyboard;
        /// <summary>Reads the key from UnityEngine.Input, as the host sets it.</summary>
        public bool GetKey(UnityEngine.KeyCode key) => UnityEngine.Input.GetKey(key);
        public bool GetKeyDown(UnityEngine.KeyCode key) => UnityEngine.Input.GetKeyDown(key);
    }
    public class Mouse : Controller { public override ControllerType type => ControllerType.Mouse; }
    public class Joystick : Controller
    {
        public override ControllerType type => ControllerType.Joystick;
        public int axisCount { get => calibrationMap.axisCount; set => calibrationMap.axisCount = value; }
        public CalibrationMap calibrationMap { get; } = new CalibrationMap();
        internal readonly HashSet<int> m_ButtonsDown = new HashSet<int>();
        /// <summary>Host-facing: the button of that index is down for the next frame.</summary>
        public void PressButton(int index) => m_ButtonsDown.Add(index);
        /// <summary>A button pressed by the host is down, and held, for the frame.</summary>
        public bool GetButton(int index) => m_ButtonsDown.Contains(index);
        public bool GetButtonDown(int index) => m_ButtonsDown.Contains(index);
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
        }
        public class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            public MapHelper maps { get; } = new MapHelper();
            public bool hasKeyboard { get; set; } = true;
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public Mouse Mouse => ReInput.controllers.Mouse;
            public int joystickCount => m_Joysticks.Count;
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            public void AddController(Controller controller, bool removeFromOtherPlayers) { if (controller is Joystick j && !m_Joysticks.Contains(j)) m_Joysticks.Add(j); }
            public void AddController(ControllerType type, int id, bool removeFromOtherPlayers) { var j = ReInput.controllers.GetJoystick(id); if (type == ControllerType.Joystick && j != null) AddController(j, removeFromOtherPlayers); }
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
        internal void EndFrame()
        {
            m_Prev.Clear(); foreach (var a in m_Held) m_Prev.Add(a);
            m_Down.Clear(); m_Up.Clear();
            foreach (var a in m_Release) if (m_Held.Remove(a)) m_Up.Add(a);
            m_Release.Clear();
        }

        // ----- game side -----
        string N(int actionId) => m_ActionNames.TryGetValue(actionId, out var n) ? n : actionId.ToString();
        public float GetAxis(string actionName) => m_Axes.TryGetValue(actionName, out var v) ? v : 0f;
        public float GetAxis(int actionId) => GetAxis(N(actionId));
    }

    /// <summary>Host-facing: ReInput.players.AddPlayer, ReInput.controllers.AddJoystick/RemoveJoystick, ReInput.mapping.SetAction.</summary>
    public static class ReInput
    {
        public class PlayerHelper
        {
            internal readonly List<Player> m_Players = new List<Player>();
            internal Player m_System;
            public IList<Player> Players => m_Players.AsReadOnly();
            public Player GetPlayer(int playerId) => playerId == 9999999 ? m_System : m_Players.FirstOrDefault(p => p.id == playerId);
            public Player GetPlayer(string name) => m_Players.FirstOrDefault(p => p.name == name) ?? (m_System.name == name ? m_System : null);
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
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            public Joystick GetJoystick(int joystickId) => m_Joysticks.FirstOrDefault(j => j.id == joystickId);
            /// <summary>Host-facing: connects a joystick (assigned to player 0) and raises ControllerConnectedEvent.</summary>
            public Joystick AddJoystick(string name)
            {
                var j = new Joystick { id = m_NextId++, name = name, hardwareName = name };
                m_Joysticks.Add(j);
                s_Players.GetPlayer(0)?.controllers.AddController(j, true);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs { name = name, controllerId = j.id, controllerType = ControllerType.Joystick, controller = j });
                return j;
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
            /// <summary>Host-facing: names an action id so int-based queries match the name the host presses.</summary>
            public void SetAction(int id, string name) => s_Actions[id] = name;
        }

        static readonly Dictionary<int, string> s_Actions = new Dictionary<int, string>();
        static PlayerHelper s_Players;
        static ControllerHelper s_Controllers;
        public static PlayerHelper players => s_Players;
        public static ControllerHelper controllers => s_Controllers;
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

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

}
