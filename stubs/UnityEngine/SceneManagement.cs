// Stand-in for the Unity engine's SceneManager and Scene (not the real engine): no scene files; loading swaps the root objects and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public string name => SceneManager.Info(m_Handle)?.name;
        public int buildIndex => SceneManager.Info(m_Handle)?.buildIndex ?? -1;
        public bool IsValid() => SceneManager.Info(m_Handle) != null;
        public GameObject[] GetRootGameObjects() { int h = m_Handle; return Engine.LiveObjects().Where(g => g.m_Transform.m_Parent == null && g.m_SceneHandle == h).ToArray(); }
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    /// <summary>
    /// Build settings are the list in <see cref="BuildScenes"/> (the host may replace it); a name not in the list is
    /// appended on first load so every scene name has a stable build index. A load happens at the end of the frame
    /// that asked for it (immediately when called outside a frame).
    /// </summary>
    public static class SceneManager
    {
        internal class SceneInfo { public string name; public int buildIndex; public bool loaded; }
        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
        static int s_NextHandle = 1;
        internal static int s_ActiveHandle;
        internal const int DontDestroyOnLoadHandle = -1;
        static readonly List<KeyValuePair<string, LoadSceneMode>> s_Pending = new List<KeyValuePair<string, LoadSceneMode>>();

        /// <summary>Host-facing: scene names in build order (index = buildIndex).</summary>
        public static List<string> BuildScenes = new List<string> { "Start" };
        /// <summary>Host-facing: name of the scene that is active after a reset.</summary>
        public static string InitialScene = "Start";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() { ResetScenes(); }
        internal static SceneInfo Info(int handle) => s_Scenes.TryGetValue(handle, out var i) ? i : null;

        internal static void ResetScenes()
        {
            s_Scenes.Clear(); s_Pending.Clear();
            s_Scenes[DontDestroyOnLoadHandle] = new SceneInfo { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            s_ActiveHandle = NewScene(InitialScene);
        }
        static int NewScene(string name)
        {
            int idx = BuildScenes.IndexOf(name);
            if (idx < 0) { BuildScenes.Add(name); idx = BuildScenes.Count - 1; }
            int h = s_NextHandle++;
            s_Scenes[h] = new SceneInfo { name = name, buildIndex = idx, loaded = true };
            return h;
        }

        public static Scene GetActiveScene() => new Scene(s_ActiveHandle);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_Pending.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            if (!EngineHost.InFrame) ProcessPendingLoads();
        }

        static void Unload(Scene scene)
        {
            if (!scene.IsValid() || scene.m_Handle == DontDestroyOnLoadHandle) return;
            foreach (var g in scene.GetRootGameObjects()) Engine.DestroyNow(g);
            s_Scenes[scene.m_Handle].loaded = false;
        }

        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                var (name, mode) = (s_Pending[0].Key, s_Pending[0].Value);
                s_Pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var kv in s_Scenes.ToArray())
                        if (kv.Key != DontDestroyOnLoadHandle && kv.Value.loaded) Unload(new Scene(kv.Key));
                }
                int h = NewScene(name);
                var scene = new Scene(h);
                if (mode == LoadSceneMode.Single) s_ActiveHandle = h;
                if (sceneLoaded != null)
                    foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
                        try { handler(scene, mode); } catch (Exception ex) { Engine.HandleException(ex); }
            }
        }
    }
}
