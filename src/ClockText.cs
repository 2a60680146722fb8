/*
 * Every frame, writes GM.Instance.Clock into the child Text named Clock as zero-padded HH:MM,
 * flooring both parts, so 9.5 shows 09:30. If no such child exists, Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class ClockText : MonoBehaviour
        {
            private Text text = null;

            void Awake()
            {
                Text[] ts = GetComponentsInChildren<Text>(true);

                for(int i=0; i<ts.Length; i++)
                {
                    Text t = ts[i];

                    if(t.name == "Clock")
                    {
                        text = t;
                    }
                }
            }

            void Update()
            {
                if (text != null)
                {
                    float hours = GM.Instance.Clock;
                    // Minutes are the fractional hour times 60, and the format call floors them
                    // instead of rounding.
                    float minutes = (GM.Instance.Clock - Mathf.Floor(GM.Instance.Clock)) * 60.0f;

                    text.text = string.Format("{0:00}:{1:00}", Mathf.Floor(hours), Mathf.Floor(minutes));
                }
            }
        }
    }
}
