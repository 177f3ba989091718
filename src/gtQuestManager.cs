/*
 * Builds quest and chat data from JSON files in a Resources folder and from runtime project
 * definitions, handing the results to a gtQuestDataManager and to gtChatDataManager.Instance.
 * OnAwake creates the quest data manager and then runs ImportQuestData. Import loads every *.json
 * under JSONFolder, swaps in or appends newer copies named in a CSV list from the asset bundle,
 * and parses each file. The "quests" array goes through ParseQuestData. An optional "chat" object
 * goes through ParseChatData and SetChatNodeInfo. OnUpdate asks the data manager to check quest
 * expiries each frame, except while GameManager is syncing time with the server.
 */
using UnityEngine;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Utilities;

/// <summary>
/// Quest and chat content is only imported from OnAwake, so JSONFolder and softUpdatedQuestsCSV
/// must be set before the component wakes.
/// </summary>
public class gtQuestManager : pellaNo.Objects.gtStaticComponent<gtQuestManager> {

    // Manager attributes
    public TextAsset softUpdatedQuestsCSV = null;

    // Attributes
    public string JSONFolder = "GameContent/Quests/";

    // Modules
    protected gtQuestDataManager questData;

    public gtQuestDataManager Data
    {
        get { return questData; }
    }

    public override void DestroyComponent() {
        // Both the quest and chat data managers are cleaned up before the base teardown.
        questData.Cleanup();
        gtChatDataManager.Instance.Cleanup();
        base.DestroyComponent();
    }

    /// <summary>
    /// Builds a one-goal quest from a project definition and registers it with the data manager.
    /// Success queues another random project through the "queue_random_project" event. The project
    /// must have at least one scene, because the goal location is read from ProjectScenes[0].
    /// </summary>
    public QuestData CreateQuestForRandomProject(gtProjectManager.gtProjectDefinition project) {
        QuestData newQuestData = new QuestData();
        string questName = project.Genre;
        newQuestData.questName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(questName);
        newQuestData.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(questName);
        newQuestData.failTime = 0;
        newQuestData.absoluteTime = false;
        newQuestData.hideTimer = false;
        newQuestData.hidePopup = true;

        QuestEventData queueNewProject = new QuestEventData { eventType = "queue_random_project", eventParams = new List<string>() };
        newQuestData.successOutcome.outcomeEvents.Add(queueNewProject);

        QuestGoalData newProjectGoal = new QuestGoalData();
        string projectLocation = string.Empty;
        string projectLocationHelp = string.Empty;
        // If a variable name appears more than once, the last match wins. A missing variable
        // leaves its string empty.
        for (int i = 0; i < project.Variables.Count; ++i) {
            gtProjectManager.ProjectVar projVar = project.Variables[i];
            if (projVar.Name == "location") {
                projectLocation = projVar.Value;
            }
            if (projVar.Name == "location_help") {
                projectLocationHelp = projVar.Value;
            }
        }
        // Example: genre "Heist", location "Dock" and location_help "North" give "Complete Heist
        // at Dock in North".
        string goalName = string.Format("Complete {0} at {1} in {2}", project.Genre, projectLocation, projectLocationHelp);
        newProjectGoal.goalName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(goalName);
        newProjectGoal.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(goalName);
        newProjectGoal.goalCategory = "project";
        newProjectGoal.goalLocation = project.ProjectScenes[0].SceneName;
        // The project name is stored as the goal's hash data, linking the "project" goal to this
        // project.
        newProjectGoal.hashData.Add(project.Name);

        newQuestData.questGoals.Add(newProjectGoal);

        questData.AddQuestDataToList(newQuestData, true);

        return newQuestData;
    }

