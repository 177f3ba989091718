/*
 * Tracks mastery (achievement) progress. Definitions come from a CSV, one row per level, and the
 * player's raw points are kept per mastery id. Awake parses the CSV. OnPostLoadInit restores
 * points and pending levels from the save, then fetches the icon cache and UI manager, so awards
 * and sprite lookups depend on it having run. AwardMastery adds points, reports progress and shows
 * progress notifications or level popups. Each level crossed is recorded as pending until the
 * popup callback GenerateLevelRewards grants its rewards and removes it. Both dictionaries are
 * handed to a SaveFile that is finalised whenever the save manager triggers a save.
 */
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Utilities;
using UnityEngine;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Localization;

public class MasteryManager : gtStaticComponent<MasteryManager>
{

    /// <summary>
    /// Exposes the live dictionary, not a copy, keyed by the CSV id column.
    /// </summary>
    public Dictionary<string, MasteryDef> Masteries
    {
        get { return masteries; }
    }

    public class MasteryLevel
    {
        /// <summary>
        /// Raw point total at which this level is earned. GetMasteryLevel and GetLevelPercent
        /// expect thresholds to rise from one level to the next.
        /// </summary>
        public int threshold;
        public string description = string.Empty;
        public List<TaskCurrency> rewards = new List<TaskCurrency>();
        public List<string> clothingRewardsMale = new List<string>();
        public List<string> clothingRewardsFemale = new List<string>();
        public string giftBoxReward = string.Empty;
    }

    public class MasteryDef
    {
        public string name = string.Empty;
        public string iconName = string.Empty;
        public string taskIconName = string.Empty;
        public List<MasteryLevel> levels = new List<MasteryLevel>();
    }

    [SerializeField]
    private TextAsset masteryCsv;

    /// <summary>
    /// Levels are appended in CSV row order, so each definition's level list follows the file.
    /// </summary>
    private Dictionary<string, MasteryDef> masteries = new Dictionary<string, MasteryDef>();
    /// <summary>
    /// Raw accumulated points per mastery id. The level is derived from these by comparing them
    /// against the thresholds.
    /// </summary>
    private Dictionary<string, int> playerMastery = new Dictionary<string, int>();
    /// <summary>
    /// Zero-based level indices whose rewards have not been granted yet. They are saved and
    /// re-queued as popups after each non-UI scene fade-in.
    /// </summary>
    private Dictionary<string, List<int>> pendingLevels = new Dictionary<string, List<int>>();
    private Dictionary<string, Sprite> masterySprites;
    private Dictionary<string, Sprite> masteryTaskSprites;
    private CustIconCache iconCache;
    private SaveFile saveData;
    /// <summary>
    /// Column count a CSV row needs: indices 0 to 18, read in ParseMasteryCsv.
    /// </summary>
    private readonly int csvColumns = 19;
    private readonly string saveDataId = "Mastery";
    private const int currentSaveVersion = 1;
    private UIManager uiManager;

    public override void Awake()
    {
        base.Awake();

        ParseMasteryCsv();

        masterySprites = new Dictionary<string, Sprite>();
        masteryTaskSprites = new Dictionary<string, Sprite>();
    }

    public void AwardMastery(string masteryId, int amount = 1)
    {
        VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();
        // A variable table value of 0 turns all awarding off, including the save.
        if (table.GetValue("allow_achievements") == 0)
        {
            return;
        }

        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to award mastery level for non-existant mastery: {0}", masteryId));
            return;
        }

        // The entry is created before the max-level check, so even an ignored award leaves a zero
        // entry.
        if (!playerMastery.ContainsKey(masteryId))
        {
            playerMastery.Add(masteryId, 0);
        }

        if (amount < 0)
        {
            gtLogger.LogWarning("manager", "Only positive mastery amounts allowed. Switching number to positive.");
            // For example, -5 becomes 5, so points can only go up.
            amount = Mathf.Abs(amount);
        }

        MasteryDef def = masteries[masteryId];
        int oldLevel = GetMasteryLevel(masteryId);

        // If we're max level already, ignore award
        if (oldLevel >= def.levels.Count)
        {
            return;
        }

