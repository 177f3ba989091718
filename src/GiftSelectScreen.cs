using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using pellaNo;
using pellaNo.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Screen flow: the player picks one of nine boxes, the prize is shown by GiftboxOpenUI, then the
/// other boxes are revealed and the bottom HUD offers to open another box or finish.
/// </summary>
public class GiftSelectScreen : UICanvasScreen 
{
	public class OpenScreenData
	{
		public OpenScreenData (string giftbox, GachaManager.PendingItem pendingItem = null, string screenToReopen = "",
			object openData = null)
		{
			// Only the first id is used by the screen, so a single id is wrapped in a one-element
			// array.
			Giftboxes = new string[1];
			Giftboxes[0] = giftbox;
			PendingItem = pendingItem;
			ScreenToReopen = screenToReopen;
			OpenData = openData;
		}

		/// <summary>
		/// The boxStateIds argument is accepted but never stored, and PendingItem stays null, so a
		/// screen opened this way always waits for the player to pick a box.
		/// </summary>
		public OpenScreenData (string[] giftboxes, string[] boxStateIds = null, string screenToReopen = "",
			object openData = null)
		{
			Giftboxes = giftboxes;
			ScreenToReopen = screenToReopen;
			OpenData = openData;
		}

		public string[] Giftboxes { get; private set; }

		public GachaManager.PendingItem PendingItem { get; private set; }

		public string ScreenToReopen { get; private set; }

		public object OpenData { get; private set; }
	}

	public delegate void ItemSelectedCallback(GiftItemOpen giftItem);

	// The number of gifts to choose from
	const int numGiftboxes = 9;
	// The prefab of gift being opened
	[SerializeField]
	private GiftboxOpenUI giftboxOpenPrefab;
	// The prefab of a giftbox to be opened
	[SerializeField]
	private GiftItemOpen giftItemPrefab;
	// The parent transform of giftboxes
	[SerializeField]
	private Transform giftItemContainer;
	// The "OK" button in the lower right corner of UI
	[SerializeField]
	private GameObject doneButton;
	// The title of the screen
	[SerializeField]
	private gtUIText title;
	// Cash icon referenced by the shutdown button
	[SerializeField]
	private Sprite cashIcon;
	// Gems icon referenced by the shutdown button
	[SerializeField]
	private Sprite gemsIcon;
	// Energy icon referenced by the shutdown button
	[SerializeField]
	private Sprite energyIcon;

	private GachaManager gachaManager;
	private CustIconCache iconCache;
	private UIManager uiManager;
	private gtObjectPooler giftItemPool;
	private List<GiftItemOpen> giftItemsInBox;
	/// <summary>
	/// One slot per box, indexed by the box position; an empty slot means the box has not been
	/// opened or revealed yet.
	/// </summary>
	private string[] boxStateIds = new string[numGiftboxes];
	private string giftboxId;
	private string usedItemId = string.Empty;
	/// <summary>
	/// Accumulates across calls to OnOpenAnimFinished and is passed by ref to GetRandomGift, which
	/// may lower it as items are drawn.
	/// </summary>
	private int totalGiftWeight;
	private OpenScreenData openData;

	// Items to prioritize when revealing next item
	private Queue<string> prioritizedItems;

	// Fields for item reveal algorithm
	private int [] revealCategoriesRemaining;
	private List<GachaDataManager.GiftboxItem>[] revealCategoryLists;
	private int[] totalWeights;

	private GiftboxOpenUI giftboxOpenUI;

	/// <summary>
	/// Counts boxes whose loading has finished; picks are ignored until all nine have loaded.
	/// </summary>
	private int loadedGiftboxes;

	private bool waitingForConfirmation = false;

	protected override void Awake()
	{
		// The pool is sized to exactly nine, so every box can come from it without further
		// allocation.
		giftItemPool = new gtObjectPooler(numGiftboxes, giftItemPrefab.gameObject, true, true, false);
		base.Awake();
	}

	protected override void Start()
	{
		gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		// Touch stays exclusive to this screen until HandleUIOpenEvent clears it.
		GetComponent<gtCanvas>().exclusiveTouch = true;
		doneButton.SetActive(false);
		title.text = "Pick a box to open!";
		base.Start();
	}

	public void OnDoneClicked()
	{
		OnDoneClicked(false);
	}

	/// <summary>
	/// The parameters only match the HUD button delegate signature and are not read.
	/// </summary>
	public void OnDoneClicked(bool awardRewards, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null,
		string openingScreen = "")
	{
		ShutdownScreen();
	}

