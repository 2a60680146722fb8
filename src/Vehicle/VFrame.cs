/*
 * Holds one snapshot of a simulated vehicle's state as public fields. It covers the controls,
 * engine and air intake, ignition and electrics, and the rpm, torque and braking torque of each
 * driveline stage from motor through clutch, gearbox, differential and drive shaft to the four
 * hubs and suspensions. Its only logic is Clear, which the constructor calls to reset the values,
 * and ToString, which formats a sectioned text dump with a Unity rich-text color tag on the frame
 * number. Other code fills the fields, and nothing here checks their units or ranges.
 */
using UnityEngine;
using JALVIVIK.SurfaceMapLegacy;

namespace JALVIVIK.Vehicle
{
    public class VFrame
    {
        /// <summary>
        /// Printed only in the ToString header. Clear leaves both names unchanged.
        /// </summary>
        public string carName;
        public string driverName;

        /// <summary>
        /// Clear sets this to Stop. ToString prints it under CAR and again as state under MOTOR.
        /// </summary>
        public MotorState stateMotor;
        public bool isGrounded;
        public bool isUpside;
        public bool isAutoclutchOn;
        /// <summary>
        /// Clear resets this to DIRT.
        /// </summary>
        public SurfaceType surfaceType;

        /// <summary>
        /// Each modifier is printed in its own ToString section: engine under MOTOR, carb under
        /// CARB, ignition under IGNITION, clutch under CLUTCH and starter under STARTER.
        /// </summary>
        public float modifierEngine;
        public float modifierCarb;
        public float modifierIgnition;
        public float modifierClutch;
        public float modifierStarter;

        public float steering;
        public float acceleration;
        /// <summary>
        /// Both are printed under CAR, but Clear does not reset them, so a cleared frame keeps the
        /// last values.
        /// </summary>
        public float speed;
        public float wheelSpeed;
        /// <summary>
        /// Clear sets gear to 1. The CAR line prints the raw number, while GBOX casts it to
        /// GearBox.Gears.
        /// </summary>
        public int gear;
        public float ratioGear;
        public float ratioDiff;

        public float clutch;
        public float brake;
        public float handbrake;

        public float fuelAmount;
        public float fuelEconomy;
        /// <summary>
        /// Neither reset by Clear nor printed by ToString.
        /// </summary>
        public float fuelPerformance;

        public float cfmTurbo;

        public float loadMotor;
        public float loadTurbo;
        public float loadSupercharger;

        public float throttleCarb;
        public float mixtureCarb;

        /// <summary>
        /// airIntakeFlow and airReqFlow appear in the dump as airIntakeCFM and reqCFM. airFlow is
        /// printed under both AIR and CARB.
        /// </summary>
        public float airFlow;
        public float airCarb;
        public float airFlowMotor;
        public float airOutFlowMotor;
        public float airBrakeMotor;
        public float airBoost;
        public float airIntakeFlow;
        public float airReqFlow;

        public float rpmStarter;

        public float rpmMotor;
        public float rpmMotorLimited;
        /// <summary>
        /// ToString labels rpmMotorMax as rpmMax and rpmMotorLimited as rpmLimited. rpmMotorBest
        /// and rpmFlywheelStep are not printed.
        /// </summary>
        public float rpmMotorMax;
        public float rpmMotorBest;
        public float rpmMotorStep;
        public float rpmFlywheelStep;

        public float rpmClutch;
        public float rpmClutchFree;

        public float rpmGBox;
        public float rpmDBox;
        public float rpmDShaft;

        /// <summary>
        /// Per-wheel fields share the suffixes FR, FL, RR and RL. Each set is printed one line per
        /// suffix in the HUBS, SUSPENSIONS or BRAKES section.
        /// </summary>
        public float rpmHubFR;
        public float rpmHubFL;
        public float rpmHubRR;
        public float rpmHubRL;

        public float rpmSuspensionFR;
        public float rpmSuspensionFL;
        public float rpmSuspensionRR;
        public float rpmSuspensionRL;

        /// <summary>
        /// Printed under DBOX as rpmReference and as the slow/fast wheel rpm pair.
        /// </summary>
        public float rpmDiffReference;
        public float rpmSlowWheel;
        public float rpmFastWheel;

        /// <summary>
        /// Printed as limiterON under MOTOR. It is separate from rpmMotorLimited, which the dump
        /// labels rpmLimited.
        /// </summary>
        public bool rpmLimited;

        public float powerFreeMotor;
        public float powerMotor;
        public float powerStarter;

