/*
 * Shows one Dialog at a time, with speaker, message and up to actions.Length answer buttons, and
 * turns button clicks or the menu button into UI events raised through GM. Set picks a filler by
 * type. The mission and plain dialog fillers store events and follow-ups by the 1-based button id
 * and may register OnMenuButtonDown for actionMenu. OnAction raises the stored follow-up and
 * event, then hides the box; hiding is what lets DialogManager show the next queued dialog. Init
 * sizes the arrays and must run first: Awake does it, and those two fillers check again.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class DialogBox : MonoBehaviour
    {
        public Text msgText;
        public Text speakerText;
        public Button[] actions;

        /// <summary>
        /// Event the menu button raises, or "close_dialog" to hide only; null means no handler was
        /// registered, which OnDisable relies on.
        /// </summary>
        private string actionMenu;

        private string speaker;
        private string msgId;

        /// <summary>
        /// Indexed by button id, where id N belongs to actions[N-1], as SetAction shows.
        /// </summary>
        private string[] actionEvents;
        private string[] actionDialogs;

        /// <summary>
        /// Seconds passed with every event this box raises; read from "&lt;dialogKey&gt;.delay" in
        /// SetDialog, otherwise 0.
        /// </summary>
        private float delay;

        private bool inited;

        public string Speaker
        {
            get
            {
                return this.speaker;
            }
            set
            {
                this.speaker = value;
                // Example: speaker "Mechanic" looks up "drivers.mechanic.name"; without that key
                // the raw speaker is shown.
                string nameKey = string.Format("drivers.{0}.name", this.speaker.ToLower(CultureInfo.InvariantCulture));
                if (I18n.Instance.ContainsKey(nameKey))
                {
                    this.speakerText.text = I18nExtension.i18n(nameKey);
                    return;
                }
                this.speakerText.text = this.speaker;
            }
        }

        public string MessageId
        {
            get
            {
                return this.msgId;
            }
            set
            {
                this.msgId = value;
                // The id itself is shown, untranslated.
                this.msgText.text = this.msgId;
            }
        }

        private string Message
        {
            get
            {
                return this.msgText.text;
            }
            set
            {
                this.msgText.text = value;
                // Cleared so MessageId no longer names the text now shown.
                this.msgId = "";
            }
        }

        private void Awake()
        {
            if (!this.inited)
            {
                this.Init();
            }
        }

        private void OnDisable()
        {
            // Unregisters only when a menu action was set, matching where SetDialog and SetMission
            // register.
            if (this.actionMenu != null)
            {
                GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
            }
        }

        private void Init()
        {
            // One extra slot so index actions.Length is valid for the highest 1-based id.
            this.actionEvents = new string[this.actions.Length + 1];
            this.actionDialogs = new string[this.actions.Length + 1];
            this.delay = 0f;
            this.inited = true;
        }

        public void SetAction(int id, string textId, string eventName)
        {
            // Ids outside 1..actions.Length are ignored; no follow-up dialog is set here.
            if (id <= 0 || id > this.actions.Length)
            {
                return;
            }
            this.actions[id - 1].GetComponentInChildren<Text>().text = I18nExtension.i18n(textId);
            this.actionEvents[id] = eventName;
        }

        public void OnAction(int id)
        {
            if (id > 0 && id <= this.actions.Length)
            {
                if (this.actionDialogs[id] != null && this.actionDialogs[id].Length > 0)
                {
                    // The follow-up, queued first, shows before the dialogs the event's handlers raise.
                    GM.Instance.Event(GameEventType.UI, "Dialog", this.Speaker + "," + this.actionDialogs[id], this.delay);
                }
                if (this.actionEvents[id] != null && this.actionEvents[id].Length > 0)
                {
                    // The button id goes out as the event data.
                    GM.Instance.Event(GameEventType.UI, this.actionEvents[id], id.ToString(), this.delay);
                }
            }
            // Hides even for an out-of-range id; this runs OnDisable and frees DialogManager to
            // show the next dialog.
            base.gameObject.SetActive(false);
        }

        public void Set(Dialog dialog)
        {
            this.actionMenu = null;
            // DialogType.Dialog takes the default branch; the box is shown only after filling.
            switch (dialog.type)
            {
                case Dialog.DialogType.DialogNoTranslate:
                    this.SetText(dialog.data);
                    break;
                case Dialog.DialogType.Job:
                    this.SetJob(dialog.data);
                    break;
                case Dialog.DialogType.Mission:
                    this.SetMission(dialog.data);
                    break;
                default:
                    this.SetDialog(dialog.data);
                    break;
            }
            base.gameObject.SetActive(true);
        }

        private void SetText(string[] data)
        {
            // Needs exactly two parts, otherwise speaker and message keep their previous values;
            // all buttons are hidden either way.
            if (data.Length == 2)
            {
                this.Speaker = data[0];
                this.Message = data[1];
            }
            for (int i = 0; i < this.actions.Length; i++)
            {
                this.actions[i].gameObject.SetActive(false);
            }
        }

        private void SetJob(string[] data)
        {
            if (data.Length == 2)
            {
                this.Speaker = data[0];
                // The message comes from key "<data[1]>.text".
                this.Message = I18nExtension.i18n(data[1] + ".text");
            }
            for (int i = 0; i < this.actions.Length; i++)
            {
                this.actions[i].gameObject.SetActive(false);
            }
        }

        private void SetMission(string[] data)
        {
            if (!this.inited)
            {
                this.Init();
            }
            // A mission's answers raise their events at once and bring no follow-up dialog.
            Array.Clear(this.actionDialogs, 0, this.actionDialogs.Length);
            this.delay = 0f;
            if (data.Length >= 2)
            {
                this.Speaker = data[0];
                this.Message = data[1];
            }
            for (int i = 0; i < this.actions.Length; i++)
            {
                this.actions[i].gameObject.SetActive(false);
            }
            // Parts after speaker and message form (label key, event) pairs; an odd last part is
            // ignored. Example: [speaker, msg, k1, e1, k2, e2] gives pairCount 2 and slot 1. k1
            // goes to actions[1] with event at id 2, then k2 goes to actions[0] at id 1. More
            // pairs than buttons would index below zero.
            int pairCount = (data.Length - 2) / 2;
            int slot = pairCount - 1;
            for (int j = 0; j < pairCount; j++)
            {
                int keyIndex = 2 + j * 2;
                if (data.Length > keyIndex)
                {
                    this.actions[slot].GetComponentInChildren<Text>(true).text = I18nExtension.i18n(data[keyIndex]);
                    // Event stored at slot + 1 to match the 1-based id that button reports.
                    this.actionEvents[slot + 1] = data[keyIndex + 1];
                    this.actions[slot].gameObject.SetActive(true);
                    slot--;
                }
            }
            if (pairCount > 0)
            {
                // Index 2 * pairCount + 1 is the last pair's event, i.e. the one on button id 1,
                // so the menu button does what the first button does.
                this.actionMenu = data[2 + (pairCount - 1) * 2 + 1];
            }
            else
            {
                // Without answers, the menu button only hides the box.
                this.actionMenu = "close_dialog";
            }
            GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
        }

        private void SetDialog(string[] data)
        {
            if (data.Length <= 1)
            {
                // DialogManager routes here only when hasAnswer holds, which already needs two
                // parts.
                return;
            }
            if (!this.inited)
            {
                this.Init();
            }
            // Always under "dialog.", e.g. ["Mechanic","intro"] gives "dialog.intro".
            string dialogKey = "dialog." + data[1];
            this.Speaker = data[0];
            if (data.Length > 2)
            {
                // A third part goes to i18n as an extra argument for the message text.
                this.Message = I18nExtension.i18n(dialogKey + ".text", data[2]);
            }
            else
            {
                this.Message = I18nExtension.i18n(dialogKey + ".text");
            }
            this.delay = 0f;
            string delayKey = dialogKey + ".delay";
            if (I18n.Instance.ContainsKey(delayKey))
            {
                try
                {
                    // Invariant culture, so "1.5" reads as 1.5 seconds; a failed parse leaves 0.
                    this.delay = float.Parse(I18nExtension.i18n(delayKey), CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }
            for (int i = 0; i < this.actions.Length; i++)
            {
                this.actions[i].gameObject.SetActive(false);
            }
            int slot = 0;
            // Keys are read from the highest number down while buttons fill from actions[0] up.
            // Example with three buttons and only action_text1 and action_text2: action_text2
            // lands on actions[0] (id 1) with event 2 at index 1, and action_text1 on actions[1]
            // (id 2) with event 1 at index 2.
            for (int j = this.actions.Length - 1; j >= 0; j--)
            {
                string actionKey = dialogKey + ".action_text" + (j + 1).ToString();
                if (I18n.Instance.ContainsKey(actionKey))
                {
                    this.actions[slot].GetComponentInChildren<Text>(true).text = I18nExtension.i18n(actionKey);
                    this.actions[slot].gameObject.SetActive(true);
                    slot++;
                }
                actionKey = dialogKey + ".action_event" + (j + 1).ToString();
                if (I18n.Instance.ContainsKey(actionKey))
                {
                    // Events are written at slot after it may have been bumped, so event and button
                    // index line up with the 1-based id OnAction uses.
                    this.actionEvents[slot] = I18nExtension.i18n(actionKey);
                }
                else
                {
                    this.actionEvents[slot] = "";
                }
                actionKey = dialogKey + ".action_dialog" + (j + 1).ToString();
                if (I18n.Instance.ContainsKey(actionKey))
                {
                    this.actionDialogs[slot] = I18nExtension.i18n(actionKey);
                }
                else
                {
                    this.actionDialogs[slot] = "";
                }
            }
            string menuKey = dialogKey + ".action_menu";
            // Without this key actionMenu stays null from Set, so no handler is registered and the
            // menu button does nothing here.
            if (I18n.Instance.ContainsKey(menuKey))
            {
                this.actionMenu = I18nExtension.i18n(menuKey);
                GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
            }
        }

        private void OnMenuButtonDown()
        {
            // "close_dialog" hides without raising anything.
            if (this.actionMenu == "close_dialog")
            {
                base.gameObject.SetActive(false);
                return;
            }
            if (this.actions != null)
            {
                // Raises the menu action with data "menuButton", then hides the box.
                GM.Instance.Event(GameEventType.UI, this.actionMenu, "menuButton", this.delay);
                base.gameObject.SetActive(false);
            }
        }
    }
}
