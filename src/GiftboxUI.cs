/*
 * Drives one giftbox row in the gacha list. Init stores the giftbox id and managers and fills the
 * sticker, next-item icon, progress, backing art, colour and daily timer. AddItemsFromGiftbox then
 * picks one of three layouts (fully complete, progress complete, or in progress), which set the
 * buy button, prices and progress bar. Clicks report back through the callback given to Init. The
 * buy button opens a pending box, shows an info popup for group, kred and party boxes, or charges
 * gems and unlocks one box. Init has to run before the layout, click and buy methods, which read
 * what it stores.
 */
using UnityEngine;
using UnityEngine.UI;

using pellaNo;
using pellaNo.UI;

public class GiftboxUI : MonoBehaviour
{
	[SerializeField]
	private GameObject buyButton;
	
	[SerializeField]
	private GameObject selectCircle;
	
	[SerializeField]
	private GameObject pointer;
	
	[SerializeField]
	private GameObject greyPlate;
	
	[SerializeField]
	private gtUIText buttonText;
	
	[SerializeField]
	private gtUIText buttonText2;
	
	[SerializeField]
	private gtUIText costText;
	
	[SerializeField]
	private gtUIText costText2;
	
	[SerializeField]
	private gtUIText oldCostText;
	
	[SerializeField]
	private gtUIText oldCostText2;
	
	[SerializeField]
	private GameObject gemsGroup;
	
	[SerializeField]
	private GameObject gemsGroup2;
	
	[SerializeField]
	private GameObject oldGemsGroup;
	
	[SerializeField]
	private GameObject oldGemsGroup2;
	
	[SerializeField]
	private gtImage stickerImage;
	
	[SerializeField]
	private gtImage nextItemImage;
	
	[SerializeField]
	private gtUIText progressText;
	
	[SerializeField]
	private gtImage progressBar;
	
	[SerializeField]
	private gtUIText nextText;
	
	[SerializeField]
	private Sprite checkImage;
	
	[SerializeField]
	private GameObject notificationBounce;
	
	[SerializeField]
	private RectTransform backingRect;
	
	[SerializeField]
	private gtImage backingImage;
	
	[SerializeField]
	private gtUIText timerText;
	
	[SerializeField]
	private GameObject timerParent;
	
	/// <summary>
	/// Right padding given to the layout group by AdjustForPromoUse.
	/// </summary>
	[SerializeField]
	private int promoRightPadding = 14;

	private GachaManager gachaManager;

	private string giftboxId;

	/// <summary>
	/// Receives the giftbox id, list index, and the select circle and pointer objects when the row
	/// is clicked.
	/// </summary>
	private GachaScreen.GiftboxSelectedDelegate callback;

	private int listIndex;

	/// <summary>
	/// Set by AdjustForPromoUse; while true, OnClicked does nothing.
	/// </summary>
	private bool isOnPromo;
	
	private CustIconCache iconCache;

	private PopupManager popupMan;

	private ListManager listMan;

	private UIManager uiMan;

