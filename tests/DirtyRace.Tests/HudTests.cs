using System.Globalization;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class HudTests : Game
    {
        private static string Said()
        {
            return TextAt("Game/Canvas/Dialogs/SpeechBubble/Message");
        }

        [Fact]
        public void PlayerCardAndCashHudShowTheProfileAndFollowTheBalance()
        {
            DialogTests.Level();
            Assert.Equal("$5,000.00", TextAt("Game/Canvas/CashHUD/Balance"));
            UI("Show", "PlayerInfo");
            Assert.Equal("Ann", TextAt("PlayerInfo/Panel/CardPlayer/Name/Value"));
            Assert.Equal("$5,000.00", TextAt("PlayerInfo/Panel/CardPlayer/Money"));

            GM.Instance.Player.Balance = 1234.5;
            GM.Instance.Event(GameEventType.GAME, "Balance");
            Assert.Equal("$1,234.50", TextAt("Game/Canvas/CashHUD/Balance"));
        }

        [Fact]
        public void PetrolBoardShowsItsPriceAndItsRefuelFillsTheCanWhileThePlayerCanPay()
        {
            DialogTests.Level();
            Object.Instantiate(Resources.Load<GameObject>("World/PetrolStationBoard")).name = "Board";
            EngineHost.Step(0.1f);
            Assert.Equal("Redland Roadhouse", EngineHost.FindByPath("Board/StationName").GetComponent<TextMesh>().text);
            string shown = EngineHost.FindByPath("Board/PriceValue").GetComponent<TextMesh>().text;
            float price = float.Parse(shown.Substring(1, 4), CultureInfo.InvariantCulture);
            Assert.InRange(price, 1.2f, 1.9f);

            ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
            UI("Refuel", "another_station");
            Run(1f);
            Assert.Equal(0f, garage.petrolInCan);

            UI("Refuel", "redland_roadhouse");
            Run(2f);
            Assert.True(GM.Instance.Player.Busy);
            Assert.InRange(garage.petrolInCan, 3.5f, 4.5f);
            Run(10f);
            Assert.False(GM.Instance.Player.Busy);
            Assert.Equal(20f, garage.petrolInCan, 3);
            Assert.InRange(5000 - GM.Instance.Player.Balance, 20 * (price - 0.005), 20 * (price + 0.005));
            Assert.Equal(I18n.Currency(GM.Instance.Player.Balance), TextAt("Game/Canvas/CashHUD/Balance"));
            Assert.StartsWith("That comes to $", Said());

            UI("DialogClear");
            UI("Refuel", "redland_roadhouse");
            Run(0.5f);
            Assert.Equal("It's full already.", Said());

            UI("DialogClear");
            garage.petrolInCan = 0f;
            GM.Instance.Player.Balance = 0.5f * price;
            UI("Refuel", "redland_roadhouse");
            Run(2f);
            Assert.InRange(garage.petrolInCan, 0.48f, 0.51f);
            UI("DialogClear");
            UI("Refuel", "redland_roadhouse");
            Run(0.5f);
            Assert.Equal("No money, no petrol.", Said());
        }
    }
}
