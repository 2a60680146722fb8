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
                    var garage = new GameObject("Garage").transform;
                    for (int i = 0; i < 11; i++)
                    {
                        var place = new GameObject("garage_" + i).transform;
                        place.SetParent(garage);
                        place.position = new Vector3(i * 4f, 0f, 0f);
                    }
                    break;
            }
        }
    }
}
