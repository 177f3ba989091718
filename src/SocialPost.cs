/*
 * Drives one feed entry in a social UI. Initialize fills the labels, stickers, avatar, like
 * controls, gig controls and link controls from a SocialPostData. After that, Update keeps the
 * like ticker and the threshold stickers in step with the post's like count each frame. Images
 * arrive asynchronously: headshots through the headshot loader callback, selfies and news images
 * through the public setters, and video thumbnails through the file manager. OnDestroy releases
 * whatever the post still holds. Initialize can be called again on the same component to reuse it
 * for another post, and the click handlers and Update rely on it having run first.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SocialPost : MonoBehaviour
{
    public SocialPostData PostData { get; private set; }
    /// <summary>
    /// Hex RGBA string built in Awake and spliced into the rich-text color tags that
    /// ParseForHashtags inserts.
    /// </summary>
    private string hashtagColourHex;
    [SerializeField] private Vector2 bodyTextRectSize;
    [SerializeField] private Color hashtagColour;

    /// <summary>
    /// Used as the displayed image height; the width is derived from each texture's aspect ratio in
    /// SetSelfieImage.
    /// </summary>
    [SerializeField] private int selfieImageSize = 512;
    [SerializeField] private int urlButtonHeight = 25;

    // Container for header and post labels / packed against top border
    [SerializeField] private RawImage avatarImage;
    [SerializeField] private gtUIText nameText, handleText;
    [SerializeField] private RawImage selfieImage;
    [SerializeField] private GameObject postLayout;
    [SerializeField] private gtTMPUIText postText;
    [SerializeField] private gtUIText followersText;
    [SerializeField] private ValueTicker valueTicker;
    [SerializeField] private int followerTextHeight = 36;
    [SerializeField] private Color selfieImageColour;
    [SerializeField] private GameObject loadingText;
    [SerializeField] private RectTransform topLayout;
    [SerializeField] private LayoutGroup titleLayout;
    [SerializeField] private gtImage oldNewsSticker;
    [SerializeField] private gtImage hotSticker;
    [SerializeField] private gtImage trendingSticker;
    [SerializeField] private gtImage viralSticker;
    [SerializeField] private gtImage helpSticker;
    [SerializeField] private ProjectFinalStarsUI projectStars;

    // Interactions
    [SerializeField] private gtImage likeHeart;
    [SerializeField] private gtUIText likeText;
    [SerializeField] private gtToggle likeButton;
    [SerializeField] private int likesHeight = 36;

    // GIG-specific
    [SerializeField] private gtButton joinGigButton, goToGigButton;
    [SerializeField] private Transform gigMembersWidget;
    [SerializeField] private gtUIText gigMembersText;
    [SerializeField] private GameObject heartContainer;
    [SerializeField] private gtImage placeholderAvatar;

    // Old brand links
    [SerializeField] private GameObject urlButton;
    [SerializeField] private gtUIText urlText;

    // Secondary Text
    [SerializeField] private gtUIText secondaryText;

    private SocialNetwork socialNetwork;
    private MasteryManager mastery;
    private HeadshotStudio headshotLoader;
    private FameManager fameMan;
    /// <summary>
    /// Set only at the end of Initialize, so Update does nothing until a post has been fully set
    /// up.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Cached video thumbnail; when set, LoadVideoThumbnail reuses it instead of loading again, and
    /// Reset clears it for the next post.
    /// </summary>
    private Texture2D loadedThumbnail;
    /// <summary>
    /// Guards PlayPostVideo against starting a second video while PlayVideo is running, including
    /// its half-second cooldown.
    /// </summary>
    private bool videoIsPlaying;

    public gtUIText NameUIText { get { return nameText; } }
    public int FollowersHeight { get { return followerTextHeight; } }
    public int LikesHeight { get { return likesHeight; } }
    public float TopHeight { get { return topLayout.sizeDelta.y; } }
    public LayoutGroup TitleLayout { get { return titleLayout; } }
    public gtTMPUIText BodyText { get { return postText; } }
    public gtUIText SecondaryText { get { return secondaryText; } }
    public GameObject PostLayout { get { return postLayout; } }
    public Vector2 BodyTextRectSize { get { return bodyTextRectSize; } }
    public int SelfieImageSize { get { return selfieImageSize; } }
    public int UrlButtonHeight { get { return urlButtonHeight; } }
    /// <summary>
    /// Null when no selfie image is wired, otherwise whatever texture was last assigned: selfie,
    /// news image or video thumbnail.
    /// </summary>
    public Texture PostImage { get { return (selfieImage != null) ? (selfieImage).texture : null; } }
    public ProjectFinalStarsUI ProjectStars { get { return projectStars; } }

    public void Awake()
    {
        // Channels are scaled from 0-1 to 0-255 and truncated, so a colour of (1, 0.5, 0, 1)
        // becomes 255, 127, 0, 255 and formats as "FF7F00FF".
        int hashtagR = (int)(hashtagColour.r * 255);
        int hashtagG = (int)(hashtagColour.g * 255);
        int hashtagB = (int)(hashtagColour.b * 255);
        int hashtagA = (int)(hashtagColour.a * 255);

        hashtagColourHex = string.Format(   "{0:X2}" +
                                            "{1:X2}" +
                                            "{2:X2}" +
                                            "{3:X2}",hashtagR, hashtagG, hashtagB, hashtagA);

        // These components are fetched in Awake because OnDestroy and SetSelfieImage use them,
        // even when Initialize never ran.
        socialNetwork = GameManager.Instance.GetGtComponent<SocialNetwork>();
        headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
    }

    private void Start()
    {
        // Mastery is fetched in Start, so OnClickLike must not run before this object's first
        // frame.
        mastery = GameManager.Instance.GetGtComponent<MasteryManager>();
    }

    public void Update()
    {
        // Runs every frame once initialized, recomputing stickers from the live like count rather
        // than only at setup.
        if (initialized)
        {
            // Don't adjust GIG posts or news messages for LIKE counts
            if (PostData.PostType == SocialPostData.PostTypes.GigPost || PostData.PostType == SocialPostData.PostTypes.NewsMessage)
            {
                return;
            }

            // calculate the post's functional life
            uint postLifeEnd = PostData.PostTime + (uint)PostData.LifeTime;

            // Set the number to the target
            double newValue = PostData.TotalLikes;
            // Moving only the ticker's end lets it animate from its current value toward new like
            // totals as they change.
            valueTicker.End = newValue;

            if (hotSticker)
            {
                hotSticker.gameObject.SetActive(newValue >= fameMan.HotThreshold);
            }

            // Video posts are skipped because Initialize forces the trending sticker on for them
            // regardless of likes.
            if (trendingSticker && PostData.VideoData == null)
            {
                trendingSticker.gameObject.SetActive(newValue >= fameMan.TrendingThreshold);
            }

            if (viralSticker)
            {
                viralSticker.gameObject.SetActive(newValue >= fameMan.ViralThreshold);
            }

            if (oldNewsSticker)
            {
                oldNewsSticker.gameObject.SetActive(gtTime.SecondsSince1970(false) >= postLifeEnd);
            }
        }
    }

    public void OnDestroy()
    {
        // The headshot is released before the pending load is cancelled, so neither a shown nor an
        // incoming headshot stays held after this object is gone.
        if (headshotLoader != null)
        {
            // Release friend headshot from bundle loader
            if (avatarImage != null)
            {
                headshotLoader.ReleaseHeadshot(avatarImage.texture as Texture2D);
            }

            if (PostData != null)
            {
                CancelHeadshotLoad(PostData.AuthorId);
            }
        }

        // Unload the selfie from the bundle loader if this post has one
        if (PostData != null && PostData.PostType != SocialPostData.PostTypes.NewsMessage && 
            selfieImage != null && selfieImage.texture != null && PostData.VideoData == null)
        {
            if (socialNetwork != null)
            {
                socialNetwork.UnloadSelfie(selfieImage.texture);
            }
            else
            {
                // Without a social network to unload through, the texture is destroyed directly.
                Destroy(selfieImage.texture);
            }
        }
    }

    public void Initialize(SocialPostData post, FameManager fameMan)
    {
        // Reset clears like-button and image state left over from whichever post this component
        // showed before.
        Reset();
        this.fameMan = fameMan;

        //cancel any headshot loads for other posts
        if (PostData != null)
        {
            CancelHeadshotLoad(PostData.AuthorId);
        }

        PostData = post;

        postText.text = ParseForHashtags(PostData.PostText);

        double newValue = PostData.TotalLikes;
        // The first showing animates the like count up from zero. After WasShownInFeed is set,
        // later showings start at the current total so the ticker does not replay.
        double startValue = PostData.WasShownInFeed ? newValue : 0;
        PostData.WasShownInFeed = true;
        valueTicker.Initialize(startValue, newValue);
        
        // SetNameAndHandle reads PostData as well as its argument, so PostData must already be
        // assigned here.
        SetNameAndHandle(post);
        
        bool isGigPost = !string.IsNullOrEmpty(PostData.GigId);
        bool shouldShowFollowers = ShouldShowFollowersText(PostData);

        if (oldNewsSticker)
        {
            oldNewsSticker.gameObject.SetActive(PostData.Archived);
        }
        followersText.gameObject.SetActive(shouldShowFollowers);

        // These are switched on first as defaults; the video, news, gig and own-post branches
        // below then turn off what does not apply, so the order of these blocks matters.
        placeholderAvatar.gameObject.SetActive(true);
        avatarImage.gameObject.SetActive(true);
        handleText.gameObject.SetActive(true);

        heartContainer.gameObject.SetActive(true);

        likeHeart.gameObject.SetActive(true);
        likeText.gameObject.SetActive(true);
        likeButton.gameObject.SetActive(true);

        // Tested after hashtag parsing, so a post with an empty body hides both the body layout
        // and the label.
        postLayout.gameObject.SetActive(!string.IsNullOrEmpty(postText.text));
        postText.gameObject.SetActive(!string.IsNullOrEmpty(postText.text));

        if(urlButton != null)
        {
            urlButton.SetActive(false);
        }

        if (secondaryText != null)
        {
            secondaryText.gameObject.SetActive(false);
        }

        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();

        if(projectStars != null)
        {
            projectStars.gameObject.SetActive(PostData.IsProjectItem);
            projectStars.SetFilledStars(PostData.ProjectStars);
        }
        

        // Video posts replace likes and followers with a thumbnail, and always show the trending
        // sticker.
        if (PostData.VideoData != null)
        {
            if (trendingSticker)
            {
                trendingSticker.gameObject.SetActive(true);
            }

            LoadVideoThumbnail();
            heartContainer.gameObject.SetActive(false);
            followersText.gameObject.SetActive(false);
            likeButton.gameObject.SetActive(false);
        }

        //Set up brand post
        if (urlButton != null && urlText != null 
            && !string.IsNullOrEmpty(PostData.ExternalLink))
        {
            // Show the button for the brand link
            urlButton.SetActive(true);

            // Override the display name so we don't have to store massive files
            if (!string.IsNullOrEmpty(PostData.DisplayLink))
            {
                urlText.SetText(PostData.DisplayLink);
            }
            // If the button name isn't provided, just show the raw url...
            else
            {
                urlText.SetText(PostData.ExternalLink);
            }
        }

        //Set up the secondary text, useful for highlighting specific parts of the body of a post.
        if(secondaryText != null)
        {
            secondaryText.SetText(PostData.SecondaryText);
            secondaryText.gameObject.SetActive(!string.IsNullOrEmpty(PostData.SecondaryText));
        }

        // Runs after the defaults above, so a news message ends with no avatar, handle, stickers,
        // followers or like controls, and the message title in place of the author name.
        switch (PostData.PostType)
        {
            case SocialPostData.PostTypes.NewsMessage:

                heartContainer.SetActive(false);
                placeholderAvatar.gameObject.SetActive(false);

                if (helpSticker != null) helpSticker.gameObject.SetActive(false);

                nameText.text = PostData.MessageTitle;
                avatarImage.gameObject.SetActive(false);
                handleText.gameObject.SetActive(false);

                if (oldNewsSticker)
                {
                    oldNewsSticker.gameObject.SetActive(false);
                }
                followersText.gameObject.SetActive(false);

                if (hotSticker)
                {
                    hotSticker.gameObject.SetActive(false);
                }

                if (trendingSticker && PostData.VideoData == null)
                {
                    trendingSticker.gameObject.SetActive(false);
                }

                if (viralSticker)
                {
                    viralSticker.gameObject.SetActive(false);
                }

                likeHeart.gameObject.SetActive(false);
                likeText.gameObject.SetActive(false);
                likeButton.gameObject.SetActive(false);
                break;
        }

        // Gig posts show either Join or Go To. Go To appears only when the player's active group
        // gig is this post's gig.
        if (isGigPost)
        {
            if(gigMan.ActiveGroupGig == null ||
                gigMan.ActiveGroupGig.GigId != PostData.GigId)
            {
                goToGigButton.gameObject.SetActive(false);
                joinGigButton.gameObject.SetActive(true);
            }
            else
            {
                joinGigButton.gameObject.SetActive(false);
                goToGigButton.gameObject.SetActive(true);
            }

            UpdateGigInfo();

            likeButton.gameObject.SetActive(false);
            likeText.gameObject.SetActive(false);
            likeHeart.gameObject.SetActive(false);
        }
        else
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            // Can't like your own post
            if (PostData.AuthorId == player.PlayerId || PostData.Archived)
            {
                likeButton.gameObject.SetActive(false);
            }
            // Already liked this one
            else if (socialNetwork.IsPostLiked(PostData))
            {
                likeButton.interactable = false;
                likeButton.isOn = true;
            }
        }

        if (shouldShowFollowers)
        {
            double followersAwarded = PostData.FollowersAwarded;
            // Zero and positive awards get a leading "+"; negative ones get no prefix.
            if (followersAwarded >= 0)
            {
                followersText.text = "+" + gtHelpers.FormatNumber((long)followersAwarded) + " followers";
            }
            else
            {
                followersText.text = gtHelpers.FormatNumber((long)followersAwarded) + " followers";
            }
        }

        initialized = true;
    }

    public void PlayPostVideo()
    {
        // Does nothing for posts without video data or while a previous PlayVideo run is still
        // cooling down.
        if (PostData.VideoData != null && !videoIsPlaying)
        {
            gtCrittercism.LeaveBreadcrumb("Triggering a feed video.");
            StartCoroutine(PlayVideo());
        }
    }

    /// <summary>
    /// Puts the image back to its tinted loading state. For selfie posts it also sizes the slot to
    /// a square of selfieImageSize until the real image arrives.
    /// </summary>
    public void ResetPostImage(bool isSelfiePost)
    {
        
        if (selfieImage != null)
        {
            selfieImage.texture = null;
            selfieImage.color = selfieImageColour;
            if (loadingText != null)
            {
                loadingText.SetActive(true);
            }
            
            if(isSelfiePost == true)
            {
                LayoutElement selfieLayout = selfieImage.GetComponent<LayoutElement>();

                selfieLayout.minWidth = selfieImageSize;
                selfieLayout.minHeight = selfieImageSize;
                selfieLayout.preferredWidth = selfieImageSize;
                selfieLayout.preferredHeight = selfieImageSize;
            }
        }
    }

    public void SetSelfieImage(Texture tex)
    {
        // With nowhere to show it, the texture is handed straight back to the social network for
        // unloading.
        if (selfieImage == null)
        {
            socialNetwork.UnloadSelfie(tex);
            return;
        }

        selfieImage.texture = tex;
        // A null texture leaves the placeholder tint and the current layout size.
        selfieImage.color = (tex != null) ? Color.white : selfieImageColour;

        if (loadingText != null)
        {
            loadingText.SetActive(false);
        }

        if (tex != null)
        {
            // Height is fixed at selfieImageSize and width follows the aspect ratio: with a size
            // of 512, a 1024x768 texture gives 512 * 1.333, truncated to 682.
            int calcImageWidth = (int)(selfieImageSize * ( ( (float)tex.width) / ( (float)tex.height)));

            LayoutElement selfieLayout = selfieImage.GetComponent<LayoutElement>();
            if (selfieLayout != null)
            {
                selfieLayout.minWidth = calcImageWidth;
                selfieLayout.minHeight = selfieImageSize;
                selfieLayout.preferredWidth = calcImageWidth;
                selfieLayout.preferredHeight = selfieImageSize;
            }
        }
    }

    /// <summary>
    /// Unlike selfies, news images are shown at their own pixel size, and the image object is
    /// hidden when the texture is null.
    /// </summary>
    public void SetNewsImage(Texture tex)
    {
        if(selfieImage == null)
        {
            return;
        }

        selfieImage.texture = tex;

        if (selfieImage.gameObject != null)
        {
            selfieImage.gameObject.SetActive(tex != null);
        }

        selfieImage.color = (tex != null) ? Color.white : Color.grey;

        if (loadingText != null)
        {
            loadingText.SetActive(false);
        }

        LayoutElement selfieLayout = selfieImage.GetComponent<LayoutElement>();
        if (selfieLayout != null && tex != null)
        {
            selfieLayout.minWidth = tex.width;
            selfieLayout.minHeight = tex.height;
            selfieLayout.preferredWidth = tex.width;
            selfieLayout.preferredHeight = tex.height;

            //Divide images for 2x monitors
            if (gtScreen.Use2xAssets())
            {
                // On 2x screens each dimension is halved, so an 800x400 texture is laid out as
                // 400x200.
                selfieLayout.minWidth /= 2;
                selfieLayout.minHeight /= 2;
                selfieLayout.preferredWidth /= 2;
                selfieLayout.preferredHeight /= 2;
            }
        }
    }

    public bool ShouldShowFollowersText(SocialPostData postData)
    {
        bool isGigPost = !string.IsNullOrEmpty(postData.GigId);
        // Only archived posts that are neither gig posts nor friend posts show the
        // followers-awarded line.
        bool archivedPost = !isGigPost && postData.PostType != SocialPostData.PostTypes.FriendPost && postData.Archived;
        return archivedPost;
    }

    public void OnClickLike()
    {
        // The social network's record decides whether the post is already liked, not the local
        // button state.
        if (socialNetwork.IsPostLiked(PostData))
        {
            return;
        }

        // The like count and flag are updated locally before any network reply, so the post
        // reflects the like at once.
        PostData.FriendLikes++;
        PostData.IsLiked = true;

        // Check the post type, to determine how we should handle this
        switch (PostData.PostType)
        {
            // For friend posts...
            case SocialPostData.PostTypes.FriendPost:
                // The handler is subscribed before LikePost is sent, in case success is reported
                // during that call; OnLikeSuccess unsubscribes once it sees this post's id.
                socialNetwork.OnLikeSuccess += OnLikeSuccess;
                socialNetwork.LikePost(PostData);
                break;

            // For game generated posts...
            case SocialPostData.PostTypes.GamePost:
                OnLikeSuccess(PostData);
                break;

            // Post types other than friend and game posts cannot be liked here and return before
            // mastery is awarded.
            default:
                return;
        }

        // Award mastery for liking a post
        mastery.AwardMastery("like", 1);
    }

    public void OnGoToGigClicked()
    {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();
        gigMan.TransitionToGroupSpace();
    }

    public void OnJoinGigClicked()
    {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();
        gigMan.JoinGroupGig(PostData.GigId);
    }

    /// <summary>
    /// Sends the player to the webpage associated with the brand (if it is set)
    /// </summary>
    public void OnUrlButtonClicked()
    {
        if (!string.IsNullOrEmpty(PostData.ExternalLink))
        {
            // Analytics fall back to the group "BRAND" and an empty event id when the post carries
            // none. The event is logged before the URL is opened.
            string eventGroup = string.IsNullOrEmpty(PostData.ClickedSt2) ? "BRAND" : PostData.ClickedSt2;
            string eventId = string.IsNullOrEmpty(PostData.ClickedNVal) ? string.Empty : PostData.ClickedNVal;

            AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            Dictionary<string, object> analyticsData = new Dictionary<string, object>();
            Player player = GameManager.Instance.GetGtComponent<Player>();
            am.AddPlayerData(analyticsData);
            am.LogEvent(eventId, "ECO", eventGroup, null, player.Data.CurrentLevel, 0, analyticsData);

            Application.OpenURL(PostData.ExternalLink);
        }
    }

    private void LoadVideoThumbnail()
    {
        if (!loadedThumbnail)
        {
            if (loadingText != null)
            {
                loadingText.SetActive(true);
            }

            // With CheckPlatform set, a platform-specific thumbnail such as VideoId + "_android"
            // is tried first; otherwise the bare VideoId is used.
            string thumbName = string.Empty;
            if (PostData.VideoData.CheckPlatform == true)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    thumbName = PostData.VideoData.VideoId + "_android";
                }
                else
                {
                    thumbName = PostData.VideoData.VideoId + "_ios";
                }

            }
            else
            {
                thumbName = PostData.VideoData.VideoId;
            }

            // ThumbnailLoaded reads its data argument as a flag saying the platform-specific name
            // was tried. This request passes true, and the retry in ThumbnailLoaded passes false.
            gtFileManager.LoadResourceAsync<Texture2D>(ThumbnailLoaded, new AssetPath("TempVideoThumbnails/", thumbName, ".png"), true);
        }
        else
        {
            ThumbnailLoaded(loadedThumbnail);
        }
    }

    private void ThumbnailLoaded(Texture2D thumbnail, object data = null)
    {
        loadedThumbnail = thumbnail;
        // The flag decides whether a failed load may be retried under the bare video id.
        bool platform = (bool)data;
        if (loadedThumbnail)
        {
            if (selfieImage != null)
            {
                selfieImage.texture = loadedThumbnail;
            }

            if (loadingText != null)
            {
                loadingText.SetActive(false);
            }
        }
        else if(platform == true && PostData != null && PostData.VideoData.CheckPlatform == true)
        {
            //the platform check failed so load the thumbnail without it.
            gtFileManager.LoadResourceAsync<Texture2D>(ThumbnailLoaded, new AssetPath("TempVideoThumbnails/", PostData.VideoData.VideoId, ".png"), false);
        }
    }

    private IEnumerator PlayVideo()
    {
        // Waiting for the end of the frame lets the current frame finish drawing before the movie
        // call.
        yield return new WaitForEndOfFrame();

        videoIsPlaying = true;
        string videoName = string.Empty;
        if(PostData.VideoData.CheckPlatform == true)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                videoName = PostData.VideoData.VideoId + "_android";
            }
            else
            {
                videoName = PostData.VideoData.VideoId + "_ios";
            }
        }
        else
        {
            videoName = PostData.VideoData.VideoId;
        }

        // Skippable videos can be dismissed by input; others play with hidden controls. In both
        // cases a failed platform-specific file falls back to the bare video id when CheckPlatform
        // is set.
        if (PostData.VideoData.Skippable)
        {
            if(gtFileManager.PlayMovieFile(videoName, FullScreenMovieControlMode.CancelOnInput) == false)
            {
                if (PostData.VideoData.CheckPlatform == true)
                {
                    gtFileManager.PlayMovieFile(PostData.VideoData.VideoId, FullScreenMovieControlMode.CancelOnInput);
                }
            }
        }
        else if(gtFileManager.PlayMovieFile(videoName, FullScreenMovieControlMode.Hidden) == false)
        {
            if (PostData.VideoData.CheckPlatform == true)
            {
                gtFileManager.PlayMovieFile(PostData.VideoData.VideoId, FullScreenMovieControlMode.Hidden);
            }
        }

        gtCrittercism.LeaveBreadcrumb("Saw Feed Video");

        //wait half a second to prevent spam button mashing
        yield return new WaitForSeconds(.5f);

        // Cleared only after the half-second wait, so PlayPostVideo ignores repeat taps until
        // then.
        videoIsPlaying = false;
    }

    /// <summary>
    /// Called at the start of Initialize so a reused component does not keep the previous post's
    /// liked state, image tint or thumbnail.
    /// </summary>
    private void Reset()
    {
        likeButton.gameObject.SetActive(true);
        likeButton.interactable = true;
        likeButton.isOn = false;

        if (loadingText != null)
        {
            loadingText.SetActive(true);
        }

        if (selfieImage != null)
        {
            selfieImage.color = selfieImageColour;
        }

        if (loadedThumbnail)
        {
            loadedThumbnail = null;
        }
    }

    // To notify SocialPost of successfully liking the post
    private void OnLikeSuccess(SocialPostData post)
    {
        // Null arguments or state are reported as handled exceptions instead of throwing, since
        // this runs as an event callback.
        if(post == null || PostData == null)
        {
            gtCrittercism.LogHandledException(string.Format("SocialPost.OnLikeSuccess - {0} was null", (post == null) ? "post" : "PostData"));
            return;
        }

        if(likeButton == null)
        {
            gtCrittercism.LogHandledException("SocialPost.OnLikeSuccess - likeButton was null");
            return;
        }

        // If it's the correct post...
        if (post.Id == PostData.Id)
        {
            try
            {
                likeButton.interactable = false;
                likeButton.isOn = true;
            }
            catch(Exception e)
            {
                gtCrittercism.LogHandledException(e);
            }

            // Remove listener
            socialNetwork.OnLikeSuccess -= OnLikeSuccess;
        }
    }

    private string ParseForHashtags(string postText)
    {
        // Tags are inserted while scanning. For example, "#go now" becomes
        // "<color=#RRGGBBAA>#go</color> now" using the hex from Awake.
        string workingString = postText;

        bool recordingHashHag = false;

        string colourData = "<color=#" + hashtagColourHex + ">";
        string endColourData = "</color>";

        // Parse for hashtags!
        for (int i = 0; i < workingString.Length; i++)
        {
            // If we're starting a hashtag, insert a color code and indicate that we're recording a hashhag
            if (!recordingHashHag && workingString[i] == '#')
            {
                workingString = workingString.Insert(i, colourData);
                recordingHashHag = true;
                // Skipping the inserted tag leaves i on the '#', and the loop increment then moves
                // past it, so the tag text itself is never rescanned.
                i += colourData.Length;
            }
            // If we are recording a hashtag and we see any character that is not valid in a hashtag, insert a color code to revert back to normal
            // We check '#' seperately so that it is still possible to have # in the middle of your post
            else if (recordingHashHag && !Char.IsLetterOrDigit(workingString[i]) && workingString[i] != '#')
            {
                workingString = workingString.Insert(i, endColourData);
                recordingHashHag = false;
                // Likewise, this skips past the closing tag so the scan resumes at the character
                // that ended the hashtag.
                i += endColourData.Length;
            }
        }

        //Handle hashtags at the end of strings
        if (recordingHashHag)
        {
            // Closes a hashtag that runs to the end of the text, so every opening tag gets a
            // closing one.
            workingString += endColourData;
        }

        return workingString;
    }

    private void SetNameAndHandle(SocialPostData post)
    {
        string authorHeadshotId = null;
        string suffixString = string.Empty;

        // Game posts take their author from the NPC list. All other types look up a friend, or the
        // player's own record when the player wrote the post.
        if (post.PostType == SocialPostData.PostTypes.GamePost)
        {
            NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();

            // Set the name and picture of the post
            NPC postAuthor = npcMan.GetNPCByUniqueId(post.AuthorId);
            if (postAuthor != null)
            {
                authorHeadshotId = postAuthor.UniqueId;

                nameText.text = string.Format("{0} {1}", postAuthor.FirstName, postAuthor.LastName);
                handleText.text = string.Format("@{0}", postAuthor.Username);

            }
            else
            {
                nameText.text = "(No NPC Data)";
                handleText.text = "@(No NPC Data)";
            }
        }
        else
        {
            SocialManager socialMan = GameManager.Instance.GetGtComponent<SocialManager>();
            Player player = GameManager.Instance.GetGtComponent<Player>();

            // Set the name and picture of the post
            Friend postAuthor = (PostData.AuthorId == player.PlayerId) ? player.FriendRecord : socialMan.GetFriend(PostData.AuthorId);
            if (postAuthor != null)
            {
                authorHeadshotId = postAuthor.Id;

                if (!string.IsNullOrEmpty(postAuthor.FacebookName))
                {
                    suffixString = "\n(" + postAuthor.FacebookName + ")";

                    // The suffix counts its newline and bracket: a 15-letter name makes an
                    // 18-character suffix, which is cut to its first 13 characters plus "...".
                    if (suffixString.Length > 13)
                    {
                        suffixString = suffixString.Remove(13) + "...";
                    }
                }

                nameText.text = postAuthor.Name;

                handleText.text = postAuthor.Username;
            }
            else
            {
                nameText.text = "(No Friend Data)";
                handleText.text = "@(No Friend Data)";
            }
        }

        //trim the strings
        if (nameText.text.Length > 13)
        {
            nameText.text = nameText.text.Remove(13) + "...";
        }

        nameText.text += suffixString;

        // Handles allow one more character than names: 14 before the "..." is added.
        if (handleText.text.Length > 14)
        {
            handleText.text = handleText.text.Remove(14) + "...";
        }

        // The avatar stays hidden until LoadedHeadshot receives a non-null texture.
        avatarImage.gameObject.SetActive(false);

        // attempt to load the headshot!
        if (!string.IsNullOrEmpty(authorHeadshotId) && avatarImage != null)
        {
            headshotLoader.LoadHeadshot(authorHeadshotId, LoadedHeadshot);
        }
        else if(avatarImage != null)
        {
            // A missing id is logged as "Null" or "Blank" together with the already-trimmed
            // display name.
            gtLogger.LogError("SocialPost", "{0} headshot id for: {1}" , ((authorHeadshotId == null)  ? "Null" : "Blank")  , nameText.text);
        }
    }

    private void LoadedHeadshot(Texture2D headshotTexture)
    {
        // Unload the old one
        if (headshotLoader != null)
        {
            // The previously shown headshot is released before being replaced, so each post holds
            // at most one headshot from the loader.
            headshotLoader.ReleaseHeadshot(avatarImage.texture as Texture2D);
        }

        // Load in and show the new one
        if (avatarImage != null)
        {
            avatarImage.texture = headshotTexture;
            if(avatarImage.gameObject != null)
            {
                avatarImage.gameObject.SetActive(headshotTexture != null);
            }
        }
    }

    private void UpdateGigInfo()
    {
        GigManager gigMan = GameManager.Instance.GetGtComponent<GigManager>();
        if(gigMan.ActiveGroupGig != null && gigMan.ActiveGroupGig.GigId == PostData.GigId)
        {
            // The count shown excludes one member from the total: three members display as "2/2".
            gigMembersText.SetText(string.Format("{0}/2", gigMan.ActiveGroupGig.Members.Count - 1));
        }
        else
        {
            // When the gig is not the player's active one, the member count comes from a server
            // request answered by GetGigInfoResponse.
            GigManager.GetGigInfoResponse responseDelegate = new GigManager.GetGigInfoResponse(GetGigInfoResponse);
            gigMan.SendGetGigInfo(PostData.GigId, responseDelegate);
        }
    }

    private void GetGigInfoResponse(Dictionary<string, object> gigInfo)
    {
        // A null reply leaves the member label unchanged.
        if(gigInfo != null)
        {
            List<object> members = gigInfo["members"] as List<object>;
            gigMembersText.SetText(string.Format("{0}/2", members.Count - 1));
        }
    }

    /// <summary>
    /// Cancels only a pending load for this headshot id that reports to this object's
    /// LoadedHeadshot callback.
    /// </summary>
    private void CancelHeadshotLoad(string headshotId)
    {
        headshotLoader.CancelLoadHeadshot(headshotId, LoadedHeadshot);
    }
}
