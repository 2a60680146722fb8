using System;
using System.Globalization;
using JALVIVIK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DirtyRace.Start
{
    /// <summary>
    /// Plays the engine's part: makes the boot scene, passes typed commands in and runs the frame
    /// loop for the game time they ask, without waiting for the clock (see README.md).
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 60f;

        public static int Main()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine("scene loaded: " + scene.name);
                Scenes.Create(scene.name);
            };
            Scenes.Create("Start");

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Execute(line.Trim());
            }
            return Application.QuitExitCode;
        }

        /// <summary>
        /// Runs one command; an exception thrown by the game's handlers is printed, as Unity logs it.
        /// </summary>
        public static void Execute(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }
            try
            {
                switch (words[0])
                {
                    case "event":
                        GM.Instance.Event(Enum.Parse<GameEventType>(words[1]), words[2].Split(' ')[0], words[2].Contains(' ') ? words[2].Substring(words[2].IndexOf(' ') + 1) : "");
                        break;
                    case "click":
                        Click(line.Substring(6).Trim());
                        break;
                    case "key":
                        KeyCode key = Enum.Parse<KeyCode>(words[1]);
                        if (words.Length < 3)
                        {
                            Input.PressKey(key);
                            break;
                        }
                        Input.HoldKey(key);
                        Wait(words[2]);
                        Input.ReleaseKey(key);
                        break;
                    case "type":
                        Input.TypeText(line.Substring(5));
                        break;
                    case "trigger":
                        GameObject first = Find(words[1]);
                        EngineHost.SendMessage(first, "OnTriggerEnter", ColliderAt(words[2]));
                        break;
                    case "collide":
                        string[] hit = words[2].Split(' ');
                        Collider body = ColliderAt(hit[0]);
                        Vector3 impulse = body.transform.forward * float.Parse(hit[1], CultureInfo.InvariantCulture);
                        EngineHost.SendMessage(Find(words[1]), "OnCollisionEnter", new Collision { collider = body, impulse = impulse });
                        break;
                    case "joystick":
                        Rewired.ReInput.controllers.AddJoystick(words[1]).calibrationMap.axisCount = int.Parse(words[2], CultureInfo.InvariantCulture);
                        break;
                    case "button":
                        Joystick(words[1]).PressButton(int.Parse(words[2], CultureInfo.InvariantCulture) - 1);
                        break;
                    case "wait":
                        Wait(words[1]);
                        break;
                    case "screen":
                        foreach (var text in EngineHost.VisibleTexts())
                        {
                            Console.WriteLine("{0}: {1}", text.Key, text.Value.Replace("\n", " "));
                        }
                        break;
                    case "quit":
                        Application.Quit();
                        break;
                    default:
                        Console.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            // a command that cannot be read; what the game's own code throws is the game's, and is logged
            catch (Exception e) when (!e.StackTrace.Contains("JALVIVIK.") && (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidOperationException))
            {
                Console.WriteLine("bad command '{0}': {1}", line, e.Message);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs the frames of that many seconds of game time.
        /// </summary>
        private static void Wait(string seconds)
        {
            EngineHost.Run(float.Parse(seconds, CultureInfo.InvariantCulture), FrameTime);
        }

        /// <summary>
        /// The object at the path; "name#n" in it is the n-th of the children of that name, in
        /// the order screen lists them (e.g. the ads of a newspaper column).
        /// </summary>
        private static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            int marked = Array.FindIndex(names, name => name.Contains('#'));
            GameObject found = EngineHost.FindByPath(marked < 0 ? path : string.Join("/", names, 0, marked));
            for (int i = marked; found != null && marked > 0 && i < names.Length; i++)
            {
                string[] nth = (names[i] + "#1").Split('#');
                int count = int.Parse(nth[1], CultureInfo.InvariantCulture);
                Transform child = null;
                foreach (Transform each in found.transform)
                {
                    if (each.name == nth[0] && --count == 0)
                    {
                        child = each;
                        break;
                    }
                }
                found = child != null ? child.gameObject : null;
            }
            if (found == null)
            {
                throw new ArgumentException("no object " + path);
            }
            return found;
        }

        /// <summary>
        /// The plugged-in joystick of that name.
        /// </summary>
        private static Rewired.Joystick Joystick(string name)
        {
            foreach (Rewired.Joystick joystick in Rewired.ReInput.controllers.Joysticks)
            {
                if (joystick.name == name)
                {
                    return joystick;
                }
            }
            throw new ArgumentException("no joystick " + name);
        }

        /// <summary>
        /// The collider of the object at the path: a trigger or a collision needs one.
        /// </summary>
        private static Collider ColliderAt(string path)
        {
            Collider collider = Find(path).GetComponent<Collider>();
            if (collider == null)
            {
                throw new ArgumentException("no collider at " + path);
            }
            return collider;
        }

        /// <summary>
        /// "click path" presses a button or flips a toggle; "click path value" sets a slider.
        /// </summary>
        private static void Click(string arguments)
        {
            int space = arguments.LastIndexOf(' ');
            float value;
            if (space > 0 && float.TryParse(arguments.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                // a hidden or switched-off slider cannot be moved
                Slider slider = Find(arguments.Substring(0, space)).GetComponent<Slider>();
                if (slider.gameObject.activeInHierarchy && slider.IsInteractable())
                {
                    slider.value = value;
                }
                else
                {
                    Console.WriteLine("nothing to click at " + arguments.Substring(0, space));
                }
                return;
            }
            if (!EngineHost.Click(Find(arguments)))
            {
                Console.WriteLine("nothing to click at " + arguments);
            }
        }
    }
}
