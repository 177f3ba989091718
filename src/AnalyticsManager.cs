/*
 * Collects player and game state into event dictionaries and sends analytics events for sessions,
 * currency flow, A/B groups, purchases and social logins. OnPostLoadInit loads the A/B group
 * names, caches the player, variable table and group manager, and starts the optional SDK; most
 * logging methods depend on those cached references. Before an event is logged, AddPlayerData
 * fills the shared keys, including mid, mt and tier, which the currency helpers read back. A
 * separate identity flow builds a JSON body of device and credential ids, posts it, and stores the
 * returned zenmetorId in the variable table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using pellaNo;
using pellaNo.Analytics;
using pellaNo.Manager;
using pellaNo.Utilities;

public class AnalyticsManager : gtAnalyticsManager
{
    /// <summary>
    /// Categories of logged events.
    /// </summary>
    public enum EventCategory
    {
        ECO
    }

    /// <summary>
    /// Variable-table key holding the next time, in seconds since 1970, at which OnUpdate logs a
    /// DaySession event.
    /// </summary>
    private const string VarTableDaySessionTimeKey = "next_day_session_event_time";

    /// <summary>
    /// Default A/B group CSV; OnPostLoadInit uses it when the asset bundle has no file with the
    /// same name.
    /// </summary>
    [SerializeField]
    private TextAsset ABCsv;

    /// <summary>
    /// Group names read from column 1 of the A/B CSV, indexed by the stored ab_group number minus
    /// one; null until InitABData reads a non-null CSV.
    /// </summary>
    private List<string> abNames;
    private UpsightAnalytics upsight;
    private Player player;
    private VariableTable varTable;
    private GroupManager groupMan;

    public override void OnPostLoadInit()
	{
		// The base initialisation runs before this class reads any component or logs anything.
		base.OnPostLoadInit();

        // If this is overridden on the asset bundle server, we'll load that version.
        TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>( ABCsv.name );
        // A failed bundle load yields a null or destroyed asset, which tests false, so the
        // serialized CSV is used.
        if( !csv )
        {
            csv = ABCsv;
        }

        // Must run before LogABEvent at the end of this method so the group number can be turned
        // into a name.
        this.InitABData( csv );

		//GROUPS PROTOTYPE
		this.groupMan = GameManager.Instance.GetGtComponent< GroupManager >();

        this.varTable = GameManager.Instance.GetGtComponent<VariableTable>( );
        // player and varTable are read by AddPlayerData and LogABEvent, so they are assigned
        // before the first event below.
        this.player = GameManager.Instance.GetGtComponent<Player>( );

        // Upsight
        if( !KillSwitchManager.IsKilled( "sdk_upsight" ) )
        {
            // The SDK object is created only when its kill switch is off; later calls check it for
            // null.
            this.upsight = new UpsightAnalytics( );
            this.upsight.Initialize( );
        }
        else
        {
            gtLogger.Log( "UPSIGHT killswitch is active" );
        }

        // Listen for facebook login.
        FacebookManager fbMan = GameManager.Instance.GetGtComponent<FacebookManager>();
        // Every Facebook login now calls OnFacebookLoggedIn, which logs LOGIN_FB only once per
        // saved game.
        fbMan.OnFacebookLogin += this.OnFacebookLoggedIn;

        // Logs the A/B group on start; OnApplicationFocus logs it again each time focus returns.
        this.LogABEvent();
    }

    public override void InitAnalytics()
    {
        // The base analytics setup is skipped entirely when its kill switch is active.
        if( !KillSwitchManager.IsKilled( "sdk_zenmetor_analytics" ) )
        {
            base.InitAnalytics( );
        }
        else
        {
            gtLogger.Log( "ZENMETOR_ANALYTICS killswitch is active" );
        }
    }

    protected override void OnUpdate( )
    {
        base.OnUpdate( );

        uint ticks = gtTime.SecondsSince1970( );

        // Fires once the current time passes the stored due time. The stored int is cast to uint,
        // and a key that was never set is treated as time 0, so the first frame with a player id
        // logs at once.
        if( postLoadInitDone && this.player != null && !string.IsNullOrEmpty( this.player.PlayerId ) && ticks > (uint)this.varTable.GetValue( VarTableDaySessionTimeKey ) )
        {
            // Set the next day session time to be 24 hours from now.
            const uint OneDay = 24 * 60 * 60;
            // Example: ticks 1,000,000 stores 1,086,400, so the next DaySession is due at least a
            // day later.
            this.varTable.SetValue( VarTableDaySessionTimeKey, (int)ticks + (int)OneDay );

            Dictionary<string, object> userData = new Dictionary<string, object>( );
            this.AddPlayerData( userData );

            CrossoverManager crossoverMan = GameManager.Instance.GetGtComponent<CrossoverManager>( );
            if( crossoverMan != null )
            {
                // Falls back to 0 when no CrossoverManager component is found, so the key is
                // always present.
                userData[ "kk_X_kkh" ] = crossoverMan.GetKKHGameId( );
            }
            else
            {
                userData[ "kk_X_kkh" ] = 0;
            }

            this.LogEvent( "DaySession", "APP", "DAY_SESSION", null, player.Data.CurrentLevel, 0, userData, true );
        }
    }

    public void OnApplicationFocus( bool gainFocus)
    {
        // Ignores focus changes that happen before post-load setup, because player and varTable
        // are still unset.
        if (!this.postLoadInitDone)
        {
            return;
        }

        // Losing focus is handled as a pause or logout, and regaining it as a resume.
        bool logOut = !gainFocus;
        if (this.upsight != null)
        {
            this.upsight.OnPause( logOut );
        }

        if ( !logOut )
        {
            // Check for TS event promo.
            PromoManager promoMan = GameManager.Instance.GetGtComponent< PromoManager >();
            Promo promo = promoMan.GetActiveEventPromo();

            // The TS event is logged on resume only while a Tier Spender promo is the active event
            // promo.
            if (promo != null && promo.PromoEventType == PromoEventTypes.TierSpender)
            {
                Dictionary<string, object> userData = new Dictionary<string, object>();
                this.AddPlayerData(userData);
                this.LogEvent("TS", "PROG", "TS", "INFO", player.Data.CurrentLevel, 0, userData);
            }

            this.LogABEvent();
        }
        else
        {
            // The task totals are sent as one aggregated source event each, then zeroed so the
            // next focus loss does not send them again.
            if (this.TaskSCSourceTotal > 0)
            {
                this.LogCurrencySource(TaskSCSourceTotal, "sc", "Game", "Task");
                this.TaskSCSourceTotal = 0;
            }

            if (this.TaskHCSourceTotal > 0)
            {
                this.LogCurrencySource(TaskHCSourceTotal, "hc", "Game", "Task");
                this.TaskHCSourceTotal = 0;
            }
        }
    }

    /// <summary>
    /// Copies additionalData so the caller's dictionary is not changed. AddPlayerData must run
    /// before the mid, mt and tier lookups below, because it always writes those three keys.
    /// </summary>
    public void LogCurrencySource(int amount, string currencyName, string source, string sourceType, Dictionary<string, object> additionalData = null)
    {
        Dictionary<string, object> userData = null;
        if (additionalData != null)
        {
            userData = new Dictionary<string, object>(additionalData);
        }
        else
        {
            userData = new Dictionary<string, object>();
        }
        AddPlayerData(userData);

        PlayerData data = this.player.Data;

        int hc = data.GetValue("gems");
        int sc = data.GetValue("cash");
        int playtime = GameManager.Instance.GetSessionTime();

        // These indexers need the keys to exist; AddPlayerData just set them, falling back to
        // "None" for mid and tier.
        string mid = userData["mid"].ToString();
        string mt = userData["mt"].ToString();
        string t = userData["tier"].ToString();

        this.LogCurrencySource(amount, currencyName, source, sourceType, mid, mt, t, hc, sc, playtime, userData);
    }

    /// <summary>
    /// Mirrors LogCurrencySource for spending, with an item and item category in place of a source
    /// and source type.
    /// </summary>
    public void LogCurrencySink(int amount, string currencyName, string item, string itemCategory, Dictionary<string, object> additionalData = null)
    {
        Dictionary<string, object> userData = null;

        if (additionalData != null)
        {
            userData = new Dictionary<string, object>(additionalData);
        }
        else
        {
            userData = new Dictionary<string, object>();
        }
        AddPlayerData(userData);

        PlayerData data = this.player.Data;

        int hc = data.GetValue( "gems" );
        int sc = data.GetValue( "cash" );
        int playtime = GameManager.Instance.GetSessionTime();

        string mid = userData["mid"].ToString();
        string mt = userData["mt"].ToString();
        string t = userData["tier"].ToString();

        this.LogCurrencySink(amount, currencyName, item, itemCategory, mid, mt, t, hc, sc, playtime, userData);
    }

    /// <summary>
    /// Adds the breakup cost and relationship rank to the player data. The result of
    /// IncrementNumBreakupDecisions is passed as the event's numeric value, and the label is YES or
    /// NO.
    /// </summary>
    public void LogBreakupDecision(bool brokeUp, int cost, int rank)
    {
        Dictionary<string, object> userData = new Dictionary<string, object>( );
        AnalyticsManager analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>( );
        userData[ "bcost" ] = cost;
        userData[ "relrank" ] = rank;
        analyticsMan.AddPlayerData(userData);
        analyticsMan.LogEvent("BREAKUP", "PROG", "BREAKUP", (brokeUp ? "YES" : "NO"), this.player.Data.CurrentLevel, this.player.IncrementNumBreakupDecisions(), userData);
    }

    public void LogABEvent()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, which gives index -1 and selects the
        // control branch.
        int ab_group = PlayerPrefs.GetInt( "ab_group" );
        int nameIndex = ab_group - 1; // We assume the first group is '1'.

        Dictionary<string, object> userData = new Dictionary<string, object>( );
        // Example: ab_group 2 gives index 1, so abNames[1] is used. Group 0, a number past the
        // list, or a null list all log "control".
        if( nameIndex > -1
            && this.abNames != null
            && nameIndex < this.abNames.Count )
        {
            userData[ "test_group" ] = this.abNames[nameIndex];
        }
        else
        {
            userData[ "test_group" ] = "control";
            gtLogger.LogError( "analytics", "You have an unsupported AB group number! Assigning group name to control." );
        }
        userData[ "test_name" ] = "ab_test";

        this.LogEvent( "AB_TEST", "APP", "AB_TEST", null, player.Data.CurrentLevel, ab_group, userData );
    }

    public void LogIAPEvent(IAPProduct relatedProduct)
    {
        Dictionary<string, object> userData = new Dictionary<string, object>( );
        // The cost is rounded to whole cents, so 4.99 becomes 499.
        int cents = Mathf.RoundToInt( (float)relatedProduct.Cost * 100f );
        int hc = player.Data.GetValue( "gems" );
        int sc = player.Data.GetValue( "cash" );

        userData[ "v" ] = cents;
        this.AddPlayerData( userData );
        this.AddIAPData( userData, relatedProduct );

        // Passes the cost as decimal; the two transaction fields are empty strings and the receipt
        // argument is null.
        this.LogInAppPurchaseInUsd( (decimal) relatedProduct.Cost, relatedProduct.ProductId, string.Empty, string.Empty, null, hc, sc, GameManager.Instance.GetSessionTime(), userData );
    }

    public void LogGiftboxPurchaseEvent(string giftboxId, int cost)
    {
        Dictionary<string, object> userData = null;
        // userData stays null when there is no progress entry, and LogCurrencySink then starts
        // from an empty dictionary.
        GachaManager.GiftboxProgress progress = GameManager.Instance.GetGtComponent<GachaManager>().CurrentGiftboxProgress[ giftboxId ];
        if( progress != null )
        {
            userData = new Dictionary<string, object>( );
            userData[ "gboxprog" ] = progress.Progress;
        }
        this.LogCurrencySink( cost, "hc", giftboxId, "Giftbox", userData );
    }

    /// <summary>
    /// Writes the shared player snapshot into userData and overwrites any keys it already has. It
    /// also has a side effect: it saves the chosen project and quest ids into the variable table
    /// for later calls.
    /// </summary>
    public void AddPlayerData(Dictionary<string, object> userData)
    {
        PlayerData data = this.player.Data;

        userData[ "ab_group" ] = PlayerPrefs.GetInt( "ab_group" );
        userData[ "act_grp_proj" ] = this.varTable.GetValue( "num_collabs" );
        // Counts active projects as dates plus professional jobs plus salon shifts; collaborations
        // are reported separately.
        userData[ "act_proj" ] = this.varTable.GetValue( "num_dates" ) + this.varTable.GetValue( "num_professional" ) + this.varTable.GetValue( "num_salonshifts" );
        userData[ "datgen" ] = player.GetDatingPreference( );

        PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>( );
        Promo promo = promoMan.GetActiveEventPromo( );

        if( promo != null )
        {
            if( promo.PromoEventType == PromoEventTypes.TierSpender )
            {
                // The TS event id is today's date formatted as yyyy-MM-dd, then an underscore,
                // then the promo id.
                userData[ "ts_event" ] = gtTime.UnixTimeStampToDateTime( gtTime.SecondsSince1970( ) ).ToString( "yyyy-MM-dd" ) + "_" + promo.PromoID;
                userData[ "ts_spent" ] = promo.CurrentEventProgress;
            }
            else
            {
                // Any other active event promo is reported through the e_ keys instead of the ts_
                // keys.
                userData[ "e_active" ] = "TRUE";
                userData[ "e_cur" ] = promo.CurrentEventProgress;
                userData[ "e_id" ] = promo.PromoID;
            }
        }

        userData[ "hc" ] = data.GetValue( "gems" );
        userData[ "sc" ] = data.GetValue( "cash" );
        userData[ "energy" ] = data.Energy;
        userData[ "xp" ] = data.GetValue( "xp" );
        userData[ "lvl" ] = data.CurrentLevel;
        userData[ "num_frnd" ] = GameManager.Instance.GetGtComponent<SocialManager>().Friends.Count;
        // Fame is sent as text with up to two decimals, so 12.5 gives "12.5" and 3 gives "3".
        userData[ "fame" ] = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame.ToString( "0.##" );
        userData[ "gbox" ] = GameManager.Instance.GetGtComponent<GachaManager>( ).PendingGiftboxes.Count;
        // Any sex value other than Male is reported as "f".
        userData[ "gender" ] = ((int)this.player.Sex == (int)Player.PlayerSex.Male ? "m" : "f");
        userData[ "home" ] = GameManager.Instance.GetGtComponent<HomeManager>( ).GetNumOwnedHomes( );
        userData[ "tis" ] = GameManager.Instance.GetSessionTime( );
        userData[ "tig" ] = GameManager.Instance.GetTotalTimeInGame( );

        gtProjectManager.ProjectInstance earliestPj = null;
        // Starts above any end time expected in practice, so the first project with a smaller end
        // time replaces it.
        uint earliestEndTime = uint.MaxValue - 5;

        ProjectManager projMan = GameManager.Instance.GetGtComponent<ProjectManager>( );
        // Finds the project that ends soonest. Example: two projects ending at 500 and 300 select
        // the one ending at 300; on a tie the first one is kept because the test is strict.
        for( int i = 0; i < projMan.ProjectInstances.Count; i++ )
        {
            gtProjectManager.ProjectInstance proj = projMan.ProjectInstances[ i ];
            uint endTime = 0;
            if( proj.IsDate )
            {
                // A date ends after its duration and any other project after its role's time, both
                // measured from StartTime.
                endTime = proj.StartTime + (uint)proj.DateData.Duration;
            }
            else
            {
                endTime = proj.StartTime + (uint)proj.ProjectRole.TimeSeconds;
            }

            if( earliestEndTime > endTime )
            {
                earliestPj = proj;
                earliestEndTime = endTime;
            }
        }

        // With no running project, the last remembered ids are reported, or "None" if they were
        // never stored.
        if( earliestPj != null )
        {
            userData[ "mid" ] = earliestPj.ProjectDefinition.ProjectId;
            userData[ "tier" ] = earliestPj.ProjectDefinition.QuestLineId;

            this.varTable.SetString( "last_proj_id", earliestPj.ProjectDefinition.ProjectId );
            this.varTable.SetString( "last_quest_id", earliestPj.ProjectDefinition.QuestLineId );
        }
        else
        {
            string mid = this.varTable.GetString( "last_proj_id" );
            userData[ "mid" ] = string.IsNullOrEmpty( mid ) ? "None" : mid;

            string tier = this.varTable.GetString( "last_quest_id" );
            userData[ "tier" ] = string.IsNullOrEmpty( tier ) ? "None" : tier;
        }

        userData[ "mt" ] = "Project";
        // Boolean flags are sent as 1 or 0.
        userData[ "jail" ] = Integrity.IsJailbroken() ? 1 : 0;
        userData[ "is_cheater" ] = (this.player.IsCheater ? 1 : 0);
        userData[ "is_cheater_kgems" ] = (this.player.IsCheaterKGems ? 1 : 0);
        userData[ "install_version" ] = this.varTable.GetString( "install_version" );

        //GROUPS PROTOTYPE
        if (this.groupMan.JoinedGroup != null )
        {
            userData["grpid"] = this.groupMan.JoinedGroup.Id;
            SocialGroupMember self = groupMan.GetSelfMember();
            if (self != null)
            {
                // The group level is derived from this member's group XP.
                gtGroupManager.GroupLevel level = this.groupMan.GetGroupLevel(self.groupXp);
                userData["grp_lvl"] = level.LevelIndex;
            }
            else
            {
                gtLogger.LogError("analytics", "AnalyticsManager.AddPlayerData - self was null");
            }

            userData["grpxpsent"] = this.varTable.GetValue( "total_kred_sent" );
            // A group with a null member list counts as size 0.
            userData["grp_size"] = this.groupMan.JoinedGroup.Members == null ? 0 : this.groupMan.JoinedGroup.Members.Count;
        }
        else
        {
            userData["grpid"] = 0;
            userData["grp_lvl"] = 0;
            userData["grpxpsent"] = 0;
            userData["grp_size"] = 0;
        }
        userData["grp_gb_received"] = this.varTable.GetValue( "num_received_group_gb" );
    }

    /// <summary>
    /// Adds the completion, type and target of one project, and overwrites the mid, tier and mt
    /// keys that AddPlayerData set for the soonest-ending project.
    /// </summary>
    public void AddProjectData(Dictionary<string, object> userData, gtProjectManager.ProjectInstance project )
    {
        float perfPerc;
        if( project.IsDate )
        {
            perfPerc = (float)project.Progress / (float)project.DateData.TargetPerformance;
            userData[ "req_e" ] = project.DateData.TargetPerformance;
        }
        else
        {
            perfPerc = (float)project.Progress / (float)project.ProjectRole.TargetPerformance;
            userData[ "req_e" ] = project.ProjectRole.TargetPerformance;
        }

        // Example: progress 3 of a target of 4 gives 0.75, sent as "0.75".
        userData[ "comp" ] = perfPerc.ToString( "0.##" );

        // Checks in priority order: a date, then the salon type, then a party, otherwise
        // Professional.
        string projType = "Professional";
        if( project.IsDate )
        {
            projType = "Date";
        }
        else if( project.ProjectDefinition.Type == "salon" )
        {
            projType = "Shift";
        }
        else if( project.ProjectDefinition.IsParty )
        {
            projType = "Party";
        }
        userData[ "prj_typ" ] = projType;
        userData[ "stars" ] = project.Progress;

        userData[ "mid" ] = project.ProjectDefinition.ProjectId;
        userData[ "tier" ] = project.ProjectDefinition.QuestLineId;
        userData[ "mt" ] = "Project";
    }

    /// <summary>
    /// Builds an outfit string of key-value pairs separated by semicolons, such as
    /// "hair-h1;top-t2;red-c3;". Equipped customizations come first, then colours, and slots with
    /// empty values are skipped.
    /// </summary>
    public void AddClothingData(Dictionary<string, object> userData)
    {
        Dictionary<string, string> CustomizationDict = this.player.CustomizationHandler.EquippedCustomizations;
        Dictionary<string, string> ColourDict = this.player.CustomizationHandler.EquippedColours;

        string outfit = string.Empty;

        foreach( KeyValuePair<string, string> pair in CustomizationDict )
        {
            if( !string.IsNullOrEmpty( pair.Value ) )
            {
                outfit += pair.Key + "-" + pair.Value + ";";
            }
        }

        foreach( KeyValuePair<string, string> pair in ColourDict )
        {
            if( !string.IsNullOrEmpty( pair.Value ) )
            {
                outfit += pair.Key + "-" + pair.Value + ";";
            }
        }

        userData[ "outfit" ] = outfit;
    }

    public void AddIAPData(Dictionary<string, object> userData, IAPProduct product)
    {
        userData[ "iap_type" ] = product.Product.ToString( );
        // Keeps the text after the last dot of the product id, so "a.b.pack_small" gives
        // "pack_small". An id with no dot gives LastIndexOf -1 plus one, which keeps the whole id.
        userData[ "iap_pack" ] = product.ProductId.Substring( product.ProductId.LastIndexOf( "." ) + 1 );
    }

    /// <summary>
    /// Adds the purchase cost, converted to cents by truncation, to the running "moneyspent" total;
    /// a cost of 1.5 adds 150.
    /// </summary>
    public void UpdateMoneySpent(IAPProduct relatedProduct)
    {
        int cents = (int)( relatedProduct.Cost * 100 );
        int total = this.varTable.GetValue( "moneyspent" ) + cents;
        this.varTable.SetValue( "moneyspent", total );
    }

    /// <summary>
    /// CIDS (Central Identity Syst) Sending Dictionaries and other JSON formatted calls.
    /// </summary>
    public void RegisterCIDSIdentity()
    {
        // The identity call is skipped entirely when its kill switch is active, and also when the
        // variable table or player is not found.
        if(!KillSwitchManager.IsKilled("cids_kill") )
        {
            SocialManager socMan = GameManager.Instance.GetGtComponent<SocialManager>();
            VariableTable varT = GameManager.Instance.GetGtComponent<VariableTable>();
            Player player = GameManager.Instance.GetGtComponent<Player>();

            if (varT == null)
            {
                return;
            }

            if (player == null)
            {
                return;
            }

            string zenmetorId = varT.GetString ("zenmetorId");
            string gameId = "com.example.app";
            string playerId = player.PlayerId;
            string facebookId = string.Empty;
            string deviceId = gtDevice.DeviceGUID;

            gtLogger.Log("SEM", "Zenmetor ID is " + zenmetorId);

            if (socMan != null)
            {
                if( !string.IsNullOrEmpty( socMan.LocalFacebookId ) )
                {
                    facebookId = socMan.LocalFacebookId;
                }
            }

            // This kill switch removes the Facebook id from both the send decision and the request
            // body.
            if( KillSwitchManager.IsKilled( "cids_facebook" ) )
            {
                facebookId = string.Empty;
            }

            // Check if Fb logged in did not work right away. In case that happens we need to attach their facebook later on.
            gtLogger.Log("SEMCIDS", "Zenmetor ID is " + zenmetorId + " is fb logged in? " + ASocial_Wrapper.Instance.IsFacebookLoggedIn() + "vartable= " + this.varTable.GetValue("sendCIDSRequest"));
            // Sends only when no id is stored yet or a Facebook id is available, and only while
            // the sendCIDSRequest flag is still 0; HandleCIDSAttach sets that flag after a
            // successful attach with a Facebook id.
            if ( string.IsNullOrEmpty(zenmetorId) || !string.IsNullOrEmpty(facebookId))
            {
                if ( this.varTable.GetValue("sendCIDSRequest") == 0 )
                {
                    this.CDISAttachIdentity(gameId, deviceId, playerId, facebookId);
                }
            }
        }
    }

    // Override
    protected override bool IsPlayerCheater()
    {
        // Fetches the player on demand, so this override works even before OnPostLoadInit assigns
        // the field.
        if( this.player == null )
        {
            this.player = GameManager.Instance.GetGtComponent<Player>();
        }

        if( this.player != null )
        {
            return this.player.IsCheater || this.player.IsCheaterKGems;
        }
        
        return false;
    }

    /// <summary>
    /// Listen to facebook callback to log that the user logged in.
    /// </summary>
    private void OnFacebookLoggedIn()
    {
        // The variable-table flag limits LOGIN_FB to the first login per saved game, while the
        // breadcrumb below is left on every login.
        if( this.player != null &&
            this.varTable != null &&
            this.varTable.GetValue( "logged_facebook_signin" ) == 0 ) // first time only
        {
            Dictionary<string, object> userData = new Dictionary<string, object>();
            this.AddPlayerData( userData );
            this.LogEvent( "LOGIN_FB", "SOCIAL", "LOGIN_FB", null, this.player.Data.CurrentLevel, 0, userData );

            this.varTable.SetValue( "logged_facebook_signin", 1 );
        }
        
        // User logged in.
        gtCrittercism.LeaveBreadcrumb( "SocialLogin Facebook" );
    }

    private void OnGameCenterLoggedIn()
    {
        // Same first-time-only pattern as the Facebook handler, using its own flag and event.
        if( this.player != null &&
            this.varTable != null &&
            this.varTable.GetValue( "logged_gamecenter_signin" ) == 0 ) // first time only
        {
            Dictionary<string, object> userData = new Dictionary<string, object>();
            this.AddPlayerData( userData );
            this.LogEvent( "LOGIN_GC", "SOCIAL", "LOGIN_GC", null, this.player.Data.CurrentLevel, 0, userData );
            
            this.varTable.SetValue( "logged_gamecenter_signin", 1 );
        }
        
        // Gamecenter logged in.
        gtCrittercism.LeaveBreadcrumb( "SocialLogin Gamecenter" );
    }

    /// <summary>
    /// Fills abNames from column 1 of every row after the header. Rows with an empty name are
    /// logged and skipped with no placeholder, so every later name moves down one index.
    /// </summary>
    private void InitABData(TextAsset abcsv)
    {
        if (abcsv == null)
        {
            gtLogger.LogError("analytics", "The ab_groups csv is null. Please attach it in the inspector.");
            return;
        }

        this.abNames = new List<string>();

        List<List<string>> csv_info = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(abcsv);

        // Don't parse header.
        for (int i = 1; i < csv_info.Count; ++i)
        {
            string groupName = GetCsvCell(csv_info[i], 1);
            if (!string.IsNullOrEmpty(groupName))
            {
                this.abNames.Add(groupName);
            }
            else
            {
                gtLogger.LogError("analytics", "The group name for row {0} of the ab_groups csv is empty.", i + 1);
            }
        }
    }

    /// <summary>
    /// Returns an empty string for a null row or a missing column, so short rows count as empty
    /// names.
    /// </summary>
    private string GetCsvCell(List<string> csvLine, int index)
    {
        if (csvLine != null && index < csvLine.Count)
        {
            return csvLine[index];
        }
        return string.Empty;
    }

    /// <summary>
    /// Posts the identity JSON as one request. The host changes with the distribution build flag,
    /// and the response is passed to HandleCIDSAttach.
    /// </summary>
    private void CDISAttachIdentity(string gameid, string deviceId, string playerid, string facebookid) {

        // Prepare Request
        pellaNo.Web.gtRequest httpPost = pellaNo.Web.gtRequest.GetRequestGameObject ("cids_send");
        httpPost.Init (-1, true);
        httpPost.Method = pellaNo.Web.gtRequest.RequestMethod.Post;
        httpPost.AddHeader ("Content-Type", "application/json");

        gtLogger.Log (string.Format ("CDIP Attaching. PlayerId: {0} May also attach facebook", playerid));
        string endpoint = "/v1/identity";
        if( gtApplication.IsDistributionBuild( ) )
        {
            httpPost.SetUrl( "https://prd1.identity-service.example" + endpoint, false);
        }
        else
        {
            httpPost.SetUrl( "https://sbox.identity-service.example" + endpoint, false );
        }

        httpPost.CallOnComplete += (pellaNo.Web.gtResponse response) => {
            this.HandleCIDSAttach(response);
        };

        // The body is built when Send is called, so the device and credential ids are read at that
        // moment.
        httpPost.BodyData = MiniJSON.Json.Serialize(CIDSBodyDataJSON(gameid,deviceId,playerid,facebookid),false);
        httpPost.Send();

        gtCrittercism.LeaveBreadcrumb (string.Format ("CDIP Attaching. PlayerId: {0} FacebookId: {1}", playerid, facebookid));
    }
    /// <summary>
    /// Handle CIDS attach. On success, marks the request as sent when a facebook id is known, and stores the identity returned by CIDS.
    /// </summary>
    /// <param name="response">Response from CIDS attach.</param>
    private void HandleCIDSAttach(pellaNo.Web.gtResponse response) 
    {    
        // The checks run in order: a null response, an unfinished download, an empty body, then
        // the status code. Each failure stops before the flag or id is stored.
        gtLogger.Log("SEMCIDS", "HandleCIDSAttach Response" );

        if (response == null) 
        {   
            string errorText = "GVSHandleVerificationComplete - response was null";
            gtLogger.LogError ("iap", errorText);
            gtCrittercism.LogHandledException (errorText);
            return;
        }

        string text = "CIDS WWW failed to download!";
        if (response.WWWRequest.isDone) 
        {
            text = "CIDS is done downloading";
            gtLogger.Log (text);
            gtCrittercism.LeaveBreadcrumb (text);
        } 
        else 
        {
            gtLogger.LogError (text);
            gtCrittercism.LogHandledException (text);
            return;
        }

        // Check if text is empty
        if (string.IsNullOrEmpty (response.WWWRequest.text)) 
        { 
            text = "CIDS WWW text is empty!";
            gtLogger.LogError (text);
            gtCrittercism.LogHandledException (text);
            return;
        }
        // Check if we got an error from CIDS. If we did get an error, we will need to retry, so it is important that error data was not kept.
        if (response.StatusCode != 200) {
            gtLogger.LogError ("CIDS", "Failed to Attach Idenity! StatusCode: {0} Message: {1}", response.StatusCode, response.ResponseString);
            if (!string.IsNullOrEmpty (response.WWWRequest.text)) {
                gtLogger.LogError (string.Format ("Response Body: {0}", response.WWWRequest.text));
            }
            // Status 0 means no HTTP status was received, and it is reported as a timeout.
            if (response.StatusCode == 0)
            {
                    gtCrittercism.LogHandledException (string.Format ("CIDS Attach Idenity Timed out!"));
            }
        } else {
            text = "CIDS Attach Identiy Successful!";
            // Marked sent only on success with a Facebook id known, so a failed attach is retried
            // by the sendCIDSRequest check.
            if (!string.IsNullOrEmpty(GameManager.Instance.GetGtComponent<SocialManager>().LocalFacebookId))
            {
                this.varTable.SetValue("sendCIDSRequest", 1);
            }
            //Hold onto the variable that was sent back, and save this.
            gtLogger.LogSuccess (text);
            // The body is expected to be a JSON object whose data object holds zenmetorId.
            Dictionary<string, object> dataJson = MiniJSON.Json.Deserialize (response.WWWRequest.text) as Dictionary<string, object>;
            // Only a non-empty zenmetorId under data is stored; any other success body leaves the
            // stored id unchanged.
            if ( (dataJson != null) && ( dataJson.ContainsKey ("data") ) )
            {
                Dictionary<string, object>  dataResponse = dataJson ["data"] as Dictionary<string, object>;
                if ( (dataResponse != null) && dataResponse.ContainsKey ("zenmetorId") )
                {
                    string zenmetorId = Convert.ToString (dataResponse ["zenmetorId"]);
                    if (!string.IsNullOrEmpty (zenmetorId))  
                    { 
                        gtLogger.LogSuccess("CIDS", "ZenmetorId is {0}", zenmetorId );
                        GameManager.Instance.GetGtComponent<VariableTable>().SetString("zenmetorId",zenmetorId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The body has the shape {gameId, playerId, devices: [...], credentials: [...]}, and each list
    /// entry is an {identifier, idType} pair.
    /// </summary>
    private Dictionary<string,System.Object> CIDSBodyDataJSON(string gameId, string deviceId, string playerId, string facebookId)
    {
        Dictionary<string, System.Object> identityData = new Dictionary<string, System.Object>();

        identityData.Add ("gameId", gameId);
        identityData.Add ("playerId", playerId);
        identityData.Add ("devices", CIDSBodyDataJSONDevices(deviceId));
        identityData.Add ("credentials", CIDSBodyDataJSONCredentials( facebookId));

        return identityData;
    }

    /// <summary>
    /// The list can be empty when there is neither a Facebook id nor a Google Play Games sign-in.
    /// </summary>
    private List<System.Collections.Generic.Dictionary<string , System.Object> > CIDSBodyDataJSONCredentials( string facebookId)
    {
        List<Dictionary<string , System.Object> > credentials = new List<Dictionary<string, System.Object>> (3);
        if (!string.IsNullOrEmpty (facebookId) ) 
        {
            credentials.Add (createPairDictionary (facebookId, "FACEBOOK"));
        }
        if (ASocial_Wrapper.Instance.IsSignedIn () && ASocial_Wrapper.Instance.GetUserIdentifier() != null) 
        {
            credentials.Add (createPairDictionary ( ASocial_Wrapper.Instance.GetUserIdentifier (), "GOOGLE_PLAY_GAME"));
        }
        
        return credentials;
    }

    /// <summary>
    /// The studio device id is always first; the Android, advertising and analytics ids follow only
    /// when they are not null.
    /// </summary>
    private List<System.Collections.Generic.Dictionary<string , System.Object> > CIDSBodyDataJSONDevices(string deviceId)
    {
        List<Dictionary< string, System.Object > > deviceIds = new List<Dictionary< string, System.Object > > (3);
        deviceIds.Add (createPairDictionary (deviceId, "DEVICE_STUDIO_ID"));
        if( AJavaTools.DeviceInfo.GetAndroidID( ) != null )
        {
            deviceIds.Add (createPairDictionary (AJavaTools.DeviceInfo.GetAndroidID( ), "DEVICE_ANDROID_ID"));
        }
        if (AJavaTools.DeviceInfo.GetAdvertisingId () != null) 
        {
            deviceIds.Add (createPairDictionary (AJavaTools.DeviceInfo.GetAdvertisingId (), "DEVICE_GAID"));
        }
        if (AStats_Wrapper.Instance.GetDeviceId() != null) 
        {
            deviceIds.Add (createPairDictionary (AStats_Wrapper.Instance.GetDeviceId (), "DEVICE_ANALYTICS"));
        }
        return deviceIds;
    }

    /// <summary>
    /// Builds one {identifier, idType} entry, used for both the device list and the credential
    /// list.
    /// </summary>
    private Dictionary <string , System.Object> createPairDictionary(string id, string identifer)
    {
        Dictionary < string , System.Object > credentialPair = new Dictionary<string, System.Object> ();
        credentialPair.Add ("identifier", id);
        credentialPair.Add ("idType", identifer);
        return credentialPair;
    }
}
