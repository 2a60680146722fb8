using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Makes parts and cars and keeps them in the save. Every part has a serial, unique within a
    /// profile; its VProp is saved under "&lt;profile&gt;.&lt;serial&gt;", and a car under
    /// "&lt;profile&gt;.&lt;car name&gt;" as "&lt;blueprint&gt;,&lt;serial&gt;,&lt;serial&gt;…". Serials of deleted
    /// parts are given out again first.
    /// </summary>
    public sealed class VFactory
    {
        public const int CurrentVersion = 1;
        private const string partPath = "Parts/{0}";
        private const string blueprintPath = "Cars/{0}";
        private const string carPath = "Prefabs/Car";

        public static bool useAutoClutch = true;
        public static float damageFactor = 1f;
        public static float envAirTemperature = 25f;
        public static float minAerodynamicSpeed = 30f;
        public static float aerodynamicFactor = 0.0001f;
        /// <summary>
        /// Scales the distance within which scene lights stay on (TOD_Light).
        /// </summary>
        public static float lightDistanceFactor = 1f;

        private static readonly VFactory instance = new VFactory();

        public bool headLightShadows;
        public bool headLightOptim = true;

        private SaveManager saveManager;
        private string profile = "p1";
        private readonly List<int> freeSerials = new List<int>();
        private int serialCounter;
        private int version = CurrentVersion;

        public static VFactory Instance
        {
            get { return instance; }
        }

        public string Profile
        {
            get { return profile; }
            set { profile = value; }
        }

        public int SerialCounter
        {
            get { return serialCounter; }
            set { serialCounter = value; }
        }

        public int Version
        {
            get { return version; }
            set { version = value; }
        }

        public string FreeSerials
        {
            get { return string.Join(",", freeSerials); }
            set
            {
                freeSerials.Clear();
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                foreach (string serial in value.Split(','))
                {
                    freeSerials.Add(int.Parse(serial));
                }
            }
        }

        public void Init(SaveManager manager)
        {
            saveManager = manager;
        }

        /// <summary>
        /// Forgets the serials of the last profile; the next part gets serial 1.
        /// </summary>
        public void Reset()
        {
            freeSerials.Clear();
            serialCounter = 0;
            version = CurrentVersion;
        }

        private int NextSerial()
        {
            if (freeSerials.Count > 0)
            {
                int serial = freeSerials[0];
                freeSerials.RemoveAt(0);
                return serial;
            }
            return ++serialCounter;
        }

        private string Key(string name)
        {
            return profile + "." + name;
        }

        public static bool IsValidCarName(string name)
        {
            return !string.IsNullOrEmpty(name) && instance.saveManager.GetString(instance.Key(name), "").Length > 0;
        }

        /// <summary>
        /// A copy of the named part's prefab; type is the kind of part the caller expects, or
        /// "VComp" for any.
        /// </summary>
        private VComp Instantiate(string type, string name)
        {
            GameObject prefab = Resources.Load<GameObject>(string.Format(partPath, name));
            if (prefab == null || (type != "VComp" && prefab.GetComponent<VComp>().Id.ToString() != type))
            {
                Debug.LogError(string.Format("No part {0} of type {1}", name, type));
                return null;
            }
            GameObject part = Object.Instantiate(prefab);
            part.name = name;
            return part.GetComponent<VComp>();
        }

        /// <summary>
        /// A new part with the next free serial.
        /// </summary>
        public VComp CreatePart(string type, string name, string brand)
        {
            VComp part = Instantiate(type, name);
            if (part != null)
            {
                part.brand = System.Enum.Parse<Brand>(brand);
                part.serial = NextSerial();
            }
            return part;
        }

        /// <summary>
        /// A new part as a car's blueprint lists it, with the parts mounted on it: the part of
        /// the blueprint's first line without a mount path.
        /// </summary>
        public VComp LoadFromBlueprint(string name)
        {
            List<VComp> roots = Build(name, null);
            return roots != null && roots.Count > 0 ? roots[0] : null;
        }

        /// <summary>
        /// A new car of that name built from the blueprint's parts, each with a fresh serial, and
        /// set up; null when there is no such blueprint. Its record gets a plate of its own, three
        /// letters and three digits drawn at random.
        /// </summary>
        public CarLogic CreateCar(string blueprint, string carName)
        {
            CarLogic car = NewCar(carName, blueprint);
            if (Build(blueprint, car.transform) == null)
            {
                Object.Destroy(car.gameObject);
                return null;
            }
            foreach (Stats stats in car.GetComponentsInChildren<Stats>(true))
            {
                stats.NumberPlate = string.Format("{0}{1}{2}-{3:D3}", (char)Random.Range('A', 'Z' + 1), (char)Random.Range('A', 'Z' + 1), (char)Random.Range('A', 'Z' + 1), Random.Range(0, 1000));
            }
            InitParts(car);
            return car;
        }

        /// <summary>
        /// A car of that name and blueprint without parts: a copy of the car prefab, which holds the
        /// car and its cockpit, priced as its model sells new.
        /// </summary>
        private static CarLogic NewCar(string name, string blueprint)
        {
            GameObject car = Object.Instantiate(Resources.Load<GameObject>(carPath));
            car.name = name;
            CarLogic logic = car.GetComponent<CarLogic>();
            logic.blueprint = blueprint;
            logic.price = GM.Instance.Newspaper.NewPrice(blueprint);
            return logic;
        }

        /// <summary>
        /// Creates the parts of a blueprint, each on the part it is mounted on. The parts without
        /// a mount path go under root when one is given; they are returned in the blueprint's
        /// order, or null when there is no such blueprint.
        /// </summary>
        private List<VComp> Build(string name, Transform root)
        {
            TextAsset blueprint = Resources.Load<TextAsset>(string.Format(blueprintPath, name));
            if (blueprint == null)
            {
                return null;
            }
            var roots = new List<VComp>();
            var created = new Dictionary<string, VComp>();
            foreach (string line in blueprint.text.Split('\n'))
            {
                // each line: path type name brand, the path's last name naming the part's mount
                string[] fields = line.Trim().Split(' ');
                if (fields.Length != 4)
                {
                    continue;
                }
                VComp part = CreatePart(fields[1], fields[2], fields[3]);
                if (part == null)
                {
                    continue;
                }
                int slash = fields[0].LastIndexOf('/');
                if (slash < 0)
                {
                    roots.Add(part);
                    if (root != null)
                    {
                        part.transform.SetParent(root, false);
                    }
                }
                else
                {
                    VComp parent = created[fields[0].Substring(0, slash)];
                    Mount(part, parent, fields[0].Substring(slash + 1));
                }
                created[fields[0]] = part;
            }
            return roots;
        }

        /// <summary>
        /// Sets up every part of the car in the order of VCompComparer. Each part knows its car
        /// first, since a part may call on one set up after it (the body shows the bed's cargo).
        /// </summary>
        public static void InitParts(CarLogic car)
        {
            VComp[] parts = car.Parts;
            foreach (VComp part in parts)
            {
                part.car = car;
            }
            System.Array.Sort(parts, new VCompComparer());
            foreach (VComp part in parts)
            {
                part.Init();
            }
            car.Inited = true;
        }

        public static void Mount(VComp part, VComp parent, string mountPoint)
        {
            part.parentSerial = parent.serial;
            part.MountPoint = mountPoint;
            Transform mount = FindChild(parent.transform, mountPoint);
            part.transform.SetParent(mount != null ? mount : parent.transform, false);
        }

        /// <summary>
        /// The part saved under serial, mounted on parent when one is given.
        /// </summary>
        public VComp Load(int serial, VComp parent = null)
        {
            var prop = new VProp();
            if (!prop.Deserialize(saveManager.GetByteArray(Key(serial.ToString()), null)))
            {
                return null;
            }
            VComp part = Instantiate(prop.GetString("id", ""), prop.GetString("name", ""));
            if (part == null)
            {
                return null;
            }
            part.SetProp(prop);
            if (parent != null)
            {
                Mount(part, parent, part.MountPoint);
            }
            return part;
        }

        /// <summary>
        /// The part with that serial: the one in the level, or else the one in the save.
        /// </summary>
        public VComp GetPart(int serial)
        {
            foreach (VComp part in Object.FindObjectsOfType<VComp>())
            {
                if (part.serial == serial)
                {
                    return part;
                }
            }
            return Load(serial);
        }

        /// <summary>
        /// Builds the saved car of that name with all its parts, each on the part it is mounted on.
        /// </summary>
        public CarLogic LoadCar(string name)
        {
            string[] entries = saveManager.GetString(Key(name), "").Split(',');
            if (entries[0].Length == 0)
            {
                return null;
            }
            CarLogic car = NewCar(name, entries[0]);
            var parts = new Dictionary<int, VComp>();
            for (int i = 1; i < entries.Length; i++)
            {
                VComp part = Load(int.Parse(entries[i]));
                if (part != null)
                {
                    parts[part.serial] = part;
                }
            }
            foreach (VComp part in parts.Values)
            {
                VComp parent;
                if (parts.TryGetValue(part.parentSerial, out parent))
                {
                    Mount(part, parent, part.MountPoint);
                }
                else
                {
                    part.transform.SetParent(car.transform, false);
                }
            }
            InitParts(car);
            return car;
        }

        /// <summary>
        /// Writes the part, and with withParts every part mounted on it, to the save.
        /// </summary>
        public void Save(VComp part, bool withParts)
        {
            foreach (VComp each in withParts ? part.Parts : new[] { part })
            {
                saveManager.SetByteArray(Key(each.serial.ToString()), each.GetProp().Serialize());
            }
        }

        /// <summary>
        /// Writes every part of the car and the car's list of serials, in the order of
        /// VCompComparer; flush also writes the save file.
        /// </summary>
        public void Save(CarLogic car, bool flush = true)
        {
            var record = new List<string> { car.blueprint };
            VComp[] parts = car.Parts;
            System.Array.Sort(parts, new VCompComparer(false, true));
            foreach (VComp part in parts)
            {
                Save(part, false);
                record.Add(part.serial.ToString());
            }
            saveManager.SetString(Key(car.Name), string.Join(",", record));
            if (flush)
            {
                saveManager.Save();
            }
        }

        /// <summary>
        /// Removes the car and its parts from the save; their serials become free.
        /// </summary>
        public void DeleteCar(string name)
        {
            string record = saveManager.GetString(Key(name), "");
            string[] entries = record.Split(',');
            for (int i = 1; i < entries.Length; i++)
            {
                saveManager.DeleteKey(Key(entries[i]));
                freeSerials.Add(int.Parse(entries[i]));
            }
            saveManager.DeleteKey(Key(name));
        }

        /// <summary>
        /// The nearest part of that type above from, or from itself too when includeSelf.
        /// </summary>
        public static VComp FindComponentUp(string typeName, Transform from, bool includeSelf)
        {
            for (Transform t = includeSelf ? from : from.parent; t != null; t = t.parent)
            {
                VComp part = t.GetComponent<VComp>();
                if (part != null && part.Id.ToString() == typeName)
                {
                    return part;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the hierarchy below root for a transform of that name.
        /// </summary>
        public static Transform FindChild(Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
