/*
 * Runs the group chat screen. On open it fetches the game services, registers message and
 * player-status callbacks with the chat manager, hides the bottom and chat HUDs, and hooks up the
 * keyboard events. Every way of closing funnels into OnBackButton, which undoes that setup. Typed
 * text is sent as a Chat message. The sticker and reaction buttons run ShowContentLists, which
 * turns the selfie option type into a chat message type, stores it in currentMsgType, fills the
 * option scroller and slides the list up. Picking an option sets msgItemId and a preview, and
 * OnSendButton sends that pair before sliding the list down and returning to plain chat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Social;
using pellaNo.UI;
using pellaNo.Web;
using UnityEngine;
using UnityEngine.UI;

public class GroupChatScreen : UICanvasScreen
{
    /// <summary>
    /// Mecanim event names the content list animator raises. ShowContentLists waits for Closed
    /// after triggering SlideDown and for Opened after triggering SlideUp.
    /// </summary>
    private const string AnimEventClosed = "Closed";
    private const string AnimEventOpened = "Opened";
    private const string AnimEventLeftShown = "LeftShown";
    private const string AnimEventRightShown = "RightShown";
    private const string AnimTriggerSlideDown = "SlideDown";
    private const string AnimTriggerSlideUp = "SlideUp";
    private const string AnimTriggerSlideUpKrew = "SlideUpKrew";
    private const string AnimTriggerSlideLeft = "SlideLeft";
    private const string AnimTriggerSlideRight = "SlideRight";
    /// <summary>
    /// Prompt text written into emojiText when the sticker or reaction list is opened.
    /// </summary>
    private const string reactionString = "Select a reaction";
    private const string stickerString = "Select a sticker";
    /// <summary>
    /// VariableTable key for the first-visit popup. It stays 0 until the popup's OK is pressed,
    /// which sets it to 1.
    /// </summary>
    private const string PopupTriggerKey = "onboardingpairpopup";
    /// <summary>
    /// Set to 1 on the first close after the popup key has become 1.
    /// </summary>
    public const string UseNormalCallouts = "chatavatarcallout";

    public override string ScreenName
    {
        get { return "Chat"; }
    }
        
    [SerializeField] private KeyboardText    inputField;
    [SerializeField] private GameObject      sampleText;
    [SerializeField] private MessageScroller chatScrollRect;
    [SerializeField] private AvatarScroller  avatarScrollRect;
    [SerializeField] private GameObject      chatField;
    [SerializeField] private gtUIText        emojiText;
    [SerializeField] private GameObject      emojiParent;
    [SerializeField] private RawImage        emojiImage;
    [SerializeField] private GameObject      emojiSendButton;

    [SerializeField] private SelfieCustListItemSetCreator selfieScroller;
    [SerializeField] private MecanimController            contentListAnimator;
    [SerializeField] private GroupKredUI groupKredUI;

    [SerializeField] private GameObject selfieButton;
    [SerializeField] private GameObject reactionButton;
    [SerializeField] private GameObject stickerButton;
    
    private UIManager                uiManager;
    private ChatManager              chatManager;
    private GroupManager             groupManager;
    private SocialManager            socialManager;
    private Player                   player;
    private SelfieCustDataSource     selfieDataSource;
    private SelfieEngine             selfieEngine;
    /// <summary>
    /// Starts as an empty list so UpdateOptionsList and the sticker cleanup in OnBackButton still
    /// work when no SelfieCustDataSource is found. On open it is replaced by the data source's full
    /// option list.
    /// </summary>
    private List<ISelfieCustData>    allOptions = new List<ISelfieCustData>();
    private CustIconCache            iconCache;
    private HeadshotStudio           studio;
    private gtRemoteConstantsManager remoteMan;

    /// <summary>
    /// Set to Sticker or Emotion by ShowContentLists and put back to Chat after a send.
    /// OnCloseButton reads it to decide which list to slide down.
    /// </summary>
    private gtGluonChat.MessageTypes currentMsgType;
    /// <summary>
    /// Id of the sticker or reaction currently selected. ResetImageKeyboard clears it to an empty
    /// string.
    /// </summary>
    private string                   msgItemId;
    /// <summary>
    /// Set by OnSelfieButton so that the OnBackButton it calls keeps the icon cache and headshots
    /// loaded.
    /// </summary>
    private bool                     goingToSelfie;
    
    private Coroutine contentListsAnimCoroutine;

    protected override void HandleUIOpenEvent(object data)
    {
        // True while the plain text input is active. The sticker, reaction and selfie buttons set
        // it to false, and ResetImageKeyboard sets it back to true.
        CustomAndroidUtils.GroupChatFlag = true;
        
        chatManager    = GameManager.Instance.GetGtComponent<ChatManager>();
        groupManager   = GameManager.Instance.GetGtComponent<GroupManager>();
        socialManager  = GameManager.Instance.GetGtComponent<SocialManager>();
        player         = GameManager.Instance.GetGtComponent<Player>();
        studio         = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        remoteMan      = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;

        uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        uiManager.ToggleBottomHud(false);
        uiManager.ToggleChatHud(false);
        selfieDataSource = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
        selfieEngine = GameManager.Instance.GetGtComponent<SelfieEngine>();
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        // Registers the message and status callbacks that OnBackButton later removes. Each open
        // therefore needs exactly one close to undo it.
        chatManager.OnChatOpened(OnMessageReceived, OnPlayerStatusChanged);
        chatScrollRect.Init(chatManager, this);
        avatarScrollRect.Init(chatManager, OpenGroupXPUI);

        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        // The onboarding popup appears only while its key is still 0 and at least two players are
        // in the room. Its OK handler stores 1, removes the local player's avatar from the visible
        // avatar objects if present, and turns on the callout of one random remaining avatar. For
        // example, with avatars A, B and self visible, the callout lands on A or B.
        if (varTable.GetValue(PopupTriggerKey) == 0 && chatManager.PlayersInChatRoom.Count >= 2)
        {
            ListManager listMan = GameManager.Instance.GetGtComponent<ListManager>();
            string bodyText = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:krew_title_text"));
            string description = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:krew_body_text"));
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(bodyText, description, "OK",
                (popup) =>
                {
                    varTable.SetValue(PopupTriggerKey, 1);
                    List<GameObject> objs = avatarScrollRect.Scroller.GetVisibleObjects();
                    for (int i = 0; i < objs.Count; i++)
                    {
                        if (objs[i].GetComponent<ChatAvatar>().Id == player.PlayerId)
                        {
                            objs.RemoveAt(i);
                            break;
                        }
                    }

                    int randomAvatar = UnityEngine.Random.Range(0, objs.Count);
                    objs[randomAvatar].GetComponent<ChatAvatar>().ToggleCallout(true);
                }, "popup_generic");
        }
        
        // Selecting the keyboard moves the message list's bottom edge. Submitting sends the text
        // as a Chat message.
        inputField.OnKeyboardSelected  += HandleOnKeyboardSelected;
        inputField.OnKeyboardSubmitted += HandleOnKeyboardSubmitted;
        
        if (selfieDataSource != null)
        {
            allOptions = selfieDataSource.AllCustOptions;
        }
        
        GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<TopHUD>().ToggleKred(true);

        // Each kill switch hides only its own entry button: selfies, reactions or stickers.
        if (KillSwitchManager.IsKilled("group_chat_selfies"))
        {
            selfieButton.SetActive(false);
        }

        if (KillSwitchManager.IsKilled("group_chat_reactions"))
        {
            reactionButton.SetActive(false);
        }

        if (KillSwitchManager.IsKilled("group_chat_stickers"))
        {
            stickerButton.SetActive(false);
        }
    }

    protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
    {
        base.OnOpenAnimFinished(tweener);
        
        chatScrollRect.OnScreenOpenFinished();
        // Marks every current message as seen once the open animation has finished. Five messages
        // give an index of 4; an empty list gives -1.
        chatManager.LastSeenMsgIndex = chatManager.Messages.Count - 1;
    }

    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        // The close event takes the same cleanup path as the back and Android back buttons.
        OnBackButton();
    }

    public override void AndroidClose()
    {
        gtLogger.Log("SEM","GroupChatScreen->AndroidClose override, call onBackButton()");
        OnBackButton();
    }
    
    public void OnBackButton()
    {
        OnBackButton(false);
    }

    /// <summary>
    /// Cleanup runs in this order: close the keyboard, promote the callout flag, drop the chat
    /// callbacks, restore the HUDs and hide the Kred display. Unless heading to the selfie screen,
    /// it also clears cached icons and headshots and turns off the callout of every sticker option.
    /// The base class is then always called with false and default callbacks.
    /// </summary>
    public override void OnBackButton(bool awardRewards, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        inputField.CloseKeyboard();

        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        // Once the onboarding popup has been acknowledged, the next close switches on normal
        // callouts. A flag that is already 1 is left alone.
        if (varTable.GetValue(PopupTriggerKey) == 1 && varTable.GetValue(UseNormalCallouts) == 0)
        {
            varTable.SetValue(UseNormalCallouts, 1);
        }

        chatManager.RemoveMsgCallback(OnMessageReceived);
        chatManager.ClearStatusCallback();

        uiManager.ToggleBottomHud(true);
        uiManager.ToggleChatHud(true);
        GameManager.Instance.GetGtComponent<UIManager>().GetUIObjectComponent<TopHUD>().ToggleKred(false);

        // Skipped when leaving for the selfie screen, so icons and headshots are still cached when
        // that screen reopens the chat.
        if (!goingToSelfie)
        {
            iconCache.ClearCache();
            studio.UnloadUnusedHeadshots();
            if (allOptions != null)
            {
                List<ISelfieCustData> stickers =
                    allOptions.FindAll(option => option.OptionType == SelfieCustDataSource.CustType.Sticker);
                if (stickers != null)
                {
                    for (int i = 0; i < stickers.Count; i++)
                    {
                        uiManager.EnableCalloutVisibility(stickers[i].Id, false);
                    }
                }
            }
        }

        base.OnBackButton(false);
    }

    /// <summary>
    /// Opens the group XP panel for a tapped avatar. The name comes from the player's own record
    /// for the local id, otherwise from the friend list. A missing friend or group member is logged
    /// and reported as a handled exception, and the panel is not opened.
    /// </summary>
    public void OpenGroupXPUI(string friendId)
    {
        if (groupKredUI.QuickClose(friendId))
        {
            // do nothing if the UI was closed with a click on a different avatar.
            return;
        }
        
        string friendName = string.Empty;
        if (player.PlayerId == friendId)
        {
            friendName = player.FriendRecord.Name;
        }
        else
        {
            Friend friend = socialManager.GetFriend(friendId);
            if (friend != null)
            {
                friendName = friend.Name;
            }
            else
            {
                string errorString = "Could not find friend data for friend id: " + friendId;
                gtLogger.LogError("Chat", errorString);
                gtCrittercism.LogHandledException(new Exception(errorString));
                return;
            }
        }
        
        SocialGroupMember member = this.groupManager.JoinedGroup.Members.Find(obj => obj.FriendId == friendId);

        if (member == null)
        {
            string errString = "Could not find group data for friend id: " + friendId;
            gtLogger.LogError("Chat", errString);
            gtCrittercism.LogHandledException(new Exception(errString));
            return;
        }

        // The member's groupXp picks the level, whose index, XP cutoff and send amount are passed
        // to the panel along with the raw XP.
        gtGroupManager.GroupLevel level = this.groupManager.GetGroupLevel(member.groupXp);
        this.groupKredUI.Init(friendId, friendName, level.LevelIndex, member.groupXp, level.XpCutoff, level.XpSendAmount, string.Empty);
    }

    public void OnSendButton()
    {
        // A reaction is sent as the player id followed by the option id, the same string
        // HandleStickerSelected uses to load the headshot. Player "p1" with reaction "happy" sends
        // "p1happy". If nothing is selected, no reaction is sent.
        if(currentMsgType == gtGluonChat.MessageTypes.Emotion)
        {
            if(!string.IsNullOrEmpty(msgItemId))
            {
                chatManager.SendMessageToRoom(currentMsgType, GameManager.Instance.GetGtComponent<Player>().PlayerId + msgItemId);
            }
        }
        else
        {
            // Every other type sends msgItemId unchanged, even when it is empty.
            chatManager.SendMessageToRoom(currentMsgType, msgItemId);
        }
        
        // Must run before currentMsgType is reset, so OnCloseButton still sees Sticker or Emotion
        // and slides the matching list down.
        OnCloseButton();

        currentMsgType = gtGluonChat.MessageTypes.Chat;
    }

    public void OnStickerButton()
    {
        CustomAndroidUtils.GroupChatFlag = false;
        contentListsAnimCoroutine = StartCoroutine(ShowContentLists(SelfieCustDataSource.CustType.Sticker, false));
    }

    public void OnCloseButton()
    {
        // Only Sticker and Emotion animate the list down. With Chat, the input is simply reset.
        if (currentMsgType == gtGluonChat.MessageTypes.Sticker)
        {
            contentListsAnimCoroutine = StartCoroutine(ShowContentLists(SelfieCustDataSource.CustType.Sticker, true));
        }
        else if (currentMsgType == gtGluonChat.MessageTypes.Emotion)
        {
            contentListsAnimCoroutine = StartCoroutine(ShowContentLists(SelfieCustDataSource.CustType.Emotion, true));
        }

        ResetImageKeyboard();
    }

    public void OnReactionButton()
    {
        CustomAndroidUtils.GroupChatFlag = false;
        contentListsAnimCoroutine = StartCoroutine(ShowContentLists(SelfieCustDataSource.CustType.Emotion, false));
    }

    /// <summary>
    /// Detaches the chat callbacks and sets goingToSelfie before closing, so cached art survives.
    /// It then opens the Selfie screen with data naming this screen as the one to reopen.
    /// </summary>
    public void OnSelfieButton()
    {
        CustomAndroidUtils.GroupChatFlag = false;
        chatManager.RemoveMsgCallback(OnMessageReceived);
        chatManager.ClearStatusCallback();
        goingToSelfie = true;
        OnBackButton();
        SelfieCustScreen.Data data = new SelfieCustScreen.Data();
        data.cameFromChat    = true;
        data.screenToReopen  = ScreenName;
        uiManager.OpenScreen("Selfie", data);
    }

    public void RefreshScrollRects()
    {
        avatarScrollRect.Scroller.RefreshContainer();
    }

    /// <summary>
    /// Returns the input area to text mode by clearing the text and selection, showing the prompt
    /// and hiding the preview. It leaves currentMsgType unchanged.
    /// </summary>
    private void ResetImageKeyboard()
    {
        inputField.Text = string.Empty;
        msgItemId       = string.Empty;
        emojiText.gameObject.SetActive(true);
        emojiParent.gameObject.SetActive(false);
        CustomAndroidUtils.GroupChatFlag = true;
    }

    /// <summary>
    /// Each incoming message updates the message list and advances the last-seen index to the
    /// newest message.
    /// </summary>
    private void OnMessageReceived(gtGluonMessage message)
    {
        chatScrollRect.OnMessageReceived();
        chatManager.LastSeenMsgIndex = chatManager.Messages.Count - 1;
    }

    private void OnPlayerStatusChanged()
    {
        avatarScrollRect.Scroller.RefreshContainer();
    }

    private float GetDeviceKeyboardOffset()
    {
        float keyboardOffset = 0;
        
        return keyboardOffset;
    }

    /// <summary>
    /// When selected, it hides the placeholder text, raises the list's bottom edge by the keyboard
    /// offset and scrolls to normalized position zero, the bottom of the messages. When deselected,
    /// it puts the bottom edge back at 0.
    /// </summary>
    private void HandleOnKeyboardSelected(bool isSelected)
    {
        sampleText.SetActive(!isSelected);
        RectTransform rt = chatScrollRect.GetComponent<RectTransform>();
        if (isSelected)
        {
            var keyboardOffset = GetDeviceKeyboardOffset();
            rt.offsetMin = new Vector2(rt.offsetMin.x, keyboardOffset);
            chatScrollRect.Scroller.normalizedPosition = Vector2.zero;
        }
        else
        {
            rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
        }
    }

    /// <summary>
    /// Empty text sends nothing, but the layout and the image keyboard are still reset.
    /// </summary>
    private void HandleOnKeyboardSubmitted(string text)
    {
        sampleText.SetActive(true);
        if (!string.IsNullOrEmpty(text))
        {
            chatManager.SendMessageToRoom(gtGluonChat.MessageTypes.Chat, text);
        }

        RectTransform rt = chatScrollRect.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
        ResetImageKeyboard();
    }

    /// <summary>
    /// Selection handler passed to the scroller. Stickers show their cached icon. Reactions load
    /// the player's headshot for the option, starting at attempt 1, and then rebuild the list. An
    /// option counts as owned if it was purchased or if both costs are not above zero. Hard 0 and
    /// soft 0 is owned; hard 0 and soft 5 is owned only if purchased.
    /// </summary>
    private void HandleStickerSelected(SelfieCustOptionCell selectedCell)
    {
        selfieScroller.UpdateItems();
        emojiText.gameObject.SetActive(false);
        emojiSendButton.SetActive(true);
        emojiParent.gameObject.SetActive(true);
        if (selectedCell.CustOption.OptionType == SelfieCustDataSource.CustType.Sticker)
        {
            SetIcon(selectedCell.CustOption);
        }
        else
        {
            LoadHeadshot(player.PlayerId + selectedCell.CustOption.Id, 1);
            
            // forcing the selfieScroller to update so choosing an emotional headshot clears the visibility of all selection_indicators
            gtLogger.Log("SEM"," For Android Call UpdateOptionsList to refresh and disable the selection_indicator circles on selfie reactions");
            UpdateOptionsList(SelfieCustDataSource.CustType.Emotion);
        }
        msgItemId = selectedCell.CustOption.Id;
        bool isOwned = selfieDataSource.IsOptionPurchased(selectedCell.CustOption) ||
                          (selectedCell.CustOption.HardCost <= 0 && !(selectedCell.CustOption.SoftCost > 0));
        selectedCell.SetSelected(true, isOwned);
    }

    /// <summary>
    /// A null headshot triggers another load until the attempt count reaches the remote
    /// max_reaction_attempts, which defaults to 10. Starting from 1 with that default, attempts 1
    /// through 9 load, then an error is logged. Retries always use the default of loading from
    /// disk.
    /// </summary>
    private void LoadHeadshot(string id, int attempt, bool loadFromDisk = true)
    {
        if (studio != null)
        {
            Action<Texture2D> callback = headshot =>
            {
                if (headshot != null)
                {
                    emojiImage.texture = headshot;
                    AspectRatioFitter ar = emojiImage.GetComponent<AspectRatioFitter>();
                    if (ar != null)
                    {
                        // Keeps the preview's proportions. A 512 by 256 headshot gives an aspect
                        // ratio of 2.
                        ar.aspectRatio = (float)headshot.width / headshot.height;
                    }
                }
                else
                {
                    attempt++;
                    int maxAttempts = remoteMan.Get("max_reaction_attempts", 10);
                    if (attempt < maxAttempts)
                    {
                        LoadHeadshot(id, attempt);
                    }
                    else
                    {
                        gtLogger.LogError("ChatScreen",
                            "ChatBubble - LoadHeadshot failed to get emotional headshot after {0} tries.",
                            maxAttempts);
                    }
                }
            };
            studio.LoadHeadshot(id, callback, loadFromDisk);
        }
    }

    private void HandleStickerBought(SelfieCustOptionCell selectedCell)
    {

    }

    private IEnumerator ShowContentLists(SelfieCustDataSource.CustType type, bool shouldAnimateDown)
    {
        // Convert SelfieCustDataSource.CustType to pellaNo.Social.gtGluonChat.MessageTypes
        string enumName = Enum.GetName(typeof(SelfieCustDataSource.CustType), type);
        if (!string.IsNullOrEmpty(enumName))
        {
            gtGluonChat.MessageTypes msgType = gtGluonChat.MessageTypes.Chat;
            try
            {
                msgType =
                    (gtGluonChat.MessageTypes) (int) Enum.Parse(typeof(gtGluonChat.MessageTypes), enumName);
            }
            catch (Exception e)
            {
                string error = "Could not convert SelfieCustDataSource.CustType to ChatManager.MessageType";
                gtLogger.LogError("ChatScreen", error);
                gtCrittercism.LogHandledException(e);
                yield break;
            }
            
            currentMsgType = msgType;
        }

        // Shared by both directions. The animator event sets the flag that the wait loops poll
        // each frame. On the way down, the callback also brings back the chat field and
        // deactivates the list.
        bool isAnimComplete = false;
        Action animCompleteCallback = () => 
        {
            isAnimComplete = true;
            if (shouldAnimateDown)
            {
                // show the prompt and editing field
                chatField.gameObject.SetActive(true);
                contentListAnimator.gameObject.SetActive(false);
            }
        };

        // Going down triggers SlideDown and waits for Closed before unregistering, then refills
        // the list.
        if (shouldAnimateDown)
        {
            // hide the emoji intro text prompt and emoji area
            contentListAnimator.RegisterMecanimEvent(AnimEventClosed, animCompleteCallback);
            contentListAnimator.Trigger(AnimTriggerSlideDown);

            while (!isAnimComplete) yield return new WaitForEndOfFrame();
            
            contentListAnimator.UnregisterMecanimEvent(AnimEventClosed, animCompleteCallback);
        }
        else
        {
            // Going up swaps the chat field for the list and sets the prompt. The options are
            // filled in before SlideUp is triggered.
            chatField.gameObject.SetActive(false);
            contentListAnimator.gameObject.SetActive(true);
            
            switch (type)
            {
                case SelfieCustDataSource.CustType.Sticker:
                    emojiText.text = stickerString;
                    break;
                case SelfieCustDataSource.CustType.Emotion:
                    emojiText.text = reactionString;
                    break;
            }

        }
        
        UpdateOptionsList(type);
        
        if (!shouldAnimateDown)
        {
            // The same callback and flag are reused, so the flag must be cleared before waiting
            // for Opened.
            isAnimComplete = false;
            contentListAnimator.RegisterMecanimEvent(AnimEventOpened, animCompleteCallback);

            // show the selfie list
            contentListAnimator.Trigger(AnimTriggerSlideUp);

            while (!isAnimComplete) yield return new WaitForEndOfFrame();
            
            contentListAnimator.UnregisterMecanimEvent(AnimEventOpened, animCompleteCallback);
        }

        // Clears the handle once the animation is done.
        contentListsAnimCoroutine = null;
    }

    private void UpdateOptionsList(SelfieCustDataSource.CustType type)
    {
        // An option of the requested type is kept if it is marked for chat, its lock variable is
        // unset or nonzero, and either the tutorial is done or both costs are not above zero.
        // DebugUnlockOptions keeps every option of that type. For example, a paid sticker stays
        // hidden until the tutorial ends.
        List<ISelfieCustData> options =
            allOptions.FindAll(option => option.OptionType == type);
        VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        List<ISelfieCustData> filteredOptions =
            options.FindAll(option => (option.UseInChat &&
                                       (string.IsNullOrEmpty(option.LockedOnVariable) || varTable.GetValue(option.LockedOnVariable) != 0) &&
                                       (GameManager.Instance.IsTutorialDone || (option.HardCost <= 0 && option.SoftCost <= 0))) ||
                                       selfieDataSource.DebugUnlockOptions);

        // Re-registers the selection and purchase handlers each time before replacing the items.
        selfieScroller.SetUp(selfieDataSource, selfieEngine, HandleStickerSelected, HandleStickerBought);
        selfieScroller.SetItems(filteredOptions);
    }

    /// <summary>
    /// Looks up the icon with the "_icon" suffix first and falls back to the bare id: "star" tries
    /// "star_icon", then "star". If both are missing, an error is logged and the preview keeps its
    /// previous texture.
    /// </summary>
    private void SetIcon(ISelfieCustData data)
    {
        string iconId    = data.GetIconIdentifier();
        Sprite iconSprite = iconCache.GetIconFromCache(iconId + "_icon", true);
        if (iconSprite == null)
        {
            iconSprite = iconCache.GetIconFromCache(iconId, true);
        }
        
        if (iconSprite != null)
        {
            emojiImage.texture            = iconSprite.texture;
            AspectRatioFitter ar = emojiImage.GetComponent<AspectRatioFitter>();
            if (ar != null)
            {
                ar.aspectRatio = (float) iconSprite.texture.width / iconSprite.texture.height;
            }
        }
        else
        {
            gtLogger.LogError("Selfie", "You are missing Icons for selfie customization {0}", iconId);
        }
    }

}
