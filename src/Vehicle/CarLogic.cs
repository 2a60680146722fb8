using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using JALVIVIK.SurfaceMapLegacy;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A car: the root of a tree of parts. It finds its parts by id, name and mount, holds the
    /// driving state its parts read, and passes commands and volume changes on to them.
    /// Each physics step it starts a new frame: the last one becomes oldFrame, and newFrame is
    /// filled from the controls, the engine and the drive, for the parts to read and add to
    /// during the step.
    /// </summary>
    public class CarLogic : MonoBehaviour
    {
        public delegate void UpdateEvent(int carId, UpdateCommand command, float value, VComponent component, SubSystem subsystem);

        /// <summary>
        /// Raised for every event a car gets and for every change of gear.
        /// </summary>
        public static event UpdateEvent OnUpdateEvent;

        /// <summary>
        /// Seconds of cranking after which the starter gives up on an engine that does not fire,
        /// until the key is turned off and on again.
        /// </summary>
        private const float maxCrankTime = 5f;
        private const float gravity = 9.81f;
        private const float rollingResistance = 0.015f;
        private const float airResistance = 0.4f;
        private const float drivetrainEfficiency = 0.9f;

        /// <summary>
        /// The car data this car was built from.
        /// </summary>
        public string blueprint = "";
        public float RPM;
        public float speed;
        public float length = 4f;
        public float width = 1.8f;
        public bool IsGrounded = true;
        public SurfaceType Surface = SurfaceType.TARMAC;

        /// <summary>
        /// The state of this physics step, which the parts fill in, and that of the last one.
        /// </summary>
        public VFrame newFrame = new VFrame();
        public VFrame oldFrame = new VFrame();

        /// <summary>
        /// Pedals 0..1: throttle, brake, handbrake and clutch (1 pressed, the engine free of the
        /// gearbox).
        /// </summary>
        public float acceleration;
        public float brake;
        public float handbrake;
        public float clutch;
        /// <summary>
        /// Angle of the front wheels in degrees.
        /// </summary>
        public float SteerAngle;
        /// <summary>
        /// The horn button.
        /// </summary>
        public bool hornSwitch;
        /// <summary>
        /// Seconds a change of gear takes.
        /// </summary>
        public float shiftTime = 0.3f;
        /// <summary>
        /// The price of the car new, as its model sells new (VFactory).
        /// </summary>
        public float price;
        /// <summary>
        /// Whether a tow truck may hook the car.
        /// </summary>
        public bool isHookable;
        public Tow tow;
        /// <summary>
        /// Set by the brakes while they brake.
        /// </summary>
        public bool brakeLightSwitch;
        /// <summary>
        /// Holds the car still with its brakes locked, as on the grid or parked.
        /// </summary>
        public bool brakeLock;
        /// <summary>
        /// Whether the gearbox may change gear by itself (an automatic or a driver who lets it).
        /// </summary>
        public bool ShiftAllowed;
        /// <summary>
        /// Launch control: with the clutch in the engine is held at its best launch revs.
        /// </summary>
        public bool isLaunchControl;
        /// <summary>
        /// The joint a tow truck's hook holds the car by; null while not hooked.
        /// </summary>
        public Joint hookJoint;

        private AIMode aiMode = AIMode.None;
        private int gear = (int)GearBox.Gears.Neutral;
        private bool ignitionOn;
        private bool lights;
        private float ignitionDelay = -1f;
        private Driver driver;
        private Transform frontPoint;
        private bool crankFailed;
        private float crankTimer;
        private float shiftTimer;
        /// <summary>
        /// Forward speed in metres a second.
        /// </summary>
        private float velocity;

        /// <summary>
        /// Who the car belongs to: "player", or the id of the client it is kept for.
        /// </summary>
        public string Owner { get; set; }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Whether a change of gear is under way, for shiftTime seconds after it.
        /// </summary>
        public bool shiftInProgress
        {
            get { return shiftTimer > 0f; }
        }

        /// <summary>
        /// The new price by the parts' average condition.
        /// </summary>
        public float SellPrice
        {
            get
            {
                VComp[] all = Parts;
                float condition = 0f;
                foreach (VComp part in all)
                {
                    condition += part.Modifier;
                }
                return all.Length > 0 ? price * condition / all.Length : 0f;
            }
        }

        /// <summary>
        /// Puts the car there, moving forward at speed (km/h; 0 stands it still), not turning.
        /// </summary>
        public void SetPosition(Vector3 position, Quaternion rotation, float speed)
        {
            transform.SetPositionAndRotation(position, rotation);
            this.speed = speed;
            velocity = speed / 3.6f;
            Rigidbody body = RigidBody;
            if (body != null)
            {
                body.velocity = transform.forward * velocity;
                body.angularVelocity = Vector3.zero;
            }
        }

        public Rigidbody RigidBody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        /// <summary>
        /// Who drives: once the car has its AI, the AI's mode, which sets the controls for it;
        /// before, a setting of another mode tells every part through AiModeChanged.
        /// </summary>
        public AIMode AiMode
        {
            get
            {
                CarAI ai = GetComponent<CarAI>();
                return ai != null ? ai.Mode : aiMode;
            }
            set
            {
                CarAI ai = GetComponent<CarAI>();
                if (ai != null)
                {
                    ai.Mode = value;
                    return;
                }
                if (aiMode == value)
                {
                    return;
                }
                aiMode = value;
                Command(InternalCommandType.AiModeChanged);
            }
        }

        /// <summary>
        /// The car's driving AI; with add it is given to the car the first time it is asked for.
        /// </summary>
        public CarAI GetAI(bool add = true)
        {
            CarAI ai = GetComponent<CarAI>();
            return ai != null || !add ? ai : gameObject.AddComponent<CarAI>();
        }

        /// <summary>
        /// The driver whose car this is.
        /// </summary>
        public Driver Driver
        {
            get
            {
                if (driver == null || driver.car != this)
                {
                    driver = null;
                    foreach (Driver d in FindObjectsOfType<Driver>())
                    {
                        if (d.car == this)
                        {
                            driver = d;
                        }
                    }
                }
                return driver;
            }
        }

        /// <summary>
        /// Set once the parts are built and initialised.
        /// </summary>
        public bool Inited { get; internal set; }

        /// <summary>
        /// A point at the middle of the car's front.
        /// </summary>
        public Transform front
        {
            get
            {
                if (frontPoint == null)
                {
                    frontPoint = new GameObject("Front").transform;
                    frontPoint.SetParent(transform, false);
                }
                frontPoint.localPosition = new Vector3(0f, 0f, length / 2f);
                return frontPoint;
            }
        }

        /// <summary>
        /// The headlight switch: the lights of the headlight parts shine while it is on.
        /// </summary>
        public bool lightSwitch
        {
            get { return lights; }
            set
            {
                lights = value;
                foreach (Light light in HeadLights())
                {
                    light.enabled = value;
                }
            }
        }

        /// <summary>
        /// Turns the key on after delay seconds, unless it is on or already about to be.
        /// </summary>
        public void DelayedIgnition(float delay)
        {
            if (!ignitionOn && ignitionDelay < 0f)
            {
                ignitionDelay = delay;
            }
        }

        /// <summary>
        /// Stops the car dead: no speed, no turning.
        /// </summary>
        public void RemoveForces()
        {
            velocity = 0f;
            speed = 0f;
            Rigidbody body = RigidBody;
            if (body != null)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// The point of the segment a-b nearest to p, in result.
        /// </summary>
        public static void getMidlinePosition(Vector3 a, Vector3 b, Vector3 p, ref Vector3 result)
        {
            Vector3 ab = b - a;
            float lengthSquared = Vector3.Dot(ab, ab);
            float t = lengthSquared > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSquared) : 0f;
            result = a + ab * t;
        }

        public bool IsMotorRunning
        {
            get { return motor != null && motor.state == MotorState.Idle; }
        }

        /// <summary>
        /// Whether the front wheels are driven: a half axle sits on a front wheel.
        /// </summary>
        public bool IsFrontWheelDrive
        {
            get { return Get("HalfAxle", "SuspensionMountFL") != null || Get("HalfAxle", "SuspensionMountFR") != null; }
        }

        /// <summary>
        /// Whether the car's tow rig has a car on it.
        /// </summary>
        public bool towing
        {
            get { return tow != null && tow.CurrentState == Tow.State.TOWING; }
        }

        /// <summary>
        /// The torque all the brakes give at full pedal.
        /// </summary>
        public float MaxBrakePower
        {
            get
            {
                float power = 0f;
                foreach (Brake b in brakes)
                {
                    power += b.brakePower;
                }
                return power;
            }
        }

        /// <summary>
        /// How well the ground under the car grips, tarmac 1.
        /// </summary>
        public float SurfaceFriction
        {
            get
            {
                switch (Surface)
                {
                    case SurfaceType.RACETARMAC: return 1.1f;
                    case SurfaceType.GRAVEL: return 0.7f;
                    case SurfaceType.DIRT: return 0.65f;
                    case SurfaceType.SAND: return 0.5f;
                    case SurfaceType.SALTLAKE: return 0.8f;
                    case SurfaceType.GRASS: return 0.55f;
                }
                return 1f;
            }
        }

        /// <summary>
        /// The tread of the car's tires, street without any.
        /// </summary>
        public Tire.TireType TireType
        {
            get { return tires.Count > 0 ? tires[0].tireType : Tire.TireType.street; }
        }

        /// <summary>
        /// Sideways grip of the front and rear tires: their wheels' sideways stiffness by the
        /// tires' condition.
        /// </summary>
        public float frontGrip
        {
            get { return WheelAverage(true, false); }
        }

        public float rearGrip
        {
            get { return WheelAverage(false, false); }
        }

        /// <summary>
        /// How much the front and rear wheels slide sideways on the ground.
        /// </summary>
        public float frontSideSlide
        {
            get { return WheelAverage(true, true); }
        }

        public float rearSideSlide
        {
            get { return WheelAverage(false, true); }
        }

        private float WheelAverage(bool atFront, bool slide)
        {
            float sum = 0f;
            int count = 0;
            foreach (Tire tire in tires)
            {
                Hub hub = tire.GetComponentInParent<Hub>();
                if (hub == null || hub.wheel == null || hub.IsFront != atFront)
                {
                    continue;
                }
                WheelHit hit;
                if (slide)
                {
                    sum += hub.wheel.GetGroundHit(out hit) ? Mathf.Abs(hit.sidewaysSlip) : 0f;
                }
                else
                {
                    sum += hub.wheel.sidewaysFriction.stiffness * tire.Modifier;
                }
                count++;
            }
            return count > 0 ? sum / count : 0f;
        }

        public Motor motor
        {
            get { return (Motor)Get(VComponent.Motor); }
        }

        public Fuel fuel
        {
            get { return (Fuel)Get(VComponent.Fuel); }
        }

        public Oil oil
        {
            get { return (Oil)Get(VComponent.Oil); }
        }

        public Water water
        {
            get { return (Water)Get(VComponent.Water); }
        }

        public AirFilter airfilter
        {
            get { return (AirFilter)Get(VComponent.AirFilter); }
        }

        public Ignition ignition
        {
            get { return (Ignition)Get(VComponent.Ignition); }
        }

        public Steering steering
        {
            get { return (Steering)Get(VComponent.Steering); }
        }

        public VComp clutchPlate
        {
            get { return Get(VComponent.Clutch); }
        }

        public List<Tire> tires
        {
            get { return new List<Tire>(GetComponentsInChildren<Tire>(true)); }
        }

        public List<Brake> brakes
        {
            get { return new List<Brake>(GetComponentsInChildren<Brake>(true)); }
        }

        /// <summary>
        /// The key: on, the starter cranks the engine until it runs; off, it stops.
        /// </summary>
        public bool Ignition
        {
            get { return ignitionOn; }
            set
            {
                ignitionOn = value;
                if (!value)
                {
                    crankFailed = false;
                }
            }
        }

        /// <summary>
        /// The gear number as GearBox.Gears counts it; kept within the gears of the gearbox, and
        /// a change raises OnUpdateEvent.
        /// </summary>
        public int Gear
        {
            get { return gear; }
            set
            {
                var box = (GearBox)Get(VComponent.GearBox);
                int top = box != null ? box.TopGear : (int)GearBox.Gears.Neutral;
                int next = Mathf.Clamp(value, 0, top);
                if (next == gear)
                {
                    return;
                }
                gear = next;
                shiftTimer = shiftTime;
                if (OnUpdateEvent != null)
                {
                    OnUpdateEvent(GetInstanceID(), UpdateCommand.GEAR, gear, VComponent.GearBox, SubSystem.None);
                }
            }
        }

        public GearBox gearBox
        {
            get { return (GearBox)Get(VComponent.GearBox); }
        }

        /// <summary>
        /// The engine's top power in kW: its torque at the top of its revs.
        /// </summary>
        public float Power
        {
            get
            {
                var motor = (Motor)Get(VComponent.Motor);
                return motor != null ? motor.maxTorque * motor.MaxRPM / 9549f : 0f;
            }
        }

        /// <summary>
        /// The car's weight in kg, the sum of its parts.
        /// </summary>
        public float Mass
        {
            get
            {
                float total = 0f;
                foreach (VComp part in Parts)
                {
                    total += part.mass;
                }
                return total;
            }
        }

        public bool IsUpside
        {
            get { return transform.up.y < 0f; }
        }

        public Body body
        {
            get { return (Body)Get(VComponent.Body); }
        }

        public VComp[] Parts
        {
            get { return GetComponentsInChildren<VComp>(true); }
        }

        public IEnumerable<VComp> parts
        {
            get { return Parts; }
        }

        /// <summary>
        /// The model of the car: the blueprint it was built from.
        /// </summary>
        public string Model
        {
            get { return blueprint; }
        }

        /// <summary>
        /// The year, kilometres and top speed (km/h) of the car's record, the Stats part; 0
        /// without one.
        /// </summary>
        public int ModelYear
        {
            get { return stats != null ? stats.ModelYear : 0; }
        }

        public float Mileage
        {
            get { return stats != null ? stats.Mileage : 0f; }
        }

        public float TopSpeed
        {
            get { return stats != null ? stats.TopSpeed : 0f; }
        }

        /// <summary>
        /// What the player is doing to the car in the garage; NONE while it is not worked on.
        /// </summary>
        public CarEditMode EditMode { get; set; }

        private Stats stats
        {
            get { return (Stats)Get(VComponent.Stats); }
        }

        /// <summary>
        /// The maker of the car, the brand of its body; "" without a body.
        /// </summary>
        public string carBrand
        {
            get
            {
                VComp body = Get(VComponent.Body);
                return body != null ? body.Brand.ToString() : "";
            }
        }

        /// <summary>
        /// The parts of the named subsystem, e.g. "Electric".
        /// </summary>
        public List<VComp> GetComponentsByType(string type)
        {
            var list = new List<VComp>();
            foreach (VComp part in Parts)
            {
                if (part.subsystem.ToString() == type)
                {
                    list.Add(part);
                }
            }
            return list;
        }

        public VComp Get(VComponent id)
        {
            foreach (VComp part in Parts)
            {
                if (part.Id == id)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// The part of that kind mounted at the named mount, or at any without one; "Root" is the
        /// car itself.
        /// </summary>
        public VComp Get(string id, string mount = null)
        {
            foreach (VComp part in Parts)
            {
                if (part.Id.ToString() == id && (mount == null || MountOf(part) == mount || OnWheel(part, mount)))
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// A wheel is named by its suspension's mount, "SuspensionMountFL" for the frame's
        /// "SuspensionFL": the parts of that wheel are found by it.
        /// </summary>
        private static bool OnWheel(VComp part, string mount)
        {
            if (!mount.StartsWith("SuspensionMount"))
            {
                return false;
            }
            string wheel = "Suspension" + mount.Substring("SuspensionMount".Length);
            for (Transform t = part.transform.parent; t != null; t = t.parent)
            {
                if (t.name == wheel)
                {
                    return true;
                }
            }
            return false;
        }

        public VComp Get(VComponent id, VMountPoint mount)
        {
            return Get(id.ToString(), mount.ToString());
        }

        private string MountOf(VComp part)
        {
            if (part.transform.parent == transform)
            {
                return "Root";
            }
            return string.IsNullOrEmpty(part.mountPoint) ? part.transform.parent.name : part.mountPoint;
        }

        /// <summary>
        /// Weighs the car again as the sum of its parts' masses, after a part's mass changed;
        /// with centerOfMass the rigidbody also takes the parts' mass centre.
        /// </summary>
        public void SetWeight(bool centerOfMass)
        {
            Rigidbody body = RigidBody;
            if (body == null)
            {
                return;
            }
            float total = 0f;
            Vector3 weighted = Vector3.zero;
            foreach (VComp part in Parts)
            {
                total += part.mass;
                weighted += transform.InverseTransformPoint(part.transform.position) * part.mass;
            }
            body.mass = Mathf.Max(total, 1f);
            if (centerOfMass && total > 0f)
            {
                body.centerOfMass = weighted / total;
            }
        }

        public void Command(InternalCommandType command)
        {
            foreach (VComp part in Parts)
            {
                part.Command(command);
            }
        }

        /// <summary>
        /// An event for the car's parts: InternalCommand sends the command numbered value to
        /// the parts of that id (All for every one) in that subsystem (None for any). Listeners
        /// of OnUpdateEvent hear every event.
        /// </summary>
        public void Event(UpdateCommand command, float value, float data, VComponent component, SubSystem subsystem)
        {
            if (command == UpdateCommand.InternalCommand)
            {
                foreach (VComp part in Parts)
                {
                    if ((component == VComponent.All || part.Id == component) && (subsystem == SubSystem.None || part.subsystem == subsystem))
                    {
                        part.Command((InternalCommandType)(int)value);
                    }
                }
            }
            if (OnUpdateEvent != null)
            {
                OnUpdateEvent(GetInstanceID(), command, value, component, subsystem);
            }
        }

        public void SetSFXVolume(float volume)
        {
            VComp.sfxVolume = volume;
            foreach (VComp part in Parts)
            {
                part.OnSFXVolumeChanged(volume);
            }
        }

        /// <summary>
        /// A car is a rigid body.
        /// </summary>
        private void Awake()
        {
            if (GetComponent<Rigidbody>() == null)
            {
                gameObject.AddComponent<Rigidbody>();
            }
        }

        private void Start()
        {
            SetWeight(true);
        }

        /// <summary>
        /// One physics step: the frames turn over, then the engine and the drive run from the
        /// controls and from what the parts wrote into the last frame (brake torque, the air the
        /// filter and turbos let through), and the new frame is filled in.
        /// </summary>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            VFrame frame = oldFrame;
            oldFrame = newFrame;
            newFrame = frame;
            newFrame.Clear();
            newFrame.frameCounter = oldFrame.frameCounter + 1;
            shiftTimer = Mathf.Max(0f, shiftTimer - dt);
            if (ignitionDelay >= 0f)
            {
                ignitionDelay -= dt;
                if (ignitionDelay < 0f)
                {
                    Ignition = true;
                }
            }

            VComp[] all = Parts;
            var motor = (Motor)Find(all, VComponent.Motor);
            var gearBox = (GearBox)Find(all, VComponent.GearBox);
            var carburetor = (Carburetor)Find(all, VComponent.Carburetor);
            var starter = (Starter)Find(all, VComponent.Starter);
            var ignitionPart = (Ignition)Find(all, VComponent.Ignition);
            var fuel = (Fuel)Find(all, VComponent.Fuel);
            var battery = (Battery)Find(all, VComponent.Battery);
            Hub[] hubs = GetComponentsInChildren<Hub>(true);

            if (hubs.Length > 0)
            {
                IsGrounded = false;
                foreach (Hub hub in hubs)
                {
                    IsGrounded |= hub.Grounded;
                }
            }

            if (ignitionPart != null)
            {
                ignitionPart.SwitchedOn = ignitionOn;
            }
            UpdateMotorState(motor, starter, ignitionPart, fuel, carburetor, battery, dt);
            bool running = motor != null && motor.state == MotorState.Idle;
            float throttle = running ? Mathf.Clamp01(acceleration) : 0f;

            // The engine gets the air the filter and the turbos let through in the last step.
            float airRatio = oldFrame.airCarb > 0f ? oldFrame.airFlow / oldFrame.airCarb : 0f;
            float torque = running ? motor.Torque(throttle, airRatio) : 0f;
            float ratio = gearBox != null ? gearBox.Ratio(gear) : 0f;
            float radius = WheelRadius(hubs);
            bool limited = Drive(motor, starter, torque, ratio, radius, dt);
            if (brakeLock)
            {
                velocity = 0f;
            }
            if (isLaunchControl && running && clutch >= 0.5f)
            {
                RPM = Mathf.Min(RPM, motor.BestRPM);
            }
            AutoShift(motor, gearBox, running);

            if (running && fuel != null)
            {
                fuel.Amount -= motor.fuelConsumption * (0.1f + 0.9f * throttle) * (RPM / motor.MaxRPM) * dt;
            }
            if (motor != null)
            {
                motor.UpdateTemperature(throttle, dt);
            }

            float wheelRpm = velocity / (2f * Mathf.PI * radius) * 60f;
            foreach (Hub hub in hubs)
            {
                if (hub.wheel == null)
                {
                    continue;
                }
                hub.wheel.rpm = wheelRpm;
                if (hub.IsFront)
                {
                    hub.wheel.steerAngle = SteerAngle;
                }
                SetHubRpm(hub, wheelRpm);
            }
            speed = velocity * 3.6f;
            RigidBody.velocity = transform.forward * velocity;
            // The record: the kilometres driven and the highest speed.
            var record = (Stats)Find(all, VComponent.Stats);
            if (record != null)
            {
                record.Mileage += Mathf.Abs(velocity) * dt / 1000f;
                record.TopSpeed = Mathf.Max(record.TopSpeed, Mathf.Abs(speed));
            }

            newFrame.carName = name;
            newFrame.stateMotor = motor != null ? motor.state : MotorState.Stop;
            newFrame.isRunningMotor = running;
            newFrame.isGrounded = IsGrounded;
            newFrame.isUpside = IsUpside;
            newFrame.surfaceType = Surface;
            newFrame.steering = SteerAngle;
            newFrame.acceleration = acceleration;
            newFrame.clutch = clutch;
            newFrame.brake = brake;
            newFrame.handbrake = handbrake;
            newFrame.gear = gear;
            newFrame.ratioGear = ratio;
            newFrame.ratioDiff = gearBox != null ? gearBox.finalRatio : 0f;
            newFrame.speed = speed;
            newFrame.wheelSpeed = wheelRpm;
            newFrame.fuelAmount = fuel != null ? fuel.Amount : 0f;
            newFrame.rpmMotor = RPM;
            newFrame.rpmLimited = limited;
            newFrame.switchIgnition = ignitionOn;
            newFrame.switchStarter = starter != null && starter.Cranking;
            newFrame.tempAir = VFactory.envAirTemperature;
            newFrame.tempAirMotorIntake = VFactory.envAirTemperature;
            newFrame.throttleCarb = throttle;
            newFrame.loadMotor = throttle;
            newFrame.torqueMotor = torque;
            newFrame.powerMotor = torque * RPM / 9549f;
            newFrame.airFlowMotor = running ? oldFrame.airFlow : 0f;
            newFrame.airOutFlowMotor = newFrame.airFlowMotor;
            newFrame.airBoost = oldFrame.airCarb > 0f ? oldFrame.cfmTurbo / oldFrame.airCarb : 0f;
            if (motor != null)
            {
                newFrame.modifierEngine = motor.modifier;
                newFrame.rpmMotorMax = motor.MaxRPM;
                newFrame.rpmMotorLimited = motor.MaxRPM;
                newFrame.tempMotor = motor.temperature;
                newFrame.airReqFlow = motor.RequiredFlow(RPM);
            }
            if (carburetor != null)
            {
                newFrame.modifierCarb = carburetor.modifier;
                newFrame.mixtureCarb = 1f;
                // Only a turning engine draws air; the filter and turbos change airFlow in this
                // step.
                newFrame.airCarb = RPM > 0f ? carburetor.Flow(newFrame.airReqFlow, throttle) : 0f;
                newFrame.airFlow = newFrame.airCarb;
            }
            newFrame.airIntakeFlow = Mathf.Max(IntakeCapacity(all, newFrame.airCarb) - newFrame.airCarb, 0f);
            if (ignitionPart != null)
            {
                newFrame.modifierIgnition = ignitionPart.modifier;
                newFrame.amperIgnition = ignitionPart.consumption;
                newFrame.actualConsumptionIgnition = ignitionPart.consumption;
            }
            if (starter != null)
            {
                newFrame.modifierStarter = starter.modifier;
                newFrame.rpmStarter = starter.Cranking ? starter.rpm : 0f;
                newFrame.amperStarter = starter.consumption;
                newFrame.actualConsumptionStarter = starter.consumption;
            }
            var water = (Water)Find(all, VComponent.Water);
            if (water != null)
            {
                newFrame.tempWater = water.temperature;
            }
        }

        /// <summary>
        /// When allowed and the driver lets the box shift, it puts first gear in from neutral on
        /// throttle, changes up near the top revs and down when the revs fall low.
        /// </summary>
        private void AutoShift(Motor motor, GearBox box, bool running)
        {
            if (!ShiftAllowed || !running || box == null || shiftInProgress || clutch >= 0.5f || gear == (int)GearBox.Gears.Reverse)
            {
                return;
            }
            Driver owner = Driver;
            if (owner != null && !owner.AutoShifter)
            {
                return;
            }
            if (gear == (int)GearBox.Gears.Neutral)
            {
                if (acceleration > 0f)
                {
                    Gear = (int)GearBox.Gears.First;
                }
            }
            else if (RPM > motor.MaxRPM * 0.9f && gear < box.TopGear)
            {
                Gear = gear + 1;
            }
            else if (RPM < motor.idleRPM * 1.5f && gear > (int)GearBox.Gears.First)
            {
                Gear = gear - 1;
            }
        }

        private static VComp Find(VComp[] all, VComponent id)
        {
            foreach (VComp part in all)
            {
                if (part.Id == id)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// Stop, Start (the starter cranks) and Idle (running). The starter cranks while the key
        /// is on and the battery gives it its current; after its crank time an engine with a
        /// good ignition, a carburetor and fuel runs, and it stops when one of these goes.
        /// </summary>
        private void UpdateMotorState(Motor motor, Starter starter, Ignition ignitionPart, Fuel fuel, Carburetor carburetor, Battery battery, float dt)
        {
            if (motor == null)
            {
                if (starter != null)
                {
                    starter.Cranking = false;
                }
                return;
            }
            bool canFire = ignitionOn && ignitionPart != null && ignitionPart.IsGood() && carburetor != null && fuel != null && fuel.Amount > 0f;
            bool canCrank = ignitionOn && !crankFailed && starter != null && starter.IsGood() && battery != null && battery.CurrentAmper >= starter.requiredAmper;
            switch (motor.state)
            {
                case MotorState.Stop:
                    if (canCrank)
                    {
                        motor.state = MotorState.Start;
                        crankTimer = 0f;
                    }
                    break;
                case MotorState.Start:
                    crankTimer += dt;
                    if (!canCrank)
                    {
                        motor.state = MotorState.Stop;
                    }
                    else if (crankTimer >= starter.crankTime && canFire)
                    {
                        motor.state = MotorState.Idle;
                    }
                    else if (crankTimer >= maxCrankTime)
                    {
                        crankFailed = true;
                        motor.state = MotorState.Stop;
                    }
                    break;
                case MotorState.Idle:
                    if (!canFire)
                    {
                        motor.state = MotorState.Stop;
                    }
                    break;
            }
            if (starter != null)
            {
                starter.Cranking = motor.state == MotorState.Start;
            }
        }

        /// <summary>
        /// Moves the car and turns the engine. With a gear in and the clutch up the engine turns
        /// with the wheels (the clutch slips below idle) and its torque drives the car; otherwise
        /// the engine runs free toward the RPM its torque holds and the car rolls. The brakes'
        /// torque and rolling and air resistance slow the car. Returns whether the engine hit its
        /// maximum RPM.
        /// </summary>
        private bool Drive(Motor motor, Starter starter, float torque, float ratio, float radius, float dt)
        {
            float mass = Mathf.Max(RigidBody.mass, 1f);
            float resistance = (oldFrame.brakeTorque / radius + (IsGrounded ? rollingResistance * mass * gravity : 0f) + airResistance * velocity * velocity) / mass * dt;
            bool running = motor != null && motor.state == MotorState.Idle;
            if (running && ratio != 0f && clutch < 0.5f)
            {
                velocity += torque * ratio * drivetrainEfficiency / radius / mass * dt;
                velocity = Slow(velocity, resistance);
                float engineRpm = Mathf.Abs(velocity / (2f * Mathf.PI * radius) * 60f * ratio);
                bool limited = engineRpm > motor.MaxRPM;
                if (limited)
                {
                    engineRpm = motor.MaxRPM;
                    velocity = Mathf.Sign(velocity) * motor.MaxRPM / Mathf.Abs(ratio) / 60f * 2f * Mathf.PI * radius;
                }
                RPM = Mathf.Max(engineRpm, motor.idleRPM);
                return limited;
            }
            velocity = Slow(velocity, resistance);
            float target = 0f;
            if (running)
            {
                target = motor.idleRPM + (motor.MaxRPM - motor.idleRPM) * Mathf.Clamp01(torque / motor.maxTorque);
            }
            else if (motor != null && motor.state == MotorState.Start && starter != null)
            {
                target = starter.rpm;
            }
            RPM = Mathf.Lerp(RPM, target, dt * 4f);
            if (RPM < 1f && target == 0f)
            {
                RPM = 0f;
            }
            return false;
        }

        /// <summary>
        /// Takes decrease off the speed toward zero, never past it.
        /// </summary>
        private static float Slow(float value, float decrease)
        {
            if (Mathf.Abs(value) <= decrease)
            {
                return 0f;
            }
            return value - Mathf.Sign(value) * decrease;
        }

        private static float WheelRadius(Hub[] hubs)
        {
            float sum = 0f;
            int count = 0;
            foreach (Hub hub in hubs)
            {
                if (hub.wheel != null && hub.wheel.radius > 0f)
                {
                    sum += hub.wheel.radius;
                    count++;
                }
            }
            return count > 0 ? sum / count : 0.3f;
        }

        /// <summary>
        /// Air in cfm the car can take in: what its intakes (body, air intakes) let in; without
        /// any, what the air filter lets through, or else what the carburetor draws.
        /// </summary>
        private static float IntakeCapacity(VComp[] all, float carburetorFlow)
        {
            float capacity = 0f;
            bool any = false;
            foreach (VComp part in all)
            {
                var intake = part as IAirIntake;
                if (intake != null)
                {
                    capacity += intake.CFM;
                    any = true;
                }
            }
            if (any)
            {
                return capacity;
            }
            var filter = (AirFilter)Find(all, VComponent.AirFilter);
            return filter != null ? filter.cfm : carburetorFlow;
        }

        /// <summary>
        /// The lights of the headlight parts cast shadows when the factory's setting asks for them.
        /// </summary>
        public void ChangeHeadlightShadow()
        {
            foreach (Light light in HeadLights())
            {
                light.shadows = VFactory.Instance.headLightShadows ? LightShadows.Soft : LightShadows.None;
            }
        }

        /// <summary>
        /// With the factory's optimisation on, the headlights light per vertex; otherwise per pixel.
        /// </summary>
        public void ChangeHeadlightOptim()
        {
            foreach (Light light in HeadLights())
            {
                light.renderMode = VFactory.Instance.headLightOptim ? LightRenderMode.ForceVertex : LightRenderMode.ForcePixel;
            }
        }

        private List<Light> HeadLights()
        {
            var lights = new List<Light>();
            foreach (VComp part in Parts)
            {
                if (part.Id == VComponent.HeadLight)
                {
                    lights.AddRange(part.GetComponentsInChildren<Light>(true));
                }
            }
            return lights;
        }

        private void SetHubRpm(Hub hub, float wheelRpm)
        {
            if (hub.IsFront && hub.IsLeft)
            {
                newFrame.rpmHubFL = wheelRpm;
            }
            else if (hub.IsFront)
            {
                newFrame.rpmHubFR = wheelRpm;
            }
            else if (hub.IsLeft)
            {
                newFrame.rpmHubRL = wheelRpm;
            }
            else
            {
                newFrame.rpmHubRR = wheelRpm;
            }
        }
    }
}
