/*
 * Opening state of a race mission. It shows the client's offer with track and prize, then waits
 * for the player's answer. Accepting starts the mission and, when the mission lends a car,
 * creates, parks and activates that car. Skipping finishes the mission as cancelled.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
  public class RaceMissionIntro : MissionState {
    public RaceMissionIntro(Mission mission, int id) : base(mission, id) { }

    public override bool OnEnter(GameController.Mode mode) {
      RaceMission myMission = (RaceMission)mission;

      string message = I18nExtension.i18n("mission." + mission.GetTemplateKey() + ".intro");
      string trackName = I18nExtension.i18n("race." + myMission.GetMapPlace() + ".name");
      message = message.Replace("[track]", trackName);
      message = message.Replace("[price]", myMission.GetPrize(false));

      // mission_start and mission_cancel are the events OnEvent waits for; clearing the dialog
      // also counts as accepting.
      mission.Dialog(message, "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel", 0, mission.client);
      return true;
    }

    public override void OnEvent(GameEventType type, string eventName, string data) {
      if(type == GameEventType.UI) {
        if(eventName == "DialogClear" || eventName == "mission_start") {
          isComplete = true;
          mission.Accept();
          RaceMission myMission = (RaceMission)mission;
          if(!string.IsNullOrEmpty(myMission.car)) {
            Driver player = GM.Instance.Player;
            // The client lends a car of the client's own model; it joins the player's cars until
            // the mission gives it back.
            if(GM.Instance.GetCar(myMission.car) == null) {
              CarLogic loan = VFactory.Instance.CreateCar(I18nExtension.i18n("drivers." + mission.client + ".car"), myMission.car);
              VFactory.Instance.Save(loan);
              Profile.Instance.AddCar(myMission.car);
              player.AddCar(loan);
            }
            // Moves the current car out to a free parking place before the loan car becomes active
            // and moves into the garage.
            if(player != null && player.car != null) {
              ParkingManager.Instance.MoveCarToNextFreeParkingPlace(player.car.name, true);
            }
            player.SetActiveCar(myMission.car);
            GM.Instance.Event(GameEventType.CAR, "Changed");
            ParkingManager.Instance.MoveCarToGarage(myMission.car);
            // mission car
            myMission.missionCar = myMission.car;
            Stats stats = (Stats)player.car.Get("Stats", "Root");
            if(stats != null) {
              myMission.activeCarLicense = stats.NumberPlate;
            }
          } else {
            myMission.missionCar = null;
          }
        } else if(eventName == "mission_cancel") {
          isComplete = true;
          mission.Finish(true);
        }
      }
    }
  }
}
