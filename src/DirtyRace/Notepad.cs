using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Shows one notepad page at a time in response to "Notepad" UI events.
	/// </summary>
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
		/// Only two lists are hidden here, so itemList stays visible after switching away.
		/// </summary>
		void HideAll()
		{
			checkingList.SetActive(false);
			problemsList.SetActive(false);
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
			// itemList is not checked in Awake, so an unset field shows up only here.
			itemList.SetActive(true);
		}
		#endregion
	}
}
