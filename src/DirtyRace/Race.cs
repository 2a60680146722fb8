using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A race event on a track.
    /// </summary>
    public class Race : MonoBehaviour
    {
        public enum Mode
        {
            TIME,
            RACE,
            SPEED,
            CHALLENGE
        }

        /// <summary>
        /// Which drivers an event takes.
        /// </summary>
        public enum Skill
        {
            AMATEUR_AND_PRO
        }

        public Mode mode;
    }
}
