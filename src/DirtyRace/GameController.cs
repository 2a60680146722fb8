using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The game mode of the level. A level starts in the mode GM.travelToGameMode asks for; each
    /// switch raises the game event "ChangeGameMode" with the new mode's name.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        public enum Mode
        {
            NONE,
            GARAGE,
            DRIVE,
            RACE,
            PARKING,
            SHOP,
            HOME,
            PHOTO
        }

        /// <summary>
        /// The player walking or driving in the level, set in the scene.
        /// </summary>
        public PlayerController player;

        private Mode activeMode = Mode.NONE;
        private Mode previousMode = Mode.NONE;

        public Mode ActiveMode
        {
            get { return activeMode; }
        }

        public Mode PreviousMode
        {
            get { return previousMode; }
        }

        private void Start()
        {
            SetMode(GM.Instance.travelToGameMode);
        }

        public void SetMode(Mode mode)
        {
            if (mode == activeMode)
            {
                return;
            }
            previousMode = activeMode;
            activeMode = mode;
            GM.Instance.Event(GameEventType.GAME, "ChangeGameMode", mode.ToString());
        }
    }
}
