/*
 * Runs the game's in-app purchase flow on top of the gtIAP base class. It parses the product and
 * special-tab catalogue from CSV, reacts to store status changes and receipt checks, grants
 * rewards through a staged popup, and manages time-limited special offers. A purchase goes from
 * HandleIapStatusChanged, which queues it with the RewardClaimer, either straight to RewardIAP or
 * on to HandleReceiptVerified once the receipt is checked. RewardIAP stages a popup that Update
 * shows, and the popup's callback redeems and consumes the purchase. Offer state (which offer
 * versions were seen and which offers are active) is shared by Update, the status handler and the
 * save methods, and is saved through a SaveFile registered on each save. OnPostLoadInit must run
 * first, because every handler relies on the components and save data it sets up.
 */
using Prime31;

using System;
using System.Collections.Generic;

using UnityEngine;

using gtTime = pellaNo.gtTime;


public partial class IAPManager : pellaNo.IAP.gtIAP<IAPProduct>
{
    #region Classes
    /// <summary>
    /// Display settings for one special store tab, built from the row that follows a marker row in
    /// the products CSV; the values cannot change once parsed.
    /// </summary>
    public class SpecialIAPTab
    {
        /// <summary>
        /// Stores the parsed values unchanged; optional columns that are missing from the CSV row
        /// arrive as empty strings, zero or white.
        /// </summary>
        public SpecialIAPTab(string iconImageName, string iconText, int levelLock, string specialIconName, string valueStickerName, string currencyIconName, string popupIconName, Color accentColor, int startTime, int endTime)
        {
            IconImageName = iconImageName;
            IconText = iconText;
            LevelLock = levelLock;
            SpecialIconName = specialIconName;
            ValueStickerName = valueStickerName;
            CurrencyIconName = currencyIconName;
            PopupIconName = popupIconName;
            AccentColor = accentColor;
            StartTime = startTime;
            EndTime = endTime;
        }

        /// <summary>
        /// Sprite name read from the second cell of the tab row.
        /// </summary>
        public string IconImageName { get; private set; }

        /// <summary>
        /// An INSPECTOR ID for the intro text to display for this special tab.
        /// </summary>
        public string IconText { get; private set; }

        /// <summary>
        /// Level value from the fourth cell of the tab row; it stays 0 when the cell is missing or
        /// does not parse as an integer.
        /// </summary>
        public int LevelLock { get; private set; }

        /// <summary>
        /// Optional variable. NGUI atlas sprite obj name.  Indicates the item that should cover the below-mentioned IAP gem icon... most often a star coin.
        /// </summary>
        public string SpecialIconName { get; private set; }

        /// <summary>
        /// Nullable string. The NGUI atlas sprite obj name for the 'value sticker' (star that says "BEST VALUE").
        /// </summary>
        public string ValueStickerName { get; private set; }

        /// <summary>
        /// Empty string when the tab row has fewer than seven cells.
        /// </summary>
        public string CurrencyIconName { get; private set; }

        /// <summary>
        /// Empty string when the tab row has fewer than eight cells.
        /// </summary>
        public string PopupIconName { get; private set; }

        /// <summary>
        /// The colour used for background and borders of tab icon and display card.
        /// </summary>
        public Color AccentColor { get; private set; }

        /// <summary>
        /// Start time of this tab in game server (Unix) time.
        /// </summary>
        public int StartTime { get; private set; }

        /// <summary>
        /// End time of this tab in game server (Unix) time.
        /// </summary>
        public int EndTime { get; private set; }
    }

    /// <summary>
    /// Static definition of one promo offer, one per row of the promo price CSV, keyed by UniqueId
    /// in iapOffers. Update tests these limits to decide when to activate the offer, and the
    /// purchase handler uses ReplacementIAPid to count purchases against it.
    /// </summary>
    public class SpecialIAPOffer
    {
        /// <summary>
        /// Numeric values that failed to parse arrive as 0. Update compares each Min and Max pair
        /// as inclusive bounds, so MinLevel 5 and MaxLevel 10 accept levels 5 through 10.
        /// </summary>
        public SpecialIAPOffer(string uid, int verNum, string replaceId, string baseId, int maxPurchases,
            int minLastPurchase, int minLev, int maxLev, int minTrans, int maxTrans, int minTamt,
            int maxTamt, string varLock, int length, string notifString, int notifTime)
        {
            UniqueId = uid;
            VersionNumber = verNum;
            ReplacementIAPid = replaceId;
            BaseIAPid = baseId;
            MaxSalePurchases = maxPurchases;
            MinLastPurchase = minLastPurchase;
            MinLevel = minLev;
            MaxLevel = maxLev;
            MinTrans = minTrans;
            MaxTrans = maxTrans;
            MinTamt = minTamt;
            MaxTamt = maxTamt;
            VarLock = varLock;
            PromoLength = length;
            NotifString = notifString;
            NotifTime = notifTime;
        }

        /// <summary>
        /// Unique identifier for the special offer
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// The version number of this offer, if this matches the version number in the save data
        /// then the offer will not be shown, meaning we can push notifications or alter
        /// values and we can show this offer again for users who already saw the old version
        /// </summary>
        public int VersionNumber { get; private set; }

        /// <summary>
        /// The IAP replacement this special offer would unlock for the player, 
        /// this will not unlock it but leave that to whatever tab it is in
        /// </summary>
        public string ReplacementIAPid { get; private set; }

        /// <summary>
        /// The IAP this special offer is based off of, known for record keeping purposes
        /// this will not do anything, solely for record keeping
        /// </summary>
        public string BaseIAPid { get; private set; }

        /// <summary>
        /// The lifetime max number of offers a user can activate
        /// </summary>
        public int MaxSalePurchases { get; private set; }

        /// <summary>
        /// The number of seconds required to have passed since the users last IAP purchase before being able to receive
        /// the offer
        /// </summary>
        public int MinLastPurchase { get; private set; }

        /// <summary>
        /// The min level required to trigger this offer
        /// </summary>
        public int MinLevel { get; private set; }

        /// <summary>
        /// The max level between which this offer can trigger
        /// </summary>
        public int MaxLevel { get; private set; }

        /// <summary>
        /// The min number of iaps purchased before this offer can trigger
        /// </summary>
        public int MinTrans { get; private set; }

        /// <summary>
        /// The max number of iaps purchased between which this offer is elligible to appear
        /// </summary>
        public int MaxTrans { get; private set; }

        /// <summary>
        /// The min dollar amount that must have been spent before this offer will appear
        /// </summary>
        public int MinTamt { get; private set; }

        /// <summary>
        /// The max dollar amount that must have been spent between for this offer to appear
        /// </summary>
        public int MaxTamt { get; private set; }

        /// <summary>
        /// The vartable key required to be true for this offer to appear
        /// </summary>
        public string VarLock { get; private set; }

        /// <summary>
        /// The length of time this offer is elligible for, in seconds
        /// </summary>
        public int PromoLength { get; private set; }

        /// <summary>
        /// The notifaction string that should trigger for this offer, if 
        /// left blank then no push notifaction will go out
        /// </summary>
        public string NotifString { get; private set; }

        /// <summary>
        /// The number of seconds after elligibility of this offer that a local 
        /// notification should trigger, if the notifaction string is left blank
        /// this will not have any value
        /// </summary>
        public int NotifTime { get; private set; }
    }

