using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Utilities;

public class CustomizationEngine : gtComponent
{
    private const string NotifTypeString = "new_customization";
    private const int currentSaveVersion = 1;
    private const string SaveFileName = "CustEngineData";
    private const string optionsDictString = "options";
    private const string partyCooldownsKey = "partyCooldowns";

    [SerializeField]
    private TextAsset StoreItemsGirlCSV;
    [SerializeField]
    private TextAsset StoreItemsBoyCSV;
    [SerializeField]
    private TextAsset StoreColoursCSV;
    [SerializeField]
    private TextAsset FeaturedClothingCSV;

    private Dictionary<string, List<StoreItem>> girlStoreItems;
    private Dictionary<string, List<StoreItem>> boyStoreItems;
    private Dictionary<string, List<StoreColourItem>> storeColourItems;
    private Dictionary<string, FeaturedItem> featuredClothingItems;
    private Dictionary<string, uint> partyCooldowns = new Dictionary<string, uint>();

    public Dictionary<string, List<StoreItem>> GirlStoreItems { get { return this.girlStoreItems; } }
    public Dictionary<string, List<StoreItem>> BoyStoreItems { get { return this.boyStoreItems; } }
    public Dictionary<string, List<StoreColourItem>> StoreColourItems { get { return this.storeColourItems; } }
    public Dictionary<string, FeaturedItem> FeaturedItems { get { return this.featuredClothingItems; } }
    public Dictionary<string, int> GirlSlotNoneChance { get; private set; }
    public Dictionary<string, int> BoySlotNoneChance { get; private set; }

    private UIManager uiManager;
    private Player player;
    private SaveGameManager saveGameManager;
    private SaveFile saveData;
    private HashSet<string> optionsHashSet;

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        this.uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        this.player = GameManager.Instance.GetGtComponent<Player>();

        this.saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        object loadedData = saveGameManager.GetSaveData(CustomizationEngine.SaveFileName);
        if (loadedData != null)
        {
            this.LoadSavedData(loadedData as Dictionary<string, object>);
        }
        else
        {
            this.SetupSaveData();
            gtLogger.LogWarning("SelfieData", "No save data was loaded, does it exist?");
        }

        this.saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTriggered;

        Dictionary<string, int> npcCustomizationSlotOptions;
        this.girlStoreItems = this.LoadStoreOptionsCSV(this.StoreItemsGirlCSV, out npcCustomizationSlotOptions);
        this.GirlSlotNoneChance = npcCustomizationSlotOptions;
        this.boyStoreItems = this.LoadStoreOptionsCSV(this.StoreItemsBoyCSV, out npcCustomizationSlotOptions);
        this.BoySlotNoneChance = npcCustomizationSlotOptions;
        this.storeColourItems = this.LoadStoreOptionsColoursCSV(this.StoreColoursCSV);
        this.featuredClothingItems = this.LoadFeaturedClothingCSV(this.FeaturedClothingCSV);

