// Stand-in for the AJavaTools Android helper library: build flavour, device ids, native alerts and
// progress spinners, and the launch link. This machine is a plain desktop: the build counts as the
// Google Play flavour, there is no Android or advertising id, no launch link, and native dialogs
// are only logged (no one clicks them).
using UnityEngine;

namespace AJavaTools
{
    public static class Properties
    {
        public static bool IsBuildGoogle()
        {
            return true;
        }

        public static bool IsBuildAmazon()
        {
            return false;
        }
    }

    public static class DeviceInfo
    {
        public static string GetAndroidID()
        {
            return null;
        }

        public static string GetAdvertisingId()
        {
            return null;
        }
    }

    public static class UI
    {
        /// <summary>
        /// A native alert: only logged. Its buttons are never clicked, so the named callback is not
        /// sent to the game object.
        /// </summary>
        public static void ShowAlert(string gameObjectName, string callbackName, string title, string message, string button1, string button2, string button3)
        {
            Debug.Log("AJavaTools.UI alert \"" + title + "\": " + message);
        }

        public static void StartIndeterminateProgress(int style)
        {
            Debug.Log("AJavaTools.UI: progress started");
        }

        public static void StopIndeterminateProgress()
        {
            Debug.Log("AJavaTools.UI: progress stopped");
        }
    }

    public static class Util
    {
        public static string GetAndConsumeLaunchUriString()
        {
            return null;
        }
    }
}
