/*
 * Loads the selfie customization options from two CSV assets, tracks which ones the player has
 * bought or already seen, and answers lock and purchase queries for them. OnAwake swaps in
 * same-named resources for the assets. OnPostLoadInit then reads the save first, parses the CSVs
 * into AllCustOptions and appends one KrewVIP entry per NPC contact. Chat rows expand into one
 * entry per bubble direction, Emotion rows are wrapped, and KrewVIP rows are paired with their
 * emotions from the second CSV. Seen ids and purchase identifiers are written back into the save
 * whenever the save manager triggers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;

public class SelfieCustDataSource : gtStaticComponent<SelfieCustDataSource> {

	private const string LoggerTag = "selfie cust data source";
	public const string CategoryString = "selfie_category_";
	/// <summary>
	/// Written into the save metadata both when a loaded save is wrapped and when a fresh one is
	/// set up.
	/// </summary>
	private const int currentSaveVersion = 1;
	private const string SaveFileName = "SelfieData";

	/// <summary>
	/// Dictionary keys for the seen option ids and for the purchase identifiers inside the save.
	/// </summary>
	private readonly string optionsDictString = "options";
	private readonly string purchasedDictString = "purchased";

	/// <summary>
	/// Cell indexes for the general customizations CSV; LoadData reads each field by these values,
	/// so their order must match the file's columns.
	/// </summary>
	enum DataColumns {
		OptionType = 0,
		Id,
		LevelReq,
		SoftCost,
		HardCost,
		LockOnVariable,
		AdditionalInfo,
		GroupLevel,
		UseInChat,
		TitleStickerOffset
	}

	/// <summary>
	/// Cell indexes for the krew emotions CSV; a row must have exactly as many cells as this enum
	/// has members (nine), or it is skipped.
	/// </summary>
	enum KrewVipEmotionsColumns {
		Id = 0,
		Emotion,
		Emoticon,
		LevelReq,
		SoftCost,
		HardCost,
		LockOnVariable,
		AdditionalInfo,
		GroupLevel
	}

	/// <summary>
	/// Parsed by name from the first CSV column with Enum.Parse, which is case-sensitive.
	/// SetCallouts also appends the member name to CategoryString, giving keys such as
	/// selfie_category_Sticker.
	/// </summary>
	public enum CustType {
		Background = 0,
		Emotion,
		KrewVIP,
		Sticker,
		Chat
	}

	/// <summary>
	/// Fallback assets; OnAwake replaces each with a resource of the same name when one loads.
	/// </summary>
	[SerializeField]
	private TextAsset generalCustomizationsCsv = null;
	[SerializeField]
	private TextAsset krewVipEmotionsCsv = null;

	/// <summary>
	/// Null until LoadData runs in OnPostLoadInit; afterwards it also grows by one entry for each
	/// NPC contact.
	/// </summary>
	public List<ISelfieCustData> AllCustOptions { get; private set; }

	/// <summary>
	/// Holds purchase identifiers rather than option ids; for krew emotions these are id_emotion
	/// strings. SetupSaveData registers this same list with a fresh save.
	/// </summary>
	private List<string> purchasedCustOptions = new List<string>();

	private bool debugUnlockOptions = false;
	/// <summary>
	/// The stored flag only takes effect in debug builds; elsewhere the getter returns false
	/// whatever was set.
	/// </summary>
	public bool DebugUnlockOptions {
		get {
			return gtApplication.IsDebugBuild() ? debugUnlockOptions : false;
		}
		set {
			this.debugUnlockOptions = value;
		}
	}

	public bool TutChoseSyvania { get { return(GameManager.Instance.GetGtComponent<VariableTable>().GetValue("tut_chose_kylie") == 1); } }
	public bool TutChoseDordania { get { return(GameManager.Instance.GetGtComponent<VariableTable>().GetValue("tut_chose_kendall") == 1); } }

	private UIManager uiManager = null;
	private SaveGameManager saveGameManager = null;
	private SaveFile saveData = null;
	/// <summary>
	/// Ids the player has already been shown. It is filled from the save or on the first load, and
	/// is used to find new options that need breadcrumb callouts.
	/// </summary>
	private HashSet<string> optionsHashSet = null;
	/// <summary>
	/// One shared array for every contact's KrewVipData, with one entry per Emotion option.
	/// </summary>
	private KrewVipOption[] npcEmotions = null;

	protected override void OnAwake() {
		base.OnAwake();
		TextAsset temp = gtFileManager.LoadResource<TextAsset>(new AssetPath(
			string.Empty,
			generalCustomizationsCsv.name,
			string.Empty
		));
		if (temp != null) {
			generalCustomizationsCsv = temp;
		}
		temp = gtFileManager.LoadResource<TextAsset>(new AssetPath(
			string.Empty,
			krewVipEmotionsCsv.name,
			string.Empty
		));
		if (temp != null) {
			krewVipEmotionsCsv = temp;
		}
	}

	/// <summary>
	/// Each update shows the Selfie button callout while that button is still locked and
	/// selfie_menu equals 1.
	/// </summary>
	protected override void OnUpdate() {
		if (BottomHUD.IsButtonLocked("Selfie") && GameManager.Instance.GetGtComponent<VariableTable>().GetValue("selfie_menu") == 1) {
			BottomHUD.ShowButtonCallout("Selfie");
		}
	}

	public override void OnPostLoadInit() {
		base.OnPostLoadInit();

		uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

		// This local holds the raw save dictionary; the saveData field is set by LoadSavedData or
		// SetupSaveData.
		Dictionary<string, object> saveData = (Dictionary<string, object>)saveGameManager.GetSaveData(SaveFileName);
		if (saveData != null) {
			// A dictionary without a META key is treated as unusable and replaced by fresh save
			// data.
			if (!LoadSavedData(saveData)) {
				SetupSaveData();
			}
		} else {
			SetupSaveData();
			gtLogger.LogWarning(SaveFileName, "No save data was loaded, does it exist?");
		}

		saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTriggered;

		// Must come after the save is read, since LoadData compares options against optionsHashSet
		// to decide which are new.
		this.LoadData(this.generalCustomizationsCsv,this.krewVipEmotionsCsv);

		NPCManager nMan = GameManager.Instance.GetGtComponent<NPCManager>();
		List<NPC> contacts = nMan.Contacts;

		// Each Emotion option becomes an npc entry that uses its id as both emotion and emoticon,
		// so an id happy gives purchase id npc_happy and icon emoticon_happy.
		List<ISelfieCustData> emotions = AllCustOptions.FindAll(data => data.OptionType == CustType.Emotion);
		npcEmotions = new KrewVipOption[emotions.Count];
		for(int i = 0; i < emotions.Count;i++) {
			npcEmotions[i] = new KrewVipOption("npc",emotions[i].Id,emotions[i].Id,0,0,0,null,null,0,0);
		}

		// Contacts already known are added now; later ones arrive through the OnContactAdded
		// subscription below.
		for (int i = 0; i < contacts.Count; i++) {
			HandleOnContactAdded(contacts[i]);
		}

		nMan.OnContactAdded += HandleOnContactAdded;
	}

	/// <summary>
	/// Appends a free KrewVIP entry keyed by the NPC's UniqueId. Because this runs after LoadData,
	/// the id is not added to optionsHashSet, and calling it twice for one NPC adds two entries.
	/// </summary>
	void HandleOnContactAdded (NPC npc)
	{
		SelfieCustOption baseData = new SelfieCustOption(CustType.KrewVIP,npc.UniqueId,0,0,0,null,null);
		AllCustOptions.Add(new KrewVipData(baseData, this.npcEmotions));
	}

	/// <summary>
	/// Gets the cust option by the cust identifier.
	/// </summary>
	/// <returns>The option by identifier.</returns>
	/// <param name="itemId">Item identifier.</param>
	public ISelfieCustData GetOptionById(string itemId) {
		// Returns the first match in list order. The eight chat entries share their base id, so a
		// chat id always returns the TopLeft entry.
		for(int i = 0;i < this.AllCustOptions.Count;i++) {
			if (this.AllCustOptions[i].Id == itemId) {
				return this.AllCustOptions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Determines if is the option purchased.
	/// </summary>
	/// <returns><c>true</c> if this instance is option purchased; otherwise, <c>false</c>.</returns>
	/// <param name="option">Option.</param>
	public bool IsOptionPurchased(ISelfieCustData option) {
		// Compares purchase identifiers, not ids, so each krew emotion is owned separately even
		// though they share one krew id.
		return this.purchasedCustOptions.Contains(option.GetPurchaseIdentifier());
	}

	/// <summary>
	/// Configures an item to be purchased in the save file.
	/// </summary>
	/// <param name="option">Option to get the id of to set as purchased.</param>
	public void PurchaseOption(ISelfieCustData option) {
		// Buying an owned option again leaves the list unchanged.
		if (IsOptionPurchased(option) == false) {
			this.purchasedCustOptions.Add(option.GetPurchaseIdentifier());
		}
	}

	/// <summary>
	/// Determines if is option locked.
	/// </summary>
	/// <returns><c>true</c> if this instance is option locked otherwise, <c>false</c>.</returns>
	/// <param name="option">Option.</param>
	public bool IsOptionLocked(ISelfieCustData option) {
		// Locked when any requirement fails or the option has a cost and is unowned. For example,
		// level requirement 5 at player level 7 with soft cost 100 stays locked until
		// PurchaseOption runs.
		if (DebugUnlockOptions) {
			return false;
		}
		VariableTable vTable = GameManager.Instance.GetGtComponent<VariableTable>();

		// Requirements are player level, highest_group_level, and the lock variable being at least
		// 1 when one is named.
		return !(
		(option.LevelRequirement <= GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel) &&
		(option.GroupLevel <= vTable.GetValue("highest_group_level")) &&
		(string.IsNullOrEmpty(option.LockedOnVariable) ||
		(vTable.GetValue(option.LockedOnVariable) >= 1))
		) ||
		(!IsOptionPurchased(option) &&
		(option.HardCost > 0 || option.SoftCost > 0));
	}

	/// <summary>
	/// Checks for unlocked customizations.
	/// </summary>
	/// <returns>The for unlocked customizations.</returns>
	public List<string> CheckForUnlockedCustomizations(bool useGroupLevel = false) {
		// Uses exact equality, so at level 4 only options requiring exactly level 4 are returned.
		// A chat id appears eight times, once per direction.
		Player player = GameManager.Instance.GetGtComponent<Player>();
		VariableTable vTable = GameManager.Instance.GetGtComponent<VariableTable>();
		List<string> unlockedKeys = new List<string>();
		if (player) {
			PlayerData playerData = player.Data;
			if (playerData != null) {
				foreach (var item in AllCustOptions) {
					if ((useGroupLevel == false && item.LevelRequirement == playerData.CurrentLevel) ||
					    (useGroupLevel && item.GroupLevel == vTable.GetValue("highest_group_level"))) {
						unlockedKeys.Add(item.Id);
					}
				}
			}
		}
		return unlockedKeys;
	}
	/// <summary>
	/// Sets the categories callout by itemId
	/// </summary>
	/// <param name="itemId">Item identifier.</param>
	public void SetCallouts(string itemId) {
		// An unknown id gives a null option, and reading its OptionType then throws.
		ISelfieCustData option = this.GetOptionById(itemId);
		string enableKey = CategoryString + option.OptionType;

		uiManager.EnableCalloutVisibility(enableKey, true);
	}
	
	private void LoadData(TextAsset generalOptionsCsv,TextAsset krewVipCsv) {
		List<List<string>> data = gtCSV.GetCSVDataFromTextAsset(generalOptionsCsv);

		this.AllCustOptions = new List<ISelfieCustData>(data.Count);
		int columnCount = Enum.GetNames(typeof(DataColumns)).Length;
		// Starts at 1 because row 0 is the header.
		for (int i = 1; i < data.Count; i++) {
			List<string> row = data[i];

			CustType currentOptionType;
			if (row.Count > (int)DataColumns.OptionType) {
				// A type name that fails to parse reports the exception and skips the row.
				try {
					currentOptionType = (CustType)Enum.Parse(typeof(CustType), row[(int)DataColumns.OptionType]);
				} catch (Exception e) {
					gtLogger.LogError(LoggerTag, "Option type did not exist or was empty! Abort reading this row!");
					gtCrittercism.LogHandledException(e);
					continue;
				}
			} else {
				gtLogger.LogError(LoggerTag, "Option type did not exist or was empty! Abort reading this row!");
				continue; // skip reading this row because the type is corrupt or doesn't exist
			}
		
			string currentId = string.Empty;
			// A missing or empty id skips the row; every other column falls back to a default.
			if (row.Count > (int)DataColumns.Id && string.IsNullOrEmpty(row[(int)DataColumns.Id]) == false) {
				currentId = row[(int)DataColumns.Id];
			} else {
				gtLogger.LogError(LoggerTag, "Option id did not exist or was empty! Abort reading this row!");
				continue; // skip reading this row because the id is corrupt or doesn't exist
			}

			int currentLevelReq = 0;
			if (row.Count > (int)DataColumns.LevelReq && string.IsNullOrEmpty(row[(int)DataColumns.LevelReq]) == false) {
				// int.Parse throws on non-numeric text, and nothing in LoadData catches it.
				currentLevelReq = int.Parse(row[(int)DataColumns.LevelReq]);
			}
		
			int currentSoftCost = 0;
			if (row.Count > (int)DataColumns.SoftCost && string.IsNullOrEmpty(row[(int)DataColumns.SoftCost]) == false) {
				currentSoftCost = int.Parse(row[(int)DataColumns.SoftCost]);
			}
		
			int currentHardCost = 0;
			if (row.Count > (int)DataColumns.HardCost && string.IsNullOrEmpty(row[(int)DataColumns.HardCost]) == false) {
				currentHardCost = int.Parse(row[(int)DataColumns.HardCost]);
			}

			string currentLockedVar = string.Empty;
			if (row.Count > (int)DataColumns.LockOnVariable && string.IsNullOrEmpty(row[(int)DataColumns.LockOnVariable]) == false) {
				currentLockedVar = row[(int)DataColumns.LockOnVariable];
			}
		
			string currentAdditionalInfo = string.Empty;
			if (row.Count > (int)DataColumns.AdditionalInfo && string.IsNullOrEmpty(row[(int)DataColumns.AdditionalInfo]) == false) {
				currentAdditionalInfo = row[(int)DataColumns.AdditionalInfo];
			}

			int chatLevelReq = 0;
			if (row.Count > (int)DataColumns.GroupLevel && string.IsNullOrEmpty(row[(int)DataColumns.GroupLevel]) == false) {
				chatLevelReq = int.Parse(row[(int)DataColumns.GroupLevel]);
			}

			bool useInChat = false;
			if (row.Count > (int)DataColumns.UseInChat && string.IsNullOrEmpty(row[(int)DataColumns.UseInChat]) == false) {
				string temp = row[(int)DataColumns.UseInChat];
				// Only a lowercase y counts as true; any other text gives false.
				useInChat = (temp == "y") ? true : false;
			}

			int titleStickerOffset = 0;
			if (row.Count > (int)DataColumns.TitleStickerOffset && string.IsNullOrEmpty(row[(int)DataColumns.TitleStickerOffset]) == false) {
				titleStickerOffset = int.Parse(row[(int)DataColumns.TitleStickerOffset]);
			}

			// Counts how many cost types are set. A row with both costs logs an error but is still
			// added.
			int usesACost = (currentSoftCost > 0 ? 1 : 0) + (currentHardCost > 0 ? 1 : 0);

			if (usesACost > 1) {
				gtLogger.LogError(LoggerTag, "Must not have more than 1 cost type! Id: " + currentId);
			}

			SelfieCustOption currentOption = new SelfieCustOption(currentOptionType, 
			                                                     currentId, 
			                                                     currentLevelReq,
			                                                     currentSoftCost,
			                                                     currentHardCost,
			                                                     currentLockedVar,
			                                                     currentAdditionalInfo,
																 chatLevelReq,
																 useInChat,
			                                                     titleStickerOffset);
			// A chat row yields one entry per PointerDirection; Emotion rows are wrapped, and all
			// others are kept as plain options.
			if (currentOptionType == CustType.Chat) {
				AllCustOptions.AddRange(ChatBubbleOption.GenerateChatBubbleOptions(currentOption));
			} else if (currentOptionType == CustType.Emotion) {
				AllCustOptions.Add(new EmotionOption(currentOption));
			} else {
				AllCustOptions.Add(currentOption);
			}
		
		}

		// Groups krew emotion rows by krew id, keeping file order within each group.
		Dictionary<string,List<KrewVipOption>> krewEmotions = new Dictionary<string, List<KrewVipOption>>();
		
		// read in Krew of emotions
		columnCount = Enum.GetNames(typeof(KrewVipEmotionsColumns)).Length;
		data = gtCSV.GetCSVDataFromTextAsset(krewVipCsv);
		for (int i = 1; i < data.Count; i++) {
			List<string> row = data[i];
			if (row.Count != columnCount) {
				gtLogger.LogError(LoggerTag, "Row not formatted correctly: " + i);
				continue;
			}

			string id = row[(int)KrewVipEmotionsColumns.Id];
			string emotion = row[(int)KrewVipEmotionsColumns.Emotion];
			// Missing emotion or emoticon text is logged, but the row is still kept.
			if (string.IsNullOrEmpty(emotion)) {
				gtLogger.LogError(LoggerTag,"Must have emotion on krew emotion data! id: " + id);
			}
			string emoticon = row[(int)KrewVipEmotionsColumns.Emoticon];
			if (string.IsNullOrEmpty(emoticon)) {
				gtLogger.LogError(LoggerTag, "Must have emoticon on krew emoticon data! id: " + id);
			}
			
			int levelReq = 0;
			if (string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.LevelReq]) == false) {
				levelReq = int.Parse(row[(int)KrewVipEmotionsColumns.LevelReq]); 
			}
			int softCost = 0;
			if (string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.SoftCost]) == false) {
				softCost = int.Parse(row[(int)KrewVipEmotionsColumns.SoftCost]); 
			}
			int hardCost = 0;
			if (string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.HardCost]) == false) {
				hardCost = int.Parse(row[(int)KrewVipEmotionsColumns.HardCost]);
			}
			string lockVar = row[(int)KrewVipEmotionsColumns.LockOnVariable];

			int groupLevel = 0;
			if (string.IsNullOrEmpty(row[(int)KrewVipEmotionsColumns.GroupLevel]) == false) {
				groupLevel = int.Parse(row[(int)KrewVipEmotionsColumns.GroupLevel]);
			}

			List<KrewVipOption> outListOpt = null;
			if (krewEmotions.TryGetValue(id,out outListOpt) == false) {
				outListOpt = new List<KrewVipOption>();
				krewEmotions[id] = outListOpt;
			}
			// Krew emotions get no additional info and a title sticker offset of 0.
			outListOpt.Add(new KrewVipOption(
				id,emotion,emoticon,
				levelReq,softCost,hardCost,
				lockVar,null,
				groupLevel,
				0
			));

		}

		// FindAll returns a separate list, so each KrewVIP base option can be replaced in place at
		// its index. IndexOf matches the same instance because these base options do not override
		// Equals.
		List<ISelfieCustData> opts = this.AllCustOptions.FindAll(option => option.OptionType == CustType.KrewVIP);
		for(int i = 0; i < opts.Count; i++) {
			ISelfieCustData baseData = opts[i];
			int index = this.AllCustOptions.IndexOf(baseData);
			KrewVipOption[] emotions = null;
			if (krewEmotions.ContainsKey(baseData.Id)) {
				emotions = krewEmotions[baseData.Id].ToArray();
			} else {
				gtLogger.LogError(LoggerTag, "No emotions associated with id: " + baseData.Id);
				// A krew id with no emotion rows still gets a KrewVipData, with an empty emotions
				// array.
				emotions = new KrewVipOption[0];
			}
			this.AllCustOptions[index] = new KrewVipData(baseData,emotions);
		}

		// if save data was loaded, then make sure any new items get marked for a breadcrumb callout in the UI
		if (optionsHashSet != null && optionsHashSet.Count > 0) {
			foreach (ISelfieCustData item in AllCustOptions) {
				if (!optionsHashSet.Contains(item.Id)) {
					uiManager.ActivateBreadCrumbCallouts("Selfie", item.Id);
					optionsHashSet.Add(item.Id);
				}
			}
		} else {
			// looks like there was no save data what so ever, so create a blank hash set to use
			optionsHashSet = new HashSet<string>();

			foreach (ISelfieCustData item in AllCustOptions) {
				optionsHashSet.Add(item.Id);
			}	
		}
	}
	
	/// <summary>
	/// Returns false when META is missing, so the caller builds a fresh save instead.
	/// </summary>
	private bool LoadSavedData(Dictionary<string, object> loadedData) {
		if (loadedData.ContainsKey("META")) {
			this.saveData = new SaveFile(new SaveMetaData(SaveFileName, currentSaveVersion), loadedData);
		
			// when loading save data, copy the options from it to a hash set
			optionsHashSet = new HashSet<string>();
			if (loadedData.ContainsKey(optionsDictString)) {
				// Each stored element must be a string, or the foreach cast throws.
				foreach(string option in (IEnumerable)loadedData[optionsDictString]) {
					optionsHashSet.Add(option);
				}
			}

			if (loadedData.ContainsKey(this.purchasedDictString)) {
				foreach(string option in (IEnumerable)loadedData[this.purchasedDictString]) {
					this.purchasedCustOptions.Add(option);
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Starts the options entry empty; UpdateSaveData fills it from optionsHashSet when the game
	/// saves.
	/// </summary>
	private void SetupSaveData() {
		this.saveData = new SaveFile(new SaveMetaData(SaveFileName, currentSaveVersion));
		string[] saveOptions = new string[0];
		this.saveData.AddToSave(this.optionsDictString, saveOptions);
		this.saveData.AddToSave(this.purchasedDictString,this.purchasedCustOptions);
	}

	private void UpdateSaveData() {
		if (this.saveData != null && optionsHashSet != null) {

			// The hash set is copied to an array before it is stored in the save.
			string[] saveOptions = new string[optionsHashSet.Count];
			optionsHashSet.CopyTo(saveOptions);
			this.saveData.UpdateInSave(this.optionsDictString, saveOptions, false);
			this.saveData.UpdateInSave(this.purchasedDictString,this.purchasedCustOptions, false);
		}
	}

	/// <summary>
	/// Refreshes both save entries, then finalizes. The Dirty flag is read before DoFinalize and
	/// passed on. It returns false with a warning when there is no save data or finalizing fails.
	/// </summary>
	private bool OnSaveTriggered(string bucket) {
		UpdateSaveData();
		if (this.saveData != null) {
			bool wasDirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize()) {
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(this.saveData, bucket, wasDirty);
				return true;
			}
		}
		gtLogger.LogWarning("SelfieCustDataSource", "Failed to finalize save data!");
		return false;
	}
}
