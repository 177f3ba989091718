/*
 * Drives the HUD follower counter. Each frame it eases the shown number toward the player's real
 * follower count, updates a progress bar between the current club and the next, and plays sticker
 * animations when the number crosses a club boundary. Start resolves the managers, builds the club
 * bounds through SetUp, then subscribes to screen changes and leaderboard events; the leaderboard
 * events queue rank pop-ins on FollowersPopIn. LoadState and SaveState carry the shown count, with
 * the pop-in's queue nested under its own key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// This script controls the actual text that displays on the FollowersHUD 
///   as well as the icons for transitioning between clubs
/// </summary>
public class FollowersHUD : MonoBehaviour, IPersistentUI
{
    public enum AnimState
    {
        Idle,
        Followers
    }

    private const string DisplayedFollowers = "displayed_followers";
    private const float cutoffPrecent = 0.125f;

    private Animator myAnimator;
    bool onUiScreen = false; //whether or not we're on a screen
    private FameManager fameManager;
    UIManager uiManager;
    SceneManager sceneManager;
    /// <summary>
    /// Count currently shown, which trails the real count; SetUp in Start builds the club bounds
    /// from whatever value it holds then, zero if nothing was loaded.
    /// </summary>
    private double displayedFollowers;
    /// <summary>
    /// Club bounds around displayedFollowers; UpdateProgressBar and Update read both, so they must
    /// be filled before either runs.
    /// </summary>
    private Club curMinClub;
    private Club curMaxClub;

    [SerializeField] private FollowersPopIn popIn;
    public gtUIText followersCountText;
    public gtUIText followersCountTextShadow;
    public gtUIText followersCountTextShadow2;
    public gtImage clubSticker;
    public gtImage clubStickerGhost;
    [SerializeField] private gtImage progressBarFill;

    void Start()
    {
        uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        fameManager = GameManager.Instance.GetGtComponent<FameManager>();
        sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();

        myAnimator = gameObject.GetComponent<Animator>();

        if (!myAnimator)
        {
            gtLogger.LogError("HUD", "Unable to get an animator for FollowersHUD");
        }

        // Must come before UpdateProgressBar and the first Update, which divide by and compare
        // against the club bounds set here.
        SetUp(displayedFollowers);

        uiManager.OnUIScreenChanged += OnUIScreenChanged;

        if (fameManager.FameLeaderboard != null)
        {
            fameManager.FameLeaderboard.OnPlayerRankChanged += HandlePlayerRankChanged;
            fameManager.FameLeaderboard.OnPlayerPassedRank += HandleRankReached;
        }

        // Applies the current screen once, since the subscription only reports later changes.
        OnUIScreenChanged(uiManager.CurrentUIScreenName);
        UpdateProgressBar();
    }

    void Update()
    {       
        // The counter holds while a UI screen is open or while the scene is not InScene, and
        // resumes catching up afterwards.
        if (onUiScreen || sceneManager.TransitionStage != SceneManager.TransitionType.InScene)
        { 
            return; 
        }

        double targetFollowers = fameManager.GetPlayerFollowers();

        if (displayedFollowers != targetFollowers)
        {
            // Each frame moves by the deltaTime fraction of the remaining gap, with a minimum step
            // that grows with the shown value. Example: shown 5000, target 5600 and deltaTime 0.02
            // give a step of 12; above 10,000 that step would be raised to 100.
            float residual = (float)(targetFollowers - displayedFollowers);
            float increment = residual * Time.deltaTime;
            float sign = Mathf.Sign(increment);
            increment = Mathf.Abs(increment);

            if (displayedFollowers > 1000000000)
            {
                increment = Mathf.Max(10000000f, increment);
            }
            else if (displayedFollowers > 1000000)
            {
                increment = Mathf.Max(100000f, increment);
            }
            else if (displayedFollowers > 10000)
            {
                increment = Mathf.Max(100f, increment);
            }
            else 
            {
                increment = Mathf.Max(1f, increment);
            }

            increment *= sign;
            // The cast to long drops any fraction of the step; the checks below snap to the target
            // when the step overshoots it in its own direction.
            displayedFollowers += (long)increment;
            
            if (displayedFollowers >= targetFollowers && increment > 0f)
            {
                displayedFollowers = targetFollowers;
            }
            else if (displayedFollowers <= targetFollowers && increment < 0f)
            {
                displayedFollowers = targetFollowers;
            }
            ChangeDisplayText(gtHelpers.FormatNumber((long)displayedFollowers));
            UpdateProgressBar();

            // Leaving the current club range in either direction calls StickerSlam, which
            // recomputes the bounds so the next frame compares against the new club.
            bool crossedUpperThreshold = displayedFollowers >= curMaxClub.Followers;
            bool crossedLowerThreshold = displayedFollowers < curMinClub.Followers;
            if (crossedUpperThreshold || crossedLowerThreshold)
            {
                StickerSlam(crossedUpperThreshold);
            }

            // A gain or lose trigger is set on every frame the counter moves, and both are reset
            // once it settles.
            if (increment > 0f)
            {
                myAnimator.SetTrigger("followers_gain");
            }
            else
            {
                myAnimator.SetTrigger("followers_lose");
            }
        }
        else
        {
            myAnimator.ResetTrigger("followers_gain");
            myAnimator.ResetTrigger("followers_lose");
        }
    }

    private void UpdateProgressBar()
    {
        if (progressBarFill != null)
        {
            // Fraction of the way from the lower club's follower count to the upper one. Example:
            // bounds of 1000 and 5000 with 2000 shown give 0.25. A value of 1 or more resets the
            // bar to 0, and a negative value leaves the fill unchanged.
            double percent = ((double)displayedFollowers - curMinClub.Followers) / (curMaxClub.Followers - curMinClub.Followers);
            if (Mathf.Min(1.0f, (float)percent) == 1.0f)
            {
                percent = 0.0f;
            }

            if ((float)percent >= 0.0f)
            {
                progressBarFill.fillAmount = (float)percent;
            }
        }
    }

    void OnDestroy()
    {
        if (uiManager)
        {
            uiManager.OnUIScreenChanged -= OnUIScreenChanged;
        }

        if (fameManager && fameManager.FameLeaderboard != null)
        {
            // Start only subscribed when FameLeaderboard was not null.
            fameManager.FameLeaderboard.OnPlayerRankChanged -= HandlePlayerRankChanged;
            fameManager.FameLeaderboard.OnPlayerPassedRank -= HandleRankReached;
        }
    }

    public void OnPressed()
    {
        OpenMostFollowedScreen();
    }

    public void OpenMostFollowedScreen()
    {
        // The type of the pop-in on screen is passed as "rank" or "club", or as null for a rank
        // change or when none is showing. The queue is then emptied and the current pop-in
        // dismissed before the screen opens.
        string popinText = null;
        if (popIn.IsShowingPopin)
        {
            if (popIn.CurrentlyShownData.popInType == FollowersPopIn.PopInType.RankThreshold)
            {
                popinText = "rank";
            }
            else if (popIn.CurrentlyShownData.popInType == FollowersPopIn.PopInType.ClubThreshold)
            {
                popinText = "club";
            }
        }
        popIn.ClearQueue();
        popIn.Dismiss();

        uiManager.OpenScreen("MostFollowed", popinText, string.Empty);
    }

    public void LoadState(object data)
    {
        var uiState = data as Dictionary<string, object>;

        object value = null;
        if (uiState.TryGetValue(DisplayedFollowers, out value))
        {
            displayedFollowers = Convert.ToDouble(value);
        }

        if (uiState.TryGetValue(popIn.SaveKey, out value))
        {
            popIn.LoadState(value);
        }
    }

    public object SaveState()
    {
        var uiState = new Dictionary<string, object>
        {
            { DisplayedFollowers, displayedFollowers }
        };

        object popinState = popIn.SaveState();
        if (popinState != null)
        {
            // The pop-in's entry is written only when it returns something, so LoadState treats a
            // missing key as nothing queued.
            uiState[popIn.SaveKey] = popinState;
        }

        return uiState;
    }

    public string SaveKey { get { return "FollowersHUD"; } }

    void HandlePlayerRankChanged(int oldRank, int newRank)
    {
        // The name of the character found at oldRank becomes the pop-in's extra data, which the
        // single-pass message displays.
        var oldCharacterId = fameManager.FameLeaderboard.GetCharacterIdAtRank(oldRank);
        NPC oldCharacter = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(oldCharacterId);
        popIn.QueuePopIn(FollowersPopIn.PopInType.RankChange, oldRank, newRank, oldCharacter.Name);
    }

    void HandleRankReached(int oldRank, int newRank)
    {
        popIn.QueuePopIn(FollowersPopIn.PopInType.RankThreshold, oldRank, newRank, newRank.ToString());
    }

    void SetUp(double currentFollowers)
    {
        UpdateMinMaxClubs(currentFollowers);
        ChangeDisplayText(gtHelpers.FormatNumber((long)currentFollowers));
        clubStickerGhost.sprite = fameManager.GetClubSprite(curMinClub);
        SwapSticker();
    }

    void ChangeDisplayText(string newtext)
    {
        // The two shadow copies get the same string so they stay in step with the main text.
        followersCountTextShadow2.text = followersCountTextShadow.text = followersCountText.text = newtext;
    }

    void OnUIScreenChanged(string newScreenName)
    {
        // A null or empty screen name means no screen is open, which lets Update resume counting.
        onUiScreen = !string.IsNullOrEmpty(newScreenName);
    }  

    void SwapSticker()
    {
        // Copies the ghost sprite prepared by SetUp or StickerSlam onto the visible sticker.
        clubSticker.sprite = clubStickerGhost.sprite;
    }

    void SwapStickerBack()
    {
        clubSticker.sprite = fameManager.GetClubSprite(curMinClub);
    }

    public void UpdateMinMaxClubs(double followers)
    {
        fameManager.GetMinMaxClubsByFollowers(followers, out curMinClub, out curMaxClub);
    }

    /// <summary>
    /// Runs on a threshold crossing. It recomputes the club bounds from the shown count, plays the
    /// gain or lose sticker animation, and loads the new lower club's sprite into the ghost for
    /// SwapSticker.
    /// </summary>
    public void StickerSlam(bool crossUpper)
    {
        UpdateMinMaxClubs(displayedFollowers);
        myAnimator.SetTrigger(crossUpper ? "sticker_gain" : "sticker_lose");
        clubStickerGhost.sprite = fameManager.GetClubSprite(curMinClub);
    }
}
