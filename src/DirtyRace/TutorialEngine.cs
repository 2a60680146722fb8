/*
 * Handles the engine-swap step. The player takes out the old flat-six, buys and fits a V6,
 * replaces the exhaust manifold and midpipe, fits new air and oil filters, then lowers the lift.
 * OnEvent answers UI and car events with dialogs and flashing buttons, updates the step-local have
 * and installed flags, and sets mission semaphores. CheckStatus rebuilds those flags from the car
 * and inventory, marks the matching newspaper ads, and sets isComplete once all the work is done
 * and the lift is down. Help checks in a fixed order and hints at the first unfinished item.
 */
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class TutorialEngine : MissionState
    {
        /// <summary>
        /// Make the storage-close hint, the first motor-removal hint and the first midpipe-removal
        /// hint play once per entry into this state.
        /// </summary>
        bool firstStoreClose;
        bool firstRemove;
        bool firstExhaustRemove;

        /// <summary>
        /// The has flags mean the right part is owned, fitted or in inventory. The installed flags
        /// mean it is on the car. CheckStatus overwrites or ORs them from the car's real parts.
        /// </summary>
        bool hasMotor;
        bool hasManifold;
        bool hasExhaust;
        bool hasAir;
        bool hasOil;
        bool installedManifold;
        bool installedExhaust;
        bool installedAirFilter;
        bool installedOilFilter;
        bool liftUp;
        /// <summary>
        /// Set by the first motor removal event, or by CheckStatus when a V6 is fitted or a
        /// flat-six sits in inventory.
        /// </summary>
        bool motorRemoved;
        /// <summary>
        /// OnEnter does not reset this flag, unlike the others. It is set by the first midpipe
        /// removal and by CheckStatus.
        /// </summary>
        bool exhaustRemoved;

        public TutorialEngine(Mission mission, int id) : base(mission, id)
        {
        }

        public override bool OnEnter(GameController.Mode mode)
        {
            // These resets are provisional: RefreshUI calls CheckStatus, which recomputes most
            // flags from the car before any hint is chosen.
            motorRemoved = false;
            installedAirFilter = false;
            installedOilFilter = false;
            installedManifold = false;
            installedExhaust = false;
            hasMotor = false;
            hasManifold = false;
            hasExhaust = false;
            hasOil = false;
            hasAir = false;
            firstRemove = true;
            firstExhaustRemove = true;
            firstStoreClose = true;
            isComplete = false;
            // Starts as the car stands; then the carlift_position_down and _up events change it.
            liftUp = player.car != null && player.car.EditMode == CarEditMode.LIFT;

            // The state is accepted only in garage mode; any other mode returns false.
            if (mode == GameController.Mode.GARAGE)
            {
                RefreshUI();
                // Entered again with the old engine out, the newspaper is open, as the first
                // storage close left it.
                if (motorRemoved)
                {
                    mission.newspaperEnabled = true;
                }
                return true;
            }

            return false;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            if (type == GameEventType.UI)
            {
                switch (eventName)
                {
                    case "Show":
                        if (data == "Newspaper")
                        {
                            // newspaper showed
                            mission.Dialog("tutorial_newspaper", true, 0, "charlie");
                        }
                        break;

                    case "newspaper_randomize":
                        // After the newspaper is rerolled, a recheck is queued 0.2 seconds later.
                        // That recheck runs CheckStatus, which reapplies the ad marks for parts
                        // still needed.
                        GM.Instance.Event(GameEventType.UI, "recheck_progress", "", 0.2f);
                        break;

                    case "recheck_progress":
                        CheckStatus();
                        break;

                    case "store_close":
                        // The first storage close after the motor removal disables the garage
                        // buttons, points at the newspaper and opens it for buying.
                        if (firstStoreClose)
                        {
                            mission.DisableGarageButtons();
                            mission.FlashButton("ServiceIconNewspaper", 1, true);
                            mission.Dialog("tutorial_buy_engine", true, 0, "charlie");
                            mission.newspaperEnabled = true;
                            firstStoreClose = false;
                        }
                        break;

                    case "newspaper_ad_bought":
                        switch (data)
                        {
                            // Each exact ad id moves the matching has flag and, where needed, the
                            // next hint.
                            case "newspaper_walea.Motor_SV6_Walea_complete":
                                mission.DisableGarageButtons();
                                // bought
                                mission.Dialog("tutorial_install_engine", true, 0, "charlie");
                                hasMotor = true;
                                break;

                            case "newspaper_walea.Exhaust_Walea_V_single":
                                hasExhaust = true;
                                // Exhaust hints wait for enginedone. Before that, buying only
                                // records ownership.
                                if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
                                {
                                    if (hasManifold)
                                    {
                                        mission.DisableGarageButtons();
                                        if (!installedManifold)
                                            mission.Dialog("tutorial_install_manifold", true, 0, "charlie");
                                        else
                                            mission.Dialog("tutorial_install_exhaust", true, 0, "charlie");
                                    }
                                    else
                                        mission.Dialog("tutorial_buy_manifold", true, 0, "charlie");
                                }
                                break;

                            case "newspaper_walea.ExhaustManifold_V6_Walea_used":
                            case "newspaper_walea.ExhaustManifold_V6_Walea_new":
                                hasManifold = true;
                                if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
                                {
                                    if (hasExhaust)
                                    {
                                        mission.DisableGarageButtons();
                                        mission.Dialog("tutorial_install_manifold", true, 0, "charlie");
                                    }
                                    else
                                        mission.Dialog("tutorial_buy_exhaust_midpipe", true, 0, "charlie");
                                }
                                break;

                            case "newspaper_walea.Airfilter_Walea_new":
                                mission.DisableGarageButtons();
                                // Filter purchases only record ownership. The newspaper keeps
                                // flashing while any of the five required parts is still missing.
                                hasAir = true;
                                if (!HasEverything())
                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                break;

                            case "newspaper_walea.OilFilter_Walea_new":
                                mission.DisableGarageButtons();
                                hasOil = true;
                                if (!HasEverything())
                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                break;
                        }
                        break;

                    case "install_component":
                        try
                        {
                            // The event data is a part id. A non-numeric string throws, and the
                            // empty catch below skips the whole handler, including the completion
                            // check.
                            VComp c = VFactory.Instance.GetPart(int.Parse(data));
                            if (c != null)
                            {
                                switch (c.Id)
                                {
                                    case VComponent.Motor:
                                        // Only a V6 counts as the swap. enginedone is set
                                        // elsewhere: by ComponentChanged or by CheckStatus's
                                        // condition threshold.
                                        if (((Motor)c).distribution == Motor.Distributions.V6)
                                        {
                                            mission.SetSemaphoreValue("engineswap", Mission.TaskState.DONE);
                                            mission.DisableGarageButtons();
                                            GM.Instance.Dialog("Charlie", "tutorial_engine_installed", true);
                                        }
                                        else
                                        {
                                            mission.DisableGarageButtons();
                                            GM.Instance.Dialog("Charlie", "tutorial_engine_wrong", true);
                                        }
                                        break;
                                    case VComponent.ExhaustManifold:
                                        {
                                            var em = (ExhaustManifold)c;
                                            // The manifold must be the expected brand and built
                                            // for a V6. Fitting it sets installedManifold even
                                            // when the midpipe is not yet owned.
                                            if (em.Brand == Brand.Walea && em.distribution == Motor.Distributions.V6)
                                            {
                                                installedManifold = true;
                                                if (hasExhaust)
                                                {
                                                    mission.DisableGarageButtons();
                                                    if (installedExhaust)
                                                    {
                                                        // exhaustdone is set by whichever of manifold and
                                                        // midpipe is fitted second. Example: manifold first,
                                                        // then midpipe, completes through the midpipe branch
                                                        // below.
                                                        mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);
                                                        mission.FlashButton("ServiceIconNewspaper", 1, true);
                                                        GM.Instance.Dialog("Charlie", "tutorial_filters", true);
                                                    }
                                                    else
                                                    {
                                                        GM.Instance.Dialog("Charlie", "tutorial_install_exhaust", true);
                                                    }
                                                }
                                                else
                                                {
                                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                                    GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
                                                }
                                            }
                                            else
                                            {
                                                mission.DisableGarageButtons();
                                                GM.Instance.Dialog("Charlie", "tutorial_manifold_wrong", true);
                                            }
                                        }
                                        break;
                                    case VComponent.ExhaustMidpipe:
                                        {
                                            var emp = (ExhaustMidpipe)c;
                                            // The midpipe must be the expected brand, made for a V
                                            // engine, single, and without a side-skirt tip. A
                                            // match sets installedExhaust.
                                            if (emp.Brand == Brand.Walea && emp.forV && !emp.twin && !emp.sideSkirtTip)
                                            {
                                                installedExhaust = true;

                                                if (hasManifold)
                                                {
                                                    mission.DisableGarageButtons();
                                                    if (installedManifold)
                                                    {
                                                        mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);
                                                        mission.FlashButton("ServiceIconNewspaper", 1, true);
                                                        GM.Instance.Dialog("Charlie", "tutorial_filters", true);
                                                    }
                                                    else
                                                    {
                                                        GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
                                                    }
                                                }
                                                else
                                                {
                                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                                    GM.Instance.Dialog("Charlie", "tutorial_buy_manifold", true);
                                                }
                                            }
                                            else
                                            {
                                                GM.Instance.Dialog("Charlie", "tutorial_exhaust_wrong", true);
                                            }
                                        }
                                        break;

                                    case VComponent.AirFilter:
                                        {
                                            var filter = (AirFilter)c;
                                            // Filters count only after enginedone. Here the
                                            // Modifier must equal exactly 1.0, while CheckStatus
                                            // accepts anything above 0.98.
                                            if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE && (filter != null))
                                            {
                                                mission.DisableGarageButtons();
                                                if (filter.Modifier == 1.0f)
                                                {
                                                    installedAirFilter = true;
                                                    GM.Instance.Dialog("Charlie", "tutorial_filter_air_installed", true);
                                                }
                                                else
                                                {
                                                    GM.Instance.Dialog("Charlie", "tutorial_filter_air_wrong", true);
                                                }

                                                // After an air filter is fitted, the player is
                                                // reminded about the oil filter if it is still
                                                // missing. The oil branch below mirrors this for the
                                                // air filter.
                                                if (!installedOilFilter)
                                                    mission.Dialog("tutorial_filter_install_oil", true, 0, "charlie");

                                                if (!HasEverything())
                                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                            }
                                        }
                                        break;

                                    case VComponent.OilFilter:
                                        {
                                            var filter = (OilFilter)c;
                                            if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE && (filter != null))
                                            {
                                                mission.DisableGarageButtons();
                                                if (filter.Modifier == 1.0f)
                                                {
                                                    installedOilFilter = true;
                                                    GM.Instance.Dialog("Charlie", "tutorial_filter_oil_installed", true);
                                                }
                                                else
                                                {
                                                    GM.Instance.Dialog("Charlie", "tutorial_filter_oil_wrong", true);
                                                }

                                                if (!installedAirFilter)
                                                    mission.Dialog("tutorial_filter_install_air", true, 0, "charlie");

                                                if (!HasEverything())
                                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                            }
                                        }
                                        break;
                                }

                                // Checked after every install; IsFiltersDone also sets the
                                // filtersdone semaphore itself. The lift comes down once the exhaust is done too.
                                if (IsFiltersDone() && mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE)
                                {
                                    mission.DisableGarageButtons();
                                    mission.SetSemaphoreValue("filtersdone", Mission.TaskState.DONE);
                                    mission.FlashButton("ServiceIconLift", 1, true);
                                    mission.Dialog("tutorial_engine_done", true, 0, "charlie");
                                }
                            }
                        }
                        catch (System.Exception)
                        { }
                        break;

                    case "ComponentChanged":
                        mission.DisableGarageButtons();
                        // A Motor component change marks enginedone directly. The follow-up hint
                        // depends on whether the midpipe is already off and which exhaust parts
                        // are owned.
                        if (data == "Motor")
                        {
                            mission.SetSemaphoreValue("enginedone", Mission.TaskState.DONE);
                            mission.DisableGarageButtons();
                            if (exhaustRemoved)
                            {
                                mission.DisableGarageButtons();

                                if (!hasManifold && !hasExhaust)
                                {
                                    GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust", true);
                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                }
                                else if (!hasManifold)
                                {
                                    GM.Instance.Dialog("Charlie", "tutorial_buy_manifold", true);
                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                }
                                else if (!hasExhaust)
                                {
                                    GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
                                    mission.FlashButton("ServiceIconNewspaper", 1, true);
                                }
                                else
                                {
                                    GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
                                }
                            }
                            else
                            {
                                GM.Instance.Dialog("Charlie", "tutorial_remove_exhaust", true);
                            }
                        }
                        break;

                    case "carlift_position_up":
                        // Lift events keep liftUp in step with the car after OnEnter took its
                        // starting value.
                        liftUp = true;
                        break;

                    case "carlift_position_down":
                        mission.DisableGarageButtons();
                        liftUp = false;
                        // Lowering the lift completes the state once CheckStatus finds all the work done.
                        CheckStatus();
                        break;
                }
            }
            else if (type == GameEventType.CAR)
            {
                // PART REMOVE
                if (eventName == "remove_part")
                {
                    // Only the first Motor removal in this entry gives the storage hint. Later
                    // removals, or other parts, skip it.
                    if (firstRemove && data == "Motor")
                    {
                        firstRemove = false;
                        motorRemoved = true;
                        mission.DisableGarageButtons();
                        mission.FlashButton("ServiceIconStorage", 1, true);
                        GM.Instance.Dialog("Charlie", "tutorial_engine_removed", true);
                    }
                    else if (firstExhaustRemove && data == "ExhaustMidpipe")
                    {
                        // The first midpipe removal records exhaustRemoved. Buying hints follow
                        // only once the engine is done, naming whichever exhaust parts are still
                        // missing.
                        firstExhaustRemove = false;
                        exhaustRemoved = true;
                        if (mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
                        {
                            mission.DisableGarageButtons();
                            if (!hasManifold && !hasExhaust)
                            {
                                GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust", true);
                                mission.FlashButton("ServiceIconNewspaper", 1, true);
                            }
                            else if (!hasManifold)
                            {
                                GM.Instance.Dialog("Charlie", "tutorial_buy_manifold", true);
                                mission.FlashButton("ServiceIconNewspaper", 1, true);
                            }
                            else if (!hasExhaust)
                            {
                                GM.Instance.Dialog("Charlie", "tutorial_buy_exhaust_midpipe", true);
                                mission.FlashButton("ServiceIconNewspaper", 1, true);
                            }
                            else
                            {
                                GM.Instance.Dialog("Charlie", "tutorial_install_manifold", true);
                            }
                        }
                    }

                    // Calls IsFiltersDone after every removal event, so a removal can still set
                    // the filtersdone semaphore.
                    if (IsFiltersDone())
                    {
                        mission.DisableGarageButtons();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the flags from the car's parts and the inventory and ticks semaphores; it
        /// never clears a semaphore. Does nothing without a car.
        /// </summary>
        void CheckStatus()
        {
            if (player.car == null)
                return;

            // Condition threshold: a part counts as in good shape above 0.98. The inventory filter
            // check uses >= 0.98.
            float good = 0.98f;

            // engine work
            Motor m = (Motor)player.car.Get("Motor", "Root");
            bool v6Installed = (m != null && m.distribution == Motor.Distributions.V6);
            if (v6Installed)
                mission.SetSemaphoreValue("engineswap", Mission.TaskState.DONE);

            // A fitted V6 alone sets engineswap. enginedone needs its Modifier above 0.98, so a V6
            // at 0.95 gives the swap but not the finish.
            bool v6InstalledDone = v6Installed && m.Modifier > good;
            if (v6InstalledDone)
                mission.SetSemaphoreValue("enginedone", Mission.TaskState.DONE);

            // hasMotor and motorRemoved are overwritten, not ORed. With a V6 fitted both are true.
            // Otherwise a V6 in inventory sets hasMotor, and a flat-six in inventory sets
            // motorRemoved.
            hasMotor = v6Installed;
            motorRemoved = v6Installed;
            if (!hasMotor)
            {
                var inventoryMotors = player.GetFromInventory("Motor");
                foreach (Motor mtr in inventoryMotors)
                {
                    if (mtr != null)
                    {
                        if (mtr.distribution == Motor.Distributions.V6)
                            hasMotor = true;
                        else if (mtr.distribution == Motor.Distributions.Flat6)
                            motorRemoved = true;
                    }
                }
            }
            // The requiredParts indices used here are 0 engine, 4 manifold, 3 midpipe, 1 air
            // filter and 2 oil filter. The flag passed is true while that part is not yet owned.
            mission.MarkNewspaperAd(mission.requiredParts[0], !hasMotor);

            // exhaust manifold install
            ExhaustManifold em = (ExhaustManifold)player.car.Get("ExhaustManifold", "Root");
            // Installed here checks only the V6 distribution, not the brand. hasManifold is only
            // ORed, so it never drops back to false within this entry.
            installedManifold = (em != null && em.distribution == Motor.Distributions.V6);
            hasManifold |= installedManifold;
            if (!installedManifold)
            {
                var inventoryExMan = player.GetFromInventory("ExhaustManifold");
                foreach (ExhaustManifold man in inventoryExMan)
                {
                    if (man != null)
                    {
                        // A V6 manifold in inventory counts as owned. A flat-six manifold in
                        // inventory shows the old exhaust is already off.
                        if (man.distribution == Motor.Distributions.V6)
                            hasManifold = true;
                        else if (man.distribution == Motor.Distributions.Flat6)
                            exhaustRemoved = true;
                    }
                }
            }
            mission.MarkNewspaperAd(mission.requiredParts[4], !hasManifold);

            // exhaust midpipe install
            ExhaustMidpipe emp = (ExhaustMidpipe)player.car.Get("ExhaustMidpipe", "Root");
            installedExhaust = (emp != null && emp.Brand == Brand.Walea && emp.forV);
            // A fitted V midpipe is owned, and the old one is off.
            hasExhaust |= installedExhaust;
            exhaustRemoved |= installedExhaust;
            if (!installedExhaust)
            {
                var inventoryExMid = player.GetFromInventory("ExhaustMidpipe");
                foreach (ExhaustMidpipe ex in inventoryExMid)
                {
                    if (ex != null)
                    {
                        // In inventory, a V midpipe of the expected brand counts as owned, and one
                        // of that brand not made for V marks the old exhaust as removed.
                        if (ex.Brand == Brand.Walea && ex.forV)
                            hasExhaust = true;
                        else if (ex.Brand == Brand.Walea && !ex.forV)
                            exhaustRemoved = true;
                    }
                }
            }
            mission.MarkNewspaperAd(mission.requiredParts[3], !hasExhaust);

            // air filter install
            AirFilter af = (AirFilter)player.car.Get("AirFilter");
            // Installed needs a Modifier above 0.98. hasAir is overwritten, then falls back to a
            // good filter in inventory; the oil filter below works the same way.
            installedAirFilter = (af != null && af.Modifier > good);
            hasAir = installedAirFilter;
            if (!hasAir)
            {
                hasAir = CheckFilterInventory("AirFilter");
            }
            mission.MarkNewspaperAd(mission.requiredParts[1], !hasAir);

            // oil filter install
            OilFilter of = (OilFilter)player.car.Get("OilFilter", "Root");
            installedOilFilter = (of != null && of.Modifier > good);
            hasOil = installedOilFilter;
            if (!hasOil)
            {
                hasOil = CheckFilterInventory("OilFilter");
            }
            mission.MarkNewspaperAd(mission.requiredParts[2], !hasOil);

            // Completion needs both filters fitted, the exhaustdone semaphore, a finished V6 and
            // the lift down. If any is missing, isComplete keeps its earlier value.
            if (IsFiltersDone() && mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE && v6InstalledDone && !liftUp)
            {
                isComplete = true;
            }

            return;
        }

        /// <summary>
        /// Returns true for the first inventory item of that id with Modifier at least 0.98. An
        /// empty inventory returns false.
        /// </summary>
        bool CheckFilterInventory(string compId)
        {
            var inventoryFilter = player.GetFromInventory(compId);
            foreach (VComp inv in inventoryFilter)
            {
                if (inv.Modifier >= 0.98f)
                {
                    return true;
                }
            }

            return false;
        }

        private bool HasEverything()
        {
            // True only when all five required parts are owned, fitted or in inventory.
            return hasMotor && hasManifold && hasExhaust && hasAir && hasOil;
        }

        private bool IsFiltersDone()
        {
            if (installedAirFilter && installedOilFilter)
            {
                mission.SetSemaphoreValue("filtersdone", Mission.TaskState.DONE);
                return true;
            }

            return false;
        }

        private bool IsExhaustDone()
        {
            if (installedManifold && installedExhaust)
            {
                mission.SetSemaphoreValue("exhaustdone", Mission.TaskState.DONE);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs CheckStatus and disables the garage buttons after a 0.1 delay. If the engine and
        /// filters are done and the lift is down with the exhaust done, it shows the done line and
        /// stops there. Otherwise it enables the repair button and falls through to Help, which
        /// runs CheckStatus again.
        /// </summary>
        private void RefreshUI()
        {
            CheckStatus();
            mission.DisableGarageButtons(0.1f);

            // check for lift up
            if (IsFiltersDone() && mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE)
            {
                // filters and engine are done
                if (liftUp)
                    mission.FlashButton("ServiceIconLift", 1, true);
                else if (mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE)
                {
                    mission.Dialog("tutorial_engine_done", true, 0, "charlie");
                    return;
                }
            }

            mission.EnableButton("MainIcon_Repair", 1, true);
            Help();
        }

        public override void Help()
        {
            // Recomputes the flags, then hints at the first unfinished item in play order.
            // Example: a fitted V6 at Modifier 0.9 gets past the swap check and stops at the
            // engine-installed line.
            CheckStatus();

            if (IsFiltersDone() && mission.GetSemaphoreValue("enginedone") == Mission.TaskState.DONE && mission.GetSemaphoreValue("exhaustdone") == Mission.TaskState.DONE)
            {
                // With everything done, the lift button flashes only if the lift is still up. The
                // no-help line plays either way.
                if (liftUp)
                    mission.FlashButton("ServiceIconLift", 1, true);

                mission.Dialog("mission_nohelp", true, 0, "charlie");
                return;
            }

            // The work needs the lift up; a lowered lift before the work is done is corrected
            // first.
            if (!liftUp)
            {
                mission.FlashButton("ServiceIconLift", 1, true);
                mission.Dialog("tutorial_move_lift_up", true, 0, "charlie");
                return;
            }

            // check if engine still on
            if (!motorRemoved)
            {
                mission.FlashButton("ServiceIconStorage", 0, true);
                mission.Dialog("tutorial_replace_motor", true, 0, "charlie");
                return;
            }

            if (!hasMotor)
            {
                mission.Dialog("tutorial_buy_engine", true, 0, "charlie");
                mission.FlashButton("ServiceIconNewspaper", 1, true);
                return;
            }

            if (mission.GetSemaphoreValue("engineswap") != Mission.TaskState.DONE)
            {
                // install the V6
                mission.Dialog("tutorial_install_engine", true, 0, "charlie");
                return;
            }

            // enginedone lags engineswap until the V6's condition passes 0.98, so this line covers
            // a fitted engine still being worked on.
            if (mission.GetSemaphoreValue("enginedone") != Mission.TaskState.DONE)
            {
                mission.Dialog("tutorial_engine_installed", true, 0, "charlie");
                return;
            }

            // check if exhaust is removed
            if (!exhaustRemoved)
            {
                mission.Dialog("tutorial_remove_exhaust", true, 0, "charlie");
                return;
            }

            // remaining exhaust parts
            if (!hasExhaust || !hasManifold)
            {
                mission.Dialog("tutorial_buy_exhaust", true, 0, "charlie");
                mission.FlashButton("ServiceIconNewspaper", 1, true);
                return;
            }

            // Both exhaust parts are owned at this point, so what remains is fitting them:
            // manifold first, then midpipe.
            if (!installedManifold)
            {
                mission.Dialog("tutorial_install_manifold", true, 0, "charlie");
                return;
            }

            if (!installedExhaust)
            {
                mission.Dialog("tutorial_install_exhaust", true, 0, "charlie");
                return;
            }

            if (!hasAir || !hasOil)
            {
                mission.Dialog("tutorial_filters", true, 0, "charlie");
                mission.FlashButton("ServiceIconNewspaper", 1, true);
                return;
            }

            // Reached when every part is owned but the filters are not both fitted. Only the
            // no-help line is shown.
            mission.Dialog("mission_nohelp", true, 0, "charlie");
        }

        public override bool HasHelp()
        {
            return true;
        }
    }
}
