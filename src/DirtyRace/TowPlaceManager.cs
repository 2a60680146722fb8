/*
 * Tracks a single tow job, a TowPlace prefab beside a random stranded car, and turns it into a
 * TowMission when the job is started. ManageTowPlaces compares the job data saved for the profile
 * with the current time. It then restores a saved job, expires it into a cooldown, or rolls a new
 * job once the cooldown has passed. All job fields live on this singleton, and SaveTowPlace
 * mirrors them to the save after each change. LoadTowPlace must run before the fields can be
 * relied on. The spawned object is found again by its fixed name under the parent chosen in Init.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public sealed class TowPlaceManager
    {
        /// <summary>
        /// The constructor's Init resolves parent only once, so Init must be called again if the
        /// parent objects change.
        /// </summary>
        private readonly static TowPlaceManager instance = new TowPlaceManager();

        public static TowPlaceManager Instance
        {
            get
            {
                return instance;
            }
        }

        private TowPlace activeTowPlace;
        /// <summary>
        /// Both are compared with Profile.time: expiryTime ends the current offer, and
        /// cooldownExpiryTime gates the next one.
        /// </summary>
        private double expiryTime;
        private double cooldownExpiryTime;

        /// <summary>
        /// The offer lifetime and the gap between offers, as fractions (0.5 and 0.15) of GM.OneDay.
        /// </summary>
        private readonly float expirationInDays = 0.5f;
        private readonly float cooldownInDays = 0.15f;

        private bool isMechanic = false;
        private string owner = "";
        private string carName = "";
        /// <summary>
        /// An empty poiName means there is no job; ManageTowPlaces tests for a job this way, and
        /// DestroyTowPlace clears it.
        /// </summary>
        private string poiName = "";
        private float budget = 0f;
        private float carValue = 0f;
        private float corruptedCarValue = 0f;
        private Transform parent = null;

        /// <summary>
        /// DestroyTowPlace and CleanupTowPlace find the spawned object under parent by this name,
        /// so it must match the name set when the object is spawned.
        /// </summary>
        private const string objName = "TowPlace";

        /**
         * @brief Constructor, which will initializes behaviour.
         */
        private TowPlaceManager()
        {
            Init();
        }

        /**
        * @brief Initialize spawner behaviour.
        */
        public void Init()
        {
            // Prefers the drive mode object as the parent, then the game controller. With no
            // controller, the tow place is created at the scene root.
            if (GM.Instance.gameController != null)
            {
                if (GM.Instance.gameController.driveMode != null)
                {
                    parent = GM.Instance.gameController.driveMode.transform;
                }
                else
                {
                    parent = GM.Instance.gameController.transform;
                }
            }
            else
            {
                parent = null;
            }
        }

        /**
        * @brief Spawns, restores or expires the tow place depending on the saved state and the active mission.
        */
        public void ManageTowPlaces()
        {
            if (MissionControl.Instance.Mission == null)
            {
                LoadTowPlace();
                if (!string.IsNullOrEmpty(poiName))
                {
                    // When expiryTime exactly equals Profile.time, neither branch runs and the
                    // saved job is left for the next call.
                    if (expiryTime > Profile.time)//SPAWNOLÁS
                    {
                        RestoreTowPlace();
                    }
                    else if (expiryTime < Profile.time)//DESPAWNOLÁS
                    {
                        // The cooldown counts from the moment the offer expired, not from now:
                        // with GM.OneDay at 100 and expiryTime at 1050, the next offer can appear
                        // from 1065. DestroyTowPlace saves with the old cooldown, so the save that
                        // follows is what stores the new one.
                        double tempCooldown = expiryTime + cooldownInDays * GM.OneDay;
                        DestroyTowPlace(true);
                        cooldownExpiryTime = tempCooldown;//Cooldown beállítása
                        SaveTowPlace();
                    }
                }
                else if (cooldownExpiryTime <= Profile.time)//SPAWNOLÁS
                {
                    CreateNewTowPlace();
                }
            }
            else //Ha van active towmission akkor töröljük a towplacet, hogy ez ne töltődjön be missionbe
            {
                DestroyTowPlace(true);
            }
        }

        /**
        * @brief Elindítja a misszíót, beállítja a kocsit és törli a veszélyjelt
        */
        public void StartMission()
        {
            // The mission type follows the job's isMechanic flag. Everything below runs only if
            // MissionControl loads the mission and it is a TowMission.
            if (MissionControl.Instance.Load(isMechanic ? "TowMechanicMission" : "TowMission"))
            {
                Driver player = GM.Instance.Player;
                TowMission towMission = MissionControl.Instance.Mission as TowMission;
                if (towMission != null)
                {
                    MissionControl.Instance.InitMission();
                    towMission.Init();
                    activeTowPlace.activatorCollider.SetActive(false);
                    towMission.towPlace = activeTowPlace;
                    // Moving the object under the mission and nulling activeTowPlace keeps the
                    // DestroyTowPlace call below from destroying the object. That call looks for
                    // the name only directly under parent, so here it just clears and saves the
                    // job data.
                    activeTowPlace.transform.SetParent(towMission.transform);
                    activeTowPlace = null;
                    // This is replaced below by the shorter cooldown once the car has been handed
                    // over.
                    cooldownExpiryTime = Profile.time + expirationInDays * GM.OneDay;

                    towMission.mechanic = isMechanic;
                    towMission.missionCar = carName;
                    towMission.client = owner;
                    towMission.towPoi = poiName;
                    towMission.finishMoney = budget;
                    towMission.car = GM.Instance.GetCar(towMission.missionCar);
                    if (towMission.car != null)
                    {
                        Stats stats = (Stats)towMission.car.Get("Stats");
                        if (stats != null)
                        {
                            towMission.activeCarLicense = stats.NumberPlate;
                        }
                        towMission.carValue = carValue;
                        towMission.corruptedCarValue = corruptedCarValue;
                        // The car goes to the customer's driver and waits at the tow place's car
                        // position to be hooked. The mission is saved before the offer's data is
                        // wiped.
                        GM.Instance.GetDriver(Driver.CarType.RACE, towMission.client).AddCar(towMission.car);
                        towMission.car.Owner = towMission.client;
                        towMission.car.AiMode = AIMode.TowWait;
                        towMission.car.isHookable = true;
                        towMission.carPosition = towMission.towPlace.carposition.position;
                        towMission.carRotation = towMission.towPlace.carposition.rotation;
                        towMission.Save();

                        DestroyTowPlace(false);
                        cooldownExpiryTime = Profile.time + cooldownInDays * GM.OneDay;
                        SaveTowPlace();
                    }
                    if (player.car != null)
                    {
                        player.car.Event(UpdateCommand.InternalCommand, 14f, 0f, VComponent.All, Vehicle.SubSystem.None);
                    }
                    // Shows the tow_car_needed dialog when the player has no car, or their car has
                    // no tow.
                    if (player.car == null || (player.car != null && player.car.tow == null))
                    {
                        GM.Instance.Dialog(player.Name, "tow_car_needed", true);
                    }
                }
            }
        }

        /**
        * @brief Létrehoz egy TowPlacet és kisorsolja az adatait (Autó, amit el kell hozni, tulajdonos, pénz)
        */
        private void CreateNewTowPlace()
        {
            GameObject obj = Object.Instantiate(Resources.Load("Prefabs/TowPlace")) as GameObject;
            if (obj != null)
            {
                obj.transform.SetParent(parent);
                obj.name = objName;
                activeTowPlace = obj.GetComponent<TowPlace>();
                if (activeTowPlace)
                {
                    // Random.Range with ints excludes its upper bound, so every driver name and
                    // every Map.TowPlaces value can be picked. The local owner is copied to the
                    // field only once the job is fully set up.
                    string owner = GM.Instance.driverNames[Random.Range(0, GM.Instance.driverNames.Count)];
                    Driver driver = GM.Instance.GetDriver(Driver.CarType.RACE, owner);
                    Vehicle.CarLogic car = TowMission.CreateRandomCar(PresetCar.GOOD);//létrehozza a kocsit
                    Map.TowPlaces[] towPlaces = Map.TowPlaces.GetValues(typeof(Map.TowPlaces)) as Map.TowPlaces[];//lekéri a towhelyeket
                    string towPoi = towPlaces[Random.Range(0, towPlaces.Length)].ToString();//kisorsolja az egyiket

                    if (car != null && towPoi != null)
                    {
                        activeTowPlace.Init(towPoi, driver, car.Name);
                        car.SetPosition(activeTowPlace.carposition.position, activeTowPlace.carposition.rotation, 0f);
                        car.Owner = owner;
                        // Values 6 to 9 out of 0 to 9 make a mechanic job, so four rolls in ten.
                        isMechanic = Random.Range(0, 10) > 5;
                        float mekhanicModificationsCost = 0f;
                        if (isMechanic)
                        {
                            // carValue is read before CorruptCar and corruptedCarValue after it,
                            // so the mission gets both prices. The altered car is then saved.
                            carValue = car.SellPrice;
                            mekhanicModificationsCost = TowMission.CorruptCar(car) + 100f;
                            corruptedCarValue = car.SellPrice;
                            VFactory.Instance.Save(car);
                            Profile.Instance.Save();
                        }

                        // Pay is 300 plus 30 per thousand units of straight-line distance from the
                        // garage, plus the CorruptCar cost and 100 for mechanic jobs, cut to a
                        // whole number. A job 2500 away with no mechanic work gives 300 + 75 =
                        // 375. A mechanic job 2700 away whose CorruptCar returns 400 gives 400 +
                        // 100 + 300 + 81 = 881.
                        float distanceInKm = (GM.Instance.gameController.garageMode.transform.transform.position - activeTowPlace.transform.position).magnitude / 1000;
                        budget = (int)(mekhanicModificationsCost + 300f + 30 * distanceInKm);
                        this.owner = owner;
                        carName = car.Name;
                        poiName = towPoi;
                        // The offer stays open for expirationInDays times GM.OneDay. Saving here
                        // lets ManageTowPlaces restore the job later.
                        expiryTime = Profile.time + GM.OneDay * expirationInDays;
                        SaveTowPlace();
                    }
                }
            }
        }

        /**
        * @brief Visszaállítja a towplacet, amin félbehagytuk magunkat a frissítések közt
        */
        private void RestoreTowPlace()
        {
            // Rebuilds the saved job from its data; the saved driver must still exist, and a job
            // whose car is gone is dropped.
            GameObject obj = Object.Instantiate(Resources.Load("Prefabs/TowPlace")) as GameObject;//létrehozzuk a towplace-t
            if (obj != null)
            {
                obj.transform.SetParent(parent);
                obj.name = objName;
                activeTowPlace = obj.GetComponent<TowPlace>();
                if (activeTowPlace)//ha tényleg létezik
                {
                    // owner, carName and poiName come from LoadTowPlace in ManageTowPlaces, so
                    // this depends on that load having run first.
                    Driver driver = GM.Instance.GetDriver(Driver.CarType.RACE, owner);
                    Vehicle.CarLogic car = GM.Instance.GetCar(carName);
                    if (car == null)
                    {
                        // With no car there is nothing to remove, so the job data is only cleared
                        // and saved.
                        DestroyTowPlace(false);
                        return;
                    }
                    driver.AddCar(car);//hozzáadjuk az autót a Driverhez
                    activeTowPlace.Init(poiName, driver, carName);
                    car.SetPosition(activeTowPlace.carposition.position, activeTowPlace.carposition.rotation, 0f);//beállítjuk a kocsi pozícióját
                    car.Owner = driver.Name;//rendesen beállítjuk a tulajdonosát
                }
            }
        }

        /**
        * @brief Removes the tow place, optionally its car, and saves the cleared data
        * @param destroyCar Whether the car of the tow place is removed too
        */
        private void DestroyTowPlace(bool destroyCar)
        {
            // When no reference is held, the object is looked up by name directly under parent, so
            // an object created earlier can still be removed.
            if (activeTowPlace == null && parent != null)
            {
                Transform obj = parent.Find(objName);
                if (obj != null)
                {
                    activeTowPlace = obj.GetComponent<TowPlace>();
                }
            }
            if (activeTowPlace != null)
            {
                activeTowPlace.Destroy();
            }
            // expiryTime, cooldownExpiryTime and the two car values are kept; ManageTowPlaces and
            // StartMission set the new cooldown after calling this.
            activeTowPlace = null;
            poiName = "";
            owner = "";
            if (destroyCar)
            {
                // The car is removed from the world only when destroyCar is set. A mechanic job's
                // altered car is also passed to VFactory.DeleteCar.
                GM.Instance.RemoveCar(carName, false);
            }
            if (destroyCar && isMechanic)
            {
                VFactory.Instance.DeleteCar(carName);
            }
            carName = "";
            isMechanic = false;
            budget = 0f;
            SaveTowPlace();
        }

        /**
        * @brief Törli a TowPlace-t és a kocsit
        */
        public void CleanupTowPlace()
        {
            // Unlike DestroyTowPlace, this leaves the job fields and the save untouched, and it
            // removes the car only when the tow place object is found.
            if (activeTowPlace == null && parent != null)
            {
                Transform obj = parent.Find(objName);
                if (obj != null)
                {
                    activeTowPlace = obj.GetComponent<TowPlace>();
                }
            }

            if (activeTowPlace != null)
            {
                if (!string.IsNullOrEmpty(carName))
                {
                    GM.Instance.RemoveCar(carName, isMechanic);
                }
                activeTowPlace.Destroy();
            }
        }

        /**
        * @brief Loads the saved tow place data of the current profile, if there is any
        */
        private void LoadTowPlace()
        {
            // The data is stored per profile under the profile ID followed by .towPlaceToFind, the
            // same key SaveTowPlace writes. If Deserialize fails, the fields keep their in-memory
            // values.
            byte[] bytes = Profile.Instance.saveManager.GetByteArray(string.Format("{0}.towPlaceToFind", Profile.Instance.GetProfileID()));
            VProp newProp = new VProp();
            if (newProp.Deserialize(bytes))
            {
                SetTowPlaceProps(newProp);
            }
        }

        /**
        * @brief Saves the tow place data of the current profile
        */
        private void SaveTowPlace()
        {
            VProp newProp = GetTowPlaceProps();
            Profile.Instance.saveManager.SetByteArray(string.Format("{0}.towPlaceToFind", Profile.Instance.GetProfileID()), newProp.Serialize());
        }

        /**
        * @brief getter, ha valahogy hozzáférünk a towplacehez
        */
        public TowPlace GetActiveTowPlace()
        {
            return activeTowPlace;
        }

        /**
        * @brief SaveObject.Setter
        * @param newProp {VProp} the saved data to apply
        */
        public void SetTowPlaceProps(VProp newProp)
        {
            // Each key falls back to the field's current value, so a save without that key leaves
            // the field unchanged. The keys match GetTowPlaceProps one for one.
            isMechanic = newProp.GetBool("isMechanic", isMechanic);
            owner = newProp.GetString("npcName", owner);
            carName = newProp.GetString("car", carName);
            poiName = newProp.GetString("poi", poiName);
            budget = newProp.GetFloat("finishMoney", budget);
            carValue = newProp.GetFloat("carValue", carValue);
            corruptedCarValue = newProp.GetFloat("corruptedCarValue", corruptedCarValue);
            expiryTime = newProp.GetDouble("expiry", expiryTime);
            cooldownExpiryTime = newProp.GetDouble("cooldownExpiry", cooldownExpiryTime);
        }

        /**
        * @brief Savobject.Getter
        * return newProp {VProp} the data to save
        */
        public VProp GetTowPlaceProps()
        {
            VProp newProp = new VProp();
            newProp.SetBool("isMechanic", isMechanic);
            newProp.SetString("npcName", owner);
            newProp.SetString("car", carName);
            newProp.SetString("poi", poiName);
            newProp.SetFloat("finishMoney", budget);
            newProp.SetFloat("carValue", carValue);
            newProp.SetFloat("corruptedCarValue", corruptedCarValue);
            newProp.SetDouble("expiry", expiryTime);
            newProp.SetDouble("cooldownExpiry", cooldownExpiryTime);
            return newProp;
        }

        /**
        * @brief Whether the active tow place is a mechanic job
        */
        public bool IsMechanic
        {
            get
            {
                // IsMechanic reads false, and Budget reads 0, once StartMission has handed the job
                // over, because that nulls activeTowPlace.
                return activeTowPlace != null && isMechanic;
            }
        }

        /**
        * @brief Budget of the active tow place, 0 if there is none
        */
        public float Budget
        {
            get
            {
                if (activeTowPlace != null)
                {
                    return this.budget;
                }
                return 0;
            }
        }

        /**
        * @brief Name of the car owner of the active tow place
        */
        public string Customer
        {
            get
            {
                if (activeTowPlace != null)
                {
                    return activeTowPlace.customer.Name;
                }
                return null;
            }
        }

    }
}
