/*
 * Holds one character's outfit state: the equipped item for each slot, the equipped colour for
 * each colour category, and the set of unlocked ids. The state is built either from deserialized
 * save data or from a live gtFlashScene. Callers bracket changes with StartEditing and EndEditing;
 * in between, EquippedCustomizations and EquippedColours read and write cloned copies, which
 * EndEditing either discards or commits, then runs gifting, analytics and quest checks. The static
 * SetCustomizations methods push a pair of dictionaries onto a scene. Randomize chooses
 * non-conflicting slots and weighted items and colours through the CustomizationEngine. Most state
 * changes end by passing this handler to the save callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Rendering;


public class CustomizationHandler
{
	/// <summary>
	/// Invoked with this handler after locks, new unlocks, randomization, committed edits, and at
	/// the end of the scene constructor.
	/// </summary>
	public delegate void UpdateSaveCallback(CustomizationHandler handler);


	/// <summary>
	/// Keys used both to read the loading constructor's data and to write UpdateSaveData's output;
	/// only the required-customizations key is optional.
	/// </summary>
	private const string REQUIRED_CUSTOMIZATIONS_KEY = "required_customizations";
	private const string UNLOCKED_ITEMS_KEY = "unlocked_items";
	private const string EQUIPPED_COLOURS_KEY = "equipped_colours";
	private const string EQUIPPED_CUSTOMIZATIONS_KEY = "equipped_customizations";

	public const string TOPS_SLOT = "tops";
	public const string BOTTOMS_SLOT = "bottoms";
	public const string SKIRT_SLOT = "skirt";
	public const string DRESSES_SLOT = "dresses";


	// Keys = slot names, Values = array of item ids
	private Dictionary<string, string[]> requiredCustomizations = new Dictionary<string, string[]>();


	private gtFlashScene flashScene;
	private NPC npc;
	private Player.SexType sex;
	/// <summary>
	/// Slot name to item id. An empty string means the slot is deliberately empty:
	/// SetCustomizationsToNone writes it, and SetCustomizations deselects the slot for it.
	/// </summary>
	private Dictionary<string, string> equippedCustomizations;
	private Dictionary<string, string> equippedColours;
	/// <summary>
	/// Unlock ids in GetUnlockItemId form: an item name on its own, or a colour category and colour
	/// id joined with ';'.
	/// </summary>
	private HashSet<string> unlockedItems;
	/// <summary>
	/// True between StartEditing and EndEditing. It switches the Equipped properties to the edited
	/// copies, which are null at all other times.
	/// </summary>
	private bool editing;
	private Dictionary<string, string> editedCustomizations;
	private Dictionary<string, string> editedColours;
	private UpdateSaveCallback saveCallback;


	/// <summary>
	/// Assumes the three mandatory keys exist, which CreateFromSaveData checks, and that each value
	/// is a dictionary or an enumerable of strings; otherwise the cast or the foreach throws. No
	/// scene is attached, so FlashScene must be set before any scene-dependent method is called.
	/// </summary>
	public CustomizationHandler(Player.SexType sex, Dictionary<string, object> loadedData, UpdateSaveCallback saveCallback)
	{
		this.sex = sex;
		this.saveCallback = saveCallback;

		equippedCustomizations = new Dictionary<string, string>();
		equippedColours = new Dictionary<string, string>();
		unlockedItems = new HashSet<string>();

		// Convert.ToString turns non-string stored values into strings.
		foreach(KeyValuePair<string, object> kvp in loadedData[EQUIPPED_CUSTOMIZATIONS_KEY] as Dictionary<string, object>)
			equippedCustomizations.Add(kvp.Key, Convert.ToString(kvp.Value));

		foreach(KeyValuePair<string, object> kvp in loadedData[EQUIPPED_COLOURS_KEY] as Dictionary<string, object>)
			equippedColours.Add(kvp.Key, Convert.ToString(kvp.Value));

		// The foreach casts each element to string, so a non-string element throws
		// InvalidCastException.
		foreach(string unlockId in (IEnumerable)loadedData[UNLOCKED_ITEMS_KEY])
			unlockedItems.Add(unlockId);

		// A required map that is absent or of the wrong type leaves RequiredCustomizations as it
		// was; the wrong-type case is also logged.
		if(loadedData.ContainsKey(REQUIRED_CUSTOMIZATIONS_KEY))
		{
			Dictionary<string, object> cachedDict = loadedData[REQUIRED_CUSTOMIZATIONS_KEY] as Dictionary<string, object>;

			if(cachedDict != null)
			{
				foreach(KeyValuePair<string, object> kvp in cachedDict)
				{
					List<string> requiredIdList = new List<string>();

					foreach(string id in (IEnumerable)kvp.Value)
						requiredIdList.Add(id);

					RequiredCustomizations[kvp.Key] = requiredIdList.ToArray();
				}
			}
			else
			{
				gtLogger.LogWarning("customization", "loadedData contained bad required customizations data");
			}
		}
	}


	/// <summary>
	/// Derives state from the scene: reads the equipped items and colours, unlocks the free
	/// starting stock, and, for an NPC, also unlocks whatever it is wearing. saveCallback is
	/// assigned before the unlock passes, so each new unlock already invokes it; the final call
	/// covers the case where nothing new was unlocked.
	/// </summary>
	public CustomizationHandler(gtFlashScene flashScene, Player.SexType sex, NPC npc = null, UpdateSaveCallback saveCallback = null)
	{
		this.flashScene = flashScene;
		this.sex = sex;
		this.saveCallback = saveCallback;
		this.npc = npc;

		unlockedItems = new HashSet<string>();

		// Needs flashScene, which is assigned above. It must run before InitUnlockedForNpc, which
		// reads equippedCustomizations.
		RefreshEquipped();
		InitUnlockedForPlayer();

		if(npc != null)
			InitUnlockedForNpc();

		if(saveCallback != null)
			saveCallback(this);
	}


	public gtFlashScene FlashScene
	{
		get
		{
			return flashScene;
		}
		set
		{
			flashScene = value;
		}
	}


	/// <summary>
	/// Dereferences flashScene, so it throws on a handler built from save data until a scene is
	/// assigned.
	/// </summary>
	public gtFlashSceneData FlashSceneData
	{
		get
		{
			return flashScene.GetSceneData();
		}
	}


	public Player.SexType Sex
	{
		get
		{
			return sex;
		}
		set
		{
			sex = value;
		}
	}


	public HashSet<string> UnlockedItems
	{
		get
		{
			return unlockedItems;
		}
	}


	public UpdateSaveCallback SaveCallback
	{
		get
		{
			return saveCallback;
		}
		set
		{
			saveCallback = value;
		}
	}


	public Dictionary<string, string[]> RequiredCustomizations
	{
		get
		{
			return requiredCustomizations;
		}
		set
		{
			requiredCustomizations = value;
		}
	}


	/// <summary>
	/// Returns the edited copy while editing and the committed map otherwise. A reference taken
	/// before StartEditing or EndEditing keeps pointing at the old instance.
	/// </summary>
	public Dictionary<string, string> EquippedCustomizations
	{
		get
		{
			return editing ? editedCustomizations : equippedCustomizations;
		}
		set
		{
			if(editing)
				editedCustomizations = value;
			else
				equippedCustomizations = value;
		}
	}


	public Dictionary<string, string> EquippedColours
	{
		get
		{
			return editing ? editedColours : equippedColours;
		}
		set
		{
			if(editing)
				editedColours = value;
			else
				equippedColours = value;
		}
	}



	// Static




	public static CustomizationHandler CreateFromSaveData(Player.SexType sex, Dictionary<string, object> loadedData, UpdateSaveCallback saveCallback)
	{
		// Missing data returns null instead of letting the constructor throw; the
		// required-customizations key is not checked because the constructor treats it as
		// optional.
		if(!loadedData.ContainsKey(EQUIPPED_CUSTOMIZATIONS_KEY) ||
		   !loadedData.ContainsKey(EQUIPPED_COLOURS_KEY) ||
		   !loadedData.ContainsKey(UNLOCKED_ITEMS_KEY))
		{
			return null;
		}


		return new CustomizationHandler(sex, loadedData, saveCallback);
	}

	/// <summary>
	/// Applies the dictionaries to a scene that is already running. Any async sprite load still in
	/// progress is aborted first. Each slot is selected, or deselected when its id is null or
	/// empty. Each colour category is then tinted with the Colour the engine resolves for its id.
	/// </summary>
	public static void SetCustomizations(gtFlashScene flashScene, Dictionary<string, string> equippedCustomizations, Dictionary<string, string> equippedColours)
	{
		if(!flashScene.doneLoadingSprites)
			flashScene.AbortAsyncLoad();

		CustomizationEngine customizationEngine =  GameManager.Instance.GetGtComponent<CustomizationEngine>();

		foreach(KeyValuePair<string, string> kvp in equippedCustomizations)
		{
			string slot = kvp.Key;
			string item = kvp.Value;


			if(!String.IsNullOrEmpty(item))
				flashScene.SelectCustomization(item, slot);
			else
				flashScene.DeselectCustomization(slot);
		}

		foreach(KeyValuePair<string, string> kvp in equippedColours)
		{
			string colourCategory = kvp.Key;
			Color colour = customizationEngine.GetStoreColourItem(colourCategory, kvp.Value).Colour;

			flashScene.ColourAllCategories(colourCategory, colour);
		}
	}

	/// <summary>
	/// Rewrites the scene's serialized slot records and hands them all to InitFlashScene, instead
	/// of selecting slots one by one. SelectedCust is a 1-based index into slot.customizations, and
	/// 0 means nothing is selected.
	/// </summary>
	public static void SetCustomizationsForInit(gtFlashScene flashScene, Dictionary<string, string> equippedCustomizations, Dictionary<string, string> equippedColours)
	{
		if(!flashScene.doneLoadingSprites)
			flashScene.AbortAsyncLoad();

		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();


		List<SerializedCust> serializedCusts = flashScene.serializedCustomizations;

		foreach(SerializedCust serializedCust in serializedCusts)
		{
			// Serialized records whose slot is missing from the scene data are passed on
			// unchanged.
			if(flashScene.GetSceneData().slots.Contains(serializedCust.SlotName))
			{
				CustomizationSlot slot = (CustomizationSlot)flashScene.GetSceneData().slots[serializedCust.SlotName];


				if(equippedColours.ContainsKey(slot.ColourCategory))
					serializedCust.SelectedColour = customizationEngine.GetStoreColourItem(slot.ColourCategory, equippedColours[slot.ColourCategory]).Colour;

				if(equippedCustomizations.ContainsKey(slot.name))
				{
					// Example: with customizations [hat_a, hat_b] and hat_b equipped, the loop
					// stops at i = 1 and sets SelectedCust to 2. An id not in the list, or a slot
					// with no customizations, leaves SelectedCust as it was.
					for(int i=0; i< slot.customizations.Count; i++)
					{
						if(equippedCustomizations[slot.name] == String.Empty)
						{
							serializedCust.SelectedCust = 0;
							break;
						}
						else if(slot.customizations[i].name == equippedCustomizations[slot.name])
						{
							// found what we need to equip
							serializedCust.SelectedCust = i + 1;
							break;
						}
					}
				}
				else
				{
					serializedCust.SelectedCust = 0;
				}
			}
		}

		flashScene.InitFlashScene(serializedCusts);
	}


	/// <summary>
	/// Overwrites the committed fields directly from the scene, so any edited copies in progress
	/// are left untouched.
	/// </summary>
	public void RefreshEquipped()
	{
		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

		equippedCustomizations = customizationEngine.GetEquippedCustomizations(flashScene);
		equippedColours = customizationEngine.GetEquippedColours(flashScene);
	}


	/// <summary>
	/// Pushes the committed maps even while editing, not the edited copies.
	/// </summary>
	public void SetCustomizations()
	{
		SetCustomizations(flashScene, equippedCustomizations, equippedColours);
	}


	public void SetCustomizationsForInit()
	{
		SetCustomizationsForInit(flashScene, equippedCustomizations, equippedColours);
	}


	/// <summary>
	/// False when not editing. Only the committed map is checked for the key; the edited map is
	/// indexed directly, relying on it being a clone with the same keys.
	/// </summary>
	public bool HasCustomizationChange(string part)
	{
		return editing && equippedCustomizations.ContainsKey(part) && editedCustomizations[part] != equippedCustomizations[part];
	}


	public bool HasColourChanges(string part)
	{
		return editing && equippedColours.ContainsKey(part) && editedColours[part] != equippedColours[part];
	}


	/// <summary>
	/// Compares by value membership, not key by key. A change is reported only when some committed
	/// value appears nowhere in the edited map, so swapping {top: a, bottom: b} to {top: b, bottom:
	/// a} returns false. When not editing, the edited maps are null and the result is false.
	/// </summary>
	public bool HasAnyChanges()
	{
		foreach(KeyValuePair<string, string> item in equippedCustomizations)
		{
			if(editedCustomizations != null && !editedCustomizations.ContainsValue(item.Value))
				return true;
		}

		foreach(KeyValuePair<string, string> item in equippedColours)
		{
			if(editedColours != null && !editedColours.ContainsValue(item.Value))
				return true;
		}

		return false;
	}


	//This function retrieves the brand of the equipped third party items
	public Dictionary<string, string> GetThirdPartyEquipmentData()
	{
		CustomizationEngine customizationEngine =  GameManager.Instance.GetGtComponent<CustomizationEngine>();
		Dictionary<string, string> thirdPartyEquipment = new Dictionary<string, string>();
		foreach(KeyValuePair<string, string> item in equippedCustomizations)
		{
			StoreItem storeItem = customizationEngine.GetStoreItem(sex, item.Value);
			if(storeItem != null && storeItem.ThirdPartyItem)
			{
				string slotName = string.IsNullOrEmpty(storeItem.ThirdPartySt2) ? "BRAND" : storeItem.ThirdPartySt2;
				string eventName = string.IsNullOrEmpty(storeItem.ThirdPartyNVal) ? "thirdparty_equipped" : storeItem.ThirdPartyNVal;
				if(!thirdPartyEquipment.ContainsKey(slotName))
					thirdPartyEquipment.Add(slotName, eventName);
			}
		}
		return thirdPartyEquipment;
	}


	/// <summary>
	/// The copies are shallow, so changes can be dropped by discarding them. A second call while
	/// editing is logged and ignored, which keeps the first copies intact.
	/// </summary>
	public void StartEditing()
	{
		if(editing)
		{
			gtLogger.LogWarning("customization", "Calling StartEditing while we are already editing.");
			return;
		}

		// clone our dictionaries
		editedCustomizations = new Dictionary<string, string>(equippedCustomizations);
		editedColours = new Dictionary<string, string>(equippedColours);

		editing = true;
	}


	/// <summary>
	/// Returns false only when gifted items were sent, so the caller can stay in the gifting flow.
	/// With revertChanges set, the copies are simply discarded.
	/// </summary>
	public bool EndEditing(bool revertChanges)
	{
		//true means returning to the unequipped state. false allows gifting continue
		bool completelyReturnToUnequippedState = true;
		
		if(!editing)
		{
			gtLogger.LogWarning("customizaion", "Calling EndEditing when StartEditing was never called");
			return completelyReturnToUnequippedState;
		}

		if(!revertChanges)
		{
			GiftingEngine giftingEngine = GameManager.Instance.GetGtComponent<GiftingEngine>();

			// In gifting mode, every slot or colour whose value differs from the committed state
			// becomes a gift. A slot cleared to empty is not gifted.
			if(giftingEngine.IsActive)
			{
				List<string> unlockedIds = new List<string>();
				Dictionary<string, string> giftItems = new Dictionary<string, string>();


				// find out if we changed anything and needs to be unlocked
				foreach(KeyValuePair<string, string> edited in editedCustomizations)
				{
					// Looks up the committed maps by the edited keys, so a key that was added only
					// during editing would throw KeyNotFoundException.
					if(edited.Value != equippedCustomizations[edited.Key] && edited.Value != String.Empty)
					{
						unlockedIds.Add(edited.Value);
						giftItems.Add(edited.Key, edited.Value);
					}
				}

				foreach(KeyValuePair<string, string> edited in editedColours)
				{
					if(edited.Value != equippedColours[edited.Key])
					{
						// Colour gift ids use the same category;colourId form that UnlockItem
						// stores.
						unlockedIds.Add(GetUnlockItemId(new string[] { edited.Key, edited.Value }));
						giftItems.Add(edited.Key, edited.Value);
					}
				}

				// log the sent gift
				if(giftItems.Count > 0 && giftingEngine.CustCharType == GiftingEngine.CharacterType.Friend)
				{
					Dictionary<string, object> eventData = new Dictionary<string, object>();
					AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
					string items = String.Empty;
					string itemCategories = String.Empty;

					foreach(KeyValuePair<string, string> giftItem in giftItems)
					{
						itemCategories = itemCategories + giftItem.Key + ";";
						items = items + giftItem.Value + ";";
					}

					eventData["item"] = items;
					eventData["item_category"] = itemCategories;

					analyticsManager.AddPlayerData(eventData);
					analyticsManager.LogEvent("GIFT_SENT", "SOCIAL", "GIFT_SENT", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, eventData);
				}



				// gift the items after unlocking them
				if(unlockedIds.Count > 0)
				{
					giftingEngine.SendGiftedItems(unlockedIds.ToArray(), editedCustomizations, editedColours);
					completelyReturnToUnequippedState = false;
				}
			}

			// update our values
			equippedCustomizations = new Dictionary<string, string>(editedCustomizations);
			equippedColours = new Dictionary<string, string>(editedColours);

			// Quest checks run only outside gifting. Each equipped item id is reported as an
			// equip_item goal, and a pending change_top variable is reported once and then
			// removed.
			if(!giftingEngine.IsActive)
			{
				// check goal progress
				QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

				foreach(KeyValuePair<string, string> equippedCustomization in equippedCustomizations)
				{
					questManager.Data.GoalProgressCheck(gtHelpers.Hash("equip_item"), gtHelpers.Hash(equippedCustomization.Value));
				}

				VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();

				string twitterVariable = "change_top";
				string variable = variableTable.GetString(twitterVariable);

				if(!string.IsNullOrEmpty(variable))
				{
					questManager.Data.GoalProgressCheck(gtHelpers.Hash(twitterVariable));
					variableTable.RemoveString(twitterVariable);
				}
			}

			if(saveCallback != null)
				saveCallback(this);
		}


		// Reached on every path except the not-editing warning, so the Equipped properties fall
		// back to the committed maps.
		editedCustomizations = null;
		editedColours = null;

		editing = false;

		return completelyReturnToUnequippedState;
	}


	/// <summary>
	/// The identifiers are joined exactly as UnlockItem joins them. The save runs even when nothing
	/// was removed, and prerequisites unlocked alongside the item stay unlocked.
	/// </summary>
	public void LockItem(params string[] itemIdentifiers)
	{
		string unlockId = GetUnlockItemId(itemIdentifiers);

		if(unlockedItems.Contains(unlockId))
			unlockedItems.Remove(unlockId);

		if(saveCallback != null)
			saveCallback(this);
	}


	/// <summary>
	/// An empty id, or one that is already unlocked, returns early without saving. Otherwise the id
	/// is added, and when it names a store item for this sex, each of that item's RequiredCusts ids
	/// is added directly. Those prerequisites' own prerequisites are not followed.
	/// </summary>
	public void UnlockItem(params string[] itemIdentifiers)
	{
		string unlockId = GetUnlockItemId(itemIdentifiers);

		if(String.IsNullOrEmpty(unlockId) || unlockedItems.Contains(unlockId))
			return;

		unlockedItems.Add(unlockId);

		// unlock any prerequisite customizations as well
		CustomizationEngine customizationEngine =  GameManager.Instance.GetGtComponent<CustomizationEngine>();

		if(customizationEngine != null)
		{
			StoreItem storeItem = customizationEngine.GetStoreItem(sex, unlockId);

			if(storeItem != null){
				if(storeItem.RequiredCusts != null && storeItem.RequiredCusts.Length > 0)
				{
					for(int i=0; i<storeItem.RequiredCusts.Length; i++)
					{
						if(!unlockedItems.Contains(storeItem.RequiredCusts[i]))
							unlockedItems.Add(storeItem.RequiredCusts[i]);
					}
				}
			}
		}

		if(saveCallback != null)
			saveCallback(this);
	}


	public bool IsItemUnlocked(params string[] itemIdentifiers)
	{
		string unlockId = GetUnlockItemId(itemIdentifiers);

		if(!unlockedItems.Contains(unlockId))
			return false;

		return true;
	}


	/// <summary>
	/// Re-dresses the character in stages: choose a non-conflicting set of slots, clear all
	/// committed values, fill each chosen slot with a weighted random item, pick weighted colours,
	/// and save. With npcRandomize, lock state is ignored, but store items not marked NpcWearable
	/// are skipped.
	/// </summary>
	public void Randomize(bool npcRandomize = false)
	{
		HashSet<string> cacheUnlockedItems = unlockedItems;
		CustomizationEngine customizationEngine =  GameManager.Instance.GetGtComponent<CustomizationEngine>();
		List<CustomizationSlot> cachedSlots = new List<CustomizationSlot>();
		List<CustomizationSlot> allSlots = new List<CustomizationSlot>();
		List<CustomizationSlot> finalSelectedSlots = new List<CustomizationSlot>();

		foreach(DictionaryEntry pair in FlashSceneData.slots)
		{
			cachedSlots.Add((CustomizationSlot)pair.Value);
			allSlots.Add((CustomizationSlot)pair.Value);
		}

		// figure out which slots are being randomized
		while(cachedSlots.Count > 0)
		{
			CustomizationSlot slotToRandomize = cachedSlots[0];
			List<Customization> availableCustomizations = slotToRandomize.customizations;

			if(availableCustomizations[0].excludeSlots.Count != 0)
			{
				// this customization excludes other customizations, so get those exlusion slots and add them to our list
				// also add the slot we are testing for this case, because we have to have it in the list as well
				List<CustomizationSlot> possibleSlots = GetPossibleExcludeSlots(availableCustomizations[0].excludeSlots, cachedSlots);
				possibleSlots.Add(slotToRandomize);

				CustomizationSlot chosenSlot = possibleSlots[UnityEngine.Random.Range(0, possibleSlots.Count)];

				finalSelectedSlots.Add(chosenSlot);
				RemoveExcludeSlots(chosenSlot, cachedSlots);
			}
			else
			{
				finalSelectedSlots.Add(slotToRandomize);

				cachedSlots.Remove(slotToRandomize);
			}
		}


		// reset all clothes and colours to none
		SetCustomizationsToNone();


		// do our randomization
		for(int i=0; i<finalSelectedSlots.Count; i++)
		{
			CustomizationSlot slot = finalSelectedSlots[i];
			SerializedCust serializedCust = FlashScene.GetSlot(slot.name);
			List<string> availableCustomizations = new List<string>();
			
			// Candidates are unlocked items for the player, or any item for an NPC. "default" is
			// always kept in the NPC case.
			for(int j=0; j<slot.customizations.Count; j++)
			{
				bool resetBool = true;
				
				if(npcRandomize && slot.customizations[j].name != "default"){//make sure no character items are randomized
					StoreItem storeItem = customizationEngine.GetStoreItem(sex, slot.customizations[j].name);
					
					if(storeItem != null && !storeItem.NpcWearable){
						resetBool = false;
					}
				}
				
				if(resetBool == true){
					if(IsItemUnlocked(new string[] { slot.customizations[j].name }) || npcRandomize)
						availableCustomizations.Add(slot.customizations[j].name);
				}
				
				
			}

			// manditory slots are currently "default" slots only, so don't add a none slot when manditory is true
			if(!serializedCust.Manditory)
				availableCustomizations.Add(String.Empty);

			// With no candidates the slot keeps the empty value set above.
			if(availableCustomizations.Count == 0)
				continue;
			
			// randomly equip item using weights.
			int noneChance = 0;

			if(sex == Player.SexType.boy)
			{
				if(customizationEngine.BoySlotNoneChance.ContainsKey(slot.name))
					noneChance = customizationEngine.BoySlotNoneChance[slot.name];
			}
			else
			{
				if(customizationEngine.GirlSlotNoneChance.ContainsKey(slot.name))
					noneChance = customizationEngine.GirlSlotNoneChance[slot.name];
			}

			string selectedCustomization = "None";
			int chance = UnityEngine.Random.Range(0, 100);

			if(chance >= noneChance)
			{
				// not "None"

				// Get total weight
				int totalWeight = 0;

				for(int availableCustIdx = 0; availableCustIdx < availableCustomizations.Count; availableCustIdx++)
				{
					if(availableCustomizations[availableCustIdx].ToLower() != "default")
					{
						StoreItem storeItem = customizationEngine.GetStoreItem(sex, availableCustomizations[availableCustIdx]);

						if(storeItem != null)
							totalWeight += storeItem.Weight;
					}
				}

				float randRoll = UnityEngine.Random.Range(0.0f, 100.0f);
				int rollingChance = 0;

				// find out which item we hit
				for(int availableCustIdx = 0; availableCustIdx < availableCustomizations.Count; availableCustIdx++)
				{
					if(availableCustomizations[availableCustIdx].ToLower() != "default")
					{
						StoreItem storeItem = customizationEngine.GetStoreItem(sex, availableCustomizations[availableCustIdx]);

						if(storeItem != null)
						{
							rollingChance += storeItem.Weight;

							if(randRoll <= ((float)rollingChance / (float)totalWeight) * 100.0f)
							{
								selectedCustomization = storeItem.Name;
								break;
							}
						}
					}
				}
			}

			// Stays "None" when the none roll hits or no weighted item is matched; either way the
			// slot is unequipped.
			if(String.IsNullOrEmpty(selectedCustomization) || selectedCustomization == "None")
			{
				customizationEngine.UnequipCustomization(this, slot.name);
			}
			else
			{
				Customization customization = FlashSceneData.GetCustomization(selectedCustomization);
				StoreItem storeItem = customizationEngine.GetStoreItem(sex, selectedCustomization);

				if(storeItem != null)
				{
					// The tights fix is computed before equipping and applied after it, using the
					// NPC's sex, or girl when there is no NPC.
					string tightsFixType;

					if (npc != null)
					{
						tightsFixType = customizationEngine.TightsFix(customization, storeItem, this, npc.Sex);
					}
					else
					{
						tightsFixType = customizationEngine.TightsFix(customization, storeItem, this, Player.SexType.girl);
					}

					// Makeup is not equipped directly. MakeupHack reads the suffix of the makeup
					// the scene currently shows in that slot, not the item just chosen.
					// ApplyMakeupHack then joins that suffix to the current eye customization's
					// prefix.
					if(customization.slot == "makeup")
					{
						// check if we are already somewhere on our mouth or eye
						string makeupType = MakeupHack(customization, customization.slot, true);

						if(makeupType != null)
						{
							SerializedCust serializedEyeCust = FlashScene.GetSlot("eye");
							CustomizationSlot eyeSlot = FlashSceneData.GetSlot("eye");
							// SelectedCust is 1-based, hence the -1.
							Customization currentEyeCust = eyeSlot.customizations[serializedEyeCust.SelectedCust - 1];

							ApplyMakeupHack(makeupType, currentEyeCust);
						}
					}
					else
					{
						customizationEngine.EquipCustomization(this, customization, storeItem, npcRandomize);
					}

					if (npc != null)
					{
						customizationEngine.ApplyTightsFix(tightsFixType, this, npc.Sex);
					}
					else
					{
						customizationEngine.ApplyTightsFix(tightsFixType, this, Player.SexType.girl);
					}
				}
			}
		}


		// colour randomization
		Dictionary<string, StoreColourItem> cachedItems = new Dictionary<string, StoreColourItem>();
		HashSet<string> coloursSet = new HashSet<string>();
		foreach(DictionaryEntry slotPair in FlashSceneData.slots)
		{
			CustomizationSlot slot = (CustomizationSlot)slotPair.Value;

			if(String.IsNullOrEmpty(slot.ColourCategory) || !customizationEngine.StoreColourItems.ContainsKey(slot.ColourCategory)
			|| coloursSet.Contains(slot.ColourCategory))
				continue;


			// select which colour is going to be equipped
			StoreColourItem storeColourItem = null;
			if(!cachedItems.ContainsKey(slot.ColourCategory))
			{
				List<StoreColourItem> availableColours = customizationEngine.GetEquippableStoreColourItems(this, slot.ColourCategory);

				// get total weight
				int totalWeight = 0;

				for(int i=0; i<availableColours.Count; i++)
					totalWeight += availableColours[i].Weight;


				float randRoll = UnityEngine.Random.Range(0.0f, 100.0f);
				int rollingChance = 0;

				// find out which item we hit
				for(int i=0; i<availableColours.Count; i++)
				{
					rollingChance += availableColours[i].Weight;

					if(randRoll <= ((float)rollingChance / (float)totalWeight) * 100.0f)
					{
						storeColourItem = availableColours[i];
						break;
					}
				}

				// Hair, eyebrow and beard are linked. The first of them to be processed rolls a
				// colour, and the equippable entries with the same Colour in all three categories
				// are cached, so the other two reuse them instead of rolling. A category with no
				// matching colour rolls on its own later.
				if(slot.ColourCategory == "hair_colour" || slot.ColourCategory == "eyebrow_colour" || slot.ColourCategory == "beard_colour")
				{
					// match the eyebrow colour and beard to the hair!
					List<StoreColourItem> hairColours = customizationEngine.GetEquippableStoreColourItems(this, "hair_colour");

					StoreColourItem foundHairStoreItem = null;

					foreach(StoreColourItem item in hairColours)
					{
						if(item.Colour == storeColourItem.Colour)
						{
							foundHairStoreItem = item;
							break;
						}
					}

					if(foundHairStoreItem != null)
						cachedItems.Add("hair_colour", foundHairStoreItem);


					List<StoreColourItem> eyebrowColours = customizationEngine.GetEquippableStoreColourItems(this, "eyebrow_colour");

					StoreColourItem foundEyebrowStoreItem = null;

					foreach(StoreColourItem item in eyebrowColours)
					{
						if(item.Colour == storeColourItem.Colour)
						{
							foundEyebrowStoreItem = item;
							break;
						}
					}

					if(foundEyebrowStoreItem != null)
						cachedItems.Add("eyebrow_colour", foundEyebrowStoreItem);

					List<StoreColourItem> beardColours = customizationEngine.GetEquippableStoreColourItems(this, "beard_colour");

					StoreColourItem foundBeardStoreItem = null;

					foreach(StoreColourItem item in beardColours)
					{
						if(item.Colour == storeColourItem.Colour)
						{
							foundBeardStoreItem = item;
							break;
						}
					}

					if(foundBeardStoreItem != null)
						cachedItems.Add("beard_colour", foundBeardStoreItem);
				}
				else
				{
					cachedItems.Add(slot.ColourCategory, storeColourItem);
				}
			}
			else
			{
				storeColourItem = cachedItems[slot.ColourCategory];
			}
			coloursSet.Add(slot.ColourCategory);

			if(storeColourItem != null)
			{
				customizationEngine.EquipColour(this, storeColourItem);
			}
		}

		// special case: items can be unlocked via unlocked tables, so if we are an NPC we need to unlock those
		// items so we choose from those that are unlocked instead of all possible colours
		if(npcRandomize)
		{
			InitUnlockedForNpc();

			// if we have any haircuts, makeups, etc, also unlock those
			foreach(string id in cacheUnlockedItems)
				unlockedItems.Add(id);
		}

		if(saveCallback != null)
			saveCallback(this);
	}


	/// <summary>
	/// Returns the selected name from its first '_' onward, so "head1_red" gives "_red". Returns
	/// null for a call that is not mouth or eye (unless makeup is true), for a missing slot, or for
	/// an out-of-range selection.
	/// </summary>
	public string MakeupHack(Customization customization, string suffixOf, bool makeup = false)
    {
        if (!makeup && customization.slot != "mouth" && customization.slot != "eye")
            return null;

        gtFlashSceneData sceneData = FlashScene.GetSceneData();
        SerializedCust slot = FlashScene.GetSlot(suffixOf);
        CustomizationSlot makeupSlot = sceneData.GetSlot(suffixOf);

        if (makeupSlot == null || slot == null)
            return null;

        // An index past the end of the list is reported as a handled exception instead of being
        // thrown.
        if (slot.SelectedCust - 1 >= makeupSlot.customizations.Count)
        {
            gtCrittercism.LogHandledException("CustomizationHandler.MakeupHack - slot.SelectedCust - 1 was greater than makeupSlot.customizations.Count");
            return null;
        }

        Customization currentMakeup = makeupSlot.customizations[slot.SelectedCust - 1];
        string makeupSuffix = currentMakeup.name.Substring(currentMakeup.name.IndexOf('_'));

        return makeupSuffix;
    }


    /// <summary>
    /// Rebuilds an item name from the text before the first '_' in the customization plus the
    /// suffix, so "head2" and "_red" give "head2_red". The item is equipped only if it exists in
    /// the store and is unlocked; otherwise nothing changes.
    /// </summary>
    public void ApplyMakeupHack(string makeupSuffix, Customization customization)
    {
        if (String.IsNullOrEmpty(makeupSuffix))
            return;

        CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

        // reconstruct headtype
        string prefix = customization.name.Substring(0, customization.name.IndexOf('_'));

        string itemName = prefix + makeupSuffix;
        StoreItem storeItem = customizationEngine.GetStoreItem(sex, itemName);

        if (storeItem == null)
        {
            gtLogger.LogWarning("customization", "Makeup hack failed, could not find the StoreItem for the makeup \"{0}\"", itemName);
            return;
        }

        if (IsItemUnlocked(itemName))
        {
            gtFlashSceneData sceneData = FlashScene.GetSceneData();
            Customization myMakeup = sceneData.GetCustomization(itemName);


            customizationEngine.EquipCustomization(this, myMakeup, storeItem, false);
        }
    }


	/// <summary>
	/// Writes the committed state only, never the edited copies. Missing keys are added and then
	/// updated in the same call. Unlocked ids are copied into a list, and an empty required map is
	/// not written at all.
	/// </summary>
	public void UpdateSaveData(SaveFile saveFile)
	{
		List<string> itemList = new List<string>();

		foreach(string item in unlockedItems)
			itemList.Add(item);

		if(!saveFile.Data.ContainsKey(EQUIPPED_CUSTOMIZATIONS_KEY))
			saveFile.AddToSave(EQUIPPED_CUSTOMIZATIONS_KEY, equippedCustomizations);

		if(!saveFile.Data.ContainsKey(EQUIPPED_COLOURS_KEY))
			saveFile.AddToSave(EQUIPPED_COLOURS_KEY, equippedColours);

		if(!saveFile.Data.ContainsKey(UNLOCKED_ITEMS_KEY))
			saveFile.AddToSave(UNLOCKED_ITEMS_KEY, itemList);

		if(RequiredCustomizations.Count > 0)
		{
			if (!saveFile.Data.ContainsKey(REQUIRED_CUSTOMIZATIONS_KEY))
				saveFile.AddToSave(REQUIRED_CUSTOMIZATIONS_KEY, RequiredCustomizations);

			saveFile.UpdateInSave(REQUIRED_CUSTOMIZATIONS_KEY, RequiredCustomizations, false);
		}


		saveFile.UpdateInSave(EQUIPPED_CUSTOMIZATIONS_KEY, equippedCustomizations, false);
		saveFile.UpdateInSave(EQUIPPED_COLOURS_KEY, equippedColours, false);
		saveFile.UpdateInSave(UNLOCKED_ITEMS_KEY, itemList, false);
	}


	/// <summary>
	/// Each unlock goes through UnlockItem, so prerequisites come along and the save callback fires
	/// for each new id.
	/// </summary>
	private void InitUnlockedForPlayer()
	{
		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

		foreach(KeyValuePair<string, List<StoreItem>> item in customizationEngine.GetStoreItems(sex))
		{
			List<StoreItem> items = item.Value;

			for(int i=0; i<items.Count; i++)
			{
				// skip hidden items or items above level 1
				if(items[i].Hidden != 0 || items[i].Level > 1 || items[i].GroupLevel > 1)
					continue;

				UnlockItem(items[i].Name);
			}
		}

		foreach(KeyValuePair<string, List<StoreColourItem>> item in customizationEngine.StoreColourItems)
		{
			List<StoreColourItem> items = item.Value;

			for(int i=0; i<items.Count; i++)
			{
				StoreColourItem storeItem = items[i];

				// skip items that are above level 1 or cost money
				if(storeItem.Level > 1 || storeItem.SoftCost != 0 || storeItem.HardCost != 0)
					continue;

				UnlockItem(storeItem.ColourCategory, storeItem.ColourId);
			}
		}
	}


	/// <summary>
	/// Unlocks whatever is currently equipped. An empty item value is dropped by UnlockItem's empty
	/// check, but an empty colour still produces "category;" and is unlocked.
	/// </summary>
	private void InitUnlockedForNpc()
	{
		foreach(KeyValuePair<string, string> kvp in equippedCustomizations)
			UnlockItem(kvp.Value);

		foreach(KeyValuePair<string, string> kvp in equippedColours)
			UnlockItem(kvp.Key, kvp.Value);
	}


	/// <summary>
	/// Joins the identifiers with ';' and no trailing separator, so ("hair_colour", "3") gives
	/// "hair_colour;3". A single id is returned as it is, and no ids give an empty string.
	/// </summary>
	private string GetUnlockItemId(params string[] ids)
	{
		string unlockId = String.Empty;

		for(int i=0; i<ids.Length; i++)
		{
			if(i > 0)
				unlockId += ";";

			unlockId += ids[i];
		}

		return unlockId;
	}


	/// <summary>
	/// Returns the pending slots named in excludes, in excludes order. Names that are not pending
	/// are skipped, and each name matches at most one slot.
	/// </summary>
	private List<CustomizationSlot> GetPossibleExcludeSlots(List<string> excludes, List<CustomizationSlot> slots)
	{
		List<CustomizationSlot> possibleSlots = new List<CustomizationSlot>();

		for(int i=0; i<excludes.Count; i++)
		{
			for(int j=0; j<slots.Count; j++)
			{
				if(excludes[i] == slots[j].name)
				{
					possibleSlots.Add(slots[j]);
					break;
				}
			}
		}

		return possibleSlots;
	}


	/// <summary>
	/// Removes the chosen slot, then, for each name its first customization excludes, the first
	/// pending slot with that name.
	/// </summary>
	private void RemoveExcludeSlots(CustomizationSlot slot, List<CustomizationSlot> slots)
	{
		slots.Remove(slot);

		List<string> excludes = slot.customizations[0].excludeSlots;

		for(int i=0; i<excludes.Count; i++)
		{
			for(int j=0; j<slots.Count; j++)
			{
				if(excludes[i] == slots[j].name)
				{
					slots.RemoveAt(j);
					break;
				}
			}
		}
	}


	/// <summary>
	/// The keys are snapshotted into a list before the values are overwritten, so neither
	/// dictionary is modified while it is being enumerated.
	/// </summary>
	private void SetCustomizationsToNone()
	{
		List<string> keys = new List<string>();

		foreach(KeyValuePair<string, string> kvp in equippedCustomizations)
			keys.Add(kvp.Key);

		for(int i=0; i<keys.Count; i++)
			equippedCustomizations[keys[i]] = String.Empty;

		keys.Clear();

		foreach(KeyValuePair<string, string> kvp in equippedColours)
			keys.Add(kvp.Key);

		for(int i=0; i<keys.Count; i++)
			equippedColours[keys[i]] = String.Empty;
	}
}
