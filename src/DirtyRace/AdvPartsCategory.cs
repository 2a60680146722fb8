/*
 * Holds the Text that shows a parts category's name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvPartsCategory : MonoBehaviour
    {
        public Text categoryName;
    }
}
