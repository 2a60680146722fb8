using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The player's input over Rewired's player 0: the controllers, the joystick dead zone and
    /// the key bindings saved with the profile as "action=key;action=key".
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public delegate void MenuButtonHandler();

        public enum State
        {
            WALK,
            DRIVE
        }

        public static string KeymapSettings = "";

        public State state = State.WALK;

        /// <summary>
        /// The player walks, or sits in the car and drives it.
        /// </summary>
        public void SetState(State newState)
        {
            state = newState;
            if (GM.Instance.Player.car != null)
            {
                GM.Instance.Player.AI = newState == State.DRIVE ? Vehicle.AIMode.Player : Vehicle.AIMode.Parking;
            }
        }

        private static readonly Dictionary<string, string> keymap = new Dictionary<string, string>();

        public static Player playerInput
        {
            get { return ReInput.players.GetPlayer(0); }
        }

        /// <summary>
        /// Puts the bindings of KeymapSettings in place of the current ones.
        /// </summary>
        public static void ApplySaveData()
        {
            keymap.Clear();
            foreach (string binding in KeymapSettings.Split(';'))
            {
                string[] pair = binding.Split('=');
                if (pair.Length == 2 && pair[0].Length > 0)
                {
                    keymap[pair[0]] = pair[1];
                }
            }
        }

        public static string CreateSaveData()
        {
            var bindings = new List<string>();
            foreach (KeyValuePair<string, string> binding in keymap)
            {
                bindings.Add(binding.Key + "=" + binding.Value);
            }
            KeymapSettings = string.Join(";", bindings);
            return KeymapSettings;
        }

        /// <summary>
        /// Gives every axis of the player's joysticks the profile's dead zone.
        /// </summary>
        public static void SetJoystickDeadzone()
        {
            if (playerInput == null)
            {
                return;
            }
            foreach (Joystick joystick in playerInput.controllers.Joysticks)
            {
                for (int i = 0; i < joystick.calibrationMap.axisCount; i++)
                {
                    joystick.calibrationMap.GetAxis(i).deadZone = Profile.JoystickDeadzone;
                }
            }
        }

        public static int GetControllersCount()
        {
            return ReInput.controllers.joystickCount;
        }

        public static string GetControllersName()
        {
            var names = new List<string>();
            foreach (Joystick joystick in ReInput.controllers.Joysticks)
            {
                names.Add(joystick.name);
            }
            return string.Join(",", names);
        }
    }
}
