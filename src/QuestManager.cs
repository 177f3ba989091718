/*
 * Connects the quest data model (`Data`) and the chat system to the rest of the game, and keeps
 * the quest part of the save file in step with them. `OnPostLoadInit` subscribes to quest and chat
 * events, repairs loaded quests and queues finished ones. Chat outcomes then flow into
 * `OutcomeVarAdjustCallback`, `OutcomeRewardCallback` and `OutcomeEventCallback`, which change
 * variables, grant rewards, start projects, open call chats and log analytics. Quest lifecycle
 * events update the goal notifications and the pending quest-complete popups, which are shown
 * after scene fades. Each change to an active quest or delayed project is mirrored into the
 * `saveData` lists through the add, remove and update helpers. Those lists are built in
 * `SaveDataSetup` and handed to the save manager when a save fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.Web;
using UnityEngine;

/// <summary>
/// Singleton component layered on `gtQuestManager`. Most of its work happens in event handlers
/// subscribed in `OnPostLoadInit` and unsubscribed in `OnDestroy`.
/// </summary>
public class QuestManager : gtQuestManager
{
    /// <summary>
    /// Written into the save metadata by `CreateSaveData`. `SaveDataSetup` loads data stamped with
    /// version 1 or 2 and ignores any other version.
    /// </summary>
    private const int currentSaveVersion = 2;
    /// <summary>
    /// Save key strings. `LoadInData`, `QuestToDictionary` and `DelayProjectToDictionary` must use
    /// these exact keys, so the value a field is written under is the one it is read back from.
    /// </summary>
    private const string SaveDataId = "QuestManager";
    private const string ActiveQuestsSaveId = "ActiveQuests";
    private const string CompletedQuestsSaveId = "CompletedQuests";
    private const string IdHashSaveId = "IdHash";
    private const string ExtraDataSaveId = "ExtraData";
    private const string ExtraData2SaveId = "ExtraData2";
    private const string ExtraNumDataSaveId = "ExtraNumData";
    private const string StartTimeSaveId = "StartTime";
    private const string GoalsCompleteSaveId = "GoalsComplete";
    private const string GoalsSaveId = "ActiveGoals";
    private const string GoalStatusSaveId = "GoalStatus";
    private const string GoalExtraDataSaveId = "GoalExtraData";
    private const string GoalProgressSaveId = "GoalProgress";
    private const string DelayedProjectSaveId = "DelayedProjects";
    private const string DelayedProjectNameSaveId = "DelayedProjectName";
    private const string DelayedProjectNextTimeSaveId = "DelayedProjectNextTime";
    private const string DelayedProjectShownSaveId = "DelayedProjectShown";
    private const string DelayedProjectTollId = "DelayedProjectToll";
    private const string SwipePromptStart = "swipe_prompt_start";
    private const string PaidRandomChatSaveId = "paidrandomchat";
    /// <summary>
    /// Notification tray channels. "goal" holds the preview of the next goal; "goal_complete" holds
    /// the banner for a goal that just finished.
    /// </summary>
    public const string NotifTypeGoal = "goal";
    public const string NotifTypeGoalComplete = "goal_complete";

    /// <summary>
    /// Quest whose next goal is previewed in the tray. Assigning it through the property also
    /// refreshes the tray, but several handlers assign the field directly and then refresh by hand.
    /// </summary>
    private ActiveQuest currentQuest;
    private ChatWindow activeChatWindow;
    private bool callChatPaid;
    private CallChat callChat;
    /// <summary>
    /// Chat node and type of an open call chat, captured in `OnPreSceneChange`. `OnPostFadeIn`
    /// reopens the call chat from them once and then clears the node.
    /// </summary>
    private ChatNodeData callChatData;
    private ChatWindow.ChatType callChatType;
    private SaveFile saveData;
    private Player player;
    private NPCManager npcManager;
    private VariableTable varTable;
    private NotificationTray notifTray;
    private ProjectManager projectMan;
    /// <summary>
    /// Direction of a swipe guide that is still unfinished. It is restored from the save, so the
    /// guide comes back after a reload until `SwipeGuideFinished` clears it.
    /// </summary>
    private SwipeGuide.Direction savedStartDir;
    /// <summary>
    /// Chat windows registered through `AddChatWindow`. `RefreshAllChatWindows` prunes null entries
    /// from this list.
    /// </summary>
    private List<ChatWindow> chatWindows = new List<ChatWindow>();
    /// <summary>
    /// Project calls scheduled by the "start_delayed_project" event. Each entry is mirrored in the
    /// "DelayedProjects" save list, matched by `delayedProjectId`.
    /// </summary>
    private List<DelayedProject> delayedProjects = new List<DelayedProject>();
    /// <summary>
    /// Offer details set by the "set_random_project" event. "start_random_project" reads them and
    /// then clears the name, so the offer can be started only once.
    /// </summary>
    private string randomProjectName = string.Empty;
    private string randomProjectTitle = string.Empty;
    private string randomProjectRoleId = string.Empty;
    /// <summary>
    /// Quests whose goals are all done but whose reward has not been collected. An entry leaves the
    /// list only through `CollectQuest`, so a deferred popup keeps its quest here until the player
    /// accepts it.
    /// </summary>
    private List<ActiveQuest> pendingCompleteQuests = new List<ActiveQuest>();

    /// <summary>
    /// Records whether the player has already paid for the current random call chat. The setter
    /// writes to `saveData` at once, so it must not be set before `SaveDataSetup` has created the
    /// save file. "set_random_project" resets it to false for each new offer.
    /// </summary>
    public bool PaidCallChatCost
    {
        get
        {
            return callChatPaid;
        }
        set
        {
            callChatPaid = value;
            saveData.UpdateInSave(PaidRandomChatSaveId, value, false);
        }
    }

    public bool HasCallChat
    {
        get
        {
            // True only while a call chat component exists and its canvas is active.
            // `OnPreSceneChange` relies on this to decide whether there is a chat to carry across
            // the scene change.
            return (bool)callChat && callChat.ChatWindowCanvas.gameObject.activeInHierarchy;
        }
    }

    public new static QuestManager Instance
    {
        get
        {
            // Casts the shared `gtQuestManager` singleton back to this subclass, so it assumes the
            // registered instance is a `QuestManager`.
            return (QuestManager)gtStaticComponent<gtQuestManager>.Instance;
        }
    }

    public ChatWindow ActiveChat
    {
        get
        {
            return activeChatWindow;
        }
        set
        {
            activeChatWindow = value;
        }
    }

    public List<DelayedProject> DelayedProjects
    {
        get
        {
            return delayedProjects;
        }
    }

    public ActiveQuest CurrentQuest
    {
        get
        {
            return currentQuest;
        }
        set
        {
            currentQuest = value;
            // Any assignment, including null, re-runs the tray update. Null removes every "goal"
            // notification.
            UpdateQuestNotificationUI(currentQuest);
        }
    }

    /// <summary>
    /// Needs the quest data manager and other game components to be ready. Handlers are attached
    /// before `Data.Init()`, so events that `Data.Init` raises (such as save startup) already reach
    /// this class.
    /// </summary>
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();
        gtChatDataManager.Instance.OnCanSpend += CanSpendCostItemCallback;
        gtChatDataManager.Instance.OnSpend += SpendCostItemCallback;
        gtChatDataManager.Instance.OnVariableAdjust += OutcomeVarAdjustCallback;
        gtChatDataManager.Instance.OnReward += OutcomeRewardCallback;
        gtChatDataManager.Instance.OnEvent += OutcomeEventCallback;
        gtChatDataManager.Instance.OnSave += SaveCallback;
        Data.OnQuestStart += QuestStarted;
        Data.OnVariableAdjust += OutcomeVarAdjustCallback;
        Data.OnReward += OutcomeRewardCallback;
        Data.OnQuestEvent += OutcomeEventCallback;
        Data.OnGoalComplete += QuestGoalCompleted;
        Data.OnGoalProgressed += QuestGoalProgressed;
        Data.OnGoalReset += QuestGoalReset;
        Data.OnQuestComplete += QuestCompleted;
        Data.OnQuestCollected += QuestCollected;
        Data.OnQuestFailed += QuestFailed;
        Data.OnSaveTrigger += SaveCallback;
        Data.OnSaveStartup += SaveDataSetup;
        Data.OnAddQuestToSave += AddQuestToSave;
        Data.OnRemoveQuestFromSave += RemoveQuestFromSave;
        Data.OnUpdateQuestInSave += UpdateQuestInSave;
        GameManager.Instance.OnGameEvent += OutcomeEventCallback;
        Data.Init();
        player = GameManager.Instance.GetGtComponent<Player>();
        npcManager = GameManager.Instance.GetGtComponent<NPCManager>();
        varTable = GameManager.Instance.GetGtComponent<VariableTable>();
        notifTray = GameManager.Instance.GetGtComponent<NotificationTray>();
        projectMan = GameManager.Instance.GetGtComponent<ProjectManager>();
        // Loaded goals carry only status and progress. This pass restores their goal definitions
        // where this class can rebuild them and finds quests that were finished but never
        // collected.
        List<ActiveQuest> activeQuests = Data.GetActiveQuests();
        for (int i = 0; i < activeQuests.Count; i++)
        {
            ActiveQuest activeQuest = activeQuests[i];
            // Random project quests cannot be looked up by name, so their definition is rebuilt
            // from `extraData`. `Remove(0, 15)` strips the 15-character "random_project_" prefix:
            // "random_project_abc" becomes "abc".
            if (!string.IsNullOrEmpty(activeQuest.extraData) && activeQuest.extraData.StartsWith("random_project_"))
            {
                string definition = activeQuest.extraData.Remove(0, 15);
                ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(definition);
                QuestData linkedQuest = CreateQuestForRandomProject(projectDefinition);
                activeQuest.linkedQuest = linkedQuest;
                // Goals are relinked by position, so the rebuilt quest must have at least as many
                // goals, in the same order, as were saved.
                for (int j = 0; j < activeQuest.activeGoals.Count; j++)
                {
                    activeQuest.activeGoals[j].linkedGoal = linkedQuest.questGoals[j];
                }
            }

            bool flag = true;
            for (int k = 0; k < activeQuest.activeGoals.Count; k++)
            {
                ActiveGoal activeGoal = activeQuest.activeGoals[k];
                if (activeGoal.currentStatus != GoalStatus.Complete)
                {
                    flag = false;
                }

                // A goal with no definition is turned into the waiting trigger for the quest's
                // delayed project, which is taken from the first `delayed_project` goal. For a
                // project named "p1" the new goal has `hashData` ["start_delayed_p1", "p1"], the
                // same shape that `CreateQuestForDelayedProject` inserts. If the quest has no
                // `delayed_project` goal, the gap stays null.
                if (activeGoal.linkedGoal == null)
                {
                    for (int l = 0; l < activeQuest.activeGoals.Count; l++)
                    {
                        if (activeQuest.activeGoals[l].linkedGoal != null && activeQuest.activeGoals[l].linkedGoal.goalCategory == "delayed_project")
                        {
                            string name = activeQuest.activeGoals[l].linkedGoal.hashData[0];
                            activeGoal.linkedGoal = new QuestGoalData
                            {
                                goalName = "waiting_for_delayed_project",
                                localizedName = gtScriptableObject<gtLocalizationManager>.Instance.GetLocalizedString("waiting_for_delayed_project"),
                                goalCategory = "trigger",
                                hashData = {
                            string.Format("start_delayed_{0}", name),
                            name
                        }
                            };
                            break;
                        }
                    }
                }
            }

            // A quest counts as finished only when every goal is Complete. A quest with no goals
            // also passes. Finished quests wait in `pendingCompleteQuests` until a fade-in can
            // show their popup.
            if (flag)
            {
                pendingCompleteQuests.Add(activeQuest);
            }
        }

        // Removes duplicate delayed projects by id, keeping the first of each. For ids [A, B, A,
        // A], the indices [2, 3] are collected. Index 3 is removed before index 2 so that the
        // lower index still points at the right entry. Each removal also drops the first save
        // entry with that id. A kill switch can disable this pass.
        if (!KillSwitchManager.IsKilled("remove_dupe_goals"))
        {
            List<string> list = new List<string>();
            List<int> list2 = new List<int>();
            for (int m = 0; m < delayedProjects.Count; m++)
            {
                bool flag2 = false;
                for (int n = 0; n < list.Count; n++)
                {
                    if (delayedProjects[m].delayedProjectId == list[n])
                    {
                        flag2 = true;
                        list2.Add(m);
                        break;
                    }
                }

                if (!flag2)
                {
                    list.Add(delayedProjects[m].delayedProjectId);
                }
            }

            for (int num = list2.Count - 1; num >= 0; num--)
            {
                RemoveDelayedProjectFromSave(delayedProjects[list2[num]]);
                delayedProjects.RemoveAt(list2[num]);
            }
        }

        // "date_today" holds the current Unix time in seconds, truncated to int. It is refreshed
        // here, on regaining focus and before each scene change.
        varTable.SetValue("date_today", (int)gtTime.SecondsSince1970(false));
    }

    private void OnApplicationFocus(bool gainFocus)
    {
        // Focus can arrive before the components are fetched, so nothing runs until post-load init
        // has finished.
        if (!postLoadInitDone)
        {
            return;
        }

        bool flag = !gainFocus;
        if (!flag && varTable != null)
        {
            varTable.SetValue("date_today", (int)gtTime.SecondsSince1970(false));
        }
    }

    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        // If a call chat is open, its node and type are stashed here so that `OnPostFadeIn` can
        // reopen it in the new scene.
        varTable.SetValue("date_today", (int)gtTime.SecondsSince1970(false));
        if (HasCallChat)
        {
            callChatData = callChat.ActiveChatNode;
            callChatType = callChat.ChatType;
        }
    }

    public void AddChatWindow(ChatWindow chatWindow)
    {
        if (!chatWindows.Contains(chatWindow))
        {
            chatWindows.Add(chatWindow);
        }
    }

    public void RemoveChatWindow(ChatWindow chatWindow)
    {
        if (chatWindows.Contains(chatWindow))
        {
            chatWindows.Remove(chatWindow);
        }
    }

    public void RefreshAllChatWindows()
    {
        // Null entries are removed in place. `i--` re-checks the slot that the next entry shifts
        // into, so no window is skipped.
        for (int i = 0; i < chatWindows.Count; i++)
        {
            if (chatWindows[i] != null)
            {
                chatWindows[i].Refresh();
                continue;
            }

            chatWindows.RemoveAt(i);
            i--;
        }
    }

    /// <summary>
    /// Closes each registered window and the call chat. Unlike the other loops, it calls `Close`
    /// without checking entries for null first.
    /// </summary>
    public void CloseAllChatWindows()
    {
        for (int i = 0; i < chatWindows.Count; i++)
        {
            chatWindows[i].Close();
        }

        if (callChat != null)
        {
            callChat.CloseChatUI();
        }
    }

    public void ForceCloseAllChatWindows()
    {
        for (int i = 0; i < chatWindows.Count; i++)
        {
            if (chatWindows[i] != null)
            {
                chatWindows[i].ForceClose();
            }
        }
    }

    public void AutoOpenChats()
    {
        for (int i = 0; i < chatWindows.Count; i++)
        {
            if (chatWindows[i] != null)
            {
                chatWindows[i].AutoOpen();
            }
        }
    }

    /// <summary>
    /// Does nothing while any chat window is set as `ActiveChat`, or when the scene is not ready.
    /// The `CallChat` UI object is fetched from the UI manager on first use and reused afterwards.
    /// `currentPage` is passed through to `Init`.
    /// </summary>
    public void OpenCallChat(ChatNodeData chatNode, ChatWindow.ChatType chatType = ChatWindow.ChatType.None, string currentPage = "")
    {
        UIManager gtComponent = GameManager.Instance.GetGtComponent<UIManager>();
        if (chatNode == null || gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene == null || gtComponent == null || ActiveChat != null)
        {
            return;
        }

        if (!callChat)
        {
            callChat = gtComponent.GetUIObject<CallChat>().GetComponent<CallChat>();
        }

        if ((bool)callChat)
        {
            callChat.ChatType = chatType;
            callChat.Init(chatNode, currentPage);
        }
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);
        // Quests that hide their popup are collected silently here. `ShowQuestCompletePopup` then
        // removes the entry through `CollectQuest`, and `i--` stays on the same index so the next
        // quest is not skipped.
        for (int i = 0; i < pendingCompleteQuests.Count; i++)
        {
            if (pendingCompleteQuests[i].linkedQuest.hidePopup)
            {
                ShowQuestCompletePopup(pendingCompleteQuests[i]);
                i--;
            }
        }
    }

    public override void OnFirstPostFadeIn(gtLocationData sceneData)
    {
        base.OnFirstPostFadeIn(sceneData);
        // A random project quest whose project definition the project manager no longer holds
        // cannot progress. It is forced to complete, the next random offer becomes due now, and
        // the quest is queued so that a later fade-in can show its popup.
        List<ActiveQuest> activeQuests = Data.GetActiveQuests();
        for (int i = 0; i < activeQuests.Count; i++)
        {
            ActiveQuest activeQuest = activeQuests[i];
            if (string.IsNullOrEmpty(activeQuest.extraData) || !activeQuest.extraData.StartsWith("random_project_"))
            {
                continue;
            }

            string definition = activeQuest.extraData.Remove(0, 15);
            ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(definition);
            if (!projectMan.GetIfDefInProject(projectDefinition))
            {
                for (int j = 0; j < activeQuest.activeGoals.Count; j++)
                {
                    activeQuest.activeGoals[j].currentStatus = GoalStatus.Complete;
                }

                activeQuest.goalsComplete = true;
                player.NextOfferTime = gtTime.SecondsSince1970(false);
                pendingCompleteQuests.Add(activeQuest);
            }
        }
    }

    public override void OnPostFadeIn(gtLocationData sceneData)
    {
        base.OnPostFadeIn(sceneData);
        // Steps run in a fixed order: the goal preview first, then at most one call chat, then the
        // pending completion popups, then the saved swipe guide. UI screens skip everything after
        // the preview.
        AddCurrentQuestGoalPreview();
        if (gtLocation.CurrentLocation.Data.isUIScreen)
        {
            return;
        }

        // Call chat priority: a chat carried across the scene change, then a chat node for entity
        // 0, then the first delayed project whose call time has passed. The delayed call uses
        // delay 0, and only one call opens per fade-in.
        if (callChatData != null)
        {
            OpenCallChat(callChatData, callChatType);
            callChatData = null;
        }
        else
        {
            ChatNodeData chatNodeForEntity = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(0);
            if (chatNodeForEntity != null)
            {
                OpenCallChat(chatNodeForEntity, ChatWindow.ChatType.Quest);
            }
            else
            {
                for (int i = 0; i < delayedProjects.Count; i++)
                {
                    if (gtTime.SecondsSince1970(false) >= delayedProjects[i].nextCallTime)
                    {
                        MakeDelayProjectCall(delayedProjects[i], 0u);
                        break;
                    }
                }
            }
        }

        // `ShowQuestCompletePopup` returns true only when the quest was collected at once and so
        // removed from the list. `j--` keeps the loop on the entry that moved into that slot.
        for (int j = 0; j < pendingCompleteQuests.Count; j++)
        {
            if (ShowQuestCompletePopup(pendingCompleteQuests[j]))
            {
                j--;
            }
        }

        if (savedStartDir != 0)
        {
            ShowSwipeGuide(savedStartDir);
        }
    }

    /// <summary>
    /// Opens a call for each delayed project with this id, using its stored `nextCallTime` as the
    /// delay passed to the chat. `MakeDelayProjectCall` replaces that delay with 0 once the toll
    /// has been paid.
    /// </summary>
    public void TriggerProjectDelayCallNow(string delayedProjectId)
    {
        for (int i = 0; i < delayedProjects.Count; i++)
        {
            if (delayedProjectId == delayedProjects[i].delayedProjectId)
            {
                MakeDelayProjectCall(delayedProjects[i], delayedProjects[i].nextCallTime);
            }
        }
    }

    /// <summary>
    /// Marks the project as shown, loads "project_name" and "project_location" into the variable
    /// table for the chat text, and opens a delayed-project call chat. A paid toll forces the delay
    /// to 0. The chat data is built with a fixed speaker id.
    /// </summary>
    public void MakeDelayProjectCall(DelayedProject dProj, uint delayTime)
    {
        if (dProj == null)
        {
            gtLogger.LogError("QuestManager", "The dProj was null in MakeDelayProjectCall.");
            return;
        }

        dProj.shownAtLeastOnce = true;
        if (dProj.paidToll || delayTime == 0)
        {
            delayTime = 0u;
        }

        ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(dProj.delayedProjectId);
        if (projectDefinition == null)
        {
            gtLogger.LogError("QuestManager", "def was null in MakeDelayProjectCall. This could be because of bad data, likely from a soft update.");
            return;
        }

        varTable.SetString("project_name", projectDefinition.ProjectName);
        string value = string.Empty;
        // The loop does not break, so if the definition has several "location" variables the last
        // one wins. If it has none, the location is the empty string.
        foreach (gtProjectManager.ProjectVar variable in projectDefinition.Variables)
        {
            if (variable.Name == "location")
            {
                value = variable.Value;
            }
        }

        varTable.SetString("project_location", value);
        ChatNodeData chatNode = ChatWindow.CreateDelayProjectData(dProj.delayedProjectId, "perry_young", delayTime);
        OpenCallChat(chatNode, ChatWindow.ChatType.ProjectDelayed);
    }

    /// <summary>
    /// Called when the player pays to move a delayed call. If the call time has already passed, the
    /// toll counts as paid. Once paid, the next call moves to one hour (3600 s) from now: at now =
    /// 5000 with `nextCallTime` = 4000, the toll becomes paid and `nextCallTime` becomes 8600. A
    /// future, unpaid call keeps its time but is still re-saved.
    /// </summary>
    public void AddProjectDelayCallTime(string delayedProjectId)
    {
        for (int i = 0; i < delayedProjects.Count; i++)
        {
            if (delayedProjects[i].delayedProjectId == delayedProjectId)
            {
                if (delayedProjects[i].nextCallTime < gtTime.SecondsSince1970(false))
                {
                    delayedProjects[i].paidToll = true;
                }

                if (delayedProjects[i].paidToll)
                {
                    delayedProjects[i].nextCallTime = gtTime.SecondsSince1970(false) + 3600;
                }

                UpdateDelayedProjectInSave(delayedProjects[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Removes only the first entry with this id, from both the in-memory list and the save list.
    /// </summary>
    public void RemoveDelayProjectCall(string delayedProjectId)
    {
        for (int i = 0; i < delayedProjects.Count; i++)
        {
            if (delayedProjectId == delayedProjects[i].delayedProjectId)
            {
                RemoveDelayedProjectFromSave(delayedProjects[i]);
                delayedProjects.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Adjusts the project counters by `change`, which is 1 when a project starts. A collab project
    /// also bumps "num_collabs" on top of its type counter. Types other than date, professional and
    /// salon change only the collab counter.
    /// </summary>
    public void ChangeNumProjectVariable(ProjectManager.ProjectDefinition projDef, int change)
    {
        if (projDef.Type == "date")
        {
            varTable.SetValue("num_dates", varTable.GetValue("num_dates") + change);
        }
        else if (projDef.Type == "professional")
        {
            varTable.SetValue("num_professional", varTable.GetValue("num_professional") + change);
        }
        else if (projDef.Type == "salon")
        {
            varTable.SetValue("num_salonshifts", varTable.GetValue("num_salonshifts") + change);
        }

        if (projDef.IsCollab())
        {
            varTable.SetValue("num_collabs", varTable.GetValue("num_collabs") + change);
        }
    }

    /// <summary>
    /// Clearing both the field and the saved key stops `OnPostFadeIn` from showing the guide again.
    /// </summary>
    public void SwipeGuideFinished()
    {
        savedStartDir = SwipeGuide.Direction.None;
        saveData.RemoveFromSave("swipe_prompt_start");
    }

    /// <summary>
    /// Routes a hand-typed event through the normal outcome handler. Builds whose type is neither
    /// the enum's zero value nor QADebug return before anything runs.
    /// </summary>
    public void DEBUG_TriggerQuestEvent(string commandName, List<string> args)
    {
        if (gtApplication.Instance.buildType != 0 && gtApplication.Instance.buildType != gtApplication.BuildType.QADebug)
        {
            return;
        }

        OutcomeEventCallback(new QuestEventData
        {
            eventType = commandName,
            eventParams = args
        });
    }

    public void AddCurrentQuestGoalPreview()
    {
        // A preview appears only while the "goal_previews_are_off" preference is 0 and goal
        // notifications are not suspended.
        if (PlayerPrefs.GetInt("goal_previews_are_off") == 0 && !GoalNotification.NotifSuspended)
        {
            UpdateGoalNotification(CurrentQuest, Data.FindNextActiveGoal(CurrentQuest));
        }
    }

    /// <summary>
    /// Detaches each handler attached in `OnPostLoadInit`. Without this, the chat and quest data
    /// managers would keep calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        base.OnDestroy();
        activeChatWindow = null;
        gtChatDataManager.Instance.OnCanSpend -= CanSpendCostItemCallback;
        gtChatDataManager.Instance.OnSpend -= SpendCostItemCallback;
        gtChatDataManager.Instance.OnVariableAdjust -= OutcomeVarAdjustCallback;
        gtChatDataManager.Instance.OnReward -= OutcomeRewardCallback;
        gtChatDataManager.Instance.OnEvent -= OutcomeEventCallback;
        gtChatDataManager.Instance.OnSave -= SaveCallback;
        Data.OnQuestStart -= QuestStarted;
        Data.OnVariableAdjust -= OutcomeVarAdjustCallback;
        Data.OnReward -= OutcomeRewardCallback;
        Data.OnQuestEvent -= OutcomeEventCallback;
        Data.OnGoalComplete -= QuestGoalCompleted;
        Data.OnGoalProgressed -= QuestGoalProgressed;
        Data.OnGoalReset -= QuestGoalReset;
        Data.OnQuestComplete -= QuestCompleted;
        Data.OnQuestCollected -= QuestCollected;
        Data.OnQuestFailed -= QuestFailed;
        Data.OnSaveTrigger -= SaveCallback;
        Data.OnSaveStartup -= SaveDataSetup;
        Data.OnAddQuestToSave -= AddQuestToSave;
        Data.OnRemoveQuestFromSave -= RemoveQuestFromSave;
        Data.OnUpdateQuestInSave -= UpdateQuestInSave;
        GameManager.Instance.OnGameEvent -= OutcomeEventCallback;
    }

    /// <summary>
    /// Keeps at most one current goal preview in the tray for `relatedQuest`. When all of the
    /// quest's goals are complete, its notifications are removed. Otherwise every goal notification
    /// for a different goal is removed, and a new item is queued for `goalToDisplay`. If the new
    /// item fails to initialize, the same filter runs again.
    /// </summary>
    private void UpdateGoalNotification(ActiveQuest relatedQuest, ActiveGoal goalToDisplay)
    {
        if (notifTray == null)
        {
            return;
        }

        Predicate<GameObject> predicate = (GameObject obj) => obj.GetComponent<GoalNotification>() != null && (object)obj.GetComponent<GoalNotification>().Goal == goalToDisplay;
        if (relatedQuest == null)
        {
            notifTray.RemoveItems("goal");
            return;
        }

        if (relatedQuest.goalsComplete)
        {
            predicate = (GameObject obj) => obj.GetComponent<GoalNotification>() != null && (object)obj.GetComponent<GoalNotification>().Quest == relatedQuest;
        }
        else
        {
            predicate = (GameObject obj) => obj.GetComponent<GoalNotification>() != null && (object)obj.GetComponent<GoalNotification>().Goal != goalToDisplay;
        }

        notifTray.RemoveItems("goal", predicate);
        if (goalToDisplay != null)
        {
            GoalNotification component = notifTray.QueueItem("goal").GetComponent<GoalNotification>();
            if (!component.Initialize(relatedQuest, goalToDisplay, false))
            {
                notifTray.RemoveItems("goal", predicate);
            }
        }
    }

    private void UpdateQuestNotificationUI(ActiveQuest quest, ActiveGoal goalCompleting = null)
    {
        // A null quest clears every goal preview before the preference is checked, so even with
        // previews turned off, clearing the current quest empties the channel.
        if (quest == null)
        {
            notifTray.RemoveItems("goal");
            return;
        }

        if (PlayerPrefs.GetInt("goal_previews_are_off") == 1)
        {
            return;
        }

        UpdateGoalNotification(quest, Data.FindNextActiveGoal(quest));
        // Only one completion banner is shown at a time. The banner is skipped when this goal
        // finished the whole quest and the quest shows a popup, so the popup takes its place.
        if (goalCompleting != null)
        {
            notifTray.RemoveItems("goal_complete");
            if (!quest.goalsComplete || quest.linkedQuest.hidePopup)
            {
                GoalNotification component = notifTray.QueueItem("goal_complete").GetComponent<GoalNotification>();
                if (!component.Initialize(quest, goalCompleting, true))
                {
                    notifTray.RemoveItems("goal_complete");
                }
            }
        }
    }

    /// <summary>
    /// Quests that hide their popup are collected at once, and only that case returns true. If a
    /// chat window is open, the popup is deferred until that window fires `OnWindowClosed`.
    /// Otherwise the popup opens now. In every popup case, collection waits for the player to
    /// confirm.
    /// </summary>
    private bool ShowQuestCompletePopup(ActiveQuest quest)
    {
        bool result = false;
        if (quest.linkedQuest.hidePopup)
        {
            CollectQuest(quest);
            result = true;
        }
        else if (ActiveChat != null)
        {
            ActiveChat.OnWindowClosed += delegate
            {
                PopupGoalComplete(quest);
            };
        }
        else
        {
            PopupGoalComplete(quest);
        }

        return result;
    }

    private void PopupGoalComplete(ActiveQuest quest)
    {
        PopupManager gtComponent = GameManager.Instance.GetGtComponent<PopupManager>();
        ListManager gtComponent2 = GameManager.Instance.GetGtComponent<ListManager>();
        // Builds the reward list shown in the popup. A "promoEvent" reward appears only while an
        // event promo is active. Reward ids must be unique because `Dictionary.Add` throws on a
        // duplicate key.
        List<QuestRewardData> outcomeRewards = quest.linkedQuest.successOutcome.outcomeRewards;
        Dictionary<string, int> dictionary = new Dictionary<string, int>();
        foreach (QuestRewardData item in outcomeRewards)
        {
            if (item != null && (!(item.rewardId == "promoEvent") || GameManager.Instance.GetGtComponent<PromoManager>().GetActiveEventPromo() != null))
            {
                dictionary.Add(item.rewardId, item.rewardAmount);
            }
        }

        // The body text comes from a random list entry and is formatted with the quest name in
        // slot {0}. A fixed sentence is used if the list returns nothing. An extra line about
        // rewards is appended only when the reward dictionary has entries.
        string randomItem = gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:goal_complete_popup_text"));
        if (randomItem == null)
        {
            randomItem = "You've completed {0}.";
        }

        string text = string.Format(randomItem, quest.linkedQuest.questName);
        if (dictionary.Count > 0)
        {
            text += gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:goal_complete_popup_text_rewardaddition"));
        }

        gtComponent.PopupGoalComplete(gtComponent2.GetRandomItem(gtHelpers.Hash("popup_text:goal_complete_popup_title")), text, dictionary, delegate
        {
            CollectQuest(quest);
        });
    }

    /// <summary>
    /// Drops the quest from the pending list before `Data.CollectQuest`. The collect path can raise
    /// `QuestCollected`, and the chat windows are then refreshed to reflect the finished quest.
    /// </summary>
    private void CollectQuest(ActiveQuest quest)
    {
        if (pendingCompleteQuests.Contains(quest))
        {
            pendingCompleteQuests.Remove(quest);
        }

        Data.CollectQuest(quest.questIdentifier);
        RefreshAllChatWindows();
    }

    private bool CanSpendCostItemCallback(ChatCostItem costItem)
    {
        return gtGameManager.Instance.CheckCost(costItem.costName, costItem.costValue);
    }

    /// <summary>
    /// The analytics sink is logged before the spend is attempted, and only when an active chat has
    /// a node whose tree name can be reported. Gems are logged as "hc" and cash as "sc". The return
    /// value is the result of the actual spend.
    /// </summary>
    private bool SpendCostItemCallback(ChatCostItem costItem)
    {
        if (ActiveChat != null && ActiveChat.ActiveChatNode != null)
        {
            if (costItem.costName == "gems")
            {
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(costItem.costValue, "hc", ActiveChat.ActiveChatNode.chatTreeName, "Chat");
            }
            else if (costItem.costName == "cash")
            {
                GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(costItem.costValue, "sc", ActiveChat.ActiveChatNode.chatTreeName, "Chat");
            }
        }

        return gtGameManager.Instance.SpendCost(costItem.costName, costItem.costValue);
    }

    private void OutcomeVarAdjustCallback(QuestVarChangeData varAdjust)
    {
        int value = 0;
        // Change adds to the current value: stored 5 with `variableValue` 3 gives 8. Set
        // overwrites the value. Any other change type leaves `value` at 0, so the variable is
        // written as 0.
        switch (varAdjust.changeType)
        {
            case VarChangeType.Change:
                value = varAdjust.variableValue + varTable.GetValue(varAdjust.variableName);
                break;
            case VarChangeType.Set:
                value = varAdjust.variableValue;
                break;
        }

        varTable.SetValue(varAdjust.variableName, value);
    }

    private void OutcomeRewardCallback(QuestRewardData reward)
    {
        // A "promoEvent" reward is dropped entirely when no event promo is active.
        if (reward == null || (reward.rewardId == "promoEvent" && GameManager.Instance.GetGtComponent<PromoManager>().GetActiveEventPromo() == null))
        {
            return;
        }

        // Inside a chat, the reward is tied to the chat entity. A "promoEvent" reward is also
        // scaled by the player's currency bonus: amount 100 with bonus 0.25 gives 100 + 25 = 125.
        // Outside a chat, the base amount is granted with no entity. Analytics below always logs
        // the unscaled amount.
        if (activeChatWindow != null)
        {
            int amount = reward.rewardAmount;
            if (reward.rewardId == "promoEvent")
            {
                amount += (int)(amount * GameManager.Instance.GetGtComponent<ProjectManager>().GetPlayerCurrencyBonus());
            }

            gtStaticComponent<gtRewardManager>.Instance.GenerateReward(Camera.main.transform.position, reward.rewardId, amount, activeChatWindow.ChatEntity);
        }
        else
        {
            gtStaticComponent<gtRewardManager>.Instance.GenerateReward(Camera.main.transform.position, reward.rewardId, reward.rewardAmount, string.Empty);
        }

        if (reward.rewardId == "cash")
        {
            GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(reward.rewardAmount, "sc", "Game", "Quest_Complete");
        }
        else if (reward.rewardId == "gems")
        {
            GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySource(reward.rewardAmount, "hc", "Game", "Quest_Complete");
        }
    }

    private void ShowSwipeGuide(SwipeGuide.Direction start)
    {
        // The direction is saved only when the prefab is created, so `OnPostFadeIn` reshows the
        // guide after a reload until `SwipeGuideFinished` runs.
        gtCanvas gtCanvas = GameManager.Instance.GetGtComponent<UIManager>().InstantiateUIPrefab<SwipeGuide>();
        if (gtCanvas != null)
        {
            SwipeGuide component = gtCanvas.GetComponent<SwipeGuide>();
            component.Init(start);
            saveData.Data["swipe_prompt_start"] = (int)start;
        }
    }

    /// <summary>
    /// Gives the quest that tracks `projectName`'s delayed project a waiting goal at the front of
    /// its goal list. For project "p1", that goal's `hashData` is ["start_delayed_p1", "p1"].
    /// `flag` ends both loops after the first insertion, so at most one quest is changed.
    /// </summary>
    public void CreateQuestForDelayedProject(string projectName)
    {
        QuestGoalData linkedGoal = new QuestGoalData
        {
            goalName = "waiting_for_delayed_project",
            localizedName = gtScriptableObject<gtLocalizationManager>.Instance.GetLocalizedString("waiting_for_delayed_project"),
            goalCategory = "trigger",
            hashData = {
                string.Format("start_delayed_{0}", projectName),
                projectName
            }
        };

        List<ActiveQuest> activeQuests = Data.GetActiveQuests();
        bool flag = false;
        for (int i = 0; i < activeQuests.Count && !flag; i++)
        {
            for (int j = 0; j < activeQuests[i].activeGoals.Count && !flag; j++)
            {
                // Assumes every active goal is linked to a goal definition. `OnPostLoadInit` fills
                // some missing definitions, and a null one here would throw.
                QuestGoalData linkedGoal2 = activeQuests[i].activeGoals[j].linkedGoal;
                if (linkedGoal2.goalCategory != "delayed_project" || !(linkedGoal2.hashData[0] == projectName))
                {
                    continue;
                }

                // Looks at the quest's first goal. If it is already the waiting trigger for this
                // project, no goal is added.
                QuestGoalData linkedGoal3 = activeQuests[i].activeGoals[0].linkedGoal;
                if (linkedGoal3.goalCategory == "trigger" && linkedGoal3.hashData[0] == string.Format("start_delayed_{0}", projectName))
                {
                    break;
                }

                // Inserting at index 0 makes the waiting goal the first entry in the quest's goal
                // list. The quest is re-saved, and the preview and scene entrances are refreshed
                // to reflect the new goal.
                ActiveGoal item = new ActiveGoal
                {
                    currentStatus = GoalStatus.Incomplete,
                    progressCount = 0,
                    linkedGoal = linkedGoal
                };
                activeQuests[i].activeGoals.Insert(0, item);
                UpdateQuestInSave(activeQuests[i]);
                flag = true;
                AddCurrentQuestGoalPreview();
                GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
                break;
            }
        }
    }

    /// <summary>
    /// Checks only the minimum parameter count for each listed event type: one parameter for the
    /// first group, then two, three or five. "set_relationship_status" must also parse to an int
    /// from -1 to 3. Unlisted events pass unchecked. A non-numeric status parameter makes
    /// `int.Parse` throw rather than return false.
    /// </summary>
    private bool EventParameterCheck(QuestEventData eventData)
    {
        switch (eventData.eventType.ToLower())
        {
            case "load_scene":
            case "start_project":
            case "trigger":
            case "pc_emotion":
            case "launch_keyboard":
            case "npc_emotion":
            case "set_relationship_type":
            case "item":
            case "play_sound":
            case "prompt":
            case "play_video":
            case "open_selfie":
            case "selfie_item":
            case "log_tutorial_event":
            case "log_mission_start_event":
            case "log_mission_complete_event":
            case "log_mission_return_event":
            case "text_load_scene":
            case "cancel_project_audition":
            case "party_call_done":
                if (eventData.eventParams.Count < 1)
                {
                    gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without a parameter.");
                    return false;
                }

                break;
            case "delayed_project":
            case "award_giftbox":
            case "log_mission_fail_event":
            case "set_xvar":
            case "travel_service_subscribe":
                if (eventData.eventParams.Count < 2)
                {
                    gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
                    return false;
                }

                break;
            case "set_random_project":
            case "log_home_purchased":
                if (eventData.eventParams.Count < 3)
                {
                    gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
                    return false;
                }

                break;
            case "feed":
            case "follow":
            case "feed_link":
                if (eventData.eventParams.Count < 5)
                {
                    gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without enough parameter.");
                    return false;
                }

                break;
            case "set_relationship_status":
                if (eventData.eventParams.Count > 0)
                {
                    int num = int.Parse(eventData.eventParams[0]);
                    if (num < -1 || num > 3)
                    {
                        gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event with parameter out of range " + num);
                        return false;
                    }
                }
                else
                {
                    gtLogger.LogError("Quest System", "Tried to trigger a " + eventData.eventType + " event without a parameter.");
                    return false;
                }

                break;
        }

        return true;
    }

    /// <summary>
    /// Runs for chat outcomes, quest events, game events and the debug command. Parameters are
    /// checked first, and nothing runs without a `SceneManager`. Event type names are matched
    /// case-insensitively through `ToLower()`.
    /// </summary>
    private void OutcomeEventCallback(QuestEventData eventData)
    {
        if (!EventParameterCheck(eventData))
        {
            return;
        }

        SceneManager gtComponent = GameManager.Instance.GetGtComponent<SceneManager>();
        if (gtComponent == null)
        {
            gtLogger.LogError("QuestManager", "SceneManager was null for some reason in OutcomeEventCallback.");
            return;
        }

        switch (eventData.eventType.ToLower())
        {
            case "load_scene":
                {
                    gtLocationData locationDataFromLocationId = gtComponent.GetLocationDataFromLocationId(eventData.eventParams[0]);
                    if (locationDataFromLocationId != null)
                    {
                        varTable.SetString("load_scene_dest", eventData.eventParams[0]);
                        gtComponent.StartSceneTransition(locationDataFromLocationId, string.Empty);
                    }
                    else
                    {
                        gtLogger.LogError("Quest System", "Tried to trigger a {0} event for scne {1} but it did not exist.", eventData.eventType, eventData.eventParams[0]);
                    }

                    break;
                }
            case "text_load_scene":
                {
                    // The location is looked up a second time by its `UniqueId`. If that lookup
                    // resolves, the scene transition uses the result. Either way, the transition
                    // shows the first location's text.
                    gtLocationData locationDataFromLocationId = gtComponent.GetLocationDataFromLocationId(eventData.eventParams[0]);
                    if (locationDataFromLocationId != null)
                    {
                        gtLocationData locationDataFromLocationId2 = gtComponent.GetLocationDataFromLocationId(locationDataFromLocationId.UniqueId);
                        if (locationDataFromLocationId2 != null)
                        {
                            gtComponent.StartSceneTransition(locationDataFromLocationId2, locationDataFromLocationId.text);
                        }
                        else
                        {
                            gtComponent.StartSceneTransition(locationDataFromLocationId, locationDataFromLocationId.text);
                        }
                    }
                    else
                    {
                        gtLogger.LogError("Quest System", "Tried to trigger a {0} event for scne {1} but it did not exist.", eventData.eventType, eventData.eventParams[0]);
                    }

                    break;
                }
            case "start_project":
                {
                    // Bumps the project counters before starting the project. A date project takes
                    // its NPC from the open chat's speaker. The first project scene's location is
                    // stamped with the project name before the date or project starts. A date with
                    // no chat speaker updates the counters but starts nothing.
                    ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(eventData.eventParams[0]);
                    ChangeNumProjectVariable(projectDefinition, 1);
                    // The date NPC is the speaker of the active chat, when a chat window is open.
                    if (projectDefinition.IsDate && activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
                    {
                        NPC nPCByUniqueId = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                        if (nPCByUniqueId != null)
                        {
                            projectDefinition.DateNpc = nPCByUniqueId.UniqueId;
                        }
                    }

                    gtLocationData locationDataFromLocationId2 = gtComponent.GetLocationDataFromLocationId(projectDefinition.ProjectScenes[0].SceneName);
                    locationDataFromLocationId2.ProjectName = projectMan.GetProjectName(projectDefinition);
                    if (projectDefinition.IsDate)
                    {
                        if (activeChatWindow != null && activeChatWindow.SpeakerFactory != null)
                        {
                            NPC nPCByUniqueId2 = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                            if (nPCByUniqueId2 != null)
                            {
                                projectMan.StartDate(projectDefinition.ProjectScenes[0].SceneName, nPCByUniqueId2);
                            }
                        }
                    }
                    else
                    {
                        projectMan.StartProject(eventData.eventParams[0]);
                    }

                    break;
                }
            case "start_project_audition":
                projectMan.StartProjectAudition(eventData.eventParams[0]);
                break;
            case "cancel_project_audition":
                projectMan.CancelProject(eventData.eventParams[0]);
                break;
            case "trigger":
                Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash(eventData.eventParams[0]));
                break;
            case "pc_emotion":
                if ((bool)player.Avatar)
                {
                    player.Avatar.PlayCharacterAnimation(eventData.eventParams[0]);
                }

                break;
            case "refresh_entrances":
                gtComponent.RefreshAllEntrancesInScene();
                break;
            case "launch_keyboard":
                {
                    string text4 = string.Empty;
                    // Pre-fills the keyboard with the player's name or username when the parameter
                    // asks for one, and with an empty string otherwise. The optional second
                    // parameter is passed as the third keyboard argument.
                    if (eventData.eventParams[0] == "player_name")
                    {
                        text4 = player.FriendRecord.Name;
                    }
                    else if (eventData.eventParams[0] == "player_username")
                    {
                        text4 = player.FriendRecord.Username;
                    }

                    if (eventData.eventParams.Count == 1)
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard(eventData.eventParams[0], text4, string.Empty);
                    }
                    else
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupKeyboard(eventData.eventParams[0], text4, eventData.eventParams[1]);
                    }

                    break;
                }
            case "npc_emotion":
                if (activeChatWindow != null && (bool)activeChatWindow.SpeakerFactory)
                {
                    activeChatWindow.SpeakerFactory.PlayCharacterAnimation(eventData.eventParams[0]);
                }

                break;
            case "set_relationship_status":
                if (activeChatWindow != null && (bool)activeChatWindow.SpeakerFactory)
                {
                    NPC nPCByUniqueId3 = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                    if (nPCByUniqueId3 != null)
                    {
                        // The status comes from `int.Parse` on a parameter already range-checked
                        // to -1 through 3. The NPC is also added to the contacts.
                        nPCByUniqueId3.RelationshipStatus = int.Parse(eventData.eventParams[0]);
                        npcManager.AddNPCtoContacts(nPCByUniqueId3);
                    }
                }

                break;
            case "set_relationship_type":
                if (activeChatWindow != null && (bool)activeChatWindow.SpeakerFactory)
                {
                    NPC nPCByUniqueId = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                    if (nPCByUniqueId != null)
                    {
                        nPCByUniqueId.SetRelationshipType(eventData.eventParams[0]);
                    }
                }

                break;
            case "relationship_levelup":
                {
                    // Unlike the neighbouring cases, this one reads `activeChatWindow.ChatEntity`
                    // without checking `activeChatWindow` for null, so an open chat is required.
                    NPC nPCByUniqueId = npcManager.GetNPCByUniqueId(activeChatWindow.ChatEntity);
                    if (nPCByUniqueId != null)
                    {
                        nPCByUniqueId.RelationshipLevelUp(nPCByUniqueId.RelationshipLevel + 1);
                    }

                    break;
                }
            case "item":
                {
                    string text2 = eventData.eventParams[0];
                    // Already-unlocked items are skipped, so the breadcrumb and the "new item"
                    // notice appear only the first time an item is unlocked.
                    if (!player.CustomizationHandler.IsItemUnlocked(text2))
                    {
                        UIManager gtComponent2 = GameManager.Instance.GetGtComponent<UIManager>();
                        if (gtComponent2 != null)
                        {
                            gtComponent2.ActivateBreadCrumbCallouts("Customization", text2);
                        }

                        CustomizationEngine gtComponent4 = GameManager.Instance.GetGtComponent<CustomizationEngine>();
                        if (gtComponent4 != null)
                        {
                            gtComponent4.ShowNewCustNotification();
                        }

                        player.CustomizationHandler.UnlockItem(text2);
                    }

                    break;
                }
            case "selfie_item":
                {
                    string text3 = eventData.eventParams[0];
                    SelfieCustDataSource gtComponent5 = GameManager.Instance.GetGtComponent<SelfieCustDataSource>();
                    ISelfieCustData optionById = gtComponent5.GetOptionById(text3);
                    if (optionById != null && gtComponent5.IsOptionLocked(optionById))
                    {
                        GameManager.Instance.GetGtComponent<UIManager>().ActivateBreadCrumbCallouts("Selfie", text3);
                    }

                    break;
                }
            case "change_top":
                {
                    // Stores the equipped top in "change_top". If no top is equipped, the equipped
                    // dress is stored instead.
                    string value = player.CustomizationHandler.EquippedCustomizations["tops"];
                    if (string.IsNullOrEmpty(value))
                    {
                        value = player.CustomizationHandler.EquippedCustomizations["dresses"];
                    }

                    varTable.SetString("change_top", value);
                    break;
                }
            case "set_random_project":
                {
                    // Parameters 0 to 2 are the project definition name, the title and the role
                    // id. They are held until "start_random_project". The project location
                    // defaults to "there" when the definition has no "location" variable. The
                    // offer timer and the paid-chat flag are reset, and the "waitingForNewProject"
                    // trigger is progressed.
                    randomProjectName = eventData.eventParams[0];
                    randomProjectTitle = eventData.eventParams[1];
                    randomProjectRoleId = eventData.eventParams[2];
                    ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(randomProjectName);
                    string value2 = string.Empty;
                    for (int i = 0; i < projectDefinition.Variables.Count; i++)
                    {
                        if (projectDefinition.Variables[i].Name == "location")
                        {
                            value2 = projectDefinition.Variables[i].Value;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(value2))
                    {
                        varTable.SetString("project_location", "there");
                    }
                    else
                    {
                        varTable.SetString("project_location", value2);
                    }

                    player.NextOfferTime = 0u;
                    PaidCallChatCost = false;
                    Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash("waitingForNewProject"));
                    break;
                }
            case "start_random_project":
                // Starts the stored offer once. The title and role are copied onto the definition,
                // the audition starts, and a quest is created. The quest's `extraData` is set to
                // "random_project_" plus the definition name, which is how `OnPostLoadInit` and
                // `OnFirstPostFadeIn` find the quest again. The stored name is cleared even when
                // the definition lookup fails.
                if (!string.IsNullOrEmpty(randomProjectName))
                {
                    ProjectManager.ProjectDefinition projectDefinition = (ProjectManager.ProjectDefinition)projectMan.GetProjectDefinition(randomProjectName);
                    if (projectDefinition == null)
                    {
                        gtLogger.LogWarning("manager", "Tried to start a random project without a valid project definition.");
                        break;
                    }

                    projectDefinition.ProjectTitle = randomProjectTitle;
                    projectDefinition.RoleId = randomProjectRoleId;
                    player.AssignedRandomProject = projectDefinition;
                    projectMan.StartProjectAudition(projectDefinition);
                    QuestData linkedQuest = CreateQuestForRandomProject(projectDefinition);
                    Data.StartQuest(linkedQuest.questName, "random_project_" + projectDefinition.Name);
                    GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
                }

                randomProjectName = string.Empty;
                break;
            case "queue_random_project":
                // Reschedules the next offer to now plus the wait time when there is none (0),
                // when it lies beyond that window, or when it has already passed. A time inside
                // the window (now, now + wait] is kept. A "declined" parameter also creates the
                // declined-project quest.
                if (player.NextOfferTime == 0u || player.NextOfferTime > gtTime.SecondsSince1970() + ProjectManager.RandomProjectWaitTime || player.NextOfferTime < gtTime.SecondsSince1970())
                {
                    player.NextOfferTime = gtTime.SecondsSince1970() + ProjectManager.RandomProjectWaitTime;
                }

                player.AssignedRandomProject = null;
                if (eventData.eventParams != null && eventData.eventParams.Count > 0 && eventData.eventParams[0] == "declined")
                {
                    CreateQuestForDeclinedProject();
                }

                break;
            case "reload_scene":
                ForceCloseAllChatWindows();
                gtStaticComponent<gtSceneManager>.Instance.ReloadScene();
                break;
            case "breakup":
                {
                    NPC nPCByUniqueId5 = npcManager.GetNPCByUniqueId(eventData.eventParams[0]);
                    if (nPCByUniqueId5 != null)
                    {
                        // Sets relationship status -1 on the named NPC, the lowest value
                        // `EventParameterCheck` accepts for "set_relationship_status".
                        nPCByUniqueId5.RelationshipStatus = -1;
                    }

                    gtLogger.Log("DEBUG", "You have broken up with NPC {0}", eventData.eventParams[0]);
                    break;
                }
            case "charm":
                gtLogger.Log("DEBUG", "You Charmed an NPC {0}", eventData.eventParams[0]);
                break;
            case "start_delayed_project":
                {
                    // The delay in seconds comes from parameter 1 and is added to the current
                    // time: "600" at time T gives a call at T + 600. A parse failure leaves 0, so
                    // the call is due at once. The project is added to memory and to the save,
                    // then the quest gets its waiting goal.
                    uint result = 0u;
                    uint.TryParse(eventData.eventParams[1], out result);
                    result += gtTime.SecondsSince1970();
                    delayedProjects.Add(new DelayedProject
                    {
                        delayedProjectId = eventData.eventParams[0],
                        nextCallTime = result
                    });
                    AddDelayedProjectToSave(delayedProjects[delayedProjects.Count - 1]);
                    gtProjectManager.gtProjectDefinition gtProjectDefinition = projectMan.GetProjectDefinition(eventData.eventParams[0]);
                    CreateQuestForDelayedProject(gtProjectDefinition.Name);
                    break;
                }
            case "leave_npc_group":
                GameManager.Instance.GetGtComponent<GroupManager>().LeaveJoinedGroup();
                break;
            case "visitnpc":
                if (activeChatWindow != null && (bool)activeChatWindow.SpeakerFactory)
                {
                    NPC nPCByUniqueId4 = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                    if (nPCByUniqueId4 != null && !string.IsNullOrEmpty(nPCByUniqueId4.HomeLocationId))
                    {
                        gtLocationData locationDataFromLocationId = gtComponent.GetLocationDataFromLocationId(nPCByUniqueId4.HomeLocationId);
                        if (locationDataFromLocationId != null)
                        {
                            gtComponent.StartSceneTransition(locationDataFromLocationId, string.Empty);
                        }
                        else
                        {
                            gtLogger.LogError("Quests", "Failed to move to NPC home because {0} is not a location.", nPCByUniqueId4.HomeLocationId);
                        }
                    }
                    else
                    {
                        gtLogger.LogError("Quests", "Tried to visit the home of an npc that does not have a home.");
                    }
                }

                break;
            case "play_sound":
                GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(eventData.eventParams[0]);
                break;
            case "sexnpc":
                {
                    NPC nPCByUniqueId6 = npcManager.GetNPCByUniqueId(activeChatWindow.SpeakerFactory.NPCUniqueId);
                    if (nPCByUniqueId6 != null)
                    {
                        varTable.SetValue("num_dates", varTable.GetValue("num_dates") + 1);
                        projectMan.StartDate(nPCByUniqueId6.HomeLocationId, nPCByUniqueId6);
                    }

                    break;
                }
            case "feed":
            case "follow":
            case "feed_link":
                {
                    // Parameters 0 and 1 are filled in from the variable table. If parameter 2 is
                    // not 1, parameter 3 is a factor applied to the player's fame: fame 2000 and
                    // "0.5" give 1000. If parameter 2 is 1, parameter 3 is used unchanged.
                    // Parameter 4 is an int. Parameters 5 to 9 are optional: a follower flag, a
                    // link, and three further strings.
                    string text4 = varTable.FillInString(eventData.eventParams[0]);
                    string text5 = varTable.FillInString(eventData.eventParams[1]);
                    int result3 = 0;
                    int.TryParse(eventData.eventParams[2], out result3);
                    double result4 = 0.0;
                    double.TryParse(eventData.eventParams[3], out result4);
                    if (result3 != 1)
                    {
                        result4 = (double)GameManager.Instance.GetGtComponent<FameManager>().PlayerFame * result4;
                    }

                    int result5 = 0;
                    int.TryParse(eventData.eventParams[4], out result5);
                    bool makeFollower = false;
                    if (eventData.eventParams.Count >= 6)
                    {
                        bool.TryParse(eventData.eventParams[5], out makeFollower);
                    }

                    string text6 = string.Empty;
                    if (eventData.eventParams.Count >= 7)
                    {
                        text6 = eventData.eventParams[6];
                        // Restores the colon in a link written as "http//..." or "https//...".
                        // Only one scheme is repaired: "http//" is checked first.
                        int num9 = text6.IndexOf("http//");
                        if (num9 >= 0)
                        {
                            text6 = text6.Replace("http//", "http://");
                        }
                        else
                        {
                            int num10 = text6.IndexOf("https//");
                            if (num10 >= 0)
                            {
                                text6 = text6.Replace("https//", "https://");
                            }
                        }
                    }

                    string text7 = string.Empty;
                    if (eventData.eventParams.Count >= 8)
                    {
                        text7 = eventData.eventParams[7];
                    }

                    string secondaryPostId = string.Empty;
                    if (eventData.eventParams.Count >= 9)
                    {
                        secondaryPostId = eventData.eventParams[8];
                    }

                    string triggerPostId = string.Empty;
                    if (eventData.eventParams.Count >= 10)
                    {
                        triggerPostId = eventData.eventParams[9];
                    }

                    SocialNetwork gtComponent3 = GameManager.Instance.GetGtComponent<SocialNetwork>();
                    if (gtComponent3 != null)
                    {
                        gtComponent3.MakeNPCPost(text4, text5, result5, result4, eventData.eventType.ToLower() == "follow", makeFollower, text6, text7, secondaryPostId, triggerPostId);
                    }

                    break;
                }
            case "feed_video":
                {
                    SocialNetwork gtComponent3 = GameManager.Instance.GetGtComponent<SocialNetwork>();
                    if (gtComponent3 != null)
                    {
                        if (eventData.eventParams.Count < 1)
                        {
                            gtLogger.LogError("QuestManager", "feed_video call has no eventParams.");
                            break;
                        }

                        VideoPostData videoPost = gtComponent3.GetVideoPost(eventData.eventParams[0]);
                        if (videoPost != null)
                        {
                            gtComponent3.MakeVideoPost(videoPost);
                            break;
                        }

                        gtLogger.LogError("QuestManager", "Video with id: " + eventData.eventParams[0] + "not found. Post not created.");
                    }
                    else
                    {
                        gtLogger.LogError("QuestManager", "No Social Network found. Post not created.");
                    }

                    break;
                }
            case "swipe_prompt_left":
                ShowSwipeGuide(SwipeGuide.Direction.Left);
                break;
            case "swipe_prompt_right":
                ShowSwipeGuide(SwipeGuide.Direction.Right);
                break;
            case "dont_come_back":
                if (activeChatWindow != null)
                {
                    // Setting the chat's `Type` to "none" is the whole effect of this event.
                    activeChatWindow.Type = "none";
                }

                break;
            case "open_selfie":
                varTable.SetString("open_selfie_fame", eventData.eventParams[0]);
                break;
            case "show_top_hud":
                {
                    UIManager gtComponent3 = GameManager.Instance.GetGtComponent<UIManager>();
                    if ((bool)gtComponent3)
                    {
                        gtComponent3.ToggleTopHud(true);
                    }

                    // Each HUD flag is also written to the variable table, so the flag stays set
                    // even when no `UIManager` exists.
                    varTable.SetValue("show_top_hud", 1);
                    break;
                }
            case "show_bot_hud":
                {
                    UIManager gtComponent3 = GameManager.Instance.GetGtComponent<UIManager>();
                    if ((bool)gtComponent3)
                    {
                        gtComponent3.ToggleBottomHud(true);
                    }

                    varTable.SetValue("show_bot_hud", 1);
                    break;
                }
            case "show_follow_hud":
                {
                    UIManager gtComponent3 = GameManager.Instance.GetGtComponent<UIManager>();
                    if ((bool)gtComponent3)
                    {
                        gtComponent3.ToggleFollowersHud(true);
                    }

                    varTable.SetValue("show_follow_hud", 1);
                    break;
                }
            case "feed_pet":
                GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler.FeedPet(eventData.eventParams[0]);
                break;
            case "travel_service_subscribe":
                {
                    // A "trial" subscription logs no currency sink. Otherwise parameter 1 is
                    // logged as a gem ("hc") sink; if it fails to parse, 0 is logged and a warning
                    // is written.
                    bool flag = eventData.eventParams[0] == "trial";
                    int result2 = 0;
                    if (!flag)
                    {
                        if (!int.TryParse(eventData.eventParams[1], out result2))
                        {
                            gtLogger.LogWarning("Unable to parse the amount of gems payed to subscribe to the travel service. Analytics will not be accurate.");
                        }

                        GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(result2, "hc", "Travel_Subscription", "Travel_Subscription");
                    }

                    player.TravelServiceSubscribe(flag);
                    break;
                }
            case "prompt":
                if (eventData.eventParams[0] == "rating")
                {
                    // The store name is chosen by build type and stored as "store_name". The rate
                    // text is filled in from the variable table and then formatted with the store
                    // name. The app version is recorded as "currentRatingVersion". Only "ok" opens
                    // the store page.
                    string text = (!AJavaTools.Properties.IsBuildGoogle()) ? "Amazon Appstore" : "Play Store";
                    if (varTable != null)
                    {
                        varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
                    }

                    ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
                    string randomItem = listManager.GetRandomItem(gtHelpers.Hash("popup_text:rate_title"));
                    string text2 = listManager.GetRandomItem(gtHelpers.Hash("popup_text:rate"));
                    varTable.SetString("store_name", text);
                    text2 = varTable.FillInString(text2);
                    PopupManager gtComponent2 = GameManager.Instance.GetGtComponent<PopupManager>();
                    if (gtComponent2 != null)
                    {
                        gtComponent2.PopupAlert(randomItem, string.Format(text2, text), "ok", "later", delegate
                        {
                            gtGameManager.Instance.OpenAppStorePage();
                        }, null, "popup_generic");
                    }
                }
                else if (eventData.eventParams[0] == "greenlantern")
                {
                    PopupManager gtComponent3 = GameManager.Instance.GetGtComponent<PopupManager>();
                    gtRemoteConstantsManager remoteConstantManager = GameManager.Instance.GetGtComponent<NetworkManager>().RemoteConstantManager;
                    if (gtComponent3 != null && remoteConstantManager != null)
                    {
                        gtComponent3.PopupGreenLantern(remoteConstantManager.Get("gl_popup_title", "Apps For Earth"), remoteConstantManager.Get("gl_popup_body", "Reach level 6 to access exclusive Apps For Earth content and events for a limited time!"));
                    }
                }

                break;
            case "play_video":
                gtFileManager.PlayMovieFile(eventData.eventParams[0], FullScreenMovieControlMode.Hidden);
                break;
            case "facebook_login":
                // The login popup is skipped if the player is logged in now or if
                // "FacebookLoggedIn" has ever been set to a nonzero value.
                if (GameManager.Instance.GetGtComponent<FacebookManager>().IsLoggedIn() || varTable.GetValue("FacebookLoggedIn") != 0)
                {
                    gtLogger.Log("quests", "Skipping bringing up facebook login popup because user is logged in already or has logged in previously.");
                }
                else
                {
                    GameManager.Instance.GetGtComponent<PopupManager>().PopupFacebookLogin();
                }

                break;
            case "award_giftbox":
                // The kill switch can disable giftbox rewards. Parameter 0 is the gift id and
                // parameter 1 the amount, which is 0 if it fails to parse.
                if (!KillSwitchManager.IsKilled("gacha"))
                {
                    string giftId = eventData.eventParams[0];
                    int result = 0;
                    int.TryParse(eventData.eventParams[1], out result);
                    GameManager.Instance.GetGtComponent<RewardManager>().GenerateReward(Camera.main.transform.position, gtHelpers.Hash("giftbox"), result, giftId);
                }

                break;
            case "log_tutorial_event":
                {
                    // Analytics events use parameter 0 both as the event name and as the id field.
                    // The mission events also copy it into "tier" and add player data; only the
                    // fail event passes parameter 1 to `LogEvent`.
                    Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
                    AnalyticsManager gtComponent6 = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    dictionary2["tid"] = eventData.eventParams[0];
                    dictionary2["ab_group"] = PlayerPrefs.GetInt("ab_group");
                    dictionary2["tig"] = GameManager.Instance.GetSessionTime();
                    dictionary2["ttig"] = GameManager.Instance.GetTotalTimeInGame();
                    gtComponent6.LogEvent(eventData.eventParams[0], "PROG", "TUTORIAL_STEP_COMPLETED", null, player.Data.CurrentLevel, 0, dictionary2);
                    break;
                }
            case "log_mission_start_event":
                {
                    Dictionary<string, object> dictionary3 = new Dictionary<string, object>();
                    AnalyticsManager gtComponent7 = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    gtComponent7.AddPlayerData(dictionary3);
                    dictionary3["mid"] = eventData.eventParams[0];
                    dictionary3["tier"] = eventData.eventParams[0];
                    dictionary3["mt"] = "Quest";
                    gtComponent7.LogEvent(eventData.eventParams[0], "PROG", "MISSION_STARTED", null, player.Data.CurrentLevel, 0, dictionary3);
                    break;
                }
            case "log_mission_complete_event":
                {
                    Dictionary<string, object> dictionary4 = new Dictionary<string, object>();
                    AnalyticsManager gtComponent8 = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    gtComponent8.AddPlayerData(dictionary4);
                    dictionary4["mid"] = eventData.eventParams[0];
                    dictionary4["tier"] = eventData.eventParams[0];
                    dictionary4["mt"] = "Quest";
                    gtComponent8.LogEvent(eventData.eventParams[0], "PROG", "MISSION_COMPLETED", null, player.Data.CurrentLevel, 0, dictionary4);
                    break;
                }
            case "log_mission_return_event":
                {
                    Dictionary<string, object> dictionary5 = new Dictionary<string, object>();
                    AnalyticsManager gtComponent9 = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    gtComponent9.AddPlayerData(dictionary5);
                    dictionary5["mid"] = eventData.eventParams[0];
                    dictionary5["tier"] = eventData.eventParams[0];
                    dictionary5["mt"] = "Quest";
                    gtComponent9.LogEvent(eventData.eventParams[0], "PROG", "MISSION_RETURN", null, player.Data.CurrentLevel, 0, dictionary5);
                    break;
                }
            case "log_mission_fail_event":
                {
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    AnalyticsManager gtComponent2 = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                    gtComponent2.AddPlayerData(dictionary);
                    dictionary["mid"] = eventData.eventParams[0];
                    dictionary["tier"] = eventData.eventParams[0];
                    dictionary["mt"] = "Quest";
                    gtComponent2.LogEvent(eventData.eventParams[0], "PROG", "MISSION_FAILED", eventData.eventParams[1], player.Data.CurrentLevel, 0, dictionary);
                    break;
                }
            case "log_home_purchased":
                {
                    // Logs the purchase as a cash ("sc") or gem ("hc") sink; any other currency
                    // logs nothing. Every home except "bedroom_own" sets "first_home_purchase".
                    string name = eventData.eventParams[0];
                    int cost = 0;
                    int.TryParse(eventData.eventParams[1], out cost);
                    string priceCoin = eventData.eventParams[2];
                    if (priceCoin == "cash")
                    {
                        GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(cost, "sc", name, "House");
                    }
                    else if (priceCoin == "gems")
                    {
                        GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(cost, "hc", name, "House");
                    }

                    if ((bool)varTable && name != "bedroom_own")
                    {
                        varTable.SetValue("first_home_purchase", 1);
                    }
                    break;
                }
            case "set_xvar":
                {
                    string name = eventData.eventParams[0];
                    string value = eventData.eventParams[1];
                    CrossoverManager crossoverManager = GameManager.Instance.GetGtComponent<CrossoverManager>();
                    if (crossoverManager != null)
                    {
                        crossoverManager.SetVar(name, value);
                    }

                    break;
                }
            case "party_call_done":
                GameManager.Instance.GetGtComponent<PartyManager>().CompletePartyCall(eventData.eventParams[0]);
                break;
        }
    }

    private void SaveCallback()
    {
        gtLogger.LogWarningOnce("QuestSystem", "Empty save callback. Implement this function!");
    }

    /// <summary>
    /// Null quests are ignored. Some goals are credited at once: a "pass_npc" goal whose NPC
    /// already has less fame than the player, and a "join_group" goal while the player is in a
    /// group. NPC ids starting with "rival" are reported as plain "rival".
    /// </summary>
    public void QuestStarted(ActiveQuest quest)
    {
        if (quest == null)
        {
            return;
        }

        for (int i = 0; i < quest.linkedQuest.questGoals.Count; i++)
        {
            if (quest.linkedQuest.questGoals[i].goalCategory == "pass_npc")
            {
                double playerFame = GameManager.Instance.GetGtComponent<FameManager>().PlayerFame;
                NPC nPCByUniqueId = npcManager.GetNPCByUniqueId(quest.linkedQuest.questGoals[i].hashData[0]);
                if (nPCByUniqueId != null && nPCByUniqueId.Fame < playerFame)
                {
                    string text = nPCByUniqueId.UniqueId;
                    if (text.StartsWith("rival"))
                    {
                        text = "rival";
                    }

                    Data.GoalProgressCheck(gtHelpers.Hash("pass_npc"), gtHelpers.Hash(text));
                }
            }
            else if (quest.linkedQuest.questGoals[i].goalCategory == "join_group")
            {
                if (GameManager.Instance.GetGtComponent<GroupManager>().JoinedGroup != null)
                {
                    Data.GoalProgressCheck(gtHelpers.Hash("join_group"));
                }
            }
        }

        // A low-priority quest becomes current only when there is no current quest. Any other
        // quest always takes over the tray preview.
        if (!quest.linkedQuest.lowPriority || currentQuest == null)
        {
            currentQuest = quest;
            UpdateQuestNotificationUI(currentQuest);
        }

        GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
    }

    /// <summary>
    /// Clears the notification suspension after updating the tray, so later previews from
    /// `AddCurrentQuestGoalPreview` are no longer held back.
    /// </summary>
    private void QuestGoalCompleted(ActiveQuest goalQuest, ActiveGoal goal)
    {
        gtCrittercism.LeaveBreadcrumb("Goal Complete");
        UpdateQuestNotificationUI(goalQuest, goal);
        GoalNotification.NotifSuspended = false;
        GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
    }

    private void QuestGoalProgressed(ActiveQuest quest, ActiveGoal goal)
    {
        UpdateQuestNotificationUI(quest);
    }

    private void QuestGoalReset(ActiveQuest goalQuest, ActiveGoal goal)
    {
        UpdateQuestNotificationUI(goalQuest, goal);
    }

    /// <summary>
    /// The quest is always queued. The popup is shown now only in a non-UI scene outside a scene
    /// change; in other cases a later fade-in shows it from the pending list.
    /// </summary>
    private void QuestCompleted(ActiveQuest quest)
    {
        pendingCompleteQuests.Add(quest);
        SceneManager gtComponent = GameManager.Instance.GetGtComponent<SceneManager>();
        if (gtLocation.CurrentLocation != null && !gtLocation.CurrentLocation.Data.isUIScreen && !gtComponent.IsChangingScenes)
        {
            ShowQuestCompletePopup(quest);
            GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
        }
    }

    private void QuestCollected(ActiveQuest quest)
    {
        // When the current quest leaves, the last active quest takes over, or the second-to-last
        // if the leaving quest is last. With 3 quests and the leaving one at index 2, index 1
        // becomes current. With fewer than 2 active quests, `currentQuest` keeps its value and the
        // tray is only refreshed.
        if (currentQuest == quest)
        {
            int count = Data.GetActiveQuests().Count;
            if (count >= 2)
            {
                int num = count - 1;
                if (Data.GetActiveQuests()[num] == quest)
                {
                    num--;
                }

                currentQuest = Data.GetActiveQuests()[num];
                UpdateQuestNotificationUI(currentQuest);
            }
            else
            {
                UpdateQuestNotificationUI(currentQuest);
            }
        }
    }

    private void QuestFailed(ActiveQuest quest)
    {
        // Same replacement rule as `QuestCollected`, except that with fewer than 2 active quests
        // the current quest is cleared and every goal preview is removed.
        if (currentQuest == quest)
        {
            int count = Data.GetActiveQuests().Count;
            if (count >= 2)
            {
                int num = count - 1;
                if (Data.GetActiveQuests()[num] == quest)
                {
                    num--;
                }

                currentQuest = Data.GetActiveQuests()[num];
                UpdateQuestNotificationUI(currentQuest);
            }
            else
            {
                currentQuest = null;
                UpdateQuestNotificationUI(null);
            }
        }
    }

    /// <summary>
    /// Loads the stored data when its metadata version is 1 or 2, then rebuilds a fresh save file
    /// from memory. Loading must come first, because `CreateSaveData` copies the active quests and
    /// delayed projects that `LoadInData` restores. The save hook is registered last.
    /// </summary>
    private void SaveDataSetup()
    {
        SaveGameManager gtComponent = GameManager.Instance.GetGtComponent<SaveGameManager>();
        object saveData = gtComponent.GetSaveData("QuestManager");
        if (saveData != null)
        {
            SaveMetaData saveMetaData = new SaveMetaData((Dictionary<string, object>)((Dictionary<string, object>)saveData)["META"]);
            if (saveMetaData.Version == 1 || saveMetaData.Version == 2)
            {
                LoadInData((Dictionary<string, object>)saveData);
            }
        }

        StackTrace stackTrace = new StackTrace();
        gtCrittercism.LeaveBreadcrumb("QuestManager->SaveDataSetup is called by " + stackTrace.GetFrame(1).GetMethod().Name);
        CreateSaveData();
        gtComponent.OnGameSaveHighestTriggered += OnSaveTriggered;
    }

    private void LoadInData(Dictionary<string, object> loadedData)
    {
        // Restores quests as identifiers, extra data, start times and goal states. No goal
        // definitions are restored here. A quest whose "ActiveGoals" entry is missing or not a
        // list is dropped. "StartTime" must be stored as a long before the uint cast. Optional
        // keys absent from older saves are skipped.
        List<object> list = loadedData["ActiveQuests"] as List<object>;
        List<ActiveQuest> list2 = new List<ActiveQuest>();
        delayedProjects.Clear();
        if (loadedData.ContainsKey("paidrandomchat"))
        {
            callChatPaid = (bool)loadedData["paidrandomchat"];
        }

        for (int i = 0; i < list.Count; i++)
        {
            Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
            if (dictionary == null)
            {
                continue;
            }

            ActiveQuest activeQuest = new ActiveQuest
            {
                questIdentifier = (string)dictionary["IdHash"],
                extraData = (string)dictionary["ExtraData"],
                startTime = (uint)(long)dictionary["StartTime"],
                goalsComplete = (bool)dictionary["GoalsComplete"]
            };
            if (dictionary.ContainsKey("ExtraNumData"))
            {
                activeQuest.extraNumData = Convert.ToInt32(dictionary["ExtraNumData"]);
            }

            if (dictionary.ContainsKey("ExtraData2"))
            {
                activeQuest.extraData2 = Convert.ToString(dictionary["ExtraData2"]);
            }

            List<object> list3 = dictionary["ActiveGoals"] as List<object>;
            if (list3 == null)
            {
                continue;
            }

            for (int j = 0; j < list3.Count; j++)
            {
                Dictionary<string, object> dictionary2 = list3[j] as Dictionary<string, object>;
                if (dictionary2 != null)
                {
                    ActiveGoal activeGoal = new ActiveGoal
                    {
                        currentStatus = (GoalStatus)Convert.ToInt32(dictionary2["GoalStatus"]),
                        progressCount = Convert.ToInt32(dictionary2["GoalProgress"])
                    };
                    if (dictionary2.ContainsKey("GoalExtraData"))
                    {
                        activeGoal.extraData = Convert.ToString(dictionary2["GoalExtraData"]);
                    }

                    activeQuest.activeGoals.Add(activeGoal);
                }
            }

            list2.Add(activeQuest);
        }

        // The quest list replaces the model's active quests before delayed projects load. Keys
        // missing from older saves default sensibly: the toll starts unpaid, and the first loaded
        // quest becomes current.
        Data.SetActiveQuests(list2);
        List<object> list4 = loadedData["DelayedProjects"] as List<object>;
        for (int k = 0; k < list4.Count; k++)
        {
            Dictionary<string, object> dictionary3 = list4[k] as Dictionary<string, object>;
            if (dictionary3 != null)
            {
                DelayedProject delayedProject = new DelayedProject
                {
                    delayedProjectId = Convert.ToString(dictionary3["DelayedProjectName"]),
                    nextCallTime = Convert.ToUInt32(dictionary3["DelayedProjectNextTime"]),
                    shownAtLeastOnce = Convert.ToBoolean(dictionary3["DelayedProjectShown"])
                };
                if (dictionary3.ContainsKey("DelayedProjectToll"))
                {
                    delayedProject.paidToll = Convert.ToBoolean(dictionary3["DelayedProjectToll"]);
                }
                else
                {
                    delayedProject.paidToll = false;
                }

                delayedProjects.Add(delayedProject);
            }
        }

        if (list2.Count > 0)
        {
            currentQuest = list2[0];
        }

        if (loadedData.ContainsKey("swipe_prompt_start"))
        {
            savedStartDir = (SwipeGuide.Direction)Convert.ToInt32(loadedData["swipe_prompt_start"]);
        }
    }

    private void CreateSaveData()
    {
        // Starts a version-2 save with empty lists and the paid-chat flag. The in-memory quests
        // and delayed projects are then added one at a time, so the save always mirrors memory at
        // this point.
        saveData = new SaveFile(new SaveMetaData("QuestManager", 2));
        saveData.AddToSave("ActiveQuests", new List<Dictionary<string, object>>());
        saveData.AddToSave("CompletedQuests", new List<Dictionary<string, object>>());
        saveData.AddToSave("DelayedProjects", new List<Dictionary<string, object>>());
        saveData.AddToSave("paidrandomchat", callChatPaid);
        List<ActiveQuest> activeQuests = Data.GetActiveQuests();
        if (activeQuests != null && activeQuests.Count > 0)
        {
            for (int i = 0; i < activeQuests.Count; i++)
            {
                AddQuestToSave(activeQuests[i]);
            }
        }

        for (int j = 0; j < delayedProjects.Count; j++)
        {
            AddDelayedProjectToSave(delayedProjects[j]);
        }
    }

    /// <summary>
    /// Goals are stored by position with only status, progress and extra data. Reloading depends on
    /// each quest's goals keeping the same order.
    /// </summary>
    private Dictionary<string, object> QuestToDictionary(ActiveQuest quest)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("IdHash", quest.questIdentifier);
        dictionary.Add("ExtraData", quest.extraData);
        dictionary.Add("ExtraData2", quest.extraData2);
        dictionary.Add("ExtraNumData", quest.extraNumData);
        dictionary.Add("StartTime", quest.startTime);
        dictionary.Add("GoalsComplete", quest.goalsComplete);
        List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
        for (int i = 0; i < quest.activeGoals.Count; i++)
        {
            Dictionary<string, object> dictionary2 = new Dictionary<string, object>();
            dictionary2.Add("GoalStatus", (int)quest.activeGoals[i].currentStatus);
            dictionary2.Add("GoalProgress", quest.activeGoals[i].progressCount);
            dictionary2.Add("GoalExtraData", quest.activeGoals[i].extraData);
            list.Add(dictionary2);
        }

        dictionary.Add("ActiveGoals", list);
        return dictionary;
    }

    private Dictionary<string, object> DelayProjectToDictionary(DelayedProject project)
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("DelayedProjectName", project.delayedProjectId);
        dictionary.Add("DelayedProjectNextTime", project.nextCallTime);
        dictionary.Add("DelayedProjectShown", project.shownAtLeastOnce);
        dictionary.Add("DelayedProjectToll", project.paidToll);
        return dictionary;
    }

    /// <summary>
    /// Every save helper reads a list, changes it and writes it back under the same key. The remove
    /// and update helpers touch only the first entry whose id matches.
    /// </summary>
    public void AddQuestToSave(ActiveQuest quest)
    {
        Dictionary<string, object> value = QuestToDictionary(quest);
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
        list.Add(value);
        saveData.UpdateInSave("ActiveQuests", list, false);
    }

    private void RemoveQuestFromSave(ActiveQuest quest)
    {
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
        for (int i = 0; i < list.Count; i++)
        {
            if ((string)list[i]["IdHash"] == quest.questIdentifier)
            {
                list.RemoveAt(i);
                break;
            }
        }

        saveData.UpdateInSave("ActiveQuests", list, false);
    }

    private void UpdateQuestInSave(ActiveQuest quest)
    {
        Dictionary<string, object> value = QuestToDictionary(quest);
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveQuests");
        for (int i = 0; i < list.Count; i++)
        {
            if ((string)list[i]["IdHash"] == quest.questIdentifier)
            {
                list[i] = value;
                break;
            }
        }

        saveData.UpdateInSave("ActiveQuests", list, false);
    }

    private void AddDelayedProjectToSave(DelayedProject proj)
    {
        Dictionary<string, object> value = DelayProjectToDictionary(proj);
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
        list.Add(value);
        saveData.UpdateInSave("DelayedProjects", list, false);
    }

    private void RemoveDelayedProjectFromSave(DelayedProject proj)
    {
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
        for (int i = 0; i < list.Count; i++)
        {
            if ((string)list[i]["DelayedProjectName"] == proj.delayedProjectId)
            {
                list.RemoveAt(i);
                break;
            }
        }

        saveData.UpdateInSave("DelayedProjects", list, false);
    }

    private void UpdateDelayedProjectInSave(DelayedProject proj)
    {
        Dictionary<string, object> value = DelayProjectToDictionary(proj);
        List<Dictionary<string, object>> list = (List<Dictionary<string, object>>)saveData.GetFromSave("DelayedProjects");
        for (int i = 0; i < list.Count; i++)
        {
            if ((string)list[i]["DelayedProjectName"] == proj.delayedProjectId)
            {
                list[i] = value;
                break;
            }
        }

        saveData.UpdateInSave("DelayedProjects", list, false);
    }

    /// <summary>
    /// `Dirty` is read before `DoFinalize`, so the save manager receives the flag as it stood
    /// before finalizing. If there is no save file or finalizing fails, a warning is logged and
    /// false is returned.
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

        gtLogger.LogWarning("QuestManager","Failed to finalize save data!");
        return false;
    }

    /// <summary>
    /// One scheduled project call. `nextCallTime` is in Unix seconds, `shownAtLeastOnce` is set
    /// when a call opens, and `paidToll` makes later calls open with no delay and lets
    /// `AddProjectDelayCallTime` move the time.
    /// </summary>
    public class DelayedProject
    {
        public uint nextCallTime;
        public bool shownAtLeastOnce;
        public bool paidToll;
        public string delayedProjectId = string.Empty;
    }
}
