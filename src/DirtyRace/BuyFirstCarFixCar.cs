/*
 * Tracks the repair checklist by turning UI and car events into semaphore values on the mission. A
 * check that passes sets its key to DONE, and one that later fails turns DONE into FAILED. Each
 * change calls CheckProgress, which toggles the newspaper ads for the two required parts and
 * completes the state once five keys are DONE. Tire and pressure changes are not checked in place:
 * they raise CAR events that this same handler receives and passes to UpdateTires. Garage entry
 * restores and reloads the mission car, and leaving for a mode other than parking saves it.
 */
using System;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;


namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Step 3: Fix car: tires, enigne with air filter and  carburator, tire pressure
	/// </summary>
	public class BuyFirstCarFixCar : MissionState
	{
		/// <summary>
		/// Set when the ad for the required tire or anti-roll part is bought, new or used. No code
		/// here clears them.
		/// </summary>
		private bool hasTire = false;
		private bool hasAntiroll = false;
		/// <summary>
		/// Makes the button unlock and task dialog happen only on the first close of the mission
		/// info.
		/// </summary>
		private bool missionInfoClosed = false;

		public BuyFirstCarFixCar( Mission mission, int id ) : base( mission, id )
		{
		}



		public override bool OnEnter( GameController.Mode newMode )
		{
			// The garage stays locked until the missioninfo_close event unlocks it.
			mission.DisableGarageButtons();
			mission.FlashButton( "Button_Mission", 0 );
			mission.Dialog( "buyfirstcar_checkmission" );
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
						CarLogic car = player.car;
						if ( car == null && mission.missionCar != null ) 
						{
							ParkingManager.Instance.MoveCarToGarage( mission.missionCar );
							CarLogic c = player.SetActiveCar( mission.missionCar, false );
							// Unlike the completion state, this also marks the restored car as
							// owned by the player.
							c.Owner = "player";
						}
						// entered to the garage
						mission.LoadCarState( player.car, true );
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
				switch ( eventName )
				{
					case "Show":
						if ( data == "Newspaper" )
						{
							mission.Dialog( "tutorial_newspaper" );
						}
						break;

					case "newspaper_randomize":
						// Comes back to this handler as recheck_progress, which calls
						// CheckProgress and re-marks the ads.
						GM.Instance.Event( GameEventType.UI, "recheck_progress", "", 0.2f );
						break;

					case "recheck_progress":
						CheckProgress();
						break;

					case "newspaper_ad_bought":
						// mark required part as bought
						if ( data == mission.requiredParts[0] || data == mission.requiredParts[0].Replace( "new", "used" ) )
						{
							hasTire = true;
						}
						else
						if ( data == mission.requiredParts[1] || data == mission.requiredParts[1].Replace( "new", "used" ) )
						{
							hasAntiroll = true;
						}
						break;

					case "missioninfo_close":
						// buy 2 parts now
						if ( missionInfoClosed == false )
						{
							missionInfoClosed = true;
							mission.EnableGarageButtons();
							mission.SetButton( "button_enable", "MainIcon_Newspaper" );
							mission.SetButton( "button_enable", "MainIcon_Repair" );
							mission.Dialog( "buyfirstcar_doyourtasks" );
						}
						break;

					case "install_component":
						// check if car part is changed fine
						try
						{
							// A data value that is not an integer throws, and the empty catch
							// ignores that event.
							VComp part = VFactory.Instance.GetPart( Int32.Parse( data ) );
							if ( part != null )
							{
								switch ( part.Id )
								{
									case VComponent.AntiRollBar:
										AntiRollBar antiroll = ( AntiRollBar )part;
										// Only a front bar with a value of exactly 2f completes
										// the task. Other bars leave the semaphore as it is.
										if ( antiroll.antiRollValue == 2f )
										{
											if ( antiroll.isFront )
											{
												mission.SetSemaphoreValue( "antirollchanged", TaskState.DONE );
												CheckProgress();
											}
										}
										break;

									case VComponent.Tire:
										GM.Instance.Event( GameEventType.CAR, "tires_changed", "", 0.1f );
										break;
								}
							}
						}
						catch ( Exception )
						{
						}
						break;

					case "remove_component":
						// someone removed something
						try
						{
							// Here data is comma-separated, and only its first field is parsed as
							// the part id.
							VComp part = VFactory.Instance.GetPart( Int32.Parse( data.Split( ',' )[0] ) );
							if ( part != null )
							{
								switch ( part.Id )
								{
									case VComponent.AntiRollBar:
										if ( ( ( AntiRollBar )part ).isFront )
										{
											// Removing a front bar turns DONE into FAILED and any
											// other value into UNFINISHED, so a second removal
											// clears FAILED.
											mission.SetSemaphoreValue( "antirollchanged", mission.GetSemaphoreValue( "antirollchanged" ) == TaskState.DONE ? TaskState.FAILED : TaskState.UNFINISHED );
										}
										break;

									case VComponent.Tire:
										GM.Instance.Event( GameEventType.CAR, "tires_changed", "", 0.1f );
										break;
								}
							}
						}
						catch ( Exception )
						{
						}
						break;

					case "ComponentChanged":
						// one to fix
						switch ( data )
						{
							// Motor and Carburetor are only ever set to DONE here. Nothing in this
							// state reverts them.
							case "Motor":
								mission.SetSemaphoreValue( "enginefix", TaskState.DONE );
								CheckProgress();
								break;
							case "Carburetor":
								mission.SetSemaphoreValue( "carbfix", TaskState.DONE );
								CheckProgress();
								break;
						}
						break;
				}
			}
			else
			if ( type == GameEventType.CAR )
			{
				// need to check tires on tuning
				switch ( eventName )
				{
					case "add_air_car":
					case "remove_air_car":
						GM.Instance.Event( GameEventType.CAR, "tire_pressure_changed", "", 0.1f );
						break;

					case "ignition_timing_car":
					{
						// The value is parsed with the invariant culture. Exactly 1f completes the
						// fix, and any other value demotes DONE to FAILED without calling
						// CheckProgress.
						float f = float.Parse( data, NumberFormatInfo.InvariantInfo );
						if ( f == 1f )
						{
							mission.SetSemaphoreValue( "ignitionfix", TaskState.DONE );
							CheckProgress();
						}
						else
						if ( mission.GetSemaphoreValue( "ignitionfix" ) == TaskState.DONE )
						{
							mission.SetSemaphoreValue( "ignitionfix", TaskState.FAILED );
						}
						break;
					}

					case "tires_changed":
						UpdateTires();
						break;

					case "tire_pressure_changed":
						UpdateTires( true );
						break;
				}
			}
		}



		private void UpdateTires( bool pressure = false )
		{
			if ( pressure )
			{
				// All four tires must be offroad and have a pressure from 2.2 to 2.8 inclusive.
				// For example, all at 2.5 gives DONE, and one at 3.0 turns an earlier DONE into
				// FAILED.
				if ( CheckTires( true, 2.2f, 2.8f ) )
				{
					mission.SetSemaphoreValue( "tirepressurefix", TaskState.DONE );
				}
				else
				if ( mission.GetSemaphoreValue( "tirepressurefix" ) == TaskState.DONE )
				{
					mission.SetSemaphoreValue( "tirepressurefix", TaskState.FAILED );
				}
				CheckProgress();
			}
			else
			{
				if ( CheckTires() )
				{
					mission.SetSemaphoreValue( "tirechanged", TaskState.DONE );
				}
				else 
				if ( mission.GetSemaphoreValue( "tirechanged" ) == TaskState.DONE )
				{
					mission.SetSemaphoreValue( "tirechanged", TaskState.FAILED );
				}
				CheckProgress();
			}
		}



		private void CheckProgress()
		{
			bool isEngineDone = mission.GetSemaphoreValue( "enginefix" ) == TaskState.DONE;
			bool isTiresDone = mission.GetSemaphoreValue( "tirechanged" ) == TaskState.DONE;
			bool isPressureDone = mission.GetSemaphoreValue( "tirepressurefix" ) == TaskState.DONE;
			bool isAntirollDone = mission.GetSemaphoreValue( "antirollchanged" ) == TaskState.DONE;
			bool isIgnitionFixed = mission.GetSemaphoreValue( "ignitionfix" ) == TaskState.DONE;
			bool isCarbFixed = mission.GetSemaphoreValue( "carbfix" ) == TaskState.DONE;

			// hide bougth stuff from dialog
			if ( hasTire )
			{
				mission.MarkNewspaperAd( mission.requiredParts[0], false );
			}
			else
			if ( isEngineDone && isCarbFixed )
			{
				mission.MarkNewspaperAd( mission.requiredParts[0], true );
			}

			if ( hasAntiroll )
			{
				mission.MarkNewspaperAd( mission.requiredParts[1], false );
			}
			else
			if ( isEngineDone && isCarbFixed && isTiresDone )
			{
				mission.MarkNewspaperAd( mission.requiredParts[1], true );
			}

			// is completed
			if ( isEngineDone && isPressureDone && isAntirollDone && isIgnitionFixed && isCarbFixed )
			{
				GM.Instance.HideWindow( "NotepadIteminfo" );
				isComplete = true;
			}
		}


		// check tires typed and pressure
		private bool CheckTires( bool pressurecheck = false, float minLimit = 0f, float maxLimit = 0f )
		{
			// A missing tire at any mount fails the check, as does a non-offroad type, before
			// pressure is looked at.
			string[] wheels = new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
			foreach ( string wheel in wheels )
			{
				Tire tire = ( Tire )player.car.Get( "Tire", wheel );
				if ( tire == null || tire.tireType != Tire.TireType.offroad )
				{
					return false;
				}
				if ( pressurecheck && ( tire.AirPressure < minLimit || tire.AirPressure > maxLimit ) )
				{
					return false;
				}
			}
			return true;
		}


		// task list
		public override void Help()
		{
            // Shows the hint for the first unfinished step, in this order: engine, carburetor, buy
            // tire, mount tire, buy anti-roll bar, mount it, pressure, ignition. Nothing is shown
            // when all are done.
            if (mission.GetSemaphoreValue("enginefix") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_engine");
                return;
            }

            if (mission.GetSemaphoreValue("carbfix") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_carb");
                return;
            }

            if (!hasTire)
            {
                mission.Dialog("buyfirstcar_hint_buytire");
                return;
            }

            if (mission.GetSemaphoreValue("tirechanged") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_mounttire");
                return;
            }

            if (!hasAntiroll)
            {
                mission.Dialog("buyfirstcar_hint_buyantiroll");
                return;
            }

            if (mission.GetSemaphoreValue("antirollchanged") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_mountantiroll");
                return;
            }

            if (mission.GetSemaphoreValue("tirepressurefix") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_tirepressure");
                return;
            }

            if (mission.GetSemaphoreValue("ignitionfix") != TaskState.DONE)
            {
                mission.Dialog("buyfirstcar_hint_ignitionfix");
                return;
            }
        }



        public override bool HasHelp()
		{
			return true;
		}
	}
}
