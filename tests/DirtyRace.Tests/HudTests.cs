/*
 * Checks the HUD panels against the profile and car behind them. It covers the cash display and
 * player card after Level, and the car card, car info HUD and gear display for the car that
 * GarageTests.FreeGarage provides. It also covers the petrol station board and pump, which fills
 * the garage's can over time and charges the balance. Set-up helpers from other test classes build
 * each scene, and texts are compared by scene path.
 */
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
        /// <summary>
        /// Reads the message of the speech bubble currently shown.
        /// </summary>
        private static string Said()
        {
            return TextAt("Game/Canvas/Dialogs/SpeechBubble/Message");
        }

        [Fact]
        public void PlayerCardAndCashHudShowTheProfile()
        {
            DialogTests.Level();
            // A new profile starts with 5000, shown in the Australian currency format.
            Assert.Equal("$5,000.00", TextAt("Game/Canvas/CashHUD/Balance"));
            UI("Show", "PlayerInfo");
            Assert.Equal("Ann", TextAt("PlayerInfo/Panel/CardPlayer/Name/Value"));
            Assert.Equal("$5,000.00", TextAt("PlayerInfo/Panel/CardPlayer/Money"));
        }

        [Fact]
        public void CarCardAndCarInfoAndGearHudsShowTheActiveCar()
        {
            CarLogic car = GarageTests.FreeGarage();
            Stats stats = car.GetComponentInChildren<Stats>(true);
            Run(3f);

            const string card = "CarInfo/Panel/CardCar/";
            UI("Show", "CarInfo");
            Assert.Equal("Sedan", TextAt(card + "Model"));
            Assert.Equal("1996", TextAt(card + "Year"));
            // The card's values are compared with the same objects' ToString, so the test does not
            // fix their numbers.
            Assert.Equal(stats.Mileage.ToString(), TextAt(card + "Mileage"));
            Assert.Equal(stats.TopSpeed.ToString(), TextAt(card + "TopSpeed"));
            Assert.Equal(car.SellPrice.ToString(), TextAt(card + "SellPrice"));
            Assert.Equal(car.Power.ToString(), TextAt(card + "Power"));
            // the Walea sedan's price new is its new car's ad's, 9000, less its wear
            Assert.InRange(car.SellPrice, 0.6f * 9000f, 9000f);
            Assert.True(car.Power > 0f);
            // The active car's Select button is disabled and its label dimmed to alpha 0.3,
            // compared to three decimals.
            Assert.False(EngineHost.FindByPath(card + "Select").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Equal(0.3f, EngineHost.FindByPath(card + "Select/Text").GetComponent<UnityEngine.UI.Text>().color.a, 3);
            // Clicking outside the panel closes it.
            EngineHost.Click(EngineHost.FindByPath("CarInfo/Outside"));
            Assert.False(Shown("CarInfo"));

            EngineHost.Step(0.1f);
            Assert.Equal("Ann", TextAt("Game/Canvas/CarInfoHUD/PlayerName"));
            Assert.Equal("Sedan", TextAt("Game/Canvas/CarInfoHUD/CarName"));
            // out on the road, a change up from neutral
            ToTheRoad();
            Run(2f);
            Assert.Equal("N", TextAt("Game/Canvas/GearHud/Gear"));
            // E shifts up one gear, from N to 1.
            Input.PressKey(KeyCode.E);
            Run(0.1f);
            Assert.Equal("1", TextAt("Game/Canvas/GearHud/Gear"));
        }

        [Fact]
        public void PetrolBoardShowsItsPriceAndItsPumpFillsTheGaragesCanAndChargesForIt()
        {
            // a new profile without a car: the pump fills the garage's can
            GarageTests.NewProfile(false);
            Assert.Equal("Redland Roadhouse", EngineHost.FindByPath("PetrolStationBoard/StationName").GetComponent<TextMesh>().text);
            string shown = EngineHost.FindByPath("PetrolStationBoard/PriceValue").GetComponent<TextMesh>().text;
            // The price is the four characters after the leading currency sign, so "$1.55" gives
            // 1.55.
            float price = float.Parse(shown.Substring(1, 4), CultureInfo.InvariantCulture);
            Assert.InRange(price, 1.2f, 1.9f);

            ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
            Assert.Equal(0f, garage.petrolInCan);
            EngineHost.Click(GameObject.Find("PetrolPump"));
            // After two seconds the fill is under way: the player is busy and the can holds about
            // 4 of its final 20.
            Run(2f);
            Assert.True(GM.Instance.Player.Busy);
            Assert.InRange(garage.petrolInCan, 3.5f, 4.5f);
            Run(10f);
            Assert.False(GM.Instance.Player.Busy);
            // The can stops at 20 and the player is free again.
            Assert.Equal(20f, garage.petrolInCan, 3);
            // The charge is 20 times the price shown, within ±0.005 a unit because the board shows
            // two decimals; at 1.55 it must lie between 30.90 and 31.10.
            Assert.InRange(5000 - GM.Instance.Player.Balance, 20 * (price - 0.005), 20 * (price + 0.005));
            Assert.Equal(I18n.Currency(GM.Instance.Player.Balance), TextAt("Game/Canvas/CashHUD/Balance"));
            Assert.StartsWith("That comes to $", Said());

            // A second click on a full can only brings a message.
            EngineHost.Click(GameObject.Find("PetrolPump"));
            GarageTests.Said("It's full already.");
        }
    }
}