	public override void AndroidClose()
	{
		OnDoneClicked();
	}

	public override string ScreenName
	{
		get { return "GiftSelect"; }
	}

	protected override void OnOpenAnimFinished (TweenerAnimationCurve tweener)
	{
		// An unknown id would make every later dictionary lookup on Giftboxes throw, so the screen
		// closes before any box is built.
		if(!gachaManager.Data.Giftboxes.ContainsKey(giftboxId))
		{
			Shutdown();
			gtLogger.LogWarning("game", "Trying to open giftbox screen with invalid giftbox id: " + giftboxId);
			return;
		}

		// Reset the prioritized items queue
		prioritizedItems = gachaManager.GetPrioritizedItems(giftboxId);

		int threshold;
		bool progressComplete = gachaManager.IsGiftboxProgressComplete(giftboxId, out threshold);
	
		// Create the weights for each item in the selected giftbox
		foreach(GachaDataManager.GiftboxItem giftboxItem in gachaManager.Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			// Add weights for this item if they aren't ignored
			if (gachaManager.IsItemIgnored(giftboxItem, progressComplete) == false &&
				giftboxItem.RewardPriority == 0)
			{
				totalGiftWeight += giftboxItem.Weight;
			}
		}

		// Create the giftboxes using the pool
		giftItemsInBox = new List<GiftItemOpen>();
		for(int ii = 0; ii < numGiftboxes; ++ii)
		{
			GameObject pooledObject = giftItemPool.GetPooledObject();
			// A null from the pool adds no box, which would leave giftItemsInBox shorter than
			// boxStateIds and break the index loops that follow.
			if(pooledObject != null)
			{
				GiftItemOpen giftItem = pooledObject.GetComponent<GiftItemOpen>();
				giftItem.gameObject.SetActive(true);

				// Initialize the gift box with the giftbox icon, an index, and the delegate to call on selection
				giftItem.Init(gachaManager.Data.Giftboxes[giftboxId].GiftboxIcon,
					new ItemSelectedCallback(GiftItemSelected), ii);
				giftItem.InitGiftboxLoading(IncrementLoadedCount);
			
				giftItem.transform.SetParent(giftItemContainer);
				giftItem.transform.localScale = Vector3.one;
				
				giftItemsInBox.Add(giftItem);
			}
		}

		// A pending item reopens with its prize already decided, so it is revealed at its saved
		// position without waiting for a pick or for the boxes to load.
		if(openData.PendingItem != null)
		{
			usedItemId = openData.PendingItem.ItemId;
			OpenGiftbox(gachaManager.Data.Giftboxes[openData.PendingItem.GiftboxId].GiftboxItems[openData.PendingItem.ItemId], openData.PendingItem.Position);
		}

	}

	protected override void HandleUIOpenEvent(object data)
	{
		// A cast to a different type throws here; only a null payload reaches the check below.
		OpenScreenData openScreenData = (OpenScreenData)data;
		if(openScreenData == null || openScreenData.Giftboxes == null || openScreenData.Giftboxes.Length == 0)
		{
			gtLogger.LogError("game", "Couldn't open gift select screen. Invalid open data.");
			return;
		}

		giftboxId = openScreenData.Giftboxes[0];
		openData = openScreenData;
		GetComponent<gtCanvas>().exclusiveTouch = false;
	}

	protected override void HandleUICloseEvent (string openingScreen = "")
	{
		// When returning to the Gacha screen the cache is kept, since that screen reuses the
		// icons.
		if(openingScreen != "Gacha")
			iconCache.ClearCache();
		Shutdown();
	}

	protected override void Shutdown()
	{
		// The opener lives on its own canvas, not under this screen, so it must be destroyed
		// separately.
		if(giftboxOpenUI != null)
			Object.Destroy(giftboxOpenUI.gameObject);
		base.Shutdown();
	}

	// Callback for a selected item
	private void GiftItemSelected(GiftItemOpen giftItem)
	{
		// Until all nine boxes have loaded, taps do nothing, which also keeps a pick from starting
		// before the boxes are ready.
		if(loadedGiftboxes < numGiftboxes)
			return;
		
		// These refs carry the draw state forward so later draws and the reveal do not repeat an
		// item already given.
		GachaDataManager.GiftboxItem selectedGiftItem = gachaManager.GetRandomGift(giftboxId, giftItem.GiftSelectIndex, 
			ref totalGiftWeight, ref prioritizedItems, ref usedItemId);
		OpenGiftbox(selectedGiftItem, giftItem.GiftSelectIndex);
	}

