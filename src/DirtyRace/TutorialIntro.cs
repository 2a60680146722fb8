/*
 * Opens the tutorial in the garage. OnEnter sets the mission client, disables the garage buttons
 * and plays the opening dialog, and declines any other mode. tutorial_start completes the step and
 * accepts the mission. tutorial_cancel finishes the mission with true and raises enable_save with
 * "true".
 */
namespace JALVIVIK.DirtyRace
{
    public class TutorialIntro : MissionState
    {
        public TutorialIntro(Mission mission, int id)
            : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            bool handled = false;
            if (mode == GameController.Mode.GARAGE)
            {
                mission.client = "charlie";
                mission.DisableGarageButtons();
                mission.Dialog("tutorial", true, 0f, mission.client);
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
                        case "tutorial_start":
                            isComplete = true;
                            mission.Accept();
                            break;
                        // Cancelling leaves isComplete unset and ends the mission through Finish
                        // instead.
                        case "tutorial_cancel":
                            mission.Finish(true);
                            GM.Instance.Event(GameEventType.UI, "enable_save", "true", 0f);
                            break;
                    }
                    break;
            }
        }
    }
}
