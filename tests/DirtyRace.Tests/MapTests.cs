using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The region map opened from its icon on the garage wall: places unknown, locked or known,
    /// switching maps, travelling, and the help window.
    /// </summary>
    public class MapTests : Game
    {
        private static GameObject Icon(string eventName)
        {
            return GameObject.Find(eventName + "Icon");
        }

        private static bool Active(string path)
        {
            return EngineHost.FindByPath(path).activeInHierarchy;
        }

        /// <summary>
        /// The first car bought: the map opens once from its icon, switches regions, and stays while
        /// the player is busy filling the garage's petrol can at the pump.
        /// </summary>
        [Fact]
        public void TheMapOpensOnceFromItsIconSwitchesRegionsAndStaysWhileThePlayerIsBusy()
        {
            GarageTests.FreeGarage();
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GameObject mapIcon = Icon("Map");
            mapIcon.SendMessage("OnMouseEnter");
            Assert.True(mapIcon.GetComponent<SpriteRenderer>().enabled);
            mapIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Single(Object.FindObjectsOfType<Map>());
            // with the map open the icon takes no clicks, and a second Show makes no second map
            mapIcon.SendMessage("OnMouseEnter");
            Assert.False(mapIcon.GetComponent<SpriteRenderer>().enabled);
            UI("Show", "Map");
            Assert.Single(Object.FindObjectsOfType<Map>());

            GarageTests.Click("Map/Regions/Boodja");
            Assert.True(Active("Map/DoogaMap/BoodjaLake/Unknown"));
            Assert.False(Active("Map/NoorduMap"));
            GarageTests.Click("Map/Regions/Noordu");
            Assert.True(Active("Map/NoorduMap") && !Active("Map/DoogaMap"));

            // busy at the pump: the map stays
            EngineHost.Click(GameObject.Find("PetrolPump"));
            Run(0.1f);
            Assert.True(GM.Instance.Player.Busy);
            GarageTests.Click("Map/Backyard");
            Assert.Single(Object.FindObjectsOfType<Map>());
            UI("Hide", "Map");
            Run(0.1f);
            Assert.Empty(Object.FindObjectsOfType<Map>());
        }

        [Fact]
        public void AMissionForbiddingButtonsOrAPlayerWithoutACarBlocksTheMapIconButNotHelp()
        {
            // a new profile without a car
            GarageTests.NewProfile(false);
            GameObject mapIcon = Icon("Map");
            GameObject helpIcon = Icon("Help");
            mapIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Empty(Object.FindObjectsOfType<Map>());
            GarageTests.FirstCar();
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            helpIcon.SendMessage("OnMouseEnter");
            Assert.True(helpIcon.GetComponent<SpriteRenderer>().enabled);
            helpIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Equal("Help", TextAt("Help/Title"));
            // in the workshop the map icon takes no clicks
            Input.PressKey(KeyCode.Escape);
            GarageTests.Click("GarageMode/Main/MainIcon_Repair");
            Assert.False(mapIcon.GetComponent<MeshCollider>().enabled);
            GarageTests.Click("GarageMode/Service/ServiceIconBack");
            Assert.True(mapIcon.GetComponent<MeshCollider>().enabled);
        }
        /// <summary>
        /// A new profile without a car: the map shown by its Show still takes the player by the
        /// backyard to the race lobby.
        /// </summary>
        [Fact]
        public void WithoutACarTheMapsBackyardStillOpensTheRaceLobby()
        {
            GarageTests.NewProfile(false);
            UI("Show", "Map");
            GarageTests.Click("Map/Backyard");
            Assert.Empty(Object.FindObjectsOfType<Map>());
            Assert.NotNull(Object.FindObjectOfType<RaceLobby>());
        }

        /// <summary>
        /// The first car bought: its mission's marker is on the map the player sees first.
        /// </summary>
        [Fact]
        public void TheFirstCarsMissionIsMarkedOnTheNoorduMap()
        {
            GarageTests.FreeGarage();
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("MapIcon");
            Assert.True(Active("Map/NoorduMap/Markers/Redland"));
        }

        /// <summary>
        /// Out on the road from the backyard's track, the car drives to Gutta's and Boodja Lake's
        /// entries: Gutta is then known but locked, and Boodja Lake's strips can be travelled to.
        /// </summary>
        [Fact]
        public void APlaceIsKnownOnceTheCarReachesItsEntryAndOnlyAKnownOpenPlaceIsClicked()
        {
            JALVIVIK.Vehicle.CarLogic car = GarageTests.FreeGarage();
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("MapIcon");
            Assert.Equal((true, false), (Active("Map/NoorduMap/Gutta/Unknown"), Active("Map/NoorduMap/Gutta/Icon")));
            GarageTests.Click("Map/Regions/Boodja");
            Assert.False(EngineHost.Click(EngineHost.FindByPath("Map/DoogaMap/BoodjaLake/Icon/BulletRun")));
            GarageTests.Click("Map/Backyard");
            Input.PressKey(KeyCode.Escape);
            Run(0.1f);
            GarageTests.Click("RaceMenu/LeaveTrack");
            Assert.Equal((GameController.Mode.DRIVE, GameObject.Find("Backyard").transform.position), (GM.Instance.gameController.ActiveMode, car.transform.position));

            foreach (string entry in new[] { "Gutta", "BoodjaLake" })
            {
                EngineHost.SendMessage(GameObject.Find(entry), "OnTriggerEnter", car.GetComponentInChildren<Collider>());
            }
            UI("Show", "Map");
            Assert.Equal((false, true, false), (Active("Map/NoorduMap/Gutta/Unknown"), Active("Map/NoorduMap/Gutta/Locked"), Active("Map/NoorduMap/Gutta/Icon")));
            GarageTests.Click("Map/Regions/Boodja");
            GarageTests.Click("Map/DoogaMap/BoodjaLake/Icon/BulletRun");
            Assert.Equal("BulletRun", SceneManager.GetActiveScene().name);
        }
    }
}
