// Stand-in for Unity Analytics: each call is recorded as a log line.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        static bool _deviceStatsEnabled;

        public static bool deviceStatsEnabled
        {
            get { return _deviceStatsEnabled; }
            set
            {
                _deviceStatsEnabled = value;
                Debug.Log("[Unity Analytics] device stats " + (value ? "enabled" : "disabled"));
            }
        }

        public static void SetUserId(string userId)
        {
            Debug.Log("[Unity Analytics] user id " + userId);
        }

        /// <summary>
        /// Returns nothing and sends nothing here, while Unity's CustomEvent returns an
        /// AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string args = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
            Debug.Log("[Unity Analytics] event " + customEventName + " {" + args + "}");
        }
    }
}
