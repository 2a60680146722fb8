/*
 * Runs the service tutorial, in which oil, water, all four tires and the ignition timing must
 * reach target values on the player's car. CheckStatus reads the progress flags directly from the
 * car's components, while CAR events set them one at a time from their data. CheckIfDone completes
 * the step and marks servicedone once all four tasks are fixed. RefreshUI flashes the icons for
 * whatever is still open. The CarLogic.OnUpdateEvent handler, added in OnEnter and removed in
 * OnExit, refreshes the icons when a GEAR update reports 2.
 */
using System.Globalization;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class TutorialService : MissionState
    {
        /// <summary>
        /// isStarted separates the intro phase, when only the repair icon flashes, from the working
        /// phase. It also turns true once any task is found already fixed.
        /// </summary>
        bool fixedOil, fixedWater, fixedTire, fixedTiming, isStarted;

        public TutorialService(Mission mission, int id)
            : base(mission, id)
        {
        }
        public override bool OnEnter(GameController.Mode mode)
        {
            isStarted = false;
            fixedOil = false;
            fixedWater = false;
            fixedTire = false;
            fixedTiming = false;
            isComplete = false;

            // The flags are cleared and then re-read from the car, so a car that is already
            // serviced completes the step on entry.
            CheckStatus();

            // Subscribed on every entry and removed in OnExit, so these two calls must stay
            // paired.
            CarLogic.OnUpdateEvent += UpdateCarEvent;

            bool handled = false;
            if (mode == GameController.Mode.GARAGE)
            {
                mission.Dialog("tutorial_service", true, 0f, "charlie");
                RefreshUI();
                handled = true;
            }

            return handled;
        }

        public override void OnExit(GameController.Mode mode)
        {
            CarLogic.OnUpdateEvent -= UpdateCarEvent;
        }

        private void UpdateCarEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem)
        {
            switch (command)
            {
                case UpdateCommand.GEAR:
                    // Only a GEAR update with value 2 causes a refresh, preceded by a dialog while
                    // the timing is still open.
                    if (value == 2f)
                    {
                        if (!fixedTiming)
                            GM.Instance.Dialog("Charlie", "tutorial_engine_running", true, 0f);

                        RefreshUI();
                    }
                    break;
            }
        }

        private void CheckStatus()
        {
            if (player.car == null)
                return;

            // Oil counts as fixed only when its Modifier exceeds 0.98 and its Amount is exactly 5.
            // For example, Modifier 0.99 with Amount 4.9 still leaves oil open.
            float threshold = 0.98f;
            Oil oil = player.car.Get("Oil", "Root") as Oil;
            fixedOil = oil != null && oil.Modifier > threshold && oil.Amount == 5f;

            Water water = player.car.Get("Water", "Root") as Water;
            fixedWater = water != null && water.Amount == 5f;

            fixedTire = this.CheckTires();

            Ignition ignition = player.car.Get("Ignition", "Root") as Ignition;
            // Timing needs a Modifier of exactly 1, the same target that the ignition_timing_car
            // event is checked against.
            fixedTiming = ignition != null && ignition.Modifier == 1f;

            // This line never clears isStarted; it only sets it when some task is already fixed.
            isStarted = isStarted || fixedOil || fixedWater || fixedTire || fixedTiming;

            CheckIfDone();
        }

        private void CheckIfDone()
        {
            if (fixedOil && fixedWater && fixedTire && fixedTiming)
            {
                isComplete = true;

                mission.SetSemaphoreValue("servicedone", Mission.TaskState.DONE);
            }
        }

        private bool CheckTires()
        {
            string[] tires = new string[]
             {
                    "SuspensionMountFL",
                    "SuspensionMountFR",
                    "SuspensionMountRL",
                    "SuspensionMountRR"
             };

            bool fixedTire = true;
            for (int i = 0; i < tires.Length; i++)
            {
                Tire tire = player.car.Get("Tire", tires[i]) as Tire;
                // Every tire must exist and hold a pressure between 2 and 3 inclusive. A missing
                // tire, or 1.9 or 3.1 on any mount, fails the whole check at that mount.
                if (tire == null || (tire != null && (tire.AirPressure < 2f || tire.AirPressure > 3f)))
                {
                    fixedTire = false;
                    break;
                }
            }

            return fixedTire;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            switch (type)
            {
                case GameEventType.UI:

                    switch (eventName)
                    {
                        case "tutorial_service_start":
                            isStarted = true;
                            RefreshUI();
                            break;

                        case "Check":
                            if (data == "Oil")
                            {
                                mission.Dialog("tutorial_service_oil_dark", true, 0f, "charlie");
                            }

                            RefreshUI();
                            break;

                        case "tutorial_engine_test_ready":
                            RefreshUI();
                            break;
                    }
                    break;

                case GameEventType.CAR:

                    switch (eventName)
                    {
                        case "full_oil_car":
                        case "add_oil_car":
                            // float.Parse with InvariantCulture throws on non-numeric data. Oil is
                            // fixed only when the parsed amount is exactly 5, so "4.5" leaves it
                            // open.
                            if (!fixedOil && float.Parse(data, CultureInfo.InvariantCulture) == 5f)
                            {
                                fixedOil = true;
                                CheckIfDone();
                                GM.Instance.Dialog("Charlie", "tutorial_service_oil_ok", true, 0f);
                            }
                            RefreshUI();
                            break;

                        case "add_air_car":
                            // Unlike oil and water, air events ignore their data and re-read all
                            // four tire pressures.
                            if (!fixedTire && CheckTires())
                            {
                                fixedTire = true;
                                CheckIfDone();
                                GM.Instance.Dialog("Charlie", "tutorial_service_tire_ok", true, 0f);
                            }
                            RefreshUI();
                            break;

                        case "add_water_car":
                            if (!fixedWater && float.Parse(data, CultureInfo.InvariantCulture) == 5f)
                            {
                                fixedWater = true;
                                CheckIfDone();
                            }
                            RefreshUI();
                            break;

                        case "ignition_timing_car":
                            // Timing is fixed only when the event reports exactly 1; a water fix,
                            // by contrast, plays no confirmation dialog.
                            if (!fixedTiming && float.Parse(data, CultureInfo.InvariantCulture) == 1f)
                            {
                                fixedTiming = true;
                                CheckIfDone();
                                GM.Instance.Dialog("Charlie", "tutorial_engine_timing_ok", true, 0f);
                            }
                            RefreshUI();
                            break;
                    }
                    break;
            }

            // Once the service's car work leaves only the timing, the engine is to be started; the
            // answer (tutorial_engine_test_ready) puts the icons back.
            if (type == GameEventType.CAR && fixedOil && fixedTire && fixedWater && !fixedTiming && GM.Instance.Player.car.RPM == 0)
            {
                mission.DisableGarageButtons();
                mission.Dialog("tutorial_engine_test", true, 0f, "charlie");
            }
        }

        private void RefreshUI()
        {
            // Called after most events, so the flashing icons always follow the latest flags.
            mission.DisableGarageButtons();

            if (!isStarted)
            {
                mission.FlashButton("MainIcon_Repair", 0f, true);
            }
            else
            {
                // Once timing is fixed, the step ends here even if other flags are false. It marks
                // servicedone, turns the ignition off and flashes the lift icon.
                if (fixedTiming)
                {
                    mission.FlashButton("ServiceIconLift", 0f, true);
                    isComplete = true;
                    mission.SetSemaphoreValue("servicedone", Mission.TaskState.DONE);
                    if (player.car != null)
                        player.car.Ignition = false;
                    return;
                }
                else
                {
                    if (fixedTire && fixedOil && fixedWater)
                    {
                        // With tires, oil and water done, the spark icon flashes while the engine
                        // turns, and the ignition icon flashes while RPM is 0.
                        if (GM.Instance.Player.car.RPM > 0)
                        {
                            mission.FlashButton("ServiceIconSpark", 0f, true);
                        }
                        else
                        {
                            mission.FlashButton("ServiceIconIgnition", 0f, true);
                        }
                    }
                }
                // These checks are reached only while timing is open, and each unfinished task
                // keeps its own icon flashing.
                if (!fixedTire)
                {
                    mission.FlashButton("ServiceIconAir", 0.1f, true);
                }

                if (!fixedOil)
                {
                    mission.FlashButton("ServiceIconOil", 0.1f, true);
                }

                if (!fixedWater)
                {
                    mission.FlashButton("ServiceIconWater", 0.1f, true);
                }
            }
        }

        public override void Help()
        {
            // The flags are re-read from the car before a hint is chosen, so calling Help can also
            // complete the step.
            CheckStatus();

            // Hints follow the order tires, oil, water, timing, and only the first open task is
            // shown. When all four are fixed, nothing plays.
            if (!fixedTire)
            {
                mission.FlashButton("ServiceIconAir", 0.1f, true);
                mission.Dialog("tutorial_service2", true, 0f, "charlie");
            }
            else
            {
                if (!fixedOil)
                {
                    mission.FlashButton("ServiceIconOil", 0.1f, true);
                    mission.Dialog("tutorial_service2", true, 0f, "charlie");
                }
                else
                {
                    if (!fixedWater)
                    {
                        mission.FlashButton("ServiceIconWater", 0.1f, true);
                        mission.Dialog("tutorial_service2", true, 0f, "charlie");
                    }
                    else
                    {
                        if (!fixedTiming)
                        {
                            if (GM.Instance.Player.car.RPM > 0)
                            {
                                mission.Dialog("tutorial_engine_running4", true, 0f, "charlie");
                                mission.FlashButton("ServiceIconSpark", 0f, true);
                            }
                            else
                            {
                                mission.Dialog("tutorial_engine_test2", true, 0f, "charlie");
                                mission.FlashButton("ServiceIconIgnition", 0f, true);
                            }
                        }
                    }
                }
            }
        }

        public override bool HasHelp()
        {
            return true;
        }
    }
}
