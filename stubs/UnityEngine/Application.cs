// Stand-in for the Unity engine's Application and Debug (not the real engine): data folder on disk, quit flag, logging to standard output.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        /// <summary>Host-facing: set by Quit().</summary>
        public static bool QuitRequested { get; private set; }
        public static int QuitExitCode { get; private set; }

        /// <summary>$DIRTYRACE_DATA if set (read on every access), else ~/.local/share/DirtyRace (or the platform's local data folder). Created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("DIRTYRACE_DATA");
                string path = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "DirtyRace");
                if (string.IsNullOrEmpty(Path.GetDirectoryName(path)) && string.IsNullOrEmpty(env))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "DirtyRace");
                try { Directory.CreateDirectory(path); } catch { }
                return path.Replace('\\', '/');
            }
        }
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Quit(0);
        /// <summary>
        /// Only records the request and exit code; unlike Unity's Application.Quit, which closes
        /// the player, nothing stops running here.
        /// </summary>
        public static void Quit(int exitCode) { QuitRequested = true; QuitExitCode = exitCode; }
        internal static void ResetState() { QuitRequested = false; QuitExitCode = 0; targetFrameRate = -1; }
    }

    /// <summary>Editor debug drawing: draws nothing here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Debug
    {
        static void Write(LogType type, string msg)
        {
            string line = type switch { LogType.Warning => "Warning: " + msg, LogType.Error => "Error: " + msg, LogType.Exception => "Exception: " + msg, LogType.Assert => "Assert: " + msg, _ => msg };
            lock (EngineHost.Logs)
            {
                if (EngineHost.Logs.Count > 20000) EngineHost.Logs.RemoveRange(0, 10000);
                EngineHost.Logs.Add(new System.Collections.Generic.KeyValuePair<LogType, string>(type, msg));
            }
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
        static string S(object o) => o == null ? "Null" : o.ToString();
        public static void Log(object message) => Write(LogType.Log, S(message));
        public static void LogWarning(object message) => Write(LogType.Warning, S(message));
        public static void LogError(object message) => Write(LogType.Error, S(message));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());
    }

    /// <summary>The system clipboard, kept as a string.</summary>
    public static class GUIUtility
    {
        /// <summary>
        /// Held only in this property; unlike Unity, it never reads or writes the operating
        /// system's clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
