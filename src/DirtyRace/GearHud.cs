/*
 * Shows the active car's gear on a UI Text, a 3D TextMesh or both, rewriting them only when the
 * gear changes and blanking them while the car has no gearbox.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class GearHud : MonoBehaviour
    {
        public Text gear;
        public TextMesh gear3d;
        int lastGear = -1;

        /// <summary>
        /// Indexed by gear + 1: -1 gives a blank, 0 gives R, 1 gives N, 2 gives 1, and so on up to
        /// 10 giving 9.
        /// </summary>
        static readonly string[] digits = { "", "R", "N", "1", "2", "3", "4", "5", "6", "7", "8", "9" };


        void OnEnable()
        {
            // Blanks both displays and sets lastGear to -1 each time the component is enabled.
            UpdateGearIndicator(-1);
        }


        void Update()
        {
            if (gear == null && gear3d == null) return;

            CarLogic car = RaceManager.Instance.ActiveCar;
            if (car == null) return;

            int newGear = car.Gear;

            // With no gearbox, -1 is shown as a blank, and lastGear then stays -1 so the branch
            // below stops repeating.
            if (car.gearBox != null)
            {
                if (lastGear != newGear)
                {
                    UpdateGearIndicator(newGear);
                }
            }
            else
            {
                // avoid continuous refreshing
                if (lastGear != -1)
                {
                    UpdateGearIndicator(-1);
                }
            }
        }


        void UpdateGearIndicator(int newGear)
        {
            if (gear != null)
            {
                gear.text = digits[newGear + 1];
            }

            if (gear3d != null)
            {
                gear3d.text = digits[newGear + 1];
            }

            lastGear = newGear;
        }
    }
}
