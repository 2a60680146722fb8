/*
 * Switches between the notepad's three lists in response to GM UI events named Notepad, showing
 * the one named by the event data.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class Notepad : MonoBehaviour {

		public GameObject checkingList;
		public GameObject problemsList;
		public GameObject itemList;

		#region phone
		void Awake()
		{
			if(checkingList == null) {
				Debug.LogError("Notepad: checkingList not setted");
			}
			if(problemsList == null) {
				Debug.LogError("Notepad: problemsList not setted");
			}
		}

		void OnEnable()
		{
			GM.OnUIEvent += ProcessEvent;
		}

		void OnDisable()
		{
			GM.OnUIEvent -= ProcessEvent;
		}

		void Start () {
		
		}


		void ProcessEvent(string eventName, string data)
		{
			if (eventName == "Notepad")
			{
				// Any other data value changes nothing.
				switch (data)
				{
					case "Checklist":
						ShowCheckingList();
						break;
					case "Problems":
						ShowProblemsList();
						break;
					case "Item":
						ShowItemList();
						break;
				}
			}
		}

		/// <summary>
		/// Each Show method calls this first, so only the requested list is active after a switch.
		/// </summary>
		void HideAll()
		{
			checkingList.SetActive(false);
			problemsList.SetActive(false);
			itemList.SetActive(false);
		}

		void ShowCheckingList()
		{
			HideAll();
			checkingList.SetActive(true);
		}

		void ShowProblemsList()
		{
			HideAll();
			problemsList.SetActive(true);
		}

		void ShowItemList()
		{
			HideAll();
			itemList.SetActive(true);
		}
		#endregion
	}
}
