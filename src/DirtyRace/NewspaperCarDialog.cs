using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The seller's answer to a picked ad: its title, text and price, whether it is a favourite,
    /// and answer buttons that raise their UI event ("answer_buy_ad", "answer_reject_ad",
    /// "answer_favorite") and close the dialog.
    /// </summary>
    public class NewspaperCarDialog : MonoBehaviour
    {
        public Text speakerText;
        public Text titleText;
        public Text msgText;
        public Text priceText;
        public GameObject favorite;

        public virtual void SetAd(string sellerName, Ad ad)
        {
            speakerText.text = sellerName;
            titleText.text = I18nExtension.unescape(ad.Title);
            msgText.text = I18nExtension.unescape(ad.Text);
            priceText.text = I18n.Currency(ad.price);
            favorite.SetActive(ad.favorite);
        }

        public void Answer(string eventName)
        {
            gameObject.SetActive(false);
            GM.Instance.Event(GameEventType.UI, eventName);
        }
    }
}
