/*
 * Each member takes an implicit number from its position, starting with Frame at 0. Inserting or
 * reordering a member therefore renumbers every member after it, which matters wherever the number
 * is stored rather than the name. None and All come last, after every part kind.
 */
namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The kinds of car parts; a part's id.
    /// </summary>
    public enum VComponent
    {
        Frame, Stats, Body, Bumper, Window, Mirror, Numberplate, Cover, ExhaustMidpipe, Muffler, Wing, Motor,
        ExhaustManifold, StagePipe, Oil, OilFilter, AirIntake, Carburetor, AirFilter, Supercharger, Turbo,
        Intercooler, Starter, Fuel, Steering, SteeringWheel, Clutch, GearBox, DriveShaft, DifferentialBox,
        AntiRollBar, Suspension, HalfAxle, Hub, SwayBar, Brake, Rim, Tire, Battery, Generator, Ignition, Sparks,
        Fusebox, Horn, DriveBelt, HeadLight, TailLight, Dashboard, Speedometer, RpmGauge, WaterTempGauge,
        TireTempGauge, MultiGauge, OilTempGauge, FuelLevelGauge, BatteryChargeGauge, BatteryLevelGauge,
        ClockGauge, BoostGauge, Radiator, Fan, Thermostat, Water, WaterPump, Cargo, Bed, Tow, None, All
    }
}