    /// <summary>
    /// Registers a fixed quest with a single "trigger" goal keyed on "waitingForNewProject", and
    /// starts it right away with the "wait_for" argument. StartQuest looks the quest up by
    /// questName, so the quest must be added to the list first.
    /// </summary>
    public void CreateQuestForDeclinedProject() {

        QuestData declinedProject = new QuestData();

        string declinedQuestNameKey = "Text from Perry";
        declinedProject.questName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(declinedQuestNameKey);
        declinedProject.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(declinedQuestNameKey);
        declinedProject.failTime = 0;
        declinedProject.absoluteTime = false;
        declinedProject.hideTimer = false;
        declinedProject.hidePopup = true;
        declinedProject.questGoals = new List<QuestGoalData>();

        QuestGoalData waitingGoal = new QuestGoalData();
        string waitingOnRandomProjs = "waiting_for_new_random_project";
        waitingGoal.goalName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(waitingOnRandomProjs);
        waitingGoal.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(waitingOnRandomProjs);
        waitingGoal.goalCategory = "trigger";
        waitingGoal.hashData.Add("waitingForNewProject");

        declinedProject.questGoals.Add(waitingGoal);

        questData.AddQuestDataToList(declinedProject, false);
        questData.StartQuest(declinedProject.questName, "wait_for");
    }

    protected override void OnAwake() {
        base.OnAwake();

        // Managers
        questData = new gtQuestDataManager();

        // The data manager must exist before import, because ImportQuestData adds every parsed
        // quest to it.
        ImportQuestData();
    }

    protected override void OnUpdate() {
        base.OnUpdate();

        // While time is syncing with the server, expiry checks are skipped for that frame, so no
        // quest is judged against an unsynced clock.
        if (GameManager.Instance.SyncingTimeWithServer) {
            return;
        }

        questData.CheckQuestExpiries();
    }

    /// <summary>
    /// Data flows through three steps. Base JSON assets are loaded, then overridden or extended by
    /// bundle copies listed in the CSV, then parsed. A failed folder load logs an error and stops
    /// the whole import.
    /// </summary>
    private void ImportQuestData() {
        if (string.IsNullOrEmpty(JSONFolder)) {
            return;
        }

        // Load all the raw TextAssets of the JSON files from disk.
        List<TextAsset> jsonTextAssets = null;
        gtErrorCode fileManagerError = gtFileManager.LoadAllTextFilesFromResource(JSONFolder, @"*.json", out jsonTextAssets);
        if (fileManagerError != gtErrorCode.Ok) {
            gtLogger.LogError("game", "QuestManager failed to load JSON files from the given directory: \"{0}\"", JSONFolder);
            return;
        }

        // Replace any JSON files that may have been updated via the asset bundle and add ones that don't already exist as resources.
        TextAsset updatedQuestsCSV = gtAssetBundleManager.LoadFile<TextAsset>(softUpdatedQuestsCSV.name);
        // If the asset bundle has no CSV of the same name, the CSV assigned on the component is
        // used.
        if (!updatedQuestsCSV) {
            updatedQuestsCSV = softUpdatedQuestsCSV;
        }
        
        List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(updatedQuestsCSV);
        for (int i = 0; i < csvData.Count; ++i) {
            List<string> curRow = csvData[i];

            // A row is skipped when it is empty, when its first cell is empty, or when the first
            // cell starts with '#'. Only the first cell, the bundle path, is read.
            if (curRow.Count == 0 || curRow[0].Length == 0 || curRow[0][0] == '#') {
                continue;
            }

            string updatedLocation = curRow[0];
            TextAsset updatedJsonTextAsset = gtAssetBundleManager.LoadFile<TextAsset>(updatedLocation);
            // A listed file missing from the bundle only logs a warning; the Resources copy, if
            // any, stays in use.
            if (updatedJsonTextAsset) {
                int oldJsonIndex = -1;
                for (int j = 0; j < jsonTextAssets.Count; ++j) {
                    // Matching is by asset name and stops at the first match. A bundle file with
                    // no matching name is simply appended as a new quest file.
                    if (jsonTextAssets[j] && !string.IsNullOrEmpty(jsonTextAssets[j].name) && 
                        !string.IsNullOrEmpty(updatedJsonTextAsset.name) && 
                        jsonTextAssets[j].name.Equals(updatedJsonTextAsset.name)) {
                        
                        oldJsonIndex = j;
                        break;
                    }
                }

                if (oldJsonIndex != -1) {
                    jsonTextAssets.RemoveAt(oldJsonIndex);
                }
                // Replacements are appended at the end instead of put back at the old index, so
                // bundle files are parsed after the Resources files.
                jsonTextAssets.Add(updatedJsonTextAsset);
            } else {
                gtLogger.LogWarning("game", string.Format("QuestManager tried to load updated JSON file {0} but it does not exist in a bundle", updatedLocation));
            }
        }

        // Convert all the data in the JSON files into quest and chat data structures and add them to the data managers.
        for (int i = 0; i < jsonTextAssets.Count; i++) {
            TextAsset textAsset = jsonTextAssets[i];

            // A file that does not parse is skipped with a warning, and the remaining files are
            // still imported.
            SimpleJSON.JSONNode parsedFile = SimpleJSON.JSON.Parse(textAsset.text);
            if (parsedFile == null) {
                gtLogger.LogWarning("manager", "QuestImporter attempted to parse non JSON file {0}.", textAsset.name);
                continue;
            }

            SimpleJSON.JSONClass fileRoot = parsedFile.AsObject;

            SimpleJSON.JSONArray questJsonList = fileRoot["quests"].AsArray;
            // Each quest entry is added with false as the second argument, the same as the
            // declined-project quest and unlike the random-project quest.
            foreach (SimpleJSON.JSONNode questNode in questJsonList) {
                QuestData newQuestData = ParseQuestData(questNode.AsObject);
                questData.AddQuestDataToList(newQuestData, false);
            }

            if (fileRoot.ContainsKey("chat")) {
                // The chat tree is named after the JSON asset it came from, so replacing a file by
                // name also replaces its chat tree.
                string chatName = textAsset.name;
                ChatTreeData newChatTreeData = ParseChatData(chatName, fileRoot["chat"].AsObject);
                SetChatNodeInfo(newChatTreeData);
                gtChatDataManager.Instance.AddChatTreeToList(newChatTreeData);
            }
        }
    }

