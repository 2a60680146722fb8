/*
 * Persistent component that switches and fades music as the active scene changes and as race
 * events arrive. Each frame, unless a fade is running, it checks for a new scene build index, maps
 * the scene name to a music mode through AudioManager's Scenes pairs and starts a fade-out. When
 * the volume reaches zero it starts the scene's first song and fades it in. ControlPlaylist moves
 * on to the next song when one ends. Three flags carry the fade state between frames, and
 * ProcessEvent sets them from race events.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace {
    public class AudioController : MonoBehaviour {
        private string activeScene;

        private AudioManager audiomanager;

        /// <summary>
        /// Starts at -1 so the first SetSceneName treats the current scene as new, unless that
        /// scene's own build index is also -1.
        /// </summary>
        private int activeSceneBuildIndex = -1;

        private bool zeroingVolume;

        private bool raisingVolume;

        /// <summary>
        /// Whether music plays on after a fade-out and advances when a song ends; the Ready event
        /// clears it.
        /// </summary>
        private bool musicContinues;


        void Awake() {
            // The object survives scene loads, so fades and playlist position carry across scenes.
            DontDestroyOnLoad(transform.gameObject);
        }

        // Use this for initialization
        void Start() {
            audiomanager = AudioManager.Instance;

            if (Application.isEditor) {
                audiomanager.MenuMusicVolume = 0;
                audiomanager.RaceMusicVolume = 0;
                audiomanager.SFXVolume = 0.15f;
            }

            activeSceneBuildIndex = -1;
        }

        // Update is called once per frame
        void Update() {
            if (audiomanager == null) {
                return;
            }

            // Scene and playlist checks wait while a fade runs, so a scene change during a fade is
            // picked up after it ends.
            if (!zeroingVolume && !raisingVolume) {
                SetSceneName();
                ControlPlaylist();
            }

            // Both branches can run in one frame: a finished fade-out sets raisingVolume, and the
            // fade-in takes its first step at once.
            if (zeroingVolume) {
                ZeroMusicVolume();
            }

            if (raisingVolume) {
                ResetMusicVolume();
            }
        }

        /// <summary>
        /// Koitetaan vaihtaa pelimuusikka kohtausta aina vaihdettaessa.
        /// </summary>
        private void SetSceneName() {
            if (audiomanager == null || !Application.isPlaying) {
                return;
            }

            Scene scene = SceneManager.GetActiveScene();

            if (scene.buildIndex != activeSceneBuildIndex) {
                activeScene = scene.name;
                activeSceneBuildIndex = scene.buildIndex;

                // Scenes holds name/mode pairs, so the loop steps by two and reads the mode at i +
                // 1; an unlisted scene keeps the previous musicMode.
                for (var i = 0; i < audiomanager.Scenes.Length; i = i + 2) {
                    if (audiomanager.Scenes[i] == activeScene) {
                        audiomanager.musicMode = audiomanager.Scenes[i + 1];
                        break;
                    }
                }

                zeroingVolume = true;
                musicContinues = true;
            }
        }

        private void ZeroMusicVolume() {
            float newVolume = audiomanager.audioMusic.volume;

            // Steps down 0.05 per frame and clamps to 0, e.g. 0.12 becomes 0.07, then 0.02, then
            // 0, so the exact test below is reached.
            newVolume = newVolume > 0.05f ? newVolume - 0.05f : 0f;
            audiomanager.audioMusic.volume = newVolume;

            if (newVolume == 0f) {
                zeroingVolume = false;

                if (audiomanager.audioMusic.isPlaying) {
                    audiomanager.audioMusic.Stop();
                }

                // StartMusic with false restarts at the first song, which starts silent because
                // the volume is 0 here.
                if (musicContinues) {
                    audiomanager.StartMusic(activeScene, false);
                    raisingVolume = true;
                } else {
                    audiomanager.audioMusic.Stop();
                    musicContinues = false;
                }
            }
        }

        private void ResetMusicVolume() {
            float newVolume = audiomanager.audioMusic.volume;
            float targetVolume = audiomanager.MusicOwnVolume;

            if (audiomanager.musicMode == "ui") {
                targetVolume *= audiomanager.MenuMusicVolume;
            } else if (audiomanager.musicMode == "race") {
                targetVolume *= audiomanager.RaceMusicVolume;
            }

            // Adds 0.05 while below target, else takes the target exactly; with target 0.12 the
            // steps are 0, 0.05, 0.10, 0.15, then 0.12.
            newVolume = newVolume < targetVolume ? newVolume + 0.05f : targetVolume;
            audiomanager.audioMusic.volume = newVolume;

            if (newVolume == targetVolume) {
                raisingVolume = false;
            }
        }

        private void ControlPlaylist() {
            // Songs do not loop, so a stopped clip means the song ended; the next song starts
            // silent and fades in.
            if (audiomanager.audioMusic.clip != null && !audiomanager.audioMusic.isPlaying && musicContinues) {
                audiomanager.audioMusic.volume = 0;
                audiomanager.StartMusic(activeScene, true);
                raisingVolume = true;
            }
        }

        /// <summary>
        /// Ready fades music out without restarting it, Start plays the race start sound, and Stop
        /// restarts the first song and fades it in; eventData is not read.
        /// </summary>
        public void ProcessEvent(string eventName, string eventData = "") {
            if (eventName == "Ready") {
                musicContinues = false;
                zeroingVolume = true;
            } else if (eventName == "Start") {
                audiomanager.PlaySound("sfx.race.start");
            } else if (eventName == "Stop") {
                musicContinues = true;
                audiomanager.StartMusic(activeScene, false);
                raisingVolume = true;
            }
        }

        protected virtual void OnEnable() {
            GM.OnRaceEvent += ProcessEvent;
        }

        protected virtual void OnDisable() {
            GM.OnRaceEvent -= ProcessEvent;
        }
    }
}
