/*
 * Final state of a race mission: on entry it marks itself complete, tells the UI to refresh and
 * finishes the mission.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
  public class RaceMissionFinish : MissionState {
    public RaceMissionFinish(Mission mission, int id) : base(mission, id) { }
    public override bool OnEnter(GameController.Mode mode) {
      isComplete = true;
      GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1f);
      mission.Finish();
      return true;
    }
  }
}
