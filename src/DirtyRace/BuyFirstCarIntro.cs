/*
 * Opens the mission: entering resets the newspaper page in any mode, but only a garage entry sets
 * the client, shows the intro and returns true. Three UI events each end the state and accept the
 * mission.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// First welcome dialog
	/// </summary>
	public class BuyFirstCarIntro : MissionState
	{
		public BuyFirstCarIntro( Mission mission, int id ) : base( mission, id )
		{
		}



		public override bool OnEnter( GameController.Mode mode )
		{
			GM.Instance.Newspaper.activePage = 0;

			if ( mode == GameController.Mode.GARAGE )
			{
				mission.client = "charlie";
				mission.Dialog( "buyfirstcar_intro", true, 1f );
				return true;
			}
			return false;
		}



		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			if ( type == GameEventType.UI )
			{
				switch ( eventName )
				{
					case "DialogClear":
					case "getfirstcar_start":
						isComplete = true;
						mission.Accept();
						break;

					// Declining still accepts the mission, after the must-do dialog.
					case "buyfirstcar_cancel":
						mission.Dialog("buyfirstcar_mustdone");
						isComplete = true;
						mission.Accept();
						break;
				}
			}
		}
	}
}
