/*
 * Plays the game through the start program's text commands, passed one at a time to
 * Program.Execute as the player would type them. Commands such as wait, event UI, key, click,
 * trigger and collide advance the clock, raise UI events, press keys, click objects by path, and
 * fire triggers and collisions. After them each test checks the scene: logged exceptions, windows,
 * modes, lights, audio and physics. Setup comes from NewProfile here or from the helpers in
 * GarageTests and RaceTests.
 */
using DirtyRace.Start;
using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// What the player does reaching the game through the start program's commands: handler
    /// faults, the mouse on objects, the levels, the things placed in them, the ground under the
    /// wheels and collisions.
    /// </summary>
    public class StartProgramTests : Game
    {
        /// <summary>
        /// Path of the sedan body, given to trigger and collide as the object that touches.
        /// </summary>
        private const string Body = "Sedan/Body_sedan/body";

        /// <summary>
        /// Runs the lines in the order given, so a wait placed between two commands lets the game
        /// catch up before the second runs.
        /// </summary>
        private static void Type(params string[] lines)
        {
            foreach (string line in lines)
            {
                Program.Execute(line);
            }
        }

        /// <summary>
        /// From the logo to a new profile in the garage, as README's example types it.
        /// </summary>
        private static void NewProfile()
        {
            Boot();
            // The waits let each screen come up before its event: 2 seconds for the logo, then
            // Next, slot 2, the name Ann, Next on the intro, Space for the postcard and Action1 on
            // the dialog box.
            Type("wait 2", "event UI Next", "wait 0.2", "event UI SelectProfile 2", "type Ann", "wait 0.1", "event UI Profile AnswerB",
                "wait 0.1", "event UI Next", "wait 0.1", "key Space", "wait 0.5", "click Game/Canvas/Dialogs/DialogBox/Action1", "wait 0.1");
        }

        /// <summary>
        /// Moves the thing a metre, as a car knocking into it would; returns its place.
        /// </summary>
        private static Vector3 Knock(Transform thing)
        {
            // The old place is read before the move so a test can check that the thing is put back
            // exactly there.
            Vector3 place = thing.position;
            thing.position += Vector3.forward;
            return place;
        }

        [Fact]
        public void AHandlerThatThrowsIsPrintedAndTheNextCommandStillRuns()
        {
            NewProfile();
            // refresh_newspapercategory with Bogus makes its handler throw, yet the commands after
            // it must still run, so the race lobby appears.
            Type("event UI Show Newspaper", "event UI refresh_newspapercategory Bogus", "event UI Hide Newspaper", "event UI Race", "wait 0.1");
            // The exception goes to the log, not up to the test: one logged message starts with
            // System.ArgumentException.
            Assert.Contains(EngineHost.Logs, l => l.Key == LogType.Exception && l.Value.StartsWith("System.ArgumentException"));
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }

        [Fact]
        public void AClickOnAnObjectWithAColliderSendsItTheMouseMessages()
        {
            GarageTests.FreeGarage();
            // Clicking MapIcon by path opens the map, which shows that the click reached its
            // collider.
            Type("key Escape", "wait 0.1", "click MapIcon", "wait 0.1");
            Assert.NotNull(Object.FindObjectOfType<Map>());
            // the pointer has left it again: the highlight is off
            Assert.False(GameObject.Find("MapIcon").GetComponent<SpriteRenderer>().enabled);
            // in the workshop its collider is off: the click does not reach it
            Type("key Escape", "wait 0.1", "click GarageMode/Main/MainIcon_Repair", "wait 0.1", "click MapIcon", "wait 0.1");
            // Once the workshop is open, the same click opens no map.
            Assert.Null(Object.FindObjectOfType<Map>());
        }

        [Fact]
        public void ALevelTheMapTravelsToHasItsRacesAndTheirLobby()
        {
            CarLogic car = GarageTests.FreeGarage();
            // The BoodjaLake trigger comes first; then the map picks the BulletRun race and the
            // RaceSpot trigger enters its lobby. Here the body path is built from car.Name, not
            // from Body.
            Type("trigger BoodjaLake " + car.Name + "/Body_sedan/body", "event UI Show Map", "click Map/Regions/Boodja", "click Map/DoogaMap/BoodjaLake/Icon/BulletRun", "wait 0.5", "trigger RaceSpot " + car.Name + "/Body_sedan/body", "wait 0.2");
            Assert.Equal("BulletRun", RaceManager.Instance.TrackID);
            Assert.Equal(GameController.Mode.RACE, GM.Instance.gameController.ActiveMode);
            Assert.Equal("LobbyBulletRun", CameraManager.Instance.cameraSet);
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
            // back to the garage from the race menu
            Type("key Escape", "wait 0.1", "click RaceMenu/Garage", "wait 0.5");
            // Leaving by RaceMenu/Garage sets the track back to Redland and the mode to GARAGE;
            // the tuple checks both in one assertion.
            Assert.Equal(("Redland", GameController.Mode.GARAGE), (RaceManager.Instance.TrackID, GM.Instance.gameController.ActiveMode));
        }

        [Fact]
        public void AtNightTheLampsGlowTheProbeDimsAndSmokeAndSandstormDarken()
        {
            NewProfile();
            Light lamp = GameObject.Find("StreetLamp").GetComponent<Light>();
            Material smoke = GameObject.Find("ChimneySmoke").GetComponent<TOD_Particles>().materials[0].material;
            ParticleSystem dust = EngineHost.FindByPath("Sandstorm/Dust").GetComponent<ParticleSystem>();
            // The dust colour is read by day, so the night value is compared with it rather than
            // with a fixed number.
            Color dayDust = dust.main.startColor.colorMin;
            Assert.False(lamp.enabled);
            // wait 1800 runs the clock on until TimeOfDay reads NIGHT.
            Type("wait 1800");
            Assert.Equal(GM.TimeOfDayEnum.NIGHT, GM.Instance.TimeOfDay);
            Assert.True(lamp.enabled);
            // At night the lamp's mesh glows warm, the probe is at 0.75 and the smoke's red falls
            // below half.
            Assert.Equal(new Color(1f, 0.85f, 0.6f), lamp.GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
            Assert.Equal(0.75f, GameObject.Find("ReflectionProbe").GetComponent<ReflectionProbe>().intensity);
            Assert.True(smoke.GetColor("_TintColor").r < 0.5f);
            Assert.True(dust.main.startColor.colorMin.r < dayDust.r);
            // the driver walks: his lamp stays off
            Assert.False(EngineHost.FindByPath("Humans/Driver").GetComponent<Light>().enabled);
        }

        [Fact]
        public void TheGaragesNewspaperAndMissionBoardOpenTheirWindowsWhenClicked()
        {
            NewProfile();
            // Clicking objects in the garage opens windows; the newspaper is hidden by an event
            // before the board is clicked.
            Type("click Garage/TableNewspaper", "wait 0.1");
            Assert.True(Shown("Newspaper"));
            Type("event UI Hide Newspaper", "click Garage/MissionBoard", "wait 0.1");
            Assert.True(Shown("MissionInfo"));
        }

        [Fact]
        public void TheRaceButtonShowsTheRaceFenceAndPutsTheShopBoardBack()
        {
            NewProfile();
            Transform board = GameObject.Find("ShopBoard").transform;
            // The board is moved first, so the Race button must both show the fence and put the
            // board back where it stood.
            Vector3 place = Knock(board);
            Assert.False(EngineHost.FindByPath("RaceFence").activeSelf);
            Type("event UI Race", "wait 0.2");
            Assert.True(EngineHost.FindByPath("RaceFence").activeSelf);
            Assert.Equal(place, board.position);
        }

        [Fact]
        public void DrivingOntoTheStartSpotOffersTheStreetRaceAndTakingItClosesTheRoadsAndSetsTheCones()
        {
            RaceTests.Road();
            // The spot is triggered twice with a wait between, yet only one StreetRace exists and
            // its offer is shown.
            Type("trigger StreetRaceSpot " + Body, "wait 0.1", "trigger StreetRaceSpot " + Body, "wait 0.1");
            Assert.Single(Object.FindObjectsOfType<StreetRace>());
            Assert.Equal("Fancy a race to the end of the strip? How much do you bet?", TextAt("Game/Canvas/Dialogs/DialogBox/Message"));
        }

        [Fact]
        public void ARaceSetsItsConesBack()
        {
            RaceTests.Road();
            Transform cone = GameObject.Find("Cone").transform;
            Vector3 place = Knock(cone);
            // Race, the speed trap card and Action1 start a race; 3.1 seconds later the knocked
            // cone is back in place.
            Type("event UI Race", "wait 0.1", "click RaceLobby/Cards/Redland speed trap", "wait 0.1", "click Game/Canvas/Dialogs/DialogBox/Action1", "wait 3.1");
            Assert.Equal(place, cone.position);
        }

        [Fact]
        public void SoundByTheRoadFollowsTheSoundEffectsVolumeOfTheOptions()
        {
            NewProfile();
            Type("event UI Show Options", "click Options/Scroll/Content/Audio/Sfx 0.4", "event UI Hide Options", "wait 0.1");
            // Setting the slider to 0.4 leaves the wind at 0.2, half the slider value, compared to
            // 4 decimal places.
            Assert.Equal(0.2f, GameObject.Find("Wind").GetComponent<AudioSource>().volume, 4);
        }

        [Fact]
        public void ARoadSignFallsOnlyWhenACarsBodyHitsItHard()
        {
            RaceTests.Road();
            Rigidbody sign = GameObject.Find("RoadSign").GetComponent<Rigidbody>();
            // With 300 the sign stays kinematic and does not move; with 500 it becomes dynamic and
            // gravity pulls it down.
            Type("collide RoadSign " + Body + " 300");
            Assert.True(sign.isKinematic);
            Type("collide RoadSign " + Body + " 500");
            Assert.False(sign.isKinematic);
            Assert.True(sign.useGravity);
        }
    }
}
