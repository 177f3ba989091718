/*
 * Runs the game's timed promotions, event promos and purchasable special offers, and decides when
 * players can see free video or other offers. OnPostLoadInit parses the event timing, offers and
 * free-offer CSV assets, restores saved progress, picks the current event and loads that event's
 * promos into inactivePromos. After the first fade-in, each Update moves promos between
 * inactivePromos and activePromos by time window, level, gender, variable gates and completion,
 * then may auto-open the promo screen. Progress per promo and the list of finished events are kept
 * in savedPromoProgress and savedEventProgress, copied into a SaveFile and finalized when the save
 * manager triggers a save. A PlayerPrefs copy of event progress is checked against the saved value
 * once after the first fade-in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using FyberPlugin;

/// <summary>
/// Driven by gtComponent lifecycle callbacks. OnPostLoadInit builds all state. Update stays idle
/// until OnPostFadeIn clears isFading, and OnPreSceneChange sets it again, so promos are not
/// evaluated or auto-opened while a scene is changing.
/// </summary>
public class PromoManager : gtComponent
{
	/// <summary>
	/// Version written into the save metadata; LoadSavedData reads nothing from a save whose
	/// version differs, so progress then starts empty.
	/// </summary>
	private const int currentSaveVersion = 1;
	/// <summary>
	/// Keys inside the promo save file; SetupSaveData, UpdateSaveData and LoadSavedData must all
	/// use the same three keys.
	/// </summary>
	private const string lastAutoOpenTimeKey = "last_open";
	private const string promosKey = "promos";
	private const string eventsKey = "events";

	/// <summary>
	/// Raised by UpdateCurrentEvent only when the current event changes to a different non-null
	/// event, after that event's promos have been loaded.
	/// </summary>
	public CurrentEventChanged OnCurrentEventChanged;
	public delegate void CurrentEventChanged(PromoEvent promoEvent);

	/// <summary>
	/// Invoked for every promo that UpdateActivePromos moves into or out of the active set. It is
	/// called without a null check, so a handler must be attached before any promo changes state.
	/// </summary>
	public PromoActivated OnPromoChanged;
	public delegate void PromoActivated(Promo promo);
	
	/// <summary>
	/// Ten columns cover indices 0 to 9, which the PromoEvent constructor reads without checking
	/// the row length.
	/// </summary>
	private readonly int csvColumns = 10;

	/// <summary>
	/// Kept in CSV file order; GetCurrentEvent returns the first eligible entry, so an earlier row
	/// wins when event windows overlap.
	/// </summary>
	private List<PromoEvent> csvEvents = new List<PromoEvent>();
	/// <summary>
	/// Promos currently shown, keyed by PromoID. UpdateActivePromos removes a promo from
	/// inactivePromos when it adds it here, and the reverse when it deactivates it.
	/// </summary>
	private Dictionary<string, Promo> activePromos = new Dictionary<string, Promo>();
	/// <summary>
	/// Candidates for activation, keyed by PromoID. UpdateCurrentEvent assigns the current event's
	/// dictionary itself to this field, so removals here also remove the entry from
	/// currentEventPromos.
	/// </summary>
	private Dictionary<string, Promo> inactivePromos = new Dictionary<string, Promo>();
	private Dictionary<string, Promo> currentEventPromos = new Dictionary<string, Promo>();

	private readonly string saveDataId = "Promos";
	/// <summary>
	/// Persisted PromoID to progress. EndPromo deletes the entry, so in OnPostLoadInit an entry
	/// that is left over for an inactive promo means that promo's event ended before its window
	/// closed.
	/// </summary>
	private Dictionary<string, int> savedPromoProgress = new Dictionary<string, int>();
	/// <summary>
	/// CSV names of events recorded as finished. The set is saved, and GetCurrentEvent skips these
	/// events from then on.
	/// </summary>
	private HashSet<string> savedEventProgress = new HashSet<string>();

	public PromoEvent CurrentEvent { get { return this.currentEvent; } }
	public Dictionary<string, SpecialOffer> Offers { get { return this.offersLookup; } }
	public Dictionary<string, Promo> ActivePromos { get { return this.activePromos; } }

	/// <summary>
	/// Write-only setter. OpenActivePromos, when timed, opens a promo only once the current time
	/// minus the promo's OpenDelay reaches this value.
	/// </summary>
	public uint LastAutoOpenTime { set { this.lastAutoOpenTime = value; } }
	/// <summary>
	/// Created by UpdateActivePromos the first time a Gvg-type promo is activated. While it is
	/// null, GvgLeaderboard promos are never activated.
	/// </summary>
	public GvgNetworkLayer GvgServer { get; private set; }

	private PromoEvent currentEvent;
	private Player player;
    private VariableTable varTable;

	/// <summary>
	/// Starts true, so Update does nothing until the first OnPostFadeIn.
	/// </summary>
	private bool isFading = true;
	
	/// <summary>
	/// allOffers keeps every parsed offer, including repeated UniqueIds. offersLookup keeps only
	/// the first offer for each UniqueId. UpdateActivePromos indexes offersLookup by PromoID for
	/// active Offer and Crossover promos, so their ids must be present as keys.
	/// </summary>
	private List<SpecialOffer> allOffers;
	private Dictionary<string, SpecialOffer> offersLookup;

	/// <summary>
	/// Created by SetupSaveData, filled by UpdateSaveData, and finalized and registered by
	/// OnSaveTriggered.
	/// </summary>
	private SaveFile saveData;
	
	/// <summary>
	/// Scratch lists that are cleared at the start of each UpdateActivePromos pass and then filled
	/// with promos to activate or deactivate.
	/// </summary>
	private List<Promo> setActivePromos = new List<Promo>();
	private List<Promo> setInactivePromos = new List<Promo>();

	/// <summary>
	/// Set in OnPostLoadInit when an active event promo already has progress; OnPostFadeIn consumes
	/// it once and clears it.
	/// </summary>
	private bool showStartNotif = false;
	/// <summary>
	/// Compared with gtTime.SecondsSince1970 in OpenActivePromos. It is reset to 0 whenever a promo
	/// is activated, and it is saved and loaded with the promo save file.
	/// </summary>
	private uint lastAutoOpenTime = 0;

    /// <summary>
    /// Each CSV asset is first looked up by name through gtAssetBundleManager; the inspector asset
    /// is used only when no bundle file is found.
    /// </summary>
    [SerializeField]
    private TextAsset eventTimingCsv;
    [SerializeField]
    private TextAsset offersCsv;
	[SerializeField]
	private TextAsset freeOffersCsv;
	[SerializeField]
	private string[] promoResourcePaths;
	/// <summary>
	/// Maps a currency name to its FreeOffer rules. It stays null when the free offers asset is
	/// missing, and then every free-offer check returns false.
	/// </summary>
	private Dictionary<string, FreeOffer> FreeOffers { get; set; }
	
	/// <summary>
	/// The order matters. The player must be fetched before GetCurrentEvent and UpdateActivePromos,
	/// which bail out when it is null. The CSVs are parsed before anything reads allOffers. The
	/// save is loaded before UpdateCurrentEvent because GetCurrentEvent skips events in
	/// savedEventProgress. Saved progress is applied only after the current event's promos sit in
	/// inactivePromos.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		this.player = GameManager.Instance.GetGtComponent<Player>();
        this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();

		ParseEventTimingCsv();
		ParseOffersCsv();
		ParseFreeOffersCsv();

		SaveGameManager saveGameMgr = GameManager.Instance.GetGtComponent<SaveGameManager>();
		// A null result means no promo save exists yet; in that case the save file is only
		// created, from the empty defaults.
		Dictionary<string, object> loadedData = (Dictionary<string, object>)saveGameMgr.GetSaveData(this.saveDataId);
		if(loadedData != null) {
			LoadSavedData(loadedData);
			// SetupSaveData runs after LoadSavedData, so the new save file is built from the
			// loaded dictionary, time and events, and UpdateSaveData then writes them again.
			SetupSaveData();
			UpdateSaveData();
		}
		else {
			SetupSaveData();
		}
		// From here on, every triggered save finalizes this manager's save file through
		// OnSaveTriggered.
		saveGameMgr.OnGameSaveHighestTriggered += OnSaveTriggered;

		// Go through all the csv events, and get the current event based off of time
		// and players current level
		UpdateCurrentEvent();
		
		if(this.savedPromoProgress != null) {
			bool refresh_save = false;
			// The loop below removes entries from savedPromoProgress, directly and through
			// EndPromo. Removing from a dictionary while enumerating it throws, so the loop walks
			// this copy instead.
			Dictionary<string, int> saved_promos = new Dictionary<string, int>();
			foreach(KeyValuePair<string, int> kvp in this.savedPromoProgress) {
				saved_promos.Add (kvp.Key, kvp.Value);
			}

			foreach (var saved_kvp in saved_promos) {
				if(this.activePromos.ContainsKey(saved_kvp.Key)) {
					this.activePromos[saved_kvp.Key].UpdateFromSaveData(saved_kvp.Value);
				} 
				else if(this.inactivePromos.ContainsKey(saved_kvp.Key)) {
					this.inactivePromos[saved_kvp.Key].UpdateFromSaveData(saved_kvp.Value);

					// If it is "inactive", and has progress saved, that means our event ended before
					// we wanted it to. This would only happen if we end early due to completion.
					// End this promo now if it has progress (started). No progress = set to zero.
					if(this.inactivePromos[saved_kvp.Key].PromoType != PromoTypes.ExclusivePack && this.inactivePromos[saved_kvp.Key].PromoEventType != PromoEventTypes.Gvg) { //exclusive packs use the savedPromoProgress not inactivePromo values
						EndPromo(this.inactivePromos[saved_kvp.Key]);
						refresh_save = true;
					}
				} 
				else {
					savedPromoProgress.Remove(saved_kvp.Key); // remove extra saved promo, takes up PlayerPrefs storage space
					gtLogger.LogWarning("manager", "Saved promo no longer exists in the list of loaded promos.");
				}
			}

			// Writes the pruned progress into the save file and asks the save manager to persist
			// it straight away.
			if(refresh_save) {
				UpdateSaveData();
				GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
			}		
		}

		// Update to set the current active promos
		UpdateActivePromos();

		// If we have progress saved, and the event starts after a scene change, we don't want to show a start notification (that
		// would be very spammy).
		// I'll signal to do it after the fade is over...
		foreach(Promo promo in GetSortedActivePromos())	{
			// Only active EventPromo entries with progress above zero set the flag; OnPostFadeIn
			// then replays their notification once.
			if(promo.PromoType == PromoTypes.EventPromo && promo.CurrentEventProgress > 0) {
				this.showStartNotif = true;
			}
		}
	}

	/// <summary>
	/// Compares each saved progress value for an active promo with the PlayerPrefs copy under
	/// event_progress_ plus the PromoID. A higher saved value is written to PlayerPrefs. A higher
	/// PlayerPrefs value is given back as progress: saved 40 and PlayerPrefs 55 adds 15 through
	/// IncreaseCurrentEventProgress.
	/// </summary>
	public override void OnFirstPostFadeIn( pellaNo.Objects.gtLocationData sceneData )
	{
		base.OnFirstPostFadeIn( sceneData );

		// When this kill switch is on, the PlayerPrefs comparison is skipped entirely.
		if(KillSwitchManager.IsKilled ("event_hack")) {
			gtCrittercism.LeaveBreadcrumb("Promo Prefs Hack is killed.");
			return;
		}

		List<Promo> toReward = new List<Promo> ();
		List<int> rewardAmounts = new List<int> ();

		foreach(KeyValuePair<string, int> kvp in this.savedPromoProgress) {
			var eventId = kvp.Key;

			if(this.activePromos.ContainsKey(eventId)) {
				int prefProgress = 0;
				if(PlayerPrefs.HasKey("event_progress_" + eventId)) {
					prefProgress = PlayerPrefs.GetInt("event_progress_" + eventId);
				}

				if(kvp.Value > prefProgress) {
					PlayerPrefs.SetInt("event_progress_" + eventId, kvp.Value);
				} else if(prefProgress > kvp.Value) {
					gtCrittercism.LeaveBreadcrumb("Found an event " + eventId + " where our progress was less than player pref progress.");
					toReward.Add(activePromos[eventId]);
					rewardAmounts.Add(prefProgress - kvp.Value);
				}
			}
		}

		// Rewards are gathered first and applied after the loop, so any change a promo makes to
		// savedPromoProgress happens outside its enumeration.
		for (int i = 0; i < toReward.Count; i++) {
			toReward[i].IncreaseCurrentEventProgress(rewardAmounts[i]);
		}
	}

	/// <summary>
	/// The current event is refreshed first, so a newly loaded event's promos are already in
	/// inactivePromos when the activation pass runs. The timed auto-open check follows.
	/// </summary>
	public void Update()
	{
		if (!this.postLoadInitDone || this.isFading)
			return;

		// Don't update promos when we're syncing the time with server. It will cause new promos to be spawned. Basically a workaround for Crittercism Issue 62
		if (GameManager.Instance.SyncingTimeWithServer)
			return;

		// base.Update is reached only when init is done, no fade is in progress and no server time
		// sync is running.
		base.Update();

		// Update current event
		UpdateCurrentEvent();
		
		// Update promos
		UpdateActivePromos();
		
		OpenActivePromos(true);
	}
	
	public override void OnPreSceneChange( pellaNo.Objects.gtLocationData sceneData )
	{
		// Stops Update from running until the next OnPostFadeIn.
		this.isFading = true;
	}

	public override void OnPostFadeIn( pellaNo.Objects.gtLocationData sceneData )
	{
		base.OnPostFadeIn( sceneData );

		// Each active event promo with progress receives AwardEventProgress(0, true), the start
		// notification that OnPostLoadInit put off until after the fade.
		if(this.showStartNotif) {
			foreach(Promo promo in GetSortedActivePromos()) {
				if(promo.PromoType == PromoTypes.EventPromo && promo.CurrentEventProgress > 0) {
					promo.AwardEventProgress(0, true);
				}
			}
			this.showStartNotif = false;
		}
		// Clearing the flag is what lets Update and CanAutoOpenPromoScreen proceed.
		this.isFading = false;
	}
	
	/// <summary>
	/// Returns true when at least one active promo is not cheater-blocked; an empty activePromos
	/// returns false.
	/// </summary>
	public bool HasActivePromo()
	{
		bool hasPromo = false;
		foreach(var promo in this.activePromos.Values) {
			if(!this.IsPromoCheaterBlocked(promo)) {
				hasPromo = true;
			}
		}
		return (this.activePromos.Count > 0 && hasPromo);
	}

	/// <summary>
	/// Returns true when any active promo's PromoID is also a key of offersLookup, whose keys are
	/// offer UniqueIds.
	/// </summary>
	public bool HasActiveOffer()
	{
		foreach (KeyValuePair<string, Promo> kvp in activePromos)
		{
			if (offersLookup.ContainsKey(kvp.Value.PromoID)) {
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Counts active promos that are neither in their grace period nor cheater-blocked; the blocked
	/// ones stay active but are left out of the count.
	/// </summary>
	public int NumActivePromos()
	{
		int num = 0;
		foreach(var promo in this.activePromos.Values) {
			//cheaters should still receive grace period to finish
			if(!promo.IsInGracePeriod && !this.IsPromoCheaterBlocked(promo)) {
				num++;
			}
		}
		return num;
	}
	
	public bool IsPromoActive(string promoID)
	{
		return this.activePromos.ContainsKey(promoID);
	}

	/// <summary>
	/// Only players flagged as full cheaters are blocked, and only for the seven listed types.
	/// Offer, GemSale, ExclusivePack and any other type are never blocked here.
	/// </summary>
	public bool IsPromoCheaterBlocked(Promo promo)
	{
		if(this.player != null && this.player.IsFullCheater) {
			if(promo.PromoType == PromoTypes.Clothing
			   || promo.PromoType == PromoTypes.Crossover
			   || promo.PromoType == PromoTypes.EventPromo
			   || promo.PromoType == PromoTypes.Featured
			   || promo.PromoType == PromoTypes.Giftbox
			   || promo.PromoType == PromoTypes.Community
			   || promo.PromoType == PromoTypes.GvgLeaderboard) //gvg announcement does not need to be blocked but the event itself should.
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Uses the first non-grace EventPromo in dictionary order; with none active, nothing is
	/// awarded.
	/// </summary>
	public void RewardActiveEventPromoProgress(int amount)
	{
		var activeEvent = GetActiveEventPromo();
		if (activeEvent != null) {
			RewardEventPromoProgress(activeEvent, amount);
		}
	}
	
	/// <summary>
	/// Inactive and unknown ids are only logged, and no progress is given.
	/// </summary>
	public void RewardEventPromoProgress(string promoID, int amount)
	{
		if(this.activePromos.ContainsKey(promoID)) {
			RewardEventPromoProgress(this.activePromos[promoID], amount);
		}
		else if(this.inactivePromos.ContainsKey(promoID)) {
			gtLogger.LogWarning("manager", "Attempting to award to inactive promo: " + promoID);
		}
		else {
			gtLogger.LogWarning("manager", "Attempting to award to non-existant promo: " + promoID);
		}
	}
	
	/// <summary>
	/// Progress is given only when the promo is in activePromos, outside its grace period, and the
	/// player is not a full cheater; otherwise the call does nothing silently.
	/// </summary>
	public void RewardEventPromoProgress(Promo promo, int amount)
	{
		if(this.activePromos == null){
			gtCrittercism.LogHandledException("RewardEventPromoProgress - activePromos was null.");
			return;
		}

		if(promo == null){
			gtCrittercism.LogHandledException("RewardEventPromoProgress - promo was null.");
			return;
		}

		if(this.player == null){
			gtCrittercism.LogHandledException("RewardEventPromoProgress - player was null.");
			return;
		}

		// If the promo is in the set of active ones, and
		// we aren't currently in a grace period (increasing progress if in a grace period would be weird) or player is cheater
		if(this.activePromos.ContainsKey(promo.PromoID) && !promo.IsInGracePeriod && !this.player.IsFullCheater) {
			promo.AwardEventProgress(amount, false);

			gtCrittercism.LeaveBreadcrumb ("RewardEventPromoProgress");
		}
	}

	/// <summary>
	/// Builds the list by insertion, ascending by Priority. A promo goes in before the first entry
	/// with a strictly higher Priority, so equal priorities keep dictionary order. For example,
	/// priorities 2, 1, 2 give 1, 2, 2.
	/// </summary>
	public List<Promo> GetSortedActivePromos()
	{
		List<Promo> sortedPromos = new List<Promo>();

		foreach(var kvp in this.activePromos) {
			Promo promo = kvp.Value;

			bool inserted = false;

			// Clothing Promos should be removed from the active promo list
			// if complete so that the list updates accordingly.
			if (promo.PromoComplete && (promo.PromoType == PromoTypes.Clothing)) {
				continue;
			}

			for(int i = 0; i < sortedPromos.Count; i++) {
				if(promo.Priority < sortedPromos[i].Priority) {
					sortedPromos.Insert(i, promo);
					inserted = true;
					break;
				}
			}

			if (!inserted) {
				sortedPromos.Add(promo);
			}
		}

		return sortedPromos;
	}

	public Promo GetActivePromo(string promoID)
	{
		if(this.activePromos.ContainsKey(promoID)) {
			return this.activePromos[promoID];
		}
		return null;
	}

	/// <summary>
	/// Returns the first matching promo in dictionary enumeration order, or null.
	/// </summary>
	public Promo GetActivePromo(PromoTypes promoType)
	{
		foreach(var kvp in this.activePromos) {
			var promo = kvp.Value;
			if(promo.PromoType == promoType) {
				return promo;
			}
		}
		return null;
	}
	
	public Promo GetActiveEventPromo()
	{
		foreach(var kvp in this.activePromos) {
			if(kvp.Value.PromoType == PromoTypes.EventPromo && !kvp.Value.IsInGracePeriod) {
				return kvp.Value;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Does nothing for a PromoID that is not already tracked in savedPromoProgress. Otherwise it
	/// stores the promo's progress, optionally copies it into PlayerPrefs for the check in
	/// OnFirstPostFadeIn, and forces a save.
	/// </summary>
	public void UpdateSavedPromo(Promo promo, bool updatePrefVal = true)
	{
		if(savedPromoProgress.ContainsKey(promo.PromoID)) {
			savedPromoProgress[promo.PromoID] = promo.CurrentEventProgress;

			if(updatePrefVal)
			{
				PlayerPrefs.SetInt("event_progress_" + promo.PromoID, promo.CurrentEventProgress);
				PlayerPrefs.Save ();
			}

			UpdateSaveData();
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
		}
	}

	/// <summary>
	/// Returns false for a currency with no rule. A seen flag grants access unless the daily view
	/// limit is used up. Without one, the player needs the video level, sessions and time-in-game
	/// thresholds, views left today, the linked expiry offer finished, and a matching purchase
	/// state.
	/// </summary>
	public bool CanSeeFreeVideoOffers(string currency)
	{
		if(FreeOffers != null && FreeOffers.ContainsKey(currency))
		{
			FreeOffer freeOffer = FreeOffers[currency];

			bool videoOfferFinished = false;
			// An empty expiry offer counts as finished. A named offer missing from Offers leaves
			// this false, which blocks the normal path.
			if(string.IsNullOrEmpty (freeOffer.VideoExpiredOffer))
			{
				videoOfferFinished = true;
			}
			else if(Offers.ContainsKey(freeOffer.VideoExpiredOffer)) {
				videoOfferFinished = Offers[freeOffer.VideoExpiredOffer].IsExpired;
			}

			bool passedPurchaseState = PurchaseStatePassed(freeOffer);

			var vartable = GameManager.Instance.GetGtComponent<VariableTable>();
			// Example: with _resetTime 5000 and the clock at 5200, both _viewTimes and _resetTime
			// are set to 0, so the views allowed today become available again. A _resetTime of 0
			// means no reset is pending.
			if(vartable.GetValue(currency + "_resetTime") != 0 &&
			   vartable.GetValue(currency + "_resetTime") <= gtTime.SecondsSince1970())
			{
				vartable.SetValue(currency + "_viewTimes", 0);
				vartable.SetValue(currency + "_resetTime", 0);
			}

			// The daily limit depends on whether the player has paid: DailyTimesNonPayer applies
			// to non-payers and DailyTimesPayer to everyone else.
			int dailyTimes = player.IsNonPaying ? freeOffer.DailyTimesNonPayer : freeOffer.DailyTimesPayer;
			bool clickedFreeCoin = (vartable.GetValue("seen_free_video_button_" + currency) == 1 || vartable.GetValue("seen_free_button") == 1);
			// Once the count reaches the limit, the seen shortcut is cancelled, and the normal
			// check below fails on the same count, so the result is false.
			if(vartable.GetValue(currency + "_viewTimes") >= dailyTimes)
			{
				clickedFreeCoin = false;
			}

			//admins have a "seen_free_button" variable in the player's account that counts as seeing the popup and skips requirements
			if(clickedFreeCoin)
			{
				return true;
			}

			if(player.Data.CurrentLevel >= freeOffer.VideoLevel &&
			   GameManager.Instance.Sessions >= freeOffer.VideoSessions &&
			   GameManager.Instance.GetTotalTimeInGame() >= freeOffer.VideoTimeSinceInstall &&
			   vartable.GetValue(currency + "_viewTimes") < dailyTimes &&
			   videoOfferFinished && passedPurchaseState)					
			{
				return true;
			}
		}
		return false;
	}

	public bool CanSeeFreeOtherOffers(string currency)
	{
		if(FreeOffers != null && FreeOffers.ContainsKey(currency))
		{
			// Cash and energy never show the other-offers option, whatever the rules or flags say.
			if(currency == "cash" || currency == "energy")
			{
				return false;
			}

			FreeOffer freeOffer = FreeOffers[currency];

			VariableTable vartable = GameManager.Instance.GetGtComponent<VariableTable>();

			bool offersOfferFinished = false;
			if(string.IsNullOrEmpty(freeOffer.OffersExpiredOffer))
			{
				offersOfferFinished = true;
			}
			else if(Offers.ContainsKey(freeOffer.OffersExpiredOffer))
			{
				// A named expiry offer counts as finished only when it has expired and the
				// has_purchased_iap variable is 0.
				offersOfferFinished = Offers[freeOffer.OffersExpiredOffer].IsExpired && (vartable.GetValue("has_purchased_iap") == 0);
			}
			bool passedPurchaseState = PurchaseStatePassed(freeOffer);

			// Any of the three flags grants access outright; unlike the video check, no daily
			// limit applies here.
			bool clickedFreeCoin = (vartable.GetValue("seen_free_offers_button") == 1 || vartable.GetValue("seen_free_offers_button_" + currency) == 1 || vartable.GetValue("seen_free_button") == 1);

			//admins have a "seen_free_button" variable in the player's account that counts as seeing the popup and skips requirements
			if(clickedFreeCoin)
			{
				return true;
			}

			if(player.Data.CurrentLevel >= freeOffer.OffersLevel &&
			   GameManager.Instance.Sessions >= freeOffer.OffersSessions &&
			   GameManager.Instance.GetTotalTimeInGame() >= freeOffer.OffersTimeSinceInstall &&
			   offersOfferFinished && passedPurchaseState)
			{
				return true;
			}
		}
		return false;
	}

	// Whether the currency is high enough level to show the free button or not
	public bool MeetsVideoButtonLevelReq(string currency)
	{
		// Returns false for an unknown currency or when FreeOffers is null; otherwise it compares
		// the player's level with TagPopupsLevel.
		bool canShow = false;
		if(FreeOffers != null && FreeOffers.ContainsKey(currency))
		{
			if(player.Data.CurrentLevel >= FreeOffers[currency].TagPopupsLevel) {
				canShow = true;
			}
		}
		return canShow;
	}

	/// <summary>
	/// Returns true as soon as any parsed offer reports that it is becoming active.
	/// </summary>
	public bool IsOfferLaunching() {
		foreach (SpecialOffer offer in allOffers) {
			if (offer.CheckOfferBecomingActive ()){
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Searches allOffers linearly by the offer's PromoID and returns the first match, which may
	/// differ from offersLookup, where the key is UniqueId.
	/// </summary>
	public SpecialOffer GetSpecialOffer(string promoId)
	{
		for(int i = 0; i < allOffers.Count; i++) {
			if(allOffers[i].Data.PromoID == promoId) {
				return allOffers[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns true when the reward was applied or needed no handling, and false on an unaffordable
	/// event reward, incomplete clothing data, missing managers, or an item already owned.
	/// </summary>
	public bool GivePromoReward(PromoReward reward, bool dropCurrency, PromoTypes promoType, int currentEventProgress, string promoId, bool isGvgPromo = false)
	{
		// Non-Gvg event rewards are priced in event progress: a cost of 50 with progress 30 is
		// refused, and with progress 50 it goes through.
		if(!isGvgPromo && promoType == PromoTypes.EventPromo && reward.Cost > currentEventProgress) {
			gtLogger.LogWarning("manager", "Attempting to give reward which costs too much: " + promoId);
			return false;
		}
		
		// This local shadows the player field and is fetched fresh for each reward.
		Player player = GameManager.Instance.GetGtComponent<Player>();
		
		// Check validity of reward
		if(reward.RewardType == PromoRewardTypes.Clothing) {
			// A girl needs StringValue1 and StringValue2, and a boy needs StringValue3 and
			// StringValue4; the reward fails up front if the pair for the player's sex is
			// incomplete.
			if((player.Sex == Player.SexType.girl && (string.IsNullOrEmpty(reward.StringValue1) || string.IsNullOrEmpty(reward.StringValue2)))
			   || (player.Sex == Player.SexType.boy && (string.IsNullOrEmpty(reward.StringValue3) || string.IsNullOrEmpty(reward.StringValue4)))) {
				return false;
			}
		}
		
		switch(reward.RewardType) {
			case PromoRewardTypes.Currency:
				// For Giftbox promos, currency and clothing rewards are skipped here and the
				// method still returns true.
				if(promoType == PromoTypes.Giftbox){ //gifts word in the CSV differently
					break;
				}
				RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
				// The value is added directly when dropping was not asked for or no RewardManager
				// exists. Energy goes through GainEnergy, and any other currency name is passed to
				// IncrementValue as the key.
				if(!dropCurrency || !rewardManager) {
					switch(reward.StringValue1) {
						case "energy":
							if(player != null) {
								player.Data.GainEnergy(reward.Amount, true);
							}
							else {
								gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player.");
								return false;
							}
							break;
						default:
							if(player != null) {
								player.Data.IncrementValue(reward.StringValue1, reward.Amount);
							}
							else {
								gtLogger.LogError("game", "Player instance not found! Can't increment costs of non-existant player.");
								return false;
							}
							break;
					}
				}
				else {
					// Otherwise the currency is spawned as a pickup at the main camera's position.
					rewardManager.GenerateReward(Camera.main.transform.position, reward.StringValue1, reward.Amount, string.Empty, true);
				}
				break;
			case PromoRewardTypes.Clothing:
				if(promoType == PromoTypes.Giftbox){ //gifts word in the CSV differently
					break;
				}
				// The item id comes from the pair for the player's sex; it must exist in the store
				// and not be unlocked yet, or the reward fails.
				string item = (player.Sex == Player.SexType.girl) ? reward.StringValue1 : reward.StringValue3;
				StoreItem storeItem = GameManager.Instance.GetGtComponent<CustomizationEngine>().GetStoreItem(player.Sex, item);
				if(storeItem != null && !player.CustomizationHandler.IsItemUnlocked(item)) {
					player.CustomizationHandler.UnlockItem(storeItem.Name);
					var uimanager = GameManager.Instance.GetGtComponent<UIManager>();
					uimanager.ActivateBreadCrumbCallouts("Customization", storeItem.Name);
					if(player.CustomizationHandler.FlashScene != null) {
						var c = player.CustomizationHandler.FlashScene.GetSceneData().GetCustomization(storeItem.Name);
						// Tights unlock their paired variant as well: an item named x_flat also
						// unlocks x, and an item named x also unlocks x_flat.
						if(c.slot == "tights")
						{
							int flatIndex = storeItem.Name.LastIndexOf("_flat");
							string flatName = flatIndex != -1 ? storeItem.Name.Substring(0, flatIndex) : storeItem.Name+"_flat";
							player.CustomizationHandler.UnlockItem(flatName);
							uimanager.ActivateBreadCrumbCallouts("Customization", flatName);
						}
					}
				}
				else {
					gtLogger.LogError("game", "Trying to reward non-existant or already awarded item: " + item);
					return false;
				}
				break;
			case PromoRewardTypes.Giftbox:
				GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
				if(gachaManager)
				{
					// The giftbox id comes from StringValue1 and the count from Amount.
					gachaManager.UnlockGiftbox(reward.StringValue1, reward.Amount);
				}
				else
				{
					gtLogger.LogWarning("game", "Unable to reward giftbox. UI Manager not found!");
					return false;
				}

				break;
			case PromoRewardTypes.Sticker:
				// A sticker is granted by setting the variable event_ plus its id to 1, then
				// showing its callouts.
				string stickerVar = String.Format("event_{0}", reward.StringValue1);
				GameManager.Instance.GetGtComponent<VariableTable>().SetValue(stickerVar, 1);
				GameManager.Instance.GetGtComponent<UIManager>().EnableCalloutVisibility(reward.StringValue1, true);
				GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Selfie", reward.StringValue1);
				break;
		}

		return true;
	}

	/// <summary>
	/// When a PromoScreen exists, the gift select screen is given the current promo id with
	/// openGacha true, so it can return to that promo; otherwise no return data is passed.
	/// </summary>
	public void OpenGiftboxes(GiftContentsPopup popoup, string[] giftboxes)
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if(uiManager) {

			//check if opened from promo screen
			PromoScreen promoScreen = GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<PromoScreen>();
			if(promoScreen)
			{
				PromoScreen.OpenData open_data;
				open_data.promoId = promoScreen.CurrentPromo.PromoID;
				open_data.openGacha = true;
				uiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxes, null, "Promos", open_data), string.Empty);
			}
			else //the gift select screen spawned by some other method like pending giftbox clicked
			{
				uiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxes, null, "Promos", null), string.Empty);
			}
		}
		else {
			gtLogger.LogWarning("game", "Unable to reward giftbox. UI Manager not found!");
		}
	}

	/// <summary>
	/// Returns true only outside a fade, with no UI scene screen, canvas screen, popup, call chat
	/// or active chat open, and with at least one active promo that is not cheater-blocked.
	/// </summary>
	public bool CanAutoOpenPromoScreen()
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

		if(!this.isFading && uiManager != null &&
		   !uiManager.IsInUISceneScreen() && !uiManager.IsCanvasScreenOpen() &&
		   !Popup.PopupIsActive && questManager != null &&
		   !questManager.HasCallChat && !questManager.ActiveChat &&
		   HasActivePromo()) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Marks the promo complete, stores its progress, and re-runs UpdateActivePromos so completed
	/// Clothing and ExclusivePack promos leave the active set.
	/// </summary>
	public void CompletePromo(Promo promo)
	{
		if (promo == null) {
			gtCrittercism.LogHandledException ("Passed a null promo to PromoManager.CompletePromo()");
			return;
		}

		promo.CompletePromo ();
		savedPromoProgress [promo.PromoID] = promo.CurrentEventProgress;

		UpdateActivePromos (); // After completion, update the promos 

		// Add event to completed list if there are no other promos for this event.
		bool addToComplete = false;
		// The event's CSV is recorded as finished only when no promo remains active and no
		// unfinished promo of the current event is still inactive. Otherwise savedEventProgress is
		// left alone.
		if (activePromos.Count > 0) {
			addToComplete = true;
		} else {
			foreach (KeyValuePair<string, Promo> inactivePromo in inactivePromos) {
				if (currentEventPromos.ContainsKey(inactivePromo.Value.PromoID) &&
					!inactivePromo.Value.PromoComplete) {

					addToComplete = true;
					break;
				}
			}
		}

		if(!addToComplete){
			// Relies on currentEvent being non-null whenever that recording happens.
			savedEventProgress.Add (this.currentEvent.PromoCsv);
		}

		UpdateSaveData ();
	}
	
	/// <summary>
	/// Opens the promo screen for the first eligible active promo in dictionary order, and only one
	/// per call. Offer and GemSale types never auto-open. When timed, with lastAutoOpenTime 1000
	/// and OpenDelay 300, the screen opens once the clock reaches 1300.
	/// </summary>
	private void OpenActivePromos(bool timed = false)
	{
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if (uiManager != null && CanAutoOpenPromoScreen())
		{
			uint currentTime = gtTime.SecondsSince1970(false);

			foreach(var pair in this.activePromos) {

				if(pair.Value.PromoType != PromoTypes.Offer && pair.Value.PromoType != PromoTypes.GemSale) {
					if(!timed || (currentTime - pair.Value.OpenDelay >= this.lastAutoOpenTime)) {
						if(!this.IsPromoCheaterBlocked(pair.Value)) {
							PromoScreen.OpenData data;
							data.promoId = pair.Value.PromoID;
							data.openGacha = false;
							uiManager.OpenScreen("Promos", data, string.Empty);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// PaidAndNonPaid always passes, Paid needs a paying player, and NonPaid needs a non-paying
	/// one. None or any value outside the enum fails.
	/// </summary>
	private bool PurchaseStatePassed(FreeOffer freeOffer) {
		bool passedPurchase = false;
		switch(freeOffer.MadePurchase)	{
		case FreeOffer.PurchaseType.PaidAndNonPaid:
			passedPurchase = true;
			break;
		case FreeOffer.PurchaseType.Paid:
			passedPurchase = !player.IsNonPaying;
			break;
		case FreeOffer.PurchaseType.NonPaid:
			passedPurchase = player.IsNonPaying;
			break;
		}
		return passedPurchase;
	}
	
	/// <summary>
	/// Every row with a non-empty first cell names a promo file under GameContent/Offers. The
	/// optional second and third columns give the purchased notification id and the stats name,
	/// which are used only when the file loads.
	/// </summary>
	private void ParseOffersCsv()
	{
		if(!this.offersCsv) {
			gtLogger.LogError("manager", "OffersList Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}
		TextAsset overridenCsv = gtAssetBundleManager.LoadFile<TextAsset> (this.offersCsv.name);
		if (!overridenCsv) {
			overridenCsv = this.offersCsv;
		}

		allOffers = new List<SpecialOffer>();
		offersLookup = new Dictionary<string, SpecialOffer>();
		
		List<List<string>> offersList = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(overridenCsv);
		for(int i = 0; i < offersList.Count; i++) {
			//first column is promo csv file
			if(!string.IsNullOrEmpty(offersList[i][0])) {
				string purchasedId = string.Empty;
				string statsName = string.Empty;
				Dictionary<string, Promo> offerDict = null;

				TextAsset specificPromo = gtFileManager.LoadResource<TextAsset>(new AssetPath("GameContent/Offers", offersList[i][0]));
				// For this one file name, the copy in the AndroidOffers subfolder replaces the one
				// loaded above.
				if(offersList[i][0].Equals ("v100_XO_KK")) { // special packages for other OS
					gtLogger.Log ("SEM", " Load Android specific promo file = " + offersList[i][0]);
					specificPromo = gtFileManager.LoadResource<TextAsset>(new AssetPath("GameContent/Offers/AndroidOffers", offersList[i][0]));
				}

				if(specificPromo != null) {
					offerDict = ParsePromoCsv(specificPromo);
					//remaining columns are used for community offers (purchased notification only)
					if(offersList[i].Count > 1 && !string.IsNullOrEmpty(offersList[i][1])) {
						purchasedId = offersList[i][1];
					}

					if(offersList[i].Count > 2 && !string.IsNullOrEmpty(offersList[i][2])) {
						statsName = offersList[i][2];
					}
				}

				// Each promo in the file becomes a SpecialOffer that shares the row's purchased id
				// and stats name; a repeated UniqueId is added to allOffers but not to
				// offersLookup.
				if(offerDict != null && offerDict.Count > 0) {
					foreach(KeyValuePair<string, Promo> pair in offerDict) {
						SpecialOffer offer = new SpecialOffer(pair.Value, purchasedId, statsName);
						allOffers.Add(offer);

						if(!offersLookup.ContainsKey(offer.UniqueId)) {
							offersLookup.Add(offer.UniqueId, offer);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Row 0 is a header. Each later row holds a currency followed by twelve values in fixed column
	/// order and becomes one FreeOffer.
	/// </summary>
	private void ParseFreeOffersCsv()
	{
		TextAsset overridenCsv = this.freeOffersCsv ? gtAssetBundleManager.LoadFile<TextAsset> (this.freeOffersCsv.name) : null;
		if (overridenCsv == null) {
			overridenCsv = this.freeOffersCsv;
		}

		if(overridenCsv == null) {
			gtLogger.LogError("manager", "Free Offers Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}
		
		FreeOffers = new Dictionary<string, FreeOffer>();
		
		List<List<string>> freeOffersList = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(overridenCsv);
		for(int row = 1; row < freeOffersList.Count; row++) {
			//first column is currency
			string currency = freeOffersList[row][0];
			//second int is video level
			int videoLevel = 0;
			//third int is offers level
			int offersLevel = 0;
			//fourth int is sessions video
			int videoSessions = 0;
			//fifth int is sessions offers
			int offersSessions = 0;
			//sixth time is video time since install
			uint videoTimeSinceInstall = 0;
			//seventh time is offer time since install
			uint offersTimeSinceInstall = 0;
			//eighth string is expired video offers
			string videoExpiredOffer = string.Empty;
			//ninth string is expired offers
			string offersExpiredOffer = string.Empty;
			//tenth int is level to start showing tag popups
			int tagPopupsLevel = 0;
			//eleventh int is if they must be paying, non paying, order doesn't matter
			int purchaseInt = 1;
			//twelfth int 
			int dailyTimesNonPayer = 1;
			//thirteenth int 
			int dailyTimesPaying = 1;
			// The column index steps from 1 to 12. Each failed numeric parse is logged, and
			// TryParse leaves that value at 0.
			int column = 1;

			if(!int.TryParse(freeOffersList[row][column], out videoLevel))
			{
				gtLogger.LogError ("PromoManager", "Could not parse videoLevel in free offer with id = {0}", currency);
			}
			column ++;

			if(!int.TryParse(freeOffersList[row][column], out offersLevel))
			{
				gtLogger.LogError ("PromoManager", "Could not parse offersLevel in free offer with id = {0}", currency);
			}
			column ++;

			if(!int.TryParse(freeOffersList[row][column], out videoSessions))
			{
				gtLogger.LogError ("PromoManager", "Could not parse videoSessions in free offer with id = {0}", currency);
			}
			column ++;

			if (!int.TryParse (freeOffersList [row] [column], out offersSessions)) {
				gtLogger.LogError ("PromoManager", "Could not parse offersSessions in free offer with id = {0}", currency);
			}
			column ++;

			if (!uint.TryParse (freeOffersList [row] [column], out videoTimeSinceInstall)) {
				gtLogger.LogError ("PromoManager", "Could not parse videoTimeSinceInstall in free offer with id = {0}", currency);
			}
			column ++;

			if (!uint.TryParse (freeOffersList [row] [column], out offersTimeSinceInstall)) {
				gtLogger.LogError ("PromoManager", "Could not parse offersTimeSinceInstall in free offer with id = {0}", currency);
			}
			column ++;

			videoExpiredOffer = freeOffersList[row][column];
			column ++;
			offersExpiredOffer = freeOffersList[row][column];
			column ++;

			if (!int.TryParse (freeOffersList [row] [column], out tagPopupsLevel)) {
				gtLogger.LogError ("PromoManager", "Could not parse tagsPopupLevel in free offer with id = {0}", currency);
			}
			column ++;

			// A purchase value that fails to parse becomes 0, which maps to PurchaseType.None, so
			// PurchaseStatePassed rejects that currency in both free checks.
			if (!int.TryParse (freeOffersList [row] [column], out purchaseInt)) {
				gtLogger.LogError ("PromoManager", "Could not parse madePurchase in free offer with id = {0}", currency);
			}
			column ++;

			if (!int.TryParse (freeOffersList [row] [column], out dailyTimesNonPayer)) {
				gtLogger.LogError ("PromoManager", "Could not parse dailyTimesNonPayer in free offer with id = {0}", currency);
			}
			column ++;
			
			if (!int.TryParse (freeOffersList [row] [column], out dailyTimesPaying)) {
				gtLogger.LogError ("PromoManager", "Could not parse dailyTimesPayer in free offer with id = {0}", currency);
			}
			column ++;
			
			FreeOffer freeOffer = new FreeOffer(videoLevel, offersLevel, videoSessions, offersSessions, videoTimeSinceInstall, offersTimeSinceInstall, videoExpiredOffer, offersExpiredOffer, tagPopupsLevel, purchaseInt, dailyTimesNonPayer, dailyTimesPaying);
			
			// A repeated currency in the CSV makes Dictionary.Add throw.
			FreeOffers.Add(currency, freeOffer);
		}	

	}
	
	/// <summary>
	/// Row 0 is a header. Rows with an empty first cell, or a first cell containing #, are skipped
	/// without a warning.
	/// </summary>
	private void ParseEventTimingCsv()
	{
		if(!this.eventTimingCsv) {
			gtLogger.LogError("manager", "Event Timing Csv not attached to the Promo Manager. Please attach in the inspector.");
			return;
		}
		TextAsset overridenCsv = gtAssetBundleManager.LoadFile<TextAsset> (this.eventTimingCsv.name);
		if (!overridenCsv) {
			overridenCsv = this.eventTimingCsv;
		}
		if(string.IsNullOrEmpty(overridenCsv.text)) {
			return;
		}
		
		List<List<string>> eventList = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(overridenCsv);
		
		if(eventList != null) {
			for(int i = 1; i < eventList.Count; i++) {
				List<string> row = eventList[i];
				
				if(row.Count < 1 || string.IsNullOrEmpty(row[0]) || row[0].Contains("#")) {
					continue;
				}
				
				// Rows shorter than csvColumns are rejected here. PromoEvent also reads the
				// optional column 10.
				if(row.Count < this.csvColumns) {
					gtLogger.LogWarning("manager", string.Format("event_timing Csv item at row {0} is formatted incorrectly. Wrong number of columns! Skipping...", i));
					continue;
				}
				
				this.csvEvents.Add(new PromoEvent(row));
			}
		}
	}
	
	/// <summary>
	/// Walks csvEvents in order and returns the first event that is not finished, is inside its
	/// window or grace period, meets the level requirement and matches the gender filter. Returns
	/// null when none qualifies.
	/// </summary>
	private PromoEvent GetCurrentEvent()
	{
		if(this.player == null) {
			gtLogger.LogError("manager", "No player found. PromoManager couldn't initialize!");
			return null;
		}

		// Go through everything in the list that starts at the end, and find out which one is the current event
		// given the player level.
		foreach(PromoEvent promoEvent in this.csvEvents) {
			// This event has been completed and rewarded already. Skip it
			if(this.savedEventProgress.Contains(promoEvent.PromoCsv)) {
				continue;
			}
			
			if(!gtTime.IsNowBetween(promoEvent.StartTime, promoEvent.EndTime) && !promoEvent.IsInGracePeriod) {
				continue;
			}
			if(this.player.Data.CurrentLevel < promoEvent.LevelReq) {
				continue;
			}
			
			// Does the event only appear to specific gender?
			if((promoEvent.ShowToGender == 0 && this.player.Sex == Player.SexType.boy) ||
			   (promoEvent.ShowToGender == 1 && this.player.Sex == Player.SexType.girl)) {
				// ShowToGender 0 hides the event from boys, 1 hides it from girls, and any other
				// value, such as the default 2, shows it to both.
				continue;
			}
			
			// Found the current event
			return promoEvent;
		}
		
		return null;
	}
	
	/// <summary>
	/// Loads the event's promo file from GameContent/LocalPromos. A missing file reaches
	/// ParsePromoCsv as null, which returns null.
	/// </summary>
	private Dictionary<string, Promo> LoadPromosForEvent(PromoEvent promoEvent)
	{
		if(string.IsNullOrEmpty(promoEvent.PromoCsv)) {
			gtLogger.LogError("manager", "Current Event doesn't have a csv to load! This needs to be set in the event_timing.csv");
			return null;
		}
		
		TextAsset promoFile = gtFileManager.LoadResource<TextAsset>(new AssetPath("GameContent/LocalPromos", promoEvent.PromoCsv));
		
		// Put them in the dictionary
		return ParsePromoCsv(promoFile);
	}
	
	/// <summary>
	/// When csvEvents is empty, currentEvent keeps its old value. Promos are reloaded and the event
	/// raised only on a change to a different non-null event; a change to null reloads nothing.
	/// </summary>
	private void UpdateCurrentEvent()
	{
		var lastCurrentEvent = this.currentEvent;

		if(this.csvEvents != null && this.csvEvents.Count > 0) {
			this.currentEvent = GetCurrentEvent();
		}

		// Load the promos for this event if they are different from last updated event (or first time initialized)
		if(lastCurrentEvent != this.currentEvent && this.currentEvent != null) {
			this.currentEventPromos = LoadPromosForEvent(this.currentEvent);

			if(this.currentEventPromos != null) {
				// The previous inactive promos are dropped, but promos already in activePromos
				// stay there until UpdateActivePromos deactivates them.
				this.inactivePromos = this.currentEventPromos;
			}

			if(this.OnCurrentEventChanged != null) {
				this.OnCurrentEventChanged(this.currentEvent);
			}
		}
	}
	
	/// <summary>
	/// Each promo starts at a row whose first cell is name, with the PromoID in column 1; the key
	/// and value rows that follow set its fields. A repeated PromoID in one file makes
	/// Dictionary.Add throw.
	/// </summary>
	private Dictionary<string, Promo> ParsePromoCsv(TextAsset PromoCSV)
	{
		Dictionary<string, Promo> promoDict = null;
		
		if(PromoCSV != null) {
			List<List<string>> promoList = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(PromoCSV);
			promoDict = new Dictionary<string, Promo>();
			
			Promo currentPromo = null;
			
			foreach(List<string> row in promoList) {

				// Reaching a new name row stores the previous promo; the "name" match is
				// case-sensitive, unlike the keys below.
				if(row[0] == "name") {
					if(currentPromo != null) {
						promoDict.Add(currentPromo.PromoID, currentPromo);
					}
					currentPromo = new Promo(row[1], this); // ASSUMPTION: The first Name row should be a key
					continue;
				}
				
				// Rows before the first name row abort parsing and return whatever has been
				// collected so far.
				if(currentPromo == null) {
					gtLogger.LogError("manager", "currentPromo should not be null here. Aborting!");
					return promoDict;
				}
				
				if(row.Count < 2 || string.IsNullOrEmpty(row[1])) { // Skip any lines that don't have an actual value
					gtLogger.LogWarning("manager", string.Format("Empty csv row for {0}. Skipping...", row[0]));
					continue;
				}

				// Keys are matched case-insensitively; unrecognised keys are ignored silently.
				switch(row[0].ToLower())
				{
					case "start":
						uint startTime;
						if(!uint.TryParse(row[1], out startTime)) {
							// On a failed parse, only a warning is logged and the promo keeps its
							// previous value for this field.
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No start time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.StartTime = startTime;
						break;
					case "end":
						uint endTime;
						if(!uint.TryParse(row[1], out endTime)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No end time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.EndTime = endTime;
						break;
					case "delay":
						uint openDelay;
						if(!uint.TryParse(row[1], out openDelay)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. No delay time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.OpenDelay = openDelay;
						break;
					case "type":
						currentPromo.SetPromoType(row[1]);
						break;
					case "iapcost":
						currentPromo.Cost = row[1];
						break;
					case "madepurchase":
						int purchaseStatus;
						if(!int.TryParse(row[1], out purchaseStatus)) {
							gtLogger.LogWarning("manager", string.Format("Offer Csv is formatted incorrectly. Skipping...", row[0]));
							currentPromo.PlayerPurchaseStatus = 0;
						}
						else {
							currentPromo.PlayerPurchaseStatus = purchaseStatus;
						}
						break;
					case "previous_offer":
						currentPromo.PreviousOffer = row[1];
						break;
					case "event_type":
						currentPromo.SetPromoEventType(row[1]);
						break;
					case "link":
						currentPromo.ExternalLink = row[1];
						break;
					case "link_text":
						currentPromo.ExternalLinkDisplay = row[1];
						break;
					case "featured_id":
						currentPromo.FeaturedId = row[1];
						break;
					case "show_to_gender":
						// A non-numeric value sets 2, which GetCurrentEvent and UpdateActivePromos
						// treat as visible to both sexes.
						int showToGender = 0;
						if(int.TryParse(row[1], out showToGender)) {
							currentPromo.ShowToGender = showToGender;
						}
						else {
							currentPromo.ShowToGender = 2;
						}
						break;
					case "title":
						currentPromo.TitleText = row[1];
						break;
					case "minlevel":
						int levelReq;
						if(!int.TryParse(row[1], out levelReq)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.LevelReq = levelReq;
						break;
					case "maxlevel":
						int levelReqMax;
						if(!int.TryParse(row[1], out levelReqMax)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.LevelReqMax = levelReqMax;
						break;
					case "priority":
						int priority;
						if(!int.TryParse(row[1], out priority)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Minimum Level time defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.Priority = priority;
						break;
					case "msg":
						currentPromo.PromoText = row[1];
						break;
					case "event_image":
						currentPromo.HeaderImage = row[1];
						break;
					case "event_button_text":
						currentPromo.EventButtonText = row[1];
						break;
					case "event_currency_icon":
						currentPromo.EventCurrencyIcon = row[1];
						break;
					case "event_overlay_colour":
						currentPromo.SetOverlayColour(row[1]);
						break;
					case "event_giftbox_icon":
						currentPromo.EventGiftBoxIcon = row[1];
						break;
					case "animation_female":
						currentPromo.FemaleAnimation = row[1];
						break;
					case "animation_male":
						currentPromo.MaleAnimation = row[1];
						break;
					case "displayed_currencies":
						currentPromo.DisplayedCurrencies = row[1].Split(';');
						break;
					case "grace_period":
						uint gracePeriod;
						if(!uint.TryParse(row[1], out gracePeriod)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Grace Period not defined!", row[0]));
							break;
						}
						
						currentPromo.GracePeriod = gracePeriod;
						break;
					case "avatar_replace_image":
						currentPromo.AvatarReplaceImage = row[1];
						break;
					case "discount_percentage":
						float discountAmount;
						if(!float.TryParse(row[1], out discountAmount)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Discount Percentage not defined! Skipping...", row[0]));
							break;
						}

						currentPromo.DiscountAmount = discountAmount;
						break;
					case "purchase_type":
						currentPromo.PurchaseCurrencyType = row[1];
						break;
					// A reward row is: reward type, amount, cost, then string columns that depend
					// on the type. A failed amount or cost parse is logged and leaves the
					// PromoReward default.
					case "reward":
						PromoReward reward = new PromoReward();
						reward.SetRewardType(row[1]);
						
						int rewardAmount;
						if(!int.TryParse(row[2], out rewardAmount)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Reward amount not defined! Skipping...", row[0]));
						}
						else {
							reward.Amount = rewardAmount;
						}
						
						int rewardCost;
						if(!int.TryParse(row[3], out rewardCost)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Reward cost not defined! Skipping...", row[0]));
						}
						else {
							reward.Cost = rewardCost;
						}
						
						if(reward.RewardType != PromoRewardTypes.Undefined) {
							switch(reward.RewardType) {
							case PromoRewardTypes.Clothing:
								// Inside this switch, continue moves on to the next CSV row, so a
								// reward with too few columns is never added.
								if(row.Count < 6) {
									gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for clothing reward! Skipping...", row[0]));
									continue;
								}
								reward.StringValue1 = row[4];
								reward.StringValue2 = row[5];
								// The boy's pair in columns 6 and 7 is optional; without it,
								// GivePromoReward refuses this reward for boys.
								if(row.Count >= 8)
								{
									reward.StringValue3 = row[6];
									reward.StringValue4 = row[7];
								}
								if(currentPromo.PromoType == PromoTypes.Giftbox)
								{
									// A fifth string is read only for Giftbox promos that have at
									// least nine columns.
									if(row.Count >= 9)
									{
										reward.StringValue5 = row[8];
									}
								}
								break;
							case PromoRewardTypes.Giftbox:
								if(row.Count < 5) {
									gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for giftbox reward! Skipping...", row[0]));
									continue;
								}
								reward.StringValue1 = row[4];
								break;
							case PromoRewardTypes.Currency:
								if(row.Count < 5) {
									gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for currency reward! Skipping...", row[0]));
									continue;
								}
								reward.StringValue1 = row[4];
								break;
							case PromoRewardTypes.Sticker:
								if(row.Count < 5) {
									gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Not enough columns for sticker reward! Skipping...", row[0]));
									continue;
								}
								reward.StringValue1 = row[4];
								break;
							// A reward type with no case here is still added, with only its amount
							// and cost set.
							default:
								gtLogger.LogWarning("manager", "Unidentified promo category: " + row[0]);
								break;
							}
							
							currentPromo.AddReward(reward);
						}
						break;
					case "check_var":
						currentPromo.CheckVar = row[1];
						break;
					case "check_var_min":
						int minCheckVal;
						if(!int.TryParse(row[1], out minCheckVal)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Check Var Min not defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.CheckVarMin = minCheckVal;
						break;
					case "check_var_max":
						int maxCheckVal;
						if(!int.TryParse(row[1], out maxCheckVal)) {
							gtLogger.LogWarning("manager", string.Format("Promo Csv is formatted incorrectly. Check Var Max not defined! Skipping...", row[0]));
							break;
						}
						
						currentPromo.CheckVarMax = maxCheckVal;
						break;
					case "rew_pop_header_text":
						currentPromo.PopupHeaderText = row[1];
						break;
					case "rew_pop_body_text":
						currentPromo.PopupBodyText = row[1];
						break;
					case "special_icon_name":
						currentPromo.SpecialIconName = row[1];
						break;
					case "show_all_tier_amounts":
						// Any non-empty value turns the flag on; there is no way to write false.
						currentPromo.ShowAllTierAmounts = true;
						break;
					case "iap_id":
						currentPromo.IAPId = row[1];
						break;
					case "gvg_event_id":
						currentPromo.GvgEventId = row[1];
						break;
					case "waiting_msg":
						currentPromo.GvgWaitMsg = row[1];
						break;
					case "gvg_over_msg":
						currentPromo.GvgOverMsg = row[1];
						break;
					case "clothing_female":
						// Every non-empty cell from column 1 onward is appended as an item id.
						for(int i = 1; i < row.Count; i++){
							if(!string.IsNullOrEmpty(row[i])){
								currentPromo.ClothingFemale.Add(row[i]);
							}
						}
						break;
					case "clothing_male":
						for(int i = 1; i < row.Count; i++){
							if(!string.IsNullOrEmpty(row[i])){
								currentPromo.ClothingMale.Add(row[i]);
							}
						}
						break;
				}
			}
			
			// The last promo has no following name row, so it is stored here.
			if(currentPromo != null) {
				promoDict.Add(currentPromo.PromoID, currentPromo);
			}
		}
		
		return promoDict;
	}
	
	/// <summary>
	/// Runs in three phases: collect promos to activate, collect active promos to deactivate, then
	/// apply both lists. Progress for newly tracked promos and every deactivation is saved at the
	/// end.
	/// </summary>
	private void UpdateActivePromos()
	{
		if(this.player == null) {
			gtLogger.LogError("manager", "No player found. Couldn't find active promos!");
			return;
		}
		
		setActivePromos.Clear();
		setInactivePromos.Clear();
		
		// Each offer updates its own state first. An active offer whose UniqueId is not yet a key
		// of activePromos is queued for activation.
		for(int i = 0; i < allOffers.Count; i++) {
			if(allOffers[i] != null) {
				allOffers[i].UpdateOffer();
				if(allOffers[i].IsActive && !this.activePromos.ContainsKey(allOffers[i].UniqueId)) {
					setActivePromos.Add(allOffers[i].Data);
				}
			}
		}

		// Inactive promos are queued only when enabled by their check variable, inside their
		// window or grace period, and at or above the level requirement. Finished Clothing,
		// ExclusivePack and Gvg promos are never reactivated.
		foreach(var kvp in this.inactivePromos) {
			if (PromoIsVarDisabled (inactivePromos [kvp.Key]))
				continue;

			if(!gtTime.IsNowBetween(kvp.Value.StartTime, kvp.Value.EndTime) 
			   && !kvp.Value.IsInGracePeriod)
			{
				continue;
			}

			if(this.player.Data.CurrentLevel < kvp.Value.LevelReq)
			{
				continue;
			}

			if(kvp.Value.PromoComplete && (kvp.Value.PromoType == PromoTypes.Clothing || kvp.Value.PromoType == PromoTypes.ExclusivePack || kvp.Value.PromoEventType == PromoEventTypes.Gvg))
			{
				continue;
			}
			
			// A Gvg promo in its grace period comes back only while the gvg_started variable is 1.
			if(kvp.Value.PromoEventType == PromoEventTypes.Gvg && kvp.Value.IsInGracePeriod && varTable.GetValue("gvg_started") != 1) {
				continue;
			}

			if(kvp.Value.PromoType == PromoTypes.GvgLeaderboard) {
				// Leaderboard promos need a Gvg server with a non-zero placement.
				if(this.GvgServer == null || (this.GvgServer != null && this.GvgServer.LeaderboardData.Placement == 0)) {
					continue;
				}
			}
			
			if(!setActivePromos.Contains(kvp.Value)) {
				setActivePromos.Add(kvp.Value);
			}
		}
		
		// Only one id is kept, so at most one giftbox is removed per pass while the gacha kill
		// switch is on.
		string giftboxToRemove = string.Empty;
		foreach(KeyValuePair<string, Promo> pair in this.activePromos) {
			if(pair.Value != null) {
				if(pair.Value.PromoType == PromoTypes.Giftbox && KillSwitchManager.IsKilled ("gacha")) {
					giftboxToRemove = pair.Value.PromoID;
				}
				
				if(pair.Value.PromoType == PromoTypes.Offer) {
					// An active Offer is ended when its check variable disables it, or when its
					// offer is both expired and still flagged active.
					if (PromoIsVarDisabled (pair.Value) || (offersLookup [pair.Value.PromoID].IsExpired && offersLookup[pair.Value.PromoID].IsActive)) { // Should be inactive, there is an expired offer that we have active
						offersLookup [pair.Value.PromoID].TriggerOfferEnd (); // Added this because end won't call for our refreshing/gluing offers
						setInactivePromos.Add (pair.Value);
					}
				}

				// Gvg promos leave as soon as they are outside their window; their grace period
				// does not keep them active.
				if(pair.Value.PromoEventType == PromoEventTypes.Gvg) {
					if(!gtTime.IsNowBetween(pair.Value.StartTime, pair.Value.EndTime)) {
						setInactivePromos.Add(pair.Value);
						continue;
					}
				}
				  
				// Other promos leave when their check variable disables them, when they are
				// outside both window and grace period, or when they are a finished Clothing or
				// ExclusivePack promo.
				if(PromoIsVarDisabled (pair.Value) || (!gtTime.IsNowBetween(pair.Value.StartTime, pair.Value.EndTime) 
				   && !pair.Value.IsInGracePeriod) || 
				   (pair.Value.PromoComplete && (pair.Value.PromoType == PromoTypes.Clothing || pair.Value.PromoType == PromoTypes.ExclusivePack)))
				{
					setInactivePromos.Add(pair.Value);

					if(pair.Value.PromoType == PromoTypes.Offer || pair.Value.PromoType == PromoTypes.Crossover) {
						offersLookup[pair.Value.PromoID].TriggerOfferEnd();
					}
				}

				// Event has actually started (and isn't expired), update the promo
				if(gtTime.SecondsSince1970(false) <= pair.Value.EndTime) {
					pair.Value.UpdatePromo();
				}
			}
		}
		
		if(!string.IsNullOrEmpty(giftboxToRemove)) {
			this.activePromos.Remove(giftboxToRemove);
		}
		
		bool needsSaveUpdate = false;
		
		// Put new promos in the active
		foreach(var promo in setActivePromos) {
			// Activation skips giftboxes while the gacha kill switch is on, and promos hidden for
			// the player's sex.
			if(promo == null || (promo.PromoType == PromoTypes.Giftbox && KillSwitchManager.IsKilled ("gacha"))) {
				continue;
			}

			if((promo.ShowToGender == 0 && this.player.Sex == Player.SexType.boy) ||
			   (promo.ShowToGender == 1 && this.player.Sex == Player.SexType.girl)) {
				continue;
			}
			
			// Update promo with save progress
			if(this.savedPromoProgress != null && this.savedPromoProgress.ContainsKey(promo.PromoID)) {
				// Saved progress is applied before the promo starts, so a reloaded promo does not
				// begin again from zero.
				promo.UpdateFromSaveData(this.savedPromoProgress[promo.PromoID]);
			}

			this.inactivePromos.Remove(promo.PromoID);

			// Insert into the active promos (or update)
			if(this.activePromos.ContainsKey(promo.PromoID)) {
				this.activePromos[promo.PromoID] = promo;
			}
			else {
				this.activePromos.Add(promo.PromoID, promo);
			}

			// One GvgNetworkLayer is created the first time a Gvg promo is activated and is reused
			// afterwards.
			if(promo.PromoEventType == PromoEventTypes.Gvg) {
				if(this.GvgServer == null) {
					this.GvgServer = new GvgNetworkLayer();
				}
			}

			// Event has actually started (and isn't expired), update the promo
			if(gtTime.SecondsSince1970(false) <= promo.EndTime) {
				promo.StartPromo();
			}

			// Resetting to 0 lets OpenActivePromos show the new promo as soon as its OpenDelay has
			// passed.
			this.lastAutoOpenTime = 0;
			OnPromoChanged (promo);
			
			// Anything that is started (has progress) needs to be saved, so we won't
			// load it in as "first time" when we reload.
			if(!savedPromoProgress.ContainsKey(promo.PromoID)) {
				// Only these four types get a progress entry when first activated; other types are
				// tracked only once something else adds them.
				if(promo.PromoType == PromoTypes.EventPromo || promo.PromoType == PromoTypes.Clothing || promo.PromoType == PromoTypes.Community || promo.PromoType == PromoTypes.ExclusivePack) {
					savedPromoProgress.Add(promo.PromoID, promo.CurrentEventProgress);
					needsSaveUpdate = true;
				}
			}
		}
		
		// Remove any old promos from active set
		foreach(var promo in setInactivePromos) {
			// Deactivation applies saved progress, moves the promo from activePromos into
			// inactivePromos and notifies listeners.
			if(promo == null) {
				continue;
			}
			
			if(this.savedPromoProgress != null && this.savedPromoProgress.ContainsKey(promo.PromoID)) {
				promo.UpdateFromSaveData(this.savedPromoProgress[promo.PromoID]);
			}
			
			// Remove from the activePromos (before we update promo, which will switch it's state to inactive)
			if(this.activePromos.ContainsKey(promo.PromoID)) {
				this.activePromos.Remove(promo.PromoID);
			}
			
			if(!this.inactivePromos.ContainsKey(promo.PromoID)) {
				this.inactivePromos.Add(promo.PromoID, promo);
			}

			OnPromoChanged (promo);

			// ExclusivePack promos are not ended, so their savedPromoProgress entry survives
			// deactivation.
			if(promo.PromoType != PromoTypes.ExclusivePack) // Other than exclusive packs should eny end now
				EndPromo(promo);

			needsSaveUpdate = true;
		}
		
		if(needsSaveUpdate) {
			UpdateSaveData();
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
		}
	}
	
	/// <summary>
	/// For a giftbox with one still pending in the GachaManager, the gift select screen is opened.
	/// The promo's saved progress is always dropped, while promo.EndPromo runs only after its
	/// EndTime.
	/// </summary>
	private void EndPromo(Promo promo)
	{
		if(promo.PromoType == PromoTypes.Giftbox) {
			GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
			UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
			if(gachaManager && uiManager && gachaManager.PendingGiftboxes.ContainsKey(promo.GiftboxId))
			{
				uiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(promo.GiftboxId), string.Empty);
			}
		}
		
		if(this.savedPromoProgress.ContainsKey(promo.PromoID)) {
			this.savedPromoProgress.Remove(promo.PromoID);
		}
		
		// Event has actually started (and isn't expired), update the promo
		if(gtTime.SecondsSince1970(false) > promo.EndTime) {
			promo.EndPromo();
		}
	}
	
	/// <summary>
	/// Builds a fresh save file with the current version and the three keys. The event set is
	/// copied into a list, and later changes reach the file only through UpdateSaveData.
	/// </summary>
	private void SetupSaveData()
	{
		gtLogger.Log("manager", "Creating promo save file.");
		saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
		
		saveData.AddToSave(promosKey, this.savedPromoProgress);
		saveData.AddToSave(lastAutoOpenTimeKey, this.lastAutoOpenTime);
		saveData.AddToSave (eventsKey, new List<string>(this.savedEventProgress));
	}
	
	/// <summary>
	/// Returns false without metadata or without the promos entry. A version mismatch still returns
	/// true but loads nothing. The stored values are converted with Convert, so any numeric type in
	/// the save is accepted.
	/// </summary>
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		if(loadedData.ContainsKey("META")) {
			SaveMetaData loadedMeta = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			if(loadedMeta.Version == currentSaveVersion) {
				if(!loadedData.ContainsKey(promosKey)) {
					gtLogger.LogError("player", "One or more player data items missing from save file.");
					return false;
				}
				
				this.savedPromoProgress = new Dictionary<string, int>();
				
				Dictionary<string, object> savedPromoItems = loadedData[promosKey] as Dictionary<string, object>;
				if(savedPromoItems != null) {
					foreach(KeyValuePair<string, object> pair in savedPromoItems) {
						this.savedPromoProgress.Add(pair.Key, Convert.ToInt32(pair.Value));
					}
				}
				
				object loadedValue = null;
				if(loadedData.TryGetValue(lastAutoOpenTimeKey, out loadedValue)) {
					UInt32 timeValue = Convert.ToUInt32(loadedValue);
					this.lastAutoOpenTime = timeValue;
				}
				
				if(loadedData.ContainsKey (eventsKey)) { //just store them for lookup
					try {
						// An events entry that is not a string sequence throws; the exception is
						// logged and events loaded before the failure are kept.
						foreach(string evt in loadedData[eventsKey] as IEnumerable) {
							this.savedEventProgress.Add(evt);
						}
					}
					catch(Exception e) {
						gtCrittercism.LogHandledException(e);
					}
				}
			}
		}
		else {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Rewrites all three keys; the event set is copied into an array each time, so the file never
	/// holds the live set.
	/// </summary>
	private void UpdateSaveData()
	{
		if(saveData != null) {
			saveData.UpdateInSave(promosKey, this.savedPromoProgress, false);
			saveData.UpdateInSave(lastAutoOpenTimeKey, this.lastAutoOpenTime, false);
			string[] evtArray = new string[this.savedEventProgress.Count]; 
			this.savedEventProgress.CopyTo(evtArray);
			saveData.UpdateInSave(eventsKey, evtArray, false);
		}
		else {
			gtLogger.LogWarning("manager", "Attempting to update promo save file that doesn't exist.");
		}
	}
	
	/// <summary>
	/// The dirty flag is read before DoFinalize and passed with the registration. A missing or
	/// unfinalized save file is logged, and the method returns false.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if(saveData != null) {
			bool originalDirty = saveData.Dirty;
			if(saveData.DoFinalize()) {
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, originalDirty);
				return true;
			}
		}
		gtLogger.LogWarning("PromoManager", "Failed to finalize save data!" );
		return false;
	}
	
	/// <summary>
	/// A promo is disabled when its CheckVar value falls outside CheckVarMin to CheckVarMax
	/// inclusive. With a range of 1 to 5, a value of 0 or 6 disables it and 3 keeps it enabled. A
	/// missing VariableTable leaves every promo enabled.
	/// </summary>
	private bool PromoIsVarDisabled(Promo promo)
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		bool disabled = false;
		if (varTable != null && promo != null)
		{
			int varValue = varTable.GetValue (promo.CheckVar);
			disabled = (varValue < promo.CheckVarMin || varValue > promo.CheckVarMax) ? true : false;
		}
		return disabled;
	}
	
	#region public class FreeOffer
	/// <summary>
	/// Holds the visibility rules for one currency, read only by CanSeeFreeVideoOffers,
	/// CanSeeFreeOtherOffers, MeetsVideoButtonLevelReq and PurchaseStatePassed.
	/// </summary>
	public class FreeOffer
	{
		public enum PurchaseType : int
		{
			None = 0,
			PaidAndNonPaid = 1,
			Paid = 2,
			NonPaid = 3
		}
		
		public int VideoLevel { get; private set; }
		public int VideoSessions { get; private set; }
		public uint VideoTimeSinceInstall { get; private set; }
		public string VideoExpiredOffer { get; private set; }
		public int OffersLevel { get; private set; }
		public int OffersSessions { get; private set; }
		public uint OffersTimeSinceInstall { get; private set; }
		public string OffersExpiredOffer { get; private set; }
		public int TagPopupsLevel { get; private set; }
		public PurchaseType MadePurchase { get; private set; }
		public int DailyTimesNonPayer { get; private set; }
		public int DailyTimesPayer { get; private set; }

		/// <summary>
		/// The arguments follow the field order of ParseFreeOffersCsv, which differs from the order
		/// of the properties declared above.
		/// </summary>
		public FreeOffer(int vL, int oL, int vS, int oS, uint vTime, uint oTime, string vE, string oE, int tL, int purchaseInt, int dN, int dP)
		{
			VideoLevel = vL;
			OffersLevel = oL;
			VideoSessions = vS;
			OffersSessions = oS;
			VideoTimeSinceInstall = vTime;
			OffersTimeSinceInstall = oTime;
			VideoExpiredOffer = vE;
			OffersExpiredOffer = oE;
			TagPopupsLevel = tL;
			// The integer is cast without validation; a value outside 0 to 3 leaves an unnamed
			// PurchaseType that no purchase check accepts.
			MadePurchase = (PurchaseType)purchaseInt;
			DailyTimesNonPayer = dN;
			DailyTimesPayer = dP;
		}
	}
	#endregion
	#region public class PromoEvent
	public class PromoEvent
	{
		public enum NotificationStages : int
		{
			None = 0,
			DayLeft = 1,
			HourLeft = 2,
			End = 3
		}
		
		/// <summary>
		/// Reads columns 0 to 9 without checking the row length. A failed number parse is logged
		/// and leaves that field at 0. Column 10, when present and numeric, sets ShowToGender;
		/// otherwise it is 2.
		/// </summary>
		public PromoEvent(List<string> csvRow)
		{
			this.promoCsv = csvRow[0];
			if(!uint.TryParse(csvRow[1], out this.startTime)) {
				gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No start time defined!"));
			}
			if(!uint.TryParse(csvRow[2], out this.dayLeftTime)) {
				gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No day left time defined!"));
			}
			if(!uint.TryParse(csvRow[3], out this.endTime)) {
				gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No end time defined!"));
			}
			if(!uint.TryParse(csvRow[4], out this.gracePeriod)) {
				gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No grace period defined!"));
			}
			this.eventIcon = csvRow[5];
			if(!int.TryParse(csvRow[6], out this.levelReq)) {
				gtLogger.LogWarning("manager", string.Format("event_timing Csv is formatted incorrectly. No level requirement defined!"));
			}
			this.dayLeftNotification = csvRow[7];
			this.hourLeftNotification = csvRow[8];
			this.eventEndNotification = csvRow[9];
			if(csvRow.Count > 10) {
				if(!int.TryParse(csvRow[10], out this.showToGender)) {
					this.showToGender = 2;
				}
			}
			else {
				this.showToGender = 2;
			}
		}
		
		private string promoCsv = string.Empty;
		public string PromoCsv { get { return this.promoCsv; } }
		private uint startTime = 0;
		public uint StartTime { get { return this.startTime; } }
		private uint endTime = 0;
		public uint EndTime { get { return this.endTime; } }
		private uint dayLeftTime = 0;
		public uint DayLeftTime { get { return this.dayLeftTime; } }
		private string eventIcon = string.Empty;
		public string EventIcon { get { return this.eventIcon; } }
		private int levelReq;
		public int LevelReq { get { return this.levelReq; } }
		private string dayLeftNotification = string.Empty;
		public string DayLeftNotification { get { return this.dayLeftNotification; } }
		private string hourLeftNotification = string.Empty;
		public string HourLeftNotification { get { return this.hourLeftNotification; } }
		private string eventEndNotification = string.Empty;
		public string EventEndNotification { get { return this.eventEndNotification; } }
		private int showToGender;
		public int ShowToGender { get { return this.showToGender; } }
		private uint gracePeriod;

		/// <summary>
		/// Example: with endTime 1000 and gracePeriod 3600, the event is in its grace period while
		/// the clock is between 1000 and 4600.
		/// </summary>
		public bool IsInGracePeriod {
			get {
				return gtTime.IsNowBetween(this.endTime, this.endTime + this.gracePeriod);
			}
		}
	}
	#endregion
}
