/*
 * Hooks this menu into GM while it is enabled and handles the quit confirmation and the menu
 * button. OnEnable and OnDisable pair each event subscription, handler registration and
 * MenuRefCount change, so they stay balanced across repeated toggles.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JALVIVIK.DirtyRace
{
    public class FreerideMenu : MonoBehaviour {

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount++;
        }
        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            GM.Instance.MenuRefCount--;
            // Re-applies the profile's sfx volume when the menu closes.
            AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);

        }
        public void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "common.quit.text")
            {
                if (data == "common.quit.yes")
                {
                    // The profile is saved before the application quits.
                    Profile.Instance.Save();
                    Application.Quit();
                }
                if (data == "common.quit.no" || data == "MenuButton")
                {
					GM.Instance.HidePopup();
                }
            }
        }

        private void OnMenuButtonDown()
        {
			// The menu button asks GM to hide the object named after this one.
			GM.Instance.Event(GameEventType.UI, "Hide", name);
        }
    }
}
