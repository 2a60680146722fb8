/*
 * Looks up localized text and other keyed data, plus a few string helpers. I18n is a singleton
 * that builds one flat dictionary from INI resources through IniParser, with keys shaped
 * prefix.group.key or prefix.key. Load reads common data files, then the current language's files,
 * then files supplied by DLCManager, and a later file overwrites an earlier key. Lookups fall back
 * to the id itself, so a missing entry shows as its key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
    public static class I18nExtension {
        public static string i18n(this string str)
        {
            return I18n.Instance.Get(str);
        }

        /// <summary>
        /// The looked-up text is a format string; an entry "Cost {0}" with 5 gives "Cost 5".
        /// </summary>
        public static string i18n<T>(this string str, T value)
        {
            return string.Format(I18n.Instance.Get(str), value);
        }

        /// <summary>
        /// Case-insensitive parse; an unknown name makes Enum.Parse throw.
        /// </summary>
        public static T ToEnum<T>(this string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Commas become %2c and unescape reverses it; a literal %2c already in the text would also
        /// turn into a comma.
        /// </summary>
        public static string escape(this string str)
        {
            return str.Replace(",", "%2c");
        }

        public static string unescape(this string str)
        {
            return str.Replace("%2c", ",");
        }
    }

    public class I18n {
        /// <summary>
        /// Built with English, which triggers the first Load.
        /// </summary>
        private static readonly I18n instance = new I18n(Language.ENG);

        public static I18n Instance {
            get {
                return instance;
            }
        }

        private Dictionary<string, string> dict;

        /// <summary>
        /// Per-language resource names under Localization/&lt;language&gt;; AddResource and
        /// RemoveResource edit this list.
        /// </summary>
        private List<string> resources = new List<string> {
            "common",
            "garage",
            "message",
            "dialog",
            "job",
            "drivers",
            "vcomp",
            "race",
            "options",
            "notepad",
            "events",
            "mission"
        };

        /// <summary>
        /// Language-independent resources read from Localization/Common with a data_ prefix.
        /// </summary>
        private List<string> common_resources = new List<string> {
            "common",
            "dialog",
            "job",
            "sfx",
            "music",
            "drivers",
            "events",
            "products",
            "car",
            "mission",
            "race",
            "streetrace"
        };

        /// <summary>
        /// NONE differs from ENG, so the constructor's SetLang always loads.
        /// </summary>
        private Language currentLang = Language.NONE;

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        public string[] allKeys {
            get {
                List<string> k = new List<string>();

                foreach (KeyValuePair<string, string> kv in dict) {
                    k.Add(kv.Key);
                }

                return k.ToArray();
            }
        }

        private I18n(Language lang = Language.ENG)
        {
            dict = new Dictionary<string, string>();
            SetLang(lang);
        }

        public void SetLang(Language lang)
        {
            // Setting the current language again does not reload.
            if (currentLang != lang) {
                currentLang = lang;
                Load();
            }
        }

        private void Load()
        {
            dict.Clear();
            string langStr = currentLang.ToString();

            foreach (string res in common_resources) {
                string file = string.Format("Localization/Common/data_{0}", res);
                IniParser.Parse(ref dict, file, res, false);
            }

            foreach (string res in resources) {
                string file = string.Format("Localization/{0}/{1}", langStr, res);
                IniParser.Parse(ref dict, file, res, false);
            }

            foreach (string res in DLCManager.Instance.GetCommonResources()) {
                string file = string.Format("Localization/Common/data_{0}", res);
                IniParser.Parse(ref dict, file, res, true);
            }

            foreach (string res in DLCManager.Instance.GetLocalizations()) {
                string file;

                // DLC names starting with data_ are common files, and the prefix is stripped for
                // the key, e.g. data_cars loads Localization/Common/data_cars under prefix cars.
                if (res.StartsWith("data_")) {
                    file = string.Format("Localization/Common/{0}", res);
                    string r = res.Substring(5);
                    IniParser.Parse(ref dict, file, r, true);
                } else {
                    file = string.Format("Localization/{0}/{1}", langStr, res);
                    IniParser.Parse(ref dict, file, res, true);
                }
            }
        }

        public string Get(string id)
        {
            return dict.ContainsKey(id) ? dict[id] : id;
        }

        public void Set(string id, string text)
        {
            if (dict.ContainsKey(id)) {
                dict.Remove(id);
            }

            dict[id] = text;
        }

        public bool ContainsKey(string id)
        {
            return dict.ContainsKey(id);
        }

        /// <summary>
        /// Distinct group names from three-part keys, for one prefix or for all when configfile is
        /// empty; two-part keys and keys with extra dots are skipped.
        /// </summary>
        public string[] Keys(string configfile = "")
        {
            var list = new List<string>();

            foreach (KeyValuePair<String, String> kv in dict) {
                string[] k = kv.Key.Split('.');

                if (k.Length == 3) {
                    if (configfile.Length == 0 || k[0] == configfile) {
                        if (list.Count <= 0 || !list.Contains(k[1])) {
                            list.Add(k[1]);
                        }
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Distinct item names within one prefix and group.
        /// </summary>
        public string[] Keys(string configfile, string groupname)
        {
            var list = new List<string>();

            foreach (KeyValuePair<String, String> kv in dict) {
                string[] k = kv.Key.Split('.'); // .config.group.item

                if (k.Length == 3 && k[0] == configfile && k[1] == groupname) {
                    if (list.Count <= 0 || !list.Contains(k[2])) {
                        list.Add(k[2]);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Also loads the file at once; returns false for null, empty or already listed names or a
        /// missing file, though a missing file's name stays listed.
        /// </summary>
        public bool AddResource(string filename)
        {
            if (filename == null || filename.Length == 0 || resources.Contains(filename)) {
                return false;
            }

            resources.Add(filename);

            string file = string.Format("Localization/{0}/{1}", currentLang.ToString(), filename);
            return IniParser.Parse(ref dict, file, filename, false);
        }

        /// <summary>
        /// Only affects later loads; entries already read stay in the dictionary.
        /// </summary>
        public bool RemoveResource(string filename)
        {
            if (filename == null || filename.Length == 0 || !resources.Contains(filename)) {
                return false;
            }

            resources.Remove(filename);
            return true;
        }

        public bool HasResource(string filename)
        {
            return filename != null && filename.Length != 0 && resources.Contains(filename);
        }

        /// <summary>
        /// Uses Australian English culture with two or zero decimals, e.g. 1234.56 gives $1,234.56
        /// or $1,235.
        /// </summary>
        public static string Currency(float value, bool withDecimals = true)
        {
            return withDecimals ? value.ToString("C2", CultureInfo.CreateSpecificCulture("en-AU")) : value.ToString("C0", CultureInfo.CreateSpecificCulture("en-AU"));
        }

        public static string Currency(double value, bool withDecimals = true)
        {
            return withDecimals ? value.ToString("C2", CultureInfo.CreateSpecificCulture("en-AU")) : value.ToString("C0", CultureInfo.CreateSpecificCulture("en-AU"));
        }

        /// <summary>
        /// Same culture with thousands grouping, e.g. 1234.5 gives 1,234.50.
        /// </summary>
        public static string Number(float value, bool withDecimals = true)
        {
            return withDecimals ? value.ToString("N2", CultureInfo.CreateSpecificCulture("en-AU")) : value.ToString("N0", CultureInfo.CreateSpecificCulture("en-AU"));
        }
    }
}
