/*
 * Enables or disables the Terrain on this GameObject according to the active game mode, using
 * per-mode flags set in the Inspector. OnEnable and OnDisable attach ProcessGameEvent to
 * GM.OnGameEvent and detach it again. Each ChangeGameMode event schedules SetTerrain 0.1 s later,
 * and SetTerrain reads GameController.ActiveMode and, for races, RaceManager.Instance.TrackID at
 * that moment. Nothing runs on enable itself, so the terrain keeps its current state until the
 * first mode change.
 */
using UnityEngine;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class ContentVisibility : MonoBehaviour
        {
            /// <summary>
            /// One flag per non-race mode; true means the terrain is shown in that mode.
            /// </summary>
            public bool garageMode = false;
            public bool driveMode = true;
            public bool parkingMode = false;
            public bool shopMode = false;
            public bool homeMode = false;
            public bool photoMode = true;

            // Race tracks
            public bool raceRedland = false;
            /// <summary>
            /// Race mode has no single flag. Each track ID matched in SetTerrain has its own flag,
            /// and an unmatched ID hides the terrain.
            /// </summary>
            public bool raceImalona = false;
            public bool raceGutta = false;
            public bool raceYanagin = false;
            public bool raceMountYanagin = false;
            public bool raceDoogaMine = false;
            public bool raceBulletRun = false;
            public bool raceBoodjaLake400 = false;
            public bool raceBoodjaLake800 = false;
            public bool raceBoodjaLake1600 = false;

            private Terrain terrain;

            void Awake()
            {
                terrain = GetComponent<Terrain>();
            }

            void OnEnable()
            {
                GM.OnGameEvent += this.ProcessGameEvent;
            }

            void OnDisable()
            {
                GM.OnGameEvent -= this.ProcessGameEvent;
            }

            /// <summary>
            /// Runs only through Invoke, so its name must match the string passed there.
            /// </summary>
            void SetTerrain()
            {
                // GetComponent in Awake yields null when the object has no Terrain, and every
                // later step is then skipped.
                if (terrain == null)
                {
                    return;
                }

                GameController.Mode mode = GM.Instance.gameController.ActiveMode;
                bool terrainOn = false;

                switch(mode)
                {
                    case GameController.Mode.GARAGE:
                        if (garageMode) terrainOn = true;
                        break;

                    case GameController.Mode.DRIVE:
                        if (driveMode) terrainOn = true;
                        break;

                    case GameController.Mode.RACE:
                        // Track IDs are compared case-sensitively: a trackID of BoodjaLake800 uses
                        // raceBoodjaLake800, while boodjalake800 falls through to false.
                        string trackID = RaceManager.Instance.TrackID;

                        if (trackID == "Redland")
                        {
                            terrainOn = raceRedland;
                        }
                        else if (trackID == "Imalona")
                        {
                            terrainOn = raceImalona;
                        }
                        else if (trackID == "Gutta")
                        {
                            terrainOn = raceGutta;
                        }
                        else if (trackID == "Yanagin")
                        {
                            terrainOn = raceYanagin;
                        }
                        else if (trackID == "MountYanagin")
                        {
                            terrainOn = raceMountYanagin;
                        }
                        else if (trackID == "DoogaMine")
                        {
                            terrainOn = raceDoogaMine;
                        }
                        else if (trackID == "BulletRun")
                        {
                            terrainOn = raceBulletRun;
                        }
                        else if (trackID == "BoodjaLake400")
                        {
                            terrainOn = raceBoodjaLake400;
                        }
                        else if (trackID == "BoodjaLake800")
                        {
                            terrainOn = raceBoodjaLake800;
                        }
                        else if (trackID == "BoodjaLake1600")
                        {
                            terrainOn = raceBoodjaLake1600;
                        }
                        else
                        {
                            terrainOn = false;
                        }
                        break;

                    case GameController.Mode.PARKING:
                        terrainOn = parkingMode;
                        break;

                    case GameController.Mode.SHOP:
                        terrainOn = shopMode;
                        break;

                    case GameController.Mode.HOME:
                        terrainOn = homeMode;
                        break;

                    case GameController.Mode.PHOTO:
                        terrainOn = photoMode;
                        break;

                    // Any other mode value hides the terrain.
                    default:
                        terrainOn = false;
                        break;
                }

                // The result is assigned even when it is unchanged, so a later call always
                // overrides an earlier one.
                terrain.enabled = terrainOn;
            }

            public void ProcessGameEvent(string eventName, string data)
            {
                if(terrain != null && eventName == "ChangeGameMode")
                {
                    // Deferred by 0.1 s through Invoke. Several mode changes within that window
                    // queue several calls, and each call reads the state current when it fires.
                    Invoke("SetTerrain", 0.1f);
                }
            }
        }
    }
}
