// Stand-in for the Enviro sky and weather package (not the real package): the sky instance and its audio volumes.
public class EnviroSky : UnityEngine.MonoBehaviour
{
    public class AudioSettings
    {
        public float ambientSFXVolume = 1f;
        public float weatherSFXVolume = 1f;
    }

    public static EnviroSky instance;

    public AudioSettings Audio = new AudioSettings();

    private void Awake()
    {
        instance = this;
    }
}
