using UnityEngine;
using System.Collections.Generic;
using System;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Utilities;

/// <summary>
/// This component is responsible for creation and stacking of various popups.
/// </summary>
public class PopupManager : gtComponent
{
    #region Variables
    [SerializeField]
    private SimplePopup     simplePopupPrefab;
    [SerializeField]
    private GiftContentsPopup giftContentsPrefab;
    [SerializeField]
    private SimpleTimerPopup simpleTimerPopupPrefab;
    [SerializeField]
    private Alert           alertPrefab;
    [SerializeField]
    private UnpaidItemsPopup unpaidItemsPrefab;
    [SerializeField]
    private UnpaidItemsPopup giftReceivedPrefab;
    [SerializeField]
    private SelfieSharePopup selfiePrefab;
    [SerializeField]
    private ProjectCompletePopup projectCompletePrefab;
    [SerializeField]
    private ProjectCompletePopup dateCompletePrefab;
    [SerializeField]
    private ProjectNoPostPopup projectNoPostPrefab;
    [SerializeField]
    private LevelupPopup    levelupPopupPrefab;
    [SerializeField]
    private ClubPopup       clubPopupPrefab;
    [SerializeField]
    private GigStartPopup   gigStartPopupPrefab;
    [SerializeField]
    private KeyboardPopup   keyboardPopupPrefab;
    [SerializeField]
    private MasteryPopup    masteryPopupPrefab;
    [SerializeField]
    private GoalCompletePopup goalPopupPrefab;
    [SerializeField]
    private NotEnoughPopup  notEnoughPrefab;
    [SerializeField]
    private FreeOffersPopup freeOffersPrefab;
    [SerializeField]
    private SaveFoundPopup  saveFoundPrefab;
    [SerializeField]
    private FacebookLoginPopup facebookLoginPrefab;
    [SerializeField]
    private TextAsset facebookPopupData;
    [SerializeField]
    private ClothesBuyConfirmPopup clothesBuyPopupPrefab;
    [SerializeField]
    private EventRewardPopup eventRewardPopupPrefab;
    [SerializeField]
    private SimplePopup greenLanternPopup;
    [SerializeField]
    private CVAPopup cvaPrefab;    
    [SerializeField]
    private TextAsset cvaText;
    [SerializeField]
    private TextAsset cvaPopupSettings;
    
    [SerializeField]
    private GroupPopup groupPopup;
    [SerializeField]
    private GroupJoinPopup groupJoinPopup;
    [SerializeField]
    private ThreeButtonPopup threeButtonPopupPrefab;
    [SerializeField]
    private CustPopup custPopup;

    private Dictionary<string, Sprite>          popupTopLeftSprites;
    private List<TaskCurrency>                  facebookLoginRewards;
    private string                              facebookPopupTitle;
    private string                              facebookPopupBody;

    // Pending popups. PopupManager checks when the current UI Screen is closed
    private List<Action> pendingPopups = new List<Action>();
    
    // Variables set up in Awake
    private UIManager                           uiMan;
    private CustIconCache                       iconCache;
    private Player                              player;
    private ListManager                         listMan;
    private VariableTable                       varTable;
    
    public CVAPopupManager cvaPopupManager;
    #endregion
    
    #region gtComponent Overrides

    protected override void OnAwake()
    {
        popupTopLeftSprites = new Dictionary<string, Sprite>();
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Set up facebook login popup reward data
        facebookLoginRewards = new List<TaskCurrency>();

        // Defaults apply when no data asset is assigned, or when its CSV has no row after the
        // header row.
        bool useDefault = false;
        if (facebookPopupData == null)
        {
            useDefault = true;
        }
        else
        {
            // Check for differing copy in managed data
            TextAsset ta = gtAssetBundleManager.LoadFile<TextAsset>(facebookPopupData.name);
            
            // Not found in managed data, load from Resources
            if (ta == null)
            {
                ta = facebookPopupData;
            }

            
            var csv = gtCSV.GetCSVDataFromTextAsset(ta);
            if (csv == null || csv.Count < 2)
            {
                useDefault = true; // just in case
            }
            else
            {
                // Get Row
                var row = csv[1];
                facebookPopupTitle = row[0];
                facebookPopupBody  = row[1];

                // Gems
                int amt = 0;
                // If a value fails to parse, amt is 0. That happens with a missing or non-numeric
                // cell. A value of zero or below is left out, so a row with both cells empty gives
                // no rewards.
                int.TryParse(row[2], out amt);
                if (amt > 0)
                {
                    facebookLoginRewards.Add(new TaskCurrency("gems", amt));
                }

                // Cash
                amt = 0;
                int.TryParse(row[3], out amt);
                if (amt > 0)
                {
                    facebookLoginRewards.Add(new TaskCurrency("cash", amt));
                }
            }
        }

        // The defaults give exactly one reward of 10 gems.
        if (useDefault)
        {
            facebookPopupTitle = "Log In to Facebook?";
            facebookPopupBody = "Co-star with your friends to finish projects faster, be part of a krew, and get free gifts! Plus, you'll receive the following reward:";
            // Default
            facebookLoginRewards.Add(new TaskCurrency("gems", 10));
        }

        // Save data to FacebookManager
        GameManager.Instance.GetGtComponent<FacebookManager>().FacebookLoginRewards = facebookLoginRewards;

        uiMan       = GameManager.Instance.GetGtComponent<UIManager>();
        // ShowPendingPopups is hooked to every screen close, so queued popups run when the
        // blocking screen goes away.
        uiMan.OnUIScreenClosed += ShowPendingPopups;
        iconCache   = GameManager.Instance.GetGtComponent<CustIconCache>();
        player      = GameManager.Instance.GetGtComponent<Player>();

        cvaPopupManager = new CVAPopupManager();

        // If the CVA assets have changed due to live data, use new assets
        cvaPopupManager.UpdateCVATextAssets(cvaPopupSettings, out cvaPopupSettings, cvaText, out cvaText);
        cvaPopupManager.SetupCVASettings(cvaPopupSettings,cvaText);
        
        listMan     = GameManager.Instance.GetGtComponent<ListManager>();
        varTable    = GameManager.Instance.GetGtComponent<VariableTable>();
    }
    #endregion


