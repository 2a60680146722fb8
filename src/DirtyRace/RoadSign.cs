/*
 * Keeps a road sign pinned in place until a hard hit from a collider named body knocks it loose.
 * Reset pins it again, and with reposition set it also moves the sign back to the pose saved in
 * Awake.
 */
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class RoadSign : MonoBehaviour
    {
        private Rigidbody rigidBody;
        private Quaternion origRotation;
        private Vector3 origPosition;

        void Awake()
        {
            rigidBody = this.gameObject.GetComponent<Rigidbody>();
            origRotation = transform.rotation;
            origPosition = transform.position;
            Reset(false);
        }

        void OnCollisionEnter(Collision collision)
        {
            // Dividing the impulse by the physics step gives the average force over that step. An
            // impulse of 500 N·s at a 0.02 s step is 25000, above the 20000 threshold, so the sign
            // starts to fall and stays free until Reset.
            Vector3 impulseForce = collision.impulse / Time.fixedDeltaTime;
            if (rigidBody != null && rigidBody.isKinematic && collision.collider.name == "body" && impulseForce.magnitude > 20000.0f)
            {
                rigidBody.useGravity = true;
                rigidBody.isKinematic = false;
            }
        }

        public void Reset(bool reposition)
        {
            if (rigidBody)
            {
                rigidBody.mass = 10.0f;
                rigidBody.useGravity = false;
                rigidBody.isKinematic = true;
                rigidBody.interpolation = RigidbodyInterpolation.None;
                rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
            if (reposition)
            {
                transform.SetPositionAndRotation(origPosition, origRotation);
            }
        }
    }
}
