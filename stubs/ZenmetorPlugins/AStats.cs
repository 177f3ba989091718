// Stand-in for Zenmetor's Android analytics bridge (Zenmetor.Plugins.AStats): the Adjust and
// Kontagent trackers and the device quality tier. Each call logs what it is given; nothing is
// sent anywhere. The device id is a fixed one for this machine.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Zenmetor.Plugins.AStats
{
    public static class Adjust
    {
        public static void Init()
        {
            Debug.Log("AStats.Adjust: Init");
        }

        public static void LogEvent(string name)
        {
            Debug.Log("AStats.Adjust: event " + name);
        }

        public static void TrackRevenueInUsd(decimal price)
        {
            Debug.Log("AStats.Adjust: revenue " + price + " USD");
        }
    }

    public class KontagentProperties
    {
        public string DeviceTier;

        public string DeviceTierFallback;

        public string UserId;
    }

    /// <summary>
    /// An event's fields, set one by one; each setter returns the event itself.
    /// </summary>
    public class KontagentEvent
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public KontagentEvent V(string value) { return Set("v", value); }

        public KontagentEvent L(string value) { return Set("l", value); }

        public KontagentEvent St1(string value) { return Set("st1", value); }

        public KontagentEvent St2(string value) { return Set("st2", value); }

        public KontagentEvent St3(string value) { return Set("st3", value); }

        public KontagentEvent AddData(IDictionary<string, object> data)
        {
            if (data != null)
            {
                foreach (KeyValuePair<string, object> pair in data)
                {
                    fields[pair.Key] = pair.Value;
                }
            }
            return this;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> pair in fields)
            {
                parts.Add(pair.Key + "=" + pair.Value);
            }
            return string.Join(", ", parts);
        }

        private KontagentEvent Set(string key, string value)
        {
            fields[key] = value;
            return this;
        }
    }

    public static class Kontagent
    {
        private static string deviceId;

        public static void Init(KontagentProperties properties)
        {
            Log("Init", properties.UserId, properties.DeviceTier, properties.DeviceTierFallback);
        }

        public static string GetGameName()
        {
            return string.Empty;
        }

        public static string GetEnvironment()
        {
            return "desktop";
        }

        /// <summary>
        /// A fixed id for this machine, made from its name.
        /// </summary>
        public static string GetDeviceId()
        {
            if (deviceId == null)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes("desktop:" + Environment.MachineName));
                    deviceId = new Guid(hash).ToString();
                }
            }
            return deviceId;
        }

        public static void LogEvent(string name, KontagentEvent kontagentEvent)
        {
            Log("event " + name, kontagentEvent);
        }

        public static void TrackRevenueInUsd(decimal price)
        {
            Log("revenue USD", price);
        }

        public static void LogTutorialStepCompleted(string stepName, int? stepNumber, string tutorialId, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("tutorial step completed", stepName, stepNumber, tutorialId, secondsInGame);
        }

        public static void LogMissionStarted(string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("mission started", missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame);
        }

        public static void LogMissionCompleted(string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("mission completed", missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame);
        }

        public static void LogMissionFailed(string failureReason, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("mission failed", failureReason, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame);
        }

        public static void LogCurrencySink(int amount, string currencyName, string item, string itemCategory, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("currency sink", amount, currencyName, item, itemCategory, missionId, missionType, tier);
        }

        public static void LogCurrencySource(int amount, string currencyName, string source, string sourceType, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            Log("currency source", amount, currencyName, source, sourceType, missionId, missionType, tier);
        }

        public static void LogAdLoaded(string placement, string network, bool success, string adType, IDictionary<string, object> userData)
        {
            Log("ad loaded", placement, network, success, adType);
        }

        public static void LogAdShown(string placement, string network, string adType, IDictionary<string, object> userData)
        {
            Log("ad shown", placement, network, adType);
        }

        public static void LogAdClicked(string placement, string network, string adType, IDictionary<string, object> userData)
        {
            Log("ad clicked", placement, network, adType);
        }

        private static void Log(string what, params object[] values)
        {
            Debug.Log("AStats.Kontagent: " + what + " (" + string.Join(", ", values) + ")");
        }
    }

    /// <summary>
    /// The device's quality tier; a desktop has its own.
    /// </summary>
    public static class AndroidQualitySettings
    {
        public class QualityTier
        {
            public string Tier = "desktop";

            public string Fallback = "desktop";
        }

        public static readonly QualityTier Quality = new QualityTier();
    }
}
