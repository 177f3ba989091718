/*
 * Drives the giftbox hub button. Its icon switches between an event promotion sprite, the
 * inspector default promo sprite and the plain giftbox sprite, and it shows a countdown to the end
 * of the current event or the soonest promo. Awake captures the starting sprites, subscribes to
 * event changes and installs its own press handler, and SetupForNewEvent keeps promoSprite
 * current. Once the button is unlocked, Update re-evaluates the icon, timer and callout every
 * frame. The callout counts active promos plus pending giftboxes instead of reading a stored flag,
 * and a press routes to the promos, gift select or gacha screen.
 */
using UnityEngine;
using pellaNo.UI;

public class GiftboxButton : BottomHUDButton
{
    private PromoManager promoManager;
    private GachaManager gachaManager;
    /// <summary>
    /// Sprite the icon held at Awake, which is restored when no promotion applies.
    /// </summary>
    private Sprite giftboxSprite;

    [SerializeField]
    private Sprite promoSprite;

    [SerializeField]
    private gtImage timerBox;

    [SerializeField]
    private gtUIText timerText;

    [SerializeField]
    private gtUIText calloutText;

    [SerializeField]
    private int calloutFontSize1To9 = 30;

    [SerializeField]
    private int calloutFontSize10Plus = 25;

    private CustIconCache iconCache = null;
    /// <summary>
    /// Copy of the inspector promoSprite, kept because SetupForNewEvent overwrites promoSprite. It
    /// is the fallback when an event icon cannot be loaded, and it is the sprite used for the
    /// cheater and offer states.
    /// </summary>
    private Sprite defaultPromoSprite = null;

    protected override void Awake()
    {
        base.Awake();

        defaultPromoSprite = promoSprite;
        
        giftboxSprite = icon.sprite;

        promoManager = GameManager.Instance.GetGtComponent<PromoManager>();        
        gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

        if(promoManager)
        {
            if (promoManager.CurrentEvent != null)
            {
                //make sure the item is loaded before the call back is triggered
                SetupForNewEvent(promoManager.CurrentEvent);
            }

            // Later event changes update promoSprite through the same method, and OnDestroy
            // removes this subscription.
            promoManager.OnCurrentEventChanged += SetupForNewEvent;
        }

        // Set here because the HUD skips the Gacha key when it wires its own handler into each
        // button.
        OnButtonPressed = OpenGiftboxOrPromo;
    }

    void OnDestroy()
    {
        if(promoManager)
        {
            promoManager.OnCurrentEventChanged -= SetupForNewEvent;
        }
    }

    /// <summary>
    /// Refreshes promoSprite for a new event. If the event is null, in its grace period, or has an
    /// empty or "default" icon, promoSprite is left as it was. Otherwise the "_2x" name is tried
    /// first when 2x assets are in use, then the plain name. If both lookups miss, the inspector
    /// default is restored.
    /// </summary>
    private void SetupForNewEvent(PromoManager.PromoEvent currentEvent)
    {
        //Only do this if there is a promotion running
        if (currentEvent != null && !currentEvent.IsInGracePeriod && !string.IsNullOrEmpty(currentEvent.EventIcon) && currentEvent.EventIcon != "default")
        {
            Sprite setSprite = null;

            if (gtScreen.Use2xAssets())
            {
                //Try and get 2x
                setSprite = iconCache.GetIconFromCache(currentEvent.EventIcon + "_2x", true);
            }

            if (setSprite == null)
            {
                //get default
                setSprite = iconCache.GetIconFromCache(currentEvent.EventIcon, true);
            }

            if (setSprite != null)
            {
                promoSprite = setSprite;
            }
            
            else
            {
                promoSprite = defaultPromoSprite;
            }

        }

    }