        /// <summary>
        /// torqueNet and torqueMotor appear as netTorque and torque under MOTOR, and
        /// torqueReflected appears as reflectedTorque under CLUTCH.
        /// </summary>
        public float torqueMotor;
        public float torqueNet;
        public float torqueFlywheel;
        public float torqueClutch;
        public float torqueReflected;
        public float torqueGBox;
        public float torqueDBox;
        public float torqueDShaft;
        public float torqueHubFR;
        public float torqueHubFL;
        public float torqueHubRR;
        public float torqueHubRL;
        public float torqueSuspensionFR;
        public float torqueSuspensionFL;
        public float torqueSuspensionRR;
        public float torqueSuspensionRL;

        public float frictionMotor;

        /// <summary>
        /// Each brake line prints the wheel's value beside the one shared brakeTorque, as
        /// "brake:value / brakeTorque".
        /// </summary>
        public float brakeFL;
        public float brakeFR;
        public float brakeRL;
        public float brakeRR;

        public float tempBrakeFL;
        public float tempBrakeFR;
        public float tempBrakeRL;
        public float tempBrakeRR;

        public float brakeTorque;

        /// <summary>
        /// Braking torque per driveline stage. The dump labels these motorBrake in every section
        /// except MOTOR, where brakeTorqueMotor is labeled brakeTq.
        /// </summary>
        public float brakeTorqueMotor;
        public float brakeTorqueClutch;
        public float brakeTorqueGBox;
        public float brakeTorqueDBox;
        public float brakeTorqueDShaft;
        public float brakeTorqueHubFR;
        public float brakeTorqueHubFL;
        public float brakeTorqueHubRR;
        public float brakeTorqueHubRL;

        /// <summary>
        /// Printed as brake on each hub line, after that hub's motorBrake value.
        /// </summary>
        public float brakeHubFR;
        public float brakeHubFL;
        public float brakeHubRR;
        public float brakeHubRL;
        public float brakeTorqueSuspensionFR;
        public float brakeTorqueSuspensionFL;
        public float brakeTorqueSuspensionRR;
        public float brakeTorqueSuspensionRL;

        public float timingIgnition;

        public float currentIgnition;
        public bool switchIgnition;
        public bool switchStarter;

        /// <summary>
        /// Only the ignition and starter values are printed, as consuption. The generator and
        /// battery consumption and amper values, and levelBattery, are reset by Clear but never
        /// printed.
        /// </summary>
        public float actualConsumptionGenerator;
        public float actualConsumptionBattery;
        public float actualConsumptionIgnition;
        public float actualConsumptionStarter;

        public float amperGenerator;
        public float amperIgnition;
        public float amperBattery;
        public float amperStarter;

        public float spinClutch;

        public float levelBattery;
        public bool isRunningMotor;

        public float tempMotor;
        public float tempWater;
        public float tempAir;
        public float tempAirMotorIntake;

        /// <summary>
        /// Clear resets shiftClutch but not needsShift, so a cleared frame keeps the last shift
        /// request. needsShift is printed as needsSHift under GBOX.
        /// </summary>
        public float shiftClutch;
        public bool needsShift;

        /// <summary>
        /// Shown in the ToString header. Clear sets it to 0, and nothing in this class advances it.
        /// </summary>
        public uint frameCounter;

        /// <summary>
        /// Running Clear gives a new frame the same values as a reset one. Without it, gear,
        /// rpmMotorMax and rpmMotorLimited would start at 0 and surfaceType at its type default.
        /// </summary>
        public VFrame()
        {
            Clear();
        }

