/*
 * Drives the game's title, profile, garage, road and race windows the way a player would, by
 * clicking objects found by their hierarchy path and pressing Escape, and checks which windows
 * show and what their texts say. Each input helper advances the engine after the input, so that a
 * following assertion sees the state the input produced. Most tests start from `Level`, which
 * reaches a profile whose first car's mission is done, closes the mission board and leaves the
 * player driving on the road. The singletons `GM.Instance`, `Profile.Instance` and the save store
 * carry state from one step of a test to the next.
 */
using System.Linq;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The windows' buttons, the menus the menu button opens and the messages, as a player clicks
    /// and presses Escape.
    /// </summary>
    public class MenuTests : Game
    {
        private static void Click(string path)
        {
            // Steps one frame of 1/60 s after the click, so that the clicked button's handler has
            // run before the caller checks the UI.
            EngineHost.Click(EngineHost.FindByPath(path));
            EngineHost.Step(1f / 60f);
        }

        private static void Escape()
        {
            // One frame after the key press gives the game a frame in which to read the Escape key
            // and open or close a window.
            Input.PressKey(KeyCode.Escape);
            EngineHost.Step(1f / 60f);
        }

        /// <summary>
        /// A click on the map on the garage wall.
        /// </summary>
        private static void OpenMap()
        {
            // Invokes the icon's `OnMouseDown` handler directly by message rather than through a
            // pointer hit, then steps 0.1 s so the map window can appear.
            GameObject.Find("MapIcon").SendMessage("OnMouseDown");
            EngineHost.Step(0.1f);
        }

        private static int Popups()
        {
            // Counts every live `Popup` component in the scene, so 0 means each confirmation
            // question has closed and 1 means exactly one is open.
            return Object.FindObjectsOfType<Popup>().Length;
        }

        /// <summary>
        /// A new profile's first car bought from the newspaper and its mission done and read on
        /// the mission board, then out on the road.
        /// </summary>
        private static CarLogic Level()
        {
            RaceTests.FirstCarDone();
            // Escape opens the race menu after the first car's race, and its Garage button takes
            // the player home before the mission board is read and closed.
            Escape();
            Click("RaceMenu/Garage");
            Run(0.5f);
            GarageTests.Click("Garage/MissionBoard");
            Escape();
            ToTheRoad();
            // Five seconds on the road before the player's current car is returned to the test.
            Run(5f);
            return GM.Instance.Player.car;
        }

        [Fact]
        public void CreateStaysOffWithoutANameAndTheMissionNotepadGivesHelpAndGivesWayToTheMap()
        {
            Boot();
            Run(1.2f);
            Click("GameTitle/Panel/Language/Next");
            Click("GameTitle/Panel/Start");
            // With no name typed, `AnswerB` must leave the profile window open and create no
            // profile in slot 2.
            Click("GameProfile/Slots/Profile2");
            Click("GameProfile/AnswerB");
            Assert.True(Shown("GameProfile"));
            Assert.False(Profile.Instance.IsProfileExists(2));

            Input.TypeText("Ann");
            Run(0.1f);
            Click("GameProfile/AnswerB");
            // The typed name is saved under the key of the clicked slot, so `Profile2` writes to
            // "p2.name".
            Assert.Equal("Ann", new SaveManager().GetString("p2.name", ""));
            Click("Intro/Continue");
            Input.PressKey(KeyCode.Space);
            Run(0.2f);
            Assert.Equal(GameController.Mode.GARAGE, GM.Instance.gameController.ActiveMode);

            Click("Game/Canvas/Dialogs/DialogBox/Action2");
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            Run(3f);
            // Charlie's instructions read, the notepad's help says the step's again
            for (int i = 0; i < 5 && Shown("SpeechBubble"); i++)
            {
                Click("Game/Canvas/Dialogs/SpeechBubble");
                Run(0.1f);
            }
            Assert.False(Shown("SpeechBubble"));
            UI("Show", "MissionInfo");
            Click("MissionInfo/Help");
            Run(0.1f);
            Assert.Equal("Buy the marked car in the newspaper.", TextAt("Game/Canvas/Dialogs/SpeechBubble/Message"));
            // Showing the map must hide the mission notepad, so only one of the two windows is
            // open at a time.
            UI("Show", "Map");
            Assert.True(Shown("Map"));
            Assert.False(Shown("MissionInfo"));
        }

        [Fact]
        public void EveryWindowsButtonsDoTheirJobs()
        {
            CarLogic car = Level();
            OpenMap();
            Click("Map/Regions/Boodja");
            Assert.True(Shown("DoogaMap"));
            Click("Map/Close");
            Assert.Null(Object.FindObjectOfType<Map>());

            UI("Show", "Newspaper");
            string first = TextAt("Newspaper/PageLeft");
            Click("Newspaper/Next");
            // Next turns two pages at once, so a left page of "4" becomes "6"; `int.Parse` needs
            // the page label to hold only a number.
            Assert.Equal((int.Parse(first) + 2).ToString(), TextAt("Newspaper/PageLeft"));
            Click("Newspaper/Prev");
            Assert.Equal(first, TextAt("Newspaper/PageLeft"));
            // The first Escape closes the newspaper and the second opens the main menu.
            Escape();

            Escape();
            Click("MainMenu/Settings");
            Click("Options/Scroll/Content/Controls/ResetToDefaults");
            Assert.Equal("Set all controls back to their defaults?", TextAt("Popup/Text"));
            // Answering the reset question with `Answer1` must close the popup and leave none
            // behind.
            Click("Popup/Answer1");
            Assert.Equal(0, Popups());
            Click("Options/Close");
            Assert.False(Shown("Options"));
            Escape();
            Assert.False(Shown("MainMenu"));

            UI("Show", "Notepad");
            Click("Notepad/Tabs/Item");
            Click("Notepad/Tabs/Problems");
            // One tuple compares all three tab panels at once: only the problems panel is visible
            // after the last tab click.
            Assert.Equal((false, true, false), (Shown("Notepad/Checklist"), Shown("Notepad/Problems"), Shown("Notepad/Item")));

            // a second car, the cheapest, bought (the paper opens at the parts' page last read), the car card's
            // select button takes the player's next car, round to the last
            UI("Show", "Newspaper");
            // The paper reopens at the page last read, so Prev returns from the parts page to the
            // car pages.
            Click("Newspaper/Prev");
            EngineHost.Click(EngineHost.FindByPath("Newspaper/Pages/LayoutCars/AdvSlots").GetComponentsInChildren<AdvertTemplate>()
                .Where(a => GM.Instance.Newspaper.Get(a.id).status == Ad.Status.Available).OrderBy(a => GM.Instance.Newspaper.Get(a.id).price).First().gameObject);
            Click("Dialog_Newspaper_Car/Buy");
            Escape();
            CarLogic second = GM.Instance.Player.car;
            Assert.NotEqual(car, second);
            UI("Show", "CarInfo");
            // With two cars, each Select moves to the player's next car and wraps around, so the
            // selection goes from the second car to the first and back.
            Click("CarInfo/Panel/CardCar/Select");
            Assert.Equal(car, GM.Instance.Player.car);
            Click("CarInfo/Panel/CardCar/Select");
            Assert.Equal(second, GM.Instance.Player.car);
        }

        [Fact]
        public void ASecondDeleteLeavesOnePopupThatNoCloses()
        {
            SaveManager store = Profile.Instance.saveManager;
            // The save store is filled before `Boot`, so the title screen finds an existing
            // profile named "Bo" in slot 1.
            store.SetInt("selectedIndex", 1);
            store.SetString("p1.name", "Bo");
            store.SetInt("p1.version", 15);
            Boot();
            Run(1.2f);
            Click("GameTitle/Panel/Start");
            Click("GameProfile/AnswerA");
            Click("GameProfile/AnswerA");
            // A second delete click while the question is open must not stack a second popup.
            Assert.Equal(1, Popups());
            Click("Popup/Answer1");
            Assert.Equal(0, Popups());
            // Escape closes the delete question like the no answer does, and the slot keeps its
            // name.
            Click("GameProfile/AnswerA");
            Escape();
            Assert.Equal(0, Popups());
            Assert.Equal("Bo", TextAt("GameProfile/Slots/Profile1"));
            Click("GameProfile/AnswerA");
            Click("Popup/Answer2");
            // Only the confirming `Answer2` deletes the profile, after which the slot reads
            // "empty".
            Assert.Equal("empty", TextAt("GameProfile/Slots/Profile1"));
        }

        [Fact]
        public void HelpOpensFromItsIconAndClosesEachTime()
        {
            Level();
            // Two rounds check that the help window opens again after it has been closed.
            for (int i = 0; i < 2; i++)
            {
                GameObject.Find("HelpIcon").SendMessage("OnMouseDown");
                EngineHost.Step(0.1f);
                Assert.Equal("Help", TextAt("Help/Title"));
                Click("Help/Close");
                // Close removes the help window from the hierarchy rather than just hiding it, so
                // the path lookup returns null.
                Assert.Null(EngineHost.FindByPath("Help"));
            }
        }

        [Fact]
        public void EscapeOpensTheMenuOfTheGameModeAtHomeOnTheRoadAndInARace()
        {
            // driven in at the motel
            CarLogic car = Level();
            // Sends the car body's collider to the motel's trigger as if the car had driven into
            // it, which switches the game to home mode.
            EngineHost.SendMessage(GameObject.Find("MotelSpot"), "OnTriggerEnter", car.body.transform.Find("body").GetComponent<Collider>());
            Assert.Equal(GameController.Mode.HOME, GM.Instance.gameController.ActiveMode);
            Escape();
            Assert.True(Shown("MainMenu"));
            Escape();
            Assert.False(Shown("MainMenu"));

            Click("HomeUI/LeaveHome");
            Assert.Equal(GameController.Mode.DRIVE, GM.Instance.gameController.ActiveMode);
            Escape();
            // On the road the main menu pauses the game with a time scale of 0, and closing it
            // restores the scale to 1.
            Assert.Equal((true, 0f), (Shown("MainMenu"), Time.timeScale));
            Escape();
            Assert.Equal((false, 1f), (Shown("MainMenu"), Time.timeScale));

            OpenMap();
            Click("Map/Backyard");
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Escape();
            Assert.True(Shown("RaceMenu"));
            Click("RaceMenu/Menu");
            Assert.True(Shown("MainMenu"));
            Escape();
            // Escape from the main menu opened out of the race menu returns to the race menu,
            // which stays open until Resume.
            Assert.Equal((false, true), (Shown("MainMenu"), Shown("RaceMenu")));
            Click("RaceMenu/Resume");
            Assert.Equal((false, 1f), (Shown("RaceMenu"), Time.timeScale));
        }

        [Fact]
        public void QuitInTheGaragesMenuSavesAndQuitsAndNoOnlyClosesTheQuestion()
        {
            // the menu button answers Charlie's question, then closes the notepad it brings, then
            // opens the menu
            PlayerCarTests.NewProfile();
            // The first Escape answers Charlie's question and brings up the notepad, the second
            // closes the notepad and the third opens the menu.
            Escape();
            Run(0.5f);
            Assert.Equal((false, true), (Shown("DialogBox"), Shown("MissionInfo")));
            Escape();
            Assert.False(Shown("MissionInfo"));
            Escape();
            Assert.True(Shown("MainMenu"));
            Click("MainMenu/Quit");
            Assert.Equal("Do you really want to quit? Your game is saved.", TextAt("Popup/Text"));
            Click("Popup/Answer1");
            // `Answer1` only closes the question: the menu stays open and no quit is requested.
            Assert.Equal((0, true, false), (Popups(), Shown("MainMenu"), Application.QuitRequested));

            Click("MainMenu/Quit");
            Click("Popup/Answer2");
            Assert.True(Application.QuitRequested);
            // Quitting saves the profile, so the stored time equals the profile's current time.
            Assert.Equal(Profile.time, new SaveManager().GetDouble("p1.time", 0.0));
        }

        [Fact]
        public void ATrackRaceShowsItsMessagesInTheRaceBoxAndAStreetRaceInTheRoadsBox()
        {
            CarLogic car = Level();
            OpenMap();
            Click("Map/Backyard");
            Click("RaceLobby/Cards/Redland speed trap");
            EngineHost.Step(0.1f);
            Click("Game/Canvas/Dialogs/DialogBox/Action1");
            Assert.Equal("Beat the speed limit at the speed trap!", TextAt("Game/Canvas/Messages/MessageBoxRace"));
            // On the track the mission text appears in the race box, and the road's message box
            // stays hidden.
            Assert.False(Shown("Messages/MessageBox"));
            Run(3.5f);

            Collider body = car.body.transform.Find("body").GetComponent<Collider>();
            Transform race = RaceManager.Instance.Race.transform;
            // Entering CP2 before the start gate is out of order and produces the
            // missed-checkpoint message.
            EngineHost.SendMessage(race.Find("CP2").gameObject, "OnTriggerEnter", body);
            EngineHost.Step(0.1f);
            Assert.Equal("Checkpoint missed!", TextAt("Game/Canvas/Messages/MessageBoxRace"));
            // Passing the gates in order, half a second apart, finishes the race.
            foreach (string gate in new[] { "Start", "CP1", "CP2" })
            {
                EngineHost.SendMessage(race.Find(gate).gameObject, "OnTriggerEnter", body);
                EngineHost.Step(0.5f);
            }
            Assert.Equal("Race finished", TextAt("Game/Canvas/Messages/MessageBoxRace"));

            // back on the road the messages go to its box again: a street race there, which the
            // opponent finishes first
            Run(4.1f);
            Escape();
            Click("RaceMenu/LeaveTrack");
            EngineHost.SendMessage(GameObject.Find("StreetRaceSpot"), "OnTriggerEnter", body);
            EngineHost.Step(0.1f);
            RaceTests.Answer("$100.00");
            Run(3.1f);
            Driver npc = RaceManager.Instance.Race.drivers.Find(d => !d.isPlayer);
            RaceTests.Drive(180f, false, RaceTests.Gates(npc, "Start", "CP1", "Finish"));
            // After the street race the road's box shows again and the race box is hidden.
            Assert.Equal((true, false), (Shown("Messages/MessageBox"), Shown("Messages/MessageBoxRace")));
        }

        [Fact]
        public void TheNewspaperShowsEachAdOnceHoweverOftenItIsOpened()
        {
            Level();
            UI("Show", "Newspaper");
            // The child count of the parts column is taken before the paper is reopened, so it can
            // be compared with the count afterwards.
            int inColumn = EngineHost.FindByPath("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1").transform.childCount;
            for (int i = 0; i < 3; i++)
            {
                Escape();
                // Escape closes the newspaper without also opening the main menu.
                Assert.Equal((false, false), (Shown("Newspaper"), Shown("MainMenu")));
                UI("Show", "Newspaper");
            }
            // After three reopenings the used-car slot still holds one ad and the parts column has
            // as many children as before, so reopening adds no duplicates.
            Assert.Equal(1, EngineHost.FindByPath("Newspaper/Pages/LayoutCars/AdvSlots/Used1").transform.childCount);
            Assert.Equal(inColumn, EngineHost.FindByPath("Newspaper/Pages/LayoutCarsParts/AdvSlots/Column1").transform.childCount);
        }
    }
}