    #region Pending Popups

    /// <summary>
    /// Runs every queued popup in the order it was queued, then empties the queue. It does nothing
    /// while a UI screen blocks popups, so the queue survives until the next screen close or
    /// fade-in. The loop reads Count on each pass, so a popup queued while the queue is being
    /// drained still runs in this pass. It is then cleared with the rest and is not run a second
    /// time.
    /// </summary>
    public void ShowPendingPopups()
    {
        if (uiMan.IsUIReady())
        {
            for (int i = 0; i < pendingPopups.Count; i++)
            {
                pendingPopups[i].Invoke();
            }
            pendingPopups.Clear();
        }
    }

    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);
        ShowPendingPopups();
    }

    #endregion


    #region Popup Functions

    /// <summary>
    /// Instantiate a simpe popup with the given title, message, and a button with the given text and callback
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="message"> Body of the popup </param>
    /// <param name="buttonText"> Text for the button </param>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
    public void PopupSimple(string title, string message, string buttonText, 
        SimplePopup.PopupDelegate buttonCallback = null, string iconName = "popup_generic",
        bool showImmediate = true, bool forcedDelay = false)
    {
        // A forced delay always queues, even when the UI is ready. The queued call drops
        // forcedDelay, so when the queue replays it the popup is built instead of being queued
        // again. The same call also keeps showImmediate, so the replay builds it at once.
        if (forcedDelay || (!showImmediate && !uiMan.IsUIReady()))
        {
            pendingPopups.Add
            (
                () => PopupSimple(title, message, buttonText, buttonCallback, iconName, showImmediate)
            );

            return;
        }

        SimplePopup popup = MakePopup(simplePopupPrefab) as SimplePopup;

        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetTopLeftIcon(GetTopLeftSprite(iconName));
        popup.SetButtonCallback(buttonCallback);
    }

    public void PopupDebug(string title, string message, string buttonText, 
        SimplePopup.PopupDelegate buttonCallback = null, string iconName = "popup_generic",
        bool showImmediate = true, bool forcedDelay = false)
    {
        
    }

    public void PopupGreenLantern(string title, string message, string buttonText = "ok",
        SimplePopup.PopupDelegate buttonCallback = null, string iconName = "popup_generic",
        bool showImmediate = true, bool forcedDelay = false)
    {
        // This check differs from PopupSimple: it queues only when a UI screen is open, rather
        // than asking IsUIReady. As in PopupSimple, the queued call drops forcedDelay so the
        // replay does not queue itself again.
        if (forcedDelay || (!showImmediate &&  uiMan.CurrentUIScreen != null))
        {
            pendingPopups.Add
            (
                () => PopupGreenLantern(title, message, buttonText, buttonCallback, iconName, showImmediate)
            );

            return;
        }

        SimplePopup popup = MakePopup(greenLanternPopup) as SimplePopup;

      popup.SetTitle(title);

      popup.SetMessage(message);
      popup.SetButtonText(buttonText);
      popup.SetTopLeftIcon(GetTopLeftSprite(iconName));
      popup.SetButtonCallback(buttonCallback);
    }

    /// <summary>
    /// Instantiate a group (other than the home group) popup with the given
    /// title and configuration.
    /// </summary>
    /// <param name="title">The title text</param>
    /// <param name="type">The popup type</param>
    /// <param name="body">The body text</param>
    /// <param name="nameInputString">The input text for the name field</param>
    /// <param name="sloganInputString">The input text for the slogan field</param>
    /// <param name="changeString">The existing value of the item to change</param>
    /// <param name="responseCallback">The event callback for accepting action</param>
    /// <param name="playerId">The player requesting the change/join action</param>
    /// <param name="isPublic">When true, indicates the popup is for a
    /// public group</param>
    /// <param name="declineCallback">The event callback for declining an action
    /// for private groups only</param>
    public void PopupGroup(string title, GroupPopup.PopupType type, string body = "",
        string nameInputString = "", string sloganInputString = "", string changeString = "",
        Action<List<gtSocialGroupData>> responseCallback = null, string playerId = "",
        bool isPublic = true, Action declineCallback = null)
    {
        // The group popup is built at once. It is not queued, even when a UI screen is open.
        var popup = MakePopup(groupPopup) as GroupPopup;

        popup.Init(title, type, body, nameInputString, sloganInputString,
            changeString, playerId, isPublic);
        popup.SetResponseCallback(responseCallback);
        popup.SetOnDeclineCallback(declineCallback);
    }

    /// <summary>
    /// Instantiate a group join popup with the given title, message, and button callback.
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="message"> Body of the popup </param>
    /// <param name="infoMessage"> Time token </param>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
    public void PopupGroupJoin(string title, string message, string infoMessage,
        SimplePopup.PopupDelegate buttonCallback = null)
    {
        // Group join popups always wait for the UI to be ready. There is no way for a caller to
        // show one at once.
        if (!uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupGroupJoin(title, message, infoMessage, buttonCallback)
            );

            return;
        }

        GroupJoinPopup popup = MakePopup(groupJoinPopup) as GroupJoinPopup;

        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetInfoMessage(infoMessage);
        popup.SetButtonCallback(buttonCallback);
    }

    /// <summary>
    /// Instantiate a giftbox popup with the given title, message, and a button with the given text and callback
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="message"> Body of the popup </param>
    /// <param name="buttonText"> Text for the button </param>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
    public void PopupGiftContents(string title, string message, string buttonText, string[] gifts, gtFlashScene flashScene,
        SimplePopup.PopupDelegate buttonCallback = null)
    {
        if (!uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupGiftContents(title, message, buttonText, gifts, flashScene, buttonCallback)
            );

            return;
        }

        GiftContentsPopup popup = MakePopup(giftContentsPrefab) as GiftContentsPopup;

        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetButtonCallback(buttonCallback);
        popup.SetGiftItems(gifts, flashScene);
    }

    /// <summary>
    /// Instantiate a simpe popup with the given title, message, and a button with the given text and callback
    /// </summary>
    /// <param name="title"> Title of the popup </param>

    public void PopupGiftContents(string title, string message, string buttonText, PromoReward[] gifts,
        SimplePopup.PopupDelegate buttonCallback = null, GiftContentsPopup.GiftContentsPopupDelegate giftCallback = null, bool queue = true)
    {
        // When queue is false the popup is built at once, even over an open UI screen. The queued
        // call passes queue as true. The replay only runs once IsUIReady holds, so it builds at
        // that point.
        if (queue && !uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupGiftContents(title, message, buttonText, gifts, buttonCallback, giftCallback, true)
            );

            return;
        }

        GiftContentsPopup popup = MakePopup(giftContentsPrefab) as GiftContentsPopup;

        popup.SetTitle(title);
        popup.SetMessage(message);
        popup.SetButtonText(buttonText);
        popup.SetButtonCallback(buttonCallback);
        popup.SetGiftboxButtonCallback(giftCallback);
        popup.SetGiftItems(gifts);
    }

    /// <summary>
    /// Instantiate a timer popup with the given title, and a button with the given text and callback
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="buttonText"> Text for the button </param>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
    public void PopupSimpleTimer(string title, string  buttonText, 
        string formatText, uint timeLeftInSeconds, SimplePopup.PopupDelegate buttonCallback = null)
    {
        // The timer popup is built at once, with no check that the UI is ready.
        SimpleTimerPopup popup = MakePopup(simpleTimerPopupPrefab) as SimpleTimerPopup;
        popup.Setup(title, buttonText, formatText, timeLeftInSeconds, buttonCallback);
    }

    /// <summary>
    /// Popup used upon completing a level.
    /// Show message about the new level and the perks
    /// </summary>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
	public bool PopupLevelup(gtPlayerData.PlayerLevelData data, LevelupPopup.LevelupDelegate buttonCallback = null,
		PlayerData.LevelUpPrePopup prePopupCallback = null)
    {
        // Returns true only when the popup was created. A level-up that arrives while a UI screen
        // is open is logged and returns false. It is not queued, so the caller must handle the
        // retry.
        if (uiMan.IsUIReady())
        {
            LevelupPopup popup = MakePopup(levelupPopupPrefab) as LevelupPopup;
            if (popup != null)
            {
                popup.Init(data, buttonCallback, prePopupCallback, true);
            }
            else
            {
                return false;
            }

            return true;
        }
        else
        {
            gtLogger.LogWarning("Levelup popup not shown because we are in a UI screen");
        }

        return false;
    }

    /// <summary>
    /// A popup for when player get new club and new road segment
    /// </summary>
    public void PopupClub(Club club, ClubPopup.ClubDelegate buttonCallback = null)
    {
        // The club popup is skipped when the UI is not ready. It is not queued.
        if (uiMan.IsUIReady())
        {
            ClubPopup popup = MakePopup(clubPopupPrefab) as ClubPopup;
            popup.Init(club, buttonCallback);
        }
    }

    /// <summary>
    /// Popup for when the game reward/spend money player
    /// </summary>
    public void PopupSpendCurrency(string title, string body, Dictionary<string, int> costs,
		LevelupPopup.LevelupDelegate onClickBuy = null, LevelupPopup.LevelupDelegate onClickCancel = null)
    {
        // Reuses the level-up prefab in spend mode. The false passed last is the opposite of the
        // true passed in PopupLevelup.
        LevelupPopup popup = MakePopup(levelupPopupPrefab) as LevelupPopup;
        popup.Init(title, body, costs, onClickBuy, onClickCancel, false);
    }

    /// <summary>
    /// Instantiate a simpe popup with the given title, message, and buttons with the given text and callbacks
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="text"> Body of the popup </param>
    /// <param name="positiveButtonText"> Text for the positive button </param>
    /// <param name="negativeButtonText"> Text for the negative button </param>
    /// <param name="positiveButtonCallback"> Callback for when the popup's positive button is clicked </param>
    /// <param name="negativeButtonCallback"> Callback for when the popup's negative button is clicked </param>
    /// <param name="iconName"> Name of sprite to use as the Alert Top-Left icon </param>
    public void PopupAlert(string title, string text, string positiveButtonText, string negativeButtonText, 
        Alert.AlertDelegate positiveButtonCallback = null, Alert.AlertDelegate negativeButtonCallback = null, string iconName = "popup_generic", 
        string additionalData = "", bool showImmediate = true, bool forcedDelay = false, int acceptButtonCost = 0)
    {
        // The queued call passes forcedDelay as false. A replay from ShowPendingPopups therefore
        // builds the alert and does not queue it again.
        if (forcedDelay || (!showImmediate && !uiMan.IsUIReady()))
        {
            pendingPopups.Add
            (
                () => PopupAlert(title, text, positiveButtonText, negativeButtonText, positiveButtonCallback,
                                 negativeButtonCallback, iconName, additionalData, showImmediate, false, acceptButtonCost)
            );

            return;
        }

        Alert popup = MakePopup(alertPrefab) as Alert;

        popup.SetTitle(title);
        popup.SetContentString(text);
        // Alerts built here always set SkipCloseChats.
        popup.SkipCloseChats = true;
        popup.SetPositiveButton(positiveButtonText, positiveButtonCallback);
        popup.SetNegativeButton(negativeButtonText, negativeButtonCallback);
        popup.SetTopLeftIcon(GetTopLeftSprite(iconName));
        popup.SetAcceptButtonCost(acceptButtonCost);
        popup.AdditionalData = additionalData;
    }

    /// <summary>
    /// A confirmation alert; onCloseCallback runs when it is cancelled. A modal alert is shown at
    /// once, a non-modal one waits until the UI is ready.
    /// </summary>
    public void PopupAlert(string title, string text, string positiveButtonText, string negativeButtonText,
        Alert.AlertDelegate positiveButtonCallback, Alert.AlertDelegate onCloseCallback, bool modal)
    {
        PopupAlert(title, text, positiveButtonText, negativeButtonText, positiveButtonCallback, onCloseCallback,
            "popup_generic", string.Empty, modal, false, 0);
    }

    public void PopupSpendGems(int gemsCost, Alert.AlertDelegate positiveButtonCallback, Alert.AlertDelegate negativeButtonCallback = null)
    {
        // The title and body are random picks from the text lists. Because the "cost" variable is
        // shared, it is set just before the body is filled in.
        string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:spend_gems_title"));
        string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:spend_gems"));

        varTable.SetString("cost", gemsCost.ToString());
        body = varTable.FillInString(body);

        // This is always shown with the default delay flags, so a currently open UI screen does
        // not hold it back.
        PopupAlert(title, body, "ok", "cancel", positiveButtonCallback, negativeButtonCallback);
    }

    /// <summary>
    /// Instantiate a UnpaidItemsPopup popup with the given title, message, and buttons with the given callbacks
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="text"> Body of the popup </param>
    /// <param name="buyNowCallback"> Callback for when the popup's "Buy Now" button is clicked </param>
    /// <param name="removeDoneCallback"> Callback for when the popup's "Remove or Done" button is clicked </param>
    /// <param name="keepLookingCallback"> Callback for when the popup's "Keep Looking" button is clicked </param>
    public void PopupUnpaidItems(string title, string text, UnpaidItemsPopup.UnpaidItemsDelegate buyNowCallback,
        UnpaidItemsPopup.UnpaidItemsDelegate removeDoneCallback, UnpaidItemsPopup.UnpaidItemsDelegate keepLookingCallback = null)
    {
        UnpaidItemsPopup popup = MakePopup(unpaidItemsPrefab) as UnpaidItemsPopup;
        popup.SetTitle(title);
        popup.SetMessage(text);
        popup.OnBuyNowEvent += buyNowCallback;
        popup.OnRemoveDoneEvent += removeDoneCallback;
        popup.OnKeepLookingEvent += keepLookingCallback;
    }

    /// <summary>
    /// Just an unpaid items popup, except with different buttons
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="text"> Body of the popup </param>
    public void PopupGiftReceived(string title, string text, UnpaidItemsPopup.UnpaidItemsDelegate sendBackCallback,
       UnpaidItemsPopup.UnpaidItemsDelegate viewContentsCallback, 
        UnpaidItemsPopup.UnpaidItemsDelegate okCallback, bool customerServiceGift = false)
    {
        UnpaidItemsPopup popup = MakePopup(giftReceivedPrefab) as UnpaidItemsPopup;
        popup.SetTitle(title);
        popup.SetMessage(text);
        // Customer service gifts hide the buttons, passing false to SetButtonsVisibility.
        // Otherwise they are shown.
        popup.SetButtonsVisibility(!customerServiceGift);
        // Gift-received reuses the unpaid-items events: send back is wired to the buy-now event,
        // view contents to remove/done, and ok to keep-looking.
        popup.OnBuyNowEvent += sendBackCallback;
        popup.OnRemoveDoneEvent += viewContentsCallback;
        popup.OnKeepLookingEvent += okCallback;
    }
	
    public void PopupSelfie(string title, string popupMessage, string selfiePostMessage, double fameReward,
        SelfieSharePopup.SharePopupDelegate shareCompleteCallback, SelfieSharePopup.SharePopupDelegate changeSelfieCallback)
    {
        SelfieSharePopup popup = CreateSelfieSharePopup(selfiePrefab, title, popupMessage, 
                                                        selfiePostMessage, shareCompleteCallback, changeSelfieCallback);

        popup.FameReward = fameReward;

        // Selfie popup NEVER has to hide the alert host (stones, gems, cash, energy)
        popup.SetSelfieSource(true);
    }
    
    public void PopupProjectComplete(string selfiePostMessage, SelfieSharePopup.SharePopupDelegate shareCompleteCallback,
        SelfieSharePopup.SharePopupDelegate changeSelfieCallback = null, gtProjectManager.ProjectInstance projectInstance = null, 
                                     bool shouldOverrideSelfieScene = true, bool overlay = false)
    {
        // Project-complete popups are dropped, not queued, until the scene has faded in. The work
        // after this point, including the dating preference update and the analytics event, is
        // skipped along with the popup.
        if (!HasFadedIn)
        {
            return;
        }

        // An overlay is shown over any open screen. The queued call leaves overlay at its default
        // of false, so the replay goes through the ready check again.
        if (!overlay && !uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupProjectComplete(selfiePostMessage, shareCompleteCallback, changeSelfieCallback,
                                           projectInstance, shouldOverrideSelfieScene)
            );

            return;
        }

        // This must run before the prefab is built. It fills PopupTitle and PopupMessage on the
        // instance, and the next call passes those to the popup.
        SetUpProjectPopupComponents(projectInstance);

        // Dates use a different prefab from other projects. The setup that follows is the same for
        // both.
        ProjectCompletePopup prefab = projectInstance.IsDate ? dateCompletePrefab : projectCompletePrefab;
        ProjectCompletePopup popup = CreateSelfieSharePopup(prefab, projectInstance.PopupTitle, projectInstance.PopupMessage,
            selfiePostMessage, shareCompleteCallback, changeSelfieCallback) as ProjectCompletePopup;
        popup.SetProjectInstance(projectInstance);
        popup.ShouldOverrideSelfieScene = shouldOverrideSelfieScene;

        // The dating preference update and the "Mission Completed" event run only when the popup
        // is actually built. A queued call does neither until it is replayed.
        player.UpdateDatingPreference(projectInstance);

        AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> data = new Dictionary<string, object>();
        analytics.AddPlayerData(data);
        analytics.AddProjectData(data, projectInstance);
        analytics.LogEvent("Mission Completed", "PROG", "MISSION_COMPLETED", null, player.Data.CurrentLevel, 0, data);
    }
    
    public void PopupProjectCompleteNoPost(gtProjectManager.ProjectInstance projectInstance, 
        SimplePopup.PopupDelegate buttonCallback = null)
    {
        if (!uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupProjectCompleteNoPost(projectInstance, buttonCallback)
            );

            return;
        }

        SetUpProjectPopupComponents(projectInstance);

        ProjectNoPostPopup popup = MakePopup(projectNoPostPrefab) as ProjectNoPostPopup;

        popup.SetProjectInstance(projectInstance);

        popup.SetTitle(projectInstance.PopupTitle);
        popup.SetMessage(projectInstance.PopupMessage);
        popup.SetButtonCallback(buttonCallback);

        player.UpdateDatingPreference(projectInstance);

        AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        Dictionary<string, object> data = new Dictionary<string, object>();
        analytics.AddPlayerData(data);
        analytics.AddProjectData(data, projectInstance);
        analytics.LogEvent("Mission Completed", "PROG", "MISSION_COMPLETED", null, player.Data.CurrentLevel, 0, data);
    }

    /// <summary>
    /// Instantiate a simpe popup with the given title, message, rewards, and a button with the given text and callback
    /// </summary>
    /// <param name="title"> Title of the popup </param>
    /// <param name="popupMessage"> Body of the popup </param>
    /// <param name="rewards">List of rewards</param>
    /// <param name="buttonCallback"> Callback for when the popup's button is clicked </param>
    public void PopupGoalComplete(string title, string popupMessage, 
        Dictionary<string, int> rewards, SimplePopup.PopupDelegate buttonCallback = null)
    {
        if (!uiMan.IsUIReady())
        {
            pendingPopups.Add
            (
                () => PopupGoalComplete(title, popupMessage, rewards, buttonCallback)
            );

            return;
        }

        GoalCompletePopup popup = MakePopup(goalPopupPrefab) as GoalCompletePopup;
    
        popup.SetTitle(title);
        popup.SetMessage(popupMessage);
        popup.SetRewards(rewards);
        popup.SetButtonCallback(buttonCallback);
    }

    /// <summary>
    /// Instantiate a gig start popup for the given group, with the given close callback
    /// </summary>
    /// <param name="groupId"> group id </param>
    /// <param name="closeCallback"> Callback for when the popup is closed </param>
    public void PopupGigStart(string groupId, GigStartPopup.OnCloseEvent closeCallback)
    {
        GigStartPopup popup = MakePopup(gigStartPopupPrefab) as GigStartPopup;
        popup.GroupId = groupId;
        popup.OnCloseEvents += closeCallback;
    }
    /// <summary>
    /// Instantiate a keyboard popup that stores the entered text in the given variable
    /// </summary>
    /// <param name="variableName">variableName to store the text inside</param>
    public void PopupKeyboard(string variableName, string inputString = "", string headerString = "")
    {
        KeyboardPopup popup = MakePopup(keyboardPopupPrefab) as KeyboardPopup;
        popup.Init(variableName, inputString, headerString);
    }


    public void PopupMastery(string title, string text, List<TaskCurrency> rewards, 
        string masteryId, int level, MasteryPopup.MasteryLevelDelegate onClickCallback)
    {
        // The mastery popup is dropped without a log when the UI is not ready. It is not queued.
        if (!uiMan.IsUIReady())
        {
            return;
        }

        MasteryPopup popup = MakePopup(masteryPopupPrefab) as MasteryPopup;
        popup.Init(title, text, rewards, masteryId, level, onClickCallback);
    }

    public void PopupFacebookLogin()
    {
        FacebookLoginPopup popup = MakePopup(facebookLoginPrefab) as FacebookLoginPopup;
        popup.Init(facebookPopupTitle, facebookPopupBody, facebookLoginRewards);
    }


    public void PopupClothesBuy(int cost, bool costIsGems, ClothesBuyConfirmPopup.BuyYesDelegate buyDelegate
        , ClothesBuyConfirmPopup.NoThanksDelegate noDelegate = null)
    {
        var popup = MakePopup(clothesBuyPopupPrefab) as ClothesBuyConfirmPopup;
        popup.Init(cost, costIsGems, buyDelegate, noDelegate);
    }


    /// <summary>
    /// The not-enough popup with the default text: onAccepted replaces the default "get more" action
    /// when set, onClosed runs when the store opened from it closes.
    /// </summary>
    public void PopupNotEnoughCurrency(string currencyName, int amountNeeded, Action onAccepted, IAPScreen.IAPClosedDelegate onClosed)
    {
        PopupNotEnoughCurrency(currencyName, amountNeeded, string.Empty, null, onClosed, onAccepted);
    }

    public void PopupNotEnoughCurrency(string currencyName, int amountNeeded, string customText = "", 
        NotEnoughPopup.NoThanksDelegate onClickCallback = null, IAPScreen.IAPClosedDelegate onIAPCloseCallback = null, Action onGetOverride = null)
    {
        VariableTable cachedVariableTable = GameManager.Instance.GetGtComponent<VariableTable>();
        string popupTitle = string.Empty;
        string popupMessageIn = string.Empty;
        string wantToBuy = string.Empty;
        string getButton = string.Empty;
        string buttonText = string.Empty;
        IAPScreen.FilterType filter = IAPScreen.FilterType.Cash;

        // Set Texts, log analytics, set filters
        PromoManager promoMan = GameManager.Instance.GetGtComponent<PromoManager>();

        ListManager listMan = GameManager.Instance.GetGtComponent<ListManager>();

        // Check if there's a CVA popup for the given cuurency. If so, present it.
        if (cvaPopupManager != null && cvaPopupManager.IsActiveForCurrency(currencyName))
        {
            // currencyLeft is used only in the log line. PopupCVA receives amountNeeded, not this
            // difference. For example, a balance of 30 and a need of 50 logs -20.
            int currencyLeft = GameManager.Instance.GetGtComponent<Player>().Data.GetValue(currencyName);
            currencyLeft -= amountNeeded;
            gtLogger.Log("CVA", "Called from NotEnoughCurrency: currencyLeft = " + currencyLeft);
            // When a CVA popup is active for this currency it replaces the not-enough popup
            // entirely. It is forced, and none of the text, filter or seen-flag work below runs.
            PopupCVA(currencyName, amountNeeded, true);
            return;
        }

        // Any currency other than energy, cash or gems leaves every text empty and the filter on
        // Cash.
        switch (currencyName)
        {
            case "energy":
                popupTitle = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_energy_title"));
                wantToBuy = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_energy_text"));
                getButton = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_energy_button"));
                filter = IAPScreen.FilterType.Energy;

                if (promoMan.CanSeeFreeVideoOffers("energy") && promoMan.MeetsVideoButtonLevelReq("energy"))
                {
                    buttonText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_video_button"));
                }
                   
                break;

            case "cash":
                popupTitle = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_cash_title"));
                popupMessageIn = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_cash_text"));
                // This fallback is used only when the list lookup returns null. For example,
                // amountNeeded 250 gives "This costs $250. Would you like to get more?".
                if (popupMessageIn == null)
                    popupMessageIn = "This costs ${0}. Would you like to get more?";
                wantToBuy = string.Format(popupMessageIn, amountNeeded);
                getButton = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_cash_button"));
                filter = IAPScreen.FilterType.Cash;

                if (promoMan.CanSeeFreeVideoOffers("cash") && promoMan.MeetsVideoButtonLevelReq("cash"))
                {
                    buttonText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_video_button"));
                }

                break;

            case "gems":
                popupTitle = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_gems_title"));
                popupMessageIn = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_gems_text"));
                if (popupMessageIn == null)
                    popupMessageIn = "This costs {0} K-Gems. Would you like to get more?";
                wantToBuy = string.Format(popupMessageIn, amountNeeded);
                getButton = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_gems_button"));
                filter = IAPScreen.FilterType.KGems;

                if (promoMan.CanSeeFreeVideoOffers("gems") && promoMan.MeetsVideoButtonLevelReq("gems"))
                {
                    buttonText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:not_enough_popup_video_button"));
                }

                break;
        }

        // Set button to seen
        if (!string.IsNullOrEmpty(buttonText) && cachedVariableTable.GetValue("seen_free_video_button_" + currencyName) != 1)
        {
            cachedVariableTable.SetValue("seen_free_video_button_" + currencyName, 1);
        }

        // A non-empty customText replaces the message built for the currency.
        wantToBuy = string.IsNullOrEmpty(customText) ? wantToBuy : customText;

        // Do the prefab things
        Action buttonClickAction = onGetOverride ?? (() => OpenIAPScreen(filter));
        NotEnoughPopup popup = MakePopup(notEnoughPrefab) as NotEnoughPopup;
        popup.Init(popupTitle, wantToBuy, currencyName, getButton, buttonText, buttonClickAction, onClickCallback);
        // This is a static slot, so each call overwrites the previous close callback. Passing null
        // clears it.
        IAPScreen.IAPClosedCallback = onIAPCloseCallback;
    }

    /// <summary>
    /// Instantiate a simpe popup via new CVA system
    /// </summary>
    /// <param name="currencyName"> Currency the player is missing </param>
    /// <param name="currencyLeftInTask"> [Optional] How much of the currency the player has left </param>
    /// <param name="force"> Force the popup to appear given the right criteria
    ///  i.e. certain number of times shown
    ///  Ideally should not be used in most cases, but good for pseudo-CVA</param>
    public void PopupCVA(string currencyName, int currencyLeftInTask = 0, bool force = false)
    {
        gtLogger.Log("PopupManager", "PopupCVA({0}, {1}, {2})", currencyName, currencyLeftInTask, force);
        // This goes through the registered PopupManager, not this instance. The popup appears only
        // when that manager exists and its CVA rules allow it for the given amount and force flag.
        if ((GameManager.Instance == null) || 
            (GameManager.Instance.GetGtComponent<PopupManager>() == null) ||
            GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager == null ||
            !GameManager.Instance.GetGtComponent<PopupManager>().cvaPopupManager.CanSeeCVAPopup(currencyName, currencyLeftInTask, force))
        {
            return;
        }

        CVAPopup popup = MakePopup(cvaPrefab) as CVAPopup;

        // PopupCVA receives no custom text or callbacks; it sets up only the currency and the
        // amount left.
        cvaPopupManager.SetupCVAPopup(popup, currencyName, currencyLeftInTask, false, string.Empty, null, null);
    } 


    /// <summary>
    /// Instantiate a free offers popup, used by cvl earner when cuurency is low
    /// </summary>
    /// <param name="currencyName"></param>
    public void PopupFreeOffers(string currencyName)
    {
        FreeOffersPopup popup = MakePopup(freeOffersPrefab) as FreeOffersPopup;
        popup.SetCurrency(currencyName);
    }

    /// <summary>
    /// Instantiate an event reward popup. Currently used for bingo
    /// </summary>
    public void PopupEventReward(GachaDataManager.GiftboxItem clothingItem, GiftboxOpenUI.GiftCollected giftCollectedCallback = null)
    {
        EventRewardPopup popup = MakePopup(eventRewardPopupPrefab) as EventRewardPopup;
        popup.Init(clothingItem, giftCollectedCallback);
    }

    /// <summary>
    /// Instantiate a popup that lets the player choose between a found save game and the current one
    /// </summary>
    /// <param name="saveGameInfos"> Found save games </param>
    /// <param name="OnUseSaved"> Callback for when the saved game is chosen </param>
    /// <param name="OnUseCurrent"> Callback for when the current game is chosen </param>
    public void PopupSaveGameFound(gtSaveGameInfo[] saveGameInfos, bool deleteSavesOnUseCurrent = true,
                                   SaveFoundPopup.SaveFoundButtonCallback OnUseSaved = null, 
                                   SaveFoundPopup.SaveFoundButtonCallback OnUseCurrent = null, 
                                   string socialAcctName = "")
    {
        SaveFoundPopup popup = MakePopup(saveFoundPrefab) as SaveFoundPopup;
        popup.Init(saveGameInfos, OnUseSaved, OnUseCurrent, deleteSavesOnUseCurrent, socialAcctName);
    }


    public SaveFoundPopup PopupSocialLoginForSave(string titleText, string bodyText, string button1Text, string button2Text,
                                                  SaveFoundPopup.SaveFoundButtonCallback OnButton1, SaveFoundPopup.SaveFoundButtonCallback OnButton2)
    {
        SaveFoundPopup popup = MakePopup(saveFoundPrefab) as SaveFoundPopup;

        popup.Init(titleText, bodyText, button1Text, button2Text, OnButton1, OnButton2);

        // Returns the instance so that the caller can keep controlling it after it is shown.
        return popup;
    }

    public void PopupThreeButton(string titleText, string bodyText, 
        string topLeftText, string topRightText, string bottomText,
        Action topLeftCallback, Action topRightCallback, Action bottomCallback)
    {
        ThreeButtonPopup popup = MakePopup(threeButtonPopupPrefab) as ThreeButtonPopup;
        popup.Init(titleText, bodyText, topLeftText, topRightText, bottomText, topLeftCallback, topRightCallback, bottomCallback);
    }


    public void PopupCustItems(string titleText, string bodyText, string buttonText, 
     List<StoreItem> storeItems, SimplePopup.PopupDelegate buttonCallback = null)
    {
        CustPopup popup = MakePopup(custPopup) as CustPopup;
        popup.SetTitle(titleText);
        popup.SetMessage(bodyText);
        popup.SetButtonText(buttonText);
        popup.SetButtonCallback(buttonCallback);
        popup.SetStoreItems(storeItems);
    }


    #endregion


    #region Utility Methods

    /// <summary>
    /// Retrieves a popup icon sprite.
    /// </summary>
    /// <param name="spriteName"> Name of the icon sprite, popup_generic by default</param>
    /// <returns> Cached or new Sprite, possibly null if one isn't found </returns>
    public Sprite GetTopLeftSprite(string spriteName)
    {
        // Only non-null sprites are cached. A name that is not found is looked up again on every
        // call and returns null each time.
        if (popupTopLeftSprites.ContainsKey(spriteName))
        {
            return popupTopLeftSprites[spriteName];
        }
        else
        {
            Sprite sprite = iconCache.GetIconFromCache(spriteName, true);

            if (sprite != null)
                popupTopLeftSprites.Add(spriteName, sprite);

            return sprite;
        }
    }


    /// <summary>
    /// A prefab field left empty gives null. Callers that use the result straight away would then
    /// throw on the first setter.
    /// </summary>
    private Popup MakePopup(Popup popupPrefab)
    {
        if (popupPrefab == null)
        {
            return null;
        }

        // Each call makes a new instance. Nothing here tracks or stacks instances, so two calls
        // show two popups.
        return Instantiate(popupPrefab);
    }

    private SelfieSharePopup CreateSelfieSharePopup(SelfieSharePopup prefab, string title, string popupMessage,
        string selfiePostMessage, SelfieSharePopup.SharePopupDelegate shareCompleteCallback, 
        SelfieSharePopup.SharePopupDelegate changeSelfieCallback)
    {
        SelfieSharePopup popup = MakePopup(prefab) as SelfieSharePopup;

        popup.SetTitle(title);
        popup.SetPopupMessage(popupMessage);
        popup.SetPostMessage(selfiePostMessage);
        popup.OnShareCompleteEvent += shareCompleteCallback;
        popup.OnChangeSelfieEvent  += changeSelfieCallback;
        
        return popup;
    }

    private void OpenIAPScreen(IAPScreen.FilterType filter)
    {
        uiMan.OpenScreen("IAP", filter, string.Empty);
    }

    /// <summary>
    /// Fills the popup title and body from list text based on the star band of progress over
    /// target. Text that was already set is kept.
    /// </summary>
    private void SetUpProjectPopupComponents(gtProjectManager.ProjectInstance projInstance)
    {
        float progPercent;
        if (projInstance.IsDate)
        {
            // The cast forces float division. For example, progress 45 against a target of 60
            // gives 0.75, which falls in the "less_than_4" band.
            progPercent = (projInstance.Progress / (float)projInstance.DateData.TargetPerformance);
        }
        else
        {
            progPercent = (projInstance.Progress / (float) projInstance.ProjectRole.TargetPerformance);
        }

        string type;
        // Bands are 20% wide and include their lower bound. Reaching or passing the target, 1.0 or
        // more, gives "five_star".
        if (progPercent < 0.2f)
        {
            type = "less_than_1";
        }
        else if (progPercent < 0.4f)
        {
            type = "less_than_2";
        }
        else if (progPercent < 0.6f)
        {
            type = "less_than_3";
        }
        else if (progPercent < 0.8f)
        {
            type = "less_than_4";
        }
        else if (progPercent < 1.0f)
        {
            type = "less_than_5";
        }
        else
        {
            type = "five_star";
        }

        gtListManager lm = GameManager.Instance.GetGtComponent<ListManager>();

        bool makesPost = ((ProjectManager.ProjectDefinition)projInstance.ProjectDefinition).MakesPost();

        // Projects that do not make a post read from separate list keys, so they get different
        // header and body text.
        string headerName = makesPost ? "project_complete_header:" : "project_complete_nopost_header:";
        string bodyName = makesPost ? "project_complete_body:" : "project_complete_nopost_body:";
        if (string.IsNullOrEmpty(projInstance.PopupTitle))
        {
            projInstance.PopupTitle = lm.GetRandomItem(gtHelpers.Hash(headerName + type));
        }
        if (string.IsNullOrEmpty(projInstance.PopupMessage))
        {
            projInstance.PopupMessage = lm.GetRandomItem(gtHelpers.Hash(bodyName + type));
        }
    }
    #endregion

}
