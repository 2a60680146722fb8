/*
 * Holds one driver's outcome of a race. It keeps identity (driver, track, and race name or mode),
 * totals such as time, top speed, position and money, and per-lap and per-checkpoint value lists.
 * Reset clears the run values for a new attempt, and Set copies another result, including its
 * lists. GetProp and SetProp move the scalar fields to and from a VProp by string key and leave
 * both lists out. The derived getters read the lists and return 0 when a list is empty.
 */
using System.Collections.Generic;
using System;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class RaceResult
    {
        public string race;
        public Race.Mode mode;
        public float time;
        public float topSpeed;
        public float date;
        public string trackID;

        public string driver;
        public int position;
        public float realPosition = 0;
        public float bet;
        public float money;
        public string otherCar = "";
        public string otherDriver = "";
        public int numberOfLaps;
        public string carName;
        public bool finished = false;
        public bool disqualified = false;

        public List<float> checkpoints = new List<float>();
        public List<float> laps = new List<float>();
        public bool restarted;

        /// <summary>
        /// Gives "driver.trackID.race" when a race name is set, otherwise "driver.trackID.MODE"
        /// with the enum name; driver d1 on track t1 with no race name in SPEED mode gives
        /// "d1.t1.SPEED".
        /// </summary>
        public string Key
        {
            get
            {
                if (!String.IsNullOrEmpty(race))
                    return String.Format("{0}.{1}.{2}", driver, trackID, race);
                if (mode == Race.Mode.TIME || mode == Race.Mode.RACE)
                    return String.Format("{0}.{1}.{2}", driver, trackID, mode);
                return String.Format("{0}.{1}.{2}", driver, trackID, mode);
            }
        }

        public float BestLaptime { get { if (laps.Count == 0) return 0; return laps[BestLap]; } }

        /// <summary>
        /// Returns the index of the smallest lap time, and only a strictly smaller value replaces
        /// the current best, so on a tie the earlier lap wins. Laps 62.1, 60.4, 60.4 give 1. With
        /// no laps the result is 0, which is why BestLaptime checks the count before indexing.
        /// </summary>
        public int BestLap
        {
            get
            {
                float bestLapVal = 0;
                int bestLap = 0;
                if (laps.Count > 0)
                {
                    bestLapVal = laps[0];
                    for (int i = 0; i < laps.Count; i++)
                    {
                        float lap = laps[i];
                        if (lap < bestLapVal)
                        {
                            bestLapVal = lap;
                            bestLap = i;
                        }
                    }
                }
                return bestLap;
            }
        }

        public float LastLaptime { get { if (laps.Count == 0) return 0; return laps[laps.Count - 1]; } }

        public float LastCPTime { get { if (checkpoints.Count == 0) return 0; return checkpoints[checkpoints.Count - 1]; } }

        /// <summary>
        /// Passes the fields' own values to Reset, so race stays at its default null and mode at
        /// the enum's default value.
        /// </summary>
        public RaceResult()
        {
            Reset(race, mode);
        }

        public RaceResult(RaceResult newResult)
        {
            Set(newResult);
        }

        /// <summary>
        /// Clears the run values and both lists but keeps trackID, driver, carName, numberOfLaps,
        /// bet and realPosition, so the same object can be reused for another attempt by the same
        /// driver on the same track.
        /// </summary>
        public void Reset(string newRace, Race.Mode newMode)
        {
            race = newRace;
            mode = newMode;
            money = 0;
            otherCar = "";
            otherDriver = "";
            time = 0;
            topSpeed = 0;
            date = 0;
            position = 0;
            finished = false;
            disqualified = false;
            laps.Clear();
            checkpoints.Clear();
            restarted = false;
        }

        public void AddLap(float val)
        {
            laps.Add(val);
        }

        /// <summary>
        /// Copies field by field; realPosition and bet are not copied. The lists are cleared and
        /// refilled rather than shared, so a later AddLap on either object leaves the other
        /// unchanged.
        /// </summary>
        public void Set(RaceResult newResult)
        {
            race = newResult.race;
            mode = newResult.mode;
            trackID = newResult.trackID;
            driver = newResult.driver;
            numberOfLaps = newResult.numberOfLaps;
            time = newResult.time;
            date = newResult.date;
            money = newResult.money;
            otherCar = newResult.otherCar;
            otherDriver = newResult.otherDriver;
            position = newResult.position;
            carName = newResult.carName;
            finished = newResult.finished;
            topSpeed = newResult.topSpeed;
            disqualified = newResult.disqualified;

            laps.Clear();
            laps.AddRange(newResult.laps);
            checkpoints.Clear();
            checkpoints.AddRange(newResult.checkpoints);
            restarted = newResult.restarted;
        }

        /// <summary>
        /// Writes only the scalar summary; topSpeed is stored under the lower-case key "topspeed",
        /// which SetProp reads back with the same spelling.
        /// </summary>
        public VProp GetProp()
        {
            VProp prop = new VProp();
            prop.SetString("trackID", trackID);
            prop.SetString("driver", driver);
            prop.SetString("race", race);
            prop.SetString("mode", mode.ToString());
            prop.SetFloat("date", date);
            prop.SetFloat("time", time);
            prop.SetInt("position", position);
            prop.SetFloat("money", money);
            prop.SetString("carName", carName);
            prop.SetString("otherCar", otherCar);
            prop.SetString("otherDriver", otherDriver);
            prop.SetInt("numberOfLaps", numberOfLaps);
            prop.SetFloat("topspeed", topSpeed);
            return prop;
        }

        /// <summary>
        /// Each read falls back to the current value when its key is missing, except mode, which
        /// has no fallback, and topSpeed, which falls back to 0. A missing or unknown mode name
        /// makes Enum.Parse throw. The empty catch then leaves date and every later field
        /// unchanged, while trackID, driver and race have already been updated.
        /// </summary>
        public void SetProp(VProp prop)
        {
            try
            {
                trackID = prop.GetString("trackID", trackID);
                driver = prop.GetString("driver", driver);
                race = prop.GetString("race", race);
                mode = (Race.Mode)Enum.Parse(typeof(Race.Mode), prop.GetString("mode", ""));
                date = prop.GetFloat("date", date);
                time = prop.GetFloat("time", time);
                position = prop.GetInt("position", position);
                money = prop.GetFloat("money", money);
                carName = prop.GetString("carName", carName);
                otherCar = prop.GetString("otherCar", otherCar);
                otherDriver = prop.GetString("otherDriver", otherDriver);
                numberOfLaps = prop.GetInt("numberOfLaps", numberOfLaps);
                topSpeed = prop.GetFloat("topspeed", 0);
            }
            catch { }
        }

        /// <summary>
        /// Writes the same twelve fields in the same order as GetProp, without topSpeed, joined by
        /// commas.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", trackID, driver, race, mode, date, time, position, money, carName, otherCar, otherDriver, numberOfLaps);
        }
    }
}
