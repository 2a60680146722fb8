/*
 * Drives the world map screen, which lives from OnEnable until CloseMap destroys its GameObject.
 * On enable it subscribes to UI events and the menu button, sets each track marker from discovery
 * and lock state, shows the Noordu sub-map and marks the current mission. ChangeMap events swap
 * among three sub-maps and re-mark missions. Go and Backyard close the map with the car removed,
 * then load a track or open the race lobby; Hide and the menu button only close it. activeMapName
 * and the mission's place together decide which point of interest lights up.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class Map : MonoBehaviour
	{
		public GameObject noorduMap;
		public GameObject yanaginMap;
		public GameObject doogaMap;
		public GameObject backyardUnknown;
		public GameObject backyardIcon;
		public GameObject imalonaUnknown;
		public GameObject imalonaIcon;
		public GameObject imalonaLocked;
		public GameObject yanaginForestUnknown;
		public GameObject yanaginForestIcon;
		public GameObject yanaginForestLocked;
		public GameObject mountYanaginUnknown;
		public GameObject mountYanaginIcon;
		public GameObject mountYanaginLocked;
		public GameObject boodjaLakeUnknown;
		public GameObject boodjaLakeIcon;
		public GameObject doogaMineUnknown;
		public GameObject doogaMineIcon;
		public GameObject doogaMineLocked;
		public GameObject guttaUnknown;
		public GameObject guttaIcon;
		public GameObject guttaLocked;

		public GameObject[] RedlandMissions;
		public GameObject[] DoogaMissions;
		public GameObject[] YanaginMissions;
		public GameObject[] deliveryPlaces;
		public GameObject[] towPlaces;

		public enum Places { BABYROO,KINGS_PARK, KINGS_SHADOW, BIG_STONES, MOZZIE_SERVO, YANAGIN_ROAD_REST, YANAGIN_RED, YANAGIN_GREEN, YANAGIN_BLUE, YANAGIN_PINK };
		public enum TowPlaces { NOORDU, NOORDU_1, NOORDU_2, NOORDU_3, NOORDU_4, SHADOW, SHADOW_2, IMALONA_ENTRY, IMALONA_ENTRY_2, WATERTOWER, WATERTOWER_2, WATERTOWER_3, MOZZIE, MOZZIE_2, CAMPING, ROCK, GUTTA_ENTRY, GUTTA_ENTRY_2, GUTTA_ENTRY_3, YANAGIN_WOODS,YANAGIN_ENTRY,YANAGIN_ENTRY_2,BACKYARD,BACKYARD_2, LONELY_TREE,BOODJA_ENTRY };

		private string activeMapName;

		private void OnEnable()
		{
			// Both registrations are undone in OnDisable, which Unity also runs when CloseMap
			// destroys the object.
			GM.OnUIEvent += new GM.GameEvent(this.ProcessUIEvent);
			GM.Instance.RegisterMenuButtonHandler(new PlayerController.MenuButtonHandler(this.OnMenuButtonDown));

			this.UpdateTrack("Imalona", this.imalonaUnknown, this.imalonaIcon, "Imalona", this.imalonaLocked);
			this.UpdateTrack("Gutta", this.guttaUnknown, this.guttaIcon, "Gutta", this.guttaLocked);
			this.UpdateTrack("Yanagin", this.yanaginForestUnknown, this.yanaginForestIcon, "Yanagin", this.yanaginForestLocked);
			this.UpdateTrack("MountYanagin", this.mountYanaginUnknown, this.mountYanaginIcon, "MountYanagin", this.mountYanaginLocked);
			this.UpdatePlace("BoodjaLake", this.boodjaLakeUnknown, this.boodjaLakeIcon);
			this.UpdateTrack("DoogaMine", this.doogaMineUnknown, this.doogaMineIcon, "DoogaMine", this.doogaMineLocked);

			this.noorduMap.SetActive(true);
			this.yanaginMap.SetActive(false);
			this.doogaMap.SetActive(false);
			GM.Instance.Event(GameEventType.UI, "hide_notepad", "", 0);

			// The Noordu sub-map is tracked as "Redland"; MarkMissions and EnablePoi switch on
			// these three names.
			this.activeMapName = "Redland";

			this.MarkMissions();
		}

		private void OnDisable()
		{
			GM.OnUIEvent -= new GM.GameEvent(this.ProcessUIEvent);
			GM.Instance.UnregisterMenuButtonHandler(new PlayerController.MenuButtonHandler(this.OnMenuButtonDown));
		}

		public void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
				case "ChangeMap":
					// If any sub-map reference is null, the event is ignored. Data matching no
					// case leaves the sub-maps unchanged but still re-marks missions.
					if (this.noorduMap != null && this.yanaginMap != null && this.doogaMap != null)
					{
						switch (data)
						{
							case "Yanagin":
								this.yanaginMap.SetActive(true);
								this.noorduMap.SetActive(false);
								this.doogaMap.SetActive(false);
								this.activeMapName = "Yanagin";
								break;
							case "Noordu":
								this.noorduMap.SetActive(true);
								this.yanaginMap.SetActive(false);
								this.doogaMap.SetActive(false);
								this.activeMapName = "Redland";
								break;
							case "Boodja":
								this.doogaMap.SetActive(true);
								this.noorduMap.SetActive(false);
								this.yanaginMap.SetActive(false);
								this.activeMapName = "Dooga";
								break;
						}
						this.MarkMissions();
					}
					break;
				case "Go":
					// A busy player only hears the fail sound, and the map stays open.
					if (GM.Instance.Player.Busy)
					{
						AudioManager.Instance.PlaySound("sfx.ui.fail");
						break;
					}
					// The map is destroyed before loading, so when LoadTrack fails only the
					// message remains.
					this.CloseMap(true);
					if (!RaceManager.Instance.LoadTrack(data)) {
						GM.Instance.Message("message.cannot_load_track", 0f);
					}
					break;
				case "Backyard":
				{
					if (GM.Instance.Player.Busy)
					{
						AudioManager.Instance.PlaySound("sfx.ui.fail");
						break;
					}

					this.CloseMap(true);
					// CloseMap(true) has already removed the car when one exists; without a car
					// there is none to remove, and the race lobby opens all the same.
					if (GM.Instance.Player.car != null)
					{
						ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
					}

					GM.Instance.Event(GameEventType.UI, "Race", "", 0);
					break;
				}
				case "Hide":
					if (data == "Map")
					{
						this.CloseMap();
					}
					break;
			}
		}

		/// <summary>
		/// An undiscovered place shows only its unknown marker. A discovered one shows the locked
		/// marker when RaceManager reports the track locked and the icon otherwise. Without a
		/// locked object or trackid, a discovered place always shows its icon.
		/// </summary>
		private void UpdateTrack(string place, GameObject unknown, GameObject icon, string trackid = null, GameObject locked = null)
		{
			if (!Profile.Instance.IsDiscovered(place)) {
				unknown.SetActive(true);
				if (locked != null) locked.SetActive(false);
				icon.SetActive(false);
			} else {
				unknown.SetActive(false);
				if (locked != null && trackid != null) {
					bool isLocked = RaceManager.Instance.IsLocked(trackid);
					locked.SetActive(isLocked);
					icon.SetActive(!isLocked);
				} else {
					icon.SetActive(true);
				}
			}
		}

		private void UpdatePlace(string place, GameObject unknown, GameObject icon)
		{
			if (!Profile.Instance.IsDiscovered(place)) {
				unknown.SetActive(true);
				icon.SetActive(false);
			} else {
				unknown.SetActive(false);
				icon.SetActive(true);
			}
		}

		private void MarkMissions() {
			// Clears every marker first, so a mission that ended leaves nothing lit.
			this.DisableMissions();

			Mission mission = MissionControl.Instance.Mission;
			if (mission == null) {
				return;
			}

			string place = mission.GetMapPlace();

			if (place != null && !string.IsNullOrEmpty(place)) {
				// Places not listed keep this value, which matches no map name. Every switch below
				// then takes its default branch and searches the active map for the place name
				// itself.
				string missionMap = "id";
				switch (place)
				{
					case "Imalona":
					case "Gutta":
					case "BABYROO":
					case "KINGS_PARK":
					case "KINGS_SHADOW":
					case "BIG_STONES":
					case "MOZZIE_SERVO":
					case "YANAGIN_ROAD_REST":
						missionMap = "Redland";
						break;

					case "YanaginForest":
					case "MountYanagin":
					case "YANAGIN_RED":
					case "YANAGIN_GREEN":
					case "YANAGIN_BLUE":
					case "YANAGIN_PINK":
						missionMap = "Yanagin";
						break;

					case "Boodja":
					case "BoodjaLake400":
					case "BoodjaLake800":
					case "BoodjaLake1600":
					case "BulletRun":
					case "DoogaMine":
						missionMap = "Dooga";
						break;
				}

				  // On the mission's own map the place marker lights; on another map, the marker
				  // named after the mission's map does. Example: place "YANAGIN_RED" while viewing
				  // Redland gives missionMap "Yanagin" and enables the Redland object named
				  // "Yanagin"; viewing Yanagin enables the one named "YANAGIN_RED".
				  switch (this.activeMapName) {
					case "Redland":
						switch (missionMap) {
							case "Yanagin":
							this.EnablePoi("Redland", "Yanagin");
							break;

							case "Dooga":
							this.EnablePoi("Redland", "Dooga");
							break;

							default:
							this.EnablePoi("Redland", place);
							break;
						}
						break;

					case "Yanagin":
						  switch (missionMap) {
								case "Redland":
								this.EnablePoi("Yanagin", "Redland");
								break;

								case "Dooga":
								this.EnablePoi("Yanagin", "Dooga");
								break;

								default:
								this.EnablePoi("Yanagin", place);
								break;
						}
						break;

					case "Dooga":
						  switch (missionMap) {
								case "Yanagin":
								this.EnablePoi("Dooga", "Yanagin");
								break;

								case "Redland":
								this.EnablePoi("Dooga", "Redland");
								break;

								default:
								this.EnablePoi("Dooga", place);
								break;
						}
						break;
				}

				// Delivery and tow markers ignore the active map and match by name suffix against
				// the lower-cased place; "KINGS_PARK" enables any object whose name ends with
				// "kings_park".
				foreach (GameObject poi in this.deliveryPlaces) {
					if (poi.name.EndsWith(place.ToLower(CultureInfo.InvariantCulture))) {
						poi.SetActive(true);
					}
				}

				foreach (GameObject poi in this.towPlaces) {
					if (poi.name.EndsWith(place.ToLower(CultureInfo.InvariantCulture))) {
						poi.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Only Go and Backyard pass true. Hide and the menu button close the map and leave the car
		/// parked.
		/// </summary>
		private void CloseMap(bool removeCar = false)
		{
			if (removeCar && GM.Instance.Player.car != null) {
				ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		private void OnMenuButtonDown()
		{
			this.CloseMap();
		}

		private void DisableMissions() {
			foreach (GameObject poi in this.RedlandMissions) {
				poi.SetActive(false);
			}
			foreach (GameObject poi in this.YanaginMissions) {
				poi.SetActive(false);
			}
			foreach (GameObject poi in this.DoogaMissions) {
				poi.SetActive(false);
			}
			foreach (GameObject poi in this.deliveryPlaces) {
				poi.SetActive(false);
			}
			foreach (GameObject poi in this.towPlaces) {
				poi.SetActive(false);
			}
		}

		private void EnablePoi(string map, string name) {
			switch (map) {
				case "Redland":
				this.EnablePoiOnMap(this.RedlandMissions, name);
				break;

				case "Yanagin":
				this.EnablePoiOnMap(this.YanaginMissions, name);
				break;

				case "Dooga":
				this.EnablePoiOnMap(this.DoogaMissions, name);
				break;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive, and every object with that name is enabled.
		/// </summary>
		private void EnablePoiOnMap(GameObject[] pois, string name) {
			foreach (GameObject poi in pois) {
				if (poi.name == name) {
					poi.SetActive(true);
				}
			}
		}
	}
}
