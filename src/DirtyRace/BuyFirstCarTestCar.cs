/*
 * Runs the first-car test drive of the buy-first-car mission. On entry it snapshots the player's
 * car and starts the race, then counts NewLap events for the race named Mission_TimeLap_FirstCar.
 * Returning to the garage loads the snapshot back onto the car and marks the testrun task done
 * after two laps, or plays the failure dialog so the player can go to the track again. The state
 * completes only on the fix_first_car UI event.
 */
using UnityEngine;
using System;

namespace JALVIVIK.DirtyRace
{
    public class BuyFirstCarTestCar : MissionState
    {
        /// <summary>
        /// Laps in the current try; only go_to_track resets it, so after a failed check it keeps
        /// its value until the player starts again.
        /// </summary>
        int lapCounter;

        public BuyFirstCarTestCar(Mission mission, int id) : base(mission, id) { }

        public override bool OnEnter(GameController.Mode newMode)
        {
            mission.SetGarageButtons(true);
            ParkingManager.Instance.RemoveCar(GM.Instance.Player.car.name);
            // CheckResult loads this snapshot back when the player returns to the garage.
            mission.SaveCarState(player.car);
            GM.Instance.Event(GameEventType.UI, "Race");
            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.MENU && eventName == "ChangeGameMode")
            {
                if (data == "GARAGE")
                {
                    CheckResult();
                }
                else if (data != "PARKING" && GM.Instance.gameController.PreviousMode == GameController.Mode.GARAGE)
                {
                    mission.SaveCarState(player.car);
                }
            }

            if (type == GameEventType.UI)
            {
                switch (eventName)
                {
                    case "fix_first_car":
                        this.isComplete = true;
                        break;
                    case "go_to_track":
                        // A new try counts its own laps.
                        lapCounter = 0;
                        ParkingManager.Instance.RemoveCar(player.car.name);
                        GM.Instance.Event(GameEventType.UI, "Race");
                        break;
                }

            }

            if (type == GameEventType.RACE)
            {

                if (eventName == "Ready")
                {
                    if (RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar")
                        mission.Dialog("buyfirstcar_run_practice", true, 0, "charlie");
                }

                if (eventName == "Start")
                {
                    if (RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar")
                        mission.Dialog("buyfirstcar_exit_practice", true, 0, "charlie");
                }

                // Count laps
                if (eventName == "NewLap")
                {
                    if (RaceManager.Instance.Race.name == "Mission_TimeLap_FirstCar")
                        lapCounter++;
                }
            }
        }

        void CheckResult()
        {
            // Recovery car
            if (player.car == null && mission.missionCar != null)
            {
                ParkingManager.Instance.MoveCarToGarage(mission.missionCar);
                player.SetActiveCar(mission.missionCar).Owner = "player";
            }

            mission.LoadCarState(player.car, true);

            // Two NewLap events in this try set the testrun semaphore; with only one, the testfail
            // dialog plays and the count stays at one.
            if (lapCounter >= 2)
            {
                mission.SetSemaphoreValue("testrun", Mission.TaskState.DONE);
                mission.Dialog("buyfirstcar_fixcarintro", true, 0, "charlie");
            }
            else
                mission.Dialog("buyfirstcar_testfail", true, 0, "charlie");
        }
    }
}
