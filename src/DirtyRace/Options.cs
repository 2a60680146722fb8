/*
 * Drives the options screen: on each enable it reads saved visual, audio and controller settings
 * into the widgets and pauses the player, and on disable it reports control settings to analytics,
 * writes quality values back and resumes the player. Slider, toggle and button handlers push
 * values into Profile, AudioManager, CameraManager and QualitySettings as soon as they change. The
 * steering handlers double as display refreshers when called with init true, reading Profile into
 * the slider instead. Key rebinding is a small state machine: a row click sets polling and
 * remembers the row, Update waits for input from the active controller, and the binding list is
 * rebuilt afterwards. Reset confirmations go through popups whose answers return through the GM UI
 * event that this component subscribes to only while enabled.
 */
using System.Collections.Generic;
using System;
using System.Text;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

namespace JALVIVIK.DirtyRace
{
    public class Options : MonoBehaviour
    {
        [SerializeField] public GameObject controls;
        [SerializeField] public Slider volumeSlider;
        [SerializeField] public Slider menuMusicSlider;
        [SerializeField] public Slider raceMusicSlider;
        [SerializeField] public Slider sfxSlider;
        [SerializeField] public Slider farClippingPlaneSlider;
        [SerializeField] public Slider cockpitFoVSlider;
        [SerializeField] public Slider fpsSlider;
        [SerializeField] public ScrollRect scrollRect;
        [SerializeField] public Toggle autoShifter;
        [SerializeField] public Toggle steeringWheel;
        [SerializeField] public Toggle hShiftMode;
        [SerializeField] public Text selectedController;
        [SerializeField] public GameObject bindingTemplate;
        [SerializeField] public RectTransform bindingPanel;
        [SerializeField] public Slider steeringSensitivity;
        [SerializeField] public Slider steeringWheelRotation;
        [SerializeField] public GameObject steeringWheelRotationObject;
        [SerializeField] public Slider selectedSensitivity;
        [SerializeField] public Slider steeringGamma;
        [SerializeField] public Slider selectedDeadzone;
        [SerializeField] public LocalizedText sensitivityLabel;
        [SerializeField] public LocalizedText steeringWheelRotationLabel;
        [SerializeField] public LocalizedText deadzoneLabel;
        [SerializeField] public LocalizedText gammaLabel;
        [SerializeField] public LocalizedText inputSensitivityLabel;
        [SerializeField] public LocalizedText fpsLabel;
        [SerializeField] public LocalizedText fovLabel;
        [SerializeField] public LocalizedText drawDistanceLabel;
        [SerializeField] public Text resolutionButtonLabel;
        [SerializeField] public Text qualityButtonLabel;
        [SerializeField] public Text atmosphereButtonLabel;
        [SerializeField] public Text antiAliasButtonLabel;
        [SerializeField] public Button antiAliasMinusButton;
        [SerializeField] public Button antiAliasPlusButton;
        [SerializeField] public Button atmosphereMinusButton;
        [SerializeField] public Button atmospherePlusButton;
        [SerializeField] public Button qualityMinusButton;
        [SerializeField] public Button qualityPlusButton;
        [SerializeField] public Button resolutionMinusButton;
        [SerializeField] public Button resolutionPlusButton;
        [SerializeField] public Toggle vSyncToggle;
        [SerializeField] public Toggle fullscreenToggle;
        [SerializeField] public RectTransform content;
        [SerializeField] public GameObject inputSensitivity;
        [SerializeField] public GameObject deadzone;
        [SerializeField] public RectTransform resetToDefaults;
        [SerializeField] public RectTransform steeringWheelResetToDefaults;
        [SerializeField] public RectTransform steeringWheelResetToDefaultsHelp;

        /// <summary>
        /// Layout values captured in Awake; the joystick layout restores them and the keyboard
        /// layout offsets them by joyOffset.
        /// </summary>
        private float originalHeight;
        private float originalBindingPos;
        private float originalResetPos;

        /// <summary>
        /// Height in UI units that the keyboard layout removes from the content, and moves the
        /// binding panel and reset button up by.
        /// </summary>
        public float joyOffset = 0f;

