/*
 * Holds the game's one mission state: the live mission, its saved progress bytes, each mission's
 * history and the points earned. Init runs SelectMission, which either reloads a stored mission by
 * name or, in garage mode, picks a new one from the comma-separated list under
 * common.mission.missions, and Load builds the chosen mission from its prefab. InitMission then
 * starts the loaded mission. CompleteMission records a result and starts the global cooldown, and
 * RemoveMission destroys the mission and chains Init and InitMission to pick the next one.
 * History, counters and LastMissionTime are public fields that the mission classes and the notepad
 * UI also read or write.
 */
using JALVIVIK.Vehicle;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace {

  public sealed class MissionControl {
    /// <summary>
    /// Created eagerly with the class, so Instance never returns null.
    /// </summary>
    private static readonly MissionControl instance = new MissionControl();
    private const string missionPrefabPath = "Prefabs/Missions";
    /// <summary>
    /// Global pause between missions, in days; SelectMission multiplies it by GM.OneDay to get
    /// Profile.time units.
    /// </summary>
    private double minCooldown = 3; // day(s)

    /// <summary>
    /// Set to Profile.time by CompleteMission; with minCooldown it decides when SelectMission may
    /// pick a new mission.
    /// </summary>
    public double LastMissionTime;
    public int triggeredMissions = 0;
    public int raceMissionPoints = 0;
    public int dealerMissionPoints = 0;
    /// <summary>
    /// Keyed by mission name. An entry exists once a mission has ended at least once, or after
    /// SelectMission back-fills Tutorial or BuyFirstCar. RaceMission resets an entry's lastResult
    /// to UNFINISHED when the mission runs again.
    /// </summary>
    public Dictionary<string, Mission.SaveData> completedMissions = new Dictionary<string, Mission.SaveData>();

    public static MissionControl Instance {
      get {
        return MissionControl.instance;
      }
    }

    public string MissionName {
      get {
        return activeMissionName;
      }
      // A non-empty name is ignored while a different non-empty name is stored. For example, with
      // "A" stored, setting "B" does nothing and setting "A" keeps it. An empty value always
      // clears the name.
      set {
        if(value.Length > 0) {
          if(activeMissionName.Length > 0) {
            if(activeMissionName != value)
              return;
          }
        }
        activeMissionName = value;
      }
    }

    public byte[] MissionData {
      // While a mission object is live, its state is serialized fresh on every read, so the stored
      // bytes only matter when no mission is loaded.
      get {
        if(Instance.Mission != null) {
          return Instance.Mission.Save().Serialize();
        }
        return activeMissionData;
      }
      set {
        activeMissionData = value;
      }
    }

    private byte[] activeMissionData;
    private Mission activeMission;

    public Mission Mission {
      get {
        return activeMission;
      }
    }

    public MissionInfo missionInfo = null;

    private string activeMissionName = "";

    private MissionControl() {
      this.activeMission = null;
      this.activeMissionName = "";
      this.activeMissionData = null;
    }

    /// <summary>
    /// Only selects and loads a mission; InitMission must follow to start it.
    /// </summary>
    public void Init() {
      SelectMission();
    }

    private void SelectMission() {
      // A loaded mission blocks any new selection.
      if(Mission != null) {
        return;
      }

      if(activeMission != null || !string.IsNullOrEmpty(activeMissionName)) {
        if(activeMission != null) {
          return;
        }
        // A name without a live object is a mission restored from the profile. fromZero false
        // keeps activeMissionData so its saved progress is applied; if the reload fails, the name
        // is cleared so the next call can pick a new mission.
        if(!Load(activeMissionName, false)) {
          activeMissionName = "";
        }
        return;
      }

      // Back-fills the tutorial as completed for profiles that already have more than one garage
      // visit, so it is never offered to them.
      if(Profile.Instance.GarageCounter > 1 && GM.Instance.gameController.ActiveMode == GameController.Mode.GARAGE && !completedMissions.ContainsKey("Tutorial")) {
        Mission.SaveData tutorialEntry = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
        tutorialEntry.lastResult = Mission.Result.COMPLETED;
        completedMissions["Tutorial"] = tutorialEntry;
      }

      // Back-fills BuyFirstCar from earlier race results on the two Redland events named in the
      // keys.
      if(!completedMissions.ContainsKey("BuyFirstCar")) {
        string challengeTrackKey = GM.Instance.Player.Name + ".Redland.TimeLap";
        string raceTimelapKey = GM.Instance.Player.Name + ".Redland.Mission_TimeLap_FirstCar";

        bool challengeChance = Profile.Instance.bestResults.ContainsKey(challengeTrackKey);
        bool raceTrackChance = Profile.Instance.bestResults.ContainsKey(raceTimelapKey);
        int challengePosition = -1;

        if(challengeChance) {
          challengePosition = Profile.Instance.bestResults[challengeTrackKey].position;
        }

        // An entry is only written when there is some racing record (race points or either
        // result); a player with none keeps BuyFirstCar unrecorded so it can still trigger.
        if(Profile.Instance.racepoints > 0 || raceTrackChance || challengePosition > 0) {
          bool buyFirstCarComplete = false;
          // Completed with a challenge position of at most 3 or a first place in the first-car
          // time lap; otherwise it is recorded as FAILED, which still marks it as seen.
          if(challengeChance && challengePosition <= 3) {
            buyFirstCarComplete = true;
          }

          if(raceTrackChance && Profile.Instance.bestResults[raceTimelapKey].position == 1) {
            buyFirstCarComplete = true;
          }

          Mission.SaveData buyFirstCarEntry = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
          if(buyFirstCarComplete) {
            buyFirstCarEntry.lastResult = Mission.Result.COMPLETED;
          } else {
            buyFirstCarEntry.lastResult = Mission.Result.FAILED;
          }

          completedMissions["BuyFirstCar"] = buyFirstCarEntry;
        }
      }

      // Example: with LastMissionTime T, a new pick is allowed once Profile.time exceeds T + 3 ×
      // GM.OneDay. The cooldown is skipped while either Tutorial or BuyFirstCar has no entry.
      double cooldown = this.LastMissionTime + this.minCooldown * GM.OneDay;
      if(cooldown < Profile.time || !completedMissions.ContainsKey("Tutorial") || !completedMissions.ContainsKey("BuyFirstCar")) {
        // Missions are only chosen in garage mode; elsewhere the selection waits for a later call.
        if(GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE) {
          return;
        }
        // if no active mission, checks if any can be trigger
        if(activeMissionName.Length == 0) {
          // get all missions from file
          string[] allMissions = I18nExtension.i18n("common.mission.missions").Split(',');

          // phase 1: check missions never completed
          List<string> yieldingMissions = new List<string>();
          // Tutorial and BuyFirstCar load as soon as the loop reaches them, in list order, and any
          // missions already collected are dropped.
          foreach(string mission in allMissions) {
            if(!completedMissions.ContainsKey(mission)) {
              if(mission == "Tutorial") {
                Load(mission);
                triggeredMissions++;
                return;
              }
              if(mission == "BuyFirstCar") {
                Load(mission);
                triggeredMissions++;
                return;
              }
              if(ValidateMission(mission)) {
                yieldingMissions.Add(mission);
              }
            }
          }

          // The mission with the highest frequency value is chosen; ties keep
          // the earlier one in the list.
          if(yieldingMissions.Count > 0) {
            // sort by frequency and pop
            string mostFrequent = "";
            // Starting at 0 with a strict comparison means a mission needs a frequency above 0 to
            // be picked. For example, frequencies A=2, B=5, C=5 choose B.
            int highestFrequency = 0;
            foreach(string mission in yieldingMissions) {
              int frequency = int.Parse(I18nExtension.i18n("mission."+mission+".frequency"));
              if(frequency > highestFrequency) {
                highestFrequency = frequency;
                mostFrequent = mission;
              }
            }
            if(!string.IsNullOrEmpty(mostFrequent)) {
              Load(mostFrequent);
              triggeredMissions++;
              return;
            }
          } else {
            // no fresh missions, phase 2: check completed missions whose cooldown has passed, calculate a score (repeats compared to frequency) and pop less repeated
            Dictionary<string, Mission.SaveData> repeatableMissions = new Dictionary<string, Mission.SaveData>();
            // Phase 2 runs only when no never-played mission passed validation.
            foreach(string mission in allMissions) {
              if(completedMissions.ContainsKey(mission)) {
                Mission.SaveData result = completedMissions[mission];
                float missionCooldown = float.Parse(I18nExtension.i18n("mission."+mission+".cooldown"), System.Globalization.CultureInfo.InvariantCulture);
                // A cooldown of -1 marks a mission that never repeats; otherwise it may return
                // cooldown days after its lastEnd.
                if(missionCooldown != -1) {
                  double nextStart = result.lastEnd + missionCooldown * GM.OneDay;
                  if(nextStart <= Profile.time) {
                    if(ValidateMission(mission)) {
                      repeatableMissions.Add(mission, result);
                    }
                  }
                }
              }
            }

            if(repeatableMissions.Count > 0) {
              // sort by frequency*repeat and pop
              string lessFrequent = "";
              // Score is total plays divided by frequency, using integer division; the lowest
              // score wins and ties keep the earlier entry. For example, 4 plays with frequency 3
              // scores 1, and 2 plays with frequency 5 scores 0, so the second mission is chosen.
              int lessFrequency = int.MaxValue;
              foreach(var mission in repeatableMissions) {
                int burned = mission.Value.successes + mission.Value.fails + mission.Value.timeouts + mission.Value.skips;
                int frequency = int.Parse(I18nExtension.i18n("mission."+mission.Key+".frequency"));
                if(burned/frequency < lessFrequency) {
                  lessFrequency = burned/frequency;
                  lessFrequent = mission.Key;
                }
              }
              if(!string.IsNullOrEmpty(lessFrequent)) {
                Load(lessFrequent);
                triggeredMissions++;
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Checks the optional comma-separated "rule:value" list under
    /// mission.&lt;name&gt;.limitations, such as "track:Gutta,skill:pro". A mission with no such
    /// key always passes.
    /// </summary>
    private bool ValidateMission(string mission) {
      // validate limitations
      if(I18n.Instance.ContainsKey("mission."+mission+".limitations")) {
        string[] limitations = I18nExtension.i18n("mission."+mission+".limitations").Split(',');
        foreach(string limitation in limitations) {
          string[] ruleEntry = limitation.Split(':');
          // Entries that do not split into exactly two parts, and unknown rules, are skipped.
          if(ruleEntry.Length == 2) {
            string rule = ruleEntry[0];
            string value = ruleEntry[1];
            switch(rule) {
            case "track":
              switch(value) {
              case "Redland":
              case "Imalona":
              case "Gutta":
              case "Yanagin":
              case "MountYanagin":
              case "DoogaMine":
              case "BoodjaLake400":
              case "BoodjaLake800":
              case "BoodjaLake1600":
              case "BulletRun":
                // Only the listed track names are checked; any other track value imposes no limit.
                if(RaceManager.Instance.IsLocked(value)) {
                  return false;
                }
                break;
              }
              break;
            case "skill":
              // An unrecognised skill value leaves the requirement at NOVICE. The profile skill
              // and the requirement are compared as integers, so the enum order sets the ranking.
              int ruleSkill = (int)Driver.Skills.NOVICE;
              switch(value) {
              case "amateur":
                ruleSkill = (int)Driver.Skills.AMATEUR;
                break;
              case "pro":
                ruleSkill = (int)Driver.Skills.PRO;
                break;
              case "revhead":
                ruleSkill = (int)Driver.Skills.REVHEAD;
                break;
              }
              if((int)Profile.Instance.skill < ruleSkill) {
                return false;
              }
              break;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Does nothing without a loaded mission; otherwise it starts the mission and tells the UI to
    /// refresh.
    /// </summary>
    public void InitMission() {
      if(activeMission != null) {
        activeMission.Init();
        GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1f);
      }
    }

    /// <summary>
    /// Creates a blank history entry on first completion, then stamps the result, its end time and
    /// the mission's start time.
    /// </summary>
    public void CompleteMission(string mission, Mission.Result result) {
      Mission.SaveData loadedResult = completedMissions.ContainsKey(mission)?completedMissions[mission]:new Mission.SaveData(0,0,0,0,0,0,Mission.Result.FAILED);
      loadedResult.lastResult = result;
      loadedResult.lastEnd = Profile.time;
      loadedResult.lastBegin = activeMission.StartTime;
      // COMPLETED adds one point; FAILED, SKIPPED and TIMEOUT each subtract one from the matching
      // point counter.
      int points = -1;
      switch(result) {
      case Mission.Result.COMPLETED:
        loadedResult.successes++;
        points = 1;
        break;
      case Mission.Result.FAILED:
        loadedResult.fails++;
        break;
      case Mission.Result.SKIPPED:
        loadedResult.skips++;
        break;
      case Mission.Result.TIMEOUT:
        loadedResult.timeouts++;
        break;
      }
      completedMissions[mission] = loadedResult;

      if(activeMission != null) {
        // Exact type comparison: the points go to RaceMission or DealerMission only when the
        // runtime type is exactly that class.
        Type type = activeMission.GetType();
        if(type == typeof(RaceMission)) {
          raceMissionPoints += points;
        } else if(type == typeof(DealerMission)) {
          dealerMissionPoints += points;
        }
      }

      // Opens the notepad only if it is not already registered as open.
      if(missionInfo == null) {
        GM.Instance.Event(GameEventType.UI, "Show", "MissionInfo");
      }
      GM.Instance.Event(GameEventType.UI, "carlift_position_down");
      // Starts the global cooldown that SelectMission checks.
      this.LastMissionTime = Profile.time;
    }

    /// <summary>
    /// Must clear the mission, name and data before Init; SelectMission returns early while any
    /// mission or name is set, so skipping the reset would reload the same mission.
    /// </summary>
    public void RemoveMission() {
      if(activeMission != null) {
        UnityEngine.Object.Destroy(activeMission.gameObject);
      }

      activeMission = null;
      activeMissionName = "";
      activeMissionData = null;
      Profile.Instance.Save(-1);

      GM.Instance.Event(GameEventType.UI, "mission_updated", "", 1f);

      Init();
      InitMission();
    }

    /// <summary>
    /// Returns false for a null or empty name. On any failure it leaves no active mission and an
    /// empty name. fromZero true starts fresh; false applies the saved bytes in activeMissionData.
    /// </summary>
    public bool Load(string name, bool fromZero = true) {
      if(name != null) {
        if(name.Length > 0) {
          Mission newMission = null;
          // get any mission in scene
          Mission[] missions = GameObject.FindObjectsOfType<Mission>();
          if(missions != null) {
            if(missions.Length > 0) {
              if(Application.isPlaying) {
                newMission = missions[0];
                if(newMission != null) {
                  if(newMission.name != name ||
                      newMission != activeMission) {
                    GameObject.Destroy(newMission.gameObject);
                  }
                }
              }
            }
          }

          // instantiate prefab
          string missionPrefab = String.Format("{0}/{1}", missionPrefabPath, name);
          GameObject missionObject = null;
          try {
            // A load or instantiate failure, including a missing prefab, lands in the outer catch
            // and returns false.
            missionObject = GameObject.Instantiate(Resources.Load<GameObject>(missionPrefab));
            if(missionObject == null) {
              activeMission = null;
              this.activeMissionName = "";
              return false;
            }

            // The object name is set to the mission name because activeMissionName,
            // completedMissions keys and localization keys are all read from it.
            missionObject.name = name;

            // get mission script
            newMission = missionObject.GetComponent<Mission>();
            if(newMission == null) {
              GameObject.Destroy(missionObject);
              activeMission = null;
              this.activeMissionName = "";
              return false;
            }

            // reset mission progress data
            if(fromZero) {
              activeMissionData = null;
            }

            // force mission specific save data (loaded from profile)
            if(activeMissionData != null && activeMissionData.Length != 0 && !fromZero) {
              try {
                VProp missionprop = new VProp();
                missionprop.Deserialize(activeMissionData);
                // A mission that rejects its saved data, or data that fails to deserialize, is
                // destroyed rather than run half-restored.
                if(!(newMission.Load(missionprop))) {
                  GameObject.Destroy(missionObject);
                  activeMission = null;
                  this.activeMissionName = "";
                  return false;
                }
              } catch(Exception) {
                GameObject.Destroy(missionObject);
                activeMission = null;
                this.activeMissionName = "";
                return false;
              }
            }

            this.activeMission = newMission;
            this.activeMissionName = newMission.name;
          } catch(Exception) {
            activeMission = null;
            this.activeMissionName = "";
            return false;
          }
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True only when a mission is loaded and its runtime type equals the given type exactly;
    /// subclasses do not match.
    /// </summary>
    public static bool ActiveMissionTypeIs(Type type) {
      if(Instance.Mission == null) {
        return false;
      }
      return type == Instance.Mission.GetType();
    }
  }
}
