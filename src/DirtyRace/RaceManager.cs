using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The tracks and their races, and which races the player has unlocked.
    /// </summary>
    public sealed class RaceManager
    {
        private static readonly RaceManager instance = new RaceManager();

        private readonly HashSet<string> unlockedRaces = new HashSet<string>();
        private Driver player;

        // The race being driven, while there is one.
        public Race Race;

        public static RaceManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts the race progress of a player anew: nothing is unlocked yet.
        /// </summary>
        public void Init(Driver driver)
        {
            player = driver;
            unlockedRaces.Clear();
        }

        public void UnlockRace(Race.Mode mode, string track, string race)
        {
            unlockedRaces.Add(string.Format("{0}.{1}.{2}", mode, track, race));
        }

        /// <summary>
        /// A track is open once one of its races is unlocked.
        /// </summary>
        public bool IsLocked(string trackId)
        {
            foreach (string race in unlockedRaces)
            {
                if (race.Split('.')[1] == trackId)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Travels to an open track, to drive there; false when the track is locked.
        /// </summary>
        public bool LoadTrack(string trackId)
        {
            if (string.IsNullOrEmpty(trackId) || IsLocked(trackId))
            {
                return false;
            }
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            GM.Instance.LoadLevel(trackId);
            return true;
        }

        /// <summary>
        /// The opponents in a mission's race, as driver ids: the mission's client first, then the
        /// drivers given, or without them the amateur and pro drivers.
        /// </summary>
        public string[] GetOpponent(string[] drivers, Mission mission)
        {
            var opponents = new List<string>();
            if (mission != null && !string.IsNullOrEmpty(mission.client))
            {
                opponents.Add(mission.client);
            }
            foreach (string id in drivers ?? GM.Instance.GetDriverNames(-1, Race.Skill.AMATEUR_AND_PRO))
            {
                if (!opponents.Contains(id))
                {
                    opponents.Add(id);
                }
            }
            return opponents.ToArray();
        }
    }
}
