// Stand-in for the Upsight analytics and push SDK: the calls are logged; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class Upsight
{
    public static void requestAppOpen()
    {
        Debug.Log("Upsight: app open");
    }

    public static void registerForPushNotifications()
    {
        Debug.Log("Upsight: no push notifications on this machine");
    }

    public static void sendContentRequest(string placement, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions)
    {
        Debug.Log("Upsight: no content for " + placement);
    }
}
