// A plain stand-in for the device: the game's Android utility bridge (device facts, the activity's pause/resume hooks, sharing, clipboard and store
// links), compiled into the game's assembly. On a desktop it answers as a plain device: not a debug device, no 2x assets, no APK, no store link and no
// extra asset groups; the device country comes from the machine's region; native screens are only logged. A share
// callback is kept until CallImageShareCallback runs it once.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CustomAndroidUtils
{
    public static CustomAndroidUtils Instance { get; private set; }

    public static SaveFoundPopup SocialLoginPopup;

    public static bool GroupChatFlag;

    public static string AndroidStoreLink
    {
        get { return string.Empty; }
    }

    public static string StreamingAssetsAPKPath
    {
        get { return string.Empty; }
    }

    private Action imageShareCallback;

    /// <summary>Starts the Android side: this bridge, and the platform sign-in wrapper that the game reaches through ASocial_Wrapper.Instance.</summary>
    public static void Init()
    {
        if (Instance == null)
        {
            Instance = new CustomAndroidUtils();
        }
        ASocial_Wrapper.Init();
    }

    public static bool IsZenmetorDebug()
    {
        return false;
    }

    public static bool Use2xAssets()
    {
        return false;
    }

    /// <summary>
    /// The two-letter country of this machine's region, "US" when it has none.
    /// </summary>
    public string DeviceCountry()
    {
        try
        {
            string country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            return (country.Length == 2) ? country : "US";
        }
        catch (ArgumentException)
        {
            return "US";
        }
    }

    public string GetAppVersionNameOverride()
    {
        return null;
    }

    public List<string> GetExtraDebugAssetGroups()
    {
        return null;
    }

    public string AddAndroidBuildTag(string text)
    {
        return text + "desktop";
    }

    public void PlayerSelected()
    {
    }

    public void OnPause()
    {
    }

    public void OnResume()
    {
    }

    public void HandleUpdates()
    {
    }

    public void ChangeGameCenterForAndroid()
    {
    }

    public void ShowSocialPopup()
    {
        Debug.Log("CustomAndroidUtils: no social popup on this machine");
    }

    public void LaunchKKH()
    {
        Debug.Log("CustomAndroidUtils: the other game is not installed on this machine");
    }

    public void CopyToClipboard(string text)
    {
        Debug.Log("CustomAndroidUtils: copy to clipboard: " + text);
    }

    public void TrackRevenueInCents(decimal cents)
    {
        Debug.Log("CustomAndroidUtils: revenue " + cents + " cents");
    }

    public void SetImageShareCallback(Action callback)
    {
        imageShareCallback = callback;
    }

    public void CallImageShareCallback()
    {
        Action callback = imageShareCallback;
        imageShareCallback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