    /// <summary>
    /// Runtime record of an offer the player currently has, saved under activeOffers. Update
    /// removes it once EndTime passes or TimesBought reaches the offer's MaxSalePurchases.
    /// </summary>
    public class ActiveIAPOfferData
    {
        /// <summary>
        /// EndTime is an absolute count of seconds since 1970, computed in Update as the activation
        /// time plus PromoLength. New records start with zero purchases, and LoadSavedData sets
        /// TimesBought afterwards from the save.
        /// </summary>
        public ActiveIAPOfferData(string id, uint endTime)
        {
            ActiveUID = id;
            EndTime = endTime;
            TimesBought = 0;
        }

        /// <summary>
        /// The UID for the current offer
        /// </summary>
        public string ActiveUID { get; private set; }

        /// <summary>
        /// The time this offer expires
        /// </summary>
        public uint EndTime { get; private set; }

        /// <summary>
        /// The number of times the user has bought based off of this offer
        /// </summary>
        public int TimesBought { get; set; }
    }
    #endregion

    #region Variable Declarations
    /// <summary>
    /// Every parsed product in file order, filled by ParseProducts; the parameterless
    /// GetIAPProducts hands out this list directly.
    /// </summary>
    List<IAPProduct> allProducts = new List<IAPProduct>();
    /// <summary>
    /// Per-type product lists filled by ParseProducts alongside allProducts; Special products go to
    /// the list that ParseProducts returns instead.
    /// </summary>
    List<IAPProduct> energyProducts = new List<IAPProduct>();
    List<IAPProduct> cashProducts = new List<IAPProduct>();
    List<IAPProduct> gemProducts = new List<IAPProduct>();
    /// <summary>
    /// Special tabs keyed by the id in the first cell of each tab row.
    /// </summary>
    Dictionary<string, SpecialIAPTab> specialIAPTabs = new Dictionary<string, SpecialIAPTab>();
    List<IAPProduct> dropletProducts = new List<IAPProduct>();

    /// <summary>
    /// Save block for this manager, created by SetupSaveData and refreshed by UpdateSaveData; it is
    /// null until OnPostLoadInit has run.
    /// </summary>
    SaveFile saveData;
    Player player;
    SaveGameManager saveGameMan;
    RewardClaimer rewardClaimer;
    PopupManager popupManager;
    VariableTable varTable;

    /// <summary>
    /// Set only when a NetworkManager component exists; RewardIAP reads the popup texts from it.
    /// </summary>
    pellaNo.Web.gtRemoteConstantsManager remoteConstManager;
    /// <summary>
    /// Variable table key holding the running count of rewarded purchases. RewardIAP raises it, an
    /// invalid purchase receipt lowers it, and Update tests it against the offer transaction
    /// bounds.
    /// </summary>
    public const string NumIapPurchasedVarKey = "num_iap_purchased";

    /// <summary>
    /// Popup contents staged by RewardIAP and read by Update when showPopup is set; a second
    /// RewardIAP before the next Update overwrites the first staging.
    /// </summary>
    string popupTitle;
    string popupBody;
    string popupButton;
    List<PromoReward> popupRewards;
    SimplePopup.PopupDelegate RewardPopupCallback;

    /// <summary>
    /// Set by RewardIAP and cleared by Update right after the popup is shown, so each staging opens
    /// exactly one popup.
    /// </summary>
    bool showPopup = false;

    /// <summary>
    /// Promo price CSV that ParseSpecialIapOffers uses when no asset bundle copy with the same name
    /// loads.
    /// </summary>
    [SerializeField]
    TextAsset promoPriceFile;

    /// <summary>
    /// Static offers keyed by UniqueId, filled once during initialisation.
    /// </summary>
    Dictionary<string, SpecialIAPOffer> iapOffers = new Dictionary<string, SpecialIAPOffer>();
    /// <summary>
    /// Highest offer version activated for each UniqueId; an offer is skipped while its stored
    /// version is at least its current VersionNumber.
    /// </summary>
    Dictionary<string, int> iapOfferSeenStatus = new Dictionary<string, int>();
    /// <summary>
    /// Offers currently granted to the player. This may hold ids that no longer appear in
    /// iapOffers, in which case Update uses a max purchase count of 1.
    /// </summary>
    List<ActiveIAPOfferData> activeIAPOffers = new List<ActiveIAPOfferData>();

    /// <summary>
    /// Holds the last special tab parsed from the products CSV, because ParseProducts overwrites it
    /// for each tab row; outside code can also set it.
    /// </summary>
    IAPManager.SpecialIAPTab activeTab;
    #endregion

    #region Properties
    /// <summary>
    /// The different featured tab types.
    /// </summary>
    public Dictionary<string, SpecialIAPTab> SpecialIAPTabs { get { return specialIAPTabs; } private set { specialIAPTabs = value; } }

    /// <summary>
    /// A list of the players currently active IAP offers.
    /// </summary>
    public List<ActiveIAPOfferData> ActiveIAPOffers
    {
        get
        {
            return activeIAPOffers;
        }
    }

    /// <summary>
    /// The STATIC IAP OFFERS
    /// </summary>
    public Dictionary<string, SpecialIAPOffer> IapOffers
    {
        get
        {
            return iapOffers;
        }
    }

    public SpecialIAPTab ActiveSpecialTab { get { return activeTab; } set { activeTab = value; } }
    #endregion

    #region Initializations
    #region Logic
    /// <summary>
    /// Fetches the shared components, parses the promo offers, then restores and rebuilds the save
    /// data. The save must be loaded before SetupSaveData runs, because SetupSaveData writes
    /// whatever seen status and active offers are in memory at that moment; both branches end in
    /// the same SetupSaveData call.
    /// </summary>
    public override void OnPostLoadInit()
    {
        player = GameManager.Instance.GetGtComponent<Player>();
        saveGameMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
        rewardClaimer = GameManager.Instance.GetGtComponent<RewardClaimer>();
        popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();

        NetworkManager networkMan = GameManager.Instance.GetGtComponent<NetworkManager>();
        if (networkMan != null)
        {
            remoteConstManager = networkMan.RemoteConstantManager;
        }

        //Parse the special IAP Offers
        ParseSpecialIapOffers();

        Dictionary<string, object> savedValues = (Dictionary<string, object>)saveGameMan.GetSaveData(SaveDataId);
        if (savedValues != null)
        {
            LoadSavedData(savedValues);
            SetupSaveData();
        }
        else
        {
            SetupSaveData();
        }

        // Subscribing only after saveData exists means OnSaveTrigger always finds a save block on
        // the normal path.
        saveGameMan.OnGameSaveHighestTriggered += OnSaveTrigger;

        // The base initialisation runs last, after offers and save data are ready.
        base.OnPostLoadInit();
    }

    /// <summary>
    /// Sets the base IsInIAPPurchaseMode flag; leaving the mode also asks the GameManager to check
    /// for soft updates.
    /// </summary>
    public void EnterIAPPurchaseMode(bool enter)
    {
        IsInIAPPurchaseMode = enter;

        if (!enter)
        {
            GameManager.Instance.CheckSoftUpdates();
        }
    }
    #endregion
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns the internal list itself, so any change a caller makes alters the catalogue.
    /// </summary>
    public List<IAPProduct> GetIAPProducts()
    {
        return allProducts;
    }

