/*
 * Queues dialog requests that arrive as UI events and, whenever both the dialog box and the speech
 * bubble are hidden, shows the next one. A request with answers goes to the box, any other to the
 * bubble. Update polls for that state, so hiding the box or bubble is what releases the next
 * dialog. "DialogClear" hides the bubble and empties the queue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class DialogManager : MonoBehaviour
    {
        public DialogBox dialogBox;
        public SpeechBubble speechBubble;

        private Queue<Dialog> events;
        /// <summary>
        /// Dialog on screen, or null once both displays are hidden; used to drop an immediate
        /// repeat of it.
        /// </summary>
        private Dialog activeDialog;

        private void Awake()
        {
            this.events = new Queue<Dialog>();
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
        }

        private void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void Update()
        {
            // Both displays must exist and be inactive; this also resets activeDialog each such
            // frame.
            if (this.dialogBox != null && this.dialogBox.gameObject != null && !this.dialogBox.gameObject.activeSelf && this.speechBubble != null && this.speechBubble.gameObject != null && !this.speechBubble.gameObject.activeSelf)
            {
                this.activeDialog = null;
                if (this.events != null && this.events.Count > 0)
                {
                    this.activeDialog = this.events.Dequeue();
                    //检测是否有dialog对话框信息传出，如果有显示对话框：没有显示speakb的气泡对话
                    if (this.activeDialog.hasAnswer)
                    {
                        this.dialogBox.Set(this.activeDialog);
                        return;
                    }
                    // Tells the bubble whether more dialogs are waiting.
                    this.speechBubble.Set(this.activeDialog, this.events.Count > 0);
                }
            }
        }
        /// <summary>
        /// 事件监听器，对UI操作事务
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="data"></param>
        public void ProcessUIEvent(string eventName, string data)
        {
            if (this.events == null)
            {
                return;
            }
            if ((eventName == "Dialog" || eventName == "DialogNoTranslate" || eventName == "Job" || eventName == "Mission"))
            {
                Dialog dialog = new Dialog(eventName, data);
                // With an empty queue a new request is compared with the one on screen, otherwise
                // with the last one queued. So the same request sent twice in a row is queued
                // once, but it can be queued again after the shown one has closed.
                if ((this.events.Count == 0 && this.activeDialog != null && dialog.IsEqual(this.activeDialog)) || (this.events.Count > 0 && dialog.IsEqual(this.events.ElementAt(this.events.Count - 1))))
                {
                    return;
                }
                this.events.Enqueue(dialog);
                return;
            }
            else if (eventName == "DialogClear")
            {
                if (this.speechBubble != null && this.speechBubble.gameObject.activeSelf)
                {
                    this.speechBubble.Hide();
                    this.activeDialog = null;
                }
                // An open dialog box stays open; only the bubble is hidden and the pending
                // requests dropped.
                this.events.Clear();
            }
        }
    }
}
