/*
 * Drives the character customization screen: it builds a scrolling list of store items for the
 * chosen category, and it equips items and colours on a placed character as they are tapped. Start
 * picks the character to edit. This is the player, or a friend or NPC while gifting, and its
 * customization handler is the state that every later call reads and changes. CustTypeSelected
 * rebuilds scrollItems, and the scroll rect then reads it back through GetCount, GetItemSize,
 * GetItemIdentifier and ConfigureItem. Closing goes through OnOkClicked, which either asks the
 * player to pay for unpurchased picks or calls FinishEditing. FinishEditing ends the editing
 * session that Start opened and may shut the screen down.
 */
using pellaNo;
using pellaNo.Rendering;
using pellaNo.UI;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(gtCanvas))]
public class CustScreen : UISceneScreen, gtScrollRectItemCreator
{
    #region Data Structs
    /// <summary>
    /// One entry in the flat list behind the scroll rect. Header and padding entries carry a null
    /// item, and SetUpCustItem hides any slot whose item is null.
    /// </summary>
    public struct CustScrollItem
    {
        public CustScrollItemType type;
        public StoreItem item;
        public CustScrollItem(CustScrollItemType t = CustScrollItemType.Normal, StoreItem i = null)
        {
            type = t;
            item = i;
        }
    }
    /// <summary>
    /// Header marks the featured banner row, Featured marks entries drawn with the featured cell
    /// prefab, and Normal marks everything else. The type of the first entry on a row decides the
    /// prefab and size of that whole row.
    /// </summary>
    public enum CustScrollItemType { Normal, Featured, Header };
    #endregion

    #region Public Callback Definitions
    /// <summary>
    /// These signatures match CustTypeSelected, CustItemSelected and CustColourSelected. The colour
    /// callback's bool return tells the caller whether the colour was applied; it is false for a
    /// null colour or one above the player's level.
    /// </summary>
    public delegate void TypeSelectedCallback(int id, string categoryId, bool forceUpdate = false);
    public delegate void ItemSelectedCallback(Customization customization, StoreItem custInfo, bool remove, CustItem thisItem);
    public delegate bool ColourSelectedCallback(StoreColourItem colourInfo);
    #endregion

    #region Variables & Setup

    /// <summary>
    /// The three pool keys registered in Start must match the strings returned by
    /// GetItemIdentifier, or the scroll rect cannot find a prefab for a row.
    /// </summary>
    private const string CellKey = "cust_item_set";
    private const string CellHeaderKey = "cust_featured_header";
    private const string CellFeaturedKey = "cust_featured_item_set";

    /// <summary>
    /// Values passed to the analytics event that OnSeeItButtonClicked logs before it opens the
    /// link.
    /// </summary>
    private const string ButtonPressSt2 = "CALROLIO";
    private const string ButtonPressNVal = "item_ctr_web";

    /// <summary>
    /// Set from PurchaseOnlyToggle. When true, CustTypeSelected drops every item the handler has
    /// not unlocked, featured ones included.
    /// </summary>
    private bool viewOnlyPurchased = false;

    private gtCanvas canvas;
    /// <summary>
    /// selectedType is the index of the category that is currently shown and guards against
    /// needless rebuilds. inSelectedType is the category that HandleUIOpenEvent asks for and Start
    /// reads once; -1 means no request, and 99 means the featured list.
    /// </summary>
    private int selectedType = -1;
    private int inSelectedType = -1;
    /// <summary>
    /// True when the variable table's "player_selected" value is 0. In that mode only items with
    /// level and group level of at most 1 are listed, and FinishEditing skips the headshot and
    /// friend record work.
    /// </summary>
    private bool playerSelect = false;
    /// <summary>
    /// Set only by a "featured_" open request. CustItemSelected uses it to decide whether picking
    /// one of the last items needs a scroll jump.
    /// </summary>
    private bool inFeatured = false;

    private CustomizationEngine customizationEngine;
    private Player player;
    private PopupManager popupManager;
    private CustomizationHandler customizationHandler;
    private GiftingEngine giftingEngine;
    private VariableTable varTable;
    private AnalyticsManager analyticsMan;
    private ListManager listMan;
    private SaleManager saleMan;

    /// <summary>
    /// Layout after CustTypeSelected when featured items exist: index 0 is the header, index 1 is
    /// an empty Featured placeholder, then the featured items, then an optional empty pad, then the
    /// normal items. Rows are read in blocks of GetItemsPerCell entries.
    /// </summary>
    private List<CustScrollItem> scrollItems;
    /// <summary>
    /// The unfiltered list returned by the engine for the current category. CustItemSelected uses
    /// its last one or two entries to decide the featured scroll jump.
    /// </summary>
    private List<StoreItem> storeItems;

    /// <summary>
    /// Category toggles in display order. Indices 0 and 1 are treated as body categories and hidden
    /// while gifting, and Start picks index 2 by default.
    /// </summary>
    public List<CustType> CustomizationTypes;

    public Toggle AllToggle;
    public Toggle PurchaseOnlyToggle;
    public CellsSet CustItemSetPrefab;
    public CellsSet CustItemFeaturedSetPrefab;
    public GameObject FeaturedHeaderPrefab;
    public gtScrollRect ScrollRect;
    [SerializeField]
    private GameObject seeItButton;
    [SerializeField]
    private PlacedCharacter placedCharacter;
    [SerializeField]
    private gtImage backgroundImage;
    [SerializeField]
    private GameObject saleTimerObject;
    [SerializeField]
    private gtUIText saleText;
    [SerializeField]
    private gtUIText saleTimeText;

    public CustColourPicker CustColourPicker;

    public Animator MenuAnimator;

    /// <summary>
    /// Stays empty until a selected item with a link is shown or tapped; OnSeeItButtonClicked logs
    /// an error instead of opening when it is empty.
    /// </summary>
    private string seeItUrl = string.Empty;

    /// <summary>
    /// Maps a colour category to a multicast delegate of icon recolour methods. SetUpCustItem adds
    /// to it as cells are configured, CustColourSelected invokes it, and CustTypeSelected clears
    /// it.
    /// </summary>
    Dictionary<string, System.Action<Color>> colourEquippedCallbacks = new Dictionary<string, System.Action<Color>>();

    /// <summary>
    /// Slot and colour names that FinishEditing checks for changes. Any change among the common set
    /// plus the set for the player's sex marks the upper torso as changed, which drives headshot
    /// regeneration.
    /// </summary>
    private readonly string[] CommonUpperTorsoParts = { "iris", "eye", "nose", "mouth", "brows", "head", "body", "hair", "earring", "glasses", "accessory_face", "accessory_body", "tops" };
    private readonly string[] BoyUpperTorsoParts = { "facial_hair", "tattoo_body" };
    private readonly string[] GirlUpperTorsoParts = { "makeup", "dresses", "bag" };
    private readonly string[] CommonUpperColours = { "eye_colour", "skin_colour", "eyebrow_colour", "hair_colour" };
    private readonly string[] BoyUpperColours = { "beard_colour" };
    private readonly string[] GirlUpperColours = { "lipstick_colour", "makeup_colour" };

    /// <summary>
    /// Runs before any handler is chosen, so UpdateBottomHudOkButton here shows the OK button with
    /// a count of 0. The sale manager is fetched again in Update if it is still null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        canvas = gameObject.GetComponent<gtCanvas>();

        CustColourPicker.Initialize();

        UpdateBottomHudOkButton();

        saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
    }

    protected override void Start()
    {
        base.Start();

        // Registers one prefab per row kind under the keys that GetItemIdentifier returns. This
        // has to happen before the first CustTypeSelected call below refreshes the container.
        ScrollRect.SetItemPools(new Dictionary<string, GameObject>()
        {
            { CellKey, CustItemSetPrefab.gameObject },
            { CellHeaderKey, FeaturedHeaderPrefab.gameObject },
            { CellFeaturedKey, CustItemFeaturedSetPrefab.gameObject }
        });

        customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        // Read once at start; changing "player_selected" later has no effect on an open screen.
        playerSelect = (varTable.GetValue("player_selected") == 0);
        popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        player = GameManager.Instance.GetGtComponent<Player>();
        analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        listMan = GameManager.Instance.GetGtComponent<ListManager>();

        scrollItems = new List<CustScrollItem>();

        // by default, show the third category
        int categoryIndex = 2;
        // A request from HandleUIOpenEvent replaces the default only if it arrived before Start
        // runs. While gifting, the index is forced back to 2 further down whatever was requested.
        if (inSelectedType >= 0)
        {
            categoryIndex = inSelectedType;
        }

        Player.SexType itemGender = Player.SexType.girl;
        // When not gifting, the player's own handler is edited and bound to the placed character's
        // scene. While gifting, the handler belongs to the friend or NPC, so purchases and
        // previews apply to them.
        if (!giftingEngine.IsActive)
        {
            if (player.Sex == Player.SexType.boy)
            {
                itemGender = Player.SexType.boy;
            }

            placedCharacter.PlacePlayerCharacter(true);
            customizationHandler = player.CustomizationHandler;
            customizationHandler.FlashScene = placedCharacter.FlashScene;
        }
        else
        {
            // A sent gift shuts this screen down directly, so it skips OnOkClicked.
            giftingEngine.OnGiftSent = Shutdown;

            switch (giftingEngine.CustCharType)
            {
                case GiftingEngine.CharacterType.Friend:
                    if (giftingEngine.CustFriend.Sex == Player.SexType.boy)
                    {
                        itemGender = Player.SexType.boy;
                    }

                    placedCharacter.PlaceFriendCharacter(giftingEngine.CustFriend);

                    NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
                    NPC npc = npcManager.GetNPCByUniqueId(giftingEngine.CustFriend.Id);
                    // GetCustomizationHandler binds the NPC to the placed scene before its
                    // Customizations handler is taken. Each unlocked item of the friend is then
                    // unlocked one by one, so ownership checks see what the friend already has.
                    npc.GetCustomizationHandler(placedCharacter.FlashScene);
                    customizationHandler = npc.Customizations;

                    foreach (string item in giftingEngine.CustFriend.UnlockedItems)
                    {
                        customizationHandler.UnlockItem(new string[] { item });
                    }

                    break;
                case GiftingEngine.CharacterType.NPC:
                    if (giftingEngine.CustNPC.Sex == Player.SexType.boy)
                    {
                        itemGender = Player.SexType.boy;
                    }

                    placedCharacter.PlaceNPCCharacter(giftingEngine.CustNPC);

                    customizationHandler = giftingEngine.CustNPC.Customizations;

                    break;
            }

            // always start in the third category for friends/npcs
            categoryIndex = 2;
        }

        // hide body categories while gifting
        ShowBodyCategories(!(giftingEngine.IsActive));

        // If CustomizationTypes is null, only an error is logged and no category is loaded. The
        // code still goes on to StartEditing below.
        if(CustomizationTypes == null)
        {
            gtLogger.LogError("CustScreen", "CustomizationTypes is null which means the prefab is borked.");
        }
        else
        {
            // An in-range index selects that category and turns its toggle on. An index of 99 from
            // a featured request falls to the else branch, as long as the list has 99 entries or
            // fewer, and loads the "featured" list with all category toggles and both filter
            // toggles hidden.
            if (CustomizationTypes.Count > categoryIndex)
            {
                if (CustomizationTypes[categoryIndex] != null)
                {
                    CustTypeSelected(categoryIndex, CustomizationTypes[categoryIndex].CategoryId);
                    CustomizationTypes[categoryIndex].GetComponent<Toggle>().isOn = true;

                    for (int i = 0; i < CustomizationTypes.Count; i++)
                    {
                        // Indices 0 and 1 stay visible only when not gifting, which matches
                        // ShowBodyCategories above.
                        CustomizationTypes[i].gameObject.SetActive(i >= 2 || !giftingEngine.IsActive);
                        CustomizationTypes[i].Setup(i, CustTypeSelected, itemGender);
                    }

                    AllToggle.gameObject.SetActive(true);
                    PurchaseOnlyToggle.gameObject.SetActive(true);
                }
                else
                {
                    gtLogger.LogError("CustScreen", "CustomizationTypes[custCategorySelected] is null, this means the prefab's borked.");
                }
            }
            else
            {
                // featured category shows all of the items, disable the toggles
                CustTypeSelected(categoryIndex, "featured");

                // setup all CustTypes, so the toggles know what category they live in
                for (int i = 0; i < CustomizationTypes.Count; i++)
                {
                    CustomizationTypes[i].gameObject.SetActive(false);
                    CustomizationTypes[i].Setup(i, CustTypeSelected, itemGender);
                }

                AllToggle.gameObject.SetActive(false);
                PurchaseOnlyToggle.gameObject.SetActive(false);
            }

            // Runs Setup on every type again after the branch, with the same index, callback and
            // gender as the branch loops used.
            for (int i = 0; i < CustomizationTypes.Count; i++)
            {
                CustomizationTypes[i].Setup(i, CustTypeSelected, itemGender);
            }
        }

        // Opens the editing session that FinishEditing later closes with EndEditing. Equips made
        // before this call would fall outside the session.
        customizationHandler.StartEditing();

        if (canvas)
        {
            canvas.Open();
        }
    }

    /// <summary>
    /// Polls the "clothing" sale every frame. When it is active, the banner text and the remaining
    /// time are rewritten; when it is not, the timer object is hidden.
    /// </summary>
    void Update()
    {
        if(saleMan == null)
        {
            saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
        }

        if (saleMan.GetSaleActive("clothing"))
        {
            saleTimerObject.SetActive(true);
            saleText.text = saleMan.GetSaleString("clothing");

            var endTime = saleMan.GetSaleEndTime("clothing");
            // The remaining time is end time minus now in seconds. For example, an end of 1000 and
            // a now of 940 give 60 seconds for the duration string.
            var currentTime = gtTime.SecondsSince1970(false);
            var remainingTimeString = gtHelpers.SecondsAsDurationString(endTime - currentTime, false);

            saleTimeText.text = remainingTimeString;
        }
        else
        {
            saleTimerObject.SetActive(false);
        }
    }

    protected void OnDestroy()
    {
        // Hides the shared bottom OK button and clears its callback, so the HUD no longer calls
        // into this destroyed screen.
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
    }

    #endregion

    #region Overrides

    public override string ScreenName
    {
        get { return "Customization"; }
    }

    protected override void HandleUIOpenEvent(object data)
    {
        // Maps the open payload to inSelectedType and inFeatured, which Start reads afterwards.
        // "player_select" hides both filter toggles. A string containing "featured_" switches to
        // the featured list and background. Any other string is matched against each category's
        // CategoryId, and no match leaves the earlier values unchanged.
        string customizationType = data as string;
        if (!string.IsNullOrEmpty(customizationType))
        {
            if (customizationType == "player_select")
            {
                AllToggle.gameObject.SetActive(false);
                PurchaseOnlyToggle.gameObject.SetActive(false);
                inSelectedType = -1;
                inFeatured = false;
            }
            else if(customizationType.Contains("featured_"))
            {
                CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
                // Substring(9) drops the first nine characters. That is the part after "featured_"
                // when the payload starts with it, and that part is the key used to look up the
                // background.
                Sprite backgroundSprite = customizationEngine.GetFeaturedCustBackground(customizationType.Substring(9));
                if (backgroundImage != null && backgroundSprite != null)
                {
                    backgroundImage.sprite = backgroundSprite;
                }
                // 99 serves only as an out-of-range category index, so Start takes the featured
                // branch.
                inSelectedType = 99;
                inFeatured = true;
            }
            else
            {
                for (int i = 0; i < CustomizationTypes.Count; i++)
                {
                    if (customizationType == CustomizationTypes[i].CategoryId)
                    {
                        inSelectedType = i;
                        inFeatured = false;
                        break;
                    }
                }
            }
        }
        else
        {
            inSelectedType = -1;
            inFeatured = false;
        }

        // Requests an ad for the "wardrobe" placement on every open. OnOkClicked shows it when the
        // screen closes without any pending purchases.
        GameManager.Instance.GetGtComponent<AdManager>().FetchMoPubAd("wardrobe");
    }

    /// <summary>
    /// Closing from the UI and the Android back button both go through OnOkClicked, so unpaid picks
    /// always lead to the spend popup before the screen can close.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        OnOkClicked();
    }

    protected override void Shutdown()
    {
        // Icons are cached per screen session. Clearing them here, before the base shutdown, frees
        // them whenever the screen closes.
        CustIconCache cache = GameManager.Instance.GetGtComponent<CustIconCache>();
        if (cache != null)
        {
            cache.ClearCache();
        }

        base.Shutdown();
    }

    /// <summary>
    /// Called by the UI when a canvas screen closes.
    /// </summary>
    /// <param name="canvasScreenName">The canvas screen that closed.</param>
    public override void OnUICanvasScreenClosed(string canvasScreenName)
    {
        base.OnUICanvasScreenClosed(canvasScreenName);

        // The OK button's pending-purchase count is rebuilt after any overlay closes, because an
        // overlay may have replaced the shared bottom HUD button.
        UpdateBottomHudOkButton();
    }

    public override void AndroidClose()
    {
        OnOkClicked();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Flow on close: if anything equipped is unpaid, a spend popup offers buying (OnBuyNow) or
    /// declining (OpenAllDone). If nothing is unpaid, the screen closes through FinishEditing
    /// unless IsTrapped blocks it. The parameters are not read here.
    /// </summary>
    public void OnOkClicked(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        // Both lists come from the current handler, so while gifting they hold the gift
        // recipient's unpaid picks.
        List<StoreItem> unpurchased = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
        List<StoreColourItem> unpurchasedColours = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);
        if (unpurchased.Count > 0 || unpurchasedColours.Count > 0)
        {
            if (popupManager)
            {
                Dictionary<string, int> data = new Dictionary<string, int>();
                string body = listMan.GetRandomItem("popup_text:cust_spend_currency".Hash());
                foreach (StoreItem item in unpurchased)
                {
                    if (item.SoftCost > 0)
                    {
                        int cost = item.SoftCost;
                        // Any positive sale price replaces the base price here, whether or not a
                        // sale is active. For example, items with soft costs 100 and 50, where the
                        // first has a sale cost of 80, give cash = 130.
                        if (item.SaleSoftCost > 0)
                        {
                            cost = item.SaleSoftCost;
                        }

                        if (!data.ContainsKey("cash"))
                        {
                            data.Add("cash", cost);
                        }
                        else
                        {
                            data["cash"] += cost;
                        }
                    }

                    if (item.HardCost > 0)
                    {
                        int cost = item.HardCost;
                        if (item.SaleHardCost > 0)
                        {
                            cost = item.SaleHardCost;
                        }

                        if (!data.ContainsKey("gems"))
                        {
                            data.Add("gems", cost);
                        }
                        else
                        {
                            data["gems"] += cost;
                        }
                    }
                }

                // Colour items add only their base soft and hard costs to the same running totals.
                // A currency appears in the dictionary only if some item has a positive cost in
                // it.
                foreach (StoreColourItem item in unpurchasedColours)
                {
                    if (item.SoftCost > 0)
                    {
                        int cost = item.SoftCost;
                        if (!data.ContainsKey("cash"))
                        {
                            data.Add("cash", cost);
                        }
                        else
                        {
                            data["cash"] += cost;
                        }
                    }

                    if (item.HardCost > 0)
                    {
                        int cost = item.HardCost;
                        if (!data.ContainsKey("gems"))
                        {
                            data.Add("gems", cost);
                        }
                        else
                        {
                            data["gems"] += cost;
                        }
                    }
                }

                // OnBuyNow handles the confirm button and OpenAllDone handles the decline. If
                // popupManager is missing, the method returns with the screen still open.
                popupManager.PopupSpendCurrency(listMan.GetRandomItem("popup_text:cust_spend_currency_title".Hash()),
                    body, data, OnBuyNow, OpenAllDone);
            }
        }
        else
        {
            // With nothing unpaid, the equipped items are kept (revertChanges false). Item
            // callouts are then deactivated, the icon cache is cleared, and the ad fetched on open
            // is shown.
            if (!IsTrapped())
            {
                FinishEditing(false);

                customizationEngine.DeactivateItemCallouts();

                GameManager.Instance.GetGtComponent<CustIconCache>().ClearCache();

                GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
            }
            else
            {
                CancelShutdown();
            }
        }
    }

    /// <summary>
    /// The URL is set by SetUpCustItem or CustItemSelected only when a featured link exists.
    /// </summary>
    public void OnSeeItButtonClicked()
    {
        if (!string.IsNullOrEmpty(seeItUrl))
        {
            Dictionary<string, object> playerData = new Dictionary<string, object>();
            analyticsMan.AddPlayerData(playerData);
            analyticsMan.LogEvent(ButtonPressNVal, "ECO", ButtonPressSt2, null, player.Data.CurrentLevel, 0, playerData);

            Application.OpenURL(seeItUrl);
        }
        else
        {
            gtLogger.LogError("CustScreen", "Player was able to hit the see it button without a url set. Either the url has not been set properly or the button is showing when it shouldn't.");
        }
    }

    /// <summary>
    /// Runs when the spend popup is declined. "remove &amp; exit" reverts the session through
    /// RemoveAndExit, and "keep looking" cancels the shutdown and closes the alert.
    /// </summary>
    private void OpenAllDone(LevelupPopup popup)
    {
        if (popupManager)
        {
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
            string title = listManager.GetRandomItem("popup_text:cust_done_title".Hash());
            string body = listManager.GetRandomItem("popup_text:cust_done".Hash());
            popupManager.PopupAlert(title, body, "remove & exit", "keep looking", RemoveAndExit, OnKeepLooking, "popup_generic", string.Empty, true, false, 0);
        }
    }

    /// <summary>
    /// Passing true makes EndEditing discard every unpaid change; whether the screen then shuts
    /// down depends on EndEditing's return value.
    /// </summary>
    private void RemoveAndExit(Alert popup)
    {
        FinishEditing(true);
    }

    /// <summary>
    /// The lists are fetched again here, so the purchase covers whatever is unpaid at the moment of
    /// confirming, which may differ from the totals shown in the popup.
    /// </summary>
    private void OnBuyNow(LevelupPopup popup)
    {
        List<StoreItem> unpurchased = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
        List<StoreColourItem> unpurchasedColours = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);
        bool canPurchaseAll = true;

        if (player == null)
        {
            return;
        }

        // The same two balance variables are passed by ref through every CanPurchaseItem call,
        // items first and then colours. The first failure stops the checks.
        int availableGems = player.Data.GetValue("gems");
        int availableCash = player.Data.GetValue("cash");
        for (int i = 0; i < unpurchased.Count; i++)
        {
            if (!player.CanPurchaseItem(unpurchased[i], ref availableGems, ref availableCash))
            {
                canPurchaseAll = false;
                break;
            }
        }
        for (int i = 0; i < unpurchasedColours.Count; i++)
        {
            if (!player.CanPurchaseItem(unpurchasedColours[i], ref availableGems, ref availableCash))
            {
                canPurchaseAll = false;
                break;
            }
        }

        // When the whole set cannot be bought, totals are recomputed and the not-enough popup
        // names one currency. In this pass sale prices count only while the "clothing" sale is
        // active.
        if (!canPurchaseAll)
        {
            int countGems = 0;
            int countCash = 0;

            var saleManager = GameManager.Instance.GetGtComponent<SaleManager>();
            bool saleActive = saleManager.GetSaleActive("clothing");

            for (int i = 0; i < unpurchased.Count; i++)
            {
                var item = unpurchased[i];
                countCash += saleActive && item.SaleSoftCost > 0 ? item.SaleSoftCost : item.SoftCost;
                countGems += saleActive && item.SaleHardCost > 0 ? item.SaleHardCost : item.HardCost;
            }

            for (int i = 0; i < unpurchasedColours.Count; i++)
            {
                var item = unpurchasedColours[i];
                countCash += item.SoftCost;
                countGems += item.HardCost;
            }

            // Gems take priority: the gem popup shows only if gems are needed and exceed the
            // balance. Otherwise any positive cash total shows the cash popup. For example, 5 gems
            // against a balance of 10 plus 300 cash reports cash.
            if (countGems > 0 && countGems > player.Data.GetValue("gems"))
            {
                // cant afford gems
                popupManager.PopupNotEnoughCurrency("gems", countGems, string.Empty, null, null, null);
            }
            else if (countCash > 0)
            {
                // cant afford cash
                popupManager.PopupNotEnoughCurrency("cash", countCash, string.Empty, null, null, null);
            }

            // Nothing is bought in this path, and the screen stays open.
            CancelShutdown();
            return;
        }

        QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

        bool gemPurchase = false;
        bool cashPurchase = false;
        // Each purchase goes through the current handler, so gifting buys for the recipient. A
        // "buy_item" quest goal check is sent for each bought item.
        for (int i = 0; i < unpurchased.Count; i++)
        {
            StoreItem item = unpurchased[i];

            player.PurchaseItem(item, customizationHandler);

            questManager.Data.GoalProgressCheck("buy_item".Hash(), item.Name.Hash(), 0, 0);

            if (item.SoftCost > 0)
            {
                cashPurchase = true;
                // The logged sink amounts are the base SoftCost and HardCost values. Any hard-cost
                // item also sets "first_clothing_gem_purchase" to 1.
                analyticsMan.LogCurrencySink(item.SoftCost, "sc", item.Name, item.CategoryId, null);
            }

            if (item.HardCost > 0)
            {
                gemPurchase = true;
                analyticsMan.LogCurrencySink(item.HardCost, "hc", item.Name, item.CategoryId, null);
                varTable.SetValue("first_clothing_gem_purchase", 1);
            }
        }

        for (int i = 0; i < unpurchasedColours.Count; i++)
        {
            StoreColourItem item = unpurchasedColours[i];

            player.PurchaseItem(item, customizationHandler);

            if (item.SoftCost > 0)
            {
                cashPurchase = true;
                analyticsMan.LogCurrencySink(item.SoftCost, "sc", item.ColourId, item.ColourCategory, null);
            }

            if (item.HardCost > 0)
            {
                gemPurchase = true;
                analyticsMan.LogCurrencySink(item.HardCost, "hc", item.ColourId, item.ColourCategory, null);
            }
        }

        // play purchase sound
        var audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
        if (audioMan != null)
        {
            // One sound plays even for a mixed basket, and the gem sound wins over the cash sound.
            if (gemPurchase)
            {
                audioMan.PlaySoundById("purchase_with_gems", false);
            }
            else if (cashPurchase)
            {
                audioMan.PlaySoundById("purchase_with_cash", false);
            }
        }

        // Keeps the purchased changes and closes through the same path as a paid-up OK.
        FinishEditing(false);
    }

    /// <summary>
    /// Keeps the screen open and closes only the alert passed in.
    /// </summary>
    public void OnKeepLooking(Alert popup)
    {
        CancelShutdown();
        popup.OnCloseButton();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns true, after showing a popup, when a top named by the "change_top" variable is still
    /// worn. For a girl, wearing that name as the equipped dress also counts. The check always
    /// reads the player's own handler, even while gifting, and an empty "change_top" never blocks
    /// closing.
    /// </summary>
    private bool IsTrapped()
    {
        if (player.CustomizationHandler.EquippedCustomizations.ContainsKey("tops"))
        {
            // The top slot must be present; otherwise the method returns false straight away.
            string topThatChanged = varTable.GetString("change_top");

            string currentTopEquipped = player.CustomizationHandler.EquippedCustomizations["tops"];

            bool dressThatChanged = false;
            if (player.Sex == Player.SexType.girl)
            {
                if (player.CustomizationHandler.EquippedCustomizations.ContainsKey("dresses"))
                {
                    string currentDressEquipped = player.CustomizationHandler.EquippedCustomizations["dresses"];
                    dressThatChanged = (topThatChanged == currentDressEquipped);
                }
            }

            if (!string.IsNullOrEmpty(topThatChanged))
            {
                if ((topThatChanged == currentTopEquipped) || (dressThatChanged == true))
                {
                    string title = listMan.GetRandomItem("popup_text:change_your_top_title".Hash());
                    string body = listMan.GetRandomItem("popup_text:change_your_top".Hash());
                    popupManager.PopupSimple(title, body, "ok", null, "popup_generic", true, false);
                    return true;
                }
            }
        }
        return false;
    }

    public void ToggleViewOnlyPurchased()
    {
        var audioMan = GameManager.Instance.GetGtComponent<AudioManager>();
        if (audioMan != null)
        {
            audioMan.PlaySoundById("click_02", true);
        }

        viewOnlyPurchased = PurchaseOnlyToggle.isOn;
        // forceUpdate is needed because the category has not changed, and without it
        // CustTypeSelected would return early. selectedType must index CustomizationTypes, which
        // holds because the toggle is hidden in the featured path, where selectedType is 99.
        CustTypeSelected(selectedType, CustomizationTypes[selectedType].CategoryId, true);
    }

    public void ShowColourPicker()
    {
        CustColourPicker.IsOpen = true;

        // Both triggers are reset before one is set, so a trigger left over from a quick show/hide
        // cannot fire a second transition later.
        MenuAnimator.ResetTrigger("show_colours");
        MenuAnimator.ResetTrigger("show_types");
        MenuAnimator.SetTrigger("show_colours");
    }

    public void HideColourPicker()
    {
        CustColourPicker.IsOpen = false;

        MenuAnimator.ResetTrigger("show_colours");
        MenuAnimator.ResetTrigger("show_types");
        MenuAnimator.SetTrigger("show_types");
    }

    /// <summary>
    /// Only the first two entries are touched, and only when the list has at least two.
    /// </summary>
    public void ShowBodyCategories(bool visible)
    {
        if (CustomizationTypes != null && CustomizationTypes.Count >= 2)
        {
            CustomizationTypes[0].gameObject.SetActive(visible);
            CustomizationTypes[1].gameObject.SetActive(visible);
        }
    }

    #endregion

    #region gtScrollRectItemCreator
    /// <summary>
    /// Counts rows, not items. The featured count includes the placeholder at index 1 that stands
    /// in for the header row. For example, with 2 items per cell, 3 featured items (5 Featured
    /// entries with placeholder and pad) and 7 normal items give ceil(5/2) + ceil(7/2) = 3 + 4 = 7
    /// rows.
    /// </summary>
    public int GetCount()
    {
        int normalAmt = Mathf.CeilToInt(GetNumNormalItems() / (float)GetItemsPerCell());
        int featuredAmt = Mathf.CeilToInt(GetNumFeaturedItems() / (float)GetItemsPerCell());

        return normalAmt + featuredAmt;
    }

    /// <summary>
    /// Gets the size for the item at the specified index.
    /// </summary>
    /// <param name="index">The index of the item on the scroll rect.</param>
    /// <returns></returns>
    public Vector2 GetItemSize(int index)
    {
        // Only the first entry of the row is checked. This is why CustTypeSelected keeps the
        // header, the featured items and the normal items aligned to row starts.
        var scrollItem = scrollItems[index * GetItemsPerCell()];
        if(scrollItem.type == CustScrollItemType.Header)
        {
            return FeaturedHeaderPrefab.GetComponent<RectTransform>().rect.size;
        }
        else if(scrollItem.type == CustScrollItemType.Featured)
        {
            return CustItemFeaturedSetPrefab.GetComponent<RectTransform>().rect.size;
        }
        else
        {
            return CustItemSetPrefab.GetComponent<RectTransform>().rect.size;
        }
    }

    /// <summary>
    /// Gets the identifier for a scroll item at the specified index. This will be used for reusing scroll items.
    /// </summary>
    /// <param name="index">The index of the item on the scroll rect.</param>
    /// <returns></returns>
    public string GetItemIdentifier(int index)
    {
        int itemsPerCell = GetItemsPerCell();
        // The scroll rect passes a row index, so it is turned into the index of the first item on
        // that row, as GetItemSize also does.
        index = index * itemsPerCell;
        
        var scrollItem = scrollItems[index];
        string ret = null;
        if (scrollItem.type == CustScrollItemType.Header)
        {
            ret = CellHeaderKey;
        }
        else if (scrollItem.type == CustScrollItemType.Featured)
        {
            ret = CellFeaturedKey;
        }
        else
        {
            ret = CellKey;
        }

        return ret;
    }

    /// <summary>
    /// Sets up the specified item with data from the index.
    /// </summary>
    /// <param name="item">The entry prefab that we are going to set up, to represent the data in the given index.</param>
    /// <param name="index">The index to use when getting info from our data.</param>
    /// <param name="isScrollSlowingDown">
    /// If true the scroll happens to slow down at the time of the call. An example implementation for when this value is true
    /// would be that your scroll will take a bit longer to stop, and instead of setting each label on items like
    /// an effort to save performance, you would instead look at this check and check if(!isScrollSlowingDown){ /* set label data */ }.
    /// This means it wont be set probably until after the scroll rect has stopped at the position.***
    /// *** (results will vary unless speed is actually passed on the call to RefreshObjects, you must check this yourself).
    /// </param>
    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        // the index needs to be multiplied to get the correct item at that index
        int itemsPerCell = GetItemsPerCell();
        index = index * itemsPerCell;

        // Header rows get no setup. Each child slot of a normal or featured cell shows the next
        // entry in turn, and slots past the end of the list are hidden by SetUpCustItem.
        var scrollItem = scrollItems[index];
        if (scrollItem.type == CustScrollItemType.Normal || scrollItem.type == CustScrollItemType.Featured)
        {
            GameObject[] sets = item.GetComponent<CellsSet>().Items;

            for(int i = 0; i < sets.Length; i++)
            {
                SetUpCustItem(sets[i].GetComponent<CustItem>(), index);
                index++; // each child of the cell shows the next item
            }
        }
    }
    #endregion

    #region Public Helpers
    /// <summary>
    /// Both counts walk the whole list on every call and feed GetCount.
    /// </summary>
    private int GetNumNormalItems()
    {
        int ret = 0;
        foreach (var item in scrollItems)
        {
            if (item.type == CustScrollItemType.Normal)
            {
                ret++;
            }
        }
        return ret;
    }
    private int GetNumFeaturedItems()
    {
        int ret = 0;
        foreach (var item in scrollItems)
        {
            if (item.type == CustScrollItemType.Featured)
            {
                ret++;
            }
        }
        return ret;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Fills one child slot of a cell. The slot is hidden when its index is past the list or its
    /// entry has no store item, which covers the header placeholder and the pad.
    /// </summary>
    private void SetUpCustItem(CustItem item, int index)
    {
        item.gameObject.SetActive(index < scrollItems.Count);
        if (index >= scrollItems.Count)
        {
            return;
        }

        CustScrollItem scrollItem = scrollItems[index];
        StoreItem storeItem = scrollItem.item;
        if (storeItem == null)
        {
            item.gameObject.SetActive(false);
            return;
        }

        Customization customization = placedCharacter.FlashScene.GetSceneData().GetCustomization(storeItem.Name);

        // Get renderers
        CustItemIcon storeIcon = item.GetComponent<CustItemIcon>();

        // We reuse cust items in the scroll rect as you know, so when we do so we need to
        // remove this item's callback in case it's already been used for a different store item.
        if (item.CustInfo != null && colourEquippedCallbacks.ContainsKey(item.CustInfo.ColourCategory))
        {
            var cb = colourEquippedCallbacks;
            var key = item.CustInfo.ColourCategory;
            // The reused slot still holds its previous store item in CustInfo. Its recolour method
            // is taken out of that colour category's delegate before the slot is rebound, so a
            // later colour pick does not recolour an icon that now shows a different item.
            cb[key] -= storeIcon.GenerateImageWithColour;
        }

        // Hands CustItemSelected to the slot as its tap callback. Removability comes from whether
        // the slot is mandatory in the scene data.
        item.Setup(customization, storeItem, IsCustRemovable(customization), customizationHandler, player, CustItemSelected);

        // this call overrides the tintColour data on the StoreIcon that Item calls
        storeIcon.SetUpStoreIcon(storeItem, customization, default(Color));

        if (!string.IsNullOrEmpty(storeItem.ColourCategory))
        {
            // The icon is tinted at once with the colour currently equipped in this item's colour
            // category. It is then subscribed so CustColourSelected can retint it later; the first
            // subscriber creates the dictionary entry.
            storeIcon.GenerateImageWithColour(customizationEngine.GetStoreColourItem(storeItem.ColourCategory, customizationHandler.EquippedColours[storeItem.ColourCategory]).Colour);

            if (colourEquippedCallbacks.ContainsKey(storeItem.ColourCategory))
            {
                colourEquippedCallbacks[storeItem.ColourCategory] += storeIcon.GenerateImageWithColour;
            }
            else
            {
                colourEquippedCallbacks[storeItem.ColourCategory] = storeIcon.GenerateImageWithColour;
            }
        }

        // Figure out 'selected' status
        string slot = customization.slot;
        // Selection is compared against the name TightsFix returns when it is not empty, and
        // against the customization's own name otherwise.
        string flashName = customizationEngine.TightsFix(customization, storeItem, customizationHandler, player.Sex);
        if (string.IsNullOrEmpty(flashName))
        {
            flashName = customization.name;
        }

        // The equipped dictionary is indexed directly, so the item's slot is expected to be
        // present in it.
        string equippedCustomization = customizationHandler.EquippedCustomizations[slot];

        bool isSelected = (equippedCustomization == flashName);
        if (slot == "tights")
        {
            // the flat variant of the equipped tights also counts
            isSelected = (equippedCustomization == flashName ||
                            equippedCustomization + "_flat" == flashName);
        }
        else if (slot == "mouth")
        {
            // compare the part of the names before the first underscore
            string equippedPart = equippedCustomization;
            // Compares only the text before the first underscore. For example, equipped "ab_xy_1"
            // and tested "ab_zz_2" both give "ab" and count as selected.
            string equippedID = equippedPart.Substring(0, equippedPart.IndexOf('_'));

            string testPart = customization.name;
            string testID = testPart.Substring(0, testPart.IndexOf('_'));

            // In the "makeup" category, an item that did not match exactly also compares the two
            // characters after the first underscore. The "ab_xy_1" and "ab_zz_2" example then
            // compares "abxy" with "abzz" and is not selected. The one exception is equipped "gi"
            // with tested "01", where only the prefixes are compared.
            if (!isSelected && selectedType > -1 && selectedType < CustomizationTypes.Count && CustomizationTypes[selectedType].CategoryId == "makeup" && slot == "mouth")
            {
                string equippedCollaredID = equippedPart.Substring(equippedID.Length + 1, 2);
                string testCollaredID = testPart.Substring(testID.Length + 1, 2);

                if (equippedCollaredID != "gi" || testCollaredID != "01")
                {
                    equippedID += equippedCollaredID;
                    testID += testCollaredID;
                }
            }

            isSelected = (equippedID == testID);
        }
        else if (CustomAndroidUtils.Instance.DeviceCountry().Equals("US") && isSelected && customizationEngine.StoreItemIsFeatured(storeItem))
        {
            // right now we are just going to check to see if a link is set, then the functionality to click the button is responsible
            // for checking for other conditions
            string seeItLink = customizationEngine.GetFeaturedShowLink(storeItem);
            if (!string.IsNullOrEmpty(seeItLink))
            {
                seeItButton.SetActive(true);
                seeItUrl = seeItLink;
            }
        }

        // Run on every configure, so RefreshObjects after a tap updates the highlight of every
        // visible slot.
        item.SetSelected(isSelected);
    }

    /// <summary>
    /// The per-row count is taken from the normal cell prefab and falls back to 1 when it has no
    /// children. Featured and header rows are indexed with the same count.
    /// </summary>
    private int GetItemsPerCell()
    {
        int itemsPerCell = 1;
        if (CustItemSetPrefab.Items != null && CustItemSetPrefab.Items.Length > 0)
        {
            itemsPerCell = CustItemSetPrefab.Items.Length;
        }
        return itemsPerCell;
    }

    /// <summary>
    /// Rebuilds scrollItems for a category and resets the scroll view. The colour picker and the
    /// see-it button are hidden, and all icon colour subscriptions are dropped because every cell
    /// will be configured again.
    /// </summary>
    void CustTypeSelected(int id, string categoryId, bool forceUpdate = false)
    {
        // Reselecting the same category is skipped unless forced. The "featured" list always
        // rebuilds.
        if (!forceUpdate && (selectedType == id && categoryId != "featured"))
        {
            return;
        }

        HideColourPicker();
        seeItButton.SetActive(false);

        colourEquippedCallbacks.Clear();

        selectedType = id;

        // reset scroll items with every select, because this is different
        scrollItems.Clear();
        // The store items are fetched per call for the current handler, so a gifting session lists
        // items for the recipient.
        storeItems = customizationEngine.GetEquippableStoreItems(customizationHandler, categoryId, false);

        // normal scroll items first
        foreach (StoreItem item in storeItems)
        {
            CustScrollItem newScrollItem = new CustScrollItem();
            if(customizationEngine.StoreItemIsFeatured(item))
            {
                newScrollItem.type = CustScrollItemType.Featured;
            }
            else
            {
                newScrollItem.type = CustScrollItemType.Normal;
            }

            newScrollItem.item = item;
            scrollItems.Add(newScrollItem);
        }

        // Get and remove featured items from the normal items shown (move to a special row)
        bool foundFeaturedItem = false;
        List<CustScrollItem> featuredItems = new List<CustScrollItem>();
        // A single pass filters entries and pulls featured ones out. Featured entries are inserted
        // at the front of featuredItems, which reverses their order; the later inserts at index 2
        // reverse it back.
        scrollItems.RemoveAll(scrollItem =>
        {
            // some special processing for gifting
            if (giftingEngine.IsActive)
            {
                // While gifting, an item with no positive gift or NPC price is removed.
                if (scrollItem.item.GiftSoftCost <= 0
                    && scrollItem.item.GiftHardCost <= 0
                    && scrollItem.item.NpcHardCost <= 0
                    && scrollItem.item.NpcSoftCost <= 0)
                {
                    // always remove if not meant for gifting
                    return true;
                }
            }

            // when the selected player flag is set, only show level one items
            if (playerSelect == true)
            {
                // Either level above 1 removes the item in player-select mode.
                if (scrollItem.item.Level > 1 || scrollItem.item.GroupLevel > 1)
                {
                    return true;
                }
            }

            // are we unlocked?
            var isUnlocked = customizationHandler.IsItemUnlocked(new string[] { scrollItem.item.Name });
            if (viewOnlyPurchased && !isUnlocked)
            {
                return true;
            }

            var index = scrollItem.item.Name.LastIndexOf("_flat");
            // Hidden value 1 keeps an item only when it is unlocked and its name contains no
            // "_flat". Hidden value 2 removes it always.
            if (scrollItem.item.Hidden == 1)
            {
                if (!isUnlocked || index != -1)
                {
                    return true;
                }
            }
            if (scrollItem.item.Hidden == 2)
            {
                return true;
            }

            // featured items move to their own list
            if (scrollItem.type == CustScrollItemType.Featured)
            {
                if ((viewOnlyPurchased == false) || (viewOnlyPurchased && isUnlocked))
                {
                    // A featured item is moved only when the purchased-only filter allows it. With
                    // the filter on, a locked featured item has already been removed above.
                    featuredItems.Insert(0, scrollItem);
                    foundFeaturedItem = true;
                    return true;
                }
            }

            return false;
        });

        // Now that we know there are featured items, add our featured row to the front.
        if (foundFeaturedItem)
        {
            // The header and an empty Featured placeholder take the first row together, for a row
            // width of 2. The placeholder also makes GetCount count the header row.
            scrollItems.Insert(0, new CustScrollItem(CustScrollItemType.Header));
            scrollItems.Insert(1, new CustScrollItem(CustScrollItemType.Featured));
        }

        // pad an odd number of featured items with an empty slot
        if(featuredItems.Count > 0 && (featuredItems.Count % 2 == 1))
        {
            // The pad is inserted before the featured items, so it ends up after them and keeps
            // normal items starting on a fresh row. For example, featured A, B, C give Header,
            // placeholder, A, B, C, pad.
            scrollItems.Insert(2, new CustScrollItem(CustScrollItemType.Featured));
        }

        for (int i = 0; i < featuredItems.Count; i++)
        {
            scrollItems.Insert(2, featuredItems[i]);
        }

        // (1,1) is the top-left of a Unity scroll rect, so each rebuild starts at the top with no
        // leftover velocity.
        ScrollRect.normalizedPosition = Vector2.one;
        ScrollRect.velocity = Vector2.zero;
        ScrollRect.RefreshContainer();
    }

    /// <summary>
    /// The tap handler for a slot. Three lock checks run first, in order, and each shows a popup,
    /// hides the picker and stops: player level, group level, then Hidden 3. An unlocked item skips
    /// all three. After that the item is unequipped or equipped, and the colour picker and the
    /// see-it link are updated.
    /// </summary>
    private void CustItemSelected(Customization customization, StoreItem storeItem, bool remove, CustItem custItem)
    {
        // The level is filled into the popup text through the "item_level" variable.
        if (!customizationHandler.IsItemUnlocked(new string[] { customization.name })
            && storeItem.Level > player.Data.CurrentLevel)
        {
            // item above player's level
            if (popupManager)
            {
                string title = listMan.GetRandomItem("popup_text:cust_item_locked_title".Hash());
                string body = listMan.GetRandomItem("popup_text:cust_item_locked".Hash());
                varTable.SetString("item_level", storeItem.Level.ToString());
                body = varTable.FillInString(body);
                popupManager.PopupSimple(title, body, "Okay", null, "popup_lock", true, false);
            }
            HideColourPicker();
            return;
        }

        if (!customizationHandler.IsItemUnlocked(new string[] { customization.name })
            && storeItem.GroupLevel > varTable.GetValue("highest_group_level"))
        {
            // item decoration locked by a group level
            string title = listMan.GetRandomItem("group_popup_text:group_level_lock_title".Hash());
            string body = listMan.GetRandomItem("group_popup_text:group_level_lock".Hash());
            varTable.SetString("group_level", storeItem.GroupLevel.ToString());
            body = varTable.FillInString(body);
            popupManager.PopupSimple(title, body, "Okay", null, "popup_lock", true, false);
            HideColourPicker();
            return;
        }

        if (!customizationHandler.IsItemUnlocked(new string[] { customization.name })
            && storeItem.Hidden == 3)
        {
            // item is only obtainable via gift box
            string title = listMan.GetRandomItem("popup_text:cust_giftbox_item_title".Hash());
            string body = listMan.GetRandomItem("popup_text:cust_giftbox_item".Hash());
            popupManager.PopupSimple(title, body, "ok", null, "popup_lock", true, false);
            HideColourPicker();
            return;
        }

        // Removing clears the whole slot through the engine and always closes the picker.
        if (remove)
        {
            customizationEngine.UnequipCustomization(customizationHandler, customization.slot);
            HideColourPicker();
        }
        else
        {
            // Face items compute a makeup swap before the new item is equipped, and an "eye" slot
            // is treated as "makeup". The tights result is also computed before equipping, so both
            // reflect the previous outfit and are applied after EquipCustomization.
            string makeupHackSwap = (storeItem.CategoryId == "face") ?
                customizationHandler.MakeupHack(customization,
                    (customization.slot == "eye") ? "makeup" : customization.slot) : null;

            string tightsFix = customizationEngine.TightsFix(customization, storeItem, customizationHandler, player.Sex);

            customizationEngine.EquipCustomization(customizationHandler, customization, storeItem);

            customizationHandler.ApplyMakeupHack(makeupHackSwap, customization);
            customizationEngine.ApplyTightsFix(tightsFix, customizationHandler, player.Sex);

            var colours = customizationEngine.GetEquippableStoreColourItems(customizationHandler, storeItem.ColourCategory);
            if (colours != null)
            {
                // If the picker is closed, or this item was not selected before the tap, the
                // picker is rebuilt and shown. If it is open on a different item, it is rebuilt in
                // place. A second tap on the same selected item hides it. custItem.Selected is
                // read before the RefreshObjects call at the end.
                if (!CustColourPicker.IsOpen || !custItem.Selected)
                {
                    CustColourPicker.Setup(storeItem.ColourCategory, colours, customizationHandler, CustColourSelected, custItem);
                    ShowColourPicker();
                }
                else if (!CustColourPicker.IsDisplayingCustomization(custItem))
                {
                    // We can end up here when folks select a different item when the colour picker is alredy showing.
                    // In this case, we won't be toggling the colours off (like you'd see above for !custItem.Selected)
                    // but instead rebuilding the colour list to match the newly selected item.
                    CustColourPicker.Setup(storeItem.ColourCategory, colours, customizationHandler, CustColourSelected, custItem);
                }
                else
                {
                    // Items with no colour list returned leave the picker as it is.
                    HideColourPicker();
                }
            }

            // right now we are just going to check to see if a link is set, then the functionality to click the button is responsible
            // for checking for other conditions
            if (CustomAndroidUtils.Instance.DeviceCountry().Equals("US"))
            {
                var seeItLink = customizationEngine.GetFeaturedShowLink(storeItem);
                if (!string.IsNullOrEmpty(seeItLink))
                {
                    seeItButton.SetActive(true);
                    seeItUrl = seeItLink;

                    // featured items need a workaround now that they wont line up at the stating point of the view
                    if (inFeatured)
                    {
                        // selecting one of the last items needs a jump to the end of the list
                        bool clickNeedsJump = false;
                        // With an odd count only the last item triggers the jump; with an even
                        // count the last two do. For example, 5 items jump only on item 5, and 4
                        // items jump on items 3 and 4.
                        bool storeItemsBeforeNumber = (storeItems.Count % 2 == 1);
                        if (storeItemsBeforeNumber)
                        {
                            if (storeItem.Name == storeItems[storeItems.Count - 1].Name)
                            {
                                clickNeedsJump = true;
                            }
                        }
                        else
                        {
                            if (storeItem.Name == storeItems[storeItems.Count - 1].Name ||
                                storeItem.Name == storeItems[storeItems.Count - 2].Name)
                            {
                                clickNeedsJump = true;
                            }
                        }

                        if (clickNeedsJump)
                        {
                            // we delay a frame to actually give the layout rebuilding a chance to work
                            // and the offset to calculate to the end.
                            StartCoroutine(DelayAFrame());
                        }
                    }
                }
                else
                {
                    seeItButton.SetActive(false);
                    seeItUrl = string.Empty;
                }
            }
        }
        // Refreshes the pending-purchase count on OK and reconfigures the visible cells, so
        // selection highlights follow the change.
        UpdateBottomHudOkButton();

        ScrollRect.RefreshObjects();
    }

    /// <summary>
    /// (0,0) is the bottom of the scroll rect. Waiting one frame lets the layout settle before the
    /// jump to the end.
    /// </summary>
    private IEnumerator DelayAFrame()
    {
        yield return null;
        ScrollRect.normalizedPosition = Vector2.zero;
    }

    /// <summary>
    /// Called by the colour picker. The colour is applied to the scene for its whole category and
    /// equipped on the handler, and then every subscribed icon of that category is retinted.
    /// Returns false without changes when the colour is above the player's level.
    /// </summary>
    private bool CustColourSelected(StoreColourItem colourInfo)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        if (player == null || colourInfo == null)
        {
            return false;
        }

        if (colourInfo.Level > player.Data.CurrentLevel)
        {
            if (popupManager != null)
            {
                // colour above player's level
                string title = listMan.GetRandomItem("popup_text:cust_item_locked_title".Hash());
                string body = listMan.GetRandomItem("popup_text:cust_item_locked".Hash());
                varTable.SetString("item_level", colourInfo.Level.ToString());
                body = varTable.FillInString(body);
                popupManager.PopupSimple(title, body, "Okay", null, "popup_lock", true, false);
            }
            return false;
        }

        if (placedCharacter != null && placedCharacter.FlashScene != null)
        {
            // The colour is applied to the scene only when a scene is loaded. EquipColour still
            // runs either way.
            placedCharacter.FlashScene.ColourAllCategories(colourInfo.ColourCategory, colourInfo.Colour);
        }

        customizationEngine.EquipColour(customizationHandler, colourInfo);

        System.Action<Color> cb = null;
        // A category with no visible subscribed icons has no entry, or a null entry after
        // removals, so nothing is invoked.
        if (colourEquippedCallbacks.TryGetValue(colourInfo.ColourCategory, out cb) && cb != null)
        {
            cb(colourInfo.Colour);
        }

        UpdateBottomHudOkButton();
        return true;
    }

    /// <summary>
    /// An item can be removed only when its slot exists in the loaded scene's slot table and is not
    /// marked Manditory. An unloaded scene or an unknown slot gives false.
    /// </summary>
    private bool IsCustRemovable(Customization customization)
    {
        // scene is not loaded
        if (placedCharacter.FlashScene == null)
        {
            return false;
        }

        OrderedDictionary slots = placedCharacter.FlashScene.GetSceneData().slots;
        if (slots.Contains(customization.slot))
        {
            SerializedCust serializedCust = placedCharacter.FlashScene.GetSlot(((CustomizationSlot)slots[customization.slot]).name);

            // return true if it is not manditory
            return !serializedCust.Manditory;
        }

        // If nothing else matches return false
        return false;
    }

    /// <summary>
    /// Closes the editing session. When the player's own look changed, it logs a closet event with
    /// an incremented "num_clothing_changes" counter. When keeping changes, it decides whether the
    /// upper torso changed, and it refreshes headshots or the friend record to match. Then it ends
    /// editing, logs third-party equipment, and shuts down if EndEditing says to.
    /// </summary>
    private void FinishEditing(bool revertChanges)
    {
        // track clothing change
        if (customizationHandler == player.CustomizationHandler && customizationHandler.HasAnyChanges())
        {
            Dictionary<string, object> playerData = new Dictionary<string, object>();

            varTable.SetValue("num_clothing_changes", varTable.GetValue("num_clothing_changes") + 1);
            analyticsMan.AddPlayerData(playerData);
            analyticsMan.AddClothingData(playerData);
            analyticsMan.LogEvent("CLOSET", "PROG", "CLOSET", null, player.Data.CurrentLevel, varTable.GetValue("num_clothing_changes"), playerData);
        }

        // Reverting skips the whole headshot block, because nothing kept has changed.
        bool upperTorsoChanged = false;
        if (!revertChanges)
        {
            for (int i = 0; i < CommonUpperTorsoParts.Length; i++)
            {
                upperTorsoChanged |= customizationHandler.HasCustomizationChange(CommonUpperTorsoParts[i]);
            }

            for (int i = 0; i < CommonUpperColours.Length; i++)
            {
                upperTorsoChanged |= customizationHandler.HasColourChanges(CommonUpperColours[i]);
            }

            // The sex-specific arrays come from the player's sex, even while gifting.
            string[] parts = (player.Sex == Player.SexType.boy) ? BoyUpperTorsoParts : GirlUpperTorsoParts;
            string[] colours = (player.Sex == Player.SexType.boy) ? BoyUpperColours : GirlUpperColours;

            for (int i = 0; i < parts.Length; i++)
            {
                upperTorsoChanged |= customizationHandler.HasCustomizationChange(parts[i]);
            }

            for (int i = 0; i < colours.Length; i++)
            {
                upperTorsoChanged |= customizationHandler.HasColourChanges(colours[i]);
            }

            // While gifting, a changed upper torso regenerates the headshot. The NPC target is
            // used first; otherwise the NPC is looked up by the friend's id.
            if (giftingEngine.IsActive)
            {
                if (upperTorsoChanged)
                {
                    NPC npc = giftingEngine.CustNPC;
                    if (npc == null)
                    {
                        NPCManager npcManger = GameManager.Instance.GetGtComponent<NPCManager>();
                        npc = npcManger.GetNPCByUniqueId(giftingEngine.CustFriend.Id);
                    }

                    if (npc != null)
                    {
                        HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
                        studio.GenerateHeadshot(npc);
                    }
                }
            }
            else if (!playerSelect && !string.IsNullOrEmpty(player.PlayerId))
            {
                // delete headshot
                HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
                PlayerEmoji emoji = GameManager.Instance.GetGtComponent<PlayerEmoji>();
                emoji.DeleteEmojis();
                studio.DeleteEmojis(player.PlayerId);

                // Emojis and the player's stored headshot files are deleted first. A missing
                // headshot then counts as a change, so the friend record is saved with the flag
                // set and a new headshot is requested.
                upperTorsoChanged |= !studio.HeadshotExists(player.PlayerId);

                player.SaveFriendRecord(upperTorsoChanged);
            }
        }

        // end change
        bool shutdown = customizationHandler.EndEditing(revertChanges);

        // EndEditing has already run by this point. One analytics event is logged per third-party
        // entry, with the value as the event name and the key as its third field.
        Dictionary<string, string> thirdPartyData = customizationHandler.GetThirdPartyEquipmentData();
        if (thirdPartyData.Count > 0)
        {
            // track clothing change
            Dictionary<string, object> playerData = new Dictionary<string, object>();

            analyticsMan.AddPlayerData(playerData);

            foreach (KeyValuePair<string, string> kvp in thirdPartyData)
            {
                analyticsMan.LogEvent(kvp.Value, "ECO", kvp.Key, null, player.Data.CurrentLevel, 0, playerData);
            }
        }

        // The screen is shut down only when EndEditing returns true; otherwise it stays open after
        // the session ends.
        if (shutdown)
        {
            Shutdown();
        }
    }

    /// <summary>
    /// Returns null for an index past the end of the list, including header and pad entries, whose
    /// item is null.
    /// </summary>
    private StoreItem GetStoreItemByIndex(int index)
    {
        StoreItem item = null;
        if (index < scrollItems.Count)
        {
            item = scrollItems[index].item;
        }

        return item;
    }

    /// <summary>
    /// The OK button's number is the count of unpaid items plus colours, and it is 0 before Start
    /// assigns a handler. The button calls OnOkClicked with its defaults.
    /// </summary>
    private void UpdateBottomHudOkButton()
    {
        int haveToAffordCount = 0;
        if (customizationHandler != null)
        {
            List<StoreItem> unpurchased = customizationEngine.GetUnpurchasedStoreItems(customizationHandler);
            List<StoreColourItem> unpurchasedColours = customizationEngine.GetUnpurchasedStoreColourItems(customizationHandler);
            haveToAffordCount = unpurchased.Count + unpurchasedColours.Count;
        }

        BottomHUD.BottomHubButtonPressed callback = OnOkClicked;
        BottomHUD.UpdateOkButton(true, "OK", haveToAffordCount, 0, 0, null, callback, false);
    }
    #endregion
}
