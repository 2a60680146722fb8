/*
 * Runs the race mode of the game. StartGame subscribes to race and game events, sets the race
 * message box, stops the player's car and raises a "Lobby" race event; ExitGame raises "Stop" and
 * unsubscribes. Race events switch the camera between the current track's lobby set and the
 * driving view. UI events send the player to the garage or off the track. The current track is
 * GM's pending travel target when that names a configured track, otherwise trackID.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Per-track settings held in Racing.tracks; lobbyCamera names the camera set used while in the
    /// lobby.
    /// </summary>
    [System.Serializable]
    public class RaceTracks
    {
        public string ID;
        public GameObject pitstopEntry;
        public Transform carPosition;
        public string lobbyCamera;
    }

    public class Racing : Game
    {
        public string trackID;
        [HideInInspector]
        public RaceTracks[] tracks;


        /// <summary>
        /// This getter has a side effect: when GM's travelToTrack matches a configured track ID, it
        /// is written into trackID, so the value persists even after the travel target changes. An
        /// unknown travel target is ignored and the previous trackID is returned.
        /// </summary>
        public string currentTrackID
        {
            get
            {
                if (!string.IsNullOrEmpty(GM.Instance.travelToTrack))
                {
                    foreach (var t in tracks)
                    {
                        if (t.ID == GM.Instance.travelToTrack)
                        {
                            trackID = GM.Instance.travelToTrack;
                        }
                    }
                }
                return trackID;
            }
        }

        /// <summary>
        /// Falls back to the camera set "Lobby" when no configured track matches the current ID,
        /// for example when tracks is empty.
        /// </summary>
        public string lobbyCamera
        {
            get
            {
                foreach (var t in tracks)
                {
                    if (t.ID == currentTrackID)
                    {
                        return t.lobbyCamera;
                    }
                }
                return "Lobby";
            }
        }


        public override void StartGame()
        {
            base.StartGame();

            // StartGame subscribes; ExitGame and OnDisable unsubscribe, so the handlers work only
            // in the race mode, once.
            GM.OnRaceEvent += ProcessRaceEvent;
            GM.OnGameEvent += ProcessUIEvent;
            GM.Instance.SetMessageBox("MessageBoxRace");
            player.AI = Vehicle.AIMode.Stop;

            // Gives RaceManager this mode's car position as its default placement.
            RaceManager.Instance.defCarPosition = carPosition;
            GM.Instance.Event(GameEventType.RACE, "Lobby", "", 0);
        }

        public override void ExitGame()
        {
            base.ExitGame();

            GM.Instance.Event(GameEventType.RACE, "Stop", "", 0);
            OnDisable();
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect on a C# event, so unsubscribing
        /// from both ExitGame and Unity's OnDisable does no harm.
        /// </summary>
        void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
            GM.OnGameEvent -= ProcessUIEvent;
        }

        /// <summary>
        /// Initializes the camera set around the player's car in the given mode, then selects the
        /// named camera; an empty name selects the profile's driving camera.
        /// </summary>
        void InitUI(bool flag, CameraManager.CMMode mode, string cameraSet, string camera = "")
        {
            CameraManager.Instance.Init(cameraSet, mode, player.car);
            CameraManager.Instance.SetCamera(camera.Length == 0 ? Profile.driveCamera : camera, false);
        }

        public void ProcessRaceEvent(string eventName, string data)
        {
            switch (eventName)
            {
                // Lobby, Next and Cancel show the track's lobby set from its Panorama1 camera.
                // Ready and Restart switch to the Race set with the driving camera and put the
                // player in DRIVE. Stop and Start are accepted here and change nothing.
                case "Lobby":
                case "Next":
                case "Cancel":
                    InitUI(true, CameraManager.CMMode.Normal, lobbyCamera, "Panorama1");
                    break;
                case "Ready":
                case "Restart":
                    InitUI(false, CameraManager.CMMode.Drive, "Race");
                    gameCtrl.player.SetState(PlayerController.State.DRIVE);
                    break;
                case "Stop":
                case "Start":
                    break;
            }
        }

        public void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "goto_garage":
                    GM.Instance.Event(GameEventType.RACE, "Stop", "", 0);
                    // The race is stopped first. On Redland the mode switches in place; anywhere
                    // else, the garage mode is stored as GM's travel target and the Redland level
                    // is loaded.
                    if (RaceManager.Instance.TrackID == "Redland")
                    {
                        gameCtrl.SwitchMode(GameController.Mode.GARAGE, true, null, false);
                    }
                    else
                    {
                        GM.Instance.travelToGameMode = GameController.Mode.GARAGE;
                        GM.Instance.LoadLevel("Redland");
                    }
                    break;
                case "LeaveTrack":
                    // The lobby leaves the track; in a race it is gone. The race is given up,
                    // which brings the lobby back, and the lobby is asked again.
                    if (RaceManager.Instance.IsRacing)
                    {
                        GM.Instance.Event(GameEventType.RACE, "Cancel", "", 0);
                        GM.Instance.Event(GameEventType.GAME, "LeaveTrack", "", 0);
                    }
                    break;
            }
        }
    }
}
