using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The tracks and their races, and which races the player has unlocked. In the race game mode
    /// it opens the lobby of the track; AddRace makes a race from its prefab under
    /// Resources/Races/&lt;track&gt;/&lt;race&gt;, for a lobby card or a street race's spot.
    /// </summary>
    public sealed class RaceManager
    {
        private static readonly RaceManager instance = new RaceManager();

        private readonly HashSet<string> unlockedRaces = new HashSet<string>();
        private Driver player;

        public Race Race;
        public Transform defCarPosition;
        public Dictionary<string, int> raceLobbyGroup = new Dictionary<string, int>();
        public Dictionary<string, int> raceLobbyPage = new Dictionary<string, int>();

        public static RaceManager Instance
        {
            get { return instance; }
        }

        private RaceManager()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        public bool IsRacing
        {
            get { return Race != null; }
        }

        /// <summary>
        /// The track the player is on: the race game mode's track, else the level's.
        /// </summary>
        public string TrackID
        {
            get
            {
                Racing racing = Object.FindObjectOfType<Racing>();
                if (racing != null && !string.IsNullOrEmpty(racing.currentTrackID))
                {
                    return racing.currentTrackID;
                }
                return SceneManager.GetActiveScene().name;
            }
        }

        /// <summary>
        /// The car the player drives.
        /// </summary>
        public CarLogic ActiveCar
        {
            get { return GM.Instance.Player.car; }
        }

        /// <summary>
        /// Starts the race progress of a player anew: what the saved best results unlocked.
        /// </summary>
        public void Init(Driver driver)
        {
            player = driver;
            unlockedRaces.Clear();
            foreach (RaceResult best in Profile.Instance.bestResults.Values)
            {
                Unlock(best);
            }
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
        /// Travels to the level of a track, to drive there; false without a track. The map offers
        /// only open tracks, and a track's level is left for a level whose own races may be locked.
        /// </summary>
        public bool LoadTrack(string trackId)
        {
            if (string.IsNullOrEmpty(trackId))
            {
                return false;
            }
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            GM.Instance.travelToTrack = trackId;
            GM.Instance.LoadLevel(trackId);
            return true;
        }

        /// <summary>
        /// The unlocked races, of the current track only with currentTrack, each with the
        /// player's best position in it (0 without a result).
        /// </summary>
        public List<RaceResult> GetAvailableRaces(bool currentTrack)
        {
            var races = new List<RaceResult>();
            string track = TrackID;
            foreach (string unlocked in unlockedRaces)
            {
                string[] parts = unlocked.Split('.');
                if (currentTrack && parts[1] != track)
                {
                    continue;
                }
                var result = new RaceResult();
                result.mode = parts[0].ToEnum<Race.Mode>();
                result.trackID = parts[1];
                result.race = parts[2];
                result.driver = player != null ? player.Name : GM.Instance.Player.Name;
                RaceResult best;
                if (Profile.Instance.bestResults.TryGetValue(result.Key, out best))
                {
                    result.position = best.position;
                }
                races.Add(result);
            }
            return races;
        }

        /// <summary>
        /// Makes the race of the current track; with showMenu it asks for its mode, else the
        /// option decides.
        /// </summary>
        public void AddRace(string race, bool showMenu, string option)
        {
            GameObject prefab = Resources.Load<GameObject>(string.Format("Races/{0}/{1}", TrackID, race));
            if (prefab == null)
            {
                Debug.LogError("No race " + TrackID + "/" + race);
                return;
            }
            // The race prefab is stored inactive: it is named and given its option before it
            // enables, as its set-up reads both.
            GameObject instance = Object.Instantiate(prefab);
            instance.name = race;
            Race = instance.GetComponent<Race>();
            Race.SetOption(showMenu ? null : option);
            instance.SetActive(true);
        }

        /// <summary>
        /// Keeps a finished result: pays its money, gives the car race points for a place on the
        /// podium (3, 2 or 1, as a race order counts them), keeps it when it is the best of its key
        /// (the player's cups count the gold, silver and bronze places of his best results), and
        /// unlocks what its position opens.
        /// </summary>
        public void ApplyResult(Driver driver, RaceResult result)
        {
            driver.Balance += result.money;
            Stats stats = driver.car != null ? (Stats)driver.car.Get(VComponent.Stats) : null;
            if (stats != null && result.position >= 1 && result.position <= 3)
            {
                stats.RacePoints += 4 - result.position;
            }
            RaceResult best;
            if (!Profile.Instance.bestResults.TryGetValue(result.Key, out best) || IsBetter(result, best))
            {
                Profile.Instance.bestResults[result.Key] = new RaceResult(result);
                var places = new List<int>();
                foreach (RaceResult kept in Profile.Instance.bestResults.Values)
                {
                    places.Add(kept.position);
                }
                Profile.gold = places.FindAll(p => p == 1).Count;
                Profile.silver = places.FindAll(p => p == 2).Count;
                Profile.bronze = places.FindAll(p => p == 3).Count;
            }
            Unlock(result);
            Profile.Instance.Save();
        }

        /// <summary>
        /// When the result's position is within the one its event asks for (events.<id>.position),
        /// unlocks those events and tells of each track it opens with the game event "UnlockRace".
        /// </summary>
        private void Unlock(RaceResult result)
        {
            string eventId = result.trackID + "_" + result.race;
            string unlockKey = "events." + eventId + ".unlock";
            string positionKey = "events." + eventId + ".position";
            int needed = I18n.Instance.ContainsKey(positionKey) ? int.Parse(positionKey.i18n()) : 1;
            if (result.position > 0 && I18n.Instance.ContainsKey(unlockKey))
            {
                foreach (string unlock in unlockKey.i18n().Split(','))
                {
                    string track = EventCard.GetTrackName(unlock);
                    if (result.position <= needed && track != null)
                    {
                        bool wasLocked = IsLocked(track);
                        UnlockRace(("events." + unlock + ".mode").i18n().ToEnum<Race.Mode>(), track, unlock.Substring(track.Length + 1));
                        if (wasLocked)
                        {
                            GM.Instance.Event(GameEventType.GAME, "UnlockRace", track);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A placed result beats an unplaced one, a better place a worse one, and at the same
        /// place a speed trial the higher top speed, other races the shorter time.
        /// </summary>
        private static bool IsBetter(RaceResult result, RaceResult best)
        {
            if (result.position == 0 || best.position == 0)
            {
                return result.position != 0;
            }
            if (result.position != best.position)
            {
                return result.position < best.position;
            }
            return result.mode == Race.Mode.SPEED ? result.topSpeed > best.topSpeed : result.time < best.time;
        }

        private void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Lobby":
                case "Next":
                case "Cancel":
                    if (GM.Instance.gameController != null && GM.Instance.gameController.ActiveMode == GameController.Mode.RACE)
                    {
                        GM.Instance.CreateUI("RaceLobby", 100, true);
                    }
                    break;
                case "StreetRace":
                    // A street race's spot on the road, driven onto while no race is on.
                    if (!IsRacing)
                    {
                        AddRace(data, true, null);
                    }
                    break;
            }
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
