/*
 * Initializes Unity Ads when the component wakes and shows an ad on request. The outcome goes to
 * an optional callback, either from the ad result or as Failed when no ad is ready.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour
{
    [SerializeField]
    private string gameID = "YOUR_UNITY_ADS_GAME_ID";

    private void Awake()
    {
        bool testMode = false;
        Advertisement.Initialize (gameID, testMode);
    }

    public void ShowAd(string zone = "", System.Action<ShowResult> callback = null)
    {
        // An empty zone becomes null, so the ready check and Show receive null rather than an
        // empty string.
        if (string.Equals(zone, string.Empty))
        {
            zone = null;
        }
        // When no ad is ready, the callback gets Failed at once and Show is never called.
        if (!Advertisement.IsReady(zone))
        {
            Debug.LogWarning("AdManager - Advertisement is not ready: ");
            if (callback != null)
                callback (ShowResult.Failed);
            return;
        }

        var options = new ShowOptions ();
        // The wrapper logs the result, then forwards it to the caller's callback if one was given.
        options.resultCallback = result => {
            Debug.Log ("AdManager - result" + result);
            if (callback != null)
                callback (result);
        };  

        if (Advertisement.IsReady(zone))
            Advertisement.Show(zone, options);
        else {
            Debug.LogWarning("AdManager - Advertisement is not ready: ");
            if (callback != null)
                callback (ShowResult.Failed);
        }
    }
}
