/*
 * Announces that the player has reached a fame club and hands out its rewards. Init fills the
 * title, message, gem reward and club icons from the club and FameManager, and previews the next
 * club or hides that group. A button press, or the Android back action, optionally opens the
 * most-followed screen and then closes the popup. It then runs the callback with the club,
 * generates the club's energy, gem and cash rewards at the main camera and logs the gem and cash
 * sources. Last, it opens a share alert. Open destroys the popup during a fade-out; otherwise it
 * plays a milestone sound once the open animation finishes.
 */
using UnityEngine;

public class ClubPopup : Popup
{
    [SerializeField]
    private pellaNo.UI.gtUIText title;
    [SerializeField]
    private pellaNo.UI.gtUIText message;
    [SerializeField]
    private pellaNo.UI.gtImage clubIcon;
    [SerializeField]
    private pellaNo.UI.gtImage currentClubIcon;
    [SerializeField]
    private pellaNo.UI.gtUIText rewardText;
    [SerializeField]
    private GameObject nextClubGroup;
    [SerializeField]
    private pellaNo.UI.gtImage nextClubIcon;
    [SerializeField]
    private pellaNo.UI.gtUIText nextRewardText;

    private ClubDelegate buttonCallback;
    /// <summary>
    /// Set by Init and read when the button is handled; NonSerialized keeps Unity from saving it
    /// with the object.
    /// </summary>
    [System.NonSerialized]
    public Club club;

    public delegate void ClubDelegate(ClubPopup popup, Club club);

    public void Init(Club club, ClubDelegate onClickCallback)
    {
        FameManager fameManager = GameManager.Instance.GetGtComponent<FameManager>();
        this.club = club;
        // The title is the club name with "The " in front.
        this.title.SetText("The " + club.ClubName);
        this.message.SetText(club.PopupBodyText);
        this.rewardText.SetText("+" + club.GemsReward);
        // GetClubSprite is asked for its false variant for clubIcon and its true variant for
        // currentClubIcon and the next-club icon.
        this.clubIcon.sprite = fameManager.GetClubSprite(club, false);
        this.clubIcon.SetNativeSize();
        this.currentClubIcon.sprite = fameManager.GetClubSprite(club, true);
        this.currentClubIcon.SetNativeSize();

        // The next club comes from the player's current fame; when it has ShouldReward false, the
        // whole next-club group is hidden.
        var nextClub = fameManager.GetNextClub(fameManager.PlayerFame);
        if (nextClub.ShouldReward)
        {
            this.nextClubIcon.sprite = fameManager.GetClubSprite(nextClub, true);
            this.nextClubIcon.SetNativeSize();
            this.nextRewardText.SetText("+" + nextClub.GemsReward);
        }
        else
        {
            this.nextClubGroup.SetActive(false);
        }


        this.buttonCallback = onClickCallback;
    }

    public override void AndroidClose()
    {
        // The back action passes true, so it also opens the most-followed screen.
        HandleButtonPressed(true);
    }

    public void HandleButtonPressed(bool showFollowScreen)
    {
        if (showFollowScreen)
        {
            GameManager.Instance.GetGtComponent<UIManager>().OpenMostFollowedScreen();
        }

        HandleButtonClicked(this.buttonCallback);
    }

    private void HandleButtonClicked(ClubDelegate callback)
    {
        // Presses are ignored while IsOpened is false, so the rewards below are not generated.
        if (!IsOpened())
        {
            return;
        }

        OnCloseButton();

        if (callback != null)
        {
            callback(this, club);
        }

        RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
        var analyticsMgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();

        // Each reward type is checked on its own and skipped at zero or less; energy is only
        // generated, gems are logged as "hc" and cash as "sc".
        if (this.club.EnergyReward > 0)
        {
            rewardManager.GenerateReward(Camera.main.transform.position, "energy", this.club.EnergyReward, string.Empty, true);
        }
        if (this.club.GemsReward > 0)
        {
            rewardManager.GenerateReward(Camera.main.transform.position, "gems", this.club.GemsReward, string.Empty, true);
            analyticsMgr.LogCurrencySource(this.club.GemsReward, "hc", "Game", "club_threshold");
        }
        if (this.club.CashReward > 0)
        {
            rewardManager.GenerateReward(Camera.main.transform.position, "cash", this.club.CashReward, string.Empty, true);
            analyticsMgr.LogCurrencySource(this.club.CashReward, "sc", "Game", "club_threshold");
        }

        ListManager lm = GameManager.Instance.GetGtComponent<ListManager>();
        string popAlert = lm.GetRandomItem(gtHelpers.Hash("popup_text:share_fame_title"));
        string popBody = lm.GetRandomItem(gtHelpers.Hash("popup_text:share_fame"));
        // The share alert opens after every handled press, with "share" and "no" buttons and only
        // a share callback.
        GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(popAlert
            , popBody
            , "share"
            , "no"
            , (a) =>
            {
                FameManager fm = GameManager.Instance.GetGtComponent<FameManager>();
                if (fm != null)
                {
                    // The club is looked up again from the player's fame at share time rather than
                    // reusing this.club.
                    var c = fm.GetClub(fm.PlayerFame);
                    var sm = GameManager.Instance.GetGtComponent<SocialManager>();
                    if (c != null && sm != null && !string.IsNullOrEmpty(c.SocialBodyText))
                    {
                        // Share text is the club's social text plus a space, with the store link
                        // added when it is not empty.
                        string sharebody = c.SocialBodyText + " ";
                        if (!string.IsNullOrEmpty(GameManager.Instance.AndroidStoreLink))
                        {
                            sharebody += GameManager.Instance.AndroidStoreLink;
                        }

                        // When the kill switch is on, ServeContent is still called, with a null
                        // body.
                        if (KillSwitchManager.IsKilled("auto_share_text"))
                        {
                            sharebody = null;
                        }

                        sm.ServeContent(null, sharebody, null);
                    }
                }
            }, null, "popup_generic", string.Empty, true);
    }

    protected override void Open()
    {
        var sm = GameManager.Instance.GetGtComponent<SceneManager>();
        // During a fade-out the popup's GameObject is destroyed and base.Open is never called.
        if (sm != null && sm.TransitionStage == SceneManager.TransitionType.FadeOut)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            OnOpenAnimFinished += this.HandleOnOpenFinished;
            base.Open();
        }
    }

    protected void HandleOnOpenFinished()
    {
        AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
        if (audioManager != null)
        {
            audioManager.PlaySoundById("follower_milestone", false);
        }

        // Unsubscribing here makes the sound play once per open and keeps handlers from stacking
        // if Open runs again.
        OnOpenAnimFinished -= this.HandleOnOpenFinished;
    }
}
