using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.Utilities;
using pellaNo.GameSystems;
using UnityEngine;

/// <summary>
/// Character the player can meet. Its state is split across two save files keyed by uniqueId:
/// "_medium" for fame and relationship data, "_low" for identity, type and customization.
/// </summary>
public class NPC
{
    public bool AppearOnMostFollowed = true;

    public const string DatingMasteryId = "dating";
    public const string IndustryMasteryId = "professional";

    static readonly string FirstNameSaveId = "FirstName";
    static readonly string LastNameSaveId = "LastName";
    static readonly string IndustrySaveId = "Industry";
    static readonly string ProfessionSaveId = "Profession";
    static readonly string PrefabSaveId = "Prefab";
    static readonly string IsRomanticSaveId = "IsRomantic";
    static readonly string IsProfessionalSaveId = "IsProfessional";
    static readonly string HomeLocationSaveId = "HomeLocationId";
    static readonly string HeadshotSaveId = "Headshot";

    static readonly string FameSaveId = "Fame";
    static readonly string RelationshipStatusSaveId = "RelationshipStatus";
    static readonly string RelationshipProgressionSaveId = "RelationshipProgression";
    static readonly string RelationshipThresholdSaveId = "RelationshipThreshold";
    static readonly string RelationshipLevelSaveId = "RelationshipLevel";
    static readonly string TimeToNextBreakupSaveId = "TimeToNextBreakup";
    static readonly string RealFriendSaveId = "RealFriend";
    static readonly string GroupNameSaveId = "GroupName";
    /// <summary>
    /// The loaders compare only against SaveDataLowVersion and SaveDataMediumVersion.
    /// </summary>
    private const int currentSaveVersion = 1;
    static readonly int SaveDataLowVersion = 1;
    static readonly int SaveDataMediumVersion = 1;
    
    string uniqueId;
    string firstName;
    public string LastName;
    public string Username;
    public Player.SexType Sex;
    public bool isVip = false;
    public string PrefabName;
    bool isVariantNPC;
    public bool isKnowable;
    public bool canInteract = false;
    public Friend friendRecord;
    public bool isRemovableFromContacts;
    public string chatSticker;
    public int chatStickerVariations;
        
    string profession;
    string industry;
    double fame;
    int relationshipStatus;
    /// <summary>
    /// Level is the outer view of status.
    /// </summary>
    int relationshipLevel;      // level is the outer view of status
    int relationshipPoints = 0; // how many points till status change
    int relationshipPointsTillLevel; // how many relationship points to move up a level
    bool isRomantic = false;
    bool isProfessional = false;
    string homeLocationId;
    int timeToNextBreakup;
    bool realFriend;
    bool isInAScene;
    string groupName;
    string headshot;

    private SaveFile saveDataLow;
    private SaveFile saveDataMedium;

    public bool IsInNpcGroup;

    CharacterFactory myFactory;
    CustomizationHandler handler;

    /// <summary>
    /// These ids depend on uniqueId, so they are only valid after ConstructorHelper has run.
    /// </summary>
    string SaveDataIdMedium { get { return uniqueId + "_medium"; } }
    string SaveDataIdLow { get { return uniqueId + "_low"; } }

    public double MinFame;
    public double MaxFame;

