/*
 * Shows the in-app purchase store as a list of product rows, grouped by filter tabs. Opening the
 * screen runs HandleUIOpenEvent, which sets up the special tabs and builds the first list without
 * animation. Later tab presses go through SetFilter(int), which plays the close animation;
 * SetFilterAfterClose then rebuilds the list and plays the open animation. Clicking a row opens
 * free-offer popups, spends gems on energy, or starts a store purchase whose result arrives in
 * HandleOnIAPStatusChanged. The isPurchasingIAP flag is set only for store purchases and blocks
 * tab changes, row clicks and closing through HandleUICloseEvent until the result returns, while
 * the sale banner is refreshed every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.IAP;
using IAP = pellaNo.IAP;
using Prime31;

//SERIALIZED FIELDS
//listAnimationCurves       - contains atree animation curves to play when setting up the list
//iapItemPrefab             - the prefab to instantiate to create a row for the list
//iapItemContainer          - the parent transform for the instantiated prefabs
//filterToggles             - array of gtToggle that switch the view
//scrollRect[]              - scroll rect for current currency
//adRemoveText              - the object where "remove ads" text is added

public class IAPScreen : UICanvasScreen
{
    #region Doc
    /*This screen shows  user a list of IAP products.
     * 
    */
    #endregion

    #region Public Fields

    public static IAPClosedDelegate IAPClosedCallback = null;

    public override string ScreenName { get { return "IAP"; } }

    /// <summary>
    /// The numeric values double as indices into filterToggles and as the int passed to
    /// SetFilter(int) and HandleUIOpenEvent, so reordering members changes which toggle and list
    /// each index selects.
    /// </summary>
    public enum FilterType
    {
        KGems,
        Cash,
        Energy,
        Droplets,
        GiftBoxes,
        Promos
    }

    public delegate void IAPClosedDelegate();

    #endregion


    #region Serialized Fields

    [SerializeField]
    private GameObject listAnimationCurves;
    [SerializeField]
    private IAPItem iapItemPrefab;          //the prefab to instantiate to create a row for the list
    [SerializeField]
    private GameObject iapItemContainer;    //the parent transform for the instantiated prefabs
    [SerializeField]
    private gtToggle[] filterToggles;       //array of gtToggle that switch the view
    [SerializeField]
    private ScrollRect scrollRect;          //scroll rect for current currency
    [SerializeField]
    private gtUIText adRemoveText;
    [SerializeField]
    private gtImage specialIcon;
    [SerializeField]
    private GameObject saleContainer;
    [SerializeField]
    private gtUIText saleText;
    [SerializeField]
    private gtUIText saleTimerText;

    /// <summary>
    /// Inspector entry for an optional tab; FilterName must match a key in the IAP manager's
    /// special tabs, or HandleUIOpenEvent hides FilterObject.
    /// </summary>
    [System.Serializable]
    public class SpecialFilter
    {
        public string FilterName;
        public GameObject FilterObject;
        public gtImage FilterNormal;
        public gtImage FilterSelected;
        public gtImage FilterPressed;
        public gtUIText FilterText;
    }

    [SerializeField]
    private List<SpecialFilter> specialFilters = new List<SpecialFilter>();

    #endregion

    #region Private Fields

    private TweenerAnimationCurve openListAnimation = null;
    private TweenerAnimationCurve closeListAnimation = null;
    /// <summary>
    /// Null until the first filter is set; SetFilter(int) assigns it before the close animation so
    /// SetFilterAfterClose knows which list to build.
    /// </summary>
    private FilterType? currentFilter = null;
    private IAPManager iapMan = null;
    private PromoManager promoManager = null;
    private ListManager listMan = null;
    /// <summary>
    /// Set only when a store purchase starts and cleared in HandleOnIAPStatusChanged; restoring
    /// purchases does not set it.
    /// </summary>
    private bool isPurchasingIAP = false;               //true when in the middle of a purchase

    #endregion

    #region Init and Startup

    protected override void Awake()
    {
        base.Awake();

        //setup local gui animation curve objects
        openListAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById("list_open", listAnimationCurves);
        closeListAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById("list_close", listAnimationCurves);
        // When the close animation ends, the new list is built and opened, so a tab change runs as
        // close, rebuild, open.
        closeListAnimation.onFinished = SetFilterAfterClose;

        //get or setup any template classes that we can access
        iapMan = GameManager.Instance.GetGtComponent<IAPManager>();
        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        listMan = GameManager.Instance.GetGtComponent<ListManager>();

        //Optimization: so IAP can do processing before player actually opens the screen
        if (iapMan != null) iapMan.EnterIAPPurchaseMode(true);

        // Runs once here so the banner is correct before the first Update; with no filter chosen
        // yet, only active IAP offers can show it.
        UpdateSaleContainer();

        // Wires the bottom HUD button to OnBackButton, which resets the button again on close.
        BottomHUD.UpdateOkButton(true, "Done", 0, 0, 0, null, OnBackButton, false);
    }

    //turn off the restore button on mostfollowed so it doesn't show
    protected void OnEnable()
    {
        // Searches the whole scene by name, so any active object called button_restore is hidden
        // while this screen is enabled; nothing here turns it back on.
        var restoreObject = GameObject.Find("button_restore");

        if (restoreObject != null)
        {
            restoreObject.SetActive(false);
        }
    }

    public void Update()
    {
        // Refreshed every frame so the countdown text stays current.
        UpdateSaleContainer();
    }

    #endregion

    #region Filter Functions

    /// <summary>
    /// Rebuilds the list for one filter. With force false, a request for the filter already shown
    /// does nothing, so callers that must rebuild even when currentFilter already equals filter
    /// pass force true, as SetFilterAfterClose does.
    /// </summary>
    public void SetFilter(FilterType filter, bool playOpenAnimation = true, bool force = false)
    {
        //Don't open another menu while already making a purchase
        if (isPurchasingIAP)
        {
            return;
        }

        //do nothing if we are already on this filter
        if (!force && currentFilter != null && currentFilter == filter) { return; }

        //so it's not stuck in between items
        scrollRect.verticalNormalizedPosition = 1.0f;

        currentFilter = filter;

        // The toggle index is the enum's numeric value; for example, Droplets lights toggle 3.
        UpdateFilterToggles((int)filter);

        //delete all the items in the scroll view container
        for (int i = 0; i < iapItemContainer.transform.childCount; ++i)
        {
            // Destroy takes effect at the end of the frame, so childCount stays fixed during this
            // loop and every old row is removed.
            Destroy(iapItemContainer.transform.GetChild(i).gameObject);
        }

        //get the variable table to store what has been seen
        VariableTable seenVars = GameManager.Instance.GetGtComponent<VariableTable>();

        //Modify the string (which is the IAP productId without .cash or .energy etc to the enum we store in the iap item
        IAPProduct.ProductType productType = IAPProduct.ProductType.Cash;
        // Maps the filter to a product type. GiftBoxes and Promos have no case and keep the Cash
        // default, and the opened flags are recorded only when gem free offers are visible.
        switch (filter)
        {
            case FilterType.Cash:
                if (promoManager.CanSeeFreeOtherOffers("gems"))
                {
                    seenVars.SetValue("opened_cash_iap", 1);
                }
                productType = IAPProduct.ProductType.Cash;
                break;
            case FilterType.KGems:
                if (promoManager.CanSeeFreeOtherOffers("gems"))
                {
                    seenVars.SetValue("opened_gems_iap", 1);
                }
                productType = IAPProduct.ProductType.KGems;
                break;
            case FilterType.Energy:
                productType = IAPProduct.ProductType.Energy;
                break;
            case FilterType.Droplets:
                productType = IAPProduct.ProductType.Droplets;
                break;
        }

        if (filter == FilterType.Energy)
        {
            adRemoveText.gameObject.SetActive(false);
        }
        else
        {
            adRemoveText.gameObject.SetActive(true);
        }

        // The special icon shows only on the Droplets list, and only when the active special tab
        // names an icon; HandleUIOpenEvent chooses that tab.
        if (filter == FilterType.Droplets && iapMan.ActiveSpecialTab != null && !string.IsNullOrEmpty(iapMan.ActiveSpecialTab.SpecialIconName) && specialIcon != null)
        {
            specialIcon.gameObject.SetActive(true);
        }
        else
        {
            specialIcon.gameObject.SetActive(false);
        }


        //grab all the IAP products for this type
        List<IAPProduct> iapProducts = iapMan.GetIAPProducts(productType);


        string currencyType = string.Empty;
        // Droplets and other types have no case here, so currencyType stays empty for them.
        switch (productType)
        {
            case IAPProduct.ProductType.Cash:
                currencyType = "cash";
                break;
            case IAPProduct.ProductType.Energy:
                currencyType = "energy";
                break;
            case IAPProduct.ProductType.KGems:
                currencyType = "gems";
                break;
        }

        // Read once before the loop; the loop may change the stored value but keeps using this
        // local copy.
        bool seenFreeOffersButton = seenVars.GetValue("seen_free_offers_button") == 1;

        for (int i = 0; i < iapProducts.Count; i++)
        {   
            // Drops a free row for any non-gems currency when neither other offers nor video
            // offers are available for that currency.
            if (iapProducts[i].SetUp == IAPProduct.SetUpType.Free && currencyType != "gems" && !promoManager.CanSeeFreeOtherOffers(currencyType) && !promoManager.CanSeeFreeVideoOffers(currencyType))
            {
                continue;
            }

            // Paid rows always pass. A free row passes only if the free-offers button was seen
            // before or gem free offers are visible, so a first-time player without gem offers
            // sees no free row.
            if (iapProducts[i].SetUp != IAPProduct.SetUpType.Free || seenFreeOffersButton || (promoManager.CanSeeFreeOtherOffers("gems")))
            {
                // The first free row shown marks the button as seen for later visits, while this
                // pass keeps using the old local value.
                if (iapProducts[i].SetUp == IAPProduct.SetUpType.Free && !seenFreeOffersButton)
                {
                    seenVars.SetValue("seen_free_offers_button", 1);
                }

                IAPItem listItem = Instantiate(iapItemPrefab).GetComponent<IAPItem>();
                SaleManager saleMan = GameManager.Instance.GetGtComponent<SaleManager>();

                IAPProduct product = iapProducts[i];
                IAPProduct originalProduct = null;

                // While any sale is active, the sale manager's replacement id is used and IAP
                // offers are ignored; the replaced product goes to the row as originalProduct.
                if (saleMan.AnySaleActive())
                {
                    string replacementIapId = saleMan.GetReplacementIapId(iapProducts[i].ProductId);

                    if (!string.IsNullOrEmpty(replacementIapId))
                    {
                        IAPProduct replacementProduct = iapMan.GetIAPProduct(replacementIapId);
                        if (replacementProduct != null)
                        {
                            originalProduct = product;
                            product = replacementProduct;
                        }
                    }
                }
                else
                {
                    var iapOffers = iapMan.IapOffers;

                    // Each active offer whose base id equals the row's current product swaps it
                    // for the offer's replacement, and later offers compare against the product
                    // already swapped in.
                    for (int j = 0; j < iapMan.ActiveIAPOffers.Count; j++)
                    {
                        if (iapOffers.ContainsKey(iapMan.ActiveIAPOffers[j].ActiveUID))
                        {
                            var currentOffer = iapOffers[iapMan.ActiveIAPOffers[j].ActiveUID];
                            if (currentOffer != null && product.ProductId == currentOffer.BaseIAPid)
                            {
                                var replacementIAPProduct = iapMan.GetIAPProduct(currentOffer.ReplacementIAPid);
                                if (replacementIAPProduct != null)
                                {
                                    originalProduct = product;
                                    product = replacementIAPProduct;
                                }
                            }
                        }
                    }
                }

                // The position passed is i + 1 over the full product list, so skipped products
                // still advance it; if the first product is skipped, the first row gets 2.
                listItem.Initialize(product, iapMan, (i + 1), originalProduct);
                listItem.transform.SetParent(iapItemContainer.transform);
                listItem.transform.localScale = Vector2.one;
                listItem.OnItemClicked += HandleOnItemClicked;
            }
        }

        //play the opening animation for the list
        if (playOpenAnimation)
        {
            openListAnimation.Play();
        }

    }

    /// <summary>
    /// Entry point for the tab toggles. It only records the new filter and starts the close
    /// animation, and the list is rebuilt when that animation finishes. There is no force flag, so
    /// pressing the current tab again does nothing.
    /// </summary>
    public void SetFilter(int filter)
    {
        //Don't open another menu while already making a purchase
        if (isPurchasingIAP)
        {
            return;
        }

        //do nothing if we are already on this filter
        if (currentFilter != null && (int)currentFilter == filter) { return; }

        currentFilter = (FilterType)filter;

        closeListAnimation.Play();
    }

    #endregion

    #region BaseScreen Overrides

    /// <summary>
    /// Each configured special filter is shown only when its tab exists, the player's level reaches
    /// LevelLock and the current time lies in [StartTime, EndTime); a zero start or end means no
    /// time limit. Every tab found becomes ActiveSpecialTab in turn, so the last matching entry in
    /// specialFilters wins even if it ends up hidden.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        var gameManager = GameManager.Instance;

        Player playerData = gameManager.GetGtComponent<Player>();
        CustIconCache cacheIcons = gameManager.GetGtComponent<CustIconCache>();

        foreach (var specialFilter in specialFilters)
        {
            if (iapMan.SpecialIAPTabs.ContainsKey(specialFilter.FilterName))
            {
                var specialTab = iapMan.SpecialIAPTabs[specialFilter.FilterName];

                iapMan.ActiveSpecialTab = specialTab;

                bool filterPassed = playerData.Data.CurrentLevel >= specialTab.LevelLock;

                if (filterPassed)
                {
                    if (specialTab.StartTime == 0 || specialTab.EndTime == 0 || (specialTab.StartTime <= gtTime.SecondsSince1970() && gtTime.SecondsSince1970() < specialTab.EndTime))
                    {
                        specialFilter.FilterObject.SetActive(true);

                        var sprite = cacheIcons.GetIconFromCache(specialTab.IconImageName, true);

                        if (sprite != null)
                            specialFilter.FilterNormal.sprite = sprite;

                        // The selected and pressed states use the icon name plus _down; when a
                        // sprite is missing, the existing one is kept.
                        string spriteSuffix = "_down";

                        sprite = null;
                        sprite = cacheIcons.GetIconFromCache(specialTab.IconImageName + spriteSuffix, true);

                        if (sprite != null)
                        {
                            specialFilter.FilterSelected.sprite = sprite;
                            specialFilter.FilterPressed.sprite = sprite;
                        }

                        specialFilter.FilterText.text = specialTab.IconText;
                        specialFilter.FilterText.color = specialTab.AccentColor;

                        if (!string.IsNullOrEmpty(specialTab.SpecialIconName))
                        {
                            var specialIconSprite = cacheIcons.GetIconFromCache(specialTab.SpecialIconName, true);
                            if (specialIconSprite != null && specialIcon != null)
                            {
                                specialIcon.sprite = specialIconSprite;
                                specialIcon.SetNativeSize();
                            }
                            else
                            {
                                specialIcon.gameObject.SetActive(false);
                            }
                        }

                    }
                    else
                    {
                        specialFilter.FilterObject.SetActive(false);
                    }
                }
                else
                {
                    specialFilter.FilterObject.SetActive(false);
                }
            }
            else
            {
                specialFilter.FilterObject.SetActive(false);
            }

        }
        //initialize the filter, if one is passed in (we're not ready to open the list yet, so do it without playing an animation).
        SetFilter((FilterType)(int)data, false, false);

        // Requests an ad for the iap placement while the screen is open; the parameterless
        // Shutdown shows it on close.
        gameManager.GetGtComponent<AdManager>().FetchMoPubAd("iap");

    }

    /// <summary>
    /// During a store purchase the close is cancelled. Otherwise the loading wait is requested only
    /// when the screen being opened is MostFollowed.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        if (isPurchasingIAP)
        {
            CancelShutdown();   //We are not ready to close this menu!  Ignore back button.
        }
        else
        {
            var showLoad = !string.IsNullOrEmpty(openingScreen) && openingScreen == "MostFollowed";
            Shutdown(showLoad);
        }
    }

    /// <summary>
    /// Ignores all its parameters and does not consult isPurchasingIAP; it resets the HUD button
    /// and closes through the parameterless Shutdown.
    /// </summary>
    public override void OnBackButton(bool awardRewards = false, ScreenCallback postShutdown = null, ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
        Shutdown();
    }

    public override void AndroidClose()
    {
        OnBackButton();
    }

    /// <summary>
    /// Runs IAPClosedCallback at most once per assignment and then clears it, so a caller must set
    /// it again before each open.
    /// </summary>
    protected override void Shutdown(bool waitForClose)
    {
        base.Shutdown(waitForClose);

        if (IAPClosedCallback != null)
        {
            IAPClosedCallback();
            IAPClosedCallback = null;
        }
    }

    /// <summary>
    /// Leaves the purchase mode entered in Awake and shows the ad fetched when the screen opened.
    /// </summary>
    protected override void Shutdown()
    {
        base.Shutdown();
        //Cancel our optimization so passthrough IAP settings can be enabled again
        if(iapMan != null)iapMan.EnterIAPPurchaseMode(false);

        GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
    }

    #endregion

    /// <summary>
    /// Restoring goes through the same status handler as purchases but does not set
    /// isPurchasingIAP, so tabs and closing stay available. BeginPurchase opens the purchase that
    /// the handler's EndPurchase closes.
    /// </summary>
    public void OnRestorePurchasesButton()
    {
        iapMan.OnIAPStatusChanged += HandleOnIAPStatusChanged;
        iapMan.BeginPurchase(null); //We just send in null since we're not at risk of buying the wrong item
        iapMan.RestorePurchases();
    }

    /// <summary>
    /// A currency sale for the current filter (cash, gems or energy) shows its own text and
    /// remaining duration. Otherwise, with active IAP offers, it shows SALE! and a clock for the
    /// latest end time still in the future; offers ending 60 and 3600 seconds from now give 3600.
    /// If every offer has ended, maxEndTime stays 0 and the container stays visible with its
    /// previous text.
    /// </summary>
    private void UpdateSaleContainer()
    {
        var saleMan = GameManager.Instance.GetGtComponent<SaleManager>();

        string saleType = string.Empty;

        if (currentFilter != null)
        {
            switch (currentFilter.Value)
            {
                case FilterType.Cash:
                    saleType = "cash";
                    break;
                case FilterType.KGems:
                    saleType = "gems";
                    break;
                case FilterType.Energy:
                    saleType = "energy";
                    break;
            }
        }

        if (!string.IsNullOrEmpty(saleType) && saleMan.GetSaleActive(saleType))
        {
            saleContainer.gameObject.SetActive(true);

            string saleString = saleMan.GetSaleString(saleType);
            uint saleEndTime = saleMan.GetSaleEndTime(saleType);

            saleText.SetText(saleString);
            saleTimerText.SetText(gtHelpers.SecondsAsDurationString(saleEndTime - gtTime.SecondsSince1970()));
        }
        else if (iapMan.ActiveIAPOffers.Count == 0)
        {
            saleContainer.gameObject.SetActive(false);
        }
        else
        {
            saleContainer.gameObject.SetActive(true);

            uint maxEndTime = 0u;
            foreach (var activeOffer in iapMan.ActiveIAPOffers)
            {
                if (activeOffer.EndTime > maxEndTime && activeOffer.EndTime > gtTime.SecondsSince1970())
                {
                    maxEndTime = activeOffer.EndTime;
                }
            }

            if (maxEndTime > 0u)
            {
                string saleString = gtHelpers.SecondsAsClockString(maxEndTime - gtTime.SecondsSince1970());

                saleTimerText.SetText(saleString);
                saleText.SetText("SALE!");
            }
        }
    }

    #region Event Handlers

    /// <summary>
    /// Three paths: free rows open free-offer popups, energy rows are bought with gems inside the
    /// game, and every other paid row starts a store purchase.
    /// </summary>
    private void HandleOnItemClicked(IAPItem item)
    {
        //Don't open another menu while already making a purchase
        if (isPurchasingIAP)
        {
            return;
        }

        PopupManager popupMan = GameManager.Instance.GetGtComponent<PopupManager>();

        // Checked before every path, including free rows and gem-priced rows.
        if (!iapMan.CanMakePayments())
        {
            string title = listMan.GetRandomItem("popup_text:iap_not_now_title".Hash());
            string message = listMan.GetRandomItem("popup_text:iap_not_now".Hash());

            popupMan.PopupSimple(title, message, "ok", null, "popup_generic", true);
        }
        else
        {

            if (item.Product.SetUp == IAPProduct.SetUpType.Free)
            {
                string currencyName = "gems";

                if (item.Product.Product == IAPProduct.ProductType.Cash)
                {
                    currencyName = "cash";
                }

                if (item.Product.Product == IAPProduct.ProductType.Energy)
                {
                    currencyName = "energy";
                }

                // Cash and energy free offers need video offers to be available; gems go straight
                // to the free-offers popup.
                if (currencyName == "cash" || currencyName == "energy")
                {
                    if (!promoManager.CanSeeFreeVideoOffers(currencyName))
                    {
                        GameManager.Instance.GetGtComponent<AdManager>().ShowNoVideosPopup();
                        return;
                    }
                }
                popupMan.PopupFreeOffers(currencyName);
            }
            else
            {
                var playerData = GameManager.Instance.GetGtComponent<Player>();

                if (item.Product.Product == IAPProduct.ProductType.Energy)
                {
                    if(playerData.Data.GetValue("gems") < (int)item.Product.Cost)
                    {
                        // When gems are short, the popup's action switches to the gems list with a
                        // forced rebuild.
                        popupMan.PopupNotEnoughCurrency("gems", (int)item.Product.Cost, string.Empty, null, null, () => SetFilter(FilterType.KGems, true, true));
                    }
                    else
                    {
                        var listManager = GameManager.Instance.GetGtComponent<ListManager>();
                        var vars = GameManager.Instance.GetGtComponent<VariableTable>();

                        string popupTitle = listManager.GetRandomItem("popup_text:iap_energy_title".Hash());
                        string popupMessage = listManager.GetRandomItem("popup_text:iap_energy".Hash());

                        vars.SetString("cost", ((int)item.Product.Cost).ToString());
                        var saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
                        int amount = item.Product.Amount;
                        // During an energy sale the popup text shows the scaled amount, truncated
                        // to an int; Amount 10 with multiplier 1.5 shows 15.
                        if (saleMan.GetSaleActive("energy"))
                        {
                            var multiplier = saleMan.GetIapMultiplier("energy");
                            amount = (int)(item.Product.Amount * multiplier);
                        }
                        vars.SetString("amount", amount.ToString());

                        popupMessage = vars.FillInString(popupMessage);
                        popupMan.PopupAlert(popupTitle, popupMessage, "yes", "no", (popup) =>
                        {
                            item.Product.Redeem(playerData);
                        },
                        null,
                        "popup_generic", string.Empty, true, false, 0);
                    }
                }
                else
                {
                    // The flag is set before BeginPurchase so clicks, tab changes and closing stay
                    // blocked until HandleOnIAPStatusChanged clears it.
                    isPurchasingIAP = true;
                    iapMan.OnIAPStatusChanged += HandleOnIAPStatusChanged;
                    iapMan.BeginPurchase(item.Product);

                    var purchaseAnalytics = new Dictionary<string, object>();
                    var analMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    // The analytics key is the text after the last dot of the product id, so
                    // a.b.cash gives cash; an id without a dot is used whole.
                    var iapSuffix = item.Product.ProductId.Substring(item.Product.ProductId.LastIndexOf(".") + 1);
                    analMan.AddPlayerData(purchaseAnalytics);
                    analMan.LogEvent(iapSuffix, "IAP", "IAP_ADD_CURRENCY_CLICKED", null, (int)GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, purchaseAnalytics);
                }


            }
        }
    }

    /// <summary>
    /// Any status ends the purchase: it clears the flag, unsubscribes so one purchase produces one
    /// call, and calls EndPurchase. Only Failed and RestoreSuccess show a popup, and other statuses
    /// end without one.
    /// </summary>
    void HandleOnIAPStatusChanged (IAP.Status status, IAPProduct relatedProduct, StoreKitTransaction transaction)
    {
        isPurchasingIAP = false;
        PopupManager popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
        iapMan.OnIAPStatusChanged -= HandleOnIAPStatusChanged;
        iapMan.EndPurchase();

        if (status == IAP.Status.Failed)
        {
            string title = listMan.GetRandomItem("popup_text:iap_fail_title".Hash());
            string message = listMan.GetRandomItem("popup_text:iap_fail".Hash());

            popupMan.PopupSimple(title, message, "ok", null, "popup_generic", true);


        }
        else if (status == IAP.Status.RestoreSuccess)
        {
            string title = listMan.GetRandomItem("popup_text:iap_restore_title".Hash());
            string message = listMan.GetRandomItem("popup_text:iap_restore".Hash());

            popupMan.PopupSimple(title, message, "ok", null, "popup_generic", true);
        }
    }

    /// <summary>
    /// Runs when the close animation ends; force is needed because SetFilter(int) already stored
    /// the target in currentFilter.
    /// </summary>
    private void SetFilterAfterClose(TweenerAnimationCurve tweener)
    {
        SetFilter(currentFilter.Value, true, true);
    }

    #endregion

    /// <summary>
    /// Turns on only the toggle at toggleIndex; an index outside the array leaves every toggle off.
    /// </summary>
    private void UpdateFilterToggles(int toggleIndex)
    {
        for (int i = 0; i < filterToggles.Length; i++)
        {
            filterToggles[i].isOn = i == toggleIndex;
        }
    }
}