        // new achievement, use cue
        if (playerMastery[masteryId] <= 0)
        {
            uiManager.ActivateBreadCrumbCallouts("Quest", masteryId);
        }
        // Progress is captured before the points are added so it can be compared with the new
        // progress below.
        float oldProgress = GetLevelPercent(masteryId);
        playerMastery[masteryId] += amount;
        int newLevel = GetMasteryLevel(masteryId);

        if (ASocial_Wrapper.Instance != null)
        {
            var singleMasteryLevel = 0f;
            // Progress is reported as (level + fraction) * 100 and clamped to 0..100. For example,
            // level 0 at 0.4 gives 40, and any level of 1 or more gives 100.
            singleMasteryLevel += (newLevel + GetLevelPercent(masteryId)) * 100f;
            singleMasteryLevel = Mathf.Clamp(singleMasteryLevel, 0, 100);
            ASocial_Wrapper.Instance.UpdateAchievementProgress(masteryId, singleMasteryLevel);
        }

        if (oldLevel == newLevel)
        {
            float newProgress = GetLevelPercent(masteryId);
            // Splits progress into 20% bands and shows a notification only when a band boundary is
            // crossed. For example, 0.35 to 0.45 goes from band 1 to band 2, while 0.41 to 0.55
            // stays in band 2 and shows nothing.
            if ((int)(newProgress / .2f) > (int)(oldProgress / .2f))
            {
                // show progress notification if we haven't leveled up
                NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
                if (tray)
                {
                    // Clears earlier notifications for this mastery so that only the latest one
                    // stays queued.
                    RemoveMasteryNotifications(def.name);

                    GameObject obj = tray.QueueItem("MasteryProgress");
                    MasteryNotification notification = obj.GetComponent<MasteryNotification>();
                    if (notification)
                    {
                        notification.Init(def.name, newProgress, GetMasterySprite(masteryId, def));
                    }
                }
            }
        }
        else
        {
            // remove any progress notifications we might still have
            RemoveMasteryNotifications(def.name);

            // Every level passed by one award is handled separately. For example, going from level
            // 1 to level 3 records and queues zero-based levels 1 and 2, which show as "name: 2"
            // and "name: 3".
            for (int i = oldLevel; i < newLevel; ++i)
            {
                if (!pendingLevels.ContainsKey(masteryId))
                {
                    pendingLevels.Add(masteryId, new List<int>());
                }
                pendingLevels[masteryId].Add(i);
                QueueMasteryPopup(masteryId, i);
            }
        }

