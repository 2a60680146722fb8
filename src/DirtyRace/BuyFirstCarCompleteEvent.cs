/*
 * Handles the state after the repairs: it re-enables the garage buttons and announces the finished
 * service. On every return to the garage it restores the mission car if none is active, reloads
 * its saved state, and shows the completion dialog while a first place is on record. Leaving the
 * garage for any mode except parking saves the car. The state completes only on the
 * buyfirstcar_done UI event.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Step 4: Event is completed, proceed to new car events
    /// </summary>
    public class BuyFirstCarCompleteEvent : MissionState
    {
        public BuyFirstCarCompleteEvent(Mission mission, int id) : base(mission, id)
        {
        }



        public override bool OnEnter( GameController.Mode newMode )
		{
			// enable the garage buttons
			mission.SetGarageButtons( true );
			mission.Dialog("buyfirstcar_servicedone");
			return true;        
		}



		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			if ( type == GameEventType.GAME )
			{
				if ( eventName == "ChangeGameMode" )
				{
					if ( data == "GARAGE" )
					{
                        // Runs on every garage entry, not just the first, so the completion dialog
                        // can repeat.
                        CheckResult();
					}
					else
					if ( data != "PARKING" && GM.Instance.gameController.PreviousMode == GameController.Mode.GARAGE )
					{
						// we left the garage
						mission.SaveCarState( player.car );
					}
				}
			}
			else
			if ( type == GameEventType.UI )
			{
				if ( eventName == "go_to_track" )
				{
                    // Takes the active car out of parking and saves it before raising the Race UI
                    // event.
                    ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
                    mission.SaveCarState(player.car);
                    GM.Instance.Event(GameEventType.UI, "Race", "");
				}
				else
                if (eventName == "buyfirstcar_done")
				{
					// close mission states
                    isComplete = true;                    
				}
            }
        }

        private void CheckResult()
        {
            // here when returning to garage and event is completed
            CarLogic car = player.car;
            // With no active car, the mission car is moved to the garage and activated so
            // LoadCarState below has a car to load.
            if (car == null && mission.missionCar != null) 
            {
                ParkingManager.Instance.MoveCarToGarage(mission.missionCar);
                player.SetActiveCar(mission.missionCar, false);
            }
            mission.LoadCarState(player.car, true);
            string eventID = player.Name + ".Redland.Mission_TimeLap_FirstCar";
            if (Profile.Instance.bestResults.ContainsKey(eventID) &&
                Profile.Instance.bestResults[eventID].position == 1)
            {
                mission.Dialog("buyfirstcar_completed");
            }
        }


		public override void Help()
		{
			mission.Dialog("buyfirstcar_hint_complete");
		}



		public override bool HasHelp()
		{
			return true;
		}
	}
}
