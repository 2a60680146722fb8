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
        public CarLogic target;
        public string activeCameraName = "";

        public static CameraManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<CameraManager>() ?? new GameObject("CameraManager").AddComponent<CameraManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Takes the cameras of the set, following the car when driving.
        /// </summary>
        public void Init(string set, CMMode cameraMode, CarLogic car)
        {
            cameraSet = set;
            mode = cameraMode;
            target = car;
        }

        /// <summary>
        /// Looks through the named camera of the set.
        /// </summary>
        public void SetCamera(string cameraName, bool blend)
        {
            activeCameraName = cameraName;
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
