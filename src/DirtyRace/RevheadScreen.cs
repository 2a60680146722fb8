using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Screen object that removes itself when closed; nothing else in the component outlives the
    /// close.
    /// </summary>
    public class RevheadScreen : MonoBehaviour
    {
        /**
         * @brief Destroy the revheads screen gameobject.
         */
        public void Close()
        {
            Destroy(this.gameObject);
        }
    }
}
