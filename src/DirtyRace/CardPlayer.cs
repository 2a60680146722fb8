/*
 * Fills a player info card from Profile and the player driver, in one of two modes. In login mode
 * with name input on, it shows an editable name field, a clickable avatar that toggles gender, and
 * zero cars. Otherwise it shows the stored profile values. UpdateCard is the single refresh: it
 * runs on enable, on each set of NameInputMode and after NextAvatar. It reads panel, which is only
 * assigned in OnEnable, so the card must be enabled once before NameInputMode is set. Typed
 * characters pass through ValidateName, which turns Enter into a "Profile"/"AnswerB" UI event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class CardPlayer : MonoBehaviour
    {
        [SerializeField]
        private InputField nameInput;
        [SerializeField]
        private Text nameValue;
        [SerializeField]
        private Text skillValue;
        [SerializeField]
        private Text genderValue;

        /// <summary>
        /// Gender being chosen; shown only while loginMode and nameInputMode are both on, otherwise
        /// Profile.gender is shown.
        /// </summary>
        public Gender gender;
        [SerializeField]
        private Text carsValue;
        [SerializeField]
        private Text moneyValue;
        [SerializeField]
        private Text rewardsValue;
        [SerializeField]
        private Text mechanicValue;
        [SerializeField]
        private Text racerValue;
        [SerializeField]
        private Text dealerValue;

        /// <summary>
        /// When on, hides the name text and, in login mode, shows the input field instead.
        /// </summary>
        private bool nameInputMode;

        public Button avatarChangeButton;
        public Image changeIcon;
        [Header("Avatar sprites")]
        public Sprite malePicture;
        public Sprite femalePicture;
        public Image signature;
        public Sprite maleSignature;
        public Sprite femaleSignature;

        /// <summary>
        /// Hides the panel's background image, stops ClickedOutside from closing the card and,
        /// together with nameInputMode, turns on the editing controls.
        /// </summary>
        public bool loginMode;

        /// <summary>
        /// Parent object of the card; its Image is switched by loginMode in UpdateCard.
        /// </summary>
        private GameObject panel;

        //命名实现
        public InputField NameInput
        {
            get
            {
                return this.nameInput;
            }
            set
            {
                this.nameInput = value;
            }
        }

        /// <summary>
        /// Plain accessors for the serialized fields; assigning one changes which component the
        /// next UpdateCard writes to.
        /// </summary>
        public Text NameValue
        {
            get
            {
                return this.nameValue;
            }
            set
            {
                this.nameValue = value;
            }
        }

        public Text SkillValue
        {
            get
            {
                return this.skillValue;
            }
            set
            {
                this.skillValue = value;
            }
        }

        public Text GenderValue
        {
            get
            {
                return this.genderValue;
            }
            set
            {
                this.genderValue = value;
            }
        }

        public Text CarsValue
        {
            get
            {
                return this.carsValue;
            }
            set
            {
                this.carsValue = value;
            }
        }

        public Text MoneyValue
        {
            get
            {
                return this.moneyValue;
            }
            set
            {
                this.moneyValue = value;
            }
        }

        public Text RewardsValue
        {
            get
            {
                return this.rewardsValue;
            }
            set
            {
                this.rewardsValue = value;
            }
        }

        public Text MechanicValue
        {
            get
            {
                return this.mechanicValue;
            }
            set
            {
                this.mechanicValue = value;
            }
        }

        public Text RacerValue
        {
            get
            {
                return this.racerValue;
            }
            set
            {
                this.racerValue = value;
            }
        }

        public Text DealerValue
        {
            get
            {
                return this.dealerValue;
            }
            set
            {
                this.dealerValue = value;
            }
        }

        public bool NameInputMode
        {
            get
            {
                return this.nameInputMode;
            }
            set
            {
                this.nameInputMode = value;
                // Entering input mode starts from an empty field; the refresh runs even when the
                // value did not change.
                if (value && nameInput != null)
                {
                    nameInput.text = "";
                }
                UpdateCard();
            }
        }
        private void OnEnable()
        {

            if (nameInput != null)
            {
                // The validator is assigned, not added, so a re-enable does not add a second one to
                // the same field.
                nameInput.onValidateInput = ((string input, int charIndex, char addedChar) => this.ValidateName(addedChar));
            }

            // Needs a parent transform; UpdateCard reads this object first.
            panel = transform.parent.gameObject;

            UpdateCard();

        }

        private void OnDisable() {
        }


        //更新面板属性
        public void UpdateCard()
        {

            // An Image is optional; without one only the background switch is skipped.
            Image panelImage = panel.GetComponent<Image>();

            if (panelImage != null)
            {
                panelImage.enabled = !loginMode;
            }
            //输入文本名称框
            if (nameInput != null)
            {
                // The field is visible only when both login and input mode are on.
                nameInput.gameObject.SetActive(this.loginMode && this.nameInputMode);

                if (nameInput.gameObject.activeSelf)
                {
                    // Selecting the field and sending it a click focuses it, so the player can
                    // type without clicking it first.
                    EventSystem.current.SetSelectedGameObject(nameInput.gameObject, null);
                    nameInput.OnPointerClick(new PointerEventData(EventSystem.current));
                }
            }
            if (nameValue != null)
            {
                // Hidden whenever input mode is on, so in input mode without login mode neither
                // the name text nor the field shows.
                nameValue.gameObject.SetActive(!this.nameInputMode);
                NameValue.text = Profile.Instance.Name;
            }

            if (skillValue != null)
            {
                // A skill value not listed leaves the text as it was.
                switch (Profile.Instance.skill)
                {
                    case Driver.Skills.NOVICE:
                        skillValue.text = I18nExtension.i18n("common.playerinfo.beginner");
                        break;
                    case Driver.Skills.AMATEUR:
                        skillValue.text = I18nExtension.i18n("common.playerinfo.amateur");
                        break;
                    case Driver.Skills.PRO:
                        skillValue.text = I18nExtension.i18n("common.playerinfo.pro");
                        break;
                    case Driver.Skills.REVHEAD:
                        skillValue.text = I18nExtension.i18n("common.playerinfo.revhead");
                        break;
                    default:
                        break;
                }
             }

            //客户端界面属性
            Gender g = (this.loginMode && this.nameInputMode) ? this.gender : Profile.gender;

            if (genderValue != null)
            {
                // The key comes from the upper-cased enum name, e.g. Gender.MALE gives
                // "common.playerinfo.MALE".
                GenderValue.text = I18nExtension.i18n($"common.playerinfo.{g.ToString().ToUpper()}");
            }

            if (signature != null)
            {
                // Any gender other than MALE gets the female sprites.
                signature.sprite = (g == Gender.MALE) ? maleSignature : femaleSignature;
            }

            if (avatarChangeButton != null)
            {
                avatarChangeButton.image.sprite = (g == Gender.MALE) ? malePicture : femalePicture;
                // The avatar button only works while editing, where NextAvatar is reachable.
                avatarChangeButton.interactable = (this.loginMode && this.nameInputMode);
            }

            if (changeIcon != null)
            {
                changeIcon.enabled = this.loginMode && this.nameInputMode;
            }
            //登录界面为0，客户端界面显示拥有的车辆数
            if (carsValue != null)
            {
                // "0" appears only when both modes are on; login mode alone shows the real count.
                CarsValue.text = (this.loginMode && this.nameInputMode) ? "0" : GM.Instance.Player.NumberOfCars.ToString();
            }
            //界面上的金额
            if (moneyValue != null)
            {
                MoneyValue.text = I18n.Currency(Profile.balance, true);
            }
            //客户端界面显示奖杯数量
            if (rewardsValue != null)
            {
                // The translated format takes gold, silver and bronze as {0}, {1} and {2}.
                RewardsValue.text = string.Format(I18nExtension.i18n("common.playerinfo.rewardsvalue"),
                            Profile.gold, Profile.silver, Profile.bronze);
            }
            //显示工程师点数
            if (MechanicValue != null)
            {
                MechanicValue.text = Profile.Instance.mechanicpoints.ToString();
            }
            //显示赛手点数
            if (RacerValue != null)
            {
                RacerValue.text = Profile.Instance.racepoints.ToString();
            }
            //显示车商点数
            if (DealerValue != null)
            {
                DealerValue.text = Profile.Instance.dealerpoints.ToString();
            }
                       
        }

        /// <summary>
        /// 点击面板外部，非登录模式时关闭面板
        /// </summary>
        public void ClickedOutside()
        {
            // In login mode a click outside is ignored, so the card stays up.
            if (!this.loginMode)
            {
                GM.Instance.DestroyUI("PlayerInfo");
            }
        }

        private char ValidateName(char charToValidate)
        {
            // On an empty field Enter passes through unchanged, so it does not submit; tab and
            // quote are rejected either way.
            if (this.nameInput != null && (this.nameInput.text.Length > 0 || charToValidate != '\n'))
            {
                // Returning '\0' makes the InputField drop the character, so the newline never
                // enters the name.
                if (charToValidate == '\n') // Enter Key has been pressed
               {
                    charToValidate = '\0';
                    // Submitting is signalled only through this UI event, with no delay; the typed
                    // text stays in the field.
                    GM.Instance.Event(GameEventType.UI, "Profile", "AnswerB", 0f);
                }
                else if (charToValidate == '\t' || charToValidate == '"')
                {
                    charToValidate = '\0';
                }
            }
            return charToValidate;
        }

        public void NextAvatar()
        {
            // Anything other than MALE becomes MALE. The change is visible only in login input
            // mode, since otherwise UpdateCard shows Profile.gender.
            this.gender = ((gender == Gender.MALE) ? Gender.FEMALE : Gender.MALE);
            UpdateCard();
        }
    }
}
