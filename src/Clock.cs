/*
 * Drives an analog and a digital clock face from GM.Instance.Clock, read as fractional hours.
 * Awake finds child renderers named HoursHandle and MinutesHandle and TextMesh children h1, h2, m1
 * and m2, inactive ones included. Update then refreshes them only on frames where
 * clockTimer.Tick() is true. Each part is optional: a missing handle or digit pair is skipped. For
 * 14.75 the digits read 14 and 45, the hour hand turns 82.5 degrees and the minute hand 270
 * degrees about local X.
 */
using UnityEngine;
using JALVIVIK.Vehicle;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class Clock : MonoBehaviour
        {
            private GameObject hour = null;
            private GameObject minute = null;
            private TextMesh hourSegment1 = null;
            private TextMesh hourSegment2 = null;
            private TextMesh minuteSegment1 = null;
            private TextMesh minuteSegment2 = null;

            /// <summary>
            /// Lookup for single-digit strings, so each update indexes into it instead of
            /// formatting numbers.
            /// </summary>
            private static readonly string[] digits = {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9"};
            private VTimer clockTimer = new VTimer(5);

            void Awake()
            {
                MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>(true);

                for (int i = 0; i<mrs.Length; i++)
                {
                    MeshRenderer mr = mrs[i];

                    // If several children share a name, the last one in GetComponentsInChildren
                    // order is kept.
                    if (mr.name == "HoursHandle")
                    {
                        hour = mr.gameObject;
                    }
                    else if (mr.name == "MinutesHandle")
                    {
                        minute = mr.gameObject;
                    }
                }

                TextMesh[] ts = GetComponentsInChildren<TextMesh>(true);

                for (int i=0; i<ts.Length; i++)
                {
                    TextMesh t = ts[i];

                    if (t.name == "h1")
                    {
                        hourSegment1 = t;
                    }

                    if (t.name == "h2")
                    {
                        hourSegment2 = t;
                    }

                    if (t.name == "m1")
                    {
                        minuteSegment1 = t;
                    }

                    if (t.name == "m2")
                    {
                        minuteSegment2 = t;
                    }
                }
            }

            void Update()
            {
                if (clockTimer.Tick())
                {
                    float time = GM.Instance.Clock;

                    if (hourSegment1 != null && hourSegment2 != null)
                    {
                        int hours = (int)time;
                        hourSegment2.text = digits[hours % 10];
                        hourSegment1.text = digits[hours / 10];
                    }

                    float hourTime = time;

                    // Folds the 24-hour value onto a 12-hour dial before turning it into a 0..1
                    // fraction of a turn: 14.75 becomes 2.75, then about 0.229.
                    if (hourTime >= 12.0f)
                    {
                        hourTime -= 12.0f;
                    }

                    hourTime = hourTime / 12.0f;

                    if (hour != null)
                    {
                        hour.transform.localRotation = Quaternion.Euler(360.0f * hourTime, 0, 0);
                    }

                    // The fractional part of the hour drives the minute hand, giving one full turn
                    // per hour.
                    float minuteTime = time - Mathf.Floor(time);

                    if (minute != null)
                    {
                        minute.transform.localRotation = Quaternion.Euler(360.0f * minuteTime, 0, 0);
                    }

                    if (minuteSegment1 != null && minuteSegment2 != null)
                    {
                        // Truncates rather than rounds, so 0.999 of an hour shows 59, not 60.
                        int minutes = (int)(minuteTime * 60.0f);
                        minuteSegment2.text = digits[minutes % 10];
                        minuteSegment1.text = digits[minutes / 10];
                    }
                }
            }
        }
    }
}
