/*
 * Per-waypoint data for vehicle AI: driving hints set on the component, recorded steering, brake,
 * accelerator and speed values, and fields left out of saving.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.Vehicle
{
	public class AIWaypoint : MonoBehaviour {
		public float speed = -1;
		public float lookAhead = -1;
		public float brake;
		public bool rightCurve;
		public bool leftCurve;
		public bool noOvertake;
		/// <summary>
		/// FormerlySerializedAs lets data saved under the old field names load into the renamed
		/// fields.
		/// </summary>
		[FormerlySerializedAs("steering")]
		public float recordedSteering;
		[FormerlySerializedAs("brakeValue")]
		public float recordedBrake;
		[FormerlySerializedAs("accelerator")]
		public float recordedAccelerator;
		[FormerlySerializedAs("suggestedSpeed")]
		public float recordedSpeed;
		[HideInInspector] public int index;
		[HideInInspector] public AIWaypoint nextBrakepoint;		
		/// <summary>
		/// These are not saved, so they start at 0 when loaded.
		/// </summary>
		[NonSerialized] public float positionOnTrack;
		[NonSerialized] public float distanceFromMidline;
	}
}
