/*
 * Stores a byPassValve flag and a bypassLimit of 0.7 by default, and returns its detailed info
 * text unchanged.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class StagePipe : VComp
    {
        public bool byPassValve;
        public float bypassLimit = 0.7f;

        //------------------------------------------------------------------------
        public override string GetDetailedInfo(string str)
        {
            return str;
        }
    }
}
