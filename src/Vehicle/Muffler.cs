/*
 * Muffler part that mirrors its 3D mesh on left-side mounts, wears down slowly while the engine
 * turns, and fills the muffler-type and performance placeholders in its info text. Init must run
 * first, because it creates the timer and sets isLeft. Update does nothing until the inherited
 * inited flag is set. Compatibility is checked only against exhaust midpipes, which decide the fit
 * from this muffler's name and brand.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Muffler : VComp
    {
        public float performanceRate = 1f;

        public Vector3 mirroringScale = Vector3.one;
        public Transform TipPosition;

        [HideInInspector] 
        public bool isLeft;
        public bool vertical;
        public bool sideSkirt;

        VTimer timer;

        //------------------------------------------------------------------------

        // ----------------------------------------------------------------------
        public override void Init()
        {
            base.Init();

            timer = new VTimer(2000);

            // Any mount point ending in "L" counts as left and gets mirroringScale. Every other
            // mount point gets a unit scale below.
            isLeft = mountPoint.EndsWith("L");

            // check for mirroring
            var mesh3D = VFactory.FindChild(transform, "3D");
            if (mesh3D != null && mountPoint != null)
                mesh3D.localScale = isLeft ? mirroringScale : Vector3.one;
        }

        // ----------------------------------------------------------------------
        // ----------------------------------------------------------------------
        void Update()
        {
            if (!inited) return;

            // Wear stops once the modifier falls to 0.1 or below. For example, at 3000 RPM each
            // tick removes 3000 × 0.0000003 = 0.0009.
            if (timer.Tick() && car.RPM > 0 && modifier > 0.1f)
            {
                modifier -= car.RPM * 0.0000003f;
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

        // ----------------------------------------------------------------------
        public override string GetDetailedInfo(string str)
        {
            string labelText = "rear";

            labelText = vertical ? "vertical" : labelText;
            // Skirt overrides vertical, and vertical overrides the rear default, because each
            // later assignment replaces the earlier one.
            labelText = sideSkirt ? "skirt" : labelText;

            str = str.Replace("[mufflertype]", GetLabelForDetailedInfo(string.Format("mufflertype.{0}", labelText)));
            // A rate of exactly 1 shows "-". Any other rate shows its change as a whole percent:
            // 1.15 gives 15% and 0.9 gives -10%.
            str = str.Replace("[performance]", performanceRate == 1 ? "-" : string.Format("{0:F0}%", (performanceRate-1)*100));

            return str;
        }

        // ----------------------------------------------------------------------
        protected override Compatibility InternalCheckCompatibility(VComp comp)
        {
            if (comp.Id == VComponent.ExhaustMidpipe)
            {
                var midpipe = (ExhaustMidpipe)comp;
                // A midpipe that does not fit returns the Midpipe result rather than Incompatible.
                if (midpipe.CheckFit(name, brand.ToString())) return Compatibility.Compatible;
                return Compatibility.Midpipe;
            }
            return Compatibility.Incompatible;
        }
    }
}
