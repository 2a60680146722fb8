/*
 * Anti-roll bar whose strength is its clamped base value scaled by the wear modifier.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class AntiRollBar : VComp
	{
		public bool isFront;

		public float antiRollValue = 1.3f;

		public static float MaxAntirollValue = 7f;

		public float Power => antiRollValue * modifier;

		public override void Init()
		{
			base.Init();
			// Clamps the value to the range 1 to 7, so 0.5 becomes 1.
			antiRollValue = Mathf.Clamp(antiRollValue, 1f, MaxAntirollValue);
		}

		public override string GetDetailedInfo(string str)
		{
			// A value of 1.3 shows as "13".
			str = str.Replace("[diameter]", Mathf.Round(antiRollValue * 10).ToString());
			return str;
		}
	}
}
