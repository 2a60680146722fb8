// Stand-in for the Unity engine's Resources (not the real engine): text files and prefab JSON under <AppContext.BaseDirectory>/Resources/, placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Load&lt;TextAsset&gt;(p): the file under Resources/ whose path without extension is p.
    /// Load&lt;GameObject&gt;(p) / Load(p): Resources/p.json read as a prefab into an inactive template (an asset: it never
    /// runs messages; Instantiate copies it). Sprite, Texture2D, AudioClip, Material, Mesh, Font: a blank placeholder named p.
    /// The same path gives the same object until EngineHost.Reset.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        /// <summary>Host-facing: the Resources folder (default: next to the running assemblies).</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void ClearCache() => s_Cache.Clear();

        static string FindFile(string path, Func<string, bool> accept)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                // case-insensitive folder fallback
                dir = ResolveDirInsensitive(Path.GetDirectoryName(path) ?? "");
                if (dir == null) return null;
            }
            var files = Directory.GetFiles(dir).Where(accept).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            return files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == file)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase));
        }
        static string ResolveDirInsensitive(string rel)
        {
            string cur = Root;
            if (!Directory.Exists(cur)) return null;
            foreach (var part in rel.Replace('\\', '/').Split('/').Where(p => p.Length > 0))
            {
                cur = Directory.GetDirectories(cur).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (cur == null) return null;
            }
            return cur;
        }
        static bool IsMeta(string f) => f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase);

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var t = systemTypeInstance ?? typeof(Object);
            if (t == typeof(TextAsset)) return LoadText(path);
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = LoadPrefab(path);
                if (go == null || t == typeof(GameObject)) return go;
                return go.GetComponent(t);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return LoadScriptable(path, t);
            if (t == typeof(Object)) return (Object)LoadPrefab(path) ?? LoadText(path);
            // Unlike Unity, which returns null when nothing is stored at the path, these types
            // always get a blank object named by the path, whether or not a file exists there; a
            // Texture request becomes a 1 by 1 Texture2D.
            if (IsPlaceholderType(t)) return Placeholder(path, t);
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type t)
        {
            string dir = Path.Combine(Root, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return new Object[0];
            var result = new List<Object>();
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !IsMeta(f)).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                var o = Load(rel, t);
                if (o != null && t.IsInstanceOfType(o)) result.Add(o);
            }
            return result.ToArray();
        }

        /// <summary>Every live object of that type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();

        static bool IsPlaceholderType(Type t) =>
            typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(AudioClip) || t == typeof(Material) || t == typeof(Mesh) || t == typeof(Font) || t == typeof(Shader);

        internal static TextAsset LoadText(string path)
        {
            string key = "text:" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return (TextAsset)cached;
            var file = FindFile(path, f => !IsMeta(f));
            if (file == null) return null;
            var ta = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            ta.m_IsAsset = true;
            s_Cache[key] = ta;
            return ta;
        }

        internal static GameObject LoadPrefab(string path)
        {
            string key = "prefab:" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return (GameObject)cached;
            var file = FindFile(path, f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
            if (file == null) return null;
            var go = PrefabLoader.Load(path, File.ReadAllText(file));
            s_Cache[key] = go;
            return go;
        }

        static Object LoadScriptable(string path, Type t)
        {
            string key = "so:" + t.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached;
            // An asset type with its own data format reads it with its static Load(string path).
            var load = t.GetMethod("Load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, new[] { typeof(string) });
            if (load != null && t.IsAssignableFrom(load.ReturnType))
            {
                var loaded = (Object)load.Invoke(null, new object[] { path });
                if (loaded != null) s_Cache[key] = loaded;
                return loaded;
            }
            var file = FindFile(path, f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
            if (file == null) return null;
            var so = (ScriptableObject)Cloner.Create(t);
            so.name = Path.GetFileNameWithoutExtension(file);
            so.m_IsAsset = true;
            PrefabLoader.Fill(path, so, File.ReadAllText(file));
            s_Cache[key] = so;
            return so;
        }

        /// <summary>A blank asset of type t named by path (the same object for the same type and path).</summary>
        internal static Object Placeholder(string path, Type t)
        {
            if (t == typeof(Texture)) t = typeof(Texture2D);
            string key = "asset:" + t.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached)) return cached;
            Object o;
            if (t == typeof(Texture2D)) o = new Texture2D(1, 1);
            else if (t == typeof(Sprite)) o = new Sprite();
            else if (t == typeof(Material)) o = new Material((Shader)Placeholder("Standard", typeof(Shader)));
            else o = (Object)Cloner.Create(t);
            o.name = path;
            o.m_IsAsset = true;
            s_Cache[key] = o;
            return o;
        }
    }

}
