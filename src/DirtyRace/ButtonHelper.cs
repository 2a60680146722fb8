using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A button that raises a game event (UI unless set) with its data, e.g. a lobby page button
    /// raises "RacelobbyPage" with its page number.
    /// </summary>
    public class ButtonHelper : MonoBehaviour
    {
        public GameEventType eventType = GameEventType.UI;
        public string eventName = "RacelobbyPage";
        public string data = "";

        public void OnClick()
        {
            GM.Instance.Event(eventType, eventName, data);
        }
    }
}
