/*
 * Runs the opening sequence as a small state machine. Each call to Next hides the current window
 * and shows the next one: the logo, then the title, the profile and two intro windows, and finally
 * the Redland level is loaded. The logo advances by itself after logoTime, while the later windows
 * advance on a "Next" UI event. One language index into languages is shared across all windows.
 * "NextLang" and "PrevLang" step it with wrap-around, and UpdateLanguage pushes it to I18n, the
 * profile, the title's label and flag, and the LocalizedText components of the shown window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace JALVIVIK.DirtyRace
{
    public class StartGame : MonoBehaviour
    {
        /// <summary>
        /// Each value names the window currently shown; NONE exists only before the first Next.
        /// </summary>
        private enum State
        {
            NONE,
            LOGO,
            TITLE,
            PROFILE,
            INTRO,
            POSTCARD
        }

        /// <summary>
        /// How long the logo stays up, compared against GM.Instance.Time.
        /// </summary>
        public float logoTime = 1.0f;

        /// <summary>
        /// The order here sets the cycling order. It must hold at least one entry, because
        /// UpdateLanguage indexes it right after wrapping.
        /// </summary>
        public Language[] languages;

        public Sprite flagAustralian;
        public Sprite flagEnglish;
        public Sprite flagDanish;
        public Sprite flagHungarian;
        public Sprite flagTurkish;
        public Sprite flagUkranian;
        public Sprite flagCzech;
        public Sprite flagRomanian;
        public Sprite flagFrench;
        public Sprite flagGerman;
        public Sprite flagSpanish;
        public Sprite flagRussian;
        public Sprite flagPolish;
        public Sprite flagBrazilian;
        public Sprite flagDutch;

        private State state;
        private float time;
        private bool steamInitialized;
        private Image langFlag;
        private Text langText;
        private int lang;

        /// <summary>
        /// LocalizedText components of the most recently shown window. Next rebuilds the list so
        /// that a language change refreshes only those texts.
        /// </summary>
        private List<LocalizedText> localizedTexts = new List<LocalizedText>();

        private void OnEnable()
        {
            // Order matters here. The handler is attached before the Analytics events below are
            // raised, because ProcessUIEvent handles them. state is reset to NONE so the final
            // Next shows the logo. The saved language is looked up before UpdateLanguage(0)
            // applies it.
            GM.OnUIEvent += ProcessUIEvent;
            GM.GenerateSystemInfoFile();
            this.steamInitialized = SteamManager.Initialized;
            state = State.NONE;
            Profile.Instance.CheckBuildVersion();
            ApplySavedLanguage();
            // On the first enable langText and langFlag are still unset, so only I18n and the
            // profile change here.
            UpdateLanguage(0);
            AudioManager.Instance.Init();
            GM.Instance.Event(GameEventType.UI, "Analytics", "SystemInfo");
            GM.Instance.Event(GameEventType.UI, "Analytics", "CheckInstall");
            Next();
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            // Only the logo is timed. With time 3.0 and logoTime 1.0, Next fires on the first
            // frame where Time passes 4.0, and the switch to TITLE keeps it from firing again.
            if (state == State.LOGO && GM.Instance.Time > time + logoTime)
            {
                Next();
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "Analytics")
            {
                if (data == "SystemInfo")
                {
                    // Reports the version, OS, GPU, CPU, memory and screen details as one custom
                    // Unity Analytics event.
                    Analytics.CustomEvent("SystemInfo", new Dictionary<string, object>
                    {
                        {"version", GM.VersionNumber},
                        {"os", SystemInfo.operatingSystem},
                        {"gfx", SystemInfo.graphicsDeviceName},
                        {"gfxmem", SystemInfo.graphicsMemorySize},
                        {"cpu", SystemInfo.processorType},
                        {"mem", SystemInfo.systemMemorySize},
                        {"resolution", Screen.currentResolution.ToString()},
                        {"gfxtype", SystemInfo.graphicsDeviceType.ToString()},
                        {"procfreq", SystemInfo.processorFrequency},
                        {"proccount", SystemInfo.processorCount},
                    });
                }
            }
            else if (eventName == "Next")
            {
                Next();
            }
            else if (eventName == "NextLang")
            {
                UpdateLanguage(1);
            }
            else if (eventName == "PrevLang")
            {
                UpdateLanguage(-1);
            }
        }

        public void Next()
        {
            // The list is cleared first so that the hidden window's texts drop out.
            localizedTexts.Clear();
            GameObject window = null;
            switch (state)
            {
                case State.NONE:
                    time = GM.Instance.Time;
                    state = State.LOGO;
                    window = GM.Instance.ShowWindow("GameLogo");
                    break;
                case State.LOGO:
                    state = State.TITLE;
                    GM.Instance.HideWindow("GameLogo");
                    window = GM.Instance.ShowWindow("GameTitle");
                    // The title is the only window whose language label and flag are looked up.
                    // They are searched at any depth, and the references are kept after the title
                    // is hidden.
                    Transform langTransform = FindDeepChild(window.transform, "LangText");
                    if (langTransform != null)
                    {
                        langText = langTransform.gameObject.GetComponent<Text>();
                    }
                    langTransform = FindDeepChild(window.transform, "LangFlag");
                    if (langTransform != null)
                    {
                        langFlag = langTransform.gameObject.GetComponent<Image>();
                    }
                    break;
                case State.TITLE:
                    state = State.PROFILE;
                    GM.Instance.HideWindow("GameTitle");
                    window = GM.Instance.ShowWindow("GameProfile");
                    break;
                case State.PROFILE:
                    state = State.INTRO;
                    GM.Instance.HideWindow("GameProfile");
                    window = GM.Instance.ShowWindow("Intro");
                    break;
                case State.INTRO:
                    state = State.POSTCARD;
                    GM.Instance.HideWindow("Intro");
                    window = GM.Instance.ShowWindow("GameIntro");
                    break;
                case State.POSTCARD:
                    GM.Instance.HideWindow("GameIntro");
                    // State stays POSTCARD here and window stays null, so the text list is left
                    // empty.
                    GoGarage();
                    break;
            }
            if (window != null)
            {
                localizedTexts.AddRange(window.GetComponentsInChildren<LocalizedText>());
            }
            // Reapplies the current language so that the new window's texts show it at once.
            UpdateLanguage(0);
        }

        private bool LoadPlayer(string player)
        {
            return false;
        }

        private void GoGarage()
        {
            // The handler is detached before the level loads, so later Next or language events no
            // longer reach this object.
            GM.OnUIEvent -= this.ProcessUIEvent;
            GM.Instance.LoadLevel("Redland");
        }

        private void UpdateLanguage(int direction)
        {
            // Steps the index by direction and wraps it. With 15 entries, 14 + 1 becomes 0 and 0 -
            // 1 becomes 14; a direction of 0 just reapplies the current choice.
            lang += direction;
            if (lang >= languages.Length)
            {
                lang = 0;
            }
            else if (lang < 0)
            {
                lang = languages.Length - 1;
            }
            I18n.Instance.SetLang(languages[lang]);
            Profile.Instance.currentLang = languages[lang];
            // The label and flag update only after both title references are found. The label key
            // is common.language. followed by the enum name, for example common.language.HUN.
            // Languages without a case keep the previous flag.
            if (langText && langFlag)
            {
                langText.text = I18nExtension.i18n(string.Format("common.language.{0}", languages[lang].ToString()));
                switch (languages[lang])
                {
                    case Language.AUS:
                        langFlag.sprite = flagEnglish;
                        break;
                    case Language.ENG:
                        langFlag.sprite = flagEnglish;
                        break;
                    case Language.HUN:
                        langFlag.sprite = flagHungarian;
                        break;
                    case Language.DAN:
                        langFlag.sprite = flagDanish;
                        break;
                    case Language.TUR:
                        langFlag.sprite = flagTurkish;
                        break;
                    case Language.UKR:
                        langFlag.sprite = flagUkranian;
                        break;
                    case Language.CZE:
                        langFlag.sprite = flagCzech;
                        break;
                    case Language.ROM:
                        langFlag.sprite = flagRomanian;
                        break;
                    case Language.FRA:
                        langFlag.sprite = flagFrench;
                        break;
                    case Language.GER:
                        langFlag.sprite = flagGerman;
                        break;
                    case Language.ESP:
                        langFlag.sprite = flagSpanish;
                        break;
                    case Language.RUS:
                        langFlag.sprite = flagRussian;
                        break;
                    case Language.POL:
                        langFlag.sprite = flagPolish;
                        break;
                    case Language.BRA:
                        langFlag.sprite = flagBrazilian;
                        break;
                    case Language.NED:
                        langFlag.sprite = flagDutch;
                        break;
                }
            }
            foreach (LocalizedText localizedText in localizedTexts)
            {
                localizedText.UpdateText();
            }
        }

        private void ApplySavedLanguage()
        {
            // Falls back to index 0 when the profile's language is not in the array.
            lang = 0;
            for (int i = 0; i < languages.Length; ++i)
            {
                if (languages[i] == Profile.Instance.currentLang)
                {
                    lang = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Depth-first search. At each node, Find checks that node's direct children before the
        /// search recurses into them in order, so a shallower match in an earlier branch wins.
        /// aParent itself is never matched, and the method returns null when no descendant has the
        /// name.
        /// </summary>
        public static Transform FindDeepChild(Transform aParent, string aName)
        {
            var result = aParent.Find(aName);
            if (result != null)
            {
                return result;
            }
            foreach (Transform child in aParent)
            {
                result = FindDeepChild(child, aName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
