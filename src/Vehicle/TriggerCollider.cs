using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Marks a trigger collider of a part, switched with the car's driving state.
    /// </summary>
    public class TriggerCollider : MonoBehaviour
    {
    }
}
