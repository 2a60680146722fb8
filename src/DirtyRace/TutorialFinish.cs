/*
 * Runs the final step: entering the garage flashes the back button and prompts the player to
 * finish. A "garage_no_service" event marks passcar done and queues the closing dialogs in order.
 * A "tutorial_should_be_finished" event sets isComplete.
 */
namespace JALVIVIK.DirtyRace
{
    public class TutorialFinish : MissionState
    {
        public TutorialFinish(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            // Accepted only in garage mode; any other mode returns false.
            if (mode == GameController.Mode.GARAGE)
            {
                mission.DisableGarageButtons(0.1f);
                mission.FlashButton("ServiceIconBack", 1, true);
                mission.Dialog("tutorial_finish_work", true, 0, "charlie");
                return true;
            }

            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                // when no service to do
                if (eventName == "garage_no_service")
                {
                    // Sets passcar before queueing the closing lines, so the checklist shows the
                    // task as done while they play.
                    mission.SetSemaphoreValue("passcar", Mission.TaskState.DONE);
                    mission.Dialog("tutorial_car_ready", true, 0, "charlie");
                    mission.Dialog("tutorial_car_ready2", true, 0, "charlie");
                    mission.Dialog("tutorial_car_ready3", true, 0, "charlie");
                    mission.Dialog("tutorial_car_ready4", true, 0, "charlie");
                    mission.Dialog("tutorial_goodwork", true, 0, "charlie");
                    mission.Dialog("tutorial_payment", true, 0, "charlie");
                    mission.Dialog("tutorial_payment2", true, 0, "charlie");
                }
                else if (eventName == "tutorial_should_be_finished")
                {
                    isComplete = true;
                }
            }
        }
    }
}
