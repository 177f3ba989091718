// Stand-in for the Fyber ads SDK (FyberPlugin namespace): the ad, result and error types and the
// callback events. No ad is ever available on this machine, so the events are never raised.
using System;
using UnityEngine;

namespace FyberPlugin
{
    public enum AdFormat
    {
        OFFER_WALL
    }

    public class Settings
    {
    }

    public class Ad
    {
        public AdFormat AdFormat { get; private set; }

        public void Start()
        {
            Debug.Log("Fyber: no ad to start");
        }
    }

    public class AdResult
    {
        public AdFormat AdFormat { get; private set; }

        public string Status { get; private set; }

        public string Message { get; private set; }
    }

    public class RequestError
    {
        public string Description { get; private set; }
    }

    public static class FyberCallback
    {
        public static event Action<string> NativeError;

        public static event Action<Ad> AdAvailable;

        public static event Action<AdFormat> AdNotAvailable;

        public static event Action<RequestError> RequestFail;

        public static event Action<Ad> AdStarted;

        public static event Action<AdResult> AdFinished;
    }
}
