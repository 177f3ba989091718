/*
 * Runs the selfie editing screen: category toggles slide option lists in and out, picked options
 * go to the selfie engine, and a Next button leads through a text-entry stage to a chat post, a
 * share popup or a project-complete popup. Awake groups every option by category and Start wires
 * three list creators to the cell handlers. When the canvas opens, a coroutine waits until the
 * engine is free, then claims it for selfie editing. The field contentListsAnimCoroutine lets only
 * one list animation run at a time, and cell clicks are ignored while one runs. The field
 * currentlySelectedType records which list is open and decides whether preview touches reach the
 * engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Category toggles map to option categories by position: index i in categoryButtons is cast to
/// CustType i and back. The inspector order of the buttons must therefore follow the enum's numeric
/// order.
/// </summary>
public class SelfieCustScreen : UISceneScreen
{
    /// <summary>
    /// Open payload read by HandleUIOpenEvent. The flag cameFromChat makes Next post to chat and
    /// relabels the OK button. A non-null projInstance routes Next to the project-complete popup.
    /// The value screenToReopen is opened again after a chat post closes this screen, if the player
    /// is still in a room.
    /// </summary>
    public class Data
    {
        public gtProjectManager.ProjectInstance projInstance;
        public bool cameFromChat;
        public string selfieText = string.Empty;
        public string screenToReopen = string.Empty;
    }
    
    /// <summary>
    /// Event names that the list animator raises when a slide ends; each show or hide coroutine
    /// waits for one of these before it clears contentListsAnimCoroutine.
    /// </summary>
    private const string AnimEventClosed = "Closed";
    private const string AnimEventOpened = "Opened";
    private const string AnimEventLeftShown = "LeftShown";
    private const string AnimEventRightShown = "RightShown";

    /// <summary>
    /// Trigger names sent to the list animator; KrewVIP opens with its own slide-up trigger because
    /// it uses a separate cell container.
    /// </summary>
    private const string AnimTriggerSlideDown = "SlideDown";
    private const string AnimTriggerSlideUp = "SlideUp";
    private const string AnimTriggerSlideUpKrew = "SlideUpKrew";
    private const string AnimTriggerSlideLeft = "SlideLeft";
    private const string AnimTriggerSlideRight = "SlideRight";

    /// <summary>
    /// Variable read as a number for the share popup's fame value, and removed from the variable
    /// table when the screen is destroyed.
    /// </summary>
    public const string OpenSelfieFameVar = "open_selfie_fame";

    [SerializeField] private RawImage selfiePreview;

    [SerializeField] private gtToggle[] categoryButtons;
    [SerializeField] private SelfieCustListItemCreator optionsItemCreator;
    [SerializeField] private SelfieCustListItemCreator krewVipItemCreator;
    [SerializeField] private SelfieCustListItemCreator npcEmotionsItemCreator;
    [SerializeField] private RectTransform optionCellsParent;
    [SerializeField] private RectTransform krewVipCellsParent;
    [SerializeField] private SelectableTMPKeyboardText textField;
    [SerializeField] private MecanimController contentListAnimator;
    /// <summary>
    /// Null while no option list is open. While a list is open, drags, pinches and clicks on the
    /// preview are not passed to the engine.
    /// </summary>
    private SelfieCustDataSource.CustType? currentlySelectedType = null;
    private bool isNpcEmotionsListVislble;
    /// <summary>
    /// Non-null while a list slide coroutine runs; each coroutine sets it back to null at its end,
    /// and ToggleCategory and the cell handlers return early until then.
    /// </summary>
    private Coroutine contentListsAnimCoroutine;
    private EventTrigger selfiePreviewEventTrigger;
    /// <summary>
    /// Filled in Awake with one entry per enum value; a category with no options maps to an empty
    /// list, so indexing by any CustType finds a list.
    /// </summary>
    private Dictionary<SelfieCustDataSource.CustType, List<ISelfieCustData>> categorizedCustOptions;
    
    /// <summary>
    /// Pointers currently down on the preview, added on pointer down and removed on pointer up; two
    /// or more switch the preview from drag handling to pinch handling.
    /// </summary>
    private List<PointerEventData> touches = new List<PointerEventData>();
    /// <summary>
    /// Distance between the first two touches at the last pinch step, used as the baseline for the
    /// next HandlePinch call.
    /// </summary>
    private float pinchPreviousDistance;

    private const string NextText = "Next";
    private const string DoneText = "Done";
    private const string PostToChatText = "Post To Chat";

    /// <summary>
    /// Compared with the engine's current background id to decide whether the share confirmation
    /// logs an analytics event; the next two constants are passed to that event as its name and
    /// label.
    /// </summary>
    private const string CalroLioBackgroundId = "calrolio_selfie";
    private const string BackgroundSt2 = "CALROLIO";
    private const string BackgroundNVal = "pop_selfie";

    private GameManager gameManager;
    private SelfieEngine selfieEngine;
    private PopupManager popupManager;
    private ChatManager chatManager;
    private SceneManager sceneManager;
    private ListManager listMan;
    private SelfieCustDataSource selfieDataSource;
    private Player player;
    private VariableTable varTable;
    private Data screenData;

    /// <summary>
    /// Set when the screen is opened with the plain string "sticker"; the sticker list is opened
    /// only after the preview fade-in finishes.
    /// </summary>
    private bool startStickersOpen;

    protected override void Awake()
    {
        base.Awake();

        gameManager = GameManager.Instance;
        selfieEngine = gameManager.GetGtComponent<SelfieEngine>();
        popupManager = gameManager.GetGtComponent<PopupManager>();
        selfieDataSource = gameManager.GetGtComponent<SelfieCustDataSource>();
        chatManager = gameManager.GetGtComponent<ChatManager>();
        sceneManager = gameManager.GetGtComponent<SceneManager>();
        player = gameManager.GetGtComponent<Player>();
        varTable = gameManager.GetGtComponent<VariableTable>();
        listMan = gameManager.GetGtComponent<ListManager>();

        List<ISelfieCustData> allOptions = null;
        if (selfieDataSource != null)
        {
            allOptions = selfieDataSource.AllCustOptions;
        }
        else
        {
            // For tests that don't make it down into Start() because order of execution for generated tests
            allOptions = new List<ISelfieCustData>();
        }
        // Enum.GetValues returns an Array, so it is cast to the typed array to index categories
        // directly.
        SelfieCustDataSource.CustType[] categories = (SelfieCustDataSource.CustType[])Enum.GetValues(typeof(SelfieCustDataSource.CustType));
        categorizedCustOptions = new Dictionary<SelfieCustDataSource.CustType, List<ISelfieCustData>>(categories.Length);
        for (int i = 0; i < categories.Length; i++)
        {
            // FindAll runs its predicate immediately, so the lambda sees the current value of i
            // before the loop advances.
            categorizedCustOptions[categories[i]] = allOptions.FindAll((ISelfieCustData option) => option.OptionType == categories[i]);
        }

        // The preview's EventTrigger is disabled during text entry so drags and clicks stop
        // editing the selfie while typing.
        selfiePreviewEventTrigger = selfiePreview.GetComponent<EventTrigger>();

        for (int i = 0; i < categoryButtons.Length; i++)
        {
            gtToggle categoryButton = categoryButtons[i];

            // Init cells here to establish ToggleGroup before cells get enabled
            SelfieCustCategoryCell cell = categoryButton.GetComponent<SelfieCustCategoryCell>();
            if (cell != null)
            {
                // Each category cell gets its button index, which is the same number as its
                // CustType.
                cell.Init(i);
            }
        }

        // The canvas open event starts the wait-then-fade coroutine; the open payload itself
        // arrives separately through HandleUIOpenEvent.
        GetComponent<gtCanvas>().OnStartOpen += OnCanvasOpen;
    }

    protected override void Start()
    {
        base.Start();

        // Main options and Krew VIPs share one selection handler, which branches on the open
        // category; NPC emotions get their own handler, and all three share the purchase handler.
        optionsItemCreator.SetUp(selfieDataSource, selfieEngine,
                                 HandleOptionCellSelected, HandleOptionPurchased);
        krewVipItemCreator.SetUp(selfieDataSource, selfieEngine,
                                 HandleOptionCellSelected, HandleOptionPurchased);
        npcEmotionsItemCreator.SetUp(selfieDataSource, selfieEngine,
                                     HandleNPCEmotionSelected, HandleOptionPurchased);

        // Sets the bottom HUD button to Next (or Post To Chat) and binds it to
        // HandleNextButtonPressed before the player can press anything.
        UpdateBottomHudOkButton();
    }

    /// <summary>
    /// Undoes what WaitForHeadshotComplete set up: the engine is turned off, its state reset to
    /// None and the buy handler removed. The fame variable is cleared and the HUD OK button is
    /// hidden with its default label.
    /// </summary>
    private void OnDestroy()
    {
        if (selfieEngine != null)
        {
            selfieEngine.SetActive(false);
            selfieEngine.engineState = SelfieEngine.State.None;
            selfieEngine.OnBuyButtonPressed -= HandleOptionPurchased;
        }

        varTable.RemoveString(OpenSelfieFameVar);
        BottomHUD.UpdateOkButton(false, "OK");
    }

    private void OnCanvasOpen()
    {
        StartCoroutine(WaitForHeadshotComplete());
    }

    /// <summary>
    /// While the engine is busy with a headshot or emoji capture, the preview is held black each
    /// frame. After that the engine is put into Selfie state, its texture shown and its buy event
    /// hooked. The preview then fades to white over half a second.
    /// </summary>
    private IEnumerator WaitForHeadshotComplete()
    {
        while (selfieEngine.engineState == SelfieEngine.State.Headshot
            || selfieEngine.engineState == SelfieEngine.State.Emoji)
        {
            selfiePreview.color = Color.black;
            yield return null;
        }

        selfieEngine.engineState = SelfieEngine.State.Selfie;
        selfiePreview.texture = selfieEngine.SelfieTexture;
        selfieEngine.OnBuyButtonPressed += HandleOptionPurchased;
        selfieEngine.SetActive(true);

        int selfieDone = varTable.GetValue("SelfieTutDone");

        // Tutorial path, taken when the tutorial is not done and SelfieTutDone is not 1. The
        // engine is prepared and the screen jumps straight to text entry.
        if (!GameManager.Instance.IsTutorialDone && selfieDone != 1)
        {
            // Pre-select default VIP
            List<ISelfieCustData> krewVIPs = categorizedCustOptions[SelfieCustDataSource.CustType.KrewVIP];
            foreach (ISelfieCustData data in krewVIPs)
            {
                KrewVipData krewVipData = data as KrewVipData;

                // && binds tighter than ||, so each id is matched only when its own tutorial
                // choice flag is set; the first match is bought, selected and shown, and the loop
                // stops.
                if (selfieDataSource.TutChoseSyvania && data.Id == "syvania_style01" ||
                    selfieDataSource.TutChoseDordania && data.Id == "dordania_style01")
                {
                    // The tutorial VIP is recorded as purchased directly, with no cost check or
                    // currency spend.
                    selfieDataSource.PurchaseOption(data);
                    selfieEngine.SetVIPSelected(krewVipData);
                    selfieEngine.ShowVIP(krewVipData, false, true);
                    break;
                }
            }

            // Hehe. Skip the final screen.
            selfieEngine.Select(null);
            AdvanceToTextEntryStage();
        }

        // Linear fade from whatever colour the preview holds to white. For example, at 0.25 s
        // elapsed the lerp factor is 0.25 / 0.5 = 0.5, halfway.
        float animElapsedTime = 0f;
        float totalAnimTime = 0.5f;
        Color fadeFromColour = selfiePreview.color;

        while (animElapsedTime < totalAnimTime)
        {
            selfiePreview.color = Color.Lerp(fadeFromColour, Color.white, (animElapsedTime / totalAnimTime));
            animElapsedTime += Time.deltaTime;
            yield return null;
        }

        // The loop ends before the factor reaches exactly 1, so the final colour is set
        // explicitly.
        selfiePreview.color = Color.white;

        if (startStickersOpen)
        {
            ToggleCategory(SelfieCustDataSource.CustType.Sticker);
        }
    }

    public override string ScreenName
    {
        get
        {
            return "Selfie";
        }
    }

    /// <summary>
    /// The payload is either a Data object, whose text pre-fills the field, or any other value
    /// converted to a string. Only the string "sticker" opens the sticker list; a null payload
    /// converts to an empty string and changes nothing.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        base.HandleUIOpenEvent(data);

        screenData = data as Data;
        if (screenData != null)
        {
            textField.Text = screenData.selfieText;
        }
        else
        {
            string s = Convert.ToString(data);
            if (s == "sticker")
            {
                startStickersOpen = true;
            }
        }
    }

    /// <summary>
    /// After the tutorial, closing asks for confirmation: discard shuts the screen down and hides
    /// item callouts, cancel keeps it open. During the tutorial the close is always cancelled, so
    /// the screen cannot be left.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        int selfieDone = varTable.GetValue("SelfieTutDone");

        if (GameManager.Instance.IsTutorialDone || selfieDone == 1)
        {
            popupManager.PopupAlert("WHOOPS!",
                                    "Your selfie is not complete. Discard anyway?",
                                    "discard", "cancel",
                                    (Alert popup) =>
                                    {
                                        Shutdown();

                                        DeactivateItemCallouts();
                                    },
                                    (Alert popup) =>
                                    {
                                        CancelShutdown();
                                    });
        }
        else
        {
            CancelShutdown();
        }
    }

    /// <summary>
    /// One-shot handler for the scene manager's post-scene action: it unsubscribes itself first and
    /// then reopens the requested screen only while the chat manager reports the player in a room.
    /// </summary>
    private void OnClosed()
    {
        sceneManager.PostSceneAction -= OnClosed;
        if (screenData != null && !string.IsNullOrEmpty(screenData.screenToReopen) && chatManager.IsInRoom)
        {
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen(screenData.screenToReopen);
        }
    }

    /// <summary>
    /// Another canvas screen closing over this one may have changed the HUD button, so the label
    /// and callback are restored.
    /// </summary>
    public override void OnUICanvasScreenClosed(string canvasScreenName)
    {
        base.OnUICanvasScreenClosed(canvasScreenName);

        UpdateBottomHudOkButton();
    }

    /// <summary>
    /// Back steps out one level at a time: first an open option list, then the text-entry stage,
    /// and only then the whole screen. During the tutorial, leaving text entry is refused with a
    /// popup instead.
    /// </summary>
    public void HandleBackButtonPressed()
    {
        if (currentlySelectedType.HasValue)
        {
            HideList();
        }
        else if (textField.gameObject.activeSelf)
        {
            int selfieDone = varTable.GetValue("SelfieTutDone");

            if (!GameManager.Instance.IsTutorialDone && selfieDone != 1)
            {
                string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_tutorial_title"));
                string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_tutorial"));

                popupManager.PopupSimple(title,
                                         body,
                                         "ok", null);
            }
            else
            {
                textField.gameObject.SetActive(false);
                UpdateBottomHudOkButton();
                selfiePreviewEventTrigger.enabled = true;
            }
        }
        else
        {
            HandleUICloseEvent();
        }
    }

    public override void AndroidClose()
    {
        HandleBackButtonPressed();
    }

    public void HandleNextButtonPressed(bool awardRewards = false,
                                        ScreenCallback postShutdown = null,
                                        ScreenCallback onCancelShutdown = null,
                                        string openingScreen = "")
    {
        // Next does nothing until WaitForHeadshotComplete has put the engine into Selfie state.
        if (selfieEngine.engineState != SelfieEngine.State.Selfie)
        {
            return;
        }

        if (textField.gameObject.activeSelf)
        {
            // The profanity check applies only at the text-entry stage; a hit shows a popup and
            // stops, leaving everything as it was.
            bool hasProfanity = gtStringManager.Instance.DoesStringContainProfanity(textField.Text);
            if (hasProfanity)
            {
                string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:profanity_title"));
                string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:profanity"));
                
                popupManager.PopupSimple(title, body, "ok", null);
                return;
            }
        }

        // Clears the engine's current selection before the selfie is shared or captured.
        selfieEngine.Select(null);

        // Coming from chat skips the text stage: the first Next press posts straight away.
        // Otherwise the share or project popup appears only once the text field is showing.
        if (textField.gameObject.activeSelf || (screenData != null && screenData.cameFromChat))
        {
            if (screenData != null && screenData.cameFromChat)
            {
                StartCoroutine(PostChatSelfie());
            }
            else if (screenData == null || screenData.projInstance == null)
            {
                double open_selfie_fame = 0;
                // TryParse leaves 0 when the variable is missing or not a number, so the popup
                // then shows no fame.
                double.TryParse(varTable.GetString(OpenSelfieFameVar), out open_selfie_fame);

                string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_confirm_title"));
                string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_confirm"));

                // Popup stuff
                popupManager.PopupSelfie(title,
                                         body,
                                         textField.Text,
                                         open_selfie_fame,
                             (SelfieSharePopup popup) =>
                             {
                                 // Confirming the share counts toward selfie quest goals;
                                 // cancelling only restores the HUD button.
                                 gameManager.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("selfie"), 0, 0, 0);

                                 // Analytics
                                 if (selfieEngine.CurrentBackgroundId == CalroLioBackgroundId)
                                 {
                                     AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                                     var values = new Dictionary<string, object>();
                                     am.AddPlayerData(values);
                                     am.LogEvent(BackgroundNVal,
                                                 AnalyticsManager.EventCategory.ECO.ToString(),
                                                 BackgroundSt2,
                                                 null,
                                                 player.Data.CurrentLevel,
                                                 0,
                                                 values);
                                 }

                                 // Marks the tutorial selfie as done, which switches the close,
                                 // back and text-field handling in this class to their
                                 // post-tutorial behaviour.
                                 if (!GameManager.Instance.IsTutorialDone)
                                 {
                                     varTable.SetValue("SelfieTutDone", 1);
                                 }
                             },
                             (SelfieSharePopup popup) =>
                             {
                                 UpdateBottomHudOkButton();
                             });
            }
            else
            {
                // Construction save project popup
                popupManager.PopupProjectComplete(textField.Text,
                                                  (SelfieSharePopup popup) =>
                                                  {
                                                      gameManager.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("selfie"), 0, 0, 0);
                                                      gameManager.GetGtComponent<ProjectManager>().CompletePendingProject();
                                                  },
                                                  projectInstance: screenData.projInstance);
            }

            // After the tutorial, the text field is closed and preview editing restored as soon as
            // the popup appears; during the tutorial they stay as they are until the popup is
            // answered.
            int selfieDone = varTable.GetValue("SelfieTutDone");

            if (GameManager.Instance.IsTutorialDone || selfieDone == 1)
            {
                textField.gameObject.SetActive(false);
                selfiePreviewEventTrigger.enabled = true;
            }
        }
        else if (CanUseAllSelectedOptions())
        {
            AdvanceToTextEntryStage();
        }
    }

    /// <summary>
    /// Captures the finished frame, sends it to the chat server as a selfie post, then shuts the
    /// screen down. OnClosed is queued to run after the scene change.
    /// </summary>
    IEnumerator PostChatSelfie()
    {
        // The texture is generated only after the current frame has finished rendering.
        yield return new WaitForEndOfFrame();

        byte[] data = null;
        string path = string.Empty;
        string guid = string.Empty;
        selfieEngine.GenerateTextureData(out data, out path, out guid, false, true);
        // If no image data came back, nothing is posted, but the screen still shuts down.
        if (data != null)
        {
            chatManager.Server.MakeSelfiePost(data, guid);
        }
        // Removing before adding keeps OnClosed registered only once even if this coroutine runs
        // more than once.
        sceneManager.PostSceneAction -= OnClosed;
        sceneManager.PostSceneAction += OnClosed;
        Shutdown();
    }

    /// <summary>
    /// UI entry point for category buttons. The button's position in categoryButtons becomes the
    /// category; for example, the button at index 2 opens CustType value 2.
    /// </summary>
    public void ToggleCategory(gtToggle button)
    {
        if (selfieEngine.engineState != SelfieEngine.State.Selfie)
        {
            // Any click before the engine reaches Selfie state is undone by switching the toggle
            // back off.
            button.isOn = false;
            return;
        }

        int buttonIndex = Array.IndexOf(categoryButtons, button);

        if (buttonIndex < 0)
        {
            gtLogger.LogError("Button not managed by the SelfieCustScreen! - " + button.name);
        }
        else
        {
            ToggleCategory((SelfieCustDataSource.CustType)buttonIndex);
        }
    }

    /// <summary>
    /// Closing works by toggling the open category again, which takes the deselect branch of
    /// ToggleCategory. The button is then switched off by hand, since this may not come from a
    /// click.
    /// </summary>
    public void HideList()
    {
        if (currentlySelectedType.HasValue)
        {
            SelfieCustDataSource.CustType type = currentlySelectedType.Value;

            ToggleCategory(type);
            categoryButtons[(int)type].isOn = false;
        }
    }

    /// <summary>
    /// Slides the NPC emotions panel back out; the coroutine handle is stored so other list actions
    /// wait until it finishes.
    /// </summary>
    public void HideSecondaryList()
    {
        contentListsAnimCoroutine = StartCoroutine(HideNPCEmotionsList());
    }

    /// <summary>
    /// Opens, switches or closes option lists. Requests arriving while a slide is still running are
    /// dropped.
    /// </summary>
    private void ToggleCategory(SelfieCustDataSource.CustType category)
    {
        if (contentListsAnimCoroutine != null)
        {
            return;
        }
        
        // Disable Chat Animations on Magazine BG.
        bool isMagazineBG = IsMagazineBG();
        // Three cases are blocked with a warning popup: Chat while the selected VIP's extra info
        // marks chat as disabled, and Chat, KrewVIP or Sticker while a magazine background is in
        // use.
        if (DoesVIPDisableChat(category) || (isMagazineBG && (SelfieCustDataSource.CustType.Chat == category ||
                                                              SelfieCustDataSource.CustType.KrewVIP == category ||
                                                              SelfieCustDataSource.CustType.Sticker == category)))
        {
            // The generic people warning is replaced by a background-specific text when the
            // magazine background is the cause; closing the popup switches the blocked category's
            // button off.
            string popUpText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_bubble_ppl"));
            
            if (isMagazineBG && SelfieCustDataSource.CustType.Chat == category)
            {
                popUpText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_bubble_bg"));
            }
            else if (isMagazineBG && SelfieCustDataSource.CustType.KrewVIP == category)
            {
                popUpText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_member_bg"));
            }
            else if (isMagazineBG && SelfieCustDataSource.CustType.Sticker == category)
            {
                popUpText = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_sticker_bg"));
            }
            
            popupManager.PopupSimple(listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_title")),
                                     popUpText,
                                     "OK",
                                     (SimplePopup a) =>
                                     {
                                         categoryButtons[(int)category].isOn = false;
                                     });
            return;
        }

        if (currentlySelectedType.HasValue &&
            currentlySelectedType.Value == category)
        {
            // Category has been de-selected.
            currentlySelectedType = null;
            contentListsAnimCoroutine = StartCoroutine(HideContentLists());
        }
        else
        {
            // Whether a list was already open is read before currentlySelectedType is overwritten;
            // it tells the coroutine to slide the old list down before the new one comes up.
            contentListsAnimCoroutine = StartCoroutine(ShowContentLists(category, currentlySelectedType.HasValue));
            currentlySelectedType = category;
        }
    }

    /// <summary>
    /// Applies a picked option from the main or VIP list. VIPs open their emotions panel and keep
    /// the list open. Background choices may be refused or may change the player layout, and any
    /// other pick closes the list and is applied with Set.
    /// </summary>
    private void HandleOptionCellSelected(SelfieCustOptionCell selectedCell)
    {
        if (contentListsAnimCoroutine != null || !currentlySelectedType.HasValue)
        {
            // Ignore clicks while animating or if no category has been selected.
            return;
        }

        SelfieCustDataSource.CustType category = currentlySelectedType.Value;
        ISelfieCustData option = selectedCell.CustOption;

        if (category == SelfieCustDataSource.CustType.KrewVIP)
        {
            KrewVipData vipData = option as KrewVipData;

            // Picking a VIP that disables chat is refused only while a chat bubble is already in
            // the selfie.
            if (DoesVIPDisableChat(vipData))
            {
                // Chat Bubbles are not supported with NPCs
                string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_title"));
                string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_ppl_bubble"));
                popupManager.PopupSimple(title, body, "OK", null);
            }
            else
            {
                selfieEngine.SetVIPSelected(vipData);

                // Locked VIPs are still selected and shown, but their emotions panel opens only
                // once they are unlocked; buying them goes through the purchase handler instead.
                if (!selfieDataSource.IsOptionLocked(option))
                {
                    contentListsAnimCoroutine = StartCoroutine(ShowNPCEmotionsList(vipData.Emotions, vipData));
                }
                
                krewVipItemCreator.UpdateItems();
                selfieEngine.ShowVIP(vipData, true, true);
            }

            return;
        }

        if (category == SelfieCustDataSource.CustType.Background)
        {
            // A magazine background cannot be combined with a sad or upset pose or with any chat,
            // sticker or VIP item; if any is in use, the background is refused and nothing
            // changes.
            if (IsMagazineBG(option))
            {
                // Check if any Sad/Upset/Chat/Sticker/Krew supporting Magazins.
                bool sadUpsetPosePicked = false;
                List<ISelfieCustData> emotionSelections = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Emotion);
                if (emotionSelections != null)
                {
                    for (int i = 0; i < emotionSelections.Count; i++)
                    {
                        if (emotionSelections[i].Id == "pose_upset" ||
                            emotionSelections[i].Id == "pose_sad")
                        {
                            sadUpsetPosePicked = true;
                            break;
                        }
                    }
                }

                List<ISelfieCustData> chatSelections = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Chat);
                List<ISelfieCustData> stickerSelections = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Sticker);
                List<ISelfieCustData> krewSelections = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.KrewVIP);
                
                if (sadUpsetPosePicked ||
                    ((chatSelections != null && chatSelections.Count > 0) ||
                     (stickerSelections != null && stickerSelections.Count > 0) ||
                     (krewSelections != null && krewSelections.Count > 0)))
                {
                    string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_title"));
                    string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_warning_multi_bg"));
                    popupManager.PopupSimple(title, body, "OK", null);
                    
                    return;
                }
                else
                {
                    // Magazine layout: the player is scaled to 1.5, reset to default and then
                    // moved 44 units down.
                    selfieEngine.SetPlayerScale(1.5f);
                    selfieEngine.SetPlayerToDefaultPosition();
                    selfieEngine.SetPlayerPosition(new Vector2(0.0f, -44f));
                    
                    //KRW-4207, Hack to get Sticker FG is Magazine BG has been chosen
                    List<ISelfieCustData> foregrounds = null;
                    // Looks for the sticker whose extra info equals the chosen background's id and
                    // places a copy of it as a Sticker-type foreground item, raised by its own
                    // title offset. Only the first match is used.
                    if (categorizedCustOptions.TryGetValue(SelfieCustDataSource.CustType.Sticker, out foregrounds))
                    {
                        foreach(ISelfieCustData cat in foregrounds)
                        {
                            if(cat.AdditionalInfo == option.Id)
                            {
                                SelfieCustOption data = new SelfieCustOption(SelfieCustDataSource.CustType.Sticker,
                                                                             cat.Id,
                                                                             cat.LevelRequirement,
                                                                             cat.SoftCost,
                                                                             cat.HardCost,
                                                                             cat.LockedOnVariable,
                                                                             cat.AdditionalInfo,
                                                                             cat.GroupLevel,
                                                                             cat.UseInChat,
                                                                             cat.TitleStickerOffset);
                                selfieEngine.PlaceForegroundItem(data, new Vector2(0.0f, cat.TitleStickerOffset));
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Leaving a magazine background undoes its layout: the scale call gets 0, the
                // player returns to default position and the placed title sticker is removed.
                selfieEngine.SetPlayerScale(0.0f);
                selfieEngine.SetPlayerToDefaultPosition();
                selfieEngine.ClearForegroundItem();
            }
        }
        
        // Refreshes the cells, closes the list and then applies the option; a refused magazine
        // background returned earlier and never reaches these steps.
        optionsItemCreator.UpdateItems();
        HideList();
        selfieEngine.Set(option);
    }

    /// <summary>
    /// Applies an emotion from the VIP's secondary panel. The panel only makes sense while the
    /// KrewVIP category is open, so any other category is logged and ignored.
    /// </summary>
    private void HandleNPCEmotionSelected(SelfieCustOptionCell cell)
    {
        if (contentListsAnimCoroutine != null || !currentlySelectedType.HasValue)
        {
            // Ignore clicks while animating or if no category has been selected.
            return;
        }

        SelfieCustDataSource.CustType category = currentlySelectedType.Value;
        if (category != SelfieCustDataSource.CustType.KrewVIP)
        {
            gtLogger.LogError("Cell not configured properly!");
            return;
        }

        selfieEngine.Set(cell.CustOption);
        npcEmotionsItemCreator.UpdateItems();
        HideList();
    }

    /// <summary>
    /// On success, the cell's list is refreshed. The end callback then re-runs the selection as if
    /// the cell had been clicked: through the emotion handler while the emotions panel is showing,
    /// otherwise through the main handler.
    /// </summary>
    private void HandleOptionPurchased(SelfieCustOptionCell selectedCell)
    {
        HandleOptionPurchased(selectedCell.CustOption,
            () => { UpdateOptionCellPurchaseState(selectedCell); },
            () => {
                //If we went back and are still on emotions (correct) else go back to VIP screen
                if (isNpcEmotionsListVislble)
                    HandleNPCEmotionSelected(selectedCell);
                else
                    HandleOptionCellSelected(selectedCell);
            });
    }

    private void HandleOptionPurchased(ISelfieCustData data)
    {
        HandleOptionPurchased(data, null, null);
    }

    /// <summary>
    /// Combining with += works even when the caller passes null, so purchaseSuccessCallback is
    /// always callable. The caller's action runs before the option is recorded as purchased and
    /// lock states refreshed.
    /// </summary>
    private void HandleOptionPurchased(ISelfieCustData data, Action purchaseSuccessCallback, Action endCheckCallback)
    {
        purchaseSuccessCallback += () =>
        {
            selfieDataSource.PurchaseOption(data);
            selfieEngine.RefreshLockedStates();
        };

        // Both balances are checked before anything is spent. Example: HardCost 0 and SoftCost 100
        // with enough cash spends 100 cash and completes at once. Any HardCost above 0 waits for
        // the gem confirmation popup.
        if (!gameManager.CheckCost("gems", data.HardCost))
        {
            popupManager.PopupNotEnoughCurrency("gems", data.HardCost);
        }
        else if (!gameManager.CheckCost("cash", data.SoftCost))
        {
            popupManager.PopupNotEnoughCurrency("cash", data.SoftCost);
        }
        else if (data.HardCost > 0)
        {
            popupManager.PopupSpendGems(data.HardCost, (popup) =>
                                                       {
                                                           gameManager.SpendCost("gems", data.HardCost);
                                                           purchaseSuccessCallback();
                                                       });
        }
        else
        {
            gameManager.SpendCost("cash", data.SoftCost);
            purchaseSuccessCallback();
        }

        // The end callback runs right after the checks, whatever their outcome and before any gem
        // popup is answered.
        if (endCheckCallback != null)
            endCheckCallback();
    }

    /// <summary>
    /// Slides the lists off screen. Category buttons are disabled for the duration, and the
    /// completion callback is registered before the trigger so the Closed event is not missed.
    /// </summary>
    private IEnumerator HideContentLists()
    {
        SetTogglesEnabled(false);

        // Animate lists offscreen.
        bool isAnimComplete = false;
        Action animCompleteCallback = () => { isAnimComplete = true; };
        contentListAnimator.RegisterMecanimEvent(AnimEventClosed, animCompleteCallback);

        contentListAnimator.Trigger(AnimTriggerSlideDown);
        while (!isAnimComplete)
        {
            yield return new WaitForEndOfFrame();
        }

        contentListAnimator.UnregisterMecanimEvent(AnimEventClosed, animCompleteCallback);
        // Clearing the handle lets ToggleCategory and the cell handlers accept input again.
        contentListsAnimCoroutine = null;

        SetTogglesEnabled(true);
    }

    /// <summary>
    /// Opens a category list. Any list already showing slides down first, its content is swapped
    /// while hidden, and then it slides up. Each stage waits for its animator event.
    /// </summary>
    private IEnumerator ShowContentLists(SelfieCustDataSource.CustType type, bool shouldAnimateDown)
    {
        SetTogglesEnabled(false);

        bool isAnimComplete = false;
        Action animCompleteCallback = () => { isAnimComplete = true; };

        if (shouldAnimateDown)
        {
            // Animate lists offscreen.
            contentListAnimator.RegisterMecanimEvent(AnimEventClosed, animCompleteCallback);

            contentListAnimator.Trigger(AnimTriggerSlideDown);
            while (!isAnimComplete)
            {
                yield return new WaitForEndOfFrame();
            }

            contentListAnimator.UnregisterMecanimEvent(AnimEventClosed, animCompleteCallback);
        }

        // Update the options list at its hidden point.
        UpdateOptionsList(type);

        // The completion flag and callback are reused for the slide-up stage, so the flag is reset
        // before registering for the Opened event.
        isAnimComplete = false;
        contentListAnimator.RegisterMecanimEvent(AnimEventOpened, animCompleteCallback);

        contentListAnimator.Trigger(type == SelfieCustDataSource.CustType.KrewVIP
                ? AnimTriggerSlideUpKrew : AnimTriggerSlideUp);

        while (!isAnimComplete)
        {
            yield return new WaitForEndOfFrame();
        }

        contentListAnimator.UnregisterMecanimEvent(AnimEventOpened, animCompleteCallback);
        contentListsAnimCoroutine = null;

        SetTogglesEnabled(true);
    }

    /// <summary>
    /// Fills the emotions panel before sliding it in from the side; the visible flag is set only
    /// after the LeftShown event, and purchase callbacks use it to pick a handler.
    /// </summary>
    private IEnumerator ShowNPCEmotionsList(KrewVipOption[] emotions, KrewVipData vipData = null)
    {
        SetTogglesEnabled(false);

        UpdateNPCEmotionsList(emotions);

        bool isAnimComplete = false;
        Action animCompleteCallback = () => { isAnimComplete = true; };
                contentListAnimator.RegisterMecanimEvent(AnimEventLeftShown, animCompleteCallback);

        contentListAnimator.Trigger(AnimTriggerSlideLeft);
        while (!isAnimComplete)
        {
            yield return new WaitForEndOfFrame();
        }

        contentListAnimator.UnregisterMecanimEvent(AnimEventLeftShown, animCompleteCallback);
        isNpcEmotionsListVislble = true;
        contentListsAnimCoroutine = null;

        SetTogglesEnabled(true);
    }


    /// <summary>
    /// Slides the emotions panel back; until RightShown arrives, the visible flag stays true and
    /// toggles stay disabled.
    /// </summary>
    private IEnumerator HideNPCEmotionsList()
    {
        SetTogglesEnabled(false);
        
        bool isAnimComplete = false;
        Action animCompleteCallback = () => { isAnimComplete = true; };
        contentListAnimator.RegisterMecanimEvent(AnimEventRightShown, animCompleteCallback);
        contentListAnimator.Trigger(AnimTriggerSlideRight);
        while (!isAnimComplete)
        {
            yield return new WaitForEndOfFrame();
        }

        contentListAnimator.UnregisterMecanimEvent(AnimEventRightShown, animCompleteCallback);
        isNpcEmotionsListVislble = false;
        contentListsAnimCoroutine = null;

        SetTogglesEnabled(true);
    }

    /// <summary>
    /// Gate for leaving the editing stage, checked in order: player level, then group level, then
    /// unpaid items. The first failure shows a popup and returns false.
    /// </summary>
    private bool CanUseAllSelectedOptions()
    {
        if (selfieDataSource.DebugUnlockOptions)
        {
            return true;
        }

        List<ISelfieCustData> selectedOptions = selfieEngine.GetAllUsedOptions();
        // Example: at player level 5, with selected options requiring levels 9 and 7, both are
        // locked; after the ascending sort, the popup names level 7.
        List<ISelfieCustData> lockedOptions = selectedOptions.FindAll(data => data.LevelRequirement > player.Data.CurrentLevel);

        if (lockedOptions.Count > 0)
        {
            lockedOptions.Sort((x, y) => x.LevelRequirement.CompareTo(y.LevelRequirement));

            string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_locked_items_title"));
            string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_locked_items"));

            // For example ~item_level~
            varTable.SetString("item_level", lockedOptions[0].LevelRequirement.ToString());
            body = varTable.FillInString(body);
            popupManager.PopupSimple(title,
                                     body,
                                     "ok", null,
                                     "popup_lock");
            return false;
        }

        // The group level gate compares each option's group level with the variable
        // highest_group_level; the lowest blocking level is shown, as with player levels.
        List<ISelfieCustData> groupLockedOptions = selectedOptions.FindAll(data => data.GroupLevel > varTable.GetValue("highest_group_level"));
        if (groupLockedOptions.Count > 0)
        {
            groupLockedOptions.Sort((x, y) => x.GroupLevel.CompareTo(y.GroupLevel));

            string title = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_level_lock_title"));
            string body = listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:selfie_group_level_lock"));

            // For example ~group_level~
            varTable.SetString("group_level", groupLockedOptions[0].GroupLevel.ToString());
            body = varTable.FillInString(body);
            popupManager.PopupSimple(title, body,
                                     "ok", null,
                                     "popup_lock");
            return false;
        }

        // List out unpaid stuff and activate a popup to ask if user would like to buy these items.
        int totalSoftCost = 0;
        int totalHardCost = 0;
        // Free items are never counted as unpaid, even if they are not marked as purchased.
        List<ISelfieCustData> unpaidOptions = selectedOptions.FindAll(data => !selfieDataSource.IsOptionPurchased(data) && (data.HardCost > 0 || data.SoftCost > 0));
        for (int i = 0; i < unpaidOptions.Count; ++i)
        {
            ISelfieCustData data = unpaidOptions[i];
            totalSoftCost += data.SoftCost;
            totalHardCost += data.HardCost;
        }

        // With unpaid items, the popup's buy or remove choice arrives later, so this call returns
        // false. Either choice calls Next again, which re-runs this check.
        if (unpaidOptions.Count > 0)
        {
            string title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_unpaid_title"));
            string body = listMan.GetRandomItem(gtHelpers.Hash("popup_text:selfie_unpaid"));
            popupManager.PopupUnpaidItems(title,
                                          body,
                                          (UnpaidItemsPopup popup) =>
                                          {
                                              // This will close the dialog.
                                              if (!gameManager.CheckCost("gems", totalHardCost))
                                              {
                                                  popupManager.PopupNotEnoughCurrency("gems", totalHardCost);
                                              }
                                              else if (!gameManager.CheckCost("cash", totalSoftCost))
                                              {
                                                  popupManager.PopupNotEnoughCurrency("cash", totalSoftCost);
                                              }
                                              else
                                              {
                                                  // Both totals are spent only after both checks pass;
                                                  // every unpaid option is then recorded as purchased
                                                  // before Next is retried.
                                                  gameManager.SpendCost("gems", totalHardCost);
                                                  gameManager.SpendCost("cash", totalSoftCost);
                          
                                                  for (int i = 0; i < unpaidOptions.Count; ++i)
                                                  {
                                                      selfieDataSource.PurchaseOption(unpaidOptions[i]);
                                                  }

                                                  selfieEngine.RefreshLockedStates();
                                                  HandleNextButtonPressed();
                                              }
                                          },
                                          (UnpaidItemsPopup popup) =>
                                          {
                                              // Declining removes the unpaid items from the
                                              // selfie, so the retried Next passes the unpaid
                                              // check.
                                              for (int i = 0; i < unpaidOptions.Count; ++i)
                                              {
                                                  selfieEngine.Remove(unpaidOptions[i]);
                                              }
                                              HandleNextButtonPressed();
                                          });
        }
        return unpaidOptions.Count == 0;
    }

    /// <summary>
    /// Closes any open list and shows the text field. The HUD button is relabelled Done and the
    /// preview's event trigger disabled, so touches no longer move items.
    /// </summary>
    private void AdvanceToTextEntryStage()
    {
        if (currentlySelectedType.HasValue)
        {
            HideList();
        }

        textField.gameObject.SetActive(true);
        UpdateBottomHudOkButton();
        selfiePreviewEventTrigger.enabled = false;
    }

    /// <summary>
    /// Drag begin, end and click reach the engine only with fewer than two touches and no option
    /// list open; coordinates are first mapped into the preview's 0 to 1 space.
    /// </summary>
    public void HandleSelfiePreviewDragBegin(BaseEventData baseData)
    {
        if (touches.Count < 2)
        {
            if (!currentlySelectedType.HasValue)
            {
                selfieEngine.HandleDragBegin(CreateSelfieViewportPoint(baseData));
            }
        }
    }

    public void HandleSelfiePreviewDragEnd(BaseEventData baseData)
    {
        if (touches.Count < 2)
        {
            if (!currentlySelectedType.HasValue)
            {
                selfieEngine.HandleDragEnd(CreateSelfieViewportPoint(baseData), baseData);
            }
        }
    }

    public void HandleSelfiePreviewDrag(BaseEventData baseData)
    {
        if (!currentlySelectedType.HasValue)
        {
            if (touches.Count < 2)
            {
                selfieEngine.HandleDrag(CreateSelfieViewportPoint(baseData));
            }
            else // If we're using two touches, only handle the pinch.
            {
                // Only moves of the first two touches drive the pinch. Example: fingers were 100
                // apart and now are 120, so HandlePinch gets 120 and 100, and 120 becomes the new
                // baseline.
                if (baseData == touches[0] || baseData == touches[1])
                {
                    float currentDistance = Vector2.Distance(touches[0].position, touches[1].position);
                    selfieEngine.HandlePinch(currentDistance, pinchPreviousDistance);
                    pinchPreviousDistance = Vector2.Distance(touches[0].position, touches[1].position);
                }
            }
        }
    }

    public void HandleSelfiePreviewClick(BaseEventData baseData)
    {
        if (touches.Count < 2)
        {
            if (!currentlySelectedType.HasValue)
            {
                selfieEngine.HandleClick(CreateSelfieViewportPoint(baseData), baseData);
            }

            // Any single-touch tap on the preview also closes an open option list.
            HideList();
        }
    }

    /// <summary>
    /// The pinch baseline is taken when the second touch lands, so the first pinch step measures
    /// change from that moment.
    /// </summary>
    public void HandleSelfiePreviewPointerDown(BaseEventData baseData)
    {
        touches.Add(baseData as PointerEventData);
        if (touches.Count == 2)
        {
            pinchPreviousDistance = Vector2.Distance(touches[0].position, touches[1].position);
        }
    }

    public void HandleSelfiePreviewPointerUp(BaseEventData baseData)
    {
        touches.Remove(baseData as PointerEventData);
    }

    /// <summary>
    /// Turns a pointer's screen position into a 0 to 1 point inside the preview, clamped at the
    /// edges. No camera is passed, which Unity treats as a screen-space overlay canvas.
    /// </summary>
    private Vector2 CreateSelfieViewportPoint(BaseEventData baseData)
    {
        PointerEventData ped = baseData as PointerEventData;
        Vector2 viewportPoint = Vector2.zero;
        RectTransform viewportTransformData = selfiePreview.rectTransform;

        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewportTransformData,
                                                                ped.position,
                                                                null,
                                                                out viewportPoint);

        Vector2 size = viewportTransformData.rect.size;
        Vector2 pivot = viewportTransformData.pivot;
        // The local point is measured from the pivot, so adding size times pivot shifts it to the
        // rect's lower-left corner. Example: width 400, pivot 0.5, local x 100 gives (100 + 200) /
        // 400 = 0.75.
        viewportPoint.x = Mathf.Clamp01((viewportPoint.x + (size.x * pivot.x)) / size.x);
        viewportPoint.y = Mathf.Clamp01((viewportPoint.y + (size.y * pivot.y)) / size.y);


        return viewportPoint;
    }

    /// <summary>
    /// The label is Next during editing and Done during text entry, and Post To Chat whenever the
    /// screen came from chat. The button calls HandleNextButtonPressed with default arguments.
    /// </summary>
    private void UpdateBottomHudOkButton()
    {
        string text = textField.gameObject.activeSelf ? DoneText : NextText;
        if (screenData != null && screenData.cameFromChat)
        {
            text = PostToChatText;
        }

        BottomHUD.BottomHubButtonPressed del = HandleNextButtonPressed;
        BottomHUD.UpdateOkButton(true, text, buttonCallback: del);
    }

    /// <summary>
    /// Builds the visible list for one category and hands it to the creator that owns that
    /// category's container.
    /// </summary>
    private void UpdateOptionsList(SelfieCustDataSource.CustType type)
    {
        bool isKrewVIP = type == SelfieCustDataSource.CustType.KrewVIP;

        List<ISelfieCustData> sourceList = categorizedCustOptions[type];
        List<ISelfieCustData> options = sourceList.FindAll(option =>
        {
            // An option tied to a variable is hidden while that variable is 0.
            bool lockedOnVariable = !string.IsNullOrEmpty(option.LockedOnVariable) &&
                                    varTable.GetValue(option.LockedOnVariable) == 0;
            bool isCustomizable = option.HardCost > 0 || option.SoftCost > 0;

            // Let's hide the Sad/Upset Pose Options while magazine bg is selected
            bool sadUpsetPoseOnMagazine = option.OptionType == SelfieCustDataSource.CustType.Emotion && 
                                          (option.Id == "pose_upset" || option.Id == "pose_sad") && 
                                          IsMagazineBG();
            
            // Paid options are hidden until the tutorial is done; debug unlock shows everything.
            // Example: a 50 cash option during the tutorial is left out, but a free one is shown.
            bool shouldDisplay = (!sadUpsetPoseOnMagazine && !lockedOnVariable &&
                                  (GameManager.Instance.IsTutorialDone || !isCustomizable))
                                 || selfieDataSource.DebugUnlockOptions;

            return shouldDisplay;
        });

        // KrewVIP cells live in a separate container, so only the parent of the matching container
        // is active.
        optionCellsParent.parent.gameObject.SetActive(!isKrewVIP);
        krewVipCellsParent.parent.gameObject.SetActive(isKrewVIP);

        SelfieCustListItemCreator creator = isKrewVIP ? krewVipItemCreator : optionsItemCreator;
        creator.SetItems(options);
    }

    private void UpdateNPCEmotionsList(KrewVipOption[] emotions)
    {
        // Emotions keep their source order; only variable-locked ones are dropped.
        List<ISelfieCustData> options = new List<ISelfieCustData>(emotions.Length);
        for (int i = 0; i < emotions.Length; i++)
        {
            KrewVipOption emotion = emotions[i];
            // An emotion tied to a variable is left out while that variable is 0, unless
            // debug unlock is on.
            bool lockedOnVariable = !string.IsNullOrEmpty(emotion.LockedOnVariable) &&
                                    varTable.GetValue(emotion.LockedOnVariable) == 0;
            if (!lockedOnVariable || selfieDataSource.DebugUnlockOptions)
            {
                options.Add(emotion);
            }
        }
        
        npcEmotionsItemCreator.SetItems(options);
    }

    /// <summary>
    /// Switches whether the toggle components respond at all, without touching their on or off
    /// state; slide coroutines use this so categories cannot change mid-animation.
    /// </summary>
    private void SetTogglesEnabled(bool isEnabled)
    {
        for (int i = 0; i < categoryButtons.Length; i++)
        {
            categoryButtons[i].enabled = isEnabled;
        }
    }

    /// <summary>
    /// Called after the VIP selection is cleared: refreshes the VIP cells so their selected state
    /// updates, and closes the open list.
    /// </summary>
    public void KrewCleared()
    {
        krewVipItemCreator.UpdateItems();
        HideList();
    }

    /// <summary>
    /// Refreshes the list that owns the bought cell: non-VIP options use the main creator, VIP
    /// emotions the emotions creator, and VIPs themselves the VIP creator. With the KrewVIP
    /// category open, it then opens the bought VIP's emotions panel.
    /// </summary>
    private void UpdateOptionCellPurchaseState(SelfieCustOptionCell cell)
    {
        // refresh list
        SelfieCustListItemCreator creator = null;
        if (cell.CustOption.OptionType != SelfieCustDataSource.CustType.KrewVIP)
        {
            creator = optionsItemCreator;
        }
        else if (cell.CustOption is KrewVipOption)
        {
            creator = npcEmotionsItemCreator;
        }
        else
        {
            creator = krewVipItemCreator;
        }

        creator.UpdateItems();

        // update lock state of whatever else needs it
        SelfieCustDataSource.CustType category = currentlySelectedType.Value;
        ISelfieCustData data = cell.CustOption;

        if (category == SelfieCustDataSource.CustType.KrewVIP)
        {
            // Show NPC emotions list.
            KrewVipData vipData = data as KrewVipData;
            contentListsAnimCoroutine = StartCoroutine(ShowNPCEmotionsList(vipData.Emotions, vipData));
        }
    }

    /// <summary>
    /// For each category whose callout is not visible, hides the callouts of all its items, keyed
    /// by item id.
    /// </summary>
    private void DeactivateItemCallouts()
    {
        UIManager ui = GameManager.Instance.GetGtComponent<UIManager>();

        foreach (SelfieCustDataSource.CustType type in Enum.GetValues(typeof(SelfieCustDataSource.CustType)))
        {
            if (!ui.IsCalloutVisible("selfie_category_" + type.ToString()))
            {
                foreach (ISelfieCustData data in categorizedCustOptions[type])
                {
                    ui.EnableCalloutVisibility(data.Id, false);
                }
            }
        }
    }

    /// <summary>
    /// Answers whether opening the Chat category must be blocked. Only the first used KrewVIP
    /// option counts, and its extra info must parse to exactly 1. Example: "1" blocks, while "0",
    /// an empty string or other text does not.
    /// </summary>
    private bool DoesVIPDisableChat(SelfieCustDataSource.CustType category)
    {
        if (category == SelfieCustDataSource.CustType.Chat)
        {
            List<ISelfieCustData> selectedOptions = selfieEngine.GetAllUsedOptions();
            List<ISelfieCustData> vipChatData = selectedOptions.FindAll(data => data.OptionType == SelfieCustDataSource.CustType.KrewVIP);
            
            bool disableChat = false;
            if (vipChatData.Count > 0)
            {
                int disableChatInt = 0;
                int.TryParse(vipChatData[0].AdditionalInfo, out disableChatInt);
                
                disableChat = disableChatInt == 1 ? true : false;
            }
            
            return disableChat;
        }
        return false;
    }
    
    /// <summary>
    /// Uses the given background, or else the first background the engine has in use. It counts as
    /// a magazine only when its extra info equals "is_magazine"; with no background at all, the
    /// answer is false.
    /// </summary>
    private bool IsMagazineBG(ISelfieCustData background = null)
    {
        // if defaulted, look for registered background
        if (background == null)
        {
            List<ISelfieCustData> backgroundSelections = selfieEngine.GetAllUsedOptions(SelfieCustDataSource.CustType.Background);
            if (backgroundSelections != null && backgroundSelections.Count > 0)
            {
                background = backgroundSelections[0];
            }
        }

        if (background != null && background.AdditionalInfo == "is_magazine")
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Mirror of the category check: picking a VIP is blocked only if a chat bubble is already in
    /// use and the VIP's own extra info parses to 1.
    /// </summary>
    private bool DoesVIPDisableChat(KrewVipData vipData)
    {
        // Disabled chat when currently has KVIP selected.
        List<ISelfieCustData> selectedOptions = selfieEngine.GetAllUsedOptions();
        List<ISelfieCustData> chatData = selectedOptions.FindAll(data => data.OptionType == SelfieCustDataSource.CustType.Chat);

        if (chatData.Count > 0)
        {
            bool disableChat = false;
            int disableChatInt = 0;
            int.TryParse(vipData.AdditionalInfo, out disableChatInt);

            disableChat = disableChatInt == 1 ? true : false;
            return disableChat;
        }
        return false;
    }
}
