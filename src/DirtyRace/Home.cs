using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

/// <summary>
/// Place to sleep and process all the IO that the player can do at home
/// </summary>

namespace JALVIVIK.DirtyRace
{
	public class Home : MonoBehaviour
	{
		/// <summary>
		/// Identifier, must be same as on HomeMode    
		/// </summary>
		public string id;

		/// <summary>
		/// Position to place the car on leave home, the car must not overlap with other vehicle
		/// </summary>
		public Transform exitPosition;

		/// <summary>
		/// Target transform the camera eases to while sleeping and eases back from afterwards; also
		/// taken as the destination in FINISH_SLEEPING.
		/// </summary>
		public Transform cameraSleepPosition;

		/// <summary>
		/// Turned off when the SLEEPING state starts and back on in FINISH_SLEEPING.
		/// </summary>
		public GameObject[] lights;

		// object with home dialog UI
		private GameObject uiObj;

		// sleep progress UI
		private GameObject uiSleep;

		// home states
		private enum State { IDLE, PREPARE_SLEEPING, SLEEPING, FINISH_SLEEPING }

		// internal working state
		private State state = State.IDLE;

		/// <summary>
		/// Camera pose captured right after the home camera is activated, so the wake-up transition
		/// returns exactly here.
		/// </summary>
		private Vector3 cameraPosition;
		private Quaternion cameraRotation;
		/// <summary>
		/// Real-time window of the current transition state, in Time.time seconds; each state in
		/// SetState overwrites both.
		/// </summary>
		private double startTime;
		private double endTime;
		/// <summary>
		/// Game clock values (Profile.time units) the sleep interpolates between.
		/// </summary>
		private double startClock;
		private double endClock;
		private GameController gameCtrl;
		private Driver player;


		/// <summary>
		/// Called on enter home mode
		/// </summary>
		public void Enter( Driver player, GameController gameCtrl )
		{
			this.gameCtrl = gameCtrl;
			this.player = player;

			// register event listeners
			GM.OnUIEvent += ProcessUIEvent;
			// register to menu button
			GM.Instance.RegisterMenuButtonHandler( OnMenuButtonDown );

			// With a car the player arrived driving, so it is parked here; otherwise the car
			// assigned to this home's first place is activated.
			if ( player.car != null )
			{
				// inside car, we need to prevent free roaming
				player.car.GetAI().Mode = AIMode.Stop;

				// move car to park place
				ParkingManager.Instance.MoveCar( player.car.name, id );
			}
			else
			{
				// get assigned car
				string carName = ParkingManager.Instance.GetCarForPlace( id + "_0" );
				if ( !string.IsNullOrEmpty( carName ) )
				{
					// activate car
					player.SetActiveCar( carName, false );
				}
			}

			// activate camera for home
			CameraManager.Instance.SetCamera( "Home",false );
			// Read after SetCamera so the stored pose is the home camera's, not the previous
			// mode's.
			cameraPosition = CameraManager.Instance.ActiveCamera.transform.position;
			cameraRotation = CameraManager.Instance.ActiveCamera.transform.rotation;

			// show home dialog
			uiObj = GM.Instance.CreateUI( "HomeUI", 200 );
			// The walk/drive icon shown depends on whether a car is active at this point, after
			// the parking block may have activated one.
			Image[] images = uiObj.GetComponentsInChildren<Image>();
			foreach ( Image image in images )
			{
				if ( image.name == "Image_Walk" )
				{
					image.enabled = ( player.car == null );
				}
				else
				if ( image.name == "Image_Drive" )
				{
					image.enabled = ( player.car != null );
				}
			}

			// Resets any half-finished sleep from an earlier visit.
			state = State.IDLE;
		}

		/// <summary>
		/// Called on leave home mode
		/// </summary>
		public void Exit()
		{
			// move car to exit position
			if ( player != null )
			{
				CarLogic car = player.car;
				if ( car != null )
				{
					// remove from park                   
					ParkingManager.Instance.RemoveCar( car.name );
					// The car is taken out of parking before being placed so the parking manager
					// no longer owns it.
					car.SetPosition( exitPosition.position, exitPosition.rotation, 0f );
					player.AI = AIMode.Player;
				}
			}

			// destroy dialog
			if ( uiObj != null )
			{
				Destroy( uiObj );
			}

			// remove listeners
			GM.OnUIEvent -= ProcessUIEvent;
			// Must mirror Enter, otherwise a second Enter would register the handlers twice and
			// events would be processed twice.
			GM.Instance.UnregisterMenuButtonHandler( OnMenuButtonDown );
		}

