using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;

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
                    new GameObject("GameController").AddComponent<GameController>();
                    Place("UI/Game", "Game");
                    Place("World/PetrolStationBoard", "PetrolStationBoard");
                    break;
            }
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
