// Stand-in for the Unity engine's asset types (not the real engine): TextAsset, Texture2D (keeps pixels), Material (keeps properties), Shader, Sprite, Mesh, Font, AudioClip.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public override string ToString() => text;
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, RGB9e5Float = 22,
        BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29, RG16 = 62, R8 = 63
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    /// <summary>Keeps the level-0 pixel data in the layout of its format (mip levels are not stored).</summary>
    public class Texture2D : Texture
    {
        TextureFormat m_Format;
        byte[] m_Data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear flag is ignored, so no colour-space choice is kept, whereas Unity records
        /// whether the texture holds linear or sRGB data.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; m_Format = textureFormat;
            m_Data = new byte[Math.Max(0, width * height * BytesPerPixel(textureFormat))];
        }
        internal override Object CloneObject() { var t = (Texture2D)base.CloneObject(); t.m_Data = (byte[])m_Data.Clone(); return t; }

        public TextureFormat format => m_Format;

        /// <summary>
        /// Compressed formats such as DXT1, DXT5 and the BC family fall to the default of 4 bytes
        /// per pixel, so their raw data size and layout differ from Unity's block-compressed data.
        /// </summary>
        internal static int BytesPerPixel(TextureFormat f) => f switch
        {
            TextureFormat.Alpha8 or TextureFormat.R8 => 1,
            TextureFormat.RGB24 => 3,
            TextureFormat.R16 or TextureFormat.RHalf or TextureFormat.RG16 or TextureFormat.RGB565 or TextureFormat.ARGB4444 or TextureFormat.RGBA4444 => 2,
            TextureFormat.RFloat or TextureFormat.RGHalf => 4,
            TextureFormat.RGFloat or TextureFormat.RGBAHalf => 8,
            TextureFormat.RGBAFloat => 16,
            _ => 4
        };

        Color32 Read(int i)
        {
            int bpp = BytesPerPixel(m_Format), o = i * bpp;
            switch (m_Format)
            {
                case TextureFormat.Alpha8: return new Color32(255, 255, 255, m_Data[o]);
                case TextureFormat.R8: return new Color32(m_Data[o], 0, 0, 255);
                case TextureFormat.RGB24: return new Color32(m_Data[o], m_Data[o + 1], m_Data[o + 2], 255);
                case TextureFormat.ARGB32: return new Color32(m_Data[o + 1], m_Data[o + 2], m_Data[o + 3], m_Data[o]);
                case TextureFormat.BGRA32: return new Color32(m_Data[o + 2], m_Data[o + 1], m_Data[o], m_Data[o + 3]);
                case TextureFormat.RFloat: return (Color32)new Color(BitConverter.ToSingle(m_Data, o), 0, 0, 1);
                case TextureFormat.RGBAFloat: return (Color32)new Color(BitConverter.ToSingle(m_Data, o), BitConverter.ToSingle(m_Data, o + 4), BitConverter.ToSingle(m_Data, o + 8), BitConverter.ToSingle(m_Data, o + 12));
                default:
                    if (bpp == 4) return new Color32(m_Data[o], m_Data[o + 1], m_Data[o + 2], m_Data[o + 3]);
                    // Two-byte formats such as R16, RHalf, RG16 and RGB565 are read as raw bytes
                    // into red and green, not decoded to their real channel values as Unity's
                    // GetPixel does.
                    return new Color32(m_Data[o], bpp > 1 ? m_Data[o + 1] : (byte)0, 0, 255);
            }
        }
        void Write(int i, Color c)
        {
            int bpp = BytesPerPixel(m_Format), o = i * bpp;
            Color32 c32 = c;
            switch (m_Format)
            {
                case TextureFormat.Alpha8: m_Data[o] = c32.a; break;
                case TextureFormat.R8: m_Data[o] = c32.r; break;
                case TextureFormat.RGB24: m_Data[o] = c32.r; m_Data[o + 1] = c32.g; m_Data[o + 2] = c32.b; break;
                case TextureFormat.ARGB32: m_Data[o] = c32.a; m_Data[o + 1] = c32.r; m_Data[o + 2] = c32.g; m_Data[o + 3] = c32.b; break;
                case TextureFormat.BGRA32: m_Data[o] = c32.b; m_Data[o + 1] = c32.g; m_Data[o + 2] = c32.r; m_Data[o + 3] = c32.a; break;
                case TextureFormat.RFloat: BitConverter.GetBytes(c.r).CopyTo(m_Data, o); break;
                case TextureFormat.RGBAFloat: BitConverter.GetBytes(c.r).CopyTo(m_Data, o); BitConverter.GetBytes(c.g).CopyTo(m_Data, o + 4); BitConverter.GetBytes(c.b).CopyTo(m_Data, o + 8); BitConverter.GetBytes(c.a).CopyTo(m_Data, o + 12); break;
                default:
                    if (bpp == 4) { m_Data[o] = c32.r; m_Data[o + 1] = c32.g; m_Data[o + 2] = c32.b; m_Data[o + 3] = c32.a; }
                    else { m_Data[o] = c32.r; if (bpp > 1) m_Data[o + 1] = c32.g; }
                    break;
            }
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge; Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        int Index(int x, int y) => Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);

        public Color GetPixel(int x, int y) => Read(Index(x, y));
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Write(y * m_Width + x, color); }
        public void SetPixels(Color[] colors) => SetPixels(colors, 0);
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < m_Width * m_Height) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Width * m_Height; i++) Write(i, colors[i]);
        }
        public Color32[] GetPixels32() => GetPixels32(0);
        public Color32[] GetPixels32(int miplevel) { var r = new Color32[m_Width * m_Height]; for (int i = 0; i < r.Length; i++) r[i] = Read(i); return r; }
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Buffer.BlockCopy(data, 0, m_Data, 0, m_Data.Length);
        }
        public void LoadRawTextureData(IntPtr data, int size)
        {
            if (size < m_Data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Marshal.Copy(data, m_Data, 0, m_Data.Length);
        }
        public byte[] GetRawTextureData() => (byte[])m_Data.Clone();
        /// <summary>Copies the block of the active render target into this texture at destX, destY. Nothing renders here, so
        /// the target holds what it was cleared to: transparent black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.clear);
        }
        /// <summary>
        /// Unity uploads the CPU pixel copy to the GPU here; this stub uploads nothing.
        /// </summary>
        public void Apply() { }
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string m) : base(m) { } }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>A stable id per property name (the same for the whole run).</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name ?? "", out var id)) { id = s_Ids.Count + 1; s_Ids[name ?? ""] = id; }
                return id;
            }
        }
        public static Shader Find(string name)
        {
            // Any name gives a Shader here, even one no shader has; Unity's Shader.Find returns
            // null when no shader of that name exists.
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>Keeps the colours, floats, textures and keywords set on it (by name or by Shader.PropertyToID id).</summary>
    public class Material : Object
    {
        Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
        Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
        HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            CopyFrom(source);
        }
        void CopyFrom(Material s)
        {
            shader = s.shader;
            m_Colors = new Dictionary<int, Color>(s.m_Colors); m_Floats = new Dictionary<int, float>(s.m_Floats);
            m_Textures = new Dictionary<int, Texture>(s.m_Textures);
            m_Keywords = new HashSet<string>(s.m_Keywords);
        }
        internal override Object CloneObject() { var m = (Material)base.CloneObject(); m.CopyFrom(this); return m; }

        public Shader shader { get; set; }

        static int Id(string n) => Shader.PropertyToID(n);
        public void SetColor(string name, Color value) => SetColor(Id(name), value);
        public void SetColor(int id, Color value) => m_Colors[id] = value;
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int id) => m_Colors.TryGetValue(id, out var c) ? c : new Color(0, 0, 0, 0);
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var f) ? f : 0f;
        public void SetTexture(int id, Texture value) => m_Textures[id] = value;
        public Texture GetTexture(int id) => m_Textures.TryGetValue(id, out var t) ? t : null;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }

    public class Sprite : Object { }

    /// <summary>
    /// Holds no vertices, triangles or other data, unlike Unity's Mesh.
    /// </summary>
    public class Mesh : Object { }

    public class Font : Object
    {
        public Font() { }
    }

    public class AudioClip : Object
    {
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>
        /// Nothing sets samples, so it stays 0 and length is always 0; in Unity both come from the
        /// clip's audio data.
        /// </summary>
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString)) return false;
            var named = typeof(Color).GetProperty(htmlString.ToLowerInvariant(), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (named != null && named.PropertyType == typeof(Color)) { color = (Color)named.GetValue(null); return true; }
            if (htmlString[0] != '#') return false;
            string h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(ch => new string(ch, 2)));
            if (h.Length != 6 && h.Length != 8) return false;
            if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
