/*
 * Shows one clothing tile in the customization screen: lock state, price, sale and gift prices,
 * event and header icons, and a party cooldown timer. Setup stores the item, handler, player and
 * screen callback and calls RefreshUI. RefreshUI rebuilds every visual from unlock state, player
 * level, the "highest_group_level" variable, and gifting and sale state. SetSelected and a
 * confirmed purchase redraw through it too. A click on an already selected tile either starts a
 * purchase or removes the item; every other click asks the screen to select the tile. waitForPopup
 * blocks a second purchase popup until a popup callback clears it, and Update drives the cooldown
 * timer each frame.
 */
using UnityEngine;
using pellaNo.UI;
using UnityEngine.UI;
using pellaNo.Manager;
using pellaNo.Rendering;

public class CustItem : MonoBehaviour
{
    /// <summary>
    /// Icon-group opacity, about two thirds, used while the item is locked by level, group or
    /// event.
    /// </summary>
    private const float lockedAlpha = 0.666666f;

    public CanvasGroup IconGroup;
    public GameObject BuyButton;

    public GameObject SelectedCircle;
    public GameObject XButton;

    public gtImage CostPlate;
    public gtUIText CostText;
    public GameObject OldCostObject;
    public gtUIText OldCostText;
    public gtImage OldCostStrikethrough;
    public gtImage CashGtImage;
    public GameObject CashIcon;
    public gtImage GemsGtImage;
    public GameObject GemsIcon;
    [SerializeField]
    private Color softCostCol;
    [SerializeField]
    private Color hardCostCol;
    [SerializeField]
    private Color textCol;
    [SerializeField]
    private Color textSelectedCol;

    public GameObject LockIconObject;
    public gtImage LockIcon;

    public GameObject GroupLockObject;
    public gtImage GroupLockIcon;

    public Sprite DiamondStar1x;
    public Sprite DiamondStar2x;
    public GameObject Callout;
    public GameObject starsContainer;
    public System.Collections.Generic.List<gtImage> stars;
    public Sprite starSprite;
    public Sprite starSprite2x;
    public Sprite diamondSprite;
    public Sprite diamondSprite2x;
    public gtImage eventIcon;


    private CustScreen.ItemSelectedCallback callback;

    private Customization customization;
    private StoreItem custInfo;

    private bool selected;
    private bool removable;

    private CustomizationHandler customizationHandler;
    private Player player;

    private CustIconCache iconCache;

    private bool waitForPopup;
    /// <summary>
    /// Default text, which Start replaces with the remote constant "CustItemTimeSyncText" using
    /// this value as the fallback.
    /// </summary>
    private string timeSyncingText = "Waiting";
    private CustomizationEngine custEngine;
    private bool isFeatured;
    private Color originalTextColor;
    private bool ignoreFeatureColors;
    private gtNetworkManager networkMan;

    public Customization Customization {
        get {
            return customization;
        }
    }

    public StoreItem CustInfo {
        get {
            return custInfo;
        }
    }
    [SerializeField]
    private GameObject headerGroup;
    [SerializeField]
    private gtImage headerIcon;
    [SerializeField]
    private gtUIText cooldownTimerText;

    public bool Selected
    {
        get
        {
            return selected;
        }
    }

    void Start()
    {
        networkMan = GameManager.Instance.GetGtComponent<NetworkManager>();
        timeSyncingText = networkMan.RemoteConstantManager.Get<string>("CustItemTimeSyncText", timeSyncingText);
    }

    /// <summary>
    /// When ignoreFeatureColors is true, RefreshUI skips the featured lookup, so isFeatured keeps
    /// its earlier value (false on a fresh tile) and the plain colours apply.
    /// </summary>
    public void Setup(Customization customization, StoreItem custInfo, bool removable, CustomizationHandler customizationHander,
          Player player, CustScreen.ItemSelectedCallback callback, bool ignoreFeatureColors = false) {
        this.customization = customization;
        this.custInfo = custInfo;
        this.callback = callback;
        this.removable = removable;
        this.customizationHandler = customizationHander;
        this.player = player;
        this.ignoreFeatureColors = ignoreFeatureColors;

        RefreshUI();
    }

