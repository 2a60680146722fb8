/*
 * Runs a speed trial scored by the highest speed measured at checkpoints, not by lap time. With
 * one racer, the player picks gold, silver, bronze or practice in a dialog, and each lap compares
 * the top speed with that medal's limit. With more racers, NPC opponents are chosen in OnEnable,
 * the player bets, and places come from comparing top speeds. Checkpoint matches the car to its
 * expected checkpoint, and CheckpointSpeed records the rounded speed. At the start line or the
 * last checkpoint, NewLap books the lap and settles position and money once the lap count is
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class SpeedLap : Race
    {
        /// <summary>
        /// NONE means nothing has been chosen yet, which StartDialog uses to decide whether to ask;
        /// DUEL is set whenever there is more than one racer.
        /// </summary>
        public enum SpeedMode
        {
            NONE,
            PRACTICE,
            BRONZE,
            SILVER,
            GOLD,
            DUEL
        }

        public int numberOfRacers = 1;
        public SpeedMode speedTrialMode = SpeedMode.NONE;
        public float speedLimit1st;
        public float speedLimit2nd;
        public float speedLimit3rd;

        /// <summary>
        /// The three stakes offered to the player, parsed from localized strings in StartDialog or
        /// SetMode; the chosen one becomes bet.
        /// </summary>
        float money1st;
        float money2nd;
        float money3rd;

        protected override void OnEnable()
        {
            base.OnEnable();
            mode = Mode.SPEED;
            player.result.mode = mode;
            if (numberOfRacers == 1)
            {
                InitDriver(1, player);

            }
            else
            {
                // Opponent names come from the limited NPC list, shuffled and cut at the first
                // comma of each entry, or else from all drivers of the race skill. Each candidate
                // is loaded with its car type, kept by id if the car passes ValidateCar, and
                // removed again either way, so only ids reach InitParkingMode. The loop stops at
                // numberOfRacers - 1 ids and can end with fewer.
                speedTrialMode = SpeedMode.DUEL;
                List<string> drivers = new List<string>();
                List<string> names = new List<string>();
                if (limitedRaceNpcList.Length > 0)
                {
                    List<string> list = new List<string>(limitedRaceNpcList);
                    GM.Randomize(list);
                    foreach (var str in list)
                    {
                        names.Add(str.Split(',')[0]);
                    }
                }
                else
                {
                    foreach (var name in GM.Instance.GetDriverNames(-1, driverSkill))
                    {
                        names.Add(name);
                    }
                }

                foreach (string id in names)
                {
                    Driver driver = null;
                    Driver.CarType type = carTypes[0];
                    if (limitedRaceNpcList.Length > 0)
                        type = GetLimitedCarType(id, type);
                    driver = GM.Instance.GetDriver(type, id, false);
                    if (ValidateCar(driver))
                    {
                        drivers.Add(id);
                    }
                    GM.Instance.RemoveDriver(driver);
                    if (drivers.Count == numberOfRacers - 1)
                        break;
                }
                InitParkingMode(drivers.ToArray());
            }
            // Only PRACTICE stops results from being kept; SetMode clears updateResults again when
            // practice is chosen later in the dialog.
            updateResults = speedTrialMode != SpeedMode.PRACTICE;
            if (speedTrialMode == SpeedMode.DUEL || speedTrialMode == SpeedMode.PRACTICE)
                return;
            GM.Instance.Message("message.try_to_beat_the_speedlimit");
        }

        private Race.Skill GetDriverSkill()
        {
            return driverSkill;
        }

        protected override void InitRace()
        {
            if (raceHUD == null)
                raceHUD = GM.Instance.AddHud("SpeedRaceInfo");

            raceHUD.SetActive(true);

            // The player always takes the last grid slot, drivers.Count, and NPCs are numbered
            // from 1, skipping that slot. With NPC A, the player and NPC B, racerPos is 3: A gets
            // 1, B gets 2 and the player 3.
            int racerPos = drivers.Count;
            if (numberOfRacers > 1)
            {
                int pos = 1;
                foreach (Driver driver in drivers)
                {
                    if (pos == racerPos)
                        pos++;
                    if (!driver.isPlayer)
                        InitDriver(pos++, driver);
                }
            }
            InitDriver(racerPos, player);
        }

        protected override void NewLap(Driver driver)
        {
            // A zero laptimeStart marks the first crossing of the line, which only starts the lap
            // clock. The first booked lap is measured from the race's startTime, and later laps
            // use the driver's Laptime.
            if (driver.laptimeStart == 0)
            {
                driver.laptimeStart = GM.Instance.Time;
                return;
            }

            float lapTime = driver.result.laps.Count == 0 ? GM.Instance.Time - startTime : driver.Laptime;
            driver.result.time += lapTime;
            driver.result.AddLap(lapTime);

            driver.result.mode = Mode.SPEED;
            // In a medal mode, position is the medal rank only when the top speed strictly exceeds
            // that medal's limit, otherwise 0. With speedLimit1st 200, a top speed of exactly 200
            // gives 0 and 200.5 gives 1. Practice zeroes money and position on every lap.
            switch (speedTrialMode)
            {
                case SpeedMode.GOLD:
                    driver.result.position = 0;
                    if (driver.result.topSpeed > speedLimit1st)
                        driver.result.position = 1;
                    break;
                case SpeedMode.SILVER:
                    driver.result.position = 0;
                    if (driver.result.topSpeed > speedLimit2nd)
                        driver.result.position = 2;
                    break;
                case SpeedMode.BRONZE:
                    driver.result.position = 0;
                    if (driver.result.topSpeed > speedLimit3rd)
                        driver.result.position = 3;
                    break;
                case SpeedMode.PRACTICE:
                    driver.result.money = 0;
                    driver.result.position = 0;
                    break;
            }
            if (driver.result.laps.Count == numberOfLaps)
            {
                driver.AI = AIMode.Finish;
                if (speedTrialMode == SpeedMode.GOLD || speedTrialMode == SpeedMode.SILVER || speedTrialMode == SpeedMode.BRONZE)
                {
                    // Without a medal, money is set to 0; with one, twice the stake is added to
                    // money.
                    if (driver.result.position > 3 || driver.result.position == 0)
                    {
                        driver.result.position = 0;
                        driver.result.money = 0;
                    }
                    else
                    {
                        driver.result.money += bet * 2.0f;
                    }
                    driver.result.finished = true;
                    GM.Instance.Message("message.race_finished");
                }
                else if (speedTrialMode == SpeedMode.PRACTICE)
                {
                    driver.result.finished = true;
                    GM.Instance.Message("message.race_finished");
                }
                else
                {
                    // Duel or NONE: the place is one plus the number of drivers with a strictly
                    // higher top speed. If the others reached 180 and 195, a driver at 190 gets 2,
                    // and equal speeds share a place.
                    int pos = 1;
                    foreach (Driver d in drivers)
                    {
                        if (d.result.topSpeed > driver.result.topSpeed)
                            pos++;
                    }
                    driver.result.position = pos;
                }
                driver.result.finished = true;
                // Reference comparison: only the player's finish raises the Stop race event, with
                // a delay of 1.
                if ((object)driver == (object)player)
                {
                    GM.Instance.Event(GameEventType.RACE, "Stop", null, 1);
                }
            }
            driver.laptimeStart = GM.Instance.Time;
        }

        /// <summary>
        /// eventData is "car name,checkpoint event". The driver is the last one in drivers whose
        /// car name matches the first part. Unknown cars and drivers already finishing are ignored.
        /// </summary>
        protected override void Checkpoint(string eventData)
        {
            if (checkpoints == null)
                return;
            string[] e = eventData.Split(',');

            Driver driver = null;
            for (int i = 0; i < drivers.Count; i++)
            {
                if (drivers[i].car != null && drivers[i].car.Name == e[0])
                {
                    driver = drivers[i];
                }
            }
            if (driver == null)
            {
                return;
            }
            if (driver.AI == AIMode.Finish)
            {
                return;
            }
            // Only the driver's expected next checkpoint counts. Reaching the start line or the
            // last checkpoint books a lap and goes back to the first checkpoint; any other
            // checkpoint moves on by one. Hitting the wrong checkpoint only warns the player, and
            // only while the race is running.
            if (checkpoints.Count > driver.nextCheckpoint && e[1] == checkpoints[driver.nextCheckpoint].Event)
            {
                CheckpointSpeed(driver);
                if (driver.AI == AIMode.Player)
                {
                    AudioManager.Instance.PlaySound("sfx.race.checkPoint");
                }
                driver.checkpointCount++;
                if (driver.nextCheckpoint != GetStartLine() && driver.nextCheckpoint != checkpoints.Count - 1)
                {
                    driver.nextCheckpoint++;
                }
                else
                {
                    NewLap(driver);
                    driver.nextCheckpoint = GetFirstCheckpoint();
                    GM.Instance.Event(GameEventType.RACE, "NewLap", driver.Name);
                }
            }
            else if (running && driver.AI == AIMode.Player)
            {
                GM.Instance.Message("message.checkpoint_missed");
            }
        }

        /// <summary>
        /// Rounds the speed to two decimals: 123.456 becomes 12345.6, then 12346, then 123.46. The
        /// value goes into result.checkpoints, so in this race that list holds speeds and
        /// LastCPTime returns the last speed; topSpeed keeps the maximum.
        /// </summary>
        void CheckpointSpeed(Driver driver)
        {
            float speedCheck = Mathf.Round(driver.car.speed * 100) / 100;
            driver.result.checkpoints.Add(speedCheck);
            if (driver.result.topSpeed < speedCheck)
                driver.result.topSpeed = speedCheck;
            if (driver.AI == AIMode.Finish)
            {
                return;
            }
            // The first reading of a run (no laps and a single entry) is recorded, but no UI speed
            // event is sent for it.
            if (driver.result.laps.Count == 0 && driver.result.checkpoints.Count == 1)
            {
                return;
            }
            if (player == driver)
            {
                GM.Instance.Event(GameEventType.UI, "checkpoint_speed", speedCheck.ToString());
            }
        }

        /// <summary>
        /// Reassigns positions 1 to n in the order SpeedComparer gives, overwriting the positions
        /// set in NewLap.
        /// </summary>
        public override Driver[] GetRaceResult()
        {
            List<Driver> list = new List<Driver>(drivers);
            list.Sort(new SpeedComparer());
            for (int i = 0; i < list.Count; i++)
            {
                list[i].result.position = i + 1;
            }
            return list.ToArray();
        }

        protected override void StartDialog()
        {
            // With one racer, the medal dialog opens only while no mode has been chosen.
            if (numberOfRacers == 1)
            {
                if (speedTrialMode == SpeedMode.NONE)
                {
                    GM.Instance.Player.AI = AIMode.Stop;
                    GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".speedtrial_select");
                }
            }
            else
            {
                GM.Instance.Player.AI = AIMode.Stop;
                // Stakes are read from the localized keys "events.{track}_{object name}.bet_high",
                // "bet_med" and "bet_low" and parsed with the invariant culture, so a decimal
                // point is expected. The dialog's three actions send the events accept_bet_high,
                // med and low, which come back through SetMode.
                string key = String.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
                string s = I18nExtension.i18n(key + ".bet_high");
                money1st = Single.Parse(s, CultureInfo.InvariantCulture);
                s = I18nExtension.i18n(key + ".bet_med");
                money2nd = Single.Parse(s, CultureInfo.InvariantCulture);
                s = I18nExtension.i18n(key + ".bet_low");
                money3rd = Single.Parse(s, CultureInfo.InvariantCulture);

                string k = "dialog." + RaceManager.Instance.TrackID + ".race_bet";
                I18n.Instance.Set(k + ".action_event1", "accept_bet_high");
                I18n.Instance.Set(k + ".action_event2", "accept_bet_med");
                I18n.Instance.Set(k + ".action_event3", "accept_bet_low");
                I18n.Instance.Set(k + ".action_text1", I18n.Currency(money1st));
                I18n.Instance.Set(k + ".action_text2", I18n.Currency(money2nd));
                I18n.Instance.Set(k + ".action_text3", I18n.Currency(money3rd));
                GM.Instance.Dialog("Charlie", RaceManager.Instance.TrackID + ".race_bet", true, 1f);
            }
        }

        /// <summary>
        /// Returns true for a recognised choice. With several racers, only the three bet events are
        /// accepted. With one racer, the stakes are read again, and a medal choice stores the mode
        /// and its stake and confirms it in a dialog that shows the stake. Anything else returns
        /// false.
        /// </summary>
        protected override bool SetMode(string mode)
        {
            if (numberOfRacers != 1)
            {
                switch (mode)
                {
                    case "accept_bet_high": bet = money1st; return true;
                    case "accept_bet_med": bet = money2nd; return true;
                    case "accept_bet_low": bet = money3rd; return true;
                }
            }
            else
            {
                string key = String.Format("events.{0}_{1}", RaceManager.Instance.TrackID, gameObject.name);
                string s = I18nExtension.i18n(key + ".bet_high");
                money1st = Single.Parse(s, CultureInfo.InvariantCulture);
                s = I18nExtension.i18n(key + ".bet_med");
                money2nd = Single.Parse(s, CultureInfo.InvariantCulture);
                s = I18nExtension.i18n(key + ".bet_low");
                money3rd = Single.Parse(s, CultureInfo.InvariantCulture);
                switch (mode)
                {
                    case "gold":
                        speedTrialMode = SpeedMode.GOLD;
                        bet = money1st;
                        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
                        return true;
                    case "silver":
                        speedTrialMode = SpeedMode.SILVER;
                        bet = money2nd;
                        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
                        return true;
                    case "bronze":
                        speedTrialMode = SpeedMode.BRONZE;
                        bet = money3rd;
                        GM.Instance.DialogWithParam<float>("Charlie", RaceManager.Instance.TrackID + ".speedtrial_accept", bet);
                        return true;
                    case "practice":
                        speedTrialMode = SpeedMode.PRACTICE;
                        // Practice is forced to a single lap with no stake, and keeps no result.
                        numberOfLaps = 1;
                        bet = 0;
                        updateResults = false;
                        return true;
                }
            }
            return false;
        }
    }
}
