using System.Collections.Generic;
using JALVIVIK.SurfaceMapLegacy;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A car: the root of a tree of parts. It finds its parts by id, name and mount, holds the
    /// driving state its parts read, and passes commands and volume changes on to them.
    /// </summary>
    public class CarLogic : MonoBehaviour
    {
        /// <summary>
        /// The car data this car was built from.
        /// </summary>
        public string blueprint = "";
        public float RPM;
        public float speed;
        public float length = 4f;
        public bool IsGrounded = true;
        public SurfaceType Surface = SurfaceType.TARMAC;

        private AIMode aiMode = AIMode.None;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Rigidbody RigidBody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        /// <summary>
        /// Setting another mode tells every part through AiModeChanged.
        /// </summary>
        public AIMode AiMode
        {
            get { return aiMode; }
            set
            {
                if (aiMode == value)
                {
                    return;
                }
                aiMode = value;
                Command(InternalCommandType.AiModeChanged);
            }
        }

        public VComp[] Parts
        {
            get { return GetComponentsInChildren<VComp>(true); }
        }

        public IEnumerable<VComp> parts
        {
            get { return Parts; }
        }

        /// <summary>
        /// The model of the car: the blueprint it was built from.
        /// </summary>
        public string Model
        {
            get { return blueprint; }
        }

        /// <summary>
        /// The maker of the car, the brand of its body; "" without a body.
        /// </summary>
        public string carBrand
        {
            get
            {
                VComp body = Get(VComponent.Body);
                return body != null ? body.Brand.ToString() : "";
            }
        }

        public VComp Get(VComponent id)
        {
            foreach (VComp part in Parts)
            {
                if (part.Id == id)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// The part of that kind mounted at the named mount; "Root" is the car itself.
        /// </summary>
        public VComp Get(string id, string mount)
        {
            foreach (VComp part in Parts)
            {
                if (part.Id.ToString() == id && MountOf(part) == mount)
                {
                    return part;
                }
            }
            return null;
        }

        public VComp Get(VComponent id, VMountPoint mount)
        {
            return Get(id.ToString(), mount.ToString());
        }

        private string MountOf(VComp part)
        {
            if (part.transform.parent == transform)
            {
                return "Root";
            }
            return string.IsNullOrEmpty(part.mountPoint) ? part.transform.parent.name : part.mountPoint;
        }

        /// <summary>
        /// Weighs the car again as the sum of its parts' masses, after a part's mass changed;
        /// with centerOfMass the rigidbody also takes the parts' mass centre.
        /// </summary>
        public void SetWeight(bool centerOfMass)
        {
            Rigidbody body = RigidBody;
            if (body == null)
            {
                return;
            }
            float total = 0f;
            Vector3 weighted = Vector3.zero;
            foreach (VComp part in Parts)
            {
                total += part.mass;
                weighted += transform.InverseTransformPoint(part.transform.position) * part.mass;
            }
            body.mass = Mathf.Max(total, 1f);
            if (centerOfMass && total > 0f)
            {
                body.centerOfMass = weighted / total;
            }
        }

        public void Command(InternalCommandType command)
        {
            foreach (VComp part in Parts)
            {
                part.Command(command);
            }
        }

        public void SetSFXVolume(float volume)
        {
            VComp.sfxVolume = volume;
            foreach (VComp part in Parts)
            {
                part.OnSFXVolumeChanged(volume);
            }
        }
    }
}
