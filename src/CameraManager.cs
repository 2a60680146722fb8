using JALVIVIK.DirtyRace;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace JALVIVIK
{
    /// <summary>
    /// The cameras of the level: which one is active, and its post-processing as the graphics
    /// settings ask. Made on first use when the scene has none.
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        public enum CMMode
        {
            Normal,
            Drive
        }

        private static CameraManager instance;

        public string cameraSet = "";
        public CMMode mode;
        public string activeCameraName = "";

        /// <summary>
        /// The draw distance of each quality level, used while the player has set none.
        /// </summary>
        public float[] qualityDrawDistances = { 400f, 600f, 800f, 1200f, 1600f, 2000f };

        public static CameraManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<CameraManager>();
                }
                if (instance == null)
                {
                    instance = new GameObject("CameraManager").AddComponent<CameraManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// How far the active camera sees. The player's setting is kept in the profile; without one
        /// (-1) it follows the quality level.
        /// </summary>
        public float drawDistance
        {
            get
            {
                if (Profile.VisualQualitySettings.drawDistance > 0f)
                {
                    return Profile.VisualQualitySettings.drawDistance;
                }
                return qualityDrawDistances[Mathf.Clamp(QualitySettings.GetQualityLevel(), 0, qualityDrawDistances.Length - 1)];
            }
            set
            {
                Profile.VisualQualitySettings.drawDistance = value;
                if (ActiveCamera != null)
                {
                    ActiveCamera.farClipPlane = drawDistance;
                }
            }
        }

        /// <summary>
        /// The field of view of the cockpit camera, kept in the profile.
        /// </summary>
        public float CockpitFoV
        {
            get { return Profile.Instance.cockpitCameraFoV; }
            set { Profile.Instance.cockpitCameraFoV = value; }
        }

        /// <summary>
        /// Takes the cameras of the set and their mode.
        /// </summary>
        public void Init(string set, CMMode cameraMode, CarLogic car)
        {
            cameraSet = set;
            mode = cameraMode;
        }

        /// <summary>
        /// Looks through the named camera of the set.
        /// </summary>
        public void SetCamera(string cameraName, bool blend)
        {
            activeCameraName = cameraName;
        }

        /// <summary>
        /// Puts the active camera at the pose.
        /// </summary>
        public void SetTransform(Vector3 position, Quaternion rotation)
        {
            ActiveCamera.transform.SetPositionAndRotation(position, rotation);
        }

        /// <summary>
        /// The camera the player looks through.
        /// </summary>
        public Camera ActiveCamera
        {
            get { return Camera.main; }
        }

        /// <summary>
        /// The atmosphere setting switches the active camera's post-processing, and the
        /// antialiasing setting its antialiasing.
        /// </summary>
        public void UpdatePostProcessingStack()
        {
            Camera camera = ActiveCamera;
            PostProcessingBehaviour postProcessing = camera != null ? camera.GetComponent<PostProcessingBehaviour>() : null;
            if (postProcessing == null || postProcessing.profile == null)
            {
                return;
            }
            postProcessing.enabled = Profile.VisualQualitySettings.atmosphere;
            postProcessing.profile.antialiasing.enabled = Profile.VisualQualitySettings.currentAntialiasLevel > 0;
        }
    }
}
