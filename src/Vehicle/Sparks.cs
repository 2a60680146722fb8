/*
 * Part whose inherited modifier drops while the motor temperature is 300 or more, and which shows
 * its performance rate as a percentage in info text. Init needs a Motor; without one the part
 * stays uninitialised and FixedUpdate does nothing.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Sparks : VComp
    {
        Motor motor;
        VTimer timer;

        public float performanceRate = 1f;

        //------------------------------------------------------------------------

        // ----------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            timer = new VTimer(100);

            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");

                if (motor == null)
                    inited = false;
            }
        }

        // ----------------------------------------------------------------------
        void FixedUpdate()
        {
            if (!inited) return;

            if (timer.Tick())
            {
                if (motor.temperature >= 300 && modifier > maxDamage)
                {
                    // On each tick the loss is tied to the fixed step length, and it stops once
                    // the modifier reaches maxDamage or below.
                    modifier -= 0.06f * Time.fixedDeltaTime;
                }
            }
        }

        //------------------------------------------------------------------------
        public override string GetDetailedInfo(string str)
        {
            str = str.Replace("[performance]", performanceRate==1 ? "-" : string.Format("{0:F0}%", (performanceRate-1) * 100.0f));
            return str;
        }
    }
}
