using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A button that raises a UI event with its data, e.g. a lobby page button raises
    /// "RacelobbyPage" with its page number.
    /// </summary>
    public class ButtonHelper : MonoBehaviour
    {
        public string eventName = "RacelobbyPage";
        public string data = "";

        public void OnClick()
        {
            GM.Instance.Event(GameEventType.UI, eventName, data);
        }
    }
}
