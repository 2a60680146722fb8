/*
 * Shows the player's balance as currency text, refreshing on enable and on each "Balance" game
 * event until disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Util;

namespace JALVIVIK.DirtyRace
{
    public class DriverCashHUD : MonoBehaviour
    {
        public Text balance;

        public Driver driver;
        // Use this for initialization
        void Awake()
        {
            driver = GM.Instance.Player;
        }

        void OnEnable()
        {
            GM.OnGameEvent += UpdateBalance;
            // Read again on enable, so a player object replaced since Awake is picked up.
            driver = GM.Instance.Player;
            UpdateBalance();
        }

        void OnDisable()
        {
            GM.OnGameEvent -= UpdateBalance;
        }

        private void UpdateBalance(string eventName, string data)
        {
            if (eventName == "Balance")
            {
                UpdateBalance();
            }
        }

        private void UpdateBalance()
        {
            balance.text = I18n.Currency(driver.Balance, true);
        }
    }
}
