/*
 * Shows the player a queue of active promotions one at a time and points the shared bottom button
 * at whatever action each promotion offers. On open it pulls the sorted active promos from the
 * promo manager, optionally drops the entries ahead of a requested promo id, and builds the window
 * for the head of that list, which is what CurrentPromo returns. SetupPromoWindow hides every
 * panel, then branches on the promo type to a Set method that fills in content, dresses the placed
 * character, and sets the bottom button's label, price and callback. Several of those callbacks
 * finish by calling CloseCurrentPromo, which clears the old content, drops blocked promos, and
 * then advances to the next promo, opens the Gacha screen, or shuts down. Real-money purchases
 * subscribe to the IAP manager's status event, and the handler unsubscribes itself when any status
 * arrives.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using pellaNo;
using pellaNo.IO;
using pellaNo.UI;
using pellaNo.Manager;
using pellaNo.Web;

using pellaNo.IAP;

public class PromoScreen : UICanvasScreen
{
    /// <summary>
    /// Promo id whose analytics events (wardrobe click, web click, view count) are tagged with
    /// ST2PopSugar instead of ST2Default.
    /// </summary>
    private const string PopSugarPromoId = "featured_promo_july0516";
    private const string ST2Default = "BRAND";
    private const string ST2PopSugar = "POPSUGAR";
    /// <summary>
    /// Player, manager and cache references below are fetched from GameManager in HandleUIOpenEvent
    /// each time the screen opens, not in Awake.
    /// </summary>
    private Player player;
    private PromoManager promoManager;
    private CustomizationEngine customizationEngine;
    /// <summary>
    /// Work queue of promos still to show, sorted by the promo manager; index 0 is the one on
    /// screen, and CloseCurrentPromo removes from the front to advance.
    /// </summary>
    private List<Promo> sortedPromos = new List<Promo>();
    
    /// <summary>
    /// Gem price that PurchasePromoRewards charges; set by SetClothing and SetGiftbox, forced to 0
    /// by SetOffer and SetExclusivePack, and reset to 0 in CleanUpPromoWindow.
    /// </summary>
    private int costToPurchase;
    /// <summary>
    /// Tween with id "next", looked up in Awake and played each time CloseCurrentPromo moves on to
    /// another promo.
    /// </summary>
    private TweenerAnimationCurve nextAnimation;
    private CustIconCache iconCache;
    /// <summary>
    /// Created once by InitBundleAnim and then reused for every later promo that names a bundle
    /// animation.
    /// </summary>
    private PromoBundleAnim bundleAnim;
    private CommunityEventManager communityManager;
    private ListManager listMan;
    /// <summary>
    /// When false, closing the last promo shuts the screen down instead of opening the Gacha
    /// screen; set from OpenData.openGacha on open.
    /// </summary>
    private bool openGachaScreen = true;

    [SerializeField]
    private gtUIText timerText;
    [SerializeField]
    private gtUIText titleText;
    [SerializeField]
    private GameObject titleTextBackground;
    [SerializeField]
    private gtUIText headerText;
    [SerializeField]
    private GameObject headerBackground;
    [SerializeField]
    private gtUIText descriptionText;
    [SerializeField]
    private gtImage headerImage;
    [SerializeField]
    private gtImage eventImage;
    [SerializeField]
    private PromoProgress progressBar;
    [SerializeField]
    private gtButton noThanksBtn;
    [SerializeField]
    private gtUIText noThanksText;
    [SerializeField]
    private GameObject eventList;
    [SerializeField]
    private GameObject clothingList;
    [SerializeField]
    private ClothingItem clothingItemPrefab;
    [SerializeField]
    private ContentsItem contentsItemPrefab;
    [SerializeField]
    private PlacedCharacter placedCharacter;
    [SerializeField]
    private gtImage avatarReplaceGraphic;
    [SerializeField]
    private GameObject generalArtParent;
    [SerializeField]
    private GameObject bundleAnimPrefab;
    [SerializeField]
    private GiftboxUI giftboxItemPrefab;
    [SerializeField]
    private Transform giftboxItemParent;
    [SerializeField]
    private GameObject urlButton;
    [SerializeField]
    private gtUIText urlButtonText;
    [SerializeField]
    private gtImage specialIcon;
    [SerializeField]
    private GameObject comEventMeter;
    [SerializeField]
    private gtImage comEventMeterFill;
    [SerializeField]
    private gtImage comEventGoalFill;
    [SerializeField]
    private gtImage comEventIcon;

    [SerializeField]
    private Color comEventColor;

    [SerializeField]
    private List<gtImage> fillImages;

    [SerializeField]
    private GameObject defaultPromoContainer;
    [SerializeField]
    private LeaderboardPromoScreen gvgLeaderboard;
    [SerializeField]
    private GvgPromoUI gvgPromoUI;

    public override string ScreenName
    {
        get { return "Promos"; }
    }

    /// <summary>
    /// Payload for HandleUIOpenEvent: the promo to start on and whether to open Gacha after the
    /// last promo. OpenFreeGiftbox passes one of these on to the GiftSelect screen.
    /// </summary>
    public struct OpenData
    {
        public string promoId;
        public bool openGacha;
    }

    /// <summary>
    /// Head of the queue, or null once the queue is empty; nearly every method here reads it, so it
    /// changes when CloseCurrentPromo removes index 0.
    /// </summary>
    public Promo CurrentPromo
    {
        get
        {
            if (sortedPromos != null && sortedPromos.Count > 0)
            {
                return sortedPromos[0];
            }
            
            return null;
        }
    }

    public void Update()
    {
        // Runs every frame, so the countdown, the community meter and the group-event headers stay
        // current while the promo is open.
        if(CurrentPromo != null) {
            if (CurrentPromo.IsInGracePeriod) {
                timerText.text = string.Empty;
            } else {
            	// EndTime and the clock are unsigned, so an expired promo makes the subtraction
            	// wrap around; casting back to int makes it negative. For example, EndTime 100 and
            	// now 105 give 4294967291, which casts to -5 and shows "Time's Up!".
            	uint currentTime = gtTime.SecondsSince1970();
            	uint timerVal = CurrentPromo.EndTime - currentTime;
            	if ((int)timerVal <= 0) {
            	    timerText.text = "Time's Up!";
            	} else {
            	    timerText.text = gtHelpers.SecondsAsDurationString(timerVal);
            	}
            }

            // The meter is refreshed here even while comEventMeter is hidden; SetCommunity decides
            // whether it is visible.
            if (CurrentPromo.PromoType == PromoTypes.Community && communityManager != null) {
                comEventMeterFill.fillAmount = communityManager.GetCommunityProgressPercentDisplay();
            }

            if (CurrentPromo.PromoType == PromoTypes.EventPromo && CurrentPromo.PromoEventType == PromoEventTypes.Gvg)
            {
                // Placement and final-wave state can change while the screen is open, so the
                // headers are rebuilt every frame rather than only in SetGvgEvent.
                SetGvgHeaders();
            }
        }
    }

    /// <summary>
    /// Parameterless form that the Android back button and plain callers use; it passes false for
    /// awardRewards.
    /// </summary>
    public void CloseCurrentPromo() 
    {
        CloseCurrentPromo(false);
    }

    /// <summary>
    /// Matches the bottom button's callback signature, so it can be assigned directly as the OK
    /// action.
    /// </summary>
    public void CloseCurrentPromo(bool awardRewards, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null, string openingScreen = "") 
    {
        if (sortedPromos == null) {
            return;
        }
        // If awarding some crossover first launch rewards, award them now
        if (CurrentPromo != null && CurrentPromo.PromoID == "crossover_kkh_first")
        {
            // Runs before CleanUpPromoWindow and before the queue moves, so CurrentPromo is still
            // the promo being closed.
            CrossoverManager manager = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<CrossoverManager>();
            if (manager != null)
            {
                manager.AwardKKHCrossoverRewards();
            }
        }
        
        // Has to run before index 0 is removed, because it clears content according to the type of
        // the promo being left.
        CleanUpPromoWindow();

        // Removes promos that the promo manager blocks for this player. The index only advances
        // when nothing was removed, so the element that slides into slot i is checked next.
        for(int i = 0; sortedPromos.Count >= 1 && i < sortedPromos.Count; ) {
            if (promoManager.IsPromoCheaterBlocked(sortedPromos[i])) {
                sortedPromos.RemoveAt(i);
            } else {
                i++;
            }
        }
        
        // More than one entry means another promo follows: the head is dropped and the window
        // rebuilt for the new head. When only one is left it is kept, and the screen leaves
        // through one of the branches below.
        if (sortedPromos.Count > 1) 
        {
            sortedPromos.RemoveAt(0);
            
            SetupPromoWindow();
            if (nextAnimation != null) {
                nextAnimation.Play();
            }
        }
        else if(player != null && !player.IsFullCheater && openGachaScreen && !KillSwitchManager.IsKilled("gacha") &&
            GameManager.Instance.GetGtComponent<VariableTable>().GetValue("giftbox_menu") == 1)
        {
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha", null, "next");
        }
        else 
        {
            // Resets the shared bottom button to a plain OK with no callback before the screen
            // closes, so the next screen does not inherit this promo's action.
            BottomHUD.UpdateOkButton(false, "OK");
            Shutdown();
        }
    }

    public override void AndroidClose()
    {
        // Don't let the player close the window prematurely. This screen is not closable.
        CloseCurrentPromo();
    }

    /// <summary>
    /// Bottom button action for Featured promos. It logs a wardrobe click event, then opens
    /// Customization on the featured set named by the promo's FeaturedId, without closing this
    /// promo.
    /// </summary>
    public void OpenFeaturedWardrobe(
        bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "") 
    {
        AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        var playerData = new Dictionary<string, object>();
        mgr.AddPlayerData(playerData);
        // The analytics label is ST2Default unless the current promo is the one named by
        // PopSugarPromoId.
        string id                 = PromoScreen.ST2Default;
        if (CurrentPromo.PromoID == PromoScreen.PopSugarPromoId) {
            id = PromoScreen.ST2PopSugar;
        }
        mgr.LogEvent("w_ctr_cstore", "ECO", id, null, player.Data.CurrentLevel, 0, playerData);

        GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Customization", "featured_" + CurrentPromo.FeaturedId,
            string.Empty);
    }

    /// <summary>
    /// Closes the current promo first, then reports the click and hands off to the crossover
    /// manager. With awardRewards true it grants the crossover rewards before launching.
    /// </summary>
    public void LaunchKKH(
        bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "") 
    {
        // After this call CurrentPromo may already be the next promo or null, so nothing below
        // reads it.
        CloseCurrentPromo();

        CrossoverManager manager = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<CrossoverManager>();
        if (manager != null)
        {
            // Log promo click
            AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            if (analytics != null)
            {
                var playerData = new Dictionary<string, object>();
                analytics.AddPlayerData(playerData);
                analytics.LogEvent("x_popupctr", "PROG", "CROSSOVER", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, playerData);
            }
            
            if (awardRewards)
            {
                manager.AwardKKHCrossoverRewards();
            }

            manager.LaunchKKH();
        }
    }

    /// <summary>
    /// Expires the current promo's offer entry while CurrentPromo still points at it, then calls
    /// LaunchKKH with rewards enabled, which closes the promo and launches.
    /// </summary>
    public void AwardCrossoverRewardsAndLaunchKKH(
        bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "") 
    {
        gtLogger.Log("Expiring crossover promo - " + CurrentPromo.PromoID);
        // Indexes the Offers dictionary by promo id, so the crossover promo needs an offer entry
        // under the same id.
        promoManager.Offers[CurrentPromo.PromoID].IsExpired = true;
        LaunchKKH(true);
    }

    /// <summary>
    /// Bottom button action when the promo's giftbox is already pending for the player. It opens
    /// GiftSelect on that giftbox and passes this screen's name and an OpenData that points back at
    /// the same promo.
    /// </summary>
    public void OpenFreeGiftbox(
        bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "")
    {
        UIManager uim = GameManager.Instance.GetGtComponent<UIManager>();
        if (uim)
        {
            var openData = new OpenData
            {
                promoId = CurrentPromo.PromoID,
                openGacha = true
            };

            uim.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(CurrentPromo.GiftboxId, 
                null, ScreenName, openData), string.Empty);
        }
        else
        {
            gtLogger.LogError("game", "Unable to reward giftbox. UI Manager not found!");
        }
    }

    /// <summary>
    /// Bottom button action for every paid promo. Offers and exclusive packs go through the store;
    /// every other type spends gems after a confirmation popup.
    /// </summary>
    public void PurchasePromoRewards(bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null, 
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "")
    {
        PopupManager pop = GameManager.Instance.GetGtComponent<PopupManager>();
        // Runs for every type. Offers and exclusive packs have costToPurchase set to 0 by their
        // setup methods, so for them this check is made against zero gems.
        if (!GameManager.Instance.CheckCost("gems", costToPurchase)) {
            pop.PopupNotEnoughCurrency("gems", costToPurchase);
            return;
        }

        // Make the Real Money Purchase if it's meant for an Offer and IAP can be made
        if (CurrentPromo.PromoType == PromoTypes.Offer || CurrentPromo.PromoType == PromoTypes.ExclusivePack) 
        {
            IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
            // When the device cannot make payments, a random localized title and message are shown
            // and nothing is bought.
            if(!iap.CanMakePayments()) {
                var rand_title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:iap_not_now_title"));
                var rand = listMan.GetRandomItem(gtHelpers.Hash("popup_text:iap_not_now"));
                pop.PopupSimple(rand_title, rand, "ok", null, "popup_generic", true, false);
                return;
            }
            else {
                // Offers take their store product id from the promo manager's offer entry, while
                // exclusive packs carry it on the promo itself.
                string iapId = CurrentPromo.PromoType == PromoTypes.Offer ? promoManager.Offers[CurrentPromo.PromoID].StoreIapId : CurrentPromo.IAPId;
                IAPProduct product = iap.GetIAPProduct(iapId);
                if (product != null) {
                    // Subscribes just before the purchase starts; HandleOnIAPStatusChanged removes
                    // the subscription on the first status it receives, so each purchase attempt
                    // adds exactly one listener.
                    iap.OnIAPStatusChanged += HandleOnIAPStatusChanged;
                    iap.BeginPurchase(product);
                } else {
                    gtCrittercism.LogHandledException(string.Format("IAP Product with id: {0} was not found!", iapId));
                }
            }
        }
        else 
        {
            // The gem spend and reward grant run only inside the confirm callback, so cancelling
            // the popup leaves the player's gems and the promo unchanged.
            pop.PopupSpendGems(costToPurchase, delegate(Alert popup) {
                if (CurrentPromo.PromoType == PromoTypes.Giftbox)
                {
                    GameManager.Instance.GetGtComponent<AnalyticsManager>().LogGiftboxPurchaseEvent(CurrentPromo.GiftboxId, costToPurchase);
                }

                GameManager.Instance.SpendCost("gems", costToPurchase);
                // GiveAllRewards reports whether granting moved the UI to another tab; in that
                // case the promo is left open instead of being closed.
                Boolean contentsTransitioning = CurrentPromo.GiveAllRewards();

                // Only force close if it's not transitioning the tab
                if (!contentsTransitioning) {
                    CloseCurrentPromo();
                }
            }, null);
        }
    }

    /// <summary>
    /// Bottom button action for group-event promos when the player has no group. The promo closes
    /// only when the server reports success and the current promo is still a group event.
    /// </summary>
    public void JoinRandomGroup(bool awardRewards,
        gtUIScreen.ScreenCallback postShutdown = null,
        gtUIScreen.ScreenCallback onCancelShutdown = null,
        string openingScreen = "")
    {
        GameManager.Instance.GetGtComponent<GroupManager>().JoinRandomGroup(delegate(gtSocialGroup groupData, gtGroupManager.GroupServerError serverError)
        {
            if (serverError.ErrorCode == gtGroupManager.GroupServerErrorCode.Ok && CurrentPromo != null 
                && CurrentPromo.PromoEventType == PromoEventTypes.Gvg)
            {
                CloseCurrentPromo();
            }
        });
    }

    /// <summary>
    /// Does nothing when the promo has no link. Otherwise it logs a web click with the same label
    /// rule as the wardrobe button, then hands the link to the platform URL opener.
    /// </summary>
    public void OnUrlButtonClicked() {
        if (!string.IsNullOrEmpty(CurrentPromo.ExternalLink)) {
            AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            var playerData = new Dictionary<string, object>();
            mgr.AddPlayerData(playerData);
            string id                 = PromoScreen.ST2Default;
            if (CurrentPromo.PromoID == PromoScreen.PopSugarPromoId) {
                id = PromoScreen.ST2PopSugar;
            }
            mgr.LogEvent("w_ctr_web", "ECO", id, null, player.Data.CurrentLevel, 0, playerData);
            Application.OpenURL(CurrentPromo.ExternalLink);
        }
    }

    #region IAP Event Listener

    /// <summary>
    /// Unsubscribes and ends the purchase before looking at the status, so a failed or cancelled
    /// purchase also releases the listener and the store's purchase state.
    /// </summary>
    private void HandleOnIAPStatusChanged(Status status, IAPProduct relatedProduct, Prime31.StoreKitTransaction transaction)
    {
        IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
        iap.OnIAPStatusChanged -= HandleOnIAPStatusChanged;
        iap.EndPurchase();

        if (status == Status.Purchased)
        {
            // If we are handling a normal Offer, mark it as expired (and award the rewards in UpdatePromos)
            if(CurrentPromo.PromoType != PromoTypes.ExclusivePack)
            {
                promoManager.Offers[CurrentPromo.PromoID].IsExpired = true;
            }
            // Otherwise if we're handling a premium Promo, then complete it immediately 
            // afterwards with a CloseCurrentPromo()
            else
            {
                // Exclusive packs have no offer entry to expire, so the promo manager completes
                // the promo directly.
                promoManager.CompletePromo(CurrentPromo);
            }
            
            // Runs only on success, so the promo stays on screen after a failed or unhandled
            // status and the player can try again.
            CloseCurrentPromo();
        }
        else if (status == Status.Failed)
        {
            // Shows a random localized failure title and message; any other status only ends the
            // purchase.
            var rand_title = listMan.GetRandomItem(gtHelpers.Hash("popup_text:iap_fail_title"));
            var rand = listMan.GetRandomItem(gtHelpers.Hash("popup_text:iap_fail"));
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(rand_title, rand, "ok", null, "popup_generic", true, false);
        }
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();
        // Looks up the "next" transition among this screen's tween curves so CloseCurrentPromo can
        // play it when advancing.
        nextAnimation = TweenerAnimationCurve.FindTweenerAnimationCurveById("next", tweenerAnimationCurves);

        IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
        if (iap != null)
        {
            // Turns on IAP purchase mode for as long as the screen is alive; the Shutdown override
            // below turns it off again.
            iap.EnterIAPPurchaseMode(true);
        }
    }

    protected override void Shutdown()
    {
        IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
        if (iap != null)
        {
            iap.EnterIAPPurchaseMode(false);
        }

        base.Shutdown();
    }

    /// <summary>
    /// Close requested by the UI system. It resets the bottom button like CloseCurrentPromo's final
    /// branch, then uses the base Shutdown(bool) overload.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "") 
    {
        BottomHUD.UpdateOkButton(false, "OK");
        Shutdown(false);
    }

    /// <summary>
    /// Unpacks the optional OpenData, fetches every collaborator, builds the queue and shows the
    /// first promo, then stamps the auto-open time.
    /// </summary>
    protected override void HandleUIOpenEvent(object data) 
    {
        string promoId = string.Empty;
        if (data != null) {
            try {
                // An unboxing cast, so data that is not an OpenData throws; the exception is
                // logged and the screen opens with the default queue and openGachaScreen left as
                // it was.
                OpenData openData = (OpenData)data;
                promoId = openData.promoId;
                openGachaScreen = openData.openGacha;
            } catch (Exception e) {
                gtCrittercism.LogHandledException(e);
            }
        }

        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
        customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        player = GameManager.Instance.GetGtComponent<Player>();
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        communityManager = GameManager.Instance.GetGtComponent<CommunityEventManager>();
        listMan = GameManager.Instance.GetGtComponent<ListManager>();

        if (!promoManager || !customizationEngine) {
            gtLogger.LogError("game", "Promo manager or customizationEngine is null in the promo screen! This shouldn't be happening! Turning off screen.");
            gameObject.SetActive(false);
        }

        // Replaces the whole queue on every open, so promos skipped in an earlier session show
        // again unless the promo manager leaves them out.
        sortedPromos = promoManager.GetSortedActivePromos();
        // Drops entries from the front until the requested promo is at index 0. For example, a
        // queue A, B, C opened with B becomes B, C, and A is not shown this time.
        if (!string.IsNullOrEmpty(promoId) && promoManager.GetActivePromo(promoId) != null) {
            while (sortedPromos.Count > 0) {
                if (sortedPromos[0].PromoID != promoId) {
                    sortedPromos.RemoveAt(0);
                } else {
                    break;
                }
            }
        }
        
        descriptionText.gameObject.SetActive(true);
        SetupPromoWindow();
        // Recorded after setup, so the promo manager can time its next automatic open from this
        // moment.
        promoManager.LastAutoOpenTime = gtTime.SecondsSince1970();
    }

    /// <summary>
    /// Rebuilds the whole window for CurrentPromo. It returns early when the queue is empty or the
    /// game is still loading, and otherwise hides every optional panel so each Set method starts
    /// from the same blank layout.
    /// </summary>
    private void SetupPromoWindow()
    {
        if (CurrentPromo == null || GameManager.Instance.IsLoading)
        {
            return;
        }

        if (iconCache == null) {
            iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        }

        noThanksBtn.gameObject.SetActive(false);
        eventList.SetActive(false);
        clothingList.SetActive(false);
        titleTextBackground.SetActive(false);
        headerImage.gameObject.SetActive(false);
        progressBar.gameObject.SetActive(false);
        eventImage.gameObject.SetActive(false);
        generalArtParent.gameObject.SetActive(false);
        urlButton.SetActive(false);
        specialIcon.gameObject.SetActive(false);
        comEventMeter.gameObject.SetActive(false);
        gvgPromoUI.gameObject.SetActive(false);
        gvgLeaderboard.gameObject.SetActive(false);

        defaultPromoContainer.SetActive(true);
        descriptionText.gameObject.SetActive(true);
        descriptionText.text = CurrentPromo.PromoText;
        
        // A promo with an AvatarReplaceImage swaps the 3D player character for a static sprite; if
        // neither the 2x nor the normal sprite is cached, neither is shown.
        if (string.IsNullOrEmpty(CurrentPromo.AvatarReplaceImage))
        {
            avatarReplaceGraphic.gameObject.SetActive(false);
            placedCharacter.gameObject.SetActive(true);
        }
        else
        {
            placedCharacter.gameObject.SetActive(false);
            Sprite replaceSprite = null;
            // The same 2x-first lookup is used for the header and footer art: the "_2x" name is
            // tried on high-resolution screens, then the plain name.
            if (gtScreen.Use2xAssets())
            {
                replaceSprite = iconCache.GetIconFromCache(CurrentPromo.AvatarReplaceImage + "_2x", true);
            }
            if (replaceSprite == null)
            {
                replaceSprite = iconCache.GetIconFromCache(CurrentPromo.AvatarReplaceImage, true);
            }

            if (replaceSprite != null)
            {
                avatarReplaceGraphic.sprite = replaceSprite;
                avatarReplaceGraphic.gameObject.SetActive(true);
                avatarReplaceGraphic.SetNativeSize();
            }
            else
            {
                avatarReplaceGraphic.gameObject.SetActive(false);
            }
        }

        Sprite headerSprite = null;
        if (!string.IsNullOrEmpty(CurrentPromo.HeaderImage))
        {
            if (gtScreen.Use2xAssets())
            {
                headerSprite = iconCache.GetIconFromCache(CurrentPromo.HeaderImage + "_2x", true);
            }
            if (headerSprite == null)
            {
                headerSprite = iconCache.GetIconFromCache(CurrentPromo.HeaderImage, true);
            }

            headerImage.sprite = headerSprite;
            if (headerImage.sprite != null)
            {
                headerImage.gameObject.SetActive(true);
            }
        }

        // The title needs the header art, so a promo with title text but no header sprite shows no
        // title.
        if (!string.IsNullOrEmpty(CurrentPromo.TitleText) && headerImage.sprite != null)
        {
            titleTextBackground.SetActive(true);
            titleText.text = CurrentPromo.TitleText;
        }

        // Runs before the type-specific setup because it may turn on generalArtParent. The Set
        // methods and EquipClothingItems check that flag, and while it is on they hide the item
        // lists and create no list items.
        InitBundleAnim();

        // Destroy previous list items.
        if (eventList != null)
        {
            // Unity's Destroy is deferred until the end of the frame, so childCount and the child
            // indexes stay stable through this loop. Only children carrying a ContentsItem are
            // removed, which keeps eventImage and other fixed children.
            int children = eventList.transform.childCount;
            for (int i = 0; i < children; i++)
            {
                Transform oldItem = eventList.transform.GetChild(i);
                if (oldItem != null)
                {
                    ContentsItem contentsItem = oldItem.GetComponent<ContentsItem>();
                    if (contentsItem != null)
                    {
                        Destroy(oldItem.gameObject);
                    }
                }
            }
        }

        if (giftboxItemParent != null)
        {
            // Clears the giftbox shown by a previous Giftbox promo; SetGiftbox instantiates a new
            // one under this parent.
            int children = giftboxItemParent.childCount;
            for (int i = 0; i < children; i++)
            {
                Transform oldItem = giftboxItemParent.GetChild(i);
                if (oldItem != null)
                {
                    GiftboxUI exGiftbox = oldItem.GetComponent<GiftboxUI>();
                    if (exGiftbox != null)
                    {
                        Destroy(oldItem.gameObject);
                    }
                }
            }
        }

        // Sets the fill images to comEventColor for every promo type, not only community ones.
        fillImages.ForEach(delegate(gtImage obj)
        {
            obj.color = comEventColor;
        });

        PromoTypes promoType = CurrentPromo.PromoType;
        if (promoType == PromoTypes.General)
        {
            SetGeneral();
        }
        else if (promoType == PromoTypes.GemSale)
        {
            if (placedCharacter != null)
            {
                placedCharacter.PlacePlayerCharacter(true);
            }

            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
            // Gem sale promos only send the player to the gems tab of the IAP screen; they build
            // no item list.
            BottomHUD.BottomHubButtonPressed okBtnPressed = OpenToGemsIAPTab;
            BottomHUD.UpdateOkButton(true, "Ok", 0, 0, 0, null, okBtnPressed);
        }
        else if (promoType == PromoTypes.Clothing)
        {
            SetClothing();
        }
        else if (promoType == PromoTypes.Giftbox)
        {
            SetGiftbox();
        }
        else if (promoType == PromoTypes.EventPromo)
        {
            if (CurrentPromo.PromoEventType != PromoEventTypes.Gvg)
                SetEvent();
            else
                SetGvgEvent();
        }
        else if (promoType == PromoTypes.GvgLeaderboard)
        {
            SetGvgLeaderboard();
        }
        else if (promoType == PromoTypes.Featured)
        {
            SetFeatured();
        }
        else if (promoType == PromoTypes.Offer)
        {
            SetOffer();
            // Offer promos need an entry under their id in the promo manager's Offers; the lookup
            // is repeated here after SetOffer to find the store product for the view event.
            var offer = promoManager.Offers[CurrentPromo.PromoID];
            var product = GameManager.Instance.GetGtComponent<IAPManager>().GetIAPProduct(offer.StoreIapId);
            
            if (product != null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                // Keeps only the part of the product id after its last dot, e.g. "a.b.pack1"
                // becomes "pack1"; an id with no dot gives index -1 + 1 = 0 and is used whole.
                string simpleProductName = product.ProductId.Substring(product.ProductId.LastIndexOf(".") + 1);
                mgr.AddIAPData(data, product);
                mgr.AddPlayerData(data);
                // The value is the price in hundredths, truncated by the cast; e.g. a cost of 2.50
                // is logged as 250.
                mgr.LogEvent(simpleProductName, "IAP", "IAP_PROMO",
                    null, player.Data.CurrentLevel,
                    (int)(product.Cost * 100), data);
            }
        }
        else if (promoType == PromoTypes.ExclusivePack)
        {
            SetExclusivePack();
            var product = GameManager.Instance.GetGtComponent<IAPManager>().GetIAPProduct(CurrentPromo.IAPId);
            
            if (product != null)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                string simpleProductName = product.ProductId.Substring(product.ProductId.LastIndexOf(".") + 1);
                mgr.AddIAPData(data, product);
                mgr.AddPlayerData(data);
                mgr.LogEvent(simpleProductName, "IAP", "IAP_PROMO",
                    null, player.Data.CurrentLevel,
                    (int)(product.Cost * 100), data);
            }
        }
        else if (promoType == PromoTypes.Crossover)
        {
            SetCrossover();
        }
        else if (promoType == PromoTypes.Community)
        {
            SetCommunity();
        }
    }

    /// <summary>
    /// Removes the list content built for the promo that is about to be left; CloseCurrentPromo
    /// calls it before removing that promo from the queue.
    /// </summary>
    private void CleanUpPromoWindow()
    {
        if (CurrentPromo != null)
        {
            switch (CurrentPromo.PromoType)
            {
                case PromoTypes.Featured:
                    break;

                case PromoTypes.Clothing:
                    if (clothingList != null) {
                        // Deferred Destroy makes it safe to destroy children while enumerating the
                        // transform. eventImage is spared in case it lives under this list,
                        // because it is reused across promos.
                        foreach (Transform child in clothingList.transform) {
                            if (child != null) {
                                if (eventImage == null || child.gameObject != eventImage.gameObject) {
                                    Destroy(child.gameObject);
                                }
                            }
                        }
                    }
                    break;

                case PromoTypes.General:
                case PromoTypes.EventPromo:
                case PromoTypes.Offer:
                case PromoTypes.Community:
                    if (eventList != null) {
                        foreach (Transform child in eventList.transform) {
                            if (child != null) {
                                if (eventImage == null || child.gameObject != eventImage.gameObject) {
                                    Destroy(child.gameObject);
                                }
                            }
                        }
                    }
                    break;

                case PromoTypes.GvgLeaderboard:
                    // The leaderboard panel is a persistent child, so it is deactivated rather
                    // than destroyed.
                    gvgLeaderboard.Deactivate();
                    break;
            }
        }
        
        // Reset for every type, so a price cannot carry over to a promo whose setup does not set
        // one.
        costToPurchase = 0;
    }

    /// <summary>
    /// Plain information promo. IAP-flavoured ones get a No Thanks option and send the OK button to
    /// the droplets tab, using the promo's EventButtonText when present; the rest simply close.
    /// </summary>
    private void SetGeneral()
    {
        // Only shows the reward list when there are rewards and no bundle animation is using the
        // art area.
        if (eventList != null && generalArtParent != null && CurrentPromo.Rewards.Count > 0)
        {
            eventList.SetActive(!generalArtParent.activeSelf);
        }
        // Place (clothed) player character
        if (placedCharacter != null)
        {
            placedCharacter.PlacePlayerCharacter(true);
        }

        EquipClothingItems();
        AddFooterImage();

        if (CurrentPromo.PromoEventType == PromoEventTypes.IAP)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
            string okBtnText = string.IsNullOrEmpty(CurrentPromo.EventButtonText) ? "Ok" : CurrentPromo.EventButtonText;
            BottomHUD.BottomHubButtonPressed okBtnPressed = OpenToDropletsIAPTab;
            BottomHUD.UpdateOkButton(true, okBtnText, 0, 0, 0, null, okBtnPressed);
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
            BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
        }
    }

    /// <summary>
    /// Lists each clothing reward as a ClothingItem, dresses the character in it, and prices the
    /// bundle. During the grace period the promo can only be dismissed with OK.
    /// </summary>
    private void SetClothing()
    {
        if (!CurrentPromo.IsInGracePeriod)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
        }
        clothingList.SetActive(!generalArtParent.activeSelf);
        // Place clothed player character and show the available clothes
        CustomizationHandler pc_ch = placedCharacter.PlacePlayerCharacter(false);

        int totalCost = 0;
        int count = CurrentPromo.Rewards.Count;
        for (int i = 0; i < count; i++)
        {
            // Setup UI
            PromoReward promoReward = CurrentPromo.Rewards[i];

            // Check if this clothing item is the opposite gender
            if (promoReward.RewardType == PromoRewardTypes.Clothing
                && ((player.Sex == Player.SexType.girl && (string.IsNullOrEmpty(promoReward.StringValue1) 
                || string.IsNullOrEmpty(promoReward.StringValue2))) 
                || (player.Sex == Player.SexType.boy && (string.IsNullOrEmpty(promoReward.StringValue3) 
                || string.IsNullOrEmpty(promoReward.StringValue4)))))
                continue;

            // Create the UI components
            if (!generalArtParent.activeSelf) {
                var createdItem = (GameObject.Instantiate(clothingItemPrefab.gameObject) as GameObject);
                ClothingItem clothingItem = createdItem.GetComponent<ClothingItem>();
                clothingItem.transform.SetParent(clothingList.transform);
                clothingItem.transform.localScale = Vector3.one;
                clothingItem.Init(promoReward, CurrentPromo);
            }
            // The store item is looked up by the player's sex-specific id (StringValue1 for girls,
            // StringValue3 otherwise) for any reward type; rewards with no matching store item add
            // nothing to the price.
            StoreItem si = customizationEngine.GetStoreItem(player.Sex, player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3);
            if(si != null) {
                totalCost += si.HardCost;
            }

            // Equip the item
            if (promoReward.RewardType == PromoRewardTypes.Clothing)
            {
                customizationEngine.EquipCustomization(pc_ch,
                    pc_ch.FlashSceneData.GetCustomization(player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3),
                    si,
                    false);
            }
        }

        // DiscountAmount is a fraction taken off the summed HardCost, and the cast truncates. For
        // example, 200 at 0.25 gives 150, and 199 at 0.25 gives 149.25, which becomes 149.
        costToPurchase = (int)(totalCost - (totalCost * CurrentPromo.DiscountAmount));

        if (!CurrentPromo.IsInGracePeriod)
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = PurchasePromoRewards;
            // Passes both the full and the discounted price, so the button can show the saving.
            BottomHUD.UpdateOkButton(true, "Buy", 0, totalCost, costToPurchase, null, okBtnPressed);
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
            BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
        }
    }

    /// <summary>
    /// Shows the promo's gacha giftbox and sets its open cost as the price. The button opens it
    /// free when the giftbox is already pending for the player, buys it outside the grace period,
    /// and otherwise only closes.
    /// </summary>
    private void SetGiftbox()
    {
        if (!CurrentPromo.IsInGracePeriod)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
        }
        // Get the correct giftbox to display.
        GachaManager mgr = GameManager.Instance.GetGtComponent<GachaManager>();
        if (mgr != null)
        {
            // Dictionary lookup by the promo's GiftboxId, so the giftbox has to exist in the gacha
            // data; the null check below covers a stored null.
            GachaDataManager.Giftbox giftbox = mgr.Data.Giftboxes[CurrentPromo.GiftboxId];

            // Create the giftbox.
            GiftboxUI giftboxUI = ((GameObject.Instantiate(giftboxItemPrefab) as GiftboxUI) as GiftboxUI);
            giftboxUI.Init(CurrentPromo.GiftboxId, mgr);
            giftboxUI.transform.SetParent(giftboxItemParent);
            giftboxUI.transform.localScale = Vector3.one;
            giftboxUI.transform.localPosition = Vector3.zero;

            giftboxUI.AddItemsFromGiftbox(giftbox);

            giftboxUI.AdjustForPromoUse();

            int cost = 0;
            if (giftbox != null)
            {
                cost = giftbox.OpenCost; 
            }

            costToPurchase = cost;
        }

        EquipClothingItems();

        // Uses mgr outside the null check above, so this line expects the GachaManager to be
        // present.
        if (!string.IsNullOrEmpty(CurrentPromo.GiftboxId) && mgr.PendingGiftboxes.ContainsKey(CurrentPromo.GiftboxId))
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = OpenFreeGiftbox;
            BottomHUD.UpdateOkButton(true, "Open Box", 0, 0, 0, null, okBtnPressed);
        }
        else if (!CurrentPromo.IsInGracePeriod)
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = PurchasePromoRewards;
            BottomHUD.UpdateOkButton(true, "Open Box", 0, 0, costToPurchase, null, okBtnPressed);
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
            BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
        }
    }

    /// <summary>
    /// Event promo with a progress bar. IAP events offer No Thanks and the droplets tab, and others
    /// close with OK.
    /// </summary>
    private void SetEvent()
    {
        eventList.SetActive(!generalArtParent.activeSelf);
        EquipClothingItems();
        AddFooterImage();

        progressBar.gameObject.SetActive(true);
        progressBar.Init(CurrentPromo);

        if (CurrentPromo.PromoEventType == PromoEventTypes.IAP)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
            string okBtnText = string.IsNullOrEmpty(CurrentPromo.EventButtonText) ? "Ok" : CurrentPromo.EventButtonText;
            BottomHUD.BottomHubButtonPressed okBtnPressed = OpenToDropletsIAPTab;
            BottomHUD.UpdateOkButton(true, okBtnText, 0, 0, 0, null, okBtnPressed);
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
            BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
        }

        // When a community promo is also active, the fill images get the community colour, the
        // same colour SetupPromoWindow has already applied.
        if(CurrentPromo.PromoType == PromoTypes.EventPromo && promoManager != null && promoManager.GetActivePromo(PromoTypes.Community) != null) {
            fillImages.ForEach(delegate(gtImage obj)
            {
                obj.color = comEventColor;
            });
        }
    }

    /// <summary>
    /// Group-event promo. It shows the group-event panel instead of the plain description, offers
    /// to join a random group when the player has none, and sorts the clothing rewards into outfit
    /// slots.
    /// </summary>
    private void SetGvgEvent()
    {
        EquipClothingItems();

        gvgPromoUI.gameObject.SetActive(true);
        descriptionText.gameObject.SetActive(false);

        // Set up the bottom button
        if (GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup == null)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
            string okBtnText = string.IsNullOrEmpty(CurrentPromo.EventButtonText) ? "Add Me to a Krew!" : CurrentPromo.EventButtonText;
            BottomHUD.BottomHubButtonPressed okBtnPressed = JoinRandomGroup;
            BottomHUD.UpdateOkButton(true, okBtnText, 0, 0, 0, null, okBtnPressed);
        }
        else
        {
            BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
            BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
        }

        var tops    = new List<string>();
        var pants   = new List<string>();
        var shoes   = new List<string>();

        for (int i = 0; i < CurrentPromo.Rewards.Count; i++)
        {
            PromoReward promoReward = CurrentPromo.Rewards[i];
            if (promoReward.RewardType == PromoRewardTypes.Clothing)
            {
                // For these rewards the Cost field holds the outfit slot: 1 top, 2 pants, 3 shoes;
                // other values are ignored.
                switch (promoReward.Cost)
                {
                    case 1: // Top
                        // A girl's item comes from StringValue1; if that is empty, or the player
                        // is not a girl, StringValue3 is used, and a reward with both empty adds
                        // nothing.
                        if (player.Sex == Player.SexType.girl && !string.IsNullOrEmpty(promoReward.StringValue1))
                            tops.Add(promoReward.StringValue1);
                        else if (!string.IsNullOrEmpty(promoReward.StringValue3))
                            tops.Add(promoReward.StringValue3);

                        break;
                    case 2: // Pants
                        if (player.Sex == Player.SexType.girl && !string.IsNullOrEmpty(promoReward.StringValue1))
                            pants.Add(promoReward.StringValue1);
                        else if (!string.IsNullOrEmpty(promoReward.StringValue3))
                            pants.Add(promoReward.StringValue3);

                        break;
                    case 3: // Shoes
                        if (player.Sex == Player.SexType.girl && !string.IsNullOrEmpty(promoReward.StringValue1))
                            shoes.Add(promoReward.StringValue1);
                        else if (!string.IsNullOrEmpty(promoReward.StringValue3))
                            shoes.Add(promoReward.StringValue3);


                        break;
                }
            }
        }
        
        gvgPromoUI.Init(CurrentPromo.PromoText, tops, pants, shoes, player.Sex);

        SetGvgHeaders();
    }

    /// <summary>
    /// Only changes the header text once the group-event server data exists and the player is in a
    /// group; otherwise the panel keeps what it already shows.
    /// </summary>
    private void SetGvgHeaders()
    {
        if (promoManager.GvgServer != null && GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null)
        {
            if (promoManager.GvgServer.IsFinalWave)
            {
                gvgPromoUI.SetFinalWaveText(CurrentPromo.GvgOverMsg);
            }
            else
            {
                // A placement of 0 means no rank yet, so the waiting message and the time until
                // the match are shown instead of a ranking.
                if (promoManager.GvgServer.LeaderboardData.Placement != 0)
                {
                    gvgPromoUI.SetRankingText(string.Format("YOUR KREW: {0}", promoManager.GvgServer.GetPlacementString()));
                }
                else
                {
                    gvgPromoUI.SetWaitingText(CurrentPromo.GvgWaitMsg, CurrentPromo.TimeTillGvgMatch);
                }
            }
        }
    }

    /// <summary>
    /// Real-money offer. The button label is the store's formatted price, or a bare "$" when the
    /// product is unknown, and pressing it goes to PurchasePromoRewards.
    /// </summary>
    private void SetOffer()
    {
        noThanksBtn.gameObject.SetActive(true);
        noThanksText.SetText("No Thanks");
        eventList.SetActive(!generalArtParent.activeSelf);
        EquipClothingItems();
        // Zero so that the gem check in PurchasePromoRewards is made against zero for a store
        // purchase.
        costToPurchase = 0;

        // Retrieve the IAP Product for this "Offer promo"
        var offer = promoManager.Offers[CurrentPromo.PromoID];
        IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
        string formattedPrice = "$";
        IAPProduct product = iap.GetIAPProduct(offer.StoreIapId);
        if (product != null)
        {
            // Prefer to use the price from Google/apple than the cost in earlier
            formattedPrice  = iap.GetFormattedPrice(product);
        }

        BottomHUD.BottomHubButtonPressed okBtnPressed = PurchasePromoRewards;
        BottomHUD.UpdateOkButton(true, formattedPrice, 0, 0, 0, null, okBtnPressed);
    }

    /// <summary>
    /// Same layout as SetOffer, but the store product id comes from the promo's IAPId instead of an
    /// offer entry.
    /// </summary>
    private void SetExclusivePack()
    {
        noThanksBtn.gameObject.SetActive(true);
        noThanksText.SetText("No Thanks");
        eventList.SetActive(!generalArtParent.activeSelf);
        EquipClothingItems();
        costToPurchase = 0;

        // Retrieve the IAP Product for this "Offer promo"
        IAPManager iap = GameManager.Instance.GetGtComponent<IAPManager>();
        string formattedPrice = "$";
        IAPProduct product = iap.GetIAPProduct(CurrentPromo.IAPId);
        if (product != null)
        {
            // Prefer to use the price from Google/apple than the cost in earlier
            formattedPrice  = iap.GetFormattedPrice(product);
        }

        BottomHUD.BottomHubButtonPressed okBtnPressed = PurchasePromoRewards;
        BottomHUD.UpdateOkButton(true, formattedPrice, 0, 0, 0, null, okBtnPressed);
    }

    /// <summary>
    /// Featured promo: adds one to the persistent view counter, logs the new count, shows the link
    /// button when the promo has a link, and offers a try-on.
    /// </summary>
    private void SetFeatured()
    {
        noThanksBtn.gameObject.SetActive(true);
        noThanksText.SetText("No Thanks");
        VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
        // A read followed by a write of the incremented value; the log below reads the counter
        // again, so it reports the updated count.
        vt.SetValue("w_views", vt.GetValue("w_views") + 1);
        AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        var playerData = new Dictionary<string, object>();
        mgr.AddPlayerData(playerData);
        string id                 = PromoScreen.ST2Default;
        if (CurrentPromo.PromoID == PromoScreen.PopSugarPromoId) {
            id = PromoScreen.ST2PopSugar;
        }
        mgr.LogEvent("w_views", "ECO", id, null, player.Data.CurrentLevel, vt.GetValue("w_views"), playerData);

        if (!string.IsNullOrEmpty(CurrentPromo.ExternalLink) && urlButton != null)
        {
            urlButton.SetActive(true); 

            // Falls back to showing the raw link text when no display text is given.
            if (!string.IsNullOrEmpty(CurrentPromo.ExternalLinkDisplay))
            {
                urlButtonText.SetText(CurrentPromo.ExternalLinkDisplay);
            }
            else
            {
                urlButtonText.SetText(CurrentPromo.ExternalLink);
            }
        }
        BottomHUD.BottomHubButtonPressed okBtnPressed = OpenFeaturedWardrobe;
        BottomHUD.UpdateOkButton(true, "Try On Items", 0, 0, 0, null, okBtnPressed);
    }

    /// <summary>
    /// Crossover promo. The No Thanks button is relabelled (Ok or Collect) while the main button
    /// launches the other game, and every label can be overridden by a remote constant that falls
    /// back to the default shown.
    /// </summary>
    private void SetCrossover()
    {
        noThanksBtn.gameObject.SetActive(true);
        
        eventList.SetActive(!generalArtParent.activeSelf);
        EquipClothingItems();

        gtRemoteConstantsManager remoteConstants = null;
        NetworkManager networkManager = GameManager.Instance.GetGtComponent<NetworkManager>();
        if (networkManager != null)
        {
            remoteConstants = networkManager.RemoteConstantManager;
        }
        
        // First crossover promo
        if (CurrentPromo.PromoID == "crossover_kk_first")
        {
            string okButtonText = "Ok";
            string crossoverButtonText = "Try Mia's Game";

            // Use remote constants if available
            if (remoteConstants != null)
            {
                okButtonText = remoteConstants.Get<string>("crossover_promo_ok_button_text",
                                                            okButtonText);
                crossoverButtonText = remoteConstants.Get<string>("crossover_promo_try_button_text",
                                                                    crossoverButtonText);
            }

            noThanksText.SetText(okButtonText);

            BottomHUD.BottomHubButtonPressed crossoverButtonPressed = LaunchKKH;
            BottomHUD.UpdateOkButton(true, crossoverButtonText, 0, 0, 0, null, crossoverButtonPressed);

        }
        else
        {
            string collectButton = "Collect";
            string crossoverButton = "Collect + Mia's Game";
            
            // Use remote constants if available
            if (remoteConstants != null)
            {
                collectButton = remoteConstants.Get<string>("crossover_promo_collect_text",
                                                            collectButton);
                crossoverButton = remoteConstants.Get<string>("crossover_promo_collect_transition_text",
                                                            crossoverButton);
            }

            noThanksText.SetText(collectButton);
            BottomHUD.BottomHubButtonPressed crossoverButtonPressed = AwardCrossoverRewardsAndLaunchKKH;
            BottomHUD.UpdateOkButton(true, crossoverButton, 0, 0, 0, null, crossoverButtonPressed);
        }

        // If this is the first time the user sees the crossover promo, log that they saw it
        VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
        AnalyticsManager mgr = GameManager.Instance.GetGtComponent<AnalyticsManager>();
        // The logged_seen_crossover_promo flag is persistent, so the view event is sent once per
        // player rather than once per promo.
        if (mgr != null && vt != null && vt.GetValue("logged_seen_crossover_promo") != 1)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            
            mgr.AddPlayerData(data);
            mgr.LogEvent("x_popup", "PROG", "CROSSOVER", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, data);
            vt.SetValue("logged_seen_crossover_promo", 1);
        }
    }

    /// <summary>
    /// Community event promo. The progress meter needs the droplets IAP flag, the goal fill shows
    /// once progress reaches the goal, and the button opens the droplets tab with the promo's
    /// EventButtonText.
    /// </summary>
    private void SetCommunity()
    {
        // Show the community event meter if the player has purchased the IAP and the meter is supported by the UI
        VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
        if (comEventMeter != null && vt != null && vt.GetValue("droplets_iap_purchased") == 1)
            comEventMeter.SetActive(true);
        
        // Clothing, footer and required content
        if (eventList != null && generalArtParent != null)
        {
            eventList.SetActive(!generalArtParent.activeSelf);
        }
        EquipClothingItems();
        AddFooterImage();

        // Show bottom buttons
        if (noThanksBtn != null && noThanksText != null)
        {
            noThanksBtn.gameObject.SetActive(true);
            noThanksText.SetText("No Thanks");
        }

        // Show the green complete fill if the goal is reached
        if (communityManager != null && communityManager.CommunityProgress >= communityManager.CommunityGoal)
        {
            comEventGoalFill.gameObject.SetActive(true);
        }
        else
        {
            comEventGoalFill.gameObject.SetActive(false);
        }

        BottomHUD.BottomHubButtonPressed okBtnPressed = OpenToDropletsIAPTab;
        BottomHUD.UpdateOkButton(true, CurrentPromo.EventButtonText, 0, 0, 0, null, okBtnPressed);
    }

    /// <summary>
    /// Replaces the whole default layout with the leaderboard panel; CleanUpPromoWindow deactivates
    /// it when the promo is left.
    /// </summary>
    private void SetGvgLeaderboard()
    {
        defaultPromoContainer.SetActive(false);
        gvgLeaderboard.gameObject.SetActive(true);

        // Without server data the panel is shown but not initialised.
        if (promoManager.GvgServer != null)
        {
            gvgLeaderboard.Init(CurrentPromo.PromoText, promoManager.GvgServer.LeaderboardData);
        }

        BottomHUD.BottomHubButtonPressed okBtnPressed = CloseCurrentPromo;
        BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okBtnPressed);
    }

    /// <summary>
    /// Signature matches the bottom button callback; the parameters are there only to fit that
    /// delegate.
    /// </summary>
    private void OpenToDropletsIAPTab(bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null,
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "")
    {
        UIManager uim = GameManager.Instance.GetGtComponent<UIManager>();
        if (uim != null)
        {
            uim.OpenScreen("IAP", IAPScreen.FilterType.Droplets, String.Empty);
        }
    }

    private void OpenToGemsIAPTab(bool awardRewards = false, 
        gtUIScreen.ScreenCallback postShutdown = null,
        gtUIScreen.ScreenCallback onCancelShutdown = null, 
        string openingScreen = "")
    {
        UIManager uim = GameManager.Instance.GetGtComponent<UIManager>();
        if (uim != null)
        {
            uim.OpenScreen("IAP", IAPScreen.FilterType.KGems, String.Empty);
        }
    }

    /// <summary>
    /// Adds one footer icon: SpecialIconName wins, and EventGiftBoxIcon is used only when there is
    /// no special icon. Each tries the 2x sprite first on high-resolution screens.
    /// </summary>
    private void AddFooterImage()
    {
        Sprite icon = null;
        if (CurrentPromo != null)
        {
            // Show the special icon when applicable
            if (!string.IsNullOrEmpty(CurrentPromo.SpecialIconName))
            {
                if (gtScreen.Use2xAssets())
                {
                    icon = iconCache.GetIconFromCache(CurrentPromo.SpecialIconName + "_2x", true);
                }
                if (icon == null)
                {
                    icon = iconCache.GetIconFromCache(CurrentPromo.SpecialIconName, true);
                }

                if (icon != null && specialIcon != null)
                {
                    specialIcon.gameObject.SetActive(true);
                    specialIcon.sprite = icon;
                    specialIcon.SetNativeSize();
                    // Moving to the last sibling draws the icon after, and in a layout places it
                    // after, the list items EquipClothingItems has just created, which is why
                    // callers run that method first.
                    specialIcon.transform.SetAsLastSibling();
                }
            }
            // Show the event rewards giftbox icon when applicable
            else if (!string.IsNullOrEmpty(CurrentPromo.EventGiftBoxIcon))
            {
                if (gtScreen.Use2xAssets())
                {
                    icon = iconCache.GetIconFromCache(CurrentPromo.EventGiftBoxIcon + "_2x", true);
                }
                if (icon == null)
                {
                    icon = iconCache.GetIconFromCache(CurrentPromo.EventGiftBoxIcon, true);
                }

                if (icon != null && eventImage != null)
                {
                    eventImage.gameObject.SetActive(true);
                    eventImage.sprite = icon;
                    eventImage.SetNativeSize();
                    eventImage.transform.SetAsLastSibling();
                }
            }
        }
    }

    /// <summary>
    /// Picks the female or male animation by player sex. With a name and a prefab it shows the
    /// bundle animation in the art area; without one it does nothing, and the art area stays hidden
    /// from SetupPromoWindow's reset.
    /// </summary>
    private void InitBundleAnim() 
    {
        string bundleAnimName = player.Sex == Player.SexType.girl ? CurrentPromo.FemaleAnimation : CurrentPromo.MaleAnimation;
        if (!string.IsNullOrEmpty(bundleAnimName) && bundleAnimPrefab) {

            // Instantiate the animation container if it doesn't exist
            if (!bundleAnim) {

                // fetch asset from the asset bundle manager before spawning
                // since this asset spawns directly in the UI and is not a model
                // the bundle manager will use the generic materials
                GameObject assetPrefab = gtAssetBundleManager.LoadFile<GameObject>(new AssetPath(string.Empty,
                    bundleAnimPrefab.name, string.Empty));
                if (assetPrefab)
                    bundleAnimPrefab = assetPrefab;

                var bundleAnimInstance = GameObject.Instantiate(bundleAnimPrefab) as GameObject;
                bundleAnim = bundleAnimInstance.GetComponent<PromoBundleAnim>();
                if (bundleAnim) {
                    bundleAnimInstance.transform.SetParent(generalArtParent.transform);
                    bundleAnimInstance.transform.localPosition = Vector3.zero;
                    bundleAnimInstance.transform.localScale = Vector3.one;
                } else {
                    // A prefab without PromoBundleAnim is destroyed and bundleAnim stays null, so
                    // the next promo with an animation tries to create it again.
                    GameObject.Destroy(bundleAnimInstance);
                    gtLogger.LogError("Promos", "Bundle Animation Prefab didn't contain a PromoBundleAnim.cs script. Not showing the bundle anim.");
                }
            }

            // Show bundle animation
            if (bundleAnim) {
                // Turning the art area on here is what makes the later Set methods hide their item
                // lists for this promo.
                generalArtParent.SetActive(true);
                bundleAnim.Initialize(bundleAnimName, CurrentPromo.DisplayedCurrencies);
            }
        }
    }

    /// <summary>
    /// Updates PlacedCharacter's customizations to have the equipped clothes in the promo
    /// </summary>
    private void EquipClothingItems()
    {
        // Puts the player's character in place and returns its customization handler, which every
        // equip call below dresses.
        CustomizationHandler pc_ch = placedCharacter.PlacePlayerCharacter(false);

        int count = CurrentPromo.Rewards.Count;
        for (int i = 0; i < count; i++)
        {
            // Setup UI
            PromoReward promoReward = CurrentPromo.Rewards[i];

            // Check if this clothing item is the opposite gender
            if (promoReward.RewardType == PromoRewardTypes.Clothing
                && ((player.Sex == Player.SexType.girl && (string.IsNullOrEmpty(promoReward.StringValue1) || string.IsNullOrEmpty(promoReward.StringValue2)))
                || (player.Sex == Player.SexType.boy && (string.IsNullOrEmpty(promoReward.StringValue3) || string.IsNullOrEmpty(promoReward.StringValue4)))))
                continue;

            // Create the UI components
            if (!generalArtParent.activeSelf) {
                // List items go under eventList, so this also runs for types that never show
                // eventList, such as group events and giftboxes; SetupPromoWindow's clean-up only
                // removes ContentsItem children.
                var createdItem = (GameObject.Instantiate(contentsItemPrefab.gameObject) as GameObject);
                ContentsItem contentsItem = createdItem.GetComponent<ContentsItem>();
                contentsItem.transform.SetParent(eventList.transform);
                contentsItem.transform.localScale = Vector3.one;
                contentsItem.Init(promoReward, CurrentPromo);
            }
        }
        
        // The equipped outfit comes from the promo's per-sex clothing list when it has one, and
        // from the clothing rewards otherwise; only one of these sources is used.
        if (player.Sex == Player.SexType.girl && CurrentPromo.ClothingFemale.Count > 0) {
            for (int i = 0; i < CurrentPromo.ClothingFemale.Count; i++)
            {
                StoreItem si = customizationEngine.GetStoreItem(player.Sex, CurrentPromo.ClothingFemale[i]);
                if (si != null)
                {
                    customizationEngine.EquipCustomization(
                        pc_ch,
                        pc_ch.FlashSceneData.GetCustomization(CurrentPromo.ClothingFemale[i]),
                        si,
                        false);
                }
            }
        } else if (player.Sex == Player.SexType.boy && CurrentPromo.ClothingMale.Count > 0) {
            for (int i = 0; i < CurrentPromo.ClothingMale.Count; i++)
            {
                StoreItem si = customizationEngine.GetStoreItem(player.Sex, CurrentPromo.ClothingMale[i]);
                if (si != null)
                {
                    customizationEngine.EquipCustomization(
                        pc_ch,
                        pc_ch.FlashSceneData.GetCustomization(CurrentPromo.ClothingMale[i]),
                        si,
                        false);
                }
            }
        } else {
            // Equip the item
            for (int i = 0; i < count; i++)
            {
                PromoReward promoReward = CurrentPromo.Rewards[i];
                if (promoReward.RewardType == PromoRewardTypes.Clothing)
                {
                    StoreItem si = customizationEngine.GetStoreItem(player.Sex, player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3);
                    if (si != null)
                    {
                        customizationEngine.EquipCustomization(
                            pc_ch,
                            pc_ch.FlashSceneData.GetCustomization(player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3),
                            si,
                            false);
                    }
                }
            }

            // Equip accessory pieces after all others are loaded
            for (int i = 0; i < count; i++)
            {
                PromoReward promoReward = CurrentPromo.Rewards[i];
                if (promoReward.RewardType == PromoRewardTypes.Clothing)
                {
                    StoreItem si = customizationEngine.GetStoreItem(player.Sex, player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3);
                    if (si != null && si.CategoryId == "accessory")
                    {
                        customizationEngine.EquipCustomization(
                            pc_ch,
                            pc_ch.FlashSceneData.GetCustomization(player.Sex == Player.SexType.girl ? promoReward.StringValue1 : promoReward.StringValue3),
                            si,
                            false);
                    }
                }
            }
        }
    }
}
