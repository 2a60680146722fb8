/*
 * Defines a dealer order in which the player prepares a car to a customer's standard and delivers
 * it. Start seeds the missioncar_delivered semaphore, finishes at once if it is already DONE, and
 * otherwise builds the Intro, Main and Finish states. Each validation first sets the condition
 * limits from the order's kind and grade, then walks the mission car's parts and raises problem
 * flags, which GetTasklist turns into task states. Brand choice, delivery place and template key
 * feed the intro state that sets up the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Xml.Serialization;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Order settings such as kind, grade, delivery places and the requested car, plus the flags
    /// from the last validation, live on this object and are read and written by its states.
    /// </summary>
    public class DealerMission : Mission
    {
        /// <summary>
        /// MultiOrder has no case in SetMinimumLevels or isCarSuitable, so it reuses the limits
        /// already set and accepts any car.
        /// </summary>
        public enum Kind { Family = 0, Worker = 1, Original = 2, Race = 3, MultiOrder = 4 }
        /// <summary>
        /// The integer values index the rows of racingPointRange and set the price factors in
        /// DealerMissionIntro.
        /// </summary>
        public enum Grade { Low = 0, Medium = 1, Normal = 2 }

        /// <summary>
        /// The values are the state ids and match the order in which Start adds the states.
        /// </summary>
        private enum State
        {
            Intro,
            Main,
            Finish
        }

        public Kind kind = Kind.Family;
        public Grade grade = Grade.Normal;
        /// <summary>
        /// Brands GetBrand picks from for Family orders; other kinds draw from carBrands.
        /// </summary>
        string[] validFamilyCars = { "Buthanbang", "Wanja" };
        string[] carBrands = { "Buthanbang", "Walea", "Wanja", "Narnoo", "Camira", "Jingu", "Panania", "Kanji", "Magura" };
        /// <summary>
        /// Parts a complete car must have. Repeated entries need that many copies, so four Tire
        /// entries require four installed tires. CheckCar removes one entry per installed part, and
        /// any leftover marks a missing part.
        /// </summary>
        VComponent[] partsForValidate = {VComponent.Motor, VComponent.Carburetor, VComponent.Generator, VComponent.DriveBelt, VComponent.Ignition, VComponent.Sparks,
                                         VComponent.ExhaustManifold, VComponent.OilFilter, VComponent.AirFilter, VComponent.Oil, VComponent.WaterPump, VComponent.Thermostat, VComponent.Steering,
                                         VComponent.SteeringWheel, VComponent.AntiRollBar, VComponent.AntiRollBar, VComponent.Suspension, VComponent.Suspension, VComponent.Suspension,
                                         VComponent.Suspension, VComponent.Hub, VComponent.Hub, VComponent.Hub, VComponent.Hub,
                                         VComponent.Rim, VComponent.Rim, VComponent.Rim, VComponent.Rim, VComponent.Brake, VComponent.Brake, VComponent.Brake, VComponent.Brake,
                                         VComponent.Tire, VComponent.Tire, VComponent.Tire, VComponent.Tire, VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar, VComponent.SwayBar,
                                         VComponent.DifferentialBox, VComponent.HalfAxle, VComponent.HalfAxle, VComponent.DriveShaft, VComponent.Battery, VComponent.Radiator, VComponent.Fan,
                                         VComponent.Starter, VComponent.Water, VComponent.HeadLight, VComponent.HeadLight, VComponent.TailLight, VComponent.TailLight, VComponent.Fusebox,
                                         VComponent.Horn, VComponent.Fuel, VComponent.Dashboard, VComponent.ExhaustMidpipe, VComponent.Muffler
                                       };

        /// <summary>
        /// Parts that Original orders do not require to carry the car's brand.
        /// </summary>
        VComponent[] originalityExcludes = {
            VComponent.Clutch,
            VComponent.Stats,
            VComponent.Fusebox,
            VComponent.Horn,
            VComponent.Battery,
            VComponent.Thermostat,
            VComponent.WaterPump,
            VComponent.Oil,
            VComponent.Fuel,
            VComponent.Tire,
            VComponent.Rim
        };

        /// <summary>
        /// Delivery places GetPoi chooses from; it must hold at least one entry when GetPoi runs.
        /// </summary>
        public Map.Places[] deliverPlaces = { };

        // request data
        public string car;
        /// <summary>
        /// Race points read from the car's Stats part by the last CheckCar of a Race order;
        /// GetTasklist compares them with requestedRacePoints.
        /// </summary>
        public float racingPoints = 0;

        [HideInInspector]
        public int[,] racingPointRange = { { 2, 6 }, { 4, 12 }, { 10, 25 } };

        [HideInInspector]
        public Dictionary<string, string> baseAds = new Dictionary<string, string>() {
            { "Wanja", "newspaper_wanja.Wanja_75_new" },
            { "Buthanbang", "newspaper_buthanbang.Buthanbang_69_New" },
            { "Walea", "newspaper_walea.Walea_75SL4_New" },
            { "Narnoo", "newspaper_narnoo.Narnoo_New" },
            { "Jingu", "newspaper_jingu.Jingu_57New1" },
            { "Magura", "newspaper_magura.Magura_New" },
            { "Panania", "newspaper_panania.Panania_New" },
            { "Camira", "newspaper_camira.Camira_new" },
            { "Kanji", "newspaper_kanji.Kanji_new" },
            { "Wanja_UTE", "newspaper_wanja.Wanja_pickup_new" }
        };

        /// <summary>
        /// Percent of race points removed when the player works on one of these components; Motor
        /// at 35 turns 10 points into 6.5.
        /// </summary>
        Dictionary<VComponent, float> penaltyPoint = new Dictionary<VComponent, float>() {
              {VComponent.Motor, 35 },
             {VComponent.GearBox, 25 },
             {VComponent.DifferentialBox, 20 },
             {VComponent.Supercharger, 30 }
        };

        /// <summary>
        /// SetMinimumLevels overwrites both on each validation; they start at the strictest level.
        /// </summary>
        VComp.Condition minSafety = VComp.Condition.NEW, minGeneric = VComp.Condition.NEW;
        /// <summary>
        /// Lowest allowed cleanliness, from 0 to 1; Worker orders never set it, and the paint check
        /// skips them.
        /// </summary>
        float minPaint = 1;
        [HideInInspector]
        public bool oilProblem;
        [HideInInspector]
        public bool coolantProblem;
        [HideInInspector]
        public bool filterProblem;
        [HideInInspector]
        public bool originProblem;
        [HideInInspector]
        public bool racingpointProblem;
        [HideInInspector]
        public bool missingpartProblem;
        [HideInInspector]
        public bool wrongtireProblem;
        [HideInInspector]
        public bool fuelProblem;
        [HideInInspector]
        public bool safetyProblem;
        [HideInInspector]
        public bool genericProblem;
        [HideInInspector]
        public bool paintProblem;

        /// <summary>
        /// Sets up the order when the mission object starts: a completed record is reset to
        /// UNFINISHED, and the states are built only while the delivery semaphore is not DONE.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (MissionControl.Instance.completedMissions.ContainsKey(name))
            {
                MissionControl.Instance.completedMissions[name].lastResult = Result.UNFINISHED;
            }
            SetGarageButtons(true);
            // The semaphore is seeded only when none exist, so values already held are kept.
            if (semaphores.Count == 0)
            {
                semaphores.Add("missioncar_delivered", TaskState.UNFINISHED);
            }

            // IsMissionComplete also deletes a delivered mission car from the player's cars.
            if (IsMissionComplete() == TaskState.DONE)
            {
                // mission is already done, skip all tasks and dialogs
                Finish();
                return;
            }
            // Cleared first so a repeated Start does not add the states twice; their list order
            // follows the State values.
            states.Clear();
            states.Add(new DealerMissionIntro(this, (int)State.Intro));
            states.Add(new DealerMissionMain(this, (int)State.Main));
            states.Add(new DealerMissionFinish(this, (int)State.Finish));
        }

        public override bool Finish(bool cancel = false)
        {
            var success = base.Finish(cancel);
            mc.Init();
            mc.InitMission();
            return success;
        }

        /// <summary>
        /// Besides reporting the delivery semaphore, this removes the mission car from the player
        /// each time it is asked after delivery.
        /// </summary>
        public override TaskState IsMissionComplete()
        {
            if (GetSemaphoreValue("missioncar_delivered") == TaskState.DONE)
            {
                if (player.HasCar(missionCar))
                    player.DeleteCar(missionCar);
                return TaskState.DONE;
            }
            else
                return TaskState.UNFINISHED;
        }

        /// <summary>
        /// Only a car whose Model equals missionCar is blocked; with no mission car set, every car
        /// may be sold.
        /// </summary>
        public override bool AllowToSell(CarLogic car, bool dialog = false)
        {
            if (!string.IsNullOrEmpty(missionCar) && car.Model == missionCar)
            {
                // player is not allowed to sell mission car
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when a mission car is set and CheckCar raised none of the flags tested
        /// below. With customer true the fuel level is not checked, which is how GetTasklist calls
        /// it for its per-area tasks.
        /// </summary>
        public bool ValidateCar(bool customer = false)
        {
            oilProblem = false;
            coolantProblem = false;
            filterProblem = false;
            originProblem = false;
            racingpointProblem = false;
            missingpartProblem = false;
            wrongtireProblem = false;
            fuelProblem = false;
            safetyProblem = false;
            genericProblem = false;
            paintProblem = false;

            // The levels are the order's also before a car is chosen, as the notepad shows them.
            SetMinimumLevels();

            // Without a mission car the flags stay cleared but the result is false.
            if (string.IsNullOrEmpty(missionCar))
                return false;

            CheckCar(customer);

            if (safetyProblem || genericProblem || paintProblem || oilProblem || missingpartProblem || coolantProblem || originProblem || fuelProblem || racingpointProblem || wrongtireProblem)
                return false;

            return true;
        }

        /// <summary>
        /// Walks each part of the mission car once, tracking the worst safety and generic condition
        /// and the lowest cleanliness, then compares them with the limits from SetMinimumLevels.
        /// </summary>
        private void CheckCar(bool customer)
        {
            var car = GM.Instance.GetCar(missionCar);
            if (car == null)
                return;

            // cleanliness holds the cleanest-fraction minimum over rims and body (1 - rust, dirt or
            // wear); 1 means no wear.
            float cleanliness = 1; // worst
            // Both minimums start at NEW and only move down, to the worst condition found in their
            // part group.
            VComp.Condition minGenericStatus = VComp.Condition.NEW;
            VComp.Condition minSafetyStatus = VComp.Condition.NEW;

            // A copy, so removing found parts leaves partsForValidate intact.
            List<VComponent> compsForCheck = new List<VComponent>(partsForValidate);

            foreach (var part in car.parts)
            {
                // List.Remove drops a single matching entry, so each installed part covers one
                // required copy.
                compsForCheck.Remove(part.Id);

                // For Original orders each part outside originalityExcludes must carry the car's
                // own brand, compared as strings.
                if (kind == Kind.Original && Array.IndexOf(originalityExcludes, part.Id) == -1)
                {
                    if (part.Brand.ToString() != car.carBrand)
                        originProblem = true;
                }

                VComp.Condition partStatus = VComp.Condition.NEW;

                switch (part.Id)
                {
                    case VComponent.Stats:
                        // Only Race orders read race points; other kinds leave racingPoints as it
                        // was.
                        if (kind == Kind.Race)
                        {
                            Stats carStats = part as Stats;
                            if (carStats != null && kind == Kind.Race)
                            {
                                racingPoints = carStats.RacePoints;
                                if (racingPoints < requestedRacePoints)
                                    racingpointProblem = true;
                            }
                        }
                        break;

                    // A Dashboard or ExhaustMidpipe whose GetMountPoints(true) returns any entry
                    // counts as a missing part.
                    case VComponent.Dashboard:
                        // Check miss part
                        if (part.GetMountPoints(true).Length != 0)
                            missingpartProblem = true;
                        break;

                    case VComponent.ExhaustMidpipe:
                        // Check miss part
                        if (part.GetMountPoints(true).Length != 0)
                            missingpartProblem = true;
                        break;

                    // A supercharger drops the AirFilter requirement and counts toward the generic
                    // minimum.
                    case VComponent.Supercharger:
                        // AirFilter not required
                        compsForCheck.Remove(VComponent.AirFilter);

                        partStatus = part.GetCondition();
                        if (partStatus < minGenericStatus)
                            minGenericStatus = partStatus;

                        break;

                    // Brakes, hubs, steering, suspension, lights and sway bars set the safety
                    // minimum.
                    case VComponent.Brake:
                    case VComponent.Hub:
                    case VComponent.Steering:
                    case VComponent.Suspension:
                    case VComponent.HeadLight:
                    case VComponent.TailLight:
                    case VComponent.SwayBar:
                        partStatus = part.GetCondition();
                        if (partStatus < minSafetyStatus)
                        {
                            minSafetyStatus = partStatus;
                        }
                        break;

                    // Every kind except Race needs HARD tires, and any other type sets
                    // wrongtireProblem; tire condition counts toward the safety minimum.
                    case VComponent.Tire:
                        var tire = part as Tire;
                        if (tire != null)
                        {
                            // Use soft instead hard tires on racecars
                            if (kind != Kind.Race && tire.Type != Tire.MaterialType.HARD)
                            {
                                wrongtireProblem = true;
                            }

                            partStatus = tire.GetCondition();
                            if (partStatus < minSafetyStatus)
                            {
                                minSafetyStatus = partStatus;
                            }
                        }

                        break;

                    // Rims count toward safety and lower cleanliness by their rust and dirt: a
                    // rust of 0.2 gives 0.8.
                    case VComponent.Rim:
                        var rim = part as Rim;
                        if (rim != null)
                        {
                            partStatus = rim.GetCondition();
                            if (partStatus < minSafetyStatus)
                            {
                                minSafetyStatus = partStatus;
                            }

                            if (1 - rim.Rust < cleanliness)
                                cleanliness = 1 - rim.Rust;
                            if (1 - rim.Dirt < cleanliness)
                                cleanliness = 1 - rim.Dirt;
                        }

                        break;

                    // The body is compared directly with minGeneric and sets paintProblem, not
                    // genericProblem, and this check applies to Worker orders too. Rust, dirt and
                    // wear then lower cleanliness, so body rust of 0.3 gives 0.7, below the 0.75 a
                    // Medium Family order needs.
                    case VComponent.Body:
                        var body = part as Body;
                        if (body != null)
                        {
                            partStatus = body.GetCondition();
                            if (partStatus < minGeneric)
                            {
                                paintProblem = true;
                            }

                            if (1 - body.Rust < cleanliness)
                                cleanliness = 1 - body.Rust;
                            if (1 - body.Dirt < cleanliness)
                                cleanliness = 1 - body.Dirt;
                            if (1 - body.Wear < cleanliness)
                                cleanliness = 1 - body.Wear;

                        }
                        break;


                    // Filters stay out of the generic minimum; Original and Race orders need GOOD
                    // filters, other kinds USED.
                    case VComponent.AirFilter:
                    case VComponent.OilFilter:
                        // If part status is less than used then replace
                        partStatus = part.GetCondition();
                        if (partStatus < (kind == Kind.Original || kind == Kind.Race ? VComp.Condition.GOOD : VComp.Condition.USED))
                            filterProblem = true;

                        break;

                    // Oil fails when missing, below USED, or under 95% of MaxAmount: with a
                    // MaxAmount of 4, an amount of 3.7 fails and 3.9 passes.
                    case VComponent.Oil:
                        var oil = part as Oil;
                        if ((oil == null || oil.GetCondition() < VComp.Condition.USED || oil.Amount < oil.MaxAmount * .95f))
                            oilProblem = true;
                        break;

                    // Coolant fails when missing or under 97% of maxAmount.
                    case VComponent.Water:
                        var water = part as Water;
                        if (water == null || water.Amount < water.maxAmount * 0.97f)
                            coolantProblem = true;

                        break;

                    // Fuel is checked only when customer is false, and then Amount must reach
                    // Reservoir.
                    case VComponent.Fuel:
                        var fuel = part as Fuel;
                        if (!customer)
                        {
                            if (fuel == null || fuel.Amount < fuel.Reservoir)
                                fuelProblem = true;
                        }
                        break;
                    // Any other part, such as the motor or a gearbox, sets the generic minimum.
                    default:
                        partStatus = part.GetCondition();
                        if (partStatus < minGenericStatus)
                            minGenericStatus = partStatus;
                        break;
                }
            }

            // If car is full setup, compsForCheck should be empty.
            if (compsForCheck.Count > 0)
                missingpartProblem = true;

            // Conditions compare by enum order, a lower value counting as worse.
            if (minSafetyStatus < minSafety)
                safetyProblem = true;

            if (minGenericStatus < minGeneric)
                genericProblem = true;

            // Worker orders are exempt from the cleanliness limit.
            if (kind != Kind.Worker && cleanliness < minPaint)
                paintProblem = true;
        }

        /// <summary>
        /// Sets the three limits from kind and grade; Worker leaves minPaint untouched and
        /// MultiOrder matches no case.
        /// </summary>
        private void SetMinimumLevels()
        {
            switch (kind)
            {
                case Kind.Family:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            minPaint = 0.5f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.75f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.9f;
                            break;
                    }
                    break;
                case Kind.Worker:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            break;
                    }
                    break;

                case Kind.Original:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.BAD;
                            minPaint = 0.5f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.GOOD;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.75f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.95f;
                            break;
                    }
                    break;
                // Race orders need cleanliness 0.95 at every grade.
                case Kind.Race:
                    switch (grade)
                    {
                        case Grade.Low:
                            minSafety = VComp.Condition.USED;
                            minGeneric = VComp.Condition.USED;
                            minPaint = 0.95f;
                            break;
                        case Grade.Medium:
                            minSafety = VComp.Condition.GOOD;
                            minGeneric = VComp.Condition.GOOD;
                            minPaint = 0.95f;
                            break;
                        case Grade.Normal:
                            minSafety = VComp.Condition.NEW;
                            minGeneric = VComp.Condition.NEW;
                            minPaint = 0.95f;
                            break;
                    }
                    break;

            }


        }

        /// <summary>
        /// Acts only on components listed in penaltyPoint and only while the active car's Name
        /// equals missionCar. It lowers the Stats part's RacePoints by the listed percent, so
        /// GearBox on 8 points leaves 6, then shows a speech bubble naming the component.
        /// </summary>
        public void ApplyPenaltyPoint(VComponent compId)
        {
            if (penaltyPoint.ContainsKey(compId))
            {
                if (player.car.Name != missionCar)
                    return;

                var stats = (Stats)player.car.Get("Stats", "Root");
                stats.RacePoints -= stats.RacePoints * (penaltyPoint[compId] / 100);


                string text = I18nExtension.i18n("dialog.charlie_missioncar_penalty_applied.text").Replace("[component]", compId.ToString());
                SpeechBubble(text, 0, "charlie");
            }
        }

        /// <summary>See defintion in Mission class</summary>
        public override string GetMapPlace() { return deliverPoi; }

        /// <summary>See definition in Mission class</summary>
        public override JALVIVIK.DirtyRace.Mission.Task[] GetTasklist()
        {
            // ValidateCar(true) runs first so the per-area tasks read fresh flags with fuel
            // ignored; the final prepare task calls ValidateCar() again with fuel checked, which
            // leaves the flags from that second pass. Until a mission car exists, the safety,
            // generic and paint tasks stay UNFINISHED.
            List<Task> tasklist = new List<Task>();
            var hasMissionCar = !string.IsNullOrEmpty(missionCar);

            // Add Buycar task only if there's no missioncar
            if (string.IsNullOrEmpty(car))
            {
                // The buy task appears only when the order names no car, and it is DONE once a
                // mission car is set.
                var buycarTask = new Task(I18nExtension.i18n("mission.task.buycar"), hasMissionCar ? TaskState.DONE : TaskState.UNFINISHED);
                tasklist.Add(buycarTask);
            }

            ValidateCar(true);

            if (kind == Kind.Race)
            {
                var racepointText = I18nExtension.i18n("mission.task.collect_racepoints").Replace("[racepoints]", requestedRacePoints.ToString());
                // Without a mission car CheckCar does not run, so racingPoints keeps its earlier
                // value.
                var racepointTask = new Task(racepointText, racingPoints >= requestedRacePoints ? TaskState.DONE : TaskState.UNFINISHED);
                tasklist.Add(racepointTask);
            }

            TaskState state;
            // A delivered car counts as done even if the current checks fail.
            state = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE
                    || !safetyProblem ? TaskState.DONE : TaskState.UNFINISHED;

            // The status word is the localised name of the required level, looked up as
            // common.status plus the enum name and lower-cased.
            var prepareCarSafetyTask = new Task(I18nExtension.i18n("mission.task.prepare_car_safety").Replace("[status]", I18nExtension.i18n(string.Format("common.status.{0}", minSafety.ToString())).ToLower(CultureInfo.InvariantCulture)), hasMissionCar ? state : TaskState.UNFINISHED);
            tasklist.Add(prepareCarSafetyTask);

            state = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE
                || !genericProblem ? TaskState.DONE : TaskState.UNFINISHED;

            var prepareCarGenericTask = new Task(I18nExtension.i18n("mission.task.prepare_car_generic").Replace("[status]", I18nExtension.i18n(string.Format("common.status.{0}", minGeneric.ToString())).ToLower(CultureInfo.InvariantCulture)), hasMissionCar ? state : TaskState.UNFINISHED);
            tasklist.Add(prepareCarGenericTask);

            if (kind != Kind.Worker)
            {
                state = GetSemaphoreValue("missioncar_delivered") == TaskState.DONE
                    || !paintProblem ? TaskState.DONE : TaskState.UNFINISHED;

                var prepareCarPaintTask = new Task(I18nExtension.i18n("mission.task.prepare_car_paint"), hasMissionCar ? state : TaskState.UNFINISHED);
                tasklist.Add(prepareCarPaintTask);
            }

            // This second ValidateCar also checks the fuel level.
            var prepareCarTask = new Task(I18nExtension.i18n("mission.task.prepare_car"), GetSemaphoreValue("missioncar_delivered") == TaskState.DONE || ValidateCar() ? TaskState.DONE : TaskState.UNFINISHED);
            tasklist.Add(prepareCarTask);

            // The deliver task takes the semaphore's state directly.
            var deliverTask = new Task(I18nExtension.i18n("mission.task.deliver_car"), GetSemaphoreValue("missioncar_delivered"));
            tasklist.Add(deliverTask);
            return tasklist.ToArray();
        }

        public override string GetDescription()
        {
            // Fills [npcname] from the client, [brand] only when a brand was requested, and
            // [racingpoints] only for Race orders.
            var text = base.GetDescription();

            text = text.Replace("[npcname]", I18nExtension.i18n(string.Format("drivers.{0}.name", client)));
            if (!string.IsNullOrEmpty(requestedBrand))
                text = text.Replace("[brand]", I18nExtension.i18n(string.Format("vcomp.brand.{0}", requestedBrand)));

            if (kind == Kind.Race)
                text = text.Replace("[racingpoints]", requestedRacePoints.ToString());
            return text;
        }

        /// <summary>
        /// Car must be same brand as requested (if there's a request)
        /// </summary>
        public override bool isCarSuitable(string carname, string carbrand, BodyClass bodyclass, BodyVariant bodyvariant)
        {
            // Family needs the requested brand and a Sedan that is not a Pickup, Worker any
            // Pickup, and Original the requested brand; Race and MultiOrder accept any car.
            switch (kind)
            {
                case Kind.Family:
                    if (carbrand != requestedBrand || bodyclass != BodyClass.Sedan || bodyvariant == BodyVariant.Pickup)
                        return false;
                    break;
                case Kind.Worker:
                    if (bodyvariant != BodyVariant.Pickup)
                        return false;
                    break;
                case Kind.Original:
                    if (carbrand != requestedBrand)
                        return false;
                    break;

            }
            return true;
        }

        public string GetBrand()
        {
            // Random.Range with ints excludes the upper bound, so every array entry can be picked.
            if (kind == Kind.Family)
                return validFamilyCars[UnityEngine.Random.Range(0, validFamilyCars.Length)];
            else
                return carBrands[UnityEngine.Random.Range(0, carBrands.Length)];
        }

        public string GetPoi()
        {
            return deliverPlaces[UnityEngine.Random.Range(0, deliverPlaces.Length)].ToString();
        }

        public override string GetTemplateKey()
        {
            // Keys combine kind and grade, such as Dealer_Family_Medium, with Race orders using
            // Dealer_Legend_; DealerMissionIntro builds its intro text key from the result.
            switch (kind)
            {
                case Kind.Family:
                    return "Dealer_Family_" + grade.ToString();
                case Kind.Worker:
                    return "Dealer_Worker_" + grade.ToString();
                case Kind.Original:
                    return "Dealer_Original_" + grade.ToString();
                case Kind.Race:
                    return "Dealer_Legend_" + grade.ToString();
                case Kind.MultiOrder:
                    return "Deale_Multi";
                default:
                    return "";
            }
        }

    }
}
