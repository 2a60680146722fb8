using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The order's main step: the player gets a car ready and drives it to the order's place. The
    /// order is met when the mission car arrives there and passes the client's check.
    /// </summary>
    public class DealerMissionMain : MissionState
    {
        public DealerMissionMain(Mission mission, int id) : base(mission, id) { }

        /// <summary>
        /// Runs in any mode once the level has one.
        /// </summary>
        public override bool OnEnter(GameController.Mode mode)
        {
            return mode != GameController.Mode.NONE;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            DealerMission theMission = (DealerMission)mission;
            if (type == GameEventType.GAME && eventName == "EnterPoi")
            {
                // data names the place reached, as a Map.Places name
                if (data == theMission.deliverPoi)
                {
                    Deliver(theMission);
                }
            }
            else if (type == GameEventType.UI && eventName == "ComponentChanged")
            {
                // Swapping a major part of a race order's car costs race points.
                VComponent compId;
                if (theMission.kind == DealerMission.Kind.Race && Enum.TryParse(data, out compId))
                {
                    theMission.ApplyPenaltyPoint(compId);
                }
            }
        }

        /// <summary>
        /// Only the mission car is taken, and only when it passes the check; otherwise the
        /// mission info shows what is still open.
        /// </summary>
        private void Deliver(DealerMission theMission)
        {
            if (player.car == null || string.IsNullOrEmpty(theMission.missionCar) || player.car.Name != theMission.missionCar)
            {
                mission.Dialog("missioncar_required", true, 0f, mission.client);
                return;
            }
            if (!theMission.ValidateCar())
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                GM.Instance.Event(GameEventType.UI, "Show", "MissionInfo");
                return;
            }
            mission.SetSemaphoreValue("missioncar_delivered", Mission.TaskState.DONE);
            isComplete = true;
        }

        /// <summary>
        /// Until a mission car is set there is always the hint to pick one.
        /// </summary>
        public override bool HasHelp()
        {
            return string.IsNullOrEmpty(mission.missionCar) || base.HasHelp();
        }

        public override void Help()
        {
            // Help stays generic until a mission car is set, then uses the template's hint.
            if (string.IsNullOrEmpty(mission.missionCar))
            {
                mission.Dialog(I18nExtension.i18n("mission.help.markmissioncar"), false, 0, "charlie");
            }
            else
            {
                mission.Dialog(I18nExtension.i18n("mission." + mission.GetTemplateKey() + ".help"), false, 0, "charlie");
            }
        }
    }
}
