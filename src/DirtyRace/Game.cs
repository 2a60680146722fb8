using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A game mode of the level (racing, home): the GameController starts it when the level
    /// switches to its mode and exits it when the level leaves it.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public GameController.Mode mode;
        public Transform carPosition;

        protected Driver player;
        protected GameController gameCtrl;

        public virtual void StartGame()
        {
            player = GM.Instance.Player;
            gameCtrl = GM.Instance.gameController;
        }

        public virtual void ExitGame()
        {
            player.AI = Vehicle.AIMode.Player;
        }
    }
}
