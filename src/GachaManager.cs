/*
 * Tracks giftbox (gacha) state and hands out gifts: per-giftbox progress, unopened box counts, a
 * rolled but unclaimed gift, and gifter timers. OnAwake parses the CSV tables into Data.
 * OnPostLoadInit then fetches managers, creates the progress dictionary and Gifter, and restores
 * or creates the save file. The first scene change outside player select reconciles saved progress
 * with the data tables. Gifts are then chosen by priority queue or weighted roll, swapped for
 * replacements when a unique item is already owned, and applied by ProgressGift. Every save
 * trigger serializes the state back through OnSaveTriggered.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using UnityEngine;

public class GachaManager : gtComponent
{
	/// <summary>
	/// Public suffixes for building icon asset names from a base giftbox or item icon name.
	/// </summary>
	public const string IconTopExtension = "_top";
	public const string IconBottomExtension = "_bottom";
	public const string IconBackingExtension = "_bg";
	public const string IconDropExtension = "_drop";
	public const string IconMiniExtension = "_currency";

	/// <summary>
	/// Version written into the save metadata, both for a new save in SetupSaveData and for a
	/// loaded one in LoadSavedData.
	/// </summary>
	private const int currentSaveVersion = 1;
	private const string fileName = "GachaManager";
	/// <summary>
	/// Section keys in this manager's save file. ProgressValueKey, CompleteItemsKey and
	/// CollectedPrioItemsKey name fields inside each per-giftbox entry. ItemIdKey, GiftboxIdKey and
	/// PositionKey name fields of the saved pending item.
	/// </summary>
	private const string ProgressSaveKey = "giftboxProgress";
	private const string ProgressValueKey = "giftboxProgressValue";
	private const string PendingItemKey = "pendingItem";
	private const string ItemIdKey = "itemId";
	private const string GiftboxIdKey = "giftboxId";
	private const string PositionKey = "position";
	private const string CompleteItemsKey = "completeItems";
	private const string CollectedPrioItemsKey = "collectedPriorityItems";
	private const string GifterPrevGiftKey = "gifterPreviousGiftTime";
	private const string PendingBoxesKey = "pendingGiftboxes";

	/// <summary>
	/// Variable name set by UnlockSelfieSticker; for example, a sticker icon "cat" becomes
	/// "gacha_cat".
	/// </summary>
	private const string StickerUnlockVarFormat = "gacha_{0}";

	/// <summary>
	/// AwardClothingItem and UnlockSelfieSticker subscribe one-shot handlers here, and each handler
	/// unsubscribes itself when run. They remove before adding, so each handler is subscribed at
	/// most once however many rewards arrive.
	/// </summary>
	public delegate void ReturnToGame();
	public ReturnToGame OnReturnToGame;

	[SerializeField]
	private TextAsset giftboxesCSV;

	[SerializeField]
	private TextAsset avatarOutfitsCSV;

	/// <summary>
	/// Set in OnPostLoadInit. player.Sex filters clothing throughout the class, so most methods
	/// assume that init has already run.
	/// </summary>
	private Player player;
	private SaveGameManager saveGameManager;
	private SaveFile saveData;

	/// <summary>
	/// Data is built in OnAwake. Gifter and CurrentGiftboxProgress are created in OnPostLoadInit,
	/// and CurrentGiftboxProgress is replaced wholesale when a save is loaded.
	/// </summary>
	public GachaDataManager Data { get; private set; }
	public GachaGifter Gifter { get; private set; }
	public Dictionary<string, GiftboxProgress> CurrentGiftboxProgress { get; private set; }

	/// <summary>
	/// Ensures the reconciliation in OnPostSceneChange runs once per instance.
	/// </summary>
	private bool loaded = false;
	/// <summary>
	/// The gift chosen by GetRandomGift's weighted roll but not yet claimed. OpenGiftbox clears it,
	/// and it is saved so OnPostSceneChange can reopen the selection screen after a restart.
	/// </summary>
	private PendingItem pendingItem;
	/// <summary>
	/// Giftbox id to number of unopened boxes. UnlockGiftbox adds to it, OpenGiftbox subtracts one
	/// and drops the key at zero.
	/// </summary>
	private Dictionary<string, int> pendingGiftboxes = new Dictionary<string, int>();
	public Dictionary<string, int> PendingGiftboxes
	{
		get { return pendingGiftboxes; }
		private set { pendingGiftboxes = value; }
	}

	public Dictionary<string, string> EquippedCustomizations { get; private set; }

	/// <summary>
	/// Every lookup in this class reads Data.Giftboxes, so the tables are parsed here, first.
	/// </summary>
	protected override void OnAwake()
	{
		Data = new GachaDataManager();
		Data.LoadData(giftboxesCSV, avatarOutfitsCSV);
	}

	/// <summary>
	/// On the first scene other than player select, every giftbox in Data gets a progress entry.
	/// Its collected map covers every sticker and every clothing item of the player's sex. It
	/// relies on OnPostLoadInit having set player and CurrentGiftboxProgress.
	/// </summary>
	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		base.OnPostSceneChange(sceneData);

		if (sceneData.SceneName != "PlayerSelect")
		{
			if (!loaded)
			{
				loaded = true;

				// iterate through each giftbox
				foreach (GachaDataManager.Giftbox giftbox in Data.Giftboxes.Values)
				{
					// check to see if this giftbox already needs a current progress save
					if (!CurrentGiftboxProgress.ContainsKey(giftbox.UniqueId))
					{
						// New giftboxes start at progress 0 with every eligible item false. Cash,
						// gems and other types never enter the map, so IsGiftboxComplete only
						// weighs stickers and matching clothing.
						Dictionary<string, bool> itemIsCollected = new Dictionary<string, bool>();

						// add an entry, defaulted to false, for each
						foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftbox.UniqueId].GiftboxItems.Values)
						{
							if (item.ItemType == GachaDataManager.ItemType.Sticker || (item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex == player.Sex))
							{
								itemIsCollected[item.ItemId] = false;
							}
						}

						CurrentGiftboxProgress[giftbox.UniqueId] = new GiftboxProgress(0, itemIsCollected);
					}
					// otherwise, update the existing save with any new items that need to be appended
					else
					{
						// For a saved entry, only item ids missing from the map are added, so
						// items added to the tables after the save appear without touching saved
						// flags.
						foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftbox.UniqueId].GiftboxItems.Values)
						{
							if (!CurrentGiftboxProgress[giftbox.UniqueId].ItemIsCollected.ContainsKey(item.ItemId) &&
								(item.ItemType == GachaDataManager.ItemType.Sticker || (item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex == player.Sex)))
							{
								bool isCollected = false;
								// Example: saved progress 12 and a newly added clothing item with
								// threshold 10 is awarded at once, with a popup, and stored true.
								// With threshold 15 it is stored false, and ProgressGift awards it
								// once progress reaches 15. New stickers always start false.
								if (CurrentGiftboxProgress[giftbox.UniqueId].Progress >= item.Threshold && item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex == player.Sex)
								{
									// progress already passed this new clothing item's threshold, so show it as won
									AwardClothingItem(item);
									GameManager.Instance.GetGtComponent<PopupManager>().PopupEventReward(item);
									isCollected = true;
								}
								CurrentGiftboxProgress[giftbox.UniqueId].ItemIsCollected[item.ItemId] = isCollected;
							}
						}
					}
				}

				// check to see if there's a saved pending item
				if (pendingItem != null)
				{
					// Reopens gift selection with the saved roll so a gift chosen before the app
					// closed can still be claimed.
					GiftSelectScreen.OpenScreenData data = new GiftSelectScreen.OpenScreenData(pendingItem.GiftboxId, pendingItem);
					GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("GiftSelect", data);
				}
			}
		}
	}

	/// <summary>
	/// The order matters. player and saveGameManager must be set, and CurrentGiftboxProgress and
	/// Gifter created, before LoadSavedData, which replaces the progress dictionary and fills
	/// Gifter's times. A missing save, or one LoadSavedData rejects, falls back to a fresh
	/// SetupSaveData.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		player = GameManager.Instance.GetGtComponent<Player>();
		saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

		CurrentGiftboxProgress = new Dictionary<string, GiftboxProgress>();

		Gifter = new GachaGifter(this);

		// load saved data
		var loadedData = (Dictionary<string, object>)saveGameManager.GetSaveData(fileName);
		if (loadedData != null)
		{
			if (!LoadSavedData(loadedData))
			{
				SetupSaveData();
			}
		}
		else
		{
			SetupSaveData();
		}

		// From here on, every highest-level save trigger serializes this manager's state through
		// OnSaveTriggered.
		saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	// Update is called once per frame
	private void Update()
	{
		// Don't tick the clock down while we're still syncing it
		if (GameManager.Instance.SyncingTimeWithServer) return;

		// Gifter exists only after OnPostLoadInit, so before that Update only performs the sync
		// check.
		if (Gifter != null)
		{
			// check active giftboxes if one is overdue
			Gifter.UpdateGiftTime();
		}
	}

	/// <summary>
	/// Adds amount unopened boxes for a known giftbox and saves at once; unknown ids are only
	/// logged. Example: two calls with the default amount leave PendingGiftboxes[id] at 2.
	/// </summary>
	public void UnlockGiftbox(string giftboxId, int amount = 1)
	{
		if (Data.Giftboxes.ContainsKey(giftboxId))
		{
			if (PendingGiftboxes.ContainsKey(giftboxId))
			{
				PendingGiftboxes[giftboxId] += amount;
			}
			else
			{
				PendingGiftboxes.Add(giftboxId, amount);
			}

			saveGameManager.TriggerSave(true);
		}
		else
		{
			gtLogger.LogWarning("Attempted to add a giftbox id: {0} that doesn't exist in Giftboxes to pending giftboxes", giftboxId);
		}
	}
	
	/// <summary>
	/// Consumes one pending box if there is one. In every case it clears pendingItem and triggers a
	/// save, even for an id with no pending boxes.
	/// </summary>
	public void OpenGiftbox(string giftboxId)
	{
		if (PendingGiftboxes.ContainsKey(giftboxId))
		{
			PendingGiftboxes[giftboxId]--;

			// A stored previous-gift time of uint.MaxValue is overwritten with the current seconds
			// since 1970 when a box of that giftbox is opened.
			if (Gifter != null && Gifter.PreviousGiftTimes.ContainsKey(giftboxId) && Gifter.PreviousGiftTimes[giftboxId] == uint.MaxValue)
			{
				Gifter.PreviousGiftTimes[giftboxId] = gtTime.SecondsSince1970();
			}

			if (PendingGiftboxes[giftboxId] <= 0)
			{
				PendingGiftboxes.Remove(giftboxId);
			}
		}

		pendingItem = null;

		saveGameManager.TriggerSave(true);
	}

	/// <summary>
	/// Linear search across all giftboxes. It returns the first match in dictionary enumeration
	/// order, or null if no giftbox holds the id.
	/// </summary>
	public GachaDataManager.GiftboxItem GetGiftboxItem(string itemId)
	{
		foreach (GachaDataManager.Giftbox giftbox in Data.Giftboxes.Values)
		{
			if (giftbox.GiftboxItems.ContainsKey(itemId))
			{
				return giftbox.GiftboxItems[itemId];
			}
		}

		return null;
	}

	/// <summary>
	/// True when no tracked item is still false; an empty map counts as complete. It indexes
	/// CurrentGiftboxProgress directly, so the giftbox must already have a progress entry.
	/// </summary>
	public bool IsGiftboxComplete(string giftboxId)
	{
		return !CurrentGiftboxProgress[giftboxId].ItemIsCollected.ContainsValue(false);
	}

	/// <summary>
	/// highest ends as the largest item threshold, or 0 when there are no positive thresholds.
	/// Example: thresholds 5, 10 and 20 give highest 20, and the method returns true once progress
	/// is at least 20.
	/// </summary>
	public bool IsGiftboxProgressComplete(string giftboxId, out int highest)
	{
		highest = 0;
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.Threshold > highest)
			{
				highest = item.Threshold;
			}
		}
		
		if (CurrentGiftboxProgress[giftboxId].Progress >= highest)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first uncollected clothing item of the player's sex whose threshold is above
	/// current progress, in enumeration order, which need not be the lowest threshold. Returns null
	/// for an unknown giftbox or when nothing qualifies.
	/// </summary>
	public GachaDataManager.GiftboxItem GetNextItem(string giftboxId)
	{
		if (CurrentGiftboxProgress.ContainsKey(giftboxId) && Data.Giftboxes.ContainsKey(giftboxId))
		{
			GiftboxProgress progress = CurrentGiftboxProgress[giftboxId];
			int highestPassed = CurrentGiftboxProgress[giftboxId].Progress;

			foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
			{
				if (item.ItemType == GachaDataManager.ItemType.Clothing &&
					item.Sex == player.Sex &&
					progress.ItemIsCollected.ContainsKey(item.ItemId) &&
					!progress.ItemIsCollected[item.ItemId] &&
					item.Threshold > highestPassed)
				{
					return item;
				}
			}
		}

		return null;
	}

	// checks to see if all the clothing items of a giftbox are accounted for
	// should be called after progress check to ensure that all clothing items are counted for.
	public bool AreProgressItemsUnlocked(string giftboxId)
	{
		// An unknown giftbox reports false. A matching clothing item missing from the map counts
		// as locked, the same as one stored false.
		if (!Data.Giftboxes.ContainsKey(giftboxId))
		{
			return false;
		}

		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			if (item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex == player.Sex)
			{
				if (!(CurrentGiftboxProgress[giftboxId].ItemIsCollected.ContainsKey(item.ItemId) && CurrentGiftboxProgress[giftboxId].ItemIsCollected[item.ItemId]))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Builds the queue that GetRandomGift drains. It takes items with non-zero RewardPriority that
	/// are not ignored and not yet given out as priority items.
	/// </summary>
	public Queue<string> GetPrioritizedItems(string giftboxId)
	{
		Queue<string> sortedItems = new Queue<string>();
		List<string> rewardPriorityItems = new List<string>();

		int highestPossibleProgress;
		bool progressComplete = IsGiftboxProgressComplete(giftboxId, out highestPossibleProgress);

		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
		{
			// progressComplete is passed as noReplace, so once every threshold is reached,
			// collected unique items are left out even when they have a replacement.
			if (!IsItemIgnored(item, progressComplete) && item.RewardPriority != 0 && !CurrentGiftboxProgress[giftboxId].CollectedPriorityItems.Contains(item.ItemId))
			{
				rewardPriorityItems.Add(item.ItemId);
			}
		}

		// Sort list by reward priority
		rewardPriorityItems.Sort(delegate(string x, string y) { return Data.Giftboxes[giftboxId].GiftboxItems[x].RewardPriority.CompareTo(Data.Giftboxes[giftboxId].GiftboxItems[y].RewardPriority); });

		// Set up Queue
		foreach (string item in rewardPriorityItems)
		{
			sortedItems.Enqueue(item);
		}

		return sortedItems;
	}

	/// <summary>
	/// Callers pass the same queue by ref on each call, so each priority item is offered once.
	/// totalWeight must equal the summed Weight of the items IsItemIgnored lets through; if it is
	/// larger, a roll can pass every item and the method returns null.
	/// </summary>
	public GachaDataManager.GiftboxItem GetRandomGift(string giftboxId, int position, ref int totalWeight, ref Queue<string> prioritizedItems, ref string usedItemId)
	{
		GachaDataManager.Giftbox giftbox = Data.Giftboxes[giftboxId];
		int highestPossibleProgress;
		bool progressComplete = IsGiftboxProgressComplete(giftboxId, out highestPossibleProgress);

		// if we have prioritized items, cycle through those first looking for a suitable item to return
		while (prioritizedItems.Count > 0)
		{
			// get the next priority item
			usedItemId = prioritizedItems.Dequeue();
			GachaDataManager.GiftboxItem item = giftbox.GiftboxItems[usedItemId];

			// check to see if it's ignored
			if (IsItemIgnored(item, progressComplete))
			{
				continue;
			}

			// add the item Id to the list of collected priority items for the giftbox
			CurrentGiftboxProgress[giftboxId].CollectedPriorityItems.Add(usedItemId);
			
			// check to see if there's a replacement for the item
			item = CheckForReplacement(item);
			
			// return the items
			return item;
		}

		// prioritized items have been looked at and/or we don't have any, so perform Gacha as expected
		float random = UnityEngine.Random.Range(0f, 100f);
		// Weighted roll: running weight totals are scaled to 0–100 and compared with random.
		// Example: eligible weights 10, 30 and 60 with totalWeight 100 give cut-offs 10, 40 and
		// 100, so a roll of 37.5 picks the second item.
		int lastPossibleValue = 0;
		foreach (GachaDataManager.GiftboxItem item in giftbox.GiftboxItems.Values)
		{
			GachaDataManager.GiftboxItem currentItem = item;

			// figure out if we should skip this item
			if (IsItemIgnored(currentItem, progressComplete))
			{
				continue;
			}

			lastPossibleValue += currentItem.Weight;

			if (random <= (((float)lastPossibleValue / (float)totalWeight) * 100f))
			{
				// usedItemId keeps the rolled item's own id even when a replacement is returned,
				// so GetRevealGift can exclude the original.
				usedItemId = currentItem.ItemId;

				// check to see if there's a replacement for the item
				currentItem = CheckForReplacement(currentItem);
				
				// save the pending item
				pendingItem = new PendingItem(currentItem.ItemId, currentItem.GiftboxId, position);

				return currentItem;
			}
		}

		return null;
	}

	/// <summary>
	/// With null or empty lists, it builds per-category state from the giftbox's three
	/// RevealCategories counts. It takes one slot from usedItemId's category and leaves usedItemId
	/// out of the candidates. Later calls reuse the ref arrays. Each pick lowers that category's
	/// remaining count, removes the item from its list and subtracts its weight, so a reveal shows
	/// no item twice.
	/// </summary>
	public GachaDataManager.GiftboxItem GetRevealGift(
		string giftboxId,
		bool giftboxProgressComplete,
		ref string usedItemId,
		ref int[] revealCategoriesRemaining,
		ref List<GachaDataManager.GiftboxItem>[] revealCategoryLists,
		ref int[] totalWeights)
	{
		// check for passed in lists
		if (revealCategoryLists == null || revealCategoryLists.Length <= 0)
		{
			// setup local variables
			revealCategoriesRemaining = new int[] { Data.Giftboxes[giftboxId].RevealCategories[0], Data.Giftboxes[giftboxId].RevealCategories[1], Data.Giftboxes[giftboxId].RevealCategories[2] };
			// RevealCategory is 1-based while the arrays are 0-based; an item in category 2
			// decrements index 1.
			revealCategoriesRemaining[Data.Giftboxes[giftboxId].GiftboxItems[usedItemId].RevealCategory - 1]--;
			totalWeights = new int[3];
			revealCategoryLists = new List<GachaDataManager.GiftboxItem>[3] {
				new List<GachaDataManager.GiftboxItem>(),
				new List<GachaDataManager.GiftboxItem>(),
				new List<GachaDataManager.GiftboxItem>()
			};

			// iterate through items and separate them by their categories
			foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
			{
				// Items with a RevealCategory outside 1–3 match no case and never appear in a
				// reveal.
				if (usedItemId != item.ItemId && !IsItemIgnored(item, giftboxProgressComplete))
				{
					switch (item.RevealCategory)
					{
						case 1:
							revealCategoryLists[0].Add(item);
							totalWeights[0] += item.Weight;
							break;

						case 2:
							revealCategoryLists[1].Add(item);
							totalWeights[1] += item.Weight;
							break;

						case 3:
							revealCategoryLists[2].Add(item);
							totalWeights[2] += item.Weight;
							break;
					}
				}
			}
		}

		// create a list of available categories
		List<int> availableCategories = new List<int>();
		// Only categories with slots left are counted; the count bounds the random offset below.
		for (int i = 0; i < revealCategoriesRemaining.Length; i++)
		{
			if (revealCategoriesRemaining[i] > 0)
			{
				availableCategories.Add(i);
			}
		}

		// select a random category
		int category = UnityEngine.Random.Range(0, availableCategories.Count);

		// if we still have some kind of bad state, find the first available category
		int firstAvailableCategory = 0;
		for (int i = 0; i < revealCategoriesRemaining.Length; i++)
		{
			if (revealCategoriesRemaining[i] > 0)
			{
				firstAvailableCategory = i;
				break;
			}
		}
		// The random offset is added to the first category with slots left, then stepped past
		// empty ones. Example: remaining {2, 0, 1} gives two available, offset 0 or 1, first
		// available 0; offset 1 lands on index 1, which is zero, so the loop moves on to index 2.
		category += firstAvailableCategory;

		// finally if the category is 0, we need to move forward until we find one above zero
		while (revealCategoriesRemaining[category] == 0)
		{
			category++;
		}

		// check to see if we have an empty page (meaning it wasn't configured right)
		if (revealCategoryLists[category].Count <= 0)
		{
			// If the chosen category has no candidates, index 1 (reveal category 2) is used
			// instead.
			category = 1;
		}

		// get random value
		float random = UnityEngine.Random.Range(0f, 100f);
		int lastPossibleValue = 0;

		// select random item from the chosen category list
		foreach (GachaDataManager.GiftboxItem item in revealCategoryLists[category])
		{
			GachaDataManager.GiftboxItem currentItem = item;
			lastPossibleValue += currentItem.Weight;

			if (random <= (((float)lastPossibleValue / (float)totalWeights[category]) * 100f))
			{
				// The ref state is updated before returning so the next call sees the pick already
				// consumed.
				revealCategoriesRemaining[category]--;
				revealCategoryLists[category].Remove(currentItem);
				totalWeights[category] -= currentItem.Weight;

				currentItem = CheckForReplacement(currentItem);
				
				return currentItem;
			}
		}

		return null;
	}

	/// <summary>
	/// An item is ignored when any of these holds. It is clothing for the other sex. It is a
	/// collected non-reusable item that has no replacement, or noReplace is set. It is a sticker
	/// sharing the icon of the giftbox's progress sticker once all matching clothing is collected,
	/// which covers that sticker itself. It is event currency while no event is running.
	/// </summary>
	public bool IsItemIgnored(GachaDataManager.GiftboxItem item, bool noReplace = false)
	{
		if ((item.ItemType == GachaDataManager.ItemType.Clothing && item.Sex != player.Sex) || // clothing item for the wrong sex
			(!item.IsReusable && CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected.ContainsKey(item.ItemId) && CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected[item.ItemId] && // unique item we already have
			(String.IsNullOrEmpty(item.Replacement) || noReplace)) ||
			(item.ItemType == GachaDataManager.ItemType.Sticker && item.ItemIcon == Data.Giftboxes[item.GiftboxId].GiftboxItems[GetStickerId(item.GiftboxId)].ItemIcon && AreProgressItemsUnlocked(item.GiftboxId)) || // if we have all of the clothing items from the normal sticker, don't allow the repeat sticker
			(item.ItemType == GachaDataManager.ItemType.EventCurrency && GameManager.Instance.GetGtComponent<PromoManager>().CurrentEvent == null) // don't give event currency if we don't have an event
		)
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Swaps only a collected, non-reusable item whose Replacement id exists in the same giftbox.
	/// It goes one level deep; a replacement's own Replacement is not followed.
	/// </summary>
	public GachaDataManager.GiftboxItem CheckForReplacement(GachaDataManager.GiftboxItem item)
	{
		if (!item.IsReusable && CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected.ContainsKey(item.ItemId) && CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected[item.ItemId] &&
			!String.IsNullOrEmpty(item.Replacement) && Data.Giftboxes[item.GiftboxId].GiftboxItems.ContainsKey(item.Replacement))
		{
			return Data.Giftboxes[item.GiftboxId].GiftboxItems[item.Replacement];
		}

		return item;
	}

	/// <summary>
	/// Reverse lookup of CheckForReplacement: the first item in the same giftbox naming this id as
	/// its Replacement whose Sex equals the player's. The Sex test applies whatever the item type;
	/// returns null if none matches.
	/// </summary>
	public GachaDataManager.GiftboxItem GetOriginalItem(GachaDataManager.GiftboxItem replacementItem)
	{
		foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[replacementItem.GiftboxId].GiftboxItems.Values)
		{
			if (item.Replacement == replacementItem.ItemId && item.Sex == player.Sex)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// The progress sticker is taken as the first sticker with a positive Quantity. It returns
	/// String.Empty, with a warning, for an unknown giftbox or when there is none.
	/// </summary>
	public string GetStickerId(string giftboxId)
	{
		if (Data.Giftboxes.ContainsKey(giftboxId))
		{
			foreach (GachaDataManager.GiftboxItem item in Data.Giftboxes[giftboxId].GiftboxItems.Values)
			{
				if (item.ItemType == GachaDataManager.ItemType.Sticker && item.Quantity > 0)
				{
					return item.ItemId;
				}
			}
		}

		gtLogger.LogWarning("No sticker found with giftbox id: {0}", giftboxId);
		return String.Empty;
	}

	/// <summary>
	/// Start and end are seconds since 1970, with 0 meaning no bound on that side, and both bounds
	/// are exclusive. Example: StartTime 0 and EndTime 1000 is active only while now is below 1000.
	/// </summary>
	public bool GiftboxIsActive(string giftboxId)
	{
		GachaDataManager.Giftbox giftbox = null;
		if (Data.Giftboxes.ContainsKey(giftboxId))
		{
			giftbox = Data.Giftboxes[giftboxId];
		}
		
		if (giftbox == null)
		{
			return false;
		}

		uint now = gtTime.SecondsSince1970();
		if ((giftbox.StartTime == 0 && giftbox.EndTime == 0) ||
			(giftbox.StartTime == 0 && now < giftbox.EndTime) ||
			(giftbox.StartTime < now && giftbox.EndTime == 0) ||
			(giftbox.StartTime < now && now < giftbox.EndTime))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Static, so it fetches its own managers and does nothing if any of them or itemIcon is null.
	/// With an avatar scene and a store item, it draws the store icon, tinted with the equipped
	/// colour of its colour category. It falls back to the default icon named iconName when there
	/// is no store item or no avatar scene. It draws nothing if the scene lacks the item's
	/// customization.
	/// </summary>
	public static void SetGiftboxIcon(CustItemIcon itemIcon, string itemId, string iconName = "", gtFlashScene characterFlashScene = null)
	{
		// get references to relevant managers
		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		Player player = GameManager.Instance.GetGtComponent<Player>();
		CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();

		if (itemIcon != null && customizationEngine != null && player != null && iconCache != null)
		{
			if (characterFlashScene == null)
			{
				characterFlashScene = player.GetAvatarFlashScene();
			}

			if (characterFlashScene)
			{
				StoreItem storeItem = customizationEngine.GetStoreItem(player.Sex, itemId);

				if (storeItem != null)
				{
					var cust = characterFlashScene.GetSceneData().GetCustomization(storeItem.Name);

					if (cust != null)
					{
						// A default Color with all components zero is passed when the item has no
						// colour category or nothing is equipped in it.
						Color equippedColour = new Color();
						string colourCategory = storeItem.ColourCategory;
						if (!string.IsNullOrEmpty(colourCategory) && player.CustomizationHandler.EquippedColours.ContainsKey(colourCategory))
						{
							equippedColour = customizationEngine.GetStoreColourItem(colourCategory, player.CustomizationHandler.EquippedColours[colourCategory]).Colour;
						}

						itemIcon.SetUpStoreIcon(storeItem, cust, equippedColour);
					}
				}
				else if (!string.IsNullOrEmpty(iconName))
				{
					itemIcon.SetUpDefaultIcon(iconName);
				}
			}
			else if (!string.IsNullOrEmpty(iconName))
			{
				itemIcon.SetUpDefaultIcon(iconName);
			}
		}
	}

	/// <summary>
	/// Claims a gift: OpenGiftbox consumes a pending box, clears pendingItem and saves, then the
	/// reward is applied by item type and saved again. Item types without a case only get the box
	/// consumed.
	/// </summary>
	public void ProgressGift(GachaDataManager.GiftboxItem item, int amount = 0, GiftboxOpenUI.GiftCollected giftCollectedCallback = null)
	{
		OpenGiftbox(item.GiftboxId);

		switch (item.ItemType)
		{
			// progress
			case GachaDataManager.ItemType.Sticker:
				// mark all sticker items as collected for the giftbox
				foreach (var giftboxItem in Data.Giftboxes[item.GiftboxId].GiftboxItems.Values)
				{
					// Every sticker sharing this icon is marked collected, so duplicate entries of
					// one sheet count as owned together.
					if (giftboxItem.ItemType == GachaDataManager.ItemType.Sticker && giftboxItem.ItemIcon == item.ItemIcon)
					{
						CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected[giftboxItem.ItemId] = true;
					}
				}

				// An amount of 0 falls back to the item's Quantity.
				if (amount == 0)
				{
					amount = item.Quantity;
				}

				// if the amount is 0, then this was a sticker sheet with no progress instead of one with progress
				if (amount > 0)
				{
					// update the progress
					CurrentGiftboxProgress[item.GiftboxId].Progress += amount;

					// check to see if we've gotten the first sticker
					if (CurrentGiftboxProgress[item.GiftboxId].Progress == amount)
					{
						UnlockSelfieSticker(item.ItemIcon);
					}

					// check to see if there's any clothing to unlock as a result of this increase
					foreach (GachaDataManager.GiftboxItem giftboxItem in Data.Giftboxes[item.GiftboxId].GiftboxItems.Values)
					{
						// Awards every not yet collected clothing item of the player's sex whose
						// threshold is now reached. Example: progress 8 rising to 13 with
						// thresholds 10 and 15 awards only the first, with a popup.
						if (giftboxItem.ItemType == GachaDataManager.ItemType.Clothing && giftboxItem.Sex == player.Sex
							&& (!CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected.ContainsKey(giftboxItem.ItemId)
									|| !CurrentGiftboxProgress[item.GiftboxId].ItemIsCollected[giftboxItem.ItemId])
							&& giftboxItem.Threshold <= CurrentGiftboxProgress[item.GiftboxId].Progress)
						{
							AwardClothingItem(giftboxItem);
							ShowClothingPopup(giftboxItem, giftCollectedCallback);
						}
					}
				}
				else
				{
					UnlockSelfieSticker(item.ItemIcon);
				}
				break;

			case GachaDataManager.ItemType.Clothing:
				// Clothing won directly is marked collected and unlocked without the popup used on
				// the threshold path.
				AwardClothingItem(item);
				CustomizationHandler custHandler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
				if (custHandler != null && !string.IsNullOrEmpty(item.ItemId))
				{
					custHandler.UnlockItem(new string[] { item.ItemId });
				}
				break;

			// awards
			case GachaDataManager.ItemType.Cash:
				// Cash and gems are also reported to analytics as a giftbox currency source, with
				// the codes "sc" and "hc".
				player.Data.IncrementValue("cash", item.Quantity);

				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(item.Quantity, "sc", "Game", "Giftbox", null);

				break;

			case GachaDataManager.ItemType.Energy:
				player.Data.AdjustValue("energy", item.Quantity, true);
				break;

			case GachaDataManager.ItemType.Gems:
				player.Data.IncrementValue("gems", item.Quantity);

				GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(item.Quantity, "hc", "Game", "Giftbox", null);

				break;

			case GachaDataManager.ItemType.EventCurrency:
				GameManager.Instance.GetGtComponent<PromoManager>().RewardActiveEventPromoProgress(item.Quantity);
				break;
		}

		saveGameManager.TriggerSave(true);
	}

	/// <summary>
	/// Makes the sticker selectable by setting its gacha variable to 1, shows its callout and
	/// breadcrumbs, and defers the "new selfie" notification until OnReturnToGame is invoked.
	/// </summary>
	private void UnlockSelfieSticker(string stickerName)
	{
		string stickerVar = String.Format(StickerUnlockVarFormat, stickerName);

		// set the Gacha_{stickerName} var to 1, telling Styx to include the sticker in the list of all available stickers to choose from
		GameManager.Instance.GetGtComponent<VariableTable>().SetValue(stickerVar, 1);

		// temporarily set the callout for the selfie button as visible
		GameManager.Instance.GetGtComponent<UIManager>().EnableCalloutVisibility(stickerName, true);

		// mark breadcrumbs
		GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Selfie", stickerName);

		// show a notification
		OnReturnToGame -= ShowNewStickerNotification;
		OnReturnToGame += ShowNewStickerNotification;
	}

	/// <summary>
	/// Sets the collected flag even if the item had no entry in the map. Saving is left to the
	/// caller, as ProgressGift and OnPostSceneChange do through later saves.
	/// </summary>
	private void AwardClothingItem(GachaDataManager.GiftboxItem clothingItem)
	{
		// mark the item as collected in our progress data
		CurrentGiftboxProgress[clothingItem.GiftboxId].ItemIsCollected[clothingItem.ItemId] = true;

		// make the item available to the player
		CustomizationHandler custHandler = GameManager.Instance.GetGtComponent<Player>().CustomizationHandler;
		if (custHandler != null && !string.IsNullOrEmpty(clothingItem.ItemId))
		{
			custHandler.UnlockItem(new string[] { clothingItem.ItemId });
		}

		// mark breadcrumbs
		UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		if (uiManager != null)
		{
			uiManager.ActivateBreadCrumbCallouts("Customization", clothingItem.ItemId);
		}

		// show a notification
		OnReturnToGame -= ShowNewCustNotification;
		OnReturnToGame += ShowNewCustNotification;
	}

	private void ShowClothingPopup(GachaDataManager.GiftboxItem clothingItem, GiftboxOpenUI.GiftCollected giftCollectedCallback = null)
	{
		// popup window displaying clothing item won
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (popupManager != null)
		{
			popupManager.PopupEventReward(clothingItem, giftCollectedCallback);
		}
	}

	/// <summary>
	/// Runs once and unsubscribes itself, so the notification appears only on the next return to
	/// game.
	/// </summary>
	private void ShowNewCustNotification()
	{
		// Show the new item now if this wasn't from Styx
		CustomizationEngine custEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
		if (custEngine != null)
		{
			custEngine.ShowNewCustNotification();
		}

		OnReturnToGame -= ShowNewCustNotification;
	}

	/// <summary>
	/// The "new_selfie" key is queued only if not already queued, so repeated stickers do not stack
	/// notifications.
	/// </summary>
	private void ShowNewStickerNotification()
	{
		// Show the new "Selfie" callout now
		NotificationTray notificationTray = GameManager.Instance.GetGtComponent<NotificationTray>();
		string notificationKey = "new_selfie";
		if (notificationTray != null && !notificationTray.IsQueued(notificationKey))
		{
			notificationTray.QueueItem(notificationKey);
		}

		// remove self from return to game delegate callback
		OnReturnToGame -= ShowNewStickerNotification;
	}

	/// <summary>
	/// Turns progress into plain dictionaries and arrays for the save system. The collected map is
	/// stored as the same dictionary; the priority set is copied into a string array.
	/// </summary>
	private Dictionary<string, object> SerializedGiftboxProgress()
	{
		var serializedProgress = new Dictionary<string, object>();
		foreach (var pair in CurrentGiftboxProgress)
		{
			Dictionary<string, object> serializedEntry = new Dictionary<string, object>();
			serializedEntry[ProgressValueKey] = pair.Value.Progress;
			serializedEntry[CompleteItemsKey] = pair.Value.ItemIsCollected;

			// collected priority items are serialized as an array of item ids
			string[] priorityItems = new string[pair.Value.CollectedPriorityItems.Count];
			int index = 0;
			foreach (string itemId in pair.Value.CollectedPriorityItems)
			{
				priorityItems[index] = itemId;
				index++;
			}
			serializedEntry[CollectedPrioItemsKey] = priorityItems;

			serializedProgress[pair.Key] = serializedEntry;
		}
		return serializedProgress;
	}

	/// <summary>
	/// Reverses SerializedGiftboxProgress. An entry that is not a dictionary, or whose collected
	/// map is missing or empty, is dropped entirely; OnPostSceneChange then recreates it at
	/// progress 0 for any giftbox still in Data.
	/// </summary>
	private Dictionary<string, GiftboxProgress> DeserializedGiftboxProgress(Dictionary<string, object> serializedGiftboxProgress)
	{
		var result = new Dictionary<string, GiftboxProgress>();
		foreach (var pair in serializedGiftboxProgress)
		{
			var serializedEntry = pair.Value as Dictionary<string, object>;
			if (serializedEntry == null)
			{
				continue;
			}

			int progress = 0;
			object progValue = null;
			if (serializedEntry.TryGetValue(ProgressValueKey, out progValue))
			{
				try
				{
					// Only a FormatException is caught, and the progress then becomes 0.
					progress = Convert.ToInt32(progValue);
				}
				catch (FormatException e)
				{
					gtCrittercism.LogHandledException(e);
					progress = 0;
				}
			}

			var serializedItems = new Dictionary<string, object>();
			object itemValue = null;
			if (serializedEntry.TryGetValue(CompleteItemsKey, out itemValue))
			{
				serializedItems = itemValue as Dictionary<string, object>;
			}

			if (serializedItems == null || serializedItems.Count <= 0)
			{
				continue;
			}

			var itemIsCollected = new Dictionary<string, bool>();
			foreach (var itemKeyValue in serializedItems)
			{
				// Saved values come back as objects, hence Convert.ToBoolean.
				bool isCollected = Convert.ToBoolean(itemKeyValue.Value);
				itemIsCollected[itemKeyValue.Key] = isCollected;
			}

			// collected priority items are serialized as an array of item ids - just deserialize back to a hashset
			var collectedPriorityItems = new HashSet<string>();
			object prioItemValue = null;
			if (serializedEntry.TryGetValue(CollectedPrioItemsKey, out prioItemValue))
			{
				// Read as a non-generic IEnumerable, so any collection type holding the ids is
				// accepted, with each element cast to string.
				foreach (string itemId in prioItemValue as System.Collections.IEnumerable)
				{
					collectedPriorityItems.Add(itemId);
				}
			}

			var giftboxProgress = new GiftboxProgress(progress, itemIsCollected, collectedPriorityItems);
			result[pair.Key] = giftboxProgress;
		}
		return result;
	}

	/// <summary>
	/// Starts a fresh save file at currentSaveVersion holding the progress dictionary and, if
	/// Gifter exists, its previous-gift times. Pending boxes and the pending item are added later
	/// by UpdateSaveData when they first have content.
	/// </summary>
	private void SetupSaveData()
	{
		saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion));

		saveData.AddToSave(ProgressSaveKey, CurrentGiftboxProgress);

		if (Gifter != null)
		{
			saveData.AddToSave(GifterPrevGiftKey, Gifter.PreviousGiftTimes);
		}
	}

	/// <summary>
	/// Returns false without a META entry. Otherwise the progress section is cast directly, so a
	/// save with META is expected to contain it.
	/// </summary>
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Saves without a META entry are rejected; OnPostLoadInit then sets up new save data.
		if (loadedData.ContainsKey("META"))
		{
			saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion), loadedData);

			CurrentGiftboxProgress = DeserializedGiftboxProgress((Dictionary<string, object>)loadedData[ProgressSaveKey]);

			if (loadedData.ContainsKey(PendingBoxesKey))
			{
				Dictionary<string, object> pending = (Dictionary<string, object>)loadedData[PendingBoxesKey];
				foreach (KeyValuePair<string, object> box in pending)
				{
					// Counts are stored as objects and converted with Convert.ToInt32. Add assumes
					// PendingGiftboxes is still empty, as it is when this runs from
					// OnPostLoadInit.
					PendingGiftboxes.Add((string)box.Key, Convert.ToInt32(box.Value));
				}
			}

			if (loadedData.ContainsKey(PendingItemKey))
			{
				Dictionary<string, object> pending = (Dictionary<string, object>)loadedData[PendingItemKey];
				if (pending.ContainsKey(ItemIdKey) && pending.ContainsKey(GiftboxIdKey) && pending.ContainsKey(PositionKey))
				{
					pendingItem = new PendingItem(Convert.ToString(pending[ItemIdKey]), Convert.ToString(pending[GiftboxIdKey]), Convert.ToInt32(pending[PositionKey]));
				}
			}

			if (Gifter != null)
			{
				// This local hides the saveData field; it is Gifter's own PreviousGiftTimes
				// dictionary, filled here and then handed back through Init.
				var saveData = Gifter.PreviousGiftTimes;

				// Populate giftbox progress timers
				if (loadedData.ContainsKey(GifterPrevGiftKey))
				{
					var loadedTimes = loadedData[GifterPrevGiftKey] as Dictionary<string, object>;
					if (loadedTimes != null)
					{
						foreach (var entry in loadedTimes)
						{
							uint time = 0;
							try
							{
								time = Convert.ToUInt32(entry.Value);
							}
							catch (Exception e)
							{
								gtLogger.LogError("Gacha", "Cannot convert object to uint! Message = {0}", e.Message);
							}

							// Only accept time if it's non-zero
							if (!string.IsNullOrEmpty(entry.Key) && time != 0)
							{
								saveData[entry.Key] = time;
							}
						}
					}
				}

				Gifter.Init(saveData);
			}

			return true;
		}
		return false;
	}

	/// <summary>
	/// Pushes live state into saveData before finalizing. The pending boxes and pending item
	/// sections are added the first time they have content and updated on every save. With no
	/// pending item an empty dictionary is written, which LoadSavedData ignores because the three
	/// required keys are absent.
	/// </summary>
	private void UpdateSaveData()
	{
		if (saveData != null)
		{
			saveData.UpdateInSave(ProgressSaveKey, SerializedGiftboxProgress(), false);

			if (PendingGiftboxes.Count > 0 && saveData.GetFromSave(PendingBoxesKey) == null)
			{
				saveData.AddToSave(PendingBoxesKey, PendingGiftboxes);
			}

			saveData.UpdateInSave(PendingBoxesKey, PendingGiftboxes, false);

			Dictionary<string, object> pending = new Dictionary<string, object>();
			if (pendingItem != null)
			{
				pending[ItemIdKey] = pendingItem.ItemId;
				pending[GiftboxIdKey] = pendingItem.GiftboxId;
				pending[PositionKey] = pendingItem.Position;

				if (saveData.GetFromSave(PendingItemKey) == null)
				{
					saveData.AddToSave(PendingItemKey, pending);
				}
			}

			saveData.UpdateInSave(PendingItemKey, pending, false);

			if (Gifter != null)
			{
				saveData.UpdateInSave(GifterPrevGiftKey, Gifter.PreviousGiftTimes, false);
			}
		}
	}
	
	/// <summary>
	/// Save-trigger handler. It refreshes saveData, reads Dirty before DoFinalize, and registers
	/// the finalized data under the given bucket. It logs a warning and returns false when saveData
	/// was never created or finalizing fails.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		UpdateSaveData();

		if (saveData != null)
		{
			bool isDirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, isDirty);
				return true;
			}
		}

		gtLogger.LogWarning(fileName, "Failed to finalize save data. Must not have loaded or set up save data yet.");
		return false;
	}
	
	/// <summary>
	/// Mutable per-giftbox state shared by reference between the manager and the save system.
	/// Progress is cumulative sticker quantity. ItemIsCollected holds stickers and clothing for the
	/// player's sex. CollectedPriorityItems holds priority items already given out.
	/// </summary>
	public class GiftboxProgress
	{
		private int progress;
		public int Progress
		{
			get { return progress; }
			set { progress = value; }
		}

		private Dictionary<string, bool> itemIsCollected = new Dictionary<string, bool>();
		public Dictionary<string, bool> ItemIsCollected
		{
			get { return itemIsCollected; }
			set { itemIsCollected = value; }
		}

		private HashSet<string> collectedPriorityItems = new HashSet<string>();
		public HashSet<string> CollectedPriorityItems
		{
			get { return collectedPriorityItems; }
			set { collectedPriorityItems = value; }
		}

		/// <summary>
		/// A null collectedPriorityItems keeps the empty set from the field initializer;
		/// itemIsCollected is kept as the same dictionary that was passed in.
		/// </summary>
		public GiftboxProgress(int progress, Dictionary<string, bool> itemIsCollected, HashSet<string> collectedPriorityItems = null)
		{
			Progress = progress;
			ItemIsCollected = itemIsCollected;
			if (collectedPriorityItems != null)
			{
				CollectedPriorityItems = collectedPriorityItems;
			}
		}
	}

	/// <summary>
	/// Read-only record of a rolled gift and the position value passed to GetRandomGift, saved so
	/// gift selection can resume after a restart.
	/// </summary>
	public class PendingItem
	{
		public string ItemId { get; private set; }
		public string GiftboxId { get; private set; }
		public int Position { get; private set; }

		public PendingItem(string itemId, string giftboxId, int position)
		{
			ItemId = itemId;
			GiftboxId = giftboxId;
			Position = position;
		}
	}
}
