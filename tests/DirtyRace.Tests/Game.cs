using System;
using System.IO;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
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
            EngineHost.Reset();
            EngineHost.ThrowExceptions = true;
            Profile.Instance.saveManager.DeleteAll();
            Profile.Instance.saveManager.Save();
            Profile.Instance.currentLang = Language.NONE;
            I18n.Instance.SetLang(Language.ENG);
        }

        protected static StartGame Boot()
        {
            new GameObject("GM").AddComponent<GM>();
            var startGame = new GameObject("StartGame");
            startGame.SetActive(false);
            var start = startGame.AddComponent<StartGame>();
            start.languages = new[] { Language.ENG, Language.AUS };
            startGame.SetActive(true);
            return start;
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
