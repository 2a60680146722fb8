/*
 * Shows or hides a road block by switching its child objects according to race locks, the player's
 * state and game events. With a trackID the block follows RaceManager's lock for that track;
 * without one it blocks only while the player walks and blockingWalkMode is set. Hooking a car or
 * accepting a race closes it outright, while unhooking, leaving a track or a game mode change
 * works out the state again. Handlers are attached in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JALVIVIK.DirtyRace
{
    public class RoadBlock : MonoBehaviour
    {
        public string trackID = "";

        public bool blockingWalkMode = true;

        private void OnEnable()
        {
            // The events are subscribed through the type, so a disabled or destroyed block must
            // not stay attached; OnDisable removes exactly these three handlers.
            GM.OnGameEvent += this.ProcessGameEvent;
            GM.OnRaceEvent += this.ProcessRaceEvent;
            GM.OnUIEvent += this.ProcessUIEvent;
            // Here trackID is checked before walk mode, so a track block enabled while on foot
            // follows only its race lock until the next GameModeChanged.
            if (!string.IsNullOrEmpty(trackID))
            {
                EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                return;
            }
            else if (GM.Instance.gameController != null
                     && GM.Instance.gameController.player != null
                     && GM.Instance.gameController.player.state == PlayerController.State.WALK
                     && blockingWalkMode)
            {
                EnableRoadBlock(true);
                return;
            }
            EnableRoadBlock(false);
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= this.ProcessGameEvent;
            GM.OnRaceEvent -= this.ProcessRaceEvent;
            GM.OnUIEvent -= this.ProcessUIEvent;
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "UnlockRace")
            {
                // Only the matching track opens, and it opens even while the player walks.
                if (data == trackID)
                {
                    EnableRoadBlock(false);
                }
            }
            else if (eventName == "hook_attached")
            {
                EnableRoadBlock(true);
            }
            else if (eventName == "hook_detached")
            {
                // Unhooking restores the lock state without the walk-mode check that
                // GameModeChanged makes.
                if (!string.IsNullOrEmpty(trackID))
                {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                    return;
                }
                EnableRoadBlock(false);
            }
            else if (eventName == "GameModeChanged")
            {
                // Walk mode wins over the race lock, so a track block that blocks walk mode still
                // closes on foot even when its race is unlocked.
                GameController gc = GM.Instance.gameController;
                if (gc != null && gc.player != null && gc.player.state == PlayerController.State.WALK && blockingWalkMode)
                {
                    EnableRoadBlock(true);
                    return;
                }
                if (!string.IsNullOrEmpty(trackID))
                {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                    return;
                }
                EnableRoadBlock(false);
            }
        }

        void ProcessRaceEvent(string eventName, string data)
        {
            if (eventName == "Accepted")
                EnableRoadBlock(true);
        }

        void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "LeaveTrack")
            {
                if (!string.IsNullOrEmpty(trackID))
                {
                    EnableRoadBlock(RaceManager.Instance.IsLocked(trackID));
                    return;
                }
                EnableRoadBlock(false);
            }
        }

        /// <summary>
        /// Switching the children instead of this object keeps this component enabled, so it stays
        /// subscribed and can open the block again later.
        /// </summary>
        private void EnableRoadBlock(bool flag)
        {
            foreach (Transform tr in transform)
            {
                tr.gameObject.SetActive(flag);
            }
        }
    }
}
