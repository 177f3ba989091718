using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// The local player: identity (id, auth code, IV, sex), the player values (cash, gems, xp, energy)
/// and level through PlayerData, the avatar and its customization, purchases of clothes and
/// colours, the travel subscription, random project offers and the gift message ids already
/// received. Everything but the identity (kept in PlayerPrefs by gtPlayer) is written to the
/// "Player" save file, the avatar customization to "PlayerCustomization".
/// </summary>
public class Player : gtPlayer
{
	public enum SexType
	{
		girl = 0,
		boy = 1,
		MALE = boy,
		Male = boy
	}

	/// <summary>
	/// The sex as analytics reports it; the values match SexType's.
	/// </summary>
	public enum PlayerSex
	{
		Male = SexType.boy
	}

	private const int currentSaveVersion = 1;
	private const string saveDataId = "Player";
	private const string customizationSaveDataId = "PlayerCustomization";

	private const string ValuesKey = "values";
	private const string LevelKey = "level";
	private const string NextEnergyKey = "next_energy_time";
	private const string SexKey = "sex";
	private const string CurrencyMessageIdsKey = "currency_message_ids";
	private const string NextOfferTimeKey = "next_offer_time";
	private const string EligibleRandomProjKey = "eligible_random_proj";
	private const string TravelExpiryKey = "travel_subscription_expiry";
	private const string TravelTrialUsedKey = "travel_trial_used";
	private const string DatesWithBoysKey = "dates_with_boys";
	private const string DatesWithGirlsKey = "dates_with_girls";
	private const string BreakupDecisionsKey = "breakup_decisions";

	/// <summary>
	/// Length of the travel subscription in seconds: 30 days, or 3 days for the trial, unless the
	/// remote constants "travel_subscription_seconds" / "travel_trial_seconds" say otherwise.
	/// </summary>
	private const uint DefaultTravelSubscriptionSeconds = 30 * 24 * 3600;
	private const uint DefaultTravelTrialSeconds = 3 * 24 * 3600;

	/// <summary>
	/// How many gift message ids are remembered (GiftingNetworkLayer trims to this many).
	/// </summary>
	private const int MaxCurrencyMessageIds = 50;

	private SexType sex = SexType.girl;
	private CustomizationHandler customizationHandler;
	private readonly Dictionary<SexType, CustomizationHandler> tempSexHandlers = new Dictionary<SexType, CustomizationHandler>();
	private CharacterFactory avatar;
	private PlayerFriendRecord friendRecord = new PlayerFriendRecord();

	private List<uint> currencyMessageIds = new List<uint>();
	private uint nextOfferTime;
	private bool eligableForRandomProj = true;
	private ProjectManager.ProjectDefinition assignedRandomProject;
	private uint travelSubscriptionExpiry;
	private bool travelTrialUsed;
	private int datesWithBoys;
	private int datesWithGirls;
	private int numBreakupDecisions;

	private SaveFile saveData;
	private SaveFile customizationSaveData;

	public new PlayerData Data
	{
		get { return playerData as PlayerData; }
	}

	public SexType Sex
	{
		get { return sex; }
		set
		{
			if (sex != value)
			{
				sex = value;
				UpdateSaveData();
			}
		}
	}

	/// <summary>
	/// The handler of the player's own avatar; during player select it follows the sex shown.
	/// </summary>
	public CustomizationHandler CustomizationHandler
	{
		get { return customizationHandler; }
		set { customizationHandler = value; }
	}

	/// <summary>
	/// The character factory showing the player in the current scene, or null.
	/// </summary>
	public CharacterFactory Avatar
	{
		get { return avatar; }
		set { avatar = value; }
	}

	/// <summary>
	/// The player as a friend entry: name, username, fame and customizations are read live.
	/// </summary>
	public Friend FriendRecord
	{
		get
		{
			RefreshFriendRecord();
			return friendRecord;
		}
	}

