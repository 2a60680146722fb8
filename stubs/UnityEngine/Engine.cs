// Stand-in for the Unity engine's internal object lifecycle (not the real engine): messages, activation, destruction, invokes and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> delayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly HashSet<Object> destroying = new HashSet<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        class InvokeEntry { public MonoBehaviour mb; public string name; public float time; public float repeat; }

        // ----- registration -----
        internal static void Register(GameObject go)
        {
            go.m_SceneHandle = SceneManager.s_ActiveHandle;
            objects.Add(go);
        }
        internal static void Track(Component c)
        {
            if (c is MonoBehaviour mb && !mb.m_IsAsset) behaviours.Add(mb);
        }
        internal static void RegisterScriptable(ScriptableObject so)
        {
            scriptables.Add(so);
            Call(so, "Awake");
            Call(so, "OnEnable");
        }
        internal static IEnumerable<GameObject> LiveObjects() => objects.ToArray().Where(g => !g.m_Destroyed);

        // ----- messages -----
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (methodCache.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }
        internal static bool Call(Object target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message, args.Length);
            if (m == null) return false;
            Invoke(target, m, args);
            return true;
        }
        static void Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args.Length == 0 ? null : args);
                if (r is IEnumerator e && target is MonoBehaviour mb && !mb.m_Destroyed) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { HandleException(ex.InnerException ?? ex); }
        }
        internal static void HandleException(Exception ex)
        {
            Debug.LogException(ex);
            if (EngineHost.ThrowExceptions) ExceptionDispatchInfo.Capture(ex).Throw();
        }
        internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
        {
            var m = value != null ? FindMethod(mb.GetType(), name, 1) ?? FindMethod(mb.GetType(), name, 0) : FindMethod(mb.GetType(), name, 0) ?? FindMethod(mb.GetType(), name, 1);
            if (m == null) return false;
            var ps = m.GetParameters();
            Invoke(mb, m, ps.Length == 0 ? new object[0] : new[] { value });
            return true;
        }

        // ----- activation -----
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) AwakeAndEnable(mb);
        }
        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_IsAsset) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Destroyed || !mb.m_Enabled || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_EnabledCalled)
            {
                mb.m_EnabledCalled = true;
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
        }
        static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            pendingStart.Add(mb);
        }
        /// <summary>Runs Awake (first time) and OnEnable for everything under go that is now active.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (var g in go.Descendants(false).ToArray())
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && g.activeInHierarchy) AwakeAndEnable(mb);
        }
        /// <summary>Runs OnDisable for everything under go that was enabled, and stops its coroutines.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (var g in go.Descendants(true).ToArray())
            {
                if (g.activeInHierarchy) continue;
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb)
                    {
                        foreach (var co in coroutines) if (co.owner == mb) co.done = true;
                        if (mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, "OnDisable"); }
                    }
            }
        }
        internal static void EnableBehaviour(MonoBehaviour mb) => AwakeAndEnable(mb);
        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, "OnDisable"); }
        }

        // ----- frame phases -----
        internal static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledCalled) continue;
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            }
        }
        internal static void RunMessage(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledCalled) continue;
                var m = FindMethod(mb.GetType(), message, 0);
                if (m != null) Invoke(mb, m, new object[0]);
            }
        }
        internal static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!invokes.Contains(e)) continue;
                if (e.mb.m_Destroyed) { invokes.Remove(e); continue; }
                if (Time.time < e.time) continue;
                if (e.repeat > 0f) e.time += e.repeat; else invokes.Remove(e);
                var m = FindMethod(e.mb.GetType(), e.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.mb.GetType().Name + "." + e.name + " couldn't be called.");
                else Invoke(e.mb, m, new object[0]);
            }
        }
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat) =>
            invokes.Add(new InvokeEntry { mb = mb, name = name, time = Time.time + Mathf.Max(0f, time), repeat = repeat });

        // ----- coroutines -----
        enum Wait { NextFrame, Seconds, EndOfFrame, Fixed, Nested }
        static readonly Dictionary<Coroutine, (Wait kind, int frame)> waits = new Dictionary<Coroutine, (Wait, int)>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            return StartInternal(mb, routine);
        }
        static Coroutine StartInternal(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine { owner = mb, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception ex) { co.done = true; HandleException(ex); break; }
                if (!more) { co.done = true; break; }
                object y = co.routine.Current;
                switch (y)
                {
                    case WaitForSeconds ws: co.resumeTime = Time.time + ws.m_Seconds; waits[co] = (Wait.Seconds, Time.frameCount); return;
                    case WaitForEndOfFrame _: waits[co] = (Wait.EndOfFrame, Time.frameCount); return;
                    case WaitForFixedUpdate _: waits[co] = (Wait.Fixed, Time.frameCount); return;
                    case Coroutine c: co.waitingOn = c; waits[co] = (Wait.Nested, Time.frameCount); return;
                    case IEnumerator e:
                        var nested = StartInternal(co.owner, e);
                        if (nested.done) continue;
                        co.waitingOn = nested; waits[co] = (Wait.Nested, Time.frameCount); return;
                    default: waits[co] = (Wait.NextFrame, Time.frameCount); return;
                }
            }
            waits.Remove(co);
            coroutines.Remove(co);
        }
        static bool OwnerGone(Coroutine co) => co.owner.m_Destroyed || co.owner.m_GameObject == null || !co.owner.m_GameObject.activeInHierarchy;
        internal static void RunCoroutines(bool endOfFrame, bool fixedStep)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || OwnerGone(co)) { co.done = true; waits.Remove(co); coroutines.Remove(co); continue; }
                if (!waits.TryGetValue(co, out var w)) continue;
                bool go;
                if (endOfFrame) go = w.kind == Wait.EndOfFrame;
                else if (fixedStep) go = w.kind == Wait.Fixed;
                else go = w.kind switch
                {
                    Wait.NextFrame => w.frame < Time.frameCount,
                    Wait.Seconds => w.frame < Time.frameCount && Time.time >= co.resumeTime,
                    Wait.Nested => co.waitingOn == null || co.waitingOn.done,
                    _ => false
                };
                if (go) { waits.Remove(co); Advance(co); }
            }
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == (object)mb) { co.done = true; waits.Remove(co); coroutines.Remove(co); }
        }

        // ----- destruction -----
        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_Destroyed) return;
            if (obj.m_IsAsset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            if (t > 0f) { delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); return; }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            destroyQueue.Add(obj);
        }
        internal static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                foreach (var kv in delayedDestroy.ToArray())
                    if (Time.time >= kv.Value) { delayedDestroy.Remove(kv); Destroy(kv.Key, 0f); }
                if (destroyQueue.Count == 0) return;
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_Destroyed || destroying.Contains(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    destroying.Add(so);
                    Call(so, "OnDisable"); Call(so, "OnDestroy");
                    so.m_Destroyed = true; scriptables.Remove(so); destroying.Remove(so);
                    break;
                default: obj.m_Destroyed = true; break;
            }
        }
        static void DestroyGameObject(GameObject go)
        {
            var all = go.Descendants(true).ToArray();
            foreach (var g in all) destroying.Add(g);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, "OnDisable"); }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Call(mb, "OnDestroy");
            // objects parented under the doomed hierarchy during OnDestroy go too
            all = all.Concat(go.Descendants(true)).Distinct().ToArray();
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) Forget(c);
                g.m_Destroyed = true;
                destroying.Remove(g);
                objects.Remove(g);
            }
        }
        /// <summary>
        /// Unity refuses to remove a component that another component on the same GameObject needs
        /// through RequireComponent, and logs an error; this stub removes it without that check.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            destroying.Add(c);
            if (c is MonoBehaviour mb)
            {
                if (mb.m_EnabledCalled) { mb.m_EnabledCalled = false; Call(mb, "OnDisable"); }
                if (mb.m_Awoken) Call(mb, "OnDestroy");
            }
            c.m_GameObject?.m_Components.Remove(c);
            Forget(c);
            destroying.Remove(c);
        }
        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                invokes.RemoveAll(e => e.mb == (object)mb);
                StopAllCoroutines(mb);
            }
        }
        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_SceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        // ----- find -----
        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject)) return LiveObjects().Where(g => includeInactive || g.activeInHierarchy);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return scriptables.Where(s => !s.m_Destroyed && type.IsInstanceOfType(s)).ToArray();
            return LiveObjects().Where(g => includeInactive || g.activeInHierarchy)
                                .SelectMany(g => g.m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c))).Cast<Object>().ToArray();
        }
        internal static GameObject FindGameObject(string name, bool includeInactive)
        {
            if (name == null) return null;
            if (!name.Contains("/")) return LiveObjects().FirstOrDefault(g => g.name == name && (includeInactive || g.activeInHierarchy));
            bool anchored = name.StartsWith("/");
            var parts = name.Split('/').Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0) return null;
            foreach (var g in LiveObjects())
            {
                if (g.name != parts[parts.Length - 1] || !(includeInactive || g.activeInHierarchy)) continue;
                var t = g.m_Transform; int i = parts.Length - 1; bool ok = true;
                while (i > 0) { t = t.m_Parent; i--; if (t == null || t.gameObject.name != parts[i]) { ok = false; break; } }
                if (ok && (!anchored || t.m_Parent == null)) return g;
            }
            return null;
        }

        // ----- reset -----
        internal static void ResetAll()
        {
            foreach (var g in objects.ToArray())
                if (!g.m_Destroyed && g.m_Transform.m_Parent == null)
                    try { DestroyNow(g); } catch (Exception ex) { Console.WriteLine("Reset: " + ex.Message); }
            foreach (var so in scriptables.ToArray())
                try { DestroyNow(so); } catch (Exception ex) { Console.WriteLine("Reset: " + ex.Message); }
            foreach (var g in objects) { g.m_Destroyed = true; foreach (var c in g.m_Components) c.m_Destroyed = true; }
            objects.Clear(); behaviours.Clear(); scriptables.Clear(); pendingStart.Clear();
            delayedDestroy.Clear(); destroyQueue.Clear(); destroying.Clear();
            coroutines.Clear(); waits.Clear(); invokes.Clear();
        }
    }
}
