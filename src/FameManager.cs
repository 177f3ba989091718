/*
 * Tracks the player's fame and turns it into followers, likes and club ranks, using CSV tables
 * loaded into a FameDataSource on awake. Each social post carries a PostFameInfo whose fame is
 * split across time periods and paid in random steps, or in full when a period ends, plus
 * scheduled NPC likes. UpdatePosts drives this and raises notifications. All fame changes pass
 * through IncrementFame, which clamps to zero and the fame cap and updates quests, variables,
 * rival NPC fame and the leaderboard. State is restored in OnPostLoadInit and written back on the
 * save manager's save event, and time away is charged on load and on regaining focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using pellaNo;
using pellaNo.Utilities;
using pellaNo.Manager;
using pellaNo.Objects;

/// <summary>
/// OnPostLoadInit must run before OnUpdate does any work: the update returns until postLoadInitDone
/// is set, and it relies on npcFameManager and fameLeaderboard, which are created during that init.
/// </summary>
public class FameManager : gtStaticComponent<FameManager>
{
    #region Public Variables

    /// <summary>
    /// Inspector CSV files; OnAwake swaps each one for an asset bundle file of the same name when
    /// one is found, so the names must match the bundled assets.
    /// </summary>
    public TextAsset FameThresholdsFile;
    public TextAsset FriendBonusesFile;
    public TextAsset TimePeriodsFile;
    public TextAsset FamePercentagesFile;
    public TextAsset NPCLikesFile;
    /// <summary>
    /// Passed straight to NPCFameManager in OnPostLoadInit rather than to FameDataSource.
    /// </summary>
    public TextAsset NPCFameFile;
    public TextAsset RankThresholdsFile;
    public TextAsset PostLikesThresholdsFile;

    /// <summary>
    /// Row 1 holds a label cell followed by one value per InactivePeriods entry; it is read in
    /// OnAwake.
    /// </summary>
    public TextAsset InactiveFameFile;    
    /// <summary>
    /// Follower badges scanned by GetContactClubSprite; their order does not matter because the
    /// highest requirement that is met wins.
    /// </summary>
    public List<ContactFameBadgeData> badgeData;

    #endregion

    #region Nested Classes

    /// <summary>
    /// Per-post fame state kept on each LocalPostData and round-tripped through Serialize and
    /// Deserialize.
    /// </summary>
    public class PostFameInfo
    {
        #region Public Variables

        public string postId = string.Empty;

        public string npcAuthorId;

        /// <summary>
        /// Total fame the post will pay; friend and NPC likes add to it as they are credited.
        /// </summary>
        public double totalFame;

        /// <summary>
        /// Fame actually applied to the player after IncrementFame's clamping, so it can fall short
        /// of totalFame.
        /// </summary>
        public double fameAwarded;

        public double followersAwarded;

        public double likesAwarded;

        /// <summary>
        /// Counts qualifying friend likes; FriendLikedPost divides each bonus by the cube of this
        /// count.
        /// </summary>
        public int numFriendsLiked;

        /// <summary>
        /// Seconds since 1970, as returned by gtTime.SecondsSince1970.
        /// </summary>
        public uint lifespanStart;

        public uint lifespanEnd;

        /// <summary>
        /// Ordered list consumed from the front by UpdatePost; it is null when the post was created
        /// with zero fame.
        /// </summary>
        public List<PostTimePeriod> postTimePeriods;

        /// <summary>
        /// NPC ids keyed by the index of a 300-second bucket counted from lifespanStart; a bucket
        /// is removed once its likes are paid.
        /// </summary>
        public Dictionary<uint, List<string>> npcLikes;

        /// <summary>
        /// Index of the next of the eight notification check windows; player posts start at 1.
        /// </summary>
        public uint nextCheckInterval;

        /// <summary>
        /// Likes count at the last notification, used as the starting count of the next one.
        /// </summary>
        public double lastNotifLikeCount;

        public string projectId;

        /// <summary>
        /// Set by PerformNPCLikes, then shown and cleared by UpdatePosts; Serialize writes no entry
        /// for it.
        /// </summary>
        public NotificationData pendingNotification;
        #endregion

        #region Accessors and Mutators

        public uint Lifespan
        {
            // Unsigned subtraction, so lifespanEnd must not be earlier than lifespanStart.
            get { return lifespanEnd - lifespanStart; }
        }

        #endregion

        #region Public Methods

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serializedData = new Dictionary<string, object>();

            serializedData["post_id"] = postId;
            serializedData["npc_author_id"] = npcAuthorId;
            serializedData["total_fame"] = totalFame;
            serializedData["fame_awarded"] = fameAwarded;
            serializedData["followers_awarded"] = followersAwarded;
            serializedData["likes_awarded"] = likesAwarded;
            serializedData["num_friends_liked"] = numFriendsLiked;
            serializedData["lifespan_start"] = lifespanStart;
            serializedData["lifespan_end"] = lifespanEnd;
            serializedData["next_check_interval"] = nextCheckInterval;
            serializedData["last_notif_likes"] = lastNotifLikeCount;
            serializedData["project_id"] = projectId;

            // Time periods are written only when present, matching the null list used for
            // zero-fame posts.
            if (postTimePeriods != null)
            {
                int periodCount = postTimePeriods.Count;
                List<object> timePeriods = new List<object>(periodCount);

                for (int i = 0; i < periodCount; ++i)
                {
                    timePeriods.Add(postTimePeriods[i].Serialize());
                }

                serializedData["post_time_periods"] = timePeriods;
            }

            // Stored with uint keys; Deserialize reads each key back through Convert.ToUInt32, so
            // string keys such as "3" are accepted.
            serializedData["npc_likes"] = npcLikes;

            return serializedData;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object outData = null;

            // Each key is optional; a missing key leaves that field's current value in place.
            if (data.TryGetValue("post_id", out outData))
            {
                postId = outData as string;
            }

            if (data.TryGetValue("npc_author_id", out outData))
            {
                npcAuthorId = outData as string;
            }

            if (data.TryGetValue("total_fame", out outData))
            {
                totalFame = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("fame_awarded", out outData))
            {
                fameAwarded = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("followers_awarded", out outData))
            {
                followersAwarded = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("likes_awarded", out outData))
            {
                likesAwarded = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("num_friends_liked", out outData))
            {
                numFriendsLiked = Convert.ToInt32(outData);
            }

            if (data.TryGetValue("lifespan_start", out outData))
            {
                lifespanStart = Convert.ToUInt32(outData);
            }

            if (data.TryGetValue("lifespan_end", out outData))
            {
                lifespanEnd = Convert.ToUInt32(outData);
            }

            if (data.TryGetValue("next_check_interval", out outData))
            {
                nextCheckInterval = Convert.ToUInt32(outData);
            }

            if (data.TryGetValue("last_notif_likes", out outData))
            {
                lastNotifLikeCount = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("project_id", out outData))
            {
                projectId = outData as string;
            }

            if (data.TryGetValue("post_time_periods", out outData))
            {
                // Each period entry must be a string-keyed dictionary; entries that are not are
                // logged and skipped, so the restored list can be shorter than the saved one.
                List<object> serializedPeriods = outData as List<object>;

                int periodCount = serializedPeriods.Count;
                postTimePeriods = new List<PostTimePeriod>(periodCount);

                for (int i = 0; i < periodCount; ++i)
                {
                    Dictionary<string, object> timePeriodData = serializedPeriods[i] as Dictionary<string, object>;
                    if (timePeriodData == null)
                    {
                        gtLogger.LogError("FameManager", "Serialized time periods {0} is not formatted correctly!", i);
                        continue;
                    }

                    PostTimePeriod timePeriod = new PostTimePeriod();
                    timePeriod.Deserialize(timePeriodData);

                    postTimePeriods.Add(timePeriod);
                }
            }

            if (data.TryGetValue("npc_likes", out outData))
            {
                Dictionary<string, object> serializedLikes = outData as Dictionary<string, object>;
                if (serializedLikes != null)
                {
                    // Replaces the whole like map; an entry whose value is not a list is logged
                    // and dropped along with its NPC ids.
                    npcLikes = new Dictionary<uint, List<string>>(serializedLikes.Count);

                    foreach (KeyValuePair<string, object> pair in serializedLikes)
                    {
                        List<string> npcIds;

                        List<object> serializedLikeIds = pair.Value as List<object>;
                        if (serializedLikeIds == null)
                        {
                            gtLogger.LogError("FameManager", "Serialized npc likes list not formatted correctly!");
                            continue;
                        }
                        else
                        {
                            npcIds = new List<string>(serializedLikeIds.Count);
                            // Values that are not strings become null ids here.
                            serializedLikeIds.ForEach((object obj) => { npcIds.Add(obj as string); });
                        }

                        npcLikes[Convert.ToUInt32(pair.Key)] = npcIds;
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One slice of a post's fame: totalFame for the slice, fameLeft still unpaid, and its start
    /// and end in seconds.
    /// </summary>
    public class PostTimePeriod
    {
        #region Public Variables

        public double totalFame;
        /// <summary>
        /// Lowered by each random payment in UpdatePost; whatever remains is paid in one step when
        /// the period ends.
        /// </summary>
        public double fameLeft;
        public uint start;
        public uint end;
        
        #endregion

        #region Public Methods

        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> serialized = new Dictionary<string, object>();
            serialized.Add("total_fame", totalFame);
            serialized.Add("fame_left", fameLeft);
            serialized.Add("start", start);
            serialized.Add("end", end);

            return serialized;
        }

        public void Deserialize(Dictionary<string, object> data)
        {
            object outData = null;

            if (data.TryGetValue("total_fame", out outData))
            {
                totalFame = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("fame_left", out outData))
            {
                fameLeft = Convert.ToDouble(outData);
            }

            if (data.TryGetValue("start", out outData))
            {
                start = Convert.ToUInt32(outData);
            }

            if (data.TryGetValue("end", out outData))
            {
                end = Convert.ToUInt32(outData);
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds a notification for later display; oldLikes is the likes count the notification starts
    /// from.
    /// </summary>
    public class NotificationData
    {
        #region Public Variables

        public string headshotId = string.Empty;

        public string contentText = string.Empty;

        public double oldLikes;
        #endregion
    }

    /// <summary>
    /// Serializable so the badge list can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class ContactFameBadgeData
    {
        /// <summary>
        /// Minimum follower count needed for this badge.
        /// </summary>
        public double followerRequirement;
        public Sprite sprite1x;
    }

    #endregion

    #region Constants

    /// <summary>
    /// Player notifications always show; NotifTypeOther is held back while the Feed screen is open
    /// and removed on entering it.
    /// </summary>
    public const string NotifTypePlayer = "SocialPost-Player";
    public const string NotifTypeOther = "SocialPost";
    /// <summary>
    /// Seconds of lookahead in UpdatePost: a period ending within 2 seconds of now is paid out as
    /// already ended.
    /// </summary>
    public const uint UpdateTime = 2u;

    private const uint oneDayTime = 86400u;

    /// <summary>
    /// Width in seconds of each NPC like bucket.
    /// </summary>
    public const uint NPCLikeSecondsIncrement = 300u;
    /// <summary>
    /// Filled in with a notification type, then hashed to look up a random text list in
    /// ListManager.
    /// </summary>
    private const string NotifTextListKeyFormat = "social_post_notif_texts:{0}";
    private const string NotifTypeProject = "project";
    private const string NotifTypeSelfie = "selfie";
    private const string NotifTypeThresholdHot = "threshold_hot";
    private const string NotifTypeThresholdViral = "threshold_viral";
    private const string NotifTypeThresholdTrending = "threshold_trending";

    private const string NotifTextVarProjGenre = "%project_genre%";
    private const string NotifTextVarProjName = "%project_name%";

    /// <summary>
    /// Number of notification check windows that each post's lifespan is divided into.
    /// </summary>
    private const uint NumNotifCheckIntervals = 8u;

    private const uint FortyEightHoursSeconds = 48u * 60u * 60u;
    private const uint NintySixHoursSeconds = 96u * 60u *  60u;

    /// <summary>
    /// Daily cap on friend-like bonuses for posts without a project; OnUpdate resets the count
    /// every 86400 seconds.
    /// </summary>
    private const int MaxFriendLikesPerDay = 3;

    /// <summary>
    /// Values index inactiveFameAwards; each entry adds its value once the time away reaches that
    /// entry's length.
    /// </summary>
    private enum InactivePeriods
    {
        FortyEightHours,
        NintySixHours
    }

    private const int currentSaveVersion = 1;

    private readonly string fileName = "FameManager";

    /// <summary>
    /// The index is the liked count minus one, capped at the last entry, which covers four or more
    /// likes.
    /// </summary>
    private readonly string[] NPCLikesNotifFormats = new string[] { "{0} has liked your post!",
                                                                    "{0} and {1} have liked your post!",
                                                                    "{0}, {1}, and {2} have liked your post!",
                                                                    "{0}, {1}, {2} and more have liked your post!" };

    #endregion

    #region Private Variables

    /// <summary>
    /// Time of the last daily reset, saved as a string.
    /// </summary>
    private uint lastTwentyFourHourUpdate = 0;

    private int friendLikedSelfiePosts = 0;

    private double playerFame = 0d;

    private SaveGameManager saveGameManager;
    private SaveFile saveData;

    private FameLeaderboard fameLeaderboard;

    private NPCFameManager npcFameManager;

    private FameDataSource dataSource;


    private Player player;

    // Cached lookups of other components.
    private Player PlayerGet
    {
        get
        {
            if (player == null)
            {
                // Looked up on first use and then kept; while the lookup returns null it is
                // retried on each access.
                player = GameManager.Instance.GetGtComponent<Player>();
            }
            return player;
        }
    }
    
    private ProjectManager projMan;
    private ProjectManager ProjectManagerGet
    {
        get
        {
            if (projMan == null)
            {
                projMan = GameManager.Instance.GetGtComponent<ProjectManager>();
            }
            return projMan;
        }
    }

    private VariableTable varTable;
    private VariableTable VariableTableGet
    {
        get
        {
            if (varTable == null)
            {
                varTable = GameManager.Instance.GetGtComponent<VariableTable>();
            }
            return varTable;
        }
    }

    private MasteryManager mastery;
    private MasteryManager MasteryManagerGet
    {
        get
        {
            if(mastery == null)
            {
                mastery = GameManager.Instance.GetGtComponent<MasteryManager>();
            }
            return mastery;
        }
    }

    private CustIconCache iconCache;

    /// <summary>
    /// Set when focus returns during a server time sync, so the check runs on the next update
    /// instead.
    /// </summary>
    private bool needsToCheckInactive = false;

    /// <summary>
    /// Collects posts that reach a check window during one UpdatePosts call; only the one with the
    /// largest like gain is shown, and the rest are discarded.
    /// </summary>
    private Dictionary<LocalPostData, NotificationData> potentialNotifPosts = new Dictionary<LocalPostData, NotificationData>();

    /// <summary>
    /// Refreshed on every update. Its starting value of uint.MaxValue makes CheckInactivity return
    /// early until a saved value is loaded, since no current time is larger.
    /// </summary>
    private uint lastActiveTime = uint.MaxValue;

    /// <summary>
    /// Sized by the number of InactivePeriods names, which gives two entries.
    /// </summary>
    private double[] inactiveFameAwards = new double[Enum.GetNames(typeof(InactivePeriods)).Length];

    #endregion

    #region Accessors and Mutators

    public double PlayerFame
    {
        get { return playerFame; }
    }
    
    /// <summary>
    /// The last club's fame, or 0 when there are no clubs; IncrementFame clamps to this.
    /// </summary>
    public double FameCap
    {
        get { return dataSource.FameCap; }
    }

    public List<Club> Clubs
    {
        get { return dataSource.Clubs; }
    }

    public List<RankThreshold> RankThresholds
    {
        get { return dataSource.RankThresholds; }
    }

    public double HotThreshold
    {
        get { return dataSource.PostLikesHotThreshold; }
    }

    public double TrendingThreshold
    {
        get { return dataSource.PostLikesTrendingThreshold; }
    }

    public double ViralThreshold
    {
        get { return dataSource.PostLikesViralThreshold; }
    }

    public FameLeaderboard FameLeaderboard
    {
        get { return fameLeaderboard; }
    }

    #endregion

    #region Unity Methods

    protected override void OnAwake()
    {
        // Bundle lookups use the inspector asset's name, so each inspector field must be set even
        // when the bundle supplies the file.
        TextAsset tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(FameThresholdsFile.name);
        if (tempAssetFile != null)
        {
            FameThresholdsFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(TimePeriodsFile.name);
        if (tempAssetFile != null)
        {
            TimePeriodsFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(FamePercentagesFile.name);
        if (tempAssetFile != null)
        {
            FamePercentagesFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(FriendBonusesFile.name);
        if (tempAssetFile != null)
        {
            FriendBonusesFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(NPCLikesFile.name);
        if (tempAssetFile != null)
        {
            NPCLikesFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(RankThresholdsFile.name);
        if (tempAssetFile != null)
        {
            RankThresholdsFile = tempAssetFile;
        }

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(PostLikesThresholdsFile.name);
        if (tempAssetFile != null)
        {
            PostLikesThresholdsFile = tempAssetFile;
        }

        // All seven tables are parsed here at once; the accessors below read dataSource directly.
        dataSource = new FameDataSource(FameThresholdsFile,
                                        FriendBonusesFile,
                                        TimePeriodsFile,
                                        FamePercentagesFile,
                                        NPCLikesFile,
                                        RankThresholdsFile,
                                        PostLikesThresholdsFile);

        tempAssetFile = gtAssetBundleManager.LoadFile<TextAsset>(InactiveFameFile.name);
        if (tempAssetFile != null)
        {
            InactiveFameFile = tempAssetFile;
        }

        // Only row 1 is used; row 0 is skipped as a header.
        var lines = gtCSV.GetCSVDataFromTextAsset(InactiveFameFile);

        if (lines.Count > 1)
        {
            var values = lines[1];

            // Expects one label column plus one value per inactive period, so two periods need
            // three cells; a mismatch logs an error and leaves all awards at 0.
            if (values.Count != (inactiveFameAwards.Length + 1))
            {
                gtLogger.LogError(fileName, "Error parsing InactiveFameFile!");
            }
            else
            {
                for (int i = 1; i < values.Count; i++)
                {                     
                    // Parsed with the invariant culture, so decimals must use a dot; a value that
                    // cannot be parsed throws.
                    inactiveFameAwards[i - 1] = double.Parse(values[i], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        if (Application.isPlaying)
        {
            uint curTime = gtTime.SecondsSince1970();

            saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

            // Fresh save data is built when none exists or when LoadSavedData rejects it; both
            // paths create fameLeaderboard, which the later steps use.
            Dictionary<string, object> saveInfo = saveGameManager.GetSaveData(fileName) as Dictionary<string, object>;
            if (saveInfo != null)
            {
                if (!LoadSavedData(saveInfo))
                {
                    SetupSaveData();
                }
            }
            else
            {
                SetupSaveData();

                gtLogger.LogWarning(fileName, "No save data for FameManager was loaded, does it exist?");
            }

            NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();

            npcFameManager = new NPCFameManager(this, npcManager, NPCFameFile);

            // Runs after save loading so that lastActiveTime holds the saved value.
            CheckInactivity(curTime);

            saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;

            // Zero here means no daily reset has been recorded yet, so the daily clock starts now.
            if (lastTwentyFourHourUpdate == 0)
            {
                lastTwentyFourHourUpdate = gtTime.SecondsSince1970();
            }

            // Subscribes on the leaderboard instance created during save loading or setup above.
            FameLeaderboard.OnPlayerPassedClub += HandleClubReached;

            // Fetched last; GetClubSprite and GetContactClubSprite need it, so they must not run
            // before this init completes.
            iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        }
    }

    protected override void OnUpdate()
    {
        //Don't do anything if we've been destroyed
        if (!postLoadInitDone)
        {
            return;
        }

        //Make sure we don't update anything too awkwardly 
        if (GameManager.Instance.SyncingTimeWithServer)
        {
            return;
        }

        if (needsToCheckInactive)
        {
            needsToCheckInactive = false;
            // Runs the check deferred by OnApplicationFocus now that the time sync is over.
            CheckInactivity(gtTime.SecondsSince1970());
        }

        uint curTime = gtTime.SecondsSince1970();

        // Updated every frame, so after a pause the gap to the next inactivity check equals the
        // time away.
        lastActiveTime = curTime;

        // Example: with lastTwentyFourHourUpdate at 100000, the reset first runs when curTime
        // reaches 186400. It clears the daily friend-like count, updates NPC fame and refreshes
        // the leaderboard.
        if (curTime - oneDayTime >= lastTwentyFourHourUpdate)
        {
            lastTwentyFourHourUpdate = curTime;

            friendLikedSelfiePosts = 0;

            npcFameManager.UpdateNPCFame();
            
            fameLeaderboard.RefreshLeaderboard();
        }
    }

    /// <summary>
    /// Unity message; losing focus does nothing, so lastActiveTime keeps the last frame's time
    /// while the app is away.
    /// </summary>
    void OnApplicationFocus(bool gainFocus)
    {
        bool lostFocus = !gainFocus;

        if (!lostFocus)
        {
            if (GameManager.Instance.SyncingTimeWithServer)
            {
                // Times may be off during a sync, so the check waits for OnUpdate.
                needsToCheckInactive = true;
            }
            else
            {
                CheckInactivity(gtTime.SecondsSince1970());
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Appends to oldPosts the posts whose fame periods have all ended, and to likeUpdatedPosts the
    /// posts whose likes changed; neither list is cleared first.
    /// </summary>
    public void UpdatePosts(List<LocalPostData> localPosts, List<LocalPostData> oldPosts, List<LocalPostData> likeUpdatedPosts, uint currentTime)
    {
        for (int i = 0; i < localPosts.Count; ++i)
        {
            //Update the post
            PostFameInfo fameInfo = localPosts[i].PostFameInfo;
            // Likes before this update, used to detect threshold crossings and any change in
            // likes.
            double oldLikes = fameInfo.likesAwarded;

            if (UpdatePost(fameInfo, currentTime))
            {
                oldPosts.Add(localPosts[i]);
            }

            // Game posts still earn fame above, but they raise no notifications and are not added
            // to likeUpdatedPosts.
            if (localPosts[i].PostType == SocialPostData.PostTypes.GamePost)
                continue;

            // Shows the NPC likes that PerformNPCLikes queued inside UpdatePost, and records the
            // like count so the window check below does not repeat them.
            if(fameInfo.pendingNotification != null)
            {
                ShowNotification(fameInfo.pendingNotification, localPosts[i]);
                fameInfo.pendingNotification = null;
                fameInfo.lastNotifLikeCount = fameInfo.likesAwarded;
            }

            // A threshold counts only when this update moves likes from below it to at or above
            // it.
            bool passedHotThresh = oldLikes < HotThreshold && fameInfo.likesAwarded >= HotThreshold;
            bool passedTrendingThresh = oldLikes < TrendingThreshold && fameInfo.likesAwarded >= TrendingThreshold;
            bool passedViralThresh = oldLikes < ViralThreshold && fameInfo.likesAwarded >= ViralThreshold;
            if (passedHotThresh || passedTrendingThresh || passedViralThresh)
            {
                string notifText = null; 
                // Only one threshold is handled per update, checked in the order hot, trending,
                // viral; if one update crosses two, only the first gets its flag and mastery.
                if (passedHotThresh)
                {
                    notifText = GetRandomNotifText(NotifTypeThresholdHot);
                    VariableTableGet.SetValue("passed_hot_threshold", 1);
					MasteryManagerGet.AwardMastery("hot", 1);
                }
                else if (passedTrendingThresh)
                {
                    notifText = GetRandomNotifText(NotifTypeThresholdTrending);
                    VariableTableGet.SetValue("passed_trending_threshold", 1);
					MasteryManagerGet.AwardMastery("trending", 1);
                }
                else
                {
                    notifText = GetRandomNotifText(NotifTypeThresholdViral);
                    VariableTableGet.SetValue("passed_viral_threshold", 1);
					MasteryManagerGet.AwardMastery("viral", 1);
                }

                ShowNotification(NotifTypePlayer, PlayerGet.PlayerId, notifText, localPosts[i].PostFameInfo.lastNotifLikeCount, localPosts[i]);
                fameInfo.lastNotifLikeCount = fameInfo.likesAwarded;
            }

            // Lifespan split into 8 check windows; a 4000 second lifespan gives an interval of
            // 500. A lifespan under 8 seconds uses an interval of one second.
            uint interval = Math.Max(1u, fameInfo.Lifespan / NumNotifCheckIntervals);
            // Example: lifespanStart 1000, interval 500 and nextCheckInterval 1 give 1500. At
            // currentTime 2700, missedIntervals is 1200 / 500 + 1 = 3, so the index moves to 4 and
            // the next check starts at 3000.
            uint nextCheckStart = fameInfo.lifespanStart + (fameInfo.nextCheckInterval * interval);
            if (currentTime >= nextCheckStart)
            {
                uint missedIntervals = ((currentTime - nextCheckStart) / interval) + 1;
                fameInfo.nextCheckInterval += missedIntervals;

                // A window notification is queued only when likes grew since the last
                // notification.
                if (fameInfo.lastNotifLikeCount < fameInfo.likesAwarded)
                {
                    NotificationData data = new NotificationData();
                    data.headshotId = PlayerGet.PlayerId;
                    data.contentText = GetRandomNotifText(fameInfo);
                    data.oldLikes = fameInfo.lastNotifLikeCount;

                    potentialNotifPosts[localPosts[i]] = data;
                    fameInfo.lastNotifLikeCount = fameInfo.likesAwarded;
                }
            }

            // The Contains check keeps a post from being added twice across calls.
            if (fameInfo.likesAwarded != oldLikes && likeUpdatedPosts.Contains(localPosts[i]) == false)
            {
                likeUpdatedPosts.Add(localPosts[i]);
            }
        }

        if (potentialNotifPosts.Count > 0)
        {
            // Picks the queued post whose likes grew most since its notification's oldLikes; on a
            // tie the first one found is kept.
            double largestDifference = double.MinValue;
            KeyValuePair<LocalPostData, NotificationData> biggestPost = new KeyValuePair<LocalPostData, NotificationData>(null, null);

            foreach (KeyValuePair<LocalPostData, NotificationData> pair in potentialNotifPosts)
            {
                double difference = pair.Key.PostFameInfo.likesAwarded - pair.Value.oldLikes;
                if (largestDifference < difference)
                {
                    biggestPost = pair;
                    largestDifference = difference;
                }
            }

            ShowNotification(biggestPost.Value, biggestPost.Key);

            potentialNotifPosts.Clear();
        }
    }

    /// <summary>
    /// Returns the change actually applied after clamping; when there is no quest data it returns 0
    /// without touching fame.
    /// </summary>
    public double IncrementFame(double incAmount)
    {
        QuestManager quests = GameManager.Instance.GetGtComponent<QuestManager>();
        if (quests == null || quests.Data == null)
        {
            return 0d;
        }

        double adjustedFame = 0d;
        double oldFame = playerFame;
        
        // Example: with fame 90 and a cap of 100, +20 applies +10 and -120 applies -90, which
        // keeps fame between 0 and the cap.
        if (playerFame + incAmount < 0)
        {
            adjustedFame = -playerFame;
        }
        else if (playerFame + incAmount > FameCap)
        {
            adjustedFame = FameCap - playerFame;
        }
        else
        {
            adjustedFame = incAmount;
        }

        playerFame += adjustedFame;

        // Only rises are checked against NPCs: every NPC whose fame lies in [old fame, new fame)
        // counts as passed.
        if (incAmount > 0)
        {
            NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
            if (npcManager != null)
            {
                Dictionary<string, NPC> NPCs = npcManager.AllNPCs;
                foreach (KeyValuePair<string, NPC> pair in NPCs)
                {
                    if (pair.Value.Fame >= oldFame && pair.Value.Fame < playerFame)
                    {
                        string npcId = pair.Value.UniqueId;

                        // All NPCs whose id starts with "rival" report under the single id
                        // "rival".
                        if (npcId.StartsWith("rival"))
                        {
                            npcId = "rival";
                        }

                        quests.Data.GoalProgressCheck(gtHelpers.Hash("pass_npc"), gtHelpers.Hash(npcId));
                    }
                }
            }
        }


        quests.Data.GoalProgressCheck(gtHelpers.Hash("get_fame"), 0, (int)playerFame);

        // Stored in the variable table truncated to an int.
        VariableTableGet.SetValue("player_fame", (int)playerFame);

        if (npcFameManager != null)
        {
            // Rival fame is adjusted by the requested amount, not the clamped one.
            npcFameManager.AdjustRivalFame(incAmount);
        }

        if (fameLeaderboard != null)
        {
            fameLeaderboard.RefreshLeaderboard();
        }

        return adjustedFame;
    }

    /// <summary>
    /// Builds the post's fame periods, then picks NPCs at random to like the post and schedules
    /// each one into a 300-second bucket of the lifespan.
    /// </summary>
    public PostFameInfo CreatePlayerPostFameInfo(double fame, uint lifespanStart, uint lifespanEnd, bool rewardFameImmediately, string projectId)
    {
        PostFameInfo postInfo = CreatePostFameInfo(fame, lifespanStart, lifespanEnd, rewardFameImmediately);
        if (postInfo != null)
        {
            postInfo.projectId = projectId;
            // nextCheckInterval starts at 1, so the first check falls one window after the post
            // starts.
            postInfo.lastNotifLikeCount = 0;
            postInfo.nextCheckInterval = 1;

            postInfo.npcLikes = new Dictionary<uint, List<string>>();

            List<NPCLikeInfo> likeInfosToAdd = new List<NPCLikeInfo>();

            Func<NPCLikeInfo, float> probGetter;

            // Project posts use each NPC's project-post chance; other posts use the normal-post
            // chance.
            if (!string.IsNullOrEmpty(projectId))
            {
                probGetter = (NPCLikeInfo arg) => { return arg.LikeProjectPostProb; };
            }
            else
            {
                probGetter = (NPCLikeInfo arg) => { return arg.LikeNormalPostProb; };
            }

            foreach (KeyValuePair<string, NPCLikeInfo> pair in dataSource.NpcLikeInfos)
            {
                NPCLikeInfo likeInfo = pair.Value;

                // An NPC with a lock variable becomes eligible only once that variable is above 0.
                if (string.IsNullOrEmpty(likeInfo.varLockName) ||
                    VariableTableGet.GetValue(likeInfo.varLockName) > 0)
                {
                    // The chance is a value from 0 to 1, compared with a fresh random roll for
                    // each NPC.
                    if (probGetter(likeInfo) > UnityEngine.Random.Range(0f, 1f))
                    {
                        likeInfosToAdd.Add(likeInfo);
                    }
                }
            }

            // The bucket count is the lifespan divided by 300, rounded up: a 1000 second lifespan
            // gives 3 with a remainder of 100, so 4 buckets with indices 0 to 3.
            uint numNPCLikesIncrements = postInfo.Lifespan / NPCLikeSecondsIncrement;

            if ((postInfo.Lifespan - numNPCLikesIncrements * NPCLikeSecondsIncrement) > 0) 
            {
                //Increment if there is any remainder
                ++numNPCLikesIncrements;
            }

            for (int i = 0; i < likeInfosToAdd.Count; ++i)
            {
                // Integer Random.Range excludes its upper bound, so the index stays below the
                // bucket count; several NPCs may share a bucket.
                uint randomIndex = Convert.ToUInt32(UnityEngine.Random.Range(0, (int)numNPCLikesIncrements));

                List<string> npcInfos = null;
                if (!postInfo.npcLikes.TryGetValue(randomIndex, out npcInfos))
                {
                    npcInfos = new List<string>();
                    postInfo.npcLikes[randomIndex] = npcInfos;
                }
                npcInfos.Add(likeInfosToAdd[i].Id);
            }
        }

        return postInfo;
    }

    /// <summary>
    /// NPC posts get no NPC likes or notification setup; the author id makes IncrementPostFame
    /// convert fame to likes using that NPC's fame.
    /// </summary>
    public PostFameInfo CreateNPCPostFameInfo(string npcId, double fame, uint lifespanStart, uint lifespanEnd, bool rewardImmediate = false)
    {
        PostFameInfo postInfo = CreatePostFameInfo(fame, lifespanStart, lifespanEnd, rewardImmediate);
        if (postInfo != null)
        {
            // Here let's set the NPC author.
            postInfo.npcAuthorId = npcId;
        }

        return postInfo;
    }

    /// <summary>
    /// Applies the first friend bonus whose inclusive fame range holds friendsFame; if no range
    /// matches, nothing changes.
    /// </summary>
    public void FriendLikedPost(LocalPostData post, double friendsFame)
    {
        for (int i = 0; i < dataSource.FriendBonuses.Count; ++i)
        {
            FriendBonus friendBonus = dataSource.FriendBonuses[i];
            if (friendsFame >= friendBonus.MinFame && friendsFame <= friendBonus.MaxFame)
            {
                PostFameInfo fameInfo = post.PostFameInfo;

                fameInfo.numFriendsLiked += 1;

                // Example: a BonusFame of 80 for the second qualifying friend gives 80 / 2^3 = 10.
                double numFriendsSquared = Math.Pow(fameInfo.numFriendsLiked, 3);

                double fameToGive = friendBonus.BonusFame / numFriendsSquared;

                // Posts without a project id get a tenth of that, for at most three likes per day;
                // after that a like is still counted but adds 0 fame.
                if (string.IsNullOrEmpty(fameInfo.projectId))
                {
                    //this is a selfie post, limit number of likes the player can receive per day
                    if (friendLikedSelfiePosts < MaxFriendLikesPerDay)
                    {
                        ++friendLikedSelfiePosts;
                        fameToGive /= 10; //small bonus for selfie posts
                    }
                    else
                    {
                        fameToGive = 0; //no bonus once the daily limit is reached
                    }
                }

                // Added to totalFame as well, so the post's total includes the extra fame.
                fameInfo.totalFame += fameToGive;

                IncrementPostFame(fameInfo, fameToGive);

                break;
            }
        }
    }

    public double GetPlayerFollowers()
    {
        return GetFollowers(playerFame);
    }

    public double GetFollowers(double characterFame)
    {
        // Interpolates followers linearly between the fame and follower values of the surrounding
        // clubs.
        return dataSource.GetFollowers(characterFame);
    }

    public Club GetPlayerClub()
    {
        return GetClub(playerFame);
    }

    /// <summary>
    /// Returns the highest club whose fame is at or below the given fame, searching all clubs but
    /// the last; below the first club's fame it returns null. Example: clubs at 0, 100 and 500 fame
    /// give the 100 club for both 300 and 600.
    /// </summary>
    public Club GetClub(double fame)
    {
        Club minClub = null;
        Club maxClub = null;

        dataSource.GetMinMaxClubs(fame, out minClub, out maxClub);
        
        return minClub;
    }

    /// <summary>
    /// Returns the club after the one GetClub would return, or null in the same cases.
    /// </summary>
    public Club GetNextClub(double fame)
    {
        Club minClub = null;
        Club maxClub = null;

        dataSource.GetMinMaxClubs(fame, out minClub, out maxClub);

        return maxClub;
    }

    public void GetMinMaxClubsByFollowers(double followers, out Club minClub, out Club maxClub)
    {
        dataSource.GetMinMaxClubsByFollowers(followers, out minClub, out maxClub);
    }

    /// <summary>
    /// A null club falls back to the first club's sprite; chat sprites use the image name prefixed
    /// with "chat_".
    /// </summary>
    public Sprite GetClubSprite(Club club, bool isChat = false)
    {
        if (club == null)
        {
            if (Clubs.Count == 0 || club == Clubs[0])
            {
                gtLogger.LogError("FameManager", "Tried to get a club sprite but there are no clubs!");
                return null;
            }
            else
            {
                return GetClubSprite(Clubs[0]);
            }
        }

        if (!isChat)
            return iconCache.GetIconFromCache(club.ImgName, true);
        else
            return iconCache.GetIconFromCache("chat_" + club.ImgName, true);
    }

    /// <summary>
    /// Chooses the badge with the highest follower requirement that the followers meet; returns
    /// null when none qualifies.
    /// </summary>
    public Sprite GetContactClubSprite(double fame)
    {
        Sprite sprite = null;
        double followers = GetFollowers(fame);
        double highestFollowerReq = -1d;

        for (int i = 0; i < badgeData.Count; ++i)
        {
            if (followers >= badgeData[i].followerRequirement &&
                badgeData[i].followerRequirement > highestFollowerReq)
            {
                highestFollowerReq = badgeData[i].followerRequirement;
                if (badgeData[i].sprite1x != null)
                {
                    if (gtScreen.Use2xAssets())
                    {
                        // On 2x screens the cache is asked for a sprite with the 1x sprite's name,
                        // falling back to the 1x sprite itself.
                        sprite = iconCache.GetIconFromCache(badgeData[i].sprite1x.name, badgeData[i].sprite1x);
                    }
                    else
                    {
                        sprite = badgeData[i].sprite1x;
                    }

                }
            }
        }
        return sprite;
    }

    /// <summary>
    /// The tray creates the notification object, which must carry a SocialPostNotification
    /// component.
    /// </summary>
    public void ShowNotification(string notifTypeString, string headshotId, string notifText, double oldLikes, LocalPostData data, bool replaceWithFollowers = false)
    {
        if (notifTypeString == NotifTypePlayer ||
            GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreenName != "Feed")
        {
            NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();

            GameObject postGameObj = tray.QueueItem(notifTypeString);

            SocialPostNotification postNotif = postGameObj.GetComponent<SocialPostNotification>();

            postNotif.Initialize(headshotId, notifText, oldLikes, data, replaceWithFollowers);
        }
    }

    public void Save()
    {
        UpdateSaveData();
    }

    public string GetNPCLikeNotifText(List<string> likedNpcIds)
    {
        // Example: five liked NPCs give index 3 and three names in the "and more" text; the list
        // must not be empty, and PerformNPCLikes only calls this with at least one id.
        int formatIdx = Mathf.Min(likedNpcIds.Count, NPCLikesNotifFormats.Length) - 1;

        int numNamesToInsert = Mathf.Min(likedNpcIds.Count, 3);
        string[] names = new string[numNamesToInsert];

        NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();

        for (int i = 0; i < numNamesToInsert; ++i)
        {
            NPC npc = npcMan.GetNPCByUniqueId(likedNpcIds[i]);
            // An NPC that cannot be found leaves its name slot null in the formatted text.
            if(npc == null)
            {
                gtLogger.LogError("fame", "Unable to find NPC with ID: "+ likedNpcIds[i]);
            }
            else
            {
                names[i] = npc.Name;
            }
        }

        return string.Format(NPCLikesNotifFormats[formatIdx], names);
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);

        // Entering the Feed screen clears queued non-player post notifications.
        if (GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreenName == "Feed")
        {
            GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems(NotifTypeOther, null);
        }
    }

    /// <summary>
    /// After fade-in, offers a popup for every rewarding club up to the player's current one that
    /// has not been collected yet. If GetClub returns null, the index is -1 and no popup shows.
    /// </summary>
    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        Club currentClub = GetClub(playerFame);
        int currentClubIdx = Clubs.IndexOf(currentClub);

        for (int i = 0; i < (currentClubIdx + 1); ++i)
        {
            Club club = Clubs[i];
            if (playerFame >= club.Fame && !FameLeaderboard.ClubCollectedStatus.Contains(club.ClubName) && club.ShouldReward)
            {
                UpdateClubVars(club.Followers);
                GameManager.Instance.GetGtComponent<PopupManager>().PopupClub(club, OnClubPopupButton);
            }
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Zero fame leaves postTimePeriods null, which marks the post as having no scheduled fame.
    /// </summary>
    private PostFameInfo CreatePostFameInfo(double fame, uint lifespanStart, uint lifespanEnd, bool rewardFameImmediately)
    {
        PostFameInfo postInfo = new PostFameInfo();
        postInfo.totalFame = fame;
        postInfo.lifespanStart = lifespanStart;
        postInfo.lifespanEnd = lifespanEnd;

        if (fame != 0)
        {
            SetPostTimePeriods(postInfo, rewardFameImmediately);
        }

        return postInfo;
    }

    private void SetPostTimePeriods(PostFameInfo postFameInfo, bool rewardFameImmediately)
    {
        int periodCount = rewardFameImmediately ? 1 : dataSource.TimePeriods.Count;

        postFameInfo.postTimePeriods = new List<PostTimePeriod>(periodCount);

        // An immediate reward uses one period whose start and end both equal lifespanStart, so the
        // first UpdatePost pays it all.
        if (rewardFameImmediately)
        {
            PostTimePeriod timePeriod = new PostTimePeriod();
            timePeriod.totalFame = postFameInfo.totalFame;
            timePeriod.fameLeft = timePeriod.totalFame;
            timePeriod.start = postFameInfo.lifespanStart;
            timePeriod.end = postFameInfo.lifespanStart;

            postFameInfo.postTimePeriods.Add(timePeriod);
        }
        else
        {
            for (int i = 0; i < dataSource.TimePeriods.Count; ++i)
            {
                TimePeriod periodData = dataSource.TimePeriods[i];

                PostTimePeriod timePeriod = new PostTimePeriod();
                // Example: a lifespan of 1000 starting at 0 and a period row of 40, 70, 50 give
                // half the post's fame, spread from second 400 to second 700.
                timePeriod.totalFame = postFameInfo.totalFame * periodData.FamePercent;
                timePeriod.fameLeft = timePeriod.totalFame;
                timePeriod.start = postFameInfo.lifespanStart + (uint)(periodData.MinPercent * postFameInfo.Lifespan);
                timePeriod.end = postFameInfo.lifespanStart + (uint)(periodData.MaxPercent * postFameInfo.Lifespan);

                postFameInfo.postTimePeriods.Add(timePeriod);
            }
        }
    }
    
    /// <summary>
    /// Followers are taken as the change measured after IncrementFame, so they reflect clamping;
    /// likes are converted from the requested amount and floored at 0.
    /// </summary>
    private void IncrementPostFame(PostFameInfo postFameInfo, double fameAmount)
    {
        double oldFollowers = GetPlayerFollowers();

        postFameInfo.fameAwarded += IncrementFame(fameAmount);

        //Use actual fame increment (like clamped by cap)
        postFameInfo.followersAwarded += GetPlayerFollowers() - oldFollowers;

        double playerFameForLikes = playerFame;

        if (!string.IsNullOrEmpty(postFameInfo.npcAuthorId))
        {
            NPC npcAuthor = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(postFameInfo.npcAuthorId);
            if(npcAuthor == null)
            {
                gtLogger.LogError("fame", "Cannot find NPC with id: " + postFameInfo.npcAuthorId);
            }
            else
            {
                playerFameForLikes = npcAuthor.Fame;
            }
        }
        // Likes per unit of fame come from the club band of the player, or of the NPC author if
        // that NPC is found.
        postFameInfo.likesAwarded += dataSource.ConvertToLikes(fameAmount, playerFameForLikes);

        if (postFameInfo.likesAwarded < 0)
        {
            postFameInfo.likesAwarded = 0;
        }
    }

    /// <summary>
    /// Returns true once every period has been paid, or, for a post without periods, once its
    /// lifespan has ended.
    /// </summary>
    private bool UpdatePost(PostFameInfo postFameInfo, uint currentTime)
    {
        // NPC likes run first so that their fame and pending notification land in this same
        // update.
        PerformNPCLikes(postFameInfo, currentTime);

        if (postFameInfo.postTimePeriods == null)
        {
            return postFameInfo.lifespanEnd <= currentTime;
        }

        if (postFameInfo.postTimePeriods.Count <= 0)
        {
            //NOTE: This should never happen, unless one deletes the time periods themselves. Which should never be 
            // necessary 99% of the time if the rest of this class is doing it's job.
            gtLogger.LogError(fileName, "This should not be possible, but you managed to have the postTimePeriods be empty but not null in FameManager.UpdatePost.");
            return false;
        }

        PostTimePeriod curPeriod = postFameInfo.postTimePeriods[0];

        bool didIncrementFame = false;
        bool isPostOld = false;

        // If the post in the time period has passed, increment the post fame for all the time periods 
        // until the post no longer has time periods or we aren't at a time period that should increment.
        while (currentTime + UpdateTime >= curPeriod.end)
        {
            didIncrementFame = true;

            IncrementPostFame(postFameInfo, curPeriod.fameLeft);

            postFameInfo.postTimePeriods.RemoveAt(0);

            if (postFameInfo.postTimePeriods.Count == 0)
            {
                isPostOld = true;
                break;
            }

            curPeriod = postFameInfo.postTimePeriods[0];
        }

        // When no period ended in this update, a roll from 1 to 100 is matched against the
        // cumulative chances to pay part of the head period. Example: chances of 30 and 70 with
        // amounts 5 and 10 and a roll of 45 pay 10% of the period's total fame; a roll above the
        // sum of the chances pays nothing.
        if (didIncrementFame == false &&
            Math.Abs(curPeriod.fameLeft) > 0)
        {
            int index = UnityEngine.Random.Range(1, 101);

            int chanceTotal = 0;
            for (int i = 0; i < dataSource.FamePercentages.Count; ++i)
            {
                if (index <= (dataSource.FamePercentages[i].Chance + chanceTotal))
                {
                    double increment = dataSource.FamePercentages[i].FamePercent * curPeriod.totalFame;

                    // Make sure we don't over-push if we're near the end.
                    if (Math.Abs(curPeriod.fameLeft) < Math.Abs(increment))
                    {
                        // Clamped so fameLeft reaches exactly 0 rather than crossing it.
                        increment = curPeriod.fameLeft;
                    }

                    IncrementPostFame(postFameInfo, increment);

                    curPeriod.fameLeft -= increment;

                    break;
                }
                chanceTotal += dataSource.FamePercentages[i].Chance;
            }
        }

        return isPostOld;
    }

    /// <summary>
    /// Pays every like bucket whose time, lifespanStart + index * 300, has arrived, then removes
    /// those buckets so each is paid once.
    /// </summary>
    private void PerformNPCLikes(PostFameInfo postInfo, uint currentTime)
    {
        if (postInfo == null ||
            postInfo.npcLikes == null)
        {
            return;
        }
       
        List<uint> npcLikesToReward = new List<uint>();
        List<string> npcIdsToRewardm = new List<string>();

        double oldLikes = postInfo.likesAwarded;

        foreach (KeyValuePair<uint, List<string>> pair in postInfo.npcLikes)
        {
            if (((pair.Key * NPCLikeSecondsIncrement) + postInfo.lifespanStart) > currentTime)
            {
                continue;
            }

            List<string> npcIds = pair.Value;

            double likeValue = 0;

            for (int i = 0; i < npcIds.Count; ++i)
            {
                NPCLikeInfo likeInfo = null;
                if (dataSource.NpcLikeInfos.TryGetValue(npcIds[i], out likeInfo))
                {
                    // Posts with fame periods pay each NPC's project-post fame; posts without
                    // periods pay the normal-post fame.
                    likeValue += (postInfo.postTimePeriods != null) ? likeInfo.ProjectPostFame : likeInfo.NormalPostFame;
                }
                else
                {
                    gtLogger.LogError("fame", "Cannot find NPCLikeInfo with id: " + npcIds[i]);
                }
            }

            postInfo.totalFame += likeValue;
            IncrementPostFame(postInfo, likeValue);

            npcIdsToRewardm.AddRange(npcIds);

            npcLikesToReward.Add(pair.Key);
        }

        if (npcIdsToRewardm.Count > 0)
        {
            // Removal happens after the loop because the dictionary cannot change while it is
            // being enumerated.
            npcLikesToReward.ForEach((uint key) => { postInfo.npcLikes.Remove(key); });

            // A pending notification that has not been shown yet is kept, and these new likes
            // raise no notification of their own.
            if(postInfo.pendingNotification == null)
            {
                NotificationData data = new NotificationData();
                // The first liking NPC supplies the headshot.
                data.headshotId = npcIdsToRewardm[0];
                data.contentText = GetNPCLikeNotifText(npcIdsToRewardm);
                data.oldLikes = oldLikes;

                postInfo.pendingNotification = data;
            }
        }
    }

    /// <summary>
    /// Public so that it can run on focus changes as well as on load.
    /// </summary>
    public void CheckInactivity(uint curTime)
    {
        //Pause the system in demo mode until we have completed tutorial.
        //Don't subtract time if we've returned to the game before the last active time
        if (!GameManager.Instance.IsTutorialDone || curTime < lastActiveTime)
        {
            return;
        }

        // The away-time values are summed and passed unchanged to IncrementFame, so their sign in
        // the file decides the direction; 96 hours away adds both entries.
        double fameToSubtract = 0;

        var elapsedTime = curTime - lastActiveTime;

        if (elapsedTime >= FortyEightHoursSeconds)
        {
            fameToSubtract += inactiveFameAwards[(int)InactivePeriods.FortyEightHours];
        }

        if (elapsedTime >= NintySixHoursSeconds)
        {
            fameToSubtract += inactiveFameAwards[(int)InactivePeriods.NintySixHours];
        }

        if (fameToSubtract != 0)
        {
            IncrementFame(fameToSubtract);
        }
    }

    private void ShowNotification(NotificationData data, LocalPostData locData)
    {
        ShowNotification(NotifTypeOther, data.headshotId, data.contentText, data.oldLikes, locData);
    }

    /// <summary>
    /// Sets only the highest flag the follower count reaches: 5000 followers sets in_1k_club alone.
    /// </summary>
    private void UpdateClubVars(double clubFollowers)
    {
        if (VariableTableGet == null)
        {
            gtLogger.LogError("FameManager", "Somehow VariableTableGet is null in FameManager.UpdateClubVars.");
            return;
        }
        if (clubFollowers >= 999999999)
        {
            VariableTableGet.SetValue("in_1b_club", 1);
        }
        else if (clubFollowers >= 999999)
        {
            VariableTableGet.SetValue("in_1m_club", 1);
        }
        else if (clubFollowers >= 99999)
        {
            VariableTableGet.SetValue("in_100k_club", 1);
        }
        else if (clubFollowers >= 9999)
        {
            VariableTableGet.SetValue("in_10k_club", 1);
        }
        else if (clubFollowers >= 999)
        {
            VariableTableGet.SetValue("in_1k_club", 1);
        }
        else if (clubFollowers >= 99)
        {
            VariableTableGet.SetValue("in_100_club", 1);
        }
    }

    /// <summary>
    /// Builds an empty save holding the current fame and default values; the same new club, rank
    /// and npc list objects are passed to both the save and the leaderboard.
    /// </summary>
    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion));

        List<string> clubList = new List<string>();
        List<int> rankList = new List<int>();
        Dictionary<string, int> npcList = new Dictionary<string, int>();

        saveData.AddToSave("playerFame", playerFame);
        saveData.AddToSave("clubData", clubList);
        saveData.AddToSave("rankData", rankList);
        saveData.AddToSave("npcData", npcList);

        // Saved as a string; LoadSavedData converts it back with Convert.ToUInt32.
        saveData.AddToSave("lastTwentyFourHourUpdate", gtTime.SecondsSince1970().ToString());
        saveData.AddToSave("friendLikedSelfiePosts", 0);
        saveData.AddToSave("lastActiveTime", 0);

        fameLeaderboard = new FameLeaderboard(
            this,
            GameManager.Instance.GetGtComponent<NPCManager>(),
            GameManager.Instance.GetGtComponent<Player>(),
            npcList,
            clubList,
            rankList
        );
    }

    /// <summary>
    /// Does nothing until both the save file and the leaderboard exist.
    /// </summary>
    private void UpdateSaveData()
    {
        if (saveData != null &&
            fameLeaderboard != null)
        {
            saveData.UpdateInSave("playerFame", playerFame, false);
            saveData.UpdateInSave("clubData", fameLeaderboard.ClubCollectedStatus, false);
            saveData.UpdateInSave("rankData", fameLeaderboard.RankCollectedStatus, false);
            saveData.UpdateInSave("npcData", fameLeaderboard.LeaderboardLookupTable, false);

            saveData.UpdateInSave("lastTwentyFourHourUpdate", lastTwentyFourHourUpdate.ToString(), false);
            saveData.UpdateInSave("friendLikedSelfiePosts", friendLikedSelfiePosts, false);
            saveData.UpdateInSave("lastActiveTime", lastActiveTime, false);
        }
    }

    /// <summary>
    /// Needs a "META" entry. It returns false if that entry, the daily reset time or the
    /// friend-like count is missing, and SetupSaveData then builds new data while keeping any fame
    /// already read here.
    /// </summary>
    private bool LoadSavedData(Dictionary<string, object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion), loadedData);

            if (loadedData.ContainsKey("playerFame"))
            {
                playerFame = Convert.ToDouble(loadedData["playerFame"]);
            }
            else
            {
                gtLogger.LogError(fileName, "Player fame not found in save data!");
            }

            List<string> clubList = new List<string>();

            if (loadedData.ContainsKey("clubData"))
            {
                List<object> tempList = loadedData["clubData"] as List<object>;

                if (tempList != null)
                {
                    // Each collected club name also sets that club's follower flag again.
                    foreach (string clubId in tempList)
                    {
                        clubList.Add(clubId);
                        for (int c = 0; c < Clubs.Count; c++)
                        {
                            if (Clubs[c].ClubName == clubId)
                            {
                                UpdateClubVars(Clubs[c].Followers);
                            }
                        }
                    }
                }
            }

            List<int> rankList = new List<int>();

            if (loadedData.ContainsKey("rankData"))
            {
                List<object> tempList = loadedData["rankData"] as List<object>;

                if (tempList != null)
                {
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        rankList.Add(Convert.ToInt32(tempList[i]));
                    }
                }
            }

            Dictionary<string, int> npcList = new Dictionary<string, int>();

            if (loadedData.ContainsKey("npcData"))
            {
                Dictionary<string, object> tempDict = loadedData["npcData"] as Dictionary<string, object>;

                if (tempDict != null)
                {
                    foreach (KeyValuePair<string, object> kvp in tempDict)
                    {
                        npcList[kvp.Key] = Convert.ToInt32(kvp.Value);
                    }
                }
            }

            if (!loadedData.ContainsKey("lastTwentyFourHourUpdate"))
            {
                gtLogger.LogError(fileName, "SaveData did not contain lastTwentyFourHourUpdate");
                return false;
            }

            lastTwentyFourHourUpdate = Convert.ToUInt32(loadedData["lastTwentyFourHourUpdate"]);

            if (!loadedData.ContainsKey("friendLikedSelfiePosts"))
            {
                gtLogger.LogError(fileName, "SaveData did not contain friendLikedSelfiePosts");
                return false;
            }

            friendLikedSelfiePosts = Convert.ToInt32(loadedData["friendLikedSelfiePosts"]);

            fameLeaderboard = new FameLeaderboard(
                this,
                GameManager.Instance.GetGtComponent<NPCManager>(),
                PlayerGet,
                npcList,
                clubList,
                rankList);

            object outData = null;
            // A missing lastActiveTime leaves uint.MaxValue in place, which skips the inactivity
            // check.
            if (loadedData.TryGetValue("lastActiveTime", out outData))
            {
                lastActiveTime = Convert.ToUInt32(outData);
            }
            else
            {
                gtLogger.LogWarning(fileName, "SaveData did not contain lastActiveTime.");
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Save event handler: copies the current state into the save file and, if the file finalizes,
    /// registers it in the given bucket.
    /// </summary>
    private bool OnSaveTriggered(string bucket)
    {
        UpdateSaveData();

        if (saveData != null)
        {
            // Dirty is read before DoFinalize and passed on with the registration.
            bool wasDirty = saveData.Dirty;

            if (saveData.DoFinalize())
            {
                SaveGameManager manager = GameManager.Instance.GetGtComponent<SaveGameManager>();
                manager.RegisterSaveData(saveData, bucket, wasDirty);

                return true;
            }
        }
        gtLogger.LogWarning(fileName, "Failed to finalize save data. Must not have loaded or set up save data yet.");

        return false;
    }

    /// <summary>
    /// The rank arguments are not used; the reward is based on the player's current club.
    /// </summary>
    private void HandleClubReached(int oldRank, int newRank)
    {
        Club club = GetPlayerClub();
        if (club.ShouldReward)
        {
            UpdateClubVars(club.Followers);
            GameManager.Instance.GetGtComponent<PopupManager>().PopupClub(club, OnClubPopupButton);
        }
    }

    private void OnClubPopupButton(ClubPopup popup, Club club)
    {
        // Marks the club collected so that OnPostFadeIn stops offering its popup.
        this.FameLeaderboard.ClubCollected(club);
    }

    private string GetRandomNotifText(PostFameInfo info)
    {
        string notifText = null;
        // Only a null project id counts as a selfie. Any other value is looked up as a project to
        // fill the name and genre placeholders, and the "NO PROJECT FOUND!" text is used if the
        // lookup fails.
        if (info.projectId == null)
        {
            notifText = GetRandomNotifText(NotifTypeSelfie);
        }
        else
        {
            gtProjectManager.gtProjectDefinition proj = ProjectManagerGet.GetProjectDefinition(info.projectId);

            string projName = "NO PROJECT FOUND!";
            string projGenre = "NO PROJECT FOUND!";

            if (proj != null)
            {
                projName = proj.ProjectName;
                projGenre = proj.Genre;
            }

            notifText = GetRandomNotifText(NotifTypeProject)
                        .Replace(NotifTextVarProjName, projName)
                        .Replace(NotifTextVarProjGenre, projGenre);
        }
        return notifText;
    }

    private string GetRandomNotifText(string notifType)
    {
        // A null or empty result is logged and still returned.
        string notifText = GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(gtHelpers.Hash(string.Format(NotifTextListKeyFormat, notifType)));
        if (string.IsNullOrEmpty(notifText))
        {
            gtLogger.LogError(fileName, "Notif text of type {0} not found!", notifType);
        }
        return notifText;
    }

    #endregion
}
