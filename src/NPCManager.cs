/*
 * Builds and owns the game's registry of NPCs. It merges CSV definitions, generated variant NPCs
 * and the player's social friends into one lookup table keyed by unique ID, then sorts them into
 * unknown, contact, friend, VIP and most-followed lists. OnPostLoadInit must run first: it reads
 * tuning and job data, restores saved IDs, fills the lists, and then builds the SaveFile that
 * later contact and friend changes edit in place. Random NPC picks roll among the unknown, contact
 * and friend lists under a fame limit and fall back across them, using a shared depth counter to
 * end the chain. Save output is finalized and registered whenever the save manager raises its save
 * event.
 */
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPCManager : gtStaticComponent<NPCManager>
{
    /// <summary>
    /// One row of the variant CSV: the name, prefab, profession or industry, and fame range shared
    /// by a batch of generated NPCs.
    /// </summary>
    public class NPCVariantData
    {
        /// <summary>
        /// How many NPCs CreateVariableNPCs generates from this row; GetVariantDataFromRow only
        /// builds the object when the parsed count is 1 to 999.
        /// </summary>
        public int number;

        public string FirstName;

        public string LastName;

        public string prefab;

        public string profession;

        public string industry;

        /// <summary>
        /// Both fame bounds stay at 0.0 when their CSV cells fail to parse as integers.
        /// </summary>
        public double min_fame;

        public double max_fame;

        public NPCVariantData(int number)
        {
            this.number = number;
        }
    }

    /// <summary>
    /// Save format version written into the metadata; LoadSaveData ignores any save whose version
    /// is not 1.
    /// </summary>
    private const int currentSaveVersion = 1;

    /// <summary>
    /// The methods below use these key strings as literals rather than through the constants, so
    /// changing a key here means changing it at each use as well.
    /// </summary>
    private const string hasBuiltSaveId = "hasBuilt";

    private const string contactIdsName = "ContactIDs";

    private const string friendIdsName = "FriendIDs";

    private const string variantIdsName = "VariantIDs";

    private const string removedFriendIds = "RemovedFriends";

    private const string saveDataId = "NpcManager";

    /// <summary>
    /// Every NPC the manager knows, keyed by UniqueId. Each list below holds references to these
    /// same objects. Every add is guarded by ContainsKey, so a later source with a duplicate ID is
    /// skipped rather than replacing the first.
    /// </summary>
    private Dictionary<string, NPC> NPCLookupTable;

    /// <summary>
    /// Interactable NPCs the player has not met yet; SetUpAsContact, AddNPCtoFriends and
    /// AddNPCtoVIPs take NPCs out of this list.
    /// </summary>
    private List<NPC> unknownNPCs;

    /// <summary>
    /// NPCs generated from the variant CSV; only their IDs are saved, under VariantIDs, so they can
    /// be recreated on the next load.
    /// </summary>
    private List<NPC> variationNPCs;

    private List<NPC> contactNPCs;

    private List<NPC> friendNPCs;

    private List<NPC> vipNPCs;

    /// <summary>
    /// CSV NPCs that are not contacts, VIPs or interactable but are flagged to appear on the
    /// most-followed list.
    /// </summary>
    private List<NPC> mostFollowedNPCs;

    /// <summary>
    /// Live save payload; it stays null until SetupSaveData runs at the end of OnPostLoadInit, so
    /// contact edits made before then leave it untouched.
    /// </summary>
    private SaveFile saveData;

    /// <summary>
    /// True once variants have been generated; saved as hasBuilt so that later loads restore
    /// variants by ID instead of generating new ones.
    /// </summary>
    private bool hasBuiltVariants;

    private List<string> savedFriendIds;

    /// <summary>
    /// IDs of real social friends the player removed; AddOrUpdateSocialFriend and SetUpAsContact
    /// refuse these IDs.
    /// </summary>
    private List<string> removedFriends;

    private MasteryManager mastery;

    /// <summary>
    /// Number of nested fallback calls currently active in the random pickers. GetRandomUnknown and
    /// GetRandomContact return null once it reaches 2, and each restores it after its nested call
    /// returns.
    /// </summary>
    private int randomFallbackDepth;

    /// <summary>
    /// Job table, loaded first in OnPostLoadInit. It fills a missing profession from an industry,
    /// or a missing industry from a profession.
    /// </summary>
    public JobsData jobData;

    /// <summary>
    /// Bundled CSV assets. OnPostLoadInit first loads a same-named file from the asset bundle and
    /// uses these only when that load fails.
    /// </summary>
    public TextAsset NPCSCSV;

    public TextAsset JOBSCSV;

    public TextAsset NPCHomeCSV;

    public TextAsset NPCRelationshipCSV;

    public TextAsset NPCVariantCSV;

    /// <summary>
    /// Default tuning values; row 1 of the relationship CSV replaces them when that file has at
    /// least two rows.
    /// </summary>
    private int romanticBreakupBaseTime = 36;

    private int professionalBreakupBaseTime = 36;

    private double romanticMakeupCostFactor = 10.0;

    private double professionalMakeupCostFactor = 10.0;

    /// <summary>
    /// Minimum relationship level a contact needs before GetNpcsForHomeLocation lists them as
    /// visitable.
    /// </summary>
    public int minRelLevelToVisit = 3;

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check even when nothing has
    /// subscribed.
    /// </summary>
    public event Action<NPC> OnContactAdded = delegate
    {
    };

    /// <summary>
    /// These list properties return the live lists, so any edit a caller makes changes the
    /// manager's state directly.
    /// </summary>
    public List<NPC> Unknown
    {
        get
        {
            return unknownNPCs;
        }
    }

    public List<NPC> Contacts
    {
        get
        {
            return contactNPCs;
        }
    }

    public List<NPC> Friends
    {
        get
        {
            return friendNPCs;
        }
    }

    public List<NPC> VIPs
    {
        get
        {
            return vipNPCs;
        }
    }

    public List<NPC> MostFollowed
    {
        get
        {
            return mostFollowedNPCs;
        }
    }

    public List<string> RemovedFriends
    {
        get
        {
            return removedFriends;
        }
    }

    public Dictionary<string, NPC> AllNPCs
    {
        get
        {
            return NPCLookupTable;
        }
    }

    public int RomanticBreakupBaseTime
    {
        get
        {
            return romanticBreakupBaseTime;
        }
    }

    public int ProfessionalBreakupBaseTime
    {
        get
        {
            return professionalBreakupBaseTime;
        }
    }

    public double RomanticMakeupCostFactor
    {
        get
        {
            return romanticMakeupCostFactor;
        }
    }

    public double ProfessionalMakeupCostFactor
    {
        get
        {
            return professionalMakeupCostFactor;
        }
    }

    /// <summary>
    /// Order matters here. Job data is needed for variant and CSV parsing, saved IDs must be loaded
    /// before the NPC lists are filled, and the SaveFile is built last from the filled lists.
    /// saveData is still null throughout, so the SetUpAsContact calls below pass false and change
    /// only the in-memory lists.
    /// </summary>
    public override void OnPostLoadInit()
    {
        jobData = new JobsData();
        // Casting a UnityEngine.Object to bool gives false for a missing asset, so the
        // inspector-assigned CSV is used as the fallback.
        TextAsset jobsAsset = gtAssetBundleManager.LoadFile<TextAsset>(JOBSCSV.name);
        if ((bool)jobsAsset)
        {
            jobData.InitData(jobsAsset);
        }
        else
        {
            jobData.InitData(JOBSCSV);
        }
        TextAsset relationshipAsset = gtAssetBundleManager.LoadFile<TextAsset>(NPCRelationshipCSV.name);
        if (relationshipAsset == null)
        {
            relationshipAsset = NPCRelationshipCSV;
        }
        List<List<string>> relationshipData = gtCSV.GetCSVDataFromTextAsset(relationshipAsset);
        if (relationshipData != null && relationshipData.Count >= 2)
        {
            List<string> relationshipRow = relationshipData[1];
            professionalBreakupBaseTime = Convert.ToInt32(relationshipRow[0]);
            professionalMakeupCostFactor = Convert.ToDouble(relationshipRow[1]);
            romanticBreakupBaseTime = Convert.ToInt32(relationshipRow[2]);
            romanticMakeupCostFactor = Convert.ToDouble(relationshipRow[3]);
        }
        else
        {
            gtLogger.LogWarning("NPCManager", "The relationship data file is not set up correctly. Using default values.");
        }
        // The collections are recreated here, so running this method again discards every NPC and
        // list built before.
        NPCLookupTable = new Dictionary<string, NPC>();
        unknownNPCs = new List<NPC>();
        contactNPCs = new List<NPC>();
        friendNPCs = new List<NPC>();
        vipNPCs = new List<NPC>();
        variationNPCs = new List<NPC>();
        mostFollowedNPCs = new List<NPC>();
        removedFriends = new List<string>();
        TextAsset npcAsset = gtAssetBundleManager.LoadFile<TextAsset>(NPCSCSV.name);
        if (!npcAsset)
        {
            npcAsset = NPCSCSV;
        }
        List<List<string>> npcData = gtCSV.GetCSVDataFromTextAsset(npcAsset);
        List<string> loadedContactIds = new List<string>();
        List<string> loadedVariantIds = new List<string>();
        savedFriendIds = new List<string>();
        SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        // Save data comes back as a loosely typed dictionary. When none exists, the ID holders
        // below stay empty and variants are generated fresh.
        Dictionary<string, object> loadedData = saveGameManager.GetSaveData("NpcManager") as Dictionary<string, object>;
        if (loadedData != null)
        {
            LoadSaveData(loadedData, loadedContactIds, savedFriendIds, loadedVariantIds);
        }
        // hasBuiltVariants is true only if the save was read and carried hasBuilt. A missing save,
        // missing META or a different version therefore leads to generating new variants.
        if (!hasBuiltVariants)
        {
            CreateVariableNPCs();
            hasBuiltVariants = true;
        }
        else if (loadedData != null && loadedVariantIds.Count > 0)
        {
            VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
            for (int i = 0; i < loadedVariantIds.Count; i++)
            {
                // Recreates the NPC from its saved ID with the variant flag set.
                NPC variantNpc = new NPC(loadedVariantIds[i], true);
                if (!NPCLookupTable.ContainsKey(variantNpc.UniqueId))
                {
                    // Restored variants get their profession rerolled from their industry once,
                    // while profs_were_randomized is still 0. Setting the flag to 1 afterwards
                    // stops later loads from rerolling, and the randomize_profs kill switch
                    // disables both steps.
                    if (!KillSwitchManager.IsKilled("randomize_profs") && variableTable != null && variableTable.GetValue("profs_were_randomized") == 0 && !string.IsNullOrEmpty(variantNpc.Industry) && jobData != null)
                    {
                        variantNpc.Profession = jobData.GetRandomJobId(variantNpc.Industry);
                    }
                    NPCLookupTable.Add(variantNpc.UniqueId, variantNpc);
                    variationNPCs.Add(variantNpc);
                    unknownNPCs.Add(variantNpc);
                }
                // A restored variant becomes a contact again if its ID is in the saved contact
                // list. SetUpAsContact still rejects VIPs, NPCs not flagged AppearOnMostFollowed,
                // and removed friends.
                for (int j = 0; j < loadedContactIds.Count; j++)
                {
                    if (!string.IsNullOrEmpty(loadedContactIds[j]) && variantNpc.UniqueId == loadedContactIds[j])
                    {
                        SetUpAsContact(variantNpc, false);
                        break;
                    }
                }
            }
            if (!KillSwitchManager.IsKilled("randomize_profs") && variableTable != null)
            {
                variableTable.SetValue("profs_were_randomized", 1);
            }
        }
        // Saved friends are rebuilt as non-variant NPCs from their IDs and join the friend list
        // before the CSV is read, so a CSV row with the same ID is skipped later.
        if (loadedData != null && savedFriendIds.Count > 0)
        {
            for (int k = 0; k < savedFriendIds.Count; k++)
            {
                NPC friendNpc = new NPC(savedFriendIds[k], false);
                if (!NPCLookupTable.ContainsKey(friendNpc.UniqueId))
                {
                    NPCLookupTable.Add(friendNpc.UniqueId, friendNpc);
                    friendNPCs.Add(friendNpc);
                }
                for (int l = 0; l < loadedContactIds.Count; l++)
                {
                    if (!string.IsNullOrEmpty(loadedContactIds[l]) && friendNpc.UniqueId == loadedContactIds[l])
                    {
                        SetUpAsContact(friendNpc, false);
                        break;
                    }
                }
            }
        }
        // Row 0 of the NPC CSV is the header. A row whose ID was saved as a contact goes to
        // SetUpAsContact and skips the unknown and most-followed lists, even if that call declines
        // it. VIPs always join the VIP list. Any other row goes to unknown when interactable, or
        // else to most-followed when flagged for it.
        for (int m = 1; m < npcData.Count; m++)
        {
            NPC csvNpc = GetNPCFromCSV(npcData[m]);
            if (csvNpc != null)
            {
                if (!NPCLookupTable.ContainsKey(csvNpc.UniqueId))
                {
                    NPCLookupTable.Add(csvNpc.UniqueId, csvNpc);
                    bool isContact = false;
                    for (int n = 0; n < loadedContactIds.Count; n++)
                    {
                        if (loadedContactIds[n] == csvNpc.UniqueId)
                        {
                            SetUpAsContact(csvNpc, false);
                            isContact = true;
                            break;
                        }
                    }
                    if (!isContact && !csvNpc.isVip)
                    {
                        if (csvNpc.canInteract)
                        {
                            unknownNPCs.Add(csvNpc);
                        }
                        else if (csvNpc.AppearOnMostFollowed)
                        {
                            mostFollowedNPCs.Add(csvNpc);
                        }
                    }
                    else if (csvNpc.isVip)
                    {
                        AddNPCtoVIPs(csvNpc);
                    }
                }
                else
                {
                    gtLogger.Log("NPCManager", "Tried to add an NPC that is already in the lookup Table {0}", csvNpc.UniqueId);
                }
            }
            else
            {
                // The logged value m is the CSV row index.
                gtLogger.LogWarning("NPCManager", "There was an error, an NPC was not added from the list at collum {0}", m);
            }
        }
        // The SaveFile is built only after every list is final, so it starts out matching both the
        // restored and the newly generated NPCs.
        SetupSaveData();
        // From here on, each OnGameSaveHighestTriggered event finalizes and registers this
        // manager's data through OnSaveTriggered.
        saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    /// <summary>
    /// Picks which list to draw from by marker name; a maxfame of 0 means no fame limit. Unity's
    /// integer Random.Range excludes its upper bound, so each roll is 1 to 99.
    /// </summary>
    public NPC GetRandomNPCUsingRules(string markerName, long maxfame)
    {
        if (markerName == "npc0_marker" || markerName == "_npc0_marker")
        {
            // npc0 markers: rolls 1–75 (75 of 99 values) draw an unknown NPC, and 76–99 draw a
            // contact.
            if (UnityEngine.Random.Range(1, 100) <= 75)
            {
                return GetRandomUnknown(maxfame);
            }
            return GetRandomContact(maxfame);
        }
        if (markerName == "npc1_marker" || markerName == "_npc1_marker")
        {
            // npc1 markers: rolls 21–60 draw an unknown NPC, 61–99 a contact, and 1–20 a friend.
            int roll = UnityEngine.Random.Range(1, 100);
            if (roll > 20 && roll <= 60)
            {
                return GetRandomUnknown(maxfame);
            }
            if (roll > 60)
            {
                return GetRandomContact(maxfame);
            }
            return GetRandomFriend(maxfame);
        }
        // Any other marker: rolls 1–30 draw an unknown NPC, 31–60 a contact, and 61–99 a friend.
        int defaultRoll = UnityEngine.Random.Range(1, 100);
        if (defaultRoll <= 30)
        {
            return GetRandomUnknown(maxfame);
        }
        if (defaultRoll > 30 && defaultRoll <= 60)
        {
            return GetRandomContact(maxfame);
        }
        return GetRandomFriend(maxfame);
    }

    /// <summary>
    /// The alias "rival" resolves to whatever ID the rival_sex variable holds, and to rival_female
    /// when that variable is empty. An empty ID returns null silently; an ID not in the table
    /// returns null with a warning.
    /// </summary>
    public NPC GetNPCByUniqueId(string uniqueId)
    {
        if (!string.IsNullOrEmpty(uniqueId))
        {
            if (uniqueId == "rival")
            {
                uniqueId = GameManager.Instance.GetGtComponent<VariableTable>().GetString("rival_sex");
                if (string.IsNullOrEmpty(uniqueId))
                {
                    uniqueId = "rival_female";
                }
            }
            if (!string.IsNullOrEmpty(uniqueId) && NPCLookupTable != null && NPCLookupTable.ContainsKey(uniqueId))
            {
                return NPCLookupTable[uniqueId];
            }
            gtLogger.LogWarning("NPCManager", "tried to get an NPC with unique id {0} but they were not found", uniqueId);
            return null;
        }
        return null;
    }

    /// <summary>
    /// Returns a single space rather than null on a bad or unknown ID, so a failed lookup still
    /// yields printable text.
    /// </summary>
    public string GetNPCName(string uniqueId)
    {
        if (string.IsNullOrEmpty(uniqueId))
        {
            gtLogger.LogWarning("NPCManager", "tried to get an NPC name with an empty or null string");
            return " ";
        }
        NPC npc = GetNPCByUniqueId(uniqueId);
        if (npc == null)
        {
            gtLogger.LogWarning("NPCManager", "tried to get an NPC with unique id {0} but they were not found", uniqueId);
            return " ";
        }
        return npc.Name;
    }

    /// <summary>
    /// Has no null check: the ID must resolve to an NPC, or this throws NullReferenceException.
    /// </summary>
    public CharacterFactory GetFactoryForNPC(string uniqueId)
    {
        return GetNPCByUniqueId(uniqueId).FactoryInScene;
    }

    public CharacterFactory GetFactoryForNPC(NPC npc)
    {
        return GetFactoryForNPC(npc.UniqueId);
    }

    /// <summary>
    /// The event, HUD callout and notification fire only when SetUpAsContact actually adds the NPC.
    /// The notification condition reduces to IsTutorialDone or not isRealFriend, so only real
    /// social friends added during the tutorial skip it.
    /// </summary>
    public void AddNPCtoContacts(NPC npc)
    {
        if (SetUpAsContact(npc, true))
        {
            this.OnContactAdded(npc);
            BottomHUD.ShowButtonCallout("Contacts");
            if (GameManager.Instance.IsTutorialDone || (!GameManager.Instance.IsTutorialDone && !npc.isRealFriend))
            {
                GameManager.Instance.GetGtComponent<NotificationTray>().QueueItem("new_contact");
            }
        }
    }

    /// <summary>
    /// Friends count as contacts here too.
    /// </summary>
    public bool IsNPCinContacts(NPC person)
    {
        if (contactNPCs.Contains(person) || friendNPCs.Contains(person))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs saveData from OnPostLoadInit. It appends the ID to the saved FriendIDs list and
    /// triggers a save. There is no check for an existing friend entry; AddOrUpdateSocialFriend
    /// calls it only for IDs missing from the lookup table.
    /// </summary>
    public void AddNPCtoFriends(NPC npc)
    {
        if (npc != null)
        {
            friendNPCs.Add(npc);
            unknownNPCs.Remove(npc);
            List<string> friendIds = (List<string>)saveData.GetFromSave("FriendIDs");
            friendIds.Add(npc.UniqueId);
            saveData.UpdateInSave("FriendIDs", friendIds);
            GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
        }
        else
        {
            gtLogger.LogWarning("NPCManager", "Tried to add null NPC to friends");
        }
    }

    /// <summary>
    /// VIPs leave the unknown list, and nothing is written to the save; OnPostLoadInit rebuilds the
    /// VIP list from the CSV on each load.
    /// </summary>
    public void AddNPCtoVIPs(NPC npc)
    {
        if (npc != null)
        {
            vipNPCs.Add(npc);
            unknownNPCs.Remove(npc);
        }
        else
        {
            gtLogger.LogWarning("NPCManager", "Tried to add null NPC to friends");
        }
    }

    /// <summary>
    /// Only NPCs whose RelationshipStatus is -1 get the popup. The cost is Fame divided by 10,
    /// rounded up. Fame 25 gives (int)2.5 = 2, plus 1 for the remainder, so 3; Fame 30 gives
    /// exactly 3.
    /// </summary>
    public void TriggerMakeupPopup(NPC npc)
    {
        if (npc != null && npc.RelationshipStatus == -1)
        {
            int cost = (int)(npc.Fame / 10.0);
            if (npc.Fame % 10.0 != 0.0)
            {
                cost++;
            }
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
            string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:make_up_title"));
            string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:make_up"));
            VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
            // npc_name and cost are written to the variable table before FillInString, so the
            // chosen message text can insert them.
            variableTable.SetString("npc_name", npc.Name);
            variableTable.SetString("cost", cost.ToString());
            message = variableTable.FillInString(message);
            // Expects the current UI screen to carry a ContactsScreen, whose AcceptMakeup handles
            // the yes button; the NPC's UniqueId is among the popup arguments.
            ContactsScreen contactsScreen = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.GetComponent<ContactsScreen>();
            GameManager.Instance.GetGtComponent<PopupManager>().PopupAlert(title, message, "yes", "no", contactsScreen.AcceptMakeup, null, "popup_generic", npc.UniqueId, true);
        }
    }

    /// <summary>
    /// Scans the whole lookup table, so the result includes NPCs from every source that are flagged
    /// IsInNpcGroup.
    /// </summary>
    public List<NPC> GetGroupNpcs()
    {
        List<NPC> groupNpcs = new List<NPC>();
        foreach (KeyValuePair<string, NPC> entry in NPCLookupTable)
        {
            if (entry.Value.IsInNpcGroup)
            {
                groupNpcs.Add(entry.Value);
            }
        }
        return groupNpcs;
    }

    /// <summary>
    /// Returns without changes when the social manager has no friend list. The flag is forwarded so
    /// that group-sourced friends earn no mastery.
    /// </summary>
    public void UpdateSocialFriends(bool isFromGroupRequest = false)
    {
        List<Friend> friends = GameManager.Instance.GetGtComponent<SocialManager>().Friends;
        if (friends == null)
        {
            return;
        }
        for (int i = 0; i < friends.Count; i++)
        {
            AddOrUpdateSocialFriend(friends[i], isFromGroupRequest);
        }
    }

    /// <summary>
    /// A new ID becomes a real-friend NPC unless the player removed it before. A known ID only has
    /// its name, prefab, fame and friend record refreshed. Sex maps girl to the "girl" prefab and
    /// any other value to "boy".
    /// </summary>
    public void AddOrUpdateSocialFriend(Friend friend, bool isGroupFriend = false)
    {
        mastery = GameManager.Instance.GetGtComponent<MasteryManager>();
        bool isNew = !NPCLookupTable.ContainsKey(friend.Id);
        string prefab = ((friend.Sex == Player.SexType.girl) ? "girl" : "boy");
        if (isNew)
        {
            for (int i = 0; i < removedFriends.Count; i++)
            {
                if (friend.Id == removedFriends[i])
                {
                    return;
                }
            }
            NPC npc = new NPC(friend.Id, false, prefab, friend.Sex, 0.0, 1.0);
            npc.Fame = friend.Fame;
            npc.FirstName = friend.Name;
            npc.isRealFriend = true;
            npc.friendRecord = friend;
            // Each newly added non-group friend awards one "popular" mastery point, until that
            // mastery reaches its max level.
            if (!mastery.MaxLevel("popular", mastery.GetMasteryLevel("popular")) && !isGroupFriend)
            {
                mastery.AwardMastery("popular", 1);
            }
            // AddNPCtoFriends writes FriendIDs and triggers a save before the NPC enters the
            // lookup table.
            AddNPCtoFriends(npc);
            if (!NPCLookupTable.ContainsKey(npc.UniqueId))
            {
                NPCLookupTable.Add(npc.UniqueId, npc);
            }
        }
        else
        {
            // The existing entry can come from any NPC source; its fields are overwritten from the
            // social record.
            NPC existing = NPCLookupTable[friend.Id];
            if (existing != null)
            {
                existing.FirstName = friend.Name;
                existing.PrefabName = prefab;
                existing.Fame = friend.Fame;
                existing.friendRecord = friend;
            }
        }
    }

    /// <summary>
    /// A real social friend is also recorded in removedFriends, and that list is saved, so later
    /// social updates and contact additions skip the ID. The relationship is reset, and the first
    /// matching ID is removed from the saved FriendIDs list. The NPC stays in the lookup table, and
    /// no save is triggered here.
    /// </summary>
    public bool RemoveNPCFriend(string id)
    {
        for (int i = 0; i < friendNPCs.Count; i++)
        {
            if (id == friendNPCs[i].UniqueId)
            {
                if (friendNPCs[i].isRealFriend)
                {
                    removedFriends.Add(id);
                    saveData.UpdateInSave("RemovedFriends", removedFriends);
                }
                friendNPCs[i].RelationshipLevel = 0;
                friendNPCs[i].RelationshipPoints = 0;
                friendNPCs[i].RelationshipStatus = 0;
                friendNPCs[i].ResetRelationshipType();
                friendNPCs.RemoveAt(i);
                List<string> friendIds = (List<string>)saveData.GetFromSave("FriendIDs");
                for (int j = 0; j < friendIds.Count; j++)
                {
                    if (friendIds[j] == id)
                    {
                        friendIds.RemoveAt(j);
                        break;
                    }
                }
                saveData.UpdateInSave("FriendIDs", friendIds);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Applies the same reset as RemoveNPCFriend but adds nothing to removedFriends, so the NPC can
    /// become a contact again later. It is not returned to the unknown list and stays in the lookup
    /// table.
    /// </summary>
    public bool RemoveNPCContact(string id)
    {
        for (int i = 0; i < contactNPCs.Count; i++)
        {
            if (id == contactNPCs[i].UniqueId)
            {
                contactNPCs[i].RelationshipLevel = 0;
                contactNPCs[i].RelationshipPoints = 0;
                contactNPCs[i].RelationshipStatus = 0;
                contactNPCs[i].ResetRelationshipType();
                contactNPCs.RemoveAt(i);
                List<string> contactIds = (List<string>)saveData.GetFromSave("ContactIDs");
                for (int j = 0; j < contactIds.Count; j++)
                {
                    if (contactIds[j] == id)
                    {
                        contactIds.RemoveAt(j);
                        break;
                    }
                }
                saveData.UpdateInSave("ContactIDs", contactIds);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only contacts can appear. Each must have a matching home, a relationship level of at least
    /// minRelLevelToVisit (default 3), and a RelationshipStatus other than -1, which is the status
    /// TriggerMakeupPopup acts on.
    /// </summary>
    public List<NPC> GetNpcsForHomeLocation(string locationId)
    {
        List<NPC> npcs = new List<NPC>();
        for (int i = 0; i < contactNPCs.Count; i++)
        {
            if (!string.IsNullOrEmpty(contactNPCs[i].HomeLocationId) && contactNPCs[i].HomeLocationId == locationId && contactNPCs[i].RelationshipLevel >= minRelLevelToVisit && contactNPCs[i].RelationshipStatus != -1)
            {
                npcs.Add(contactNPCs[i]);
            }
        }
        return npcs;
    }

    /// <summary>
    /// Ignores relationship level and status, so this can return true while GetNpcsForHomeLocation
    /// returns an empty list for the same location.
    /// </summary>
    public bool NpcHasHome(string locationId)
    {
        for (int i = 0; i < contactNPCs.Count; i++)
        {
            if (!string.IsNullOrEmpty(contactNPCs[i].HomeLocationId) && contactNPCs[i].HomeLocationId == locationId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Goes straight to the unknown pool and its fallbacks, skipping the marker rules.
    /// </summary>
    public NPC DebugGetRandomNPC(long maxfame)
    {
        return GetRandomUnknown(maxfame);
    }

    /// <summary>
    /// Returns early, leaving the holders empty or partly filled, when META is missing, the version
    /// is not 1, or a required list is missing. Lists arrive as List&lt;object&gt;, and each
    /// element is cast to string. RemovedFriends is optional and is simply left empty when absent.
    /// </summary>
    private void LoadSaveData(Dictionary<string, object> loadedData, List<string> loadedContactHolder, List<string> loadedFriendHolder, List<string> loadedVariantHolder)
    {
        if (!loadedData.ContainsKey("META"))
        {
            return;
        }
        SaveMetaData saveMetaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
        if (saveMetaData.Version != 1)
        {
            return;
        }
        if (loadedData.ContainsKey("hasBuilt"))
        {
            hasBuiltVariants = (bool)loadedData["hasBuilt"];
        }
        if (loadedData.ContainsKey("ContactIDs"))
        {
            List<object> contactIds = (List<object>)loadedData["ContactIDs"];
            for (int i = 0; i < contactIds.Count; i++)
            {
                loadedContactHolder.Add((string)contactIds[i]);
            }
        }
        else
        {
            gtLogger.LogError("manager", "NPCManager save data is missing one of the save data lists.");
            return;
        }
        if (loadedData.ContainsKey("FriendIDs"))
        {
            List<object> friendIds = (List<object>)loadedData["FriendIDs"];
            for (int j = 0; j < friendIds.Count; j++)
            {
                loadedFriendHolder.Add((string)friendIds[j]);
            }
        }
        else
        {
            gtLogger.LogError("manager", "NPCManager save data is missing one of the save data lists.");
            return;
        }
        if (loadedData.ContainsKey("VariantIDs"))
        {
            List<object> variantIds = (List<object>)loadedData["VariantIDs"];
            for (int k = 0; k < variantIds.Count; k++)
            {
                loadedVariantHolder.Add((string)variantIds[k]);
            }
        }
        else
        {
            gtLogger.LogError("manager", "NPCManager save data is missing one of the save data lists.");
            return;
        }
        if (loadedData.ContainsKey("RemovedFriends"))
        {
            List<object> removedIds = (List<object>)loadedData["RemovedFriends"];
            for (int l = 0; l < removedIds.Count; l++)
            {
                removedFriends.Add((string)removedIds[l]);
            }
        }
    }

    /// <summary>
    /// Rebuilds the payload from the current lists, so it must run after they are filled. The
    /// contact and friend ID lists stored here are the ones that later edits fetch, change and put
    /// back.
    /// </summary>
    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData("NpcManager", 1));
        List<string> contactIds = new List<string>();
        List<string> friendIds = new List<string>();
        List<string> variantIds = new List<string>();
        saveData.AddToSave("hasBuilt", hasBuiltVariants);
        for (int i = 0; i < contactNPCs.Count; i++)
        {
            contactIds.Add(contactNPCs[i].UniqueId);
        }
        saveData.AddToSave("ContactIDs", contactIds);
        for (int j = 0; j < friendNPCs.Count; j++)
        {
            friendIds.Add(friendNPCs[j].UniqueId);
        }
        saveData.AddToSave("FriendIDs", friendIds);
        for (int k = 0; k < variationNPCs.Count; k++)
        {
            variantIds.Add(variationNPCs[k].UniqueId);
        }
        saveData.AddToSave("VariantIDs", variantIds);
        saveData.AddToSave("RemovedFriends", removedFriends);
    }

    /// <summary>
    /// Dirty is read before DoFinalize, and that earlier value is registered with the data under
    /// the given bucket. Returns false with a warning when saveData is null or finalizing fails.
    /// </summary>
    private bool OnSaveTriggered(string bucket)
    {
        if (saveData != null)
        {
            bool dirty = saveData.Dirty;
            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
                return true;
            }
        }
        gtLogger.LogWarning("NPCManager", "Failed to finalize save data!");
        return false;
    }

    /// <summary>
    /// Returns true only when the NPC is newly added. Null, VIP and non-most-followed NPCs are
    /// rejected with a log. NPCs already in contacts, or whose ID is in removedFriends, are
    /// ignored. When updateSaveData is true, the ID is appended to ContactIDs and a save is
    /// triggered.
    /// </summary>
    private bool SetUpAsContact(NPC npc, bool updateSaveData)
    {
        if (npc == null)
        {
            gtCrittercism.LogHandledException(new Exception("Tried to add null NPC to contacts!"));
            return false;
        }
        if (npc.isVip)
        {
            gtLogger.LogError("NPCManager", "Tried to add a VIP as a contact.");
            return false;
        }
        if (!npc.AppearOnMostFollowed)
        {
            gtLogger.LogError("NPCManager", "Tried to add a non most followed npc to the contacts.");
            return false;
        }
        if (!contactNPCs.Contains(npc) && !removedFriends.Contains(npc.UniqueId))
        {
            contactNPCs.Add(npc);
            unknownNPCs.Remove(npc);
            if (saveData != null && updateSaveData)
            {
                List<string> contactIds = (List<string>)saveData.GetFromSave("ContactIDs");
                contactIds.Add(npc.UniqueId);
                saveData.UpdateInSave("ContactIDs", contactIds);
                GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
            }
            else if (updateSaveData)
            {
                gtLogger.LogError("NPCManager", "Tried to update the save data for a new contact but failed! SaveData is null for NPCManager!");
            }
            // Romantic or professional contacts still at level 0 start at level 1 when added.
            if ((npc.isRomanticContact() || npc.isProfessionalContact()) && npc.RelationshipLevel == 0)
            {
                npc.RelationshipLevelUp(1);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rerolls about a hundred times looking for an NPC under maxfame. If the last pick is still
    /// too famous, or the list is empty, it falls back to contacts and then to friends, and returns
    /// null when all three lists are empty or the chain of fallbacks finds no match.
    /// </summary>
    private NPC GetRandomUnknown(long maxfame)
    {
        // The index is drawn before the emptiness check but is only used once Count is known to be
        // above zero. The test below short-circuits on an empty list before indexing.
        int index = UnityEngine.Random.Range(0, unknownNPCs.Count);
        int attempts = 0;
        if (unknownNPCs.Count > 0)
        {
            // Rerolls while the pick is at or above maxfame, knowable and not in a scene. A pick
            // that is not knowable, or is already in a scene, ends the loop even when it is too
            // famous.
            while (maxfame != 0L && unknownNPCs[index].Fame >= maxfame && unknownNPCs[index].isKnowable && !unknownNPCs[index].IsInAScene)
            {
                index = UnityEngine.Random.Range(0, unknownNPCs.Count);
                if (attempts > 100)
                {
                    break;
                }
                attempts++;
            }
        }
        // Only fame is rechecked here, so a too-famous pick that ended the loop still falls back.
        // Depth example: a miss here at depth 0 tries contacts at depth 1; if those miss too, they
        // return here at depth 2, which gives null instead of recursing further.
        if (unknownNPCs.Count <= 0 || (maxfame != 0L && unknownNPCs[index].Fame >= maxfame))
        {
            if (randomFallbackDepth >= 2)
            {
                return null;
            }
            if (contactNPCs.Count > 0)
            {
                randomFallbackDepth++;
                NPC fallbackNpc = GetRandomContact(maxfame);
                randomFallbackDepth--;
                return fallbackNpc;
            }
            if (friendNPCs.Count > 0)
            {
                randomFallbackDepth++;
                NPC fallbackNpc = GetRandomFriend(maxfame);
                randomFallbackDepth--;
                return fallbackNpc;
            }
            gtLogger.LogWarning("NPCManager", "You had not NPC to randomly return, this should never happen!");
            return null;
        }
        return unknownNPCs[index];
    }

    /// <summary>
    /// Follows the GetRandomUnknown pattern with contacts first, then unknown NPCs, then friends.
    /// Its reroll loop does not consider isKnowable.
    /// </summary>
    private NPC GetRandomContact(long maxfame)
    {
        int index = UnityEngine.Random.Range(0, contactNPCs.Count);
        int attempts = 0;
        if (contactNPCs.Count > 0)
        {
            while (maxfame != 0L && contactNPCs[index].Fame >= maxfame && !contactNPCs[index].IsInAScene)
            {
                index = UnityEngine.Random.Range(0, contactNPCs.Count);
                if (attempts > 100)
                {
                    break;
                }
                attempts++;
            }
        }
        if (contactNPCs.Count <= 0 || (maxfame != 0L && contactNPCs[index].Fame >= maxfame))
        {
            if (randomFallbackDepth >= 2)
            {
                return null;
            }
            if (unknownNPCs.Count > 0)
            {
                randomFallbackDepth++;
                NPC fallbackNpc = GetRandomUnknown(maxfame);
                randomFallbackDepth--;
                return fallbackNpc;
            }
            if (friendNPCs.Count > 0)
            {
                randomFallbackDepth++;
                NPC fallbackNpc = GetRandomFriend(maxfame);
                randomFallbackDepth--;
                return fallbackNpc;
            }
            gtLogger.LogWarning("NPCManager", "You had not NPC to randomly return, this should never happen!");
            return null;
        }
        return contactNPCs[index];
    }

    /// <summary>
    /// Follows the same pattern for friends, falling back to unknown NPCs and then contacts.
    /// </summary>
    private NPC GetRandomFriend(long maxfame)
    {
        int index = UnityEngine.Random.Range(0, friendNPCs.Count);
        int attempts = 0;
        if (friendNPCs.Count > 0)
        {
            while (maxfame != 0L && friendNPCs[index].Fame >= maxfame && !friendNPCs[index].IsInAScene)
            {
                index = UnityEngine.Random.Range(0, friendNPCs.Count);
                if (attempts > 100)
                {
                    break;
                }
                attempts++;
            }
        }
        // This check uses strictly greater than maxfame, so a friend whose fame equals maxfame can
        // be returned once the loop ends. These fallbacks leave randomFallbackDepth unchanged, so
        // counting starts in whichever other picker runs next.
        if (friendNPCs.Count <= 0 || (maxfame != 0L && friendNPCs[index].Fame > maxfame))
        {
            if (unknownNPCs.Count > 0)
            {
                return GetRandomUnknown(maxfame);
            }
            if (contactNPCs.Count > 0)
            {
                return GetRandomContact(maxfame);
            }
            gtLogger.LogError("NPCManager", "You had no NPC to randomly return, this should never happen!");
            return null;
        }
        return friendNPCs[index];
    }

    /// <summary>
    /// Returns null with an error when no NPC CSV is assigned or the row cannot be parsed.
    /// </summary>
    private NPC GetNPCFromCSV(List<string> rowToParse)
    {
        if (NPCSCSV != null)
        {
            NPC npc = GetDataFromRow(rowToParse);
            if (npc == null)
            {
                gtLogger.LogError("NPCManager", "There was an issue parsing npc data on row of the csv file.");
            }
            return npc;
        }
        gtLogger.LogError("NPCManager", "No NPC CSV file set on componet!");
        return null;
    }

    /// <summary>
    /// Skips the variant CSV's header row and any invalid rows. Each row yields up to its count of
    /// NPCs; an NPC whose generated ID already exists is logged and skipped, so a row can produce
    /// fewer. Setting profs_were_randomized to 1 keeps the restore path in OnPostLoadInit from
    /// rerolling these professions on later loads.
    /// </summary>
    private void CreateVariableNPCs()
    {
        TextAsset variantAsset = gtAssetBundleManager.LoadFile<TextAsset>(NPCVariantCSV.name);
        if (!variantAsset)
        {
            variantAsset = NPCVariantCSV;
        }
        List<List<string>> variantData = gtCSV.GetCSVDataFromTextAsset(variantAsset);
        for (int i = 1; i < variantData.Count; i++)
        {
            NPCVariantData variant = GetVariantDataFromRow(variantData[i]);
            if (variant == null)
            {
                continue;
            }
            for (int j = 0; j < variant.number; j++)
            {
                NPC npc = new NPC(variant);
                if (!NPCLookupTable.ContainsKey(npc.UniqueId))
                {
                    // A blank profession is drawn at random from the industry's jobs; after that,
                    // a still-blank industry is looked up from the profession.
                    if (string.IsNullOrEmpty(npc.Profession) && !string.IsNullOrEmpty(npc.Industry) && jobData != null)
                    {
                        npc.Profession = jobData.GetRandomJobId(npc.Industry);
                    }
                    if (string.IsNullOrEmpty(npc.Industry) && !string.IsNullOrEmpty(npc.Profession) && jobData != null)
                    {
                        npc.Industry = jobData.GetJobIndustry(npc.Profession);
                    }
                    NPCLookupTable.Add(npc.UniqueId, npc);
                    variationNPCs.Add(npc);
                    unknownNPCs.Add(npc);
                }
                else
                {
                    gtLogger.LogWarning("NPC", "WARNING! Created an NPC with a uniqueId ({0}) that already existed! this should be rare!", npc.UniqueId);
                }
            }
        }
        VariableTable variableTable = GameManager.Instance.GetGtComponent<VariableTable>();
        if (variableTable != null)
        {
            variableTable.SetValue("profs_were_randomized", 1);
        }
        hasBuiltVariants = true;
    }

    /// <summary>
    /// Column layout: 0 unique_id, 1 first_name, 2 last_name, 3 sex, 4 username, 5 headshot, 6 VIP,
    /// 7 look_char, 8 variant, 9 knowable, 10 can-interact, 11 profession, 12 industry, 13 min
    /// fame, 14 max fame, 15 most-followed, 16 NPC group, 17 chat sticker, 18 sticker variations,
    /// 19 removable. Only a blank ID rejects the row; other blanks are logged and kept.
    /// </summary>
    private NPC GetDataFromRow(List<string> csvRow)
    {
        string uniqueId = GetCsvCell(csvRow, 0);
        if (string.IsNullOrEmpty(uniqueId))
        {
            gtLogger.LogError("NPC Parsing", "Npc data has a blank unique_id.");
            return null;
        }
        string firstName = GetCsvCell(csvRow, 1);
        if (string.IsNullOrEmpty(firstName))
        {
            gtLogger.LogWarning("NPCManager", "Npc {0} has a blank first_name.", uniqueId);
        }
        string lastName = GetCsvCell(csvRow, 2);
        if (string.IsNullOrEmpty(lastName))
        {
            gtLogger.LogWarning("NPCManager", "Npc {0} has a blank last_name.", uniqueId);
        }
        // Sex is male only for the exact, case-sensitive text "male"; any other value, including a
        // blank cell, gives a girl.
        Player.SexType sextype = ((string.Compare(GetCsvCell(csvRow, 3), "male") != 0) ? Player.SexType.girl : Player.SexType.boy);
        string username = GetCsvCell(csvRow, 4);
        string headshot = GetCsvCell(csvRow, 5);
        // Flags compare exactly against "yes", so "Yes" or "YES" read as false.
        bool isVip = string.Compare(GetCsvCell(csvRow, 6), "yes") == 0;
        string lookChar = GetCsvCell(csvRow, 7);
        if (string.IsNullOrEmpty(lookChar))
        {
            gtLogger.LogWarning("NPCManager", "Npc {0} has a blank look_char.", uniqueId);
        }
        bool isVariant = GetCsvCell(csvRow, 8) == "yes";
        // isKnowable is true only when column 9 reads exactly "no".
        bool isKnowable = string.Compare(GetCsvCell(csvRow, 9), "no") == 0;
        bool canInteract = string.Compare(GetCsvCell(csvRow, 10), "yes") == 0;
        string profession = GetCsvCell(csvRow, 11);
        string industry = GetCsvCell(csvRow, 12);
        // Uses the same completion as for variants: a blank profession is rolled from the
        // industry, then a blank industry is looked up from the profession, before the blank
        // warnings are logged.
        if (string.IsNullOrEmpty(profession) && !string.IsNullOrEmpty(industry) && jobData != null)
        {
            profession = jobData.GetRandomJobId(industry);
        }
        if (string.IsNullOrEmpty(industry) && !string.IsNullOrEmpty(profession) && jobData != null)
        {
            industry = jobData.GetJobIndustry(profession);
        }
        if (string.IsNullOrEmpty(profession))
        {
            gtLogger.LogWarning("NPCManager", "Npc {0} has a blank profession.", uniqueId);
        }
        if (string.IsNullOrEmpty(industry))
        {
            gtLogger.LogWarning("NPCManager", "Npc {0} has a blank industry.", uniqueId);
        }
        int minFame;
        // int.TryParse leaves 0 when a cell is blank or not an integer, so both fame bounds and
        // the sticker variation count default to 0.
        int.TryParse(GetCsvCell(csvRow, 13), out minFame);
        int maxFame;
        int.TryParse(GetCsvCell(csvRow, 14), out maxFame);
        bool appearAgainOnFameList = string.Compare(GetCsvCell(csvRow, 15), "yes") == 0;
        bool isInNpcGroup = string.Compare(GetCsvCell(csvRow, 16), "yes") == 0;
        string chatSticker = GetCsvCell(csvRow, 17);
        int chatStickerVariations;
        int.TryParse(GetCsvCell(csvRow, 18), out chatStickerVariations);
        bool isRemovable = true;
        bool.TryParse(GetCsvCell(csvRow, 19), out isRemovable);
        return new NPC(uniqueId, isVariant, lookChar, sextype, minFame, maxFame)
        {
            FirstName = firstName,
            LastName = lastName,
            Username = username,
            Headshot = headshot,
            isVip = isVip,
            isKnowable = isKnowable,
            canInteract = canInteract,
            Profession = profession,
            Industry = industry,
            AppearOnMostFollowed = appearAgainOnFameList,
            IsInNpcGroup = isInNpcGroup,
            chatSticker = chatSticker,
            chatStickerVariations = chatStickerVariations,
            isRemovableFromContacts = isRemovable
        };
    }

    /// <summary>
    /// Returns null for a count outside 1 to 999, including a blank or non-numeric cell, which
    /// parses as 0. Columns: 0 count, 1 first name, 2 last name, 3 sex, 4 profession, 5 industry, 6
    /// min fame, 7 max fame.
    /// </summary>
    private NPCVariantData GetVariantDataFromRow(List<string> csvRow)
    {
        NPCVariantData variantData;
        int count;
        int.TryParse(GetCsvCell(csvRow, 0), out count);
        if (count > 0 && count < 1000)
        {
            variantData = new NPCVariantData(count);
        }
        else
        {
            gtLogger.LogError("NPCManager", "Bad varation count! should not be 0, cannot excede 1000");
            return null;
        }
        variantData.FirstName = GetCsvCell(csvRow, 1);
        if (string.IsNullOrEmpty(variantData.FirstName))
        {
            gtLogger.LogWarning("NPCManager", "Npc variant data has a blank first_name.", count);
        }
        variantData.LastName = GetCsvCell(csvRow, 2);
        if (string.IsNullOrEmpty(variantData.LastName))
        {
            gtLogger.LogWarning("NPCManager", "Npc variant data has a blank last_name.", count);
        }
        variantData.prefab = GetCsvCell(csvRow, 3);
        // Exactly "male" maps to the "boy" prefab; every other value, blank included, maps to
        // "girl".
        if (string.Compare(variantData.prefab, "male") == 0)
        {
            variantData.prefab = "boy";
        }
        else
        {
            variantData.prefab = "girl";
        }
        variantData.profession = GetCsvCell(csvRow, 4);
        variantData.industry = GetCsvCell(csvRow, 5);
        // The row is still returned when both are blank; only an error is logged.
        if (string.IsNullOrEmpty(variantData.profession) && string.IsNullOrEmpty(variantData.industry))
        {
            gtLogger.LogError("NPCManager", "Npc variant {0} has a blank profession and industry. At least one should be defined.", count);
        }
        int fame;
        // A fame cell that fails to parse leaves its field at 0.0.
        if (int.TryParse(GetCsvCell(csvRow, 6), out fame))
        {
            variantData.min_fame = fame;
        }
        if (int.TryParse(GetCsvCell(csvRow, 7), out fame))
        {
            variantData.max_fame = fame;
        }
        return variantData;
    }

    /// <summary>
    /// An out-of-range index gives an empty string, so a short row reads its missing trailing
    /// columns as blank.
    /// </summary>
    private string GetCsvCell(List<string> csvLine, int index)
    {
        if (index < csvLine.Count)
        {
            return csvLine[index];
        }
        return string.Empty;
    }
}