    /// <summary>
    /// Returns a new list on each call. For Energy, Cash, KGems and Droplets it copies the matching
    /// per-type list; for any other type it filters allProducts by Product, so Special or Alternate
    /// types scan the whole catalogue.
    /// </summary>
    public List<IAPProduct> GetIAPProducts(IAPProduct.ProductType productType)
    {
        List<IAPProduct> products = null;

        if (productType == IAPProduct.ProductType.Energy)
        {
            products = new List<IAPProduct>(energyProducts);
        }
        else if (productType == IAPProduct.ProductType.Cash)
        {
            products = new List<IAPProduct>(cashProducts);
        }
        else if (productType == IAPProduct.ProductType.KGems)
        {
            products = new List<IAPProduct>(gemProducts);
        }
        else if (productType == IAPProduct.ProductType.Droplets)
        {
            products = new List<IAPProduct>(dropletProducts);
        }
        else
        {
            products = new List<IAPProduct>(allProducts.FindAll(delegate (IAPProduct product) { return product.Product == productType; }));
        }

        return products;
    }

    /// <summary>
    /// Linear search by ProductId over all products; the first match wins, and an unknown id
    /// returns null.
    /// </summary>
    public IAPProduct GetIAPProduct(string iapId)
    {
        List<IAPProduct> products = GetIAPProducts();
        for (int i = 0; i < products.Count; ++i)
        {
            if (products[i].ProductId == iapId)
            {
                return products[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Blocks UI touches and leaves a breadcrumb before asking the store for the product. With no
    /// product only the touch block happens; EndPurchase is the matching call that lifts it.
    /// </summary>
    public void BeginPurchase(IAPProduct product = null)
    {
        pellaNo.Manager.gtUIManager.AllowTouches = false;
        gtCrittercism.LeaveBreadcrumb("Start IAP");

        if (product != null)
        {
            Purchase(product);
        }
    }

    public void EndPurchase()
    {
        pellaNo.Manager.gtUIManager.AllowTouches = true;
    }

    /// <summary>
    /// Records the purchase in the variable table, builds the reward list for the thank-you popup,
    /// and stages that popup with a callback that does the actual redeeming. Nothing is granted to
    /// the player until the popup invokes that callback.
    /// </summary>
    public void RewardIAP(IAPProduct product, string transactionId, string receipt)
    {
        //Mark that the user has purchased an iap.
        VariableTable coreVarTable = GameManager.Instance.GetGtComponent<VariableTable>();
        coreVarTable.SetValue("has_purchased_iap", 1);
        coreVarTable.SetValue("last_iap_purchase", (int)gtTime.SecondsSince1970());
        // Moves the next ad time 60*60*24*30 = 2,592,000 seconds past now.
        coreVarTable.SetValue("next_show_ad_time", (int)gtTime.SecondsSince1970() + 60 * 60 * 24 * 30); //30 days aka one month
        coreVarTable.SetValue(NumIapPurchasedVarKey, coreVarTable.GetValue(NumIapPurchasedVarKey) + 1);

        popupRewards = new List<PromoReward>();
        if (product.RewardList != null)
        {
            foreach (IAPProduct.Reward reward in product.RewardList)
            {
                bool isGiftBox = reward.type == IAPProduct.RewardType.Giftbox;
                bool isMemberOfGroup = GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null;
                bool isIAPTypeSpecial = product.Product == IAPProduct.ProductType.Special;
                // Show the item to display as a reward if it's not a clothing (not all variants), if the player's sex
                // matches the IAP clothing item, if it's a gift box and the player is in a group (otherwise it'll show in
                // GiftContents as no one provided it) or if it's a special IAP
                if (reward.type != IAPProduct.RewardType.Clothing || reward.sexType == player.Sex)
                {
                    // Example: a girl clothing item is dropped for a boy player, and a gift box on
                    // a non-Special product is dropped when the player has no group.
                    if (!isGiftBox || isMemberOfGroup || isIAPTypeSpecial)
                    {
                        PromoReward promoReward = ConvertIAPRewardToPromo(reward.type, reward.amount, reward.item, reward.sexType);
                        popupRewards.Add(promoReward);
                    }
                }
            }
        }

        // Non-Special products also grant their main currency Amount, converted with any active
        // sale multiplier; Special products rely only on their RewardList.
        if (product.Product != IAPProduct.ProductType.Special)
        {
            PromoReward pr = ConvertIAPRewardToPromo(product.Product, product.Amount);
            popupRewards.Add(pr);
        }

        // Runs when the popup fires its callback. It grants the product to the player and reports
        // the collection, then confirms the receipt. Next it either drops the queued claim (when
        // the zenmetor_gvs kill switch is on) or sends the receipt to be consumed, and finally
        // forces a save.
        RewardPopupCallback = delegate (SimplePopup a)
        {
            product.Redeem(player);
            rewardClaimer.CollectIAP(product.ProductId, transactionId);

            if (product != null)
            {
                ConfirmReceiptForSku(product.ProductId);
            }

            if (KillSwitchManager.IsKilled("zenmetor_gvs"))
            {
                rewardClaimer.RemoveIAP(product.ProductId, transactionId);
            }
            else
            {
                ConsumeGVSReceipt(product.ProductId, transactionId, receipt);
            }

            string msgRewardedIAPConsumed = string.Format("IAP rewarded. Consume request sent. ProductId: {0} TransId: {1}", product.ProductId, transactionId);
            gtLogger.Log(msgRewardedIAPConsumed);
            gtCrittercism.LeaveBreadcrumb(msgRewardedIAPConsumed);

            saveGameMan.TriggerSave(true, true, false);
        };

        // Popup texts are read from remote constants under these keys, with the second argument as
        // the fallback text.
        popupTitle = remoteConstManager.Get<string>("iap_title", "Thank you!");
        popupBody = remoteConstManager.Get<string>("iap_body", "Here are your rewards");
        popupButton = remoteConstManager.Get<string>("iap_button", "Collect");

        if (RewardPopupCallback == null)
            gtLogger.Log("Reward popup callback is null");
        else
            gtLogger.Log("Reward popup callback is not null");

        string msgShowingIAPPopup = string.Format("Showing IAP popup. ProductId: {0} TransId: {1}", product.ProductId, transactionId);
        gtLogger.Log(msgShowingIAPPopup);
        gtCrittercism.LeaveBreadcrumb(msgShowingIAPPopup);
        // The popup opens on the next Update, which reads the fields staged above.
        showPopup = true;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Each frame this shows any staged reward popup, prunes active offers that expired or were
    /// bought out, and then activates any static offer the player now qualifies for. It saves once
    /// if either pass changed the offer state.
    /// </summary>
    void Update()
    {
        if (showPopup)
        {
            popupManager.PopupGiftContents(popupTitle, popupBody, popupButton, popupRewards.ToArray(), RewardPopupCallback, null, false);
            showPopup = false;
        }

        bool saveIAPChanges = false;

        //LOGIC FOR THE IAP OFFERS
        for (int i = 0; i < activeIAPOffers.Count; i++)
        {
            if (activeIAPOffers[i] == null)
            {
                gtCrittercism.LeaveBreadcrumb("One of the IAPManager's active IAP offers is null in Update.");
                continue;
            }

            // Defaults to 1 when no static offer matches the active UID, so an orphaned offer is
            // removed after one purchase.
            int maxPurchaseCount = 1;

            foreach (KeyValuePair<string, SpecialIAPOffer> special in iapOffers)
            {
                if (special.Value == null)
                {
                    gtCrittercism.LeaveBreadcrumb("One of the IAPManager's special IAP offer data is null in Update.");
                    continue;
                }

                if (activeIAPOffers[i].ActiveUID == special.Value.UniqueId)
                {
                    maxPurchaseCount = special.Value.MaxSalePurchases;
                }
            }

            // An offer ends when its absolute end second is in the past or its purchases reach the
            // limit; with EndTime 1,086,400 it is removed from second 1,086,401 on.
            if (activeIAPOffers[i].EndTime < gtTime.SecondsSince1970() ||
                activeIAPOffers[i].TimesBought >= maxPurchaseCount)
            {
                activeIAPOffers.RemoveAt(i);
                saveIAPChanges = true;
                i--;
            }

        }

        // Any failed check skips the offer for this frame only, so it can activate on a later
        // frame once the player qualifies.
        foreach (KeyValuePair<string, SpecialIAPOffer> special in iapOffers)
        {
            SpecialIAPOffer offerData = special.Value;

            //We shouldnt be seeing it, check if we have seen the current version
            if (iapOfferSeenStatus.ContainsKey(offerData.UniqueId) &&
                iapOfferSeenStatus[offerData.UniqueId] >= offerData.VersionNumber)
            {
                continue;
            }

            //Check if we have already gotten a normal purchase too recently (ignore last GVS purchase)
            if ((uint)((int)gtTime.SecondsSince1970() - varTable.GetValue("last_iap_purchase")) < offerData.MinLastPurchase)
            {
                continue;
            }

            //check to make sure we are not outside the level checks
            if (player.Data.CurrentLevel < offerData.MinLevel || player.Data.CurrentLevel > offerData.MaxLevel)
            {
                continue;
            }

            //see if our transaction count works
            int iapCount = varTable.GetValue(NumIapPurchasedVarKey);
            if (iapCount < offerData.MinTrans || iapCount > offerData.MaxTrans)
            {
                continue;
            }

            //see if our total spent works
            int deviceCost = varTable.GetValue("moneyspent");
            if (deviceCost < offerData.MinTamt || deviceCost > offerData.MaxTamt)
            {
                continue;
            }

            //see if our custom locker is allowing activation
            if (varTable.GetValue(offerData.VarLock) == 0)
            {
                continue;
            }

            //Passed checks, update the seen status to ready for activation
            if (iapOfferSeenStatus.ContainsKey(offerData.UniqueId))
            {
                iapOfferSeenStatus[offerData.UniqueId] = offerData.VersionNumber;
            }
            else
            {
                iapOfferSeenStatus.Add(offerData.UniqueId, offerData.VersionNumber);
            }

            //Create a new active offer data
            ActiveIAPOfferData newActiveOffer = new ActiveIAPOfferData(offerData.UniqueId,
                gtTime.SecondsSince1970() + (uint)(offerData.PromoLength));
            activeIAPOffers.Add(newActiveOffer);
            saveIAPChanges = true;
        }

        // Save data is written only when a pass changed something, not every frame.
        if (saveIAPChanges)
        {
            UpdateSaveData();
        }
    }

    /// <summary>
    /// Handles store purchase events after the base class. For Purchased or Restored it queues the
    /// claim and rewards right away only when the zenmetor_gvs kill switch is on or there is no
    /// transaction; otherwise HandleReceiptVerified rewards after the check. It then counts the
    /// purchase toward a matching active offer. For Failed it logs an analytics event.
    /// </summary>
    protected override void HandleIapStatusChanged(pellaNo.IAP.Status status, IAPProduct relatedProduct, StoreKitTransaction transaction)
    {
        base.HandleIapStatusChanged(status, relatedProduct, transaction);

        if (status == pellaNo.IAP.Status.Purchased || status == pellaNo.IAP.Status.Restored)
        {
            string productId = string.Empty, transactionId = string.Empty, receipt = string.Empty;

            // A missing transaction with a known product stops here without queuing anything; when
            // both are missing, the ids stay empty and the flow continues.
            if (transaction == null && relatedProduct != null)
            {
                string error = "IAP transaction was null on purchase success.";
                gtLogger.LogError("IAP", error);
                gtCrittercism.LogHandledException(error);

                return;
            }
            else if (transaction != null)
            {
                productId = transaction.productIdentifier;
                transactionId = transaction.transactionIdentifier;
                receipt = transaction.base64EncodedTransactionReceipt;
            }

            // Without a RewardClaimer the purchase is neither queued nor rewarded, and no offer is
            // updated.
            if (rewardClaimer == null)
            {
                string error = "Reward claimer is null OnIAPStatusChanged!";
                gtLogger.LogError("IAP", error);
                gtCrittercism.LogHandledException(error);

                return;
            }

            // The same transaction can arrive twice when restoring, so it is only rewarded once.
            // This means a nonconsumable IAP restore will only award once.
            if (status == pellaNo.IAP.Status.Purchased || varTable.GetValue(relatedProduct.ProductId) == 0)
            {
                rewardClaimer.QueueIAPProduct(productId, transactionId, receipt, status);

                if (KillSwitchManager.IsKilled("zenmetor_gvs") || transaction == null)
                {
                    if (relatedProduct != null)
                    {
                        RewardIAP(relatedProduct, transactionId, receipt);
                        gtCrittercism.LeaveBreadcrumb(string.Format("Non GVS IAP rewarded. ProductId: {0} TransId {1}", productId, transactionId));
                    }
                }

                if (relatedProduct == null)
                {
                    string error = "IAPRelatedProduct was null on purchase success but we queued the iap anyway.";
                    gtLogger.LogError("IAP", error);
                    gtCrittercism.LogHandledException(error);
                }
            }

            //Mark down that they made a purchase, removing it from the active offers if necessary
            for (int i = 0; i < activeIAPOffers.Count; i++)
            {
                if (activeIAPOffers[i] == null)
                {
                    gtCrittercism.LeaveBreadcrumb("One of the IAPManager's active IAP offers are null in HandleIapStatusChanged.");
                    continue;
                }

                // Stays empty if no static offer matches this active UID.
                string replacementId = string.Empty;

                foreach (KeyValuePair<string, SpecialIAPOffer> special in iapOffers)
                {
                    if (special.Value == null)
                    {
                        gtCrittercism.LeaveBreadcrumb("One of the IAPManager's special IAP offer data is null in HandleIapStatusChanged.");
                        continue;
                    }

                    if (activeIAPOffers[i].ActiveUID == special.Value.UniqueId)
                    {
                        replacementId = special.Value.ReplacementIAPid;
                        break;
                    }
                }

                if (relatedProduct.ProductId == replacementId)
                {
                    activeIAPOffers[i].TimesBought++;
                    UpdateSaveData();
                    break;
                }
            }
        }
        else if (status == pellaNo.IAP.Status.Failed && relatedProduct != null)
        {
            AnalyticsManager analyticsMgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            Dictionary<string, object> eventParams = new Dictionary<string, object>();

            // Go back to earliest dot (removes namespace)
            string analyticsId = relatedProduct.ProductId.Substring(relatedProduct.ProductId.LastIndexOf(".") + 1);

            analyticsMgr.AddPlayerData(eventParams);
            analyticsMgr.AddIAPData(eventParams, relatedProduct);
            // Cost is sent in cents, so 2.5 becomes 250.
            analyticsMgr.LogEvent(analyticsId,
                "IAP",
                "IAP_FAIL",
                null,
                GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel,
                (int)(relatedProduct.Cost * 100),
                eventParams);
        }
        else if (relatedProduct == null)
        {
            string warning = "IAPRelatedProduct was null on purchase fail.";
            gtLogger.LogWarning("IAP", warning);
        }
    }

    /// <summary>
    /// Reacts to the receipt check for a purchase. An invalid receipt may still be accepted if its
    /// transaction id was stored as valid before. A receipt that stays invalid flags the player and
    /// rolls back the purchase count. A valid one is rewarded, tracked and has its transaction id
    /// remembered, unless the claimer cannot reward it yet, in which case it is marked to wait.
    /// </summary>
    protected override void HandleReceiptVerified(bool isValid, pellaNo.IAP.Status status, IAPProduct relatedProduct, string transactionId, bool isConsumed)
    {
        base.HandleReceiptVerified(isValid, status, relatedProduct, transactionId, isConsumed);

        gtLogger.Log("Receipt verified!");

        string receipt = string.Empty;

        var coreVarTable = GameManager.Instance.GetGtComponent<VariableTable>();

        // When the android_cheater kill switch is off, a transaction id already in the
        // validTransaction list overrides a failed check.
        if (!isValid)
        {
            if (!KillSwitchManager.IsKilled("android_cheater"))
            {
                string currentTransactionId = coreVarTable.GetString("validTransaction");
                if (!string.IsNullOrEmpty(currentTransactionId) && !string.IsNullOrEmpty(transactionId))
                {
                    if (ContainsTransactionId(currentTransactionId, transactionId))
                    {
                        isValid = true;
                    }
                }
            }
            else
            {
                gtLogger.Log("SEM", "HandleRecieptVerified - ANDROID_CHEATER is killed.Player can never be a cheater");
                gtCrittercism.LeaveBreadcrumb("HandleRecieptVerified - ANDROID_CHEATER is killed.Player can never be a cheater");
            }
        }

        //If we are invalid, remove the gvs transaction from the queue and remove the attempt at the transaction
        if (!isValid)
        {
            gtLogger.Log("Receipt is not valid!");

            // With the android_cheater kill switch on, an invalid receipt does not flag the
            // player.
            if (!KillSwitchManager.IsKilled("android_cheater"))
            {
                coreVarTable.SetValue("is_cheater", 1);
            }

            // Lowers the count by one for purchases only, never below 0: 1 becomes 0, and 0 stays
            // 0.
            if (status == pellaNo.IAP.Status.Purchased)
            {
                int iapCount = coreVarTable.GetValue(NumIapPurchasedVarKey);

                if (iapCount > 0)
                {
                    coreVarTable.SetValue(NumIapPurchasedVarKey, iapCount - 1);
                }
            }

            // The receipt is confirmed for its SKU even though nothing is granted.
            if (relatedProduct != null)
            {
                ConfirmReceiptForSku(relatedProduct.ProductId);
            }
        }
        else
        {
            // Rewards only an unconsumed purchase, or any restore, with a known product; an
            // already consumed receipt falls to the next branch and is only confirmed and dropped
            // from the claim queue.
            if (((!isConsumed && (status == pellaNo.IAP.Status.Purchased)) || status == pellaNo.IAP.Status.Restored) && relatedProduct != null)
            {
                // CanRewardIAP also supplies the receipt; an empty receipt counts as not
                // rewardable, and the claim is marked to wait.
                if (rewardClaimer.CanRewardIAP(relatedProduct.ProductId, transactionId, out receipt) && !string.IsNullOrEmpty(receipt))
                {
                    if (!KillSwitchManager.IsKilled("android_cheater"))
                    {
                        // validTransaction holds ids joined by '|': starting from "t1", a new id
                        // "t2" gives "t1|t2", and an id already present is not added again.
                        var varTransactionID = coreVarTable.GetString("validTransaction");
                        if (string.IsNullOrEmpty(varTransactionID))
                        {
                            varTransactionID = transactionId;
                        }
                        else if (!string.IsNullOrEmpty(transactionId) && !ContainsTransactionId(varTransactionID, transactionId))
                        {
                            varTransactionID = varTransactionID + "|" + transactionId;
                        }
                        gtLogger.Log("SEM", " Transaction id to be set in vartable is " + varTransactionID);
                        coreVarTable.SetString("validTransaction", varTransactionID);
                    }

                    // With the zenmetor_gvs kill switch off, HandleIapStatusChanged did not reward
                    // a purchase that had a transaction, so the reward happens here. The same
                    // already-awarded check skips repeat restores and drops their claim.
                    if (!KillSwitchManager.IsKilled("zenmetor_gvs"))
                    {
                        if (status == pellaNo.IAP.Status.Purchased || varTable.GetValue(relatedProduct.ProductId) == 0)
                        {
                            RewardIAP(relatedProduct, transactionId, receipt);
                        }
                        else
                        {
                            rewardClaimer.RemoveIAP(relatedProduct.ProductId, transactionId);
                            gtLogger.Log("iap", "Already awarded rewards from nonconsumable pack: {0}", relatedProduct.ProductId);
                            return;
                        }
                    }

                    // RedeemOnReceipt runs whether or not RewardIAP ran above; only the
                    // already-awarded return skips it.
                    relatedProduct.RedeemOnReceipt(player);

                    // Adjust Revenue Tracking
                    if (status == pellaNo.IAP.Status.Purchased)
                    {
                        com.adjust.sdk.AdjustEvent sendRevenueEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
                        sendRevenueEvent.setRevenue(relatedProduct.Cost, "USD");
                        com.adjust.sdk.Adjust.trackEvent(sendRevenueEvent);

                        AnalyticsManager analyticsMgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                        analyticsMgr.LogIAPEvent(relatedProduct);
                        analyticsMgr.UpdateMoneySpent(relatedProduct);
                        // A cost of 2.5 is reported as 250 cents.
                        if (CustomAndroidUtils.Instance != null)
                            CustomAndroidUtils.Instance.TrackRevenueInCents((decimal)relatedProduct.Cost * 100);
                    }
                }
                else
                {
                    gtCrittercism.LeaveBreadcrumb(string.Format("IAP: {0} could not be rewarded right now, setting iap claim status to waiting.", relatedProduct.ProductId));
                    rewardClaimer.MarkIAPForWait(relatedProduct.ProductId, transactionId);
                }
            }
            else if (isConsumed && relatedProduct != null)
            {
                ConfirmReceiptForSku(relatedProduct.ProductId);
                rewardClaimer.RemoveIAP(relatedProduct.ProductId, transactionId);
            }
            else
            {
                string error = "Did not log analytic and/or reward IAP!";
                gtLogger.LogError("IAP", error);
                gtCrittercism.LogHandledException(error);

                if (relatedProduct == null)
                {
                    error = "IAPRelatedProduct was null on receipt verified!";
                    gtLogger.LogError("IAP", error);
                    gtCrittercism.LogHandledException(error);
                }
            }
        }
    }

    /// <summary>
    /// Exact match against the '|'-separated entries: "abc|def" contains "def" but not "de".
    /// </summary>
    private static bool ContainsTransactionId(string transactionList, string transactionId)
    {
        return Array.IndexOf(transactionList.Split('|'), transactionId) >= 0;
    }

    /// <summary>
    /// Once the store confirms consumption, the queued claim is removed from the RewardClaimer.
    /// </summary>
    protected override void HandleGVSReceiptConsumed(string productId, string transactionId)
    {
        base.HandleGVSReceiptConsumed(productId, transactionId);

        rewardClaimer.RemoveIAP(productId, transactionId);
    }

    #region Save System
    /// <summary>
    /// LoadSavedData ignores saves with any other version, so the player then starts with no seen
    /// or active offers.
    /// </summary>
    const string SaveDataId = "IAP_Manager";
    const int SaveDataVersion = 1;

    /// <summary>
    /// Loads all the data from the saved parameter. This method does not verify
    /// that all the data within the save data passed in is valid
    /// </summary>
    /// <param name="loadedData"> The data thats been loaded from the save system</param>
    void LoadSavedData(Dictionary<string, object> loadedData)
    {
        // A missing META block or a different version leaves both collections empty; the following
        // SetupSaveData then writes fresh data.
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);

            if (meta.Version == SaveDataVersion)
            {
                if (loadedData.ContainsKey("seenOffers"))
                {
                    Dictionary<string, object> seenOffers = loadedData["seenOffers"] as Dictionary<string, object>;

                    foreach (KeyValuePair<string, object> seenPair in seenOffers)
                    {
                        // Values are converted with Convert.ToInt32 because the save returns them
                        // as generic objects.
                        iapOfferSeenStatus.Add(seenPair.Key, Convert.ToInt32(seenPair.Value));
                    }
                }

                if (loadedData.ContainsKey("activeOffers"))
                {
                    List<object> activeOffers = loadedData["activeOffers"] as List<object>;

                    // Each entry holds offerId, offerEnd and offerBuys, the same keys that
                    // SetupSaveData and UpdateSaveData write.
                    for (int i = 0; i < activeOffers.Count; ++i)
                    {
                        Dictionary<string, object> activeOffer = activeOffers[i] as Dictionary<string, object>;
                        string offerId = Convert.ToString(activeOffer["offerId"]);
                        uint offerEnd = Convert.ToUInt32(activeOffer["offerEnd"]);
                        int offerBuys = Convert.ToInt32(activeOffer["offerBuys"]);
                        ActiveIAPOfferData offerData = new ActiveIAPOfferData(offerId, offerEnd);
                        offerData.TimesBought = offerBuys;
                        activeIAPOffers.Add(offerData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the save data to its initial state creating the save file's META block
    /// and setup for other blocks.
    /// </summary>
    void SetupSaveData()
    {
        // Creates the save block with this manager's id and version, then adds the seen status
        // dictionary and a list with one dictionary per active offer.
        saveData = new SaveFile(new SaveMetaData(SaveDataId, SaveDataVersion));
        saveData.AddToSave("seenOffers", iapOfferSeenStatus);
        List<Dictionary<string, object>> offerData = new List<Dictionary<string, object>>();

        for (int i = 0; i < activeIAPOffers.Count; ++i)
        {
            Dictionary<string, object> offerLine = new Dictionary<string, object>();
            offerLine.Add("offerId", activeIAPOffers[i].ActiveUID);
            offerLine.Add("offerEnd", activeIAPOffers[i].EndTime);
            offerLine.Add("offerBuys", activeIAPOffers[i].TimesBought);

            offerData.Add(offerLine);
        }

        saveData.AddToSave("activeOffers", offerData);
    }

    /// <summary>
    /// Updates the save data in place and makes it dirty to eventually save
    /// </summary>
    void UpdateSaveData()
    {
        // Rebuilds the active offer list from scratch on each call, so removed offers disappear
        // from the save; it needs the saveData created by SetupSaveData.
        saveData.UpdateInSave("seenOffers", iapOfferSeenStatus);
        List<Dictionary<string, object>> offerData = new List<Dictionary<string, object>>();

        for (int i = 0; i < activeIAPOffers.Count; ++i)
        {
            Dictionary<string, object> offerLine = new Dictionary<string, object>();
            offerLine.Add("offerId", activeIAPOffers[i].ActiveUID);
            offerLine.Add("offerEnd", activeIAPOffers[i].EndTime);
            offerLine.Add("offerBuys", activeIAPOffers[i].TimesBought);

            offerData.Add(offerLine);
        }

        saveData.UpdateInSave("activeOffers", offerData);
    }

    /// <summary>
    /// Should be fired when the save data needs saved, normally due to a save being initiated
    /// </summary>
    /// <param name="bucket"> The identifier we are saving against normally user id</param>
    /// <returns></returns>
    bool OnSaveTrigger(string bucket)
    {
        // The dirty flag is read before DoFinalize and passed with the block to the
        // SaveGameManager; a null block or a failed finalize logs a warning and returns false.
        if (saveData != null)
        {
            bool dirtyState = saveData.Dirty;

            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(
                saveData, bucket, dirtyState);
                return true;
            }
        }

        gtLogger.LogWarning("IAPManager", "Failed to finalize save data!");
        return false;
    }
    #endregion
    #endregion

    /// <summary>
    /// Reads the product CSV, skipping the header row. A row starting with setup_iap, setup_energy
    /// or setup_free is a product, and a row whose first cell is empty or starts with '#' marks
    /// that the next row describes a special tab. Products go to allProducts and to their per-type
    /// list; Special-type products and setup_iap rows are collected into the returned list.
    /// </summary>
    protected override List<IAPProduct> ParseProducts(TextAsset iapText)
    {
        List<List<string>> parsedFile = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(iapText);
        int rowCount = parsedFile.Count;
        List<IAPProduct> featuredList = new List<IAPProduct>(rowCount);

        // Capacities are set to the row count so these lists do not grow while filling;
        // dropletProducts is left to grow.
        allProducts.Capacity = rowCount;
        energyProducts.Capacity = rowCount;
        cashProducts.Capacity = rowCount;
        gemProducts.Capacity = rowCount;

        // Row 0 is a header and is never parsed.
        for (int i = 1; i < rowCount; ++i)
        {
            List<string> line = parsedFile[i];
            int lineIndex = 0;

            if (!string.IsNullOrEmpty(line[0]) && line[0][0] != '#')
            {
                string productIdStr = line[lineIndex++];

                bool featured = false;

                IAPProduct.SetUpType setUpType = IAPProduct.SetUpType.Iap;
                List<IAPProduct> listIapType = null;

                // Only setup_iap rows are added to the returned featured list; setup_energy and
                // setup_free change the setup type, and any other value logs and skips the row.
                if (productIdStr == "setup_iap")
                {
                    featured = true;
                }
                else if (productIdStr == "setup_energy")
                {
                    setUpType = IAPProduct.SetUpType.Energy;
                }
                else if (productIdStr == "setup_free")
                {
                    setUpType = IAPProduct.SetUpType.Free;
                }
                else
                {
                    gtLogger.LogError("iap", "Unrecognized Pack Type! row: {0}", i);

                    continue;
                }

                string productId = line[lineIndex++];
                // Enum.Parse throws on a product type name that is not in ProductType.
                IAPProduct.ProductType productType = (IAPProduct.ProductType)System.Enum.Parse(typeof(IAPProduct.ProductType), line[lineIndex++]);

                if (productType == IAPProduct.ProductType.Energy)
                {
                    listIapType = energyProducts;
                }
                else if (productType == IAPProduct.ProductType.Cash)
                {
                    listIapType = cashProducts;
                }
                else if (productType == IAPProduct.ProductType.KGems)
                {
                    listIapType = gemProducts;
                }
                else if (productType == IAPProduct.ProductType.Droplets)
                {
                    listIapType = dropletProducts;
                }
                else if (productType == IAPProduct.ProductType.Special)
                {
                    // Special products go into the returned list rather than into a manager list.
                    listIapType = featuredList;
                }

                int amount = 0;
                // A failed parse logs and leaves 0, since TryParse sets the out value to 0.
                if (!int.TryParse(line[lineIndex++], out amount))
                {
                    gtLogger.LogError("iap", "Pack Amount cannot be parsed! row: {0}", i);
                }

                // Display price text, kept apart from the numeric cost in the next column.
                string price = line[lineIndex++];

                double cost = 0.0;
                if (!double.TryParse(line[lineIndex++], out cost))
                {
                    gtLogger.LogError("iap", "Pack Price cannot be parsed! row: {0}", i);
                }

                int getMore = 0;
                if (!int.TryParse(line[lineIndex++], out getMore))
                {
                    gtLogger.LogError("iap", "Get More cannot be parsed! row: {0}", i);
                }

                // Only the exact text "consumable" makes the product consumable.
                bool isConsumable = line[lineIndex++] == "consumable";

                string icon = line[lineIndex++];

                List<IAPProduct.Reward> rewardList = null;

                // Rewards are ':'-separated key=value entries, and empty entries are dropped. For
                // example "gems=100:boy=hat_a:giftbox=box_1=2" yields 100 gems, a boy clothing
                // item hat_a, and 2 of the gift box box_1.
                string[] rewardSplit = line[lineIndex++].Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                rewardList = new List<IAPProduct.Reward>();

                for (int rewardSplitIndex = 0; rewardSplitIndex < rewardSplit.Length; ++rewardSplitIndex)
                {
                    string[] splitAmount = rewardSplit[rewardSplitIndex].Split(new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (splitAmount != null && splitAmount.Length > 0)
                    {
                        IAPProduct.RewardType rewardType = IAPProduct.RewardType.Cash;
                        int rewardAmount = 0;
                        string rewardItem = string.Empty;
                        Player.SexType rewardSexType = Player.SexType.boy;
                        switch (splitAmount[0])
                        {
                            case "gems":
                                rewardType = IAPProduct.RewardType.KGems;
                                int.TryParse(splitAmount[1], out rewardAmount);
                                break;
                            case "cash":
                                rewardType = IAPProduct.RewardType.Cash;
                                int.TryParse(splitAmount[1], out rewardAmount);
                                break;
                            case "energy":
                                rewardType = IAPProduct.RewardType.Energy;
                                int.TryParse(splitAmount[1], out rewardAmount);
                                break;
                            case "boy":
                                rewardType = IAPProduct.RewardType.Clothing;
                                rewardItem = splitAmount[1];
                                rewardSexType = Player.SexType.boy;
                                break;
                            case "girl":
                                rewardType = IAPProduct.RewardType.Clothing;
                                rewardItem = splitAmount[1];
                                rewardSexType = Player.SexType.girl;
                                break;
                            case "giftbox":
                                rewardType = IAPProduct.RewardType.Giftbox;
                                rewardItem = splitAmount[1];
                                int.TryParse(splitAmount[2], out rewardAmount);
                                break;
                            // An unrecognised key still adds a reward, left as Cash with amount 0.
                            default:
                                break;
                        }

                        rewardList.Add(new IAPProduct.Reward(rewardType, rewardAmount, rewardItem, rewardSexType));
                    }
                }

                bool isHidden = false;
                // The hidden column is read only when the row has at least one cell past it; only
                // the value 1 hides the product, while blank or 0 leaves it visible.
                if (line.Count > lineIndex + 1)
                {
                    int isHiddenTemp = 0;
                    string isHiddenStr = line[lineIndex++];
                    if (!string.IsNullOrEmpty(isHiddenStr) && !int.TryParse(isHiddenStr, out isHiddenTemp))
                    {
                        gtLogger.LogError("iap", "Hidden cannot be parsed! It should be 1, 0, or blank. Row: {0}", i);
                    }
                    else if (!string.IsNullOrEmpty(isHiddenStr) && isHiddenTemp == 1)
                    {
                        isHidden = true;
                    }
                }

                IAPProduct iap = new IAPProduct(productId, isConsumable, icon, setUpType, productType, amount, cost, getMore, price, rewardList, isHidden);

                if (listIapType != null)
                {
                    listIapType.Add(iap);
                }

                allProducts.Add(iap);

                // setup_iap rows join the returned list in addition to their per-type list.
                if (featured)
                {
                    featuredList.Add(iap);
                }
            }
            else
            {
                // The marker row itself is skipped and the loop index moves to the following row,
                // which is read as a tab definition; the loop's own increment then moves past that
                // row.
                ++i;

                if (parsedFile.Count > i)
                {
                    line = parsedFile[i];

                    // A tab row needs at least id, icon image and icon text; the optional columns
                    // after them are read only when the row is long enough.
                    if (line.Count >= 3)
                    {
                        string specialId = line[lineIndex++];
                        if (!string.IsNullOrEmpty(specialId))
                        {
                            string iconImageName = line[lineIndex++];
                            string iconText = line[lineIndex++];

                            int levelLock = 0;
                            string specialIconName = string.Empty;
                            string valueStickerName = string.Empty;
                            string currencyIconName = string.Empty;
                            string popupIconName = string.Empty;
                            Color accentColor = Color.white;

                            int startTime = 0;
                            int endTime = 0;

                            if (line.Count >= 4)
                            {
                                var levelLockStr = line[lineIndex++];
                                if (!int.TryParse(levelLockStr, out levelLock))
                                {
                                    levelLock = 0;
                                }
                            }

                            if (line.Count >= 5)
                            {
                                specialIconName = line[lineIndex++];
                            }

                            if (line.Count >= 6)
                            {
                                valueStickerName = line[lineIndex++];
                            }

                            if (line.Count >= 7)
                            {
                                currencyIconName = line[lineIndex++];
                            }

                            if (line.Count >= 8)
                            {
                                popupIconName = line[lineIndex++];
                            }

                            // The accent colour is parsed from a hex string when present;
                            // lineIndex advances either way, so the time columns keep their
                            // positions.
                            if (line.Count >= 9)
                            {
                                if (!string.IsNullOrEmpty(line[lineIndex]))
                                {
                                    accentColor = gtHelpers.Colour_FromHexString(line[lineIndex]);
                                }
                            }
                            lineIndex++;

                            // Start and end times are integer seconds; a failed parse logs and
                            // leaves 0.
                            if (line.Count >= 10)
                            {
                                if (!int.TryParse(line[lineIndex], out startTime))
                                {
                                    gtLogger.LogError("IAPManager",
                                        string.Format("IAPManager.ParseProducts - failed to parse startTime to an int on row: {0}", i));
                                }
                            }
                            lineIndex++;

                            if (line.Count >= 11)
                            {
                                if (!int.TryParse(line[lineIndex], out endTime))
                                {
                                    gtLogger.LogError("IAPManager",
                                        string.Format("IAPManager.ParseProducts - failed to parse endTime to an int on row: {0}", i));
                                }
                            }

                            // hopefully dates are in order
                            SpecialIAPTab specialTab = new SpecialIAPTab(iconImageName, iconText, levelLock, specialIconName, valueStickerName, currencyIconName, popupIconName, accentColor, startTime, endTime);
                            // Dictionary.Add throws on a tab id that is already present.
                            SpecialIAPTabs.Add(specialId, specialTab);
                            // ActiveSpecialTab ends up as the last tab row in the file.
                            ActiveSpecialTab = specialTab;
                        }
                    }
                }
            }
        }

        return featuredList;
    }

    /// <summary>
    /// Builds iapOffers from the promo price CSV, preferring a copy loaded from asset bundles by
    /// the serialized file's name. Each row after the header becomes one offer, and a repeated id
    /// is skipped with an error. Numeric cells that fail to parse log a warning and stay 0.
    /// </summary>
    private void ParseSpecialIapOffers()
    {
        // Without the serialized file no offers are parsed, so Update never activates any.
        if (promoPriceFile == null)
        {
            gtLogger.LogError("IAPManager", "The promo price file is missing from the iap manager.");
            return;
        }

        // A bundle copy with the same name as the serialized asset takes precedence; the
        // serialized file is the fallback when none loads.
        TextAsset promoPrices = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(promoPriceFile.name);
        if (promoPrices == null)
        {
            promoPrices = promoPriceFile;
        }

        var csvData = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset(promoPrices);

        if (csvData != null)
        {
            for (int i = 1; i < csvData.Count; i++)
            {
                var row = csvData[i];

                if (row == null)
                {
                    gtLogger.LogError("IAPManager", "Something went wrong processing row " + i + " of the promo prices file.");
                    continue;
                }

                // Columns: 0 id, 1 version, 2 replacement IAP, 3 base IAP, 4 max purchases, 5
                // minimum seconds since last purchase, 6-7 level range, 8-9 purchase count range,
                // 10-11 spend range, 12 variable lock, 13 length in seconds, then optional 14
                // notification text and 15 notification delay.
                string promoID = row[0];
                // The first row with an id wins; later rows with the same id are skipped.
                if (iapOffers.ContainsKey(promoID))
                {
                    gtLogger.LogError("IAPManager", "Duplicate unique_promo_id found: " + promoID + ". Skipping row " + i + ".");
                    continue;
                }

                int versionNumber = 0;
                string replacementIAPid = row[2];
                string baseIAPid = row[3];

                int maxSalePurchases = 0;
                int minLastPurchase = 0;
                int minLevel = 0;
                int maxLevel = 0;
                int minTrans = 0;
                int maxTrans = 0;
                int minTamt = 0;
                int maxTamt = 0;
                string varLocker = row[12];
                int promoLength = 0;
                string notifString = string.Empty;
                // The notification columns are optional; shorter rows keep an empty string and 0.
                if (row.Count >= 15)
                {
                    notifString = row[14];
                }

                int notifTime = 0;

                if (!int.TryParse(row[1], out versionNumber))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse promo_version in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[4], out maxSalePurchases))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse max_sale_purchases in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[5], out minLastPurchase))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse min_last_purchase in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[6], out minLevel))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse min_level in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[7], out maxLevel))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse max_level in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[8], out minTrans))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse min_trans in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[9], out maxTrans))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse max_trans in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[10], out minTamt))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse min_tamt in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[11], out maxTamt))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse max_tamt in row " + i + " of price_promos file.");
                }

                if (!int.TryParse(row[13], out promoLength))
                {
                    gtLogger.LogWarning("IAPManager", "Failed to parse promo_length in row " + i + " of price_promos file.");
                }

                if (row.Count >= 16)
                {
                    if (!int.TryParse(row[15], out notifTime))
                    {
                        gtLogger.LogWarning("IAPManager", "Failed to parse local_notifacation_time in row " + i + " of price_promos file.");
                    }
                }

                SpecialIAPOffer createPrimeOffer = new SpecialIAPOffer(promoID, versionNumber, replacementIAPid, baseIAPid,
                    maxSalePurchases, minLastPurchase, minLevel, maxLevel, minTrans, maxTrans, minTamt, maxTamt,
                    varLocker, promoLength, notifString, notifTime);

                iapOffers.Add(promoID, createPrimeOffer);
            }
        }
        else
        {
            gtLogger.LogError("IAPManager", "Issue getting data from promo prices file.");
        }
    }

    /// <summary>
    /// converts the iap only version of rewards into the more generic promo reward version
    /// which adds a few more additional features, this will be used
    /// for the actual rewards popup item
    /// </summary>
    /// <param name="type"> The type of the IAP reward being given</param>
    /// <param name="amount"> the amount of the item being given</param>
    /// <param name="item"> the string item giving the special name, 
    /// this is used for clothing or giftbox lookups</param>
    /// <param name="sexType"> Used for clothing specifically to get the appropriate clothing item</param>
    /// <returns></returns>
    PromoReward ConvertIAPRewardToPromo(IAPProduct.RewardType type, int amount, string item, Player.SexType sexType)
    {
        // Currency rewards copy the amount, with the currency name in StringValue1. Clothing sets
        // no amount and stores the item in StringValue2 for girls or StringValue4 otherwise. Gift
        // boxes keep the item name and count, and an unhandled type returns a reward with default
        // fields.
        PromoReward reward = new PromoReward();
        switch (type)
        {
            case IAPProduct.RewardType.KGems:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "gems";
                reward.Amount = amount;
                break;
            case IAPProduct.RewardType.Cash:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "cash";
                reward.Amount = amount;
                break;
            case IAPProduct.RewardType.Energy:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "energy";
                reward.Amount = amount;
                break;
            case IAPProduct.RewardType.Droplets:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "droplets";
                reward.Amount = amount;
                break;
            case IAPProduct.RewardType.Clothing:
                reward.RewardType = PromoRewardTypes.Clothing;
                if (sexType == Player.SexType.girl)
                {
                    reward.StringValue2 = item;
                }
                else
                {
                    reward.StringValue4 = item;
                }
                break;
            case IAPProduct.RewardType.Giftbox:
                reward.RewardType = PromoRewardTypes.Giftbox;
                reward.StringValue1 = item;
                reward.Amount = amount;
                break;
            default:
                break;
        }
        return reward;
    }

    /// <summary>
    /// Converts the normal IAP pack rewards into a promo reward setup, combines
    /// multiple item types into one reward type on the client side
    /// </summary>
    /// <param name="type"> The type of the reward </param>
    /// <param name="amount"> the amount of the currency given</param>
    /// <returns></returns>
    PromoReward ConvertIAPRewardToPromo(IAPProduct.ProductType type, int amount)
    {
        // Gem and cash amounts are scaled by the sale multiplier while a matching sale is active,
        // then truncated toward zero: 33 gems at 1.5 gives 49. Alternate and AlternateCash map to
        // gems and cash without any multiplier, and other types return a default reward.
        SaleManager saleMgr = GameManager.Instance.GetGtComponent<SaleManager>();

        PromoReward reward = new PromoReward();
        switch (type)
        {
            case IAPProduct.ProductType.KGems:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "gems";
                if (saleMgr.GetSaleActive("gems"))
                {
                    float newAmount = saleMgr.GetIapMultiplier("gems");
                    reward.Amount = (int)(amount * newAmount);
                }
                else
                {
                    reward.Amount = amount;
                }
                break;
            case IAPProduct.ProductType.Cash:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "cash";
                if (saleMgr.GetSaleActive("cash"))
                {
                    float newAmount = saleMgr.GetIapMultiplier("cash");
                    reward.Amount = (int)(amount * newAmount);
                }
                else
                {
                    reward.Amount = amount;
                }
                break;
            case IAPProduct.ProductType.Energy:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "energy";
                reward.Amount = amount;
                break;
            case IAPProduct.ProductType.Droplets:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "droplets";
                reward.Amount = amount;
                break;
            case IAPProduct.ProductType.Alternate:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "gems";
                reward.Amount = amount;
                break;
            case IAPProduct.ProductType.AlternateCash:
                reward.RewardType = PromoRewardTypes.Currency;
                reward.StringValue1 = "cash";
                reward.Amount = amount;
                break;
            default:
                break;
        }
        return reward;
    }
}