    public CharacterFactory FactoryInScene
    {
        get { return myFactory; }
    }
    public string HomeLocationId { get { return homeLocationId; } }
    public CustomizationHandler Customizations { get { return handler; } }

    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(LastName))
            {
                return FirstName;
            }
            return FirstName + " " + LastName;
        }
    }
    public bool IsInAScene
    {
        get
        {
            return isInAScene;
        }
        set
        {
            isInAScene = value;
        }
    }

    public string UniqueId { get { return uniqueId; } }
    public string FirstName
    {
        get
        {
            return firstName;
        }
        set
        {
            firstName = value;
            // Every setter writes through to whichever save file holds the key. Before the files
            // exist this only changes the field.
            UpdateSaveIfExist(FirstNameSaveId, firstName);
        }
    }
    public string Profession
    {
        get
        {
            return profession;
        }
        set
        {
            profession = value;
            UpdateSaveIfExist(ProfessionSaveId, profession);
        }
    }
    public string Industry
    {
        get
        {
            return industry;
        }
        set
        {
            industry = value;
            UpdateSaveIfExist(IndustrySaveId, industry);
        }
    }
    public double Fame
    {
        get
        {
            return fame;
        }
        set
        {
            fame = value;
            UpdateSaveIfExist(FameSaveId, fame);
        }
    }
    public int RelationshipStatus
    {
        get
        {
            return relationshipStatus;
        }
        set
        {
            relationshipStatus = value;
            UpdateSaveIfExist(RelationshipStatusSaveId, relationshipStatus);
        }
    }
    public int RelationshipPoints
    {
        get
        {
            return relationshipPoints;
        }
        set
        {
            relationshipPoints = value;
            UpdateSaveIfExist(RelationshipProgressionSaveId, relationshipPoints);
        }
    }
    public int RelationshipPointsTillLevel
    {
        get
        {
            return relationshipPointsTillLevel;
        }
        set
        {
            relationshipPointsTillLevel = value;
            UpdateSaveIfExist(RelationshipThresholdSaveId, relationshipPointsTillLevel);
        }
    }
    public int RelationshipLevel
    {
        get
        {
            return relationshipLevel;
        }
        set
        {
            relationshipLevel = value;
            UpdateSaveIfExist(RelationshipLevelSaveId, relationshipLevel);
        }
    }
    public int NextBreakup
    {
        get
        {
            return timeToNextBreakup;
        }
        set
        {
            timeToNextBreakup = value;
            UpdateSaveIfExist(TimeToNextBreakupSaveId, timeToNextBreakup);
        }
    }
    public bool isRealFriend
    {
        get
        {
            return realFriend;
        }
        set
        {
            realFriend = value;
            // Becoming a real friend forces isKnowable. Clearing it leaves isKnowable as it was.
            if (value)
            {
                isKnowable = true;
            }
            UpdateSaveIfExist(RealFriendSaveId, realFriend);
        }
    }
    public string GroupName
    {
        get
        {
            return groupName;
        }
        set
        {
            groupName = value;
            UpdateSaveIfExist(GroupNameSaveId, groupName);
        }
    }
    public string Headshot
    {
        get
        {
            return headshot;
        }
        set
        {
            headshot = value;
            UpdateSaveIfExist(HeadshotSaveId, headshot);
        }
    }

    /// <summary>
    /// Stored in the shared VariableTable rather than in either NPC save file.
    /// </summary>
    public int LastTalkedTo
    {
        get
        {
            return GameManager.Instance.GetGtComponent<VariableTable>().GetValue(UniqueId + "_lasttalkedto");
        }
        set
        {
            GameManager.Instance.GetGtComponent<VariableTable>().SetValue(UniqueId + "_lasttalkedto", value);
        }
    }

    private void ConstructorHelper(string UniqueId, string PrefabName, Player.SexType sex, double MinFame, double MaxFame)
    {
        uniqueId = UniqueId;
        this.PrefabName = PrefabName;
        Sex = sex;
        this.MinFame = MinFame;
        this.MaxFame = MaxFame;
        isInAScene = false;
        isRemovableFromContacts = true;
        // isVariantNPC must be assigned before this helper runs, because it decides isKnowable.
        if (isVariantNPC)
        {
            isKnowable = true;
        }
        else
        {
            isKnowable = false;
        }
    }

    /// <summary>
    /// Defaults give a girl prefab with fame drawn from 0 to 9998.
    /// </summary>
    public NPC(string UniqueId, bool IsVariantNPC) : this(UniqueId, IsVariantNPC, "girl", Player.SexType.girl, 0, 9999) { }
    public NPC(string UniqueId, bool isVariantNPC, string PrefabName, Player.SexType sex, double MinFame, double MaxFame)
    {
        this.isVariantNPC = isVariantNPC;
        ConstructorHelper(UniqueId, PrefabName, sex, MinFame, MaxFame);
        FinalizeNPCData();
    }

    public NPC(NPCManager.NPCVariantData varData)
    {

        if (varData != null)
        {
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

            // Starts with a space that is stripped below, giving ids like "u42-Anna_Smith" cut to
            // 15 characters.
            string prefixNPCRandomName = " ";
            if (!string.IsNullOrEmpty(varData.FirstName))
            {
                // FirstName is set before the save files exist, so nothing is written yet. A saved
                // name may replace it during FinalizeNPCData.
                FirstName = listManager.GetRandomItem(gtHelpers.Hash(string.Format(varData.FirstName)));
                prefixNPCRandomName += FirstName;
            }

            prefixNPCRandomName += "_";
            if (!string.IsNullOrEmpty(varData.LastName))
            {
                LastName = listManager.GetRandomItem(gtHelpers.Hash(string.Format(varData.LastName)));
                prefixNPCRandomName += LastName;
            }

			// Random.Range(1, 99) yields 1..98. Two NPCs can therefore share an id when their
			// names match and their numbers collide, and they would then load the same save files.
			string idUnique = string.Format ("u{0}-{1}", UnityEngine.Random.Range (1, 99), prefixNPCRandomName);
			idUnique = idUnique.Replace (" ", String.Empty);

			if (idUnique.Length > 15) {
				idUnique = idUnique.Substring(0, 15);
			}

            if (!string.IsNullOrEmpty(idUnique))
            {
                isVariantNPC = true;
                // Any prefab other than "boy" is treated as a girl.
                if (varData.prefab == "boy")
                {
                    ConstructorHelper(idUnique, varData.prefab, Player.SexType.boy, varData.min_fame, varData.max_fame);
                }
                else
                {
                    ConstructorHelper(idUnique, varData.prefab, Player.SexType.girl, varData.min_fame, varData.max_fame);
                }

                // Set before FinalizeNPCData, so a matching saved file then overrides them.
                Profession = varData.profession;
                Industry = varData.industry;
                FinalizeNPCData();
            }
            else
            {
                throw new pellaNo.Objects.gtException("Failed to generate NPC Unique id!");
            }
        }
        else
        {
            throw new pellaNo.Objects.gtException("No valid random NPC data!");
        }
    }

    public void RegisterFactory(CharacterFactory yourFactory)
    {
        myFactory = yourFactory;
        GetCustomizationHandler();
    }

    /// <summary>
    /// Rolls fresh defaults, then replaces them with saved data where a valid file exists. Without
    /// a valid file, a new file is seeded from the current values.
    /// </summary>
    private void FinalizeNPCData()
    {
        // The fame bounds are truncated to int, and the int overload excludes MaxFame itself.
        fame = UnityEngine.Random.Range((int)MinFame, (int)MaxFame);

        relationshipStatus = 0;
        isRomantic = false;
        isProfessional = false;
        timeToNextBreakup = 0;
        homeLocationId = string.Empty;

        var procManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        Dictionary<string, object> loadedDataMedium = procManager.GetSaveData(SaveDataIdMedium) as Dictionary<string, object>;
        // The medium file loads first. Setters called while loading low data then find their keys
        // in saveDataMedium before saveDataLow exists.
        if (loadedDataMedium == null || LoadSaveDataMedium(loadedDataMedium) == false)
        {
            saveDataMedium = new SaveFile(new SaveMetaData(SaveDataIdMedium, SaveDataMediumVersion));
            saveDataMedium.AddToSave(FameSaveId, Fame);
            saveDataMedium.AddToSave(RelationshipStatusSaveId, relationshipStatus);
            saveDataMedium.AddToSave(RelationshipProgressionSaveId, relationshipPoints);
            saveDataMedium.AddToSave(RelationshipThresholdSaveId, relationshipPointsTillLevel);
            saveDataMedium.AddToSave(RelationshipLevelSaveId, relationshipLevel);
            saveDataMedium.AddToSave(TimeToNextBreakupSaveId, timeToNextBreakup);
            saveDataMedium.AddToSave(RealFriendSaveId, realFriend);
            saveDataMedium.AddToSave(GroupNameSaveId, groupName);
        }

        Dictionary<string, object> loadedDataLow = procManager.GetSaveData(SaveDataIdLow) as Dictionary<string, object>;
        if (loadedDataLow == null || LoadSaveDataLow(loadedDataLow) == false)
        {
            saveDataLow = new SaveFile(new SaveMetaData(SaveDataIdLow, SaveDataLowVersion));
            saveDataLow.AddToSave(FirstNameSaveId, FirstName);
            saveDataLow.AddToSave(LastNameSaveId, LastName);
            saveDataLow.AddToSave(PrefabSaveId, PrefabName);
            saveDataLow.AddToSave(ProfessionSaveId, Profession);
            saveDataLow.AddToSave(IndustrySaveId, Industry);
            saveDataLow.AddToSave(IsRomanticSaveId, isRomantic);
            saveDataLow.AddToSave(IsProfessionalSaveId, isProfessional);
            saveDataLow.AddToSave(HomeLocationSaveId, homeLocationId);
            saveDataLow.AddToSave(HeadshotSaveId, headshot);
        }

        // Both handlers are added on every construction and never removed here, so each NPC
        // instance keeps its own subscription.
        procManager.OnGameSaveHighestTriggered += OnSaveTriggeredMedium;
        procManager.OnGameSaveHighestTriggered += OnSaveTriggeredLow;
    }

    public CustomizationHandler GetCustomizationHandler()
    {
        return GetCustomizationHandler(GetFactoryFlashScene());
    }

    /// <summary>
    /// Creates the handler lazily, with random looks for variant NPCs. It then applies either the
    /// friend record's customizations or the handler's to the scene. A null scene only returns the
    /// current handler, which may be null.
    /// </summary>
    public CustomizationHandler GetCustomizationHandler(gtFlashScene flashScene)
    {
        if (flashScene != null)
        {
            if (handler == null)
            {
                handler = new CustomizationHandler(flashScene, Sex, this, new CustomizationHandler.UpdateSaveCallback(UpdateHandlerSaveData));
                if (isVariantNPC)
                {
                    handler.Randomize(true);
                    UpdateHandlerSaveData(handler);
                }
            } else
            {
                handler.FlashScene = flashScene;
            }

            if(isRealFriend && friendRecord != null)
            {
                // Scenes that are not yet initialized need the init variant.
                if(!flashScene.Initialized)
                {
                    CustomizationHandler.SetCustomizationsForInit(flashScene, friendRecord.Customizations, friendRecord.CustomizationColours);
                }
                else
                {
                    CustomizationHandler.SetCustomizations(flashScene, friendRecord.Customizations, friendRecord.CustomizationColours);
                }
            } else
            {
                if (!flashScene.Initialized)
                {
                    CustomizationHandler.SetCustomizationsForInit(flashScene, handler.EquippedCustomizations, handler.EquippedColours);
                }
                else
                {
                    CustomizationHandler.SetCustomizations(flashScene, handler.EquippedCustomizations, handler.EquippedColours);
                }
            }

            if (isVariantNPC)
            {
                handler.RefreshEquipped();
            }

            flashScene.DrawCurrentFrames();
        }

        return handler;
    }


    public gtFlashScene GetFactoryFlashScene()
    {
        if (myFactory == null)
        {
            gtLogger.LogWarning("customization", "Player does not have an Avatar assigned to it.");
            return null;
        }
        GameObject playerGO = myFactory.GetDisplayObjectInstance();
        if (playerGO == null)
        {
            return null;
        }
        gtFlashScene flashScene = playerGO.GetComponent<gtFlashScene>();
        if (flashScene == null)
        {
            gtLogger.LogWarning("customization", "CharactorFactory gameObject does not have a gtFlashScene attached to it.");
            return null;
        }
        return flashScene;
    }

    /// <summary>
    /// The type can be set only once. ResetRelationshipType must clear it before a new type is
    /// accepted.
    /// </summary>
    public void SetRelationshipType(string type)
    {
        if (!isProfessional && !isRomantic)
        {
            if (string.Compare(type, "non_professional") == 0)
            {
                isRomantic = true;
                isProfessional = false;

                // This runs before isRomanticContact can see the new flag only through contacts.
                // If the NPC is not yet in contacts, RelationshipLevelUp uses the professional
                // mastery track.
                RelationshipLevelUp(1);
                homeLocationId = GameManager.Instance.GetGtComponent<HomeManager>().GetHomeLocationId(true, fame);

                UpdateSaveIfExist(IsRomanticSaveId, isRomantic);
                UpdateSaveIfExist(IsProfessionalSaveId, isProfessional);
                UpdateSaveIfExist(HomeLocationSaveId, homeLocationId);
            }
            else if (string.Compare(type, IndustryMasteryId) == 0)
            {
                isRomantic = false;
                isProfessional = true;

                RelationshipLevelUp(1);
                homeLocationId = GameManager.Instance.GetGtComponent<HomeManager>().GetHomeLocationId(false, fame);

                UpdateSaveIfExist(IsRomanticSaveId, isRomantic);
                UpdateSaveIfExist(IsProfessionalSaveId, isProfessional);
                UpdateSaveIfExist(HomeLocationSaveId, homeLocationId);
            }
            else
            {
                gtLogger.LogError("NPC", "Tried to set an NPC relationship type to invalud type {0}!", type);
            }
        }
        else
        {
            gtLogger.LogError("NPC", "Tried to set an NPC relationship type to {0} when they alreay had a relationship type!", type);
        }
    }

    public void ResetRelationshipType()
    {
        isRomantic = false;
        isProfessional = false;
        UpdateSaveIfExist(IsRomanticSaveId, isRomantic);
        UpdateSaveIfExist(IsProfessionalSaveId, isProfessional);
    }

    public bool isRomanticContact()
    {
        return isRomantic && GameManager.Instance.GetGtComponent<NPCManager>().IsNPCinContacts(this);
    }

    public bool isProfessionalContact()
    {
        return isProfessional && GameManager.Instance.GetGtComponent<NPCManager>().IsNPCinContacts(this);
    }

    public bool isFriendContact()
    {
        return realFriend;
    }

    public void CompleteProjectWithPlayer(pellaNo.Manager.gtProjectManager.ProjectInstance inst)
    {
        // The NPC won't break up until level 2 is reached.
        if (RelationshipLevel < 2)
        {
            //NPC won't break up until we reach level 2
            return;
        }

        float progressRatio = 0f;
        if (inst.IsDate)
        {
            progressRatio = (float)inst.Progress / (float)inst.DateData.TargetPerformance;
        }
        else
        {
            progressRatio = (float)inst.Progress / (float)inst.ProjectRole.TargetPerformance;
        }

        NPCManager npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
        int npcBreakupBaseTime = isRomanticContact() ? npcManager.RomanticBreakupBaseTime : npcManager.ProfessionalBreakupBaseTime;
        // The breakup time scales with how well the project went, in hours and at least 1.
        // Example: a base of 24 with a ratio of 0.5 gives 12 hours from now. A zero target makes
        // the ratio infinite or NaN.
        NextBreakup = (int)gtTime.SecondsSince1970() + (int)(3600 * Mathf.Max(1, npcBreakupBaseTime * progressRatio));
    }

    public string NPCToStringFormat()
    {
        string records = "Uniqe Id: ";
        records += UniqueId;
        records += "\n";
        records += "Fame: ";
        records += Fame;
        records += "\n";
        records += "First/Last: ";
        records += Name;
        records += "\n";
        records += "Last Spoken: ";
        records += LastTalkedTo;
        if (!string.IsNullOrEmpty(HomeLocationId))
        {
            records += "\n";
            records += "Home: ";
            records += HomeLocationId;
        }
        records += "\n";
        records += "Profession/Industry: ";
        records += Profession + "/" + Industry;
        records += "\n";
        records += "Relationship Status : ";
        records += RelationshipStatus;
        records += "\n";
        records += "Relationship Level : ";
        records += RelationshipLevel;
        records += "\n";
        records += "Relationship Value : ";
        records += RelationshipPoints;

        return records;
    }

    public Sprite FindNpcSticker()
    {
        string prefix;
        int suffixCount;
        if (!string.IsNullOrEmpty(chatSticker))
        {
            prefix = chatSticker;
            suffixCount = chatStickerVariations;
        }
        else if (isRomanticContact())
        {
            prefix = "chat_romantic";
            suffixCount = 3;
        }
        else if (isFriendContact())
        {
            prefix = "chat_friends";
            suffixCount = 3;
        }
        else
        {
            return null;
        }

        // A variation count of 0 uses the bare prefix. Otherwise a suffix 1..count is picked, for
        // example "chat_romantic_2".
        if (suffixCount > 0)
            prefix += "_" + UnityEngine.Random.Range(1, suffixCount + 1);

        return GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(prefix);
    }

    bool SaveDataValidMedium(Dictionary<string, object> loadedData)
    {
        List<string> requiredKeys = new List<string> {
            FameSaveId,
            RelationshipStatusSaveId,
            RelationshipProgressionSaveId,
            RelationshipThresholdSaveId,
            RelationshipLevelSaveId,
            TimeToNextBreakupSaveId,
            RealFriendSaveId,
            GroupNameSaveId };

        foreach (string requiredKey in requiredKeys)
        {
            if (!loadedData.ContainsKey(requiredKey))
            {
                return false;
            }
        }
        return true;
    }


    bool SaveDataValidLow(Dictionary<string, object> loadedData)
    {
        List<string> requiredKeys = new List<string> {
            ProfessionSaveId, IndustrySaveId,
            PrefabSaveId, LastNameSaveId,
            FirstNameSaveId, IsRomanticSaveId,
            IsProfessionalSaveId, HomeLocationSaveId,
            HeadshotSaveId };

        foreach (string requiredKey in requiredKeys)
        {
            if (!loadedData.ContainsKey(requiredKey))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A missing META entry or a different version skips field loading but still adopts the
    /// dictionary as the save file and reports success. Only missing keys at the current version
    /// force a fresh file.
    /// </summary>
    bool LoadSaveDataLow(Dictionary<string, object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
            if (metaData.Version == SaveDataLowVersion)
            {
                if (!SaveDataValidLow(loadedData))
                {
                    gtLogger.LogError("NPC", "NPC save file missing one or more data items.");
                    return false;
                }
                // Setters run here. Keys in the low file reach saveDataLow only once it is
                // assigned below, so these writes change only the fields.
                FirstName = (string)loadedData[FirstNameSaveId];
                LastName = (string)loadedData[LastNameSaveId];
                PrefabName = (string)loadedData[PrefabSaveId];
                Industry = (string)loadedData[IndustrySaveId];
                Profession = (string)loadedData[ProfessionSaveId];
                isRomantic = (bool)loadedData[IsRomanticSaveId];
                isProfessional = (bool)loadedData[IsProfessionalSaveId];
                homeLocationId = (string)loadedData[HomeLocationSaveId];
                Headshot = (string)loadedData[HeadshotSaveId];
                // Any other prefab name keeps the Sex given at construction.
                if (PrefabName.ToLower() == "girl")
                {
                    Sex = Player.SexType.girl;
                }
                else if (PrefabName.ToLower() == "boy")
                {
                    Sex = Player.SexType.boy;
                }
                handler = CustomizationHandler.CreateFromSaveData(Sex, loadedData, UpdateHandlerSaveData);
            }
        }
        saveDataLow = new SaveFile(new SaveMetaData(SaveDataIdLow, SaveDataLowVersion), loadedData);

        return true;
    }

    void UpdateHandlerSaveData(CustomizationHandler handler)
    {
        if (Application.isPlaying && this.saveDataLow != null && handler != null)
        {
            handler.UpdateSaveData(this.saveDataLow);
        }
    }

    bool LoadSaveDataMedium(Dictionary<string, object> loadedData)
    {
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
            if (metaData.Version == SaveDataMediumVersion)
            {
                if (!SaveDataValidMedium(loadedData))
                {
                    gtLogger.LogError("NPC", "NPC save file missing one or more data items.");
                    return false;
                }
                // Fields are assigned directly, so no save writes occur during load. The
                // isRealFriend setter still applies its isKnowable side effect.
                this.fame = System.Convert.ToDouble(loadedData[FameSaveId]);
                this.relationshipStatus = System.Convert.ToInt32(loadedData[RelationshipStatusSaveId]);
                this.relationshipPoints = System.Convert.ToInt32(loadedData[RelationshipProgressionSaveId]);
                this.relationshipPointsTillLevel = System.Convert.ToInt32(loadedData[RelationshipThresholdSaveId]);
                this.relationshipLevel = System.Convert.ToInt32(loadedData[RelationshipLevelSaveId]);
                this.timeToNextBreakup = System.Convert.ToInt32(loadedData[TimeToNextBreakupSaveId]);
                this.isRealFriend = System.Convert.ToBoolean(loadedData[RealFriendSaveId]);
                this.groupName = Convert.ToString(loadedData[GroupNameSaveId]);
            }
        }
        saveDataMedium = new SaveFile(new SaveMetaData(SaveDataIdMedium, SaveDataMediumVersion), loadedData);

        return true;
    }

    bool OnSaveTriggeredMedium(string bucket)
    {
        if (saveDataMedium != null)
        {
            // Dirty is read before DoFinalize because finalizing may clear it.
            bool hasChanges = saveDataMedium.Dirty;
            if (saveDataMedium.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<pellaNo.Manager.gtSaveGameManager>().RegisterSaveData(saveDataMedium, bucket, hasChanges);
                return true;
            }
        }

        gtLogger.LogError("NPC", "Failed to finalize save data!");
        return false;
    }

    bool OnSaveTriggeredLow(string bucket)
    {
        if (saveDataLow != null)
        {
            bool hasChanges = saveDataLow.Dirty;
            if (saveDataLow.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<pellaNo.Manager.gtSaveGameManager>().RegisterSaveData(saveDataLow, bucket, hasChanges);
                return true;
            }
        }

        gtLogger.LogError("NPC", "Failed to finalize save data!");
        return false;
    }

    /// <summary>
    /// The medium file is tried first. A key it does not hold falls through to the low file, with
    /// true passed as the third argument to its UpdateInSave.
    /// </summary>
    private void UpdateSaveIfExist(string key, object data)
    {
        bool updated = false;
        if (saveDataMedium != null)
        {
            updated = saveDataMedium.UpdateInSave(key, data);
        }
        if (!updated && saveDataLow != null)
        {
            saveDataLow.UpdateInSave(key, data, true);
        }
    }

    /// <summary>
    /// Sets the level and resets points to the previous level's threshold, so points are
    /// cumulative. Example: with thresholds L1=10 and L2=25, moving to level 2 gives points 10 and
    /// a target of 25.
    /// </summary>
    public void RelationshipLevelUp(int level)
    {
        RelationshipLevel = level;

        string mastery = isRomanticContact() ? NPC.DatingMasteryId : NPC.IndustryMasteryId;
        var masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();

        if (level == 1)
        {
            RelationshipPoints = 0;
        }
        else
        {
            MasteryManager.MasteryLevel masterInfo = masteryManager.GetMasteryLevelInfo(mastery, level - 1);
            RelationshipPoints = masterInfo.threshold;
        }

        MasteryManager.MasteryLevel myMasteryInfo = masteryManager.GetMasteryLevelInfo(mastery, level);
        RelationshipPointsTillLevel = myMasteryInfo.threshold;
    }

    public void IncrementRelationshipPoints(int incPoints)
    {
        string repType = isRomanticContact() ? NPC.DatingMasteryId : NPC.IndustryMasteryId;
        var masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();

        if (masteryManager.MaxLevel(repType, RelationshipLevel))
        {
            return; // no need to accumulate if maxed
        }

        RelationshipPoints += incPoints;

        if (isRomanticContact())
        {
            MasteryManager.MasteryLevel mastery = masteryManager.GetMasteryLevelInfo(repType, RelationshipLevel);
            if (mastery != null)
            {
                // Romantic points are capped one below the mastery threshold, so romance never
                // levels up from points here.
                if (RelationshipPoints > mastery.threshold - 1)
                {
                    RelationshipPoints = mastery.threshold - 1;
                    GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();
                }
            }
            else
            {
                gtCrittercism.LogHandledException("NPC.IncrementRelationshipPoints - masterLevel was null");
            }
            GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery(NPC.DatingMasteryId, 1);
        }
        else
        {
            GameManager.Instance.GetGtComponent<MasteryManager>().AwardMastery(NPC.IndustryMasteryId, 1);
        }

        if (RelationshipPoints >= RelationshipPointsTillLevel)
        {
            // Overflow is carried into the new level by recursion. It ends at max level, when no
            // overflow is left, or at the romantic cap.
            int pointsAfterIncreasingLevel = RelationshipPoints - RelationshipPointsTillLevel;
            RelationshipLevelUp(RelationshipLevel + 1);
            if (pointsAfterIncreasingLevel > 0)
            {
                IncrementRelationshipPoints(pointsAfterIncreasingLevel);
            }
        }
    }
}
