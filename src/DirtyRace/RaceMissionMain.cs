/*
 * Waiting state of a race mission while the player goes to race. It does nothing each frame and
 * only offers help: a hint to mark a mission car when none is set, otherwise the kind's own help
 * text.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
  public class RaceMissionMain : MissionState {
    public RaceMissionMain(Mission mission, int id) : base(mission, id) { }

    public override bool OnEnter(GameController.Mode mode) {
      return true;
    }

    public override void OnUpdate(GameController.Mode mode) {
    }

    public override bool HasHelp() {
      return true;
    }

    public override void Help() {
      if(string.IsNullOrEmpty(mission.missionCar)) {
        mission.Dialog(I18nExtension.i18n("mission.help.markmissioncar"), false, 0, "charlie");
      } else {
        mission.Dialog(I18nExtension.i18n("mission." + mission.GetTemplateKey() + ".help"), false, 0, "charlie");
      }
    }
  }
}