    /// <summary>
    /// Copies tree-level fields from the first top-level node onto every node reachable through
    /// option targetNode links, walking breadth-first. Nodes from "next_chat" never pass through
    /// ParseChatData's per-node assignment, so this walk is what fills them in. The queue is a
    /// local copy, so chatData.nodes keeps only the top-level nodes. Type and priority are not
    /// copied here.
    /// </summary>
    private void SetChatNodeInfo(ChatTreeData chatData) {
        // The node descriptors may not have been created in order, so because we don't know which one appears first,
        // we do this wacky queue method to sift through all the nodes and make sure we update all the needed info for each of them.
        List<ChatNodeData> nodeQueue = new List<ChatNodeData>(chatData.nodes);
        // An empty tree has no first node to copy from.
        if (nodeQueue.Count == 0) {
            return;
        }

        ChatNodeData firstNode = nodeQueue[0];
        // The list grows while it is walked, so the loop runs until no unvisited targets remain.
        // It ends because each targetNode is a freshly parsed object, which makes the links form a
        // tree.
        for (int i = 0; i < nodeQueue.Count; ++i) {
            ChatNodeData curNode = nodeQueue[i];
            curNode.locationName = firstNode.locationName;
            curNode.entityName = firstNode.entityName;
            curNode.anchorName = firstNode.anchorName;
            curNode.style = firstNode.style;
            curNode.specialSticker = firstNode.specialSticker;
            curNode.isCall = firstNode.isCall;
            curNode.autoOpen = firstNode.autoOpen;
            curNode.startSoundId = firstNode.startSoundId;
            curNode.requirements = firstNode.requirements;

            foreach (ChatOptionData option in curNode.options) {
                // The index stored is the queue position of the node that owns this option. For
                // example, every option of the first node gets 0.
                option.targetNodeIndex = i;
                if (option.targetNode != null) {
                    nodeQueue.Add(option.targetNode);
                }
            }
        }
    }

