/*
 * Switches a Light on while EnviroSky's solar time is below 0.5 and off otherwise, then culls it
 * by camera distance and game mode. On each timer tick, if the light came on and an active camera
 * exists, Update keeps it on only when the camera is within GetDistance and CheckMode allows the
 * current mode. ProcessGameEvent and the replay in OnEnable set the light from the NIGHT event
 * alone, and the next tick recomputes it.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TOD_Light : MonoBehaviour
    {
        public Light lightSource;
        /// <summary>
        /// Base range in world units, scaled in GetDistance by VFactory.lightDistanceFactor and by
        /// the quality level.
        /// </summary>
        public float distance = 300.0f;

        public bool garageMode = true;
        public bool driveMode = true;
        public bool raceMode = true;
        public bool parkingMode = true;
        public bool shopMode = true;
        public bool homeMode = false;

        /// <summary>
        /// When true, the range is not scaled by quality level.
        /// </summary>
        public bool qualityIndependent = false;

        private bool isLightOn = false;

        private VTimer timer = new VTimer(5);


        void Awake()
        {
        }

        void OnEnable()
        {
            isLightOn = false;

            GM.OnGameEvent += this.ProcessGameEvent;
            ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());
        }

        void OnDisable()
        {
            GM.OnGameEvent -= this.ProcessGameEvent;
        }

        // Update is called once per frame
        void Update()
        {
            if (timer.Tick())
            {
                // Use timeofday change
                if (EnviroSky.instance.GameTime.solarTime < 0.5f)
                {
                    // Set lights on
                    lightSource.enabled = true;
                }
                else
                {
                    // Set lights off
                    lightSource.enabled = false;
                }

                // The solar test alone decides here; the value that the event handler put in
                // isLightOn is replaced on each tick.
                isLightOn = lightSource.enabled;

                // Check if too far
                if (isLightOn && CameraManager.Instance.ActiveCamera != null)
                {
                    // Compares squared distances to avoid a square root. With no active camera
                    // this block is skipped, so the light keeps the solar result and the mode
                    // flags are not checked.
                    float d = (CameraManager.Instance.ActiveCamera.transform.position - lightSource.transform.position).sqrMagnitude;
                    float range = GetDistance();

                    float rangeSqr = range * range;

                    // Example: distance 300, factor 1 and FAST quality give range 150 and rangeSqr
                    // 22500. A camera 120 units away gives d 14400, so the light stays on if the
                    // mode allows it.
                    if (d <= rangeSqr && CheckMode())
                    {
                        // Writes only on change, leaving enabled untouched when it already
                        // matches.
                        if (!lightSource.enabled)
                            lightSource.enabled = true;
                    }
                    else
                    {
                        if (lightSource.enabled)
                            lightSource.enabled = false;
                    }
                }
            }
        }

        private float GetDistance()
        {
            float range = distance * VFactory.lightDistanceFactor;

            if (qualityIndependent)
                return range;

            int quality = UnityEngine.QualitySettings.GetQualityLevel();
            // Casts the quality index straight to QualityType, so the order of the levels in the
            // project settings decides which case applies. An index outside the enum hits default
            // and keeps the full range.
            QualityType qt = (QualityType)quality;

            switch (qt)
            {
                case QualityType.FASTEST:
                    // A zero range leaves the light on only when the camera sits exactly on it.
                    range *= 0;
                    break;
                case QualityType.FAST:
                    range *= 0.5f;
                    break;
                case QualityType.SIMPLE:
                    range *= 0.8f;
                    break;
                case QualityType.GOOD:
                case QualityType.BEAUTIFUL:
                case QualityType.FANTASTIC:
                    range *= 1f;
                    break;
                default:
                    break;
            }

            return range;
        }

        private bool CheckMode()
        {
            bool lights = false;
            switch (GM.Instance.gameController.ActiveMode)
            {
                case GameController.Mode.GARAGE:
                    if (garageMode)
                        lights = true;
                    break;
                case GameController.Mode.DRIVE:
                    if (driveMode)
                        lights = true;
                    break;
                case GameController.Mode.RACE:
                    if (raceMode)
                        lights = true;
                    break;
                case GameController.Mode.PARKING:
                    if (parkingMode)
                        lights = true;
                    break;
                case GameController.Mode.SHOP:
                    if (shopMode)
                        lights = true;
                    break;
                case GameController.Mode.HOME:
                    if (homeMode)
                        lights = true;
                    break;
                default:
                    lights = false;
                    break;
            }

            return lights;
        }

        // Event handler
        public void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "TimeOfDay")
            {
                // Only NIGHT turns the light on; every other value, SUNSET included, turns it off.
                if (data == "NIGHT")
                {
                    lightSource.enabled = true;
                }
                else
                {
                    lightSource.enabled = false;
                }

                isLightOn = lightSource.enabled;
            }
        }
    }
}
