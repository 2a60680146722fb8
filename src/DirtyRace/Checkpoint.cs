using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A gate of a race: a car's collider entering it raises the race event "Checkpoint" with
    /// "carName,Event".
    /// </summary>
    public class Checkpoint : MonoBehaviour
    {
        public string Event = "";

        void OnTriggerEnter(Collider other)
        {
            CarLogic car = other.GetComponentInParent<CarLogic>();
            if (car != null)
            {
                GM.Instance.Event(GameEventType.RACE, "Checkpoint", car.Name + "," + Event);
            }
        }
    }
}
