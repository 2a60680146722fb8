/*
 * Oil filter whose inherited modifier wears down on each timer tick while the engine turns. The
 * wear scales with RPM and the global VFactory.damageFactor and stops once the modifier reaches
 * 0.1 or below. Oil reads this modifier to scale its own wear.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class OilFilter : VComp
    {
        VTimer timer;

        // ----------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            timer = new VTimer(100);
        }


        // ----------------------------------------------------------------------
        void FixedUpdate()
        {
            if (!inited)
                return;

            if (timer.Tick() && car.RPM > 0 && modifier > 0.1f)
            {
                // For example, 4000 RPM with a damage factor of 1 removes 0.00004 per tick.
                modifier -= car.RPM * 0.00000001f * VFactory.damageFactor;
            }
        }

        // ----------------------------------------------------------------------
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch
            {
            }
        }

        // ----------------------------------------------------------------------
        public override VProp GetProp()
        {
            return base.GetProp();
        }
    }
}
