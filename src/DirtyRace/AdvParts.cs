/*
 * A newspaper parts entry: SelectItem passes its id to the NewspaperUI found among its parents in
 * Awake, and does nothing when none was found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class AdvParts : MonoBehaviour
    {
        public string id;

        NewspaperUI newUI;

        public Text description;
        public Text price;
        public Image separator;

        private void Awake()
        {
            newUI = GetComponentInParent<NewspaperUI>();
        }

        public void SelectItem()
        {
            if (newUI != null)
            {
                newUI.SelectItem(id);
            }
        }
    }
}
