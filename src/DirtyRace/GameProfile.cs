/*
 * Drives a three-slot profile login screen. It spawns the PlayerInfo UI and shows each slot's
 * stored name, highlighting the chosen slot. It sets the two answer buttons to delete and load for
 * an existing slot, or to create for an empty one. Slot picks and button presses arrive through
 * GM.OnUIEvent, subscribed in OnEnable and dropped in OnDisable, and ProcessUIEvent calls
 * UpdateProfile after each change. UpdateProfile loads every existing slot to read its name from
 * the shared Profile singleton, so it must end by loading or creating the selected slot. Update
 * only enables the create button once a name is typed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace JALVIVIK.DirtyRace
{
    public class GameProfile : MonoBehaviour
    {
        /// <summary>
        /// Only one mode exists; Update and ProcessUIEvent do nothing unless mode is Login.
        /// </summary>
        public enum Mode
        {
            Login
        }
        public Mode mode = Mode.Login;

        /// <summary>
        /// Labels for slots 1, 2 and 3; slots are numbered from 1 here, and selectedProfile uses
        /// the same numbering.
        /// </summary>
        public Text profile1;
        public Text profile2;
        public Text profile3;
        /// <summary>
        /// answerA acts as delete and answerB as load or create; UpdateProfile rewrites their
        /// labels, interactable flags and alpha for the selected slot.
        /// </summary>
        public Button answerA;
        public Text textA;
        public Button answerB;
        public Text textB;

        public Material unselectedProfileMaterial;
        public Material selectedProfileMaterial;

        /// <summary>
        /// Taken from the PlayerInfo UI spawned in Start; Update returns while it is still null.
        /// </summary>
        CardPlayer cardPlayer;
        Profile profile;

        int selectedProfile;

        /// <summary>
        /// Copied into the card's anchoredPosition once in Start, so changing it later has no
        /// effect on an existing card.
        /// </summary>
        [SerializeField, HideInInspector]
        public Vector2 cardPosition;


        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable so a disabled screen receives no UI events;
            // the profile is cached here because OnEnable runs before Start, where UpdateProfile
            // first uses it.
            GM.OnUIEvent += ProcessUIEvent;

            profile = Profile.Instance;
        }


        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }


        void Start()
        {
            GameObject ui = GM.Instance.CreateUI("PlayerInfo");
            if (ui != null)
            {
                GameObject cardRef = ui.transform.Find("Panel/CardPlayer").gameObject;
                if (cardRef != null)
                {
                    RectTransform cardRect = cardRef.GetComponent<RectTransform>();
                    cardRect.anchoredPosition = cardPosition;
                    cardPlayer = cardRef.GetComponent<CardPlayer>();
                }
            }

            cardPlayer.loginMode = true;

            // Begins on the slot Profile remembers; UpdateProfile then loads that slot or creates
            // it if it is empty.
            selectedProfile = Profile.Instance.savedIndex;
            UpdateProfile();

            // The volume settings are static on Profile and are pushed to the audio manager once,
            // when the screen starts.
            AudioManager.Instance.Volume = Profile.volume;
            AudioManager.Instance.SFXVolume = Profile.sfxVolume;
            AudioManager.Instance.MenuMusicVolume = Profile.menuMusicVolume;
            AudioManager.Instance.RaceMusicVolume = Profile.raceMusicVolume;
        }


        void Update()
        {
            if (cardPlayer == null) return;

            if (mode == Mode.Login)
            {
                if (cardPlayer != null && cardPlayer.NameInput.gameObject.activeSelf)
                {
                    // While the name field is shown, the create button is enabled and fully opaque
                    // only for a non-empty name, with alpha 0.3 otherwise; this runs every frame
                    // and overrides what UpdateProfile set.
                    answerB.interactable = cardPlayer.NameInput.text.Length > 0;
                    textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, cardPlayer.NameInput.text.Length > 0 ? 1.0f : 0.3f);
                }
            }
        }


        void UpdateProfile()
        {
            Profile.Instance.Index = selectedProfile;

            // Each LoadProfile replaces the data the shared profile holds. For example, with slots
            // 1 and 3 saved and slot 1 selected, this loads 1, then 3, then 1 again further down.
            if (profile.IsProfileExists(1))
            {
                profile.LoadProfile(1);
                profile1.text = profile.Name;
            }
            else
            {
                profile1.text = I18n.Instance.Get("common.gameprofile.empty");
            }

            if (profile.IsProfileExists(2))
            {
                profile.LoadProfile(2);
                profile2.text = profile.Name;
            }
            else
            {
                profile2.text = I18n.Instance.Get("common.gameprofile.empty");
            }

            if (profile.IsProfileExists(3))
            {
                profile.LoadProfile(3);
                profile3.text = profile.Name;
            }
            else
            {
                profile3.text = I18n.Instance.Get("common.gameprofile.empty");
            }

            profile1.material = (selectedProfile == 1) ? selectedProfileMaterial : unselectedProfileMaterial;
            profile2.material = (selectedProfile == 2) ? selectedProfileMaterial : unselectedProfileMaterial;
            profile3.material = (selectedProfile == 3) ? selectedProfileMaterial : unselectedProfileMaterial;

            // The selected slot is loaded last so that the profile and the card show it, rather
            // than whichever slot was read for its label.
            if (profile.IsProfileExists(selectedProfile))
            {
                profile.LoadProfile(selectedProfile);

                answerA.interactable = true;
                textA.text = I18n.Instance.Get("common.gameprofile.delete");
                textA.color = new Color(textA.color.r, textA.color.g, textA.color.b, 1.0f);

                answerB.interactable = true;
                textB.text = I18n.Instance.Get("common.gameprofile.load");
                textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, 1.0f);

                cardPlayer.NameInputMode = false;
            }
            else
            {
                // An empty slot gets a fresh profile in memory only; nothing is written until the
                // create handler in ProcessUIEvent calls Save.
                profile.CreateProfile(selectedProfile);

                answerA.interactable = false;
                textA.text = I18n.Instance.Get("common.gameprofile.delete");
                textA.color = new Color(textA.color.r, textA.color.g, textA.color.b, 0.3f);

                answerB.interactable = true;
                textB.text = I18n.Instance.Get("common.gameprofile.create");
                // Starts dim even though interactable; Update raises it to full alpha once a name
                // is typed.
                textB.color = new Color(textB.color.r, textB.color.g, textB.color.b, 0.3f);

                // Swaps the name label for an empty input field and resets skill to NOVICE for the
                // new profile.
                cardPlayer.NameValue.gameObject.SetActive(false);
                cardPlayer.NameInput.gameObject.SetActive(true);
                cardPlayer.NameInput.text = "";
                profile.skill = Driver.Skills.NOVICE;

                cardPlayer.NameInputMode = true;
            }

            cardPlayer.UpdateCard();
        }


        void ProcessUIEvent(string eventName, string data)
        {
            // A destroyed Unity object compares equal to null, so a handler still subscribed on a
            // destroyed component returns here.
            if (this == null) return;
            if (mode != Mode.Login) return;

            if (eventName == "SelectProfile")
            {
                // The data is the slot number; on text that isn't an integer, TryParse sets
                // selectedProfile to 0, which leaves all three labels unhighlighted.
                int.TryParse(data, out selectedProfile);
                UpdateProfile();
                return;
            }

            if (eventName == "Profile")
            {
                if (data == "AnswerA")
                {
                    // Delete only opens a confirmation popup; the deletion itself happens in the
                    // branch below that matches the popup's text key.
                    if (profile.IsProfileExists(selectedProfile))
                    {
                        GM.Instance.ShowPopup("common.delete_profile.title", "common.delete_profile.text", "common.delete_profile.no", "common.delete_profile.yes");
                    }
                }
                else
                if (data == "AnswerB")
                {
                    if (profile.IsProfileExists(selectedProfile))
                    {
                        // Loading an existing slot applies it, logs the connected controllers to
                        // Unity Analytics, then loads the Redland level, travelling to HOME when
                        // the profile's last mode was HOME.
                        profile.CleanupSerials();
                        profile.Apply();

                        Analytics.CustomEvent(
                            "Joysticks",
                            new System.Collections.Generic.Dictionary<string, object>
                              {
                              { "joystick_count", PlayerController.GetControllersCount() },
                              { "joysticks", PlayerController.GetControllersName() }
                              });

                        if (Profile.lastMode == "HOME")
                        {
                            GM.Instance.travelToGameMode = GameController.Mode.HOME;
                        }

                        GM.Instance.LoadLevel("Redland");
                    }
                    else
                    {
                        // Name and gender are read from the card before DestroyUI removes the
                        // PlayerInfo UI that holds it; the new profile is then applied and saved,
                        // and a Next UI event follows.
                        profile.CreateProfile(selectedProfile);
                        profile.Name = cardPlayer.NameInput.text;
                        Profile.gender = cardPlayer.gender;
                        GM.Instance.DestroyUI("PlayerInfo");

                        GM.Instance.StartNewGame();
                        profile.Apply();
                        profile.Save();

                        GM.Instance.Event(GameEventType.UI, "Next");
                    }
                }
            }
            if (eventName == "common.delete_profile.text")
            {
                // Deletes only for the yes key and only if the slot still exists, then refreshes
                // so the emptied slot switches to create mode.
                if ((data == "common.delete_profile.yes") && (profile.IsProfileExists(selectedProfile)))
                {
                    profile.Delete(selectedProfile);
                    UpdateProfile();
                }
            }
        }
    }
}