    public void OnClicked()
    {
        // Missing CurrentLevelData counts as not level-locked.
        bool levelLocked = (player.Data.CurrentLevelData != null && custInfo.Level > player.Data.CurrentLevelData.Level);
        bool groupLocked = custInfo.GroupLevel > GameManager.Instance.GetGtComponent<VariableTable>().GetValue("highest_group_level");
        bool isLocked = !player.CustomizationHandler.IsItemUnlocked(customization.name);
        // A purchase starts only on a second tap of a selected, non-removable tile whose item is
        // still locked by price alone. A selected removable tile is removed instead. Everything
        // else, including the first tap, asks the screen to select it with remove set to false.
        if (selected && !removable && !levelLocked && !groupLocked && isLocked) {
            OnBuyButtonClicked();
        }
        else if (selected && removable) {
            OnRemoveButtonClicked();
        }
        else  {
            if (callback != null) {
                callback(customization, custInfo, false, this);
            }
        }
    }
	
	public void OnBuyButtonClicked() {
        // Blocks re-entry while a purchase popup is open. The flag is set at the end whichever
        // popup opened, and cleared by a popup callback or a successful OnBuyConfirm.
        if (waitForPopup || player == null) {
            return;
        }
		
		PopupManager pM = GameManager.Instance.GetGtComponent<PopupManager>();
	
		int gems = player.Data.GetValue("gems");
		int cash = player.Data.GetValue("cash");

        bool saleActive = GameManager.Instance.GetGtComponent<SaleManager>().GetSaleActive("clothing");
        // A sale price is used only while the clothing sale is active and that price is positive.
        // For example, SoftCost 500 with SaleSoftCost 300 gives 300 during the sale, and
        // SaleSoftCost 0 falls back to 500.
        int softCost = saleActive && custInfo.SaleSoftCost > 0 ? (int) custInfo.SaleSoftCost : (int) custInfo.SoftCost;
        int hardCost = saleActive && custInfo.SaleHardCost > 0 ? (int) custInfo.SaleHardCost : (int) custInfo.HardCost;

        if (player.CanPurchaseItem(custInfo, ref gems, ref cash)) {
            // Any nonzero base HardCost makes this a gem purchase quoting hardCost; otherwise a
            // cash purchase quoting softCost.
            if (custInfo.HardCost != 0) {
                pM.PopupClothesBuy(hardCost, true, OnBuyConfirm, ResetWaitForPopup);
            }
            else {
                pM.PopupClothesBuy(softCost, false, OnBuyConfirm, ResetWaitForPopup);
            }
		}
		else {
			// Not enough money to purchase this item
			if (custInfo.SoftCost > 0) {
				// The shortfall popup reports cash when the base SoftCost is positive, quoting the
				// possibly sale-adjusted price; both callbacks clear waitForPopup.
				pM.PopupNotEnoughCurrency("cash", softCost, string.Empty, ResetWaitForPopup, ResetWaitForPopup, null);
			}
            else {
				pM.PopupNotEnoughCurrency("gems", hardCost, string.Empty, ResetWaitForPopup, ResetWaitForPopup, null);
			}
		}
		
		waitForPopup = true;
	}
	
	/// <summary>
	/// After a successful purchase, tells the screen (remove false), redraws and saves quietly.
	/// Sounds and currency-sink analytics use the base SoftCost and HardCost and run only when an
	/// AudioManager exists. A gem spend also sets "first_clothing_gem_purchase" to 1.
	/// </summary>
	public void OnBuyConfirm() {
		if (player.PurchaseItem(custInfo, customizationHandler)) {
		    callback(customization, custInfo, false, this);
		    RefreshUI();
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(quiet: true);

            AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
            AnalyticsManager anm = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            if (am != null) {
				if (custInfo.SoftCost > 0) {
					am.PlaySoundById("purchase_with_cash");
					anm.LogCurrencySink(custInfo.SoftCost, "sc", custInfo.Name, custInfo.CategoryId);
				}
					
				if (custInfo.HardCost > 0) {
					am.PlaySoundById("purchase_with_gems");
					anm.LogCurrencySink(custInfo.HardCost, "hc", custInfo.Name, custInfo.CategoryId);

                    VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
                    if(vt) {
                        vt.SetValue("first_clothing_gem_purchase", 1);
                    }
				}
			}

			// Only a successful purchase clears the flag here; a failed PurchaseItem leaves it
			// unchanged.
			ResetWaitForPopup();
	    }
	}
	
