/*
 * Tests the profile screen and the save store from start to end: slots are created, loaded,
 * deleted, upgraded from older save versions and kept apart from one another. Each test reaches
 * the screen or the store through the Game base's helpers (Boot, Run, UI, Restart). It then checks
 * the keys written under a slot's "pN." prefix, read through the live Profile or through a fresh
 * SaveManager that reads the store as a restarted game would. Tests that seed a store by hand
 * write every key before they call LoadProfile, and then check what loading left behind.
 */
using System.Globalization;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class ProfileTests : Game
    {
        /// <summary>
        /// Boots, lets 1.2 seconds pass and presses Next, then returns the GameProfile component so
        /// tests can read its buttons directly; it is called again after EngineHost.Reset to reach
        /// the screen a second time.
        /// </summary>
        private static GameProfile ProfileScreen()
        {
            Boot();
            Run(1.2f);
            UI("Next");
            return GameObject.Find("GameProfile").GetComponent<GameProfile>();
        }

        [Fact]
        public void SlotsAreCreatedLoadedAndDeletedAndSurviveARestart()
        {
            GameProfile screen = ProfileScreen();
            // Slot 2 is chosen while empty, and with no name typed the confirm button stays off.
            UI("SelectProfile", "2");
            Assert.False(screen.answerB.interactable);
            Input.TypeText("Cy");
            // The name is typed, and the button must be on after two steps of 0.1 s.
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.True(screen.answerB.interactable);
            UI("Profile", "AnswerB");
            Assert.True(Shown("Intro"));

            // A new SaveManager reads what confirming wrote: the name, save version 15 and a
            // starting balance of 5000.
            var restarted = new SaveManager();
            Assert.Equal("Cy", restarted.GetString("p2.name", ""));
            Assert.Equal(15, restarted.GetInt("p2.version", 0));
            Assert.Equal(5000.0, restarted.GetDouble("p2.balance", 0));

            // After the reset slot 1 still shows empty and slot 2 its name, and choosing slot 2
            // now offers Load.
            EngineHost.Reset();
            screen = ProfileScreen();
            Assert.Equal("empty", TextAt("GameProfile/Slots/Profile1"));
            Assert.Equal("Cy", TextAt("GameProfile/Slots/Profile2"));
            UI("SelectProfile", "2");
            Assert.Equal("Load", screen.textB.text);

            // On a filled slot AnswerA asks before deleting; Answer2 goes on with it, the popup
            // closes, and the slot is empty both on screen and in Profile.
            UI("Profile", "AnswerA");
            Assert.Equal("Do you really want to delete this profile?", TextAt("Popup/Text"));
            EngineHost.Click(EngineHost.FindByPath("Popup/Answer2"));
            EngineHost.Step(0.1f);
            Assert.Null(GameObject.Find("Popup"));
            Assert.Equal("empty", TextAt("GameProfile/Slots/Profile2"));
            Assert.False(Profile.Instance.IsProfileExists(2));
        }

        [Fact]
        public void LoadingASlotAppliesItAndLoadsTheLevel()
        {
            // the first car driven in at the motel, and the game quit at home
            GarageTests.FreeGarage();
            ToTheRoad();
            Run(0.5f);
            // The motel trigger is fired by hand with the player's car collider, and the balance
            // read after it is the one the quit must keep.
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", GM.Instance.Player.car.GetComponentInChildren<Collider>());
            Run(0.1f);
            double balance = Profile.balance;
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("MainMenu/Quit");
            GarageTests.Click("Popup/Answer2");

            // Restart is told not to save, so what the checks below find is what the quit stored.
            Restart(save: false);
            Assert.Equal("Redland", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Assert.Equal("Ann", GM.Instance.Player.Name);
            Assert.Equal(balance, Profile.balance);
            // out of the home again, as the player leaves it
            GarageTests.Click("HomeUI/LeaveHome");
        }

        [Fact]
        public void OldSavesAreUpgradedAndPreReleaseStoresWiped()
        {
            // A version 9 slot written by hand: the balance as a float, and one car whose part 7
            // carries a tire name that the upgrade must rename.
            SaveManager store = Profile.Instance.saveManager;
            store.SetString("p1.name", "Ed");
            store.SetInt("p1.version", 9);
            store.SetFloat("p1.balance", 750.5f);
            store.SetDouble("p1.time", 100.0);
            var part = new VProp();
            part.SetString("id", "Tire");
            part.SetString("name", "DragTire340x29R20");
            store.SetString("p1.carlist", "Car1");
            store.SetString("p1.Car1", "Pickup,7");
            store.SetByteArray("p1.7", part.Serialize());

            // Loading slot 1 upgrades it: the version becomes 15 and the balance is stored again
            // as a double. 750.5 passes through the float exactly because it is a whole number
            // plus one half. A copy of the old store is left as savegame.dat.v9.
            Profile.Instance.LoadProfile(1);

            Assert.Equal(15, store.GetInt("p1.version", 0));
            Assert.Equal(BinaryTypes.Double, store.GetTypeOfKey("p1.balance"));
            Assert.Equal(750.5, Profile.balance);
            part.Deserialize(store.GetByteArray("p1.7"));
            Assert.Equal("SlickTire340x29R20", part.GetString("name", ""));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "savegame.dat.v9")));

            // With build.version at 0.9.7, CheckBuildVersion clears the store, as the missing
            // p1.name shows.
            store.SetString("build.version", "0.9.7");
            Profile.Instance.CheckBuildVersion();
            Assert.False(store.HasKey("p1.name"));
        }

        [Fact]
        public void ANewSlotTakesNoMissionProgressFromTheSlotLoadedBefore()
        {
            // slot 1's tutorial skipped: a mission ended, and the time it ended kept
            GarageTests.NewProfile(false);
            // Slot 1 must carry a mission time first, or a clean slot 2 would prove nothing.
            Assert.True(MissionControl.Instance.LastMissionTime > 0.0);
            Profile.Instance.CreateProfile(2);
            Assert.Empty(MissionControl.Instance.completedMissions);
            // The default of -1 tells a missing key apart from a stored 0.
            Assert.Equal(0.0, Profile.Instance.saveManager.GetDouble("p2.lastMissionTime", -1));
        }
        [Fact]
        public void MissionRecordsSavedWhereTheDecimalSeparatorIsACommaSurviveARestart()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes one and a half as 1,5, not 1.5; the finally puts the culture back so
            // the tests after this one keep their own.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // the tutorial skipped: a mission ended, and the time it ended kept
                GarageTests.NewProfile(false);
                Mission.SaveData ended = MissionControl.Instance.completedMissions["Tutorial"];
                Restart();
                // lastEnd must come back after Restart to within 3 decimal places.
                Assert.Equal(ended.lastEnd, MissionControl.Instance.completedMissions["Tutorial"].lastEnd, 3);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
        [Fact]
        public void AVersion3SaveHasItsShopProductsInTheGarageMadeIntoParts()
        {
            SaveManager store = Profile.Instance.saveManager;
            store.SetString("p1.name", "Ivy");
            // A version 3 slot whose garage storage holds pending shop products.
            store.SetInt("p1.version", 3);
            store.SetString("p1.parking.garage", "storagePending=PART0037,PART0053");

            Profile.Instance.LoadProfile(1);

            // After the upgrade the storage holds part serials, which VFactory resolves, in the
            // order stored, to a Radiator and a Turbo.
            Assert.Equal(15, store.GetInt("p1.version", 0));
            string[] stored = ParkingManager.Instance.GetParkingHouse("garage").storage.Split(',');
            Assert.Equal(new[] { "Radiator", "Turbo" }, System.Array.ConvertAll(stored, serial => VFactory.Instance.GetPart(int.Parse(serial)).name));
        }
    }
}
