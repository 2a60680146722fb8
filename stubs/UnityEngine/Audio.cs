// Stand-in for the Unity engine's AudioSource and AudioListener (not the real engine): value holders that track play state; no sound.
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool mute;
        public float spread;
        public int priority = 128;
        public float maxDistance = 500f;

        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] double m_StartedAt;
        /// <summary>Every PlayOneShot (clip, volume scale) in order; a stand-in helper for tests.</summary>
        [NonSerialized] public readonly List<KeyValuePair<AudioClip, float>> oneShots = new List<KeyValuePair<AudioClip, float>>();

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        /// <summary>True from Play until Stop, or until a clip with a known length has run out (when not looping).</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (loop || clip == null || clip.length <= 0f) return true;
                if (Time.s_UnscaledTime - m_StartedAt >= clip.length / Mathf.Max(0.01f, Mathf.Abs(m_Pitch))) m_Playing = false;
                return m_Playing;
            }
        }
        public float time { get => m_Playing ? (float)(Time.s_UnscaledTime - m_StartedAt) : 0f; set => m_StartedAt = Time.s_UnscaledTime - value; }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { m_Playing = false; }

        public void Play() { m_Playing = true; m_Paused = false; m_StartedAt = Time.s_UnscaledTime; }
        public void Play(ulong delay) => Play();
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShots.Add(new KeyValuePair<AudioClip, float>(clip, volumeScale)); }
    }

    public class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get => s_Volume; set => s_Volume = value; }
        public static bool pause { get; set; }
    }

}
