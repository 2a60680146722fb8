/*
 * A mission whose goal is a race result. The race field names a track and an event joined by an
 * underscore, and success is read from the profile's best result for that event. On Start it
 * clears any earlier result and best position so a replay starts fresh, finishes at once if the
 * goal is already met, and otherwise runs the Intro, Main and Finish states. It may lend a car
 * through the car field, blocks selling the mission car, and builds its task list and description
 * from localized text.
 */
using JALVIVIK.Vehicle;
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace {

  public class RaceMission : Mission {
    public Kind kind = Kind.Quicky;
    public string car;
    public string race;

    private string trackID;
    private string key;
    private string positionKey;

    public enum Kind {
      Quicky,
      Challenge,
      TeamChallenge,
      Sponsored,
      Events,
      GrandTour
    }

    private enum State {
      Intro,
      Main,
      Finish
    }

    protected override void Start() {
      base.Start();
      SetKeys();
      // Marking the history entry UNFINISHED and zeroing the stored best position stops an earlier
      // win from completing this run immediately.
      if(MissionControl.Instance.completedMissions.ContainsKey(this.name)) {
        MissionControl.Instance.completedMissions[this.name].lastResult = Mission.Result.UNFINISHED;
        // ignore awards
        ResetResult();
      }
      // set teams and drivers
      string carType = I18nExtension.i18n("mission." + this.name + ".cartype");
      switch(carType) {
      case "race":
        carTypeForEvent = Driver.CarType.RACE;
        break;
      case "offroad":
        carTypeForEvent = Driver.CarType.OFFROAD;
        break;
      case "drag":
        carTypeForEvent = Driver.CarType.DRAG;
        break;
      }
      if(this.opponents == null) {
        this.opponents = RaceManager.Instance.GetOpponent(null, this);
      }

      SetGarageButtons(true);

      // IsMissionComplete can already be DONE here, for example from a qualifying best result; the
      // mission then finishes without setting up states.
      if(IsMissionComplete() == TaskState.DONE) {
        Finish(false);
        return;
      }

      states.Clear();
      // States are added in enum order, so each state's id matches its State value and its
      // position in the list.
      states.Add(new RaceMissionIntro(this, (int)State.Intro));
      states.Add(new RaceMissionMain(this, (int)State.Main));
      states.Add(new RaceMissionFinish(this, (int)State.Finish));
    }

    public override bool Finish(bool cancel = false) {
      bool success = base.Finish(cancel);
      // forces immediate mission update
      mc.Init();
      mc.InitMission();
      return success;
    }

    /// <summary>
    /// race must contain an underscore. For example, "Redland_TimeLap" gives trackID "Redland", key
    /// "&lt;player&gt;.Redland.TimeLap" and positionKey "event.Redland_TimeLap.position".
    /// </summary>
    private void SetKeys() {
      int index = race.IndexOf('_');
      trackID = race.Substring(0, index);
      string raceName = race.Substring(index + 1);

      key = player.Name + "." + this.trackID + "." + raceName;
      positionKey = "event." + this.race + ".position";
    }

    private void ResetResult() {
      if(string.IsNullOrEmpty(this.key)) {
        SetKeys();
      }
      if(Profile.Instance.bestResults.ContainsKey(key)) {
        RaceResult res = Profile.Instance.bestResults[key];
        res.position = 0;
        Profile.Instance.bestResults[key] = res;
      }
    }

    public override TaskState IsMissionComplete() {
      if(string.IsNullOrEmpty(this.key) || string.IsNullOrEmpty(this.positionKey)) {
        SetKeys();
      }
      // The winning position limit defaults to 1 unless the event defines one. Position 0 means no
      // result yet, as set by ResetResult. With a limit of 3, position 2 is DONE; position 4 is
      // FAILED for TeamChallenge and UNFINISHED for other kinds.
      int maxPosition = 1;
      if(I18n.Instance.ContainsKey(positionKey)) {
        maxPosition = int.Parse(I18nExtension.i18n(positionKey));
      }
      if(Profile.Instance.bestResults.ContainsKey(key)) {
        RaceResult result = Profile.Instance.bestResults[key];
        if(result.position > 0) {
          if(result.position <= maxPosition) {
            // A won Challenge removes the mission car from the player; this check runs on every
            // call, including each task-list redraw.
            if(this.kind == Kind.Challenge) {
              player.DeleteCar(this.missionCar);
            }

            return TaskState.DONE;
          } else if(this.kind == Kind.TeamChallenge && result.position > 1) {
            if(player.HasCar(this.missionCar)) {
              player.DeleteCar(this.missionCar);
            }
            return TaskState.FAILED;
          }
        }
      }

      return TaskState.UNFINISHED;
    }

    /// <summary>
    /// Refuses only a car whose Model equals missionCar; any car is allowed when no mission car is
    /// set.
    /// </summary>
    public override bool AllowToSell(CarLogic car, bool dialog = false) {
      if(!string.IsNullOrEmpty(this.missionCar)) {
        if(car.Model == this.missionCar) {
          return false;
        }
      }
      return true;
    }

    public override string GetRaceEvent() {
      return this.race;
    }

    public override string GetMapPlace() {
      return this.trackID;
    }

    public override Task[] GetTasklist() {
      List<Task> tasklist = new List<Task>();

      // The buy-car task appears only when the mission lends no car, and it is DONE once
      // missionCar is set.
      if(string.IsNullOrEmpty(this.car)) {
        Task buytask = new Task(I18nExtension.i18n("mission.task.buycar"), string.IsNullOrEmpty(this.missionCar) ? TaskState.UNFINISHED : TaskState.DONE);
        tasklist.Add(buytask);
      }

      bool isComplete = IsMissionComplete() == TaskState.DONE;
      TaskState neutralState = TaskState.UNFINISHED;
      if(isComplete) {
        neutralState = TaskState.DONE;
      } else if(this.stateId == (int)State.Finish) { // failed because the player didnt win the race and he still on Finish state
        neutralState = TaskState.FAILED;
      }
      Task racetask = new Task(I18nExtension.i18n("mission.task.winrace"), neutralState);
      tasklist.Add(racetask);

      return tasklist.ToArray();
    }

    public override string GetDescription() {
      string text = base.GetDescription();

      string trackNameKey = "race." + GetMapPlace() + ".name";
      string trackName = I18nExtension.i18n(trackNameKey);

      // Only Challenge descriptions name the client; every kind gets the localized track name.
      if(kind == Kind.Challenge) {
        text = text.Replace("[npcname]", I18nExtension.i18n("drivers." + client + ".name"));
      }

      text = text.Replace("[track]", trackName);
      return text;
    }

    /// <summary>
    /// The returned key builds the localization keys mission.&lt;key&gt;.intro and
    /// mission.&lt;key&gt;.help; an unlisted kind yields an empty key.
    /// </summary>
    public override string GetTemplateKey() {
      switch(this.kind) {
      case Kind.Quicky:
        return "Racer_Quicky";
      case Kind.Sponsored:
        return "Racer_Sponsored";
      case Kind.Challenge:
        return "Racer_Challenge";
      case Kind.TeamChallenge:
        return "Racer_TeamChallenge";
      case Kind.Events:
        return "Racer_Events";
      case Kind.GrandTour:
        return "Racer_GrandTour";
      }
      return "";
    }

  }
}
