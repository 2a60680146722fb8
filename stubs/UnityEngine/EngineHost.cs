// Stand-in for the Unity engine's player loop (not the real engine): the host-facing API that runs frames.
//
// Host API (for the start program and tests):
//   EngineHost.Step(float dt)            run one frame of dt seconds (unscaled): pending Start, FixedUpdate per fixed step
//                                        (with WaitForFixedUpdate coroutines), Update, Invoke timers, coroutines (null /
//                                        WaitForSeconds / nested), LateUpdate, WaitForEndOfFrame coroutines, end-of-frame
//                                        destroys, pending scene loads, then per-frame input is cleared.
//   EngineHost.Run(float seconds, float dt = 1/60f)   steps frames until `seconds` of unscaled time have passed.
//   EngineHost.Reset()                   destroys every object (OnDisable/OnDestroy run), forgets prefab/asset caches, resets
//                                        Time, Input, Rewired, Screen, QualitySettings, logs, the quit flag
//                                        and the scene (active scene = SceneManager.InitialScene, "Start").
//   EngineHost.AllGameObjects()          live scene objects (active or not), roots first in creation order, then depth-first.
//   EngineHost.GetPath(GameObject)       "Root/Child/Leaf".
//   EngineHost.FindByPath(string path, bool includeInactive = true)   root-anchored path lookup.
//   EngineHost.VisibleTexts()            (path, text) of every active object with an enabled UI Text, TextMesh or InputField.
//   EngineHost.Click(GameObject)         what a mouse click does: Button.onClick (if active and interactable), Toggle flips,
//                                        InputField gets focus; on an enabled collider the mouse messages from OnMouseEnter
//                                        to OnMouseExit. Returns false if nothing was clickable.
//   EngineHost.SendMessage(GameObject, string, object arg = null)   calls the message on every MonoBehaviour of the object.
//   EngineHost.ThrowExceptions           set true to rethrow exceptions thrown by game messages (else they are logged and
//                                        the frame goes on, like Unity).
//   EngineHost.Logs                      everything Debug.Log* printed (type, message).
//   EngineHost.QuitRequested             true once Application.Quit() was called (same as Application.QuitRequested).
//   Input: Input.PressKey(KeyCode) (down + held for the next frame), Input.HoldKey/ReleaseKey, Input.TypeText(string).
//   Rewired: ReInput.controllers.AddJoystick(name), then the joystick's PressButton(index).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool ThrowExceptions;
        public static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();
        public static bool InFrame { get; private set; }
        public static bool QuitRequested => Application.QuitRequested;

        public static void Step(float dt)
        {
            if (InFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            InFrame = true;
            try
            {
                if (dt < 0f) dt = 0f;
                Time.frameCount++;
                Time.s_UnscaledTime += dt;
                Time.s_DeltaTime = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_Time += Time.s_DeltaTime;

                Engine.RunPendingStarts();
                while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-7)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try
                    {
                        Engine.RunPendingStarts();
                        Engine.RunMessage("FixedUpdate");
                        Engine.RunCoroutines(false, true);
                    }
                    finally { Time.s_InFixed = false; }
                }
                Engine.RunPendingStarts();
                Engine.RunMessage("Update");
                Engine.RunInvokes();
                Engine.RunCoroutines(false, false);
                Engine.RunMessage("LateUpdate");
                Engine.RunCoroutines(true, false);
                Engine.ProcessDestroys();
                SceneManager.ProcessPendingLoads();
                Engine.ProcessDestroys();
            }
            finally
            {
                Input.EndFrame();
                Rewired.ReInput.EndFrame();
                InFrame = false;
            }
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            double end = Time.s_UnscaledTime + seconds - 1e-6;
            while (Time.s_UnscaledTime < end) Step((float)Math.Min(dt, end + 1e-6 - Time.s_UnscaledTime));
        }

        public static void Reset()
        {
            bool throwing = ThrowExceptions;
            ThrowExceptions = false;
            Engine.ResetAll();
            ThrowExceptions = throwing;
            Resources.ClearCache();
            Time.Reset();
            Input.Reset();
            Rewired.ReInput.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            RenderSettings.Reset();
            Application.ResetState();
            AudioListener.volume = 1f;
            UnityEngine.EventSystems.EventSystem.s_Current = null;
            SceneManager.ResetScenes();
            Logs.Clear();
        }

        public static IReadOnlyList<GameObject> AllGameObjects()
        {
            var result = new List<GameObject>();
            foreach (var root in Engine.LiveObjects().Where(g => g.m_Transform.m_Parent == null))
                result.AddRange(root.Descendants(true));
            return result;
        }

        public static string GetPath(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.m_Parent) parts.Add(t.gameObject.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        public static GameObject FindByPath(string path, bool includeInactive = true)
        {
            var parts = path.Trim('/').Split(new[] { '/' }, 2);
            foreach (var root in Engine.LiveObjects().Where(g => g.m_Transform.m_Parent == null && g.name == parts[0]))
            {
                var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null && (includeInactive || t.gameObject.activeInHierarchy)) return t.gameObject;
            }
            return null;
        }

        public static List<KeyValuePair<string, string>> VisibleTexts()
        {
            var list = new List<KeyValuePair<string, string>>();
            foreach (var g in AllGameObjects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.m_Components)
                {
                    string text = c switch
                    {
                        UI.Text t when t.enabled => t.text,
                        TextMesh tm => tm.text,
                        UI.InputField f when f.enabled => f.text,
                        _ => null
                    };
                    if (text != null) list.Add(new KeyValuePair<string, string>(GetPath(g), text));
                }
            }
            return list;
        }

        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var ev = new EventSystems.PointerEventData(EventSystems.EventSystem.current);
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
                if (c is EventSystems.IPointerClickHandler h && (!(c is Behaviour b) || b.isActiveAndEnabled)) { h.OnPointerClick(ev); any = true; }
            var collider = go.GetComponent<Collider>();
            if (collider == null || !collider.enabled) return any;
            foreach (var message in new[] { "OnMouseEnter", "OnMouseOver", "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton", "OnMouseExit" })
                SendMessage(go, message);
            return true;
        }

        public static void SendMessage(GameObject go, string message, object arg = null) =>
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}