	// Open the gift box and setup the sticker target
	private void OpenGiftbox(GachaDataManager.GiftboxItem giftboxItem, int position)
	{
		// Make boxStateIds the same number as giftboxes available and set to the id of itemType
		boxStateIds[position] = giftboxItem.ItemId;
		
		// Look up the sticker icon of this giftbox
		Sprite stickerSprite = null;
		if(iconCache != null && gachaManager != null)
		{
			string stickerId = gachaManager.GetStickerId(giftboxId);
			// Assumes the sticker id returned for this giftbox is a key of its item table;
			// otherwise the lookup throws.
			stickerSprite = iconCache.GetIconFromCache(gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[stickerId].ItemIcon, true);
		}
		// Created once and reused; Shutdown destroys it.
		if(giftboxOpenUI == null)
		{
			giftboxOpenUI = Instantiate<GiftboxOpenUI>(giftboxOpenPrefab);
			giftboxOpenUI.GetComponent<gtCanvas>().AddToUIManager();
		}

		GetComponent<gtCanvas>().exclusiveTouch = false;

		giftboxOpenUI.Init(giftboxItem, stickerSprite, gachaManager, OnGiftCollected, this);

		// Remove the Ok button from the HUD if it's still there
		BottomHUD.UpdateOkButton(false, "OK");

		title.text = "Look what was inside!";

		// Grey out the giftboxes that weren't selected
		for (int ii = 0; ii < boxStateIds.Length; ++ii)
		{
			// Every box except the chosen one is greyed while the prize is shown.
			if (string.IsNullOrEmpty(boxStateIds[ii]))
				giftItemsInBox[ii].IdleGrey();
		}
		
		AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
		if (audioManager != null)
		{			
			audioManager.PlaySoundById("giftbox_open", false);
		}
	}

	#region State Machine states
	// Once the giftbox open animation is complete and we close the screen, this is where we update giftbox displays
	private void OnGiftCollected()
	{
		// Only opened boxes are shown in full at this point; the rest are filled in by the reveal
		// a second later.
		for (int ii = 0; ii < boxStateIds.Length; ++ii)
		{
			if (!string.IsNullOrEmpty(boxStateIds[ii]))
			{
				GachaDataManager.GiftboxItem giftboxItem = gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[boxStateIds[ii]];
				giftItemsInBox[ii].DisplayGift(giftboxItem, null, true);
				giftItemsInBox[ii].OpenIdle();
			}
		}

		// Add the OK button to the BottomHUD
		GetComponent<gtCanvas>().exclusiveTouch = true;
		BottomHUD bottomHUD = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHUD.GetComponent<gtCanvas>().IgnoreExclusiveTouch = false;
		BottomHUD.UpdateOkButton(false, "OK");

		// Leave the giftboxes open for a little while and then show the reveal
		StartCoroutine(ShowRevealItemsAfterSeconds(1f));
	}
	#endregion
	#region Reveal the rest of the giftboxes

	// Single item reveal algorithm (the first item is the user's pick and we're revealing the remainder of the giftboxes)
	// 1. Check if there's any required items that have been unlocked and not received, if so use that
	// 2. If all required items have been sent to the player, move to a weighted distribution across item categories
	// 3. If there's no required items, we want to reward the player with non-required items before opening up more boxes
	// 4. The algorithm should never repeat a reward to a player even if it's for a different sticker board and can only issue as many rewards
	//    as there are giftboxes
	private void OnRevealWaitComplete()
	{
		int threshold;
		bool progressComplete = gachaManager.IsGiftboxProgressComplete(giftboxId, out threshold);
		// The last 8 boxes will select a random item based on each item's weight, which are organized in categories.
		// If the category has 0 remaining for that item type, it will be ignored when revealing the next item
		for (int ii = 0; ii < boxStateIds.Length; ++ii)
		{
			if (string.IsNullOrEmpty(boxStateIds[ii]))
			{
				GachaDataManager.GiftboxItem unlockedItem = gachaManager.GetRevealGift(giftboxId, progressComplete, ref usedItemId, ref revealCategoriesRemaining,
					ref revealCategoryLists, ref totalWeights);

				Sprite stickerSprite = null;
				if(iconCache != null)
				{
					string stickerId = gachaManager.GetStickerId(giftboxId);
					stickerSprite = iconCache.GetIconFromCache(gachaManager.Data.Giftboxes[giftboxId].GiftboxItems[stickerId].ItemIcon, true);
				}
				// Reset clears the box's idle state before it shows a revealed item.
				giftItemsInBox[ii].Reset();
				giftItemsInBox[ii].DisplayGift(unlockedItem, stickerSprite, false);
				giftItemsInBox[ii].OpenGrey();
			}
		}

		// Wait a second after the reward boxes are open and then enable the ok button
		StartCoroutine(ShowOkButtonAfterSeconds(1.5f));
	}

