/*
 * Keeps EnviroSky's calendar in step with the game clock and turns the result into game events and
 * camera post-processing. Awake configures EnviroSky and seeds its date from Profile.time through
 * SetProfileTime. Every frame, and whenever the time property changes, UpdateLights either applies
 * a manually set hour or follows GM.Instance.Clock. It then sends the Time, TimeOfDay_DayNight and
 * TimeOfDay_Ambient events only when their values change, updates GM.Instance.TimeOfDay, and
 * blends day and night post-processing profiles on the active camera. TOD_Emission, TOD_Particles
 * and TOD_ReflectionProbe consume those events. UI events switch real-time mode on and off.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using JALVIVIK.Vehicle;
using UnityEngine.PostProcessing;
using JALVIVIK;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class TimeOfDayManager : MonoBehaviour
        {
            public PostProcessingProfile profileDay;
            public PostProcessingProfile profileNight;
            public PostProcessingProfile profileGarageDay;
            public PostProcessingProfile profileGarageNight;
            public bool autoUpdate = true;
            public bool realTimeMode = false;

            // Simple timer
            [Range(0, 24)]
			[SerializeField]
            private float m_time = 12.0f;
            /// <summary>
            /// Gates how often the clock is sampled in automatic mode: outside real-time mode, the
            /// hour is re-read only on frames where Tick() is true.
            /// </summary>
            private VTimer timer = new VTimer(13);

            /// <summary>
            /// -1 lies outside the 0 or 1 that UpdateLights computes, so the first pass with a game
            /// controller always sends a TimeOfDay_DayNight event.
            /// </summary>
            private float lastDayNight = -1.0f;
            /// <summary>
            /// Starts at 0, so no Time event is sent at startup if the first hour is 0.
            /// </summary>
            private float lastEventTime = 0.0f;
            /// <summary>
            /// Defaults to 0, so the first ambient event is skipped only when the ambient value
            /// rounds to 0.
            /// </summary>
            private float lastAmbientIntensity;
            /// <summary>
            /// -1 makes the first manual-mode pass always apply m_time to EnviroSky.
            /// </summary>
            private float lastTime = -1.0f;
            /// <summary>
            /// Yields only two values: NIGHT while EnviroSky's solar time is below 0.5, DAY
            /// otherwise.
            /// </summary>
            private GM.TimeOfDayEnum timeOfDay
            {
                get
                {
                    if (EnviroSky.instance.GameTime.solarTime < 0.5)
                    {
                        return GM.TimeOfDayEnum.NIGHT;
                    }
                    else
                    {
                        return GM.TimeOfDayEnum.DAY;
                    }
                }
            }

            public float time
            {
                get
                {
                    return m_time;
                }
                set
                {
                    // An equal value is ignored; a new value re-runs UpdateLights at once instead
                    // of waiting for the next frame.
                    if (m_time != value)
                    {
                        m_time = value;
                        UpdateLights();
                    }
                }
            }

            void Awake()
            {
                // Setup EnviroSky time properties
                EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.Simulated;
                EnviroSky.instance.GameTime.cycleLengthInMinutes = 60.0f;
                SetProfileTime();
                EnviroSky.instance.GameTime.utcOffset = 3;
                EnviroSky.instance.GameTime.Latitude = 20.0f;
                EnviroSky.instance.GameTime.Longitude = 30.0f;

                 // Subscribed in Awake and removed in OnDestroy rather than on enable and disable,
                 // so real-time toggles still arrive while the component is disabled.
                 GM.OnUIEvent += this.ProcessUIEvent;
            }

            /// <summary>
            /// Splits a timestamp in GM time units into whole years of 365 days, then days, hours,
            /// minutes and seconds, passing only the remainder down each step; leap days are not
            /// counted. Example: 151 days plus 18.5 hours gives year 0 plus the base year, day 151,
            /// hour 18, minute 30, second 0.
            /// </summary>
            private void SetProfileTime(double timeStamp = -1.0f)
            {
                if (timeStamp == -1.0f)
                {
                    // Set profile time (based on days 151 + hours 8:00) + time() -> EnviroSky.instance.GameTime
                    timeStamp = Profile.time + (151.0 * GM.OneDay + GM.OneHour * 8);
                }

                int years = (int)System.Math.Floor(timeStamp / (GM.OneDay * 365.0));
                timeStamp = timeStamp - years * (GM.OneDay * 365.0);
                // The year count is offset by a fixed base year before being handed to EnviroSky.
                years += 1996;

                int days = (int)System.Math.Floor(timeStamp / GM.OneDay);
                timeStamp = timeStamp - days * GM.OneDay;

                int hours = (int)System.Math.Floor(timeStamp / GM.OneHour);
                timeStamp = timeStamp - hours * GM.OneHour;

                int minutes = (int)System.Math.Floor(timeStamp / GM.OneMinute);
                timeStamp = timeStamp - minutes * GM.OneMinute;

                int seconds = (int)System.Math.Floor(timeStamp / GM.OneSecond);

                EnviroSky.instance.GameTime.Years = years;
                EnviroSky.instance.GameTime.Days = days;
                EnviroSky.instance.GameTime.Hours = hours;
                EnviroSky.instance.GameTime.Minutes = minutes;
                EnviroSky.instance.GameTime.Seconds = seconds;
            }

            private void OnDestroy()
            {
                GM.OnUIEvent -= this.ProcessUIEvent;
            }

            // Update is called once per frame
            void Update()
            {
                UpdateLights();
            }

            void UpdateLights()
            {
				// Manual mode: when autoUpdate is off, an hour that has changed since the last
				// pass is applied as day 151 plus m_time hours. EnviroSky's own time progression
				// is stopped, so the sky holds that hour.
				if (!autoUpdate && m_time != lastTime)
				{
					double timestamp = 151.0f * GM.OneDay + GM.OneHour * m_time;

					EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.None;
					SetProfileTime(timestamp);

                    // Stored so the same hour is not applied again on every frame.
                    lastTime = m_time;
				}

                if (autoUpdate)
                {
                    // Override EnviroSky update time - non simulated changes instantly, but we need the day night cycle too (for trees etc)
                    if (realTimeMode)
                    {
                        // Real-time mode stops EnviroSky's progression and re-seeds the date from
                        // Profile.time on every frame.
                        if (EnviroSky.instance.GameTime.ProgressTime != EnviroTime.TimeProgressMode.None)
                        {
                            EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.None;
                        }

                        SetProfileTime();
                    }
                    else if (EnviroSky.instance.GameTime.ProgressTime != EnviroTime.TimeProgressMode.Simulated)
                    {
                        // Leaving real-time mode, or coming back from manual mode, restores
                        // simulated progression and re-seeds the date once.
                        EnviroSky.instance.GameTime.ProgressTime = EnviroTime.TimeProgressMode.Simulated;
                        SetProfileTime();
                    }

                    // Outside real-time mode, frames without a timer tick end here, so events and
                    // post-processing refresh only on ticks. Real-time mode refreshes every frame,
                    // and manual mode never reaches this gate, so it also refreshes every frame.
                    if (!timer.Tick() && !realTimeMode)
                    {
                        return;
                    }

                    m_time = GM.Instance.Clock;
                }

                // Time of day event update
                float ft = (Mathf.Floor(m_time));
                // Sends the floored hour whenever it changes; an m_time of 13.7 sends Time with
                // 13.
                if (ft != lastEventTime)
                {
                    lastEventTime = ft;
                    GM.Instance.Event(GameEventType.GAME, "Time", lastEventTime.ToString());
                }

                if (timeOfDay != GM.Instance.TimeOfDay)
                {
                    GM.Instance.TimeOfDay = timeOfDay;
                }

                // Set post-processing profile and day-night ratio based on timeOfDay
                float dayNight = lastDayNight;
                // Without a game controller, dayNight keeps its last value and no profile is
                // applied.
                if (GM.Instance.gameController != null)
                {
                    if (GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE)
                    {
                        if (timeOfDay == GM.TimeOfDayEnum.DAY)
                        {
                            // t = 0 selects the first (day) profile and t = 1 the second (night);
                            // only these two end points are used here.
                            UpdatePostProcessingProfile(profileGarageDay, profileGarageNight, 0.0f);
                            dayNight = 1.0f;
                        }
                        else if (timeOfDay == GM.TimeOfDayEnum.NIGHT)
                        {
                            UpdatePostProcessingProfile(profileGarageDay, profileGarageNight, 1.0f);
                            dayNight = 0.0f;
                        }
                    }
                    else
                    {
                        if (timeOfDay == GM.TimeOfDayEnum.DAY)
                        {
                            UpdatePostProcessingProfile(profileDay, profileNight, 0.0f);
                            dayNight = 1.0f;
                        }
                        else if (timeOfDay == GM.TimeOfDayEnum.NIGHT)
                        {
                            UpdatePostProcessingProfile(profileDay, profileNight, 1.0f);
                            dayNight = 0.0f;
                        }
                    }
                }

                // dayNight event update
                dayNight = Mathf.Round(dayNight * 20.0f) / 20.0f;
                // dayNight has just been rounded to steps of 0.05, so the event fires only on a
                // change of at least one step. With the 0 and 1 set above, it fires on each switch
                // between day and night.
                if (dayNight != lastDayNight)
                {
                    lastDayNight = dayNight;

                    // dayNight Change event
                    GM.Instance.Event(GameEventType.GAME, "TimeOfDay_DayNight", dayNight.ToString());
                }

                // Ambient light update
                float solarTime = EnviroSky.instance.GameTime.solarTime;
                float lunarTime = EnviroSky.instance.GameTime.lunarTime;

                // Lerps from the ambient curve at solar time toward a quarter of that value,
                // weighted by lunarTime * (1 - solarTime), which Mathf.Lerp clamps to 0..1.
                // Example: a curve value of 0.8, solarTime 0.2 and lunarTime 0.5 give weight 0.4
                // and a result of 0.56.
                float ambientIntensity = Mathf.Lerp(EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(solarTime), EnviroSky.instance.lightSettings.ambientIntensity.Evaluate(solarTime) * 0.25f, lunarTime * (1f - solarTime));

                // Rounded to hundredths, so the event is sent only when the value moves by at
                // least 0.01.
                ambientIntensity = Mathf.Round(ambientIntensity * 100.0f) / 100.0f;

                if (lastAmbientIntensity != ambientIntensity)
                {
                    // Ambient Light change event (needed for particles and such)
                    GM.Instance.Event(GameEventType.GAME, "TimeOfDay_Ambient", ambientIntensity.ToString());

                    lastAmbientIntensity = ambientIntensity;
                }
            }

            void UpdatePostProcessingProfile(PostProcessingProfile a, PostProcessingProfile b, float t)
            {
                Camera cam = CameraManager.Instance.ActiveCamera;
                // With no active camera, this pass does no blending, and the next pass tries
                // again.
                if (cam == null) return;

                // The blend edits the profile asset that the camera's PostProcessingBehaviour
                // references, so anything else sharing that profile sees the same values.
                PostProcessingBehaviour ppbc = cam.gameObject.GetComponent<PostProcessingBehaviour>();

                // Bloom
                BloomModel.Settings postProfileBloom = ppbc.profile.bloom.settings;
                BloomModel.BloomSettings aB = a.bloom.settings.bloom;
                BloomModel.BloomSettings bB = b.bloom.settings.bloom;

                // Each settings block is copied into a local, edited and assigned back as a whole,
                // because the model settings are value types.
                postProfileBloom.bloom.intensity = Mathf.Lerp(aB.intensity, bB.intensity, t);
                postProfileBloom.bloom.threshold = Mathf.Lerp(aB.threshold, bB.threshold, t);
                postProfileBloom.bloom.softKnee = Mathf.Lerp(aB.softKnee, bB.softKnee, t);
                postProfileBloom.bloom.radius = Mathf.Lerp(aB.radius, bB.radius, t);
                // A bool cannot be interpolated, so antiFlicker switches from a to b once t
                // reaches 0.5.
                postProfileBloom.bloom.antiFlicker = t < 0.5f ? aB.antiFlicker : bB.antiFlicker;

                ppbc.profile.bloom.settings = postProfileBloom;

                // Color grading
                ColorGradingModel.Settings postProfileColorGrading = ppbc.profile.colorGrading.settings;
                ColorGradingModel.TonemappingSettings aT = a.colorGrading.settings.tonemapping;
                ColorGradingModel.TonemappingSettings bT = b.colorGrading.settings.tonemapping;

                postProfileColorGrading.tonemapping.neutralBlackIn = Mathf.Lerp(aT.neutralBlackIn, bT.neutralBlackIn, t);
                postProfileColorGrading.tonemapping.neutralWhiteIn = Mathf.Lerp(aT.neutralWhiteIn, bT.neutralWhiteIn, t);
                postProfileColorGrading.tonemapping.neutralBlackOut = Mathf.Lerp(aT.neutralBlackOut, bT.neutralBlackOut, t);
                postProfileColorGrading.tonemapping.neutralWhiteOut = Mathf.Lerp(aT.neutralWhiteOut, bT.neutralWhiteOut, t);
                postProfileColorGrading.tonemapping.neutralWhiteLevel = Mathf.Lerp(aT.neutralWhiteLevel, bT.neutralWhiteLevel, t);
                postProfileColorGrading.tonemapping.neutralWhiteClip = Mathf.Lerp(aT.neutralWhiteClip, bT.neutralWhiteClip, t);

                ColorGradingModel.BasicSettings aBasic = a.colorGrading.settings.basic;
                ColorGradingModel.BasicSettings bBasic = b.colorGrading.settings.basic;

                postProfileColorGrading.basic.temperature = Mathf.Lerp(aBasic.temperature, bBasic.temperature, t);
                postProfileColorGrading.basic.saturation = Mathf.Lerp(aBasic.saturation, bBasic.saturation, t);
                postProfileColorGrading.basic.contrast = Mathf.Lerp(aBasic.contrast, bBasic.contrast, t);

                ppbc.profile.colorGrading.settings = postProfileColorGrading;

                // Vignette
                VignetteModel.Settings postProfileVignette = ppbc.profile.vignette.settings;
                VignetteModel.Settings aV = a.vignette.settings;
                VignetteModel.Settings bV = b.vignette.settings;

                postProfileVignette.intensity = Mathf.Lerp(aV.intensity, bV.intensity, t);
                postProfileVignette.smoothness = Mathf.Lerp(aV.smoothness, bV.smoothness, t);
                postProfileVignette.roundness = Mathf.Lerp(aV.roundness, bV.roundness, t);

                ppbc.profile.vignette.settings = postProfileVignette;
            }

            // Event handler
            public void ProcessUIEvent(string eventName, string data)
            {
                // Only changes the flag; UpdateLights acts on it from its next pass.
                if (eventName == "TOD_EnableRealTimeMode")
                {
                    realTimeMode = true;
                }
                else if (eventName == "TOD_DisableRealTimeMode")
                {
                    realTimeMode = false;
                }
            }
        }
    }
}
