/*
 * Keeps the in-game social feed: posts the player makes, scripted NPC and video posts, news items
 * read from CSV assets, and a cache of posts pulled from a server. OnPostLoadInit connects the
 * network and messaging callbacks, restores the post lists from save data or seeds a new save, and
 * then builds the video and news tables. Update runs the fame step every two seconds, drops from
 * the live lists any post that has ended up in oldPosts, sends like counts in timed batches, and
 * polls the global feed on a cooldown that comes from remote config. Feed queries merge the lists,
 * sort them newest first, pin forced-top video posts and cap the result at maxPosts. Saving writes
 * the lists back and prunes posts whose lifetime plus ClientPostTTL has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Utilities;
using pellaNo.Manager;
using pellaNo.Web;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Works only after OnPostLoadInit has run: Update returns early until postLoadInitDone is set, and
/// most fields are filled in during that call.
/// </summary>
public class SocialNetwork : gtComponent
{
    // Save File variables
    private const int currentSaveVersion = 2;

    /// <summary>
    /// Name of the save bucket for this component, also used as the log tag for its errors.
    /// </summary>
    private const string SaveDataKey = "SocialNetwork";
    private const string SaveDataNpcPostsKey = "NpcPosts";
    private const string SaveDataPlayerPostsKey = "PlayerPosts";
    private const string SaveDataOldPostsKey = "OldPosts";
    /// <summary>
    /// Holds the serialized PostFeed in saves of version 2 and later.
    /// </summary>
    private const string SaveDataRemotePostsDataKey = "RemotePostsData";
    /// <summary>
    /// Keeps lastPostLikesUploadTime across sessions so the like-upload throttle carries over
    /// between launches.
    /// </summary>
    private const string SaveDataLastLikeUploadKey = "lastPostUploadTime";

    /// <summary>
    /// Passed to request.Send when like counts are uploaded. Its value is not read anywhere else
    /// here.
    /// </summary>
    private const string SaltMassLike = "MASS_LIKE_SALT_PLACEHOLDER";

    /// <summary>
    /// Seconds between like-count uploads. UploadPostsLikes returns early until currentTime reaches
    /// lastPostLikesUploadTime plus this value.
    /// </summary>
    private const uint UploadPostsFamePeriod = 60;

    /// <summary>
    /// Passed as the default to the remote-constant lookup, and returned directly when no network
    /// or remote-constant manager exists.
    /// </summary>
    private const uint DefaultClientPostTTL = 2592000; // 30 days

    [SerializeField]
    private TextAsset NewsCSV;
    [SerializeField]
    private TextAsset videoPostCsv;

    /// <summary>
    /// Extra time kept after a post's lifetime ends before it is left out of saved data. Example:
    /// PostTime 1000, LifeTime 3600 and the default TTL 2592000 mean the post is kept while the
    /// current time is below 2596600.
    /// </summary>
    public static uint ClientPostTTL {
        get {
            // Looked up on every read, so a remote change to client_feed_post_ttl takes effect at
            // the next serialize.
            gtNetworkManager networkManager = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (networkManager != null && networkManager.RemoteConstantManager != null) {
                return networkManager.RemoteConstantManager.Get<uint>("client_feed_post_ttl", DefaultClientPostTTL);
            }

            return DefaultClientPostTTL;
        }
    }

    /// <summary>
    /// Server feed cache, plus the time of the last pull and the unread count. It round-trips
    /// through the save as a dictionary with lastPull, numNewPosts and posts keys.
    /// </summary>
    private class PostFeed
    {
        public List<SocialPostData> posts;
        /// <summary>
        /// Seconds since 1970 when the last global-feed response arrived. GetLatestPosts passes it
        /// to GetGlobalFeedAfter so the server is asked for newer posts.
        /// </summary>
        public uint lastPull;
        /// <summary>
        /// Unread friend-post counter, exposed as NumNewFriendPosts. It is saved together with the
        /// feed.
        /// </summary>
        public int numNewPosts;

        public PostFeed()
        {
            posts = new List<SocialPostData>();
        }

        /// <summary>
        /// A missing key leaves that field as it was. DeserializePosts replaces posts only when
        /// "posts" holds a list; otherwise it logs and the current list stays.
        /// </summary>
        public void Deserialize(Dictionary<string, object> data)
        {
            object value;
            
            // Last time we pulled.
            if (data.TryGetValue("lastPull", out value))
                lastPull = Convert.ToUInt32(value);

            if (data.TryGetValue("numNewPosts", out value))
                numNewPosts = Convert.ToInt32(value);

            DeserializePosts(data, "posts", ref posts);
        }

        /// <summary>
        /// curTime is used only to decide which posts are still worth writing out.
        /// </summary>
        public Dictionary<string, object> Serialize(uint curTime)
        {
            var dict = new Dictionary<string, object>();
            dict["lastPull"] = this.lastPull;
            dict["numNewPosts"] = this.numNewPosts;
            
            uint ttl = ClientPostTTL;
            var postData = new List<object>(posts.Count);
            for (int i = 0; i < posts.Count; i++)
            {
                SocialPostData post = posts[i];
                // Expired posts are left out of the written data but stay in the in-memory list
                // until the next load. Example: PostTime 100, LifeTime 50 and TTL 2592000 mean the
                // post is written while curTime is below 2592150.
                if (post.PostTime + post.LifeTime + ttl > curTime)
                {
                    postData.Add(post.Serialize());
                }
            }
            
            dict["posts"] = postData;

            return dict;
        }
    }

    /// <summary>
    /// Created here so OnPostLoadInit can serialize an empty feed into a new save before any pull
    /// has happened.
    /// </summary>
    private PostFeed remotePosts = new PostFeed();
    /// <summary>
    /// Filled by LoadNewsItems. It stays null if NewsCSV is not assigned.
    /// </summary>
    private List<SocialPostData> newsItems;
    /// <summary>
    /// Keyed by the unique_id column. Dictionary.Add throws if two CSV rows share an id.
    /// </summary>
    private Dictionary<string, VideoPostData> videoPostList;

    /// <summary>
    /// Number of posts asked for per server page, both for newer and for older pages.
    /// </summary>
    private int   postChunkSize = 10;
    /// <summary>
    /// Cap that ProcessFeedPosts applies after sorting. Entries past this count are cut from the
    /// oldest end.
    /// </summary>
    private int   maxPosts      = 30;

    private Player player;
    private SocialNetworkLayer server;
    private FameManager fameManager;
    private VariableTable variableTable;
    
    /// <summary>
    /// First-in, first-out queue that UploadPlayerPostsCoroutine empties one post at a time.
    /// </summary>
    private Queue<LocalPostData> pendingUploadPosts = new Queue<LocalPostData>();
    
    // These are for custom NPC posts that don't ever get added to remote feed
    private List<LocalPostData> playerPosts = new List<LocalPostData>();
    /// <summary>
    /// Filled by MakeNPCPost and MakeVideoPost. These posts are saved and shown, but nothing here
    /// queues them for upload.
    /// </summary>
    private List<LocalPostData> npcPosts = new List<LocalPostData>();
    /// <summary>
    /// Posts that the fame update has moved out of the live lists. GetAllGlobalPosts still shows
    /// them, and UpdateSave removes them once they are past their lifetime plus ClientPostTTL.
    /// </summary>
    private List<LocalPostData> oldPosts = new List<LocalPostData>();
    /// <summary>
    /// Player posts whose like counts still need sending. The upload coroutine adds a post once the
    /// server has given it an Id, and UploadPostsLikes removes the posts it sends.
    /// </summary>
    private List<LocalPostData> likesUpdatedPosts = new List<LocalPostData>();
    
    /// <summary>
    /// Ids confirmed as liked in this session. The list is not saved, so IsPostLiked also checks
    /// the IsLiked flag that came from the server.
    /// </summary>
    private List<string> likedPosts;
    /// <summary>
    /// At most one feed request is kept. Its truthiness and null checks use Unity object semantics,
    /// so a request whose GameObject has been destroyed counts as absent.
    /// </summary>
    private gtRequest getFeedRequest;
    private gtSaveFile saveFile;
    private SaveGameManager saveMan;
    private gtRemoteConstantsManager remoteConstMan;
    /// <summary>
    /// Non-null while the upload coroutine runs. UploadPlayerPosts checks it so a second coroutine
    /// is not started.
    /// </summary>
    private Coroutine uploadPostCoroutine;
    
    /// <summary>
    /// Starts at 0, so the first Update after init runs the fame step straight away.
    /// </summary>
    private uint lastFameSimulationTime;
    private uint lastPostLikesUploadTime;
    /// <summary>
    /// Counts down in frame time. It starts at 0, so the first eligible Update polls the feed at
    /// once.
    /// </summary>
    private float globalFeedCheckCooldown;

    /// <summary>
    /// The four selfie methods below hand their work straight to this cache.
    /// </summary>
    private SelfieCache selfieCache = new SelfieCache();

    public bool OpenFeedFromHud = true;

    /// <summary>
    /// Raised once for each news row that is active and unseen while news is parsed.
    /// OnPostSceneChange shows the Feed callout while it is above 0.
    /// </summary>
    public int NumNewNewsItems
    {
        get;
        set;
    }

    public List<SocialPostData> NewsItems
    {
        get { return newsItems; }
    }

    public List<LocalPostData> PlayerPosts
    {
        get { return playerPosts; }
    }

    /// <summary>
    /// Forwards to remotePosts, so the unread count is saved and restored along with the cached
    /// feed.
    /// </summary>
    public int NumNewFriendPosts
    {
        get { return remotePosts.numNewPosts; }
        set { remotePosts.numNewPosts = value; }
    }

    /// <summary>
    /// Called with the post after the server confirms a like.
    /// </summary>
    public delegate void LikeSuccess(SocialPostData post);
    public LikeSuccess OnLikeSuccess;
    /// <summary>
    /// Receives each processed feed list. GetLatestPosts and GetOlderPosts call it without a null
    /// check, so a listener must be set before calling them.
    /// </summary>
    public delegate void ProcessPosts(List<SocialPostData> posts);
    public ProcessPosts OnGetPosts;

    /// <summary>
    /// Global merges the remote cache with the local lists, Me is the player's live posts plus
    /// their archived posts, and News is the CSV items.
    /// </summary>
    public enum FeedFilter
    {
        Global,
        Me,
        News,
    }

    /// <summary>
    /// Must complete before Update does any work. The order of steps inside also matters, as noted
    /// below.
    /// </summary>
    public override void OnPostLoadInit()  {

        base.OnPostLoadInit();

        // Video posts load first because news rows resolve their video ids through GetVideoPost.
        // That lookup returns null while videoPostList is unset.
        LoadVideoPosts();

        player = GameManager.Instance.GetGtComponent<Player>();
        fameManager = GameManager.Instance.GetGtComponent<FameManager>();
        saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
        
        remoteConstMan = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;
        // Has to be set before LoadNewsItems, because GetNewsDataFromRow reads a variable for each
        // news id.
        variableTable  = GameManager.Instance.GetGtComponent<VariableTable>();

        likedPosts = new List<string>();

        // Network layer setup
        server = SocialNetworkLayer.GetNetworkLayerGameObject();
        // Feed pages and like confirmations arrive through these events, not as return values.
        server.OnGetGlobalFeed += OnGetGlobalFeedComplete;
        server.OnLikePost += OnLikePostComplete;

        MessagingManager messagingManager = GameManager.Instance.GetGtComponent<MessagingManager>();
        // Other players' likes on the player's posts arrive here in batches and are handled by
        // ReceivedLikes. OnDestroy removes this handler.
        messagingManager.RegisterHandler(MessagingManager.MESSAGING_MESSAGE_TYPE.POST_LIKED, ReceivedLikes);

        // Loading our save file
        Dictionary<string, object> saveData = saveMan.GetSaveData(SaveDataKey) as Dictionary<string, object>;
        // When there is no save yet, every key this component later updates is seeded, with empty
        // lists and an empty serialized feed.
        SaveMetaData metaData = new SaveMetaData(SaveDataKey, currentSaveVersion);
        if (saveData == null)
        {
            // Instantiate new save file
            saveFile = new gtSaveFile(metaData);
            saveFile.AddToSave(SaveDataNpcPostsKey, new List<object>());
            saveFile.AddToSave(SaveDataPlayerPostsKey, new List<object>());
            saveFile.AddToSave(SaveDataOldPostsKey, new List<object>());
            saveFile.AddToSave(SaveDataRemotePostsDataKey, remotePosts.Serialize(gtTime.SecondsSince1970(false)));
            saveFile.AddToSave(SaveDataLastLikeUploadKey, gtTime.SecondsSince1970(false));
        }
        else
        {
            // Load existing save
            saveFile = new gtSaveFile(metaData, saveData);
            // Load replaces the post lists with the saved ones and restores the feed cache and the
            // like-upload time.
            Load(saveData);

            // A player post gets an Id only from a successful server upload, so posts that still
            // have no Id are queued again on each launch while uploads are allowed.
            if (ShouldUploadPlayerPosts())
            {
                for (int i = 0; i < playerPosts.Count; i++)
                {
                    if(String.IsNullOrEmpty(playerPosts[i].Id))
                        pendingUploadPosts.Enqueue(playerPosts[i]);
                }

                UploadPlayerPosts();
            }
        }
        
        // OnSaveTriggered runs each time the save manager asks for this component's data.
        saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
        LoadNewsItems();
    }


    #region Update

    /// <summary>
    /// Returns before base.Update while init is pending or while server time is syncing, because
    /// every step below depends on SecondsSince1970.
    /// </summary>
    public void Update()
    {
        if (!postLoadInitDone)
            return;
        if (GameManager.Instance.SyncingTimeWithServer) {
            return;
        }
        base.Update();

        uint currentTime = gtTime.SecondsSince1970(false);
        // The subtraction is unsigned, so if the clock moves backwards the difference wraps to a
        // huge value and the step still runs. Example: last 1000 and current 990 give 4294967286.
        if (currentTime - lastFameSimulationTime >= 2)
        {
            lastFameSimulationTime = currentTime;
            
            // Both lists are passed the same oldPosts and likesUpdatedPosts, and the removal below
            // relies on oldPosts as it stands after these calls.
            fameManager.UpdatePosts(playerPosts, oldPosts, likesUpdatedPosts, currentTime);
            fameManager.UpdatePosts(npcPosts, oldPosts, likesUpdatedPosts, currentTime);

            // Runs inside the two-second step, so the like-upload throttle is checked at most
            // every two seconds.
            UploadPostsLikes(currentTime);

            // Any post now found in oldPosts is dropped from the live lists, so each post lives in
            // one list at a time.
            playerPosts.RemoveAll(post => oldPosts.Contains(post));
            npcPosts.RemoveAll(post => oldPosts.Contains(post));
        }
        
        // If we're not on the feed screen, we need to do check if we have new posts
        globalFeedCheckCooldown -= Time.deltaTime;
        // Polls only when the feed screen is not open. While it is open, the screen asks for pages
        // through GetLatestPosts and GetOlderPosts.
        if (globalFeedCheckCooldown <= 0.0f && GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreenName != "Feed")
        {
            // The cooldown is reset even when a request is already pending, so the next try waits
            // a full period.
            globalFeedCheckCooldown = remoteConstMan.Get<float>("feed_refresh_rate", 60.0f);
            if (getFeedRequest == null)
                RefreshGlobalFeed();
        }

        // Runs every frame once init and time sync are done.
        CheckVideoPostTriggers();
    }
    
    /// <summary>
    /// Cancels selfie loads and removes the like handler. The MessagingManager lookup is
    /// null-checked because it may already be gone during teardown.
    /// </summary>
    public void OnDestroy()
    {
        base.OnDestroy();
        
        selfieCache.CancelPendingLoads();
        
        MessagingManager messagingManager = GameManager.Instance.GetGtComponent<MessagingManager>();
        if (messagingManager != null)
        {
            messagingManager.DeregisterHandler(MessagingManager.MESSAGING_MESSAGE_TYPE.POST_LIKED, ReceivedLikes);
        }
    }

    #endregion

    /// <summary>
    /// Shows the Feed callout again on every scene change while either unread count is above zero.
    /// </summary>
    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        if (NumNewNewsItems > 0 || NumNewFriendPosts > 0)
        {
            BottomHUD.ShowButtonCallout("Feed");
        }
    }

    /// <summary>
    /// lifeTime is in seconds, and fame runs from now until now plus lifeTime. filePath is a file
    /// name under the player selfie folder, joined with that folder when the post is uploaded and
    /// when it is pruned.
    /// </summary>
    public void MakePlayerPost(string postText, double fameReward, uint lifeTime,
        string filePath, bool rewardFameImmediately, string projectId = null, int filledStars = 0)
    {
        uint currentTime = gtTime.SecondsSince1970(false);

        FameManager.PostFameInfo playerPostFameInfo = fameManager.CreatePlayerPostFameInfo(fameReward,
            currentTime, currentTime + lifeTime, rewardFameImmediately, projectId);

        LocalPostData post = new LocalPostData(playerPostFameInfo);
        post.AuthorId = player.PlayerId;
        post.PostText = postText;
        post.PostImageURL = filePath;
        post.PostType = SocialPostData.PostTypes.PlayerPost;
        post.WasShownInFeed = false;
        // A post counts as a project item whenever a non-empty projectId is given.
        post.IsProjectItem = !String.IsNullOrEmpty(projectId);
        post.ProjectStars = filledStars;
        
        // The post is kept locally before any upload. Its Id stays empty until the server callback
        // fills it in.
        playerPosts.Add(post);
        
        // While the social_post_upload kill switch is on, the post stays local with no Id and is
        // queued again at a later launch.
        if (ShouldUploadPlayerPosts()) {
            pendingUploadPosts.Enqueue(post);
            UploadPlayerPosts();
        }
    }


    public void MakeGigPost(string gigId, int lifeTime, byte[] imageData)
    {
        SocialPostData gigPostData = new SocialPostData();
        gigPostData.GigId = gigId;
        gigPostData.PostType = SocialPostData.PostTypes.PlayerPost;
        gigPostData.LifeTime = lifeTime;

        GroupManager groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
        List<SocialGroupMember> groupMembers = groupManager.JoinedGroup.Members;

        for (int i = 0; i < groupMembers.Count; i++) {
        }
    }

    /// <summary>
    /// postLife is in seconds. A negative value wraps in the unchecked uint cast. Example: -10
    /// gives an end time of currentTime minus 10.
    /// </summary>
    public void MakeNPCPost(string authId, string body, int postLife, double fame, bool replaceWithFollowers,
        bool rewardImmediate = false, string externalLink = "", string displayLink = "", string linkSt2 = "", string linkNVal = "")
    {
        uint currentTime = gtTime.SecondsSince1970(false);

        //show a callout for the "Feed" button
        BottomHUD.ShowButtonCallout("Feed");

        // Overwrite rival's NPC ID.
        // We are doing this here to only write rival's id to save data once
        if (!String.IsNullOrEmpty(authId) && authId == "rival")
        {
            // Any Sex value other than girl maps to rival_male.
            if (player.Sex == Player.SexType.girl)
                authId = "rival_female";
            else
                authId = "rival_male";
        }

        FameManager.PostFameInfo customPostFameInfo = fameManager.CreateNPCPostFameInfo(authId,
                fame, currentTime, currentTime + (uint)postLife, rewardImmediate);
        LocalPostData post = new LocalPostData(customPostFameInfo);
        post.PostText = body;
        post.AuthorId = authId;
        post.PostType = SocialPostData.PostTypes.GamePost;
        post.ClickedSt2 = linkSt2;
        post.ClickedNVal = linkNVal;
        
        // Link fields are set only when non-empty, so the defaults of LocalPostData stay
        // otherwise.
        if (!String.IsNullOrEmpty(externalLink)) {
            post.ExternalLink = externalLink;
        }
        
        if (!String.IsNullOrEmpty(displayLink)) {
            post.DisplayLink = displayLink;
        }
        
        // Shows the notification with zero fame. replaceWithFollowers is passed straight through.
        fameManager.ShowNotification("SocialPost", authId, body, 0.0, post, replaceWithFollowers);

        //add to custom npc posts
        npcPosts.Add(post);
    }

    /// <summary>
    /// Builds an NPC game post from a CSV video row. It gives no fame and ends PostLife seconds
    /// after now.
    /// </summary>
    public void MakeVideoPost(VideoPostData videoData) {

        uint currentTime = gtTime.SecondsSince1970(false);

        //show a callout for the "Feed" button
        BottomHUD.ShowButtonCallout("Feed");

        var customPostFameInfo = fameManager.CreateNPCPostFameInfo(videoData.NpcId,
                0.0, currentTime, currentTime + (uint) videoData.PostLife, false);
        LocalPostData post = new LocalPostData(customPostFameInfo);
        post.PostText = videoData.BodyText;

        post.AuthorId = videoData.NpcId;
        post.PostType = SocialPostData.PostTypes.GamePost;
        post.VideoData = videoData;

        fameManager.ShowNotification("SocialPost", videoData.NpcId, videoData.NotificationText, 0.0, post, false);

        if (post.PostType == SocialPostData.PostTypes.NewsMessage)
        {
            newsItems.Add(post);
        }
        else
        {
            npcPosts.Add(post);
        }
    }

    /// <summary>
    /// Each trigger fires once. When the trigger variable is 1 and the variable named trigger plus
    /// _postedVideo is 0, the flag is set to 1 before posting, so later frames skip that row.
    /// </summary>
    private void CheckVideoPostTriggers() {

        foreach (KeyValuePair<string, VideoPostData> entry in videoPostList) {
            VideoPostData data = entry.Value;

            if (!String.IsNullOrEmpty(data.Trigger) && variableTable && variableTable.GetValue(data.Trigger) == 1 && variableTable.GetValue(data.Trigger + "_postedVideo") == 0) {
                variableTable.SetValue(data.Trigger + "_postedVideo", 1);
                MakeVideoPost(data);
            }
        }
    }

    /// <summary>
    /// The selfie calls below pass straight through to selfieCache.
    /// </summary>
    public void LoadSelfie(SocialPostData post, Action<Texture> callback)
    {
        selfieCache.LoadSelfie(post, callback);
    }

    public void UnloadSelfie(Texture selfie)
    {
        selfieCache.UnloadSelfie(selfie);
    }

    public void CancelLoad(SocialPostData post, Action<Texture> callback)
    {
        selfieCache.CancelLoad(post, callback);
    }
    
    public void CancelPendingSelfieLoads()
    {
        selfieCache.CancelPendingLoads();
    }
    
    /// <summary>
    /// True when either the server marked the post liked or a like was confirmed in this session.
    /// </summary>
    public bool IsPostLiked(SocialPostData post)
    {
        return post.IsLiked || likedPosts.Contains(post.Id);
    }

    /// <summary>
    /// The duplicate check reads likedPosts, which fills up only in OnLikePostComplete. The
    /// analytics event is logged when the request is sent, not when it is confirmed.
    /// </summary>
    public void LikePost(SocialPostData post)
    {
        if (!likedPosts.Contains(post.Id))
        {
            server.LikePost(post, fameManager.PlayerFame, player.FriendRecord.Name);

            var eventProperties = new Dictionary<string, object>();

            AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            analyticsManager.AddPlayerData(eventProperties);

            analyticsManager.LogEvent("FRIEND_LIKE"
                , "SOCIAL"
                , "FRIEND_LIKE"
                , null
                , GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel
                , 0
                , eventProperties);
        }
    }

    /// <summary>
    /// Called through server.OnLikePost. A null post is logged and ignored. Otherwise the Id is
    /// recorded and OnLikeSuccess is raised.
    /// </summary>
    private void OnLikePostComplete(SocialPostData post)
    {
        if (post == null)
        {
            gtCrittercism.LogHandledException("SocialNetwork.OnLikePostComplete - post was null");
            return;
        }

        if (likedPosts != null)
        {
            likedPosts.Add(post.Id);
        }
        else
        {
            gtCrittercism.LogHandledException("SocialNetwork.OnLikePostComplete - likedPosts was null");
        }

        if (OnLikeSuccess != null)
        {
            OnLikeSuccess(post);
        }
    }

    /// <summary>
    /// Asks for the newest page with 0 as the after time, where GetLatestPosts passes
    /// remotePosts.lastPull.
    /// </summary>
    public void RefreshGlobalFeed()
    {
        if (getFeedRequest != null)
        {
            // Kill any existing request
            GameObject.Destroy(getFeedRequest.gameObject);
        }

        // While the player id isn't discovered/created on the server we won't have a favorites list
        if (!string.IsNullOrEmpty(player.PlayerId))
        {
            // With no PlayerId, no request is made, and the destroyed previous request stays in
            // getFeedRequest.
            getFeedRequest = server.GetGlobalFeedAfter(postChunkSize, 0);
        }
    }

    /// <summary>
    /// Me and News answer at once through OnGetPosts. Global either reads the merged cache or asks
    /// the server for posts after lastPull, and that answer reaches OnGetPosts later through
    /// OnGetGlobalFeedComplete.
    /// </summary>
    public void GetLatestPosts(FeedFilter filter, bool shouldLoadFromRemote)
    {
        if (getFeedRequest)
        {
            GameObject.Destroy(getFeedRequest.gameObject);
        }

        if (filter == FeedFilter.Me)
        {
            OnGetPosts(GetAllPlayerPosts());
        }
        else if (filter == FeedFilter.News)
        {
            // ProcessFeedPosts sorts and trims newsItems in place. News entries beyond maxPosts
            // are removed from newsItems itself, not from a copy.
            ProcessFeedPosts(newsItems);
            OnGetPosts(newsItems);
        }
        else
        {
            if (shouldLoadFromRemote)
            {
                getFeedRequest = server.GetGlobalFeedAfter(postChunkSize, remotePosts.lastPull);
            }
            else
            {
                OnGetPosts(GetAllGlobalPosts());
            }
        }
    }

    /// <summary>
    /// Global pages back from the oldest remote PostTime. Any filter other than Me or Global falls
    /// through to the news list.
    /// </summary>
    public void GetOlderPosts(FeedFilter filter)
    {
        if (getFeedRequest)
        {
            GameObject.Destroy(getFeedRequest.gameObject);
        }

        if (filter == FeedFilter.Me)
        {
            OnGetPosts(GetAllPlayerPosts());
        }
        else if (filter == FeedFilter.Global)
        {
            // Populate Old Posts
            uint lastPostTime = GetOldestGlobalPostTime();
            // When the cache holds no remote post, lastPostTime is 0, and that 0 goes to the
            // server unchanged.
            getFeedRequest = server.GetGlobalFeedBefore(postChunkSize, lastPostTime);
        }
        else
        {
            ProcessFeedPosts(newsItems);
            OnGetPosts(newsItems);
        }
    }
    
    /// <summary>
    /// Searches only the remote cache, so local player and NPC posts are not found. Returns null
    /// when no post matches.
    /// </summary>
    public SocialPostData GetPostData(string id)
    {
        return remotePosts.posts.Find( post => { return post.Id == id; } );
    }

    /// <summary>
    /// Gives the same lists as GetLatestPosts without touching the network or OnGetPosts.
    /// </summary>
    public List<SocialPostData> GetCurrentFeedPosts(FeedFilter feedFilter)
    {
        List<SocialPostData> rsl = null;
        if (feedFilter == FeedFilter.Global)
        {
            rsl = GetAllGlobalPosts();
        }
        else if (feedFilter == FeedFilter.Me)
        {
            rsl = GetAllPlayerPosts();
        }
        else
        {
            ProcessFeedPosts(newsItems);
            rsl = newsItems;
        }

        return rsl;
    }

    public VideoPostData GetVideoPost(string videoId)
    {
        // Returns null both before the video CSV has loaded and for an unknown id.
        if (videoPostList != null && videoPostList.ContainsKey(videoId))
        {
            return videoPostList[videoId];
        }

        return null;
    }

    /// <summary>
    /// Copies the remote list first, so sorting and trimming never reorder or cut
    /// remotePosts.posts. The local lists are then appended.
    /// </summary>
    private List<SocialPostData> GetAllGlobalPosts()
    {
        List<SocialPostData> allGlobalPosts = new List<SocialPostData>(remotePosts.posts);
        
        playerPosts.ForEach( post => allGlobalPosts.Add(post) );
        npcPosts.ForEach( post => allGlobalPosts.Add(post) );
        oldPosts.ForEach( post => allGlobalPosts.Add(post) );

        ProcessFeedPosts(allGlobalPosts);

        return allGlobalPosts;
    }

    private List<SocialPostData> GetAllPlayerPosts()
    {
        List<SocialPostData> allPlayerPosts 
                    = new List<SocialPostData>(playerPosts.Count + oldPosts.Count);
        
        playerPosts.ForEach(post => allPlayerPosts.Add(post));

        // oldPosts also holds NPC posts, so only archived posts of type PlayerPost are added to
        // the player's view.
        for (int i = 0; i < oldPosts.Count; i++)
        {
            if (oldPosts[i].PostType == SocialPostData.PostTypes.PlayerPost)
            {
                allPlayerPosts.Add(oldPosts[i]);
            }
        }

        ProcessFeedPosts(allPlayerPosts);

        return allPlayerPosts;
    }

    /// <summary>
    /// This returns the oldest PostTime among posts in the list that are not a GamePost, or 0 when
    /// there is none. The value is passed to GetGlobalFeedBefore to page further back.
    /// </summary>
    private uint GetOldestGlobalPostTime()
    {
        // Only the remote cache is read. Local lists do not affect how far back the next page
        // starts.
        List<SocialPostData> posts = remotePosts.posts;
        
        uint oldest = 0;
        bool found = false;
        // Locally generated posts can appear in the middle of the posts list,
        // and newer posts can be appended after older ones, so every remote post is checked.
        for (int i = posts.Count - 1; i >= 0; i--)
        {
			if (posts [i].PostType == SocialPostData.PostTypes.GamePost)
				continue;

			// The found flag lets the first eligible post set the value even though oldest starts
			// at 0. Example: times 500, 300 and 400 give 300.
			if (!found || posts [i].PostTime < oldest)
			{
				oldest = posts [i].PostTime;
				found = true;
			}
		}
        
        return oldest;
    }
    
    /// <summary>
    /// Ignored while the game is loading or when no NPCManager exists. In those cases lastPull
    /// stays as it was.
    /// </summary>
    private void OnGetGlobalFeedComplete(List<SocialPostData> posts)
    {
        if (GameManager.Instance.IsLoading)
            return;
        
        var npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
        if (npcMan == null)
        {
            return;
        }

        if (remotePosts != null)
        {
            // lastPull moves to now even when posts is null, so the next GetLatestPosts asks for
            // posts after this time.
            remotePosts.lastPull = gtTime.SecondsSince1970(false);
        }

        bool feedIsCurrentScreen = false;
        var uiMan = GameManager.Instance.GetGtComponent<UIManager>();
        if (uiMan != null)
        {
            feedIsCurrentScreen = uiMan.CurrentUIScreenName == "Feed";
        }

        if (posts != null)
        {
            // Keyed by Id. Dictionary.Add throws if one response repeats an Id.
            Dictionary<string, SocialPostData> serverPosts = new Dictionary<string, SocialPostData>();
            
            List<string> removedFriends = npcMan.RemovedFriends;
                            
            foreach (SocialPostData post in posts) 
            {
                if (post != null) 
                {
                    // Posts by removed friends are left out. When removedFriends is null, every
                    // non-null post is kept.
                    if (removedFriends != null && !removedFriends.Contains(post.AuthorId))
                    {
                        serverPosts.Add(post.Id, post);
                    } 
                    else if (removedFriends == null)
                    {
                        serverPosts.Add(post.Id, post);
                    }
                }
            }

            // Refresh this so we get likes so far
            if (remotePosts != null && remotePosts.posts != null) 
            {
                // Cached posts take the server's like fields and are then removed from
                // serverPosts, so whatever remains afterwards is new.
                for (int i = 0; i < remotePosts.posts.Count; i++) 
                {
                    SocialPostData localPost = remotePosts.posts [i];
                    if (localPost != null) 
                    {
                        SocialPostData serverPost = null;
                        if (serverPosts.TryGetValue (localPost.Id, out serverPost)) 
                        {
                            if (serverPost != null) 
                            {
                                localPost.LikesAwarded = serverPost.LikesAwarded;
                                localPost.IsLiked = serverPost.IsLiked;
                                localPost.FriendLikes = serverPost.FriendLikes;
                            }
                            serverPosts.Remove(localPost.Id);
                        }
                    }
                }
            }

            uint currentTime = gtTime.SecondsSince1970(false);
            
            // Add new posts
            foreach (var serverPost in serverPosts)
            {
                SocialPostData newPost = serverPost.Value;
                if (newPost != null && remotePosts != null && remotePosts.posts != null)
                {
                    remotePosts.posts.Add(newPost);
                    
                    // Only new posts that are still within their lifetime count as unread, and
                    // only while the feed screen is closed. Example: PostTime 1000 and LifeTime
                    // 600 count at time 1500 but not at 1700.
                    if(!feedIsCurrentScreen && newPost.PostTime + newPost.LifeTime > currentTime)
                        NumNewFriendPosts++;
                }
                else
                {
                    gtLogger.LogError(SaveDataKey, "remotePosts or remotePosts.posts is null in SocialNetwork for some reason.");
                }
            }
        }
            
        // Listeners get the merged, sorted list even when the response held no posts.
        if (OnGetPosts != null)
        {
            OnGetPosts(GetAllGlobalPosts());
        }

        if(!feedIsCurrentScreen && NumNewFriendPosts > 0)
        {
            BottomHUD.ShowButtonCallout("Feed");
        }
    }

    /// <summary>
    /// Works in place on the given list. It sorts by PostTime, newest first, and List.Sort is
    /// unstable, so posts with equal times have no fixed order.
    /// </summary>
    private void ProcessFeedPosts(List<SocialPostData> posts)
    {
        posts.Sort(
            (SocialPostData a, SocialPostData b)=>{ return b.PostTime.CompareTo(a.PostTime); }
        );

        List<SocialPostData> stickyPosts = new List<SocialPostData>();
        // Sticky posts are video posts with ForceTop that are not archived.
        foreach(SocialPostData post in posts){
            if(post.VideoData != null && !post.Archived && post.VideoData.ForceTop){
                stickyPosts.Add(post);
            }
        }

        stickyPosts.Sort(
            (SocialPostData a, SocialPostData b) => { return b.PostTime.CompareTo(a.PostTime); }
        );

        // Inserting at index 0 from the end of the sorted sticky list keeps them newest first.
        // Example: sticky times 900 and 700 end up as [900, 700, ...].
        for (int i = stickyPosts.Count - 1; i >= 0; i--)
        {
            SocialPostData spost = stickyPosts[i];
            if (posts.Contains(spost))
            {
                posts.Remove(spost);
            }
            posts.Insert(0, spost);
        }

        // Trimming happens after pinning, so sticky posts at the front survive the cut to
        // maxPosts.
        int surplus = posts.Count - maxPosts;
        if (surplus <= 0)
        {
            return;
        }

        while (posts.Count > maxPosts)
        {
            posts.RemoveAt(posts.Count - 1);
        }
    }
    
    /// <summary>
    /// Handles a batch of like messages. Each message needs liker_id, feed_item, liker_fame and
    /// liker_name in msg_data. Afterwards, one pending notification is built per liked post.
    /// </summary>
    private void ReceivedLikes(List<gtMessage> messages)
    {
        var postFameInfoToLikeCount = new Dictionary<FameManager.PostFameInfo, int>();
        var postFameInfoToLikerId = new Dictionary<FameManager.PostFameInfo, string>();
        var likerIdToName = new Dictionary<string, string>();
        var postFameInfoToOldLikes = new Dictionary<FameManager.PostFameInfo, double>();

        for (int idx = 0; idx < messages.Count; ++idx)
        {
            Dictionary<string, object> d = messages[idx].MsgData["msg_data"] as Dictionary<string, object>;
            object oLikerId = null;
            object oPostId = null;
            object oLikerFame = null;
            object oLikerName = null;
            if (!d.TryGetValue("liker_id", out oLikerId) ||
                !d.TryGetValue("feed_item", out oPostId) ||
                !d.TryGetValue("liker_fame", out oLikerFame) ||
                !d.TryGetValue("liker_name", out oLikerName))
            {
                gtLogger.LogWarning("socnet", "New like data does not contain required fields.");
                continue;
            }

            string likerId = oLikerId as string;
            string postId = oPostId as string;
            double likerFame = 0;
            string likerName = oLikerName as string;

            // liker_fame must arrive as a string. A non-string value makes the as-cast null,
            // TryParse fails, and the message is skipped.
            if (likerId == null || postId == null ||
                !Double.TryParse(oLikerFame as string, out likerFame) ||
                likerName == null)
            {
                gtLogger.LogWarning("socnet", "Data not formatted correctly");
                continue;
            }

            // Matches only the live playerPosts. Likes on posts already moved to oldPosts are
            // logged and dropped.
            LocalPostData post = playerPosts.Find(
                delegate(LocalPostData searchPost)
                {
                    return searchPost.Id == postId;
                }
            );

            if (post == null)
            {
                gtLogger.LogError("socnet", "No post for postId {0}", postId);
                continue;
            }

            FameManager.PostFameInfo postFameInfo = post.PostFameInfo;
            // The first liker in the batch gives the headshot and the name shown in the
            // notification.
            if (!postFameInfoToLikerId.ContainsKey(postFameInfo))
            {
                postFameInfoToLikerId[postFameInfo] = likerId;
                likerIdToName[likerId] = likerName;
            }

            if (!postFameInfoToLikeCount.ContainsKey(postFameInfo))
            {
                postFameInfoToLikeCount[postFameInfo] = 0;
            }

            if (!postFameInfoToOldLikes.ContainsKey(postFameInfo))
            {
                // Records likesAwarded as it was before this batch's first FriendLikedPost call
                // for that post, so the notification can compare old and new values.
                postFameInfoToOldLikes[postFameInfo] = postFameInfo.likesAwarded;
            }

            postFameInfoToLikeCount[postFameInfo]++;
            fameManager.FriendLikedPost(post, likerFame);
        }
        
        foreach (var postFameLikerPair in postFameInfoToLikerId) {
            string displayedName = likerIdToName[postFameLikerPair.Value];
            int numLikes = postFameInfoToLikeCount[postFameLikerPair.Key];
            // Example: 1 like shows "Name liked your post!", and 3 likes show "3 friends liked
            // your post!".
            if (numLikes > 1) {
                displayedName = string.Format("{0} friends", numLikes);
            }

            var notificationData = new FameManager.NotificationData();
            notificationData.headshotId = postFameLikerPair.Value;
            notificationData.contentText = string.Format("{0} liked your post!", displayedName);
            notificationData.oldLikes = postFameInfoToOldLikes[postFameLikerPair.Key];
            
            // Overwrites any earlier pending notification that has not been shown on the same fame
            // info.
            postFameLikerPair.Key.pendingNotification = notificationData;
        }
    }
    
    #region Load/Save Data
    
    /// <summary>
    /// The version defaults to 1 when the save has no META entry.
    /// </summary>
    private void Load(Dictionary<string, object> data)
    {
        int version = 1;
        object value = null;
        if (data.TryGetValue("META", out value)) {
            Dictionary<string, object> metaData = value as Dictionary<string, object>;
            if (metaData.ContainsKey("Version")) {
                version = Convert.ToInt32(metaData["Version"]);
            }
        }

        // Each list is replaced only when its key holds a list. Otherwise the empty list set at
        // field initialization stays.
        DeserializePosts(data, SaveDataNpcPostsKey, ref npcPosts);
        DeserializePosts(data, SaveDataPlayerPostsKey, ref playerPosts);
        DeserializePosts(data, SaveDataOldPostsKey, ref oldPosts);
        // A version 2 save that lacks the feed key is logged and reseeded with the current, empty
        // feed.
        if (version >= 2)
        {
            if (data.ContainsKey(SaveDataRemotePostsDataKey))
            {
              Dictionary<string, object> remotePostsData = data[SaveDataRemotePostsDataKey] as Dictionary<string, object>;
              if (remotePostsData == null)
              {
                  gtLogger.LogError("social network", "Remote Posts Data not formatted properly!");
              }
              else
              {
                  remotePosts.Deserialize(remotePostsData);
              }
            }
            else
            {
                gtLogger.LogError("social network", "Remote Posts Data key not found!");
                saveFile.AddToSave(SaveDataRemotePostsDataKey, remotePosts.Serialize(gtTime.SecondsSince1970(false)));

            }
        }
        else
        {
            // Version 1 saves have no feed data, so the key is added for later UpdateInSave calls.
            saveFile.AddToSave(SaveDataRemotePostsDataKey, remotePosts.Serialize(gtTime.SecondsSince1970(false)));
        }

        value = null;
        // A missing value restarts the throttle clock at now, which delays the first like upload
        // by UploadPostsFamePeriod.
        if (data.TryGetValue(SaveDataLastLikeUploadKey, out value)) {
            lastPostLikesUploadTime = Convert.ToUInt32(value);
        }
        else {
            lastPostLikesUploadTime = gtTime.SecondsSince1970(false);
        }
    }

    /// <summary>
    /// Writes every list and the feed into saveFile. It runs before each save and after each post
    /// upload succeeds. Only oldPosts is pruned here.
    /// </summary>
    private void UpdateSave()
    {
        uint currentTime = gtTime.SecondsSince1970(false);
        
        List<object> serializedData = new List<object>(npcPosts.Count);
        npcPosts.ForEach( post => serializedData.Add(post.Serialize()) );
        saveFile.UpdateInSave(SaveDataNpcPostsKey, serializedData, false);
        
        serializedData = new List<object>(playerPosts.Count);
        playerPosts.ForEach( post => serializedData.Add(post.Serialize()) );
        saveFile.UpdateInSave(SaveDataPlayerPostsKey, serializedData, false);
        
        uint clientPostTTL = ClientPostTTL;
        serializedData = new List<object>(oldPosts.Count);
        
        for (int i = 0; i < oldPosts.Count; i++)
        {
            LocalPostData post = oldPosts[i];
            string selfieFullPath = null;
            
            if (!string.IsNullOrEmpty(post.PostImageURL))
            {
                // The path is built before the expiry check so that an expired post's selfie file
                // can be deleted.
                selfieFullPath = Path.Combine(SelfieCache.GetPlayerSelfieSavePath(), post.PostImageURL);
            }
            
            if (post.PostTime + post.LifeTime + clientPostTTL > currentTime)
            {
                serializedData.Add(post.Serialize());
            }
            else
            {
                // The post is removed while iterating. Stepping i back keeps the index on the
                // element that shifted down.
                oldPosts.RemoveAt(i);
                i--;
                
                if (!string.IsNullOrEmpty(post.PostImageURL) && File.Exists(selfieFullPath))
                {
                    File.Delete(selfieFullPath);
                }
            }
        }
        
        saveFile.UpdateInSave(SaveDataOldPostsKey, serializedData, false);
        saveFile.UpdateInSave(SaveDataRemotePostsDataKey, 
            remotePosts.Serialize(currentTime), false);
        saveFile.UpdateInSave(SaveDataLastLikeUploadKey, lastPostLikesUploadTime, false);
    }

    /// <summary>
    /// Returns true when the data is finalized and registered for the bucket. Dirty is read before
    /// DoFinalize, and the result is passed to RegisterSaveData as forceLocal.
    /// </summary>
    private bool OnSaveTriggered(string bucket)
    {
        UpdateSave();

        if (saveFile != null)
        {
            bool forceLocal = saveFile.Dirty;
            if (saveFile.DoFinalize())
            {
                saveMan.RegisterSaveData(saveFile, bucket, forceLocal);
                return true;
            }
        }

        gtLogger.LogError(SaveDataKey, "Failed to finalize save data!");
        return false;
    }

    /// <summary>
    /// A missing key or a non-list value is logged, and the caller's list stays as it was.
    /// Otherwise the list is replaced, and entries that are not dictionaries are skipped, so it can
    /// come back shorter than the saved data.
    /// </summary>
    private static void DeserializePosts<T>(Dictionary<string, object> data, string key, ref List<T> listToAdd) where T : SocialPostData, new()
    {
        // Fill data passed in
        object value = null;
        if (!data.TryGetValue(key, out value))
        {
            gtLogger.LogError("socnet", "Key \"{0}\" does not exists in data!", key);
            return;
        }

        List<object> data_list = value as List<object>;
        if (data_list == null)
        {
            gtLogger.LogError("socnet", "Invalid data format for key \"{0}\"!", key);
            return;
        }

        listToAdd = new List<T>(data_list.Count);
        for (int i = 0; i < data_list.Count; ++i)
        {
            Dictionary<string, object> d = data_list[i] as Dictionary<string, object>;
            if (d == null)
            {
                gtLogger.LogError("socnet", "Error parsing post data data entry: {0} for key \"{1}\"", i, key);
                continue;
            }

            T post = new T();
            post.Deserialize(d);
            listToAdd.Add(post);
        }
    }

    #endregion
    #region Hardcoded (for now) Newsfeed Data

    /// <summary>
    /// Prefers a same-named TextAsset from the asset bundles and falls back to the serialized one.
    /// Row 0 is the header row, and logged row numbers start at 1.
    /// </summary>
    private void LoadNewsItems()
    {
        if (NewsCSV == null) {
            gtLogger.LogError("socnet", "The NewsCSV is null. Please attach a csv to the SocialNetwork prefab");
            return;
        }
        TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>(NewsCSV.name);
        if (!csv)
        {
            csv = NewsCSV;
        }
        newsItems = new List<SocialPostData>();
        List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(csv);
        for (int i = 1; i < rows.Count; ++i)
        {
            SocialPostData newsItem = GetNewsDataFromRow(rows[i]);

            if (newsItem != null)
            {
                newsItems.Add(newsItem);
            }
            else { 
                gtLogger.LogError("socnet", "There was an issue parsing news data on row {0} of the csv file.", i + 1);
            }
        }

    }

    /// <summary>
    /// Loaded the same way as news. Rows that fail to parse are logged and skipped. A repeated
    /// unique_id throws from Dictionary.Add.
    /// </summary>
    private void LoadVideoPosts() {

        if (videoPostCsv == null) {
            gtLogger.LogError("socnet", "The videoPostCsv is null. Please attach a csv to the SocialNetwork prefab");
            return;
        }
        TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>(videoPostCsv.name);
        if (!csv) {
            csv = videoPostCsv;
        }

        videoPostList = new Dictionary<string, VideoPostData>();
        List<List<string>> rows = gtCSV.GetCSVDataFromTextAsset(csv);
        for (int i = 1; i < rows.Count; ++i) {
            VideoPostData videoData = GetVideoDataFromRow(rows[i]);

            if (videoData != null) {
                videoPostList.Add(videoData.VideoId, videoData);
            }
            else {
                gtLogger.LogError("socnet", "There was an issue parsing news data on row {0} of the csv file.", i + 1);
            }
        }
    }

    /**
     * unique_id,skippable,button_text,life,force_top,npc_author_id,body,notification_text,check_platform
    **/
    private VideoPostData GetVideoDataFromRow(List<string> csvRow) {
        // unique_id, life and npc_author_id are required and a row missing any of them is
        // rejected. The other columns fall back to defaults with a warning.
        string id = GetCsvCell(csvRow, 0);
        if (String.IsNullOrEmpty(id)) {
            gtLogger.LogError("socnet", "Video data has a blank unique_id.");
            return null;
        }

        bool skippable = false;
        if (!Boolean.TryParse(GetCsvCell(csvRow, 1), out skippable)) {
            gtLogger.LogWarning("socnet", "Video {0} has a blank skippable field. Defaulting to true.", id);
        }

        string call2act = GetCsvCell(csvRow, 2);

        // Both a blank and a non-numeric life reject the row.
        int life = 0;
        if (!Int32.TryParse(GetCsvCell(csvRow, 3), out life))
        {
            gtLogger.LogWarning("socnet", "Video {0} has a blank life. Not adding video to list!", id);
            return null;
        }

        bool stickyPost = false;
        if (!Boolean.TryParse(GetCsvCell(csvRow, 4), out stickyPost))
        {
            gtLogger.LogWarning("socnet", "Video {0} has a blank force_top defaulting to false.", id);
        }

        string npcId = GetCsvCell(csvRow, 5);
        if (String.IsNullOrEmpty(npcId))
        {
            gtLogger.LogError("socnet", "Video {0} has a blank npc id.", id);
            return null;
        }

        string body = GetCsvCell(csvRow, 6);
        if (String.IsNullOrEmpty(body)) {
            gtLogger.LogWarning("socnet", "Video {0} has a blank body text.", id);
        }

        string notificationText = GetCsvCell(csvRow, 7);
        if (String.IsNullOrEmpty(notificationText)) {
            gtLogger.LogWarning("socnet", "Video {0} has a blank notification text.", id);
        }

        bool checkPlatform = false;
        if(!Boolean.TryParse(GetCsvCell(csvRow, 8), out checkPlatform))
        {
            gtLogger.LogWarning("socnet", "Video {0} has a blank cjeck platform defaulting to false.", id);
        }

        VideoPostData data = new VideoPostData(id, skippable, call2act, life, stickyPost, npcId, body, notificationText, checkPlatform);

        return data;
    }

    /// <summary>
    /// Columns: 0 id, 1 title, 2 text, 3 start, 4 end, 5 image, 6 image height, 7 video id, 8 link,
    /// 9 display link, 10 lower text, 11 featured, 12 gender, 13 level, 14 default-to-news, 15 to
    /// 18 tracking strings. Start and end are seconds since 1970.
    /// </summary>
    private SocialPostData GetNewsDataFromRow(List<string> csvRow)
    {

        string uniqueId = GetCsvCell(csvRow, 0);
        if(String.IsNullOrEmpty(uniqueId))
        {
            gtLogger.LogError("socnet", "News data has a blank unique_id.");
            return null;
        }

        SocialPostData newsItem = new SocialPostData();
        newsItem.Id = uniqueId;

        uint startTime = 0;
        uint.TryParse(GetCsvCell(csvRow, 3), out startTime);
        // A blank start or end is logged, but the row is still kept.
        if (startTime == 0)
        {
            gtLogger.LogError("socnet", "News {0} has a blank startTime.", uniqueId);
        }
        newsItem.PostTime = startTime;

        uint endTime = 0;
        uint.TryParse(GetCsvCell(csvRow, 4), out endTime);
        if (endTime == 0)
        {
            gtLogger.LogError("socnet", "News {0} has a blank endTime.", uniqueId);
        }
        // Computed in uint and then cast. Example: start 1000 and end 4600 give 3600, while a
        // blank end of 0 with start 1000 gives -1000.
        newsItem.LifeTime = (int)(endTime - newsItem.PostTime);

        string videoId = GetCsvCell(csvRow, 7);

        // Video rows take the NPC id as title and the video body as text, and columns 1, 2, 5, 6
        // and 8 to 11 are not read. An unknown video id leaves VideoData, title and text unset.
        if (!string.IsNullOrEmpty(videoId))
        {
            newsItem.VideoData = GetVideoPost(videoId);
            if (newsItem.VideoData != null)
            {
                newsItem.MessageTitle = newsItem.VideoData.NpcId;
                newsItem.PostText     = newsItem.VideoData.BodyText;
            }
        }
        else
        {
            newsItem.MessageTitle = GetCsvCell(csvRow, 1);
            if (string.IsNullOrEmpty(newsItem.MessageTitle)) {
                gtLogger.LogError("socnet", "News {0} has a blank title.", uniqueId);
            }

            newsItem.PostText = GetCsvCell(csvRow, 2);
            if (string.IsNullOrEmpty(newsItem.PostText)) {
                gtLogger.LogError("socnet", "News {0} has a blank displayText.", uniqueId);
            }

            newsItem.PostImageURL = GetCsvCell(csvRow, 5);
            int imageHeight = 0;
            int.TryParse(GetCsvCell(csvRow, 6), out imageHeight);
            newsItem.NewsItemHeight = imageHeight;

            newsItem.ExternalLink = GetCsvCell(csvRow, 8);
            if (!string.IsNullOrEmpty(newsItem.ExternalLink))
            {
                newsItem.DisplayLink = GetCsvCell(csvRow, 9);
                if (string.IsNullOrEmpty(newsItem.DisplayLink)) {
                    gtLogger.LogError("socnet", "News {0} has a blank displayLink.", uniqueId);
                }

                newsItem.SecondaryText = GetCsvCell(csvRow, 10);
                
                if (string.IsNullOrEmpty(newsItem.SecondaryText)) {
                    gtLogger.LogWarning("socnet", "News {0} has a blank lowerBodyText.", uniqueId);
                }
            }

            bool isFeaturedNewsItem = false;
            bool.TryParse(GetCsvCell(csvRow, 11), out isFeaturedNewsItem);
            newsItem.IsFeaturedNewsItem = isFeaturedNewsItem;
        }

        int showToGender = 0;
        int.TryParse(GetCsvCell(csvRow, 12), out showToGender);
        newsItem.ShowToGender = showToGender;

        int levelReq = 1;
        int.TryParse(GetCsvCell(csvRow, 13), out levelReq);
        newsItem.LevelRequirement = levelReq;

        bool defaultToNews = true;
        bool.TryParse(GetCsvCell(csvRow, 14), out defaultToNews);
        newsItem.DefaultToNews = defaultToNews;

        newsItem.SeenSt2 = GetCsvCell(csvRow, 15);
        newsItem.SeenNVal = GetCsvCell(csvRow, 16);

        newsItem.ClickedSt2 = GetCsvCell(csvRow, 17);
        newsItem.ClickedNVal = GetCsvCell(csvRow, 18);

        newsItem.PostType = SocialPostData.PostTypes.NewsMessage;

		// Counts as new while now lies in [start, end) and the variable named by the id is still
		// 0. Example: start 100, end 200 and now 150 are counted.
		if (startTime <= gtTime.SecondsSince1970 (false)  && gtTime.SecondsSince1970 (false) < endTime  && variableTable.GetValue (uniqueId) == 0) {
			NumNewNewsItems++;
		}

        return newsItem;
    }

    /// <summary>
    /// Short rows read missing cells as empty strings instead of throwing.
    /// </summary>
    private string GetCsvCell(List<string> csvLine, int index)
    {
        if (index < csvLine.Count)
        {
            return csvLine[index];
        }
        return string.Empty;
    }

    #endregion
    #region Player Post Upload
    
    private bool ShouldUploadPlayerPosts()
    {
        return !KillSwitchManager.IsKilled("social_post_upload");
    }

    /// <summary>
    /// Starts the coroutine only when none is running and the queue has work. A running coroutine
    /// picks up posts queued meanwhile.
    /// </summary>
    private void UploadPlayerPosts()
    {
        if (uploadPostCoroutine == null && pendingUploadPosts.Count > 0)
        {
            uploadPostCoroutine = StartCoroutine(UploadPlayerPostsCoroutine());
        }
    }
    
    /// <summary>
    /// Uploads one post at a time, waiting for each server callback before the next. Posts skipped
    /// or cleared here keep an empty Id and are queued again at the next launch.
    /// </summary>
    private IEnumerator UploadPlayerPostsCoroutine()
    {
        while (pendingUploadPosts.Count > 0)
        {
            if (!ShouldUploadPlayerPosts())
            {
                // When the kill switch turns on mid-run, everything still queued is discarded for
                // this session.
                pendingUploadPosts.Clear();
                break;
            }
            
            LocalPostData post = pendingUploadPosts.Dequeue();
            
            byte[] imageData = null;
            
            if (!string.IsNullOrEmpty(post.PostImageURL))
            {
                string fullPath = Path.Combine(SelfieCache.GetPlayerSelfieSavePath(), post.PostImageURL);
                
                if (!File.Exists(fullPath))
                {
                    gtLogger.LogError("socnet", "Player post has selfie, but the file does not exist.");
                    // A post whose selfie file is missing is skipped without being queued again
                    // this session.
                    continue;
                }
                
                imageData = File.ReadAllBytes(fullPath);
            }
            
            bool isComplete = false;
            
            // The callback ends the wait whether or not the upload worked. A null serverCopy
            // leaves the post without an Id.
            server.MakePost(player.PlayerId, post, imageData,
                delegate(SocialPostData serverCopy)
                {
                    isComplete = true;
                    
                    if (serverCopy != null)
                    {
                        post.Id = serverCopy.Id;
                        
                        if (!likesUpdatedPosts.Contains(post))
                        {
                            likesUpdatedPosts.Add(post);
                        }
                        
                        // Saves right away so the new Id persists and the post is not uploaded
                        // again at the next launch.
                        UpdateSave();
                    }
                }
            );

            while (!isComplete)
                yield return null;
        }

        // Cleared so that a later UploadPlayerPosts call can start a new run.
        uploadPostCoroutine = null;
        yield return null;
    }

    /// <summary>
    /// Sends accumulated like counts at most once per UploadPostsFamePeriod. Each entry has post_id
    /// and like_count, and the batch is posted to /mass_like/ plus the player id. The response is
    /// only logged.
    /// </summary>
    private void UploadPostsLikes(uint currentTime)
    {
        if (likesUpdatedPosts.Count == 0)
            return;

        // Example: if the last upload was at 1000, the next one can go at 1060 or later.
        if (currentTime < lastPostLikesUploadTime + UploadPostsFamePeriod)
            return;
        
        lastPostLikesUploadTime = currentTime;
        
        // Posts without a server Id, or with no likes yet, are left out of this batch and stay in
        // the list for a later period.
        Predicate<LocalPostData> pred = obj => {
            return (!String.IsNullOrEmpty(obj.Id) && obj.LikesAwarded > 0);
        };
        
        var feed_data = new List<Dictionary<string, object>>(likesUpdatedPosts.Count);
        
        for (int i = 0; i < likesUpdatedPosts.Count; i++)
        {
            LocalPostData post = likesUpdatedPosts[i];
            
            if (pred(post))
            {
                feed_data.Add(new Dictionary<string, object>
                {
                    { "post_id", post.Id },
                    { "like_count", (long) post.LikesAwarded }
                });
            }
        }
        
        gtRequest request = gtRequest.GetRequestGameObject("UploadPostsFame");
        request.Init(-1.0f, true, true);
        request.SetEndpoint(String.Format("/mass_like/{0}", player.PlayerId), false);
        request.BodyData = Json.Serialize(new Dictionary<string, object>
        {
            { "feed_data", feed_data }
        }, false);
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete = delegate(gtResponse response)
        {
            if (response.StatusCode == 200)
            {
                gtLogger.LogSuccess("fame", "Upload likes success!");
            }
            else
            {
                gtLogger.LogError("fame", "Failed to upload likes: " + response.ResponseString);
            }
        };
        request.Send(SaltMassLike);

        // Sent posts are removed as soon as the request goes out, not when it succeeds. A failed
        // upload is logged and those counts are not resent unless the post is added to the list
        // again.
        likesUpdatedPosts.RemoveAll(pred);
    }

    #endregion
}
