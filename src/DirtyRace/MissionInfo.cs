/*
 * Drives the mission notepad window. While shown, it registers itself as MissionControl's
 * missionInfo and redraws the live mission's labels, task rows and result badge on every enable.
 * It hides itself on right-click, the menu button or a hide_notepad UI event. When it is disabled
 * after the mission has a recorded result, it retires that mission through
 * MissionControl.RemoveMission, so closing the notepad is what moves play on to the next mission.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace {
  public class MissionInfo : MonoBehaviour {
    public GameObject labels;
    public GameObject template;
    public GameObject taskContainer;

    public GameObject exitButton;
    public GameObject cancelButton;
    public GameObject endButton;
    public GameObject helpButton;

    public LocalizedText resultBadge;

    public Color greenColor;
    public Color redColor;

    /// <summary>
    /// Offset of the next task row from the template's position; it grows downward by each row's
    /// height and is reset on every redraw.
    /// </summary>
    private Vector2 nextRowPosition = Vector2.zero;
    /// <summary>
    /// Set by Redraw when the mission has a recorded result; OnDisable reads it to decide whether
    /// to retire the mission.
    /// </summary>
    private bool ended = false;


    // Init Stuff
    void Awake() {
      // Raises CheckMissionProgress once when the window object is first created.
      MissionControl.Instance.missionInfo = this;
      GM.Instance.Event(GameEventType.GAME, "CheckMissionProgress");
    }

    void OnEnable() {
      // Shown again, it is open again.
      MissionControl.Instance.missionInfo = this;
      GM.Instance.RegisterMenuButtonHandler(this.OnMenuButtonDown);
      GM.OnUIEvent += this.ProcessUIEvent;
      Redraw();
    }

    /// <summary>
    /// Unhooks the same handlers OnEnable added, so repeated show and hide cycles do not stack
    /// subscriptions.
    /// </summary>
    void OnDisable() {
      GM.Instance.UnregisterMenuButtonHandler(this.OnMenuButtonDown);
      GM.OnUIEvent -= this.ProcessUIEvent;
      GM.Instance.Event(GameEventType.UI, "missioninfo_close");
      MissionControl.Instance.missionInfo = null;
      // Closing while a result exists removes the mission and triggers selection of the next one.
      if(ended) {
        CloseMission();
      }
    }

    void Update() {
      if(Input.GetMouseButtonDown(1)) {
        HideNotepad();
      }
    }


    // Draw it's neccesary Stuff
    private void Redraw() {
      // With no mission loaded, the window keeps whatever it last drew.
      Mission mission = MissionControl.Instance.Mission;
      if(mission == null) {
        return;
      }

      // delete all old tasks
      foreach(Transform oldTask in taskContainer.transform) {
        Destroy(oldTask.gameObject);
      }
      // reset last row position
      nextRowPosition = Vector2.zero;

      mission.InfoShown = true;
      #region License Check
      // Fills the mission's licence from the player's car stats when the mission has no plate yet
      // and the player is driving the mission car.
      if(string.IsNullOrEmpty(mission.GetNumberplate()) && GM.Instance.Player != null && GM.Instance.Player.car != null) {
        if(GM.Instance.Player.car.name == mission.missionCar) {
          Stats stats = (Stats)GM.Instance.Player.car.Get("Stats", "Root");
          if(stats != null) {
            mission.activeCarLicense = stats.NumberPlate;
          }
        }
      }
      #endregion
      if(labels != null) {
        #region Labels Update
        // update labels
        foreach(Text text in labels.GetComponentsInChildren<Text>()) {
          switch(text.name) {
          case "Customer_value":
            text.text = I18nExtension.i18n("drivers."+mission.GetClient()+".name");
            break;
          case "Budget_value":
            text.text = mission.GetPrize(true);
            break;
          case "Requesttitle_value":
            text.text = mission.GetDescriptionTitle();
            break;
          case "Request_value":
            text.text = mission.GetDescription();
            break;
          case "License_value":
            text.text = mission.GetNumberplate();
            break;
          case "Limit_value":
            text.text = mission.GetTimeLimit();
            break;
          default:
            break;
          }
        }
        #endregion
        #region Tasks Update
        // A result only counts once it is not UNFINISHED; RaceMission resets lastResult to
        // UNFINISHED on restart, so a replayed mission draws as open again.
        bool hasKey = MissionControl.Instance.completedMissions.ContainsKey(mission.name) && MissionControl.Instance.completedMissions[mission.name].lastResult != Mission.Result.UNFINISHED;
        // fill tasks
        bool allDone = true;
        Mission.Task[] tasks = mission.GetTasklist();
        if(tasks != null) {
          foreach(Mission.Task task in tasks) {
            AddTaskRow(task.name, task.state, hasKey);
            if(task.state != Mission.TaskState.DONE) {
              allDone = false;
            }
          }
        }
        #endregion
        // Once a result exists, unfinished tasks are drawn as failed and cancel and help are
        // hidden; only then does closing the notepad retire the mission (a mission whose tasks
        // are all done may still have its last step to go, as the tutorial's hand-over).
        this.ended = hasKey;

        #region Buttons Update
        // The badge shows once every task is done or a result exists; its text is only set in the
        // result branch below.
        this.resultBadge.enabled = allDone | hasKey;

        this.cancelButton.SetActive(mission.IsCancellable() && !allDone && !hasKey);
        this.helpButton.SetActive(!allDone && mission.HasHelp() && !hasKey);

        if(hasKey) {
          switch(MissionControl.Instance.completedMissions[mission.name].lastResult) {
          case Mission.Result.COMPLETED:
            if(mission.finishMoney == 0f) {
              resultBadge.Key = "mission.info.success";
            } else {
              resultBadge.Key = "";
              // Paid completions clear Key and show the payout in currency, inserted into the
              // localized mission.info.paid text.
              resultBadge.text = I18nExtension.i18n("mission.info.paid").Replace("[payment]", I18n.Currency(mission.finishMoney, false));
            }
            resultBadge.color = this.greenColor;
            break;
          case Mission.Result.FAILED:
            resultBadge.Key = "mission.info.fail";
            resultBadge.color = this.redColor;
            break;
          case Mission.Result.TIMEOUT:
            resultBadge.Key = "mission.info.timeout";
            resultBadge.color = this.redColor;
            break;
          case Mission.Result.SKIPPED:
            resultBadge.Key = "mission.info.skip";
            resultBadge.color = this.redColor;
            break;
          }
          resultBadge.UpdateText();
        }
      #endregion
      }
    }


    #region Add Rows
    /// <summary>
    /// Each row is a copy of the template, parented without keeping world position and shifted down
    /// by the height of the rows before it. For example, with 30-unit rows the offsets are 0, -30
    /// and -60.
    /// </summary>
    private void AddTaskRow(string title, Mission.TaskState state, bool haskey) {
      GameObject row = Instantiate(this.template);
      if(row != null) {
        row.transform.SetParent(this.taskContainer.transform, false);
        row.name = "task";

        row.GetComponent<RectTransform>().anchoredPosition = this.template.GetComponent<RectTransform>().anchoredPosition + this.nextRowPosition;
        this.nextRowPosition.y -= row.GetComponent<RectTransform>().sizeDelta.y;
        Text[] texcomps = row.GetComponentsInChildren<Text>();
        foreach(Text comp in texcomps) {
          if(comp.name == "Description") {
            comp.text = title;
          } else if(comp.name == "Checkmark") {
            switch(state) {
            // An open task draws blank, except after a result exists, when it draws as a red
            // cross.
            case Mission.TaskState.UNFINISHED:
              comp.text = " ";
              if(haskey) {
                comp.text = "x";
                comp.color = this.redColor;
              }
              break;
            case Mission.TaskState.FAILED:
              comp.text = "x";
              comp.color = redColor;
              break;
            case Mission.TaskState.DONE:
              comp.text = "x";
              comp.color = this.greenColor;
              break;
            }
          }
        }
        row.SetActive(true);
      }
    }
    #endregion


    #region Button Callbacks
    /// <summary>
    /// Destroying the window disables it, and OnDisable retires the mission only if a result was
    /// already recorded.
    /// </summary>
    public void CancelMission() {
      GM.Instance.Dialog("Charlie", "charlie_cancel_misison");
      Destroy(base.gameObject);
    }

    public void CloseMission() {
      // no check if active mission is completed
      MissionControl.Instance.RemoveMission();
    }
    #endregion

    private void HideNotepad() {
      GM.Instance.HideWindow(base.name);
    }

    private void OnMenuButtonDown() {
      HideNotepad();
    }

    // The map hides the notepad when it opens.
    private void ProcessUIEvent(string eventName, string data) {
      if(eventName == "hide_notepad") {
        HideNotepad();
      }
    }
  }
}