	public void ResetWaitForPopup() {
		waitForPopup = false;
	}
    
    public void OnRemoveButtonClicked() {
		// Removal fires only for a selected, removable tile and passes remove set to true to the
		// screen.
		bool result = selected && removable;
		
		if (result) {
			callback(customization, custInfo, true, this);
		}
	}
	
	/// <summary>
	/// Selecting the tile switches its callout off in UIManager, so RefreshUI and later screens no
	/// longer show it.
	/// </summary>
	public void SetSelected(bool selected) {
        this.selected = selected;

        UIManager uiMan = GameManager.Instance.GetGtComponent<UIManager>();
        if (uiMan.IsCalloutVisible(custInfo.Name) && selected) {
            uiMan.EnableCalloutVisibility(custInfo.Name, false);
        }

        RefreshUI();
	}
	
	private void RefreshUI() {
        // Level, group and event locks are evaluated only for an item that is not unlocked, so an
        // owned item never appears dimmed or level-locked.
        bool isLocked = !customizationHandler.IsItemUnlocked(customization.name);
        bool levelLocked = false;
        if (isLocked) {
            levelLocked = player.Data.CurrentLevelData != null && custInfo.Level > player.Data.CurrentLevelData.Level;
        }
        bool groupLocked = false;
        if (isLocked) {
            groupLocked = custInfo.GroupLevel > GameManager.Instance.GetGtComponent<VariableTable>().GetValue("highest_group_level");
        }
        bool eventLocked = false;
        if (isLocked) {
            // An item counts as event-locked when its Hidden value equals the Event visibility.
            eventLocked = (custInfo.Hidden == (int)StoreItem.Visibility.Event);
        }

		XButton.SetActive(selected && removable);
        SelectedCircle.SetActive(selected);
        // The buy button appears only on a selected tile whose item is locked by price alone.
        BuyButton.SetActive(!levelLocked && !groupLocked && !eventLocked && isLocked && selected);

        // The plate object shows for any lock, but its background image only when selected.
        CostPlate.gameObject.SetActive(levelLocked || groupLocked || eventLocked || isLocked);
        CostPlate.enabled = selected;

        // The padlock covers level and event locks; the group lock icon shows only when the item
        // is not also level-locked.
        LockIconObject.SetActive(levelLocked || eventLocked);
        LockIcon.gameObject.SetActive(levelLocked || eventLocked);

        GroupLockObject.SetActive(!levelLocked && groupLocked);

        CashIcon.SetActive(!levelLocked && !groupLocked && !eventLocked && isLocked && custInfo.SoftCost > 0);
        GemsIcon.SetActive(!levelLocked && !groupLocked && !eventLocked && isLocked && custInfo.HardCost > 0);

        if (eventLocked) {
            CostText.gameObject.SetActive(false);
        }
        else {
            CostText.gameObject.SetActive(true);
        }


        Callout.SetActive(GameManager.Instance.GetGtComponent<UIManager>().IsCalloutVisible(custInfo.Name));

        IconGroup.alpha = (levelLocked || groupLocked || eventLocked) ? lockedAlpha : (1.0f);

        // Fetched before AssignHeaderIcon and AssignEventIcon, which both read iconCache.
        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        // The header is hidden first; AssignHeaderIcon shows it again only when an icon qualifies.
        if (headerGroup != null) {
            headerGroup.SetActive(false);
        }
        if (headerIcon != null) {
            headerIcon.gameObject.SetActive(false);
        }
        custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        if (!ignoreFeatureColors) {
            isFeatured = custEngine != null && custEngine.StoreItemIsFeatured(custInfo);
        }
        // Featured tiles always use the selected text colours and HeaderIconFeature; other tiles
        // colour by selection and use HeaderIcon.
        if (isFeatured) {
            CostText.color = textSelectedCol;

            OldCostText.color = textSelectedCol;
            OldCostStrikethrough.color = textSelectedCol;
            CashGtImage.color = textSelectedCol;
            GemsGtImage.color = textSelectedCol;

            if (!string.IsNullOrEmpty(custInfo.HeaderIconFeature)) {
                AssignHeaderIcon(custInfo.HeaderIconFeature);
            }
        }
        else {
            CostText.color = selected ? textSelectedCol : textCol;

            OldCostText.color = selected ? textSelectedCol : textCol;
            OldCostStrikethrough.color = selected ? textSelectedCol : textCol;
            CashGtImage.color = selected ? textSelectedCol : textCol;
            GemsGtImage.color = selected ? textSelectedCol : textCol;

            if (!string.IsNullOrEmpty(custInfo.HeaderIcon)) {
                AssignHeaderIcon(custInfo.HeaderIcon);
            }
        }
        // cost and cost2 hold the soft and hard prices; oldCost and oldCost2 stay 0 unless a
        // clothing sale is active.
        int cost = 0;
        int cost2 = 0;
        int oldCost = 0;
        int oldCost2 = 0;

        // While gifting is active, the gift price is used for Friend characters and the NPC price
        // otherwise; sale prices and struck-out old prices are skipped.
        GiftingEngine gE = GameManager.Instance.GetGtComponent<GiftingEngine>();
        if (gE.IsActive) {
            if (gE.CustCharType == GiftingEngine.CharacterType.Friend) {
                cost = custInfo.GiftSoftCost;
                cost2 = custInfo.GiftHardCost;
            }
            else {
                cost = custInfo.NpcSoftCost;
                cost2 = custInfo.NpcHardCost;
            }
        }
        else {
            SaleManager saleMgr = GameManager.Instance.GetGtComponent<SaleManager>();
            // Sale prices apply only when the item has a sale price and the clothing sale is
            // active; the regular prices then become struck-out old prices.
            if (custInfo.SaleSoftCost > 0 || custInfo.SaleHardCost > 0) {
                if (saleMgr.GetSaleActive("clothing")) {
                    cost = custInfo.SaleSoftCost;
                    cost2 = custInfo.SaleHardCost;
                    oldCost = custInfo.SoftCost;
                    oldCost2 = custInfo.HardCost;
                }
                else {
                    cost = custInfo.SoftCost;
                    cost2 = custInfo.HardCost;
                }
            }
            else {
                cost = custInfo.SoftCost;
                cost2 = custInfo.HardCost;
            }
        }


        // Text priority: level lock shows "lv" plus Level, then group lock shows "lv" plus
        // GroupLevel, then the soft price, then the hard price. For example, Level 10 at player
        // level 7 shows "lv10".
        if (levelLocked) {
            CostText.SetText("lv" + custInfo.Level);
        }
        else if (groupLocked) {
            CostText.SetText("lv" + custInfo.GroupLevel);
        }
        else if (isLocked && cost > 0) {
            CostPlate.color = softCostCol;
            // With an old price, both numbers go through FormatNumberSharp; otherwise the price is
            // plain ToString.
            if (oldCost > 0) {
                OldCostObject.SetActive(true);
                CostText.SetText(gtHelpers.FormatNumberSharp(cost));
                OldCostText.SetText(gtHelpers.FormatNumberSharp(oldCost));
            }
            else {
                CostText.SetText(cost.ToString());
                OldCostObject.SetActive(false);
            }
        }
        else if (isLocked && cost2 > 0) {
            CostPlate.color = hardCostCol;
            if (oldCost2 > 0) {
                OldCostObject.SetActive(true);
                CostText.SetText(gtHelpers.FormatNumberSharp(cost2));
                OldCostText.SetText(gtHelpers.FormatNumberSharp(oldCost2));
            }
            else {
                CostText.SetText(cost2.ToString());
                OldCostObject.SetActive(false);
            }
        }

        // The event icon is hidden first. An uncollected giftbox item shows its giftbox icon name
        // plus "_drop"; a collected or non-giftbox item falls back to SpecialIcon.
        eventIcon.gameObject.SetActive(false);
        GachaManager gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
        GachaDataManager.GiftboxItem gI = gachaManager.GetGiftboxItem(custInfo.Name);
        if (gI != null) {
            GachaManager.GiftboxProgress gP = gachaManager.CurrentGiftboxProgress[gI.GiftboxId];
            // A missing ItemIsCollected entry counts as not collected.
            if (!gP.ItemIsCollected.ContainsKey(gI.ItemId) || !gP.ItemIsCollected[gI.ItemId]){
                AssignEventIcon(gachaManager.Data.Giftboxes[gI.GiftboxId].GiftboxIcon + "_drop");
            }
            else if (!string.IsNullOrEmpty(custInfo.SpecialIcon)) {
                AssignEventIcon(custInfo.SpecialIcon);
            }
        }
        else {
            if (!string.IsNullOrEmpty(custInfo.SpecialIcon)) {
                AssignEventIcon(custInfo.SpecialIcon);
            }
        }

        // Records the colour Update restores for non-featured timers, then runs Update once so the
        // timer is right without waiting a frame.
        originalTextColor = cooldownTimerText.color;
        Update();
    }

