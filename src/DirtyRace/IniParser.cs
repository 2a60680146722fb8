/*
 * Reads an INI-style text asset into a string dictionary, prefixing each key with a caller-chosen
 * name. It looks in Resources first unless forceDLC is set, then asks DLCManager, and returns
 * false only when neither yields the asset. Lines are trimmed, blank and ; lines are skipped,
 * [name] lines set the group for the keys below, and only key="value" lines are stored, later ones
 * overwriting earlier keys.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public static class IniParser {
        public static bool Parse(ref Dictionary<string, string> dict, string filename, string prefix, bool forceDLC = false)
        {
            TextAsset textAsset = null;

            if (!forceDLC) {
                textAsset = Resources.Load<TextAsset>(filename);
            }

            if (textAsset == null) {
                textAsset = DLCManager.Instance.LoadTextAsset(filename);

                if (textAsset == null) {
                    return false;
                }
            }

            StringReader reader = new StringReader(textAsset.text);

            string line;
            int lineno = -1;
            string groupName = null;

            while ((line = reader.ReadLine()) != null) {
                lineno++;
                line = line.Trim();

                if (line.Length == 0 || line.StartsWith(";")) {
                    // comment or empty line
                    continue;
                }

                // group [group_name]
                if (line.Length > 2 && line.StartsWith("[") && line.EndsWith("]")) {
                    // The group holds until the next header; keys before any header get a two-part
                    // name.
                    groupName = line.Substring(1, line.Length - 2);
                    continue;
                }

                // key=value pair
                string[] keyValue = line.Split(new char[] { '=' }, 2);

                // The value must be quoted and longer than two characters, so "" is skipped; the
                // key is not trimmed, so spaces before = stay in it. In group car, name="Ute" with
                // prefix vcomp gives vcomp.car.name = Ute.
                if (keyValue.Length == 2 && keyValue[1].Length > 2 && keyValue[1].StartsWith("\"") && keyValue[1].EndsWith("\"")) {
                    string key;

                    if (groupName != null) {
                        key = string.Format("{0}.{1}.{2}", prefix, groupName, keyValue[0]);
                    } else {
                        key = string.Format("{0}.{1}", prefix, keyValue[0]);
                    }

                    string val = keyValue[1].Substring(1, keyValue[1].Length - 2);
                    val = val.Replace("\\n", "\n"); // replace newline char with line break

                    // Replace tabular text
                    dict[key] = val.Replace("\\t", "    ");
                }
            }

            return true;
        }
    }
}
