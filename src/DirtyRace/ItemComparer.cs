/*
 * Orders VComp items by their "id" data string, then by their "name" string, then by Modifier from
 * highest to lowest.
 */
using JALVIVIK.Vehicle;
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    internal class ItemComparer : IComparer<VComp>
    {
        public int Compare(VComp a, VComp b)
        {
            string aid = GM.Instance.GetVCompData("id", a);
            string bid = GM.Instance.GetVCompData("id", b);
            int comp = string.Compare(aid, bid);

            if (comp != 0) return comp;

            string aname = GM.Instance.GetVCompData("name", a);
            string bname = GM.Instance.GetVCompData("name", b);
            comp = string.Compare(aname, bname);

            if (comp != 0) return comp;

            // Higher Modifier sorts first, compared in hundredths: a 1.5 and b 1.2 give -30, so a
            // comes first; gaps under 0.005 round to 0 and count as equal.
            return Mathf.RoundToInt((b.Modifier - a.Modifier) * 100f);
        }
    }
}
