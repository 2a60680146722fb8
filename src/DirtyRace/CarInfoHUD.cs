/*
 * Each frame, reads the player and the player's car from the game manager and writes the player's
 * name and, if a car is set, that car's name into HUD text fields.
 */
using UnityEngine;
using JALVIVIK.Util;
using JALVIVIK.Vehicle;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class CarInfoHUD : MonoBehaviour
    {
        public Text playerNameText;
        public Text carNameText;
        public Text carStatusText;
        public Text upradesTxt;
        public Button upgradeButton;

        void OnEnable() { }
        void Update()
        {
            CarLogic car = GM.Instance.Player.car;
            playerNameText.text = GM.Instance.Player.Name;
            // Without a car, the car name text keeps whatever it showed last.
            if (car != null)
            {
                carNameText.text = car.Name;
            }
        }
        /// <summary>
        /// 升级
        /// </summary>
        public void Upgrade()
        {
        }
    }
}
