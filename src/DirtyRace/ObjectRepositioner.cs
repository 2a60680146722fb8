/*
 * Records its game object's pose in Awake and puts it back whenever a Restart or Ready race event
 * arrives through GM.OnRaceEvent, which it listens to only while enabled.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Resets position and rotation of this game object to default upon GM's Restart and Ready events.
    /// </summary>
    public class ObjectRepositioner : MonoBehaviour
    {
        private Vector3 originalPosition;
        private Quaternion originalRotation;

        void Awake()
        {
            // Position is taken in world space and rotation in local space, and ProcessRaceEvent
            // writes back the same pair.
            this.originalPosition = this.transform.position;
            this.originalRotation = this.transform.localRotation;
        }

        private void OnEnable()
        {
            GM.OnRaceEvent += ProcessRaceEvent;
        }

        private void OnDisable()
        {
            GM.OnRaceEvent -= ProcessRaceEvent;
        }

        private void ProcessRaceEvent(string eventName, string data)
        {
            if (eventName == "Restart" || eventName == "Ready")
            {
                transform.position = originalPosition;
                transform.localRotation = originalRotation;
            }
        }
    }
}
