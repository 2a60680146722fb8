/*
 * Guides the player through washing the car and raising the lift in the garage. After the opening
 * dialog, tutorial_repair_start flashes the repair icon. Entering Editing mechanic mode queues the
 * look-around and wash dialogs and the wash icon. A wash_car event marks the washed semaphore
 * done. The step completes when liftup_msg_done arrives after the lift has reported
 * carlift_position_up.
 */
namespace JALVIVIK.DirtyRace
{
    public class TutorialWash : MissionState
    {
        bool isWashed;
        bool isLiftMsgDone;
        /// <summary>
        /// Set by carlift_position_up; liftup_msg_done completes the step only once this is true.
        /// </summary>
        bool isLiftUp;

        public TutorialWash(Mission mission, int id)
            : base(mission, id)
        {
        }
        public override bool OnEnter(GameController.Mode mode)
        {
            // These flags are reset on each entry, but the washed semaphore lives on the mission
            // and keeps its value.
            isLiftMsgDone = false;
            isLiftUp = false;
            isComplete = false;

            bool handled = false;
            if (mode == GameController.Mode.GARAGE)
            {
                mission.DisableGarageButtons();
                mission.Dialog("tutorial_repair", true, 0f, "charlie");
                handled = true;
            }

            return handled;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            switch (type)
            {
                case GameEventType.UI:
                    switch (eventName)
                    {
                        case "tutorial_repair_start":
                            mission.DisableGarageButtons();
                            mission.FlashButton("MainIcon_Repair", 0f, true);
                            break;
                        case "SetMechanicMode":
                            // Only the Editing mode starts the wash prompts; SetMechanicMode
                            // events with other data are ignored.
                            if (data == "Editing")
                            {
                                mission.DisableGarageButtons(0.1f);
                                mission.Dialog("tutorial_lookaround", true, 0f, "charlie");
                                mission.Dialog("tutorial_washcar", true, 4f, "charlie");
                                mission.FlashButton("ServiceIconWash", 6f, true);
                            }
                            break;

                        case "tutorial_ready_liftup":
                            mission.DisableGarageButtons();
                            mission.FlashButton("ServiceIconLift", 0f, true);
                            break;

                        case "carlift_position_up":
                            mission.DisableGarageButtons();
                            // Every lift-up event replays the lift dialog, even when it has
                            // already played.
                            mission.Dialog("tutorial_liftup", true, 0f, "charlie");
                            isLiftUp = true;
                            if (isLiftMsgDone)
                                isComplete = true;
                            break;

                        case "liftup_msg_done":
                            if (isLiftUp)
                                isComplete = true;
                            break;
                    }
                    break;


                case GameEventType.CAR:
                    switch (eventName)
                    {
                        case "wash_car":
                            // The semaphore guard keeps repeated washes from replaying the rusty
                            // dialog.
                            if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE)
                            {
                                mission.DisableGarageButtons();
                                mission.SetSemaphoreValue("washed", Mission.TaskState.DONE);
                                mission.Dialog("tutorial_rusty", true, 0f, "charlie");
                            }
                            break;
                    }
                    break;
            }

        }
        public override void Help()
        {
            if (isComplete)
            {
                mission.Dialog("mission_nohelp", true, 0f, "charlie");
                return;
            }

            // Help follows the semaphore: it gives the wash hint until the car is washed, then the
            // lift hint until the lift is up. Once the lift is up but the step is still
            // incomplete, it plays nothing.
            if (mission.GetSemaphoreValue("washed") != Mission.TaskState.DONE)
                mission.Dialog("tutorial_washcar", true, 0f, "charlie");
            else
            {
                if (!isLiftUp)
                    mission.Dialog("tutorial_liftup", true, 0f, "charlie");
            }
        }

        public override bool HasHelp()
        {
            return true;
        }

    }
}
