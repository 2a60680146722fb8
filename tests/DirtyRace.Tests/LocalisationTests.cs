using System.Collections.Generic;
using System.IO;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class LocalisationTests : Game
    {
        [Fact]
        public void IniFilesAreParsedByTheirRules()
        {
            string folder = Path.Combine(Resources.Root, "Localization", "Test");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "rules.txt"),
                "; comment\ntop=\"Top\"\n[g]\n  a=\"x\\ny\\tz\"  \nb = \"spaced\"\nc=\"a=b\"\nd=\"\"\ne=unquoted\n");
            var dict = new Dictionary<string, string>();

            Assert.True(IniParser.Parse(ref dict, "Localization/Test/rules", "t"));
            Assert.False(IniParser.Parse(ref dict, "Localization/Test/missing", "t"));

            Assert.Equal("Top", dict["t.top"]);
            Assert.Equal("x\ny    z", dict["t.g.a"]);
            Assert.Equal(2, dict.Count);
        }

        [Fact]
        public void TextsComeFromTheCurrentLanguageAndMissingKeysStayKeys()
        {
            I18n.Instance.SetLang(Language.AUS);
            Assert.Equal("Press any key to get going", "common.title.start".i18n());
            I18n.Instance.SetLang(Language.ENG);
            Assert.Equal("Press any key to start", "common.title.start".i18n());
            Assert.Equal("no.such.key", "no.such.key".i18n());
            Assert.Equal("1 gold, 2 silver, 3 bronze", string.Format("common.playerinfo.rewardsvalue".i18n(), 1, 2, 3));
            Assert.Contains("language", I18n.Instance.Keys("common"));
            Assert.Contains("NED", I18n.Instance.Keys("common", "language"));
        }

        [Fact]
        public void MoneyAndNumbersAreFormattedTheAustralianWay()
        {
            Assert.Equal("$1,234.50", I18n.Currency(1234.5f));
            Assert.Equal("-$5,000.00", I18n.Currency(-5000.0));
            Assert.Equal("$1,235", I18n.Currency(1234.6, false));
            Assert.Equal("1,234.57", I18n.Number(1234.567f));
        }
    }
}
