/*
 * Singleton that owns the game's music and sound-effect AudioSources, both on an object named
 * Audio that also carries AudioController. Volume properties store values in Profile and push them
 * to the live sources; music volume is the menu or race volume times the playing song's own
 * volume. Construction creates the object when none exists and preloads the listed effects into
 * clipList, while PlaySound loads other ids on demand. StartMusic picks a playlist by scene name
 * and plays one song, and AudioController fades it. LoadSound returns its clip through the shared
 * newclip field, so each result must be read before the next load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace {
    public sealed class AudioManager {
        /// <summary>
        /// A resource name paired with its own volume factor; the name goes through i18n before
        /// loading.
        /// </summary>
        public class sound {
            public string filename;
            public float volume;

            public sound(string fn, float vol)
            {
                filename = fn;
                volume = vol;
            }
        }

        /// <summary>
        /// A loaded clip with its volume factor, as cached in clipList.
        /// </summary>
        public class clip {
            public AudioClip audioclip;
            public float volume;

            public clip(AudioClip cl, float vol)
            {
                audioclip = cl;
                volume = vol;
            }
        }

        /// <summary>
        /// Keyed by the untranslated sound id; filled at construction and extended by PlaySound.
        /// </summary>
        private Dictionary<string, clip> clipList;
        /// <summary>
        /// The single instance, built once by the static field initializer, which also runs the
        /// constructor's object setup.
        /// </summary>
        private static readonly AudioManager instance = new AudioManager();

        public static AudioManager Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// AudioListener.volume is global, so this scales music and effects together.
        /// </summary>
        public float Volume {
            set {
                Profile.volume = value;
                AudioListener.volume = value;
            }
            get {
                return Profile.volume;
            }
        }

        /// <summary>
        /// The profile value is always stored, but sources change only while time runs; with
        /// timeScale 0 the value takes effect on a later ChangeSfxVolume call, such as unmuting.
        /// </summary>
        public float SFXVolume {
            set {
                Profile.sfxVolume = value;
                if (Time.timeScale != 0f) {
                    ChangeSfxVolume(Profile.sfxVolume);
                }
            }
            get {
                return Profile.sfxVolume;
            }
        }

        /// <summary>
        /// Changes the playing music at once only in ui mode; otherwise the value is used at the
        /// next song start or fade-in.
        /// </summary>
        public float MenuMusicVolume {
            set {
                Profile.menuMusicVolume = value;
                if (musicMode == "ui") {
                    audioMusic.volume = Profile.menuMusicVolume * MusicOwnVolume;
                }
            }
            get {
                return Profile.menuMusicVolume;
            }
        }

        public float RaceMusicVolume {
            set {
                Profile.raceMusicVolume = value;
                if (musicMode == "race") {
                    audioMusic.volume = Profile.raceMusicVolume * MusicOwnVolume;
                }
            }
            get {
                return Profile.raceMusicVolume;
            }
        }

        /// <summary>
        /// Own volume of the song last passed to PlayMusic.
        /// </summary>
        public float MusicOwnVolume {
            get {
                return musicOwnVolume;
            }
        }

        #region audiotiedostot
        /// <summary>
        /// Effect ids with volume factors; PlaySound multiplies the factor by SFXVolume.
        /// </summary>
        private sound[] sfxFilenames = {
            new sound("sfx.ui.onClick", 0.3f),
            new sound("sfx.ui.whiteClick", 0.1f),
            new sound("sfx.race.start", 0.8f),
            new sound("sfx.race.checkPoint", 0.8f),
            new sound("sfx.ui.bubblePop", 0.8f),
            new sound("sfx.ui.inflateTire", 0.8f),
            new sound("sfx.ui.deflateTire", 0.8f),
            new sound("sfx.ui.pay", 0.7f),
            new sound("sfx.ui.fail", 0.7f),
            new sound("sfx.ui.income", 0.7f),
            new sound("sfx.race.unlock", 0.8f),
        };

        /// <summary>
        /// Each playlist orders the same five songs differently, with its own volume per entry;
        /// StartMusic indexes it with song.
        /// </summary>
        private sound[] backyardMusicFilenames = {
            new sound("music.music1", 0.3f),
            new sound("music.music2", 0.5f),
            new sound("music.music3", 0.5f),
            new sound("music.music4", 0.5f),
            new sound("music.music5", 0.5f),
        };

        private sound[] redlandMusicFilenames = {
            new sound("music.music5", 0.2f),
            new sound("music.music4", 0.5f),
            new sound("music.music3", 0.5f),
            new sound("music.music2", 0.5f),
            new sound("music.music1", 0.5f),
        };

        private sound[] setupMusicFilenames = {
            new sound("music.music2", 0.5f),
            new sound("music.music3", 0.5f),
            new sound("music.music4", 0.5f),
            new sound("music.music5", 0.5f),
            new sound("music.music1", 0.5f),
        };

        /// <summary>
        /// A single entry, so the index always wraps to 0 and the Start scene always plays this
        /// song.
        /// </summary>
        private sound[] startMusicFilenames = { new sound("music.music3", 0.5f) };

        private string sfxPath = "Audio/";
        private string musicPath = "Audio/Music/";
        #endregion

        /// <summary>
        /// Flat pairs of scene name and music mode, read two at a time by AudioController.
        /// </summary>
        public string[] Scenes = { "Start", "ui", "Redland", "ui", "Imalona", "race", "Setup", "race", "StarterTestScene", "ui" };

        public string musicMode;

        private GameObject audioObject;
        public AudioSource audioMusic;
        /// <summary>
        /// Index into the current playlist; StartMusic advances or resets it and wraps it to 0 past
        /// the end.
        /// </summary>
        public int song;
        private float musicOwnVolume;

        public AudioSource audioSfx;
        /// <summary>
        /// Result slot for LoadSound, read right after each call.
        /// </summary>
        private AudioClip newclip;


        private AudioManager()
        {
            // clipList must exist before InitSfx fills it.
            clipList = new Dictionary<string, clip>();

            InitAudio();
            InitSfx();
        }

        private void InitAudio()
        {
            // mahdolliset ääniasetukset
            audioObject = GameObject.Find("Audio");

            // If an object named Audio already exists, it is used as found and neither source
            // field is set here.
            if (audioObject == null) {
                audioObject = new GameObject();
                audioObject.name = "Audio";
                audioObject.AddComponent<AudioController>();

                audioMusic = audioObject.AddComponent<AudioSource>();
                audioMusic.loop = false;
                audioMusic.playOnAwake = false;
                // Music starts at the menu volume and effects get their own source, so music fades
                // leave effects untouched.
                audioMusic.volume = MenuMusicVolume;

                // sfx-äänet
                audioSfx = audioObject.AddComponent<AudioSource>();
                audioSfx.loop = false;
                audioSfx.playOnAwake = false;
                audioSfx.volume = SFXVolume;
            }
        }

        public void Init()
        {
        }

        /// <summary>
        /// Muting sends 0 through ChangeSfxVolume without touching Profile, so unmuting restores
        /// the stored volume.
        /// </summary>
        public void ToggleMuteSFX(bool mute)
        {
            if (mute) {
                ChangeSfxVolume(0f);
            } else {
                ChangeSfxVolume(Profile.sfxVolume);
            }
        }

        private void InitSfx()
        {
            // The file name comes from i18n, which returns the id itself when no entry exists,
            // while the untranslated id stays the cache key.
            for (int i = 0; i < sfxFilenames.Length; i++) {
                string filenameTemp = sfxFilenames[i].filename;
                string pathTemp = sfxPath + filenameTemp.i18n();

                // An id listed twice is loaded only once.
                if (!clipList.ContainsKey(filenameTemp)) {
                    LoadSound(pathTemp);
                    clip c = new clip(newclip, sfxFilenames[i].volume);
                    clipList.Add(filenameTemp, c);
                }
            }
        }

        public void ChangeSfxVolume(float volume)
        {
            // Does nothing while time is stopped; otherwise it sends the volume as a game event in
            // invariant format with four decimals, e.g. 0.15 as 0.1500, then applies it to each
            // loaded car, the effect source and the sky audio.
            if (Time.timeScale > 0) {
                GM.Instance.Event(GameEventType.GAME, "SFXVolume", volume.ToString("F4", CultureInfo.InvariantCulture)); // "." vaan, ei "," desimaali merkkinä

                foreach (KeyValuePair<string, CarLogic> item in GM.Instance.loadedCars) {
                    item.Value.SetSFXVolume(volume);
                }

                if (audioSfx) {
                    audioSfx.volume = volume;
                }

                if (EnviroSky.instance != null) {
                    // Ambient sound is always silenced, and only weather sound follows the effects
                    // volume.
                    EnviroSky.instance.Audio.ambientSFXVolume = 0;
                    EnviroSky.instance.Audio.weatherSFXVolume = volume;
                }
            }
        }

        void LoadSound(string fullname)
        {
            // Resources.Load returns null for a missing resource; an exception is caught and
            // leaves newclip unchanged.
            try {
                newclip = Resources.Load<AudioClip>(fullname);
            } catch (Exception) {
            }
        }

        public void StartMusic(string scene, bool stepToNextMusic)
        {
            // Example: song 4 with stepToNextMusic true becomes 5, past a five-entry list, and
            // wraps to 0; false always restarts at 0.
            song = stepToNextMusic ? song + 1 : 0;

            // Scenes without a case, TopSpeed included, play nothing and leave the current clip in
            // place.
            switch (scene) {
                case "Start":
                    if (song >= startMusicFilenames.Length) {
                        song = 0;
                    }

                    PlayMusic(startMusicFilenames[song], false);
                    break;
                case "Redland":
                case "Boodja":
                case "Yanagin":
                    if (song >= redlandMusicFilenames.Length) {
                        song = 0;
                    }

                    PlayMusic(redlandMusicFilenames[song], false);
                    break;
                case "Gutta":
                case "Imalona":
                    if (song >= backyardMusicFilenames.Length) {
                        song = 0;
                    }

                    // The flag picks the volume: Gutta, Imalona and Setup use race music volume,
                    // while Start and the Redland group use menu music volume.
                    PlayMusic(backyardMusicFilenames[song], true);
                    break;
                case "Setup":
                    if (song >= setupMusicFilenames.Length) {
                        song = 0;
                    }

                    PlayMusic(setupMusicFilenames[song], true);
                    break;
                case "TopSpeed":
                default:
                    break;
            }
        }

        void PlayMusic(sound snd, bool raceScene)
        {
            LoadSound(musicPath + snd.filename.i18n());

            musicOwnVolume = snd.volume;
            audioMusic.clip = newclip;

            // Race scenes use race music volume, others menu music volume, both scaled by the
            // song's own volume; the song starts no louder than that, and a quieter start is kept
            // for AudioController's fade to raise.
            if (raceScene) {
                audioMusic.volume = Mathf.Min(audioMusic.volume, RaceMusicVolume * musicOwnVolume);
            }

            if (!raceScene) {
                audioMusic.volume = Mathf.Min(audioMusic.volume, MenuMusicVolume * musicOwnVolume);
            }

            audioMusic.Play();
        }

        public void PlaySound(string id)
        {
            float v = 0f;

            // An uncached id is loaded on demand with its volume from sfxFilenames, or 0 when
            // unlisted, which plays it silent.
            if (!clipList.ContainsKey(id)) {
                for (int i = 0; i < sfxFilenames.Length; i++) {
                    if (sfxFilenames[i].filename == id) {
                        v = sfxFilenames[i].volume;
                        break;
                    }
                }

                LoadSound(sfxPath + id.i18n());
                clip c = new clip(newclip, v);
                clipList.Add(id, c);
            }

            // Playback volume is SFXVolume times the sound's factor, e.g. 0.5 × 0.8 = 0.4 for
            // sfx.race.start.
            if (audioSfx && clipList != null && clipList[id] != null) {
                audioSfx.PlayOneShot(clipList[id].audioclip, SFXVolume * clipList[id].volume);
            }
        }



    }
}
