/*
 * Simulates one wheel's brake. Each physics step turns the car's brake and handbrake inputs into
 * torque through a control curve, a fluid factor taken from temperature, a damage factor and
 * suspension travel, then heats or cools the brake and writes torque and temperature into the
 * car's frame slot for that corner. Init finds the parent Hub, its WheelCollider and the
 * Suspension; if any is missing the brake stays uninitialized and FixedUpdate holds torque at
 * zero.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle {

    public class Brake : VComp,IDrivetrain{

		[Tooltip("The brake force.")]
        public float brakeTorque = 0;
		[Tooltip("Simulates the Brake system hydraulic efficiency.")]
        public AnimationCurve controlCurve;
		[Tooltip("Limits the maximum brake force depending on the simulated temperature from 0.0 to 1.0 ratio.")]
		public AnimationCurve forceTempCurve;
		[Tooltip("Check the wheel specifications.")]
		public float radius = 125f/1000;
		public float Radius{
			get{return radius;}
		}

        /// <summary>
        /// Example: mass 10 and radius 0.125 give 10 × 0.8 × 0.015625 = 0.125.
        /// </summary>
        public float Inertia {
            get { return mass * 0.8f * (radius * radius); }
        }

        [Tooltip("The brake power should be measured in Nm by the given specifications.")]
        public float brakePower = 500;
		[Tooltip("Thermal factor to increase/decrease the maximum temperature reached by the brake based on the braking and speed conditions.")]
		public float heatFactor = 0.5f;
		[Tooltip("Cooling factor applied when not braking or depending on the speed.")]
		public float coolFactor = 0.3f;
		[Tooltip("Threshold temperature for which initiate to get damage.")]
		public int damageHeat = 300;

		public Vector3 mirroringScale = Vector3.one;

		/// <summary>
		/// Multiplies the requested torque. FixedUpdate reads it before updating it from
		/// forceTempCurve, so each step uses the previous step's temperature.
		/// </summary>
		private float fluid = 0;
		private float brakeTemperature = 0;

        private Hub hub;
        public bool IsLeft {
            get {
                if (hub == null) return false;
                return hub.IsLeft;
            }
        }
        public bool IsFront {
            get {
                if (hub == null) return false;
                return hub.IsFront;
            }
        }
        private Suspension suspension;
        private WheelCollider wheel;

        public float Temperature {
            get {
                return brakeTemperature;
            }
            set {
                brakeTemperature = value;
            }
        }

        public const float MAX_TEMPERATURE = 1000;

		public override void Init() {
            base.Init();
			fluid = 1;
			brakeTemperature = VFactory.envAirTemperature;
            if (coolFactor < 0.1f) {
                coolFactor = 0.1f;
            }

            hub = (Hub)VFactory.FindComponentUp("Hub", transform, false);
            if (hub != null) {
                wheel = hub.wheel;
                if (wheel == null) {
                    hub.Init();
                    wheel = hub.wheel;
                }
                // Only enlarges the wheel to fit the brake: a 0.1 wheel with a 0.125 brake becomes
                // 0.125; a larger wheel is left alone.
                if (wheel != null && wheel.radius < radius) wheel.radius += radius - wheel.radius;

                Transform target = VFactory.FindChild(transform, "3D");
                if (target != null) {
                    target.localScale = hub.IsLeft ? mirroringScale : Vector3.one;
                }
            }
            suspension = (Suspension)VFactory.FindComponentUp("Suspension", transform, false);
            if (hub == null || wheel == null || suspension == null) {
                inited = false;
            }
        }

        public void ApplyTorque(float tq, float bq, float ic) {}

		void FixedUpdate() {
			if (inited == false || modifier < maxDamage) {
			    brakeTorque = 0;
			    brakeTemperature = VFactory.envAirTemperature;
				fluid = 0;
				return;
			}
            // Below maxRepairDamage torque is boosted by 2 minus modifier, so modifier 0.3 gives
            // 1.7.
            float repairFactor = modifier < maxRepairDamage ? 1f+(1f-modifier) : 1;
			brakeTorque = 0;
			
			if (hub.IsFront==false) {
				brakeTorque += (car.handbrake*brakePower) * repairFactor;
			}
			
			float targetTorque = controlCurve.Evaluate(car.brake) * fluid * repairFactor;
			// Wheel speed drives heating: 600 rpm gives 0.6 per step before heatFactor and input
			// are applied.
			float tempIncrement = Mathf.Abs(wheel.rpm) / MAX_TEMPERATURE;
			float targetTemp = VFactory.envAirTemperature + 15;

			fluid = forceTempCurve.Evaluate(brakeTemperature / MAX_TEMPERATURE);
			float rawTorque = brakePower * targetTorque;  
			// Lerp clamps its blend to 0..1, so travelRatio 0.6 or more gives full torque and 0
			// gives 0.3R + 0.4 × 0.7R = 0.58R.
			brakeTorque += Mathf.Lerp(rawTorque*0.3f, rawTorque, suspension.travelRatio + 0.4f);
            car.brakeLightSwitch = (targetTorque > 0);
			if (brakeTorque > 0 && tempIncrement > 0) {
				if (wheel.rpm > 1.0f) {
					float rblocking = car.brake > car.handbrake ? targetTorque : car.handbrake;
					// Example: increment 0.6, targetTorque 0.8 and heatFactor 0.5 add 0.24 degrees
					// this step.
					brakeTemperature += (tempIncrement * rblocking) * heatFactor;
					if (brakeTemperature > MAX_TEMPERATURE) brakeTemperature = MAX_TEMPERATURE;
                    if (modifier > maxDamage) {
                        // Damage grows with wheel speed and raw torque and is multiplied by 5
                        // times the ratio to damageHeat once that heat is passed; modifier never
                        // drops below 0.
                        float damageFactor = (0.00000001f) * tempIncrement * rawTorque;
                        if (brakeTemperature > damageHeat) {
                            damageFactor *= (brakeTemperature / damageHeat) * 5;
                        }
                        modifier -= damageFactor;
                        if (modifier < 0) modifier = 0;
                    }
				}
			}
			else if (brakeTemperature > targetTemp) {
				// A slow or stopped wheel still cools at the 0.1 minimum times coolFactor, 0.03
				// per step by default, down to ambient plus 15.
				if (tempIncrement < 0.1f) tempIncrement = 0.1f;
				brakeTemperature -= tempIncrement * coolFactor;
				if (brakeTemperature < targetTemp) {
					brakeTemperature = targetTemp;
				}
			}
			// Handbrake and service torque add up, so the total is capped at brakePower.
			if (brakeTorque < 0) {
			    brakeTorque = 0;
			} else if (brakeTorque > brakePower) {
			    brakeTorque = brakePower;
            }
			UpdateFrame(car.newFrame);
		}
        private void UpdateFrame(VFrame frame) {
            if (hub.IsFront && hub.IsLeft) {
                frame.brakeFL = brakeTorque;
                frame.tempBrakeFL = brakeTemperature;
            }
            else if (hub.IsFront && !hub.IsLeft) {
                frame.brakeFR = brakeTorque;
                frame.tempBrakeFR = brakeTemperature;
            }
            else if (!hub.IsFront && hub.IsLeft) {
                frame.brakeRL = brakeTorque;
                frame.tempBrakeRL = brakeTemperature;
            }
            else if (!hub.IsFront && !hub.IsLeft) {
                frame.brakeRR = brakeTorque;
                frame.tempBrakeRR = brakeTemperature;
            }
            frame.brakeTorque += brakeTorque;
        }

        public override string GetDetailedInfo(string str) {
            // Shows the diameter as twice the radius times 1000, so radius 0.125 prints 250.
            str = str.Replace("[diameter]", string.Format("{0:F0}", radius * 2000));
            str = str.Replace("[force]", string.Format("{0:F0}", brakePower));
            str = str.Replace("[damageheat]", string.Format("{0:F0}", damageHeat));
            return str;
        }
    }
}
