// Stand-in for the MoPub ads SDK: the app-open report is logged; nothing is sent.
using UnityEngine;

public static class MoPub
{
    public static void reportApplicationOpen(string iTunesAppId)
    {
        Debug.Log("MoPub: app open reported for " + iTunesAppId);
    }
}
