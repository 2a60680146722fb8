using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Bringing a customer's car in from a roadside tow place; with mechanic, the car also needs
    /// repairs. The map marks the tow place.
    /// </summary>
    public class TowMission : Mission
    {
        private static readonly string[] blueprints = { "Sedan", "Pickup" };

        [HideInInspector] public TowPlace towPlace;
        [HideInInspector] public bool mechanic;
        [HideInInspector] public string towPoi = "";
        [HideInInspector] public float carValue;
        [HideInInspector] public float corruptedCarValue;
        [HideInInspector] public CarLogic car;
        [HideInInspector] public Vector3 carPosition;
        [HideInInspector] public Quaternion carRotation;

        /// <summary>
        /// The tasks, in order, from the prefab: hook the car, tow it to the garage, unhook it
        /// there and, for a mechanic job, repair it.
        /// </summary>
        public string[] tasks = { };
        /// <summary>
        /// The player's own car, kept while the customer's car is in hand for the repairs.
        /// </summary>
        [HideInInspector] public string towCar = "";

        private enum State
        {
            Main,
            Finish
        }

        /// <summary>
        /// The tasks start open unless the progress was restored; a restored job takes its car
        /// again, where the job left it.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            // A job taken again has no result yet.
            if (mc.completedMissions.ContainsKey(name))
            {
                mc.completedMissions[name].lastResult = Result.UNFINISHED;
            }
            if (semaphores.Count == 0)
            {
                foreach (string task in tasks)
                {
                    semaphores.Add(task, TaskState.UNFINISHED);
                }
            }
            if (car == null)
            {
                car = GM.Instance.GetCar(missionCar);
                if (car != null)
                {
                    GM.Instance.GetDriver(Driver.CarType.RACE, client).AddCar(car);
                    car.Owner = client;
                    GameObject place = GameObject.Find(towPoi);
                    if (GetSemaphoreValue("tow_unhook") == TaskState.DONE)
                    {
                        ParkingManager.Instance.ParkCar(car);
                    }
                    else
                    {
                        // Off the hook again, it waits at its place.
                        car.AiMode = AIMode.TowWait;
                        car.isHookable = true;
                        SetSemaphoreValue("tow_hook", TaskState.UNFINISHED);
                        SetSemaphoreValue("tow_garage", TaskState.UNFINISHED);
                        if (place != null)
                        {
                            car.SetPosition(place.transform.position, place.transform.rotation, 0f);
                        }
                    }
                }
            }
            states.Clear();
            states.Add(new TowMissionMain(this, (int)State.Main));
            states.Add(new DealerMissionFinish(this, (int)State.Finish));
        }

        /// <summary>
        /// Done or not, the customer has the car back: it leaves the garage, the level and the
        /// save, and the player takes the own car in hand again.
        /// </summary>
        public override bool Finish(bool cancel = false)
        {
            bool success = base.Finish(cancel);
            if (!string.IsNullOrEmpty(towCar) && player.car != null && player.car.Name == missionCar)
            {
                player.SetActiveCar(towCar);
                ParkingManager.Instance.ParkCar(player.car);
            }
            if (!string.IsNullOrEmpty(missionCar))
            {
                ParkingManager.Instance.RemoveCar(missionCar);
                GM.Instance.GetDriver(Driver.CarType.RACE, client).RemoveCar(missionCar);
                VFactory.Instance.DeleteCar(missionCar);
            }
            mc.Init();
            mc.InitMission();
            return success;
        }

        /// <summary>
        /// The job's own details go with the progress.
        /// </summary>
        public override VProp Save()
        {
            VProp prop = base.Save();
            prop.SetString("towPoi", towPoi);
            prop.SetString("towCar", towCar);
            prop.SetFloat("carValue", carValue);
            return prop;
        }

        public override bool Load(VProp prop)
        {
            towPoi = prop.GetString("towPoi", towPoi);
            towCar = prop.GetString("towCar", towCar);
            carValue = prop.GetFloat("carValue", carValue);
            return base.Load(prop);
        }

        public override string GetMapPlace()
        {
            return towPoi;
        }

        /// <summary>
        /// A new car of a random blueprint under a free name, in the level and in the save. A GOOD
        /// car has every part between 80 and 100 percent.
        /// </summary>
        public static CarLogic CreateRandomCar(PresetCar preset)
        {
            string carName;
            do
            {
                carName = "Tow" + Random.Range(1000, 10000);
            } while (GM.Instance.GetCar(carName) != null);
            CarLogic car = VFactory.Instance.CreateCar(blueprints[Random.Range(0, blueprints.Length)], carName);
            foreach (VComp part in car.Parts)
            {
                part.Modifier = Random.Range(0.8f, 1f);
            }
            VFactory.Instance.Save(car);
            GM.Instance.loadedCars[carName] = car;
            return car;
        }

        /// <summary>
        /// Wears three random parts down to 20–50 percent; returns what the repair is worth, the
        /// value the car lost.
        /// </summary>
        public static float CorruptCar(CarLogic car)
        {
            float value = car.SellPrice;
            VComp[] parts = car.Parts;
            for (int i = 0; i < 3; i++)
            {
                parts[Random.Range(0, parts.Length)].Modifier = Random.Range(0.2f, 0.5f);
            }
            return value - car.SellPrice;
        }
    }
}
