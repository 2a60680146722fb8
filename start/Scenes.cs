using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

namespace DirtyRace.Start
{
    /// <summary>
    /// The root objects of each scene, made as the engine would load them from the scene file:
    /// the game's own components with the inspector values the code reads.
    /// </summary>
    public static class Scenes
    {
        public static void Create(string scene)
        {
            switch (scene)
            {
                case "Start":
                    new GameObject("GM").AddComponent<GM>();
                    var startGame = new GameObject("StartGame");
                    startGame.SetActive(false);
                    startGame.AddComponent<StartGame>().languages = new[] { Language.ENG, Language.AUS };
                    startGame.SetActive(true);
                    break;
                case "Redland":
                    var gameController = new GameObject("GameController");
                    gameController.SetActive(false);
                    var controller = gameController.AddComponent<GameController>();
                    controller.player = gameController.AddComponent<PlayerController>();
                    controller.driveMode = new GameObject("DriveMode");
                    controller.garageMode = new GameObject("GarageMode");
                    gameController.SetActive(true);
                    CreateMapIcon("MapIcon", "Map");
                    CreateMapIcon("HelpIcon", "Help");
                    var garage = new GameObject("Garage").transform;
                    for (int i = 0; i < 11; i++)
                    {
                        var place = new GameObject("garage_" + i).transform;
                        place.SetParent(garage);
                        place.position = new Vector3(i * 4f, 0f, 0f);
                    }
                    // the roadside places of tow jobs, a kilometre apart along the road
                    string[] towPlaces = System.Enum.GetNames(typeof(Map.TowPlaces));
                    for (int i = 0; i < towPlaces.Length; i++)
                    {
                        new GameObject(towPlaces[i]).transform.position = new Vector3(0f, 0f, 1000f * (i + 1));
                    }
                    CreateSky();
                    CreateScenery();
                    Place("UI/Game", "Game");
                    Place("World/PetrolStationBoard", "PetrolStationBoard");
                    CreateRacing();
                    CreateHome();
                    break;
            }
        }

        /// <summary>
        /// An icon on the garage wall that opens the window of eventName when clicked.
        /// </summary>
        private static void CreateMapIcon(string name, string eventName)
        {
            var icon = new GameObject(name);
            icon.SetActive(false);
            icon.AddComponent<MeshCollider>();
            var mapIcon = icon.AddComponent<MapIcon>();
            mapIcon.eventName = eventName;
            mapIcon.icon = icon.AddComponent<SpriteRenderer>();
            icon.SetActive(true);
        }

        /// <summary>
        /// The sky, the camera with its post-processing, the time of day with its day and night
        /// looks, and the clocks: the wall clock in the garage and the one on the HUD.
        /// </summary>
        private static void CreateSky()
        {
            new GameObject("EnviroSky").AddComponent<EnviroSky>();

            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<PostProcessingBehaviour>().profile = Look(0.5f, 1.1f, 0.2f);

            var tod = new GameObject("TimeOfDayManager");
            tod.SetActive(false);
            var manager = tod.AddComponent<TimeOfDayManager>();
            manager.profileDay = Look(0.5f, 1.1f, 0.2f);
            manager.profileNight = Look(1.5f, 0.8f, 0.45f);
            manager.profileGarageDay = Look(0.3f, 1f, 0.15f);
            manager.profileGarageNight = Look(0.8f, 0.9f, 0.3f);
            tod.SetActive(true);

            var clock = new GameObject("GarageClock");
            clock.SetActive(false);
            foreach (string hand in new[] { "HoursHandle", "MinutesHandle" })
            {
                new GameObject(hand).AddComponent<MeshRenderer>().transform.SetParent(clock.transform, false);
            }
            foreach (string digit in new[] { "h1", "h2", "m1", "m2" })
            {
                new GameObject(digit).AddComponent<TextMesh>().transform.SetParent(clock.transform, false);
            }
            clock.AddComponent<Clock>();
            clock.SetActive(true);

            var hud = new GameObject("HUD");
            hud.SetActive(false);
            new GameObject("Clock").AddComponent<Text>().transform.SetParent(hud.transform, false);
            hud.AddComponent<ClockText>();
            hud.SetActive(true);
        }

        /// <summary>
        /// The race game mode with the tracks it takes the player to, each with its lobby camera.
        /// </summary>
        private static void CreateRacing()
        {
            var racing = new GameObject("Racing").AddComponent<Racing>();
            racing.mode = GameController.Mode.RACE;
            racing.trackID = "Redland";
            racing.carPosition = new GameObject("RaceCarPosition").transform;
            racing.tracks = new[]
            {
                new RaceTracks { ID = "Redland", lobbyCamera = "LobbyRedland" },
                new RaceTracks { ID = "Gutta", lobbyCamera = "LobbyGutta" }
            };
        }

        /// <summary>
        /// The home game mode: the motel room, with the car's way out, the camera's pose in bed and
        /// the room's light.
        /// </summary>
        private static void CreateHome()
        {
            var homeMode = new GameObject("HomeMode").AddComponent<HomeMode>();
            homeMode.mode = GameController.Mode.HOME;
            homeMode.homeID = "motel";
            var home = new GameObject("Motel").AddComponent<Home>();
            home.transform.SetParent(homeMode.transform);
            home.id = "motel";
            home.exitPosition = new GameObject("ExitPosition").transform;
            home.exitPosition.SetParent(home.transform);
            home.exitPosition.position = new Vector3(20f, 0f, 60f);
            home.cameraSleepPosition = new GameObject("CameraSleepPosition").transform;
            home.cameraSleepPosition.SetParent(home.transform);
            home.cameraSleepPosition.position = new Vector3(22f, 1f, 64f);
            var light = new GameObject("Light");
            light.AddComponent<Light>();
            light.transform.SetParent(home.transform);
            home.lights = new[] { light };
            homeMode.homes.Add(home);
        }

        /// <summary>
        /// A post-processing profile: bloom, contrast and vignette strength.
        /// </summary>
        private static PostProcessingProfile Look(float bloom, float contrast, float vignette)
        {
            var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            var bloomSettings = profile.bloom.settings;
            bloomSettings.bloom.intensity = bloom;
            bloomSettings.bloom.threshold = 1.1f;
            bloomSettings.bloom.softKnee = 0.5f;
            bloomSettings.bloom.radius = 4f;
            profile.bloom.settings = bloomSettings;
            var grading = profile.colorGrading.settings;
            grading.basic.contrast = contrast;
            grading.basic.saturation = 1f;
            grading.tonemapping.neutralWhiteLevel = 5.3f;
            grading.tonemapping.neutralWhiteClip = 10f;
            profile.colorGrading.settings = grading;
            var vignetteSettings = profile.vignette.settings;
            vignetteSettings.intensity = vignette;
            vignetteSettings.smoothness = 0.2f;
            vignetteSettings.roundness = 1f;
            profile.vignette.settings = vignetteSettings;
            return profile;
        }

        /// <summary>
        /// The terrain and the content manager that sets its detail by quality and shows or hides
        /// scenery by game mode.
        /// </summary>
        private static void CreateScenery()
        {
            var terrain = new GameObject("Terrain");
            terrain.AddComponent<Terrain>();
            terrain.AddComponent<ContentVisibility>();
            new GameObject("ContentManager").AddComponent<ContentManager>();
        }

        /// <summary>
        /// A prefab instance of the scene, named as in the scene.
        /// </summary>
        private static void Place(string prefab, string name)
        {
            Object.Instantiate(Resources.Load<GameObject>(prefab)).name = name;
        }
    }
}
