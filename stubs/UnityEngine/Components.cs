// Stand-in for the Unity engine's built-in components (not the real engine): renderers, lights, cameras, canvas, particles, physics bodies and colliders (a wheel touches the flat ground of the terrain), animator, text mesh — value holders.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] HashSet<Material> m_Instances = new HashSet<Material>();
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get; set; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
        /// <summary>First read makes an instance copy of the shared material (named "... (Instance)") and uses it from then on.</summary>
        public Material material
        {
            get
            {
                var m = sharedMaterial;
                if (m == null) return null;
                if (m_Instances == null) m_Instances = new HashSet<Material>();
                if (!m_Instances.Contains(m)) { m = new Material(m) { name = m.name + " (Instance)" }; m_Instances.Add(m); sharedMaterial = m; }
                return m;
            }
            set { sharedMaterial = value; if (value != null) (m_Instances ??= new HashSet<Material>()).Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null && !(m_Instances ??= new HashSet<Material>()).Contains(m_Materials[i])) { m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" }; m_Instances.Add(m_Materials[i]); } return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); foreach (var m in m_Materials) if (m != null) (m_Instances ??= new HashSet<Material>()).Add(m); }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows;
        public LightRenderMode renderMode;
    }

    /// <summary>Value holder: the intensity the probe's reflections are drawn with.</summary>
    public class ReflectionProbe : Behaviour
    {
        public float intensity = 1f;
    }

    /// <summary>Value holder: the scene's lighting values (the sky sets the ambient colour).</summary>
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = Color.black;
        internal static void Reset() => ambientLight = Color.black;
    }

    /// <summary>Value holder: the draw distances and tree detail a terrain is rendered with.</summary>
    public class Terrain : Behaviour
    {
        public float basemapDistance = 1000f;
        public float treeDistance = 5000f;
        public float treeBillboardDistance = 50f;
        public float treeCrossFadeLength = 5f;
        public int treeMaximumFullLODCount = 50;
        /// <summary>The ground lies flat at height above the terrain's position.</summary>
        public float height;
        public static Terrain activeTerrain => Object.FindObjectOfType<Terrain>();
        public float SampleHeight(Vector3 worldPosition) => height;
    }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public float depth;
        public Rect rect = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture;
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Engine.LiveObjects().Where(g => g.activeInHierarchy && g.m_Tag == "MainCamera")
                                            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        public static Camera current => main;
        public void Render() { }
    }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Linear = 1 }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool ignoreParentGroups;
    }
    public class CanvasRenderer : Component
    {
        public Color GetColor() => m_Color;
        public void SetColor(Color c) => m_Color = c;
        public void SetAlpha(float a) => m_Color.a = a;
        [SerializeField] Color m_Color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public Font font;
    }

    // ----- particles -----
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curveMin, curveMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curveMin = curveMax = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curveMin = curveMax = null; }
            public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Curve && curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : constantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; gradientMin = gradientMax = null; }
            public Color color { get => colorMax; set { colorMax = value; colorMin = value; } }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        internal class Data
        {
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startSize = new MinMaxCurve(1f), startSpeed = new MinMaxCurve(5f), startLifetime = new MinMaxCurve(5f), gravityModifier = new MinMaxCurve(0f);
            public bool loop = true, playOnAwake = true;
            public float duration = 5f, simulationSpeed = 1f;
        }
        [SerializeField] internal Data m_Data = new Data();
        [NonSerialized] bool m_Playing, m_Paused, m_PlayChecked;
        [NonSerialized] int m_Particles;

        public struct EmissionModule
        {
            internal Data d;
            public bool enabled { get => d.emissionEnabled; set => d.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }
        public struct MainModule
        {
            internal Data d;
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
            public MinMaxCurve gravityModifier { get => d.gravityModifier; set => d.gravityModifier = value; }
            public bool loop { get => d.loop; set => d.loop = value; }
            public bool playOnAwake { get => d.playOnAwake; set => d.playOnAwake = value; }
            public float duration { get => d.duration; set => d.duration = value; }
            public float simulationSpeed { get => d.simulationSpeed; set => d.simulationSpeed = value; }
        }
        public EmissionModule emission => new EmissionModule { d = m_Data };
        public MainModule main => new MainModule { d = m_Data };
        public bool loop { get => m_Data.loop; set => m_Data.loop = value; }
        public bool playOnAwake { get => m_Data.playOnAwake; set => m_Data.playOnAwake = value; }

        /// <summary>A system with playOnAwake counts as playing once its object is active, until Stop.</summary>
        void CheckAutoPlay() { if (!m_PlayChecked && gameObject != null && gameObject.activeInHierarchy) { m_PlayChecked = true; if (m_Data.playOnAwake) m_Playing = true; } }
        public bool isPlaying { get { CheckAutoPlay(); return m_Playing && !m_Paused; } }
        public bool isStopped { get { CheckAutoPlay(); return !m_Playing && !m_Paused; } }
        public float time { get; set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { m_PlayChecked = true; m_Playing = true; m_Paused = false; if (withChildren) ForChildren(p => p.Play(false)); }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { m_PlayChecked = true; m_Playing = false; m_Paused = false; if (withChildren) ForChildren(p => p.Stop(false, stopBehavior)); }
        public void Pause(bool withChildren = true) { m_Paused = true; if (withChildren) ForChildren(p => p.Pause(false)); }
        public void Clear(bool withChildren = true) { m_Particles = 0; }
        void ForChildren(Action<ParticleSystem> a) { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p); }
    }

    // ----- physics -----
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    /// <summary>Value holder: forces are summed in accumulatedForce/accumulatedTorque; nothing is simulated.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 accumulatedForce { get; private set; }
        public Vector3 accumulatedTorque { get; private set; }
        public void Sleep() { }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            accumulatedForce += force;
            accumulatedTorque += Vector3.Cross(position - worldCenterOfMass, force);
        }
        public void ClearAccumulatedForces() { accumulatedForce = Vector3.zero; accumulatedTorque = Vector3.zero; }
    }

    public class PhysicMaterial : Object
    {
    }
    /// <summary>A physics joint; the tow hook holds a car by one.</summary>
    public class Joint : Component { public Rigidbody connectedBody { get; set; } }
    public class FixedJoint : Joint { }
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get => material; set => material = value; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }
    public struct WheelHit
    {
        public Collider collider; public Vector3 point, normal, forwardDir, sidewaysDir; public float force, forwardSlip, sidewaysSlip;
    }
    public class WheelCollider : Collider
    {
        static Terrain s_Ground;
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float mass { get; set; } = 20f;
        public float wheelDampingRate { get; set; } = 0.25f;
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public Vector3 center { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm { get; set; }
        /// <summary>Host-facing: what GetGroundHit reports; when not set, the flat ground of the level's terrain.</summary>
        public WheelHit? groundHit { get; set; }
        public bool isGrounded => GetGroundHit(out _);
        /// <summary>The ground under the wheel's centre, when it lies within the suspension's reach and the wheel's radius.</summary>
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = groundHit ?? default;
            if (groundHit.HasValue) return true;
            if (s_Ground == null) s_Ground = Terrain.activeTerrain;
            if (s_Ground == null || !enabled) return false;
            Vector3 c = transform.TransformPoint(center);
            float ground = s_Ground.transform.position.y + s_Ground.SampleHeight(c);
            if (c.y - ground > suspensionDistance + radius) return false;
            hit = new WheelHit { point = new Vector3(c.x, ground, c.z), normal = Vector3.up, forwardDir = transform.forward, sidewaysDir = transform.right };
            return true;
        }
    }

    // ----- animation -----
    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime, m_Length;
        public int fullPathHash => m_FullPath;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => 1f;
        public bool loop => false;
    }
    public enum HumanBodyBones { Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck = 9, Head = 10, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftEye = 21, RightEye = 22 }

    /// <summary>Value holder. The current state is what Play/CrossFade set (host and tests may call Play too).</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        [NonSerialized] readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        [NonSerialized] AnimatorStateInfo m_State;
        public float speed = 1f;

        /// <summary>CRC32 of the name, like Unity.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;
        /// <summary>Sets the current state: fullPathHash = StringToHash("Base Layer." + stateName) unless the name already has a layer.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            string shortName = stateName.Contains('.') ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName;
            string full = stateName.Contains('.') ? stateName : "Base Layer." + stateName;
            m_State = new AnimatorStateInfo { m_FullPath = StringToHash(full), m_Name = StringToHash(shortName), m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => m_State = new AnimatorStateInfo { m_FullPath = stateNameHash, m_Name = stateNameHash };
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(StringToHash(name), out var v) && v;
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) && v;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => m_Ints.TryGetValue(StringToHash(name), out var v) ? v : 0;
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        /// <summary>Stand-in: the rig's bone is the object below the animator named after it (e.g. "Hips"); null when there is none.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindBone(transform, humanBoneId.ToString());
        static Transform FindBone(Transform t, string name)
        {
            foreach (Transform child in t)
            {
                if (child.name == name) return child;
                Transform found = FindBone(child, name);
                if (found != null) return found;
            }
            return null;
        }
        public void Update(float deltaTime) { }
    }

    public struct LayerMask
    {
        int m_Mask;
        static readonly string[] s_Names = new string[32];
        static LayerMask() { s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI"; }
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
namespace UnityEngine
{
    /// <summary>Value holder for one contact: the other collider and the impulse the physics engine gave it.</summary>
    public class Collision
    {
        public Collider collider;
        public Vector3 impulse;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
}
