/*
 * Shows a dialog with one or two answers and reports the user's choice as a GM UI event, with the
 * text key as the event name and the chosen answer key, or "MenuButton" when the menu button is
 * pressed, as its data. The menu-button handler is registered only while the popup is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class Popup : MonoBehaviour
    {
        [SerializeField] public Text title;
        [SerializeField] public Text text;
        [SerializeField] public Text answer1;
        [SerializeField] public Text answer2;

        [SerializeField] public GameObject answer2_object;
        [SerializeField] public RectTransform answer1_rt;

        private string text_id;
        private string answer1_id;
        private string answer2_id;

        private void OnEnable()
        {
            // Paired with the unregister in OnDisable, so a hidden popup stops answering the menu
            // button.
            GM.Instance.RegisterMenuButtonHandler(new PlayerController.MenuButtonHandler(this.OnMenuButtonDown));
        }

        private void OnDisable()
        {
            GM.Instance.UnregisterMenuButtonHandler(new PlayerController.MenuButtonHandler(this.OnMenuButtonDown));
        }

        public void Init(string title_id, string _text_id, string _answer1_id, string _answer2_id = null)
        {
            text_id = _text_id;
            answer1_id = _answer1_id;
            answer2_id = _answer2_id;

            title.text = title_id.i18n();
            text.text = text_id.i18n();
            answer1.text = answer1_id.i18n();

            if (string.IsNullOrEmpty(_answer2_id) == false)
            {
                answer2.text = answer2_id.i18n();
            }
            else
            {
                // With a single answer the second button is hidden and the first is moved to x = 0
                // relative to its anchor.
                answer2_object.SetActive(false);
                answer1_rt.anchoredPosition = new Vector2(0.0f, answer1_rt.anchoredPosition.y);
            }
        }

        public void InitLocalized(string title_localized, string text_localized, string answer1_localized, string answer2_localized)
        {
            // The displayed strings double as ids here, so answer events carry the displayed text
            // rather than a localization key.
            text_id = text_localized;
            answer1_id = answer1_localized;
            answer2_id = answer2_localized;

            title.text = title_localized;
            text.text = text_localized;
            answer1.text = answer1_localized;
            answer2.text = answer2_localized;
        }

        public void OnAnswer1Click()
        {
            // The event name is text_id, not the title, so listeners tell popups apart by their
            // body text key.
            GM.Instance.Event(GameEventType.UI, text_id, answer1_id);
        }

        public void OnAnswer2Click()
        {
            GM.Instance.Event(GameEventType.UI, text_id, answer2_id);
        }

        private void OnMenuButtonDown()
        {
            GM.Instance.Event(GameEventType.UI, text_id, "MenuButton");
        }
    }
}