		/// <summary>
		/// Called from HomeMode on every frame
		/// </summary>
		public void Update()
		{
			if ( state == State.PREPARE_SLEEPING )
			{
				// SmoothStep eases the 0.8 s camera move; t beyond 1 is clamped by SmoothStep so
				// overshooting the end time holds the final pose.
				float t = Mathf.SmoothStep( 0f, 1f, ( float )( ( Time.time - startTime ) / ( endTime - startTime ) ) );
				Vector3 newPos = Vector3.Lerp( cameraPosition, cameraSleepPosition.position, t );
				Quaternion newRot = Quaternion.Slerp( cameraRotation, cameraSleepPosition.rotation, t );
				CameraManager.Instance.SetTransform( newPos, newRot );

				if ( Time.time > endTime )
				{
					SetState( State.SLEEPING );
				}
			}
			else
			if ( state == State.SLEEPING )
			{
				// Not clamped here; the private Lerp clamps t so the clock never passes endClock.
				float t = ( float )( ( Time.time - startTime ) / ( endTime - startTime ) );
				Profile.time = Lerp( startClock, endClock, t );

				// Each transition ends on the first frame after endTime, with the final values
				// already reached.
				if ( Time.time > endTime )
				{
					SetState( State.FINISH_SLEEPING );
				}
			}
			else
			if ( state == State.FINISH_SLEEPING )
			{
				float t = Mathf.SmoothStep( 0f, 1f, ( float )( ( Time.time - startTime ) / ( endTime - startTime ) ) );
				Vector3 newPos = Vector3.Lerp( cameraSleepPosition.position, cameraPosition, t );
				Quaternion newRot = Quaternion.Slerp( cameraSleepPosition.rotation, cameraRotation, t );
				CameraManager.Instance.SetTransform( newPos, newRot );

				if ( Time.time > endTime )
				{
					SetState( State.IDLE );
				}
			}
		}

		/// <summary>
		/// Change current state to newState
		/// </summary>
		private void SetState( State newState )
		{
			state = newState;
			switch ( state )
			{
				case State.IDLE:
					if ( uiObj != null )
					{
						uiObj.SetActive( true );
					}
					if ( uiSleep != null )
					{
						Destroy( uiSleep );
					}
					break;

				case State.PREPARE_SLEEPING:
					if ( uiObj != null )
					{
						uiObj.SetActive( false );
					}
					startTime = Time.time;
					// Camera move lasts 0.8 seconds.
					endTime = startTime + 0.8f;
					uiSleep = GM.Instance.CreateUI( "ProgressSleep", 200 );
					break;

				case State.SLEEPING:
					foreach ( GameObject obj in lights )
					{
						obj.SetActive( false );
					}
					startClock = Profile.time;

					double oneDay = GM.OneDay;
					double oneHour = GM.OneHour;
					float clock = GM.Instance.Clock;
					// Clock is in hours, and a day of Profile.time begins at 08:00 (GM.Clock), so
					// from 3 to 9 the sleep runs to 14:00, from 9 to 15 to 20:00, and otherwise
					// to 08:00 of the next day.
					if ( clock >= 3f && clock < 8f )
					{
						endClock = ( float )( System.Math.Ceiling( startClock / oneDay ) * oneDay + 6 * oneHour );
					}
					else
					if ( clock >= 8f && clock < 9f )
					{
						endClock = ( float )( System.Math.Floor( startClock / oneDay ) * oneDay + 6 * oneHour );
					}
					else
					if ( clock >= 9f && clock < 15f )
					{
						endClock = ( float )( System.Math.Floor( startClock / oneDay ) * oneDay + 12 * oneHour );
					}
					else
					{
						endClock = ( float )( System.Math.Ceiling( startClock / oneDay ) * oneDay );
					}

					// Slept game hours, e.g. 20:00 to 08:00 is 12 hours, so the real wait is 12 *
					// 0.5 = 6 seconds.
					float duration = ( float )( ( endClock - startClock ) / oneDay * 24d );
					float sleepTime = 0.5f;
					startTime = Time.time;
					endTime = startTime + duration * sleepTime;
					// Lets the time-of-day display follow Profile.time continuously while the
					// clock is driven here.
					GM.Instance.Event( GameEventType.UI, "TOD_EnableRealTimeMode", "", 0f );
					break;

				case State.FINISH_SLEEPING:
					//finish sleep
					foreach ( GameObject obj in lights )
					{
						obj.SetActive( true );
					}
					startTime = Time.time;
					endTime = startTime + 0.8f;
					GM.Instance.Event( GameEventType.UI, "TOD_DisableRealTimeMode", "", 0f );
					break;

			}
		}

		/// <summary>
		/// Called from GM after UI has sent an event
		/// </summary>
		public void ProcessUIEvent( string eventName, string data )
		{
			if ( eventName == "sleep" )
			{
				// player wants to sleep
				SetState( State.PREPARE_SLEEPING );
			}
			else
			if ( eventName == "leave_home" )
			{
				gameCtrl.SwitchMode( GameController.Mode.DRIVE, false );
			}
		}

		private void OnMenuButtonDown()
		{
			// open main menu
			GM.Instance.ShowWindow( "MainMenu" );
		}

		/// <summary>
		/// Linear interpolation
		/// </summary>
		/// <param name="a">from</param>
		/// <param name="b">to</param>
		/// <param name="t">0-1 time</param>
		private double Lerp( double a, double b, float t )
		{
			// Clamping keeps the clock at endClock even when t exceeds 1 on the last frame.
			return a + ( b - a ) * Mathf.Clamp01( t );
		}
	}
}
