/*
 * Opens a dealer order. On entry it picks a client, the requested brand or race points, the reward
 * and the delivery place, then shows the accept-or-skip dialog. Accepting, or clearing the dialog,
 * accepts the mission and, if the order names a car, makes that car the player's active garage
 * car; skipping finishes the mission as cancelled.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class DealerMissionIntro : MissionState
    {
        public DealerMissionIntro(Mission mission, int id) : base(mission, id) { }

        public override bool OnEnter(GameController.Mode mode)
        {
            var theMission = (DealerMission)mission;
            theMission.client = GM.Instance.GetDriverNames(1, Race.Skill.AMATEUR_AND_PRO)[0];

            var baseAdPrice = 0f;
            if (theMission.kind == DealerMission.Kind.Family || theMission.kind == DealerMission.Kind.Original)
            {
                theMission.requestedBrand = theMission.GetBrand();
                GM.Instance.Newspaper.Randomize();
                baseAdPrice = GM.Instance.Newspaper.Get(theMission.baseAds[theMission.requestedBrand]).price;
                if (theMission.grade != DealerMission.Grade.Normal)
                    baseAdPrice *= 0.4f + ((int)(theMission.grade + 1) * 0.2f);
            }
            else if (theMission.kind == DealerMission.Kind.Race)
            {
                int gradeInt = (int)theMission.grade;
                // Random.Range with ints excludes the upper bound, so a Low order asks for 2 to 5
                // race points.
                theMission.requestedRacePoints = UnityEngine.Random.Range(theMission.racingPointRange[gradeInt, 0], theMission.racingPointRange[gradeInt, 1]);
                baseAdPrice = GM.Instance.Newspaper.Get(theMission.baseAds["Panania"]).price * 1.6f;
                if (theMission.grade != DealerMission.Grade.Normal)
                    baseAdPrice *= 0.2f + ((int)(theMission.grade + 1) * 0.2f);
            }
            else if (theMission.kind == DealerMission.Kind.Worker)
            {
                baseAdPrice = GM.Instance.Newspaper.Get(theMission.baseAds["Wanja_UTE"]).price;
                if (theMission.grade != DealerMission.Grade.Normal)
                    baseAdPrice *= 0.4f + ((int)(theMission.grade + 1) * 0.2f);
            }
            // The reward is rounded down to a whole hundred: a price of 1234 times 1.1 is 1357.4,
            // which becomes 1300.
            theMission.finishMoney = (int)(((baseAdPrice * UnityEngine.Random.Range(1.1f, 1.25f)) / 100)) * 100;

            theMission.deliverPoi = theMission.GetPoi();
            var text = I18nExtension.i18n(string.Format("mission.{0}.intro", mission.GetTemplateKey()));

            text = text.Replace("[price]", theMission.GetPrize(false));
            text = text.Replace("[brand]", theMission.requestedBrand);

            // Main dialog
            mission.Dialog(text, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel"
            , 0, mission.client);
            return true;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                if (eventName == "DialogClear" || eventName == "mission_start")
                {
                    isComplete = true;
                    mission.Accept();
                    var theMission = (DealerMission)mission;

                    // Set mission car as current
                    if (!string.IsNullOrEmpty(theMission.car))
                    {
                        var driver = GM.Instance.Player;
                        if (driver != null && driver.car != null)
                            ParkingManager.Instance.MoveCarToNextFreeParkingPlace(driver.car.name, true);

                        driver.SetActiveCar(theMission.car);
                        GM.Instance.Event(GameEventType.CAR, "Changed");
                        ParkingManager.Instance.MoveCarToGarage(theMission.car);
                        theMission.missionCar = theMission.car;
                        // The plate of the order's car is stored on the mission.
                        var stats = (JALVIVIK.Vehicle.Stats)driver.car.Get("Stats", "Root");
                        if (stats != null)
                            theMission.activeCarLicense = stats.NumberPlate;
                    }
                    else
                        theMission.missionCar = null;
                }
                else if (eventName == "mission_cancel")
                {
                    isComplete = true;
                    mission.Finish(true);
                }
            }
        }
    }
}