    /// <summary>
    /// Turns one quest JSON object into QuestData, including success and fail outcomes and the list
    /// of goals.
    /// </summary>
    private QuestData ParseQuestData(SimpleJSON.JSONClass data) {
        QuestData newQuestData = new QuestData();
        string questName = data["name"].Value;
        newQuestData.questName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(questName);
        newQuestData.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(questName);
        newQuestData.failTime = data["fail_time"].AsInt;
        // absolute_time counts as true only when it equals exactly 1. Any other number, or a
        // missing key, gives false.
        newQuestData.absoluteTime = (data["absolute_time"].AsInt == 1);
        newQuestData.hideTimer = data["hide_timer"].AsBool;
        newQuestData.successOutcome = ParseOutcome(data["success"].AsObject);
        newQuestData.failOutcome = ParseOutcome(data["fail"].AsObject);
        newQuestData.hidePopup = data["hide_popup"].AsBool;
        // Only the presence of is_low_priority matters, so even a false value sets lowPriority.
        if (data.ContainsKey("is_low_priority")) {
            newQuestData.lowPriority = true;
        }

        newQuestData.questGoals = new List<QuestGoalData>();
        SimpleJSON.JSONArray goalListJson = data["goals"].AsArray;
        foreach (SimpleJSON.JSONNode goalNode in goalListJson) {
            // Goals missing required keys come back null and are dropped, so the quest may end up
            // with fewer goals than the JSON lists.
            QuestGoalData newGoalData = ParseQuestGoals(goalNode.AsObject, questName);
            if (newGoalData != null) {
                newQuestData.questGoals.Add(newGoalData);
            }
        }

        return newQuestData;
    }

    /// <summary>
    /// goal_name and goal_category are required. Without them an error is logged and null is
    /// returned. The optional numeric keys overwrite the QuestGoalData values only when they are
    /// present.
    /// </summary>
    private QuestGoalData ParseQuestGoals(SimpleJSON.JSONClass data, string questName) {
        if (!data.ContainsKey("goal_name") || !data.ContainsKey("goal_category")) {
            gtLogger.LogError("Quest System", "Quest " + questName + " contained bad goal data.");
            return null;
        }

        QuestGoalData newGoalData = new QuestGoalData();
        string goalName = data["goal_name"].Value;
        newGoalData.goalName = pellaNo.Manager.gtLocalizationManager.RemoveTagFromString(goalName);
        newGoalData.localizedName = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(goalName);
        newGoalData.goalCompletionOutcome = ParseOutcome(data["completion"].AsObject);
        newGoalData.goalCategory = data["goal_category"].Value;
        newGoalData.goalLocation = data["goal_location"].Value;

        // hash_data entries are appended in order to the goal's existing hashData list.
        if (data.ContainsKey("hash_data")) {
            SimpleJSON.JSONArray dataArr = data["hash_data"].AsArray;
            for (int i = 0; i < dataArr.Count; ++i) {
                newGoalData.hashData.Add(dataArr[i]);
            }
        }
        if (data.ContainsKey("completion_times")) {
            newGoalData.timesToComplete = data["completion_times"].AsInt;
        }
        if (data.ContainsKey("range_min")) {
            newGoalData.rangeMinimum = data["range_min"].AsInt;
        }
        if (data.ContainsKey("range_max")) {
            newGoalData.rangeMaximum = data["range_max"].AsInt;
        }
        if (data.ContainsKey("secondary_min")) {
            newGoalData.additionalMinimum = data["secondary_min"].AsInt;
        }

        return newGoalData;
    }

