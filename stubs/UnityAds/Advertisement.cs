// Stand-in for the Unity Ads service (UnityEngine.Advertisements). No ad is ever ready on this
// machine; showing one answers Failed at once.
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

        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string zoneId)
        {
            return false;
        }

        public static void Show(string zoneId, ShowOptions options)
        {
            Debug.Log("Unity Ads: no ad ready for " + zoneId);
            if (options != null && options.resultCallback != null)
            {
                options.resultCallback(ShowResult.Failed);
            }
        }
    }
}
