/*
 * Checks the options screen through its widgets. Opening it counts one menu in GM's MenuRefCount,
 * and it shows the current graphics and control settings. Slider and button changes go into the
 * profile and survive a save and reload. Actions are bound by polling for the next key or joystick
 * button, and bindings and wheel settings reset after a popup confirmation. G and C are the path
 * prefixes of the graphics and controls sections. The joystick case adds a virtual wheel through
 * ReInput and reaches it with the controller Next button.
 */
using System;
using System.Text;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    public class OptionsTests : Game
    {
        private const string G = "Options/Scroll/Content/Graphics/";
        private const string C = "Options/Scroll/Content/Controls/";

        private static void Open()
        {
            DialogTests.Level();
            UI("Show", "Options");
        }

        /// <summary>
        /// Assigning Slider.value raises the slider's onValueChanged listeners, so the screen
        /// applies the value just as it would for a drag.
        /// </summary>
        private static void Set(string path, float value)
        {
            EngineHost.FindByPath(path).GetComponent<Slider>().value = value;
        }

        [Fact]
        public void ScreenShowsTheSettingsAndKeepsChangesWithTheProfile()
        {
            // Setting the profile's FPS gives the FPS slider a known starting value before it is
            // moved to 90.
            Profile.Instance.targetFPS = 60;
            Open();
            Assert.Equal(1, GM.Instance.MenuRefCount);
            Assert.Equal("1920x1080", TextAt(G + "Resolution/Label"));
            Assert.Equal("Keyboard", TextAt(C + "Controller/Name"));
            Assert.Equal("W", TextAt(C + "Bindings/Throttle/Text_Key"));

            Set(G + "FPS", 90);
            Set(G + "CockpitFoV", 75);
            // Minus lowers the quality by one level. Afterwards the label shows QualitySettings'
            // name for level 4 and the draw-distance label reads 1600.
            EngineHost.Click(EngineHost.FindByPath(G + "Quality/Minus"));
            EngineHost.Click(EngineHost.FindByPath(C + "AutoShifter"));
            // The FPS setting reaches Application.targetFrameRate at once, not when the screen
            // closes.
            Assert.Equal(90, Application.targetFrameRate);
            Assert.Equal(QualitySettings.names[4], TextAt(G + "Quality/Label"));
            Assert.Equal("1600", TextAt(G + "DrawDistance/Label"));

            // Hiding releases the menu count. Save followed by LoadProfile(1) makes the checks
            // below read values that went through a save and a load.
            UI("Hide", "Options");
            Assert.Equal(0, GM.Instance.MenuRefCount);
            Profile.Instance.Save();
            Profile.Instance.LoadProfile(1);
            Assert.Equal(90, Profile.Instance.targetFPS);
            Assert.Equal(75f, Profile.Instance.cockpitCameraFoV);
            Assert.Equal(4, Profile.VisualQualitySettings.currentQualityLevel);
            Assert.True(GM.Instance.Player.AutoShifter);
        }

        [Fact]
        public void KeysAreBoundByPollingTakenFromOtherActionsAndResetToDefaults()
        {
            Open();
            Button throttle = EngineHost.FindByPath(C + "Bindings/Throttle").GetComponent<Button>();
            // The click puts the row into polling, shown by its prompt. The pressed key is picked
            // up within the next two steps.
            EngineHost.Click(throttle.gameObject);
            Assert.Equal("Press a key for Throttle", TextAt(C + "Bindings/Throttle/Text_Key"));
            Input.PressKey(KeyCode.S);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal("S", TextAt(C + "Bindings/Throttle/Text_Key"));
            // S was Brake's key, so binding it to Throttle takes it from Brake, which is left
            // unassigned.
            Assert.Equal("unassigned", TextAt(C + "Bindings/Brake/Text_Key"));

            // Escape opens the menus: it cannot be bound, and the row is left unassigned.
            EngineHost.Click(EngineHost.FindByPath(C + "Bindings/Horn"));
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal("unassigned", TextAt(C + "Bindings/Horn/Text_Key"));

            // The clipboard export is Base64 of UTF-8 text with an Action=Key entry per bound
            // action; the unassigned Horn has no entry.
            EngineHost.FindByPath("Options").GetComponent<Options>().CopyRewiredToClipboard();
            string copied = Encoding.UTF8.GetString(Convert.FromBase64String(GUIUtility.systemCopyBuffer));
            Assert.Contains("Throttle=S", copied);
            Assert.DoesNotContain("Horn=", copied);

            // Reset asks first and Answer2 confirms. Both changed rows then show their defaults
            // again.
            UI("controls_reset");
            Assert.Equal("Set all controls back to their defaults?", TextAt("Popup/Text"));
            EngineHost.Click(EngineHost.FindByPath("Popup/Answer2"));
            EngineHost.Step(0.1f);
            Assert.Equal("W", TextAt(C + "Bindings/Throttle/Text_Key"));
            Assert.Equal("H", TextAt(C + "Bindings/Horn/Text_Key"));
        }

        [Fact]
        public void JoystickShowsItsOwnWidgetsValuesAndBindings()
        {
            // The wheel is added before opening so the controller list includes it. The keyboard
            // is still selected at first, with the Deadzone row hidden.
            Joystick wheel = ReInput.controllers.AddJoystick("Wheel");
            Open();
            GameObject deadzone = EngineHost.FindByPath(C + "Deadzone");
            Assert.False(deadzone.activeSelf);

            EngineHost.Click(EngineHost.FindByPath(C + "Controller/Next"));
            EngineHost.Step(0.1f);
            Assert.Equal("Wheel", TextAt(C + "Controller/Name"));
            Assert.True(deadzone.activeSelf);
            Assert.Equal("unassigned", TextAt(C + "Bindings/Throttle/Text_Key"));
            Assert.Equal("360", TextAt(C + "WheelRotation/Label"));
            // A deadzone of 0.25 set on the slider reads 50 on the label and is stored as 0.25 in
            // the profile.
            Set(C + "Deadzone/Slider", 0.25f);
            Assert.Equal("50", TextAt(C + "Deadzone/Label"));
            Assert.Equal(0.25f, Profile.JoystickDeadzone);

            // A key on the keyboard does not answer a poll for the wheel.
            EngineHost.Click(EngineHost.FindByPath(C + "Bindings/Throttle"));
            // W is pressed first and ignored. The wheel's button index 2 then binds, labelled
            // Button 3.
            Input.PressKey(KeyCode.W);
            EngineHost.Step(0.1f);
            wheel.PressButton(2);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal("Button 3", TextAt(C + "Bindings/Throttle/Text_Key"));
            Set(C + "WheelRotation/Slider", 90);
            Set(C + "InputSensitivity/Slider", 2f);

            // quitting saves them: after a restart the wheel plugged in again has them
            UI("Show", "MainMenu");
            UI("Popup", "common.quit");
            EngineHost.Click(EngineHost.FindByPath("Popup/Answer2"));
            Restart(save: false);
            ReInput.controllers.AddJoystick("Wheel");
            UI("Show", "Options");
            EngineHost.Click(EngineHost.FindByPath(C + "Controller/Next"));
            EngineHost.Step(0.1f);
            // After the restart, the re-added wheel shows the deadzone, rotation, sensitivity and
            // Throttle binding that quitting stored, as labels.
            Assert.Equal(("50", "900", "50", "Button 3"), (TextAt(C + "Deadzone/Label"), TextAt(C + "WheelRotation/Label"),
                TextAt(C + "InputSensitivity/Label"), TextAt(C + "Bindings/Throttle/Text_Key")));

            // Resetting the wheel restores its deadzone and rotation only. Next wraps back to the
            // keyboard, whose Throttle binding is still W.
            UI("controls_reset_steeringwheel");
            EngineHost.Click(EngineHost.FindByPath("Popup/Answer2"));
            Assert.Equal(0.02f, Profile.JoystickDeadzone);
            Assert.Equal("540", TextAt(C + "WheelRotation/Label"));
            EngineHost.Click(EngineHost.FindByPath(C + "Controller/Next"));
            EngineHost.Step(0.1f);
            Assert.Equal("Keyboard", TextAt(C + "Controller/Name"));
            Assert.Equal("W", TextAt(C + "Bindings/Throttle/Text_Key"));
        }
    }
}
