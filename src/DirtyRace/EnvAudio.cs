using UnityEngine;
using JALVIVIK.Util;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Sets an audio source's volume to the global SFX volume times its own factor on enable, then
    /// again on each "SFXVolume" game event, whose data carries the new global volume.
    /// </summary>
    public class EnvAudio : MonoBehaviour
    {
        public AudioSource sfx;
        public float sfxOwnVolume = 1;

        void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
            if (sfx != null)
            {
                sfx.volume = AudioManager.Instance.SFXVolume * sfxOwnVolume;
            }
        }

        void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "SFXVolume")
            {
                if (sfx != null)
                {
                    float vol = 0;
                    // Parsed with invariant culture: "0.5" with sfxOwnVolume 0.8 gives 0.4;
                    // unparsable data leaves the volume as it was.
                    if (float.TryParse(data, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out vol))
                    {
                        sfx.volume = sfxOwnVolume * vol;
                    }
                }
            }
        }
    }
}
