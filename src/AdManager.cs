/*! \brief Manages ad providers
 * 	\ingroup ImplementationRef
 *
 * \details Displays interstitial ads, launch ads, and handles deep linking
 * Manages Fyber, AdColony, and Unity Ads
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using MiniJSON;
using pellaNo.Manager;
using pellaNo.Utilities;
using pellaNo.Objects;


/// <summary>
/// Routes game ad requests to inspector-configured provider helpers. Rewarded videos try AdColony
/// first, then Unity Ads, then an explanatory popup. Interstitials are prefetched through MoPub
/// only when the VariableTable gates allow it. Offer walls open directly or from a launch deep link
/// consumed on the first fade-in.
/// </summary>
public class AdManager : gtComponent {

	#region Provider Classes
	[System.Serializable]
	private class FyberManager
	{
		public FyberPlugin.Ad AdOffer {get; set;}

		[System.Serializable]
		public class OfferWall
		{
			[NonSerialized]
			public FyberPlugin.Settings settings;
			
			[SerializeField]
			public string type = string.Empty;
			[SerializeField]
			public string appId = string.Empty;
			[SerializeField]
			public string secToken = string.Empty;
		}

		[SerializeField]
		OfferWall[] walls;
		
		public void Initialize()
		{
		}
		
		/// <summary>
		/// An offer-wall ad is stored and started at once. AdOffer is then set back to null so a
		/// single delivery is started a single time.
		/// </summary>
		void DisplayOnAdAvailable(FyberPlugin.Ad ad)
		{
			switch (ad.AdFormat)
			{
				case FyberPlugin.AdFormat.OFFER_WALL:
					AdOffer = ad;
					break;
			}
			
			if (AdOffer != null)
			{
				AdOffer.Start();
				AdOffer = null;
			}
		}
		
		void OnAdStarted(FyberPlugin.Ad ad)
		{
			switch (ad.AdFormat)
			{
			case FyberPlugin.AdFormat.OFFER_WALL:
				AdOffer = null;
				break;
			}
		}

		void OnAdFinished(FyberPlugin.AdResult result)
		{
			
			switch (result.AdFormat)
			{
			case FyberPlugin.AdFormat.OFFER_WALL:
				gtLogger.Log(string.Format("Ad Offer closed with Result: {0} and Message: {1}", result.Status, result.Message));
				break;
			}
		}

		void OnAdNotAvailable(FyberPlugin.AdFormat adFormat)
		{
			switch (adFormat)
			{
			case FyberPlugin.AdFormat.OFFER_WALL:
				AdOffer = null;
				break;
			}
		}
		
		void OnRequestFail(FyberPlugin.RequestError error)
		{
			gtLogger.LogError("OnRequwstorError: " + error.Description);
		}

		/// <summary>
		/// Used by the deep-link path. It calls the wrapper directly, without the null check and
		/// breadcrumb that AdManager.LaunchOfferWall adds.
		/// </summary>
		public void LaunchOfferWall(string currencyName)
		{
			AAds_Wrapper.Instance.LaunchFreeCredits(currencyName);
		}
		
		// Action called when a native exception is received by the Fyber SDK.
		public void OnNativeExceptionReceivedFromSDK(string message)
		{
			
		}

		/// <summary>
		/// Called from DestroyComponent. Removing a delegate that is not subscribed leaves a C#
		/// event unchanged.
		/// </summary>
		public void CleanUp()
		{
			FyberPlugin.FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
			
			FyberPlugin.FyberCallback.AdAvailable -= DisplayOnAdAvailable;
			FyberPlugin.FyberCallback.AdNotAvailable -= OnAdNotAvailable;
			FyberPlugin.FyberCallback.RequestFail -= OnRequestFail;
			FyberPlugin.FyberCallback.AdStarted -= OnAdStarted;
			FyberPlugin.FyberCallback.AdFinished -= OnAdFinished;
		}
	}

	[System.Serializable]
	public class AdColonyManager
	{
		[System.Serializable]
		public class AdZone
		{
			[SerializeField]
			public string type = string.Empty;
			[SerializeField]
			public string zoneId = string.Empty;
		}
		
		[SerializeField]
		AdZone[] zones;

		[SerializeField]
		string appId = string.Empty;
		
		/// <summary>
		/// Subscribes only if the wrapper exists now; if it does not, later videos get no mute or
		/// unmute handling from these handlers.
		/// </summary>
		public void Initialize()
		{
			if (AAds_Wrapper.Instance != null)
			{
				AAds_Wrapper.Instance.OnVideoStarted += OnVideoStarted;
				AAds_Wrapper.Instance.OnVideoFinished += OnVideoFinished;
			}
		}
		
		/// <summary>
		/// The first zone whose type matches is used, and its type, not its zoneId, goes to the
		/// wrapper. True means the request was sent, not that a video played. The kill switch, no
		/// matching zone or a missing wrapper all return false, which lets AdManager fall back to
		/// Unity Ads.
		/// </summary>
		public bool ShowRewardedAd(string type)
		{
			if (KillSwitchManager.IsKilled("sdk_adcolony"))
				return false;

			gtLogger.Log("ads", string.Format("Adcolony - Attempting to play {0} ad.", type));
			for (int i = 0; i < zones.Length; ++i)
			{
				if (zones[i].type == type)
				{	
					if (AAds_Wrapper.Instance != null)
					{
						AAds_Wrapper.Instance.ShowVideoAd(zones[i].type);
						return true;
					}
				}
			}
			
			gtLogger.LogError("ads", string.Format("Adcolony - Unable to play ad of type: {0}", type));
			return false;
		}

		void OnVideoStarted()
		{
			GameManager.Instance.GetGtComponent<AudioManager>().Mute(true);
		}

		/// <summary>
		/// Audio is unmuted only when sound_is_off reads 0, which includes a missing key, so a
		/// player who turned sound off stays muted.
		/// </summary>
		void OnVideoFinished(bool adWasShown)
		{
			if (PlayerPrefs.GetInt("sound_is_off") == 0)
			{
				AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
				if (am != null)
				{
					am.Mute(false);
				}
			}
		}
	}

	[System.Serializable]
	public class UnityAdsManager
	{
		[System.Serializable]
		public class AdZone
		{
			[SerializeField]
			public string type = string.Empty;
			[SerializeField]
			public string zoneId = string.Empty;
		}
		
		[SerializeField]
		AdZone[] zones;

		/// <summary>
		/// Unlike AdColony, a matching zone that is not ready is passed over and the loop keeps
		/// looking at later zones of the same type. gamerSid joins player id and type, for example
		/// "123" and "coins" give "123_coins". Any exception is logged and reported as false, so
		/// the caller falls back to the popup.
		/// </summary>
		public bool ShowRewardedAd(string type)
		{
			try
			{
				if (KillSwitchManager.IsKilled("sdk_unity_ads"))
					return false;

				gtLogger.Log("ads", string.Format("Unity Ads - Attempting to play {0} ad.", type));
				for (int i = 0; i < zones.Length; ++i)
				{
					if (zones[i].type == type)
					{	
						if (UnityEngine.Advertisements.Advertisement.IsReady(zones[i].zoneId))
						{
							UnityEngine.Advertisements.ShowOptions so = new UnityEngine.Advertisements.ShowOptions();
							so.resultCallback = HandleResult;
							so.gamerSid = GameManager.Instance.GetGtComponent<Player>().PlayerId + "_" + zones[i].type;
							UnityEngine.Advertisements.Advertisement.Show(zones[i].zoneId, so);
							return true;
						}
					}
				}
				
				gtLogger.LogError("ads", string.Format("Unity Ads - Unable to play ad of type: {0}", type));
				return false;
			}
			catch (Exception ex)
			{
				gtCrittercism.LogHandledException(ex);
				return false;
			}
		}

		/// <summary>
		/// The result is only logged; nothing here grants a reward.
		/// </summary>
		void HandleResult(UnityEngine.Advertisements.ShowResult result)
		{
			switch(result)
			{
			case UnityEngine.Advertisements.ShowResult.Finished:
				gtLogger.Log("ads", "The ad was successfully shown.");
				break;
			case UnityEngine.Advertisements.ShowResult.Skipped:
				gtLogger.Log("ads", "The ad was skipped before reaching the end.");
				break;
			case UnityEngine.Advertisements.ShowResult.Failed:
				gtLogger.LogError("ads", "The ad failed to be shown.");
				break;
			}
		}
	}

	/// <summary>
	/// Reads the required level, launch delay and cooldown from a CSV asset. adIsReady is set only
	/// by the wrapper's interstitial-loaded event and cleared when the ad is shown, so Prefetch
	/// requests a new ad only while no loaded ad is waiting.
	/// </summary>
	[System.Serializable]
	public class ZenmetorMoPubManager
	{
		/// <summary>
		/// Both keys are VariableTable entries read by AdManager.FetchMoPubAd, not by this class.
		/// </summary>
		public const string AdStartVar = "ad_start";	//Int -- 1 = turns on ad showing
		public const string NextAdTimeVar = "next_show_ad_time"; //Time stamp -- Only shows interstitial ads after this time
		const string AD_USER_FLOW_KEY = "AdFlow";

		[SerializeField]
		TextAsset settings;

		[SerializeField]
		string ItunesAppId = string.Empty;

		public int RequiredLevel {get; private set;}

		uint launchTime;
		uint cooldown;
		uint cooldownStartTime;

		[SerializeField]
		string adUnitIphoneId = string.Empty;
		[SerializeField]
		string adUnitIpadId = string.Empty;

		bool launchAdReady = false;
		bool adIsReady = false;

		public void Initialize(AdManager adManager)
		{
			// settings must be assigned in the inspector, because its name is used to look up an
			// asset-bundle copy, which takes precedence when found.
			TextAsset refAsset = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(settings.name);
			if (refAsset != null)
			{
				settings = refAsset;
			}

			if(settings == null)
			{
				gtLogger.LogError("MoPub", "MoPub is missing a level csv in the inspector.");
			}

			// Every accepted row overwrites RequiredLevel, launchTime and cooldown, so the last
			// row wins. For example, rows "5,30,600" then "8,10,300" leave level 8, delay 10 and
			// cooldown 300. A failed parse stores 0. Each row needs at least three cells.
			List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(settings);

			if (csvData != null) {
				for (int i = 0; i < csvData.Count; ++i) {
					List<string> data = csvData[i];
					// The Length check comes first so the [0] index never runs on an empty cell.
					if ((data[0].Length > 0 && data[0][0] == '#') || string.IsNullOrEmpty(data[0])) // Comment in the CSV line
						continue;

					int level = 0;
					if (!int.TryParse(data [0], out level)) {
						gtLogger.LogWarning("MoPub", "Failed to parse level in: {0}, line {1}", settings.name, i);
					}

					RequiredLevel = level;

					if (!uint.TryParse(data [1], out launchTime)) {
						gtLogger.LogWarning("MoPub", "Failed to parse launch time in: {0}, line {1}", settings.name, i);
					}
					
					if (!uint.TryParse(data [2], out cooldown)) {
						gtLogger.LogWarning("MoPub", "Failed to parse cooldown in: {0}, line {1}", settings.name, i);
					}
				}

			}

			AAds_Wrapper.HandleOnInterstitialLoadedEvent += HandleonInterstitialLoadedEvent;
		}

		/// <summary>
		/// Returns true when a request is made, including when the wrapper is missing, and false
		/// when a loaded ad is already waiting. Unless ignoreCooldown is set, cooldownStartTime is
		/// restamped with the current time.
		/// </summary>
		public bool PrefetchInterstitialAd(string keywords, bool ignoreCooldown = false)
		{
			if (!adIsReady)
			{
				if (launchAdReady)
				{
					launchAdReady = false;
				}

				if (!ignoreCooldown)
				{
					//Reset the cooldown
					cooldownStartTime = gtTime.SecondsSince1970();
				}
                
                if (AAds_Wrapper.Instance != null)
                {
                    AAds_Wrapper.Instance.SetInterstitialPlacementId(keywords);
                }
                return true;
			}

			return false;
		}

		public void ShowInterstitialAd()
		{
			// adIsReady is cleared before showing so the next prefetch can load another ad. The
			// AdFlow transaction begun here is ended on dismiss and failed on failure or expiry.
			if (adIsReady)
			{
				gtCrittercism.BeginTransaction(AD_USER_FLOW_KEY);
				adIsReady = false;

                if (AAds_Wrapper.Instance != null)
                {
                    AAds_Wrapper.Instance.ShowInterstitialAd();
                }
			}
		}

		void HandleonInterstitialLoadedEvent()
		{
			adIsReady = true;
		}
		
		void HandleonInterstitialShownEvent()
		{
			GameManager.Instance.GetGtComponent<AudioManager>().Mute(true);
		}

	    void HandleInterstitialFailedEvent()
	    {
	        gtCrittercism.FailTransaction(AD_USER_FLOW_KEY);
    	}

    	void HandleInterstitialExpiredEvent()
    	{
	        gtCrittercism.FailTransaction(AD_USER_FLOW_KEY);
    	}
		
		void HandleonInterstitialDismissedEvent()
		{
			// Uses the same sound_is_off rule as the AdColony unmute.
			if (PlayerPrefs.GetInt("sound_is_off") == 0)
			{
				AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
				if (am != null)
				{
					am.Mute(false);
				}
			}


			gtCrittercism.EndTransaction(AD_USER_FLOW_KEY);
		}

		void HandleonInterstitialClickedEvent()
		{
			MoPub.reportApplicationOpen(ItunesAppId);
		}

		/// <summary>
		/// Waits launchTime seconds, then flags the launch ad as ready; the next prefetch clears
		/// that flag.
		/// </summary>
		IEnumerator ShowLaunchAd()
		{
			yield return new WaitForSeconds(launchTime);
			launchAdReady = true;

			yield break;
		}

		void OnDisable()
		{
			AAds_Wrapper.HandleOnInterstitialLoadedEvent -= HandleonInterstitialLoadedEvent;
		}
	}
	#endregion

	[SerializeField]
	FyberManager fyberManager = null;

	[SerializeField]
	AdColonyManager adColonyManager = null;

	[SerializeField]
	UnityAdsManager unityAdsManager = null;

	[SerializeField]
	ZenmetorMoPubManager moPubManager = null;
	public ZenmetorMoPubManager MoPubManagerRef { get { return moPubManager; } }

	#region gtComponent
	/// <summary>
	/// SDKs start only once a player id exists; otherwise nothing here initializes them, and
	/// InitializeSDKs stays public for a later call. Unity Ads has no Initialize step.
	/// </summary>
	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();

		string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;
		if (!string.IsNullOrEmpty(playerId))
		{
			InitializeSDKs();
		}
	}
	
	public override void OnFirstPostFadeIn(gtLocationData sceneData)
	{
		base.OnFirstPostFadeIn (sceneData);
		//If we came from a deep link, display the relevant offer wall
		HandleDeepLinking();
	}
	#endregion

	#region Public
	public void InitializeSDKs()
	{
		fyberManager.Initialize();
		adColonyManager.Initialize();
		moPubManager.Initialize(this);
	}
	
	public void LaunchOfferWall(string currencyName)
	{
		if (AAds_Wrapper.Instance != null)
			AAds_Wrapper.Instance.LaunchFreeCredits(currencyName);
		
		gtCrittercism.LeaveBreadcrumb("Saw Offer Wall");
	}
	
	public void ShowRewardedAd(string type)
	{
		// AdColony is tried first; Unity Ads is tried only when AdColony returns false.
		bool adStarted = adColonyManager.ShowRewardedAd(type);
		bool fromAdColony = true;
		if (!adStarted)
		{
			adStarted = unityAdsManager.ShowRewardedAd(type);
			fromAdColony = false;
		}
		if (!adStarted)
		{
			if (!KillSwitchManager.IsKilled("ios10adspopup"))
			{
				// For "iPhone OS 10.3.1", the prefix is removed and the text before the first '.'
				// gives 10. Text that does not parse leaves osVersion at 0, which leads to the
				// generic popup.
				float osVersion = -1;
				string tempStr = SystemInfo.operatingSystem;
				string tempStr2 = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
				float.TryParse(tempStr2.Substring(0,tempStr2.IndexOf(".")),out osVersion);
				if (osVersion >= 10)
				{
					// When the call returns false because the method is unsupported, the generic
					// popup shows at once. Otherwise the callback later shows the generic popup if
					// tracking is enabled, or a popup explaining limited ad tracking if it is not.
					if (!Application.RequestAdvertisingIdentifierAsync(
						(string advertisingId, bool trackingEnabled, string errorMsg) => {
							if(trackingEnabled){ // Check if user has limited Ad Tracking in iOS 10
								ShowNoVideosPopup();
							}else{
                                //show popup - stating why video ads do not work
                                ListManager lman = GameManager.Instance.GetGtComponent<ListManager>();
                                string popupTitle = lman.GetRandomItem(gtHelpers.Hash("popup_text:ad_track_off_title"));
                                string popupMsg = lman.GetRandomItem(gtHelpers.Hash("popup_text:ad_track_off"));
                                GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(popupTitle, popupMsg, "ok", null, "popup_generic");
							}
						}
					)){
						//This version of Unity doesn't support this method
						ShowNoVideosPopup();
					}
				}else{
					ShowNoVideosPopup();
				}
			}
		}
		else
		{
			if (fromAdColony)
				gtCrittercism.LeaveBreadcrumb("Saw Offer Video: adcolony");
			else
				gtCrittercism.LeaveBreadcrumb("SawOffer Video: unityads");
            
            // Counts views per ad type. On the first view, when the count read is 0, a reset time
            // one day ahead is stored. For example, a current time of 1,000,000 gives 1,086,400.
            VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
            int viewTimes = vt.GetValue(type + "_viewTimes");
            vt.SetValue(type + "_viewTimes", viewTimes + 1);
            if(viewTimes == 0)
            {
                vt.SetValue(type + "_resetTime", (int)gtTime.SecondsSince1970() + (60 * 60 * 24));
            }
		}
	}

	//Gets an ad ready in the background if we are not on any cooldowns
	public bool FetchMoPubAd(string keywords)
	{
		if (!KillSwitchManager.IsKilled("sdk_mopub"))
		{
			VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
			//Check to see if we are on a cooldown from a previous viewing
			if (vt.GetValue(ZenmetorMoPubManager.NextAdTimeVar) > gtTime.SecondsSince1970() && !GameManager.Instance.GetGtComponent<Player>().IsFullCheater)
			{
				return false;
			}
			
			//Check level requirement & var table setting
			if (GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel >= moPubManager.RequiredLevel && vt.GetValue(ZenmetorMoPubManager.AdStartVar) == 1)
			{
				return moPubManager.PrefetchInterstitialAd(keywords);
			}
		}
		
		return false;
	}

	public void ShowMoPubAd()
	{
		moPubManager.ShowInterstitialAd();
	}
    
    public void ShowNoVideosPopup()
    {
        ListManager lman = GameManager.Instance.GetGtComponent<ListManager>();
        string popupTitle = lman.GetRandomItem(gtHelpers.Hash("popup_text:no_free_video_title"));
        string popupMsg = lman.GetRandomItem(gtHelpers.Hash("popup_text:no_free_video"));
        GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(popupTitle, popupMsg, "ok", null, "popup_generic");
    }
	
	public override void DestroyComponent ()
	{
		fyberManager.CleanUp();
	}
	#endregion

	#region Private
	void HandleDeepLinking()
	{
		string launchUri = AJavaTools.Util.GetAndConsumeLaunchUriString();
		if (!string.IsNullOrEmpty(launchUri)) // Have a uri to look through
		{
			int inLoc = launchUri.LastIndexOf("://") + 3;
			if (launchUri.Length > inLoc)
			{
				int inLastSlashLoc = launchUri.LastIndexOf('/') + 1;
				string target = (inLastSlashLoc == inLoc) ? launchUri.Substring(inLoc) : launchUri.Substring(inLoc, inLastSlashLoc - inLoc - 1);
				string currency = (inLastSlashLoc == inLoc) ? "gems" : launchUri.Substring(inLastSlashLoc);
				
				gtLogger.Log("SEM","DeepLink target= " + target);
				gtLogger.Log("SEM","DeepLink currency= " + currency);
				
				if (target == "offerwall")
				{
					fyberManager.LaunchOfferWall(currency);
				}
				else if (target == "getfree")
				{
					GameManager.Instance.GetGtComponent<PopupManager>().PopupFreeOffers(currency);
				}
			}
		}
	}
	#endregion
}
