/*
 * Holds one promotion's server-supplied settings and the player's progress in it, and drives what
 * happens when that progress changes. Setters and the SetPromoType/SetPromoEventType parsers fill
 * the object, and AddReward builds a reward list kept sorted by cost. AwardEventProgress raises
 * progress, grants newly reached rewards through the PromoManager, shows a popup and a tray
 * notification, then saves. For GvG event promos, StartPromo, UpdatePromo and EndPromo run a
 * queue, match and leaderboard cycle against the GvG server, coordinated through group-update
 * subscriptions, the timeTillGvgMatch countdown and the shared "gvg_started" variable. A progress
 * value of -1 marks a promo as finished for the types that check that marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class Promo
{
	private string promoID = string.Empty;
	private PromoTypes promoType = PromoTypes.Undefined;
	private PromoEventTypes promoEventType = PromoEventTypes.Undefined;
	private PromoManager promoManager;
	private GroupManager groupMan;
	private VariableTable varTable;
	private uint startTime;
	private uint endTime;
	private uint openDelay;
	private string titleText;
	private string headerImage = string.Empty;
	private string promoText = string.Empty;
	private int levelReq;
	private int priority;
	// Event (progression) props.
	private float discountAmount;
	private string eventButtonText = string.Empty;
	private string eventCurrencyIcon = string.Empty;
    private string eventGiftboxIcon = string.Empty;
	private Color overlayColour = Color.white;
	/// <summary>
	/// Kept in ascending Cost order by AddReward; GetProgressForReward and the tier counting in
	/// AwardEventProgress rely on that order.
	/// </summary>
	private List<PromoReward> rewards = new List<PromoReward>();
	/// <summary>
	/// Largest reward cost added so far; IncreaseCurrentEventProgress caps progress at this value
	/// and PromoComplete compares against it for event promos.
	/// </summary>
	private int totalEventProgress = 0;
	/// <summary>
	/// Seconds after EndTime during which IsInGracePeriod blocks further progress and reward
	/// grants.
	/// </summary>
	private uint gracePeriod = 0;
    private string[] displayedCurrencies;
	private string avatarReplaceImage = string.Empty;
    private string femaleAnimation = string.Empty;
    private string maleAnimation = string.Empty;
    private string externalLink = string.Empty;
    private string externalLinkDisplay = string.Empty;
    private string featuredId = string.Empty;
    private int showToGender = 2;
    private string checkVar = string.Empty;
    private int checkVarMin = -1;
    private int checkVarMax = 999;
    private string popupHeaderText = string.Empty;
    private string popupBodyText = string.Empty;
    private string specialIconName = string.Empty;
    private bool showAllTierAmounts = false;
    private string iapId = string.Empty;
    public List<string> ClothingFemale = new List<string>();
    public List<string> ClothingMale = new List<string>();
	// Clothing stuff
	private string purchaseCurrencyType = string.Empty;
	private string offerCost = string.Empty;
	private uint offerLength = 0; //Unsigned int for this entry as per the spec I was given (received startTimeand len as uint)
	private int playerLevelMax = -1;
	private int playerMadePurchase = 2; // 0 - no, 1 - yes, 2/other_int - don't care
	private string previousOffer = string.Empty;

	//GvG Stuff
	private int currentEventProgress = 0;
	/// <summary>
	/// Local time, in seconds since 1970, at which the countdown in timeTillGvgMatch was received
	/// or restarted; elapsed time is measured from here.
	/// </summary>
	private uint gvgTimestamp = 0;
	/// <summary>
	/// Seconds from gvgTimestamp until the match is expected. uint.MaxValue means no countdown is
	/// pending, which lets StartPromo queue the group and keeps UpdatePromo from polling the
	/// server.
	/// </summary>
	private uint timeTillGvgMatch = uint.MaxValue;
	/// <summary>
	/// Seconds accumulated from Time.deltaTime while a match runs; reset each time it reaches
	/// updateInterval.
	/// </summary>
	private float updateTimeElapsed = 0f;
	/// <summary>
	/// Leaderboard refresh period, in seconds, while a match is running.
	/// </summary>
	private uint updateInterval = 30;

    /// <summary>
    /// Caches the GroupManager and VariableTable components once, so the GvG methods read group
    /// membership and the "gvg_started" flag through these references.
    /// </summary>
    public Promo( string promoID, PromoManager promoManager )
	{
		this.promoID = promoID;
		this.promoManager = promoManager;
		this.groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
		this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();
	}
	
	public string GvgEventId { get; set; }
	public string GvgWaitMsg { get; set; }
	public string GvgOverMsg { get; set; }
	
	// Properties
	public bool IsInGracePeriod { get { return pellaNo.gtTime.IsNowBetween( EndTime, EndTime + GracePeriod ); } }
	public string PromoID { get { return promoID; } }
	public PromoTypes PromoType { get { return promoType; } }
	public PromoEventTypes PromoEventType { get { return promoEventType; } }
    public uint OpenDelay { get { return openDelay; } set { openDelay = value; } }
	public string TitleText { get { return titleText; } set { titleText = value; } }
	public int LevelReq { get { return levelReq; } set { levelReq = value; } }
    public int LevelReqMax { get { return playerLevelMax; } set { playerLevelMax = value; } }
    public int Priority { get { return priority; } set { priority = value; } }
    public string HeaderImage { get { return headerImage; } set { headerImage = value; } }
	public string PromoText { get { return promoText; } set { promoText = value; } }
	public Color OverlayColour { get{ return overlayColour; } }
	public List<PromoReward> Rewards { get { return rewards; } }
	public float DiscountAmount { get { return discountAmount; } set { discountAmount = value; } }
	public string EventButtonText { get { return eventButtonText; } set { eventButtonText = value; } }
	public string EventCurrencyIcon { get { return eventCurrencyIcon; } set { eventCurrencyIcon = value; } }
	public string PurchaseCurrencyType { get { return purchaseCurrencyType; } set { purchaseCurrencyType = value; } }
	public int TotalEventProgress { get { return totalEventProgress; } set { totalEventProgress = value; } }
	public string EventGiftBoxIcon { get { return eventGiftboxIcon; } set { eventGiftboxIcon = value; } }
    public string AvatarReplaceImage { get { return avatarReplaceImage; } set { avatarReplaceImage = value; } }
    public string Cost { get { return offerCost; } set { offerCost = value; } }
	public int PlayerPurchaseStatus { get { return playerMadePurchase; } set { playerMadePurchase = value; } }
	public string PreviousOffer { get { return previousOffer; } set { previousOffer = value; } }
	public uint StartTime { get { return startTime; } set { startTime = value; } }
	public uint GracePeriod { get { return gracePeriod; } set { gracePeriod = value; } }
	public string FemaleAnimation { get { return femaleAnimation; } set { femaleAnimation = value; } }
	public string MaleAnimation { get { return maleAnimation; } set { maleAnimation = value; } }
    public string[] DisplayedCurrencies { get { return displayedCurrencies; } set { displayedCurrencies = value; } }
    public string ExternalLink { get { return externalLink; } set { externalLink = value; } }
    public string ExternalLinkDisplay { get { return externalLinkDisplay; } set { externalLinkDisplay = value; } }
    public string FeaturedId { get { return featuredId; } set { featuredId = value; } }
    public int ShowToGender { get { return showToGender; } set { showToGender = value; } }
    public string CheckVar { get { return checkVar; } set { checkVar = value; } }
    public int CheckVarMin { get { return checkVarMin; } set { checkVarMin = value; } }
    public int CheckVarMax { get { return checkVarMax; } set { checkVarMax = value; } }
    public string PopupHeaderText { get { return popupHeaderText; } set { popupHeaderText = value; } }
    public string PopupBodyText { get { return popupBodyText; } set { popupBodyText = value; } }
    public string SpecialIconName { get { return specialIconName; } set { specialIconName = value; } }
    public bool ShowAllTierAmounts { get { return showAllTierAmounts; } set { showAllTierAmounts = value; } }
    public string IAPId { get { return iapId; } set { iapId = value; } }
	/// <summary>
	/// For offer promos the getter returns offerLength, but the setter writes the same value to
	/// both fields, so both branches give the value last set here.
	/// </summary>
	public uint EndTime
	{
		get 
		{
			if( PromoType == PromoTypes.Offer )
			{
				return offerLength;
			}
			return endTime; 
		}
		set
		{
			endTime = value;
			offerLength = value; //offerLength is just the same as endTime, so make them equal as the server will not send offerLength
		}
	}
	public int CurrentEventProgress { get { return currentEventProgress; } }
	/// <summary>
	/// Giftbox, featured and undefined promos are never complete. The GvG check sits before the
	/// event-promo case, so a GvG event promo is judged by the -1 marker rather than by reaching
	/// totalEventProgress. For example, an ordinary event promo with total 100 is complete at
	/// progress 100, but a GvG one at progress 100 is not.
	/// </summary>
	public bool PromoComplete
	{
		get
		{
			if( promoType == PromoTypes.Undefined || 
				promoType == PromoTypes.Giftbox ||
				promoType == PromoTypes.Featured )
			{
				return false;
			}
			else if( promoType == PromoTypes.Clothing || 
					 promoType == PromoTypes.ExclusivePack ||
					 PromoEventType == PromoEventTypes.Gvg )
			{
				return currentEventProgress == -1;
			}
			else if( promoType == PromoTypes.EventPromo )
			{
				return currentEventProgress >= totalEventProgress;
			}
			return false;
		}
	}
	/// <summary>
	/// Only giftbox promos yield an id: the StringValue1 of the first giftbox-type reward in cost
	/// order, or empty if there is none.
	/// </summary>
	public string GiftboxId
	{
		get
		{
			if( promoType == PromoTypes.Giftbox )
			{
				foreach( PromoReward reward in rewards )
				{
					if( reward.RewardType == PromoRewardTypes.Giftbox )
					{
						return reward.StringValue1;
					}
				}
			}
			return string.Empty;
		}
	}
	public uint TimeTillGvgMatch
	{
		get 
		{
			if( timeTillGvgMatch == int.MaxValue )
			{
				return timeTillGvgMatch;
			}
			
			// Remaining seconds are the received countdown minus the time elapsed since
			// gvgTimestamp, and the int cast lets a passed deadline show as negative. For example,
			// a 120-second countdown received at 1000 gives 70 at 1050, while at 1200 the
			// difference is -80 and uint.MaxValue is returned.
			uint now = pellaNo.gtTime.SecondsSince1970();
			int timeToMatch = (int)(timeTillGvgMatch - (now - gvgTimestamp));
			
			if( timeToMatch >= 0 )
			{
				return (timeTillGvgMatch - (now - gvgTimestamp));
			}
			
			return uint.MaxValue;
		}
	}
	
	/// <summary>
	/// Maps the server's type string to PromoTypes; an unrecognised string is logged and leaves the
	/// current type unchanged, which is Undefined on a fresh promo.
	/// </summary>
	public void SetPromoType( string promoTypeString )
	{
		switch( promoTypeString )
		{
		case "event":				promoType = PromoTypes.EventPromo;			break;
		case "clothing":			promoType = PromoTypes.Clothing;			break;
		case "giftbox":				promoType = PromoTypes.Giftbox;				break;
		case "general":				promoType = PromoTypes.General;				break;
		case "offer":				promoType = PromoTypes.Offer;				break;
        case "featured":            promoType = PromoTypes.Featured;            break;
        case "crossover":           promoType = PromoTypes.Crossover;           break;
        case "community":           promoType = PromoTypes.Community;           break;
		case "gem_sale":			promoType = PromoTypes.GemSale;				break;
		case "exclusive_pack":		promoType = PromoTypes.ExclusivePack;		break;
		case "gvg_leaderboard":		promoType = PromoTypes.GvgLeaderboard;		break;
		default: gtLogger.LogError("manager", "Invalid Promo Type: " + promoTypeString + ". Supported types are: event, clothing, giftbox, general, offer, featured, crossover, community, gem_sale, exclusive_pack, gvg_leaderboard." ); break;
		}
	}
	
	/// <summary>
	/// Maps the server's event-type string to PromoEventTypes; an unrecognised string is logged and
	/// leaves the current event type unchanged.
	/// </summary>
	public void SetPromoEventType( string promoTypeString )
	{
		switch( promoTypeString )
		{
		case "project":				promoEventType = PromoEventTypes.Project;				break;
		case "date":				promoEventType = PromoEventTypes.Date;					break;
		case "house":				promoEventType = PromoEventTypes.HouseParty;			break;
		case "collaborative":		promoEventType = PromoEventTypes.CollaborativeProject;	break;
		case "any":					promoEventType = PromoEventTypes.Any;					break;
		case "tier_spender":		promoEventType = PromoEventTypes.TierSpender;			break;
		case "spending":			promoEventType = PromoEventTypes.GemSpending;			break;
		case "iap":					promoEventType = PromoEventTypes.IAP;					break;
		case "gvg":					promoEventType = PromoEventTypes.Gvg;					break;
		default: gtLogger.LogError("manager", "Invalid Promo Event Type: " + promoTypeString + ". Supported types are: project, date, house, collaborative, any, tier_spender, spending, iap, gvg." ); break;
		}
	}
	
	/// <summary>
	/// Only GvG event promos do anything here. With a joined group and a GvG server, it reads the
	/// minimum group size from the "gvg_group_size" remote constant (2 if absent). When no
	/// countdown is pending and the group is large enough, it asks the server for the group's
	/// status. Otherwise it wires the queue and match handlers and subscribes itself to group
	/// updates, so it runs again when the group changes.
	/// </summary>
	public void StartPromo()
	{
		switch( PromoType )
		{	
		case PromoTypes.EventPromo:
		if( PromoEventType == PromoEventTypes.Gvg )
		{
			if( groupMan != null && 
			    groupMan.JoinedGroup != null && 
			    promoManager.GvgServer != null )
			{
				pellaNo.Web.gtRemoteConstantsManager remoteConstants = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;
				int minGroupSize = remoteConstants.Get< int >( "gvg_group_size", 2 );
				
				// uint.MaxValue here means not yet queued, so a group already counting down to a
				// match is not queued a second time.
				if( timeTillGvgMatch == uint.MaxValue && groupMan.JoinedGroup.Members != null && 
					groupMan.JoinedGroup.Members.Count >= minGroupSize && promoManager != null )
				{
					// Only GROUP_NOT_IN_EVENT leads to queueing; any other non-success status is
					// passed to the server's error handler and logged.
					promoManager.GvgServer.GetGroupStatus( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode ) => {
						// If not queued, then queue.
						if( errorCode == GvgNetworkLayer.GvgServerErrorCode.GROUP_NOT_IN_EVENT )
						{
							promoManager.GvgServer.QueueGroup( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode2 ) => {
								if( errorCode2 != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
								{
									promoManager.GvgServer.HandleServerError( errorCode2 );
									gtCrittercism.LogHandledException( string.Format( "Promo.StartPromo - QueueGroup returned: {0}", errorCode2.ToString() ) );
								}
								else
								{
									// Once the group is queued, group updates no longer need to
									// restart this flow; HandleGvgQueued then supplies the
									// countdown.
									groupMan.OnGroupUpdatedEvent -= StartPromo;
								}
							});
						}
						// if error, throw error.
						else if( errorCode != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
						{
							promoManager.GvgServer.HandleServerError( errorCode );
							gtCrittercism.LogHandledException( string.Format( "Promo.StartPromo - GetGroupStatus returned: {0}", errorCode.ToString() ) );
						}
					});
				}
			}
			else
			{
				// Each handler is removed before it is added, so repeated calls leave a single
				// subscription rather than stacking duplicates.
				promoManager.GvgServer.OnGroupQueued -= HandleGvgQueued;
				promoManager.GvgServer.OnGroupMatched -= HandleGroupMatched;
				promoManager.GvgServer.OnGroupQueued += HandleGvgQueued;
				promoManager.GvgServer.OnGroupMatched += HandleGroupMatched;
				
				groupMan.OnGroupUpdatedEvent -= StartPromo;
				groupMan.OnGroupUpdatedEvent += StartPromo;
				
				groupMan.OnGroupUpdatedEvent -= OnGroupUpdated;
				// OnGroupUpdated watches for the player leaving the group so the GvG state can be
				// reset.
				groupMan.OnGroupUpdatedEvent += OnGroupUpdated;
			}
		}
			break;
		}
	}
	
	/// <summary>
	/// Advances by Time.deltaTime, so it is meant to be called every frame. Before the match
	/// starts, it waits for the countdown from HandleGvgQueued to run out, then checks the group's
	/// status and requeues if needed. Once "gvg_started" is 1, it refreshes the match leaderboard
	/// every updateInterval seconds.
	/// </summary>
	public void UpdatePromo()
	{
		if( PromoEventType == PromoEventTypes.Gvg &&
		    groupMan.JoinedGroup != null &&
		    promoManager.GvgServer != null )
		{
			uint nowTimestamp = pellaNo.gtTime.SecondsSince1970();
			bool matchStarted = varTable.GetValue( "gvg_started" ) == 1;
			
			if( !matchStarted && (nowTimestamp - gvgTimestamp) >= timeTillGvgMatch )
			{
				// Resetting to uint.MaxValue makes this branch fire once per countdown; the error
				// callbacks below set a new 5-second countdown to retry.
				timeTillGvgMatch = uint.MaxValue;
				
				// Check to make sure the match has started.
				promoManager.GvgServer.GetGroupStatus( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode ) => {
					// If not queued, then start the match.
					if( errorCode == GvgNetworkLayer.GvgServerErrorCode.GROUP_NOT_IN_EVENT )
					{
						promoManager.GvgServer.QueueGroup( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode2 ) => {
							if( errorCode2 != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
							{
								promoManager.GvgServer.HandleServerError( errorCode2 );
								gtCrittercism.LogHandledException( string.Format( "Promo.UpdatePromo - QueueGroup returned: {0}", errorCode2.ToString() ) );
								
								// Try again in 5 seconds.
								timeTillGvgMatch = 5;
								gvgTimestamp = pellaNo.gtTime.SecondsSince1970();
							}
						});
					}
					// if error, throw error.
					else if( errorCode != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
					{
						promoManager.GvgServer.HandleServerError( errorCode );
						gtCrittercism.LogHandledException( string.Format( "Promo.UpdatePromo - GetGroupStatus returned: {0}", errorCode.ToString() ) );
						
						// Try again in 5 seconds.
						timeTillGvgMatch = 5;
						gvgTimestamp = pellaNo.gtTime.SecondsSince1970();
					}
				});
			}
			else if( matchStarted )
			{
				updateTimeElapsed += Time.deltaTime;
				
				if( updateTimeElapsed >= updateInterval )
				{
					// Reset before the request, so the next refresh waits a full interval no
					// matter when the reply arrives.
					updateTimeElapsed = 0f;
					promoManager.GvgServer.GetMatchLeaderboard( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode ) => {
						if( errorCode != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
						{
							promoManager.GvgServer.HandleServerError( errorCode );
							gtCrittercism.LogHandledException( string.Format( "Promo.UpdatePromo - GetMatchLeaderboard returned: {0}", errorCode.ToString() ) );
						}
					});
				}
			}
		}
	}
	
	/// <summary>
	/// For GvG event promos, fetches the final match leaderboard. On success or an expired event,
	/// it completes the promo through the PromoManager and grants placement rewards. Any other
	/// reply, or a missing group while "gvg_started" is still 1, subscribes this method to the next
	/// group update so it tries again.
	/// </summary>
	public void EndPromo()
	{
		switch( PromoType )
		{	
		case PromoTypes.EventPromo:
			
			if( PromoEventType == PromoEventTypes.Gvg && groupMan != null )
			{
				// Removing itself first means each retry path adds at most one subscription.
				groupMan.OnGroupUpdatedEvent -= EndPromo;
				
				if( groupMan.JoinedGroup != null && 
					promoManager != null && 
					promoManager.GvgServer != null && 
					varTable != null )
				{
					// Cleared before the request so UpdatePromo stops polling the leaderboard.
					varTable.SetValue( "gvg_started", 0 );
					promoManager.GvgServer.GetMatchLeaderboard( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode ) => {
						if( errorCode == GvgNetworkLayer.GvgServerErrorCode.SUCCESS || errorCode == GvgNetworkLayer.GvgServerErrorCode.EVENT_EXPIRED )
						{
							promoManager.CompletePromo( this );
							GiveGvgRewards( promoManager.GvgServer.LeaderboardData.Placement, promoManager.GvgServer.GetGroupPoints() );
							promoManager.GvgServer.OnGroupQueued -= HandleGvgQueued;
							promoManager.GvgServer.OnGroupMatched -= HandleGroupMatched;
						}
						else
						{
							// try again
							groupMan.OnGroupUpdatedEvent += EndPromo;
							promoManager.GvgServer.HandleServerError( errorCode );
							gtCrittercism.LogHandledException( string.Format( "Promo.EndPromo - GetMatchLeaderboard returned: {0}", errorCode.ToString() ) );
						}
					});
				}
				// If the match started, be sure to make another attempt on group update to turn off "gvg_started"
				else if( varTable != null && varTable.GetValue( "gvg_started" ) == 1 )
				{
					groupMan.OnGroupUpdatedEvent += EndPromo;
				}
			}
			break;
		}
	}
	
	// Restores the event progress from saved data.
	public void UpdateFromSaveData( int progress )
	{
		// Overwrites progress as stored, including the -1 finished marker, without clamping to
		// totalEventProgress.
		currentEventProgress = progress;
	}
	
	// Sets a colour for this promo (converts from hex string) background.
	public void SetOverlayColour( string hexColour )
	{
		// A null or empty string keeps the current colour, which is white by default.
		if( !string.IsNullOrEmpty( hexColour ) )
		{
			overlayColour = gtHelpers.Colour_FromHexString( hexColour );
		}
	}
	
	// Adds a reward to the event promo.
	public void AddReward( PromoReward reward )
	{
        // Keeps rewards sorted by ascending Cost by inserting before the first entry with a higher
        // cost; equal costs go after the existing ones. For costs [10, 30], adding 20 gives [10,
        // 20, 30], and adding another 30 places it last. totalEventProgress follows the largest
        // cost, so the most expensive reward is the full goal.
        if (reward.RewardType != PromoRewardTypes.Undefined)
        {
            bool addedToCollection = false;
            for (int i = 0; i < rewards.Count; ++i)
            {
                if (reward.Cost < rewards[i].Cost)
                {
                    rewards.Insert(i, reward);
                    addedToCollection = true;
                    break;
                }
            }

            if (!addedToCollection)
            {
                rewards.Add(reward);
            }

            if (reward.Cost > totalEventProgress)
            {
                totalEventProgress = reward.Cost;
            }
        }
        else
        {
            gtLogger.LogWarning("manager", "Adding undefined reward to promo: " + promoID);
        }
	}
	
	// Awards progress for an event promo. This could complete a partial reward (amount not equal 0) or complete promo (amount == 0)
	public void AwardEventProgress( int amount, bool forceShowNotification = false )
	{
		// Takes a snapshot of the earned rewards, applies the amount, then treats every reward
		// earned now but not before as newly reached. Those rewards are granted, gathered for a
		// single popup and logged as tier achievements.
		if( IsInGracePeriod )
		{
			gtLogger.LogWarning( "promos", "Attempting to reward progress on a promo that is complete and in it's grace period. Aborting." );
			return;
		}
		
		// Progress at 0 with a positive amount is the player's first progress and is logged as
		// EVENT_START. Tier-spender promos are left out of this and of the tier analytics.
		// Duration is in whole hours; for example, 172800 seconds gives 48.
		if( currentEventProgress == 0 && amount > 0 && promoEventType != PromoEventTypes.TierSpender )
		{
			Player player = GameManager.Instance.GetGtComponent<Player>();
			AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			if( player != null && player.Data != null && analyticsManager != null )
			{
				Dictionary<string,object> eventData = new Dictionary<string, object>();
				int eventDuration = (int)((endTime-startTime)/60/60);
				analyticsManager.AddPlayerData( eventData );

				analyticsManager.LogEvent( promoID, "PROG", "EVENT_START", promoID, player.Data.CurrentLevel, eventDuration, eventData );
			}
		}
		
		// Keep track of the earned amount prior to the progress increase.
		List<PromoReward> previusEarned = GetEarnedRewards();
		
		// Apply the progress.
		IncreaseCurrentEventProgress( amount );
		
		// Give some rewards.
		List<PromoReward> givenRewards = new List<PromoReward>();
		List<PromoReward> earnedRewards = GetEarnedRewards();
		bool includesGiftbox = false;
		
		// Counts positions in the cost-sorted earned list, so it reports the tier number, for
		// example 3 for the third-cheapest reward.
		int eventTierItr = 0;
		foreach( PromoReward earned in earnedRewards )
		{
			++eventTierItr;
			if( !previusEarned.Contains( earned ) )
			{
				if( promoEventType != PromoEventTypes.TierSpender )
				{
					Player player = GameManager.Instance.GetGtComponent<Player>();
					AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
					if( player != null && player.Data != null && analyticsManager != null )
					{
						Dictionary<string,object> eventData = new Dictionary<string, object>();
						analyticsManager.AddPlayerData( eventData );

						analyticsManager.LogEvent( promoID, "PROG", "EVENT_TIER_ACHIEVED", promoID, player.Data.CurrentLevel, eventTierItr, eventData );
					}
				}
				
				// Reward for this reward has been earned. 
				bool awardedReward = false;
				if( promoManager != null )
				{
				 	awardedReward = promoManager.GivePromoReward( earned, true, PromoType, CurrentEventProgress, PromoID );
				}
				
				// Only rewards that the PromoManager reports as granted go into the popup, but a
				// giftbox reward sets includesGiftbox either way.
				if( awardedReward )
				{
					givenRewards.Add( earned );
				}
				
                if (earned.RewardType == PromoRewardTypes.Giftbox)
                {
					includesGiftbox = true;
                }
			}
		}
		
        if (givenRewards.Count > 0)
        {
            PopupManager popups = GameManager.Instance.GetGtComponent<PopupManager>();
            ListManager lists = GameManager.Instance.GetGtComponent<ListManager>();
            if (popups != null && lists != null)
            {
                // popupBodyText from the promo wins; otherwise a random single-reward line is
                // used, replaced by a multi-reward line when more than one reward was given.
                string popupBody = lists.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_single"));
                if (!string.IsNullOrEmpty(popupBodyText))
                {
                    popupBody = popupBodyText;
                }
                else if (givenRewards.Count > 1)
                {
                    popupBody = lists.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_multi"));
                }

                string title = lists.GetRandomItem(gtHelpers.Hash("popup_text:event_reward_title"));
                if (!string.IsNullOrEmpty(popupHeaderText))
                {
                    title = popupHeaderText;
                }
				// When a giftbox is among the new rewards, PromoManager.OpenGiftboxes is passed as
				// the popup's callback.
				if( includesGiftbox && promoManager != null )
				{
					popups.PopupGiftContents( title, popupBody, "Collect", givenRewards.ToArray(), null, promoManager.OpenGiftboxes, true );
				}
				else
				{
					popups.PopupGiftContents( title, popupBody, "Collect", givenRewards.ToArray(), null, null, true );
				}
            }
        }
		
		// Update the notification tray.
		PromoReward nextReward = null;
		float maxProgress = 0.0f;
		float totalCostOffset = 0.0f;
		// Walks rewards in cost order up to and including the first unearned one. It sums each
		// tier's cost span into totalCostOffset and keeps the largest in-tier progress as
		// maxProgress for the tray bar.
		foreach( PromoReward reward in rewards )
		{
			float currentOffset, costOffset;
			GetProgressForReward( reward, out currentOffset, out costOffset );
			totalCostOffset += costOffset;
				
			if( currentOffset > maxProgress )
			{
				maxProgress = currentOffset;
			}
			
			// Get the first reward for this event that isn't earned.
			if( nextReward == null && !earnedRewards.Contains( reward ) )
			{
				nextReward = reward;
				break;
			}
		}
		
		// Divide the progress by 10 and round, that way we only show progress every 10% earned.
		if( nextReward != null )
		{
			// The tray item appears when progress toward the next reward crosses a 10% step, for
			// example from 0.38 to 0.45 (step 3 to 4). It also appears when rewards were just
			// given and the next tier is past 10%, or when forceShowNotification is set. The
			// earlier value is taken at progress minus amount.
			float currentOffsetPrev, costOffsetPrev;
			float prev = GetProgressForReward( nextReward, currentEventProgress-amount );
			float newProgress = GetProgressForReward( nextReward, out currentOffsetPrev, out costOffsetPrev );
			if( (int)(newProgress/0.1f) > (int)(prev/0.1f) || (givenRewards.Count > 0 && newProgress > 0.1f) || forceShowNotification )
			{
				NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
				if( tray != null )
				{
					EventPopIn item = tray.QueueItem( "EventProgress" ).GetComponent<EventPopIn>();
					if( item != null )
					{
						item.Init( "Current Reward Progress", maxProgress, totalCostOffset, nextReward, EventCurrencyIcon, overlayColour, OpenPromoWindow );
					}
				}
			}
		}
		
		if( promoManager != null )
		{
			// Persists the new progress through the PromoManager.
			promoManager.UpdateSavedPromo( this, true );
		}
	}

	// Gets the progress towards a specific reward. (Percent of next reward).
	public float GetProgressForReward( PromoReward reward, int progress = -1 )
	{
		// Because rewards are sorted by cost, the loop leaves lastRewardCost at the cost of the
		// entry just before the requested one, and progress is measured within that span. With
		// costs 10, 30 and 60, asking for the 30 reward at progress 18 gives (18 - 10) / (30 - 10)
		// = 0.4, clamped to the range 0 to 1. A reward not in the list yields 0, and a progress of
		// -1 means the current progress.
		int lastRewardCost = 0;
		if( rewards.Contains( reward ) )
		{
			if( progress == -1 )
			{
				progress = currentEventProgress;
			}
			
			foreach( PromoReward r in rewards )
			{
				if( r != reward )
				{
					// Same as assigning r.Cost.
					lastRewardCost += (r.Cost - lastRewardCost);
				}
				else
				{
					float progressPercent = (float)(progress-lastRewardCost)/(float)(r.Cost-lastRewardCost);
					return Mathf.Clamp01( progressPercent);
				}
			}
		}
		return 0;
	}	
	
	public float GetProgressForReward( PromoReward reward, out float currentOffset, out float costOffset, int progress = -1 )
	{
		// Works like the overload above but also returns the raw span values; in that example
		// currentOffset is 8 and costOffset is 20. They are not clamped, so progress below the
		// previous cost gives a negative currentOffset.
		int lastRewardCost = 0;
		if( rewards.Contains( reward ) )
		{
			if( progress == -1 )
			{
				progress = currentEventProgress;
			}
			
			foreach( PromoReward r in rewards )
			{
				if( r != reward )
				{
					lastRewardCost += (r.Cost - lastRewardCost);
				}
				else
				{
					currentOffset = (progress-lastRewardCost);
					costOffset = (r.Cost-lastRewardCost);
					return Mathf.Clamp01((float)currentOffset/(float)costOffset);
				}
			}
		}
		
		currentOffset = 0;
		costOffset = 0;
		return 0;
	}

	/// <summary>
	/// Grants every reward at once, for purchase-style promos. A clothing promo is first marked
	/// finished with -1 and saved so it stays hidden in the list. Giftbox rewards are gathered and
	/// opened together afterwards. The return value reports whether any giftbox was among the
	/// rewards, not whether rewards were granted.
	/// </summary>
	public bool GiveAllRewards( bool dropCurrency = true )
	{
		if( IsInGracePeriod )
		{
			gtLogger.LogWarning( "promos", "Attempting to reward items for a promo that is complete and in it's grace period. Aborting." );
			return false;
		}
		
		// Sanity checks to make sure this the right promo type.
		if( promoType == PromoTypes.EventPromo )
		{
			gtLogger.LogWarning( "game", "giving all rewards on an event promo. This should only be used for purchase-type promos." );
		}
		else if( promoType == PromoTypes.Clothing )
		{
			// Set event as "completed" so it stays invisible in the promos list.
			currentEventProgress = -1;
			GameManager.Instance.GetGtComponent<PromoManager>().UpdateSavedPromo( this, true );
		}
		
		// Give all the event rewards
		List<string> openedGiftboxes = new List<string>();
		foreach( PromoReward reward in rewards )
		{
			if( reward != null )
			{
				promoManager.GivePromoReward( reward, dropCurrency, PromoType, CurrentEventProgress, PromoID );
				
				if( reward.RewardType == PromoRewardTypes.Giftbox )
				{
					openedGiftboxes.Add( reward.StringValue1 );
				}
			}
		}
		
		if( openedGiftboxes.Count > 0 && promoManager != null )
		{
			promoManager.OpenGiftboxes( null, openedGiftboxes.ToArray() );
		}
        return openedGiftboxes.Count > 0;
	}

    /// <summary>
    /// Sets the -1 marker that PromoComplete checks for clothing, exclusive-pack and GvG promos; at
    /// -1, no reward with a non-negative cost counts as earned.
    /// </summary>
    public void CompletePromo()
    {
        currentEventProgress = -1;
    }

    /// <summary>
    /// Caps the result at totalEventProgress; for example, total 100, progress 90 and amount 25
    /// give 100. Negative amounts are logged and ignored.
    /// </summary>
    public void IncreaseCurrentEventProgress( int amount )
    {
        if (amount >= 0)
        {
            currentEventProgress += amount;
            if (currentEventProgress > totalEventProgress)
            {
                currentEventProgress = totalEventProgress;
            }
        }
        else
        {
            gtLogger.LogWarning("Events", "Tried to add a negative amount ({0}) to current event progress!", amount);
        }
    }

    /// <summary>
    /// Tap callback for the tray item; opens the Promos screen on this promo with the gacha closed.
    /// </summary>
    private void OpenPromoWindow()
    {
        PromoScreen.OpenData data;
        data.promoId = promoID;
		data.openGacha = false;
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        uiManager.OpenScreen( "Promos", data, string.Empty );
    }

    /// <summary>
    /// Returns the rewards whose cost is at or below the current progress, in cost order;
    /// AwardEventProgress compares two such lists to find newly reached tiers.
    /// </summary>
    private List<PromoReward> GetEarnedRewards()
    {
        List<PromoReward> earnedRewards = new List<PromoReward>();
        foreach (PromoReward reward in rewards)
        {
            if (reward != null && currentEventProgress >= reward.Cost)
            {
                earnedRewards.Add(reward);
            }
        }

        return earnedRewards;
    }
        
    /// <summary>
    /// When the player is no longer in a group, clears the leaderboard data and the "gvg_started"
    /// flag, then resubscribes StartPromo so joining another group restarts queueing.
    /// </summary>
    private void OnGroupUpdated()
    {
		if( GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup == null )
		{
			if( promoManager == null )
			{
				promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
			}
			
			if( promoManager.GvgServer != null )
			{
				promoManager.GvgServer.LeaderboardData.ResetData();
			}
            GameManager.Instance.GetGtComponent< VariableTable >().SetValue( "gvg_started", 0 );
			groupMan.OnGroupUpdatedEvent -= StartPromo;
			groupMan.OnGroupUpdatedEvent += StartPromo;
		}
    }
	
	/// <summary>
	/// Stores the server's countdown together with the local receive time, for UpdatePromo and
	/// TimeTillGvgMatch to measure against.
	/// </summary>
	private void HandleGvgQueued( uint timeTillGvgMatch )
	{
		this.timeTillGvgMatch = timeTillGvgMatch;
		this.gvgTimestamp = pellaNo.gtTime.SecondsSince1970();
		
		//UpdatePromo() will be called, trying to join the match. We don't need to keep updating the time.
		groupMan.OnGroupUpdatedEvent -= StartPromo;
	}
	
	/// <summary>
	/// Setting "gvg_started" to 1 moves UpdatePromo to periodic leaderboard refreshes; the
	/// leaderboard is also fetched once right away.
	/// </summary>
	private void HandleGroupMatched()
	{
		varTable.SetValue( "gvg_started", 1 );
		groupMan.OnGroupUpdatedEvent -= StartPromo;
		
		if( groupMan.JoinedGroup != null && promoManager.GvgServer != null )
		{
			promoManager.GvgServer.GetMatchLeaderboard( GvgEventId, groupMan.JoinedGroup.Id, ( GvgNetworkLayer.GvgServerErrorCode errorCode ) => {
				if( errorCode != GvgNetworkLayer.GvgServerErrorCode.SUCCESS )
				{
					promoManager.GvgServer.HandleServerError( errorCode );
					gtCrittercism.LogHandledException( string.Format( "Promo.HandleGroupMatched - GetMatchLeaderboard returned: {0}", errorCode.ToString() ) );
				}
			});
		}
	}	
	
	/// <summary>
	/// A reward's Cost is read as the worst placement that still earns it. With costs 1, 3 and 10,
	/// placement 3 earns the rewards costing 3 and 10.
	/// </summary>
	private void GiveGvgRewards( int placement, int points )
	{
		if( points == 0 )
		{
			// The leaderboard wasn't resolved, skip giving rewards this time.
			return;
		}
		
		// Shadows the field. The loop reads the field through Rewards, and this list only collects
		// the rewards to show in the popup.
		List< PromoReward > rewards = new List< PromoReward >();
		foreach( PromoReward reward in Rewards )
		{
			// If you beat the placement, then you get the prize.
			// 1st, for example, gets any reward of cost 1 and up.
			if( reward != null && reward.Cost >= placement )
			{
				promoManager.GivePromoReward( reward, true, PromoType, placement, PromoID, true );
				rewards.Add( reward );
			}
		}
		
		// Show popup with rewards.
		ListManager lists = GameManager.Instance.GetGtComponent<ListManager>();
		string title = lists.GetRandomItem( gtHelpers.Hash( "gvg_popup_text:rewards_title" ) );
		string message = lists.GetRandomItem( gtHelpers.Hash( "gvg_popup_text:rewards" ) );
		
		VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();
		
		if( promoManager.GvgServer != null )
		{
			// These variables fill the placeholders that FillInString replaces in the message.
			table.SetString( "gvg_placement", promoManager.GvgServer.GetPlacementString() );
		}
		table.SetString( "gvg_points", points.ToString() );
		
		message = table.FillInString( message );
		
		PopupManager popups = GameManager.Instance.GetGtComponent<PopupManager>();
		popups.PopupGiftContents( title, message, "ok", rewards.ToArray(), null, null, true );
	}
}
