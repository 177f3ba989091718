// Stand-in for the game's Android ads bridge (AAds_Wrapper: video ads, interstitials and the
// free-credits offer wall). No ad is ever available on this machine: an interstitial never loads,
// a video request finishes at once without showing anything, and the offer wall does not open.
using System;
using UnityEngine;

public class AAds_Wrapper
{
    private static AAds_Wrapper instance;

    public static event Action HandleOnInterstitialLoadedEvent;

    public event Action OnVideoStarted;

    public event Action<bool> OnVideoFinished;

    public static AAds_Wrapper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new AAds_Wrapper();
            }
            return instance;
        }
    }

    public void PreloadVideoAd(string currencyName)
    {
        Debug.Log("AAds_Wrapper: no video ad to preload for " + currencyName);
    }

    /// <summary>
    /// No video is available: answers at once that no ad was shown.
    /// </summary>
    public void ShowVideoAd(string zoneType)
    {
        Debug.Log("AAds_Wrapper: no video ad available for " + zoneType);
        if (OnVideoFinished != null)
        {
            OnVideoFinished(false);
        }
    }

    public void SetInterstitialPlacementId(string placementId)
    {
        Debug.Log("AAds_Wrapper: no interstitial for " + placementId);
    }

    public void ShowInterstitialAd()
    {
        Debug.Log("AAds_Wrapper: no interstitial to show");
    }

    public void LaunchFreeCredits(string currencyName)
    {
        Debug.Log("AAds_Wrapper: no offer wall for " + currencyName);
    }
}
