using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class RaceTests : Game
    {
        [Fact]
        public void ARoadBlockFollowsItsTracksLockAndARoadSignFallsWhenHitHard()
        {
            RaceManager.Instance.Init(GM.Instance.Player);
            var block = new GameObject("Block");
            block.SetActive(false);
            var bar = new GameObject("Bar");
            bar.transform.SetParent(block.transform);
            block.AddComponent<RoadBlock>().trackID = "Gutta";
            block.SetActive(true);
            Assert.True(bar.activeSelf);
            RaceManager.Instance.UnlockRace(Race.Mode.RACE, "Gutta", "Race1");
            GM.Instance.Event(GameEventType.GAME, "UnlockRace", "Gutta");
            Assert.False(bar.activeSelf);
            GM.Instance.Event(GameEventType.RACE, "Accepted", "Race1");
            Assert.True(bar.activeSelf);

            var sign = new GameObject("Sign");
            sign.SetActive(false);
            Rigidbody body = sign.AddComponent<Rigidbody>();
            sign.AddComponent<RoadSign>();
            sign.SetActive(true);
            var car = new GameObject("body").AddComponent<BoxCollider>();
            EngineHost.SendMessage(sign, "OnCollisionEnter", new Collision { collider = car, impulse = new Vector3(0f, 0f, 300f) });
            Assert.True(body.isKinematic);
            EngineHost.SendMessage(sign, "OnCollisionEnter", new Collision { collider = car, impulse = new Vector3(0f, 0f, 500f) });
            Assert.False(body.isKinematic);
            sign.transform.position = new Vector3(3f, 0f, 0f);
            sign.GetComponent<RoadSign>().Reset(true);
            Assert.True(body.isKinematic);
            Assert.Equal(Vector3.zero, sign.transform.position);
        }

        [Fact]
        public void ResultsKeepTheirKeysAndBestLapAndSurviveSaveLoadAndTheCsvForm()
        {
            var result = new RaceResult { driver = "Ann", trackID = "Redland", race = "TimeLap", mode = Race.Mode.SPEED, position = 2, money = 150f, carName = "Car1", numberOfLaps = 3, topSpeed = 181.5f };
            result.AddLap(61f);
            result.AddLap(58f);
            result.AddLap(58f);
            Assert.Equal("Ann.Redland.TimeLap", result.Key);
            Assert.Equal(1, result.BestLap);
            Assert.Equal(58f, result.BestLaptime);
            var copy = new RaceResult(result);
            copy.Reset("", Race.Mode.STREETRACE);
            Assert.Equal("Ann.Redland.STREETRACE", copy.Key);
            Assert.Equal(0f, copy.LastLaptime);
            Assert.Equal(3, result.laps.Count);
            Assert.Equal("Redland,Ann,TimeLap,SPEED,0,0,2,150,Car1,,,3", result.ToString());

            Profile.Instance.CreateProfile(1);
            Profile.Instance.Name = "Ann";
            Profile.Instance.bestResults.Add(result.Key, result);
            Profile.Instance.Save();
            Profile.Instance.LoadProfile(1);
            RaceResult loaded = Profile.Instance.bestResults["Ann.Redland.TimeLap"];
            Assert.Equal(2, loaded.position);
            Assert.Equal(181.5f, loaded.topSpeed);
            Assert.Equal(Race.Mode.SPEED, loaded.mode);

            SaveManager store = Profile.Instance.saveManager;
            store.SetInt("p1.version", 4);
            store.SetString("p1.results", "Bo.Gutta.RaceLap");
            store.SetString("p1.Bo.Gutta.RaceLap", "Gutta,Bo,RaceLap,RACE,0,95,1,400,Car2,Car3,Cy,2");
            Profile.Instance.LoadProfile(1);
            loaded = Profile.Instance.bestResults["Bo.Gutta.RaceLap"];
            Assert.Equal(400f, loaded.money);
            Assert.Equal("Cy", loaded.otherDriver);
            Assert.Equal(BinaryTypes.ByteArray, store.GetTypeOfKey("p1.Bo.Gutta.RaceLap"));
        }
    }
}
