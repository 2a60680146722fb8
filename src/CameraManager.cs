using JALVIVIK.DirtyRace;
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
        private static CameraManager instance;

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
