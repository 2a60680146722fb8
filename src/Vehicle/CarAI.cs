/*
 * Drives a car as a computer opponent. Through the Mode setter it also sets brakes, gear, clutch,
 * ignition and lights for each AIMode, player cars included. Once the car is initialised and not
 * parked, FixedUpdate passes the speed to Ai, which locates the car on the ground-projected
 * waypoint line, picks a smoothed look-ahead target, scans other drivers, performs overtakes,
 * steers, and sets throttle and brake from a waypoint speed. The stages share fields, so their
 * order matters: SetMovingWaypoint sets the scan range that CheckOpponents uses, and its results
 * feed the overtake methods. The waypoint logic needs SetWaypoints to have built its lists. A
 * stuck counter triggers Reset, which repositions the car.
 */
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK;
using JALVIVIK.DirtyRace;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Awake reads the CarLogic from the same GameObject. Until OnEnable has also found the
    /// Steering component, FixedUpdate does nothing.
    /// </summary>
    public class CarAI: MonoBehaviour
    {
        /// <summary>
        /// Result holder reused between steps. FindCarPositionOnTargetLine overwrites both fields
        /// in place, so SetActiveWaypoint and SetMovingWaypoint read the values from the latest
        /// search.
        /// </summary>
        public class CarPosition
        {
            /// <summary>
            /// The car's front point projected onto the nearest target line segment. A projection
            /// inside the segment has y 0. One clamped to an end takes that target point's ground
            /// height.
            /// </summary>
            public Vector3 pos;
            /// <summary>
            /// Index i of the nearest segment, which runs from target point i to i+1. The last
            /// index denotes the closing segment back to point 0 on loop tracks.
            /// </summary>
            public int nearestTargetLineIndex;
            public CarPosition()
            {
                this.pos = new Vector3(0f, 0f, 0f);
                this.nearestTargetLineIndex = 0;
            }
        }
        /// <summary>
        /// When set, SteerCar pulls the car toward the line from the previous to the active
        /// waypoint, and SetSpeed cuts throttle by the offset from it. Both happen only outside
        /// overtakes and off STAGE tracks.
        /// </summary>
        public bool enableWPCorrection = true;

        private CarAI.CarPosition carPosition;

        /// <summary>
        /// Projection of the car onto that waypoint line, written by SteerCar through
        /// getTargetLinePosition.
        /// </summary>
        private Vector3 wpLinePos;

        /// <summary>
        /// Signed metres from the waypoint line. It is reset to 0 at every SteerCar call and stays
        /// 0 when the correction does not apply.
        /// </summary>
        private float sideDistFromWP;

        public CarLogic car;

        /// <summary>
        /// Raised for a much slower car in the path, or when MatchingSpeed finds it cannot brake in
        /// time. Ai clears it at the start of each step. While it is set, SetSpeed cuts throttle
        /// and brakes.
        /// </summary>
        public bool emergency;

        public float speed;

        public float prevSpeed;

        /// <summary>
        /// Speed the car aims for, in the same unit as car.speed. 600 serves as the no-limit value
        /// throughout.
        /// </summary>
        public float desiredSpeed;

        /// <summary>
        /// Limit taken from the waypoints, 600 when unrestricted. Other cars read it through
        /// opponentAI in Overtaking and MatchingSpeed.
        /// </summary>
        public float wpSpeed;

        /// <summary>
        /// Distance to the next brakepoint along the track, or the straight-line distance to the
        /// opponent when MatchingSpeed ran last.
        /// </summary>
        public float freeDistance;

        public float brakingDistance;

        /// <summary>
        /// Copies of the throttle and brake sent last step. SetSpeed builds on them, so they carry
        /// state from one step to the next.
        /// </summary>
        public float acceleration;

        /// <summary>
        /// Ai cuts throttle on the next step while this exceeds 0.5.
        /// </summary>
        public float brake;

        /// <summary>
        /// 0 while both axles stay within their slip limits, rising toward 1 the further they
        /// exceed them.
        /// </summary>
        private float slide;

        /// <summary>
        /// Next waypoint ahead of the car's nearest target segment. SetTargetpoints starts it at
        /// waypoint 0.
        /// </summary>
        public AIWaypoint activeWaypoint;

        /// <summary>
        /// Waypoint before the nearest segment. CalculateDesiredSpeed checks it for curves.
        /// </summary>
        private AIWaypoint previousActiveWaypoint;

        private Vector3 activeWPPos;

        private Vector3 prevWPPos;

        /// <summary>
        /// Mode to return to after Reset. It is recorded only when Reset is first entered.
        /// </summary>
        private AIMode oldmode;

        /// <summary>
        /// Look-ahead distance for the steering target, recomputed in SetMovingWaypoint.
        /// </summary>
        private float distanceToMovingWP = 1f;

        /// <summary>
        /// Raw look-ahead point before smoothing.
        /// </summary>
        public Vector3 targetWPPos;

        /// <summary>
        /// Smoothed, ground-snapped point that SteerCar aims at.
        /// </summary>
        public Vector3 targetPointPos;

        /// <summary>
        /// Unsnapped smoothed target from the previous SetTargetPos. Vector3.zero means there is
        /// none yet, and the next target is then taken without easing.
        /// </summary>
        private Vector3 prevTargetPoint;

        /// <summary>
        /// Range ahead in which CheckOpponents considers other cars.
        /// </summary>
        private float lookForwardDistance = 0f;

        /// <summary>
        /// Track length in midline distance. GetMidDistanceFrom uses it to wrap positions across
        /// the start line.
        /// </summary>
        private float maxPositionOnTrack;

        /// <summary>
        /// Current pass target. OvertakeDecision does not clear it when a pass ends, so
        /// CheckOpponents keeps seeing this car at any side distance until another target is chosen
        /// or a mode change clears it.
        /// </summary>
        public Driver opponentToOvertake = null;

        private CarLogic opponentCar;

        /// <summary>
        /// AI of the pass target, read for its wpSpeed and for which driver it is trying to pass.
        /// </summary>
        public CarAI opponentAI;

        /// <summary>
        /// Shared by every CarAI. It scales how far behind ResetCar looks for approaching cars.
        /// </summary>
        public static float resetDistanceFactor = 1;

        /// <summary>
        /// Scales grip in braking distance estimates and the managed throttle factor in SetSpeed.
        /// </summary>
        public float npcSkill = 1f;

        /// <summary>
        /// Makes the next SetMovingWaypoint pick a new target even if the current one is still far
        /// enough ahead.
        /// </summary>
        private bool forceCalcMovingWP;

        /// <summary>
        /// Index of the waypoint whose target point was last used. -1 means unset, and
        /// SetMovingWaypoint then starts from the active waypoint.
        /// </summary>
        private int lastTargetIndex = -1;

        private Driver closestOpponent = null;

        private Driver closestSideOpponent = null;

        /// <summary>
        /// True from the moment OvertakeDecision picks a target until the opponent leaves the
        /// window.
        /// </summary>
        private bool overtakeInProgress;

        /// <summary>
        /// Set by Overtaking when the pass must be held back. Ai clears it each step before
        /// OvertakeDecision runs.
        /// </summary>
        public bool overtakeWait;

        /// <summary>
        /// Side of the current or last pass: -1 left, 1 right, 0 none.
        /// </summary>
        public int lastForcedSide;

        /// <summary>
        /// Usable half-width of the track from the midline. It stays 3 m until Ready reads a
        /// positive track width.
        /// </summary>
        private float laneWidth = 3f;

        /// <summary>
        /// Room between the car and the lane edge it is nearest to or heading toward. SteerCar
        /// steers back when it gets small.
        /// </summary>
        private float freeLaneWidth = 3f;

        /// <summary>
        /// Padded car size. Entering Ready replaces these defaults with the real size plus 0.5.
        /// </summary>
        private float carLength = 6.5f;

        private float carWidth = 3.5f;

        /// <summary>
        /// Waypoints and their ground-snapped target points share indices, so index i in one list
        /// refers to the same waypoint in the other.
        /// </summary>
        private List<AIWaypoint> waypointList = new List<AIWaypoint>();

        private List<Vector3> targetPointList = new List<Vector3>();

        private List<Tire> tires;

        private Race race;

        /// <summary>
        /// Average sideways friction stiffness of the collected tires, recomputed each Ai step.
        /// </summary>
        private float actualTireStiffness;

        private int stuckCount;

        private bool steer = true;

        /// <summary>
        /// Floor for desiredSpeed, and the threshold under which other cars count as slow.
        /// </summary>
        private float minRequiredSpeed = 40f;

        /// <summary>
        /// Speed edge that lets the car pass on a no-overtake stretch and relaxes some waiting
        /// rules.
        /// </summary>
        private float minSpeedDifference = 10f;

        /// <summary>
        /// Consecutive stuck steps tolerated before the car switches to Reset.
        /// </summary>
        private int resetStuckCount = 300;

        private Steering steering;

        private GearBox gBox;

        /// <summary>
        /// Refreshed from car.Driver on every Mode assignment. Ai does nothing while it is null.
        /// </summary>
        private Driver driver;

        /// <summary>
        /// Set by CheckOpponents when the car in the path is within touching length plus 1 m.
        /// </summary>
        private bool opponentTooClose;

        /// <summary>
        /// Same test for the nearest car alongside.
        /// </summary>
        private bool opponentTooCloseOnSide;

        private bool isFrontWheelDrive;

        /// <summary>
        /// Next waypoint that limits speed. SetActiveWaypoint advances it once the car has passed
        /// it.
        /// </summary>
        private AIWaypoint nextBrakepoint;

        /// <summary>
        /// Gaps to the nearest car in the path and the nearest car alongside. Each holds the
        /// maximum value when there is none.
        /// </summary>
        private float closestDist = float.MaxValue;

        private float closestSideDist = float.MaxValue;

        /// <summary>
        /// Maximum of minRequiredSpeed and desiredSpeed, set in SetSpeed. Overtaking reads the
        /// previous step's value.
        /// </summary>
        public float targetSpeed;

        private float oppRealCarWidth;

        /// <summary>
        /// Absolute side offset of closestOpponent.
        /// </summary>
        private float opponentSideDist = 0f;

        /// <summary>
        /// Signed side offset of closestOpponent, negative when that car is on the left.
        /// </summary>
        private float opponentSideDistSign = 0f;

        /// <summary>
        /// Gap to closestOpponent along the track, after subtracting half of both lengths.
        /// </summary>
        private float opponentFrontDist = 0f;

        /// <summary>
        /// Backing field. Awake sets it directly to Parking, without going through the setter.
        /// </summary>
        private AIMode mode;

        /// <summary>
        /// True only while the car is actively passing. A pass that is held back behind the
        /// opponent reports false.
        /// </summary>
        public bool IsOvertaking
        {
            get
            {
                return this.overtakeInProgress && !this.overtakeWait;
            }
        }

        /// <summary>
        /// Reading returns the stored mode. Assigning first configures the car's controls for the
        /// new mode, then stores it.
        /// </summary>
        public AIMode Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                // Assigning Mode does nothing without a CarLogic. Otherwise the driver reference
                // is refreshed first, because the cases below and Ai read it.
                if (this.car != null)
                {
                    this.driver = this.car.Driver;
                    if (this.driver != null && !this.driver.isPlayer)
                    {
                        // AI cars get their lights on at every time of day except DAY, and player
                        // cars keep their switch. ProcessGameEvent keeps this current afterwards.
                        if (GM.Instance.TimeOfDay != GM.TimeOfDayEnum.DAY)
                        {
                            this.car.lightSwitch = true;
                        }
                        else
                        {
                            this.car.lightSwitch = false;
                        }
                    }
                    switch (value)
                    {
                        // Grid state. All overtaking memory is dropped and the brakes are locked,
                        // while light throttle (0.3) and full clutch let Ai's Revving hold engine
                        // speed for the start.
                        case AIMode.Ready:
                            this.opponentToOvertake = null;
                            this.opponentCar = null;
                            this.opponentAI = null;
                            this.closestOpponent = null;
                            this.closestSideOpponent = null;
                            this.overtakeInProgress = false;
                            this.overtakeWait = false;
                            this.lastTargetIndex = -1;
                            this.nextBrakepoint = null;
                            this.car.brakeLock = true;
                            this.car.RemoveForces();
                            // Second gear is engaged whenever shifting is automatic: auto clutch
                            // is on, the CarLogic is not in Player mode, or a player uses the auto
                            // shifter. A manual-shifting player keeps the current gear.
                            if (VFactory.useAutoClutch || this.car.AiMode != AIMode.Player || (this.car.AiMode == AIMode.Player && this.car.Driver.AutoShifter))
                            {
                                this.car.Gear = 2;
                            }
                            this.car.handbrake = 0f;
                            this.car.acceleration = 0.3f;
                            this.car.SteerAngle = 0f;
                            this.car.clutch = 1f;
                            // Padded dimensions feed the gap and room calculations in
                            // CheckOpponents, Overtaking and ResetCar. A 4.2 m by 1.8 m car
                            // becomes 4.7 by 2.3.
                            this.isFrontWheelDrive = this.car.IsFrontWheelDrive;
                            this.carWidth = this.car.width + 0.5f;
                            this.carLength = this.car.length + 0.5f;
                            // The human player's car starts in first gear with no throttle instead
                            // of using the AI start setup.
                            if (this.car == GM.Instance.Player.car)
                            {
                                this.car.acceleration = 0f;
                                this.car.Gear = 1;
                                this.car.ShiftAllowed = true;
                            }
                            // Forcing a recalculation and zeroing prevTargetPoint makes the first
                            // SetMovingWaypoint pick a fresh target. SetTargetPos then jumps
                            // straight to it instead of easing from a stale point.
                            this.forceCalcMovingWP = true;
                            this.distanceToMovingWP = 0f;
                            this.prevTargetPoint = Vector3.zero;
                            this.targetPointPos = Vector3.zero;
                            this.targetWPPos = Vector3.zero;
                            this.SetActiveWaypoint();
                            // A player's engine starts at once. Each AI car calls DelayedIgnition
                            // with its own random value between 0 and 1.
                            if (!this.car.Ignition)
                            {
                                if (this.driver.isPlayer)
                                {
                                    this.car.Ignition = true;
                                }
                                else
                                {
                                    this.car.DelayedIgnition(Random.Range(0f, 1f));
                                }
                            }
                            if (this.race == null)
                            {
                                this.race = RaceManager.Instance.Race;
                            }
                            if (this.race != null)
                            {
                                // Three quarters of the track width split over two sides, so a 12
                                // m track gives a 4.5 m lane. Without a positive trackWidth the
                                // previous lane width stays.
                                this.maxPositionOnTrack = this.race.MaxPositionOnTrack;
                                if (this.race.trackWidth > 0f)
                                {
                                    this.laneWidth = this.race.trackWidth * 0.75f / 2f;
                                }
                                this.freeLaneWidth = this.laneWidth;
                            }
                            break;
                        // Player and Race share this setup: every brake and the clutch are
                        // released, overtaking state is cleared, and target tracking restarts from
                        // scratch.
                        case AIMode.Player:
                        case AIMode.Race:
                            this.emergency = false;
                            this.opponentToOvertake = null;
                            this.opponentCar = null;
                            this.opponentAI = null;
                            this.overtakeWait = false;
                            this.overtakeInProgress = false;
                            this.closestOpponent = null;
                            this.closestSideOpponent = null;
                            this.overtakeInProgress = false;
                            this.lastTargetIndex = -1;
                            this.forceCalcMovingWP = true;
                            this.distanceToMovingWP = 0f;
                            this.car.handbrake = 0f;
                            this.car.brakeLock = false;
                            this.car.brake = 0f;
                            this.car.clutch = 0f;
                            this.car.ShiftAllowed = true;
                            this.car.SteerAngle = 0f;
                            this.prevTargetPoint = Vector3.zero;
                            this.targetPointPos = Vector3.zero;
                            this.targetWPPos = Vector3.zero;
                            // An engine whose motor state is anything but Idle while the ignition
                            // is on gets its ignition switched off here, and the next check
                            // switches it straight back on. An ignition that was off is simply
                            // switched on.
                            if (this.car.motor != null && this.car.motor.state != MotorState.Idle && this.car.Ignition)
                            {
                                this.car.Ignition = false;
                            }
                            if (!this.car.Ignition)
                            {
                                this.car.Ignition = true;
                            }
                            // AI cars are topped up at race start. PitWork(false) restores fluids
                            // and tires but skips the component repairs done on each new lap.
                            if (!this.driver.isPlayer)
                            {
                                this.PitWork(false);
                            }
                            this.SetActiveWaypoint();
                            // The tire list is rebuilt so that Ai averages stiffness over the
                            // current tires.
                            this.GetTires();
                            break;
                        // Stop holds the car in place: first gear, handbrake and brake lock on,
                        // engine off, shifting disallowed. Ai keeps reapplying the handbrake while
                        // in this mode.
                        case AIMode.Stop:
                            this.opponentToOvertake = null;
                            this.closestOpponent = null;
                            this.closestSideOpponent = null;
                            this.overtakeInProgress = false;
                            this.car.Gear = 1;
                            this.car.clutch = 0f;
                            this.car.RemoveForces();
                            this.car.handbrake = 1f;
                            this.car.brake = 0f;
                            this.car.brakeLock = true;
                            this.car.acceleration = 0f;
                            this.car.ShiftAllowed = false;
                            this.car.Ignition = false;
                            this.car.SteerAngle = 0f;
                            break;
                        // Finish keeps the engine running and clears all braking, so the car
                        // continues at the reduced finish speed from CalculateDesiredSpeed.
                        // Overtaking state is not cleared here.
                        case AIMode.Finish:
                            this.car.acceleration = 0f;
                            this.car.handbrake = 0f;
                            this.car.brakeLock = false;
                            this.car.brake = 0f;
                            this.car.clutch = 0f;
                            this.car.ShiftAllowed = true;
                            this.GetTires();
                            break;
                        case AIMode.Reset:
                            this.opponentToOvertake = null;
                            this.closestOpponent = null;
                            this.closestSideOpponent = null;
                            this.overtakeInProgress = false;
                            // During a race a player reset can be refused. The early return leaves
                            // the mode unchanged and skips the AiModeChanged event.
                            if (RaceManager.Instance.IsRacing && this.driver == GM.Instance.Player)
                            {
                                this.race = RaceManager.Instance.Race;
                                if (!this.race.playerResetAllowed)
                                {
                                    return;
                                }
                            }
                            // Only a real change into Reset records the mode to return to. A
                            // repeated Reset request therefore cannot make ResetCar restore Reset
                            // itself.
                            if (this.mode != AIMode.Reset)
                            {
                                this.oldmode = this.mode;
                            }
                            break;
                        // Parking and TowWait both stop the car with handbrake, first gear,
                        // ignition and lights off. Parking also locks the brakes, while TowWait
                        // leaves them unlocked. FixedUpdate never runs Ai for a CarLogic whose
                        // AiMode is Parking.
                        case AIMode.Parking:
                            this.car.SteerAngle = 0f;
                            this.car.handbrake = 1f;
                            this.car.brakeLock = true;
                            this.car.brake = 0f;
                            this.car.acceleration = 0f;
                            this.car.Gear = 1;
                            this.car.Ignition = false;
                            this.car.lightSwitch = false;
                            break;
                        case AIMode.TowWait:
                            this.car.RemoveForces();
                            this.car.SteerAngle = 0f;
                            this.car.brakeLock = false;
                            this.car.handbrake = 1f;
                            this.car.brake = 0f;
                            this.car.acceleration = 0f;
                            this.car.Gear = 1;
                            this.car.Ignition = false;
                            this.car.lightSwitch = false;
                            break;
                        // Towed releases every brake and the clutch with the engine off, so the
                        // car is free to roll.
                        case AIMode.Towed:
                            this.car.RemoveForces();
                            this.car.Ignition = false;
                            this.car.lightSwitch = false;
                            this.car.handbrake = 0f;
                            this.car.brakeLock = false;
                            this.car.clutch = 0f;
                            this.car.Gear = 1;
                            this.car.acceleration = 0f;
                            this.car.SteerAngle = 0f;
                            break;
                        case AIMode.TowPullIn:
                            // Without a towed car attached by a hook joint, the request becomes
                            // Player mode through a recursive assignment, and the tow is marked
                            // EMPTY. The return skips the final assignment, so Player remains the
                            // stored mode.
                            if (this.car.tow == null || this.car.tow.othercar == null || this.car.tow.othercar.hookJoint == null)
                            {
                                this.Mode = AIMode.Player;
                                if (this.car.tow != null)
                                {
                                    this.car.tow.CurrentState = Tow.State.EMPTY;
                                }
                                return;
                            }
                            this.car.brake = 0f;
                            this.car.brakeLock = false;
                            this.car.handbrake = 1f;
                            this.car.Gear = 1;
                            // With a valid hook the tow state machine starts. Ai calls tow.Animate
                            // each step and switches back to Player once the state reaches TOWING
                            // or EMPTY.
                            this.car.tow.CurrentState = Tow.State.PULL_IN;
                            break;
                        case AIMode.TowRelease:
                            if (this.car.tow == null || this.car.tow.othercar == null || this.car.tow.othercar.hookJoint == null)
                            {
                                this.Mode = AIMode.Player;
                                if (this.car.tow != null)
                                {
                                    this.car.tow.CurrentState = Tow.State.EMPTY;
                                }
                                return;
                            }
                            this.car.handbrake = 1f;
                            this.car.Gear = 1;
                            // Release follows the same pattern as pull-in, but of the brakes it
                            // touches only the handbrake.
                            this.car.tow.CurrentState = Tow.State.RELEASE;
                            break;
                    }
                    this.mode = value;
                    // The mode is stored first, then announced to the car's components as an
                    // AiModeChanged internal command carrying the mode's integer value.
                    this.car.Event(UpdateCommand.InternalCommand, (float)InternalCommandType.AiModeChanged, (int)this.mode, VComponent.All, SubSystem.None);
                }
            }
        }

        /// <summary>
        /// Sets the mode to Parking directly, bypassing the setter, so no car controls are touched
        /// before setup. The race may still be null here, and it is looked up again later.
        /// </summary>
        public void Awake()
        {
            this.waypointList = new List<AIWaypoint>();
            this.targetPointList = new List<Vector3>();
            this.car = base.gameObject.GetComponent<CarLogic>();
            this.race = RaceManager.Instance.Race;
            this.carPosition = new CarAI.CarPosition();
            this.mode = AIMode.Parking;
        }

        /// <summary>
        /// Subscribes to game and race events and holds the brake. The Steering and GearBox lookups
        /// matter, because FixedUpdate does nothing while steering is null. desiredSpeed starts at
        /// the 600 ceiling used throughout the speed code.
        /// </summary>
        public void OnEnable()
        {
            GM.OnGameEvent += new GM.GameEvent(this.ProcessGameEvent);
            GM.OnRaceEvent += new GM.GameEvent(this.ProcessRaceEvent);
            if (this.car != null)
            {
                this.car.brake = 1f;
                this.steering = (Steering)this.car.Get("Steering", "Root");
                this.gBox = (GearBox)this.car.Get("GearBox", "Root");
                this.isFrontWheelDrive = this.car.IsFrontWheelDrive;
                this.desiredSpeed = 600f;
            }
        }

        /// <summary>
        /// Removing a freshly created delegate works because C# delegate equality compares target
        /// and method.
        /// </summary>
        public void OnDisable()
        {
            GM.OnRaceEvent -= new GM.GameEvent(this.ProcessRaceEvent);
            GM.OnGameEvent -= new GM.GameEvent(this.ProcessGameEvent);
        }

        /// <summary>
        /// Collects up to four tires from fixed suspension mounts. Mounts without a tire are
        /// skipped, so the list can be shorter, and it is empty when no car is present. Ai divides
        /// the summed stiffness by this count.
        /// </summary>
        private void GetTires()
        {
            string[] mountNames = new string[]
            {
                "SuspensionMountFL",
                "SuspensionMountFR",
                "SuspensionMountRL",
                "SuspensionMountRR"
            };
            this.tires = new List<Tire>();
            foreach (string res in mountNames)
            {
                if (this.car == null)
                {
                    break;
                }
                Tire tire = (Tire)this.car.Get("Tire", res);
                if (tire != null)
                {
                    this.tires.Add(tire);
                }
            }
        }
        private void LogWaypoints()
        {
            if (this.waypointList != null && this.waypointList.Count > 0)
            {
                foreach (AIWaypoint w in this.waypointList)
                {
                }
            }
        }

        /// <summary>
        /// Rebuilds the waypoint list from the direct children of wpList in hierarchy order. Each
        /// waypoint gets its list index, track position and midline offset, then the brakepoints
        /// are linked and the target points derived. Nothing happens when no race can be found.
        /// With a null wpList the list is emptied, and SetTargetpoints then clears the target
        /// points too.
        /// </summary>
        public void SetWaypoints(GameObject wpList)
        {
            if (this.race == null)
            {
                this.race = RaceManager.Instance.Race;
            }
            bool stillNoRace = this.race == null;
            if (!stillNoRace)
            {
                this.waypointList.Clear();
                if (wpList != null)
                {
                    foreach (object obj in wpList.transform)
                    {
                        AIWaypoint component = ((Transform)obj).gameObject.GetComponent<AIWaypoint>();
                        if (component != null && this.waypointList != null)
                        {
                            component.index = this.waypointList.Count;
                            this.waypointList.Add(component);
                        }
                    }
                    for (int i = 0; i < this.waypointList.Count; i++)
                    {
                        AIWaypoint waypoint = this.waypointList[i];
                        // On loop tracks the brakepoint search may wrap around the whole list. On
                        // other tracks it stops at the list end, so the last waypoints may get no
                        // new link.
                        int searchCount = (this.race.trackType == TrackType.LOOP) ? this.waypointList.Count : (this.waypointList.Count - i);
                        float distanceFromMidline = 0f;
                        // Needs the driver's midline. Without one, GetPositionOnTrack returns 0
                        // and leaves the offset at 0.
                        waypoint.positionOnTrack = this.GetPositionOnTrack(waypoint.transform.position, ref distanceFromMidline);
                        waypoint.distanceFromMidline = distanceFromMidline;
                        // The search starts at the waypoint itself (j = 0), which the candidate !=
                        // waypoint test skips. The link is therefore the first later waypoint with
                        // a speed above -1. Example: speeds [-1, 80, -1, 60] link waypoint 2 to
                        // waypoint 3, and on a loop they link waypoint 3 to waypoint 1.
                        for (int j = 0; j < searchCount; j++)
                        {
                            AIWaypoint candidate = this.waypointList[(j + i) % this.waypointList.Count];
                            if (candidate != null && candidate.speed > -1f && candidate != waypoint)
                            {
                                waypoint.nextBrakepoint = candidate;
                                break;
                            }
                        }
                    }
                }
                this.SetTargetpoints();
            }
        }

        /// <summary>
        /// Measures how far along the midline a position lies and how far it is from the midline
        /// sideways, with a sign. The nearest segment is found by squared 2D distance in the XZ
        /// plane; on a loop track the closing segment from the last point back to the first is also
        /// tested. The position is then projected onto that segment. Returns 0 and leaves the
        /// offset untouched when the car's driver has no midline.
        /// </summary>
        public float GetPositionOnTrack(Vector3 position, ref float distanceFromMidline)
        {
            bool hasMidline = this.car != null && this.car.Driver.Midline != null && this.car.Driver.Midline.Length != 0;
            float result;
            if (hasMidline)
            {
                Midpoint[] midline = this.car.Driver.Midline;
                float nearestSqrDistance = float.MaxValue;
                int nearestIndex = -1;
                int pointCount = midline.Length;
                Vector3 segmentStart = midline[0].position;
                for (int i = 0; i < pointCount - 1; i++)
                {
                    Vector3 segmentEnd = midline[i + 1].position;
                    float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, position.x, position.z);
                    if (sqrDistance < nearestSqrDistance)
                    {
                        nearestSqrDistance = sqrDistance;
                        nearestIndex = i;
                    }
                    segmentStart = segmentEnd;
                }
                if (this.driver.trackType == TrackType.LOOP)
                {
                    segmentStart = midline[pointCount - 1].position;
                    Vector3 segmentEnd = midline[0].position;
                    float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, position.x, position.z);
                    if (sqrDistance < nearestSqrDistance)
                    {
                        nearestSqrDistance = sqrDistance;
                        nearestIndex = pointCount - 1;
                    }
                }
                Vector3 midlinePos = Vector3.zero;
                Vector3 nearestStart = midline[nearestIndex].position;
                // The segment end wraps to point 0 when the closing segment of a loop was nearest.
                int index = (nearestIndex == pointCount - 1) ? 0 : (nearestIndex + 1);
                Vector3 nearestEnd = midline[index].position;
                // Heights are flattened so that the projection and both distances are purely
                // horizontal.
                nearestStart.y = 0f;
                nearestEnd.y = 0f;
                position.y = 0f;
                CarLogic.getMidlinePosition(nearestStart, nearestEnd, position, ref midlinePos);
                // The sign comes from the 2D cross product of the segment direction and the vector
                // to the position. Seen from above with Unity's x right and z forward, a point
                // left of the travel direction is positive. Example: a segment along +z and a
                // point 2 m toward +x give -2.
                distanceFromMidline = Vector2.Distance(new Vector2(midlinePos.x, midlinePos.z), new Vector2(position.x, position.z)) * Mathf.Sign((nearestEnd.x - nearestStart.x) * (position.z - nearestStart.z) - (nearestEnd.z - nearestStart.z) * (position.x - nearestStart.x));
                // Track position is the cumulative distance stored at the segment start plus the
                // projection's distance from that start. A start at 120 m and a projection 3.5 m
                // in give 123.5.
                result = midline[nearestIndex].distance + Vector3.Distance(nearestStart, midlinePos);
            }
            else
            {
                result = 0f;
            }
            return result;
        }

        /// <summary>
        /// Target point i is waypoint i snapped to the ground, which keeps both lists index-aligned
        /// for SetMovingWaypoint and FindCarPositionOnTargetLine. With waypoints present,
        /// activeWaypoint restarts at waypoint 0. With none, the old activeWaypoint remains.
        /// </summary>
        public void SetTargetpoints()
        {
            this.targetPointList.Clear();
            if (this.targetPointList != null && this.waypointList.Count > 0)
            {
                for (int i = 0; i < this.waypointList.Count; i++)
                {
                    AIWaypoint waypoint = this.waypointList[i];
                    this.targetPointList.Add(TerrainTools.GetGroundPosition(waypoint.transform.position));
                }
                this.activeWaypoint = ((this.waypointList != null && this.waypointList.Count > 0) ? this.waypointList[0] : null);
            }
        }

        /// <summary>
        /// Runs the AI once per physics step. Until CarLogic reports itself initialised, and
        /// whenever its AiMode is Parking, the car is held with locked brakes, no throttle and the
        /// engine off, and speed reads 0. Otherwise speed is clamped at 0 so reversing never gives
        /// a negative value, prevSpeed is set to match, and Ai runs.
        /// </summary>
        private void FixedUpdate()
        {
            bool notReady = this.car == null || this.steering == null;
            if (!notReady)
            {
                if (!this.car.Inited || this.car.AiMode == AIMode.Parking)
                {
                    this.car.brakeLock = true;
                    this.car.acceleration = 0f;
                    if (this.car.Ignition)
                    {
                        this.car.Ignition = false;
                    }
                    this.speed = 0f;
                }
                else
                {
                    this.speed = Mathf.Max(0f, this.car.speed);
                    this.prevSpeed = this.speed;
                    this.Ai();
                }
            }
        }

        /// <summary>
        /// One control step. Player, TowWait, Towed and None are skipped entirely, as is a car
        /// without a driver. Ready, Stop, Reset and the two tow modes do their own work and return.
        /// Race, Finish and any other mode continue through the target, opponent, overtaking,
        /// steering and speed stages, each of which reads fields written by the stage before.
        /// </summary>
        private void Ai()
        {
            bool notDriving = this.driver == null || this.Mode == AIMode.None || this.Mode == AIMode.Player || this.Mode == AIMode.TowWait || this.Mode == AIMode.Towed;
            if (!notDriving)
            {
                this.SetActiveWaypoint();
                if (this.activeWaypoint != null)
                {
                    // On a left curve freeLaneWidth grows with distanceFromMidline and on a right
                    // curve it shrinks. On straights, the side of the midline the car is on
                    // decides. Example: laneWidth 4.5 and distanceFromMidline -1 on a straight
                    // give 3.5.
                    if (this.activeWaypoint.leftCurve)
                    {
                        this.freeLaneWidth = this.laneWidth + this.driver.distanceFromMidline;
                    }
                    else
                    {
                        if (this.activeWaypoint.rightCurve)
                        {
                            this.freeLaneWidth = this.laneWidth - this.driver.distanceFromMidline;
                        }
                        else
                        {
                            if (this.driver.distanceFromMidline < 0f)
                            {
                                this.freeLaneWidth = this.laneWidth + this.driver.distanceFromMidline;
                            }
                            else
                            {
                                this.freeLaneWidth = this.laneWidth - this.driver.distanceFromMidline;
                            }
                        }
                    }
                }
                // The blocked flags, emergency and steer start each step reset. CheckOpponents,
                // MatchingSpeed and later stages set them again if they still apply.
                this.driver.blockedLeft = false;
                this.driver.blockedRight = false;
                this.emergency = false;
                this.steer = true;
                switch (this.mode)
                {
                    // On the grid the clutch and brake stay fully applied. A car whose engine is
                    // off or stalled is put in first gear and restarted after 0.3; otherwise
                    // Revving holds engine speed.
                    case AIMode.Ready:
                        this.car.clutch = 1f;
                        this.car.brake = 1f;
                        if (!this.car.Ignition || !this.car.IsMotorRunning)
                        {
                            this.brake = 1f;
                            this.car.Gear = 1;
                            this.car.DelayedIgnition(0.3f);
                            return;
                        }
                        this.Revving();
                        return;
                    case AIMode.Race:
                        // A stalled racing car is restarted from first gear only when shifting is
                        // automatic; a manual-shifting player must handle it. The step then
                        // carries on into the driving stages.
                        if (!this.car.Ignition || !this.car.IsMotorRunning)
                        {
                            if (VFactory.useAutoClutch || this.car.AiMode != AIMode.Player || (this.car.AiMode == AIMode.Player && this.car.Driver.AutoShifter))
                            {
                                this.car.Gear = 1;
                                this.brake = 1f;
                                this.car.DelayedIgnition(0.3f);
                            }
                        }
                        break;
                    case AIMode.Finish:
                        if (!this.car.Ignition)
                        {
                            this.car.DelayedIgnition(0.3f);
                        }
                        break;
                    case AIMode.Stop:
                        this.car.handbrake = 1f;
                        return;
                    case AIMode.Reset:
                        this.ResetCar();
                        return;
                    case AIMode.TowPullIn:
                    case AIMode.TowRelease:
                        // Tow modes only animate the tow. As soon as the tow reports TOWING or
                        // EMPTY, or no tow exists, the car returns to Player mode.
                        if (this.car.tow == null)
                        {
                            this.Mode = AIMode.Player;
                        }
                        else
                        {
                            this.car.tow.Animate();
                            if (this.car.tow.CurrentState == Tow.State.TOWING)
                            {
                                this.Mode = AIMode.Player;
                            }
                            else
                            {
                                if (this.car.tow.CurrentState == Tow.State.EMPTY)
                                {
                                    this.Mode = AIMode.Player;
                                }
                            }
                        }
                        return;
                }
                if (this.tires != null)
                {
                    this.actualTireStiffness = 0f;
                    using (List<Tire>.Enumerator enumerator = this.tires.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            Tire tire = enumerator.Current;
                            this.actualTireStiffness += tire.WheelC.sidewaysFriction.stiffness;
                        }
                    }
                    this.actualTireStiffness /= this.tires.Count;
                }
                // SetMovingWaypoint recomputes lookForwardDistance. CheckOpponents reads that
                // range and can extend it before filling closestOpponent and the distance fields
                // used by OvertakeDecision.
                this.SetMovingWaypoint();
                this.CheckOpponents();
                if (this.activeWaypoint != null)
                {
                    this.driver.leftCurve = this.activeWaypoint.leftCurve;
                    this.driver.rightCurve = this.activeWaypoint.rightCurve;
                    this.driver.noOvertake = this.activeWaypoint.noOvertake;
                    this.activeWPPos = this.activeWaypoint.transform.position;
                    // The predecessor of the active waypoint, floored at 0. For waypoint 0 it is
                    // waypoint 0 itself, so both line ends coincide. getTargetLinePosition then
                    // returns false, and SteerCar applies no waypoint-line correction that step.
                    int prevIndex = (this.activeWaypoint.index >= this.waypointList.Count) ? 0 : (this.activeWaypoint.index - 1);
                    prevIndex = ((prevIndex < 0) ? 0 : prevIndex);
                    this.prevWPPos = this.waypointList[prevIndex].transform.position;
                }
                // The overtake flags are cleared here, after SetMovingWaypoint has already read
                // the previous step's values. OvertakeDecision sets them anew.
                this.driver.overtakeLeft = false;
                this.driver.overtakeRight = false;
                this.driver.canOvertakeLeft = false;
                this.driver.canOvertakeRight = false;
                this.overtakeWait = false;
                this.OvertakeDecision();
                // While passing, Overtaking may replace the target with a point beside the
                // opponent. Forcing a recalculation makes the next SetMovingWaypoint search for a
                // new point instead of keeping the passing target.
                if (this.overtakeInProgress)
                {
                    this.Overtaking();
                    this.forceCalcMovingWP = true;
                }
                if (this.steer)
                {
                    this.SteerCar();
                }
                this.CalculateDesiredSpeed();
                // Throttle is cut while the gearbox is shifting or while the previous step's brake
                // is above half. Otherwise the clutch is released, unless launch control is
                // active. SetSpeed may overwrite the throttle right after.
                if ((this.gBox && this.gBox.Shifting) || this.brake > 0.5)
                {
                    this.car.acceleration = 0f;
                }
                else
                {
                    if (!this.car.isLaunchControl)
                    {
                        this.car.clutch = 0f;
                    }
                }
                this.SetSpeed();
                // Stuck means being slow while pushing the throttle, upside down, or airborne and
                // slow. Reset triggers once the count passes 300. The counter goes back to 0 when
                // a reset triggers or the car is no longer stuck.
                if (this.speed < 5.0 && this.car.acceleration > 0.0 || (this.car.IsUpside || (!this.car.IsGrounded && this.speed < 5.0)))
                {
                    // Of the excluded modes only Finish gets this far, since Stop and Reset return
                    // earlier; in Finish the counter neither grows nor resets. The test compares
                    // the old value, so the reset fires on the 302nd consecutive stuck step.
                    if (this.Mode != AIMode.Stop && this.Mode != AIMode.Reset && this.Mode != AIMode.Finish)
                    {
                        int prevStuckCount = this.stuckCount;
                        this.stuckCount = prevStuckCount + 1;
                        if (prevStuckCount > this.resetStuckCount)
                        {
                            this.stuckCount = 0;
                            this.Mode = AIMode.Reset;
                        }
                    }
                }
                else
                {
                    this.stuckCount = 0;
                }
            }
        }

        /// <summary>
        /// Forward distance along the track from this driver to a track position, wrapped by one
        /// track length when the object appears more than a car length behind. Example: track
        /// length 2000, driver at 1990, object at 10 gives -1980, which wraps to 20. An object at
        /// 1985 gives -5 and stays slightly behind. The wrap is applied on every track type.
        /// </summary>
        public float GetMidDistanceFrom(float objectPositionOnTrack)
        {
            float distance = objectPositionOnTrack - this.driver.positionOnTrack;
            if (distance < -this.carLength)
            {
                distance = this.maxPositionOnTrack + distance;
            }
            return distance;
        }

        /// <summary>
        /// Puts a stuck car back on the track, releasing any towed car first. With a midline, the
        /// car is placed beside the midline at the driver's position, but only when no other car is
        /// closing in from behind. Without a midline it is only set upright where it stands.
        /// Repairs follow, and the mode held before Reset is restored.
        /// </summary>
        private void ResetCar()
        {
            if (this.race == null)
            {
                this.race = RaceManager.Instance.Race;
            }
            if (this.car.tow != null && this.car.towing)
            {
                this.car.tow.ReleaseCar();
            }
            if (this.race != null && this.driver != null && this.driver.Midline != null && this.driver.Midline.Length != 0)
            {
                bool clearBehind = true;
                float closestBehind = float.MaxValue;
                for (int i = 0; i < this.race.drivers.Count; i++)
                {
                    Driver other = this.race.drivers[i];
                    if (other != null && other.car != null && other != this.driver)
                    {
                        // distanceBehind is positive for cars behind. A car counts as approaching
                        // when it is no more than a car length ahead, within the watch range
                        // behind, and faster than 20.
                        float distanceBehind = -this.GetMidDistanceFrom(other.positionOnTrack);
                        // The watch range is 250 behind a player car and 150 behind an AI car,
                        // scaled by resetDistanceFactor and cut to 30% when this is the player's
                        // car. Example with a factor of 1: for the player's own reset, an AI car
                        // 40 back blocks it but one 50 back does not (limit 45).
                        float watchRange = (other.car.Driver.isPlayer ? 250f : 150f) * CarAI.resetDistanceFactor;
                        watchRange *= (this.driver.isPlayer ? 0.3f : 1f);
                        if (distanceBehind > -this.carLength && distanceBehind < watchRange && other.car.speed > 20f)
                        {
                            closestBehind = ((distanceBehind < closestBehind) ? distanceBehind : closestBehind);
                            clearBehind = false;
                        }
                    }


                }
                // When a car is approaching, an AI car returns to its old mode and waits for the
                // stuck counter to trigger again. A player car stays in Reset, so Ai retries every
                // step.
                if (!clearBehind)
                {
                    if (!this.driver.isPlayer)
                    {
                        this.Mode = this.oldmode;
                    }
                    return;
                }
                else
                {
                    // The car goes to the driver's midline position, shifted along overtakeNormal
                    // by laneWidth minus the padded car width. Example: laneWidth 4.5 and carWidth
                    // 2.3 shift it 2.2 m.
                    Vector3 sideOffset = this.driver.overtakeNormal * (this.laneWidth - this.carWidth * 1f);

                    Vector3 resetPos = this.driver.positionOnMidline + sideOffset;
                    Vector3 nextPos = this.driver.nextMidPoint + sideOffset;
                    bool placeFree = false;
                    // backStep is one car length along the direction to the next midline point.
                    // The spot starts half a step back, then moves a full step back each time
                    // another car lies within 1.5 padded car lengths, until a free spot is found.
                    Vector3 backStep = (nextPos - resetPos).normalized * this.car.length;
                    resetPos -= backStep / 2f;
                    while (!placeFree)
                    {
                        placeFree = true;
                        foreach (Driver other in this.race.drivers)
                        {
                            if (other != this.driver)
                            {
                                if ((other.car.transform.position - resetPos).magnitude < this.carLength * 1.5f)
                                {
                                    resetPos -= backStep;
                                    placeFree = false;
                                    break;
                                }
                            }
                        }
                    }
                    // The heading is overtakeNormal turned 90 degrees about the vertical, (n.z, 0,
                    // -n.x). A normal along -x gives a heading along +z.
                    Quaternion heading = Quaternion.LookRotation(new Vector3(this.driver.overtakeNormal.z, 0f, -this.driver.overtakeNormal.x));
                    this.car.SetPosition(resetPos, heading, 0f);
                }
            }
            else
            {
                // Without midline data the car keeps its position and yaw, with pitch and roll
                // zeroed.
                this.car.SetPosition(base.transform.position, Quaternion.Euler(0f, base.transform.rotation.eulerAngles.y, 0f), 0f);
            }
            // FixCar zeroes controls and forces. The old mode is then reapplied through the
            // setter, which reconfigures the car for that mode.
            this.FixCar();
            this.Mode = this.oldmode;
        }

        /// <summary>
        /// For AI cars only: clutch in, second gear, and full throttle whenever RPM is below
        /// BestRPM, none above it, so engine speed hovers around BestRPM. Without a motor the
        /// throttle stays at 0.
        /// </summary>
        private void Revving()
        {
            if (!this.driver.isPlayer)
            {
                this.car.clutch = 1f;
                if (this.car.Gear != 2)
                {
                    this.car.Gear = 2;
                }
                this.car.acceleration = ((this.car.motor != null && this.car.motor.RPM < this.car.motor.BestRPM) ? 1 : 0);
            }
        }

        /// <summary>
        /// Locates the car's front on the target line and takes the neighbours of the nearest
        /// segment index, with wrap-around: the previous waypoint is index minus one and the active
        /// one is index plus one. Example: with 10 waypoints and segment 9 nearest, the active
        /// waypoint is 0 and the previous one is 8. Nothing changes when the target list is empty
        /// or the car, driver or position holder is missing.
        /// </summary>
        private void SetActiveWaypoint()
        {
            if (this.carPosition != null && this.driver != null && this.car != null && this.targetPointList != null && this.targetPointList.Count != 0)
            {
                this.FindCarPositionOnTargetLine(this.car.front.position, ref this.carPosition);
                int index = this.carPosition.nearestTargetLineIndex;
                this.previousActiveWaypoint = ((index == 0) ? this.waypointList[this.waypointList.Count - 1] : this.waypointList[index - 1]);
                this.activeWaypoint = ((index == this.waypointList.Count - 1) ? this.waypointList[0] : this.waypointList[index + 1]);
                // The brakepoint is first chosen as the active waypoint if it brakes, or else as
                // that waypoint's linked nextBrakepoint. Afterwards it advances one link per call
                // once the car is past it, that is, once its forward track distance turns
                // negative.
                if (this.nextBrakepoint == null && this.activeWaypoint != null)
                {
                    this.nextBrakepoint = ((this.activeWaypoint.brake > 0f) ? this.activeWaypoint : this.activeWaypoint.nextBrakepoint);
                }
                else
                {
                    if (this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack) < 0f)
                    {
                        this.nextBrakepoint = this.nextBrakepoint.nextBrakepoint;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the look-ahead point the car steers at. The distance comes from the active
        /// waypoint's lookAhead, at least 5. When lookAhead is -1 it comes from speed: 10 to 25
        /// near curves and 30 to 80 on straights, by speed/200 clamped at 1. A new point is
        /// searched only when forced, or when the car has come nearer to the previous point than
        /// that distance; otherwise the target stays put.
        /// </summary>
        private void SetMovingWaypoint()
        {
            if (this.carPosition != null && this.driver != null && this.activeWaypoint != null)
            {
                int index = this.activeWaypoint.index;
                Vector3 pos = this.carPosition.pos;
                this.targetWPPos = this.targetPointPos;
                if (this.emergency)
                {
                    this.targetWPPos = new Vector3(pos.x + 4f, pos.y, pos.z + 5f);
                }
                this.driver.leftCurve = this.activeWaypoint.leftCurve;
                this.driver.rightCurve = this.activeWaypoint.rightCurve;
                this.driver.noOvertake = this.activeWaypoint.noOvertake;
                // After a mode change the index starts at the active waypoint. Later it holds the
                // waypoint whose target point was last used, so a curve there also shortens the
                // look-ahead.
                if (this.lastTargetIndex < 0)
                {
                    this.lastTargetIndex = index;
                }
                AIWaypoint lastTargetWaypoint = this.waypointList[this.lastTargetIndex];
                if (this.activeWaypoint.lookAhead != -1f)
                {
                    this.distanceToMovingWP = Mathf.Max(this.activeWaypoint.lookAhead, 5f);
                }
                else
                {
                    if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || lastTargetWaypoint.leftCurve || lastTargetWaypoint.rightCurve)
                    {
                        // Example: at speed 100 a curve gives Lerp(10, 25, 0.5) = 17.5, and a
                        // straight gives 55.
                        this.distanceToMovingWP = Mathf.Lerp(10f, 25f, this.speed / 200f);
                    }
                    else
                    {
                        this.distanceToMovingWP = Mathf.Lerp(30f, 80f, this.speed / 200f);
                    }
                }

                // The opponent scan range is three times the look-ahead, capped at 50. That is 30
                // at a 10 m look-ahead and 50 from about 16.7 upward.
                this.lookForwardDistance = Mathf.Min(distanceToMovingWP * 3, 50f);

                // During a pass in a curve (not on STAGE tracks), freeLaneWidth is the full lane
                // when passing on the side the curve turns toward, and 55% of it otherwise. The
                // overtake flags read here still hold the previous step's values.
                if (this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
                {
                    if (this.driver.leftCurve || this.driver.rightCurve)
                    {
                        this.freeLaneWidth = ((this.driver.rightCurve && this.driver.overtakeRight) || (this.driver.leftCurve && this.driver.overtakeLeft)) ? this.laneWidth : (this.laneWidth * 0.55f);
                    }
                }
                float prevTargetDistance = Vector2.Distance(new Vector2(this.prevTargetPoint.x, this.prevTargetPoint.z),                new Vector2(pos.x, pos.z));
                if (forceCalcMovingWP || this.distanceToMovingWP > prevTargetDistance)
                {
                    // Walks forward from the active waypoint, wrapping at the end, to the first
                    // target point at least the look-ahead distance away in the XZ plane. The
                    // target is then placed on the line toward that point at exactly the
                    // look-ahead distance, eased in with factor 5, and its index is remembered.
                    while (true)
                    {
                        this.targetWPPos = this.targetPointList[index];
                        if (Vector2.Distance(new Vector2(this.targetWPPos.x, this.targetWPPos.z), new Vector2(pos.x, pos.z)) >= this.distanceToMovingWP)
                        {
                            this.lastTargetIndex = index;
                            forceCalcMovingWP = false;
                            Vector3 toTarget = this.targetWPPos - pos;
                            toTarget.y = 0f;
                            this.targetWPPos = pos + toTarget.normalized * this.distanceToMovingWP;
                            this.SetTargetPos(this.targetWPPos, 5f);
                            return;
                        }
                        index++;
                        if (index == this.targetPointList.Count)
                        {
                            index = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every other driver that has a car and fills this step's opponent state. This
        /// covers the nearest car roughly in the path, the nearest car alongside, their gap and
        /// side offsets, the too-close flags, the blocked sides, and emergency for a slow car
        /// ahead. With no race or fewer than two drivers nothing is reset, so the previous step's
        /// values remain.
        /// </summary>
        private void CheckOpponents()
        {
            bool noDriver = this.driver == null;
            if (!noDriver)
            {
                if (this.race == null)
                {
                    this.race = RaceManager.Instance.Race;
                }
                bool cannotCheck = this.race == null || this.race.drivers == null || this.race.drivers.Count < 2 || this.car == null;
                if (!cannotCheck)
                {
                    this.opponentTooClose = false;
                    this.opponentTooCloseOnSide = false;
                    this.closestDist = float.MaxValue;
                    this.closestSideDist = float.MaxValue;
                    this.closestOpponent = null;
                    this.closestSideOpponent = null;
                    this.opponentFrontDist = 0f;
                    this.opponentSideDist = 0f;
                    this.opponentSideDistSign = 0f;
                    for (int i = 0; i < this.race.drivers.Count; i++)
                    {
                        if (this.race.drivers[i] != this.driver && this.race.drivers[i] != null)
                        {
                            Driver opp = this.race.drivers[i];
                            bool noOpponentCar = opp.car == null || opp == this.driver;
                            if (!noOpponentCar)
                            {
                                CarLogic oppCar = opp.car;
                                // Half the sum of both cars' sizes is the centre distance at which
                                // the bodies touch. The gap is the track distance minus
                                // halfLengths. Example: 4.7 m and 4.2 m cars 20 m apart give a gap
                                // of 15.55 and a too-close threshold of 5.45.
                                float halfLengths = (this.carLength + oppCar.length) / 2f;
                                float halfWidths = (this.carWidth + oppCar.width) / 2f;
                                // The opponent's lateral offset in this car's frame, negative to
                                // the left.
                                float sideDistance = this.GetSideDistance(oppCar, driver.car, false);
                                float distanceAhead = this.GetMidDistanceFrom(opp.positionOnTrack);
                                distanceAhead -= halfLengths;
                                float absSideDistance = Mathf.Abs(sideDistance);
                                float length = oppCar.length;
                                float sideScanWidth = this.carWidth * 1.5f;
                                float tooCloseDistance = halfLengths + 1f;
                                float pathWidth = halfWidths + 0.5f;
                                // A much slower car (below minRequiredSpeed and more than 25
                                // slower) up to 100 ahead stretches the scan range to 10 beyond
                                // it. The car then reacts to it before it would enter the normal
                                // range.
                                if (distanceAhead < 100f && this.lookForwardDistance < distanceAhead && oppCar.speed < this.minRequiredSpeed && oppCar.speed < this.speed - 25f)
                                {
                                    this.lookForwardDistance = distanceAhead + 10f;
                                }
                                if (distanceAhead + this.carLength > 0f && distanceAhead < this.lookForwardDistance && absSideDistance >= 0f)
                                {
                                    // Sideways, cars within 1.5 car widths count, and the current
                                    // pass target counts at any side distance so it is not lost
                                    // while passing. Example: carWidth 2.3 and a 1.8 m opponent
                                    // put offsets below 2.55 in the path and those below 3.45
                                    // alongside; wider offsets are ignored.
                                    if (absSideDistance < sideScanWidth || opp == this.opponentToOvertake)
                                    {
                                        if (absSideDistance < pathWidth)
                                        {
                                            if (distanceAhead > -this.carLength && distanceAhead < this.closestDist)
                                            {
                                                this.closestOpponent = opp;
                                                this.closestDist = distanceAhead;
                                                this.opponentFrontDist = distanceAhead;
                                                this.opponentSideDist = absSideDistance;
                                                this.opponentSideDistSign = sideDistance;
                                                if (oppCar.speed < this.minRequiredSpeed && oppCar.speed < this.speed - 25f && this.speed > this.minRequiredSpeed)
                                                {
                                                    this.emergency = true;
                                                }
                                                if (distanceAhead < tooCloseDistance && absSideDistance < pathWidth)
                                                {
                                                    this.opponentTooClose = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Only the nearest side car by gap sets the blocked
                                            // flags, so a later, nearer side car overwrites the
                                            // sides set by an earlier one. A side car also stands
                                            // in as closestOpponent until an in-path car turns up.
                                            // Because closestDist stays at its maximum, any
                                            // in-path car found later replaces it.
                                            if (distanceAhead < this.closestSideDist)
                                            {
                                                bool isOnLeft = sideDistance < 0f;
                                                this.driver.blockedLeft = isOnLeft;
                                                this.driver.blockedRight = !isOnLeft;
                                                this.closestSideOpponent = opp;
                                                this.closestSideDist = distanceAhead;
                                                if (distanceAhead < tooCloseDistance)
                                                {
                                                    this.opponentTooCloseOnSide = true;
                                                }
                                                if (this.closestOpponent == null)
                                                {
                                                    this.closestOpponent = this.closestSideOpponent;
                                                    this.opponentFrontDist = distanceAhead;
                                                    this.opponentSideDist = absSideDistance;
                                                    this.opponentSideDistSign = sideDistance;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lateral offset of the front car in the rear car's local space. cos(atan2(z, x)) times
        /// the full 3D length equals local x scaled by full over horizontal length, so it is
        /// exactly local x when both cars sit at the same height. Example: local (3, 0, 4) gives
        /// 0.6 × 5 = 3. Local x points right, so left is negative.
        /// </summary>
        private float GetSideDistance(CarLogic front, CarLogic rear, bool useAbs = true)
        {
            Vector3 frontPos = rear.transform.InverseTransformPoint(front.transform.position);
            float sideOffset = Mathf.Cos(Mathf.Atan2(frontPos.z, frontPos.x)) * frontPos.magnitude;
            float result;
            if (!useAbs)
            {
                result = sideOffset;
            }
            else
            {
                result = Mathf.Abs(sideOffset);
            }
            return result;
        }

        /// <summary>
        /// Tests whether the lines through v0-v1 and v2-v3 cross, using the parametric solution of
        /// both lines. Pairs that share an endpoint, and parallel pairs, return false. Both line
        /// parameters are only required to be non-negative.
        /// </summary>
        private bool VectorIntersection(Vector2 v0, Vector2 v1, Vector2 v2, Vector2 v3)
        {
            bool sharesEndpoint = v0 == v2 || v0 == v3 || v1 == v2 || v1 == v3;
            bool result;
            if (sharesEndpoint)
            {
                result = false;
            }
            else
            {
                float d1x = v1.x - v0.x;
                float d1y = v1.y - v0.y;
                float d2x = v3.x - v2.x;
                float d2y = v3.y - v2.y;
                float denominator = d2y * d1x - d2x * d1y;
                if (denominator == 0f)
                {
                    result = false;
                }
                else
                {
                    float s = (d2x * (v0.y - v2.y) - d2y * (v0.x - v2.x)) / denominator;
                    float t = (d1x * (v0.y - v2.y) - d1y * (v0.x - v2.x)) / denominator;
                    if (0f <= s && 0f <= t)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns closestOpponent into an overtake target and chooses a side. With no opponent, or
        /// outside the window (farther than the scan range, or behind by more than both car
        /// lengths), any pass ends. Inside the window, the choice weighs the room on each side of
        /// the opponent, curves, blocked sides and speed advantage. The result goes into the
        /// driver's canOvertake and overtake flags and into lastForcedSide.
        /// </summary>
        private void OvertakeDecision()
        {
            if (this.driver == null || this.closestOpponent == null || this.opponentFrontDist > this.lookForwardDistance || this.opponentFrontDist < -(this.carLength + this.closestOpponent.car.length))
            {
                this.overtakeInProgress = false;
                this.overtakeWait = false;
            }
            else
            {
                this.opponentToOvertake = this.closestOpponent;
                this.opponentCar = this.opponentToOvertake.car;
                this.opponentAI = this.opponentCar.GetAI(false);
                if (this.overtakeInProgress)
                {
                    // A pass already under way keeps its committed side without re-evaluation once
                    // the car is level with the opponent, or is closing fast within 5 ahead. In
                    // that case only the canOvertake flags are refreshed from lastForcedSide.
                    if (this.opponentFrontDist < 0f || (this.opponentFrontDist < 5f && this.opponentCar.speed < this.speed - 25f))
                    {
                        this.driver.canOvertakeLeft = (this.lastForcedSide < 0);
                        this.driver.canOvertakeRight = (this.lastForcedSide > 0);
                        return;
                    }
                }
                this.overtakeInProgress = true;
                this.overtakeWait = false;
                // The room on each side of the opponent, minus a 1 m margin. A curve costs one car
                // width on the corresponding side.
                float roomLeft = this.laneWidth - this.opponentToOvertake.distanceFromMidline - 1f;
                float roomRight = this.laneWidth + this.opponentToOvertake.distanceFromMidline - 1f;
                if (this.driver.rightCurve || this.opponentToOvertake.rightCurve)
                {
                    roomLeft -= this.carWidth;
                }
                else
                {
                    if (this.driver.leftCurve || this.opponentToOvertake.leftCurve)
                    {
                        roomRight -= this.carWidth;
                    }
                }
                // These defaults from the last side survive only when the test below is skipped.
                // That happens on a no-overtake stretch when the car is not at least
                // minSpeedDifference faster and the opponent is itself targeting this driver.
                bool canPassLeft = this.lastForcedSide < 0;
                bool canPassRight = this.lastForcedSide > 0;


                float minSpeedAdvantage = 1f;
                if (!this.opponentToOvertake.noOvertake || this.opponentCar.speed < this.speed - this.minSpeedDifference || this.opponentAI.opponentToOvertake != this.driver)
                {
                    bool leftOpen = false;
                    // Left is open when the room exceeds the opponent's width and, in a right
                    // curve, also this car's width, with a speed edge of more than 1; neither car
                    // may be blocked on the left. It ends up open only while the opponent is
                    // ahead, or level but to the right (positive side sign). The right side
                    // mirrors this.
                    if (roomLeft > this.opponentCar.width && (!this.driver.rightCurve || (roomLeft > this.carWidth && this.opponentCar.speed < this.car.speed - minSpeedAdvantage)))
                    {
                        if (!this.driver.blockedLeft && (!this.opponentToOvertake.rightCurve || (roomLeft > this.opponentCar.width && this.opponentCar.speed < this.car.speed - minSpeedAdvantage && this.driver.rightCurve)) && !this.opponentToOvertake.blockedLeft)
                        {
                            leftOpen = this.opponentFrontDist > 0f || this.opponentSideDistSign > 0f;
                        }
                    }
                    canPassLeft = leftOpen;
                    bool rightOpen = false;
                    if (roomRight > this.opponentCar.width && (!this.driver.leftCurve || (this.driver.leftCurve && roomRight > this.carWidth && this.opponentCar.speed < this.car.speed - minSpeedAdvantage)))
                    {
                        if (!this.driver.blockedRight && (!this.opponentToOvertake.leftCurve || (roomRight > this.opponentCar.width && this.opponentCar.speed < this.car.speed - minSpeedAdvantage && this.driver.leftCurve)) && !this.opponentToOvertake.blockedRight)
                        {
                            rightOpen = this.opponentFrontDist > 0f || this.opponentSideDistSign < 0f;
                        }
                    }
                    canPassRight = rightOpen;
                    this.driver.canOvertakeLeft = canPassLeft;
                    this.driver.canOvertakeRight = canPassRight;
                }
                if (canPassLeft && canPassRight)
                {
                    // With both sides open, a half-metre hysteresis keeps the previous side. After
                    // passing right, the car switches left only if the opponent is more than 0.5
                    // to its right. After passing left it stays left until the opponent is more
                    // than 0.5 to its left. With no history, the opponent's side decides. Example:
                    // last side left and the opponent 0.3 to the left keeps left.
                    float sideHysteresis = 0.5f;
                    if (this.lastForcedSide == 1 && this.opponentSideDistSign > sideHysteresis || (this.opponentSideDistSign > 0f && this.lastForcedSide == 0) || (this.opponentSideDistSign > -sideHysteresis && this.lastForcedSide == -1))
                    {
                        this.driver.overtakeLeft = true;
                        this.driver.overtakeRight = false;
                        this.lastForcedSide = -1;
                    }
                    else
                    {
                        this.driver.overtakeLeft = false;
                        this.driver.overtakeRight = true;
                        this.lastForcedSide = 1;
                    }
                }
                else
                {
                    // With one side open, that side is used and remembered. With none, both flags
                    // are false and lastForcedSide becomes 0, which Overtaking treats as a reason
                    // to wait.
                    this.driver.overtakeLeft = canPassLeft;
                    this.driver.overtakeRight = canPassRight;
                    this.lastForcedSide = 0;
                    if (canPassLeft)
                    {
                        this.lastForcedSide = -1;
                    }
                    else
                    {
                        if (canPassRight)
                        {
                            this.lastForcedSide = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries out a pass on opponentToOvertake. It either aims the target beside and ahead of
        /// the opponent, or sets overtakeWait and holds back at a braking-safe distance. It relies
        /// on opponentCar, opponentAI and the side flags set by OvertakeDecision in the same step.
        /// The wait decision is a cascade in which the first matching rule wins.
        /// </summary>
        private void Overtaking()
        {
            float opponentSpeed = this.opponentCar.speed;
            float opponentWPSpeed = this.opponentAI.wpSpeed;
            float opponentWidth = this.opponentCar.width;
            float opponentLength = this.opponentCar.length;
            bool isInCurve = this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.opponentToOvertake.leftCurve || this.opponentToOvertake.rightCurve;
            float halfLengths = (opponentLength + this.carLength) / 2f;
            float halfWidths = (opponentWidth + this.carWidth) / 2f;
            float minFollowDistance = halfLengths + 2f;
            float roomLeft = this.laneWidth - this.opponentToOvertake.distanceFromMidline;
            float roomRight = this.laneWidth + this.opponentToOvertake.distanceFromMidline;
            bool passingOnCurveOutside = (this.activeWaypoint.leftCurve && this.driver.overtakeRight) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft);

            // True in any curve while this driver's distanceFromMidline is negative. The last wait
            // rule below uses it.
            bool leftOfMidlineInCurve = (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f) || (this.activeWaypoint.rightCurve && this.driver.distanceFromMidline < 0f);

            // True when the opponent is already on the side opposite the chosen pass side, meaning
            // the car has begun moving over. The aim point can then go a full opponent length
            // further ahead.
            bool onChosenSide = (this.opponentSideDistSign > 0f && this.driver.overtakeLeft) || (this.opponentSideDistSign < 0f && this.driver.overtakeRight);

            // Pass-start distance. Example: two 6.5 m cars give minFollowDistance = 8.5. At 50 faster that adds
            // Lerp(25, 50, 0.5) = 37.5, for 46 in total.
            float passStartDistance = minFollowDistance + Mathf.Lerp(25f, 50f, (this.speed - opponentSpeed) / 100f);


            // The sideways aim distance from the line toward the opponent: the touching
            // half-widths plus one more car width. Example: 2.3 and 1.8 m widths give 2.05 + 2.3 =
            // 4.35.
            float sideOffset = halfWidths + this.carWidth;
            int overtakeSide = (!this.driver.overtakeLeft && !this.driver.overtakeRight) ? 0 : (this.driver.overtakeLeft ? -1 : 1);

            // Room beside the opponent on the chosen side.
            float roomOnSide = this.laneWidth - this.opponentToOvertake.distanceFromMidline * -overtakeSide;
            // When the car is not yet on the chosen side, it must first swing across the
            // opponent's current offset plus 1 m.
            if (!onChosenSide)
            {
                sideOffset += this.opponentSideDist + 1f;
            }
            // Passing in an emergency, or passing a slow car, triples the start window and widens
            // the offset by 2 m.
            if (this.emergency || opponentSpeed < this.minRequiredSpeed || opponentSpeed < this.speed - minSpeedDifference)
            {
                passStartDistance *= 3f;
                sideOffset += 2f;
            }
            // After the finish on a loop track, no car above minRequiredSpeed is passed.
            if (this.mode == AIMode.Finish && this.race.trackType == TrackType.LOOP && opponentSpeed > this.minRequiredSpeed)
            {
                this.overtakeWait = true;
            }
            else
            {
                if (overtakeSide == 0)
                {
                    this.overtakeWait = true;
                }
                else
                {
                    // passSlowCar overrides every other wait rule: a car roughly in the path,
                    // inside the window, below minRequiredSpeed or more than 30 slower is passed
                    // at once. beyondLaneOnSide makes the car wait when it is already past the
                    // lane edge on the side it wants to pass.
                    bool passSlowCar = this.opponentFrontDist < passStartDistance && this.opponentSideDist < halfWidths && (opponentSpeed < this.minRequiredSpeed || this.speed - opponentSpeed > 30f);
                    bool beyondLaneOnSide = this.opponentSideDist < halfWidths && ((this.driver.overtakeRight && this.driver.distanceFromMidline < -this.laneWidth) || (this.driver.overtakeLeft && this.driver.distanceFromMidline > this.laneWidth));
                    if (passSlowCar)
                    {
                        this.overtakeWait = false;
                    }
                    else if (beyondLaneOnSide)
                    {
                        this.overtakeWait = true;
                    }
                    else
                    {
                        // The car waits when the opponent is too far ahead to start or there is
                        // too little room beside it. Example: roomOnSide 3.5 against sideOffset
                        // 4.35 means waiting.
                        if (this.opponentFrontDist > passStartDistance || roomOnSide < sideOffset)
                        {
                            this.overtakeWait = true;
                        }
                        else
                        {
                            bool inNoOvertakeZone = this.opponentToOvertake.noOvertake && ((opponentSpeed > this.targetSpeed - this.minSpeedDifference && this.speed > opponentSpeed + 15f) || isInCurve);
                            bool curvePassBlocked = this.opponentFrontDist < passStartDistance && this.opponentCar.speed > this.targetSpeed - 10f && ((this.activeWaypoint.leftCurve && this.driver.overtakeRight && (this.driver.blockedRight || this.opponentToOvertake.blockedRight || this.driver.distanceFromMidline > this.opponentToOvertake.distanceFromMidline || roomRight < 6f)) || (this.activeWaypoint.rightCurve && this.driver.overtakeLeft && (this.driver.blockedLeft || this.opponentToOvertake.blockedLeft || this.driver.distanceFromMidline < this.opponentToOvertake.distanceFromMidline || roomLeft < 6f)));
                            bool opponentOvertakingInCurve = isInCurve && this.opponentToOvertake.IsOvertaking;
                            // The car also waits on a no-overtake stretch when the opponent runs
                            // near targetSpeed while this car is more than 15 faster, or whenever
                            // in a curve. It waits when a pass on a curve's outside is blocked,
                            // badly placed or has under 6 m of room while the opponent runs near
                            // targetSpeed, or when the opponent is itself passing in a curve. The
                            // last rule makes it wait when it is barely faster in a curve and not
                            // yet alongside.
                            if (inNoOvertakeZone || curvePassBlocked || opponentOvertakingInCurve)
                            {
                                this.overtakeWait = true;
                            }
                            else if (leftOfMidlineInCurve && this.opponentFrontDist > minFollowDistance && this.opponentSideDist < halfWidths && this.speed - opponentSpeed < this.minSpeedDifference)
                            {
                                this.overtakeWait = true;
                            }
                        }
                    }
                }
            }
            if (!this.overtakeWait)
            {
                Vector3 targetPos = Vector3.zero;
                // The aim point lies forwardOffset along the line to the opponent and
                // lateralOffset across it. side = (d.z, 0, -d.x) points to the right of that line,
                // so a left pass (-1) aims left, and an emergency doubles the sideways offset.
                // Example: gap 10 and a 4.2 m opponent, with the car already on the chosen side,
                // give a forward offset of 14.2.
                float forwardOffset = onChosenSide ? (this.opponentFrontDist + opponentLength) : this.opponentFrontDist;
                float lateralOffset = sideOffset * overtakeSide;
                if (this.emergency)
                {
                    lateralOffset *= 2f;
                }
                Vector3 opponentPos = this.opponentCar.transform.position;
                opponentPos.y = 0f;
                Vector3 ownPos = base.transform.position;
                ownPos.y = 0f;
                Vector3 direction = (opponentPos - ownPos).normalized;
                Vector3 side = new Vector3(direction.z, 0f, -direction.x);
                targetPos = ownPos + direction * forwardOffset + side * lateralOffset;
                // The target is eased in at factor 10, twice the normal rate. A too-close opponent
                // also triggers speed matching.
                this.SetTargetPos(targetPos, 10f);
                if (this.opponentTooClose)
                {
                    this.MatchingSpeed(this.opponentToOvertake, 0f);
                }
            }
            else
            {
                // Waiting forgets the side. The follow distance is the braking distance down to
                // the opponent's speed, at least minFollowDistance. Speed matching to 5 below the
                // opponent applies beyond that distance or when too close.
                this.lastForcedSide = 0;
                float waitDistance = Mathf.Max(this.GetRequiredBrakingDistance(this.speed, opponentSpeed), minFollowDistance);
                if (this.opponentFrontDist > waitDistance || this.opponentTooClose)
                {
                    this.MatchingSpeed(this.opponentToOvertake, -5f);
                }
            }
        }

        /// <summary>
        /// Eases the steering target toward pos: each call covers fixedDeltaTime × speed of the
        /// remaining way, so a 0.02 step with factor 5 covers 10%. A zero prevTargetPoint, as set
        /// by mode changes, makes the target jump straight there. The unsnapped value is kept for
        /// the next call, and the result is dropped onto the ground.
        /// </summary>
        private void SetTargetPos(Vector3 pos, float speed)
        {
            if (this.prevTargetPoint != Vector3.zero)
            {
                this.targetPointPos = Vector3.Lerp(this.prevTargetPoint, pos, Time.fixedDeltaTime * speed);
            }
            else
            {
                this.targetPointPos = pos;
            }
            this.prevTargetPoint = this.targetPointPos;
            this.targetPointPos = TerrainTools.GetGroundPosition(this.targetPointPos);
        }

        /// <summary>
        /// Checks whether the car can still brake down to the opponent's speed plus speedDiff
        /// within the straight-line distance between the cars, minus a margin. The margin is half
        /// this car's speed behind a car below minRequiredSpeed, and 12 otherwise. Emergency is
        /// raised if not and cleared if so. Nothing changes when the car is not faster than that
        /// speed.
        /// </summary>
        private float MatchingSpeed(Driver op, float speedDiff = 0f)
        {
            if (op.car.speed + speedDiff < this.speed)
            {
                float requiredBrakingDistance = this.GetRequiredBrakingDistance(this.speed, op.car.speed);
                float safetyMargin = (op.car.speed < this.minRequiredSpeed) ? (this.speed / 2f) : 12f;
                this.freeDistance = (op.car.transform.position - base.transform.position).magnitude;
                // Example: at 120 behind a car doing 80, braking needs 16 to 32 depending on grip.
                // At 20 apart, a 12 margin leaves 8, so emergency is raised.
                if (requiredBrakingDistance >= this.freeDistance - safetyMargin)
                {
                    // desiredSpeed is lowered to the opponent's speed plus speedDiff, floored at
                    // 20, but only when the opponent runs above both 40 and its own waypoint speed
                    // minus 10. CalculateDesiredSpeed runs later in the same step and rewrites
                    // desiredSpeed, capping it near the opponent's speed while emergency is set,
                    // so the flag is what carries over.
                    float minMatchSpeed = Mathf.Max(op.car.GetAI(false).wpSpeed - this.minSpeedDifference, this.minRequiredSpeed);
                    this.emergency = true;
                    if (op.car.speed > minMatchSpeed)
                    {
                        this.desiredSpeed = op.car.speed + speedDiff;
                        if (this.desiredSpeed < this.minRequiredSpeed / 2f)
                        {
                            this.desiredSpeed = this.minRequiredSpeed / 2f;
                        }
                    }
                }
                else
                {
                    this.emergency = false;
                }
            }
            return this.desiredSpeed;
        }

        /// <summary>
        /// Sets the steering to the normalised bearing of targetPointPos plus small corrections.
        /// These are 0.05 away from a car or blocked side alongside, up to 0.1 back from a lane
        /// edge that is too close, and up to 0.1 toward the line between the previous and active
        /// waypoints. The sum is not clamped here.
        /// </summary>
        private void SteerCar()
        {
            Vector3 localTarget = base.transform.InverseTransformPoint(this.targetPointPos);
            // Asin of x over the distance is the bearing to the target, accurate for targets ahead
            // of the car.
            float steerInput = Mathf.Asin(localTarget.x / localTarget.magnitude) * Mathf.Rad2Deg;
            float steerAngle = this.steering.SteerAngle;
            // Example: a target 10 m ahead and 2 m to the right is 11.3 degrees off, so with
            // maxAngle 30 the input is about 0.38.
            steerInput /= this.steering.maxAngle;
            float steerCorrection = 0f;
            if (this.opponentTooCloseOnSide || this.driver.blockedLeft || this.driver.blockedRight)
            {
                // An opponent on the left, or a blocked left side, adds 0.05 toward the right.
                // Both sides together cancel out.
                if (this.opponentSideDistSign < 0f || this.driver.blockedLeft)
                {
                    steerCorrection += 0.05f;
                }
                if (this.opponentSideDistSign > 0f || this.driver.blockedRight)
                {
                    steerCorrection -= 0.05f;
                }
            }
            // The edge correction starts below 2.5 m of free lane in curves and 1.2 m on
            // straights. It grows linearly to 0.1 as the room reaches 0, in the direction of
            // distanceFromMidline's sign. Example: 0.6 m on a straight gives 0.05.
            float edgeMargin = (this.driver.rightCurve || this.driver.leftCurve) ? 2.5f : 1.2f;
            if (this.freeLaneWidth < edgeMargin)
            {
                float midlineSide = Mathf.Sign(this.driver.distanceFromMidline);
                steerCorrection += Mathf.Lerp(0.1f, 0f, this.freeLaneWidth / edgeMargin) * midlineSide;
            }
            this.sideDistFromWP = 0f;
            // The waypoint-line correction applies only when enabled, outside overtakes, off STAGE
            // tracks, and when the car projects inside the segment. Offsets up to 0.2 m are
            // ignored. Beyond that each metre adds -0.02, clamped to ±0.1, so a signed offset of 3
            // gives -0.06.
            if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE && this.getTargetLinePosition(this.prevWPPos, this.activeWPPos, base.transform.position, ref this.wpLinePos))
            {
                this.sideDistFromWP = Vector3.Distance(base.transform.position, this.wpLinePos) * Mathf.Sign((this.prevWPPos.x - this.activeWPPos.x) * (base.transform.position.z - this.activeWPPos.z) - (this.prevWPPos.z - this.activeWPPos.z) * (base.transform.position.x - this.activeWPPos.x));
                if (Mathf.Abs(this.sideDistFromWP) > 0.2f)
                {
                    steerCorrection += Mathf.Clamp(this.sideDistFromWP * -0.02f, -0.1f, 0.1f);
                }
            }
            this.steering.SteerAngle = steerInput + steerCorrection;
        }

        /// <summary>
        /// Derives desiredSpeed from the active waypoint. It uses the waypoint's speed, or 600 when
        /// it has none, its recordedSpeed around curves, and the next brakepoint's speed once the
        /// remaining track distance falls within the braking distance. The result is clamped to
        /// 40..600, then capped by an emergency or finish limit. Without an active waypoint only
        /// freeDistance is reset.
        /// </summary>
        private void CalculateDesiredSpeed()
        {
            this.freeDistance = 0f;
            bool noWaypoint = this.activeWaypoint == null;
            if (!noWaypoint)
            {
                float speedCap = 0f;
                // An emergency caps the speed at the pass target's speed minus 10, at least 20.
                // The finish cap is half of wpSpeed, at most 80, and it uses the previous step's
                // wpSpeed because wpSpeed is recomputed below. On STAGE tracks a finished car is
                // brought to 0.
                if (this.emergency && this.opponentToOvertake != null)
                {
                    speedCap = Mathf.Max(this.opponentToOvertake.car.speed - 10f, this.minRequiredSpeed / 2f);
                }
                else
                {
                    if (this.mode == AIMode.Finish)
                    {
                        if (this.race.trackType == TrackType.STAGE)
                        {
                            this.desiredSpeed = 0f;
                            return;
                        }
                        speedCap = Mathf.Clamp(this.wpSpeed * 0.5f, 0f, 80f);
                    }
                }
                this.brakingDistance = 0f;
                this.freeDistance = 0f;
                if (this.activeWaypoint != null)
                {
                    // On STAGE tracks a braking waypoint ahead lifts the waypoint limit to 600.
                    if (this.race.trackType == TrackType.STAGE && (this.activeWaypoint.brake == 1f || (this.nextBrakepoint != null && this.nextBrakepoint.brake == 1f)))
                    {
                        this.wpSpeed = 600f;
                    }
                    else
                    {
                        this.wpSpeed = ((this.activeWaypoint.speed < 0f) ? 600f : this.activeWaypoint.speed);
                        AIWaypoint targetWaypoint = this.waypointList[this.lastTargetIndex];
                        // Near a curve at the active, previous or current target waypoint, the
                        // recorded speed replaces the set speed.
                        if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.previousActiveWaypoint.leftCurve || this.previousActiveWaypoint.rightCurve || targetWaypoint.leftCurve || targetWaypoint.rightCurve)
                        {
                            this.wpSpeed = this.activeWaypoint.recordedSpeed;
                        }
                        // The brakepoint counts once the car is at least as fast as the lower of
                        // its set and recorded speeds. The braking distance is computed toward the
                        // set speed, while the lower value becomes wpSpeed. Example: at 150 toward
                        // a brakepoint set to 80 and recorded at 90, full grip needs 7² = 49; with
                        // the brakepoint 40 ahead, wpSpeed drops to 80.
                        float brakePointSpeed = (this.nextBrakepoint != null) ? Mathf.Min(this.nextBrakepoint.recordedSpeed, this.nextBrakepoint.speed) : 0f;
                        if (this.nextBrakepoint != null && brakePointSpeed <= this.speed)
                        {
                            this.brakingDistance = this.GetRequiredBrakingDistance(this.speed, this.nextBrakepoint.speed);
                            this.freeDistance = this.GetMidDistanceFrom(this.nextBrakepoint.positionOnTrack);
                            if (this.freeDistance <= this.brakingDistance)
                            {
                                this.wpSpeed = brakePointSpeed;
                            }
                        }
                    }
                }
                
                // Clamping means the car never aims below 40 unless a cap lowers it.
                this.desiredSpeed = Mathf.Clamp(this.wpSpeed, this.minRequiredSpeed, 600f);
                if (speedCap > 0f && this.desiredSpeed > speedCap)
                {
                    this.desiredSpeed = speedCap;
                }
            }
        }

        /// <summary>
        /// The car's kinetic energy ½·m·v² divided by MaxBrakePower, clamped to 0..1.
        /// </summary>
        private float GetBrakeStop()
        {
            return Mathf.Clamp01(0.5f * this.car.Mass * this.car.speed * this.car.speed / this.car.MaxBrakePower);
        }

        /// <summary>
        /// Estimates the distance needed to slow from currentSpeed to newSpeed as the square of a
        /// tenth of the speed drop. It is doubled at zero grip and left as is at grip 1 or more.
        /// Grip is surface friction × npcSkill × 1200/mass × frontGrip, raised 20% during an active
        /// pass. Example: 100 to 60 at grip 0.5 gives 4² = 16 and Lerp(32, 16, 0.5) = 24. Returns 0
        /// for a non-positive current speed, a negative or higher new speed, and 100 without brake
        /// power.
        /// </summary>
        private float GetRequiredBrakingDistance(float currentSpeed, float newSpeed)
        {
            bool noSlowing = currentSpeed <= 0f || currentSpeed < newSpeed || newSpeed < 0f;
            float result;
            if (noSlowing)
            {
                result = 0f;
            }
            else
            {
                if (this.car.MaxBrakePower <= 0f)
                {
                    result = 100f;
                }
                else
                {
                    float grip = this.car.SurfaceFriction;
                    grip *= this.npcSkill;
                    grip *= 1200f / this.car.Mass;
                    grip *= this.car.frontGrip;
                    if (this.overtakeInProgress && !this.overtakeWait)
                    {
                        grip *= 1.2f;
                    }
                    float speedDrop = (currentSpeed - newSpeed) * 0.1f;
                    float distance = speedDrop * speedDrop;
                    distance = Mathf.Lerp(distance * 2f, distance, grip);
                    result = distance;
                }
            }
            return result;
        }

        /// <summary>
        /// Turns desiredSpeed into throttle, brake and clutch. An emergency or a too-close opponent
        /// brakes first, and the finish lap and a missing race have simple rules of their own.
        /// Otherwise slip limits, steering and waypoint offset shape a throttle that builds on its
        /// previous value, and braking strength follows surface friction and slide. The final
        /// values are copied into acceleration and brake, which the next step starts from.
        /// </summary>
        private void SetSpeed()
        {
            float fixedDeltaTime = Time.fixedDeltaTime;
            if (this.emergency || this.opponentTooClose)
            {
                this.car.acceleration = 0f;
                this.car.brake = 1f;
                // During a pass the brake instead scales with closing speed: full at 5 faster,
                // half at 2.5 faster, and none when not faster.
                if (this.overtakeInProgress && this.opponentToOvertake != null)
                {
                    this.car.brake = Mathf.Lerp(0f, 1f, (this.speed - this.opponentToOvertake.car.speed) / 5f);
                }
            }
            else
            {
                if (this.race != null && this.mode == AIMode.Finish)
                {
                    if (this.race.trackType == TrackType.STAGE)
                    {
                        this.car.brake = 1f;
                        this.car.acceleration = 0f;
                    }
                    else
                    {
                        // After the finish (not on STAGE tracks), throttle moves between 0.1 and
                        // 0.8. It rises by 0.02 × |speed error| × fixedDeltaTime and falls by
                        // |error| × fixedDeltaTime. Example: a 50 error at a 0.02 step raises it
                        // by 0.02 or lowers it by 1, which the 0.1 floor stops.
                        float minFinishThrottle = 0.1f;
                        float maxFinishThrottle = 0.8f;
                        float throttleChange = Mathf.Abs(this.desiredSpeed - this.speed) * Time.fixedDeltaTime;
                        if (this.desiredSpeed > this.speed)
                        {
                            this.car.acceleration += throttleChange * 0.02f;
                            if (this.car.acceleration > maxFinishThrottle)
                            {
                                this.car.acceleration = maxFinishThrottle;
                            }
                        }
                        else
                        {
                            if (this.desiredSpeed < this.speed)
                            {
                                this.car.acceleration -= throttleChange;
                                if (this.car.acceleration < minFinishThrottle)
                                {
                                    this.car.acceleration = minFinishThrottle;
                                }
                            }
                        }
                        this.car.brake = this.activeWaypoint.brake;
                    }
                    this.acceleration = this.car.acceleration;
                    this.brake = this.car.brake;
                }
                else
                {
                    // Without a race the car stops, with braking that rises from 0.5 at standstill
                    // to 1 at 100 and above.
                    if (this.race == null || (this.race.trackType == TrackType.STAGE && this.mode == AIMode.Finish && this.driver.result.position > 1))
                    {
                        this.acceleration = 0f;
                        this.brake = Mathf.Lerp(0.5f, 1f, this.speed / 100f);
                        this.car.acceleration = this.acceleration;
                        this.car.brake = this.brake;
                    }
                    else
                    {
                        float surfaceFriction = this.car.SurfaceFriction;
                        // The front and rear slip limits depend on drivetrain and surface and are
                        // later scaled by grip times friction.
                        float frontSlipLimit = this.isFrontWheelDrive ? 0.1f : 0.05f;
                        float rearSlipLimit = this.isFrontWheelDrive ? 0.2f : 0.13f;
                        // Grip of the driven axle times surface friction, which scales the managed
                        // throttle.
                        float drivenGrip = this.isFrontWheelDrive ? (this.car.frontGrip * surfaceFriction) : (this.car.rearGrip * surfaceFriction);
                        bool isTarmac = this.car.Surface == SurfaceMapLegacy.SurfaceType.TARMAC || this.car.Surface == SurfaceMapLegacy.SurfaceType.RACETARMAC;
                        float flooredSpeed = (this.speed > 1f) ? this.speed : 1f;
                        // The steering amount above which throttle is managed: 0.3 × 120/speed on
                        // tarmac and 0.3 × 200/speed elsewhere, with speed floored at 1. Example:
                        // 60 on tarmac gives 0.6, and 120 gives 0.3.
                        float steerAllowance = isTarmac ? (0.3f * (120f / flooredSpeed)) : (0.3f * (200f / flooredSpeed));
                        // Drag tires or salt flats on STAGE tracks raise both limits to 1 before
                        // the grip scaling.
                        if (this.race.trackType == TrackType.STAGE && (this.car.TireType == Tire.TireType.drag || this.car.Surface == SurfaceMapLegacy.SurfaceType.SALTLAKE))
                        {
                            frontSlipLimit = 1f;
                            rearSlipLimit = 1f;
                            this.targetSpeed = Mathf.Max(this.minRequiredSpeed, this.desiredSpeed);
                        }
                        else if (this.isFrontWheelDrive)
                        {
                            if (!isTarmac)
                            {
                                frontSlipLimit = 0.65f;
                                rearSlipLimit = 0.55f;
                            }
                            else
                            {
                                if (this.car.Surface == SurfaceMapLegacy.SurfaceType.RACETARMAC)
                                {
                                    frontSlipLimit = 0.1f;
                                    rearSlipLimit = 0.18f;
                                }
                            }
                        }
                        else
                        {
                            if (this.car.Surface == SurfaceMapLegacy.SurfaceType.RACETARMAC)
                            {
                                frontSlipLimit = 0.1f;
                                rearSlipLimit = 0.11f;
                            }
                            else
                            {
                                if (this.car.Surface != SurfaceMapLegacy.SurfaceType.TARMAC)
                                {
                                    frontSlipLimit = 0.28f;
                                    rearSlipLimit = 0.2f;
                                }
                            }
                        }
                        frontSlipLimit *= this.car.frontGrip * surfaceFriction;
                        rearSlipLimit *= this.car.rearGrip * surfaceFriction;
                        float steerAmount = Mathf.Abs(this.car.SteerAngle);
                        this.slide = 0f;
                        // slide grows from 0 as either axle exceeds its limit. The rear gives 1 -
                        // limit/slide, and the front averages its own share with the rear's.
                        // Example: a rear limit of 0.1 at 0.2 gives 0.5, and a front at 0.125
                        // against 0.1 then gives (0.5 + 0.2)/2 = 0.35. A front slide alone counts
                        // only half.
                        if (this.car.rearSideSlide > rearSlipLimit)
                        {
                            this.slide = Mathf.Clamp01(1f - rearSlipLimit / this.car.rearSideSlide);
                        }
                        if (this.car.frontSideSlide > frontSlipLimit)
                        {
                            this.slide = Mathf.Clamp01((this.slide + 1f - frontSlipLimit / this.car.frontSideSlide) / 2f);
                        }
                        
                        this.targetSpeed = Mathf.Max(this.minRequiredSpeed, this.desiredSpeed);
                        // Below target speed, with a gearbox present and not shifting, the brake
                        // is released. Throttle becomes managed above minRequiredSpeed when
                        // steering exceeds steerAllowance, or when the car slides with little lane
                        // left, in a curve with under 2.5 m, or more than 4 m off the waypoint
                        // line. Without a gearbox or during a shift, neither branch runs and the
                        // previous controls stay.
                        if (this.speed < this.targetSpeed && this.gBox != null && !this.gBox.Shifting)
                        {
                            this.car.brake = 0f;
                            if (this.car.speed > this.minRequiredSpeed && (steerAmount > steerAllowance || this.slide > 0.0 && (this.freeLaneWidth < 0.5f || (this.freeLaneWidth < 2.5f && (this.driver.leftCurve || this.driver.rightCurve) || Mathf.Abs(this.sideDistFromWP) > 4f))))
                            {
                                // Managed throttle multiplies the previous step's throttle, so
                                // factors below 1 compound over steps. Rear-drive cars lose up to
                                // 20% with steering, and every car scales by driven grip and
                                // skill. Slide cuts up to 15% (front drive) or 55% when
                                // distanceFromMidline is positive in a right curve or negative in
                                // a left one. Waypoint offset cuts up to 50%, reached at 3 m.
                                // Below 0.1 throttle the clutch is pressed.
                                float throttleFactor = 1f;
                                throttleFactor = (this.isFrontWheelDrive ? throttleFactor : Mathf.Lerp(1f, 0.8f, steerAmount));
                                throttleFactor *= (drivenGrip);
                                throttleFactor *= this.npcSkill;

                                if ((this.activeWaypoint.rightCurve && this.driver.distanceFromMidline > 0f) || (this.activeWaypoint.leftCurve && this.driver.distanceFromMidline < 0f))
                                {
                                    if (this.isFrontWheelDrive)
                                    {
                                        throttleFactor *= Mathf.Lerp(1f, 0.85f, this.slide);
                                    }
                                    else
                                    {
                                        throttleFactor *= Mathf.Lerp(1f, 0.45f, this.slide);
                                    }
                                }
                                if (this.enableWPCorrection && !this.overtakeInProgress && this.race.trackType != TrackType.STAGE)
                                {
                                    throttleFactor *= Mathf.Lerp(1f, 0.5f, Mathf.Abs(this.sideDistFromWP) / 3f);
                                }
                                this.car.acceleration = this.acceleration * throttleFactor;
                                if (this.car.acceleration < 0.1f)
                                {
                                    this.car.clutch = 1f;
                                }
                            }
                            else
                            {
                                float liftRate = 1f;
                                // With little steering, or on drag tires or salt flats on STAGE
                                // tracks, the car goes flat out on straights. In curves, or with
                                // slide above 0.15, it eases toward the waypoint's recorded
                                // throttle at rate 2 × fixedDeltaTime.
                                if (steerAmount < 0.2f || (this.race.trackType == TrackType.STAGE && (this.car.TireType == Tire.TireType.drag || this.car.Surface == SurfaceMapLegacy.SurfaceType.SALTLAKE)))
                                {
                                    if (this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve || this.slide > 0.15)
                                    {
                                        this.car.acceleration = Mathf.Lerp(this.acceleration, this.activeWaypoint.recordedAccelerator, fixedDeltaTime * 2f);
                                    }
                                    else
                                    {
                                        this.car.acceleration = 1f;
                                    }
                                }
                                else
                                {
                                    // With more steering, liftRate (1 to 100 by slide, raised
                                    // while waiting behind an opponent and off tarmac) sets how
                                    // far throttle drops from 1 toward 0.1. Example at a 0.02 step
                                    // and speed 80 of target 100: no slide gives a Lerp factor of
                                    // 0.032, about 0.97; slide 0.5 (liftRate 50.5) saturates at
                                    // 0.1. Above minRequiredSpeed the throttle never exceeds the
                                    // recorded throttle.
                                    liftRate = Mathf.Lerp(1f, 100f, this.slide);
                                    if (this.overtakeInProgress && this.overtakeWait)
                                    {
                                        liftRate *= 1.2f;
                                    }
                                    if (!isTarmac)
                                    {
                                        liftRate *= ((this.activeWaypoint.leftCurve || this.activeWaypoint.rightCurve) ? 1.45f : 1.15f);
                                    }
                                    if (this.slide > 0.1 || this.driver.leftCurve || this.driver.rightCurve)
                                    {
                                        this.car.acceleration = Mathf.Lerp(1f, 0.1f, this.speed / this.targetSpeed * liftRate * fixedDeltaTime * 2f);
                                    }
                                    else
                                    {
                                        this.car.acceleration = Mathf.Lerp(this.car.acceleration, 1f, fixedDeltaTime);
                                    }
                                    if (this.speed > this.minRequiredSpeed && this.car.acceleration > this.activeWaypoint.recordedAccelerator)
                                    {
                                        this.car.acceleration = this.activeWaypoint.recordedAccelerator;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this.speed > this.targetSpeed && this.speed > 0f)
                            {
                                float flooredTargetSpeed = (this.targetSpeed < 1f) ? 1f : this.targetSpeed;
                                // Within 5 above target, the throttle just eases off at 3 ×
                                // fixedDeltaTime with no brake. Further above, braking starts.
                                // With steering over 0.15, a curve, or slide over 0.2, the brake
                                // is Lerp(0.3, 1, friction × (1 − slide)); otherwise it moves from
                                // the last brake toward 1 by that factor. Example: friction 0.8
                                // and slide 0.25 give 0.72 in a curve.
                                if (flooredTargetSpeed + 5f > this.speed)
                                {
                                    this.car.acceleration = Mathf.Lerp(this.car.acceleration, 0f, fixedDeltaTime * 3f);
                                    this.car.brake = 0f;
                                }
                                else
                                {
                                    this.car.acceleration = 0f;
                                    this.car.brake = this.brake;
                                    if (steerAmount > 0.15 || this.driver.leftCurve || this.driver.rightCurve || this.slide > 0.2)
                                    {
                                        this.car.brake = Mathf.Lerp(0.3f, 1f, surfaceFriction * (1f - this.slide));
                                    }
                                    else
                                    {
                                        this.car.brake = Mathf.Lerp(this.brake, 1f, surfaceFriction * (1f - this.slide));
                                    }
                                }
                                // The waypoint's recorded brake acts as a minimum in both
                                // sub-cases.
                                if (this.car.brake < this.activeWaypoint.recordedBrake)
                                {
                                    this.car.brake = this.activeWaypoint.recordedBrake;
                                }
                            }
                        }
                        this.car.handbrake = 0f;
                        // A brake below 0.12 is dropped to 0. Otherwise steering trims it by about
                        // steerAmount × fixedDeltaTime per step, for example ×0.99 at steer 0.5
                        // and a 0.02 step.
                        if (this.car.brake < 0.12)
                        {
                            this.car.brake = 0f;
                        }
                        else
                        {
                            if (steerAmount > 0.1)
                            {
                                this.car.brake *= Mathf.Lerp(1f, 1f - steerAmount, fixedDeltaTime);
                            }
                        }
                        this.acceleration = this.car.acceleration;
                        // The stored brake includes the handbrake, which is 0 at this point. Ai
                        // reads it on the next step to cut throttle above 0.5.
                        this.brake = this.car.brake + this.car.handbrake;
                        this.prevSpeed = this.speed;
                    }
                }
            }
        }

        /// <summary>
        /// Signed sideways distance of the active waypoint from the driver's midline, found as in
        /// GetPositionOnTrack. It takes the nearest XZ segment, including the closing one on loop
        /// tracks, then projects onto it; the result is positive left of the travel direction.
        /// </summary>
        private float ActiveWaypointMidlineDistance()
        {
            float nearestSqrDistance = float.MaxValue;
            int nearestIndex = -1;
            Vector3 waypointPos = this.activeWaypoint.transform.position;
            for (int i = 0; i < this.driver.Midline.Length - 1; i++)
            {
                Vector3 segmentStart = this.driver.Midline[i].position;
                Vector3 segmentEnd = this.driver.Midline[i + 1].position;
                float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, waypointPos.x, waypointPos.z);
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearestIndex = i;
                }
            }
            if (this.driver.trackType == TrackType.LOOP)
            {
                Vector3 segmentStart = this.driver.Midline[this.driver.Midline.Length - 1].position;
                Vector3 segmentEnd = this.driver.Midline[0].position;
                float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, waypointPos.x, waypointPos.z);
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearestIndex = this.driver.Midline.Length - 1;
                }
            }
            Vector3 midlinePos = Vector3.zero;
            Vector3 nearestStart = this.driver.Midline[nearestIndex].position;
            int index = (nearestIndex == this.driver.Midline.Length - 1) ? 0 : (nearestIndex + 1);
            Vector3 nearestEnd = this.driver.Midline[index].position;
            nearestStart.y = 0f;
            nearestEnd.y = 0f;
            waypointPos.y = 0f;
            CarLogic.getMidlinePosition(nearestStart, nearestEnd, waypointPos, ref midlinePos);
            return Vector2.Distance(new Vector2(midlinePos.x, midlinePos.z), new Vector2(waypointPos.x, waypointPos.z)) * Mathf.Sign((nearestEnd.x - nearestStart.x) * (waypointPos.z - nearestStart.z) - (nearestEnd.z - nearestStart.z) * (waypointPos.x - nearestStart.x));
        }

        /// <summary>
        /// Heading difference between two rotations in degrees, from -180 to 180, using only the
        /// yaw of their forward vectors. Example: yaws of 350 and 10 give 20.
        /// </summary>
        private float GetSignedAngle(Quaternion q1, Quaternion q2)
        {
            Vector3 forward1 = q1 * Vector3.forward;
            Vector3 forward2 = q2 * Vector3.forward;
            float yaw1 = Mathf.Atan2(forward1.x, forward1.z) * Mathf.Rad2Deg;
            float yaw2 = Mathf.Atan2(forward2.x, forward2.z) * Mathf.Rad2Deg;
            return Mathf.DeltaAngle(yaw1, yaw2);
        }

        /// <summary>
        /// Finds the target line segment nearest to pos by squared XZ distance, then stores its
        /// index and the projection of pos onto it. The closing segment from the last point back to
        /// the first is tested when there is no race or the race is a loop. A tie keeps the earlier
        /// segment, because only a strictly smaller distance wins.
        /// </summary>
        private void FindCarPositionOnTargetLine(Vector3 pos, ref CarAI.CarPosition carPosition)
        {
            int lastIndex = targetPointList.Count - 1;
            float nearestSqrDistance = float.MaxValue;
            int nearestTargetLineIndex = -1;
            Vector3 segmentStart = this.targetPointList[0];
            for (int i = 0; i < lastIndex; i++)
            {
                Vector3 segmentEnd = this.targetPointList[i + 1];
                float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, pos.x, pos.z);
                segmentStart = segmentEnd;
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearestTargetLineIndex = i;
                }
            }
            // Here a loop is checked through the race's TrackType.LOOP. GetPositionOnTrack and
            // ActiveWaypointMidlineDistance test the driver's trackType instead.
            if (this.race == null || this.race.trackType == TrackType.LOOP)
            {
                segmentStart = this.targetPointList[lastIndex];
                Vector3 segmentEnd = this.targetPointList[0];
                float sqrDistance = this.dist3(segmentStart.x, segmentStart.z, segmentEnd.x, segmentEnd.z, pos.x, pos.z);
                if (sqrDistance < nearestSqrDistance)
                {
                    nearestSqrDistance = sqrDistance;
                    nearestTargetLineIndex = lastIndex;
                }
            }
            // projectedPos starts at zero, so a projection inside the segment has y 0, while one
            // clamped to an end takes that target point's height.
            Vector3 projectedPos = Vector3.zero;
            Vector3 nearestStart = this.targetPointList[nearestTargetLineIndex];
            Vector3 nearestEnd = (nearestTargetLineIndex == lastIndex) ? this.targetPointList[0] : this.targetPointList[nearestTargetLineIndex + 1];
            this.getTargetLinePosition(nearestStart, nearestEnd, pos, ref projectedPos);
            carPosition.pos = projectedPos;
            carPosition.nearestTargetLineIndex = nearestTargetLineIndex;
        }

        /// <summary>
        /// Projects p0 onto the segment l1-l2 in the XZ plane and returns true only when the foot
        /// of the perpendicular lies within the segment. Before l1, or for a zero-length segment, p
        /// becomes l1; past l2 it becomes l2; both cases return false. Inside the segment only p.x
        /// and p.z are written, so p.y keeps whatever the caller passed in.
        /// </summary>
        private bool getTargetLinePosition(Vector3 l1, Vector3 l2, Vector3 p0, ref Vector3 p)
        {
            bool result = false;
            // (perpX, perpZ) is p0 moved along the segment's perpendicular. The two points form the
            // line that is intersected with the segment.
            float perpX = p0.x + (l1.z - l2.z);
            float perpZ = p0.z - (l1.x - l2.x);
            float dx = l2.x - l1.x;
            float dz = l2.z - l1.z;
            float perpDx = perpX - p0.x;
            float denominator = (perpZ - p0.z) * dx - perpDx * dz;
            if (denominator == 0f)
            {
                p = l1;
            }
            else
            {
                // t is the segment parameter of the crossing, 0 at l1 and 1 at l2. Example: l1
                // (0,0), l2 (10,0) in XZ and p0 at (4,3) give t = 0.4 and p = (4,0).
                float t = ((perpX - p0.x) * (l1.z - p0.z) - (perpZ - p0.z) * (l1.x - p0.x)) / denominator;
                if (t < 0f)
                {
                    p = l1;
                }
                else
                {
                    if (t > 1f)
                    {
                        p = l2;
                    }
                    else
                    {
                        result = true;
                        p.x = l1.x + (l2.x - l1.x) * t;
                        p.z = l1.z + (l2.z - l1.z) * t;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Squared 2D distance from (x, y) to the segment (x1, y1)-(x2, y2). The projection
        /// parameter is clamped to the segment, and a zero-length segment measures to its first
        /// point. Example: segment (0,0)-(10,0) and point (4,3) give 9. Callers compare these
        /// squares without taking a square root.
        /// </summary>
        private float dist3(float x1, float y1, float x2, float y2, float x, float y)
        {
            float px = x - x1;
            float py = y - y1;
            float dx = x2 - x1;
            float dy = y2 - y1;
            float dot = px * dx + py * dy;
            float lengthSq = dx * dx + dy * dy;
            float t = -1f;
            if (lengthSq != 0f)
            {
                t = dot / lengthSq;
            }
            float nearestX;
            float nearestY;
            if (t < 0f)
            {
                nearestX = x1;
                nearestY = y1;
            }
            else
            {
                if (t > 1f)
                {
                    nearestX = x2;
                    nearestY = y2;
                }
                else
                {
                    nearestX = x1 + t * dx;
                    nearestY = y1 + t * dy;
                }
            }
            float offsetX = x - nearestX;
            float offsetY = y - nearestY;
            return offsetX * offsetX + offsetY * offsetY;
        }

        /// <summary>
        /// Keeps AI lights matched to time-of-day events: on for DAWN, SUNSET and NIGHT, off for
        /// DAY. Other values, and player cars, are left alone.
        /// </summary>
        public void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "TimeOfDay" && this.car.Driver != null)
            {
                if (!this.car.Driver.isPlayer)
                {
                    if (data == "DAWN" || data == "SUNSET" || data == "NIGHT")
                    {
                        this.car.lightSwitch = true;
                        return;
                    }
                }
                if (!this.car.Driver.isPlayer && data == "DAY")
                {
                    this.car.lightSwitch = false;
                }
            }
        }

        /// <summary>
        /// A NewLap event naming this AI driver triggers a full PitWork, component repairs
        /// included.
        /// </summary>
        public void ProcessRaceEvent(string eventName, string data)
        {
            if (eventName == "NewLap" && this.driver != null && data == this.driver.Name && !this.driver.isPlayer)
            {
                this.PitWork(true);
            }
        }

        /// <summary>
        /// Tops up an AI car. Fuel below 10 gets 15 more. Oil below 90%, or with a modifier below
        /// 0.9, is refilled to maximum with modifier 0.9, and water is raised to 90%. Every tire's
        /// modifier is floored at 0.7 and Refill(-1) is called. A full update also lifts worn
        /// components to fixed levels, each only when below its threshold, so better parts are
        /// untouched.
        /// </summary>
        public void PitWork(bool fullupdate = true)
        {
            if (this.car.fuel != null && this.car.fuel.Amount < 10f)
            {
                this.car.fuel.Amount += 15f;
            }
            if (this.car.oil != null)
            {
                if (this.car.oil.Amount < this.car.oil.MaxAmount * 0.9 || this.car.oil.Modifier < 0.9)
                {
                    this.car.oil.Amount = this.car.oil.MaxAmount;
                    this.car.oil.Modifier = 0.9f;
                }
            }
            if (this.car.water != null && this.car.water.Amount < this.car.water.maxAmount * 0.9)
            {
                this.car.water.Amount = this.car.water.maxAmount * 0.9f;
            }
            if (this.car.tires != null && this.car.tires.Count != 0)
            {
                foreach (Tire tire in this.car.tires)
                {
                    if (tire.Modifier < 0.7f)
                    {
                        tire.Modifier = 0.7f;
                    }
                    tire.Refill(-1f);
                }
            }
            if (fullupdate)
            {
                // Thresholds and restored values differ per component: body below 0.9 becomes
                // 0.95, air filter below 0.8 becomes 0.9, brakes below 0.8 become 0.9, and the
                // clutch plate below 0.8 is set to 0.8.
                if (this.car.body != null && this.car.body.Modifier < 0.9f)
                {
                    this.car.body.Modifier = 0.95f;
                }
                if (this.car.airfilter != null && this.car.airfilter.Modifier < 0.8f)
                {
                    this.car.airfilter.Modifier = 0.9f;
                }
                if (this.car.motor != null && this.car.motor.Modifier < 0.9f)
                {
                    this.car.motor.Modifier = 0.9f;
                }
                if (this.car.ignition != null && this.car.ignition.Modifier < 0.9f)
                {
                    this.car.ignition.Modifier = 0.9f;
                }
                if (this.car.gearBox != null && this.car.gearBox.Modifier < 0.9f)
                {
                    this.car.gearBox.Modifier = 0.9f;
                }
                if (this.car.steering != null && this.car.steering.Modifier < 0.9f)
                {
                    this.car.steering.Modifier = 0.9f;
                }
                if (this.car.clutchPlate != null && this.car.clutchPlate.Modifier < 0.8f)
                {
                    this.car.clutchPlate.Modifier = 0.8f;
                }
                if (this.car.brakes != null && this.car.brakes.Count != 0)
                {
                    foreach (Brake brake in this.car.brakes)
                    {
                        if (brake.Modifier < 0.8f)
                        {
                            brake.Modifier = 0.9f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears forces and controls and puts the car in first gear. For AI cars it also restores
        /// parts below modifier 0.7 to 0.88 (Electric, Hull, Cooling) or 0.8, refills water and
        /// oil, and sets motor, water, oil and radiator temperatures to 85.
        /// </summary>
        private void FixCar()
        {
            if (this.car != null)
            {
                this.car.RemoveForces();
                this.car.acceleration = 0f;
                this.car.handbrake = 0f;
                this.car.SteerAngle = 0f;
                this.car.Gear = 1;
                if (!this.car.Driver.isPlayer)
                {
                    foreach (VComp vcomp in this.car.parts)
                    {
                        if (vcomp.Modifier < 0.7f)
                        {
                            vcomp.Modifier = ((vcomp.subsystem == SubSystem.Electric || vcomp.subsystem == SubSystem.Hull || vcomp.subsystem == SubSystem.Cooling) ? 0.88f : 0.8f);
                        }
                        if (vcomp.Id == VComponent.Motor)
                        {
                            ((Motor)vcomp).temperature = 85f;
                        }
                        else
                        {
                            if (vcomp.Id == VComponent.Water)
                            {
                                Water water = (Water)vcomp;
                                water.Amount = water.maxAmount;
                                water.temperature = 85f;
                            }
                            else
                            {
                                if (vcomp.Id == VComponent.Oil)
                                {
                                    Oil oil = (Oil)vcomp;
                                    oil.Amount = oil.MaxAmount;
                                    oil.temperature = 85f;
                                }
                                else
                                {
                                    if (vcomp.Id == VComponent.Radiator)
                                    {
                                        ((Radiator)vcomp).temperature = 85f;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Editor view of the steering target. The sphere is blue when following, red while a pass
        /// side is chosen, and yellow while waiting, which wins over red. A red line links the car
        /// to its point on the midline.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (this.car != null && this.mode != AIMode.Player && this.mode != AIMode.Reset && this.driver != null)
            {
                Gizmos.color = Color.blue;
                if (this.driver.overtakeLeft || this.driver.overtakeRight)
                {
                    Gizmos.color = Color.red;
                }
                if (this.overtakeWait)
                {
                    Gizmos.color = Color.yellow;
                }
                Gizmos.DrawSphere(TerrainTools.GetGroundPosition(this.targetPointPos), 0.5f);
                Gizmos.color = Color.red;
                Gizmos.DrawLine(this.car.transform.position, this.driver.positionOnMidline);
            }
        }
    }
}