	public void Init(string giftboxId, GachaManager gachaManager, GachaScreen.GiftboxSelectedDelegate callback = null, int listIndex = 0)
	{
		this.giftboxId = giftboxId;
		this.gachaManager = gachaManager;
		this.callback = callback;
		this.listIndex = listIndex;
		this.popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
		this.listMan = GameManager.Instance.GetGtComponent<ListManager>();
		this.uiMan = GameManager.Instance.GetGtComponent<UIManager>();
		this.iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		// The sprites, progress and backing image are filled only when the icon cache exists; the
		// backing colour and timer below are set either way.
		if (this.iconCache != null)
		{
			string iconName = gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[gachaManager.GetStickerId(giftboxId)].ItemIcon;
			Sprite sp = this.iconCache.GetIconFromCache(iconName, true);
			if (sp != null)
			{
				this.stickerImage.sprite = sp;
			}
			GachaDataManager.GiftboxItem nextItem = gachaManager.GetNextItem(giftboxId);
			if (nextItem != null)
			{
				CustItemIcon gameObjectIcon = base.GetComponent<CustItemIcon>();
				if (gameObjectIcon != null)
				{
					GachaManager.SetGiftboxIcon(gameObjectIcon, nextItem.ItemId, nextItem.ItemIcon, null);
				}
				// Example: progress 3 with a threshold of 10 shows "3/10" and fills the bar to
				// 0.3; the float casts keep the division from truncating to 0.
				GachaManager.GiftboxProgress progress = gachaManager.CurrentGiftboxProgress[giftboxId];
				if (progress != null)
				{
					int amount = progress.Progress;
					this.progressText.SetText(string.Format("{0}/{1}", amount, nextItem.Threshold));
					this.progressBar.fillAmount = (float)amount / (float)nextItem.Threshold;
				}
			}
			// Only the female image is checked; when it is empty, a handled exception is logged
			// and the backing sprite is left unchanged.
			if (string.IsNullOrEmpty(gachaManager.Data.Giftboxes[giftboxId].GiftboxImageFemale))
			{
				gtCrittercism.LogHandledException(new System.Exception(string.Format("Giftbox: {0} has no image assigned in giftboxes.csv!", giftboxId)));
			}
			else
			{
				string backingImageName = string.Empty;
				// Boy players get the male image, and every other sex value gets the female one.
				if (GameManager.Instance.GetGtComponent<Player>().Sex == Player.SexType.boy)
				{
					backingImageName = gachaManager.Data.Giftboxes[giftboxId].GiftboxImageMale;
				}
				else
				{
					backingImageName = gachaManager.Data.Giftboxes[giftboxId].GiftboxImageFemale;
				}
				Sprite backingSp = this.iconCache.GetIconFromCache(backingImageName, true);
				if (backingSp != null && backingImage != null)
				{
					this.backingImage.sprite = backingSp;
				}
			}
		}
		if (backingImage != null)
		{
			this.backingImage.color = gtHelpers.Colour_FromHexString(gachaManager.Data.Giftboxes[giftboxId].BackingColor);
		}
		if (timerText != null && gachaManager.Gifter != null)
		{
			// DailyTimerLength is treated as hours and converted to seconds, so 24 allows up to
			// 86,400 seconds. The timer shows only when the remaining time falls within that
			// window.
			uint seconds = (uint)gachaManager.Gifter.GetSecondsRemaining(giftboxId);
			if (seconds <= gachaManager.Data.Giftboxes[giftboxId].DailyTimerLength * 60 * 60)
			{
				string time = gtHelpers.SecondsAsDurationString(seconds, false);
				timerText.text = time;
				timerParent.SetActive(true);
			}
			else
			{
				timerParent.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Layout for a giftbox the gacha manager reports as fully complete. The grey plate covers the
	/// row. If a box is pending, the button becomes "open" with a bouncing notification; otherwise
	/// the button is hidden. The bar is full and reads highest over highest, e.g. "12/12", with the
	/// check icon in place of the next item.
	/// </summary>
	public void InitComplete(int highest)
	{
		this.greyPlate.SetActive(true);
		if (gachaManager.PendingGiftboxes.ContainsKey(giftboxId))
		{
			buttonText.SetText("open");
			buttonText2.SetText("open");
			gemsGroup.SetActive(false);
			gemsGroup2.SetActive(false);
			notificationBounce.SetActive(true);
		}
		else
		{
			this.buyButton.SetActive(false);
		}
		this.nextText.SetText("done");
		this.progressBar.fillAmount = 1f;
		this.progressText.SetText(string.Format("{0}/{0}", highest));
		UseCheckImage();
	}

	/// <summary>
	/// Layout when progress is complete or there is no next item: no grey plate, prices and button
	/// are refreshed, and the bar is shown full with the check icon.
	/// </summary>
	public void InitProgressComplete(int cost, int highest)
	{
		this.greyPlate.SetActive(false);
		SetSalesCosts(cost);
		UpdatePurchaseButton();
		this.nextText.SetText("done");
		this.progressBar.fillAmount = 1f;
		this.progressText.SetText(string.Format("{0}/{0}", highest));
		UseCheckImage();
	}

	/// <summary>
	/// Layout for a giftbox still in progress; the progress text and bar keep the values Init set.
	/// </summary>
	public void InitIncomplete(int cost)
	{
		SetSalesCosts(cost);
		this.greyPlate.SetActive(false);
		UpdatePurchaseButton();
	}

	public void AddItemsFromGiftbox(GachaDataManager.Giftbox giftbox)
	{
		if (giftbox == null)
		{
			gtLogger.LogError("Gacha", "AddItemsFromGiftbox - giftbox was null.");
			return;
		}
		GachaManager gacha = GameManager.Instance.GetGtComponent<GachaManager>();
		int highest;
		// The checks run in order: full completion wins over progress completion, which wins over
		// the in-progress layout. highest comes from the progress check and feeds both completed
		// layouts.
		bool isProgressComplete = gacha.IsGiftboxProgressComplete(this.giftboxId, out highest);
		GachaDataManager.GiftboxItem nextItem = gacha.GetNextItem(this.giftboxId);
		if (!string.IsNullOrEmpty(giftbox.UniqueId) && gacha.IsGiftboxComplete(giftbox.UniqueId))
		{
			InitComplete(highest);
		}
		else if (isProgressComplete || nextItem == null)
		{
			InitProgressComplete(giftbox.OpenCost, highest);
		}
		else
		{
			InitIncomplete(giftbox.OpenCost);
		}
	}

	public void OnClicked()
	{
		if (isOnPromo)
		{
			return;
		}
		selectCircle.SetActive(true);
		pointer.SetActive(true);
		// Shows this row's selection marks, then passes those same objects to the callback along
		// with the giftbox id and list index.
		callback(giftboxId, listIndex, selectCircle, pointer);
	}

	public void OnOpenButton()
	{
		uiMan.OpenScreen("GiftSelect", new GiftSelectScreen.OpenScreenData(this.giftboxId, null, string.Empty, null), string.Empty);
	}

	public void OnBuyButton()
	{
		// A box in PendingGiftboxes is opened directly, with no cost or popup.
		if (this.gachaManager.PendingGiftboxes.ContainsKey(this.giftboxId))
		{
			OnOpenButton();
		}
		else if (this.gachaManager.Data.Giftboxes.ContainsKey(this.giftboxId) && this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.GroupBox)
		{
			string randomTitle = this.listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_gift_box_info_title"));
			string randomMessage = this.listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_gift_box_info"));
			// For group boxes, the popup's OK handler opens the IAP screen with the KGems filter.
			this.popupMan.PopupSimple(randomTitle, randomMessage, "OK", delegate(SimplePopup popup)
			{
				this.uiMan.OpenScreen("IAP", IAPScreen.FilterType.KGems, string.Empty);
			}, "popup_generic", true, false);
		}
		else if (this.gachaManager.Data.Giftboxes.ContainsKey(this.giftboxId) && this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.KredBox)
		{
			string randomTitle2 = this.listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_kred_box_info_title"));
			string randomMessage2 = this.listMan.GetRandomItem(gtHelpers.Hash("group_popup_text:group_kred_box_info"));
			this.popupMan.PopupSimple(randomTitle2, randomMessage2, "OK", null, "popup_generic", true, false);
		}
		else if (this.gachaManager.Data.Giftboxes.ContainsKey(this.giftboxId) && this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.PartyBox)
		{
			ListManager listMan = GameManager.Instance.GetGtComponent<ListManager>();
			string randomTitle3 = listMan.GetRandomItem(gtHelpers.Hash("parties_popup_text:party_box_info_title"));
			string randomMessage3 = listMan.GetRandomItem(gtHelpers.Hash("parties_popup_text:party_box_info"));
			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(randomTitle3, randomMessage3, "OK", null, "popup_generic", true, false);
		}
		else
		{
			SaleManager saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
			int normalCost = this.gachaManager.Data.Giftboxes[this.giftboxId].OpenCost;
			int saleCost = this.gachaManager.Data.Giftboxes[this.giftboxId].SaleOpenCost;
			// The sale price is used only when it is positive and the "giftbox" sale is active.
			// For example, OpenCost 50 and SaleOpenCost 30 during the sale gives 30, while
			// SaleOpenCost 0 keeps 50.
			int cost = (saleCost > 0 && saleMan.GetSaleActive("giftbox")) ? saleCost : normalCost;
			if (!GameManager.Instance.CheckCost("gems", cost))
			{
				// When the player lacks the gems, this popup's handler reopens the Gacha screen.
				this.popupMan.PopupNotEnoughCurrency("gems", cost, string.Empty, null, delegate
				{
					uiMan.OpenScreen("Gacha", null, string.Empty);
				}, null);
			}
			else if (cost > 0)
			{
				// Nothing is logged, spent or unlocked until the spend popup invokes this handler.
				this.popupMan.PopupSpendGems(cost, delegate(Alert popup)
				{
					GameManager.Instance.GetGtComponent<AnalyticsManager>().LogGiftboxPurchaseEvent(giftboxId, cost);
					GameManager.Instance.SpendCost("gems", cost);
					this.gachaManager.UnlockGiftbox(this.giftboxId, 1);
					this.OnOpenButton();
				}, null);
			}
			else
			{
				// A cost of zero unlocks and opens one box with no confirmation.
				this.gachaManager.UnlockGiftbox(this.giftboxId, 1);
				OnOpenButton();
			}
		}
	}

	public GameObject SetSelectedCircle(bool selected)
	{
		this.selectCircle.SetActive(selected);
		return selectCircle;
	}

	public GameObject SetSelectedPointer(bool selected)
	{
		this.pointer.SetActive(selected);
		return pointer;
	}

	public float GetExtraHeightForComplete()
	{
		// Returns the buy button's rect height plus the vertical layout spacing, e.g. 48 + 16 =
		// 64, or 64 when any of those parts is missing.
		if (this.buyButton != null && this.buyButton.GetComponent<RectTransform>() != null && base.GetComponent<gtVerticalLayoutGroup>() != null)
		{
			return buyButton.GetComponent<RectTransform>().rect.height + base.GetComponent<gtVerticalLayoutGroup>().spacing;
		}
		return 64;
	}

	public void AdjustForPromoUse()
	{
		isOnPromo = true;

		this.buyButton.SetActive(false);

		// Zeroing both offsets makes the backing rect exactly fill its anchor area.
		this.backingRect.offsetMin = Vector2.zero;
		this.backingRect.offsetMax = Vector2.zero;

		gtHoVLayoutGroup layoutGroup = base.GetComponent<gtHoVLayoutGroup>();
		if (layoutGroup != null)
		{
			layoutGroup.padding.right = promoRightPadding;
		}
	}

	private void SetSalesCosts(int cost)
	{
		SaleManager saleMan = GameManager.Instance.GetGtComponent<SaleManager>();
		int normalCost = this.gachaManager.Data.Giftboxes[this.giftboxId].OpenCost;
		int saleCost = this.gachaManager.Data.Giftboxes[this.giftboxId].SaleOpenCost;
		// During an active "giftbox" sale with a positive sale price, the sale price is shown
		// beside the normal price and the passed cost is ignored. Otherwise the passed cost is
		// shown and the old-price groups are hidden.
		if (saleCost > 0 && saleMan.GetSaleActive("giftbox"))
		{
			this.oldGemsGroup.SetActive(true);
			this.oldGemsGroup2.SetActive(true);
			this.costText.text = saleCost.ToString();
			this.costText2.text = saleCost.ToString();
			this.oldCostText.text = normalCost.ToString();
			this.oldCostText2.text = normalCost.ToString();
		}
		else
		{
			this.costText.text = cost.ToString();
			this.costText2.text = cost.ToString();
			this.oldGemsGroup.SetActive(false);
			this.oldGemsGroup2.SetActive(false);
		}
	}

	private void UseCheckImage()
	{
		if (this.checkImage != null)
		{
			// With 2x assets, the check sprite is fetched from the icon cache by its name rather
			// than used directly.
			if (gtScreen.Use2xAssets())
			{
				nextItemImage.sprite = this.iconCache.GetIconFromCache(this.checkImage.name, this.checkImage);
			}
			else
			{
				nextItemImage.sprite = this.checkImage;
			}
		}
	}

	private void UpdatePurchaseButton()
	{
		if (this.gachaManager.PendingGiftboxes.ContainsKey(this.giftboxId))
		{
			buttonText.SetText("open");
			buttonText2.SetText("open");
			gemsGroup.SetActive(false);
			gemsGroup2.SetActive(false);
			notificationBounce.SetActive(true);
		}
		else if (this.gachaManager.Data.Giftboxes.ContainsKey(this.giftboxId) && (this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.GroupBox || this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.KredBox) || this.gachaManager.Data.Giftboxes[this.giftboxId].Type == GachaDataManager.GiftboxType.PartyBox)
		{
			buttonText.SetText("info");
			buttonText2.SetText("info");
			gemsGroup.SetActive(false);
			gemsGroup2.SetActive(false);
			notificationBounce.SetActive(false);
		}
		else
		{
			buttonText.SetText("buy");
			buttonText2.SetText("buy");
			gemsGroup.SetActive(true);
			gemsGroup2.SetActive(true);
			notificationBounce.SetActive(false);
		}
	}
}
