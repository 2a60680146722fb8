/*
 * Links a menu window to GM while it is enabled. It subscribes to UI events and the menu button,
 * and keeps MenuRefCount balanced by adding one on enable and removing one on disable; disabling
 * also reapplies the profile SFX volume.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class RaceMenu : MonoBehaviour
	{

		void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.MenuRefCount++;
		}


		void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;
			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
			GM.Instance.MenuRefCount--;
			AudioManager.Instance.ChangeSfxVolume(Profile.sfxVolume);
		}

		public void ProcessUIEvent(string eventName, string data)
		{
			if (eventName == "MainMenu")
			{
				GM.Instance.ShowWindow("MainMenu");
			}
			else if (eventName == "CloseMenu")
			{
				GM.Instance.HideWindow(name);
			}
		}

		void OnMenuButtonDown()
		{
			// Asks GM to hide this window, using its object name.
			GM.Instance.Event(GameEventType.UI, "Hide", gameObject.name);
		}
	}
}
