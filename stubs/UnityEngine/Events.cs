// Stand-in for the Unity engine's UnityEvent and UnityAction (not the real engine): persistent calls (copied by Instantiate) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    /// <summary>A call set up in a prefab: a method by name on a target object (a component, or a GameObject whose components are searched).</summary>
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] internal Object m_Target;
        [SerializeField] internal string m_TargetTypeName;
        [SerializeField] internal string m_MethodName;
        [SerializeField] internal PersistentListenerMode m_Mode = PersistentListenerMode.EventDefined;
        [SerializeField] internal string m_StringArgument;
        [SerializeField] internal float m_FloatArgument;
        [SerializeField] internal bool m_BoolArgument;
        [SerializeField] internal Object m_ObjectArgument;
        [SerializeField] internal UnityEventCallState m_CallState = UnityEventCallState.RuntimeOnly;

        internal void Invoke(object[] dynamicArgs)
        {
            if (m_CallState == UnityEventCallState.Off || !m_Target) return;
            // Int mode has no case here, so it falls to null and the call runs as if it had no
            // fixed argument; Unity passes the stored int.
            object arg = m_Mode switch
            {
                PersistentListenerMode.String => m_StringArgument,
                PersistentListenerMode.Float => m_FloatArgument,
                PersistentListenerMode.Bool => m_BoolArgument,
                PersistentListenerMode.Object => m_ObjectArgument,
                _ => null
            };
            bool hasArg = arg != null;
            // A GameObject target is widened to its non-Transform components and then itself, and
            // only the first match is called; Unity binds to the target object.
            IEnumerable<object> targets = m_Target is GameObject go
                ? go.m_Components.Where(c => !(c is Transform)).Cast<object>().Concat(new object[] { go })
                : new object[] { m_Target };
            foreach (var target in targets)
            {
                var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == m_MethodName).ToArray();
                if (methods.Length == 0) continue;
                MethodInfo mi;
                object[] args;
                if (hasArg) { mi = methods.FirstOrDefault(m => m.GetParameters().Length == 1); args = mi == null ? null : new[] { ConvertArg(arg, mi.GetParameters()[0].ParameterType) }; }
                else
                {
                    mi = methods.FirstOrDefault(m => m.GetParameters().Length == dynamicArgs.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                    args = mi == null ? null : (mi.GetParameters().Length == 0 ? new object[0] : dynamicArgs);
                }
                if (mi == null) continue;
                try { mi.Invoke(target, args); }
                catch (TargetInvocationException ex) { Engine.HandleException(ex.InnerException ?? ex); }
                return;
            }
            Debug.LogError("UnityEvent: no method '" + m_MethodName + "' on " + m_Target.name);
        }
        static object ConvertArg(object a, Type t)
        {
            if (t.IsInstanceOfType(a)) return a;
            if (a is GameObject go && typeof(Component).IsAssignableFrom(t)) return go.GetComponent(t);
            if (t.IsEnum) return a is string s ? Enum.Parse(t, s) : Enum.ToObject(t, System.Convert.ToInt32(a));
            return System.Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> m_Runtime = new List<Delegate>();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Runtime.Add(call);
        public void Invoke()
        {
            foreach (var pc in m_PersistentCalls.ToArray()) pc.Invoke(new object[0]);
            foreach (var d in m_Runtime.ToArray()) ((UnityAction)d)();
        }
    }
    /// <summary>
    /// No AddListener here, unlike Unity's UnityEvent&lt;T0&gt;.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            foreach (var pc in m_PersistentCalls.ToArray()) pc.Invoke(new object[] { arg0 });
            foreach (var d in m_Runtime.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