    /// <summary>
    /// Reads the tree-level chat settings once and stamps them onto every top-level node. The same
    /// requirements list instance is shared by all those nodes, so a change through one node shows
    /// up on every node.
    /// </summary>
    private ChatTreeData ParseChatData(string treeName, SimpleJSON.JSONClass data) {
        ChatTreeData newChatTreeData = new ChatTreeData();
        newChatTreeData.name = treeName;
        string locationName = data["location"].Value;
        string entityName = data["entity"].Value;
        string anchorName = data["anchor"].Value;
        string style = data["style"].Value;
        string specialSticker = string.Empty;
        // special_sticker is optional and defaults to an empty string. The other settings are read
        // without a presence check.
        if (data.ContainsKey("special_sticker")) {
            specialSticker = data["special_sticker"].Value;
        }
        string type = data["type"].Value;
        bool isCall = data["call"].AsBool;
        bool autoOpen = data["auto_open"].AsBool;
        string startSoundId = data["start_sound"].Value;
        int priority = data["priority"].AsInt;

        // Each key under var_reqs becomes one requirement, whose ranges list holds min/max pairs
        // in order.
        SimpleJSON.JSONClass varReqs = data["var_reqs"].AsObject;        
        List<ChatRequirementItem> requirements = new List<ChatRequirementItem>();
        foreach (KeyValuePair<string, SimpleJSON.JSONNode> requirement in varReqs) {
            ChatRequirementItem requirementItem = new ChatRequirementItem();
            requirementItem.requirementName = requirement.Key;
            requirementItem.ranges = new List<int>();
            foreach (SimpleJSON.JSONClass ranges in requirement.Value.AsArray) {
                // A missing bound becomes int.MinValue or int.MaxValue, leaving that side open.
                // Example: [{"min":3},{"max":10}] gives ranges [3, int.MaxValue, int.MinValue,
                // 10].
                requirementItem.ranges.Add(ranges.ContainsKey("min") ? ranges["min"].AsInt : int.MinValue);
                requirementItem.ranges.Add(ranges.ContainsKey("max") ? ranges["max"].AsInt : int.MaxValue);
            }

            requirements.Add(requirementItem);
        }

        newChatTreeData.nodes = new List<ChatNodeData>();
        SimpleJSON.JSONArray nodeList = data["chat_tree"].AsArray;
        foreach (SimpleJSON.JSONNode n in nodeList) {
            ChatNodeData newNode = ParseChatNode(treeName, n.AsObject);
            newNode.locationName = locationName;
            newNode.entityName = entityName;
            newNode.anchorName = anchorName;
            newNode.style = style;
            newNode.specialSticker = specialSticker;
            newNode.type = type;
            newNode.isCall = isCall;
            newNode.autoOpen = autoOpen;
            newNode.startSoundId = startSoundId;
            newNode.priority = priority;
            newNode.requirements = requirements;

            newChatTreeData.nodes.Add(newNode);
        }

        return newChatTreeData;
    }

    /// <summary>
    /// Parses one chat node. Its pages become localized text, and each option is parsed with this
    /// node as its owner, which can recurse into nested nodes through "next_chat".
    /// </summary>
    private ChatNodeData ParseChatNode(string treeName, SimpleJSON.JSONClass data) {
        ChatNodeData newNode = new ChatNodeData();
        newNode.chatTreeName = treeName;
        newNode.text = new List<string>();
        newNode.options = new List<ChatOptionData>();
        // goto_reference is read as an int, so an absent key gives whatever AsInt returns for a
        // missing node.
        newNode.referenceId = data["goto_reference"].AsInt;

        SimpleJSON.JSONArray pageListJson = data["pages"].AsArray;
        foreach (SimpleJSON.JSONNode pageNode in pageListJson) {
            newNode.text.Add(pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(pageNode.Value));
        }
        SimpleJSON.JSONArray optList = data["options"].AsArray;
        foreach (SimpleJSON.JSONNode optNode in optList) {
            newNode.options.Add(ParseChatOption(newNode, optNode.AsObject));
        }

        return newNode;
    }

