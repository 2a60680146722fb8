using System.Collections.Generic;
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
        /// <summary>
        /// Redland as the start program makes it, entered out on the road, where no mission is
        /// offered.
        /// </summary>
        private static void Level()
        {
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            DirtyRace.Start.Scenes.Create("Redland");
        }

        private static GameObject Icon(string eventName)
        {
            return GameObject.Find(eventName + "Icon");
        }

        private static bool Active(string path)
        {
            return EngineHost.FindByPath(path).activeInHierarchy;
        }

        [Fact]
        public void TheMapShowsPlacesByDiscoveryAndLockSwitchesRegionsAndTravels()
        {
            Level();
            GameObject mapIcon = Icon("Map");
            Icon("Help");
            Profile.Instance.Discover("Imalona");
            Profile.Instance.Discover("Gutta");
            RaceManager.Instance.Init(GM.Instance.Player);
            RaceManager.Instance.UnlockRace(Race.Mode.RACE, "Gutta", "race1");
            GM.Instance.Player.car = JALVIVIK.Vehicle.VFactory.Instance.CreateCar("Sedan", "Mine");

            mapIcon.SendMessage("OnMouseEnter");
            Assert.True(mapIcon.GetComponent<SpriteRenderer>().enabled);
            mapIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Single(Object.FindObjectsOfType<Map>());
            Assert.True(Active("Map/NoorduMap/Imalona/Locked"));
            Assert.False(Active("Map/NoorduMap/Imalona/Icon"));
            Assert.True(Active("Map/NoorduMap/Gutta/Icon"));
            // with the map open the icon takes no clicks, and a second Show makes no second map
            mapIcon.SendMessage("OnMouseEnter");
            Assert.False(mapIcon.GetComponent<SpriteRenderer>().enabled);
            UI("Show", "Map");
            Assert.Single(Object.FindObjectsOfType<Map>());

            UI("ChangeMap", "Boodja");
            Assert.True(Active("Map/DoogaMap/BoodjaLake/Unknown"));
            Assert.False(Active("Map/NoorduMap"));
            UI("ChangeMap", "Noordu");
            Assert.True(Active("Map/NoorduMap") && !Active("Map/DoogaMap"));

            // busy: the map stays; a locked track's icon takes no click
            GM.Instance.Player.Busy = true;
            UI("Go", "Gutta");
            Assert.Single(Object.FindObjectsOfType<Map>());
            GM.Instance.Player.Busy = false;
            Assert.False(EngineHost.Click(EngineHost.FindByPath("Map/NoorduMap/Imalona/Icon")));
            UI("Hide", "Map");
            Run(0.1f);
            Assert.Empty(Object.FindObjectsOfType<Map>());

            var events = new List<string>();
            GM.GameEvent record = (name, data) => events.Add(name);
            GM.OnUIEvent += record;
            UI("Show", "Map");
            UI("Backyard");
            GM.OnUIEvent -= record;
            Assert.Contains("Race", events);
            UI("Show", "Map");
            UI("Go", "Gutta");
            Run(0.1f);
            Assert.Equal("Gutta", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AMissionForbiddingButtonsOrAPlayerWithoutACarBlocksTheMapIconButNotHelp()
        {
            Level();
            GameObject mapIcon = Icon("Map");
            GameObject helpIcon = Icon("Help");
            mapIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Empty(Object.FindObjectsOfType<Map>());
            helpIcon.SendMessage("OnMouseEnter");
            Assert.True(helpIcon.GetComponent<SpriteRenderer>().enabled);
            helpIcon.SendMessage("OnMouseDown");
            Run(0.1f);
            Assert.Equal("Help", TextAt("Help/Title"));
            UI("NewMechanicMode", "Paint");
            Assert.False(mapIcon.GetComponent<MeshCollider>().enabled);
            UI("NewMechanicMode", "Normal");
            Assert.True(mapIcon.GetComponent<MeshCollider>().enabled);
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
