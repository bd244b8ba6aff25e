// Stand-in for the AppsFlyer attribution SDK: each call is recorded as a log line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key)
    {
        Debug.Log("[AppsFlyer] key set");
    }

    public static void setIsDebug(bool shouldEnable)
    {
        Debug.Log("[AppsFlyer] debug " + shouldEnable);
    }

    public static void setAppID(string appleAppId)
    {
        Debug.Log("[AppsFlyer] app id " + appleAppId);
    }

    /// <summary>
    /// Ignores the key and never calls the named object back, whereas the SDK sends conversion data
    /// callbacks to it.
    /// </summary>
    public static void init(string key, string callbackObjectName)
    {
        Debug.Log("[AppsFlyer] init, callbacks to " + callbackObjectName);
    }

    public static void setCustomerUserID(string id)
    {
        Debug.Log("[AppsFlyer] customer user id " + id);
    }

    public static void updateServerUninstallToken(string token)
    {
        Debug.Log("[AppsFlyer] uninstall token " + token);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string args = eventValues == null ? "" : string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value));
        Debug.Log("[AppsFlyer] event " + eventName + " {" + args + "}");
    }
}
