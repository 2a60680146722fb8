/*
 * The last dealer mission state: on entry it marks itself complete and raises a UI mission_updated
 * event.
 */
namespace JALVIVIK.DirtyRace
{
    public class DealerMissionFinish : MissionState
    {
        public DealerMissionFinish(Mission mission, int id) : base(mission, id) { }

        public override bool OnEnter(GameController.Mode mode)
        {
            isComplete = true;
            GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1);
            return true;
        }
    }
}