        /// <summary>
        /// 0 means off and 1 means on.
        /// </summary>
        private int currentAntialiasLevel;
        private int currentQualityLevel;
        /// <summary>
        /// Highest quality index, QualitySettings.names.Length - 1, set in LoadPlayerPrefs before
        /// the quality display is refreshed.
        /// </summary>
        private int qualityLevels;
        private List<Resolution> resolutions;
        private Resolution currentResolution;
        /// <summary>
        /// Offset of the next binding row from the template's position; reset to zero before each
        /// rebuild.
        /// </summary>
        private Vector2 nextBindingPosition;
        /// <summary>
        /// True while waiting for the user to press an input for pollingRow's action; Update
        /// consumes it.
        /// </summary>
        private bool polling;
        private GameObject pollingRow;
        /// <summary>
        /// Rows per column in the two-column binding layout: half the action count, rounded up.
        /// </summary>
        private int numBindingRows;

        private void Awake()
        {
            // Captured once, so repeated controller switches start from the same baseline instead
            // of accumulating joyOffset.
            originalHeight = content.sizeDelta.y;
            originalBindingPos = bindingPanel.anchoredPosition.y;
            originalResetPos = resetToDefaults.anchoredPosition.y;
        }

        private void Start()
        {
            // Gearbox and steering toggles need a player; without one they are locked.
            if (GM.Instance.Player != null)
            {
                autoShifter.isOn = GM.Instance.Player.AutoShifter;
                autoShifter.interactable = true;
                steeringWheel.isOn = Profile.DirectSteering;
                steeringWheel.interactable = true;
                hShiftMode.isOn = Profile.UseHShift;
                hShiftMode.interactable = true;
            }
            else
            {
                autoShifter.interactable = false;
                steeringWheel.interactable = false;
                hShiftMode.interactable = false;
            }

            // Unity calls Start after the first OnEnable, so these assignments run after
            // LoadPlayerPrefs, but only on the first opening.
            volumeSlider.value = AudioManager.Instance.Volume;
            menuMusicSlider.value = AudioManager.Instance.MenuMusicVolume;
            raceMusicSlider.value = AudioManager.Instance.RaceMusicVolume;
            sfxSlider.value = AudioManager.Instance.SFXVolume;

            farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
            drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();

            // Cockpit FoV Init
            cockpitFoVSlider.value = Profile.Instance.cockpitCameraFoV;
            fovLabel.text = Profile.Instance.cockpitCameraFoV.ToString();

            // FPS init
            fpsSlider.value = Profile.Instance.targetFPS;
            fpsLabel.text = Profile.Instance.targetFPS.ToString();

            // These also run after the first OnEnable's binding rebuild; OnBindingChanged resets
            // them again before each later rebuild.
            nextBindingPosition = Vector2.zero;
            numBindingRows = 0;
        }

        private void OnEnable()
        {
            // Paired with the decrement in OnDisable, so every enable must be matched by a
            // disable.
            GM.Instance.MenuRefCount++;
            // Runs on every enable, so the screen reflects settings changed elsewhere since it was
            // last open.
            LoadPlayerPrefs();

            if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
            {
                // Player input is paused while the menu is open and resumed in OnDisable.
                GM.Instance.gameController.player.IsActive = false;
            }

            if (scrollRect != null)
            {
                // Layout is forced up to date before the scroll position is set, so the position
                // uses the current content size; 1 is the top.
                Canvas.ForceUpdateCanvases();
                scrollRect.verticalNormalizedPosition = 1f;
            }

            // Subscribed only while enabled; the matching -= in OnDisable keeps a closed menu from
            // reacting to reset popups.
            GM.OnUIEvent += this.ProcessUIEvent;
        }

        private void OnDisable()
        {
            // Snapshot of the control settings, sent as a "Controls" analytics event each time the
            // screen closes.
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"steering_sensitivity", Profile.SteeringSensitivity},
                {"gamma", Profile.SteeringGamma},
                {"input_sensitivity", Profile.JoystickAxisSensitivity},
                {"dead_zone", Profile.JoystickDeadzone},
                {"joystick_count", PlayerController.GetControllersCount()},
                {"joysticks", PlayerController.GetControllersName()}
            };
            
            Analytics.CustomEvent("Controls", properties);
            
