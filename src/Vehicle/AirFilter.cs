/*
 * Scales the engine's airflow each physics step by a damage curve of the filter's wear modifier,
 * which is slowly reduced in proportion to motor rpm. Init needs a Carburetor on the car, or the
 * filter stays uninitialised and FixedUpdate does nothing. The filter accepts only carburetors,
 * and a V-type filter accepts only V6 or V8 distributions.
 */
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class AirFilter : VComp
	{
		public bool forV;

		public float airFlow;

		public AnimationCurve damageCurve;

		private VTimer timer;

		private Carburetor carburetor;

		private float maxFlow;

		public float performanceRate = 1f;

		public float cfm = 1000f;

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				timer = new VTimer(2000);
				carburetor = (Carburetor)car.Get(VComponent.Carburetor);
				if (carburetor == null)
				{
					inited = false;
				}
			}
		}

		private void FixedUpdate()
		{
			if (!inited)
			{
				return;
			}
			// Tick airfilter 's modifier value with timer.
			if (timer.Tick() && car.oldFrame.rpmMotor > 0f && modifier > 0.1f)
			{
				// With rpm 3000 and a fixed step of 0.02 s, each tick lowers the modifier by 3000
				// × 3e-7 × 0.02 × 60 = 0.00108. Wear stops once the modifier is 0.1 or lower.
				modifier -= (car.oldFrame.rpmMotor * 0.0000003f) * Time.fixedDeltaTime * 60f;
			}

			// Multiplies whatever airflow is already in the new frame and writes the result back.
			airFlow = car.newFrame.airFlow * damageCurve.Evaluate(modifier);

			// Update the airFlow value in the vehicle's frame
			car.newFrame.airFlow = airFlow;
		}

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

		public override VProp GetProp()
		{
			return base.GetProp();
		}

		public override string GetDetailedInfo(string str)
		{
			str = str.Replace("[enginetype]", GetLabelForDetailedInfo($"enginetype.{(forV ? "v" : "inline")}"));
			// A rate of 1.15 shows as "15%", and a rate of exactly 1 shows "-".
			str = str.Replace("[performance]", (performanceRate == 1f) ? "-" : $"{(performanceRate - 1f) * 100f:F0}%");
			str = str.Replace("[cfm]", $"{cfm:F1}");
			return str;
		}

		protected override Compatibility InternalCheckCompatibility(VComp comp)
		{
			if (comp.Id == VComponent.Carburetor)
			{
				Carburetor carb = (Carburetor)comp;
				// Only V filters are restricted here, so an inline filter accepts a carburetor of
				// any distribution.
				if (forV && carb.distribution != Motor.Distributions.V6 && carb.distribution != Motor.Distributions.V8)
				{
					return Compatibility.Distribution;
				}
				return Compatibility.Compatible;
			}
			return Compatibility.Incompatible;
		}
	}
}
