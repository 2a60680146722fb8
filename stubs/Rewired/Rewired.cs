// Stand-in for the Rewired input plugin (not the real plugin): the player, keyboard (read from Input) and joysticks (buttons pressed by the host), map input behaviours.
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    /// <summary>Settings of a map input behaviour (Rewired's defaults).</summary>
    public class InputBehavior
    {
        public float joystickAxisSensitivity { get; set; } = 1f;
        public float digitalAxisSensitivity { get; set; } = 3f;
        public float digitalAxisGravity { get; set; } = 3f;
        public float buttonDeadZone { get; set; } = 0.5f;
    }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; set; } = "";
        public abstract ControllerType type { get; }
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
    public class Joystick : Controller
    {
        public override ControllerType type => ControllerType.Joystick;
        public CalibrationMap calibrationMap { get; } = new CalibrationMap();
        internal readonly HashSet<int> m_ButtonsDown = new HashSet<int>();
        /// <summary>Host-facing: the button of that index is down for the next frame.</summary>
        public void PressButton(int index) => m_ButtonsDown.Add(index);
        /// <summary>A button pressed by the host is down, and held, for the frame.</summary>
        public bool GetButton(int index) => m_ButtonsDown.Contains(index);
        /// <summary>
        /// In this stub this is the same as GetButton: true whenever the host pressed the button
        /// this frame. In Rewired it is true only on the first frame of a press.
        /// </summary>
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

    /// <summary>What a poll found: the first element pressed on a controller this frame.</summary>
    public struct ControllerPollingInfo
    {
        public bool success { get; internal set; }
        public int controllerId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public UnityEngine.KeyCode keyboardKey { get; internal set; }
    }

    public class Player
    {
        public class MapHelper
        {
            readonly Dictionary<int, InputBehavior> m_Behaviors = new Dictionary<int, InputBehavior>();
            internal MapHelper() { m_Behaviors[0] = new InputBehavior(); }
            /// <summary>Behaviour 0 ("Default") always exists; other ids are created on first use.</summary>
            public InputBehavior GetInputBehavior(int inputBehaviorId)
            {
                if (!m_Behaviors.TryGetValue(inputBehaviorId, out var b)) m_Behaviors[inputBehaviorId] = b = new InputBehavior();
                return b;
            }
        }
        public class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            public MapHelper maps { get; } = new MapHelper();
            public bool hasKeyboard { get; set; } = true;
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            /// <summary>
            /// removeFromOtherPlayers is ignored here, and controllers that are not joysticks are
            /// dropped; in Rewired, passing true takes the controller away from any other player.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers) { if (controller is Joystick j && !m_Joysticks.Contains(j)) m_Joysticks.Add(j); }
        }

        internal Player(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
        public ControllerHelper controllers { get; } = new ControllerHelper();
    }

    /// <summary>Host-facing: ReInput.controllers.AddJoystick.</summary>
    public static class ReInput
    {
        public class PlayerHelper
        {
            internal readonly List<Player> m_Players = new List<Player>();
            public Player GetPlayer(int playerId) => m_Players.FirstOrDefault(p => p.id == playerId);
        }
        public class ControllerHelper
        {
            internal readonly List<Joystick> m_Joysticks = new List<Joystick>();
            int m_NextId;
            public Keyboard Keyboard { get; } = new Keyboard { name = "Keyboard" };
            public PollingHelper polling { get; } = new PollingHelper();
            public int joystickCount => m_Joysticks.Count;
            public IList<Joystick> Joysticks => m_Joysticks.AsReadOnly();
            public Joystick GetJoystick(int joystickId) => m_Joysticks.FirstOrDefault(j => j.id == joystickId);
            /// <summary>Host-facing: connects a joystick (assigned to player 0).</summary>
            public Joystick AddJoystick(string name)
            {
                var j = new Joystick { id = m_NextId++, name = name };
                m_Joysticks.Add(j);
                s_Players.GetPlayer(0)?.controllers.AddController(j, true);
                return j;
            }
        }
        public class PollingHelper
        {
            /// <summary>The keyboard answers with a key down this frame (read from UnityEngine.Input), a joystick with a button pressed by the host.</summary>
            public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId)
            {
                // Only keyboard keys and joystick buttons are polled here, never axes, which
                // Rewired's poll also reports.
                if (controllerType == ControllerType.Keyboard)
                {
                    foreach (var key in UnityEngine.Input.KeysDown)
                        if (key < UnityEngine.KeyCode.Mouse0)
                            return new ControllerPollingInfo { success = true, controllerId = s_Controllers.Keyboard.id, controllerType = controllerType, elementIdentifierName = key.ToString(), keyboardKey = key };
                }
                else if (controllerType == ControllerType.Joystick)
                {
                    var j = s_Controllers.GetJoystick(controllerId);
                    if (j != null && j.m_ButtonsDown.Count > 0)
                    {
                        int index = j.m_ButtonsDown.Min();
                        return new ControllerPollingInfo { success = true, controllerId = j.id, controllerType = controllerType, elementIdentifierName = "Button " + (index + 1) };
                    }
                }
                return new ControllerPollingInfo();
            }
        }

        static PlayerHelper s_Players;
        static ControllerHelper s_Controllers;
        public static PlayerHelper players => s_Players;
        public static ControllerHelper controllers => s_Controllers;

        static ReInput() { Reset(); }
        /// <summary>One player ("Player0", id 0), the keyboard, no joysticks.</summary>
        internal static void Reset()
        {
            s_Players = new PlayerHelper();
            s_Players.m_Players.Add(new Player(0, "Player0"));
            s_Controllers = new ControllerHelper();
        }
        internal static void EndFrame()
        {
            foreach (var j in s_Controllers.m_Joysticks) j.m_ButtonsDown.Clear();
        }
    }

}
