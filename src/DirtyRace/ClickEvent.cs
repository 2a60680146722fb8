/*
 * When this object's collider is clicked, raises the configured game event with its name and data
 * and no delay, then plays the UI click sound.
 */
using UnityEngine;
using JALVIVIK.Util;

namespace JALVIVIK.DirtyRace
{
    public class ClickEvent : MonoBehaviour
    {
        public GameEventType eventType = GameEventType.UI;
        public string eventName="";
        public string data="";

        void OnMouseDown()
        {
            GM.Instance.Event(eventType, eventName, data, 0f);
            AudioManager.Instance.PlaySound("sfx.ui.onClick");
        }
    }
}
