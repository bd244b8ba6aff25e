using UnityEngine;

public class AppsflyerManager : MonoBehaviour {


  private void Start () {

    Debug.Log("Start AppsFlyer Manager");

    string devKey = "";


    devKey = "YOUR_APPSFLYER_DEV_KEY";

    AppsFlyer.setAppsFlyerKey (devKey);
    AppsFlyer.setIsDebug (true);

#if UNITY_TVOS
    AppsFlyer.setAppID ("YOUR_TVOS_APP_ID");
    AppsFlyer.init (devKey, "AppsFlyerTrackerCallbacks");
#elif UNITY_IOS
        AppsFlyer.setAppID ("YOUR_IOS_APP_ID");
        AppsFlyer.init (devKey, "AppsFlyerTrackerCallbacks");
#elif UNITY_ANDROID
        AppsFlyer.setAppID ("YOUR_ANDROID_APP_ID");
        AppsFlyer.init (devKey, "AppsFlyerTrackerCallbacks");
#endif
	}
}
