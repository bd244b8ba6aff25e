// Stand-in for Unity Ads: once initialised an ad is ready; showing it records a log line and reports
// Finished through the result callback.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool _initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            _initialized = true;
            Debug.Log("[Ads] initialised for game " + gameId + (testMode ? " (test mode)" : ""));
        }

        public static bool IsReady(string placementId)
        {
            return _initialized;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = _initialized ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log("[Ads] ad " + (placementId ?? "(default placement)") + " shown: " + result);
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
        }
    }
}
