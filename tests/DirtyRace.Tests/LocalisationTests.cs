/*
 * Guards the translations in four ways. Two walks, once per language, go through the garage
 * screens and through the road and race screens, and fail on any visible text that still looks
 * like a localisation key. A data check gathers every key named by the shipped JSON, missions,
 * events, drivers, products and car parts, and requires each one in both languages. Smaller tests
 * pin the ini parser's rules, lookup with its fallback for missing keys, and the money and number
 * formats. The Click and Escape helpers advance the engine a tenth of a second so the next screen
 * is in place before NoRawKey reads it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class LocalisationTests : Game
    {
        /// <summary>
        /// A dotted lowercase key such as "mission.task.buycar", or a text holding a key of a
        /// localisation file such as "New Walea vcomp.id.Camira".
        /// </summary>
        private static readonly Regex RawKey = new Regex(@"^[a-z][a-z0-9_]*(\.\w+)+$|\b(common|garage|message|dialog|job|drivers|vcomp|race|options|notepad|events|mission|products)\.\w");

        private const string Box = "Game/Canvas/Dialogs/DialogBox/";

        private static void Click(string path)
        {
            EngineHost.Click(EngineHost.FindByPath(path));
            Run(0.1f);
        }

        private static void Escape()
        {
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
        }

        /// <summary>
        /// Fails on every visible text that is a raw key, naming the screen and the object.
        /// </summary>
        private static void NoRawKey(string screen)
        {
            // Each pair's key names the object, and it is used only in the failure message.
            var raw = EngineHost.VisibleTexts().FindAll(t => RawKey.IsMatch(t.Value));
            // Assert.True with a message lists every offending object at once rather than stopping
            // at the first.
            Assert.True(raw.Count == 0, screen + ": " + string.Join("; ", raw.ConvertAll(t => t.Key + " = " + t.Value)));
        }

        /// <summary>
        /// From the title, where the language is picked (Australian English unless the player
        /// turns to the next), to a new profile in the garage.
        /// </summary>
        private static void NewProfile(Language lang)
        {
            Boot();
            Run(1.2f);
            if (lang == Language.ENG)
            {
                Click("GameTitle/Panel/Language/Next");
            }
            // Confirms that the language choice took effect before any screen is checked.
            Assert.Equal(lang, Profile.Instance.currentLang);
            NoRawKey("title");
            Click("GameTitle/Panel/Start");
            Click("GameProfile/Slots/Profile2");
            Input.TypeText("Ann");
            Run(0.1f);
            NoRawKey("profile");
            Click("GameProfile/AnswerB");
            NoRawKey("intro");
            Click("Intro/Continue");
            Input.PressKey(KeyCode.Space);
            Run(0.2f);
        }

        [Theory]
        [InlineData(Language.AUS)]
        [InlineData(Language.ENG)]
        public void TheGaragesScreensShowNoRawKey(Language lang)
        {
            NewProfile(lang);
            Assert.True(Shown("DialogBox"));
            NoRawKey("tutorial dialog");
            Click(Box + "Action2");
            NoRawKey("look-around dialog");
            Click(Box + "Action1");
            Assert.True(Shown("SpeechBubble"));
            NoRawKey("speech bubble");
            Click("Garage/MissionBoard");
            Assert.True(Shown("MissionInfo"));
            NoRawKey("notepad");
            Click("MissionInfo/Cancel");
            // Up to five clicks page through whatever bubbles the cancel queues, and the loop
            // stops as soon as none is shown.
            for (int i = 0; i < 5 && Shown("SpeechBubble"); i++)
            {
                Click("Game/Canvas/Dialogs/SpeechBubble");
            }
            Assert.True(Shown("DialogBox"));
            NoRawKey("cancel dialog");
            Click(Box + "Action2");
            NoRawKey("skipped notepad");
            Escape();
            Run(10f);

            Click("Garage/TableNewspaper");
            NoRawKey("newspaper's cars");
            Click("Newspaper/Next");
            NoRawKey("newspaper's parts");
            Click("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1/AdvParts");
            // The parts ad opens its own dialog at the root, so the check that follows covers it.
            Assert.NotNull(EngineHost.FindByPath("Dialog_Newspaper_Parts", false));
            NoRawKey("parts ad");
            Click("Dialog_Newspaper_Parts/Reject");
            Click("Newspaper/Next");
            NoRawKey("newspaper's parts");
            Escape();
            Escape();
            Click("MainMenu/Settings");
            Assert.True(Shown("Options"));
            NoRawKey("options");
        }

        [Theory]
        [InlineData(Language.AUS)]
        [InlineData(Language.ENG)]
        public void TheRoadsAndRacesScreensShowNoRawKey(Language lang)
        {
            // in the tutorial, which leaves the races open
            NewProfile(lang);
            // Answers the tutorial offer with the look-around and then closes it, as in the garage
            // walk.
            Click(Box + "Action2");
            Click(Box + "Action1");
            UI("Show", "Map");
            NoRawKey("map");
            Escape();

            // a used car bought from the newspaper, and out on the road
            UI("Show", "Newspaper");
            // Buying the first used car gives the player the car needed to go onto the road.
            Click("Newspaper/Pages/LayoutCars/AdvSlots/Used1/AdvCar");
            Click("Dialog_Newspaper_Car/Buy");
            Escape();
            Assert.NotNull(GM.Instance.Player.car);
            ToTheRoad();
            Run(1f);
            // the tutorial goes on out here, so no tow job is offered
            Assert.Null(EngineHost.FindByPath("DriveMode/TowPlace", false));
            NoRawKey("road");
            UI("Race");
            Run(0.1f);
            NoRawKey("race lobby");
            // This picks the non-practice Redland_TimeLap card; if none exists, Array.Find returns
            // null and reading gameObject throws.
            EngineHost.Click(System.Array.Find(Object.FindObjectsOfType<EventCard>(), c => c.eventID == "Redland_TimeLap" && !c.practice).gameObject);
            Run(0.1f);
            Assert.True(Shown("DialogBox"));
            NoRawKey("speed trial");
            Click(Box + "Action1");
            NoRawKey("speed trial's bet");
            // After Action1, three and a half seconds bring up the race message box.
            Run(3.5f);
            Assert.True(Shown("MessageBoxRace"));
            NoRawKey("countdown");
        }

        /// <summary>
        /// The keys that the shipped prefabs and data name: the prefabs' LocalizedText keys and
        /// popups, and for the ids of the events, drivers, missions and newspaper products the
        /// keys that the game builds from them.
        /// </summary>
        private static List<string> NamedKeys()
        {
            var keys = new List<string>();
            // Every JSON file under Resources.Root is scanned as plain text, so the patterns
            // depend on the exact spacing, as in "key": "…".
            foreach (string file in Directory.GetFiles(Resources.Root, "*.json", SearchOption.AllDirectories))
            {
                string json = File.ReadAllText(file);
                foreach (Match m in Regex.Matches(json, "\"key\": \"([^\"]+)\""))
                {
                    keys.Add(m.Groups[1].Value);
                }
                // A popup event names a key prefix, and four keys come from it: data "x" gives
                // x.title, x.text, x.no and x.yes.
                foreach (Match m in Regex.Matches(json, "\"eventName\": \"Popup\", \"data\": \"([^\"]+)\""))
                {
                    keys.AddRange(new[] { ".title", ".text", ".no", ".yes" }.Select(k => m.Groups[1].Value + k));
                }
            }
            // Only ids that have a .group key are treated as events.
            foreach (string id in I18n.Instance.Keys("events").Where(id => I18n.Instance.ContainsKey("events." + id + ".group")))
            {
                string e = "events." + id;
                // The group's value is itself part of a key, so if events.E.group reads "rally",
                // race.groups.rally must exist.
                keys.AddRange(new[] { e + ".title", "race.groups." + (e + ".group").i18n(), "race." + EventCard.GetTrackName(id) + ".name" });
                // A practice title is required only where has_practice reads "1".
                if ((e + ".has_practice").i18n() == "1")
                {
                    keys.Add(e + ".practice_title");
                }
                if (I18n.Instance.ContainsKey(e + ".limitations"))
                {
                    // Limitations are comma-separated name:value pairs and only the name forms a
                    // key, so "power:100,age:20" gives race.limits.power and race.limits.age.
                    keys.AddRange((e + ".limitations").i18n().Split(',').Select(l => "race.limits." + l.Split(':')[0]));
                }
            }
            // Drivers are the ids that have a skill key, and each one needs a name.
            keys.AddRange(I18n.Instance.Keys("drivers").Where(id => I18n.Instance.ContainsKey("drivers." + id + ".skill")).Select(id => "drivers." + id + ".name"));
            // every shipped mission: the offered ones and the tow jobs a tow place starts
            foreach (string id in Directory.GetFiles(Path.Combine(Resources.Root, "Prefabs", "Missions")).Select(Path.GetFileNameWithoutExtension))
            {
                Mission mission = Resources.Load<GameObject>("Prefabs/Missions/" + id).GetComponent<Mission>();
                // Dealer and race missions are offered and need all four texts, while Take(2)
                // limits the others to title and description.
                bool offered = mission is DealerMission || mission is RaceMission;
                keys.AddRange(new[] { "title", "description", "intro", "help" }.Take(offered ? 4 : 2).Select(k => "mission." + mission.GetTemplateKey() + "." + k));
            }
            foreach (string group in I18n.Instance.Keys("products"))
            {
                foreach (string product in I18n.Instance.Keys("products", group))
                {
                    // A product is one comma-separated line: field 0 is the category, 2 the brand,
                    // 3 the id and 4 a semicolon list of items.
                    string[] fields = ("products." + group + "." + product).i18n().Split(',');
                    string[] items = fields[4].Split(';');
                    keys.Add("vcomp.brand." + fields[2]);
                    bool car = fields[0] == "Newcar" || fields[0] == "Usedcar";
                    // A car product needs its id and its first item's car key. Any other product
                    // needs each item's name and its category's label, so items "Radiator;Battery"
                    // in category X give vcomp.name.Radiator, vcomp.name.Battery and
                    // common.newspaper.category.X.
                    keys.AddRange(car ? new[] { "vcomp.id." + fields[3], "vcomp.car." + items[0] }
                        : items.Select(i => "vcomp.name." + i).Append("common.newspaper.category." + fields[0]));
                }
            }
            return keys;
        }

        [Fact]
        public void EveryKeyTheDataNamesAndEveryEnglishKeyExistsInEachLanguage()
        {
            I18n.Instance.SetLang(Language.AUS);
            I18n.Instance.SetLang(Language.ENG);
            // ENG is set last, so allKeys holds the English set that each language is compared
            // against.
            string[] english = I18n.Instance.allKeys;
            foreach (Language lang in new[] { Language.ENG, Language.AUS })
            {
                I18n.Instance.SetLang(lang);
                // Collects the named keys and English keys missing from the current language, each
                // reported once.
                List<string> missing = NamedKeys().Concat(english).Where(k => !I18n.Instance.ContainsKey(k)).Distinct().ToList();
                // the name of every part of the shipped cars, and the detailed info of those that
                // have one, with the labels it fills in
                foreach (string car in Directory.GetFiles(Path.Combine(Resources.Root, "Cars")).Select(Path.GetFileNameWithoutExtension))
                {
                    foreach (VComp part in VFactory.Instance.CreateCar(car, lang + car).Parts)
                    {
                        // Only part types that override GetDetailedInfo are asked for detailed
                        // info; for the rest, the method's declaring type is VComp.
                        bool hasInfo = part.GetType().GetMethod("GetDetailedInfo").DeclaringType != typeof(VComp);
                        string info = hasInfo ? part.GetDetailedInfo(("vcomp.info." + part.Id).i18n()) : "";
                        // Here the texts themselves are tested: a missing key comes back from i18n
                        // unchanged, so a name or info that still matches RawKey means something
                        // was not found.
                        missing.AddRange(new[] { ("vcomp.name." + part.name).i18n(), info }.Where(t => RawKey.IsMatch(t)));
                    }
                }
                Assert.True(missing.Count == 0, lang + " lacks " + string.Join(", ", missing));
                // All English keys are present and the counts are equal, so the language has no
                // keys beyond English's.
                Assert.Equal(english.Length, I18n.Instance.allKeys.Length);
            }
        }

        [Fact]
        public void IniFilesAreParsedByTheirRules()
        {
            string folder = Path.Combine(Resources.Root, "Localization", "Test");
            Directory.CreateDirectory(folder);
            // The file covers a comment, a top-level key, a section, escapes, spaces around a key
            // and value, an = inside a value, an empty value and an unquoted value.
            File.WriteAllText(Path.Combine(folder, "rules.txt"),
                "; comment\ntop=\"Top\"\n[g]\n  a=\"x\\ny\\tz\"  \nb = \"spaced\"\nc=\"a=b\"\nd=\"\"\ne=unquoted\n");
            var dict = new Dictionary<string, string>();

            // Parse returns true for an existing file and false for a missing one, and keys are
            // named prefix, section, key, so a under [g] with prefix t becomes t.g.a.
            Assert.True(IniParser.Parse(ref dict, "Localization/Test/rules", "t"));
            Assert.False(IniParser.Parse(ref dict, "Localization/Test/missing", "t"));

            Assert.Equal("Top", dict["t.top"]);
            // The \n escape becomes a newline and \t becomes four spaces, while the surrounding
            // spaces on the line are dropped.
            Assert.Equal("x\ny    z", dict["t.g.a"]);
            // Only three entries are kept in all, so most of the remaining forms are not stored.
            Assert.Equal(3, dict.Count);
        }

        [Fact]
        public void TextsComeFromTheCurrentLanguageAndMissingKeysStayKeys()
        {
            I18n.Instance.SetLang(Language.AUS);
            Assert.Equal("Click here to get going", "common.title.start".i18n());
            I18n.Instance.SetLang(Language.ENG);
            Assert.Equal("Click here to start", "common.title.start".i18n());
            // A missing key comes back unchanged, which is what RawKey relies on to spot gaps.
            Assert.Equal("no.such.key", "no.such.key".i18n());
            Assert.Equal("1 gold, 2 silver, 3 bronze", string.Format("common.playerinfo.rewardsvalue".i18n(), 1, 2, 3));
            Assert.Contains("language", I18n.Instance.Keys("common"));
            // With two arguments, Keys lists the entries of a section within a file.
            Assert.Contains("NED", I18n.Instance.Keys("common", "language"));
        }

        [Fact]
        public void MoneyAndNumbersAreFormattedTheAustralianWay()
        {
            Assert.Equal("$1,234.50", I18n.Currency(1234.5f));
            // The minus sign goes before the currency symbol.
            Assert.Equal("-$5,000.00", I18n.Currency(-5000.0));
            // With false the cents are dropped and the amount rounded, so 1234.6 becomes $1,235.
            Assert.Equal("$1,235", I18n.Currency(1234.6, false));
            Assert.Equal("1,234.57", I18n.Number(1234.567f));
        }
    }
}
