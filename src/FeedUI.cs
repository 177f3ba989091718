/*
 * Drives a scrolling social feed screen. Picking a filter runs SetFeedFilter, which starts the
 * WaitForGetPosts coroutine. That coroutine asks SocialNetwork for posts, polls postsFromServer
 * (filled by the OnGetPosts event), compares the result with the posts shown before, and then
 * rebuilds loadedPosts through FillFeed. The scroller's item-creator methods (GetCount,
 * GetItemSize, GetItemIdentifier, ConfigureItem) read loadedPosts, so that list must change only
 * between container refreshes. Pulls past the top or bottom, tracked in OnScrollValueChanged
 * through feedState, arm a refresh or a load of older posts, and OnDragEnd starts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellaNo;
using pellaNo.UI;

public class FeedUI : UISceneScreen, gtScrollRectItemCreator
{
    /// <summary>
    /// Pool keys. Start registers them with the scroller, and GetItemString returns them, so each
    /// post's identifier picks one of these three prefab pools.
    /// </summary>
    private const string feedItem = "feedItem";
    private const string selfieItem = "selfieItem";
    private const string videoItem = "videoItem";

    /// <summary>
    /// The home callout uses the first size for counts of 1 to 9 and the second for the "9+" label
    /// shown for 10 or more.
    /// </summary>
    [SerializeField] private int calloutFontSize1To9 = 30;
    [SerializeField] private int calloutFontSize10Plus = 25;

    private SocialNetwork socialNetwork;

    /// <summary>
    /// Starts at the enum's default value. SetFeedFilter reloads only when the new filter differs
    /// from this or is forced, and noFeedMessages is indexed by its integer value.
    /// </summary>
    private SocialNetwork.FeedFilter currentFilter;

    /// <summary>
    /// Pixel distances past the top or bottom edge. The first starts showing the pull hint. The
    /// second arms the refresh or load-more on release. Hint alpha ramps linearly across the
    /// 70-pixel gap between them.
    /// </summary>
    private readonly float dragStartThreshold = 30;
    private readonly float dragRefreshThreshold = 100;
    private bool draggingScroller;

    /// <summary>
    /// Dragging states mean a pull has passed dragRefreshThreshold and will trigger a fetch on
    /// release. Waiting states mean a request is in flight. The field starts as Unitialized, and
    /// OnScrollValueChanged ignores scrolling until it changes.
    /// </summary>
    private enum FeedState { Unitialized, Filled, Empty, DraggingForNew, DraggingForOld, WaitingForNew, WaitingForOld }
    private FeedState feedState;
    /// <summary>
    /// State to return to when the user backs a pull off below the refresh threshold without
    /// releasing.
    /// </summary>
    private FeedState prevFeedState;

    /// <summary>
    /// Written by the OnGetPosts event handler and polled by WaitForGetPosts. It is set back to
    /// null after each wait or cancel so that a later wait does not treat an old response as new.
    /// </summary>
    private List<SocialPostData> postsFromServer;

    /// <summary>
    /// Handle of the running WaitForGetPosts coroutine. It is kept so that a new fetch or the news
    /// filter can stop it, and it is null when nothing is waiting.
    /// </summary>
    private IEnumerator waitingForPosts;
    private enum GetFeedType { Refresh, More, Initialize }

    /// <summary>
    /// Posts that passed FillFeed's checks, in display order. Item indices from the scroller index
    /// into this list.
    /// </summary>
    private List<SocialPostData> loadedPosts;
    /// <summary>
    /// Indexed by the integer value of currentFilter, so every filter that can show an empty feed
    /// must map to an index from 0 to 2.
    /// </summary>
    private readonly string[] noFeedMessages =
    {
        "No posts yet. Add friends on Facebook to see their posts!",
        "No posts yet. Post a selfie to start filling your feed!",
        "No news right now. Check back soon for the latest Kendall & Kylie news!"
    };

    [SerializeField] private SocialPost postPrefab;
    [SerializeField] private SocialPost imagePostPrefab;
    [SerializeField] private SocialPost videoPostPrefab;
    [SerializeField] private gtScrollRect feedScroller;
    [SerializeField] private gtUIText noFeedText;
    [SerializeField] private gtUIText refreshText;
    [SerializeField] private gtUIText moreText;
    [SerializeField] private GameObject feedContainer;
    [SerializeField] private gtToggle newsButton;
    [SerializeField] private GameObject newsCallout;
    [SerializeField] private GameObject homeCallout;
    [SerializeField] private gtUIText homeCalloutText;
    [SerializeField] private TweenPositionTransforms feedTween;

    /// <summary>
    /// Set in Start when the screen opens straight to news. It keeps the global-filter branch from
    /// clearing the friend post count until the news filter has been handled once.
    /// </summary>
    private bool openToNewsFeed;
    /// <summary>
    /// Post to scroll to once the feed has loaded. It is handed in through HandleUIOpenEvent and
    /// cleared by FindPost when a match is found.
    /// </summary>
    private LocalPostData specificLocPostData;

    /// <summary>
    /// One hidden instance per post type, created lazily by GetItemObject and used only as a
    /// template for measuring item heights.
    /// </summary>
    private SocialPost postInst;
    private SocialPost imagePostInst;
    private SocialPost videoPostInst;
    
    private Player player;
    private SocialManager socialMan;

    public override string ScreenName
    {
        get
        {
            return "Feed";
        }
    }

    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        Shutdown();
    }

    /// <summary>
    /// Stores the post passed in when the screen opens so that WaitForGetPosts can jump to it after
    /// the first load. Any data that is not a LocalPostData leaves the field null and is only
    /// logged.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        base.HandleUIOpenEvent(data);

        if (data != null)
        {
            // LocalPostData handling
            this.specificLocPostData = data as LocalPostData;
            if (this.specificLocPostData == null)
            {
                gtLogger.Log("failed to load LocalPostData");
            }
        }
        else
        {
            gtLogger.Log("No data recieved");
        }
    }

    /// <summary>
    /// Find the specific post in the list and jump to it.
    /// </summary>
    private void FindPost()
    {
        // Sums the heights of every item above the target and scrolls the content up by that
        // amount. Items are compared with ==. If nothing matches, the sum covers every item and
        // the target stays set for the next load.
        if (this.loadedPosts == null)
        {
            gtCrittercism.LogHandledException("FeedUI.FindPost - loadedPosts was null");
            return;
        }
        float height = 0f;
        for (int i = 0; i < loadedPosts.Count; i++)
        {
            SocialPostData loaded = loadedPosts[i];
            if (loaded == this.specificLocPostData)
            {
                this.specificLocPostData = null;
                break;
            }
            height += GetItemSize(i).y;
        }

        feedScroller.content.localPosition = new Vector3(feedScroller.content.localPosition.x, feedScroller.content.localPosition.y + height);
    }

    /// <summary>
    /// Another canvas screen may have replaced the bottom HUD's OK handler, so it is rebound to
    /// this screen's back action when that screen closes.
    /// </summary>
    public override void OnUICanvasScreenClosed(string canvasScreenName)
    {
        base.OnUICanvasScreenClosed(canvasScreenName);
        UpdateBottomHudOkButton();
    }

    /// <summary>
    /// Restores multi-touch, which Start turns off, and asks the ad manager to show its ad when the
    /// feed closes.
    /// </summary>
    protected override void Shutdown()
    {
        base.Shutdown();
        GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
        Input.multiTouchEnabled = true;
    }


    /// <summary>
    /// Handles the filter buttons by lowercase name ("global", "me" or "news"). Any other value,
    /// including null or empty, is only logged.
    /// </summary>
    public void OnFeedFilterClicked(string filter)
    {
        if (socialNetwork == null)
        {
            socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        }

        if (!string.IsNullOrEmpty(filter))
        {
            filter = filter.ToLower();
            switch (filter)
            {
                case "global":
                    // The refresh label is shown at full opacity and added to the container as a
                    // leading rect so that the "Getting Posts..." message has room above the list
                    // while the load runs.
                    refreshText.Alpha = 1;
                    SetFeedFilter(SocialNetwork.FeedFilter.Global);
                    feedScroller.RefreshContainer(new RectTransform[] {refreshText.GetComponent<RectTransform>()});
                    refreshText.gameObject.SetActive(true);
                    // Viewing the global feed counts as reading friend posts, unless the screen
                    // just opened to news. In that case Start has already set up the callout, and
                    // the count is kept.
                    if (!openToNewsFeed)
                    {
                        socialNetwork.NumNewFriendPosts = 0;
                        homeCallout.SetActive(false);
                    }
                    break;
                case "me":
                    refreshText.Alpha = 1;
                    SetFeedFilter(SocialNetwork.FeedFilter.Me);
                    feedScroller.RefreshContainer(new RectTransform[]{ refreshText.GetComponent<RectTransform>() });
                    refreshText.gameObject.SetActive(true);
                    break;
                case "news":
                    // The news feed is drawn from socialNetwork.NewsItems below, not fetched
                    // through the coroutine, so any pending fetch is stopped and the refresh label
                    // hidden.
                    if (waitingForPosts != null)
                    {
                        StopCoroutine(waitingForPosts);
                    }
                    newsCallout.SetActive(false);
                    refreshText.Alpha = 0;
                    SetFeedFilter(SocialNetwork.FeedFilter.News);
                    noFeedText.text = noFeedMessages[(int)currentFilter];
                    refreshText.gameObject.SetActive(false);
                    feedScroller.RefreshContainer();

                    VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
                    bool sentEvent = false;
                    // Marks each news post that is currently live and not yet seen as seen in the
                    // variable table. At most one analytics event is sent per visit, for the first
                    // featured post among them. Example: PostTime 1000, LifeTime 500 and a current
                    // time of 1200 pass the time checks, but 1600 fails them.
                    foreach (SocialPostData post in socialNetwork.NewsItems)
                    {
                        if (post == null)
                        {
                            gtCrittercism.LogHandledException("FeedUI.OnFeedFilterClicked - data was null");
                            continue;
                        }

                        if (post.PostTime <= gtTime.SecondsSince1970() && 
                            (ulong)gtTime.SecondsSince1970() < ((ulong)post.PostTime + (ulong)post.LifeTime) &&
                            vt.GetValue(post.Id) == 0)
                        {
                            vt.SetValue(post.Id, 1);

                            if (!sentEvent && post.IsFeaturedNewsItem)
                            {
                                // An empty category falls back to "BRAND". An empty counter name
                                // falls back to "featurenews_viewed", and that counter is
                                // incremented before it is logged.
                                string category = string.IsNullOrEmpty(post.SeenSt2) ? "BRAND" : post.SeenSt2;
                                string variableName = string.IsNullOrEmpty(post.SeenNVal) ? "featurenews_viewed" : post.SeenNVal;
                                vt.SetValue(variableName, vt.GetValue(variableName) + 1);

                                AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                                Dictionary<string, object> data = new Dictionary<string, object>();
                                am.AddPlayerData(data);
                                am.LogEvent(
                                    variableName,
                                    "ECO", 
                                    category, 
                                    null,
                                    GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,
                                    vt.GetValue("usw_views"),
                                    data);

                                sentEvent = true;
                            }
                        }
                    }
                    // Opening the news tab clears its unread count and ends the opened-to-news
                    // mode, so later global selections reset the friend count again.
                    socialNetwork.NumNewNewsItems = 0;
                    openToNewsFeed = false;
                    break;
                default:
                    gtLogger.LogWarning("Trying to use invalid feed filter: " + filter);
                    break;
            }
        }
        else
        {
            gtLogger.LogWarning("Trying to use invalid feed filter: " + filter);
        }
    }

    /// <summary>
    /// Before anything else, calls the Android utility's image share callback when that utility
    /// exists. It reloads only when the filter changes or force is set: it clears the feed, jumps
    /// to the top (a normalized y of 1), stops momentum, and sets DraggingForNew so that
    /// GetNewestPosts accepts the request as a clean refresh.
    /// </summary>
    public void SetFeedFilter(SocialNetwork.FeedFilter filter, bool force = false)
    {
        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.CallImageShareCallback();
        }
        if (filter != currentFilter || force)
        {
            ClearFeed();
            feedScroller.normalizedPosition = new Vector2(feedScroller.normalizedPosition.x, 1f);
            feedScroller.velocity = Vector2.zero;
            currentFilter = filter;
            feedState = FeedState.DraggingForNew;
            StartWaitingForPosts(true, GetFeedType.Initialize);
        }
    }

    /// <summary>
    /// Subscribes to post deliveries and registers the three prefab pools before any filter can
    /// start a load. The pools must exist before the scroller builds items.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        socialNetwork.OnGetPosts += OnGetPostsFromServer;
        player = GameManager.Instance.GetGtComponent<Player>();
        socialMan = GameManager.Instance.GetGtComponent<SocialManager>();

        GameManager.Instance.GetGtComponent<NPCManager>().UpdateSocialFriends(false);
        UpdateBottomHudOkButton();

        Dictionary<string, GameObject> itemLookup = new Dictionary<string, GameObject>();
        itemLookup.Add(feedItem, postPrefab.gameObject);
        itemLookup.Add(selfieItem, imagePostPrefab.gameObject);
        itemLookup.Add(videoItem, videoPostPrefab.gameObject);
        feedScroller.SetItemPools(itemLookup);

        // Stays true only if every news item is within the player's level and marked
        // DefaultToNews. An empty news list leaves it true.
        bool lowLevelNewsOnly = true;
        foreach (SocialPostData news in socialNetwork.NewsItems)
        {
            if (news.LevelRequirement > player.Data.CurrentLevel ||
                !news.DefaultToNews)
            {
                lowLevelNewsOnly = false;
                break;
            }
        }

        // Opens on the news tab by switching its toggle on, instead of loading the global feed.
        // Friend posts still get a counter on the home tab. Example: 12 new posts show "9+" at the
        // smaller font, while 4 shows "4".
        if (socialNetwork.NumNewNewsItems > 0 && socialNetwork.OpenFeedFromHud && lowLevelNewsOnly)
        {
            if (socialNetwork.NumNewFriendPosts > 0)
            {
                homeCallout.SetActive(true);
                if (socialNetwork.NumNewFriendPosts > 9)
                {
                    homeCalloutText.fontSize = calloutFontSize10Plus;
                    homeCalloutText.SetText("9+");
                }
                else
                {
                    homeCalloutText.fontSize = calloutFontSize1To9;
                    homeCalloutText.SetText(socialNetwork.NumNewFriendPosts.ToString());
                }
            }

            openToNewsFeed = true;
            newsButton.isOn = true;
        }
        else
        {
            // Forced so that the first load runs even if currentFilter already equals Global by
            // default.
            SetFeedFilter(SocialNetwork.FeedFilter.Global, true);

            //User is opening main feed UI, we should reset the friend post count
            socialNetwork.NumNewFriendPosts = 0;
            homeCallout.SetActive(false);

            if (socialNetwork.NumNewNewsItems > 0)
            {
                newsCallout.SetActive(true);
            }
        }
        
        // Multi-touch stays off while the feed is open. Shutdown turns it back on.
        socialNetwork.OpenFeedFromHud = true;
        Input.multiTouchEnabled = false;
    }

    /// <summary>
    /// Unsubscribes from post deliveries so that the destroyed screen is no longer called, and
    /// resets the bottom HUD OK button to its inactive settings.
    /// </summary>
    private void OnDestroy()
    {
        if (socialNetwork == null)
        {
            socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        }

        if (socialNetwork != null)
        {
            socialNetwork.OnGetPosts -= OnGetPostsFromServer;
        }

        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
    }

    /// <summary>
    /// Binds the bottom HUD OK button to OnBackClicked. The handler's extra parameters match the
    /// HUD's callback signature and are ignored.
    /// </summary>
    private void UpdateBottomHudOkButton()
    {
        BottomHUD.BottomHubButtonPressed okPressed = OnBackClicked;
        BottomHUD.UpdateOkButton(
            true,
            "OK",
            0,
            0,
            0,
            null,
            okPressed,
            false);
    }

    public override void AndroidClose()
    {
        this.OnBackClicked();
    }
    private void OnBackClicked(
        bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null,
        string openingScreen = "") {

        HandleUICloseEvent();
    }

    public void OnDragBegin()
    {
        draggingScroller = true;
    }

    /// <summary>
    /// Releasing the drag turns an armed pull into a fetch: DraggingForNew refreshes and
    /// DraggingForOld loads older posts. Any other state does nothing.
    /// </summary>
    public void OnDragEnd()
    {
        draggingScroller = false;
        if (feedState == FeedState.DraggingForNew)
        {
            StartWaitingForPosts(true, GetFeedType.Refresh);
        }
        else if (feedState == FeedState.DraggingForOld)
        {
            StartWaitingForPosts(true, GetFeedType.More);
        }
    }

    /// <summary>
    /// Drives the pull-to-refresh and pull-for-more hints from the content's anchored y. Negative
    /// values are above the top. Values above yHeight, the content height minus the viewport
    /// height, are past the bottom.
    /// </summary>
    public void OnScrollValueChanged()
    {
        if (feedState == FeedState.Unitialized)
        {
            return;
        }

        float yPos = feedScroller.content.anchoredPosition.y;
        float yHeight = feedScroller.content.rect.height - ((RectTransform)feedScroller.transform).rect.height;
        if (feedState == FeedState.DraggingForNew || feedState == FeedState.Filled || feedState == FeedState.Empty)
        {
            if (yPos < -dragStartThreshold)
            {
                if (!refreshText.gameObject.activeSelf && draggingScroller)
                {
                    feedScroller.RefreshContainer(new RectTransform[]{ refreshText.GetComponent<RectTransform>() });
                    refreshText.gameObject.SetActive(true);
                }
                // Fades in across the threshold gap. Example: a yPos of -65 gives (65 - 30) / (100
                // - 30) = 0.5. Moving the label to the content's position keeps it sitting just
                // above the first post.
                refreshText.Alpha = Mathf.Clamp01((Mathf.Abs(yPos) - dragStartThreshold) / (dragRefreshThreshold - dragStartThreshold));
                refreshText.transform.GetComponent<RectTransform>().anchoredPosition = feedScroller.content.anchoredPosition;

                if (draggingScroller)
                {
                     // State changes happen only while the finger is down. That way the bounce
                     // back after release does not disarm a refresh before OnDragEnd reads the
                     // state.
                     if (yPos < -dragRefreshThreshold)
                     {
                        if (feedState != FeedState.DraggingForNew)
                        {
                            prevFeedState = feedState;
                            feedState = FeedState.DraggingForNew;
                        }
                        refreshText.text = "Release to Refresh";
                     }
                     else
                     {
                        if (feedState == FeedState.DraggingForNew)
                        {
                            feedState = prevFeedState;
                        }
                        refreshText.text = "Pull to Refresh";
                     }
                }
            }
            else if (refreshText.gameObject.activeSelf && feedState != FeedState.DraggingForNew)
            {
                refreshText.gameObject.SetActive(false);
                feedScroller.RefreshContainer();
            }
        }

        if (feedState == FeedState.DraggingForOld || feedState == FeedState.Filled)
        {
            if (yPos > (yHeight + dragStartThreshold))
            {
                if (!moreText.gameObject.activeSelf && draggingScroller)
                {
                    moreText.gameObject.SetActive(true);
                }
                // Same ramp measured past the bottom edge. Example: with yHeight 500 and yPos 565,
                // the alpha is (565 - 30 - 500) / 70 = 0.5. The label sits one content height
                // below the content's position, which is its bottom edge.
                moreText.Alpha = Mathf.Clamp01((Mathf.Abs(yPos) - dragStartThreshold - yHeight) / (dragRefreshThreshold - dragStartThreshold));
                moreText.transform.GetComponent<RectTransform>().anchoredPosition = 
                    new Vector2(feedScroller.content.anchoredPosition.x, feedScroller.content.anchoredPosition.y - feedScroller.content.sizeDelta.y);

                if (draggingScroller)
                {
                    if (yPos > (yHeight + dragRefreshThreshold))
                    {
                        if (feedState != FeedState.DraggingForOld)
                        {
                            prevFeedState = feedState;
                            feedState = FeedState.DraggingForOld;
                        }
                        moreText.text = "Release for More";
                    }
                    else
                    {
                        if (feedState == FeedState.DraggingForOld)
                        {
                            feedState = prevFeedState;
                        }
                        moreText.text = "Pull for More";
                    }
                }
            }
            else if (moreText.gameObject.activeSelf && feedState != FeedState.DraggingForOld)
            {
                moreText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only the first load or an armed refresh sends a request, and only the refresh asks for a
    /// clean refresh. In any other state the call does nothing.
    /// </summary>
    public void GetNewestPosts()
    {
        //Allow initial and refresh states starts
        if (feedState == FeedState.Unitialized ||
            feedState == FeedState.DraggingForNew)
        {
            bool cleanRefresh = (feedState == FeedState.DraggingForNew);
            feedState = FeedState.WaitingForNew;
            socialNetwork.GetLatestPosts(currentFilter, cleanRefresh);
        }
    }

    /// <summary>
    /// Requests older posts only when a load-more pull is armed, and moves to WaitingForOld.
    /// </summary>
    public void GetOlderPosts()
    {
        if (feedState == FeedState.DraggingForOld)
        {
            feedState = FeedState.WaitingForOld;
            socialNetwork.GetOlderPosts(currentFilter);
        }
    }

    /// <summary>
    /// Only stores the list. All handling happens in WaitForGetPosts, which polls this field every
    /// frame.
    /// </summary>
    private void OnGetPostsFromServer(List<SocialPostData> posts)
    {
        postsFromServer = posts;
    }

    /// <summary>
    /// Runs one fetch from start to finish: shows the status label, waits for a response, decides
    /// whether the list changed, refills the feed, fades the label out, and sets the final state.
    /// The starting posts are captured first so that the response can be compared against them.
    /// </summary>
    private IEnumerator WaitForGetPosts(bool cleanRefresh, GetFeedType getType)
    {
        float timeWaited = 0;
        List<SocialPostData> startingPosts = socialNetwork.GetCurrentFeedPosts(currentFilter);

        noFeedText.gameObject.SetActive(false);
        // Refresh, first load and an empty feed use the top label. Only More uses the bottom label
        // and GetOlderPosts.
        if (feedState == FeedState.Empty || getType == GetFeedType.Refresh || getType == GetFeedType.Initialize)
        {
            GetNewestPosts();
            if (!refreshText.gameObject.activeSelf)
            {
                refreshText.Alpha = 1;
                refreshText.gameObject.SetActive(true);
            }
            refreshText.text = (getType == GetFeedType.Initialize) ? "Getting Posts..." : "Refreshing Posts...";
            // The label is moved into the content as its first child so that it takes layout space
            // above the posts. On a refresh the content is pushed down by the label's height so
            // that the visible posts stay put.
            refreshText.transform.SetParent(feedScroller.content);
            refreshText.transform.SetAsFirstSibling();
            refreshText.rectTransform.anchoredPosition = new Vector2(refreshText.rectTransform.anchoredPosition.x, 0f);
            if (getType == GetFeedType.Refresh)
            {
                feedScroller.content.anchoredPosition = new Vector2(feedScroller.content.anchoredPosition.x,
                    feedScroller.content.anchoredPosition.y + refreshText.rectTransform.rect.height);
            }
			
        }
        else
        {
            GetOlderPosts();
            moreText.text = "Getting More Posts...";
            // The bottom label becomes the last child of the content and is added as a trailing
            // rect so that the list makes room for it below the posts.
            moreText.transform.SetParent(feedScroller.content);
            moreText.transform.SetAsLastSibling();
            RectTransform[] rects = new RectTransform[] { moreText.GetComponent<RectTransform>() };
            feedScroller.RefreshContainer(rects);
            moreText.gameObject.SetActive(true);
        }

        // Polls once per frame for at most about 10 seconds. A refresh also waits for the content
        // to settle back at or past the top, and More waits for it to settle at or past the
        // bottom, so the list is not replaced while it is still bouncing. A first load stops as
        // soon as posts arrive.
        while (timeWaited < 10f)
        {
            timeWaited += Time.deltaTime;
            float yPos = feedScroller.content.anchoredPosition.y;
            float yHeight = feedScroller.content.rect.height - ((RectTransform)feedScroller.transform).rect.height;
            if (postsFromServer != null && (
                (getType == GetFeedType.Refresh && (Mathf.Abs(yPos) < 1f || yPos > 0)) ||
                (getType == GetFeedType.More && (Mathf.Abs(yPos - yHeight) < 1f || yPos < yHeight)) ||
                getType == GetFeedType.Initialize))
            {
                break;
            }

            yield return null;
        }

        NetworkManager networkManager = GameManager.Instance.GetGtComponent<NetworkManager>();
        // The timeout path is taken when the time waited reaches the network manager's normal
        // request timeout. It shows a popup with randomly chosen title and body text, marks the
        // label, and empties the feed.
        if (timeWaited >= networkManager.normalRequestTimeout)
        {
            var listMan = GameManager.Instance.GetGtComponent<ListManager>();
			var titleKey = gtHelpers.Hash("popup_text:feed_timeout_title");
			var descriptionKey = gtHelpers.Hash("popup_text:feed_timeout");
			var title = listMan.GetRandomItem(titleKey);
			var body = listMan.GetRandomItem(descriptionKey);
			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title, body, "Ok");

            if (getType == GetFeedType.Refresh)
            {
                refreshText.text = "Error Loading New Posts!";
            }
            else
            {
                moreText.text = "Error Loading More Posts!";
            }
            RenderEmptyFeed();
            postsFromServer = null;
            waitingForPosts = null;
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            bool postListsMatch = true;
            // A first load or a missing snapshot always counts as changed. A first load also plays
            // the feed's tween.
            if (getType == GetFeedType.Initialize || startingPosts == null)
            {
                postListsMatch = false;

                if (getType == GetFeedType.Initialize) {
                    feedTween.Play();
                }
            }
            else if (postsFromServer.Count != startingPosts.Count)
            {
                postListsMatch = false;
            }
            else
            {
                // Lists with the same count are compared by Id in order. Example: [a, b] against
                // [a, b] reports no new posts, but [c, a] against [a, b] refills the feed.
                for (int i = 0; i < postsFromServer.Count; i++)
                {
                    if (postsFromServer[i].Id != startingPosts[i].Id)
                    {
                        postListsMatch = false;
                        break;
                    }
                }
            }

            
            if (!postListsMatch)
            {
                FillFeed(cleanRefresh);
                if (getType == GetFeedType.Refresh)
                {
                    refreshText.text = "Posts Refreshed!";
                }
                else
                {
                    moreText.text = "Posts Retrieved!";
                    moreText.transform.SetAsLastSibling();
                }
            }
            else
            {
                if (getType == GetFeedType.Refresh)
                {
                    refreshText.text = "No New Posts!";
                }
                else
                {
                    moreText.text = "No More Posts!";
                }
            }

            yield return new WaitForSeconds(0.5f);
        }

        // Fades the label by 0.05 per frame, so 20 frames from full opacity, stopping early if the
        // user starts dragging. It is then moved back under the scroller with top-center anchors,
        // and the content is pulled back up by the label's height, which undoes the offset added
        // earlier.
        if (getType == GetFeedType.Refresh || getType == GetFeedType.Initialize)
        {
            while (refreshText.Alpha > 0 && !draggingScroller)
            {
                refreshText.Alpha -= 0.05f;
                yield return new WaitForEndOfFrame();
            }

            refreshText.transform.SetParent(feedScroller.transform);
            refreshText.transform.SetAsFirstSibling();
            refreshText.transform.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            refreshText.transform.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            refreshText.gameObject.SetActive(false);
            feedScroller.RefreshContainer();
            feedScroller.content.anchoredPosition = new Vector2(feedScroller.content.anchoredPosition.x,
                feedScroller.content.anchoredPosition.y - refreshText.rectTransform.rect.height);
        }
        else
        {
            while (moreText.Alpha > 0 && !draggingScroller)
            {
                moreText.Alpha -= 0.05f;
                yield return new WaitForEndOfFrame();
            }

            moreText.transform.SetParent(feedScroller.transform);
            moreText.transform.SetAsLastSibling();
            moreText.transform.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            moreText.transform.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            moreText.gameObject.SetActive(false);
            feedScroller.RefreshContainer();
        }
        // The jump to a requested post happens here, after the heights of the refilled list are
        // available.
        if (this.specificLocPostData != null)
        {
            this.FindPost();
        }

        // The feed stays Filled if either the new response or the earlier snapshot had posts, so
        // an empty "more" response does not blank a list that already has posts.
        if ((postsFromServer != null && postsFromServer.Count > 0) || (startingPosts != null && startingPosts.Count > 0))
        {
            feedState = FeedState.Filled;
        }
        else
        {
            RenderEmptyFeed();
        }

        // Clearing both fields marks the fetch as finished and drops the response so that the next
        // wait starts clean.
        waitingForPosts = null;
        postsFromServer = null;
    }

    /// <summary>
    /// Clears the posts, drops any pending response, sets the Empty state, and shows the message
    /// that matches the current filter.
    /// </summary>
    private void RenderEmptyFeed()
    {
        ClearFeed();
        postsFromServer = null;
        feedState = FeedState.Empty;
        noFeedText.text = noFeedMessages[(int)currentFilter];
        noFeedText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebuilds loadedPosts from the response. loadedPosts is emptied below either way, so
    /// clearFeed decides only whether pending selfie loads are cancelled first.
    /// </summary>
    private void FillFeed(bool clearFeed)
    {
        if (postsFromServer == null || postsFromServer.Count == 0)
        {
            RenderEmptyFeed();
            return;
        }

        if (clearFeed)
        {
            ClearFeed();
        }
        noFeedText.gameObject.SetActive(false);

        if (loadedPosts == null)
        {
            loadedPosts = new List<SocialPostData>();
        }
        else
        {
            loadedPosts.Clear();
        }

        // Non-news posts are always kept. News posts are skipped outside the window from PostTime
        // to PostTime + LifeTime, when they are hidden from the player's sex (0 hides from boy, 1
        // from girl), or when they are above the player's level.
        foreach (SocialPostData post in postsFromServer)
        {
            //If a news post
            if (post.PostType == SocialPostData.PostTypes.NewsMessage)
            {
                //Check if it is currently available
                if (gtTime.SecondsSince1970() < post.PostTime ||
                    gtTime.SecondsSince1970() > (post.PostTime + post.LifeTime))
                {
                    continue;
                }

                //Check if player is marked to see post
                Player player = GameManager.Instance.GetGtComponent<Player>();
                Player.SexType sex = player.Sex;
#pragma warning disable 252,253
                //Warning disabled primarily because comparison is still valid and used for correct evaluation after
                //new Player.Sex Types added and the warning has no use anymore.
                if ((post.ShowToGender == 0 && sex == Player.SexType.boy) ||
                    (post.ShowToGender == 1 && sex == Player.SexType.girl))
#pragma warning restore 252,253
                {
                    continue;
                }

                //Check if player is high enough level to see post
                if (post.LevelRequirement > player.Data.CurrentLevel)
                {
                    continue;
                }
            }
                loadedPosts.Add(post);
        }

        if (loadedPosts.Count == 0)
        {
            noFeedText.gameObject.SetActive(true);
        }

        // The top label is added back as a leading rect and shown so that its space remains while
        // the fetch's status message fades out.
        feedScroller.RefreshContainer(new RectTransform[] { refreshText.GetComponent<RectTransform>() });
        refreshText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stops any running fetch first. A stopped coroutine can leave either label inside the
    /// content, so both are moved back under the scroller with top-center anchors and hidden, and
    /// the pending response is discarded, before the new wait starts.
    /// </summary>
    private void StartWaitingForPosts(bool cleanRefresh, GetFeedType getType)
    {
        if (waitingForPosts != null)
        {
            StopCoroutine(waitingForPosts);
            refreshText.transform.SetParent(feedScroller.transform);
            refreshText.transform.SetAsFirstSibling();
            refreshText.transform.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            refreshText.transform.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            refreshText.gameObject.SetActive(false);
            moreText.transform.SetParent(feedScroller.transform);
            moreText.transform.SetAsLastSibling();
            moreText.transform.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            moreText.transform.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            moreText.gameObject.SetActive(false);
            postsFromServer = null;
        }
        waitingForPosts = WaitForGetPosts(cleanRefresh, getType);
        StartCoroutine(waitingForPosts);
    }

    /// <summary>
    /// Cancels selfie downloads still pending for the old list, then empties it. The list object
    /// itself is kept for reuse.
    /// </summary>
    private void ClearFeed()
    {
        socialNetwork.CancelPendingSelfieLoads();
        if (loadedPosts != null && loadedPosts.Count > 0)
        {
            loadedPosts.Clear();
        }
    }

    public int GetCount()
    {
        return (loadedPosts != null) ? loadedPosts.Count : 0;
    }

    /// <summary>
    /// Finds the next "&lt;sprite=" tag at or after lastIndex and removes the text from the tag's
    /// start up to its closing '&gt;'. The call repeats from index 1 while text remains beyond that
    /// point. Text with no tag, or with no closing '&gt;', is returned unchanged.
    /// </summary>
    private string GetAdjustedText(string text, int lastIndex)
    {
        int start = text.IndexOf("<sprite=", lastIndex);
        if (start != -1)
        {
            int end = text.IndexOf('>', start);
            if (end != -1)
            {
                text = text.Remove(start, end - start);
                if (text.Length > end + 1)
                {
                    return GetAdjustedText(text, 1);
                }
            }
        }
        return text;
    }

    /// <summary>
    /// Measures a post without creating a pooled item. It starts from the hidden template's size
    /// for that post type and adds or removes the name line, news image, body text, link button,
    /// secondary text, project stars, followers row and likes row based on the post's content. It
    /// then hides the template again.
    /// </summary>
    public Vector2 GetItemSize(int index)
    {
        SocialPostData post = loadedPosts[index];
        SocialPost postPrefab = GetItemObject(loadedPosts[index]).GetComponent<SocialPost>();
        float baseSpacing = postPrefab.GetComponent<VerticalLayoutGroup>().spacing;
        float postSpacing = postPrefab.PostLayout.GetComponent<VerticalLayoutGroup>().spacing;
        Vector2 size = postPrefab.GetComponent<RectTransform>().rect.size;

        string facebookExtraStuff = string.Empty;
        // The author's own posts use the player's friend record. Other authors are looked up, and
        // an unknown author adds no extra name line.
        Friend friend = (post.AuthorId == player.PlayerId) ? player.FriendRecord : socialMan.GetFriend(post.AuthorId);
        if (friend != null && !string.IsNullOrEmpty(friend.FacebookName))
        {
            facebookExtraStuff = "\n(" + friend.FacebookName + ")";
            // The added line, including its newline and parenthesis, is cut to 13 characters plus
            // "...". Example: "Alexandrina" becomes "\n(Alexandrina...".
            if (facebookExtraStuff.Length > 13)
            {
                facebookExtraStuff = facebookExtraStuff.Remove(13) + "...";
            }
        }

        if (!string.IsNullOrEmpty(facebookExtraStuff))
        {
            string name = friend.Name;
            name += facebookExtraStuff;

            // Replaces the name field's fixed height with the height the two-line name text needs
            // at the field's width.
            size.y -= postPrefab.NameUIText.GetComponent<RectTransform>().sizeDelta.y;
            TextGenerationSettings tSet = postPrefab.NameUIText.GetGenerationSettings(
                new Vector2(postPrefab.NameUIText.GetComponent<RectTransform>().sizeDelta.x, 0));
            size.y += postPrefab.NameUIText.cachedTextGenerator.GetPreferredHeight(name, tSet);
            size.y -= (postPrefab.TopHeight - postPrefab.TitleLayout.padding.top) - postPrefab.NameUIText.GetComponent<RectTransform>().sizeDelta.y;
        }

        bool postText = !string.IsNullOrEmpty(post.PostText);
        bool externalLink = !string.IsNullOrEmpty(post.ExternalLink);
        if (post.PostType == SocialPostData.PostTypes.NewsMessage && !string.IsNullOrEmpty(post.PostImageURL))
        {
            // A news image replaces the template's selfie image area with the post's own
            // NewsItemHeight.
            size.y += post.NewsItemHeight - postPrefab.SelfieImageSize;
        }
        if (postText)
        {
            postPrefab.BodyText.isOrthographic = true;

            string text = post.PostText;
            // Sprite tags are trimmed first so that markup does not count toward the measured body
            // text height.
            text = GetAdjustedText(text, 0);

            size.y += postPrefab.BodyText.GetPreferredValues(text, postPrefab.BodyTextRectSize.x, 0f).y;
            // Spacing is added when the body text sits beside an image or video and removed when
            // it stands alone.
            if (!string.IsNullOrEmpty(post.PostImageURL) || IsVideoItem(post))
            {
                size.y += (baseSpacing);
            }
            else
            {
                size.y -= (baseSpacing);
            }
        }

        if (externalLink)
        {
            size.y += postPrefab.UrlButtonHeight + (postText ? postSpacing : 0f);
        }

        if (!string.IsNullOrEmpty(post.SecondaryText))
        {
            TextGenerationSettings tSet = postPrefab.SecondaryText.GetGenerationSettings(
                new Vector2(postPrefab.BodyTextRectSize.x, 0f));
            float newTextSize = postPrefab.SecondaryText.cachedTextGenerator.GetPreferredHeight(post.SecondaryText, tSet);
            size.y += newTextSize + (((externalLink || postText) ? postSpacing : 0f));
        }

        if (post.IsProjectItem)
        {
            size.y += postPrefab.ProjectStars.GetComponent<RectTransform>().rect.height + baseSpacing;
        }

        // Rows the post won't show are taken back out of the template height. Videos never show
        // followers, and news or video posts never show likes.
        if (!postPrefab.ShouldShowFollowersText(post) || IsVideoItem(post))
        {
            size.y -= (postPrefab.FollowersHeight + baseSpacing);
        }

        if (post.PostType == SocialPostData.PostTypes.NewsMessage || post.VideoData != null)
        {
            size.y -= (postPrefab.LikesHeight + baseSpacing);
        }
        postPrefab.gameObject.SetActive(false);

        return size;
    }

    public string GetItemIdentifier(int index)
    {
        return GetItemString(loadedPosts[index]);
    }

    /// <summary>
    /// Fills a pooled item for the post at index. A recycled item still tied to another post has
    /// that post's pending load cancelled and its selfie texture unloaded, except for video and
    /// news posts.
    /// </summary>
    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        SocialPost itemPost = item.GetComponent<SocialPost>();
        SocialPostData data = loadedPosts[index];
        FameManager fameMan = GameManager.Instance.GetGtComponent<FameManager>();

        if (itemPost.PostData != data && itemPost.PostData != null)
        {
            socialNetwork.CancelLoad(itemPost.PostData, itemPost.SetSelfieImage);
            if (itemPost.PostImage != null &&
                itemPost.PostData.VideoData == null && 
                itemPost.PostData.PostType != SocialPostData.PostTypes.NewsMessage)
            {
                socialNetwork.UnloadSelfie(itemPost.PostImage);
            }
        }

        bool isNews = (data.PostType == SocialPostData.PostTypes.NewsMessage);
        itemPost.ResetPostImage(!isNews);
        itemPost.Initialize(data, fameMan);

        bool hasSelfie = !string.IsNullOrEmpty(data.PostImageURL);
        bool hasVideo = (data.VideoData != null);
        // News images come from the icon cache straight away. Selfies are downloaded only once
        // scrolling slows, so items that fly past start no loads.
        if (isNews && !hasVideo)
        {
            CustIconCache customIconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
            if (customIconCache != null && hasSelfie)
            {
                Sprite newsSprite = customIconCache.GetIconFromCache(data.PostImageURL, true);
                if (newsSprite != null)
                {
                    itemPost.SetNewsImage(newsSprite.texture);
                }

            }
        }
        else if (hasSelfie && !hasVideo && isScrollSlowingDown)
        {
            socialNetwork.LoadSelfie(data, itemPost.SetSelfieImage);
        }
    }

    /// <summary>
    /// Video is checked before selfie, so a post with both video data and an image URL uses the
    /// video pool.
    /// </summary>
    private string GetItemString(SocialPostData post)
    {
        if (IsVideoItem(post))
        {
            return videoItem;
        }
        else if (IsSelfieItem(post)) { return selfieItem; }
        return feedItem;
    }

    /// <summary>
    /// Returns the shared measuring template for the post's type, creating it under this screen's
    /// parent the first time and reactivating it on later calls. GetItemSize hides it again after
    /// measuring.
    /// </summary>
    private GameObject GetItemObject(SocialPostData post)
    {
        if (IsVideoItem(post))
        {
            if (videoPostInst == null)
            {
                videoPostInst = Instantiate(videoPostPrefab);
                videoPostInst.transform.SetParent(transform.parent);
            }
            else
            {
                videoPostInst.gameObject.SetActive(true);
            }
            return videoPostInst.gameObject;
        }

        if (IsSelfieItem(post))
        {
            if (imagePostInst == null)
            {
                imagePostInst = Instantiate(imagePostPrefab);
                imagePostInst.transform.SetParent(transform.parent);
            }
            else
            {
                imagePostInst.gameObject.SetActive(true);
            }
            return imagePostInst.gameObject;
        }

        if (postInst == null)
        {
            postInst = Instantiate(postPrefab);
            postInst.transform.SetParent(transform.parent);
        }
        else
        {
            postInst.gameObject.SetActive(true);
        }
        return postInst.gameObject;
    }

    /// <summary>
    /// A post counts as a selfie item when it has an image URL or is a gig post, even without an
    /// image.
    /// </summary>
    private bool IsSelfieItem(SocialPostData post)
    {
        if (!string.IsNullOrEmpty(post.PostImageURL) || post.PostType == SocialPostData.PostTypes.GigPost)
        {
            return true;
        }
        return false;
    }

    private bool IsVideoItem(SocialPostData post)
    {
        if (post.VideoData != null)
        {
            return true;
        }
        return false;
    }
}
