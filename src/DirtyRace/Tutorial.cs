/*
 * Runs a guided tutorial mission in which the player buys a car, washes it, swaps its engine and
 * exhaust, replaces the filters, services it, paints it and hands it over. Start seeds named
 * semaphores, one per checklist task, and builds the ordered list of step states, each tagged with
 * its State value as id. The per-step logic lives in those state objects. This class gates which
 * parts may be removed or repaired and what may be bought or sold. GetTasklist turns the
 * semaphores into the checklist, and Finish restores the garage, undoes a skipped run's spending
 * and starts the next mission.
 */
using JALVIVIK.Vehicle;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    public class Tutorial : Mission
    {
        /// <summary>
        /// Step ids in play order. Their numeric order matters: AllowPartToRemove compares stateId
        /// against Engine with "&lt;", and IsMissionComplete compares it against Finish.
        /// </summary>
        enum State
        {
            Intro,
            GetCar,
            Wash,
            Engine,
            Service,
            Paint,
            Finish
        }

        /// <summary>
        /// Player balance taken at Start. Finish writes it back when the tutorial is cancelled, so
        /// money spent during the tutorial is returned.
        /// </summary>
        private double playerStartBalance;

        public override void Init()
        {
            base.Init();
            // The newspaper stays closed after the base setup. The engine step reopens it on the
            // first storage close.
            newspaperEnabled = false;
        }

        protected override void Start()
        {
            base.Start();

            // Read after base.Start, so any balance change made there is already included.
            playerStartBalance = player.Balance;

            // initialize semaphores
            if (semaphores.Count == 0)
            {
                // Filled only when the collection is empty. Values already present are kept and no
                // key is added twice. Each key matches a GetSemaphoreValue or SetSemaphoreValue
                // call in the step states and in GetTasklist.
                semaphores.Add("purchased", TaskState.UNFINISHED);
                semaphores.Add("washed", TaskState.UNFINISHED);
                semaphores.Add("engineswap", TaskState.UNFINISHED);
                semaphores.Add("enginedone", TaskState.UNFINISHED);
                semaphores.Add("filtersdone", TaskState.UNFINISHED);
                semaphores.Add("exhaustdone", TaskState.UNFINISHED);
                semaphores.Add("servicedone", TaskState.UNFINISHED);
                semaphores.Add("painted", TaskState.UNFINISHED);
                semaphores.Add("passcar", TaskState.UNFINISHED);
            }

            // initialize states
            states.Clear();
            // Rebuilt on every Start. Each state's id equals its State value, so stateId
            // comparisons follow this list order.
            states.Add(new TutorialIntro(this, (int)State.Intro));
            states.Add(new TutorialGetCar(this, (int)State.GetCar));
            states.Add(new TutorialWash(this, (int)State.Wash));
            states.Add(new TutorialEngine(this, (int)State.Engine));
            states.Add(new TutorialService(this, (int)State.Service));
            states.Add(new TutorialPaint(this, (int)State.Paint));
            states.Add(new TutorialFinish(this, (int)State.Finish));

            // start with a fresh new paper
            GM.Instance.Newspaper.Randomize();
        }

        public override bool Finish(bool cancel = false)
        {
            // Starts as FAILED. It becomes COMPLETED when base.Finish returns true, or SKIPPED
            // when that fails and cancel was set. A failed, uncancelled finish stays FAILED, and
            // only COMPLETED makes the method return true.
            var r = Result.FAILED;

            // Runs before the result is known, so the garage buttons come back for every outcome.
            EnableGarageButtons();

            if (base.Finish(cancel))
            {
                r = Result.COMPLETED;
            }
            else if (cancel)
            {
                // A cancelled run shows the skip dialog, then rolls back the money and the garage
                // storage.
                Dialog("tutorial_skip", true, 0, "charlie");

                // reset the player tutorial stats
                player.Balance = playerStartBalance;
                // Empties the storage that is registered under "garage", which drops parts bought
                // or removed during the tutorial.
                ParkingManager.Instance.GetParkingHouse("garage").RemoveAllItemsFromStorage();
                r = Result.SKIPPED;
            }

            // The player's cars are deleted for every result, including a completed run.
            player.DeleteCars();
            // Sends the UI event that turns saving on.
            GM.Instance.Event(GameEventType.UI, "enable_save", "true", 0);

            // base.Finish has recorded the result, so the next mission is chosen with the tutorial
            // already recorded.
            mc.Init();
            mc.InitMission();

            return r == Result.COMPLETED;
        }

        public override TaskState IsMissionComplete()
        {
            // Done only once the state machine has reached the Finish step. Every earlier step
            // reports UNFINISHED.
            if (stateId == (int)State.Finish)
                return TaskState.DONE;

            return TaskState.UNFINISHED;
        }

        public override bool AllowButtons()
        {
            // Returns false for any caller that asks through AllowButtons.
            return false;
        }

        /// <summary>
        /// Before the Engine step (Intro, GetCar, Wash) every removal is refused with a fail sound
        /// and no dialog, whatever the dialog flag says. After that, the component id string
        /// decides.
        /// </summary>
        public override bool AllowPartToRemove(VComp comp, bool dialog = false)
        {
            // nothing can be removed before the engine step
            if (stateId < (int)State.Engine)
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                return false;
            }

            bool allow = false;
            switch (comp.Id.ToString())
            {
                case "Motor":
                    // only the old flat six may come out
                    if (((Motor)comp).distribution == Motor.Distributions.Flat6)
                    {
                        allow = true;
                    }
                    else
                    {
                        // Any non-flat-six motor, such as the newly fitted V6, must stay on. The
                        // engine-keep line plays when dialog is true.
                        if (dialog)
                        {
                            DialogClear();
                            GM.Instance.Dialog("Charlie", "tutorial_keep_engine", true);
                        }

                        allow = false;
                    }
                    break;

                case "AirFilter":
                case "OilFilter":
                    // Filters may come off only in a window: engine and exhaust both done, filters
                    // not yet done. Example: enginedone DONE, exhaustdone UNFINISHED goes to the
                    // second branch and is refused.
                    if (GetSemaphoreValue("filtersdone") == TaskState.DONE)
                    {
                        if (dialog)
                        {
                            DialogClear();
                            GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
                        }

                        allow = false;
                    }
                    else if (GetSemaphoreValue("enginedone") != TaskState.DONE || GetSemaphoreValue("exhaustdone") != TaskState.DONE)
                    {
                        if (dialog)
                        {
                            DialogClear();
                            GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
                        }

                        allow = false;
                    }
                    else
                        allow = true;
                    break;

                case "ExhaustMidpipe":
                    // The midpipe may come off only after the engine is done and before the
                    // exhaust is done.
                    if (GetSemaphoreValue("enginedone") != TaskState.DONE || GetSemaphoreValue("exhaustdone") == TaskState.DONE)
                    {
                        if (dialog)
                        {
                            DialogClear();

                            // Picks the hint while refusing. If the engine is swapped but the
                            // exhaust is not finished, the player hears the engine-not-done line;
                            // otherwise the generic keep-parts line.
                            if (GetSemaphoreValue("engineswap") == TaskState.DONE && GetSemaphoreValue("exhaustdone") != TaskState.DONE)
                                GM.Instance.Dialog("Charlie", "tutorial_engine_notdone", true);
                            else
                                GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
                        }

                        allow = false;
                    }
                    else
                        allow = true;
                    break;

                case "ExhaustManifold":
                    // The manifold is refused in every step and case, like every component id not
                    // listed above.
                    if (dialog)
                    {
                        DialogClear();
                        GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
                    }

                    allow = false;
                    break;

                default:
                    if (dialog)
                    {
                        DialogClear();
                        GM.Instance.Dialog("Charlie", "tutorial_keep_parts_on", true);
                    }

                    allow = false;
                    break;
            }

            return allow;
        }

        public override bool AllowPartToFix(VComp comp, bool dialog = false)
        {
            // Only the body, or a motor whose name is exactly "Engine_SV6", may be repaired.
            // Anything else is refused, with the don't-repair line when dialog is true.
            bool allow = false;
            switch (comp.Id.ToString())
            {
                case "Body":
                    allow = true;
                    break;

                case "Motor":
                    allow = comp.name == "Engine_SV6";
                    break;

                default:
                    allow = false;
                    break;
            }

            if (dialog && !allow)
            {
                DialogClear();
                GM.Instance.Dialog("Charlie", "tutorial_dont_fix_item", true, 0);
            }

            return allow;
        }

        public override bool AllowToBuy(Ad ad, bool dialog = false)
        {
            // if no car, only user cars
            if (!CheckPlayerCars())
            {
                // Without a car, only used-car ads whose id appears in requiredCars are accepted.
                // A match also hides the newspaper. A null or empty requiredCars means every car
                // ad is refused.
                if (ad.category != Ad.Category.Usedcar)
                {
                    if (dialog)
                        GM.Instance.Dialog("Charlie", "tutorial_need_car", true);
                    return false;
                }

                if (requiredCars != null && requiredCars.Length > 0)
                {
                    foreach (string s in requiredCars)
                    {
                        if (ad.id == s)
                        {
                            GM.Instance.Event(GameEventType.UI, "Hide", "Newspaper", 0);
                            return true;
                        }
                    }
                }

                if (dialog)
                    GM.Instance.Dialog("Charlie", "tutorial_wrong_car", true);

                return false;
            }
            else
            {
                // do not allow cars at this point
                if (ad.category == Ad.Category.Usedcar)
                {
                    // With a car, any used-car ad is refused and shows the already-has-car line.
                    GM.Instance.Dialog("Charlie", "tutorial_already_has_car", true);
                    return false;
                }

                // allow only the specified parts
                if (requiredParts != null && requiredParts.Length > 0)
                {
                    // Only part ads whose id appears in requiredParts pass. Everything else falls
                    // through to the wrong-part line below.
                    foreach (string s in requiredParts)
                    {
                        if (s == ad.id)
                            return true;
                    }
                }
            }

            if (dialog)
                GM.Instance.Dialog("Charlie", "tutorial_wrong_part", true);

            return false;
        }

        public override bool AllowToSell(CarLogic car, bool dialog = false)
        {
            // Selling a car is refused in every case, as is selling a part in the overload below.
            if (dialog)
                GM.Instance.Dialog("Charlie", "tutorial_dontsell_car", true);
            return false;
        }

        public override bool AllowToSell(VComp comp, bool dialog = false)
        {
            if (dialog)
                GM.Instance.Dialog("Charlie", "tutorial_dontsell_part", true);
            return false;
        }

        public override bool IsJobEnabled()
        {
            // Returns false for any caller that asks through IsJobEnabled.
            return false;
        }

        public override Task[] GetTasklist()
        {
            // One Task per semaphore, in a fixed order that matches the steps. Each Task takes its
            // state from the current semaphore value.
            var tasks = new List<Task>();

            var task = new Task("mission.task.buycar".i18n(), GetSemaphoreValue("purchased"));
            tasks.Add(task);
            task = new Task("mission.task.washcar".i18n(), GetSemaphoreValue("washed"));
            tasks.Add(task);
            task = new Task("mission.task.swapengine".i18n(), GetSemaphoreValue("engineswap"));
            tasks.Add(task);
            task = new Task("mission.task.enginefinish".i18n(), GetSemaphoreValue("enginedone"));
            tasks.Add(task);
            task = new Task("mission.task.exhaustfinish".i18n(), GetSemaphoreValue("exhaustdone"));
            tasks.Add(task);
            task = new Task("mission.task.replacefilters".i18n(), GetSemaphoreValue("filtersdone"));
            tasks.Add(task);
            task = new Task("mission.task.smallservice".i18n(), GetSemaphoreValue("servicedone"));
            tasks.Add(task);
            task = new Task("mission.task.paintcar".i18n(), GetSemaphoreValue("painted"));
            tasks.Add(task);

            // Here task is still the paint entry. Once painting is DONE, passcar is set too, so
            // building the list ticks the final task.
            if (task.state == TaskState.DONE)
            {
                SetSemaphoreValue("passcar", TaskState.DONE);
            }

            task = new Task("mission.task.passcar".i18n(), GetSemaphoreValue("passcar"));
            tasks.Add(task);

            return tasks.ToArray();
        }
    }
}
