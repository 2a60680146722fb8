/*
 * Simulates a car battery on a fixed physics step and publishes its charge level, current and
 * consumption ratio to the car's new frame. Available amperage and voltage follow from charge
 * level and wear. With no generator, the battery meets the demand of the car's electric components
 * and drains. With a generator, the charge moves up or down with the generator's charge rate. Only
 * the charge level is saved and restored through props.
 */
using System.Collections.Generic;
using UnityEngine;
namespace JALVIVIK.Vehicle
{
	public class Battery : VComp
	{
		[SerializeField]
		private float fullchargetime = 21600f; // 6 hour

		[SerializeField]
		private float chargeLevel = 1f;

		[SerializeField]
		private float maxAmper = 650f;

		[SerializeField]
		private float currentAmper = 650f;

		private Generator generator;

		private float volt = 13.5f;

		[SerializeField]
		private float ah = 55f;

		private float voltage = 12f;

		private float actualConsumptionRatio;

		private VTimer timer;

		private List<VComp> electricComponents = new List<VComp>();

		public float ChargeLevel
		{
			get
			{
				return chargeLevel;
			}
			set
			{
				chargeLevel = value;
			}
		}

		public float MaxAmper
		{
			get
			{
				return maxAmper;
			}
			set
			{
				maxAmper = value;
			}
		}

		public float CurrentAmper
		{
			get
			{
				return currentAmper;
			}
			set
			{
				currentAmper = value;
			}
		}

		public float ActualConsumptionRatio => actualConsumptionRatio;

		public float Volt
		{
			get
			{
				return volt;
			}
			set
			{
				volt = value;
			}
		}

		public float Ah
		{
			get
			{
				return ah;
			}
			set
			{
				ah = value;
			}
		}

		public override void Init()
		{
			base.Init();
			if (inited)
			{
				generator = (Generator)car.Get(VComponent.Generator);
				electricComponents = car.GetComponentsByType("Electric");
				timer = new VTimer(100);
				// Publishes the starting values right away, before the first physics step.
				UpdateFrame(car.newFrame);
			}
		}

		private void FixedUpdate()
		{
			if (!inited)
			{
				return;
			}
			if (timer.Tick() && modifier > 0.1f)
			{
				modifier -= 0.000000001f * Time.fixedDeltaTime * 60f;
			}
			// With maxAmper 650, chargeLevel 0.5 and modifier 1, currentAmper is 325 and volt is 9
			// + 0.5 × 4 = 11.
			currentAmper = maxAmper * chargeLevel * modifier;
			volt = 9f + (currentAmper / maxAmper) * 4f;
			// Consumption is recalculated only on this path. When a generator is present,
			// actualConsumptionRatio keeps its last value.
			if (generator == null)
			{
				CalculateConsumptionRatio();
				UpdateFrame(car.newFrame);
				return;
			}
			// This fixed step does not depend on Time.fixedDeltaTime.
			float timeStep = 2.0f / 60f;
			volt += generator.ChargeRate / generator.MaxAmper * 5f;
			if (generator.ChargeRate > 0f && chargeLevel < 1f)
			{
				// The gain is scaled by (1 − chargeLevel), so charging slows as the level nears 1.
				chargeLevel += modifier * (generator.ChargeRate * (1f - chargeLevel) / generator.MaxAmper) * (timeStep / fullchargetime);
			}
			else if (generator.ChargeRate < 0f && chargeLevel > 0f)
			{
				// A negative charge rate drains the battery, scaled by the battery's capacity in
				// Ah.
				chargeLevel -= -1f * generator.ChargeRate / ah * (timeStep / 2000f);
			}

			UpdateFrame(car.newFrame);
		}

		private void UpdateFrame(VFrame frame)
		{
			frame.actualConsumptionBattery = actualConsumptionRatio;
			frame.levelBattery = chargeLevel;
			frame.amperBattery = currentAmper;
		}

		private void CalculateConsumptionRatio()
		{
			// Adds up requiredAmper for each electric component whose consumption is above zero. A
			// starter adds its consumption instead.
			float demand = 0f;
			foreach (VComp item in electricComponents)
			{
				if (item.consumption <= 0f)
				{
					continue;
				}
				if (item.Id != VComponent.Starter)
				{
					demand += item.requiredAmper;
					continue;
				}
				Starter starter = item.GetComponent<Starter>();
				demand += starter.consumption;
			}
			// Fraction of demand the battery can meet, capped at 1; zero demand is fully met.
			actualConsumptionRatio = demand > 0f ? Mathf.Clamp01(currentAmper / demand) : 1f;
			// Drains only the share of demand that was actually supplied.
			chargeLevel -= (demand * actualConsumptionRatio / ah) * 1.6666667E-05f;
		}

		public override void SetProp(VProp newProp)
		{
			try
			{
				base.SetProp(newProp);
				// If the prop lacks the key, the current charge level is kept. Any exception from
				// loading is swallowed.
				chargeLevel = newProp.GetFloat("chargeLevel", chargeLevel);
			}
			catch
			{
			}
		}

		public override VProp GetProp()
		{
			VProp prop = base.GetProp();
			prop.SetFloat("chargeLevel", chargeLevel);
			return prop;
		}

		public override string GetDetailedInfo(string str)
		{
			// Shows the voltage field rather than the simulated volt.
			str = str.Replace("[volt]", $"{voltage:F0}");
			str = str.Replace("[ah]", $"{ah:F0}");
			str = str.Replace("[maxamp]", $"{maxAmper:F0}");
			return str;
		}
	}
}
