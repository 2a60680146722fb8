namespace JALVIVIK.DirtyRace
{
	using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
	using System;
	using UnityEngine;
	[Serializable]//not meant to be serialized, just to be easy to debug
	public class PedalAnimationData
	{
		private float pressValue = 0f;

		/// <summary>
		/// Hysteresis: Pressed turns on at 0.125 and off below 0.0125. In between, it keeps its
		/// last value.
		/// </summary>
		public float PressValue
		{
			get { return pressValue; }
			set
			{
				if (value >= PressTreshold)
					//if value exceeds treshold, then pressed, if goes under the margin
					//then value is released (pressed = false)
				{
					Pressed = true;
				}
				else if (value < PressValueMargin)
				{
					Pressed = false;
				}
				pressValue = value;
			}
		}

		public bool Pressed { get; private set; } = false;
		public IKGoal IKGoal { get; set; } = null;
		public Transform PedalTransform { get; set; } = null;
		public float PressValueMargin { get; set; } = 0.025f * 0.5f;
		public float PressTreshold { get; set; } = 0.5f * 0.25f;

	}
}
