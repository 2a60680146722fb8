using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using JALVIVIK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DirtyRace.Start
{
    /// <summary>
    /// Plays the engine's part: makes the boot scene, runs the frame loop in real time and passes
    /// typed commands in (see README.md).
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

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!EngineHost.QuitRequested)
            {
                if (Time.unscaledTime >= waitUntil)
                {
                    string line;
                    if (lines.TryTake(out line))
                    {
                        waitUntil = Execute(line.Trim());
                        continue;
                    }
                    if (lines.IsCompleted)
                    {
                        break;
                    }
                }
                EngineHost.Step(FrameTime);
                double ahead = Time.unscaledTime - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
            return Application.QuitExitCode;
        }

        /// <summary>
        /// Runs one command; returns the time until which the loop runs before the next one.
        /// </summary>
        private static double Execute(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return 0;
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
                        Input.PressKey(Enum.Parse<KeyCode>(words[1]));
                        break;
                    case "type":
                        Input.TypeText(line.Substring(5));
                        break;
                    case "trigger":
                        GameObject first = Find(words[1]);
                        GameObject other = Find(words[2]);
                        EngineHost.SendMessage(first, "OnTriggerEnter", other.GetComponent<Collider>());
                        break;
                    case "wait":
                        return Time.unscaledTime + double.Parse(words[1], CultureInfo.InvariantCulture);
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
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is InvalidOperationException)
            {
                Console.WriteLine("bad command '{0}': {1}", line, e.Message);
            }
            return 0;
        }

        private static GameObject Find(string path)
        {
            GameObject found = EngineHost.FindByPath(path);
            if (found == null)
            {
                throw new ArgumentException("no object " + path);
            }
            return found;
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
                Find(arguments.Substring(0, space)).GetComponent<Slider>().value = value;
                return;
            }
            if (!EngineHost.Click(Find(arguments)))
            {
                Console.WriteLine("nothing to click at " + arguments);
            }
        }
    }
}
