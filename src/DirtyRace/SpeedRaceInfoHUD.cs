using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The speed trial HUD: the speed the player's car was measured at the last checkpoint.
    /// </summary>
    public class SpeedRaceInfoHUD : MonoBehaviour
    {
        public Text checkpointSpeed;

        void OnEnable()
        {
            checkpointSpeed.text = "";
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnRaceEvent -= ProcessRaceEvent;
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "checkpoint_speed")
            {
                checkpointSpeed.text = "race.hud.checkpoint_speed".i18n(data);
            }
        }

        /// <summary>
        /// Another go shows no speed until its first checkpoint is passed.
        /// </summary>
        void ProcessRaceEvent(string eventName, string data)
        {
            if (eventName == "Restart")
            {
                checkpointSpeed.text = "";
            }
        }
    }
}
