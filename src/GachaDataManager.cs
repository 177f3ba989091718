/*
 * Builds the gacha catalogue from two CSV text assets. LoadData fills Giftboxes by walking the
 * giftbox sheet: each add_giftbox row starts a box, and the add_giftbox_item rows directly under
 * it become that box's items. It then fills AvatarOutfits from a sheet of an id plus
 * semicolon-separated girl and boy item lists. Both loaders first try an asset bundle file with
 * the same name as the given asset and fall back to the asset itself. Parse problems are logged as
 * warnings and the field keeps a fallback value, so loading carries on. The nested Giftbox,
 * GiftboxItem and AvatarOutfit classes hold the parsed values read-only after construction.
 */
using pellaNo.Manager;
using pellaNo.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GachaDataManager
{
    /// <summary>
    /// The CSV stores the box type as this enum's integer, DailyBox at 0 through PartyBox at 4, so
    /// a column value of 2 selects GroupBox.
    /// </summary>
    public enum GiftboxType
    {
        DailyBox,
        EventBox,
        GroupBox,
        KredBox,
        PartyBox
    }

    /// <summary>
    /// Item rows store this as an integer, Clothing at 0 up to EventCurrency at 5; Cash, at 2, is
    /// the value kept when the column fails to parse.
    /// </summary>
    public enum ItemType
    {
        Clothing,
        Energy,
        Cash,
        Gems,
        Sticker,
        EventCurrency
    }
    
    public const string GiftboxIconPath = "GiftboxIcons";
    public const string GiftboxIconPath2x = "GiftboxIcons2x";
    
    /// <summary>All gift boxes that are available.</summary>
    public Dictionary<string, Giftbox> Giftboxes { get; private set; }
    
    /// <summary>All avatar outfits that are available.</summary>
    public Dictionary<string, AvatarOutfit> AvatarOutfits { get; private set; }

    /// <summary>
    /// Load all giftboxes and avatar outfits from their csv files.
    /// </summary>
    public void LoadData(TextAsset giftboxesCSV, TextAsset avatarItemsCsv)
    {
        // Giftboxes is assigned from the return value, while the outfit loader assigns
        // AvatarOutfits itself; both are replaced by new dictionaries on each call, so calling
        // again discards earlier data.
        Giftboxes = LoadGiftboxesCSV(giftboxesCSV);
        LoadAvatarOutfitsCSV(avatarItemsCsv);
    }
    
    /// <summary>
    /// Load all gachas from a csv.
    /// </summary>
    private Dictionary<string, Giftbox> LoadGiftboxesCSV(TextAsset giftboxCSV)
    {
        Dictionary<string, Giftbox> giftboxLookup = new Dictionary<string, Giftbox>();
        
        // An asset bundle file with the same name as the inspector asset takes precedence and the
        // inspector asset is only the fallback; with no inspector asset, no bundle lookup happens
        // at all.
        TextAsset assetBundleCSV = giftboxCSV != null ? gtAssetBundleManager.LoadFile<TextAsset>(giftboxCSV.name) : null;
        
        if (assetBundleCSV != null)
            giftboxCSV = assetBundleCSV;
        
        // With neither source the result is an empty lookup rather than null, so callers can still
        // query it.
        if (giftboxCSV == null)
        {
            gtLogger.LogError("Gacha", "Gacha is missing a giftbox csv reference in the inspector.");
            return giftboxLookup;
        }
        
        // Each row is a list of cell strings, and column 0 names the command for the row.
        List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(giftboxCSV);
        
        if(csvData != null)
        {
            // i is advanced by hand rather than by a for loop because the item loop below consumes
            // rows too and must leave i on the first row that is not an item, so that row is
            // examined again here.
            int i = 0;
            while(i < csvData.Count)
            {
                List<string> line = csvData[i];
                
                // Skip comments
                if((line[0].Length > 0 && line[0][0] == '#') || string.IsNullOrEmpty(line[0]))
                {
                    ++i;
                    continue;
                }

                // Rows with any other command, including add_giftbox_item rows not directly under
                // a box row, fall to the else branch and are skipped.
                if(line[0] == "add_giftbox")
                {
                    #region Giftboxy code
                    // Box row layout after the command is id, icon, open cost, type, three reveal
                    // categories, start time, end time, daily timer, backing color, female image,
                    // male image, sale cost, so the row must have at least 15 cells or the list
                    // indexer throws.
                    int csvIndex = 1;
                    
                    string giftboxId = string.Empty;
                    string boxIcon = string.Empty;
                    int boxOpenCost = 0;
                    
                    GiftboxType boxType = GiftboxType.DailyBox;
                    
                    int[] boxRevealCategories = new int[3];                    
                    
                    uint startTime = 0;
                    uint endTime = 0;
                    
                    int dailyTimer = 0;
                    
                    string backingColor = string.Empty;
                    string giftboxImage = string.Empty;
                    string giftboxImageMale = string.Empty;
                    int saleOpenCost = 0;
                    
                    giftboxId = line[csvIndex];
                    // Warnings report i, the zero-based row index within the parsed data; a blank
                    // id still produces a box, stored under that blank key.
                    if(string.IsNullOrEmpty(giftboxId))
                        gtLogger.LogWarning("Gacha", "Blank giftbox id in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    boxIcon = line[csvIndex];
                    if(string.IsNullOrEmpty(boxIcon))
                        gtLogger.LogWarning("Gacha", "Blank giftboxIcon string in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    // TryParse sets the out value to 0 on failure, so a bad or empty cost becomes
                    // 0 and logs a warning; an empty cell is not exempt here as it is for the
                    // later optional columns.
                    if(!int.TryParse(line[csvIndex], out boxOpenCost))
                        gtLogger.LogWarning("Gacha", "Failed to parse giftbox open cost in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    int rawBoxTypeInt = 0;
                    // Three outcomes: an empty cell silently keeps DailyBox, text that is not a
                    // number warns and keeps DailyBox, and a number outside the enum, such as 7,
                    // warns and also keeps DailyBox.
                    if (!int.TryParse(line[csvIndex], out rawBoxTypeInt))
                    {
                        if (line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse boxType in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    else
                    {
                        if (Enum.IsDefined(typeof(GiftboxType), rawBoxTypeInt))
                            boxType = (GiftboxType)rawBoxTypeInt;
                        else
                            gtLogger.LogWarning("Gacha", "Failed to parse boxType as a GiftboxType in: {0}, line {1}", giftboxCSV.name, i);
                    }
                    
                    ++csvIndex;
                    int rawBoxRevealCat = 0;
                    // One scratch int is reused for all three categories; each failed parse sets
                    // it to 0, so a bad cell stores 0 in its slot rather than the previous
                    // category's value.
                    if(!int.TryParse(line[csvIndex], out rawBoxRevealCat))
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category1 in: {0}, line {1}", giftboxCSV.name, i);
                    boxRevealCategories[0] = rawBoxRevealCat;
                    ++csvIndex;
                    if (!int.TryParse(line[csvIndex], out rawBoxRevealCat))
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category2 in: {0}, line {1}", giftboxCSV.name, i);
                    boxRevealCategories[1] = rawBoxRevealCat;
                    ++csvIndex;
                    if (!int.TryParse(line[csvIndex], out rawBoxRevealCat))
                        gtLogger.LogWarning("Gacha", "Failed to parse reveal_category3 in: {0}, line {1}", giftboxCSV.name, i);
                    boxRevealCategories[2] = rawBoxRevealCat;
                    
                    ++csvIndex;
                    // Start and end times are unsigned, so an empty cell gives 0 without a
                    // warning, while a negative number fails the parse, warns and also gives 0.
                    if(!uint.TryParse(line[csvIndex], out startTime) && line[csvIndex] != string.Empty)
                        gtLogger.LogWarning("Gacha", "Failed to parse startTime in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    if(!uint.TryParse(line[csvIndex], out endTime) && line[csvIndex] != string.Empty)
                        gtLogger.LogWarning("Gacha", "Failed to parse endTime in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    // The daily timer is in hours; GachaGifter multiplies it by 3600, so 24 here
                    // means one gift every 86400 seconds.
                    if(!int.TryParse(line[csvIndex], out dailyTimer) && line[csvIndex] != string.Empty)
                        gtLogger.LogWarning("Gacha", "Failed to parse dailyTimer in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    backingColor = line[csvIndex];
                    if(string.IsNullOrEmpty(backingColor))
                        gtLogger.LogWarning("Gacha", "Blank backingColor string in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    // This column becomes GiftboxImageFemale on the built box.
                    giftboxImage = line[csvIndex];
                    if(string.IsNullOrEmpty(giftboxImage))
                        gtLogger.LogWarning("Gacha", "Blank giftboxImage string in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    giftboxImageMale = line[csvIndex];
                    if(string.IsNullOrEmpty(giftboxImageMale))
                        gtLogger.LogWarning("Gacha", "Blank giftboxImageMale string in: {0}, line {1}", giftboxCSV.name, i);
                    
                    ++csvIndex;
                    if(!int.TryParse(line[csvIndex], out saleOpenCost) && line[csvIndex] != string.Empty)
                        gtLogger.LogWarning("Gacha", "Failed to parse saleOpenCost in: {0}, line {1}", giftboxCSV.name, i);
                    #endregion
                    
                    // Moves past the box row; every following row whose command is
                    // add_giftbox_item is read as one of this box's items.
                    ++i;
                    // Items are keyed by item id, so a second row with the same id in one box
                    // replaces the first.
                    Dictionary<string, GiftboxItem> items = new Dictionary<string, GiftboxItem>();
                    
                    while(i < csvData.Count)
                    {
                        #region Giftbox Item Crazyness
                        // Any other row ends the block without advancing i, including a comment or
                        // blank row; item rows that come after such a row are then skipped by the
                        // outer loop's else branch.
                        line = csvData[i];
                        csvIndex = 1;
                        // For each gift item into the gift
                        if(line[0] != "add_giftbox_item")
                            break;
                        
                        // Item row layout after the command is giftbox id, item id, icon, type,
                        // reveal category, reward priority, threshold, weight, quantity, reusable
                        // flag, fanfare, gender, replacement id, replacement min and max, so at
                        // least 16 cells are read.
                        string itemGiftboxId = string.Empty;
                        string itemId = string.Empty;
                        string itemIcon = string.Empty;
                        ItemType itemType = ItemType.Cash;
                        // TryParse overwrites the starting values of revealCategory and fanfare
                        // even when it fails, so a bad cell yields 0, not 1; itemType and
                        // isReusable keep their starting values on failure because they are parsed
                        // into a scratch int first.
                        int revealCategory = 1;
                        int rewardPriority = 0;
                        int threshold = 0;
                        int weight = 0;
                        int quantity = 0;
                        bool isReusable = true;
                        int fanfare = 1;
                        Player.SexType gender = Player.SexType.girl;
                        string replacementId = string.Empty;
                        int replacementMin = 0;
                        int replacementMax = 0;
                        
                        // The giftbox id column is stored on the item as given and is not compared
                        // with the id of the box row above.
                        itemGiftboxId = line[csvIndex];
                        if(string.IsNullOrEmpty(itemGiftboxId))
                            gtLogger.LogWarning("Gacha", "Blank giftbox id in: {0}, line {1}", giftboxCSV.name, i);
                        
                        ++csvIndex;
                        itemId = line[csvIndex];
                        if(string.IsNullOrEmpty(itemId))
                            gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", giftboxCSV.name, i);
                        
                        ++csvIndex;
                        itemIcon = line[csvIndex];
                        ++csvIndex;
                        
                        // rawBoxTypeInt is reused as scratch here; unlike the box type, the number
                        // is cast with no Enum.IsDefined check, so any integer is kept as an
                        // ItemType value, and a failed parse leaves Cash.
                        if(!int.TryParse(line[csvIndex], out rawBoxTypeInt))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse item type: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        }
                        else
                        {
                            itemType = ((ItemType)rawBoxTypeInt);
                        }
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out revealCategory))
                            gtLogger.LogWarning("Gacha", "Failed to parse revealCategory: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        // Reward priority, threshold, quantity and the replacement bounds read an
                        // empty cell as 0 without a warning, while reveal category, weight, the
                        // reusable flag and fanfare warn on an empty cell.
                        if(!int.TryParse(line[csvIndex], out rewardPriority) && line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse rewardPriority: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out threshold) && line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse threshold: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out weight))
                            gtLogger.LogWarning("Gacha", "Failed to parse weight: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out quantity) && line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse quanity: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out rawBoxTypeInt))
                        {
                            gtLogger.LogWarning("Gacha", "Failed to parse isReusable: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        }
                        else
                        {
                            // Only exactly 1 means reusable, so 0 or 2 both give false, while
                            // unparseable text warns and keeps the default of true.
                            isReusable = rawBoxTypeInt == 1;
                        }
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out fanfare))
                            gtLogger.LogWarning("Gacha", "Failed to parse fanfare: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        string genderString = line[csvIndex];
                        // The match is exact and case-sensitive: only "boy" selects boy, so "Boy",
                        // an empty cell or any other text gives girl.
                        if(genderString == "boy")
                        {
                            gender = Player.SexType.boy;
                        }
                        else
                        {
                            gender = Player.SexType.girl;
                        }
                        
                        ++csvIndex;
                        
                        // The replacement id is stored without any check, so an empty cell gives
                        // an empty string.
                        replacementId = line[csvIndex];
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out replacementMin) && line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse replacementMin: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        if(!int.TryParse(line[csvIndex], out replacementMax) && line[csvIndex] != string.Empty)
                            gtLogger.LogWarning("Gacha", "Failed to parse replacementMax: '{0}' in: {1}, line {2}, column {3}", line[csvIndex], giftboxCSV.name, i, csvIndex);
                        ++csvIndex;
                        
                        GiftboxItem item = new GiftboxItem(itemGiftboxId, itemId, itemType, revealCategory, rewardPriority, threshold, weight, quantity, isReusable, itemIcon, fanfare, gender, replacementId, replacementMin, replacementMax);
                        items[itemId] = item;
                        ++i;
                        #endregion
                    }

                    // A box is built even when its row logged warnings, and an id seen before
                    // replaces the earlier box in the lookup.
                    Giftbox newBox = new Giftbox(giftboxId, boxOpenCost, saleOpenCost, boxIcon, boxType, boxRevealCategories, startTime, endTime, dailyTimer, backingColor, giftboxImage, giftboxImageMale, items);
                    giftboxLookup[giftboxId] = newBox;
                }
                else
                {
                    ++i;
                }
            }
        }
        
        return giftboxLookup;
    }
    
    /// <summary>
    /// Reads the outfit sheet, where every row that is not a comment or blank is an outfit with no
    /// command column: id, then the girl items, then the boy items, each a semicolon-separated
    /// list. The property is replaced by a new empty dictionary before any check, so a missing
    /// asset leaves AvatarOutfits empty rather than holding earlier data.
    /// </summary>
    private void LoadAvatarOutfitsCSV(TextAsset avatarOutfitsCSV)
    {
        AvatarOutfits = new Dictionary<string, AvatarOutfit>();
        
        // Same asset bundle precedence as the giftbox loader: a bundle file with the asset's name
        // wins, and the given asset is the fallback.
        TextAsset assetBundleCSV = avatarOutfitsCSV != null ? gtAssetBundleManager.LoadFile<TextAsset>(avatarOutfitsCSV.name) : null;
        
        if (assetBundleCSV != null)
            avatarOutfitsCSV = assetBundleCSV;
        
        if (avatarOutfitsCSV == null)
        {
            gtLogger.LogError("Gacha", "Gacha is missing an avatar outfits csv reference in the inspector.");
            return;
        }
        
        List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(avatarOutfitsCSV);
        
        if(csvData != null)
        {
            for(int i = 0; i < csvData.Count; i++)
            {
                List<string> line = csvData[i];
                
                // Skip comments
                if(line[0].Length > 0 && line[0][0] == '#' || string.IsNullOrEmpty(line[0]))
                    continue;
                
                string id = string.Empty;
                List<string> itemsGirl = new List<string>();
                List<string> itemsBoy = new List<string>();
                
                int csvIndex = 0;
                
                {
                    id = line[csvIndex];
                    if(string.IsNullOrEmpty(id))
                        gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                    ++csvIndex;
                    
                    string rawString = line[csvIndex];
                    // A blank list cell warns and leaves that list empty; the outfit is still
                    // created.
                    if(string.IsNullOrEmpty(rawString))
                        gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                    else
                    {
                        // Split keeps empty pieces, so "hat;;shoes" gives three entries with an
                        // empty string in the middle, and a trailing semicolon adds an empty last
                        // entry.
                        string[] split = rawString.Split(new char[] {';'} );
                        itemsGirl.AddRange(split);
                    }
                    
                    ++csvIndex;
                    
                    rawString = line[csvIndex];
                    if(string.IsNullOrEmpty(rawString))
                        gtLogger.LogWarning("Gacha", "Blank item id in: {0}, line {1}", avatarOutfitsCSV.name, i);
                    else
                    {
                        string[] split = rawString.Split(new char[] {';'} );
                        itemsBoy.AddRange(split);
                    }
                }

                AvatarOutfit newOutfit = new AvatarOutfit(id, itemsGirl, itemsBoy);
                // A repeated id replaces the earlier outfit.
                AvatarOutfits[id] = newOutfit;
            }
        }
    }

    #region Giftbox Definition Classes

    /// <summary>Gift box definition. </summary>
    public class Giftbox
    {
        /// <summary>
        /// The dailyWeight parameter is stored as DailyTimerLength; the array and dictionary passed
        /// in are kept by reference, so RevealCategories is the loader's own array and GiftboxItems
        /// its item dictionary.
        /// </summary>
        public Giftbox(string uniqueId, int openCost, int saleOpenCost, string giftboxIcon, GiftboxType type, int[] revealCategories, uint startTime, uint endTime, int dailyWeight, string backingColor,
            string giftboxImage, string giftboxImageMale, Dictionary<string, GiftboxItem> giftboxItems)
        {
            UniqueId = uniqueId;
            OpenCost = openCost;
            SaleOpenCost = saleOpenCost;
            GiftboxIcon = giftboxIcon;
            Type = type;
            RevealCategories = revealCategories;
            StartTime = startTime;
            EndTime = endTime;
            GiftboxItems = giftboxItems;
            BackingColor = backingColor;
            GiftboxImageFemale = giftboxImage;
            GiftboxImageMale = giftboxImageMale;
            DailyTimerLength = dailyWeight;
        }

        /// <summary>
        /// The unique id of this giftbox.
        /// </summary>
        public string UniqueId { get; private set; }

        /// <summary>
        /// The cost to open the giftbox.
        /// </summary>
        public int OpenCost { get; private set; }

        /// <summary>
        /// The cost to open the giftbox during a sale.
        /// </summary>
        public int SaleOpenCost { get; private set; }

        /// <summary>
        /// The filename of the icon. In Resources/GiftboxIcons/ or ../GiftboxIcons2x/
        /// </summary>
        public string GiftboxIcon { get; private set; }

        /// <summary>
        /// The type of giftbox: daily, event, group, party, whatevs.
        /// </summary>
        public GiftboxType Type { get; private set; }

        /// <summary>
        /// Categories to be revealed by the giftbox.
        /// </summary>
        public int[] RevealCategories { get; private set; }

        /// <summary>
        /// The start time of the box.
        /// </summary>
        public uint StartTime { get; private set; }

        /// <summary>
        /// The end time of the box.
        /// </summary>
        public uint EndTime { get; private set; }

        /// <summary>
        /// The length of the daily gift timer in hours.
        /// </summary>
        public int DailyTimerLength { get; private set; }

        /// <summary>
        /// The color to display behind the giftbox.
        /// </summary>
        public string BackingColor { get; private set; }
        /// <summary>
        /// GiftboxImageFemale comes from the giftbox image column and GiftboxImageMale from the
        /// column after it.
        /// </summary>
        public string GiftboxImageFemale { get; private set; }
        public string GiftboxImageMale { get; private set; }

        /// <summary>
        /// Items definitions used to populate the weighted sets of each category.
        /// </summary>
        public Dictionary<string, GiftboxItem> GiftboxItems { get; private set; }
    }

    /// <summary>Defines the weighting, quantity, etc of the item.</summary>
    public class GiftboxItem
    {
        public GiftboxItem(string giftboxId, string itemId, ItemType itemType, int revealCategory, int rewardPriority, int threshold, int weight, int quantity, bool isReusable, string itemIcon, int fanfare,
            Player.SexType sex, string replacement, int replacementMin, int replacementMax)
        {
            GiftboxId = giftboxId;
            ItemId = itemId;
            ItemType = itemType;
            RevealCategory = revealCategory;
            RewardPriority = rewardPriority;
            Threshold = threshold;
            Weight = weight;
            Quantity = quantity;
            IsReusable = isReusable;
            ItemIcon = itemIcon;
            Fanfare = fanfare;
            Sex = sex;
            Replacement = replacement;
            ReplacementMin = replacementMin;
            ReplacementMax = replacementMax;
        }

        /// <summary>
        /// The giftboxId that this item belongs to.
        /// </summary>
        public string GiftboxId { get; private set; }

        /// <summary>
        /// The specific id of the item being dropped.
        /// </summary>
        public string ItemId { get; private set; }

        /// <summary>
        /// The type of item that will be handed out to the player.
        /// </summary>
        public ItemType ItemType { get; private set; }

        /// <summary>
        /// The category that this item will be inserted in.
        /// </summary>
        public int RevealCategory { get; private set; }

        /// <summary>
        /// The reward priority of the item.
        /// </summary>
        public int RewardPriority { get; private set; }

        /// <summary>
        /// The threshold value of the item.
        /// </summary>
        public int Threshold { get; private set; }

        /// <summary>
        /// The probability weight of this item being chosen for the category.
        /// </summary>
        public int Weight { get; private set; }

        /// <summary>
        /// The amount of the item to be dispensed in each quantity.
        /// </summary>
        public int Quantity { get; private set; }

        /// <summary>
        /// Whether the item is reusable.
        /// </summary>
        public bool IsReusable { get; private set; }

        /// <summary>
        /// The filename, within the giftboxItemIcons folder.
        /// </summary>
        public string ItemIcon { get; private set; }

        /// <summary>
        /// The expected animations to show when this gets dropped.
        /// </summary>
        public int Fanfare { get; private set; }

        /// <summary>
        /// The sex this item is meant for.
        /// </summary>
        public Player.SexType Sex { get; private set; }

        /// <summary>
        /// Taken from the replacement id, min and max columns of the item row, with an empty min or
        /// max read as 0.
        /// </summary>
        public string Replacement { get; private set; }
        public int ReplacementMin { get; private set; }
        public int ReplacementMax { get; private set; }
    }

    /// <summary>
    /// One row of the outfit sheet: GiftboxId holds the row's first column, which is also its key
    /// in AvatarOutfits, and the two lists hold the split girl and boy item ids, kept by reference.
    /// </summary>
    public class AvatarOutfit
    {
        public AvatarOutfit(string giftboxId, List<string> itemsGirl, List<string> itemsBoy)
        {
            GiftboxId = giftboxId;
            ItemsGirl = itemsGirl;
            ItemsBoy = itemsBoy;
        }
        
        public string GiftboxId { get; private set; }

        public List<string> ItemsGirl { get; private set; }

        public List<string> ItemsBoy { get; private set; }
    }

    #endregion
}
