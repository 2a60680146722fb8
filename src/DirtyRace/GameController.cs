using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The game mode of the level. A level starts in the mode GM.travelToGameMode asks for; each
    /// switch raises the game events "ChangeGameMode" and then "GameModeChanged" with the new
    /// mode's name.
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
            GM.Instance.Event(GameEventType.GAME, "GameModeChanged", mode.ToString());
        }
    }
}
