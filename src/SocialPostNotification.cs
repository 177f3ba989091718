/*
 * Drives one popup notification for a social post: Initialize stores the post data, starts the
 * headshot load and seeds two value tickers, Start plays a sound chosen by the fame change, and
 * Update keeps ticker targets and sticker visibility in step with the post's fame info each frame.
 * Initialize has to run before Start and Update because both read the stored post data. On destroy
 * it releases the headshot texture and cancels any pending load.
 */
using pellaNo;
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class SocialPostNotification : MonoBehaviour
{
    private LocalPostData locPostData;

    [SerializeField]
    private RawImage headshot;
    
    [SerializeField]
    private gtUIText postContent;

    [SerializeField]
    private ValueTicker likesTicker;

    [SerializeField]
    private ValueTicker followersTicker;

    [SerializeField]
    private GameObject hotSticker;

    [SerializeField]
    private GameObject trendingSticker;

    [SerializeField]
    private GameObject viralSticker;

    private string headshotId;

    private FameManager fameMan;

    void Start()
    {
        fameMan = GameManager.Instance.GetGtComponent<FameManager>();
        AudioManager audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
        // The sound plays only when the likes ticker is shown, which Initialize arranges when
        // replaceWithFollowers is false; a positive fameAwarded plays fame_gain, a negative one
        // fame_loss, and zero feed_update.
        if(audioMan != null && likesTicker.gameObject.activeInHierarchy)
        {
            if (locPostData.PostFameInfo.fameAwarded > 0)
            {
                audioMan.PlaySoundById("fame_gain", false);
            }
            else if (locPostData.PostFameInfo.fameAwarded < 0)
            {
                audioMan.PlaySoundById("fame_loss", false);
            }
            else
            {
                audioMan.PlaySoundById("feed_update", false);
            }
        }
    }
    void Update()
    {
        if(locPostData.PostFameInfo != null)
        {
            likesTicker.End = locPostData.PostFameInfo.likesAwarded + locPostData.PostFameInfo.numFriendsLiked;
            followersTicker.End = locPostData.PostFameInfo.followersAwarded;

            if (locPostData.PostFameInfo.likesAwarded != locPostData.PostFameInfo.lastNotifLikeCount)
            {
                locPostData.PostFameInfo.lastNotifLikeCount = locPostData.PostFameInfo.likesAwarded + locPostData.PostFameInfo.numFriendsLiked;
            }

            // Each sticker compares likesAwarded with its own threshold independently, so several
            // can show at once; with a hot threshold of 100 and 150 likes awarded, the hot sticker
            // is active.
            hotSticker.SetActive(locPostData.PostFameInfo.likesAwarded >= fameMan.HotThreshold);
            trendingSticker.SetActive(locPostData.PostFameInfo.likesAwarded >= fameMan.TrendingThreshold);
            viralSticker.SetActive(locPostData.PostFameInfo.likesAwarded >= fameMan.ViralThreshold);
        }
    }

    void OnDestroy()
    {
        if (headshot != null)
        {
            ReleaseHeadshotTexture();
        }
        HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (headshotStudio != null)
        {
            // Cancels using the same id and SetHeadshot callback that Initialize passed to
            // LoadHeadshot.
            headshotStudio.CancelLoadHeadshot(headshotId, SetHeadshot);
        }
    }

    public void Initialize(string headshotId, string postContent, double oldLikes, LocalPostData localPostData, bool replaceWithFollowers = false)
    {
        locPostData = localPostData;
        this.headshotId = headshotId;
        
        // The image stays hidden until SetHeadshot receives a non-null texture; with no headshot
        // id it is never shown.
        if (headshot != null) headshot.gameObject.SetActive(false);
        if(!string.IsNullOrEmpty(this.headshotId) && headshot != null)
        {
            HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
            headshotStudio.LoadHeadshot(this.headshotId, SetHeadshot, true);
        }

        this.postContent.text = postContent;
        // Likes count up from oldLikes and followers from zero; replaceWithFollowers decides which
        // of the two tickers is visible.
        likesTicker.Initialize(oldLikes, localPostData.PostFameInfo.likesAwarded);
        followersTicker.Initialize(0, localPostData.PostFameInfo.followersAwarded);

        likesTicker.gameObject.SetActive(!replaceWithFollowers);
        followersTicker.gameObject.SetActive(replaceWithFollowers);
    }

    public void HandleNotificationClicked()
    {
        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Feed", locPostData, string.Empty);
    }

    /// <summary>
    /// Releases the texture currently on the image before assigning the new one, then shows the
    /// image only if the new texture is not null.
    /// </summary>
    private void SetHeadshot(Texture2D headshot)
    {
        // Free the old texture first.
        ReleaseHeadshotTexture();

        if (this.headshot != null)
        {
            this.headshot.texture = headshot;
            if (this.headshot.gameObject != null)
            {
                this.headshot.gameObject.SetActive(headshot != null);
            }
        }
    }

    private void ReleaseHeadshotTexture()
    {
        HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        if (headshotStudio != null)
        {
            headshotStudio.ReleaseHeadshot(this.headshot.texture as Texture2D);
        }
    }

}
