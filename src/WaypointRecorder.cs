/*
 * Declares a MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;

namespace JALVIVIK
{
    	namespace DirtyRace
    	{
        	public class WaypointRecorder : MonoBehaviour
        	{
        	}
    	}
}