    protected override void Update()
    {
        // skip if the app is in a loading state
        if (GameManager.Instance.IsLoading)
        {
            return;
        }

        // Runs the lock check first, because it may unlock the button and show its callout before
        // the logic below reads isLocked.
        base.Update();

        // Everything below runs only with a promo manager and an unlocked button; otherwise this
        // method leaves the icon, timer and callout as they were.
        if (promoManager && !isLocked)
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();

            // Show the promo logo if there is an active promoManager,
            // or we are currently in a promoManager, but have expired rewards remaining
            if (promoManager.HasActivePromo() ||
                promoManager.CurrentEvent != null && player && !player.IsFullCheater && !promoManager.CurrentEvent.IsInGracePeriod)
            {                
                // The branch above is entered for any active promo, or for a current event outside
                // its grace period when there is a non-cheating player. Without a player, the icon
                // is left alone but the timer below still updates.
                if (player)
                {
                    if (promoManager.CurrentEvent != null && promoSprite != null && !player.IsFullCheater)
                    {
                        if (gtScreen.Use2xAssets() && iconCache != null)
                        {
                            // With 2x assets the check is by name, so the cache lookup and
                            // SetNativeSize run only when the shown sprite's name differs from
                            // promoSprite's. If the cache returns null, the current sprite stays
                            // but is still resized.
                            if (icon.sprite.name != promoSprite.name)
                            {
                                Sprite xSprite = iconCache.GetIconFromCache(promoSprite.name, promoSprite);
                                if (xSprite != null)
                                {
                                    icon.sprite = xSprite;
                                }

                                icon.SetNativeSize();
                            }
                        }
                        // if OK set as normal
                        else if (!gtScreen.Use2xAssets() && icon.sprite != promoSprite)
                        {
                            icon.sprite = promoSprite;
                            icon.SetNativeSize();
                        }
                    }
                    // cheater defaults & Offers
                    else if (player.IsFullCheater && promoManager.HasActivePromo() || promoManager.HasActiveOffer() )
                    {
                        // Because && binds before ||, the condition above reads as (cheater and
                        // active promo) or any active offer. Both cases fall back to the inspector
                        // default sprite, and this path also forces the icon visible.
                        if (gtScreen.Use2xAssets() && iconCache != null)
                        {
                            if (icon.sprite.name != defaultPromoSprite.name)
                            {
                                Sprite xSprite = iconCache.GetIconFromCache(defaultPromoSprite.name, defaultPromoSprite);
                                if (xSprite != null)
                                {
                                    icon.sprite = xSprite;
                                }
                                icon.SetNativeSize();
                            }
                        }                        
                        // if OK set as normal
                        else if (!gtScreen.Use2xAssets() && icon.sprite != defaultPromoSprite)
                        {
                            icon.sprite = defaultPromoSprite;
                            icon.SetNativeSize();
                        }          
                        icon.gameObject.SetActive(true);
                    }
                }

                // The timer is shown on entering the promo branch and may be hidden again below
                // once the remaining time is worked out.
                if (!timerBox.gameObject.activeSelf)
                {
                    timerBox.gameObject.SetActive(true);
                }

                // The value is unsigned, so each subtraction below is guarded by an
                // end-later-than-now check. For example, with EndTime 1000 and now 940 the timer
                // reads 60 seconds.
                uint activePromoEnds = 0;

                if (player && 
                    !player.IsFullCheater &&
                    promoManager.CurrentEvent != null && 
                    !promoManager.CurrentEvent.IsInGracePeriod &&
                    promoManager.CurrentEvent.EndTime > pellaNo.gtTime.SecondsSince1970())
                {
                    // due to the new EventPromo structure, the promo ending in the countdown timer searches the event.
                    activePromoEnds = promoManager.CurrentEvent.EndTime - pellaNo.gtTime.SecondsSince1970();
                }
                else
                {
                    // Falls back to the active promos when there is no usable event; an empty list
                    // leaves the value at 0.
                    var promos = promoManager.GetSortedActivePromos();
                    if (promos.Count > 0 && promoManager.GetSortedActivePromos()[0].EndTime > pellaNo.gtTime.SecondsSince1970())
                    {
                        // count down to the end of the next promo to finish
                        activePromoEnds = promoManager.GetSortedActivePromos()[0].EndTime - pellaNo.gtTime.SecondsSince1970();
                    }
                }

                timerText.text = gtHelpers.SecondsAsDurationString(activePromoEnds);
                // hide the timer once it expires so it does not flicker
                if(activePromoEnds == 0 && timerBox != null)
                {
                    timerBox.gameObject.SetActive(false);
                }
            }
            else
            {                
                // With no promotion to advertise, the plain giftbox icon is shown only for a
                // non-cheating player while the gacha kill switch is off; otherwise the icon is
                // hidden. The timer is hidden either way.
                if (player && !player.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
                {
                    if (icon != null && !icon.gameObject.activeSelf)
                    {
                        icon.gameObject.SetActive(true);
                    }
                    if (gtScreen.Use2xAssets() && iconCache != null)
                    {
                        if (icon.sprite.name != giftboxSprite.name)
                        {
                            Sprite xSprite = iconCache.GetIconFromCache(giftboxSprite.name, giftboxSprite);
                            if (xSprite != null)
                            {
                                icon.sprite = xSprite;
                            }
                            icon.SetNativeSize();
                        }
                    }
                    else if (!gtScreen.Use2xAssets() && icon.sprite != giftboxSprite)
                    {
                        icon.sprite = giftboxSprite;
                        icon.SetNativeSize();
                    }
                }
                else if (icon != null && icon.gameObject.activeSelf)
                {
                    icon.gameObject.SetActive(false);
                }

                if (timerBox.gameObject.activeSelf)
                {
                    timerBox.gameObject.SetActive(false);
                }
            }

            // The callout is recomputed every frame from live promo and giftbox state, so it
            // appears or disappears as soon as either count changes.
            if (IsCalloutVisible())
            {
                ShowCallout();
            }
            else
            {
                HideCallout();
            }
        }
    }

