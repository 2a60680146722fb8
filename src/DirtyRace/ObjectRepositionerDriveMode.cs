using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Resets position and rotation of this game object to default when the game mode changes or when a shop board reset names this object.
    /// </summary>
    public class ObjectRepositionerDriveMode : MonoBehaviour
    {
        private Vector3 originalPosition;
        private Quaternion originalRotation;

        void Awake()
        {
            this.originalPosition = this.transform.position;
            this.originalRotation = this.transform.localRotation;
        }

        private void OnEnable()
        {
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
        }

        /// <summary>
        /// Any mode change resets the object; a shop board reset applies only when the data matches
        /// this object's name.
        /// </summary>
        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "GameModeChanged" || (eventName == "ResetShopBoard" && data == gameObject.name))
            {
                transform.position = originalPosition;
                transform.localRotation = originalRotation;
            }
        }
    }
}
