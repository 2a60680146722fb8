using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.DirtyRace;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Base of every car part. A part knows its car (the CarLogic above it), its serial and the
    /// serial of the part it is mounted on, its condition (modifier, 0..1) and its damages, and
    /// keeps these in a VProp. It declares no Unity messages, so the parts' own run.
    /// </summary>
    public class VComp : MonoBehaviour
    {
        /// <summary>
        /// Ordered from worst to best.
        /// </summary>
        public enum Condition
        {
            BAD,
            USED,
            GOOD,
            NEW
        }

        public static float sfxVolume = 1f;

        public VComponent Id;
        public Brand brand;
        public string mountPoint = "";
        public MountPosition mountPosition;
        public SubSystem subsystem;
        public float modifier = 1f;
        public float mass;
        /// <summary>
        /// Condition below which the part no longer works.
        /// </summary>
        public float maxDamage = 0.1f;
        public float maxRepairDamage = 1f;
        public float damageFactor = 1f;
        public float consumption;
        public float requiredAmper;
        public int serial;
        public int parentSerial;

        [HideInInspector] public CarLogic car;
        [HideInInspector] public bool inited;

        private readonly List<float> damages = new List<float>();

        public float Modifier
        {
            get { return modifier; }
            set { modifier = Mathf.Clamp01(value); }
        }

        public Brand Brand
        {
            get { return brand; }
        }

        public string MountPoint
        {
            get { return mountPoint; }
            set { mountPoint = value; }
        }

        /// <summary>
        /// Damage points as groups of four: local x, y, z and the amount.
        /// </summary>
        public List<float> Damages
        {
            get { return damages; }
        }

        /// <summary>
        /// Shows or hides the part's own renderers; the parts mounted on it keep theirs.
        /// </summary>
        public bool Visible3D
        {
            set
            {
                foreach (Renderer item in GetComponentsInChildren<Renderer>(true))
                {
                    if (item.GetComponentInParent<VComp>() == this)
                    {
                        item.enabled = value;
                    }
                }
            }
        }

        /// <summary>
        /// This part and every part mounted on it.
        /// </summary>
        public VComp[] Parts
        {
            get { return GetComponentsInChildren<VComp>(true); }
        }

        /// <summary>
        /// Finds the car this part is mounted in; inited tells whether there is one.
        /// </summary>
        public virtual void Init()
        {
            car = GetComponentInParent<CarLogic>();
            inited = car != null;
        }

        /// <summary>
        /// Sets the part's graphics for a photo of it: straight on the part and every renderer
        /// in them shown.
        /// </summary>
        public void SetPhotoPose(Transform gfx)
        {
            gfx.localPosition = Vector3.zero;
            gfx.localRotation = Quaternion.identity;
            foreach (Renderer item in gfx.GetComponentsInChildren<Renderer>(true))
            {
                item.enabled = true;
            }
        }

        public void AddDamage(Vector3 position, float amount)
        {
            damages.Add(position.x);
            damages.Add(position.y);
            damages.Add(position.z);
            damages.Add(amount);
            Modifier = modifier - amount * damageFactor;
        }

        /// <summary>
        /// The places other parts mount on: the child transforms whose name holds "Mount". With
        /// freeOnly, only those that no part is mounted on.
        /// </summary>
        public Transform[] GetMountPoints(bool freeOnly)
        {
            var mounts = new List<Transform>();
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child == transform || !child.name.Contains("Mount") || child.GetComponentInParent<VComp>() != this)
                {
                    continue;
                }
                if (!freeOnly || child.GetComponentInChildren<VComp>(true) == null)
                {
                    mounts.Add(child);
                }
            }
            return mounts.ToArray();
        }

        public Condition GetCondition()
        {
            if (modifier >= 0.95f) return Condition.NEW;
            if (modifier >= 0.7f) return Condition.GOOD;
            if (modifier >= 0.3f) return Condition.USED;
            return Condition.BAD;
        }

        public virtual bool IsGood()
        {
            return modifier > 0.1f;
        }

        public Compatibility CheckCompatibility(VComp other)
        {
            return InternalCheckCompatibility(other);
        }

        protected virtual Compatibility InternalCheckCompatibility(VComp comp)
        {
            return Compatibility.Compatible;
        }

        public void Command(InternalCommandType command)
        {
            InternalCommand(command);
        }

        protected virtual void InternalCommand(InternalCommandType command)
        {
        }

        /// <summary>
        /// The part's own sounds follow the effects volume.
        /// </summary>
        public virtual void OnSFXVolumeChanged(float volume)
        {
            foreach (AudioSource source in GetComponents<AudioSource>())
            {
                source.volume = volume;
            }
        }

        /// <summary>
        /// Sets the part's running state back (each part its own) and applies newProp when one
        /// is given; the condition and damages stay.
        /// </summary>
        public virtual void Reset(VProp newProp = null)
        {
            if (newProp != null)
            {
                SetProp(newProp);
            }
        }

        /// <summary>
        /// Fills the [placeholders] of a detailed info text; each part replaces its own.
        /// </summary>
        public virtual string GetDetailedInfo(string str)
        {
            return str;
        }

        protected string GetLabelForDetailedInfo(string key)
        {
            return ("vcomp." + key).i18n();
        }

        public virtual void SetProp(VProp newProp)
        {
            name = newProp.GetString("name", name);
            string id = newProp.GetString("id", Id.ToString());
            Id = id.ToEnum<VComponent>();
            string brandName = newProp.GetString("brand", brand.ToString());
            brand = brandName.ToEnum<Brand>();
            serial = newProp.GetInt("serial", serial);
            parentSerial = newProp.GetInt("parentSerial", parentSerial);
            mountPoint = newProp.GetString("mountPoint", mountPoint);
            modifier = newProp.GetFloat("modifier", modifier);
            damages.Clear();
            string damageText = newProp.GetString("damages", "");
            if (damageText.Length > 0)
            {
                foreach (string value in damageText.Split(','))
                {
                    damages.Add(float.Parse(value, CultureInfo.InvariantCulture));
                }
            }
        }

        public virtual VProp GetProp()
        {
            var prop = new VProp();
            prop.SetString("name", name);
            prop.SetString("id", Id.ToString());
            prop.SetString("brand", brand.ToString());
            prop.SetInt("serial", serial);
            prop.SetInt("parentSerial", parentSerial);
            prop.SetString("mountPoint", mountPoint);
            prop.SetFloat("modifier", modifier);
            var damageText = new List<string>();
            foreach (float value in damages)
            {
                damageText.Add(value.ToString("R", CultureInfo.InvariantCulture));
            }
            prop.SetString("damages", string.Join(",", damageText));
            return prop;
        }
    }
}
