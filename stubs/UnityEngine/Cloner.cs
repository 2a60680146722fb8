// Stand-in for the Unity engine's Instantiate (not the real engine): deep copy of a hierarchy and its serialized component fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies what Unity serializes: public or [SerializeField] instance fields (not [NonSerialized], static or
    /// readonly) of serializable types (primitives, enums, strings, engine objects, [Serializable] classes and structs,
    /// arrays and List&lt;T&gt; of those), plus any field or property a prefab file set on the original.
    /// References to objects inside the copied hierarchy point at the copies; other references are shared.
    /// </summary>
    internal static class Cloner
    {
        internal static readonly ConditionalWeakTable<object, List<MemberInfo>> Assigned = new ConditionalWeakTable<object, List<MemberInfo>>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go: return CloneHierarchy(go, parent, worldSpace, pos, rot, out _);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldSpace, pos, rot, out var map);
                    return (Object)map[c];
                case ScriptableObject so:
                    {
                        var copy = (ScriptableObject)Create(so.GetType());
                        var map2 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
                        CopyFields(so, copy, map2);
                        copy.name = so.name + "(Clone)";
                        Engine.RegisterScriptable(copy);
                        return copy;
                    }
                default:
                    {
                        var copy = original.CloneObject();
                        copy.name = original.name + "(Clone)";
                        return copy;
                    }
            }
        }

        static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = Build(original, null, map, pairs);
            root.name = original.name + "(Clone)";

            foreach (var kv in pairs)
            {
                if (kv.Key is Transform src)
                {
                    var dst = (Transform)kv.Value;
                    dst.m_LocalPosition = src.m_LocalPosition; dst.m_LocalRotation = src.m_LocalRotation; dst.m_LocalScale = src.m_LocalScale;
                    if (src is RectTransform rs && dst is RectTransform rd)
                    { rd.m_AnchorMin = rs.m_AnchorMin; rd.m_AnchorMax = rs.m_AnchorMax; rd.m_SizeDelta = rs.m_SizeDelta; rd.m_Pivot = rs.m_Pivot; }
                }
                else CopyFields(kv.Key, kv.Value, map);
            }

            // Turn the copy into live scene objects, with the root held inactive while it is placed.
            bool rootActive = original.m_ActiveSelf;
            root.m_ActiveSelf = false;
            foreach (var g in root.Descendants(true).ToArray())
            {
                g.m_IsAsset = false;
                Engine.Register(g);
                foreach (var c in g.m_Components) { c.m_IsAsset = false; Engine.Track(c); }
            }
            Vector3 wp = original.m_IsAsset ? original.m_Transform.m_LocalPosition : original.m_Transform.position;
            Quaternion wr = original.m_IsAsset ? original.m_Transform.m_LocalRotation : original.m_Transform.rotation;
            if (parent != null)
            {
                root.m_Transform.SetParent(parent, false);
                if (worldSpace && !pos.HasValue) { root.m_Transform.position = wp; root.m_Transform.rotation = wr; }
            }
            else if (!pos.HasValue) { root.m_Transform.m_LocalPosition = wp; root.m_Transform.m_LocalRotation = wr; }
            if (pos.HasValue) { root.m_Transform.position = pos.Value; root.m_Transform.rotation = rot ?? Quaternion.identity; }
            root.SetActive(rootActive);
            return root;
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, true, src.m_Transform is RectTransform);
            go.m_ActiveSelf = src.m_ActiveSelf; go.m_Tag = src.m_Tag; go.m_Layer = src.m_Layer;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.m_Transform, go.m_Transform));
            if (parent != null) { go.m_Transform.m_Parent = parent; parent.m_Children.Add(go.m_Transform); }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Create(c.GetType());
                copy.Attach(go);
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var ch in src.m_Transform.m_Children) Build(ch.gameObject, go.m_Transform, map, pairs);
            return go;
        }

        internal static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsInitOnly && !fi.IsNotSerialized && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || fi.IsDefined(typeof(SerializeReference), true)) && IsSerializable(fi.FieldType))
                        list.Add(fi);
            return fieldCache[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t == typeof(IntPtr)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, 0));
            if (Assigned.TryGetValue(src, out var members))
            {
                var list = new List<MemberInfo>(members);
                foreach (var m in list)
                {
                    if (m is FieldInfo fi) fi.SetValue(dst, CopyValue(fi.GetValue(src), fi.FieldType, map, 0));
                    else if (m is PropertyInfo pi && pi.CanRead) pi.SetValue(dst, CopyValue(pi.GetValue(src), pi.PropertyType, map, 0));
                }
                Assigned.AddOrUpdate(dst, list);
            }
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            // A null value stays null in the copy; Unity's plain serialization gives a null field
            // of a [Serializable] class type a new default instance instead, unless the field is
            // marked [SerializeReference].
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (depth > 10) return null;
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return r;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in list) r.Add(CopyValue(e, t.GetGenericArguments()[0], map, depth + 1));
                return r;
            }
            if (t.IsValueType && !HasReferences(t)) return v;
            if (!t.IsDefined(typeof(SerializableAttribute), false) && !Assigned.TryGetValue(v, out _)) return v;
            // Two fields holding the same [Serializable] object end up sharing one copy; Unity's
            // plain serialization writes each field inline, so its clone gets separate objects and
            // keeps such sharing only under [SerializeReference].
            if (map.TryGetValue(v, out var done)) return done;
            var copy = Create(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        static readonly Dictionary<Type, bool> refCache = new Dictionary<Type, bool>();
        static bool HasReferences(Type t)
        {
            if (refCache.TryGetValue(t, out var b)) return b;
            refCache[t] = false;
            b = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                 .Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)));
            return refCache[t] = b;
        }
    }
}
