// The steps name the mission's task states as their own.
global using TaskState = JALVIVIK.DirtyRace.Mission.TaskState;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// One step of a mission. The mission enters it in a game mode, passes it the game events
    /// and the mode while it runs, and moves on to the next step once it sets isComplete.
    /// </summary>
    public abstract class MissionState
    {
        protected Mission mission;
        protected Driver player;
        // The step's place in the mission's states.
        protected int id;

        public bool isComplete;

        public MissionState(Mission mission, int id)
        {
            this.mission = mission;
            this.id = id;
            this.player = GM.Instance.Player;
        }

        /// <summary>
        /// Starts the step; false when it cannot start in this mode, and it is tried again after
        /// the mode changes.
        /// </summary>
        public abstract bool OnEnter(GameController.Mode mode);

        /// <summary>
        /// Called every frame while the step runs. Unless a step says otherwise, it is over once
        /// the mission is decided, and the mission goes on to its last step, which ends it in its
        /// own way.
        /// </summary>
        public virtual void OnUpdate(GameController.Mode mode)
        {
            if (id < mission.states.Count - 1 && mission.IsMissionComplete() != Mission.TaskState.UNFINISHED)
            {
                isComplete = true;
            }
        }

        /// <summary>
        /// Called when the mission leaves the step, also when it skips the rest of a decided
        /// mission; a step left is over.
        /// </summary>
        public virtual void OnExit(GameController.Mode mode)
        {
            isComplete = true;
        }

        /// <summary>
        /// Unless a step handles its events, a progress check is answered like a frame update.
        /// </summary>
        public virtual void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.GAME && eventName == "CheckMissionProgress")
            {
                OnUpdate(GM.Instance.gameController.ActiveMode);
            }
        }

        /// <summary>
        /// Help has a hint when the mission's template has one, mission.&lt;template&gt;.help.
        /// </summary>
        public virtual bool HasHelp()
        {
            return I18n.Instance.ContainsKey("mission." + mission.GetTemplateKey() + ".help");
        }

        public virtual void Help()
        {
            if (HasHelp())
            {
                mission.Dialog(I18nExtension.i18n("mission." + mission.GetTemplateKey() + ".help"), false, 0f, "charlie");
            }
            else
            {
                mission.Dialog("mission_nohelp", true, 0f, "charlie");
            }
        }
    }
}
