/*
 * Keeps a saved queue of pending in-app purchases and gifts, and hands them out once the player
 * reaches a location that is not a UI screen. The queue and remove methods change the in-memory
 * lists, rewrite both lists into save data and then ask the save manager to save. Awake creates
 * the empty lists, Start fills them from saved data or sets up fresh save data, and OnPostLoadInit
 * fetches the managers that OnPostFadeIn uses. OnPostFadeIn walks the purchase list to validate,
 * consume, reward or drop each entry, then passes every queued gift to the gifting engine. When a
 * save is triggered, OnSaveTriggered finalizes and registers the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using IAP = pellaNo.IAP;
using GameSystems = pellaNo.GameSystems;

/// <summary>
/// One queued purchase. Only RewardStatus can change after construction, and only through Collect,
/// VerifyStatus and Wait.
/// </summary>
public class ClaimableIAP : IClaimable
{
	/// <summary>
	/// The caller picks the starting RewardStatus: QueueIAPProduct passes Verifying, and loading
	/// passes Collected or Waiting.
	/// </summary>
	public ClaimableIAP(string productId, string transactionId, string receipt, pellaNo.IAP.Status status,
		RewardClaimer.RewardStatus rewardStatus)
	{
		ProductId = productId;
		TransactionId = transactionId;
		Receipt = receipt;
		Status = status;
		RewardStatus = rewardStatus;
	}

	public RewardClaimer.RewardTypes RewardType
	{
		get
		{
			return RewardClaimer.RewardTypes.IAP;
		}
	}

	public string ProductId { get; private set; }
	public string TransactionId { get; private set; }
	public string Receipt { get; private set; }
	public IAP.Status Status { get; private set; }
	public RewardClaimer.RewardStatus RewardStatus { get; private set; }

	/// <summary>
	/// Called through CollectIAP. The new status reaches save data only when a later queue or
	/// remove call rewrites the list.
	/// </summary>
	public void Collect()
	{
		RewardStatus = RewardClaimer.RewardStatus.Collected;
	}

	/// <summary>
	/// Set by OnPostFadeIn right after ValidateGVS, so the same entry is not sent again on the next
	/// fade-in until Wait resets it.
	/// </summary>
	public void VerifyStatus()
	{
		RewardStatus = RewardClaimer.RewardStatus.Verifying;
	}

	/// <summary>
	/// Set through MarkIAPForWait. A Waiting entry is sent to ValidateGVS on the next fade-in where
	/// rewards are possible.
	/// </summary>
	public void Wait()
	{
		RewardStatus = RewardClaimer.RewardStatus.Waiting;
	}
}

/// <summary>
/// Item gift stored in giftClaimList under its hash. The Items list is kept as given and is written
/// to save data as that same list object.
/// </summary>
public class ClaimableItemGift : IClaimable
{
	public ClaimableItemGift(List<string> items, string friendId, string message)
	{
		Items = items;
		FriendId = friendId;
		Message = message;
	}

	public RewardClaimer.RewardTypes RewardType
	{
		get { return RewardClaimer.RewardTypes.ItemGift; }
	}

	public List<string> Items { get; private set; }
	public string FriendId { get; private set; }
	public string Message { get; private set; }
}

/// <summary>
/// Currency gift stored in giftClaimList under its hash, with no validation of Amount.
/// </summary>
public class ClaimableCurrencyGift : IClaimable
{
	public ClaimableCurrencyGift(string currencyType, int amount, string message)
	{
		CurrencyType = currencyType;
		Amount = amount;
		Message = message;
	}

	public RewardClaimer.RewardTypes RewardType
	{
		get
		{
			return RewardClaimer.RewardTypes.CurrencyGift;
		}
	}

	public string CurrencyType { get; private set; }
	public int Amount { get; private set; }
	public string Message { get; private set; }
}

public class RewardClaimer : gtComponent
{
	/// <summary>
	/// Only Collected stays distinct across a reload. A saved Verifying or Waiting entry loads as
	/// Waiting, so its validation is tried again.
	/// </summary>
	public enum RewardStatus
	{
		Waiting,
		Verifying,
		Collected
	}

	public enum RewardTypes
	{
		IAP,
		ItemGift,
		CurrencyGift
	}

	/// <summary>
	/// Used as the save-data name, the metadata name and the log tag in OnSaveTriggered.
	/// </summary>
	private const string filename = "RewardClaimer";

	private const string iapListKey = "iapList";
	private const string giftListKey = "giftList";

	private const string productIdKey = "productId";
	private const string transIdKey = "transactionId";
	private const string receiptKey = "receipt";
	private const string statusKey = "status";
	/// <summary>
	/// Holds the full RewardStatus name, not a boolean.
	/// </summary>
	private const string collectedKey = "isCollected";

	private const string itemsKey = "items";
	private const string friendIdKey = "friendId";
	private const string hashKey = "hash";
	private const string messageKey = "message";

	private const string currencyTypeKey = "currencyType";
	private const string amountKey = "amount";

	private const string rewardTypeKey = "rewardType";

	/// <summary>
	/// Kept in queue order. Nothing rejects a second entry with the same product and transaction
	/// ids.
	/// </summary>
	private List<ClaimableIAP> iapClaimList;
	/// <summary>
	/// Keyed by gift hash, so gifts are delivered and written to save data in key order. QueueGift
	/// rejects duplicate hashes.
	/// </summary>
	private SortedList<string, IClaimable> giftClaimList;

	/// <summary>
	/// Both managers are set in OnPostLoadInit, and OnPostFadeIn relies on them being set.
	/// </summary>
	private IAPManager iapManager;
	private GiftingEngine giftingEngine;
	private SaveGameManager saveManager;
	/// <summary>
	/// Stays null until Start, which is why UpdateSaveData and OnSaveTriggered check it first.
	/// </summary>
	private SaveFile saveData;

	/// <summary>
	/// Adds the entry without a duplicate check and starts it at Verifying. While the kill switch
	/// is off, OnPostFadeIn will not validate it until MarkIAPForWait moves it to Waiting. While
	/// the switch is on, the next fade-in rewards it directly.
	/// </summary>
	public void QueueIAPProduct(string productId, string transactionId, string receipt, pellaNo.IAP.Status status)
	{
		gtLogger.Log("Queuing iap product");

		ClaimableIAP iap = new ClaimableIAP(productId, transactionId, receipt, status, RewardStatus.Verifying);
		iapClaimList.Add(iap);
		gtCrittercism.LeaveBreadcrumb(
			string.Format(
				"IAP Queued. ProductId: {0} TransId {1}",
				productId,
				transactionId
			)
			, new object[0]
		);

		// Rewrites save data before triggering the save, so the saved copy includes the new entry.
		UpdateSaveData();
		saveManager.TriggerSave(true, true, false);
	}

	/// <summary>
	/// A second gift with a hash already queued is logged and dropped, and the first one is kept
	/// unchanged.
	/// </summary>
	public void QueueGift(List<string> items, string friendId, string message, string hash)
	{
		if (giftClaimList.ContainsKey(hash))
		{
			gtCrittercism.LogHandledException("Recieved a gift with a duplicate hash.");
			return;
		}

		ClaimableItemGift giftItem = new ClaimableItemGift(items, friendId, message);
		giftClaimList.Add(hash, giftItem);
		gtCrittercism.LeaveBreadcrumb(
			string.Format(
				"Item Gift Queued. Hash: {0}",
				hash
			)
			, new object[0]
		);

		UpdateSaveData();
		saveManager.TriggerSave(true, true, false);
	}

	/// <summary>
	/// Same duplicate rule as the item overload, applied to currency gifts.
	/// </summary>
	public void QueueGift(string currencyType, int amount, string message, string hash)
	{
		if (giftClaimList.ContainsKey(hash))
		{
			gtCrittercism.LogHandledException("Recieved a gift with a duplicate hash.");
		}
		else
		{
			ClaimableCurrencyGift giftItem = new ClaimableCurrencyGift(currencyType, amount, message);
			giftClaimList.Add(hash, giftItem);
			gtCrittercism.LeaveBreadcrumb(
				string.Format(
					"Currency Gift Queued. Hash: {0}",
					hash
				)
				, new object[0]
			);

			UpdateSaveData();
			saveManager.TriggerSave(true, true, false);
		}
	}

	/// <summary>
	/// False when there is no current location or when that location is flagged as a UI screen;
	/// true otherwise.
	/// </summary>
	public bool CanGiveRewards()
	{
		bool areRewardsPossible = true;

		if (GameSystems.gtLocation.CurrentLocation == null
			|| (GameSystems.gtLocation.CurrentLocation != null && GameSystems.gtLocation.CurrentLocation.Data.isUIScreen))
		{
			areRewardsPossible = false;
		}

		return areRewardsPossible;
	}

	/// <summary>
	/// Marks every matching entry, not just the first. No save is triggered here.
	/// </summary>
	public void MarkIAPForWait(string productId, string transactionId)
	{
		foreach (ClaimableIAP iap in iapClaimList)
		{
			if (iap.ProductId == productId && iap.TransactionId == transactionId)
			{
				iap.Wait();
			}
		}
	}

	/// <summary>
	/// Scans the whole list, so only the last matching entry is removed. For example, two matches
	/// at indexes 1 and 3 leave index 1 in place. Save data is rewritten and a save triggered even
	/// when nothing matched.
	/// </summary>
	public void RemoveIAP(string productId, string transactionId)
	{
		int iapIndex = -1;
		for (int i = 0; i < iapClaimList.Count; ++i)
		{
			ClaimableIAP iap = iapClaimList[i];
			if (iap.ProductId == productId && iap.TransactionId == transactionId)
			{
				iapIndex = i;
			}
		}

		if (iapIndex != -1)
		{
			iapClaimList.RemoveAt(iapIndex);
			gtCrittercism.LeaveBreadcrumb(
				string.Format(
					"IAP removed from list. ProductId: {0} TransId: {1}",
					productId,
					transactionId
				)
				, new object[0]
			);
		}

		UpdateSaveData();
		saveManager.TriggerSave(true, false, false);
	}

	/// <summary>
	/// SortedList.Remove returns false for a missing hash instead of throwing, so the breadcrumb
	/// and save still happen.
	/// </summary>
	public void RemoveGift(string hash)
	{
		giftClaimList.Remove(hash);
		gtCrittercism.LeaveBreadcrumb(
			string.Format(
				"Gift removed from list. Hash: {0}",
				hash
			)
			, new object[0]
		);

		UpdateSaveData();
		saveManager.TriggerSave(true, true, false);
	}

	/// <summary>
	/// Builds a debug text of every queued purchase with its reward status.
	/// </summary>
	public string PrintIAPs()
	{
		if (iapClaimList == null || iapClaimList.Count <= 0)
		{
			return "No IAPs in queue";
		}
		else
		{
			string result = string.Format("Printing {0} IAPs:\n", iapClaimList.Count);

			foreach (ClaimableIAP iap in iapClaimList)
			{
				result += string.Format("ProductId:\n{0}\nTransactionId\n{1}\nStatus\n{2}\n",
					iap.ProductId,	iap.TransactionId, iap.RewardStatus);
			}

			return result;
		}
	}

	/// <summary>
	/// Lists only the hashes, not the gift contents.
	/// </summary>
	public string PrintGifts()
	{
		if (giftClaimList == null || giftClaimList.Count <= 0)
		{
			return "No gifts in queue";
		}
		else
		{
			string result = string.Format("Printing {0} gifts:\n", giftClaimList.Count);

			foreach (KeyValuePair<string, IClaimable> gift in giftClaimList)
			{
				result += string.Format("Hash:\n{0}\n", gift.Key);
			}

			return result;
		}
	}

	/// <summary>
	/// The lists must exist before Start, because loading appends into them.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		iapClaimList = new List<ClaimableIAP>();
		giftClaimList = new SortedList<string, IClaimable>();
	}

	/// <summary>
	/// Loaded data that is null or lacks the META key is replaced by fresh empty save data, and the
	/// lists stay empty. The save callback is hooked up after either branch.
	/// </summary>
	void Start()
	{
		saveManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = (Dictionary<string, object>)saveManager.GetSaveData(filename);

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

		saveManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}

	/// <summary>
	/// Fetches the managers that OnPostFadeIn and the purchase flow call into.
	/// </summary>
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		iapManager = GameManager.Instance.GetGtComponent<IAPManager>();
		giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();
	}

	/// <summary>
	/// Runs after every scene fade-in and does nothing unless CanGiveRewards allows it.
	/// </summary>
	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		base.OnPostFadeIn(sceneData);

		if (CanGiveRewards())
		{
			VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();

			int index = 0;

			// Uses an index because entries are removed in place. For [A,B,C], removing A at index
			// 0 skips the increment through continue, so B, now at index 0, is checked next.
			while (iapClaimList.Count > 0 && index < iapClaimList.Count)
			{
				ClaimableIAP iap = iapClaimList[index];

				// Kill switch off: Collected entries have their receipt consumed. Purchased
				// entries, or ones whose product variable is 0, are validated only while Waiting.
				// Anything else is dropped.
				if (!KillSwitchManager.IsKilled("zenmetor_gvs"))
				{
					if (iap.RewardStatus == RewardStatus.Collected)
					{
						iapManager.ConsumeGVSReceipt(iap.ProductId, iap.TransactionId, iap.Receipt);
					}
					else if (iap.Status == IAP.Status.Purchased || variableTable.GetValue(iap.ProductId) == 0)
					{
						// Skips entries still Verifying, so a validation already in flight is not
						// sent twice.
						if (iap.RewardStatus == RewardStatus.Waiting)
						{
							iapManager.ValidateGVS(iap.ProductId, iap.TransactionId, iap.Receipt, iap.Status);
							iap.VerifyStatus();
						}
					}
					else // This is a status that would happen if somehow the server rewarded us and we still tried to claim it, which shouldn't happen, so remove it.
					{
						iapClaimList.RemoveAt(index);
						continue;
					}
				}
				else
				{
					// Kill switch on: Waiting and Verifying are treated alike, and any eligible
					// entry that is not Collected is validated and rewarded right away. Removals
					// in this loop are not saved until a later queue or remove call rewrites the
					// list.
					if (iap.RewardStatus != RewardStatus.Collected && (iap.Status == IAP.Status.Purchased || variableTable.GetValue(iap.ProductId) == 0))
					{
						iapManager.ValidateReceipt(iap.TransactionId, iap.Receipt, iap.Status);

						// A product id that is unknown is logged, and the entry stays queued to be
						// tried again on the next fade-in.
						IAPProduct product = iapManager.GetIAPProduct(iap.ProductId);
						if (product != null)
						{
							iapManager.RewardIAP(product, iap.TransactionId, iap.Receipt);
						}
						else
						{
							string message = string.Format("IAP not found with id: {0}", iap.ProductId);
							gtLogger.LogError(message);
							gtCrittercism.LogHandledException(message);
						}
					}
					else // This is a status that would happen if somehow the server rewarded us and we still tried to claim it, which shouldn't happen, so remove it.
					{
						iapClaimList.RemoveAt(index);
						continue;
					}
				}

				++index;
			}

			// Every queued gift is passed on each time this runs. This loop removes nothing, so a
			// gift stays queued until RemoveGift is called with its hash.
			foreach (KeyValuePair<string, IClaimable> claimableGiftPair in giftClaimList)
			{
				switch (claimableGiftPair.Value.RewardType)
				{
					case RewardTypes.ItemGift:
						ClaimableItemGift giftItem = (ClaimableItemGift)claimableGiftPair.Value;
						if (giftItem != null)
						{
							giftingEngine.OnItemGiftReceived(giftItem.Items.ToArray(), giftItem.FriendId, claimableGiftPair.Key, giftItem.Message);
						}

						break;
					case RewardTypes.CurrencyGift:
						ClaimableCurrencyGift giftCurrency = (ClaimableCurrencyGift)claimableGiftPair.Value;
						if (giftCurrency != null)
						{
							// Each currency gift gets a header picked at random from the list
							// found under the hashed key.
							string header = GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem("popup_text:gift_generic_title".Hash());
							giftingEngine.OnCurrencyGiftReceived(giftCurrency.CurrencyType, giftCurrency.Amount, header, giftCurrency.Message, claimableGiftPair.Key);
						}

						break;
				}
			}
		}
	}

	/// <summary>
	/// Checks entries in queue order and returns the first one matching the product. While the kill
	/// switch is on, the transaction id is ignored. On failure it logs an error and returns false
	/// with an empty receipt.
	/// </summary>
	public bool CanRewardIAP(string productId, string transactionId, out string receipt)
	{
		if (CanGiveRewards())
		{
			foreach (ClaimableIAP iap in iapClaimList)
			{
				if (iap.ProductId == productId)
				{
					if (KillSwitchManager.IsKilled("zenmetor_gvs") || iap.TransactionId == transactionId)
					{
						receipt = iap.Receipt;
						return true;
					}
				}
			}
		}

		gtLogger.LogError("IAP", "Cannot reward IAP");
		receipt = string.Empty;
		return false;
	}

	/// <summary>
	/// Marks every matching entry as Collected without triggering a save.
	/// </summary>
	public void CollectIAP(string productId, string transactionId)
	{
		foreach (ClaimableIAP iap in iapClaimList)
		{
			if (iap.ProductId == productId && iap.TransactionId == transactionId)
			{
				iap.Collect();
			}
		}
	}

	#region Save Data

	/// <summary>
	/// Each entry becomes a dictionary of strings, with both enums stored by name, so loading can
	/// parse them back with Enum.Parse.
	/// </summary>
	private List<Dictionary<string, object>> SerializedIAPList()
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		foreach (ClaimableIAP iap in iapClaimList)
		{
			Dictionary<string, object> serializedIap = new Dictionary<string, object>();
			serializedIap.Add(productIdKey, iap.ProductId);
			serializedIap.Add(transIdKey, iap.TransactionId);
			serializedIap.Add(receiptKey, iap.Receipt);
			serializedIap.Add(statusKey, iap.Status.ToString());
			serializedIap.Add(collectedKey, iap.RewardStatus.ToString());
			list.Add(serializedIap);
		}

		return list;
	}

	/// <summary>
	/// Missing keys fall back to empty strings, Purchased and Waiting. An unknown enum name throws
	/// inside the try. The exception is logged, entries already added stay, and the rest of the
	/// list is skipped.
	/// </summary>
	private void DeserializeIAPList(object iapSaveData)
	{
		try
		{
			IEnumerable list = iapSaveData as IEnumerable;
			if (list != null)
			{
				foreach (object item in list)
				{
					Dictionary<string, object> itemAsDict = item as Dictionary<string, object>;
					if (itemAsDict != null)
					{
						string productId = string.Empty;
						string transactionId = string.Empty;
						string receipt = string.Empty;
						IAP.Status status = IAP.Status.Purchased;
						RewardStatus collected = RewardStatus.Waiting;

						if (itemAsDict.ContainsKey(productIdKey))
						{
							productId = Convert.ToString(itemAsDict[productIdKey]);
						}

						if (itemAsDict.ContainsKey(transIdKey))
						{
							transactionId = Convert.ToString(itemAsDict[transIdKey]);
						}

						if (itemAsDict.ContainsKey(receiptKey))
						{
							receipt = Convert.ToString(itemAsDict[receiptKey]);
						}

						if (itemAsDict.ContainsKey(statusKey))
						{
							status = (IAP.Status)Enum.Parse(typeof(IAP.Status), Convert.ToString(itemAsDict[statusKey]));
						}

						if (itemAsDict.ContainsKey(collectedKey))
						{
							collected = (RewardStatus)Enum.Parse(typeof(RewardStatus), Convert.ToString(itemAsDict[collectedKey]));
						}

						// Example: an entry saved as Verifying comes back as Waiting, so the next
						// fade-in sends it to validation again.
						ClaimableIAP deserializedIAP = new ClaimableIAP(productId, transactionId, receipt, status, collected == RewardStatus.Collected ? RewardStatus.Collected : RewardStatus.Waiting);

						iapClaimList.Add(deserializedIAP);
					}
				}
			}
		}
		catch (Exception e)
		{
			gtCrittercism.LogHandledException(e);
		}
	}

	/// <summary>
	/// Produces a dictionary keyed by gift hash. Each value holds the reward type name plus the
	/// fields for that type.
	/// </summary>
	private Dictionary<string, object> SerializedGiftList()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		foreach (KeyValuePair<string, IClaimable> gift in giftClaimList)
		{
			Dictionary<string, object> serializedGift = new Dictionary<string, object>();
			serializedGift.Add(rewardTypeKey, gift.Value.RewardType.ToString());

			switch (gift.Value.RewardType)
			{
				case RewardTypes.ItemGift:
					ClaimableItemGift itemGift = (ClaimableItemGift)gift.Value;
					if (itemGift != null)
					{
						serializedGift.Add(itemsKey, itemGift.Items);
						serializedGift.Add(friendIdKey, itemGift.FriendId);
						serializedGift.Add(messageKey, itemGift.Message);
					}

					break;
				case RewardTypes.CurrencyGift:
					ClaimableCurrencyGift currencyGift = (ClaimableCurrencyGift)gift.Value;
					if (currencyGift != null)
					{
						serializedGift.Add(currencyTypeKey, currencyGift.CurrencyType);
						serializedGift.Add(amountKey, currencyGift.Amount);
						serializedGift.Add(messageKey, currencyGift.Message);
					}

					break;
			}

			dict.Add(gift.Key, serializedGift);
		}

		return dict;
	}

	/// <summary>
	/// A gift with no type entry is read as an item gift. Any exception is logged, and gifts read
	/// before it stay in the list.
	/// </summary>
	private void DeserializeGiftList(object giftSaveData)
	{
		try
		{
			Dictionary<string, object> dictGifts = giftSaveData as Dictionary<string, object>;

			if (dictGifts != null)
			{
				foreach (KeyValuePair<string, object> pair in dictGifts)
				{
					string key = pair.Key;
					Dictionary<string, object> itemAsDict = pair.Value as Dictionary<string, object>;

					if (itemAsDict != null)
					{
						RewardTypes rewardType = RewardTypes.ItemGift;

						if (itemAsDict.ContainsKey(rewardTypeKey))
						{
							rewardType = (RewardTypes)Enum.Parse(typeof(RewardTypes), (string)itemAsDict[rewardTypeKey]);
						}

						switch (rewardType)
						{
							case RewardTypes.ItemGift:
								List<string> items = new List<string>();
								string friendId = string.Empty;
								string message = string.Empty;

								if (itemAsDict.ContainsKey(itemsKey))
								{
									// Expects the loaded items as a List<object>. An element that
									// is not a string is stored as null.
									List<object> itemsArray = itemAsDict[itemsKey] as List<object>;

									foreach (object item in itemsArray)
									{
										items.Add(item as string);
									}
								}

								if (itemAsDict.ContainsKey(friendIdKey))
								{
									friendId = Convert.ToString(itemAsDict[friendIdKey]);
								}

								if (itemAsDict.ContainsKey(messageKey))
								{
									message = Convert.ToString(itemAsDict[messageKey]);
								}

								ClaimableItemGift giftItem = new ClaimableItemGift(items, friendId, message);
								giftClaimList.Add(key, giftItem);
								break;
							case RewardTypes.CurrencyGift:
								string currencyType = string.Empty;
								int amount = 0;
								string currencyMessage = string.Empty;

								if (itemAsDict.ContainsKey(currencyTypeKey))
								{
									currencyType = Convert.ToString(itemAsDict[currencyTypeKey]);
								}

								if (itemAsDict.ContainsKey(amountKey))
								{
									// Convert.ToInt32 accepts the numeric type the loader
									// produced, such as a long or double, and not only an int.
									amount = Convert.ToInt32(itemAsDict[amountKey]);
								}

								if (itemAsDict.ContainsKey(messageKey))
								{
									currencyMessage = Convert.ToString(itemAsDict[messageKey]);
								}

								ClaimableCurrencyGift giftCurrency = new ClaimableCurrencyGift(currencyType, amount, currencyMessage);
								giftClaimList.Add(key, giftCurrency);
								break;
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			gtCrittercism.LogHandledException(e);
		}
	}

	/// <summary>
	/// Starts the save file with an empty list and an empty dictionary under the two keys, matching
	/// the shapes the serializers write.
	/// </summary>
	private void SetupSaveData()
	{
		saveData = new SaveFile(new SaveMetaData(filename, 1));

		saveData.AddToSave(iapListKey, new List<Dictionary<string, object>>());
		saveData.AddToSave(giftListKey, new Dictionary<string, object>());
	}

	/// <summary>
	/// Returns false only when the META key is missing, which sends Start to SetupSaveData. Missing
	/// list keys just leave the lists empty.
	/// </summary>
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		if (loadedData.ContainsKey("META"))
		{
			saveData = new SaveFile(new SaveMetaData(filename, 1), loadedData);

			if (loadedData.ContainsKey(iapListKey))
			{
				DeserializeIAPList(loadedData[iapListKey]);
			}

			if (loadedData.ContainsKey(giftListKey))
			{
				DeserializeGiftList(loadedData[giftListKey]);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Does nothing before Start has created saveData. Otherwise both lists are rewritten in full
	/// each time.
	/// </summary>
	private void UpdateSaveData()
	{
		if (saveData != null)
		{
			saveData.UpdateInSave(iapListKey, SerializedIAPList(), false);
			saveData.UpdateInSave(giftListKey, SerializedGiftList(), false);
		}
	}

	#endregion

	/// <summary>
	/// The dirty flag is read before DoFinalize and passed to RegisterSaveData. Returns false with
	/// a warning when saveData is null or finalizing fails.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if (saveData != null)
		{
			bool isDirty = saveData.Dirty;

			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, isDirty);
				return true;
			}
		}

		gtLogger.LogWarning(filename, "Failed to finalize save data. Must not have loaded or set up save data yet.");

		return false;
	}
}
