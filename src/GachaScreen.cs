/*
 * Shows a scrolling list of gift boxes and dresses the player's avatar in the outfit tied to
 * whichever box is selected. Once the open animation finishes, OnOpenAnimFinished filters the
 * gacha manager's boxes into giftboxList, with incomplete boxes first and complete ones after, and
 * then refreshes the scroller. The gtScrollRectItemCreator methods size and fill pooled GiftboxUI
 * rows from that list, and each row is given OnGiftboxSelected as its callback. That callback
 * re-dresses the avatar through SetAvatar and moves the selection circle and pointer, which are
 * tracked in the lastSelected fields. Update shows or hides the giftbox sale banner every frame,
 * and Close clears the icon cache and invokes OnReturnToGame, if set, before shutting down.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using pellaNo;
using pellaNo.UI;
using pellaNo.Rendering;

public class GachaScreen : UICanvasScreen, gtScrollRectItemCreator
{
	// Prefabs
	[SerializeField] private GiftboxUI giftboxPrefab;

	// Class References
	[SerializeField] private PlacedCharacter placedCharacter;
	[SerializeField] private gtScrollRect scroller;

	// Sale objects
	[SerializeField] private GameObject saleObject;
	[SerializeField] private gtUIText saleText = null;
	[SerializeField] private gtUIText saleTimerText = null;

	/// <summary>
	/// Has the same parameter list as OnGiftboxSelected, which ConfigureItem hands to each
	/// GiftboxUI.
	/// </summary>
	public delegate void GiftboxSelectedDelegate(string giftboxId, int listIndex, GameObject selectCircle, GameObject pointerObject);

	// Gacha engine
	private GachaManager gachaManager;
	private Player player;
	private CustomizationEngine custEngine;

	private SaleManager saleMan;

	private List<GachaDataManager.Giftbox> giftboxList;
	/// <summary>
	/// Id of the box whose outfit SetAvatar last started applying; OnGiftboxSelected compares
	/// against it so that picking the same box again does nothing.
	/// </summary>
	private string previousGiftbox = String.Empty;

	private CustIconCache iconCache;

	private GameObject lastSelectedCircle;
	private GameObject lastSelectedPointer;
	/// <summary>
	/// Starts at 0, so the first row is drawn as selected until the player picks another box.
	/// </summary>
	private int lastSelectedIndex = 0;

	/// <summary>
	/// Single pool key: GetItemIdentifier returns it for every index, so all rows come from the one
	/// giftboxPrefab pool.
	/// </summary>
	private readonly string giftboxUIItem = "giftboxUI";

	public override string ScreenName { get { return "Gacha"; } }

	protected override void Awake()
	{
		// Fetched in Awake rather than Start; Update still null-checks it before use.
		saleMan = GameManager.Instance.GetGtComponent<SaleManager>();

		base.Awake();
	}

	protected override void Start()
	{
		gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		player = GameManager.Instance.GetGtComponent<Player>();
		custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

		// Registers the prefab under the pool key so the scroller can create rows for it.
		scroller.SetItemPools(new Dictionary<string, GameObject>() { { giftboxUIItem, giftboxPrefab.gameObject } });

		base.Start();
	}

	void Update()
	{
		// Checked every frame, so the banner text and countdown are rebuilt on each Update while
		// the sale runs.
		if (saleMan != null && saleMan.GetSaleActive("giftbox"))
		{
			saleObject.SetActive(true);
			saleText.text = saleMan.GetSaleString("giftbox");
			uint endTime = saleMan.GetSaleEndTime("giftbox");
			// Remaining time is the sale end minus the current epoch seconds; for example, an end
			// of 1000 and a current time of 400 show a 600-second duration.
			string endStr = gtHelpers.SecondsAsDurationString(endTime - gtTime.SecondsSince1970(false), false);
			saleTimerText.text = endStr;
		}
		else
		{
			saleObject.SetActive(false);
		}
	}

	protected override void HandleUIOpenEvent(object data)
	{
		// Wires the bottom HUD OK button to Close.
		BottomHUD.BottomHubButtonPressed okDelegate = new BottomHUD.BottomHubButtonPressed(Close);
		BottomHUD.UpdateOkButton(true, "OK", 0, 0, 0, null, okDelegate);
	}

	protected override void OnOpenAnimFinished(TweenerAnimationCurve tweener)
	{
		// Clears the previously placed character so the avatar is placed again for the new list.
		placedCharacter.RemovePlacedCharacter();

		// Rebuilt from scratch on every open, so boxes that no longer qualify drop out.
		giftboxList = new List<GachaDataManager.Giftbox>();
		List<GachaDataManager.Giftbox> lockedGiftboxes = new List<GachaDataManager.Giftbox>();

		// Cycle through all items, add proper items to lists
		foreach (GachaDataManager.Giftbox box in gachaManager.Data.Giftboxes.Values)
		{
			// A box is listed if it is a daily box, or a group, kred or party box while the player
			// is in a group or the box is pending. Either way it must be active or pending.
			if ((box.Type == GachaDataManager.GiftboxType.DailyBox ||
				   ((box.Type == GachaDataManager.GiftboxType.GroupBox ||
					 box.Type == GachaDataManager.GiftboxType.KredBox ||
					 box.Type == GachaDataManager.GiftboxType.PartyBox) &&
					(GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null ||
					 gachaManager.PendingGiftboxes.ContainsKey(box.UniqueId)))) &&
				   (gachaManager.GiftboxIsActive(box.UniqueId) ||
					(!gachaManager.GiftboxIsActive(box.UniqueId) && gachaManager.PendingGiftboxes.ContainsKey(box.UniqueId))))
			{
				// Complete boxes are held back and appended after the loop, so they sort after
				// incomplete ones. For example, dictionary order A (complete), B, C (complete)
				// gives the list B, A, C.
				if (gachaManager.IsGiftboxComplete(box.UniqueId))
				{
					lockedGiftboxes.Add(box);
				}
				else
				{
					giftboxList.Add(box);
					if (placedCharacter.FlashScene == null)
					{
						// SetAvatar is called only while placedCharacter has no FlashScene.
						SetAvatar(box.UniqueId);
					}
				}
			}
		}

		foreach (GachaDataManager.Giftbox box in lockedGiftboxes)
		{
			giftboxList.Add(box);
			if (placedCharacter.FlashScene == null)
			{
				SetAvatar(box.UniqueId);
			}
		}

		// Asks the scroller to redraw from the rebuilt giftboxList.
		scroller.RefreshContainer();
	}

	protected override void HandleUICloseEvent(string openingScreen = "")
	{
		// Opening GiftSelect shuts this screen down without Close, so the icon cache is kept and
		// OnReturnToGame is not invoked.
		if (openingScreen != "GiftSelect")
		{
			Close();
		}
		else
		{
			BottomHUD.UpdateOkButton(false);

			Shutdown();
		}
	}

	public override void AndroidClose()
	{
		Close();
	}

	#region gtScrollRectItemCreator implementation

	public int GetCount()
	{
		return giftboxList.Count;
	}

	public Vector2 GetItemSize(int index)
	{
		// Manually get size of itemPrefab's rectTransform
		Vector2 size = giftboxPrefab.GetComponent<RectTransform>().rect.size;
		// Decrement height by a constant if box is complete
		if (index < giftboxList.Count && gachaManager.IsGiftboxComplete(giftboxList[index].UniqueId) && !gachaManager.PendingGiftboxes.ContainsKey(giftboxList[index].UniqueId))
		{
			// Only complete, non-pending boxes are shortened. For example, a prefab height of 300
			// with an extra height of 80 gives a 220 row; an index past the list keeps the full
			// prefab size.
			size.y -= giftboxPrefab.GetExtraHeightForComplete();
		}
		return size;
	}

	public string GetItemIdentifier(int index)
	{
		return giftboxUIItem;
	}

	public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
	{
		// An index past the list leaves the pooled item unchanged.
		if(index >= giftboxList.Count)
		{
			return;
		}

		GiftboxUI giftboxUI = item.GetComponent<GiftboxUI>();
		// The box is looked up again by id in the manager's data rather than taken from the list
		// entry.
		GachaDataManager.Giftbox giftbox = gachaManager.Data.Giftboxes[giftboxList[index].UniqueId];

		giftboxUI.Init(giftbox.UniqueId, gachaManager, OnGiftboxSelected, index);

		// Pooled rows are reused, so each row must set or clear its selection visuals. For the
		// selected row, the returned objects are stored so OnGiftboxSelected can hide them later.
		if (lastSelectedIndex == index)
		{
			lastSelectedCircle = giftboxUI.SetSelectedCircle(true);
			lastSelectedPointer = giftboxUI.SetSelectedPointer(true);
			lastSelectedIndex = index;
		}
		else
		{
			giftboxUI.SetSelectedCircle(false);
			giftboxUI.SetSelectedPointer(false);
		}

		giftboxUI.AddItemsFromGiftbox(giftbox);
	}

	#endregion

	private void Close()
	{
		if (iconCache != null)
		{
			iconCache.ClearCache();
		}

		if (gachaManager != null && gachaManager.OnReturnToGame != null)
		{
			gachaManager.OnReturnToGame();
		}
		BottomHUD.UpdateOkButton(false);
		Shutdown();
	}

	/// <summary>
	/// Places the player character and equips each item in the box's outfit for the player's sex,
	/// then applies the customizations. It returns early while the game is loading or if no
	/// character can be placed. A missing store item, scene or customization is logged and only
	/// that item is skipped.
	/// </summary>
	private void SetAvatar(string giftboxId)
	{
		if (GameManager.Instance.IsLoading)
		{
			return;
		}

		// Do gtComponent stuff, but check against null because it could be the first time in their use
		if (gachaManager == null)
		{
			gachaManager = GameManager.Instance.GetGtComponent<GachaManager>();
		}
		if (player == null)
		{
			player = GameManager.Instance.GetGtComponent<Player>();
		}
		if (custEngine == null)
		{
			custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		}

		if (placedCharacter == null)
		{
			gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - placedCharacter is null.");
			return;
		}

		CustomizationHandler custHandler = placedCharacter.PlacePlayerCharacter(false);

		if (custHandler == null)
		{
			gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - custHandler is null.");
			return;
		}

		// Set previous so callback doesn't recall custom avy toggles
		previousGiftbox = giftboxId;

		// Get customizationList for the current avy
		GachaDataManager.AvatarOutfit avatarOutfit = gachaManager.Data.AvatarOutfits[giftboxId];

		// Defaults to empty, so a null outfit equips nothing but still applies the existing
		// customizations below.
		List<string> customizationList = new List<string>();

		// If there is no avyCust picked for an item, set it to empty
		if (avatarOutfit != null)
		{
			if (player.Sex == Player.SexType.girl)
			{
				customizationList = avatarOutfit.ItemsGirl;
			}
			else
			{
				customizationList = avatarOutfit.ItemsBoy;
			}
		}

		foreach (string customizationId in customizationList)
		{
			// Each id is resolved for the player's sex, and the store item's name then finds the
			// matching Customization in the avatar's flash scene data.
			StoreItem storeItem = custEngine.GetStoreItem(player.Sex, customizationId);
			if (storeItem != null)
			{
				gtFlashScene flashScene = player.GetAvatarFlashScene();
				if (flashScene != null)
				{
					gtFlashSceneData sceneData = flashScene.GetSceneData();
					if (sceneData != null)
					{
						Customization avyCustomization = sceneData.GetCustomization(storeItem.Name);
						if (avyCustomization != null)
						{
							custEngine.EquipCustomization(custHandler, avyCustomization, storeItem, false);
						}
						else
						{
							gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - could not find customization.");
						}
					}
					else
					{
						gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - flashSceneData is null.");
					}
				}
				else
				{
					gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - flashScene is null.");
				}
			}
			else
			{
				gtCrittercism.LogHandledException("GachaScreen.SetAvatar() - storeItem could not be found.");
			}
		}

		// Update customizations so skin tones and such refreshes
		placedCharacter.ApplyCustomizations(custHandler);
	}

	// Callback used by GiftboxUI
	private void OnGiftboxSelected(string giftboxId, int listIndex, GameObject selectCircle, GameObject pointer)
	{
		// Because SetAvatar sets previousGiftbox only after its early checks pass, a selection
		// that returned early is retried when the same box is picked again.
		if (giftboxId != previousGiftbox)
		{
			SetAvatar(giftboxId);

			// Hide previous selection visuals, update the others
			if (lastSelectedCircle != null)
			{
				lastSelectedCircle.SetActive(false);
			}
			if (lastSelectedPointer != null)
			{
				lastSelectedPointer.SetActive(false);
			}
			// Stored so that ConfigureItem redraws this row as selected when its pooled item is
			// recycled.
			lastSelectedIndex = listIndex;
			lastSelectedCircle = selectCircle;
			lastSelectedPointer = pointer;
		}
	}

}
