// Stand-in for Firebase Analytics: each call is recorded as a log line.
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        readonly string _name;
        readonly object _value;

        public Parameter(string parameterName, string parameterValue) { _name = parameterName; _value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { _name = parameterName; _value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { _name = parameterName; _value = parameterValue; }

        public override string ToString()
        {
            return _name + "=" + System.Convert.ToString(_value, CultureInfo.InvariantCulture);
        }
    }

    public static class FirebaseAnalytics
    {
        public const string UserPropertySignUpMethod = "sign_up_method";

        public const string EventAppOpen = "app_open";
        public const string EventTutorialBegin = "tutorial_begin";
        public const string EventTutorialComplete = "tutorial_complete";
        public const string EventLevelUp = "level_up";
        public const string EventPostScore = "post_score";
        public const string EventEarnVirtualCurrency = "earn_virtual_currency";
        public const string EventSpendVirtualCurrency = "spend_virtual_currency";
        public const string EventBeginCheckout = "begin_checkout";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventSelectContent = "select_content";

        public const string ParameterLevel = "level";
        public const string ParameterScore = "score";
        public const string ParameterVirtualCurrencyName = "virtual_currency_name";
        public const string ParameterValue = "value";
        public const string ParameterItemName = "item_name";
        public const string ParameterCurrency = "currency";
        public const string ParameterContentType = "content_type";

        static bool _collectionEnabled = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            // The setting is kept only for this run here, while Firebase keeps it across app
            // launches.
            _collectionEnabled = enabled;
            Debug.Log("[Firebase Analytics] collection " + (enabled ? "enabled" : "disabled"));
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("[Firebase Analytics] user property " + name + "=" + property);
        }

        public static void SetUserId(string userId)
        {
            Debug.Log("[Firebase Analytics] user id " + userId);
        }

        /// <summary>
        /// Names are not checked here; Firebase drops an event whose name is too long, is not
        /// letters, digits and underscores, or starts with a reserved prefix such as firebase_.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (!_collectionEnabled) return;
            string args = parameters == null ? "" : string.Join(", ", parameters.Select(p => p == null ? "null" : p.ToString()));
            Debug.Log("[Firebase Analytics] event " + name + " {" + args + "}");
        }
    }
}
