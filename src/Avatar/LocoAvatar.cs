using UnityEngine;

namespace JALVIVIK.Avatar
{
    /// <summary>
    /// The walking character; it follows the player's input only while isProcessInput is set.
    /// </summary>
    public class LocoAvatar : MonoBehaviour
    {
        public bool isProcessInput = true;
    }
}
