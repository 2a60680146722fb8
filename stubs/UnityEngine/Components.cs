// Stand-in for the Unity engine's built-in components (not the real engine): renderers, lights, cameras, canvas, particles, physics bodies and colliders (a wheel touches the flat ground of the terrain), animator, text mesh — value holders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [NonSerialized] HashSet<Material> m_Instances = new HashSet<Material>();
        [SerializeField] bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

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

    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public class Light : Behaviour
    {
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
        /// <summary>
        /// Unlike Unity's Terrain, which samples its heightmap at the given position, this stub
        /// ignores the position and always returns the fixed height field, so the ground is flat
        /// everywhere.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition) => height;
    }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Engine.LiveObjects().Where(g => g.activeInHierarchy && g.m_Tag == "MainCamera")
                                            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Linear = 1 }
    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth, format and readWrite arguments are ignored here, unlike Unity's
        /// RenderTexture, which creates its buffers with that depth buffer, format and colour
        /// space; only the width and height are kept.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
        /// <summary>
        /// This stub does nothing, unlike Unity, where the call makes every canvas rebuild its
        /// layout and geometry at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public class TextMesh : Component
    {
        public string text = "";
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
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        [Serializable]
        internal class Data
        {
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startSize = new MinMaxCurve(1f), startLifetime = new MinMaxCurve(5f);
        }
        [SerializeField] internal Data m_Data = new Data();
        [NonSerialized] bool m_Playing, m_PlayChecked;

        public struct EmissionModule
        {
            internal Data d;
            public MinMaxCurve rateOverTime { get => d.rateOverTime; set => d.rateOverTime = value; }
        }
        public struct MainModule
        {
            internal Data d;
            public MinMaxGradient startColor { get => d.startColor; set => d.startColor = value; }
            public MinMaxCurve startSize { get => d.startSize; set => d.startSize = value; }
            public MinMaxCurve startLifetime { get => d.startLifetime; set => d.startLifetime = value; }
        }
        public EmissionModule emission => new EmissionModule { d = m_Data };
        public MainModule main => new MainModule { d = m_Data };

        /// <summary>A system plays on awake: it counts as playing once its object is active, until Stop.</summary>
        void CheckAutoPlay() { if (!m_PlayChecked && gameObject != null && gameObject.activeInHierarchy) { m_PlayChecked = true; m_Playing = true; } }
        public bool isPlaying { get { CheckAutoPlay(); return m_Playing; } }
        public bool isStopped { get { CheckAutoPlay(); return !m_Playing; } }
        public void Play() => Play(true);
        public void Play(bool withChildren) { m_PlayChecked = true; m_Playing = true; if (withChildren) ForChildren(p => p.Play(false)); }
        public void Stop() => Stop(true);
        /// <summary>
        /// The stop behaviour only reaches the child calls: both StopEmitting and
        /// StopEmittingAndClear just clear the playing flag, unlike Unity, where
        /// StopEmittingAndClear also removes the particles that are still alive.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { m_PlayChecked = true; m_Playing = false; if (withChildren) ForChildren(p => p.Stop(false, stopBehavior)); }
        void ForChildren(Action<ParticleSystem> a) { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) a(p); }
    }

    // ----- physics -----
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    /// <summary>Value holder: forces are summed in accumulatedForce; nothing is simulated.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 accumulatedForce { get; private set; }
        /// <summary>
        /// The position and mode are ignored, and the force is only added to accumulatedForce,
        /// unlike Unity, where the position adds a torque and the mode sets how mass and time scale
        /// the change in velocity.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => accumulatedForce += force;
        public void ClearAccumulatedForces() { accumulatedForce = Vector3.zero; }
    }

    /// <summary>A physics joint; the tow hook holds a car by one.</summary>
    public class Joint : Component { public Rigidbody connectedBody { get; set; } }
    public class FixedJoint : Joint { }
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
    }
    public class BoxCollider : Collider { }
    public class MeshCollider : Collider { }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float stiffness;
    }
    public struct WheelHit
    {
        public Vector3 point; public float sidewaysSlip;
    }
    public class WheelCollider : Collider
    {
        static Terrain s_Ground;
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float mass { get; set; } = 20f;
        public float wheelDampingRate { get; set; } = 0.25f;
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { stiffness = 1f };
        public Vector3 center { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// This stub lets callers set rpm directly, unlike Unity's WheelCollider, where rpm is
        /// read-only and comes from the physics simulation.
        /// </summary>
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
            // The hit only gets a point, and sidewaysSlip and the other fields stay zero, unlike
            // Unity, which fills in the slip values from the simulation.
            hit = new WheelHit { point = new Vector3(c.x, ground, c.z) };
            return true;
        }
    }

    // ----- animation -----
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; }
    }
    public enum HumanBodyBones { Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck = 9, Head = 10, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftEye = 21, RightEye = 22 }

    /// <summary>Value holder for integer parameters; no state is played, so the current one is the empty state.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();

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
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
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
        /// <summary>
        /// The body is empty, unlike Unity's Animator.Update, which advances the animator's state
        /// and poses by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask() { s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI"; }
        /// <summary>
        /// Only the built-in layer names listed above are known, so a project-defined layer gives
        /// -1 here, unlike Unity, which returns the index the project set for it.
        /// </summary>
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
    }
}
