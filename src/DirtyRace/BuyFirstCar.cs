/*
 * Runs a first-car mission: an intro dialog, getting to the track with a car, a test run, a repair
 * checklist, and a timed race, then a closing state. Start builds six states in enum order and
 * seeds seven semaphore keys; the fix-car state writes those keys and GetTasklist reads them back.
 * IsMissionComplete looks up the profile's best results for the race event, but only once stateId
 * has reached Event. Until the mission ends, the overrides refuse car purchases and selling the
 * start car, mark runs before Event as practice, and block other race events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// MISSION: Buy newspaper, Select first car, Fix first car
	/// Step 0: Start intro
	/// Step 1: Select first car
	/// Step 2: Fix first car
	/// Step 3: Go ride it away!
	/// </summary>
	public class BuyFirstCar : Mission
	{
		/// <summary>
		/// Each value is also the id given to its state and compared with stateId, so the order
		/// matters: IsPractice and IsMissionComplete test against Event (4), and IsCancellable
		/// tests against FixCar (3).
		/// </summary>
		private enum State
		{
			Intro,		// 0
			GetCar,		// 1
			TestCar,	// 2
			FixCar,		// 3
			Event,		// 4
			Finish		// 5
		}


		/// <summary>
		/// Start replaces this with the active car's Name when the player has no car by this name,
		/// then copies it to missionCar.
		/// </summary>
		public string startCar;

		protected override void Start()
		{
			base.Start();

            // Garage buttons stay off during the mission and are turned back on here only on the
            // skip path, or later by the states that enable them.
            SetGarageButtons(false);
            // IsMissionComplete returns DONE only when stateId is Event or later and a first place
            // is recorded, so only a mission already that far is skipped.
            if (IsMissionComplete() == TaskState.DONE)
            {
                // skip mission when event has been completed.
                Finish();
                SetGarageButtons(true);
                return;
            }

            // The list is rebuilt on each Start, so a second Start does not append a second set of
            // six states.
            states.Clear();
            // The player's first car is the start car whatever its model.
            if (player.car != null && !player.HasCar(startCar))
            {
                startCar = player.car.Name;
            }

            // Keys are added only to an empty collection, so values that are already there survive
            // a restart.
            if (semaphores.Count == 0)
            {
                semaphores.Add("testrun", TaskState.UNFINISHED);
                semaphores.Add("enginefix", TaskState.UNFINISHED);
                semaphores.Add("carbfix", TaskState.UNFINISHED);
                semaphores.Add("tirechanged", TaskState.UNFINISHED);
                semaphores.Add("tirepressurefix", TaskState.UNFINISHED);
                semaphores.Add("antirollchanged", TaskState.UNFINISHED);
                semaphores.Add("ignitionfix", TaskState.UNFINISHED);
            }

			// The order of the Add calls matches the enum values 0 to 5, so each state's list
			// index equals its id.
			states.Add( new BuyFirstCarIntro( this, (int)State.Intro ) );
			states.Add( new BuyFirstCarGetCar( this, (int)State.GetCar ) );
			states.Add( new BuyFirstCarTestCar( this, (int)State.TestCar ) );
			states.Add( new BuyFirstCarFixCar( this, (int)State.FixCar ) );
            states.Add(new BuyFirstCarCompleteEvent(this, (int)State.Event));
            states.Add( new BuyFirstCarFinish( this, (int)State.Finish ) );

			missionCar = startCar;
		}



		public override string GetRaceEvent()
		{
            if (IsMissionComplete() == TaskState.DONE)
            {
                // event is done, no refight is necessary
                return "";
            }

            return "Redland_Mission_TimeLap_FirstCar";
		}



		public override bool IsPractice()
		{
			// be fair until we are not after our first car
			if ( stateId < (int)State.Event )
			{
				return true;
			}
			return false;
		}



		public override Task[] GetTasklist()
		{
			List<Task> tasklist = new List<Task>();
            // Each task shows its semaphore's current value, so DONE or FAILED set by the fix-car
            // state appears here; the [track] placeholder becomes Backyard.
            Task carsetup = new Task(I18nExtension.i18n("mission.task.testrun").Replace("[track]", "Backyard"), GetSemaphoreValue("testrun"));
			tasklist.Add( carsetup );
            Task engine = new Task(I18nExtension.i18n("mission.task.enginefinish"), GetSemaphoreValue("enginefix"));
			tasklist.Add( engine );
            Task carburator = new Task(I18nExtension.i18n("mission.task.carbfinish"), GetSemaphoreValue("carbfix"));
			tasklist.Add( carburator );
            Task tires = new Task(I18nExtension.i18n("mission.task.changetires"), GetSemaphoreValue("tirechanged"));
			tasklist.Add( tires );
            Task antiroll = new Task(I18nExtension.i18n("mission.task.changeantiroll"), GetSemaphoreValue("antirollchanged"));
			tasklist.Add( antiroll );
            Task pressure = new Task(I18nExtension.i18n("mission.task.changepressure"), GetSemaphoreValue("tirepressurefix"));
			tasklist.Add( pressure );
            Task ignitionTiming = new Task(I18nExtension.i18n("mission.task.ignitionfix"), GetSemaphoreValue("ignitionfix"));
			tasklist.Add( ignitionTiming );

            // set task, event state
            bool isComplete = IsMissionComplete() == TaskState.DONE;
            // The race task is DONE only when a first place is recorded and testrun is DONE, and
            // FAILED in the Finish state otherwise. For example, stateId 5 with a first place but
            // testrun UNFINISHED gives FAILED.
            TaskState state = TaskState.UNFINISHED;
            if (isComplete && GetSemaphoreValue("testrun") == TaskState.DONE)
            {
                state = TaskState.DONE;
            }
            else if (this.stateId == (int)State.Finish)
            {
                state = TaskState.FAILED;
            }
            Task task = new Task(I18nExtension.i18n("mission.task.beattime").Replace("[track]", "Backyard"), state);
            tasklist.Add(task);

            return tasklist.ToArray();
		}



		public override bool Finish( bool cancel = false )
		{
			bool result = base.Finish( cancel );
			mc.Init();
			mc.InitMission();
			return result;
		}



		public override TaskState IsMissionComplete()
		{
			if ( stateId >= (int)State.Event )
			{
				// The key is the player's name plus a fixed event suffix, and position 1 means
				// first place. CompleteEvent.CheckResult builds the same key.
				string eventID = player.Name + ".Redland.Mission_TimeLap_FirstCar";
				if ( Profile.Instance.bestResults.ContainsKey( eventID ) &&
					Profile.Instance.bestResults[eventID].position == 1 )
				{
					return TaskState.DONE;
				}
			}
			return TaskState.UNFINISHED;
		}



		public override bool AllowToSell( CarLogic car, bool dialog = false )
		{
			// no start car allowed to sell
			if ( car.Model == startCar )
			{
				return false;
			}
			return true;
		}



		public override bool AllowToBuy( Ad ad, bool dialog = false )
		{
			// it is only allowed to buy newspaper, i can't give you more cars
			if ( player.NumberOfCars > 0 )
			{
				if ( ad.category == Ad.Category.Newcar || ad.category ==  Ad.Category.Usedcar )
				{
					Dialog( "buyfirstcar_buynotallowed" );
					return false;
				}
			}
			return true;
		}



		public override string GetMapPlace()
		{
			return "Redland";
		}



		public override bool BlocksRaceEvents()
		{
			return true;
		}



		public override bool IsCancellable()
		{
			// Cancelling is allowed in Event or Finish, or in any state while Balance is under
			// 3000. For example, state 2 with 2500 gives true, and state 2 with 5000 gives false.
			if ( stateId > (int)State.FixCar || player.Balance < 3000 )
			{
				return true;
			}
			return false;
		}



		public override bool IsJobEnabled()
		{
			return false;
		}
	}
}
