using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A text that shows the translation of its key in the current language.
    /// </summary>
    public class LocalizedText : Text
    {
        [SerializeField] private string key;

        public string Key
        {
            set
            {
                key = value;
                UpdateText();
            }
        }

        private void OnEnable()
        {
            UpdateText();
        }

        public void UpdateText()
        {
            if (!string.IsNullOrEmpty(key))
            {
                text = key.i18n();
            }
        }
    }
}
