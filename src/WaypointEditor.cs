/*
 * Component holding a static version string and a closed flag that defaults to true.
 */
using UnityEngine;

namespace JALVIVIK
{
    	namespace DirtyRace
    	{
        	public class WaypointEditor : MonoBehaviour
        	{
				public static string version = "WaypointEditor v0.2.0";

				public bool closed = true;
        	}
    	}
}
