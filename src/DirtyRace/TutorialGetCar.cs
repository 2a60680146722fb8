/*
 * Runs the tutorial step in which the player buys the mission's car and then inspects it in the
 * garage. RefreshUI picks the dialog and flashing button from the mode, whether a car is present
 * and which info screens were reached. OnEnter, OnUpdate on a mode change, and several dialog-done
 * UI events all call it. A buy_car event for the tutorial car records the car and plate on the
 * mission and marks the purchased semaphore done. The step completes when mission info is closed
 * after RefreshUI has sent the player there.
 */
using JALVIVIK.Vehicle;
using System;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class TutorialGetCar : MissionState
    {
        private bool tirePressuresWasSet;
        /// <summary>
        /// carinfoShown switches RefreshUI from pointing at the car button to pointing at the
        /// mission button. missionInfoShown is set by that second branch and is what lets
        /// missioninfo_close complete the step.
        /// </summary>
        private bool carinfoShown;
        private bool missionInfoShown;

        /// <summary>
        /// mode is the last mode seen. prevMode lets OnUpdate react only when the mode differs, and
        /// OnEnter resets it to NONE so the first OnUpdate in any other mode reacts.
        /// </summary>
        private GameController.Mode mode;
        private GameController.Mode prevMode;
        public TutorialGetCar(Mission mission, int id)
            : base(mission, id)
        {
        }
        /// <summary>
        /// Takes the first required car entry and returns the part after its first dot, or the
        /// whole entry when there is no dot. So "a.b" gives "b", "a.b.c" gives "b" and "b" gives
        /// "b". It is empty when the mission or its list is missing or empty.
        /// </summary>
        public string TutorialCar
        {
            get
            {
                if (mission != null && mission.requiredCars != null && mission.requiredCars.Length > 0)
                {
                    string[] args = mission.requiredCars[0].Split('.');
                    return (args.Length > 1) ? args[1] : args[0];
                }
                return "";
            }
        }

        public override bool OnEnter(GameController.Mode newMode)
        {
            bool handled = false;
            prevMode = GameController.Mode.NONE;

            mode = newMode;
            // Only garage and parking modes return true. RefreshUI itself acts only in the garage,
            // so parking is accepted without showing anything.
            switch (mode)
            {
                case GameController.Mode.GARAGE:
                case GameController.Mode.PARKING:
                    handled = true;
                    RefreshUI();
                    break;
            }

            return handled;
        }

        public override void OnUpdate(GameController.Mode mode)
        {
            if (mode != prevMode)
            {
                this.mode = mode;
                switch (mode)
                {
                    case GameController.Mode.GARAGE:
                    case GameController.Mode.PARKING:
                        RefreshUI();
                        break;
                }

                prevMode = mode;
            }
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            switch (type)
            {
                case GameEventType.CAR:
                    switch (eventName)
                    {
                        case "buy_car":
                            // data is compared with the shortened name, so the event must carry
                            // the name without its prefix before the dot.
                            if (TutorialCar == data)
                            {
                                mission.missionCar = data;

                                player.car.Owner = "charlie";
                                // The plate is recorded only if the car has a Stats component at
                                // Root; otherwise activeCarLicense keeps its previous value.
                                Stats stats = player.car.Get("Stats", "Root") as Stats;
                                if (stats != null)
                                    mission.activeCarLicense = stats.NumberPlate;

                                mission.SetSemaphoreValue("purchased", Mission.TaskState.DONE);

                                GM.Instance.Event(GameEventType.GAME, "tutorialcar_purchased", "", 0f);
                                // Clears the newspaper ad mark that RefreshUI set while the player
                                // had no car.
                                mission.MarkNewspaperAd(mission.requiredCars[0], false);
                                mission.Dialog("tutorial_buycar_info", true, 0f, "charlie");
                            }
                            break;
                    }
                    break;

                case GameEventType.UI:
                    switch (eventName)
                    {
                        case "answer_buy_ad":
                        case "car_info":
                            mission.DisableGarageButtons();
                            if (eventName == "car_info")
                            {
                                mission.Dialog("tutorial_carinfo", true, 0f, "charlie");
                                carinfoShown = true;
                            }
                            break;

                        case "newspaper_selected_item":
                            break;

                        case "missioninfo_close":
                            // Closing mission info before RefreshUI has pointed to it leaves the
                            // step open.
                            if (missionInfoShown)
                                isComplete = true;
                            break;

                        case "tutorial_intro_done":
                        case "tutorial_already_has_car":
                        case "mission_help":
                        case "tutorial_carinfo_done":
                        case "tutorial_buycar_info_done":
                            RefreshUI();
                            break;

                        case "Show":
                            // The mission info dialog plays only after RefreshUI has sent the
                            // player there, while the newspaper hint plays on every opening.
                            if (data == "MissionInfo" && missionInfoShown)
                            {
                                mission.DisableGarageButtons();
                                mission.Dialog("tutorial_missioninfo", true, 0f, "charlie");
                            }
                            if (data == "Newspaper")
                            {
                                mission.Dialog("tutorial_newspaper", true, 0f, "charlie");
                            }
                            break;
                    }
                    break;
            }
        }
        private void RefreshUI()
        {
            if (mode == GameController.Mode.GARAGE)
            {
                if (player.car != null)
                {
                    mission.DisableGarageButtons();
                    // The tire refill runs once per state object, the first time a car is present
                    // in the garage.
                    if (!this.tirePressuresWasSet)
                        SetTires();

                    if (!carinfoShown)
                    {
                        mission.Dialog("tutorial_checkcar", true, 0f, "charlie");
                        mission.FlashButton("Button_Car", 0f, true);
                    }
                    else
                    {
                        mission.Dialog("tutorial_checkmissioninfo", true, 0f, "charlie");
                        mission.FlashButton("Button_Mission", 0f, true);
                        missionInfoShown = true;
                    }
                }
                else
                {
                    mission.DisableGarageButtons();
                    // Requires mission.requiredCars to have at least one entry; TutorialCar
                    // tolerates an empty list, but this line indexes it directly.
                    mission.MarkNewspaperAd(mission.requiredCars[0], true);
                    mission.Dialog("tutorial_buycar", true, 0f, "charlie");
                    mission.FlashButton("MainIcon_Newspaper", 0f, true);
                }
            }
        }

        private void SetTires()
        {
            string[] list = new string[] {
                "SuspensionMountFL",
                "SuspensionMountFR",
                "SuspensionMountRL",
                "SuspensionMountRR" };

            string item;
            for (int i = 0; i < list.Length; i++)
            {
                item = list[i];
                // Each of the four suspension mount names is looked up, and a mount without a Tire
                // is skipped.
                Tire tire = player.car.Get("Tire", item) as Tire;
                if (tire != null)
                    tire.Refill(0.3f);
            }

            this.tirePressuresWasSet = true;
        }

        public override void Help()
        {
            // Once the step is complete, only the no-help dialog plays. Otherwise the hint depends
            // only on whether a car is owned, without the mission-info branch that RefreshUI uses.
            if (isComplete)
            {
                mission.Dialog("mission_nohelp", true, 0f, "charlie");
                return;
            }

            if (player.car != null)
            {
                mission.Dialog("tutorial_checkcar", true, 0f, "charlie");
                mission.FlashButton("Button_Car", 0f, true);
            }
            else
            {
                mission.Dialog("tutorial_buycar", true, 0f, "charlie");
                mission.FlashButton("MainIcon_Newspaper", 0f, true);
            }
        }

        public override bool HasHelp()
        {
            return true;
        }

    }
}