    /// <summary>
    /// The outcome is parsed from the option object itself, so one "rewards" array feeds both
    /// onSelectOutcome's outcomeRewards and the option's rewards list.
    /// </summary>
    private ChatOptionData ParseChatOption(ChatNodeData ownerNode, SimpleJSON.JSONClass data) {        
        ChatOptionData newOption = new ChatOptionData();
        newOption.text = pellaNo.Objects.gtScriptableObject<pellaNo.Manager.gtLocalizationManager>.Instance.GetLocalizedString(data["text"].Value);
        newOption.onSelectOutcome = ParseOutcome(data);
        newOption.costs = new List<ChatCostItem>();
        newOption.rewards = new List<ChatCostItem>();
        newOption.ownerNode = ownerNode;

        SimpleJSON.JSONArray costList = data["costs"].AsArray;
        foreach (SimpleJSON.JSONNode costNode in costList) {
            newOption.costs.Add(ParseCost(costNode.AsObject));
        }
        SimpleJSON.JSONArray rewardList = data["rewards"].AsArray;
        foreach (SimpleJSON.JSONNode rewardNode in rewardList) {
            newOption.rewards.Add(ParseCost(rewardNode.AsObject));
        }

        // A nested "next_chat" node inherits the tree name from its owner but none of the
        // tree-level settings. SetChatNodeInfo fills those in later.
        if (data.ContainsKey("next_chat")) {
            newOption.targetNode = ParseChatNode(ownerNode.chatTreeName, data["next_chat"].AsObject);
        }

        return newOption;
    }

    /// <summary>
    /// Costs and option rewards share this shape: a "name" string and an int "amount".
    /// </summary>
    private ChatCostItem ParseCost(SimpleJSON.JSONClass data) {
        return new ChatCostItem {
            costName = data["name"].Value,
            costValue = data["amount"].AsInt
        };
    }

    /// <summary>
    /// Builds an outcome with three lists (rewards, variable changes, events), each filled from the
    /// array of the same key.
    /// </summary>
    private QuestOutcome ParseOutcome(SimpleJSON.JSONClass data) {
        QuestOutcome newOutcome = new QuestOutcome();
        newOutcome.outcomeRewards = new List<QuestRewardData>();
        newOutcome.outcomeVarChanges = new List<QuestVarChangeData>();
        newOutcome.outcomeEvents = new List<QuestEventData>();

        SimpleJSON.JSONArray rewardJson = data["rewards"].AsArray;
        foreach (SimpleJSON.JSONNode rewardNode in rewardJson) {
            newOutcome.outcomeRewards.Add(ParseReward(rewardNode.AsObject));
        }

        SimpleJSON.JSONArray varChangeJson = data["var_changes"].AsArray;
        foreach (SimpleJSON.JSONNode varChangeNode in varChangeJson) {
            newOutcome.outcomeVarChanges.Add(ParseVarChange(varChangeNode.AsObject));
        }

        SimpleJSON.JSONArray eventJson = data["events"].AsArray;
        foreach (SimpleJSON.JSONNode eventNode in eventJson) {
            newOutcome.outcomeEvents.Add(ParseEvent(eventNode.AsObject));
        }

        return newOutcome;
    }

    private QuestRewardData ParseReward(SimpleJSON.JSONClass data) {
        return new QuestRewardData {
            rewardId = data["name"].Value,
            rewardAmount = data["amount"].AsInt
        };
    }

    /// <summary>
    /// When both "set" and "change" are present, "set" wins. When neither is present, changeType
    /// and variableValue keep their defaults.
    /// </summary>
    private QuestVarChangeData ParseVarChange(SimpleJSON.JSONClass data) {
        QuestVarChangeData varChangeData = new QuestVarChangeData {
            variableName = data["name"].Value
        };
        if (data.ContainsKey("set")) {
            varChangeData.changeType = VarChangeType.Set;
            varChangeData.variableValue = data["set"].AsInt;
        }
        else if (data.ContainsKey("change")) {
            varChangeData.changeType = VarChangeType.Change;
            varChangeData.variableValue = data["change"].AsInt;
        }

        return varChangeData;
    }

    /// <summary>
    /// Event parameters are kept as raw strings; nothing here converts them to numbers.
    /// </summary>
    private QuestEventData ParseEvent(SimpleJSON.JSONClass data) {
        QuestEventData eventData = new QuestEventData {
            eventType = data["name"].Value
        };
        eventData.eventParams = new List<string>();
        SimpleJSON.JSONArray eventParams = data["params"].AsArray;
        foreach (SimpleJSON.JSONNode param in eventParams) {
            eventData.eventParams.Add(param.Value);
        }

        return eventData;
    }
}
