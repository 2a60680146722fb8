using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A dialog without answers, said in a bubble that hides itself after a time that grows with
    /// the text, or when clicked. The texts are found as the dialog box finds them.
    /// </summary>
    public class SpeechBubble : MonoBehaviour
    {
        public Text speakerText;
        public Text msgText;
        // Shown while more dialogs wait in the queue.
        public GameObject moreIcon;

        public float minTime = 2f;
        public float timePerChar = 0.05f;

        private float hideTime;

        public void Set(Dialog dialog, bool moreQueued)
        {
            string[] data = dialog.data;
            string speaker = data[0];
            string key = string.Format("drivers.{0}.name", speaker.ToLower(CultureInfo.InvariantCulture));
            speakerText.text = I18n.Instance.ContainsKey(key) ? key.i18n() : speaker;

            string message = "";
            if (data.Length > 1)
            {
                switch (dialog.type)
                {
                    case Dialog.DialogType.Dialog:
                        message = data.Length > 2 ? ("dialog." + data[1] + ".text").i18n(data[2]) : ("dialog." + data[1] + ".text").i18n();
                        break;
                    case Dialog.DialogType.Job:
                        message = (data[1] + ".text").i18n();
                        break;
                    default:
                        message = data[1];
                        break;
                }
            }
            msgText.text = message;

            if (moreIcon != null)
            {
                moreIcon.SetActive(moreQueued);
            }
            hideTime = Time.time + minTime + message.Length * timePerChar;
            gameObject.SetActive(true);
            AudioManager.Instance.PlaySound("sfx.ui.bubblePop");
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (Time.time >= hideTime)
            {
                Hide();
            }
        }
    }
}
