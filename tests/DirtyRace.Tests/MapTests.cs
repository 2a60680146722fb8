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

            // busy: the map stays; a locked track: the map closes and no level loads
            GM.Instance.Player.Busy = true;
            UI("Go", "Gutta");
            Assert.Single(Object.FindObjectsOfType<Map>());
            GM.Instance.Player.Busy = false;
            UI("Go", "Imalona");
            Run(0.1f);
            Assert.Empty(Object.FindObjectsOfType<Map>());
            Assert.NotEqual("Imalona", SceneManager.GetActiveScene().name);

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
    }
}
