using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Measures texts before they are laid out. Each style is a child Text named after it, whose
    /// font size, line spacing and width the text is wrapped to, word by word.
    /// </summary>
    public class TextTools : MonoBehaviour
    {
        private Text Style(string style)
        {
            Transform child = transform.Find(style);
            if (child == null)
            {
                Debug.LogError("TextTools: no style " + style);
                return null;
            }
            return child.GetComponent<Text>();
        }

        public float GetLineHeight(string style)
        {
            Text text = Style(style);
            return text.fontSize * text.lineSpacing;
        }

        /// <summary>
        /// The height of the text wrapped at the style's width, e.g. two lines at font size 20 are
        /// 40 high; a word longer than the width takes a line of its own.
        /// </summary>
        public float GetHeight(string style, string value)
        {
            Text text = Style(style);
            float width = text.rectTransform.rect.width;
            int lines = 0;
            foreach (string paragraph in value.Split('\n'))
            {
                lines++;
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    text.text = longer;
                    if (line.Length > 0 && text.preferredWidth > width)
                    {
                        lines++;
                        longer = word;
                    }
                    line = longer;
                }
            }
            text.text = "";
            return lines * GetLineHeight(style);
        }
    }
}