        if (this.optionsHashSet != null && this.optionsHashSet.Count > 0)
        {
            Dictionary<string, List<StoreItem>> storeItems = new Dictionary<string, List<StoreItem>>();
            if (this.player.Sex == Player.SexType.girl)
            {
                storeItems = this.girlStoreItems;
            }
            else
            {
                storeItems = this.boyStoreItems;
            }

            foreach (string key in storeItems.Keys)
            {
                foreach (StoreItem item in storeItems[key])
                {
                    if (!this.optionsHashSet.Contains(item.Name))
                    {
                        // There is a new item in the list. Add a call out.
                        this.uiManager.ActivateBreadCrumbCallouts("Customization", item.Name);
                        this.optionsHashSet.Add(item.Name);
                    }
                }
            }
        }
    }

    // Public Methods 
    // -------------------------------------------------------------------------------------
    public void SetPartyCooldowns()
    {
        // Set the party cooldowns based on the currently equipped items. Currently
        // we just use a dress if equipped, otherwise a top and bottom.
        if (GameManager.Instance.SyncingTimeWithServer)
        {
            return;
        }

        uint currentTime = gtTime.SecondsSince1970();
        string dressName = string.Empty;
        string skirtName = string.Empty;
        if (this.player.Sex == Player.SexType.girl)
        {
            dressName = this.player.CustomizationHandler.EquippedCustomizations["dresses"];
            skirtName = this.player.CustomizationHandler.EquippedCustomizations["skirt"];
        }

        string topName = this.player.CustomizationHandler.EquippedCustomizations["tops"];
        string bottomName = this.player.CustomizationHandler.EquippedCustomizations["bottoms"];
        if (!string.IsNullOrEmpty(dressName))
        {
            this.partyCooldowns[dressName] = currentTime;
            if (!string.IsNullOrEmpty(topName) || !string.IsNullOrEmpty(bottomName) || !string.IsNullOrEmpty(skirtName))
            {
                gtCrittercism.LogHandledException(string.Format("Party cooldowns set for dress, but the player was wearing additional items: \ntop {0}\nbottoms {1}\nskirt {2}", topName, bottomName, skirtName));
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(topName))
            {
                this.partyCooldowns[topName] = currentTime;
            }

            if (!string.IsNullOrEmpty(bottomName))
            {
                this.partyCooldowns[bottomName] = currentTime;
            }
            else if (!string.IsNullOrEmpty(skirtName))
            {
                this.partyCooldowns[skirtName] = currentTime;
            }
        }
    }

    public bool IsItemOnPartyCooldown(out Dictionary<string, string> itemsOnCooldown)
    {
        itemsOnCooldown = new Dictionary<string, string>();

        if (GameManager.Instance.SyncingTimeWithServer)
        {
            return true;
        }

        uint currentTime = gtTime.SecondsSince1970();
        string dressName = string.Empty;
        string skirtName = string.Empty;
        if (this.player.Sex == Player.SexType.girl)
        {
            dressName = this.player.CustomizationHandler.EquippedCustomizations["dresses"];
            skirtName = this.player.CustomizationHandler.EquippedCustomizations["skirt"];
        }

        string topName = this.player.CustomizationHandler.EquippedCustomizations["tops"];
        string bottomName = this.player.CustomizationHandler.EquippedCustomizations["bottoms"];
        bool cooldownIsActive = false;
        Dictionary<string, List<StoreItem>> storeItems = this.player.Sex == Player.SexType.girl ? this.GirlStoreItems : this.BoyStoreItems;

        // Check top and dress slots.
        if ((!string.IsNullOrEmpty(dressName) && this.partyCooldowns.ContainsKey(dressName)) || (!string.IsNullOrEmpty(topName) && this.partyCooldowns.ContainsKey(topName)))
        {
            // Do the store item search once.
            foreach (StoreItem item in storeItems["tops"])
            {
                if (item.Name == dressName)
                {
                    cooldownIsActive = this.IsItemOnCooldown(item, currentTime, ref dressName);
                    if (!string.IsNullOrEmpty(dressName))
                    {
                        itemsOnCooldown["tops"] = dressName;
                    }

                    return cooldownIsActive;
                }
                else if (item.Name == topName && this.partyCooldowns.ContainsKey(topName))
                {
                    cooldownIsActive = this.IsItemOnCooldown(item, currentTime, ref topName);

                    break;
                }
            }

            if (!cooldownIsActive)
            {
                topName = string.Empty;
            }
        }
        else
        {
            dressName = string.Empty;
            topName = string.Empty;
        }

        // Check bottom and skirt slots.
        if ((!string.IsNullOrEmpty(bottomName) && this.partyCooldowns.ContainsKey(bottomName)) || (!string.IsNullOrEmpty(skirtName) && this.partyCooldowns.ContainsKey(skirtName)))
        {
            bool itemFound = false;

            // Do the store item search only once.
            foreach (StoreItem item in storeItems["pants"])
            {
                if ((item.Name == bottomName && this.IsItemOnCooldown(item, currentTime, ref bottomName))
                        || (item.Name == skirtName && this.IsItemOnCooldown(item, currentTime, ref skirtName)))
                {
                    cooldownIsActive = true;
                    itemFound = true;
                    break;
                }
            }

            if (!itemFound)
            {
                bottomName = string.Empty;
                skirtName = string.Empty;
            }
        }
        else
        {
            bottomName = string.Empty;
            skirtName = string.Empty;
        }

        // Store the names of all cooldown active items.
        if (!string.IsNullOrEmpty(topName))
        {
            itemsOnCooldown["tops"] = topName;
        }

        if (!string.IsNullOrEmpty(bottomName))
        {
            itemsOnCooldown["pants"] = bottomName;
        }
        else if (!string.IsNullOrEmpty(skirtName))
        {
            itemsOnCooldown["pants"] = skirtName;
        }
        return cooldownIsActive;
    }

    public int GetPartyCooldownInSeconds(StoreItem storeItem)
    {
        if (storeItem != null && this.partyCooldowns.ContainsKey(storeItem.Name))
        {
            // If on time sync return the cooldown directly.
            if (GameManager.Instance.SyncingTimeWithServer)
            {
                return storeItem.PartyCooldown;
            }

            uint currentTime = gtTime.SecondsSince1970();
            int seconds = Mathf.Max(storeItem.PartyCooldown - (int)(currentTime - this.partyCooldowns[storeItem.Name]), 0);

            // If the item is off cooldown, remove it from the dictionary.
            if (seconds <= 0)
            {
                this.partyCooldowns.Remove(storeItem.Name);
            }

            return seconds;
        }
        else if (storeItem == null)
        {
            gtCrittercism.LogHandledException("Tried to get party cooldown for a null store item.");
        }

        return -1;
    }

    private bool IsItemOnCooldown(StoreItem storeItem, uint currentTime, ref string itemName)
    {
        if (storeItem != null && storeItem.PartyCooldown > 0 && this.partyCooldowns.ContainsKey(itemName))
        {
            if (currentTime >= this.partyCooldowns[itemName] + storeItem.PartyCooldown)
            {
                this.partyCooldowns.Remove(itemName);
                itemName = string.Empty;
                return false;
            }

            return true;
        }

        itemName = string.Empty;
        return false;
    }

    public void PopulateOptionsList()
    {
        Dictionary<string, List<StoreItem>> storeItems = new Dictionary<string, List<StoreItem>>();
        if (this.player.Sex == Player.SexType.girl)
        {
            storeItems = this.girlStoreItems;
        }
        else
        {
            storeItems = this.boyStoreItems;
        }

        this.optionsHashSet = new HashSet<string>();
        foreach (string key in storeItems.Keys)
        {
            foreach (StoreItem item in storeItems[key])
            {
                this.optionsHashSet.Add(item.Name);
            }
        }
    }

    public void ShowNewCustNotification()
    {
        if (this.uiManager.CurrentUIScreenName != "Customization")
        {
            NotificationTray notifTray = GameManager.Instance.GetGtComponent<NotificationTray>();
            if (!notifTray.IsQueued(CustomizationEngine.NotifTypeString))
            {
                notifTray.QueueItem(CustomizationEngine.NotifTypeString);
            }
        }
    }

    public List<StoreItem> GetEquippableStoreItems(CustomizationHandler handler, string category, bool allowAll)
    {
        // Fetch items for current sex.
        Dictionary<string, List<StoreItem>> storeItems = this.GetStoreItems(handler.Sex);
        List<StoreItem> equippableItems = new List<StoreItem>();

        if (category == "featured")
        {
            foreach (KeyValuePair<string, List<StoreItem>> items in storeItems)
            {
                for (int listIndex = 0; listIndex < items.Value.Count; ++listIndex)
                {
                    if (this.StoreItemIsFeatured(items.Value[listIndex]))
                    {
                        equippableItems.Add(items.Value[listIndex]);
                    }
                }
            }

            return equippableItems;
        }
        else if (!storeItems.ContainsKey(category))
        {
            gtLogger.LogWarning("customization", "Category \"{0}\" does not exist in the store options CSV", category);
            return equippableItems;
        }
        else
        {
            Customization[] allCusts = handler.FlashSceneData.customizationList;
            List<StoreItem> listToFilter = storeItems[category];

            GiftingEngine gifting = GameManager.Instance.GetGtComponent<GiftingEngine>();
            for (int itemIndex = 0; itemIndex < listToFilter.Count; ++itemIndex)
            {
                for (int custIndex = 0; custIndex < allCusts.Length; ++custIndex)
                {
                    if (allCusts[custIndex].name == listToFilter[itemIndex].Name)
                    {
                        StoreItem curItem = listToFilter[itemIndex];

                        // This is a hack, but a safe hack. Rather than have three almost identical lists
                        // the store items are filtered here.
                        // if there is a gift going on and the gift recepient is a friend and the current store item is already unlocked
                        // dont allow it to be gifted. there are some colors like white and blonde and some hair that cant be recolored that
                        // the user should never be able to give.
                        if (gifting.IsActive && gifting.CustCharType == GiftingEngine.CharacterType.Friend &&
                                    handler.IsItemUnlocked(curItem.Name))
                        {
                            break;
                        }

                        if ((curItem.Hidden == 1 ||
                                    curItem.Hidden == 2) && !handler.IsItemUnlocked(curItem.Name) && !allowAll)
                        {
                            break;
                        }

                        if (this.IsStoreItemExcluded(curItem, handler.EquippedCustomizations))
                        {
                            break;
                        }

                        equippableItems.Add(curItem);
                        break;
                    }
                }
            }
            return equippableItems;
        }
    }

    public List<StoreColourItem> GetEquippableStoreColourItems(CustomizationHandler handler, string category)
    {
        if (!this.storeColourItems.ContainsKey(category))
        {
            return null;
        }

        List<StoreColourItem> equippableItems = new List<StoreColourItem>();
        List<StoreColourItem> allCols = this.storeColourItems[category];
        for (int colIndex = allCols.Count - 1; colIndex >= 0; colIndex--)
        {
            List<string> colExUnlocks = allCols[colIndex].Excludes;
            bool excludesApply = false;

            if (colExUnlocks != null)
            {
                for (int exIndex = 0; exIndex < colExUnlocks.Count; ++exIndex)
                {
                    string excludeItem = colExUnlocks[exIndex];
                    foreach (KeyValuePair<string, StoreColourItem> equippedItem in this.GetEquippedStoreColourItems(handler))
                    {
                        if (excludeItem == equippedItem.Value.ColourId)
                        {
                            excludesApply = true;
                            break;
                        }
                    }

                    if (excludesApply)
                    {
                        break;
                    }
                }

                if (excludesApply == false)
                {
                    equippableItems.Insert(0, allCols[colIndex]);
                }
            }
        }

        return equippableItems;
    }

    public List<StoreItem> GetUnpurchasedStoreItems(CustomizationHandler handler)
    {
        List<StoreItem> unpurchasedStoreItems = new List<StoreItem>();
        foreach (KeyValuePair<string, string> kvp in handler.EquippedCustomizations)
        {
            StoreItem storeItem = this.GetStoreItem(handler.Sex, kvp.Value);
            if (storeItem != null && !handler.IsItemUnlocked(storeItem.Name))
            {
                if (storeItem.SoftCost > 0 || storeItem.HardCost > 0)
                {
                    unpurchasedStoreItems.Add(storeItem);
                }
            }
        }

        return unpurchasedStoreItems;
    }

    public List<StoreColourItem> GetUnpurchasedStoreColourItems(CustomizationHandler handler)
    {
        List<StoreColourItem> unpurchasedColourItems = new List<StoreColourItem>();
        foreach (KeyValuePair<string, string> kvp in handler.EquippedColours)
        {
            StoreColourItem storeColourItem = this.GetStoreColourItem(kvp.Key, kvp.Value);
            if (storeColourItem != null && !handler.IsItemUnlocked(kvp.Key, storeColourItem.ColourId))
            {
                unpurchasedColourItems.Add(storeColourItem);
            }
        }

        return unpurchasedColourItems;
    }

    public void EquipCustomization(CustomizationHandler handler, Customization customization, StoreItem storeItem, bool allowAllCusts = false)
    {
        if (handler == null || customization == null || storeItem == null)
        {
            gtLogger.LogWarning("game", "Invalid customization. Can not equip.");
            return;
        }

        // If we already have this customization applied then don't re equip it, this can sometimes lead to weirdness.
        if (handler.EquippedCustomizations.ContainsValue(customization.name))
        {
            return;
        }

        handler.FlashScene.SelectCustomization(customization.name, customization.slot);

        // Find all the required customizations.
        if (storeItem != null)
        {
            // First remove old required items from the dictionary.
            List<string> toRemove = new List<string>();
            List<string> alreadyVisited = new List<string>();
            foreach (KeyValuePair<string, string[]> keyValue in handler.RequiredCustomizations)
            {
                List<string> skippedSlots = new List<string>();
                skippedSlots.Add(keyValue.Key);
                foreach (string reqCust in keyValue.Value)
                {
                    skippedSlots.Add(reqCust);
                }

                for (int skippedSlotsIndex = 0; skippedSlotsIndex < skippedSlots.Count; skippedSlotsIndex++)
                {
                    string skippedSlot = skippedSlots[skippedSlotsIndex];
                    
                    if (handler.EquippedCustomizations.ContainsValue(skippedSlot) && !alreadyVisited.Contains(skippedSlot))
                    {
                        alreadyVisited.Add(skippedSlot);

                        Customization curCustOnTorso = handler.FlashSceneData.GetCustomization(storeItem.Name);
                        Customization curCustOnRequired = handler.FlashSceneData.GetCustomization(skippedSlot);
                        StoreItem requiredItem = this.GetStoreItem(handler.Sex, skippedSlot);

                        // Iterate through the required customization and see if we should allow the equipping of the new required one.
                        // This is to make sure that if you equipped a torso item that brings with it a new top that you dont have an incompatible
                        // bottom equipped with it. 
                        if (curCustOnTorso.slot == curCustOnRequired.slot)
                        {
                            if (requiredItem != null)
                            {
                                if (requiredItem.RequiredCusts.Length > 0)
                                {
                                    for (int i = 0; i < requiredItem.RequiredCusts.Length; ++i)
                                    {
                                        StoreItem childStoreItem = this.GetStoreItem(handler.Sex, requiredItem.RequiredCusts[i]);
                                        Customization childCust = handler.FlashSceneData.GetCustomization(requiredItem.RequiredCusts[i]); // hard edge tight, for example
                                        if (childStoreItem != null && !curCustOnTorso.excludeSlots.Contains(childCust.slot))
                                        {
                                            List<StoreItem> allBottomsList = this.GetEquippableStoreItems(handler, childStoreItem.CategoryId, allowAllCusts);
                                            if (allBottomsList != null)
                                            {
                                                for (int k = 0; k < allBottomsList.Count; ++k)
                                                {
                                                    Customization currCust = handler.FlashSceneData.GetCustomization(allBottomsList[k].Name);
                                                    // even if its already equipped, reequip so its plugged in to the newly equipped slot.
                                                    if (!currCust.excludeSlots.Contains(childCust.slot) && childCust.slot != curCustOnTorso.slot)
                                                    {
                                                        handler.FlashScene.SelectCustomization(allBottomsList[k].Name, childCust.slot);
                                                        // must break because the next equip/unequip will clobber the slot.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // take af look to see if the ones we are switching exclude the stuff we are required custoimizations .
                                // if not make sure we aren't equipping a gloves2 then a pants1 with hard edge excluded
                                if (!curCustOnTorso.excludeSlots.Contains(curCustOnRequired.slot))
                                {
                                    List<StoreItem> allBottomsList = this.GetEquippableStoreItems(handler, requiredItem.CategoryId, allowAllCusts);

                                    for (int k = 0; k < allBottomsList.Count; ++k)
                                    {
                                        Customization currCust = handler.FlashSceneData.GetCustomization(allBottomsList[k].Name);
                                        if (!currCust.excludeSlots.Contains(curCustOnRequired.slot) && curCustOnRequired.slot != curCustOnTorso.slot)
                                        {
                                            handler.FlashScene.SelectCustomization(allBottomsList[k].Name, curCustOnRequired.slot);

                                            // we are going to reequip it so it will be connected to the new parent.
                                            break;
                                        }
                                    }
                                }

                                toRemove.Add(skippedSlot);
                            }
                        }
                        else
                        {
                            // If there is a new required cust we need to remove the dress but only if that required cust is weighing on the
                            // dress slot.
                            StoreItem reqItem = this.GetStoreItem(handler.Sex, skippedSlot);
                            if (reqItem != null && reqItem.RequiredCusts.Length > 0)
                            {
                                bool requiredItemsAreOnSameSlot = false;
                                for (int i = 0; i < reqItem.RequiredCusts.Length; ++i)
                                {
                                    Customization childCust = handler.FlashSceneData.GetCustomization(reqItem.RequiredCusts[i]); // hard edge tight, for example
                                    if (childCust.slot == curCustOnTorso.slot || (curCustOnTorso.slot == "skirt" && childCust.slot == "bottoms"))
                                    {
                                        requiredItemsAreOnSameSlot = true;
                                    }
                                }

                                if (requiredItemsAreOnSameSlot && requiredItem != null)
                                {
                                    // the new equipped we are requiring bumps off a thing we dont actually need
                                    if (!curCustOnTorso.excludeSlots.Contains(curCustOnRequired.slot))
                                    {
                                        List<StoreItem> allBottomsList = this.GetEquippableStoreItems(handler, requiredItem.CategoryId, allowAllCusts);

                                        for (int k = 0; k < allBottomsList.Count; ++k)
                                        {
                                            Customization currCust = handler.FlashSceneData.GetCustomization(allBottomsList[k].Name);
                                            if (!currCust.excludeSlots.Contains(curCustOnRequired.slot) && curCustOnRequired.slot != curCustOnTorso.slot)
                                            {
                                                handler.FlashScene.SelectCustomization(allBottomsList[k].Name, curCustOnRequired.slot);

                                                // we are going to reequip it so it will be connected to the new parent.
                                                break;
                                            }
                                        }
                                    }


                                    toRemove.Add(skippedSlot);
                                }
                            }
                        }
                    }
                }
            }

            // Remove old required customizations that are no longer in play.
            foreach (string removed in toRemove)
            {
                handler.RequiredCustomizations.Remove(removed);
            }

            for (int i = 0; i < storeItem.RequiredCusts.Length; ++i)
            {
                Customization reqCust = handler.FlashSceneData.GetCustomization(storeItem.RequiredCusts[i]);

                // If the customization slot isn't already filled with a non-required item, we have to fill it.
                if (handler.EquippedCustomizations[reqCust.slot] != reqCust.name)
                {
                    handler.FlashScene.SelectCustomization(reqCust.name, reqCust.slot);
                }
            }

            // Keep track of which customization require other customizations.
            // Can't modify a store item to add custs, as these need to be unique to the scene, 
            // and we could be using multiple scenes.
            if (storeItem.RequiredCusts.Length > 0)
            {
                handler.RequiredCustomizations[customization.name] = storeItem.RequiredCusts;
            }
        }

        handler.EquippedCustomizations = this.GetEquippedCustomizations(handler.FlashScene);
        if (storeItem == null)
        {
            return;
        }

        // Remove any customization that this one excludes.
        bool needsReeq = this.RemovedExcludedCustsomizations(handler, storeItem);

        if(needsReeq)
        {
            handler.EquippedCustomizations = this.GetEquippedCustomizations(handler.FlashScene);
        }
    }

    public void UnequipCustomization(CustomizationHandler handler, string slotName)
    {
        handler.FlashScene.DeselectCustomization(slotName);
        handler.EquippedCustomizations = this.GetEquippedCustomizations(handler.FlashScene);
    }

    public void EquipColour(CustomizationHandler handler, StoreColourItem storeColourItem)
    {
        // Get the name of the category for this colour item and type.
        handler.FlashScene.ColourAllCategories(storeColourItem.ColourCategory, storeColourItem.Colour);
        handler.EquippedColours = this.GetEquippedColours(handler.FlashScene);

        bool needsReeq = this.RemovedExcludedColours(handler, storeColourItem);
        if(needsReeq)
        {
            handler.EquippedColours = this.GetEquippedColours(handler.FlashScene);
        }
    }

    public Dictionary<string, string> GetEquippedCustomizations(gtFlashScene flashScene)
    {
        Dictionary<string, string> equippedCustmoizations = new Dictionary<string, string>();

        List<SerializedCust> slots = flashScene.serializedCustomizations;
        for (int slotIndex = 0; slotIndex < slots.Count; ++slotIndex)
        {
            string slotName = slots[slotIndex].SlotName;
            int selectedCust = slots[slotIndex].SelectedCust;

            // If selectedcust is > 0, then we have something equipped.  
            // Look up the string key for the corresponding asset and add it to the map.
            if (selectedCust > 0)
            {
                CustomizationSlot fSlot = flashScene.GetSceneData().GetSlot(slotName);
                if (fSlot != null)
                {
                    equippedCustmoizations[slotName] = fSlot.customizations[selectedCust - 1].name;
                }
            }
            // Otherwise put a blank entry in the map.
            else
            {
                equippedCustmoizations[slotName] = string.Empty;
            }
        }
        return equippedCustmoizations;
    }

    public Dictionary<string, string> GetEquippedColours(gtFlashScene flashScene)
    {
        Dictionary<string, string> equippedColours = new Dictionary<string, string>();

        List<SerializedCust> slots = flashScene.serializedCustomizations;
        for (int slotIndex = 0; slotIndex < slots.Count; ++slotIndex)
        {
            string slotName = slots[slotIndex].SlotName;
            Color slotColour = slots[slotIndex].SelectedColour;
            CustomizationSlot custSlot = flashScene.GetSceneData().GetSlot(slotName);

            if (custSlot == null || string.IsNullOrEmpty(custSlot.ColourCategory))
            {
                continue;
            }

            if (!this.storeColourItems.ContainsKey(custSlot.ColourCategory))
            {
                gtLogger.LogWarning("customization", "There is no colour category \"{0}\" defined in the store_options_colours.csv", custSlot.ColourCategory);
            }
            else
            {
                // Try to look up the store item for a set slot using its colour category and selected colour.
                StoreColourItem storeColourItem = this.GetStoreColourItem(custSlot.ColourCategory, slotColour);
                if (storeColourItem != null)
                {
                    equippedColours[custSlot.ColourCategory] = storeColourItem.ColourId;
                }
                else
                {
                    // Equip default colour if could not find one.
                    equippedColours[custSlot.ColourCategory] = this.storeColourItems[custSlot.ColourCategory][0].ColourId;
                }
            }
        }

        return equippedColours;
    }

    public StoreItem GetStoreItem(Player.SexType sex, string storeItemName)
    {
        Dictionary<string, List<StoreItem>> storeItems = this.GetStoreItems(sex);
        foreach (KeyValuePair<string, List<StoreItem>> kvp in storeItems)
        {
            foreach (StoreItem storeItem in kvp.Value)
            {
                if (storeItemName == storeItem.Name)
                {
                    return storeItem;
                }
            }
        }

        return null;
    }

    public StoreColourItem GetStoreColourItem(string colourCategory, string colourName)
    {
        if (!this.storeColourItems.ContainsKey(colourCategory))
        {
            return null;
        }

        List<StoreColourItem> storeColorList = this.storeColourItems[colourCategory];

        for (int colorIndex = 0; colorIndex < storeColorList.Count; ++colorIndex)
        {
            if (colourName == storeColorList[colorIndex].ColourId)
            {
                return storeColorList[colorIndex];
            }
        }

        return null;
    }

    public StoreColourItem GetStoreColourItem(string colourCategory, Color colour)
    {
        if (!this.storeColourItems.ContainsKey(colourCategory))
        {
            return null;
        }

        List<StoreColourItem> storeColorList = this.storeColourItems[colourCategory];

        for (int colorIndex = 0; colorIndex < storeColorList.Count; ++colorIndex)
        {
            if (colour == storeColorList[colorIndex].Colour)
            {
                return storeColorList[colorIndex];
            }
        }

        return null;
    }

    public Dictionary<string, List<StoreColourItem>> GetStoreColours()
    {
        return this.storeColourItems;
    }

    public Dictionary<string, List<StoreItem>> GetStoreItems(Player.SexType sex)
    {
        switch (sex)
        {
            case Player.SexType.boy:
                return this.boyStoreItems;
            default:
            case Player.SexType.girl:
                return this.girlStoreItems;
        }
    }

    public void SetCallouts(string itemId)
    {
        // Find the callout category that contains the itemId.
        string calloutItemName = string.Empty;
        foreach (KeyValuePair<string, List<StoreItem>> storeItems in this.GetStoreItems())
        {
            foreach (var storeItem in storeItems.Value)
            {
                if (storeItem.Name == itemId)
                {
                    calloutItemName = storeItems.Key;
                }
            }
        }

        this.uiManager.EnableCalloutVisibility(calloutItemName, true);
    }

    public void DeactivateItemCallouts()
    {
        Dictionary<string, List<StoreItem>> storeItems = this.GetStoreItems();

        foreach (KeyValuePair<string, List<StoreItem>> items in storeItems)
        {
            if (!this.uiManager.IsCalloutVisible(items.Key))
            {
                foreach (StoreItem currItem in items.Value)
                {
                    this.uiManager.EnableCalloutVisibility(currItem.Name, false);
                }
            }
        }
    }

    public bool StoreItemIsFeatured(StoreItem item)
    {
        // Hard coded no featured stuff before level 5 and before they get the choice.
        int currentLevel = player.Data.CurrentLevel;
        int kannaiChoiceDone = GameManager.Instance.GetGtComponent<VariableTable>().GetValue("kk_tutorial_done");
        if (item == null || currentLevel < 5 || kannaiChoiceDone == 0)
        {
            return false;
        }

        // if the store item is in the featured list it could be featured.
        // Just because its on the list doesnt mean its featured.. 
        if (!this.FeaturedItems.ContainsKey(item.Name))
        {
            return false;
        }

        // just because its on the list and we have the item doesnt mean its featured.
        FeaturedItem featuredItem = this.FeaturedItems[item.Name];
        if (featuredItem.startTime > gtTime.SecondsSince1970() || gtTime.SecondsSince1970() > featuredItem.endTime)
        {
            return false;
        }

        return true;
    }

    public string GetFeaturedShowLink(StoreItem item)
    {
        if (!this.StoreItemIsFeatured(item))
        {
            return string.Empty;
        }

        FeaturedItem featuredItem = this.FeaturedItems[item.Name];
#if UNITY_IOS
        return featuredItem.iosShowLink;
#else
        return featuredItem.androidShowLink;
#endif
    }

    public string GetFeaturedIdOfItem(string itemId)
    {
        if (this.FeaturedItems.ContainsKey(itemId))
        {
            return this.FeaturedItems[itemId].featuredId;
        }
        return string.Empty;
    }

    public string GetFeaturedIdOfItem(StoreItem item)
    {
        if (item != null)
        {
            return GetFeaturedIdOfItem(item.Name);
        }

        return string.Empty;
    }

    public Sprite GetFeaturedCustBackground(string featuredId)
    {
        Sprite iconSprite = null;

        string key = string.Empty;
        foreach (KeyValuePair<string, FeaturedItem> kv in this.FeaturedItems)
        {
            if ( kv.Value.featuredId == featuredId)
            {
                key = kv.Value.custBackground;
                break;
            }
        }


        CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        if (iconCache != null && !string.IsNullOrEmpty(key))
        {
            iconSprite = iconCache.GetIconFromCache(key);
        }

        return iconSprite;
    }

    /// <summary>
    /// Tights and shoes utilize the tights and feetx custs to fix up the bottom of the characters toes during shoe
    /// transitions. The tight requires the shoes as a required customization slot and vice versa. When transitioning
    /// between flats to heels, we need to then put the tights into a flat to cover the toe stubs.
    /// </summary>
    /// <param name="customization">The new customization.</param>
    /// <param name="storeItem">The store item of the new customization.</param>
    /// <param name="handler">Handler the player's customizations are applied to.</param>
    /// <param name="sex">Sex of the character.</param>
    /// <returns>The name of the tights to equip, or null if no change is needed.</returns>
    public string TightsFix(Customization customization, StoreItem storeItem, CustomizationHandler handler, Player.SexType sex)
    {
        if (customization.slot != "shoes" && customization.slot != "tights")
        {
            return null;
        }

        // If we are after slot is for tights, we need to look up the storeitem for the shoes to which the
        // tight will be connected to.
        if (customization.slot == "tights")
        {
            gtFlashScene scene = handler.FlashScene;
            CustomizationSlot tightsCustomizationSlot = scene.GetSceneData().GetSlot("shoes");
            SerializedCust shoesCust = scene.GetSlot("shoes");
            string tightsCustName = tightsCustomizationSlot.customizations[shoesCust.SelectedCust - 1].name;
            storeItem = this.GetStoreItem(sex, tightsCustName);
        }

        if (storeItem.RequiredCusts.Length == 0)
        {
            gtLogger.LogWarning("customization", "Shoe customization doesn't have any required custs! Shoes need to put on the right feet. Shoe cust: \"{0}\"", customization.name);
            return null;
        }

        // Don't bother if there is no tights equipped.
        CustomizationSlot tightsSlot = handler.FlashScene.GetSceneData().GetSlot("tights");
        SerializedCust tights = handler.FlashScene.GetSlot("tights");
        if (customization.slot != "tights")
        {
            if (tightsSlot == null || tights == null || tights.SelectedCust == 0)
            {
                return null;
            }
        }

        bool wantFlats = storeItem.RequiredCusts[0] == "flatfeet_girl_feet";
        bool wantHighHeels = storeItem.RequiredCusts[0] == "highheel_girl_feet";
        if (!wantFlats && !wantHighHeels)
        {
            gtLogger.LogWarning("customization", "Shoe customizations required cust is not \"flatfeet_girl_feet\" or \"highheel_girl_feet\", cannot complete tights hack, default tights will be equipped.");
            return null;
        }

        string equippedTights;
        if (customization.slot == "tights")
        {
            equippedTights = customization.name;
        }
        else
        {
            equippedTights = tightsSlot.customizations[tights.SelectedCust - 1].name;
        }
        int lastFlats = equippedTights.LastIndexOf("_flat");

        string tightsToEquip = null;
        if (wantHighHeels && lastFlats != -1)
        {
            tightsToEquip = equippedTights.Substring(0, lastFlats);
        }
        else if (wantFlats && lastFlats == -1)
        {
            tightsToEquip = equippedTights + "_flat";
        }
        return tightsToEquip;
    }

    public void ApplyTightsFix(string newTights, CustomizationHandler handler, Player.SexType sex)
    {
        if (!string.IsNullOrEmpty(newTights))
        {
            StoreItem newTightsStoreItem = this.GetStoreItem(sex, newTights);
            if (newTightsStoreItem == null)
            {
                gtLogger.LogWarning("customization", "Tights hack failed, could not find the StoreItem for the tights \"{0}\" (The default tights will be equipped)", newTights);
                return;
            }

            gtFlashSceneData sceneData = handler.FlashScene.GetSceneData();
            Customization newTightsCust = sceneData.GetCustomization(newTights);
            this.EquipCustomization(handler, newTightsCust, newTightsStoreItem, false);
        }
    }

    // Private Functions
    // ---------------------------------------------------------------

    /// <summary>
    /// Checks to see if a store item is excluded by any of the currently applied customizations.
    /// </summary>
    /// <param name="storeItem">The store item to check for exclusions</param>
    /// <param name="appliedCustomizations">A dictionary containing the currently applied customization names</param>
    /// <returns>True if the item is excluded</returns>
    private bool IsStoreItemExcluded(StoreItem storeItem, Dictionary<string, string> appliedCustomizations)
    {
        // Check store item's ExcludeCustomizations names to see if any custs already equipped exclude the storeItem from being equipped.
        for (int i = 0; i < storeItem.ExcludedCusts.Length; ++i)
        {
            foreach (KeyValuePair<string, string> kvp in appliedCustomizations)
            {
                string currCustName = kvp.Value;
                if (currCustName == storeItem.ExcludedCusts[i])
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a dictionary containing all the currently equipped StoreItems.
    /// </summary>
    /// <param name="handler">Current player customization data</param>
    /// <returns>A dictionary containing all the currently equipped StoreItems</returns>
    private Dictionary<string, StoreItem> GetEquippedStoreItems(CustomizationHandler handler)
    {
        Dictionary<string, StoreItem> storeItems = new Dictionary<string, StoreItem>();
        foreach (KeyValuePair<string, string> equippedKvp in handler.EquippedCustomizations)
        {
            string slotName = equippedKvp.Key;
            string equippedCustomization = equippedKvp.Value;
            StoreItem item = this.GetStoreItem(handler.Sex, equippedCustomization);
            if (item != null)
            {
                storeItems[slotName] = item;
            }
        }
        return storeItems;
    }

    /// <summary>
    /// Returns a dictionary containing all the currently equipped StoreColourItems.
    /// </summary>
    /// <param name="handler">Current player customization data</param>
    /// <returns>A dictionary containing all the currently equipped StoreColourItems</returns>
    private Dictionary<string, StoreColourItem> GetEquippedStoreColourItems(CustomizationHandler handler)
    {
        Dictionary<string, StoreColourItem> storeColourItems = new Dictionary<string, StoreColourItem>();
        foreach (KeyValuePair<string, string> equippedKvp in handler.EquippedColours)
        {
            string slotName = equippedKvp.Key;
            string equippedColourName = equippedKvp.Value;
            StoreColourItem item = this.GetStoreColourItem(slotName, equippedColourName);
            if (item != null)
            {
                storeColourItems[slotName] = item;
            }
        }
        return storeColourItems;
    }

    private Dictionary<string, List<StoreItem>> GetStoreItems()
    {
        if (this.player.Sex == Player.SexType.girl)
        {
            return this.GirlStoreItems;
        }
        else
        {
            return this.BoyStoreItems;
        }
    }

    private bool RemovedExcludedColours(CustomizationHandler handler, StoreColourItem storeColourItem)
    {
        Dictionary<string, StoreColourItem> currentColourItems = this.GetEquippedStoreColourItems(handler);
        bool shouldReeq = false;
        foreach (KeyValuePair<string, StoreColourItem> kvp in currentColourItems)
        {
            StoreColourItem currItem = kvp.Value;
            for (int exIndex = 0; exIndex < currItem.Excludes.Count; exIndex++)
            {
                if (storeColourItem.ColourId == currItem.Excludes[exIndex])
                {
                    this.ApplyFirstNonExcludedColour(handler, currItem.ColourCategory);
                    shouldReeq = true;
                    break;
                }
            }
        }
        return shouldReeq;
    }

    private void ApplyFirstNonExcludedColour(CustomizationHandler handler, string colourCategory)
    {
        List<StoreColourItem> storeColourItems = this.GetEquippableStoreColourItems(handler, colourCategory);
        if (storeColourItems == null)
        {
            return;
        }

        for (int colourIndex = 0; colourIndex < storeColourItems.Count; colourIndex++)
        {
            if (handler.IsItemUnlocked(storeColourItems[colourIndex].ColourCategory, storeColourItems[colourIndex].ColourId))
            {
                this.EquipColour(handler, storeColourItems[colourIndex]);
                break;
            }
        }
    }

    private bool RemovedExcludedCustsomizations(CustomizationHandler handler, StoreItem storeItem)
    {
        // If this store item excludes any other custs that are equipped, we need to
        // either unequip those currently applied or equip some other unlocked
        // customization in that specific slot.
        Dictionary<string, StoreItem> currItems = this.GetEquippedStoreItems(handler);
        bool shouldReeq = false;
        foreach (KeyValuePair<string, StoreItem> kvp in currItems)
        {
            StoreItem currItem = kvp.Value;
            for (int i = 0; i < currItem.ExcludedCusts.Length; ++i)
            {
                if (storeItem.Name == currItem.ExcludedCusts[i])
                {
                    StoreItem selectedItem = this.GetStoreItem(handler.Sex, currItem.Name);
                    string slotName = handler.FlashSceneData.GetCustomization(currItem.Name).slot;
                    if(!this.ApplyFirstNonExcludedCustomization(handler, selectedItem.CategoryId, slotName))
                    {
                        this.UnequipCustomization(handler, slotName);
                    }
                    shouldReeq = true;
                    break;
                }
            }
        }
        return shouldReeq;
    }

    /// <summary>
    /// Finds the first unlocked customization in a given category and slot, and equips it.
    /// </summary>
    /// <returns>True if a customization was equipped.</returns>
    private bool ApplyFirstNonExcludedCustomization(CustomizationHandler handler, string category, string slotName)
    {
        // Get free items in this category, remove any in the wrong slot.
        List<StoreItem> items = this.GetEquippableStoreItems(handler, category, false);
        for (int i = items.Count - 1; i >= 0; --i)
        {
            string equippableItemSlotName = handler.FlashSceneData.GetCustomization(items[i].Name).slot;
            if (slotName != equippableItemSlotName)
            {
                items.RemoveAt(i);
            }
        }

        for (int i = 0; i < items.Count; ++i)
        {
            if (handler.IsItemUnlocked(items[i].Name))
            {
                this.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(items[i].Name), items[i], false);
                return true;
            }
        }
        return false;
    }



    private Dictionary<string, List<StoreItem>> LoadStoreOptionsCSV(TextAsset storeOptionsCsv, out Dictionary<string, int> npcSlotOptions)
    {
        Dictionary<string, List<StoreItem>> storeItems = new Dictionary<string, List<StoreItem>>();
        npcSlotOptions = new Dictionary<string, int>();

        // Look for store items text asset,
        // load asset bundle asset instead of editor asset
        TextAsset bundleAsset = gtAssetBundleManager.LoadFile<TextAsset>(storeOptionsCsv.name);
        if (bundleAsset != null)
        {
            storeOptionsCsv = bundleAsset;
        }

        List<List<string>> allLines = gtCSV.GetCSVDataFromTextAsset(storeOptionsCsv);
        
        for (int lineIndex = 0; lineIndex < allLines.Count; ++lineIndex)
        {
            List<string> line = allLines[lineIndex];
            if (line.Count == 0 || line[0].Length == 0 || line[0][0] == '#')
            {
                // Check to see if there is a randomization options category for default probabilities for NPCs.
                if (line.Count > 0 && line[0] == "#randomization_options")
                {
                    lineIndex++;
                    while (lineIndex < allLines.Count - 1)
                    {
                        lineIndex++;
                        line = allLines[lineIndex];

                        int valueIndex = 0;
                        string slotName = string.Empty;
                        if (!string.IsNullOrEmpty(line[valueIndex]))
                        {
                            slotName = line[valueIndex];
                        }
                        else
                        {
                            gtLogger.LogWarning("customization", string.Format("Randomization options: Undefined slot name in: {0} line: {1}", storeOptionsCsv.name, lineIndex));
                        }
                        valueIndex++;

                        int chanceVal = 0;
                        if (!string.IsNullOrEmpty(line[valueIndex]))
                        {
                            if (!int.TryParse(line[valueIndex], out chanceVal))
                            {
                                gtLogger.LogWarning("customization", string.Format("Randomization options: Percent chance cannot be converted to int in: {0} line: {1}", storeOptionsCsv.name, lineIndex));
                            }
                        }

                        npcSlotOptions[slotName] = chanceVal;
                    }

                    // We are done.
                    return storeItems;
                }

                continue;
            }

            StoreItem storeItem = new StoreItem();
            storeItem.CategoryId = line[0];
            storeItem.Name = line[1];
            storeItem.ColourCategory = line[2];
            storeItem.RequiredCusts = (!string.IsNullOrEmpty(line[3])) ? line[3].Split(';') : new string[0];
            storeItem.ExcludedCusts = (!string.IsNullOrEmpty(line[4])) ? line[4].Split(';') : new string[0];
            string strLevel = line[5];
            string strHidden = line[6];
            string strCost = line[7];
            string strHardCost = line[8];
            string strSaleCost = line[9];
            string strSaleHardCost = line[10];
            string strNoNpc = line[11];
            string strGiftCost = line[12];
            string strGiftHardCost = line[13];
            string strNpcSoftCost = line[14];
            string strNpcHardCost = line[15];
            string strNpcRelationshipValue = line[16];
            storeItem.PromoId = line[17];
            string strCurrencyBonus = line[18];
            string strNpcWearable = line[19];
            storeItem.SpecialIcon = line[20];
            string strWeight = line[21];
            string strThirdParty = "0";
            if (line.Count > 22)
            {
                strThirdParty = line[22];
            }

            string strHeaderIcon = string.Empty;
            if (line.Count > 23)
            {
                strHeaderIcon = line[23];
            }

            string strHeaderFeature = string.Empty;
            if (line.Count > 24)
            {
                strHeaderFeature = line[24];
            }

            string strThirdPartySt2 = string.Empty;
            if (line.Count > 25)
            {
                strThirdPartySt2 = line[25];
            }

            string strThirdPartyVal = string.Empty;
            if (line.Count > 26)
            {
                strThirdPartyVal = line[26];
            }

            string strGroupLevel = string.Empty;
            if (line.Count > 27)
            {
                strGroupLevel = line[27];
            }

            string strPartyCooldown = string.Empty;
            if (line.Count > 28)
            {
                strPartyCooldown = line[28];
            }

            if (!string.IsNullOrEmpty(strLevel) && !int.TryParse(strLevel, out storeItem.Level))
            {
                gtLogger.LogWarning("customization", "The \"level\" must be an integer in the customization CSV: {0}", strLevel);
            }

            if (!string.IsNullOrEmpty(strHidden) && !int.TryParse(strHidden, out storeItem.Hidden))
            {
                gtLogger.LogWarning("customization", "The \"hidden\" must be an integer in the customization CSV: {0}", strHidden);
            }

            if (!string.IsNullOrEmpty(strCost) && !int.TryParse(strCost, out storeItem.SoftCost))
            {
                gtLogger.LogWarning("customization", "The \"soft_cost\" must be an integer in the customization CSV: {0}", strCost);
            }

            if (!string.IsNullOrEmpty(strHardCost) && !int.TryParse(strHardCost, out storeItem.HardCost))
            {
                gtLogger.LogWarning("customization", "The \"hard_cost\" must be an integer in the customization CSV: {0}", strHardCost);
            }

            if (!string.IsNullOrEmpty(strSaleCost) && !int.TryParse(strSaleCost, out storeItem.SaleSoftCost))
            {
                gtLogger.LogWarning("customization", "The \"sale_soft_cost\" must be an integer in the customization CSV: {0}", strSaleCost);
            }

            if (!string.IsNullOrEmpty(strSaleHardCost) && !int.TryParse(strSaleHardCost, out storeItem.SaleHardCost))
            {
                gtLogger.LogWarning("customization", "The \"sale_hard_cost\" must be an integer in the customization CSV: {0}", strSaleHardCost);
            }

            if (!string.IsNullOrEmpty(strNoNpc) && !bool.TryParse(strNoNpc, out storeItem.NoNpc))
            {
                gtLogger.LogWarning("customization", "The \"no_npc\" must be a boolean in the customization CSV: {0}", strNoNpc);
            }

            if (!string.IsNullOrEmpty(strGiftCost) && !int.TryParse(strGiftCost, out storeItem.GiftSoftCost))
            {
                gtLogger.LogWarning("customization", "The \"gift_soft_cost\" must be an integer in the customization CSV: {0}", strGiftCost);
            }

            if (!string.IsNullOrEmpty(strGiftHardCost) && !int.TryParse(strGiftHardCost, out storeItem.GiftHardCost))
            {
                gtLogger.LogWarning("customization", "The \"gift_hard_cost\" must be an integer in the customization CSV: {0}", strGiftHardCost);
            }

            if (!string.IsNullOrEmpty(strNpcSoftCost) && !int.TryParse(strNpcSoftCost, out storeItem.NpcSoftCost))
            {
                gtLogger.LogWarning("customization", "The \"npc_soft_cost\" must be an integer in the customization CSV: {0}", strNpcSoftCost);
            }

            if (!string.IsNullOrEmpty(strNpcHardCost) && !int.TryParse(strNpcHardCost, out storeItem.NpcHardCost))
            {
                gtLogger.LogWarning("customization", "The \"npc_hard_cost\" must be an integer in the customization CSV: {0}", strNpcHardCost);
            }

            if (!string.IsNullOrEmpty(strNpcRelationshipValue) && !int.TryParse(strNpcRelationshipValue, out storeItem.NpcRelValue))
            {
                gtLogger.LogWarning("customization", "The \"npc_rel_value\" must be an integer in the customization CSV: {0}", strNpcRelationshipValue);
            }

            if (!string.IsNullOrEmpty(strCurrencyBonus) && !double.TryParse(strCurrencyBonus, out storeItem.CurrencyBonus))
            {
                gtLogger.LogWarning("customization", "The \"currency_bonus\" must be a double in the customization CSV: {0}", strCurrencyBonus);
            }

            int npcWearable = 0;
            if (!string.IsNullOrEmpty(strNpcWearable) && !int.TryParse(strNpcWearable, out npcWearable))
            {
                gtLogger.LogWarning("customization", "The \"npc_wearable\" must be a integer in the customization CSV: {0}", strNpcWearable);
            }
            storeItem.NpcWearable = (npcWearable == 0) ? false : true;

            if (!string.IsNullOrEmpty(strWeight) && !int.TryParse(strWeight, out storeItem.Weight))
            {
                gtLogger.LogWarning("customization", "The \"weight\" must be an integer in the customization CSV: {0}", strWeight);
            }

            int thirdPartyInt = 0;
            if (!string.IsNullOrEmpty(strThirdParty) && !int.TryParse(strThirdParty, out thirdPartyInt))
            {
                gtLogger.LogWarning("customization", "The \"third_party\" must be a integer in the customization CSV: {0}", strThirdParty);
            }

            if (!string.IsNullOrEmpty(strGroupLevel) && !int.TryParse(strGroupLevel, out storeItem.GroupLevel))
            {
                gtLogger.LogWarning("customization", "The \"group level\" must be an integer in the customization CSV: {0}", strGroupLevel);
            }

            if (!string.IsNullOrEmpty(strPartyCooldown) && !int.TryParse(strPartyCooldown, out storeItem.PartyCooldown))
            {
                gtLogger.LogWarning("customization", "The \"party cooldown\" must be an integer in the customization CSV: {0}", strPartyCooldown);
            }

            storeItem.ThirdPartyItem = (thirdPartyInt == 0) ? false : true;
            storeItem.HeaderIcon = strHeaderIcon;
            storeItem.HeaderIconFeature = strHeaderFeature;
            storeItem.ThirdPartySt2 = strThirdPartySt2;
            storeItem.ThirdPartyNVal = strThirdPartyVal;

            if (!storeItems.ContainsKey(storeItem.CategoryId))
            {
                storeItems.Add(storeItem.CategoryId, new List<StoreItem>());
            }
            storeItems[storeItem.CategoryId].Add(storeItem);
        }

        // Should never get here because we should get our return already.
        gtLogger.LogWarning("customization", "Looks like you done fucked up {0}. Make sure the randomization options are at the bottom.", storeOptionsCsv.name);
        return storeItems;
    }

    private Dictionary<string, List<StoreColourItem>> LoadStoreOptionsColoursCSV(TextAsset storeOptionsColoursCSV)
    {
        Dictionary<string, List<StoreColourItem>> storeColourItems = new Dictionary<string, List<StoreColourItem>>();

        // Look for store colors text asset,
        // load asset bundle asset instead of editor asset
        TextAsset bundleAsset = gtAssetBundleManager.LoadFile<TextAsset>(storeOptionsColoursCSV.name);
        if (bundleAsset != null)
        {
            storeOptionsColoursCSV = bundleAsset;
        }
        List<List<string>> allLines = gtCSV.GetCSVDataFromTextAsset(storeOptionsColoursCSV);

        for (int lineIndex = 0; lineIndex < allLines.Count; ++lineIndex)
        {
            List<string> line = allLines[lineIndex];
            if (line.Count == 0 || line[0].Length == 0 || line[0][0] == '#')
            {
                continue;
            }

            StoreColourItem storeColourItem = new StoreColourItem();
            storeColourItem.ColourCategory = line[0];
            storeColourItem.ColourId = line[1];
            storeColourItem.Colour = gtConvert.ConvertStringToColor(line[2]);
            storeColourItem.Excludes = new List<string>(line[3].Split(';'));
            string strLevel = line[4];
            string strCost = line[5];
            string strWeight = line[6];

            if (!string.IsNullOrEmpty(strLevel) && !int.TryParse(strLevel, out storeColourItem.Level))
            {
                gtLogger.LogWarning("customization", "The \"level\" must be an integer in the customization colours CSV: {0}", strLevel);
            }

            if (!string.IsNullOrEmpty(strCost) && !int.TryParse(strCost, out storeColourItem.SoftCost))
            {
                gtLogger.LogWarning("customization", "The \"cost\" must be an integer in the customization colours CSV: {0}", strCost);
            }

            if (!string.IsNullOrEmpty(strWeight) && !int.TryParse(strWeight, out storeColourItem.Weight))
            {
                gtLogger.LogWarning("customization", "The \"weight\" must be an integer in the customization colours CSV: {0}", strWeight);
            }


            if (!storeColourItems.ContainsKey(storeColourItem.ColourCategory))
            {
                storeColourItems.Add(storeColourItem.ColourCategory, new List<StoreColourItem>());
            }
            storeColourItems[storeColourItem.ColourCategory].Add(storeColourItem);
        }

        return storeColourItems;
    }

    private Dictionary<string, FeaturedItem> LoadFeaturedClothingCSV(TextAsset featuredClothingCSV)
    {
        Dictionary<string, FeaturedItem> featuredClothing = new Dictionary<string, FeaturedItem>();

        // Look for featured clothing text asset,
        // load asset bundle asset instead of editor asset
        TextAsset bundleAsset = gtAssetBundleManager.LoadFile<TextAsset>(featuredClothingCSV.name);
        if (bundleAsset != null)
        {
            featuredClothingCSV = bundleAsset;
        }

        List<List<string>> allLines = gtCSV.GetCSVDataFromTextAsset(featuredClothingCSV);

        string nextFeaturedId = string.Empty;
        string nextBackground = string.Empty;
        string androidLink = string.Empty;
        string iosLink = string.Empty;
        uint nextStart = 0;
        uint nextEnd = 0;
        for (int lineIndex = 0; lineIndex < allLines.Count; ++lineIndex)
        {
            List<string> line = allLines[lineIndex];
            if (line.Count == 0 || line[0].Length == 0 || line[0][0] == '#')
            {
                continue;
            }

            if (line[0] == "add_featured")
            {
                // Add the featured clothing, set the objects that will be given to it.
                nextFeaturedId = line[1];
                if (string.IsNullOrEmpty(nextFeaturedId))
                {
                    gtLogger.LogError("customization", "A featuredId in the featured_clothing CSV was not an integer: {0}", line[1]);
                }

                nextBackground = line[2];
                if (string.IsNullOrEmpty(nextBackground))
                {
                    gtLogger.LogError("customization", "A custBackground in the featured_clothing CSV was not an integer: {0}", line[2]);
                }

                uint.TryParse(line[3], out nextStart);
                if (nextStart == 0)
                {
                    gtLogger.LogError("customization", "A startTime in the featured_clothing CSV was not an integer: {0}", line[3]);
                }

                uint.TryParse(line[4], out nextEnd);
                if (nextEnd == 0)
                {
                    gtLogger.LogError("customization", "An endTime in the featured_clothing CSV was not an integer: {0}", line[4]);
                }
            }
            else if (line[0] == "add_featured_item")
            {
                // Get the item ID and the Android and iOS links of the item.
                string itemId = line[1];
                if (string.IsNullOrEmpty(itemId))
                {
                    gtLogger.LogError("customization", "An itemId in the featured_clothing CSV was empty.");
                }

                // link is string.empty here so that it checks store's full list of items instead
                androidLink = (line.Count > 2) ? line[2] : string.Empty;
                iosLink = (line.Count > 3) ? line[3] : string.Empty;

                if (!featuredClothing.ContainsKey(itemId))
                {
                    featuredClothing.Add(itemId, new FeaturedItem(nextFeaturedId, nextBackground, nextStart, nextEnd, androidLink, iosLink));
                }
                else
                {
                    gtCrittercism.LogHandledException(new Exception("Tried to load a item with id " + itemId + " more than once."));
                }
            }
            else
            {
                // Unrecognized commands
                gtLogger.LogError("customization", "Unrecognized command name in featured_clothing: {0}", line[0]);
            }
        }

        return featuredClothing;
    }

    private bool LoadSavedData(Dictionary<string, object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            this.saveData = new SaveFile(new SaveMetaData(SaveFileName, CustomizationEngine.currentSaveVersion), loadedData);
            this.optionsHashSet = new HashSet<string>();

            if (loadedData.ContainsKey(optionsDictString))
            {
                foreach (string slotKeyName in (IEnumerable)loadedData[optionsDictString])
                {
                    this.optionsHashSet.Add(slotKeyName);
                }
            }

            if (loadedData.ContainsKey(partyCooldownsKey))
            {
                foreach (KeyValuePair<string, object> kvp in (IEnumerable)loadedData[partyCooldownsKey])
                {
                    try
                    {
                        this.partyCooldowns[kvp.Key] = Convert.ToUInt32(kvp.Value);
                    }
                    catch(Exception ex)
                    {
                        gtCrittercism.LogHandledException(ex);
                    }
                }
            }
            return true;
        }
        return false;
    }

    private void SetupSaveData()
    {
        this.saveData = new SaveFile(new SaveMetaData(CustomizationEngine.SaveFileName, CustomizationEngine.currentSaveVersion));
        string[] newArray = new string[0];
        this.saveData.AddToSave(optionsDictString, newArray);

        this.saveData.AddToSave(partyCooldownsKey, partyCooldowns);
    }

    private void UpdateSaveData()
    {
        if (this.saveData != null && this.optionsHashSet != null)
        {
            string[] optionsArray = new string[this.optionsHashSet.Count];
            this.optionsHashSet.CopyTo(optionsArray);
            this.saveData.UpdateInSave(optionsDictString, optionsArray, false);
            this.saveData.UpdateInSave(partyCooldownsKey, partyCooldowns, false);
        }
    }

    private bool OnSaveTriggered(string bucket)
    {
        this.UpdateSaveData();
        if (this.saveData != null)
        {
            bool dirty = this.saveData.Dirty;
            if (this.saveData.DoFinalize())
            {
                this.saveGameManager.RegisterSaveData(this.saveData, bucket, dirty);
                return true;
            }
        }

        gtLogger.LogWarning("SelfieData", "Failed to finalize save data. Must not have loaded or set up save data yet.");
        return false;
    }
}
