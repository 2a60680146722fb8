using JALVIVIK.DirtyRace;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A tow rig; it takes cargo space and mass capacity from the bed it is fitted on. A hooked
    /// car is pulled in onto the rig, towed, and let down behind it on release.
    /// </summary>
    public class Tow : VComp
    {
        public enum State
        {
            EMPTY,
            PULL_IN,
            TOWING,
            RELEASE
        }

        public float requiredSpace;
        /// <summary>
        /// Seconds pulling a car in or letting it down takes.
        /// </summary>
        public float animationTime = 3f;
        /// <summary>
        /// The car on the hook.
        /// </summary>
        public CarLogic othercar;

        private State state = State.EMPTY;
        private float progress;

        public State CurrentState
        {
            get { return state; }
            set
            {
                state = value;
                progress = 0f;
            }
        }

        /// <summary>
        /// The rig is its car's tow rig.
        /// </summary>
        public override void Init()
        {
            base.Init();
            if (inited)
            {
                car.tow = this;
            }
        }

        /// <summary>
        /// The empty rig of the player's car meets a car that may be hooked (a tow job's car): it
        /// holds the car by a joint to its own car, starts pulling it in and raises GAME
        /// "hook_attached".
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            CarLogic hooked = other != null ? other.GetComponentInParent<CarLogic>() : null;
            if (!inited || othercar != null || hooked == null || !hooked.isHookable || car.AiMode != AIMode.Player)
            {
                return;
            }
            othercar = hooked;
            hooked.hookJoint = hooked.gameObject.AddComponent<FixedJoint>();
            hooked.hookJoint.connectedBody = car.RigidBody;
            car.AiMode = AIMode.TowPullIn;
            GM.Instance.Event(GameEventType.GAME, "hook_attached", hooked.Name);
        }

        /// <summary>
        /// A click on the rig with a car on it lets the car down.
        /// </summary>
        private void OnMouseUpAsButton()
        {
            if (state == State.TOWING)
            {
                ReleaseCar();
            }
        }

        /// <summary>
        /// One step of pulling in or letting down: the hooked car moves onto the rig, or back to
        /// the ground a car length behind it; when done the rig is towing, or empty.
        /// </summary>
        public void Animate()
        {
            if (othercar == null || (state != State.PULL_IN && state != State.RELEASE))
            {
                return;
            }
            progress = Mathf.Clamp01(progress + Time.fixedDeltaTime / animationTime);
            Vector3 ground = transform.position - transform.forward * othercar.length;
            Vector3 from = state == State.PULL_IN ? ground : transform.position;
            Vector3 to = state == State.PULL_IN ? transform.position : ground;
            othercar.transform.position = Vector3.Lerp(from, to, progress);
            if (progress < 1f)
            {
                return;
            }
            if (state == State.PULL_IN)
            {
                state = State.TOWING;
                othercar.AiMode = AIMode.Towed;
            }
            else
            {
                ReleaseCar();
            }
        }

        /// <summary>
        /// Unhooks the car: it stands parked and waits where it is, the rig is empty and GAME
        /// "hook_detached" is raised.
        /// </summary>
        public void ReleaseCar()
        {
            if (othercar != null)
            {
                GM.Instance.Event(GameEventType.GAME, "hook_detached", othercar.Name);
                if (othercar.hookJoint != null)
                {
                    Destroy(othercar.hookJoint);
                    othercar.hookJoint = null;
                }
                othercar.AiMode = AIMode.TowWait;
                othercar = null;
            }
            CurrentState = State.EMPTY;
        }
    }
}
