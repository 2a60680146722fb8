using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Raises its game event when the player's car drives onto the spot.
    /// </summary>
    public class TriggerOnSpot : MonoBehaviour
    {
        public GameEventType eventType = GameEventType.GAME;
        public string eventName = "";
        public string data = "";

        void OnTriggerEnter(Collider other)
        {
            Vehicle.CarLogic car = other.GetComponentInParent<Vehicle.CarLogic>();
            if (car != null && GM.Instance.Player.car == car)
            {
                GM.Instance.Event(eventType, eventName, data);
            }
        }
    }
}