        /// <summary>
        /// Resets every field except carName, driverName, speed, wheelSpeed, fuelPerformance and
        /// needsShift, which keep their values.
        /// </summary>
        public void Clear()
        {
            frameCounter = 0;
            stateMotor = MotorState.Stop;
            isGrounded = false;
            isUpside = false;
            surfaceType = SurfaceType.DIRT;

            modifierCarb = 0;
            modifierEngine = 0;
            modifierIgnition = 0;
            modifierClutch = 0;
            modifierStarter = 0;
            isRunningMotor = false;
            switchIgnition = false;
            switchStarter = false;
            isAutoclutchOn = false;

            steering = 0;
            acceleration = 0;
            clutch = 0;
            gear = 1;
            ratioGear = 0;
            ratioDiff = 0;
            brake = 0;
            handbrake = 0;
            fuelAmount = 0;
            fuelEconomy = 0;

            powerMotor = 0;
            powerFreeMotor = 0;
            powerStarter = 0;

            loadMotor = 0;
            loadTurbo = 0;
            loadSupercharger = 0;

            airBoost = 0;

            airFlowMotor = 0;
            airOutFlowMotor = 0;

            airIntakeFlow = 0;
            airReqFlow = 0;


            tempMotor = 0;
            tempWater = 0;
            tempAir = 0;
            tempAirMotorIntake = 0;

            spinClutch = 0;

            timingIgnition = 0;
            currentIgnition = 0;

            actualConsumptionGenerator = 0;
            actualConsumptionBattery = 0;
            actualConsumptionIgnition = 0;
            actualConsumptionStarter = 0;
            amperGenerator = 0;
            amperIgnition = 0;
            amperBattery = 0;
            amperStarter = 0;
            levelBattery = 0;

            airFlow = 0;

            cfmTurbo = 0;

            throttleCarb = 0;
            mixtureCarb = 0;

            airCarb = 0;

            airBrakeMotor = 0;

            rpmStarter = 0;

            // Set to 1 rather than 0, so a ratio such as rpmMotor / rpmMotorMax on a cleared frame
            // is 0 / 1 = 0 and not a division by zero.
            rpmMotorMax = 1;
            rpmMotorLimited = 1;
            rpmMotor = 0;
            rpmMotorBest = 0;
            rpmMotorStep = 0;
            rpmFlywheelStep = 0;

            rpmClutch = 0;
            rpmClutchFree = 0;
            rpmGBox = 0;
            rpmDBox = 0;
            rpmDShaft = 0;

            rpmHubFR = 0;
            rpmHubFL = 0;
            rpmHubRR = 0;
            rpmHubRL = 0;

            rpmSuspensionFR = 0;
            rpmSuspensionFL = 0;
            rpmSuspensionRR = 0;
            rpmSuspensionRL = 0;
            rpmDiffReference = 0;
            rpmSlowWheel = 0;
            rpmFastWheel = 0;

            rpmLimited = false;

            torqueMotor = 0;
            torqueNet = 0;
            torqueFlywheel = 0;
            torqueClutch = 0;
            torqueReflected = 0;
            torqueGBox = 0;
            torqueDBox = 0;
            torqueDShaft = 0;
            torqueHubFR = 0;
            torqueHubFL = 0;
            torqueHubRR = 0;
            torqueHubRL = 0;

            torqueSuspensionFR = 0;
            torqueSuspensionFL = 0;
            torqueSuspensionRR = 0;
            torqueSuspensionRL = 0;
            frictionMotor = 0;

            brakeFL = 0;
            brakeFR = 0;
            brakeRL = 0;
            brakeRR = 0;

            tempBrakeFL = 0;
            tempBrakeFR = 0;
            tempBrakeRL = 0;
            tempBrakeRR = 0;

            brakeTorque = 0;
            brakeTorqueMotor = 0;
            brakeTorqueClutch = 0;
            brakeTorqueGBox = 0;
            brakeTorqueDBox = 0;
            brakeTorqueDShaft = 0;
            brakeTorqueHubFR = 0;
            brakeTorqueHubFL = 0;
            brakeTorqueHubRR = 0;
            brakeTorqueHubRL = 0;

            brakeHubFR = 0;
            brakeHubFL = 0;
            brakeHubRR = 0;
            brakeHubRL = 0;
            brakeTorqueSuspensionFR = 0;
            brakeTorqueSuspensionFL = 0;
            brakeTorqueSuspensionRR = 0;
            brakeTorqueSuspensionRL = 0;

            tempMotor = 0;
            tempWater = 0;

            shiftClutch = 0;
        }
        /// <summary>
        /// Builds the dump by string concatenation, one section per subsystem, always in the same
        /// order. Each Format string must keep its placeholders in step with its arguments, since a
        /// placeholder index beyond the argument list throws FormatException. Not every field is
        /// printed.
        /// </summary>
        public override string ToString() {
            string s = "";
            // The color tag is Unity rich text and shows as literal text wherever rich text is
            // off.
            s += string.Format("FRAME <color=orange>{0}</color>  DATA\n", frameCounter);
            s += string.Format("\n=== {0}  {1} ===\n", carName, driverName);
            // acc and hbrake are the labels for acceleration and handbrake.
            s += string.Format("\n=== CAR ===\n speed:{0} wheelSpeed:{1}  gear:{2} stateMotor:{3} isGrounded:{4} isUpside:{5} surfaceType:{6} acc:{7} brake:{8} hbrake:{9}",
                speed, wheelSpeed, gear, stateMotor, isGrounded, isUpside, surfaceType, acceleration, brake, handbrake);
            s += string.Format("\n=== FUEL ===\n amount:{0}", fuelAmount);
            s += string.Format("\n=== AIR ===\n airIntakeCFM:{0} reqCFM:{1} airFlow:{2}  motor actualFlow:{3} motor actualOutFlow{4} boost:{5} tempAir:{6} tempAirMotorIntake:{7} ",
                airIntakeFlow, airReqFlow, airFlow, airFlowMotor, airOutFlowMotor, airBoost, tempAir, tempAirMotorIntake);
            s += string.Format("\n=== CARB ===\n mixture:{0} throttle:{1} air:{2} airFlow:{3} modifier:{4}", mixtureCarb, throttleCarb, airCarb, airFlow, modifierCarb);
            s += string.Format("\n=== IGNITION ===\n switchIgnition:{0} timingIgnition:{1}  amper:{2} current:{3}  consuption:{4}  modifier:{5}",
                switchIgnition, timingIgnition, amperIgnition, currentIgnition, actualConsumptionIgnition, modifierIgnition);
            s += string.Format("\n=== STARTER ===\n switchStarter:{0} rpm:{1} amper:{2} consuption:{3} power:{4} modifierStarter:{5}",
                switchStarter, rpmStarter, amperStarter, actualConsumptionStarter, powerStarter, modifierStarter);
            s += string.Format("\n=== MOTOR ===\n state:{0} rpm:{1}, rpmMax:{2} rpmLimited:{3} rpmStep:{4}\n netTorque:{5} torque:{6} flywheelTq:{7} brakeTq:{8}  power:{9}  freePower:{10}\n fuelEco:{11} isRunning:{12} load:{13} actualFlow:{14} actualOutFlow:{15} limiterON:{16} modifier:{17}",
                stateMotor, rpmMotor, rpmMotorMax, rpmMotorLimited, rpmMotorStep, torqueNet, torqueMotor, torqueFlywheel, brakeTorqueMotor, powerMotor, powerFreeMotor, fuelEconomy, isRunningMotor, loadMotor, airFlowMotor, airOutFlowMotor, rpmLimited, modifierEngine);
            // useClutch prints the clutch input, spin prints spinClutch, and rpmFree prints
            // rpmClutchFree.
            s += string.Format("\n=== CLUTCH ===\n rpm:{0}, reflectedTorque:{1} torque:{2}, motorBrake:{3} shift:{4} rpmFree:{5}  spin:{6} autoClutch:{7} useClutch:{8} modifier:{9}", 
                rpmClutch, torqueReflected, torqueClutch, brakeTorqueClutch, shiftClutch, rpmClutchFree, spinClutch, isAutoclutchOn, clutch, modifierClutch);
            // The cast shows gear by its GearBox.Gears member name when one matches, and otherwise
            // as a number.
            s += string.Format("\n=== GBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2}, gear:{3} ratio:{4}, needsSHift:{5}", rpmGBox, torqueGBox, brakeTorqueGBox, (GearBox.Gears)gear, ratioGear, needsShift);
            s += string.Format("\n=== DBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2} ratio:{3} rpmReference:{4} wheel's rpm (slow/fast): {5}/{6} ", rpmDBox, torqueDBox, brakeTorqueDBox, ratioDiff, rpmDiffReference, rpmSlowWheel, rpmFastWheel);
            s += "\n=== BRAKES ===\n";
            s += string.Format("BRAKE_FR brake:{0} / {1} temp:{2}C\n", brakeFR, brakeTorque, tempBrakeFR);
            s += string.Format("BRAKE_FL brake:{0} / {1} temp:{2}C\n", brakeFL, brakeTorque, tempBrakeFL);
            s += string.Format("BRAKE_RR brake:{0} / {1} temp:{2}C\n", brakeRR, brakeTorque, tempBrakeRR);
            // The last line of each per-wheel section has no trailing newline; the next section's
            // leading newline separates them.
            s += string.Format("BRAKE_RL brake:{0} / {1} temp:{2}C", brakeRL, brakeTorque, tempBrakeRL);

            s += "\n=== HUBS ===\n";
            s += string.Format("HUB_FR rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubFR, torqueHubFR, brakeTorqueHubFR, brakeHubFR);
            s += string.Format("HUB_FL rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubFL, torqueHubFL, brakeTorqueHubFL, brakeHubFL);
            s += string.Format("HUB_RR rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}\n", rpmHubRR, torqueHubRR, brakeTorqueHubRR, brakeHubRR);
            s += string.Format("HUB_RL rpm:{0}, torque:{1}, motorBrake:{2} brake:{3}", rpmHubRL, torqueHubRL, brakeTorqueHubRL, brakeHubRL);
            s += "\n=== SUSPENSIONS ===\n";
            s += string.Format("SUSPENSION_FR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFR, torqueSuspensionFR, brakeTorqueSuspensionFR);
            s += string.Format("SUSPENSION_FL rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFL, torqueSuspensionFL, brakeTorqueSuspensionFL);
            s += string.Format("SUSPENSION_RR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionRR, torqueSuspensionRR, brakeTorqueSuspensionRR);
            s += string.Format("SUSPENSION_RL rpm:{0}, torque:{1}, motorBrake:{2}", rpmSuspensionRL, torqueSuspensionRL, brakeTorqueSuspensionRL);
            s += "\n-------------------  FRAME END -------------------\n";
            return s;
        }
    }
}
