using JALVIVIK;
using JALVIVIK.DirtyRace;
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
    }
}