	public List<uint> CurrencyMessageIds
	{
		get { return currencyMessageIds; }
		set
		{
			currencyMessageIds = value ?? new List<uint>();
			while (currencyMessageIds.Count > MaxCurrencyMessageIds)
			{
				currencyMessageIds.RemoveAt(0);
			}
			UpdateSaveData();
		}
	}

	/// <summary>
	/// Time (seconds since 1970) from which a new random project may be offered.
	/// </summary>
	public uint NextOfferTime
	{
		get { return nextOfferTime; }
		set
		{
			nextOfferTime = value;
			UpdateSaveData();
		}
	}

	public bool EligableForRandomProj
	{
		get { return eligableForRandomProj; }
		set
		{
			eligableForRandomProj = value;
			UpdateSaveData();
		}
	}

	/// <summary>
	/// The random project currently offered; not saved, the quest made for it rebuilds it on load.
	/// </summary>
	public ProjectManager.ProjectDefinition AssignedRandomProject
	{
		get { return assignedRandomProject; }
		set { assignedRandomProject = value; }
	}

	/// <summary>
	/// Flagged by a receipt that failed verification.
	/// </summary>
	public bool IsCheater
	{
		get { return GetVar("is_cheater") == 1; }
	}

	/// <summary>
	/// Flagged by gems obtained from a forged source.
	/// </summary>
	public bool IsCheaterKGems
	{
		get { return GetVar("is_cheater_kgems") == 1; }
	}

	/// <summary>
	/// A cheater while the cheater rules are in force: the android_cheater kill switch lifts them.
	/// </summary>
	public bool IsFullCheater
	{
		get { return (IsCheater || IsCheaterKGems) && !KillSwitchManager.IsKilled(KillSwitchManager.ANDROID_CHEATER); }
	}

	/// <summary>
	/// True until the player has bought anything with real money.
	/// </summary>
	public bool IsNonPaying
	{
		get { return GetVar("has_purchased_iap") == 0; }
	}

	#region life cycle

