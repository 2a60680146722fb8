// Stand-in for the Enviro sky and weather package (not the real package): the sky instance and its audio volumes.
using System;
using UnityEngine;

/// <summary>
/// The sky's clock. The sun's height (solarTime) runs from 0 at midnight through 0.5 at 06:00 and
/// 18:00 to 1 at noon; the moon's height (lunarTime) is the opposite.
/// </summary>
[Serializable]
public class EnviroTime
{
    public enum TimeProgressMode
    {
        None,
        Simulated
    }

    public TimeProgressMode ProgressTime = TimeProgressMode.Simulated;
    public float cycleLengthInMinutes = 10f;
    public float utcOffset;
    public float Latitude;
    public float Longitude;
    public int Years = 1;
    public int Days = 1;
    public int Hours = 12;
    public int Minutes;
    public int Seconds;

    [NonSerialized] private double partSecond;

    public float solarTime
    {
        get { return 0.5f - 0.5f * Mathf.Cos(2f * Mathf.PI * (Hours + Minutes / 60f + Seconds / 3600f) / 24f); }
    }

    public float lunarTime
    {
        get { return 1f - solarTime; }
    }

    /// <summary>
    /// Runs the clock by that many seconds of sky time.
    /// </summary>
    internal void Advance(double seconds)
    {
        partSecond += seconds;
        int whole = (int)Math.Floor(partSecond);
        partSecond -= whole;
        Seconds += whole;
        Minutes += Seconds / 60;
        Seconds %= 60;
        Hours += Minutes / 60;
        Minutes %= 60;
        Days += Hours / 24;
        Hours %= 24;
    }
}

public class EnviroSky : UnityEngine.MonoBehaviour
{
    public class AudioSettings
    {
        public float ambientSFXVolume = 1f;
        public float weatherSFXVolume = 1f;
    }

    [Serializable]
    public class LightSettings
    {
        /// <summary>The ambient light's intensity by the sun's height.</summary>
        public AnimationCurve ambientIntensity = new AnimationCurve(new Keyframe(0f, 0.1f), new Keyframe(0.5f, 0.5f), new Keyframe(1f, 1f));
    }

    public static EnviroSky instance;

    public AudioSettings Audio = new AudioSettings();
    public EnviroTime GameTime = new EnviroTime();
    public LightSettings lightSettings = new LightSettings();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// In simulated mode a whole day passes in cycleLengthInMinutes; the scene's ambient light
    /// follows the sun.
    /// </summary>
    private void Update()
    {
        if (GameTime.ProgressTime == EnviroTime.TimeProgressMode.Simulated && GameTime.cycleLengthInMinutes > 0f)
        {
            GameTime.Advance(Time.deltaTime * 24.0 * 60.0 / GameTime.cycleLengthInMinutes);
        }
        float ambient = lightSettings.ambientIntensity.Evaluate(GameTime.solarTime);
        RenderSettings.ambientLight = new Color(ambient, ambient, ambient, 1f);
    }
}
