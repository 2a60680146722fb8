using System.Globalization;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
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
            Assert.Equal("$1,234.50", TextAt("Game/Canvas/CashHUD/Balance"));
        }

        [Fact]
        public void CarCardAndCarInfoAndGearHudsShowTheActiveCar()
        {
            DialogTests.Level();
            CarLogic car = VFactory.Instance.CreateCar("Sedan", "Blue");
            VFactory.Instance.Save(car);
            Profile.Instance.AddCar("Blue");
            GM.Instance.loadedCars["Blue"] = car;
            GM.Instance.Player.SetActiveCar("Blue");
            Stats stats = car.GetComponentInChildren<Stats>(true);
            stats.Mileage = 123456f;
            stats.TopSpeed = 181f;

            const string card = "CarInfo/Panel/CardCar/";
            UI("Show", "CarInfo");
            Assert.Equal("Sedan", TextAt(card + "Model"));
            Assert.Equal("1996", TextAt(card + "Year"));
            Assert.Equal("123456", TextAt(card + "Mileage"));
            Assert.Equal("181", TextAt(card + "TopSpeed"));
            Assert.Equal(car.SellPrice.ToString(), TextAt(card + "SellPrice"));
            Assert.Equal(car.Power.ToString(), TextAt(card + "Power"));
            Assert.True(car.SellPrice > 0f && car.Power > 0f);
            Assert.False(EngineHost.FindByPath(card + "Select").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Equal(0.3f, EngineHost.FindByPath(card + "Select/Text").GetComponent<UnityEngine.UI.Text>().color.a, 3);
            EngineHost.Click(EngineHost.FindByPath("CarInfo/Outside"));
            Assert.False(Shown("CarInfo"));

            EngineHost.Step(0.1f);
            Assert.Equal("Ann", TextAt("Game/Canvas/CarInfoHUD/PlayerName"));
            Assert.Equal("Blue", TextAt("Game/Canvas/CarInfoHUD/CarName"));
            Assert.Equal("N", TextAt("Game/Canvas/GearHud/Gear"));
            car.Gear = 3;
            EngineHost.Step(0.1f);
            Assert.Equal("2", TextAt("Game/Canvas/GearHud/Gear"));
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
