using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A roadside tow job: the customer waits by the car at the level's place of that name.
    /// The player's car driving into the activator starts the tow mission.
    /// </summary>
    public class TowPlace : MonoBehaviour
    {
        public GameObject activatorCollider;
        public Transform carposition;
        public Text customerText;
        [HideInInspector] public Driver customer;

        public void Init(string poi, Driver owner, string carName)
        {
            customer = owner;
            customerText.text = owner.Name;
            GameObject place = GameObject.Find(poi);
            if (place != null)
            {
                transform.SetPositionAndRotation(place.transform.position, place.transform.rotation);
            }
        }

        /// <summary>
        /// A collider that is switched off reports nothing, as the engine would.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            CarLogic car = other.GetComponentInParent<CarLogic>();
            if (activatorCollider.activeSelf && car != null && car == GM.Instance.Player.car)
            {
                TowPlaceManager.Instance.StartMission();
            }
        }

        public void Destroy()
        {
            Object.Destroy(gameObject);
        }
    }
}
