using System;
using System.IO;
using System.Reflection;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using DirtyRace.Start;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DirtyRace.Tests
{
    /// <summary>
    /// Starts each test from an empty engine and an empty save in a folder of its own, and makes
    /// the boot scene as the start program does.
    /// </summary>
    public abstract class Game
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "dirtyrace-tests-" + Environment.ProcessId);

        protected Game()
        {
            Environment.SetEnvironmentVariable("DIRTYRACE_DATA", DataPath);
            SceneManager.sceneLoaded -= CreateLevel;
            EngineHost.Reset();
            EngineHost.ThrowExceptions = true;
            // The same random numbers each time, so that a run of the tests can be repeated.
            UnityEngine.Random.InitState(1);
            // GM's events are process-wide: a new process holds no handler of an object of an
            // earlier level, such as the home a test left the player in (Home only lets go on Exit).
            foreach (FieldInfo field in typeof(GM).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                foreach (Delegate handler in (field.GetValue(null) as GM.GameEvent)?.GetInvocationList() ?? new Delegate[0])
                {
                    if (handler.Target is UnityEngine.Object destroyed && destroyed == null)
                    {
                        field.SetValue(null, Delegate.Remove((Delegate)field.GetValue(null), handler));
                    }
                }
            }
            Profile.Instance.saveManager.DeleteAll();
            Profile.Instance.saveManager.Save();
            Profile.Instance.currentLang = Language.NONE;
            // The tow job lives in a process-wide manager: a new process has none.
            var noTowJob = new JALVIVIK.Vehicle.VProp();
            foreach (string key in new[] { "npcName", "car", "poi" })
            {
                noTowJob.SetString(key, "");
            }
            noTowJob.SetDouble("expiry", 0);
            noTowJob.SetDouble("cooldownExpiry", 0);
            TowPlaceManager.Instance.SetTowPlaceProps(noTowJob);
            // and no mission is running
            MissionControl.Instance.MissionName = "";
            MissionControl.Instance.MissionData = null;
            // So do the races unlocked and the results they were unlocked by.
            Profile.Instance.bestResults.Clear();
            RaceManager.Instance.Init(null);
            // and the lobby's group and page last shown: a new process starts on the first page.
            RaceManager.Instance.raceLobbyGroup.Clear();
            RaceManager.Instance.raceLobbyPage.Clear();
            I18n.Instance.SetLang(Language.ENG);
        }

        /// <summary>
        /// Makes the boot scene, and each level once it loads, as the start program does.
        /// </summary>
        protected static void Boot()
        {
            SceneManager.sceneLoaded -= CreateLevel;
            SceneManager.sceneLoaded += CreateLevel;
            Scenes.Create("Start");
        }

        /// <summary>
        /// Saves the profile (unless the game did) and starts the program again: from the boot scene into the level
        /// with the profile of slot 1, in English, or in the title's Australian English when asked.
        /// </summary>
        protected static void Restart(bool save = true, Language language = Language.ENG)
        {
            if (save)
            {
                Profile.Instance.Save();
            }
            EngineHost.Reset();
            Boot();
            Run(1.2f);
            UI("Next");
            UI("SelectProfile", "1");
            UI("Profile", "AnswerB");
            Run(0.2f);
            I18n.Instance.SetLang(language);
        }

        private static void CreateLevel(Scene scene, LoadSceneMode mode)
        {
            Scenes.Create(scene.name);
        }

        protected static void Run(float seconds)
        {
            EngineHost.Run(seconds);
        }

        protected static void UI(string name, string data = "")
        {
            GM.Instance.Event(GameEventType.UI, name, data);
            EngineHost.Step(1f / 60f);
        }

        /// <summary>
        /// From the garage onto Redland's road as the player goes: the newspaper closed, the map's
        /// backyard, then the race menu's Leave the track.
        /// </summary>
        protected static void ToTheRoad()
        {
            if (Shown("Newspaper"))
            {
                Input.PressKey(KeyCode.Escape);
                Run(0.2f);
            }
            EngineHost.Click(EngineHost.FindByPath("MapIcon"));
            Run(0.2f);
            EngineHost.Click(EngineHost.FindByPath("Map/Backyard"));
            Run(0.2f);
            Input.PressKey(KeyCode.Escape);
            Run(0.2f);
            EngineHost.Click(EngineHost.FindByPath("RaceMenu/LeaveTrack"));
            Run(0.2f);
        }

        protected static bool Shown(string window)
        {
            GameObject found = GameObject.Find(window);
            return found != null && found.activeInHierarchy;
        }

        protected static string TextAt(string path)
        {
            return EngineHost.FindByPath(path).GetComponent<UnityEngine.UI.Text>().text;
        }
    }
}
