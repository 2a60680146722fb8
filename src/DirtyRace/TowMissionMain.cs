using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The tow job's work: the customer's car hooked by the player's tow rig, brought into the
    /// garage on the hook and unhooked there, where it is parked; for a mechanic job the player
    /// then takes it in hand and repairs it back to its value.
    /// </summary>
    public class TowMissionMain : MissionState
    {
        public TowMissionMain(Mission mission, int id) : base(mission, id) { }

        /// <summary>
        /// Runs in any mode once the level has one.
        /// </summary>
        public override bool OnEnter(GameController.Mode mode)
        {
            return mode != GameController.Mode.NONE;
        }

        public override void OnEvent(GameEventType type, string eventName, string data)
        {
            TowMission theMission = (TowMission)mission;
            if (type == GameEventType.GAME && eventName == "hook_attached" && data == mission.missionCar)
            {
                mission.SetSemaphoreValue("tow_hook", TaskState.DONE);
            }
            else if (type == GameEventType.GAME && eventName == "ChangeGameMode" && data == GameController.Mode.GARAGE.ToString()
                && player.car != null && player.car.tow != null && player.car.tow.othercar == theMission.car)
            {
                mission.SetSemaphoreValue("tow_garage", TaskState.DONE);
            }
            else if (type == GameEventType.GAME && eventName == "hook_detached" && data == mission.missionCar)
            {
                Unhooked(theMission);
            }
            else if (type == GameEventType.UI && eventName == "ComponentChanged")
            {
                CheckRepair(theMission);
            }
            base.OnEvent(type, eventName, data);
        }

        /// <summary>
        /// Let down in the garage the car is parked there, and a mechanic job's car is taken in
        /// hand; let down anywhere else it waits to be hooked again.
        /// </summary>
        private void Unhooked(TowMission theMission)
        {
            if (GM.Instance.gameController.ActiveMode != GameController.Mode.GARAGE || mission.GetSemaphoreValue("tow_garage") != TaskState.DONE)
            {
                mission.SetSemaphoreValue("tow_hook", TaskState.UNFINISHED);
                return;
            }
            mission.SetSemaphoreValue("tow_unhook", TaskState.DONE);
            ParkingManager.Instance.MoveCarToGarage(theMission.car.Name);
            ParkingManager.Instance.ParkCar(theMission.car);
            if (theMission.mechanic && player.car != null)
            {
                theMission.towCar = player.car.Name;
                player.SetActiveCar(theMission.car.Name);
                GM.Instance.Event(GameEventType.CAR, "Changed");
            }
            CheckRepair(theMission);
        }

        /// <summary>
        /// The unhooked car of a mechanic job is repaired once it is worth what it was before the
        /// damage.
        /// </summary>
        private void CheckRepair(TowMission theMission)
        {
            if (theMission.mechanic && mission.GetSemaphoreValue("tow_unhook") == TaskState.DONE && theMission.car != null
                && theMission.car.SellPrice >= theMission.carValue)
            {
                mission.SetSemaphoreValue("tow_repair", TaskState.DONE);
            }
        }
    }
}