	#endregion
	#region Utility
	// Returns the icon appropriate for that item type
	private Sprite GetIconSprite(GachaDataManager.GiftboxItem giftboxItem)
	{
		Sprite iconSprite = null;
		switch(giftboxItem.ItemType)
		{
		case GachaDataManager.ItemType.Clothing:
			if(iconCache != null)
				iconSprite = iconCache.GetIconFromCache(giftboxItem.ItemIcon, true);
			break;
		case GachaDataManager.ItemType.Sticker:
			if(iconCache != null)
				iconSprite = iconCache.GetIconFromCache(giftboxItem.ItemIcon, true);
			break;
		case GachaDataManager.ItemType.EventCurrency:
			if(iconCache != null)
				iconSprite = iconCache.GetIconFromCache(giftboxItem.ItemIcon, true);
			break;
		case GachaDataManager.ItemType.Cash:
			if(cashIcon != null)
			{
				// With 2x assets the sprite goes through the icon cache, keyed by its name.
				if (gtScreen.Use2xAssets())
					iconSprite = iconCache.GetIconFromCache(cashIcon.name, cashIcon);
				else
					iconSprite = cashIcon;
			}
			break;
		case GachaDataManager.ItemType.Energy:
			if(energyIcon != null)
			{
				if (gtScreen.Use2xAssets())
					iconSprite = iconCache.GetIconFromCache(energyIcon.name, energyIcon);
				else
					iconSprite = energyIcon;
			}
			break;
		case GachaDataManager.ItemType.Gems:
			if(gemsIcon != null)
			{
				if (gtScreen.Use2xAssets())
					iconSprite = iconCache.GetIconFromCache(gemsIcon.name, gemsIcon);
				else
					iconSprite = gemsIcon;
			}
			break;
		}
		return iconSprite;
	}

	// Removes the ok button, unlocks the locked boxes, and returns to the menu
	private void ShutdownScreen()
	{
		BottomHUD.UpdateOkButton(false, "OK");

		BottomHUD bottomHUD = uiManager.GetUIObjectComponent<BottomHUD>();
		bottomHUD.GetComponent<gtCanvas>().IgnoreExclusiveTouch = false;

		if (openData != null && !string.IsNullOrEmpty(openData.ScreenToReopen))
		{
			uiManager.OpenScreen(openData.ScreenToReopen, openData.OpenData, string.Empty);
			// Cleared so a second shutdown falls back to the Gacha screen instead of reopening the
			// caller again.
			openData = null;
		}
		else
		{
			uiManager.OpenScreen("Gacha", null, string.Empty);
		}
	}

	IEnumerator ShowRevealItemsAfterSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		OnRevealWaitComplete();
	}

	IEnumerator ShowOkButtonAfterSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		
		BottomHUD bottomHud = uiManager.GetUIObjectComponent<BottomHUD>();
		// Lets the HUD button receive taps while this screen keeps exclusive touch.
		bottomHud.GetComponent<gtCanvas>().IgnoreExclusiveTouch = true;

		bool isGroupGiftbox = gachaManager.Data.Giftboxes[giftboxId].Type == GachaDataManager.GiftboxType.GroupBox;
		bool isKrewGiftbox = gachaManager.Data.Giftboxes[giftboxId].Type == GachaDataManager.GiftboxType.KredBox || 
			gachaManager.Data.Giftboxes[giftboxId].Type == GachaDataManager.GiftboxType.PartyBox;

		// Determine if this is an expired event giftbox.
		bool isInactivePromo = false;
		if (gachaManager.Data.Giftboxes[giftboxId].Type == GachaDataManager.GiftboxType.EventBox)
		{
			PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
			if (promoManager != null)
			{
				bool activePromo = false;
				foreach (Promo promo in promoManager.ActivePromos.Values)
				{
					if (promo.GiftboxId == giftboxId)
					{
						activePromo = true;
						break;
					}
				}
				isInactivePromo = !activePromo;
			}	
		}

		// We only need the Done button for event, party, and group giftboxes since the ok button will be replaced by the giftbox open
		// button unless they have no gifts remaining. Also: if the user has no giftbox openings avaialble, we don't show this either.
		if(!isInactivePromo)
			doneButton.SetActive(true);
		// Group, Kred and Party boxes show Done only when another opening of this box is pending.
		if (isGroupGiftbox || isKrewGiftbox)
		{
			if(!gachaManager.PendingGiftboxes.ContainsKey(giftboxId))
				doneButton.SetActive(false);
		}

		
		Sprite iconSprite = gemsIcon;
		if (gtScreen.Use2xAssets() && gemsIcon != null)
			iconSprite = iconCache.GetIconFromCache(gemsIcon.name, gemsIcon);
		BottomHUD.BottomHubButtonPressed del;

		// If there's a giftbox to reopen,
		if(gachaManager.PendingGiftboxes.ContainsKey(giftboxId))
		{
			del = delegate(bool awardRewards, gtUIScreen.ScreenCallback postShutdown, gtUIScreen.ScreenCallback onCancelShutdown, string openingScreen) {
				BottomHUD.UpdateOkButton(false, "OK");
				Shutdown();
				uiManager.OpenScreen("GiftSelect", new OpenScreenData(giftboxId), string.Empty);
			};
			BottomHUD.UpdateOkButton(true, "Open More", 0, 0, 0, iconSprite, del);
		}
		else if (!isInactivePromo && !isGroupGiftbox && !isKrewGiftbox)
		{
			SaleManager saleMan = GameManager.Instance.GetGtComponent<SaleManager>();

			int baseCost = gachaManager.Data.Giftboxes[giftboxId].OpenCost;
			int saleCost = gachaManager.Data.Giftboxes[giftboxId].SaleOpenCost;
			int useCost = baseCost;
			int oldCost = 0;

			// The sale price applies only when it is positive and the giftbox sale is running;
			// oldCost then shows the base price as struck out.
			if (saleCost > 0 && saleMan.GetSaleActive("giftbox"))
			{
				oldCost = baseCost;
				useCost = saleCost;
			}

			del = delegate(bool awardRewards, gtUIScreen.ScreenCallback postShutdown, gtUIScreen.ScreenCallback onCancelShutdown, string openingScreen) {

				// Ensure user can afford cost
				if (!GameManager.Instance.CheckCost("gems", useCost))
				{
					if(!waitingForConfirmation)
					{
						PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
						NotEnoughPopup.NoThanksDelegate noThanksCallback = delegate() {
							waitingForConfirmation = false;
						};
						popupManager.PopupNotEnoughCurrency("gems", useCost, string.Empty, noThanksCallback, ()=>{
							uiManager.OpenScreen("Gacha", null, string.Empty);
							waitingForConfirmation = false;
						});
						waitingForConfirmation = true;
					}
					return;
				}
				
				// The flag blocks a second confirmation alert while the first is open; at zero
				// cost the button does nothing.
				if(useCost > 0 && !waitingForConfirmation)
				{		
					PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
					popupManager.PopupAlert("Are you sure?", "This costs " + useCost + " K-Gems. Touch the OK button to use them.", "OK", "Cancel", delegate(Alert popup) {
						AnalyticsManager analytics = GameManager.Instance.GetGtComponent<AnalyticsManager>();
						analytics.LogGiftboxPurchaseEvent(giftboxId, useCost);
						// The gems are spent and the box unlocked before the screen reopens, so
						// the new screen finds the opening pending.
						GameManager.Instance.SpendCost("gems", useCost);
						gachaManager.UnlockGiftbox(giftboxId, 1);
						BottomHUD.UpdateOkButton(false, "OK");
						Shutdown();
						uiManager.OpenScreen("GiftSelect", new OpenScreenData(giftboxId), string.Empty);
						waitingForConfirmation = false;
					}, delegate(Alert g) {
						waitingForConfirmation = false;
					});

					waitingForConfirmation = true;
				}
			};

			BottomHUD.UpdateOkButton(true, "Open More", 0, oldCost, useCost, iconSprite, del);
		}
		else
		{
			// Inactive promo, group and Kred boxes with nothing pending end with a Done button
			// that returns through ShutdownScreen.
			del = OnDoneClicked;
			BottomHUD.UpdateOkButton(true, "Done", 0, 0, 0, null, del);
		}
	}

	void IncrementLoadedCount()
	{
		++loadedGiftboxes;
	}
	#endregion
}
