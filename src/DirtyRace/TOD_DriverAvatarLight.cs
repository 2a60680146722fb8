/*
 * Keeps a Light in step with the time of day for a DriverAvatar. While the component is enabled,
 * ProcessGameEvent is attached to GM.OnGameEvent and records in isLightOn whether it is evening or
 * night. OnEnable replays the current GM.Instance.TimeOfDay so the flag is correct from the start.
 * Update combines that flag with CheckMode, which checks the avatar's mode and the active game
 * mode.
 */
using JALVIVIK.AvatarExtensions.Driving;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Switches the light on the driver avatar for evening and night, at most every 0.3 s, and only
    /// while the driver avatar is in its Driver mode and the current game mode allows it.
    /// </summary>
    public class TOD_DriverAvatarLight : MonoBehaviour
    {
        public DriverAvatar driver;

        public Light lightSource;

        public bool garageMode = true;
        public bool driveMode = true;
        public bool raceMode = true;
        public bool parkingMode = true;
        public bool shopMode = true;
        public bool homeMode = false;

        /// <summary>
        /// Reset to false on enable before the current time of day is replayed, so a value that
        /// matches no case leaves the light off.
        /// </summary>
        private bool isLightOn = false;

        private float lastTime;
        private float delay;

        void Awake()
        {
            delay = 0.3f;
        }

        void OnEnable()
        {
            isLightOn = false;

            GM.OnGameEvent += this.ProcessGameEvent;
            ProcessGameEvent("TimeOfDay", GM.Instance.TimeOfDay.ToString());

            // With lastTime at 0, the first refresh after enabling happens once Time.time exceeds
            // 0.3.
            lastTime = 0f;
        }

        void OnDisable()
        {
            GM.OnGameEvent -= this.ProcessGameEvent;
        }

        void Update()
        {
            // Skips the frame until more than delay seconds have passed since the last refresh; at
            // exactly 0.3 s it still skips.
            if (lastTime + delay >= Time.time)
                return;

            lastTime = Time.time;

            lightSource.enabled = isLightOn && CheckMode();
        }

        private bool CheckMode()
        {
            // The light stays off unless the driver avatar is in its Driver mode, whatever the game mode.
            if (driver.Mode != DriverAvatarModes.Driver)
                return false;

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
                // The light is switched directly here, but Update overwrites lightSource.enabled
                // with isLightOn && CheckMode() at its next refresh. Values other than these four
                // leave both the light and isLightOn unchanged.
                if (data == "SUNSET" || data == "NIGHT")
                {
                    lightSource.enabled = true;
                    isLightOn = lightSource.enabled;
                }
                else if (data == "DAWN" || data == "DAY")
                {
                    lightSource.enabled = false;
                    isLightOn = lightSource.enabled;
                }
            }
        }
    }
}