	public override void OnPostLoadInit()
	{
		// gtPlayer.OnPostLoadInit would build a plain gtPlayerData; the game needs PlayerData.
		playerData = new PlayerData(levelUpTable);

		RestoreIdentity();

		if (Application.isPlaying)
		{
			SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
			Dictionary<string, object> loaded = sgm != null ? sgm.GetSaveData(saveDataId) as Dictionary<string, object> : null;
			if (loaded != null)
			{
				LoadSavedData(loaded);
			}
			else
			{
				gtLogger.LogWarning("player", "Did not find player save data. If this is not the first time launching the game, there may be a problem.");
				// A new player starts with the game's initial energy.
				Data.Energy = GameManager.Instance.playerInitialEnergyMax;
			}

			Dictionary<string, object> loadedCust = sgm != null ? sgm.GetSaveData(customizationSaveDataId) as Dictionary<string, object> : null;
			if (loadedCust != null)
			{
				customizationHandler = CustomizationHandler.CreateFromSaveData(sex, loadedCust, OnCustomizationSave);
			}

			SetUpSaveData();
			UpdateSaveData();
			if (customizationHandler != null)
			{
				OnCustomizationSave(customizationHandler);
			}

			Data.OnValueChange += OnPlayerValueChanged;
			Data.OnLevelPostPopup += OnLevelUpRewards;

			if (sgm != null)
			{
				sgm.OnGameSaveHighestTriggered += OnSaveTriggered;
			}
		}

		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable != null && Data != null)
		{
			varTable.SetValue("player_level", Data.CurrentLevel);
			varTable.SetValue("player_cash", Math.Max(0, Data.GetValue("cash")));
			varTable.SetValue("player_gems", Math.Max(0, Data.GetValue("gems")));
		}
	}

	public override void OnDestroy()
	{
		if (GameManager.Instance != null)
		{
			SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
			if (sgm != null)
			{
				sgm.OnGameSaveHighestTriggered -= OnSaveTriggered;
			}
		}
		if (Data != null)
		{
			Data.OnValueChange -= OnPlayerValueChanged;
			Data.OnLevelPostPopup -= OnLevelUpRewards;
		}
		base.OnDestroy();
	}

	#endregion

	#region identity

	/// <summary>
	/// Gives this install a player id, an auth code and an IV when it has none yet; a stored
	/// identity is kept.
	/// </summary>
	public void GeneratePlayerId()
	{
		RestoreIdentity();

		if (string.IsNullOrEmpty(PlayerId))
		{
			PlayerId = Guid.NewGuid().ToString("N");
		}
		if (string.IsNullOrEmpty(AuthCode))
		{
			AuthCode = Guid.NewGuid().ToString("N");
		}
		if (IV == null)
		{
			byte[] newIv = new byte[16];
			using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				rng.GetBytes(newIv);
			}
			IV = newIv;
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Reads the identity that gtPlayer keeps in PlayerPrefs back into the fields.
	/// </summary>
	private void RestoreIdentity()
	{
		if (string.IsNullOrEmpty(playerId) && PlayerPrefs.HasKey("player_id"))
		{
			playerId = PlayerPrefs.GetString("player_id");
		}
		if (string.IsNullOrEmpty(authCode) && PlayerPrefs.HasKey("auth_code"))
		{
			authCode = PlayerPrefs.GetString("auth_code");
		}
		if (iv == null && PlayerPrefs.HasKey("iv"))
		{
			try
			{
				string stored = PlayerPrefs.GetString("iv");
				if (!string.IsNullOrEmpty(stored))
				{
					iv = Convert.FromBase64String(stored);
				}
			}
			catch (FormatException)
			{
				gtLogger.LogError("player", "The stored IV is not valid Base64; a new one will be made.");
			}
		}
	}

	#endregion

	#region avatar and customization

	public void SetAvatar(CharacterFactory factory)
	{
		avatar = factory;
	}

	/// <summary>
	/// The flash scene that shows the player: the avatar in the scene, else the one the handler
	/// edits, else the character prefab of the player's sex.
	/// </summary>
	public gtFlashScene GetAvatarFlashScene()
	{
		if (avatar != null)
		{
			GameObject shown = avatar.DisplayedCharacter;
			if (shown != null)
			{
				gtFlashScene scene = shown.GetComponent<gtFlashScene>();
				if (scene != null)
				{
					return scene;
				}
			}
		}

		if (customizationHandler != null && customizationHandler.FlashScene != null)
		{
			return customizationHandler.FlashScene;
		}

		GameObject prefab = Resources.Load<GameObject>("Characters/" + (sex == SexType.boy ? "boy" : "girl"));
		return prefab != null ? prefab.GetComponent<gtFlashScene>() : null;
	}

	public gtFlashSceneData GetAvatarFlashSceneData()
	{
		gtFlashScene scene = GetAvatarFlashScene();
		return scene != null ? scene.GetSceneData() : null;
	}

	/// <summary>
	/// The player-select handler of a sex made earlier, or null.
	/// </summary>
	public CustomizationHandler GetTempSexHandler(SexType forSex)
	{
		CustomizationHandler handler;
		tempSexHandlers.TryGetValue(forSex, out handler);
		return handler;
	}

	/// <summary>
	/// Makes the player-select handler of a sex from the avatar shown for it.
	/// </summary>
	public CustomizationHandler CreateTempSexHandler(gtFlashScene flashScene, SexType forSex)
	{
		CustomizationHandler handler = new CustomizationHandler(flashScene, forSex, null, null);
		tempSexHandlers[forSex] = handler;
		return handler;
	}

	/// <summary>
	/// Player select is done: the handler of the chosen sex becomes the player's and is saved,
	/// the other is dropped, and the headshot and friend record are made.
	/// </summary>
	public void CommitPlayerSelected()
	{
		CustomizationHandler chosen = GetTempSexHandler(sex);
		if (chosen != null)
		{
			customizationHandler = chosen;
		}
		tempSexHandlers.Clear();

		if (customizationHandler != null)
		{
			customizationHandler.Sex = sex;
			customizationHandler.SaveCallback = OnCustomizationSave;
			OnCustomizationSave(customizationHandler);
		}

		GeneratePlayerId();

		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable != null)
		{
			varTable.SetValue("player_selected", 1);
		}

		UpdateSaveData();
		SaveFriendRecord(true);

		SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
		if (sgm != null)
		{
			sgm.TriggerSave(true, false, false);
		}
	}

	private void OnCustomizationSave(CustomizationHandler handler)
	{
		if (handler == null || handler != customizationHandler)
		{
			return;
		}
		if (customizationSaveData == null)
		{
			customizationSaveData = new SaveFile(new SaveMetaData(customizationSaveDataId, currentSaveVersion));
		}
		handler.UpdateSaveData(customizationSaveData);
	}

	#endregion

	#region purchases

	private static int SaleCost(int cost, int saleCost, bool saleActive)
	{
		return saleActive && saleCost > 0 ? saleCost : cost;
	}

	private static bool ClothingSaleActive()
	{
		SaleManager saleManager = GameManager.Instance.GetGtComponent<SaleManager>();
		return saleManager != null && saleManager.GetSaleActive("clothing");
	}

	/// <summary>
	/// Whether the given gems and cash cover the item at its current price; on success the price is
	/// taken off them, so several items can be tested as one basket.
	/// </summary>
	public bool CanPurchaseItem(StoreItem item, ref int gems, ref int cash)
	{
		if (item == null)
		{
			return false;
		}
		bool saleActive = ClothingSaleActive();
		int hard = SaleCost(item.HardCost, item.SaleHardCost, saleActive);
		int soft = SaleCost(item.SoftCost, item.SaleSoftCost, saleActive);
		return TakeCost(hard, soft, ref gems, ref cash);
	}

	public bool CanPurchaseItem(StoreColourItem item, ref int gems, ref int cash)
	{
		if (item == null)
		{
			return false;
		}
		return TakeCost(item.HardCost, item.SoftCost, ref gems, ref cash);
	}

	private static bool TakeCost(int hard, int soft, ref int gems, ref int cash)
	{
		if (hard > gems || soft > cash)
		{
			return false;
		}
		gems -= hard;
		cash -= soft;
		return true;
	}

	/// <summary>
	/// Pays for the item and unlocks it in the handler (the player's own when none is given).
	/// Fails without paying when the player can't afford it.
	/// </summary>
	public bool PurchaseItem(StoreItem item, CustomizationHandler handler)
	{
		if (item == null)
		{
			return false;
		}
		bool saleActive = ClothingSaleActive();
		int hard = SaleCost(item.HardCost, item.SaleHardCost, saleActive);
		int soft = SaleCost(item.SoftCost, item.SaleSoftCost, saleActive);
		if (!Pay(hard, soft))
		{
			return false;
		}
		CustomizationHandler target = handler ?? customizationHandler;
		if (target != null)
		{
			target.UnlockItem(item.Name);
		}
		return true;
	}

	public bool PurchaseItem(StoreColourItem item, CustomizationHandler handler)
	{
		if (item == null)
		{
			return false;
		}
		if (!Pay(item.HardCost, item.SoftCost))
		{
			return false;
		}
		CustomizationHandler target = handler ?? customizationHandler;
		if (target != null)
		{
			target.UnlockItem(item.ColourCategory, item.ColourId);
		}
		return true;
	}

	private bool Pay(int hard, int soft)
	{
		int gems = Data.GetValue("gems");
		int cash = Data.GetValue("cash");
		if (!TakeCost(hard, soft, ref gems, ref cash))
		{
			return false;
		}
		if (hard > 0)
		{
			Data.DecrementValue("gems", hard);
		}
		if (soft > 0)
		{
			Data.DecrementValue("cash", soft);
		}
		return true;
	}

	#endregion

	#region friend record

	private void RefreshFriendRecord()
	{
		if (Data != null)
		{
			friendRecord.Level = Data.CurrentLevel;
			friendRecord.HardCurrency = Data.GetValue("gems");
			friendRecord.SoftCurrency = Data.GetValue("cash");
		}
		GroupManager groupManager = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<GroupManager>() : null;
		if (groupManager != null && groupManager.JoinedGroup != null)
		{
			friendRecord.GroupID = groupManager.JoinedGroup.Id;
			friendRecord.GroupName = groupManager.JoinedGroup.Name;
		}
		else
		{
			friendRecord.GroupID = string.Empty;
			friendRecord.GroupName = string.Empty;
		}
	}

	/// <summary>
	/// Sends the player's profile to the server so friends see the current name, level and look;
	/// a change of the upper body (or a missing headshot) makes a new headshot first.
	/// </summary>
	public void SaveFriendRecord(bool upperTorsoChanged = false)
	{
		if (string.IsNullOrEmpty(PlayerId))
		{
			gtLogger.LogWarning("player", "SaveFriendRecord - the player has no id yet.");
			return;
		}

		RefreshFriendRecord();

		if (upperTorsoChanged)
		{
			HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
			if (studio != null)
			{
				studio.InvalidateHeadshot(PlayerId);
				studio.GenerateHeadshot(null);
			}
		}

		SocialManager socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
		if (socialManager != null)
		{
			socialManager.UploadPlayerRecord(friendRecord, upperTorsoChanged);
		}
	}

	#endregion

	#region travel subscription

	public bool TravelSubscriptionActive()
	{
		return travelSubscriptionExpiry > gtTime.SecondsSince1970();
	}

	/// <summary>
	/// Seconds left on the travel subscription, 0 when it has run out.
	/// </summary>
	public uint SubscriptionTimeRemaining()
	{
		uint now = gtTime.SecondsSince1970();
		return travelSubscriptionExpiry > now ? travelSubscriptionExpiry - now : 0u;
	}

	/// <summary>
	/// Starts (or extends) the travel subscription; a trial is shorter and can be had once.
	/// </summary>
	public void TravelServiceSubscribe(bool trial)
	{
		if (trial && travelTrialUsed)
		{
			gtLogger.LogWarning("player", "The travel subscription trial was already used.");
			return;
		}

		uint length = trial ? DefaultTravelTrialSeconds : DefaultTravelSubscriptionSeconds;
		NetworkManager network = GameManager.Instance.GetGtComponent<NetworkManager>();
		if (network != null && network.RemoteConstantManager != null)
		{
			string key = trial ? "travel_trial_seconds" : "travel_subscription_seconds";
			string remote = network.RemoteConstantManager.GetAsString(key);
			uint parsed;
			if (!string.IsNullOrEmpty(remote) && uint.TryParse(remote, out parsed) && parsed > 0)
			{
				length = parsed;
			}
		}

		uint now = gtTime.SecondsSince1970();
		uint start = travelSubscriptionExpiry > now ? travelSubscriptionExpiry : now;
		travelSubscriptionExpiry = start + length;
		if (trial)
		{
			travelTrialUsed = true;
		}
		UpdateSaveData();

		SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
		if (sgm != null)
		{
			sgm.TriggerSave(true, false, false);
		}
	}

	#endregion

	#region dating preference

	/// <summary>
	/// Counts a finished date by the sex of the date.
	/// </summary>
	public void UpdateDatingPreference(gtProjectManager.ProjectInstance projectInstance)
	{
		if (projectInstance == null || !projectInstance.IsDate || string.IsNullOrEmpty(projectInstance.DateNpcId))
		{
			return;
		}
		NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
		NPC npc = npcManager != null ? npcManager.GetNPCByUniqueId(projectInstance.DateNpcId) : null;
		if (npc == null)
		{
			return;
		}
		if (npc.Sex == SexType.boy)
		{
			datesWithBoys++;
		}
		else
		{
			datesWithGirls++;
		}
		UpdateSaveData();
	}

	/// <summary>
	/// "m" when the player has dated only boys, "f" only girls, "b" both, "n" nobody yet.
	/// </summary>
	public string GetDatingPreference()
	{
		if (datesWithBoys > 0 && datesWithGirls > 0)
		{
			return "b";
		}
		if (datesWithBoys > 0)
		{
			return "m";
		}
		if (datesWithGirls > 0)
		{
			return "f";
		}
		return "n";
	}

	/// <summary>
	/// Counts one more break-up decision and returns the new count.
	/// </summary>
	public int IncrementNumBreakupDecisions()
	{
		numBreakupDecisions++;
		UpdateSaveData();
		return numBreakupDecisions;
	}

	#endregion

	#region save data

	private int GetVar(string key)
	{
		VariableTable varTable = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<VariableTable>() : null;
		return varTable != null ? varTable.GetValue(key) : 0;
	}

	/// <summary>
	/// Credits what the level-up popup showed once the player closes it: each reward of the new level, with the
	/// energy refilled to the new level's most (the popup shows the refill as part of the energy reward).
	/// </summary>
	private void OnLevelUpRewards(List<gtPlayerData.LevelReward> rewards)
	{
		int missingEnergy = Math.Max(0, Data.CurrentLevelData.MaxEnergy - Data.Energy);
		bool hasEnergy = false;
		for (int i = 0; i < rewards.Count; i++)
		{
			bool isEnergy = rewards[i].rewardName == "energy";
			hasEnergy |= isEnergy;
			Data.AdjustValue(rewards[i].rewardName, rewards[i].rewardAmount + (isEnergy ? missingEnergy : 0), true);
		}
		if (!hasEnergy && missingEnergy > 0)
		{
			Data.AdjustValue("energy", missingEnergy, true);
		}
	}

	private void OnPlayerValueChanged(string valueName, int newValue)
	{
		UpdateSaveData();
	}

	private void SetUpSaveData()
	{
		saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
	}

	/// <summary>
	/// Writes the current state into the save file; does nothing before OnPostLoadInit made it.
	/// </summary>
	private void UpdateSaveData()
	{
		if (saveData == null || Data == null)
		{
			return;
		}

		Dictionary<string, object> values = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> kvp in Data.PlayerValueAmounts)
		{
			values[kvp.Key] = kvp.Value;
		}

		List<object> messageIds = new List<object>();
		foreach (uint id in currencyMessageIds)
		{
			messageIds.Add((long)id);
		}

		saveData.UpdateInSave(ValuesKey, values, true);
		saveData.UpdateInSave(LevelKey, Data.CurrentLevel, true);
		saveData.UpdateInSave(NextEnergyKey, (long)Data.NextEnergyGainTime, true);
		saveData.UpdateInSave(SexKey, sex == SexType.boy ? "boy" : "girl", true);
		saveData.UpdateInSave(CurrencyMessageIdsKey, messageIds, true);
		saveData.UpdateInSave(NextOfferTimeKey, (long)nextOfferTime, true);
		saveData.UpdateInSave(EligibleRandomProjKey, eligableForRandomProj, true);
		saveData.UpdateInSave(TravelExpiryKey, (long)travelSubscriptionExpiry, true);
		saveData.UpdateInSave(TravelTrialUsedKey, travelTrialUsed, true);
		saveData.UpdateInSave(DatesWithBoysKey, datesWithBoys, true);
		saveData.UpdateInSave(DatesWithGirlsKey, datesWithGirls, true);
		saveData.UpdateInSave(BreakupDecisionsKey, numBreakupDecisions, true);
	}

	/// <summary>
	/// Restores the values, level and the rest from the save; energy that came due while the game
	/// was closed is granted, up to the level's maximum.
	/// </summary>
	private void LoadSavedData(Dictionary<string, object> loaded)
	{
		if (!loaded.ContainsKey("META"))
		{
			gtLogger.LogError("Saving", "Player.LoadSavedData() was handed data with no {0} key!", "META");
			return;
		}
		SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loaded["META"]);
		if (meta.Version != currentSaveVersion)
		{
			gtLogger.LogWarning("Saving", "Player save version {0} is not {1}; not loaded.", meta.Version, currentSaveVersion);
			return;
		}

		object level;
		if (loaded.TryGetValue(LevelKey, out level))
		{
			Data.CurrentLevel = Math.Max(1, Convert.ToInt32(level));
		}

		Dictionary<string, object> values = loaded.ContainsKey(ValuesKey) ? loaded[ValuesKey] as Dictionary<string, object> : null;
		if (values != null)
		{
			foreach (KeyValuePair<string, object> kvp in values)
			{
				if (Data.PlayerHasValue(kvp.Key))
				{
					Data.SetValue(kvp.Key, Convert.ToInt32(kvp.Value));
				}
			}
		}

		object sexValue;
		if (loaded.TryGetValue(SexKey, out sexValue))
		{
			sex = Convert.ToString(sexValue) == "boy" ? SexType.boy : SexType.girl;
		}

		IEnumerable ids = loaded.ContainsKey(CurrencyMessageIdsKey) ? loaded[CurrencyMessageIdsKey] as IEnumerable : null;
		currencyMessageIds = new List<uint>();
		if (ids != null)
		{
			foreach (object id in ids)
			{
				currencyMessageIds.Add(Convert.ToUInt32(id));
			}
		}

		nextOfferTime = ReadUInt(loaded, NextOfferTimeKey, 0u);
		travelSubscriptionExpiry = ReadUInt(loaded, TravelExpiryKey, 0u);
		if (loaded.ContainsKey(EligibleRandomProjKey))
		{
			eligableForRandomProj = Convert.ToBoolean(loaded[EligibleRandomProjKey]);
		}
		if (loaded.ContainsKey(TravelTrialUsedKey))
		{
			travelTrialUsed = Convert.ToBoolean(loaded[TravelTrialUsedKey]);
		}
		datesWithBoys = loaded.ContainsKey(DatesWithBoysKey) ? Convert.ToInt32(loaded[DatesWithBoysKey]) : 0;
		datesWithGirls = loaded.ContainsKey(DatesWithGirlsKey) ? Convert.ToInt32(loaded[DatesWithGirlsKey]) : 0;
		numBreakupDecisions = loaded.ContainsKey(BreakupDecisionsKey) ? Convert.ToInt32(loaded[BreakupDecisionsKey]) : 0;

		if (loaded.ContainsKey(NextEnergyKey))
		{
			Data.NextEnergyGainTime = ReadUInt(loaded, NextEnergyKey, gtTime.SecondsSince1970());
			CatchUpEnergy();
		}
	}

	/// <summary>
	/// Grants the energy steps that fell due while the game was closed.
	/// </summary>
	private void CatchUpEnergy()
	{
		gtPlayerData.PlayerLevelData levelData = Data.CurrentLevelData;
		if (levelData == null)
		{
			return;
		}
		uint now = gtTime.SecondsSince1970();
		int guard = 0;
		while (Data.Energy < levelData.MaxEnergy && Data.SecondsToNextEnergy < 0 && guard < 10000)
		{
			Data.EnergyUpdate();
			guard++;
		}
		if (Data.Energy >= levelData.MaxEnergy && Data.NextEnergyGainTime < now)
		{
			Data.NextEnergyGainTime = now;
		}
	}

	private static uint ReadUInt(Dictionary<string, object> data, string key, uint fallback)
	{
		object value;
		if (data.TryGetValue(key, out value) && value != null)
		{
			try
			{
				return Convert.ToUInt32(value);
			}
			catch (Exception)
			{
				gtLogger.LogWarning("player", "Save value {0} is not a time: {1}", key, value);
			}
		}
		return fallback;
	}

	private bool OnSaveTriggered(string bucket)
	{
		SaveGameManager sgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
		bool ok = true;
		if (saveData != null)
		{
			UpdateSaveData();
			bool wasDirty = saveData.Dirty;
			if (saveData.DoFinalize())
			{
				sgm.RegisterSaveData(saveData, bucket, wasDirty);
			}
			else
			{
				ok = false;
			}
		}
		if (customizationSaveData != null)
		{
			bool wasDirty = customizationSaveData.Dirty;
			if (customizationSaveData.DoFinalize())
			{
				sgm.RegisterSaveData(customizationSaveData, bucket, wasDirty);
			}
			else
			{
				ok = false;
			}
		}
		if (!ok)
		{
			gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");
		}
		return ok;
	}

	#endregion
}
