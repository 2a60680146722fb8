using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Shows each message (UI event "Message" with its key) for a while in the message box that
    /// GM.SetMessageBox named last (UI event "MessageBox"): the child of that name, "MessageBox"
    /// in a game mode that names none (a mode change goes back to it before the new mode starts).
    /// </summary>
    public class MessageManager : MonoBehaviour
    {
        public float duration = 4f;

        private string messageBox = "MessageBox";
        private GameObject shown;
        private float hideTime;

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvent;
        }

        private void Update()
        {
            if (shown != null && Time.time >= hideTime)
            {
                shown.SetActive(false);
                shown = null;
            }
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "ChangeGameMode")
            {
                messageBox = "MessageBox";
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "MessageBox")
            {
                messageBox = data;
            }
            else if (eventName == "Message")
            {
                Transform box = transform.Find(messageBox);
                if (box == null)
                {
                    Debug.LogError("No message box " + messageBox);
                    return;
                }
                if (shown != null)
                {
                    shown.SetActive(false);
                }
                shown = box.gameObject;
                shown.GetComponent<Text>().text = data.i18n();
                shown.SetActive(true);
                hideTime = Time.time + duration;
            }
        }
    }
}
