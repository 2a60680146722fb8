/*
 * Sorts vehicle components by where their Id sits in a fixed static list, for sorting APIs that
 * take an IComparer. The constructor flag reverses the order. Only the list position decides the
 * result, so moving an entry in initOrder changes every sort that uses this comparer.
 */
using System;
using System.Collections.Generic;

namespace JALVIVIK.Vehicle
{
    public class VCompComparer : IComparer<VComp>
    {
        /// <summary>
        /// When true, Compare swaps its operands, so sorting runs from the end of initOrder toward
        /// its start.
        /// </summary>
        private bool reverse;
        public VCompComparer(bool reverseOrder = false, bool forSave = false)
        {
            reverse = reverseOrder;
        }
        /// <summary>
        /// Array.IndexOf returns -1 for an Id not in this list, so such components sort ahead of
        /// Frame (index 0), or last when reversed. The field is public, static and mutable, so
        /// assigning a new array changes the order for every instance.
        /// </summary>
        public static VComponent[] initOrder = new VComponent[]
        {
            VComponent.Frame, VComponent.Stats, VComponent.Body, VComponent.Bumper, VComponent.Window, VComponent.Mirror, VComponent.Numberplate, VComponent.Cover,
            VComponent.ExhaustMidpipe, VComponent.Muffler, VComponent.Wing, VComponent.Motor, VComponent.ExhaustManifold, VComponent.StagePipe, VComponent.Oil, VComponent.OilFilter,
            VComponent.AirIntake, VComponent.Carburetor, VComponent.AirFilter, VComponent.Supercharger, VComponent.Turbo, VComponent.Intercooler, VComponent.Starter, VComponent.Fuel,
            VComponent.Steering, VComponent.SteeringWheel, VComponent.Clutch, VComponent.GearBox, VComponent.DriveShaft, VComponent.DifferentialBox, VComponent.AntiRollBar, VComponent.Suspension,
            VComponent.HalfAxle, VComponent.Hub, VComponent.SwayBar, VComponent.Brake, VComponent.Rim, VComponent.Tire, VComponent.Battery, VComponent.Generator, VComponent.Ignition, VComponent.Sparks,
            VComponent.Fusebox, VComponent.Horn, VComponent.DriveBelt, VComponent.HeadLight, VComponent.TailLight, VComponent.Dashboard, VComponent.Speedometer, VComponent.RpmGauge,
            VComponent.WaterTempGauge, VComponent.TireTempGauge, VComponent.MultiGauge, VComponent.OilTempGauge, VComponent.FuelLevelGauge, VComponent.BatteryChargeGauge, VComponent.BatteryLevelGauge,
            VComponent.ClockGauge, VComponent.BoostGauge, VComponent.Radiator, VComponent.Fan, VComponent.Thermostat, VComponent.Water, VComponent.WaterPump, VComponent.Cargo, VComponent.Bed,
            VComponent.Tow, VComponent.None, VComponent.All
        };

        /// <summary>
        /// Returns the difference of the two list positions. For example, Frame (0) against Body
        /// (2) gives -2, so Frame sorts first; reversed, it gives 2. Both arguments must be
        /// non-null, because Id is read directly.
        /// </summary>
        public int Compare(VComp a, VComp b) {
            if (reverse) {
                return Array.IndexOf(initOrder, b.Id) - Array.IndexOf(initOrder, a.Id);
            }
            return Array.IndexOf(initOrder, a.Id) - Array.IndexOf(initOrder, b.Id);
        }
    }
}
