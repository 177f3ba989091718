#region

using System.Security.Cryptography;
using pellaNo.Manager;
using Zenmetor.Plugins.ZenmetorAnalytics;
using Zenmetor.Plugins.AStats;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.IAP;


#if UNITY_IPHONE
#endif

#endregion

namespace pellaNo.Analytics
{
    public class gtAnalyticsManager : pellaNo.Objects.gtStaticComponent<gtAnalyticsManager>, Zenmetor.Plugins.ZenmetorAnalytics.IZenmetorAnalytics
    {
#region PRIVATE_MEMBERS

        //membersprivate:
        private int taskSCSourceTotal;
        private int taskHCSourceTotal;
        //membersprotected:
#endregion

#region PUBLIC_INTERFACE

        //membersinternal:
        //PROPERTIES
        public int TaskSCSourceTotal { get { return taskSCSourceTotal; } set { taskSCSourceTotal = value; } }
        public int TaskHCSourceTotal { get { return taskHCSourceTotal; } set { taskHCSourceTotal = value; } }
        #region IZenmetorAnalytics implementation
        public void RegisterService (Zenmetor.Plugins.ZenmetorAnalytics.IZenmetorAnalytics service)
        {
            if(!services.Contains(service))
            {
                services.Add(service);
            }
        }
        public void LogEvent (string name, string sortTag1, string sortTag2, string sortTag3, int? level, int? val, IDictionary<string, object> data, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            AStats_Wrapper.Instance.LogEvent(name, sortTag1, sortTag2, sortTag3, level, val, data);
        }
        public void LogEvent (string name, string st1, string st2, string st3, int? val, int? level, IDictionary<string, object> data)
        {
            LogEvent( name, st1, st2, st3, val, level, data, false);
        }
        public void LogInAppPurchaseInUsd (decimal price, string productId, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            foreach(IZenmetorAnalytics svc in services)
            {
                svc.LogInAppPurchaseInUsd(price, productId, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
            }
        }
        public void LogInAppPurchaseInUsd (decimal price, string sku, string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogInAppPurchaseInUsd( price, sku, missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogTutorialStepCompleted (string stepName, int? stepNumber, string tutorialId, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogTutorialStepCompleted(stepName, stepNumber, tutorialId, secondsInGame, userData);
        }
        public void LogTutorialStepCompleted (string stepName, int? stepNumber, string tutorialId, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogTutorialStepCompleted( stepName, stepNumber, tutorialId, secondsInGame, userData, false);
        }
        public void LogMissionCompleted (string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogMissionCompleted(missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
        }
        public void LogMissionCompleted (string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogMissionCompleted( missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogMissionFailed (string failureReason, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogMissionFailed(failureReason, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
        }
        public void LogMissionFailed (string failureReason, string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogMissionFailed( failureReason, missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogMissionStarted (string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogMissionStarted(missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
        }
        public void LogMissionStarted (string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogMissionStarted( missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogCurrencySink (int cost, string currencyName, string item, string itemCategory, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogCurrencySink(cost, currencyName, item, itemCategory, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
        }
        public void LogCurrencySink (int amount, string currencyName, string item, string itemCategory, string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogCurrencySink( amount, currencyName, item, itemCategory, missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogCurrencySource (int cost, string currencyName, string source, string sourceType, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogCurrencySource(cost, currencyName, source, sourceType, missionId, missionType, tier, hardCurrencyBalance, softCurrencyBalance, secondsInGame, userData);
        }
        public void LogCurrencySource (int amount, string currencyName, string source, string sourceType, string missionId, string missionType, string missionTier, int? hcBalance, int? scBalance, int? secondsInGame, IDictionary<string, object> userData)
        {
            LogCurrencySource( amount, currencyName, source, sourceType, missionId, missionType, missionTier, hcBalance, scBalance, secondsInGame, userData, false);
        }
        public void LogAdvertisementLoaded (string placement, string network, bool success, string adType, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogAdLoaded(placement, network, success, adType, userData);
        }
        public void LogAdvertisementLoaded (string placement, string network, bool success, string adType, IDictionary<string, object> userData)
        {
            LogAdvertisementLoaded( placement, network, success, adType, userData, false);
        }
        public void LogAdvertisementShown (string placement, string network, string adType, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogAdShown(placement, network, adType, userData);
        }
        public void LogAdvertisementShown (string placement, string network, string adType, IDictionary<string, object> userData)
        {
            LogAdvertisementShown( placement, network, adType, userData, false);
        }
        public void LogAdvertisementClicked (string placement, string network, string adType, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            Kontagent.LogAdClicked(placement, network, adType, userData);
        }
        public void LogAdvertisementClicked (string placement, string network, string adType, IDictionary<string, object> userData)
        {
            LogAdvertisementClicked( placement, network, adType, userData, false);
        }
        public void LogAdvertisementDismissed (string placement, string network, string adType, IDictionary<string, object> userData, bool forceLog)
        {
            if(!forceLog && IsPlayerCheater())
                return;

            foreach(IZenmetorAnalytics svc in services)
            {
                svc.LogAdvertisementDismissed(placement, network, adType, userData);
            }
        }
        public void LogAdvertisementDismissed (string placement, string network, string adType, IDictionary<string, object> userData)
        {
            LogAdvertisementDismissed( placement, network, adType, userData, false);
        }
        public void TrackRevenueInUsd (decimal price, IDictionary<string, object> data)
        {
            foreach(IZenmetorAnalytics svc in services)
            {
                svc.TrackRevenueInUsd(price, data);
            }
        }
        public void SetUserIdentifier (string userId)
        {
            // no-op
        }
        #endregion

        private const string ZenmetorAnalyticsAWSId = "AWS_ACCOUNT_ID_PLACEHOLDER";
        private const string ZenmetorAnalyticsAWSPoolId = "AWS_IDENTITY_POOL_ID_PLACEHOLDER";
        private const string ZenmetorAnalyticsAWSUnAuthedResourceName = "AWS_ROLE_ARN_PLACEHOLDER";
        private const string ZenmetorAnalyticsAWSAuthedResourceName = "AWS_ROLE_ARN_PLACEHOLDER";
        private const string ZenmetorAnalyticsAWSStreamNameQA = "zenmetor_mobile_kinesis_qa";
        private const string ZenmetorAnalyticsAWSStreamNameProd = "zenmetor_mobile_kinesis_prod";

        public string GetAnalyticsDeviceIdentifier()
        {
            // Transition to the ZenmetorAnalytics device id, just in case they're not the same
            if (AStats_Wrapper.Instance != null)
            {
                PlayerPrefs.SetString("analytics_device_id", AStats_Wrapper.Instance.GetDeviceId());
                return AStats_Wrapper.Instance.GetDeviceId();
            }

            // Return info from whichever analytics service is enabled
            string deviceId = string.Empty;
            if (analyticsRef != null && !string.IsNullOrEmpty(analyticsRef.GetAnalyticsDeviceIdentifier()))
            {
                deviceId = analyticsRef.GetAnalyticsDeviceIdentifier();
                PlayerPrefs.SetString("analytics_device_id", deviceId);
            }
            // Our backup in case the server code craps out... i.e., no one can be an id-less player!
            if (string.IsNullOrEmpty(deviceId))
                deviceId = PlayerPrefs.GetString("analytics_device_id");

            // This is really bad, it means we're dead in the water, nothing can be done from here...
            if (string.IsNullOrEmpty(deviceId))
                gtCrittercism.LogHandledException("gtAnalyticsManager.GetAnalyticsDeviceIdentifier - returning empty. This is really bad! An IAP is going to fail.");

            // return
            return deviceId;
        }
        public string GetAnalyticsApplicationName()
        {
            if (gtApplication.GetApplicationBuildType () == gtApplication.BuildType.Distribution 
                || gtApplication.GetApplicationBuildType () == gtApplication.BuildType.Release)
                return gtAnalyticsSettings.ZenmetorAnalyticsAppNameProd;

            return gtAnalyticsSettings.ZenmetorAnalyticsAppNameQA;
        }
        public string GetAnalyticsEnvironment()
        {
            if (gtApplication.GetApplicationBuildType () == gtApplication.BuildType.Distribution 
                || gtApplication.GetApplicationBuildType () == gtApplication.BuildType.Release)
                return "PROD";

            return "QA";
        }
        public override void OnPostLoadInit() { base.OnPostLoadInit(); }
        public virtual void InitAnalytics()
        {
            if(initialized)
                return;

            IDictionary<string, object> analyticsData = new Dictionary<string, object>();

            // Pass all the data that native plugins need then init it up
            analyticsData["GLUANALYTICS_APP_NAME"] = GetAnalyticsApplicationName();
            if (gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Distribution || gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Release)
                analyticsData["DEVELOPMENT_BUILD"] = false;
            else
                analyticsData["DEVELOPMENT_BUILD"] = true;

            analyticsData["USER_ID"] = gtGameManager.Instance.GetGtComponent<gtPlayer>().PlayerId;
            analyticsData["INTEGRITY_DEVICE_ROOTED"] = Integrity.IsJailbroken();
            
            // only ios...
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                analyticsData["AWS_ACCOUNT_ID"] = ZenmetorAnalyticsAWSId;
                analyticsData["AWS_IDENTITY_POOL_ID"] = ZenmetorAnalyticsAWSPoolId;
                analyticsData["AWS_UNAUTH_ROLE_ARN"] = ZenmetorAnalyticsAWSUnAuthedResourceName;
                analyticsData["AWS_AUTH_ROLE_ARN"] = ZenmetorAnalyticsAWSAuthedResourceName;
                analyticsData["AWS_REGION"] = "us-east-1";
            }
            ZenmetorAnalyticsFactory af = new ZenmetorAnalyticsFactory();
            initialized = true;
        }
        protected virtual bool IsPlayerCheater()
        {
            return false;
        }
#endregion

#region PRIVATE_INTERFACE

        //membersprivate:

        //membersprotected:
        private bool initialized = false;

#endregion

#region MEMBER_OBJECTS

        private IZenmetorAnalytics analyticsRef;
        private List<IZenmetorAnalytics> services = new List<IZenmetorAnalytics>();

#endregion

    }
}
