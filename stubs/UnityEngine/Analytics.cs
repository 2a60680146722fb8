// Stand-in for Unity Analytics (not the real service): records the events it is sent in a list the tests can read.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public class AnalyticsEventRecord
    {
        public string Name;
        public Dictionary<string, object> Data;
        public override string ToString() => Name + (Data == null ? "" : " {" + string.Join(", ", Data) + "}");
    }

    public static class Analytics
    {
        /// <summary>Every CustomEvent, in order (cleared by EngineHost.Reset).</summary>
        public static readonly List<AnalyticsEventRecord> Events = new List<AnalyticsEventRecord>();
        public static bool enabled { get; set; } = true;

        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, (IDictionary<string, object>)null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            if (eventData != null && eventData.Count > 10) return AnalyticsResult.TooManyItems;
            Events.Add(new AnalyticsEventRecord { Name = customEventName, Data = eventData == null ? null : new Dictionary<string, object>(eventData) });
            return AnalyticsResult.Ok;
        }
        public static AnalyticsResult CustomEvent(string customEventName, Vector3 position) =>
            CustomEvent(customEventName, new Dictionary<string, object> { { "x", position.x }, { "y", position.y }, { "z", position.z } });
    }
}
