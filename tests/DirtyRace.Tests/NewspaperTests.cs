/*
 * Drives the newspaper screen as a player would and checks the game state behind it. Buying a used
 * car charges the balance, parks the car in the garage and marks its ad sold, and a bought part
 * goes into garage storage. Favouring, rejecting and buying a new issue follow a timer, ads expire
 * one a minute, and the parts columns stack their items without overflowing. Each test starts from
 * DialogTests.Level and opens the newspaper with the Show command. Paper reads the live Newspaper
 * from GM on every access, so status checks see the current state.
 */
using System.Collections.Generic;
using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    public class NewspaperTests : Game
    {
        /// <summary>
        /// Path of the first used-car slot on the cars page; the tests append /Name or /Favorite to
        /// reach its children, or use it bare to click the ad.
        /// </summary>
        private const string Used1 = "Newspaper/Pages/LayoutCars/AdvSlots/Used1/AdvCar";

        private static Newspaper Paper
        {
            get { return GM.Instance.Newspaper; }
        }

        private static void Open()
        {
            DialogTests.Level();
            UI("Show", "Newspaper");
        }

        /// <summary>
        /// GameObject.Find resolves the slash-separated hierarchy path. One 60 Hz step after the
        /// click lets its handlers, and any dialog they open, run before the caller looks up the
        /// next object.
        /// </summary>
        private static void Click(string path)
        {
            EngineHost.Click(GameObject.Find(path));
            EngineHost.Step(1f / 60f);
        }

        /// <summary>
        /// Refusals and shop replies appear in the speech bubble, so this text is what the shop
        /// answered.
        /// </summary>
        private static string Said()
        {
            return TextAt("Game/Canvas/Dialogs/SpeechBubble/Message");
        }

        [Fact]
        public void BuyingAUsedCarChargesItParksItInTheGarageAndALaterOpenShowsItSold()
        {
            Open();
            // The newspaper opens with page 12 on the left, whose first used slot holds the sedan
            // ad.
            Assert.Equal("12", TextAt("Newspaper/PageLeft"));
            Assert.Equal("Used Walea sedan, one owner", TextAt(Used1 + "/Name"));
            Ad ad = Paper.Get("newspaper_cars.Sedan_used");

            Click(Used1);
            Assert.True(Shown("Dialog_Newspaper_Car"));
            Assert.Equal("Walea sedan in fair shape, drives home today.", TextAt("Dialog_Newspaper_Car/Message"));
            // The dialog price is the ad's own price passed through the currency formatter, so the
            // check holds whatever the price is.
            Assert.Equal(I18n.Currency(ad.price), TextAt("Dialog_Newspaper_Car/Price"));
            Click("Dialog_Newspaper_Car/Buy");

            // 5000 is the balance a fresh level starts with, as the refused-purchase checks
            // confirm. The last argument compares the doubles to 3 decimal places.
            Assert.Equal(5000 - ad.price, GM.Instance.Player.Balance, 3);
            Assert.True(GM.Instance.Player.HasCar("Sedan"));
            // The bought car takes the first parking place of the garage.
            Assert.Equal("Sedan", ParkingManager.Instance.GetParkingHouse("garage").places[0].car);
            Assert.Equal(Ad.Status.Sold, ad.status);
            // Hiding and showing again rebuilds the page, so the single child under Name is drawn
            // from the ad's Sold status and is not left over from the click.
            UI("Hide", "Newspaper");
            UI("Show", "Newspaper");
            Assert.Equal(1, GameObject.Find(Used1 + "/Name").transform.childCount);

            // Clicking a sold ad no longer sells it; the shop answers in the speech bubble
            // instead.
            Click(Used1);
            Assert.Equal("Sorry mate, that one's gone.", Said());
        }

        [Fact]
        public void PartsAdsFillTheirCategoriesAndABoughtPartGoesIntoStorage()
        {
            Open();
            // The next page is the parts layout, page 14 on the left; its first column starts with
            // a Cooling category header followed by that category's first ad.
            UI("newspaper_next_page");
            Assert.Equal("14", TextAt("Newspaper/PageLeft"));
            Assert.Equal("Cooling", TextAt("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1/Category(Clone)/Name"));
            Assert.Equal("Walea radiator", TextAt("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1/AdvParts/Name"));
            Click("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1/AdvParts");
            // The dialog message ends with one line per item the ad sells, here only the radiator.
            Assert.EndsWith("\n- radiator", TextAt("Dialog_Newspaper_Parts/Message"));
            Click("Dialog_Newspaper_Parts/Buy");
            // Storage is a comma-separated list, and a single entry is expected after this one
            // purchase.
            Assert.Single(ParkingManager.Instance.GetParkingHouse("garage").storage.Split(','));
            Assert.Equal(Ad.Status.Sold, Paper.Get("newspaper_parts.Radiator").status);
        }

        [Fact]
        public void RejectFavouriteAndTheBuyButtonFollowTheIssue()
        {
            Open();
            Click(Used1);
            // Favor sets the ad's favorite flag and enables the Favorite image on its slot.
            Click("Dialog_Newspaper_Car/Favor");
            Assert.True(Paper.Get("newspaper_cars.Sedan_used").favorite);
            Assert.True(GameObject.Find(Used1 + "/Favorite").GetComponent<UnityEngine.UI.Image>().enabled);
            Click(Used1);
            // Reject closes the dialog without charging.
            Click("Dialog_Newspaper_Car/Reject");
            Assert.Equal(5000, GM.Instance.Player.Balance);

            // The issue button is still disabled 30 seconds after opening and enabled by 61. At 30
            // seconds, the progress chart must read between 175 and 185.
            Button buy = GameObject.Find("Newspaper/BuyIssue").GetComponent<Button>();
            Run(30f);
            Assert.False(buy.interactable);
            Assert.InRange(GameObject.Find("Newspaper/BuyIssue/Progress").GetComponent<JALVIVIK.ProChart.PieChart>().ChartSize, 175f, 185f);
            Run(31f);
            Assert.True(buy.interactable);
            Assert.Equal("$2.00", TextAt("Newspaper/BuyIssue/Price"));

            // A new issue costs the $2.00 shown, leaving 4998 of the 5000. The button is disabled
            // again, and the favourited sedan ad keeps the first used slot.
            UI("newspaper_randomize");
            Assert.Equal(4998, GM.Instance.Player.Balance);
            Assert.False(buy.interactable);
            Assert.Equal("newspaper_cars.Sedan_used", GameObject.Find(Used1).GetComponent<AdvertTemplate>().id);
        }

        [Fact]
        public void AdsExpireOneAMinuteAndAnExpiredAdAnswersSo()
        {
            Open();
            // After 61 seconds, exactly one ad has expired. It is hidden rather than removed, so
            // every category is searched for it, taking up to 9 ads from each.
            Run(61f);
            Assert.Equal(1, Paper.expiredItems);
            Ad expired = null;
            foreach (Ad.Category category in System.Enum.GetValues(typeof(Ad.Category)))
            {
                foreach (Ad ad in Paper.GetAds(category, 9))
                {
                    if (ad.status == Ad.Status.ExpiredHidden) expired = ad;
                }
            }
            // A hidden ad has no slot to click, so it is selected by id. The shop answers that it
            // is stale, and the ad's status moves from ExpiredHidden to Expired.
            GameObject.Find("Newspaper").GetComponent<NewspaperUI>().SelectItem(expired.id);
            EngineHost.Step(0.1f);
            Assert.Equal("That ad is old, I sold it weeks ago.", Said());
            Assert.Equal(Ad.Status.Expired, expired.status);
            // Another 60 seconds expires a second ad, keeping the rate at one a minute.
            Run(60f);
            Assert.Equal(2, Paper.expiredItems);
        }

        /// <summary>
        /// The four parts columns, in the order the layout check walks them; the first is expected
        /// to overflow into the second.
        /// </summary>
        private static readonly string[] Columns =
        {
            "LayoutCarsParts/AdvSlots/Column1", "LayoutCarsParts/AdvSlots/Column2", "LayoutParts/AdvSlots/Column1", "LayoutParts/AdvSlots/Column2"
        };

        /// <summary>
        /// The column space an item of the parts columns takes, as the layout counts it: a category
        /// header its height, an ad its measured text, its separator and a gap of 2.
        /// </summary>
        private static float Space(Transform item, out float needed)
        {
            AdvertTemplate ad = item.GetComponent<AdvertTemplate>();
            if (ad == null)
            {
                needed = item.GetComponent<RectTransform>().rect.height;
                return needed;
            }
            // An ad's needed height is its description measured in the AdDescription style, plus
            // the separator's distance below it taken as a positive number. The gap of 2 counts
            // only toward where the next item starts, so a column's last item may run its gap past
            // the bottom.
            TextTools tools = GameObject.Find("Game/Canvas/TextTools").GetComponent<TextTools>();
            needed = tools.GetHeight("AdDescription", ad.description.text) + Mathf.Abs(ad.separator.rectTransform.anchoredPosition.y);
            return needed + 2;
        }

        [Fact]
        public void FaultsABuyWithoutMoneyIsRefusedAFavouriteLeadsTheNewIssueAndAnOverflowingAdStartsTheNextColumn()
        {
            Open();
            // a new sedan costs more than a new profile has
            EngineHost.Click(EngineHost.FindByPath("Newspaper/Pages").GetComponentsInChildren<AdvertTemplate>().First(a => a.id == "newspaper_cars.Sedan_new").gameObject);
            EngineHost.Step(1f / 60f);
            Click("Dialog_Newspaper_Car/Buy");
            // The refused purchase leaves the balance, the player's cars and the ad's status
            // untouched.
            Assert.Equal(5000, GM.Instance.Player.Balance);
            Assert.False(GM.Instance.Player.HasCar("Sedan"));
            Assert.Equal(Ad.Status.Available, Paper.Get("newspaper_cars.Sedan_new").status);
            Assert.Equal("Come back when you have the money.", Said());

            UI("newspaper_next_page");
            var filters = new List<string>();
            // Items must stack from the top with no holes or overlaps. Each item's y is minus the
            // total space of the items above it, and its needed height must end inside the column.
            // For example, a header 20 high puts the next ad at -20, and an ad needing 30 puts the
            // item after it at -52.
            for (int c = 0; c < Columns.Length; c++)
            {
                RectTransform column = EngineHost.FindByPath("Newspaper/Pages/" + Columns[c]).GetComponent<RectTransform>();
                float end = 0f;
                for (int i = 0; i < column.childCount; i++)
                {
                    Transform item = column.GetChild(i);
                    float needed;
                    float space = Space(item, out needed);
                    Assert.Equal(-end, item.localPosition.y, 3);
                    Assert.True(end + needed <= column.rect.height);
                    end += space;
                    AdvertTemplate ad = item.GetComponent<AdvertTemplate>();
                    if (ad != null && Paper.Get(ad.id).category == Ad.Category.Filter) filters.Add(ad.id);
                }
                // The first column must be full. The second column's first item would not have
                // fitted below the first column's last item, so the layout moved on to a new
                // column instead of leaving room unused.
                if (c == 0)
                {
                    float needed;
                    Space(EngineHost.FindByPath("Newspaper/Pages/" + Columns[1]).GetComponent<RectTransform>().GetChild(0), out needed);
                    Assert.True(end + needed > column.rect.height);
                }
            }
            // The current issue shows three filter ads across the parts columns.
            Assert.Equal(3, filters.Count);

            // The last filter shown is favourited and a new issue is bought. The favourite must
            // then lead the filter list and be the first filter ad found in column order, where
            // the loop returns.
            string last = filters[2];
            GameObject.Find("Newspaper").GetComponent<NewspaperUI>().SelectItem(last);
            EngineHost.Step(0.1f);
            Click("Dialog_Newspaper_Parts/Favor");
            UI("newspaper_randomize");
            Assert.Equal(4998, GM.Instance.Player.Balance);
            Assert.Equal(last, Paper.GetAds(Ad.Category.Filter, 20)[0].id);
            foreach (string path in Columns)
            {
                foreach (AdvertTemplate ad in EngineHost.FindByPath("Newspaper/Pages/" + path).GetComponentsInChildren<AdvertTemplate>())
                {
                    if (Paper.Get(ad.id).category == Ad.Category.Filter)
                    {
                        Assert.Equal(last, ad.id);
                        return;
                    }
                }
            }
            Assert.Fail("no filter ad shown");
        }
    }
}
