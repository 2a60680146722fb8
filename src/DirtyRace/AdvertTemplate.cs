/*
 * A newspaper advert entry for a car or a part. SelectItem forwards its id to the NewspaperUI
 * found among its parents in Awake, and SetHighlightHeight sizes the highlight image to cover the
 * entry.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvertTemplate : MonoBehaviour
    {
        public enum AdType
        {
            Car,
            Part
        }

        AdType type;

        public AdType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string id;

        NewspaperUI newUI;

        public Text imgText;
        public Image carPhoto;
        public Text carName;
        public Text description;
        public Text price;
        public Image separator;
        public Image favorite;
        public Image highlight;

        private void Awake()
        {
            newUI = GetComponentInParent<NewspaperUI>();
        }

        public void SelectItem()
        {
            if (newUI != null)
            {
                newUI.SelectItem(id);
            }
        }

        public void SetHighlightHeight(float height)
        {
            // The width follows the description and the height adds the price row. A description
            // 300 wide with height 40 and a price 20 tall gives a highlight of 300 by 60.
            // sizeDelta is the real size only when the highlight's anchors meet, and nothing
            // changes if any of the three references is unset.
            if (highlight != null && description != null && price != null)
            {
                highlight.rectTransform.sizeDelta = new Vector2(description.rectTransform.rect.width, height + price.rectTransform.rect.height);
            }
        }
    }
}
