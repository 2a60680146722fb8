/*
 * Plain data component: serialized waypoint interval, car name, lap time, track name, build
 * version and reverse-direction flag, with no logic.
 */
using UnityEngine;

namespace JALVIVIK
{
    	namespace DirtyRace
    	{
        	public class WaypointStats : MonoBehaviour
        	{
				public float waypointInterval;
				public string carName = "";
				public string laptime = "";
				public string trackName = "";
				public string buildVersion = "";
				public bool reverseDirection;
        	}
    	}
}
