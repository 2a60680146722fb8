// Stand-in for the Unity engine's AnimationCurve, Keyframe, Gradient and Random (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Unity's Keyframe also carries inWeight, outWeight and weightedMode; this stub has none
        /// of them, so Evaluate below never uses weighted tangents.
        /// </summary>
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Keys with Hermite interpolation between them using their tangents; outside the keys the wrap modes apply (default: clamp).</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
        /// <summary>
        /// Unity exposes these as the settable preWrapMode and postWrapMode properties; this stub
        /// has no property for them, so calling code cannot change them from ClampForever.
        /// </summary>
        [SerializeField] WrapMode m_PreWrap = WrapMode.ClampForever, m_PostWrap = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Keys = new List<Keyframe>(keys ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }

        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float t0 = m_Keys[0].time, t1 = m_Keys[n - 1].time, len = t1 - t0;
            if (time < t0) time = Wrap(time, t0, len, m_PreWrap);
            else if (time > t1) time = Wrap(time, t0, len, m_PostWrap);
            if (time <= t0) return m_Keys[0].value;
            if (time >= t1) return m_Keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }
        static float Wrap(float time, float start, float len, WrapMode mode)
        {
            if (len <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, len);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, len);
                default: return time;
            }
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
    public enum GradientMode { Blend, Fixed }

    /// <summary>
    /// Unity's Gradient also has colorKeys and alphaKeys properties; in this stub the keys can be
    /// set only through SetKeys and cannot be read back.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode;
        static T[] Sorted<T>(T[] a, Func<T, float> time) { var c = (T[])(a ?? new T[0]).Clone(); Array.Sort(c, (p, q) => time(p).CompareTo(time(q))); return c; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { m_ColorKeys = Sorted(colorKeys, k => k.time); m_AlphaKeys = Sorted(alphaKeys, k => k.time); }
        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                int i = 0;
                while (i < m_ColorKeys.Length - 1 && time > m_ColorKeys[i + 1].time) i++;
                var k0 = m_ColorKeys[i];
                if (time <= k0.time || i == m_ColorKeys.Length - 1) c = time <= m_ColorKeys[0].time ? m_ColorKeys[0].color : k0.color;
                else
                {
                    var k1 = m_ColorKeys[i + 1];
                    c = mode == GradientMode.Fixed ? k1.color : Color.LerpUnclamped(k0.color, k1.color, (time - k0.time) / Mathf.Max(1e-6f, k1.time - k0.time));
                }
            }
            float a = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                int i = 0;
                while (i < m_AlphaKeys.Length - 1 && time > m_AlphaKeys[i + 1].time) i++;
                var k0 = m_AlphaKeys[i];
                if (time <= k0.time || i == m_AlphaKeys.Length - 1) a = time <= m_AlphaKeys[0].time ? m_AlphaKeys[0].alpha : k0.alpha;
                else
                {
                    var k1 = m_AlphaKeys[i + 1];
                    a = mode == GradientMode.Fixed ? k1.alpha : Mathf.LerpUnclamped(k0.alpha, k1.alpha, (time - k0.time) / Mathf.Max(1e-6f, k1.time - k0.time));
                }
            }
            c.a = a;
            return c;
        }
    }

    /// <summary>Xorshift128 generator like Unity's; seed it with InitState for repeatable runs.</summary>
    public static class Random
    {
        /// <summary>
        /// Unity's Random also has state, insideUnitSphere and ColorHSV; this stub keeps only
        /// InitState, value and the two Range overloads.
        /// </summary>
        static uint x, y, z, w;
        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            unchecked
            {
                x = (uint)seed; y = x * 1812433253u + 1u; z = y * 1812433253u + 1u; w = z * 1812433253u + 1u;
            }
        }
        static uint Next()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }
        /// <summary>0..1, both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;
        /// <summary>min..max, both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        /// <summary>min..max-1 (max excluded); returns min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return (int)(min + (long)(Next() % (uint)((long)max - min)));
        }
    }
}
