// Stand-in for the Unity engine's Screen, Resolution, QualitySettings and SystemInfo (not the real engine): value holders; SystemInfo reads the real machine where .NET can.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [Serializable]
    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    /// <summary>SetResolution changes what the game sees.</summary>
    public static class Screen
    {
        /// <summary>
        /// Unity lists the modes the display supports; this stub always offers the same ten, each
        /// at 60 Hz, whatever the machine.
        /// </summary>
        static readonly Resolution[] s_Default =
        {
            R(1024, 768), R(1152, 864), R(1280, 720), R(1280, 1024), R(1344, 756), R(1366, 768), R(1600, 900), R(1920, 1080), R(2048, 1152), R(2560, 1440)
        };
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        static Resolution[] s_Resolutions;
        static Resolution s_Current;
        static int s_Width, s_Height;
        static bool s_FullScreen;
        static Screen() { Reset(); }
        internal static void Reset()
        {
            s_Resolutions = (Resolution[])s_Default.Clone();
            s_Current = R(1920, 1080); s_Width = 1920; s_Height = 1080; s_FullScreen = true;
        }
        public static int width => s_Width;
        public static int height => s_Height;
        public static bool fullScreen { get => s_FullScreen; set => s_FullScreen = value; }
        public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();
        public static Resolution currentResolution => s_Current;
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // Unity applies a resolution change only when the current frame ends; here width,
            // height and currentResolution change at once, and a refresh rate of 0 or less keeps
            // the previous one.
            s_Width = width; s_Height = height; fullScreen = fullscreen;
            s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate };
        }
    }

    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static readonly int[] s_AA = { 0, 0, 0, 2, 4, 8 };
        static readonly int[] s_VSync = { 0, 0, 1, 1, 1, 1 };
        static int s_Level;
        static QualitySettings() { Reset(); }
        internal static void Reset() { s_Level = 5; antiAliasing = s_AA[5]; vSyncCount = s_VSync[5]; }
        public static string[] names => (string[])s_Names.Clone();
        public static int GetQualityLevel() => s_Level;
        /// <summary>Also applies that level's default antiAliasing and vSyncCount, like switching levels in Unity.</summary>
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
            antiAliasing = s_AA[s_Level]; vSyncCount = s_VSync[s_Level];
        }
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo
    {
        static string CpuInfo(string key)
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith(key, StringComparison.Ordinal));
                return line?.Substring(line.IndexOf(':') + 1).Trim();
            }
            catch { return null; }
        }
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => double.TryParse(CpuInfo("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz) ? (int)mhz : 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        /// <summary>
        /// Fixed, unlike Unity, which reports the real graphics device; the memory size of 0 and
        /// the Null device type below are fixed the same way.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }

}
