/*
 * Runs a one-on-one street race against a single NPC. OnEnable picks the opponent, parks it and
 * hides the track. StartDialog offers three stakes that SetMode turns into bet, InitRace places
 * the NPC and the player, and RaceReady and StartRace show the track and control the start-line
 * collider. The first driver to finish all laps takes place 1, and a player win pays twice the
 * stake. An NPC win starts a ten-second deadline in endTimer (-1 when unset), which Update
 * enforces, and SetVisibility and FinishRace both clear it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class StreetRace : Race
    {
        /// <summary>
        /// Opponent ids tried first, on about half the calls to GetOpponent.
        /// </summary>
        public string[] bossList;
        public float money1st;
        public float money2nd;
        public float money3rd;

        protected Driver npc;
        private bool raceInited;

        public List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Time.time at which the player's race is ended after the NPC has finished; -1 means no
        /// deadline.
        /// </summary>
        private float endTimer = -1;

        protected override void OnEnable()
        {
            base.OnEnable();
            mode = Mode.STREETRACE;
            player.result.mode = mode;
            bet = 0f;
            npc = GetOpponent();
            // With no opponent, this returns before the track is hidden or anyone is parked, and
            // InitRace later cancels the race.
            if(npc == null)
                return;
            SetVisibility(false);
            raceInited = false;
            if (npc != null)
            {
                InitParkingMode(new string[] { npc.Id });
                if (player.IsFriend(npc.Id))
                {
                    // The dialog key is built from the GameObject's name without "(Clone)",
                    // lower-cased with the invariant culture. The friend event is raised only when
                    // that text exists, after a random 2 to 15 delay, with data "npcId,name".
                    string name = base.name.Replace("(Clone)", "").ToLower(CultureInfo.InvariantCulture);
                    string key = string.Format("dialog.{0}.text", name);
                    if (I18n.Instance.ContainsKey(key))
                    {
                        float dt = UnityEngine.Random.Range(2f, 15f);
                        GM.Instance.Event(GameEventType.UI, "StreetRaceFriend", npc.Id + "," + name, dt);
                    }
                }
            }
        }


        public override void Update()
        {
            base.Update();
            // The deadline is checked only after InitRace and while stopTime is still 0. When it
            // expires, the player is marked finished and the race ends with no delay; positions
            // stay as set when the NPC finished.
            if (raceInited && endTimer != -1 && stopTime == 0)
            {
                if (endTimer < Time.time)
                {
                    player.result.finished = true;
                    FinishRace(0);
                }
            }
        }


        /// <summary>
        /// Returns a driver whose car passes ValidateCar, or null; the current mission's client is
        /// never picked.
        /// </summary>
        protected Driver GetOpponent()
        {
            string currClient = null;
            Driver driver = null;
            if (MissionControl.Instance.Mission != null)
                currClient = MissionControl.Instance.Mission.client;
            // The integer overload of Random.Range excludes the upper bound, so the result is 0 or
            // 1 and the boss list is tried on about half the calls.
            if (bossList.Length > 0 && UnityEngine.Random.Range(0, 2) == 0)
            {
                List<string> list = new List<string>(bossList);
                if (!string.IsNullOrEmpty(currClient)) list.Remove(currClient);
                GM.Randomize(list);
                foreach (string id in list)
                {
                    // Skips a boss whose localized name is the customer of the active tow place.
                    if (TowPlaceManager.Instance.GetActiveTowPlace() != null && TowPlaceManager.Instance.Customer == I18nExtension.i18n(String.Format("drivers.{0}.name", id))) continue;
                    driver = GM.Instance.GetDriver(carTypes[0], id, true);

                    if (driver != null)
                    {
                        // This condition reduces to: the id is a track boss and its name key is
                        // not in beatenUpRacers. Such bosses are skipped.
                        if (GM.Instance.trackBosses.Contains(id) && (!GM.Instance.trackBosses.Contains(id) || !Profile.Instance.beatenUpRacers.Contains(String.Format("drivers.{0}.name", id))))
                        {
                            continue;
                        }
                        if (ValidateCar(driver))
                        {
                            return driver;
                        }
                    }
                }
            }
            driver = null;
            // Tries each driver of the skill once, in random order; when none passes the checks
            // there is no opponent.
            foreach (string id in GM.Instance.GetDriverNames(-1, driverSkill))
            {
                if (TowPlaceManager.Instance.GetActiveTowPlace() && TowPlaceManager.Instance.Customer == id) continue;
                if (!String.IsNullOrEmpty(currClient) && id == currClient) continue;
                driver = GM.Instance.GetDriver(carTypes[0], id, false);

                if (ValidateCar(driver))
                {
                    // Drivers of REVHEAD skill are accepted only after they appear in
                    // beatenUpRacers.
                    if (driver.Skill != Driver.Skills.REVHEAD || Profile.Instance.beatenUpRacers.Contains(String.Format("drivers.{0}.name", id)))
                        return driver;
                }
                driver = null;
            }
            return driver;
        }

        /// <summary>
        /// Shows or hides waypoints, the minimap, the center line, the extra objects and every
        /// checkpoint. It also sets endTimer to -1, so any call cancels a pending deadline.
        /// </summary>
        void SetVisibility(bool flag)
        {
            if (waypoints != null)
            {
                waypoints.SetActive(flag);
            }
            if (minimap != null)
            {
                minimap.gameObject.SetActive(flag);
            }
            if (waypoints != null)
            {
                waypoints.SetActive(flag);
            }
            if (centerLine != null)
            {
                centerLine.SetActive(flag);
            }
            if (objects != null)
            {
                foreach (GameObject obj in objects)
                {
                    obj.SetActive(flag);
                }
            }
            EnableCheckpoints(flag);
            endTimer = -1;
        }

        void EnableCheckpoints(bool flag)
        {
            if (checkpoints != null)
            {
                foreach (Checkpoint cp in checkpoints)
                {
                    cp.gameObject.SetActive(flag);
                }
            }
        }

        protected override void InitRace()
        {
            if (npc == null)
            {
                GM.Instance.Dialog("charlie", "car_is_not_suitable");
                GM.Instance.Event(GameEventType.RACE, "Cancel", "", 0);
                return;
            }
            // Removes every driver except the player and the opponent, then rebuilds the list
            // through InitDriver: the NPC gets slot 1 and the player slot 2.
            if (drivers != null)
            {
                foreach (Driver driver in drivers)
                {
                    if (driver != player && driver != npc)
                        GM.Instance.RemoveDriver(driver);
                }
                drivers.Clear();
            }

            if (raceHUD == null)
                raceHUD = GM.Instance.AddHud("StreetRaceInfo");

            player.nextCheckpoint = GetStartLine();
            player.checkpointCount = 0;
            player.SetWaypoints(waypoints);
            player.Midline = Midline.ToArray();
            player.trackType = trackType;
            player.result.mode = Mode.STREETRACE;
            InitDriver(1, npc);
            InitDriver(2, player);
            // Records the opponent's car and id in the player's result; RestartRace sets them
            // again.
            player.result.otherCar = npc.DefaultCar;
            player.result.otherDriver = npc.Id;

            // Deactivates the TriggerOnSpot children once the race is set up.
            TriggerOnSpot[] list = GetComponentsInChildren<TriggerOnSpot>();
            if (list != null)
            {
                foreach (TriggerOnSpot t in list)
                    t.gameObject.SetActive(false);
            }
            raceInited = true;
            raceHUD.SetActive(true);
        }

        /// <summary>
        /// The start-line collider stays off through the countdown and is turned on in StartRace.
        /// Each driver gets a GetInCar event with data "name,,".
        /// </summary>
        protected override void RaceReady()
        {
            SetVisibility(true);
            if (minimap != null)
                minimap.gameObject.SetActive(true);
            StartLineSetActive(false);
            StartCountDown();
            foreach (Driver driver in drivers)
            {
                GM.Instance.Event(GameEventType.CAR, "GetInCar", driver.Name + ",,", 0);
            }
        }

        protected override void StartRace()
        {
            base.StartRace();
            SetVisibility(true);
            StartLineSetActive(true);
        }

        protected override void RestartRace()
        {
            base.RestartRace();
            if (raceHUD != null)
            {
                // A HUD result of -1 clears the shown time. Checkpoints and the start line stay
                // off until RaceReady shows them again.
                StreetRaceInfoHUD hud = raceHUD.GetComponent<StreetRaceInfoHUD>();
                if (hud)
                    hud.result = -1;
            }
            player.result.otherCar = npc.DefaultCar;
            player.result.otherDriver = npc.Id;
            EnableCheckpoints(false);
            StartLineSetActive(false);
        }

        protected override void RaceCleanup()
        {
            GM.Instance.RemoveDriver(npc);
        }

        protected override void NewLap(Driver driver)
        {
            // A zero laptimeStart means the first line crossing, which only starts the clock. The
            // first lap is then measured from startTime, and later laps use Laptime.
            if (driver.laptimeStart == 0)
            {
                driver.laptimeStart = GM.Instance.Time;
                return;
            }

            float lapTime = driver.result.laps.Count == 0 ? GM.Instance.Time - startTime : driver.Laptime;
            driver.result.mode = Mode.STREETRACE;
            driver.result.time += lapTime;
            driver.result.AddLap(lapTime);
            if (driver.result.laps.Count == numberOfLaps)
            {
                driver.AI = AIMode.Finish;
                driver.result.finished = true;
                if ((object)driver == (object)player)
                {
                    // The HUD shows the time of the final lap, not the total.
                    StreetRaceInfoHUD si = raceHUD.GetComponent<StreetRaceInfoHUD>();
                    if (si)
                        si.result = lapTime;
                }

                if ((object)driver == (object)player)
                {
                    // If the NPC has not finished, the player takes 1 and wins twice the stake. If
                    // the NPC is already done, the positions set at its finish stay and money is
                    // not set here. The race stops after 1.
                    if (!npc.result.finished)
                    {
                        player.result.position = 1;
                        npc.result.position = 2;
                        player.result.money = bet * 2.0f;
                    }
                    endTimer = -1;
                    FinishRace(1.0f);

                }
                else if ((object)driver == (object)npc)
                {
                    // The NPC took 1: the player gets 10 seconds of Time.time to finish before
                    // Update ends the race.
                    if (!player.result.finished)
                    {
                        npc.result.position = 1;
                        player.result.position = 2;
                        GM.Instance.Message("message.race.ends_in_10sec");
                        endTimer = Time.time + 10;
                    }
                }
            }
            driver.laptimeStart = GM.Instance.Time;
        }

        protected override void StartDialog()
        {
            // Does nothing while the player's car is towing.
            if (GM.Instance.Player != null && GM.Instance.Player.car != null && GM.Instance.Player.car.towing)
                return;
            if (npc != null && GM.Instance.gameController != null)
            {
                CameraManager.Instance.Init("Race", CameraManager.CMMode.Drive, GM.Instance.Player.car);
                CameraManager.Instance.SetCamera(Profile.driveCamera, false);
                GM.Instance.Player.AI = AIMode.Stop;

                // The bet dialog's actions send accept_bet_high, med and low back through SetMode;
                // their texts show the public money fields as currency, and the NPC speaks the
                // dialog.
                string k = "dialog." + RaceManager.Instance.TrackID + ".streetrace_bet";
                I18n.Instance.Set(k + ".action_event1", "accept_bet_high");
                I18n.Instance.Set(k + ".action_event2", "accept_bet_med");
                I18n.Instance.Set(k + ".action_event3", "accept_bet_low");
                I18n.Instance.Set(k + ".action_text1", I18n.Currency(money1st));
                I18n.Instance.Set(k + ".action_text2", I18n.Currency(money2nd));
                I18n.Instance.Set(k + ".action_text3", I18n.Currency(money3rd));
                GM.Instance.Dialog(npc.Name, RaceManager.Instance.TrackID + ".streetrace_bet");
            }
        }

        protected override bool SetMode(string mode)
        {
            switch (mode)
            {
                case "accept_bet_high": bet = money1st; return true;
                case "accept_bet_med": bet = money2nd; return true;
                case "accept_bet_low": bet = money3rd; return true;
            }
            return false;
        }

        /// <summary>
        /// Treats checkpoints[0] as the start line and toggles only its BoxCollider; the object
        /// itself stays active.
        /// </summary>
        void StartLineSetActive(bool value)
        {
            if (checkpoints.Count > 0)
            {
                BoxCollider bc = checkpoints[0].GetComponent<BoxCollider>();
                if (bc != null)
                    bc.enabled = value;
            }
        }

        /// <summary>
        /// Raises the Stop race event after the delay, applies the player's last result and clears
        /// endTimer, so Update cannot end the race a second time.
        /// </summary>
        void FinishRace(float delay)
        {
            player.AI = AIMode.Finish;
            GM.Instance.Event(GameEventType.RACE, "Stop", null, delay);
            GM.Instance.Message("message.race_finished");

            player.ApplyLastResult();
            endTimer = -1;
        }
    }
}