    /// <summary>
    /// Press handler. An active promo always leads to the promos screen. Otherwise, for a
    /// non-cheating player with gacha enabled, pending giftboxes are scanned in dictionary order,
    /// and the first event giftbox that no active promo references opens gift select for that id;
    /// failing that, the gacha screen opens. A cheating player or a killed gacha opens nothing.
    /// </summary>
    private void OpenGiftboxOrPromo()
    {
        PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

        if (promoManager && promoManager.HasActivePromo())
        {
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Promos");
        }
        else  //active promos have priority over pending giftboxes
        {
            Player player = GameManager.Instance.GetGtComponent<Player>();
            if (player != null && !player.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
            {

                UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
                if (promoManager != null)
                {
                    //look for an event giftbox to forward to (and skip Gacha Screen)
                    foreach (string giftboxId in this.gachaManager.PendingGiftboxes.Keys)
                    {
                        bool isEventGiftbox = false;
                        bool forwardToPromo = false;

                        // Pending ids that are absent from the giftbox data are skipped rather
                        // than treated as event boxes.
                        if (this.gachaManager.Data.Giftboxes.ContainsKey(giftboxId))
                        {
                            //Check to see if is an event giftbox
                            isEventGiftbox = gachaManager.Data.Giftboxes[giftboxId].Type
                                == GachaDataManager.GiftboxType.EventBox;
                            if(isEventGiftbox)
                            {
                                //check of this giftbox will put us into grace
                                foreach(Promo promo in promoManager.ActivePromos.Values)
                                {
                                    if(promo.GiftboxId == giftboxId)
                                    {
                                        forwardToPromo = true;
                                        break;
                                    }
                                }
                            }

                            // For example, pending {a, b}, where a is an event box referenced by
                            // an active promo and b is an unreferenced event box, opens gift
                            // select for b.
                            if (isEventGiftbox && !forwardToPromo)
                            {
                                //open the Gacha Screen for 1st event giftbox symbol
                                uiManager.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(giftboxId));
                                return;
                            }
                        }
                    }
                }
                GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Gacha");
            }
        }
    }

    /// <summary>
    /// Keeps the countdown box in step with the lock: hidden while locked and shown on unlock.
    /// Update then hides it again if nothing is counting down.
    /// </summary>
    protected override void SetLockedState(bool isLocked)
    {
        base.SetLockedState(isLocked);

        if (timerBox && timerBox.gameObject)
        {
            timerBox.gameObject.SetActive(!isLocked);
        }
    }    

    /// <summary>
    /// Unlike the base, this shows a count and never writes the stored callout flag. The total is
    /// active promos plus the summed pending giftbox counts, and giftboxes count only for a
    /// non-cheating player with gacha enabled. For example, 2 promos and giftboxes {a: 3, b: 1}
    /// give "6" in the 1-to-9 font size, while 12 shows the full "12" in the 10-plus size. A total
    /// of 0 hides the callout.
    /// </summary>
    public override void ShowCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        // calculate how many giftboxes and promos we have 
        Player player = GameManager.Instance.GetGtComponent<Player>();
        int numberOfGiftBoxes = 0;
        if (player != null && !player.IsFullCheater && !KillSwitchManager.IsKilled("gacha"))
        {
            foreach (int giftboxCount in gachaManager.PendingGiftboxes.Values)
            {
                numberOfGiftBoxes += giftboxCount;
            }
        }

        int totalAmount = promoManager.NumActivePromos() + numberOfGiftBoxes;

        if (totalAmount > 0)
        {
            if (calloutText)
            {
                if (totalAmount > 9)
                {
                    this.calloutText.fontSize = calloutFontSize10Plus;
                }
                else
                {
                    this.calloutText.fontSize = calloutFontSize1To9;
                }

                calloutText.SetText(totalAmount.ToString());
            }

            // A locked button keeps its count text updated but does not reveal the callout.
            if (!callout.activeSelf && !isLocked)
            {
                callout.SetActive(true);
            }
        }
        else
        {
            if(callout.activeSelf)
            {
                callout.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides only the object; the stored visibility flag that the base clears is left untouched.
    /// </summary>
    public override void HideCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (callout.activeSelf)
        {
            callout.SetActive(false);
        }
    }

    /// <summary>
    /// Visibility comes from live state rather than the stored flag. It is true when a promo is
    /// active or any giftbox is pending, and false while promoManager is unset, including during
    /// base.Awake.
    /// </summary>
    public override bool IsCalloutVisible()
    {
        if (!promoManager)
        {
            return false;
        }

        return (promoManager.HasActivePromo() || gachaManager.PendingGiftboxes.Count > 0);
    }    
}
