// Stand-in for the Unity engine's AudioSource and AudioListener (not the real engine): value holders that track play state; no sound.
using System;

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

        [NonSerialized] bool m_Playing;
        [NonSerialized] double m_StartedAt;

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        /// <summary>True from Play until Stop, or until a clip with a known length has run out (when not looping).</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (loop || clip == null || clip.length <= 0f) return true;
                if (Time.s_UnscaledTime - m_StartedAt >= clip.length / Mathf.Max(0.01f, Mathf.Abs(m_Pitch))) m_Playing = false;
                return m_Playing;
            }
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() { m_Playing = false; }

        public void Play() { m_Playing = true; m_StartedAt = Time.s_UnscaledTime; }
        public void Stop() => m_Playing = false;
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get => s_Volume; set => s_Volume = value; }
    }

}
