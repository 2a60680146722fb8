using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The street race HUD: the player's race time once finished; -1 shows none.
    /// </summary>
    public class StreetRaceInfoHUD : MonoBehaviour
    {
        public Text resultText;
        public float result = -1;

        /// <summary>
        /// Shown again for the next race, the HUD shows no time until that race is driven.
        /// </summary>
        void OnEnable()
        {
            result = -1;
        }

        void Update()
        {
            if (resultText != null)
            {
                resultText.text = result < 0 ? "" : result.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