        // The save file holds the same dictionaries, so this and TriggerSave persist the new
        // points and pending levels.
        UpdateSaveData();
        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
    }

    /// <summary>
    /// level is one-based. 0 gives null, and values past the end are clamped to the last level. For
    /// example, with 3 levels, level 5 returns levels[2].
    /// </summary>
    public MasteryLevel GetMasteryLevelInfo(string masteryId, int level)
    {
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to set mastery level for non-existant mastery: {0}", masteryId));
            return null;
        }

        if (level == 0)
        {
            return null;
        }

        int realLevel = level - 1;
        MasteryDef def = masteries[masteryId];
        if (realLevel >= def.levels.Count)
        {
            realLevel = def.levels.Count - 1;
        }

        return def.levels[realLevel];
    }

    public bool MaxLevel( string masteryId, int level )
    {
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to set mastery level for non-existant mastery: {0}", masteryId));
            return false;
        }

        if (level == 0)
        {
            return false;
        }

        // Returns true only when the one-based level exceeds the level count. With 3 levels, 4
        // gives true and 3 gives false.
        return level - 1 >= masteries[masteryId].levels.Count;
    }

    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);

        if (!sceneData.isUIScreen)
        {
            // Both the dictionary and each list are copied before looping. QueueMasteryPopup can
            // call GenerateLevelRewards straight away when no popup manager exists, and that
            // removes entries from pendingLevels.
            foreach (KeyValuePair<string, List<int>> kvp in new List<KeyValuePair<string, List<int>>>(pendingLevels))
            {
                foreach (int level in new List<int>(kvp.Value))
                {
                    QueueMasteryPopup(kvp.Key, level);
                }
            }
        }
    }

    /// <summary>
    /// Returns how many levels are earned: the index of the first level whose threshold is above
    /// the points, or the level count when all are reached. For example, with thresholds 10, 25 and
    /// 50, 30 points give 2 and 50 points give 3.
    /// </summary>
    public int GetMasteryLevel(string masteryId)
    {
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to get player level for non-existant mastery: {0}", masteryId));
            return 0;
        }

        if (!playerMastery.ContainsKey(masteryId))
        {
            return 0;
        }

        List<MasteryLevel> levels = masteries[masteryId].levels;
        for (int i = 0; i < levels.Count; ++i)
        {
            if (levels[i].threshold > playerMastery[masteryId])
            {
                return i;
            }
        }
        return levels.Count;
    }

    /// <summary>
    /// Returns the raw points without checking that the mastery is defined. Unknown ids give 0.
    /// </summary>
    public int GetMasterPoints(string masteryId)
    {
        if (!playerMastery.ContainsKey(masteryId))
        {
            return 0;
        }
        return playerMastery[masteryId];
    }

    /// <summary>
    /// Only non-null sprites are cached, so a failed icon lookup is tried again on the next call.
    /// iconCache is assigned in OnPostLoadInit.
    /// </summary>
    public Sprite GetMasterySprite(string masteryId, MasteryDef def)
    {
        if (masterySprites.ContainsKey(masteryId))
        {
            return masterySprites[masteryId];
        }

        Sprite outputSprite = iconCache.GetIconFromCache(def.iconName);
        if (outputSprite != null)
        {
            masterySprites.Add(masteryId, outputSprite);
        }

        return outputSprite;
    }

    public Sprite GetMasteryTaskSprite(string masteryId, MasteryDef def)
    {
        if (masteryTaskSprites.ContainsKey(masteryId))
        {
            return masteryTaskSprites[masteryId];
        }

        Sprite outputSprite = iconCache.GetIconFromCache(def.taskIconName);
        if (outputSprite != null)
        {
            masteryTaskSprites.Add(masteryId, outputSprite);
        }

        return outputSprite;
    }

    /// <summary>
    /// Subscribe to callouts for bread crumb triggers
    /// </summary>
    /// <param name="uiManager"></param>
    public void SetCallouts(string itemId, UIManager uiManager)
    {
        // Replaces the UI manager taken in OnPostLoadInit, and AwardMastery uses it for
        // breadcrumbs from then on.
        this.uiManager = uiManager;
        uiManager.EnableCalloutVisibility("mastery", true);
    }

    /// <summary>
    /// Remove what was currently being referenced
    /// </summary>
    public void DeactivateItemCallouts()
    {
        uiManager.EnableCalloutVisibility("mastery", false);
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Setup Save Data
        SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        // The save is read back as a generic dictionary with META, playerMastery and pendingLevels
        // entries.
        Dictionary<string, object> loadedData = (Dictionary<string, object>)saveGameManager.GetSaveData(saveDataId);
        if (loadedData != null)
        {
            // LoadSavedData replaces the playerMastery and pendingLevels instances. SetupSaveData
            // has to come afterwards so that the new SaveFile holds the loaded dictionaries and
            // not the replaced ones.
            LoadSavedData(loadedData);
            SetupSaveData();
            UpdateSaveData();
        }
        else
        {
            SetupSaveData();
        }
        // From here on, every save pass calls OnSaveTriggered to finalise and register this
        // manager's data.
        saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;

        iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
        uiManager = GameManager.Instance.GetGtComponent<UIManager>();
    }

    /// <summary>
    /// level is zero-based. The popup receives GenerateLevelRewards as its callback, so rewards are
    /// granted when that callback runs.
    /// </summary>
    private void QueueMasteryPopup(string masteryId, int level)
    {
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to queue popup for non-existant mastery: {0}", masteryId));
            return;
        }
        MasteryDef def = masteries[masteryId];
        if (level >= def.levels.Count)
        {
            gtLogger.LogError("manager", string.Format("Attempting to queue popup for non-existant mastery level: {0} - {1}", masteryId, level));
            return;
        }
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (popupManager)
        {
            MasteryLevel lvlInfo = def.levels[level];
            // The title shows the level one-based, as "name: level+1".
            string title = string.Format("{0}: {1}", def.name, level+1);
            string desc = lvlInfo.description;
            popupManager.PopupMastery(title, desc, lvlInfo.rewards, masteryId, level, GenerateLevelRewards);
        }
        else
        {
            // make sure we still process rewards, even if we couldn't pop up the popup
            GenerateLevelRewards(masteryId, level);
        }
    }

    /// <summary>
    /// Removes all notifications for the containing mastery
    /// </summary>
    /// <param name="masteryName"></param>
    private void RemoveMasteryNotifications( string masteryName )
    {
        NotificationTray tray = GameManager.Instance.GetGtComponent<NotificationTray>();
        // Matches notifications by display name (def.name), not by mastery id.
        if (tray) tray.RemoveItems("MasteryProgress", delegate (GameObject obj)
        {
            MasteryNotification notification = obj.GetComponent<MasteryNotification>();
            return notification != null && notification.AchievementText == masteryName;
        });
    }

    private void ParseMasteryCsv()
    {
        if (!masteryCsv)
        {
            gtLogger.LogError("manager", "Mastery Csv not attached to the Mastery Manager. Please attach in the inspector.");
            return;
        }

        // A TextAsset of the same name from an asset bundle takes priority. The inspector-assigned
        // CSV is the fallback.
        TextAsset workingCsv = gtAssetBundleManager.LoadFile<TextAsset>(masteryCsv.name);
        if (!workingCsv)
        {
            workingCsv = masteryCsv;
        }

        List<List<string>> parsedData = gtCSV.GetCSVDataFromTextAsset(workingCsv);
        for (int i = 1; i < parsedData.Count; ++i) // 0 index is header, skip
        {
            List<string> row = parsedData[i];

            // comment out row in excel if you want to skip over it
            if (row.Count < 1 || string.IsNullOrEmpty(row[0]) || row[0].Contains("#"))
            {
                continue;
            }

            if (row.Count < csvColumns)
            {
                gtLogger.LogWarning("manager", string.Format("Mastery Csv item at row {0} is formatted incorrectly. Wrong number of columns! Skipping...", i));
                continue;
            }

            string id = row[0];
            string name = row[1];

            MasteryLevel level = new MasteryLevel();
            level.description = row[2];
            // A row without an integer threshold is dropped, and none of its other columns are
            // read.
            if (!int.TryParse(row[3], out level.threshold))
            {
                gtLogger.LogWarning("manager", string.Format("Mastery Csv item at row {0} is formatted incorrectly. No threshold defined! Skipping...", i));
                continue;
            }

            {
                int amount;
                // Columns 4 to 7 hold xp, cash, energy and gems. Values that are zero, negative or
                // not integers add no reward.
                if (int.TryParse(row[4], out amount) && amount > 0)
                {
                    level.rewards.Add(new TaskCurrency("xp", amount));
                }
            }
            {
                int amount;
                if (int.TryParse(row[5], out amount) && amount > 0)
                {
                    level.rewards.Add(new TaskCurrency("cash", amount));
                }
            }
            {
                int amount;
                if (int.TryParse(row[6], out amount) && amount > 0)
                {
                    level.rewards.Add(new TaskCurrency("energy", amount));
                }
            }
            {
                int amount;
                if (int.TryParse(row[7], out amount) && amount > 0)
                {
                    level.rewards.Add(new TaskCurrency("gems", amount));
                }
            }

            string iconName = row[8];
            string taskIconName = row[9];

            //convert our 8 item entries back into a clothign reward list(4 per gender)
            int startIndex = 10;
            // Columns 10 to 13 are male clothing rewards and columns 14 to 17 are female ones.
            // Empty cells are skipped.
            for (int index = 0; index < 8; index++)
            {
                if(!string.IsNullOrEmpty( row[startIndex + index] ))
                {
                    if (index < 4)
                        level.clothingRewardsMale.Add(row[startIndex + index]);
                    else
                        level.clothingRewardsFemale.Add(row[startIndex + index]);
                }
            }

            level.giftBoxReward = row[18];

            // Rows sharing an id add levels in file order. For example, rows "x" with thresholds
            // 10 then 25 give levels [10, 25]. The name and icons come from the first row only.
            if (masteries.ContainsKey(id))
            {
                // add additional level to existing mastery
                masteries[id].levels.Add(level);
            }
            else
            {
                // setup new mastery
                MasteryDef def = new MasteryDef();

                def.name = name;
                def.iconName = iconName;
                def.taskIconName = taskIconName;
                def.levels.Add(level);

                masteries.Add(id, def);
            }
        }
    }

    /// <summary>
    /// Popup callback. The pending check below means each recorded level pays out only once, so
    /// repeated callbacks for the same level are rejected.
    /// </summary>
    private void GenerateLevelRewards(string masteryId, int level)
    {
        // Making sure we can generate rewards
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to generate rewards for non-existant mastery: {0}", masteryId));
            return;
        }
        if (!pendingLevels.ContainsKey(masteryId) || !pendingLevels[masteryId].Contains(level))
        {
            gtLogger.LogError("manager", string.Format("Attempting to generate rewards for non-pending mastery: {0}", masteryId));
            return;
        }
        if (level < masteries[masteryId].levels.Count)
        {
            // Generate popups for currency
            MasteryLevel levelInfo = masteries[masteryId].levels[level];
            RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
            AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
            for(int i = 0; i < levelInfo.rewards.Count; ++i)
            {
                if(rewardManager)
                {
                    // Gems are logged as "hc" currency and cash as "sc". Other reward names are
                    // generated but not logged.
                    if(levelInfo.rewards[i].Name == "gems")
                    {
                        analyticsManager.LogCurrencySource(levelInfo.rewards[i].Amount, "hc", "Game", "Achievement", null);
                    }
                    else if(levelInfo.rewards[i].Name == "cash")
                    {
                        analyticsManager.LogCurrencySource(levelInfo.rewards[i].Amount, "sc", "Game", "Achievement", null);
                    }
                    // Rewards are spawned at the main camera position, and only if a RewardManager
                    // exists.
                    rewardManager.GenerateReward(Camera.main.transform.position, levelInfo.rewards[i].Name, levelInfo.rewards[i].Amount, string.Empty, true);
                }
            }
            

            Dictionary<string, object> customData = new Dictionary<string, object>();
            analyticsManager.AddPlayerData(customData);
            analyticsManager.LogEvent(masteryId, "PROG", "ACHIEVEMENT", masteryId, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, level, customData);
        }
        else
        {
            gtLogger.LogError("manager", string.Format("Attempting to generate rewards for non-existant mastery level: {0} - {1}", masteryId, level));
        }

        //set variable table value we can use for IBEX dialogue 
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue("earned_mastery_" + masteryId, 1);

        // Cleanup
        pendingLevels[masteryId].Remove(level);
        // Empty lists are removed so that OnPostFadeIn and the save only see masteries that still
        // have pending rewards.
        if (pendingLevels[masteryId].Count == 0)
        {
            pendingLevels.Remove(masteryId);
        }

        UpdateSaveData();
        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
    }

    /// <summary>
    /// Returns the fraction of the way from the current level's threshold to the next one, or 1 at
    /// max level. For example, with thresholds 10, 25 and 50 and 30 points, the level is 2 and the
    /// result is (30-25)/(50-25) = 0.2. At level 0 it is points divided by the first threshold.
    /// </summary>
    public float GetLevelPercent(string masteryId)
    {
        if (!masteries.ContainsKey(masteryId) || string.IsNullOrEmpty(masteryId))
        {
            gtLogger.LogError("manager", string.Format("Attempting to get level progress for non-existant mastery: {0}", masteryId));
            return 0;
        }

        if (!playerMastery.ContainsKey(masteryId))
        {
            return 0.0f;
        }

        MasteryDef def = masteries[masteryId];
        int currentLevel = GetMasteryLevel(masteryId);
        if (currentLevel >= def.levels.Count)
        {
            return 1.0f;
        }

        float total = 0f;
        float current = 0f;

        MasteryLevel nextLevel = def.levels[currentLevel];
        if (currentLevel > 0)
        {
            MasteryLevel prevLevel = def.levels[currentLevel - 1];
            total = nextLevel.threshold - prevLevel.threshold;
            current = playerMastery[masteryId] - prevLevel.threshold;
        }
        else
        {
            total = nextLevel.threshold;
            current = playerMastery[masteryId];
        }

        return current / total;
    }
    
    private void SetupSaveData()
    {
        gtLogger.Log("manager", "Creating Mastery save file.");

        // The SaveFile receives the current dictionary references, so later changes to them are
        // picked up by the save through UpdateSaveData.
        saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
        saveData.AddToSave("playerMastery", playerMastery);
        saveData.AddToSave("pendingLevels", pendingLevels);
    }

    /// <summary>
    /// Returns false when META is missing or a required key is absent. A META with a different
    /// version returns true and leaves the current dictionaries unchanged.
    /// </summary>
    private bool LoadSavedData(Dictionary<string, object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
            if (metaData.Version == currentSaveVersion)
            {
                if (!loadedData.ContainsKey("playerMastery") || !loadedData.ContainsKey("pendingLevels"))
                {
                    gtLogger.LogError("player", "One or more player data items missing from save file.");
                    return false;
                }

                playerMastery = new Dictionary<string, int>();
                VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
                if( varTable == null )
                {
                    gtLogger.Log("MasteryManager", "Somehow varTable is null in MasteryManager.LoadSavedData.");
                }
                else if (loadedData["playerMastery"] is Dictionary<string, object>)
                {
                    foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)loadedData["playerMastery"])
                    {
                        // Convert.ToInt32 accepts whatever numeric type the deserialiser produced
                        // for the stored value.
                        playerMastery.Add(kvp.Key, System.Convert.ToInt32(kvp.Value));

                        // for varTable mastery level requirements, set value if above 0
                        if (GetMasteryLevel(kvp.Key) > 0)
                        {
                            varTable.SetValue("earned_mastery_" + kvp.Key, 1);
                        }
                    }
                }

                pendingLevels = new Dictionary<string, List<int>>();
                if (loadedData["pendingLevels"] is Dictionary<string, object>)
                {
                    foreach (KeyValuePair<string, object> kvp in (Dictionary<string, object>)loadedData["pendingLevels"])
                    {
                        // Each stored list entry is converted to an int level index. Masteries
                        // with empty lists get no entry.
                        IList parsedData = kvp.Value as IList;
                        foreach (object data in parsedData)
                        {
                            if (!pendingLevels.ContainsKey(kvp.Key))
                            {
                                pendingLevels.Add(kvp.Key, new List<int>());
                            }
                            pendingLevels[kvp.Key].Add(System.Convert.ToInt32(data));
                        }
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    private void UpdateSaveData()
    {
        if (saveData != null)
        {
            // Re-adds the current dictionaries to the SaveFile after each change.
            saveData.AddToSave("playerMastery", playerMastery);
            saveData.AddToSave("pendingLevels", pendingLevels);
        }
        else
        {
            gtLogger.LogWarning("manager", "Attempting to update mastery save file that doesn't exist.");
        }
    }

    private bool OnSaveTriggered(string bucket)
    {
        if (saveData != null)
        {
            // Dirty is read before DoFinalize, and that earlier value is what gets passed to
            // RegisterSaveData.
            bool wasDirty = saveData.Dirty;
            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
                return true;
            }
        }

        // Reached when no save file exists or finalising fails. The save manager receives false.
        gtLogger.LogWarning("MasteryManager", "Failed to finalize save data!");
        return false;
    }

    //apply loaded asocial data
    public void UpdateAllAchievements()
    {
        //check kill switch 
        VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();
        if (table.GetValue("allow_achievements") == 0 || masteries == null)
        {
            return;
        }
        foreach (string masteryId in masteries.Keys)
        {
            int newLevel = GetMasteryLevel(masteryId);
            var singleMasteryLevel = 0f;
            singleMasteryLevel += (newLevel + GetLevelPercent(masteryId)) * 100f;
            singleMasteryLevel = Mathf.Clamp(singleMasteryLevel, 0, 100);
            if (ASocial_Wrapper.Instance != null)
            {
                ASocial_Wrapper.Instance.UpdateAchievementProgress(masteryId, singleMasteryLevel);
            }
        }
    }
}
