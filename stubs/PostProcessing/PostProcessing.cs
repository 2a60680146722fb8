// Stand-in for Unity's Post Processing Stack (not the real package): the behaviour on a camera and its profile settings.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingModel
    {
        public bool enabled;
    }

    public class AntialiasingModel : PostProcessingModel
    {
    }

    public class BloomModel : PostProcessingModel
    {
        [System.Serializable]
        public struct BloomSettings
        {
            public float intensity;
            public float threshold;
            public float softKnee;
            public float radius;
            public bool antiFlicker;
        }

        [System.Serializable]
        public struct Settings
        {
            public BloomSettings bloom;
        }

        /// <summary>
        /// These settings, like those of the other models here, start at all zeros, unlike the
        /// package, whose models reset to its non-zero default settings.
        /// </summary>
        [SerializeField] Settings m_Settings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }

    public class ColorGradingModel : PostProcessingModel
    {
        [System.Serializable]
        public struct TonemappingSettings
        {
            public float neutralBlackIn;
            public float neutralWhiteIn;
            public float neutralBlackOut;
            public float neutralWhiteOut;
            public float neutralWhiteLevel;
            public float neutralWhiteClip;
        }

        [System.Serializable]
        public struct BasicSettings
        {
            public float temperature;
            public float saturation;
            public float contrast;
        }

        [System.Serializable]
        public struct Settings
        {
            public TonemappingSettings tonemapping;
            public BasicSettings basic;
        }

        [SerializeField] Settings m_Settings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }

    public class VignetteModel : PostProcessingModel
    {
        [System.Serializable]
        public struct Settings
        {
            public float intensity;
            public float smoothness;
            public float roundness;
        }

        [SerializeField] Settings m_Settings;
        public Settings settings { get => m_Settings; set => m_Settings = value; }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public VignetteModel vignette = new VignetteModel();
    }

    /// <summary>
    /// This only holds the profile; unlike the package's behaviour, it renders none of the
    /// profile's effects on the camera.
    /// </summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
