using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Step 1: Go inside your first car
	/// </summary>
	public class BuyFirstCarGetCar : MissionState
	{
		public BuyFirstCarGetCar( Mission mission, int id ) : base( mission, id )
		{
		}



		public override bool OnEnter( GameController.Mode newMode )
		{
			// new active car
			if ( player != null && player.car != null )
			{
				// The number plate of the active car identifies it for the mission.
				JALVIVIK.Vehicle.Stats stats = ( JALVIVIK.Vehicle.Stats )player.car.Get( "Stats", "Root" );
				if ( stats != null )
				{
					mission.activeCarLicense = stats.NumberPlate;
				}
			}

			mission.SetGarageButtons( true );

            mission.Dialog("buyfirstcar_testcar");

            return true;
		}



		public override void OnEvent( GameEventType type, string eventName, string data )
		{
			if ( type == GameEventType.UI )
			{
				switch ( eventName )
				{
					case "go_to_track":
						// Without a car of the player's there is nothing to take to the track yet:
						// Charlie says so and asks again.
						if ( player.car == null )
						{
							mission.Dialog( "buyfirstcar_mustdone" );
							mission.Dialog( "buyfirstcar_testcar" );
							break;
						}
						isComplete = true;
						break;
				}
			}
		}
	}
}
