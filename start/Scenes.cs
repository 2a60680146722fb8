using JALVIVIK;
using JALVIVIK.AvatarExtensions.Driving;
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
                    CreateLevel(true, scene, "Gutta");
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
                    Place("World/PetrolStationBoard", "PetrolStationBoard");
                    // where the car comes out of the backyard track, and the places' entries,
                    // by the tow places named after them
                    new GameObject("Backyard").transform.position = new Vector3(12f, 0f, 10f);
                    foreach (string entry in new[] { "Imalona", "Gutta", "Yanagin", "BoodjaLake" })
                    {
                        Entry(entry, GameObject.Find(entry.Replace("Lake", "").ToUpperInvariant() + "_ENTRY").transform.position + new Vector3(20f, 0f, 0f));
                    }
                    CreateHome();
                    CreateRedlandRoadside(garage);
                    break;
                case "Imalona":
                case "Gutta":
                case "Yanagin":
                case "MountYanagin":
                case "DoogaMine":
                case "BulletRun":
                case "BoodjaLake400":
                case "BoodjaLake800":
                case "BoodjaLake1600":
                    CreateLevel(false, scene);
                    // the track's paddock, where the player drives in to its races
                    Spot("RaceSpot", new Vector3(0f, 0f, 20f), GameEventType.UI, "Race", "");
                    // where the car comes out of the tracks of the level, and the entries of its places
                    string[] arrivals = scene == "Yanagin" ? new[] { "YanaginForest" }
                        : scene == "DoogaMine" ? new[] { "BulletRun", "BoodjaLake400", "BoodjaLake800", "BoodjaLake1600" } : new string[0];
                    for (int i = 0; i < arrivals.Length; i++)
                    {
                        new GameObject(arrivals[i]).transform.position = new Vector3(-30f, 0f, 500f * (i + 1));
                    }
                    if (scene == "Yanagin" || scene == "DoogaMine")
                    {
                        Entry(scene == "Yanagin" ? "MountYanagin" : "DoogaMine", new Vector3(30f, 0f, 3000f));
                    }
                    break;
            }
        }

        /// <summary>
        /// What every level holds: the game controller with its modes (the garage mode, with its
        /// icons and the work on the car, only where there is a garage), the sky, the scenery, the
        /// game's windows, the race mode with the level's tracks (the first is the level's own)
        /// and the things by the road.
        /// </summary>
        private static void CreateLevel(bool garage, params string[] tracks)
        {
            var gameController = new GameObject("GameController");
            gameController.SetActive(false);
            var controller = gameController.AddComponent<GameController>();
            controller.player = gameController.AddComponent<PlayerController>();
            controller.driveMode = new GameObject("DriveMode");
            controller.garageMode = garage ? Place("World/GarageMode", "GarageMode") : null;
            gameController.SetActive(true);
            CreateSky();
            CreateScenery();
            Place("UI/Game", "Game");
            CreateRacing(tracks);
            CreateRoadside(tracks[0]);
            controller.player.avatar = GameObject.Find("Humans/Driver").GetComponent<DriverAnimator>();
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
        private static void CreateRacing(string[] tracks)
        {
            var racing = new GameObject("Racing").AddComponent<Racing>();
            racing.mode = GameController.Mode.RACE;
            racing.trackID = tracks[0];
            racing.carPosition = new GameObject("RaceCarPosition").transform;
            racing.tracks = System.Array.ConvertAll(tracks, id => new RaceTracks { ID = id, lobbyCamera = "Lobby" + id });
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
            // the motel's car park, where the player drives in to stay
            Spot("MotelSpot", new Vector3(20f, 0f, 55f), GameEventType.GAME, "Home", home.id);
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
        /// Along the road of every level: a street lamp whose light and glass glow at night, the
        /// reflection probe, the chimney smoke and the sandstorm tinted by the time of day, the
        /// walking driver under "Humans" with his lamp, the wind's sound, a road sign, a race cone
        /// put back when a race starts and the race fence shown only in races on this track.
        /// </summary>
        private static void CreateRoadside(string track)
        {
            Make<TOD_Light>("StreetLamp", new Vector3(8f, 0f, 30f), lamp =>
            {
                lamp.lightSource = lamp.gameObject.AddComponent<Light>();
                lamp.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                lamp.gameObject.AddComponent<TOD_Emission>().nightColor = new Color(1f, 0.85f, 0.6f);
            });
            Make<TOD_ReflectionProbe>("ReflectionProbe", new Vector3(0f, 2f, 10f), probe => probe.gameObject.AddComponent<ReflectionProbe>());
            var smoke = new Material(Shader.Find("Particles/Additive"));
            smoke.SetColor("_TintColor", Color.grey);
            Make<TOD_Particles>("ChimneySmoke", new Vector3(-20f, 6f, 40f), chimney =>
            {
                chimney.gameObject.AddComponent<ParticleSystem>();
                chimney.materials.Add(new TOD_MaterialProperty { material = smoke, dayColor = Color.white, nightColor = new Color(0.1f, 0.1f, 0.15f) });
            });
            Make<TOD_Sandstorm>("Sandstorm", new Vector3(0f, 0f, 600f), storm =>
            {
                new GameObject("Dust").AddComponent<ParticleSystem>().transform.SetParent(storm.transform, false);
                storm.startGradient2 = Gradient(new Color(0.25f, 0.12f, 0.08f), new Color(0.85f, 0.6f, 0.35f));
                storm.endGradient2 = Gradient(new Color(0.15f, 0.08f, 0.05f), new Color(0.7f, 0.45f, 0.25f));
            });
            var humans = new GameObject("Humans").transform;
            Make<TOD_DriverAvatarLight>("Driver", new Vector3(2f, 0f, 2f), light =>
            {
                light.transform.SetParent(humans, true);
                var character = new GameObject("Character");
                character.transform.SetParent(light.transform, false);
                string[] bones = { "Hips", "LeftLowerLeg", "RightLowerLeg", "RightUpperArm", "LeftEye", "RightEye" };
                float[] heights = { 0.9f, 0.45f, 0.45f, 1.4f, 1.6f, 1.6f };
                for (int i = 0; i < bones.Length; i++)
                {
                    var bone = new GameObject(bones[i]).transform;
                    bone.SetParent(character.transform, false);
                    bone.localPosition = new Vector3(0f, heights[i], 0f);
                }
                var animator = light.gameObject.AddComponent<DriverAnimator>();
                animator.animator = light.gameObject.AddComponent<Animator>();
                light.driver = light.gameObject.AddComponent<DriverAvatar>();
                light.driver.character = character;
                light.driver.DriverAnimator = animator;
                light.lightSource = light.gameObject.AddComponent<Light>();
            });
            Make<EnvAudio>("Wind", new Vector3(0f, 5f, 100f), wind =>
            {
                wind.sfx = wind.gameObject.AddComponent<AudioSource>();
                wind.sfxOwnVolume = 0.5f;
            });
            Make<RoadSign>("RoadSign", new Vector3(6f, 0f, 60f), sign =>
            {
                sign.gameObject.AddComponent<Rigidbody>();
                sign.gameObject.AddComponent<BoxCollider>();
            });
            Make<ObjectRepositioner>("Cone", new Vector3(-4f, 0f, 80f), cone => cone.gameObject.AddComponent<BoxCollider>());
            Make<ContentVisibility2>("RaceFence", new Vector3(-8f, 0f, 80f), fence =>
            {
                fence.driveMode = false;
                typeof(ContentVisibility2).GetField("race" + track).SetValue(fence, true);
            });
        }

        /// <summary>
        /// Redland's own: the garage's newspaper and mission board that open their windows when
        /// clicked, the petrol station's sandwich board and its pump, the road block on the road to Gutta while
        /// its races are locked, the garage's door, the start spot of the street race on the strip and the places
        /// where dealer orders are delivered.
        /// </summary>
        private static void CreateRedlandRoadside(Transform garage)
        {
            string[] clickables = { "TableNewspaper", "MissionBoard" };
            string[] windows = { "Newspaper", "MissionInfo" };
            for (int i = 0; i < clickables.Length; i++)
            {
                string window = windows[i];
                Make<ClickEvent>(clickables[i], new Vector3(2f + i, 1f, 4f), click =>
                {
                    click.transform.SetParent(garage, true);
                    click.eventName = "Show";
                    click.data = window;
                    click.gameObject.AddComponent<BoxCollider>();
                });
            }
            Make<ClickEvent>("PetrolPump", new Vector3(-12f, 1f, 210f), pump =>
            {
                pump.eventName = "Refuel";
                pump.data = "redland_roadhouse";
                pump.gameObject.AddComponent<BoxCollider>();
            });
            Make<ObjectRepositionerDriveMode>("ShopBoard", new Vector3(-10f, 0f, 200f), board => board.gameObject.AddComponent<BoxCollider>());
            Make<RoadBlock>("RoadBlockGutta", new Vector3(0f, 0f, 2500f), block =>
            {
                block.trackID = "Gutta";
                new GameObject("Barrier").AddComponent<BoxCollider>().transform.SetParent(block.transform, false);
            });
            // the garage's door, where the player drives in from the road
            Spot("GarageSpot", new Vector3(10f, 0f, 12f), GameEventType.UI, "GoGarage", "");
            Spot("StreetRaceSpot", new Vector3(0f, 0f, 150f), GameEventType.RACE, "StreetRace", "StreetSprint");
            // Redland's places of Map.Places, where dealer orders are delivered
            for (Map.Places place = Map.Places.BABYROO; place <= Map.Places.YANAGIN_ROAD_REST; place++)
            {
                Spot(place.ToString(), new Vector3(30f, 0f, 500f + 1000f * (int)place), GameEventType.GAME, "EnterPoi", place.ToString());
            }
        }

        /// <summary>
        /// A spot on the road that raises its game event when the player's car drives onto it.
        /// </summary>
        private static void Spot(string name, Vector3 position, GameEventType type, string eventName, string data)
        {
            Make<TriggerOnSpot>(name, position, spot =>
            {
                spot.eventType = type;
                spot.eventName = eventName;
                spot.data = data;
                spot.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            });
        }

        /// <summary>
        /// The entry of the map's place of that name, where the car arrives from its track, and
        /// where driving in makes the place known on the map.
        /// </summary>
        private static void Entry(string place, Vector3 position)
        {
            Spot(place, position, GameEventType.GAME, "Discover", place);
        }

        /// <summary>
        /// An object of the level at that place with the component T, whose inspector values setup
        /// sets before it wakes.
        /// </summary>
        private static T Make<T>(string name, Vector3 position, System.Action<T> setup) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            T component = go.AddComponent<T>();
            setup(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>
        /// A gradient from the night's colour to the day's.
        /// </summary>
        private static Gradient Gradient(Color night, Color day)
        {
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(night, 0f), new GradientColorKey(day, 1f) }, new[] { new GradientAlphaKey(1f, 0f) });
            return gradient;
        }

        /// <summary>
        /// A prefab instance of the scene, named as in the scene.
        /// </summary>
        private static GameObject Place(string prefab, string name)
        {
            GameObject placed = Object.Instantiate(Resources.Load<GameObject>(prefab));
            placed.name = name;
            return placed;
        }
    }
}
