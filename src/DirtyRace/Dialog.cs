/*
 * Parses a dialog request from a type name and a comma-separated payload, then answers from the
 * I18n key table whether it has answers, a follow-up dialog or a menu action. The key checks
 * combine typeKey with data[1], e.g. type Dialog with data[1] "intro" looks under "dialog.intro.";
 * DialogBox reads data[0] as the speaker. DialogManager uses hasAnswer to pick the box over the
 * bubble, and IsEqual to drop repeats.
 */
using System;
using System.Globalization;
using System.Linq;

namespace JALVIVIK.DirtyRace
{
    public class Dialog
    {
        public enum DialogType
        {
            Dialog,
            DialogNoTranslate,
            Job,
            Mission
        }

        public DialogType type;
        public string[] data;

        public Dialog(string t, string d)
        {
            try
            {
                // If the conversion throws, the exception is swallowed and type keeps its default,
                // Dialog.
                this.type = t.ToEnum<DialogType>();
            }
            catch
            {
            }
            // A null d reads as an empty one.
            if (d != null)
            {
                // Splits on every comma, so "Mechanic,intro" gives two parts; each part is
                // unescaped after the split.
                this.data = d.Split(',');
            }
            else
            {
                this.data = new string[] { "" };
            }
            for (int i = 0; i < this.data.Length; i++)
            {
                this.data[i] = this.data[i].unescape();
            }
        }

        public string typeKey
        {
            get
            {
                return this.type.ToString().ToLower(CultureInfo.InvariantCulture);
            }
        }

        public bool hasAnswer
        {
            get
            {
                // Mission needs more than two parts, i.e. at least one answer after speaker and
                // message; other types need a key "<type>.<id>.action_text1".
                return this.type != DialogType.DialogNoTranslate && this.data.Length >= 2 && (this.type == DialogType.Mission ? this.data.Length > 2 : I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_text1", this.typeKey, this.data[1])));
            }
        }

        public bool hasDialog
        {
            get
            {
                return this.type != DialogType.DialogNoTranslate && this.data.Length >= 2 && I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_dialog1", this.typeKey, this.data[1]));
            }
        }

        public bool hasMenuAction
        {
            get
            {
                return this.type != DialogType.DialogNoTranslate && this.data.Length >= 2 && I18n.Instance.ContainsKey(string.Format("{0}.{1}.action_menu", this.typeKey, this.data[1]));
            }
        }

        public bool IsEqual(Dialog otherDialog)
        {
            // Compares type and every part in order; the argument must not be null.
            return this.type == otherDialog.type && Enumerable.SequenceEqual<string>(this.data, otherDialog.data);
        }
    }
}
