/*
 * Presses the car down with a wing while it is grounded, upright, faster than the minimum
 * aerodynamic speed and not parked or towed. The force scales with condition and squared speed, is
 * capped at 300, and acts along the wing's downward axis at its position.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Wing : VCompPaintable
    {
        public bool applyDownForce = true;
        public float downForce = 10f;
        private float maxDownForce = 300f;

        private float lift;
        public override void Init()
        {
            base.Init();
            InitPaintMaterial();
        }
        private void Update()
        {
            if (!inited)
            {
                return;
            }
            UpdateProceduralTextures();
        }
        private void FixedUpdate()
        {
            if (inited && (car.AiMode != AIMode.Parking && car.AiMode != AIMode.TowWait && car.AiMode != AIMode.Towed) && applyDownForce && car.IsGrounded && downForce > 0f && !car.IsUpside && car.speed > VFactory.minAerodynamicSpeed)
            {
                // Example: downForce 10, condition 1, a factor of 0.01 and 30 m/s give 10 × 0.01 ×
                // 900 = 90.
                lift = Mathf.Clamp(downForce * modifier * VFactory.aerodynamicFactor * car.RigidBody.velocity.sqrMagnitude, 0f, maxDownForce);
                car.RigidBody.AddForceAtPosition(-lift * transform.up, transform.position);
            }
        }
    }
}
