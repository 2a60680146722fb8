/*
 * Walks the player through painting the car in the garage. OnEnter queues four dialogs, enables
 * the repair icon and flashes the paint service icon. A Check event with Paint then points to the
 * colour and pay buttons. A paint_car event marks the painted semaphore done and completes the
 * step. Any UI event whose data equals the localised lose-paint answer flashes the paint icon
 * again.
 */
namespace JALVIVIK.DirtyRace
{
    public class TutorialPaint : MissionState
    {
        /// <summary>
        /// Holds the localised text of the lose-paint popup's negative answer, read in OnEnter. The
        /// data of every UI event is compared with it before the event name is looked at.
        /// </summary>
        private string paintPopup_answer_negative;

        public TutorialPaint(Mission mission, int id)
            : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            // Reset here so that re-entering the state after painting starts the step over.
            isComplete = false;
            bool handled = false;
            if (mode == GameController.Mode.GARAGE)
            {
                mission.DisableGarageButtons();
                mission.Dialog("tutorial_paint", true, 0f, "charlie");
                mission.Dialog("tutorial_paint2", true, 0f, "charlie");
                mission.Dialog("tutorial_paint3", true, 0f, "charlie");
                mission.Dialog("tutorial_paint4", true, 0f, "charlie");
                mission.EnableButton("MainIcon_Repair", 0f, true);
                mission.FlashButton("ServiceIconPaint", 0f, true);
                paintPopup_answer_negative = I18nExtension.i18n("garage.losepaint.lose");
                handled = true;
            }

            return handled;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            switch (type)
            {
                case GameEventType.UI:
                    // A match flashes the paint icon and breaks out before the name switch,
                    // whatever the event is called.
                    if (data == paintPopup_answer_negative)
                    {
                        mission.FlashButton("ServiceIconPaint", 0f, true);
                        break;
                    }

                    switch (eventName)
                    {
                        case "Check":
                            switch (data)
                            {
                                case "Paint":
                                    mission.DisableGarageButtons();
                                    mission.Dialog("tutorial_paint_choose", true, 0f, "charlie");
                                    mission.FlashButton("ButtonBodyColor", 1f, true);
                                    mission.FlashButton("ButtonPay", 1f, true);
                                    break;
                            }
                            break;

                        // Any SetMechanicMode event, whatever its data, re-enables the repair icon
                        // and flashes the paint icon.
                        case "SetMechanicMode":
                            mission.EnableButton("MainIcon_Repair", 0f, true);
                            mission.FlashButton("ServiceIconPaint", 0f, true);
                            break;
                    }
                    break;

                case GameEventType.CAR:
                    switch (eventName)
                    {
                        case "paint_car":
                            mission.SetSemaphoreValue("painted", Mission.TaskState.DONE);
                            mission.DisableGarageButtons();
                            mission.Dialog("tutorial_paint_done", true, 0f, "charlie");
                            this.isComplete = true;
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Help always replays the first paint dialog, even after the car has been painted.
        /// </summary>
        public override void Help()
        {
            mission.Dialog("tutorial_paint", true, 0f, "charlie");
            mission.FlashButton("ServiceIconPaint", 0f, true);
        }

        public override bool HasHelp()
        {
            return true;
        }

    }
}
