/*
 * Provides the closing state, which shows the first-car dialog on entry and completes at once.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Step 5: Mission finished
	/// </summary>
	public class BuyFirstCarFinish : MissionState
	{
		public BuyFirstCarFinish( Mission mission, int id ) : base( mission, id )
		{
			// This constructor runs when BuyFirstCar.Start builds the state list, so
			// MissionControl is reinitialised then, not on entry.
			MissionControl mc = MissionControl.Instance;
			mc.Init();
			mc.InitMission();
		}


		public override bool OnEnter( GameController.Mode mode )
		{
            mission.Dialog("buyfirstcar_yourfirstcar");

            isComplete = true;
			return true;        
		}
	}
}
