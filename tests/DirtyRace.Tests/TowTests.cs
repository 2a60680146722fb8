using JALVIVIK;
using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// Tow jobs: a tow place appears on the road with a customer and a car, runs out into a
    /// cooldown, comes back after a restart, and starts the tow mission.
    /// </summary>
    public class TowTests : Game
    {
        [Fact]
        public void ATowPlaceAppearsExpiresIntoACooldownComesBackAfterARestartAndStartsTheMission()
        {
            Profile.time = 0;
            VFactory.Instance.Init(Profile.Instance.saveManager);
            // Redland as the start program makes it, entered out on the road: no mission is offered there
            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
            DirtyRace.Start.Scenes.Create("Redland");
            EngineHost.Step(1f / 60f);
            TowPlaceManager tows = TowPlaceManager.Instance;
            TowPlace place = tows.GetActiveTowPlace();
            Assert.NotNull(place);
            Assert.Equal("DriveMode", place.transform.parent.name);
            VProp props = tows.GetTowPlaceProps();
            Vector3 roadside = GameObject.Find(props.GetString("poi", "")).transform.position;
            Assert.Equal(roadside, place.transform.position);
            CarLogic car = GM.Instance.GetCar(props.GetString("car", ""));
            Assert.Equal(place.carposition.position, car.transform.position);
            Assert.Equal(place.customer.Name, place.customerText.text);
            Assert.Equal(tows.Customer, I18nExtension.i18n("drivers." + car.Owner + ".name"));
            // 300 and 30 a km from the garage, the level's tow places a km apart down the road;
            // a mechanic job adds the repairs and 100
            float repairs = tows.IsMechanic ? props.GetFloat("carValue", 0f) - props.GetFloat("corruptedCarValue", 0f) + 100f : 0f;
            Assert.Equal((int)(repairs + 300f + 30f * roadside.z / 1000f), tows.Budget);
            Assert.Equal(0.5 * GM.OneDay, props.GetDouble("expiry", 0));

            // a restart within the half day: the same place, customer and car come back
            string customer = tows.Customer, towed = car.Name;
            place.Destroy();
            GM.Instance.RemoveCar(towed, true);
            Run(0.1f);
            Profile.time = 0.4 * GM.OneDay;
            tows.ManageTowPlaces();
            Assert.Equal(customer, tows.Customer);
            Assert.Equal(tows.GetActiveTowPlace().carposition.position, GM.Instance.GetCar(towed).transform.position);

            // past the expiry it goes, and none comes before the cooldown ends
            Run(0.1f);
            Profile.time = 0.6 * GM.OneDay;
            tows.ManageTowPlaces();
            Run(0.1f);
            Assert.Null(tows.GetActiveTowPlace());
            Assert.Equal(0f, tows.Budget);
            Assert.Equal(0.65 * GM.OneDay, tows.GetTowPlaceProps().GetDouble("cooldownExpiry", 0), 0);
            Profile.time = 0.64 * GM.OneDay;
            tows.ManageTowPlaces();
            Assert.Null(tows.GetActiveTowPlace());
            Profile.time = 0.66 * GM.OneDay;
            tows.ManageTowPlaces();
            place = tows.GetActiveTowPlace();
            Assert.NotNull(place);

            // the player's car at the activator starts the mission, which takes the place and car over
            string carName = tows.GetTowPlaceProps().GetString("car", "");
            GM.Instance.Player.car = VFactory.Instance.CreateCar("Pickup", "Truck");
            place.SendMessage("OnTriggerEnter", GM.Instance.Player.car.GetComponentInChildren<Collider>());
            var mission = MissionControl.Instance.Mission as TowMission;
            Assert.NotNull(mission);
            Assert.Same(place, mission.towPlace);
            Assert.False(place.activatorCollider.activeSelf);
            Assert.Equal(carName, mission.car.Name);
            Assert.Equal(AIMode.TowWait, mission.car.AiMode);
            Assert.True(mission.car.isHookable);
            Assert.Null(tows.GetActiveTowPlace());
            Assert.Equal(mission.towPoi, mission.GetMapPlace());
            Assert.Equal(Profile.time + 0.15 * GM.OneDay, tows.GetTowPlaceProps().GetDouble("cooldownExpiry", 0), 0);
        }
    }
}
