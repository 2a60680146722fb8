using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The steering wheel mounted on the steering. SteeringWheelCenter is the rim that turns with
    /// the steering, holding the hands' grips.
    /// </summary>
    public class SteeringWheel : VComp
    {
        public Transform SteeringWheelCenter;
    }
}