            // Only quality, anti-alias and vsync are written here; the other options were stored
            // by their handlers as they changed.
            SavePlayerprefs();
            
            GM.Instance.Event(GameEventType.UI, "options_closed");

            GM.OnUIEvent -= this.ProcessUIEvent;

            if (GM.Instance.gameController != null && GM.Instance.gameController.player != null)
            {
                GM.Instance.gameController.player.IsActive = true;
            }

            GM.Instance.MenuRefCount--;

            // SFX volume is taken from the slider on close rather than from a change handler.
            if (sfxSlider != null)
                AudioManager.Instance.SFXVolume = sfxSlider.value;

            // Also called by OnFPSValueChanged after each change.
            GM.Instance.ResetFPS();
        }

        private void Update()
        {
            if (polling)
            {
                // Checked every frame until a result arrives; input from any controller other than
                // the active one is ignored, and polling continues.
                ControllerPollingInfo info = PlayerController.RequestPollingInfo();

                if (info.success && PlayerController.currentController.id == info.controllerId)
                {
                    // If the captured input fails validation for the action, that action's mapping
                    // is deleted rather than kept.
                    if (UpdatePollingObject(info) == false)
                    {
                        PlayerController.DeleteAemForAction(pollingRow.name);
                    }

                    // Polling ends whether or not the input was accepted, and the rows are rebuilt
                    // to show the result.
                    polling = false;
                    pollingRow = null;
                    OnBindingChanged();
                }
            }
        }
        
        private void ProcessUIEvent(string eventName, string data)
        {
            // Resets take two steps: the first events open a confirmation popup, and the popup's
            // answer returns as an event named by its text key, with the chosen answer key as
            // data.
            switch(eventName)
            {
                case "controls_reset":
                    GM.Instance.ShowPopup("options.reset_to_defaults.title",
                                        "options.reset_to_defaults.text",
                                        "options.reset_to_defaults.cancel",
                                        "options.reset_to_defaults.reset");
                    break;
                case "controls_reset_steeringwheel":
                    GM.Instance.ShowPopup("options.reset_to_defaults.title_steeringwheel",
                                        "options.reset_to_defaults.text_steeringwheel",
                                        "options.reset_to_defaults.cancel",
                                        "options.reset_to_defaults.reset_steeringwheel");
                    break;
                // Only the reset answer acts; cancel or the menu button arrive with other data and
                // do nothing.
                case "options.reset_to_defaults.text":
                    if(data == "options.reset_to_defaults.reset")
                    {
                        Profile.Instance.ResetControlsToDefault();
                        // Reloaded after the profile reset so the widgets show the defaults;
                        // switching controls off and on re-runs its components' OnDisable and
                        // OnEnable.
                        LoadPlayerPrefs();
                        controls.SetActive(false);
                        controls.SetActive(true); //Hacky refresh
                    }
                    break;
                case "options.reset_to_defaults.text_steeringwheel":
                    if(data == "options.reset_to_defaults.reset_steeringwheel")
                    {
                        Profile.Instance.ResetSteeringWheelControlsToDefault();
                        LoadPlayerPrefs();
                        controls.SetActive(false);
                        controls.SetActive(true); //Hacky refresh
                    }
                    break;
                // Single-answer help popup; its reply event matches no case here.
                case "controls_steeringwheel_reset_help":
                    GM.Instance.ShowPopup("options.steeringwheel_reset_help.title",
                                        "options.steeringwheel_reset_help.text",
                                        "options.steeringwheel_reset_help.ok",
                                        null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates one binding row named after the action and places the rows top to bottom in two
        /// columns. With 7 actions (numBindingRows 4) and rows 30 high, rows go to y 0, -32, -64
        /// and -96; y then reaches -128, which meets -(30+2)*4, so the last three rows start at x =
        /// width + 10, y 0.
        /// </summary>
        private void AddBindingRow(string action)
        {
            GameObject newRow = Instantiate(bindingTemplate);
            if (newRow != null)
            {
                newRow.transform.SetParent(bindingPanel, false);
                // The name is the action key; OnClickInputAction and Update read it back through
                // pollingRow.name.
                newRow.name = action;

                RectTransform newRowRect = newRow.GetComponent<RectTransform>();

                // Without a RectTransform the method returns before SetActive(true), and the row
                // is neither positioned nor labelled.
                if (newRowRect == null)
                    return;
                
                newRowRect.anchoredPosition = bindingTemplate.GetComponent<RectTransform>().anchoredPosition + nextBindingPosition;
                nextBindingPosition.y -= newRowRect.sizeDelta.y + 2f;

                // The x == 0 check lets the column switch happen only once; the second column has
                // no row limit.
                if( nextBindingPosition.x == 0f 
                    && nextBindingPosition.y <= -(newRowRect.sizeDelta.y+2f)*numBindingRows )
                {
                    nextBindingPosition = new Vector2( newRowRect.sizeDelta.x + 10f, 0f );
                }

                Text[] texts = newRow.GetComponentsInChildren<Text>();
                foreach (Text text in texts)
                {
                    if (text.name == "Text")
                    {
                        // The child named "Text" gets the localized label from the key
                        // "options.actions." plus the action.
                        text.text = ("options.actions." + newRow.name).i18n();
                    }
                    else if (text.name == "Text_Key")
                    {
                        string binding = PlayerController.BindingForAction(action);
                        // A null or empty binding shows the localized unassigned text instead.
                        if (string.IsNullOrEmpty(binding))
                        {
                            text.text = "options.unassigned".i18n();
                        }
                        else
                        {
                            text.text = binding;
                        }
                    }
                }

                newRow.SetActive(true);
            }
        }

        public void OnVolumeValueChanged(float value)
        {
            // The audio handlers write straight to AudioManager on each slider change.
            AudioManager.Instance.Volume = value;
        }

        public void OnMenuMusicVolumeValueChanged(float value)
        {
            AudioManager.Instance.MenuMusicVolume = value;
        }

        public void OnRaceMusicVolumeValueChanged(float value)
        {
            AudioManager.Instance.RaceMusicVolume = value;
        }

        private void OnBindingChanged()
        {
            // Children are destroyed from the last index down; Destroy takes effect at the end of
            // the frame.
            for (int i = bindingPanel.childCount - 1; i >= 0; --i)
            {
                Destroy(bindingPanel.GetChild(i).gameObject);
            }

            nextBindingPosition = Vector2.zero;

            // Runs before KeymapActions is read for the new rows.
            PlayerController.InitActiveController();

            // Ceiling of half: 7 actions and 8 actions both give 4 rows in the first column.
            numBindingRows = (PlayerController.KeymapActions.Length +1) / 2;
            foreach(string action in PlayerController.KeymapActions)
            {
                AddBindingRow(action);
            }
        }

        public void OnClickInputAction(Button button)
        {
            // A second click while polling cancels capture; the pending action's mapping is
            // deleted, not restored, before the rows are rebuilt.
            if (polling)
            {
                if (pollingRow != null)
                {
                    PlayerController.DeleteAemForAction(pollingRow.name);
                    pollingRow = null;
                }
                polling = false;
                OnBindingChanged();
                return;
            }

            if (button != null)
            {
                Text[] texts = button.gameObject.GetComponentsInChildren<Text>();
                foreach (Text text in texts)
                {
                    // Only the row's "Text_Key" label changes, to the polling prompt; the button's
                    // GameObject name supplies the action.
                    if (text.name == "Text_Key")
                    {
                        string action = button.gameObject.name;

                        text.text = PlayerController.PollingLabelForAction(action);

                        polling = true;
                        pollingRow = button.gameObject;
                    }
                }
            }
        }
        private bool UpdatePollingObject(ControllerPollingInfo info)
        {
            // With no pending row the poll counts as failed.
            if (pollingRow == null)
                return false;

            return PlayerController.ValidatePoll(pollingRow.name, info);
        }

        public void OnAutoShifterValueChanged(bool value)
        {
            if (GM.Instance.Player != null)
            {
                GM.Instance.Player.AutoShifter = value;
                // The auto shifter and H-shift mode exclude each other: switching one on turns the
                // other's toggle off. The auto shifter is stored only when a player exists.
                if (value)
                    hShiftMode.isOn = false;
            }
        }

        public void OnSteeringWheelValueChanged(bool value)
        {
            if (GM.Instance.Player != null)
            {
                // Stored only when a player exists, matching Start, which locks the toggle
                // otherwise.
                Profile.DirectSteering = value;
            }
        }

        public void OnHShifterModeValueChanged(bool value)
        {
            // Unlike the auto shifter, H-shift mode is stored whether or not a player exists.
            Profile.UseHShift = value;
            if (value)
                autoShifter.isOn = false;
        }

        public void OnActiveControllerValueChanged(int direction)
        {
            // Switching is blocked during capture, because Update only accepts polled input from
            // the current controller.
            if (polling)
                return;

            // The direction is passed through unchanged; LoadPlayerPrefs passes 0.
            PlayerController.SetActiveController(direction);

            if(PlayerController.currentController != null)
                selectedController.text = PlayerController.currentController.name;
            else
                selectedController.text = "options.controls.nocontroller".i18n();

            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    // Joystick restores the layout captured in Awake and shows the axis, deadzone
                    // and wheel controls.
                    case ControllerType.Joystick:
                        content.sizeDelta = new Vector2(content.sizeDelta.x, originalHeight);
                        bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos);
                        resetToDefaults.anchoredPosition = new Vector2(resetToDefaults.anchoredPosition.x, originalResetPos);
                        inputSensitivity.SetActive(true);
                        deadzone.SetActive(true);
                        steeringWheelRotationObject.SetActive(true);
                        steeringWheelResetToDefaults.gameObject.SetActive(true);
                        steeringWheelResetToDefaultsHelp.gameObject.SetActive(true);
                        break;
                    case ControllerType.Keyboard:
                        // Keyboard shrinks the content by joyOffset, moves the panels up by the
                        // same amount and hides the joystick-only controls; other controller types
                        // leave the layout unchanged.
                        content.sizeDelta = new Vector2(content.sizeDelta.x, originalHeight - joyOffset);
                        bindingPanel.anchoredPosition = new Vector2(bindingPanel.anchoredPosition.x, originalBindingPos + joyOffset);
                        resetToDefaults.anchoredPosition = new Vector2(resetToDefaults.anchoredPosition.x, originalResetPos + joyOffset);
                        inputSensitivity.SetActive(false);
                        deadzone.SetActive(false);
                        steeringWheelRotationObject.SetActive(false);
                        steeringWheelResetToDefaults.gameObject.SetActive(false);
                        steeringWheelResetToDefaultsHelp.gameObject.SetActive(false);
                        break;
                }
            }

            // Each handler runs with init true, loading the Profile values for the new controller
            // into the sliders before the bindings are rebuilt.
            OnSteeringSensitivityChanged(true);
            OnSteeringWheelAngleChanged(true);
            OnSensitivityChanged(true);
            OnGammaValueChanged(true);
            OnDeadZoneChanged(true);
            OnBindingChanged();
        }

        /// <summary>
        /// With init true the slider is loaded from Profile; otherwise (the slider callback)
        /// Profile takes the slider value. Keyboard and joystick keep separate values.
        /// </summary>
        public void OnSteeringSensitivityChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        if (init)
                            steeringSensitivity.value = Profile.KeyboardSensitivity;
                        else
                            Profile.KeyboardSensitivity = steeringSensitivity.value;

                        // Shown as a percentage of 2.8: 1.4 displays 50, 2.8 displays 100.
                        sensitivityLabel.text = string.Format("{0:F0}", (((Profile.KeyboardSensitivity)*100)/2.8f));
                        break;

                    case ControllerType.Joystick:
                        if (init)
                            steeringSensitivity.value = Profile.JoystickSensitivity;
                        else
                            Profile.JoystickSensitivity = steeringSensitivity.value;

                        sensitivityLabel.text = string.Format("{0:F0}", (((Profile.JoystickSensitivity)*100)/2.8f));
                        break;

                    default: break;
                }
            }
        }

        public void OnSensitivityChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                // Only joysticks read or write the axis sensitivity, but the label shows the
                // joystick value for any controller.
                if (PlayerController.currentController.type == ControllerType.Joystick)
                {
                    if (init)
                        selectedSensitivity.value = Profile.JoystickAxisSensitivity;
                    else
                        Profile.JoystickAxisSensitivity = selectedSensitivity.value;
                }

                selectedSensitivity.interactable = true;
                // value*50 - 50 maps 1.0 to 0 and 2.0 to 50.
                inputSensitivityLabel.text = string.Format("{0:F0}", (((Profile.JoystickAxisSensitivity*50)-50)));
            }
            else
            {
                selectedSensitivity.interactable = false;
            }
        }

        public void OnSteeringWheelAngleChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                // The slider works in steps of 5: a stored 450 sets the slider to 90, and the
                // label shows the stored value doubled, 900.
                if (init)
                    steeringWheelRotation.value = Profile.Instance.joyMaxSteeringWheelRotation / 5;
                else
                    Profile.Instance.joyMaxSteeringWheelRotation = steeringWheelRotation.value * 5;

                steeringWheelRotationLabel.text = string.Format("{0:F0}", (Profile.Instance.joyMaxSteeringWheelRotation * 2));

                steeringWheelRotation.interactable = true;
            }
            else
            {
                steeringWheelRotation.interactable = false;
            }
        }

        public void OnGammaValueChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                switch (PlayerController.currentController.type)
                {
                    case ControllerType.Keyboard:
                        if (init)
                            steeringGamma.value = Profile.KeyboardGamma;
                        else
                            Profile.KeyboardGamma = steeringGamma.value;

                        // Gamma is displayed as a percentage: 1.0 shows 100.
                        gammaLabel.text = string.Format("{0:F0}", (Profile.KeyboardGamma * 100));
                        break;
                    case ControllerType.Joystick:
                        if (init)
                            steeringGamma.value = Profile.JoystickGamma;
                        else
                            Profile.JoystickGamma = steeringGamma.value;

                        gammaLabel.text = string.Format("{0:F0}", (Profile.JoystickGamma * 100));
                        break;
                    default: break;
                }
                steeringGamma.interactable = true;
            }
            else
            {
                steeringGamma.interactable = false;
            }
        }

        public void OnDeadZoneChanged(bool init = false)
        {
            if (PlayerController.currentController != null)
            {
                if (PlayerController.currentController.type == ControllerType.Joystick)
                {
                    if (init)
                        selectedDeadzone.value = Profile.JoystickDeadzone;
                    else
                        Profile.JoystickDeadzone = selectedDeadzone.value;
                }

                // The deadzone is shown as value*200: 0.1 shows 20.
                deadzoneLabel.text = string.Format("{0:F0}", (Profile.JoystickDeadzone * 200));
                selectedDeadzone.interactable = true;
            }
            else
            {
                selectedDeadzone.interactable = false;
            }
        }

        /// <summary>
        /// Finds the current resolution's index, moves it by step and applies the result; step 0
        /// re-applies the current one.
        /// </summary>
        public void OnResolutionValueChanged(int step = 0)
        {
            // The loop checks indices 0 to Count - 2; if none matches, currentResolutionNumber
            // keeps the value left by LoadPlayerPrefs or the previous call.
            for (int i = 0; i < resolutions.Count - 1; i++) 
            {
                if (resolutions[i].Equals(currentResolution))
                {
                    currentResolutionNumber = i;
                }
            }
            currentResolutionNumber += step;
            currentResolution = resolutions[currentResolutionNumber];

            resolutionButtonLabel.text = string.Format("{0}x{1}", currentResolution.width, currentResolution.height);

            Profile.VisualQualitySettings.currentScreenWidth = currentResolution.width;
            Profile.VisualQualitySettings.currentScreenHeight = currentResolution.height;
            Profile.VisualQualitySettings.Apply();

            // The buttons are disabled at either end of the list, so a step of one from them stays
            // in range.
            resolutionPlusButton.interactable = currentResolutionNumber < resolutions.Count - 1;
            resolutionMinusButton.interactable = currentResolutionNumber > 0;
        }

        /// <summary>
        /// Step 0 only refreshes the labels and buttons; a nonzero step also applies the level and
        /// derives atmosphere, anti-aliasing, the headlight flags and draw distance from it.
        /// </summary>
        public void OnQualityValueChanged(int step = 0)
        {
            currentQualityLevel += step;
            if (step != 0)
            {
                QualitySettings.SetQualityLevel(currentQualityLevel, true);
                // Atmosphere is turned on for any level above 1.
                Profile.VisualQualitySettings.atmosphere = currentQualityLevel > 1;
                OnAtmosphereValueChanged();
            }
            qualityButtonLabel.text = QualitySettings.names[currentQualityLevel];
            // Reflects the active level's vSync count, which LoadPlayerPrefs sets just before its
            // refresh.
            vSyncToggle.isOn = QualitySettings.vSyncCount > 0 ? true : false;
            if (step != 0)
            {
                // Any nonzero antiAliasing on the new level becomes level 1.
                currentAntialiasLevel = QualitySettings.antiAliasing > 0 ? 1 : 0;
                OnAntiAliasValueChanged();
            }

            qualityPlusButton.interactable = currentQualityLevel < qualityLevels;
            qualityMinusButton.interactable = currentQualityLevel > 0;

            if (step != 0)
            {
                bool cachedShadows = VFactory.Instance.headLightShadows;
                // Shadows are on only for the top two levels: with 6 names, qualityLevels is 5, so
                // levels 4 and 5 enable them. Cars are updated only when the flag flips.
                VFactory.Instance.headLightShadows = currentQualityLevel >= (qualityLevels - 1);
                if (cachedShadows != VFactory.Instance.headLightShadows)
                {
                    foreach (KeyValuePair<string, JALVIVIK.Vehicle.CarLogic> car in GM.Instance.loadedCars)
                    {
                        car.Value.ChangeHeadlightShadow();
                    }
                }

                bool cachedOptim = VFactory.Instance.headLightOptim;
                // Optimization is on for every level except the highest.
                VFactory.Instance.headLightOptim = currentQualityLevel < qualityLevels;
                if (cachedOptim != VFactory.Instance.headLightOptim)
                {
                    foreach (KeyValuePair<string, JALVIVIK.Vehicle.CarLogic> car in GM.Instance.loadedCars)
                    {
                        car.Value.ChangeHeadlightOptim();
                    }
                }

                // The profile draw distance is set to -1, then CameraManager's drawDistance is
                // read back into the slider and label.
                Profile.VisualQualitySettings.drawDistance = -1.0f;
                farClippingPlaneSlider.value = CameraManager.Instance.drawDistance;
                drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();
                OnFarClippingValueChanged(CameraManager.Instance.drawDistance);
            }

            // Raised on every call, including step 0 refreshes.
            GM.Instance.Event(GameEventType.GAME,"QualityChanged");
        }

        public void OnAtmosphereValueChanged(int step = 0)
        {
            if (step != 0)
            {
                // Any nonzero step flips the flag, because atmosphere has only on and off.
                Profile.VisualQualitySettings.atmosphere = !Profile.VisualQualitySettings.atmosphere;
            }

            if (Profile.VisualQualitySettings.atmosphere)
            {
                atmosphereButtonLabel.text = "options.visuals.on".i18n();
            }
            else
            {
                atmosphereButtonLabel.text = "options.visuals.off".i18n();
            }

            CameraManager.Instance.UpdatePostProcessingStack();
        }

        public void OnAntiAliasValueChanged(int step = 0)
        {
            currentAntialiasLevel += step;
            switch (currentAntialiasLevel)
            {
                case 0:
                    antiAliasButtonLabel.text = "options.visuals.off".i18n();
                    break;
                case 1:
                    antiAliasButtonLabel.text = "options.visuals.on".i18n();
                    break;
            }
            // The levels are 0 and 1, and these button states keep currentAntialiasLevel within
            // them.
            antiAliasPlusButton.interactable = currentAntialiasLevel < 1;
            antiAliasMinusButton.interactable = currentAntialiasLevel > 0;

            Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
            CameraManager.Instance.UpdatePostProcessingStack();
        }

        public void OnFarClippingValueChanged(float value)
        {
            CameraManager.Instance.drawDistance = value;
            drawDistanceLabel.text = CameraManager.Instance.drawDistance.ToString();
        }

        public void OnCockpitFoVValueChanged(float value)
        {
            CameraManager.Instance.CockpitFoV = value;
            fovLabel.text = CameraManager.Instance.CockpitFoV.ToString();
        }

        public void OnFPSValueChanged(float value)
        {
            // Stored rounded to an int, while the label shows the raw slider value.
            Profile.Instance.targetFPS = Mathf.RoundToInt(value);
            fpsLabel.text = value.ToString();
            GM.Instance.ResetFPS();
        }

        public void OnVsyncValueChanged()
        {
            // Vsync and fullscreen store 1 or 0 and apply immediately.
            Profile.VisualQualitySettings.vSyncToggle = (vSyncToggle.isOn)? 1 : 0;
            Profile.VisualQualitySettings.Apply();
        }

        public void OnFullcreenValueChanged()
        {
            Profile.VisualQualitySettings.fullscreenToggle = (fullscreenToggle.isOn)? 1 : 0;
            Profile.VisualQualitySettings.Apply();
        }

        private void SavePlayerprefs()
        {
            Profile.VisualQualitySettings.currentQualityLevel = currentQualityLevel;
            Profile.VisualQualitySettings.currentAntialiasLevel = currentAntialiasLevel;
            Profile.VisualQualitySettings.vSyncToggle = (vSyncToggle.isOn) ? 1 : 0;
        }

        /// <summary>
        /// Index into resolutions; -1 means the current screen size was not found.
        /// </summary>
        int currentResolutionNumber = -1;

        private void LoadPlayerPrefs()
        {
            Resolution[] supportedResolutions = Screen.resolutions;
            resolutions = new List<Resolution>();
            currentResolutionNumber = -1;
            for (int i = 0; i < supportedResolutions.Length; i++) 
            {
                // Only resolutions that Profile accepts are listed, and the one matching the
                // current screen size is remembered by its index in the filtered list.
                if (Profile.IsResolutionSupported(supportedResolutions[i]))
                {
                    if (Screen.width == supportedResolutions[i].width && Screen.height == supportedResolutions[i].height)
                    {
                        currentResolutionNumber = resolutions.Count;
                    }
                    resolutions.Add(supportedResolutions[i]);
                }
            }
            // When the screen size is not in the list, the last listed resolution is selected.
            if(currentResolutionNumber > resolutions.Count - 1 || currentResolutionNumber == -1)
            {
                currentResolutionNumber = resolutions.Count - 1;
            }
            currentResolution = resolutions[currentResolutionNumber];
            // Even with step 0 this applies the selected resolution through
            // VisualQualitySettings.Apply.
            OnResolutionValueChanged();

            OnAtmosphereValueChanged();

            currentAntialiasLevel = (Profile.VisualQualitySettings.currentAntialiasLevel > 0) ? 1 : 0;
            OnAntiAliasValueChanged();

            vSyncToggle.isOn = Profile.VisualQualitySettings.vSyncToggle > 0 ? true : false;
            // vSyncCount is set before the quality refresh, which reads it back into the toggle.
            QualitySettings.vSyncCount = vSyncToggle.isOn? 1 : 0;

            // Must be set before OnQualityValueChanged, which uses it for the plus button's state.
            qualityLevels = QualitySettings.names.Length-1;
            currentQualityLevel = Profile.VisualQualitySettings.currentQualityLevel;
            OnQualityValueChanged();

            fullscreenToggle.isOn = Profile.VisualQualitySettings.fullscreenToggle > 0 ? true : false;

            OnFarClippingValueChanged(CameraManager.Instance.drawDistance);
            
            // Controllers are collected before one is made active; that call also fills every
            // control slider and the binding rows.
            PlayerController.CollectControllers();
            OnActiveControllerValueChanged(0);
            if (GM.Instance.Player != null)
                autoShifter.isOn = GM.Instance.Player.AutoShifter;
            steeringWheel.isOn = Profile.DirectSteering;
            hShiftMode.isOn = Profile.UseHShift;
        }

        public void CopyRewiredToClipboard()
        {
            string serialized = PlayerController.CreateSaveData();
            // The Rewired save data is copied to the clipboard as Base64 of its UTF-8 bytes.
            serialized = Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
            GUIUtility.systemCopyBuffer = serialized;
        }


    }
}
