/*
 * Shows the race countdown from the game manager's race events in a text field and removes its own
 * object one second after the count reaches zero. Both registrations are made in OnEnable and
 * undone in OnDisable.
 */
using UnityEngine.UI;
using UnityEngine;
using JALVIVIK.Util;
using System;

namespace JALVIVIK.DirtyRace
{
    public class Countdown : MonoBehaviour
    {	
        public Text counter;
		
        void Awake()
        {
        }

        void OnEnable()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
        }
        //倒计时到0时显示起跑文字并在1秒后销毁，否则显示剩余秒数。
        public void ProcessRaceEvent(string eventName, string data)
        {
            if (this.counter == null)
            {
                return;
            }
            // Other race events are ignored.
            if (eventName == "Countdown")
            {
                if (data == "0")
                {
                    this.counter.text = I18nExtension.i18n("message.countdown_zero");
                    // The delay keeps the start text visible for a second; destruction then
                    // disables the object, and OnDisable removes both registrations.
                    UnityEngine.Object.Destroy(base.gameObject, 1f);
                    return;
                }
                // Any other value is shown as it arrives, e.g. "3".
                this.counter.text = data;
            }
		}

		private void OnMenuButtonDown()
		{
		}
	}
}
