/*
 * Decides whether its GameObject is active from the game mode, the track when racing, the quality
 * level and an optional camera distance. In Awake it registers with the ContentManager on a root
 * object of that name and applies its rule once. After that, the manager calls Set on mode changes
 * and when the camera crosses the distance limit, and OnDestroy unregisters it. An object is
 * visible only when its mode or track flag is on, quality is at least minimumQuality and, if it
 * has a limit, the camera is within range.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public class ContentVisibility2 : MonoBehaviour {
        /// <summary>
        /// Levels below this hide the object in Set.
        /// </summary>
        public QualityType minimumQuality;

        /// <summary>
        /// Also decides which of ContentManager's two lists holds the object.
        /// </summary>
        public float minimumDistance = -1f; // -1 for no distance limit

        /// <summary>
        /// Game modes
        /// </summary>
        public bool driveMode = true;

        public bool garageMode;

        public bool parkingMode;

        public bool shopMode;

        public bool homeMode;

        /// <summary>
        /// Availability in the tracks
        /// </summary>
        public bool raceRedland;

        public bool raceImalona;

        public bool raceGutta;

        public bool raceYanagin;

        public bool raceMountYanagin;

        public bool raceDoogaMine;

        public bool raceBulletRun;

        public bool raceBoodjaLake400;

        public bool raceBoodjaLake800;

        public bool raceBoodjaLake1600;

        /// <summary>
        /// Square of minimumDistance, so distance tests need no square root; computed in Awake, not
        /// serialized.
        /// </summary>
        [System.NonSerialized]
        public float minimumDistanceSqr;

        /// <summary>
        /// Result of the last distance test in Set, which ContentManager compares with the camera
        /// distance to detect a crossing.
        /// </summary>
        [System.NonSerialized]
        public bool distanceIsGood;

        private ContentManager contentManager;

        void Awake() {
            // The leading slash limits the search to a root-level object.
            GameObject cm = GameObject.Find("/ContentManager");

            if (cm != null) {
                contentManager = cm.GetComponent<ContentManager>();

                if (contentManager != null) {
                    contentManager.Register(this);
                }
            }

            // Computed before Set, so its first distance test compares against the limit.
            minimumDistanceSqr = minimumDistance * minimumDistance;

            // Without a game controller the object keeps its scene state until the manager's next
            // GameModeChanged.
            if (GM.Instance.gameController != null) {
                GameController.Mode mode = GM.Instance.gameController.ActiveMode;
                QualityType quality = (QualityType)QualitySettings.GetQualityLevel();
                Set(mode, quality);
            }
        }

        void OnDestroy() {
            if (contentManager != null) {
                contentManager.Unregister(this);
            }
        }

        /// <summary>
        /// Works in three passes: the mode or track picks a flag, then quality and distance can
        /// only hide it; e.g. racing on Gutta with raceGutta true but quality below minimumQuality
        /// ends hidden.
        /// </summary>
        public void Set(GameController.Mode mode, QualityType quality) {
            bool visible = false;

            switch (mode) {
                case GameController.Mode.GARAGE: {
                    if (garageMode) {
                        visible = true;
                    }

                    break;
                }
                case GameController.Mode.DRIVE: {
                    if (driveMode) {
                        visible = true;
                    }

                    break;
                }
                case GameController.Mode.RACE: {
                    // In race mode the track ID picks the flag, and unknown tracks hide the
                    // object.
                    switch (RaceManager.Instance.TrackID) {
                        case "Redland": {
                            visible = raceRedland;
                        }
                        break;

                        case "Imalona": {
                            visible = raceImalona;
                        }
                        break;

                        case "Gutta": {
                            visible = raceGutta;
                        }
                        break;

                        case "Yanagin": {
                            visible = raceYanagin;
                        }
                        break;
						
						case "MountYanagin": {
                            visible = raceMountYanagin;
                        }
                        break;
                        
                        case "DoogaMine": {
                            visible = raceDoogaMine;
                        }	
                        break;
                        
                        case "BulletRun": {
                            visible = raceBulletRun;
                        }	
                        break;
                        
                        case "BoodjaLake400": {
                            visible = raceBoodjaLake400;
                        }	
                        break;
                        
                        case "BoodjaLake800": {
                            visible = raceBoodjaLake800;
                        }	
                        break;
                        
                        case "BoodjaLake1600": {
                            visible = raceBoodjaLake1600;
                        }	
                        break;

                        default:
                            visible = false;
                            break;
                    }

                    break;
                }
                case GameController.Mode.PARKING: {
                    visible = parkingMode;
                    break;
                }
                case GameController.Mode.SHOP: {
                    visible = shopMode;
                    break;
                }
                case GameController.Mode.HOME: {
                    visible = homeMode;
                    break;
                }
                default: {
                    visible = false;
                    break;
                }
            }

            if (visible) {
                if (quality < minimumQuality) {
                    visible = false;
                }
            }

            // The distance test runs even for hidden objects, so distanceIsGood stays current for
            // the manager's crossing check.
            if (minimumDistance != -1f && CameraManager.Instance.ActiveCamera != null) {
                if (Vector3.SqrMagnitude(CameraManager.Instance.ActiveCamera.transform.position - transform.position) > minimumDistanceSqr) {
                    distanceIsGood = false;
                    visible = false;
                } else {
                    distanceIsGood = true;
                }
            }

            // A hidden object stays registered, so later Set calls can show it again.
            if (gameObject.activeSelf != visible) {
                gameObject.SetActive(visible);
            }
        }
    }
}
