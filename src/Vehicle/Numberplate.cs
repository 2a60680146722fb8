/*
 * Number plate part that, during Init, reads the plate text from the car's Stats component. It
 * strips surrounding double quotes, keeps at most 11 characters and writes the result to the
 * TextMesh on the "logo" child.
 */
using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Numberplate : VComp
    {
        string logoText = "";
        public string LogoText
        {
            get { return logoText; }
            set
            {
                var text = value;
                // Text longer than 11 characters keeps only its first 11, so a 14-character plate
                // loses its last 3.
                if (text.Length > 11) text = text.Substring(0, 11);
                logoText = text;
            }
        }

        // ----------------------------------------------
        public override void Init()
        {
            base.Init();

            // Returns here when base initialisation left inited false, so the plate text and the
            // label stay unchanged.
            if (!inited) return;

            var stats = (Stats)car.Get("Stats", "Root");
            if (stats != null) LogoText = stats.NumberPlate.Trim('"');

            var logo = VFactory.FindChild(transform, "logo");
            if (logo != null)
            {
                var label = logo.GetComponent<TextMesh>();
                if (label != null)
                    label.text = LogoText;
            }
        }

        // ----------------------------------------------------------------------------
        public override void SetProp(VProp newProp)
        {
            try
            {
                base.SetProp(newProp);
            }
            catch (Exception)
            {
            }
        }

        // ----------------------------------------------
        public override VProp GetProp()
        {
            return base.GetProp();
        }
    }
}
