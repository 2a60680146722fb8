/*
 * A clickable world icon that shows its sprite while hovered and, on click, raises a "Show" UI
 * event carrying its eventName. On a "Show" event it opens the Map or Help UI. Hover and click are
 * refused while GM rejects clicks, the mission disallows buttons, the player has a job, or, for
 * the Map icon, the player has no car. "NewMechanicMode" events turn the collider off outside
 * "Normal" mode, which stops the mouse callbacks.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class MapIcon : MonoBehaviour
	{
		public string eventName;
		public SpriteRenderer icon;
		private MeshCollider meshCollider;

		private void OnEnable()
		{
			// The sprite works only as a hover highlight, so it starts hidden each time the icon
			// is enabled.
			this.icon.enabled = false;
			GM.OnUIEvent += new GM.GameEvent(this.ProcessUIEvent);
			this.meshCollider = base.GetComponent<MeshCollider>();
		}

		private void OnDisable()
		{
			GM.OnUIEvent -= new GM.GameEvent(this.ProcessUIEvent);
		}

		public void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName) {
				case "Show":
					if (data == "Map") {
						this.ShowMap();
					}
					if (data == "Help") {
						this.ShowHelp();
					}
					break;

				case "NewMechanicMode":
					if (this.meshCollider != null)
					{
						if (data == "Normal")
						{
							this.meshCollider.enabled = true;
							break;
						}
						this.meshCollider.enabled = false;
					}
					break;
			}
		}

		private void OnMouseDown() {
			if (!this.IsValidClick()) {
				this.icon.enabled = false;
				return;
			}

			// A busy player gets no click sound, but the Show event is raised either way.
			if(!GM.Instance.Player.Busy) {
				AudioManager.Instance.PlaySound("sfx.ui.onClick");
			}
			GM.Instance.Event(GameEventType.UI, "Show", this.eventName, 0);
		}

		private void OnMouseEnter() {
			if (!this.IsValidClick()) {
				this.icon.enabled = false;
				return;
			}
			this.icon.enabled = true;
		}

		private bool IsValidClick()
		{
			Mission mission = MissionControl.Instance.Mission;

			if (!GM.Instance.IsValidClick || (mission != null && !mission.AllowButtons() || GM.Instance.Player.job != null || (this.eventName == "Map" && GM.Instance.Player.car == null)))
			{
				return false;
			}

			return true;
		}

		private void OnMouseExit() {
			this.icon.enabled = false;
		}

		private void ShowMap() {
			// The Map UI is not created until a game controller and its player exist; Help has no
			// such check.
			if (GM.Instance.gameController == null || GM.Instance.gameController.player == null) {
				return;
			}

			GM.Instance.CreateUI("Map", 200, true);
		}

		private void ShowHelp() {
			GM.Instance.CreateUI("Help", 200, true);
		}
	}
}