    private void AssignEventIcon(string iconName) {

        Sprite icon = iconCache.GetIconFromCache(iconName);

        if (eventIcon != null && icon != null) {
            eventIcon.sprite = icon;
            eventIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Takes the sprite from iconCache, so RefreshUI must set the cache first. The header group is
    /// shown only when the icon height is at least 75% of the group's height; for example, 30 over
    /// 40 is 0.75 and shown, while 20 over 40 is 0.5 and stays hidden.
    /// </summary>
    private void AssignHeaderIcon(string iconName) {
        Sprite icon = iconCache.GetIconFromCache(iconName);
        if (headerIcon != null && icon != null) {
            headerIcon.gameObject.SetActive(true);
            headerIcon.sprite = icon;
            headerIcon.SetNativeSize();
        }
        if (headerGroup != null && icon != null) {
            RectTransform rT = headerGroup.GetComponent<RectTransform>();
            if (rT != null) {
                float sizeOfIcon = icon.rect.height;
                float sizeOfText = headerGroup.GetComponent<RectTransform>().rect.height;
                float ratio = sizeOfIcon / sizeOfText;
                if (ratio >= 0.75f) {
                    headerGroup.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// While the party cooldown is positive, the text shows the remaining duration, blanked during
    /// server time sync. The first time the timer's parent is found inactive, the timer takes over
    /// the cost plate: plate image off, cost text hidden, timer shown. When the cooldown reaches 0,
    /// the timer's parent is hidden.
    /// </summary>
    void Update()
    {
        if (custEngine != null && cooldownTimerText.transform.parent != null && custInfo != null) {
            int cooldownTime = custEngine.GetPartyCooldownInSeconds(custInfo);
            if (cooldownTime > 0) {
                string cooldownText = gtHelpers.SecondsAsDurationString((uint)cooldownTime);
                if (GameManager.Instance.SyncingTimeWithServer) {
                    cooldownTimerText.text = string.Empty;
                }
                else {
                    cooldownTimerText.text = cooldownText;
                }

                if (cooldownTimerText.transform.parent != null && !cooldownTimerText.transform.parent.gameObject.activeInHierarchy) {

                    if (isFeatured) {
                        cooldownTimerText.color = Color.white;
                    }
                    else {
                        cooldownTimerText.color = originalTextColor;
                    }

                    CostPlate.enabled = false;
                    CostPlate.gameObject.SetActive(true);
                    CostText.gameObject.SetActive(false);
                    cooldownTimerText.transform.parent.gameObject.SetActive(true);
                }
            }
            else {
                if (cooldownTimerText.transform.parent.gameObject.activeInHierarchy) {

                    cooldownTimerText.transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }
}
