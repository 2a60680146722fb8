// Stand-in for the Unity engine's Time (not the real engine): values advanced by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_FixedTime, s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static bool s_InFixed;
        static float s_FixedDeltaTime = 0.02f, s_TimeScale = 1f;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? s_FixedDeltaTime : s_DeltaTime;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Mathf.Max(0.0001f, value); }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Mathf.Max(0f, value); }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            s_Time = s_FixedTime = s_UnscaledTime = 0;
            s_DeltaTime = 0f; s_InFixed = false;
            s_FixedDeltaTime = 0.02f; s_TimeScale = 1f; maximumDeltaTime = 0.3333333f; frameCount = 0;
        }
    }
}
