/*
 * Measures render frames and physics steps per second over a repeating window. Update adds up
 * elapsed time and counts frames that have a nonzero deltaTime, and FixedUpdate counts physics
 * steps. Once updateInterval has run out, both counts are divided by the time added up, passed to
 * OnTrigger, and reset. FPSHUD overrides OnTrigger to write both rates into a Text and colour it
 * by frame rate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.Vehicle
{
    public class FPSCounter : MonoBehaviour
    {
        public float updateInterval;

        private float accum;
        private float timeleft;

        private int fpsFrames;
        private int lpsFrames;

        private float fps;
        private float lps;
        private void Awake()
        {
            timeleft = updateInterval;
            accum = 0f;
            fpsFrames = 0;
            lpsFrames = 0;
            lps = 0;
            fps = 0;
        }
        private void Update()
        {
            float d = Time.deltaTime;
            timeleft -= d;
            accum += d;
            // Frames with a deltaTime of zero, such as while timeScale is 0, add no time and are
            // not counted.
            if (d != 0f)
            {
                fpsFrames++;
            }
            if (timeleft <= 0d)
            {
                // Dividing by the time actually added up, rather than by updateInterval, absorbs
                // overshoot. Example: 30 frames and 25 physics steps over 0.5 s give an fps of 60
                // and an lps of 50.
                lps = ((float)lpsFrames) / accum;
                fps = ((float)fpsFrames) / accum;

                OnTrigger(fps, lps);

                timeleft = updateInterval;
                accum = 0f;
                fpsFrames = 0;
                lpsFrames = 0;
            }
        }

        private void FixedUpdate()
        {
            lpsFrames++;
        }

        public virtual void OnTrigger(float fps, float lps)
        {

        }
    }

    public class FPSHUD : FPSCounter
    {
        public Text fpsText;

        private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(16);
        /// <summary>
        /// With no Text on the same object the component disables itself. Otherwise the text starts
        /// hidden, and OnTrigger writes to it only while it is enabled.
        /// </summary>
        private void Start()
        {
            fpsText = GetComponent<Text>();
            if (fpsText == null)
            {
                enabled = false;
                return;
            }
            fpsText.enabled = false;
        }
        public override void OnTrigger(float fps, float lps)
        {
            if (fpsText.enabled)
            {
                stringBuilder.Clear();
                stringBuilder.Append("FPS:");
                stringBuilder.Concat(Mathf.RoundToInt(fps));
                stringBuilder.Append(" LPS:");
                stringBuilder.Concat(Mathf.RoundToInt(lps));
                fpsText.text = stringBuilder.ToString();
                // Text is red below 10 fps, yellow from 10 up to under 30, and green at 30 and
                // above.
                if (fps < 10)
                {
                    fpsText.color = Color.red;
                }
                else if (fps < 30)
                {
                    fpsText.color = Color.yellow;
                }
                else
                {
                    fpsText.color = Color.green;
                }
            }
        }
    }
}
