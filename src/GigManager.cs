using System;
using UnityEngine;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Web;
using pellaNo.GameSystems;
using pellaNo.Objects;

public class GigManager: gtComponent
{
    #region salts
    private const string SaltGigCreate = "SALT_GIG_CREATE_PLACEHOLDER";
    private const string SaltGigJoin = "SALT_GIG_JOIN_PLACEHOLDER";
    private const string SaltGigGet = "SALT_GIG_GET_PLACEHOLDER";
    private const string SaltGigClaimTask = "SALT_GIG_CLAIM_TASK_PLACEHOLDER";
    private const string SaltGigCompleteTask = "SALT_GIG_COMPLETE_TASK_PLACEHOLDER";
    #endregion //salts

    #region save data
    private const int currentSaveVersion = 1;
    private const string META_KEY = "GigManager";
    #endregion //save data

    #region config stuff
    private const int MAX_MEMBERS = 3;
    private const int COOLDOWN = 86400;
    #endregion //config stuff

    #region delegates
    public delegate void GetGigInfoResponse(Dictionary<string, object> gigInfo);
    public delegate void ServerCallResponse(bool succeeded);
    public delegate void DebugServerFail(gtResponse response, bool debugFail);
    #endregion //delegates

    #region private variables
    private SaveFile saveData;
    private GroupGig activeGroupGig;
    private bool inProjectScene;
    private bool projectPendingEnd;
    private const int GET_GIG_INFO_TIMER = 5;
    /// <summary>
    /// int.MaxValue means "no poll scheduled"; TryUpdateGigFromServer sets a real time, EndGroupGig
    /// resets it.
    /// </summary>
    private int lastGetGigInfo = int.MaxValue;
    private int nextGigAvaiableAt;
    private int uncollectedRewards;
    private Dictionary<string, object> pendingCompletes;
    private bool failServerCalls;
    #endregion //private variables

    #region properties
    public GroupGig ActiveGroupGig { get { return activeGroupGig; } }

    public bool InProjectScene { get { return inProjectScene; } }
    #endregion //properties

    #region public functions
    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // setup the delegates for task controls
        TaskManager taskMgr = GameManager.Instance.GetGtComponent<TaskManager>();
        taskMgr.OnGigTaskOptionsOpened += OnTaskOptionsOpened;
        taskMgr.OnGigTaskOptionClicked += OnTaskOptionClicked;
        taskMgr.OnGigTaskOptionCompleted += OnTaskOptionCompleted;

        if (Application.isPlaying)
        {
            // setup the save date
            SetupSaveData();

            // load the save data
            SaveGameManager saveMgr = GameManager.Instance.GetGtComponent<SaveGameManager>();
            Dictionary<string, object> savedData = (Dictionary<string, object>)saveMgr.GetSaveData(META_KEY);
            if (savedData != null)
            {
                LoadSavedData(savedData);
                // Writes the restored state back into saveData, which SetupSaveData just reset to
                // defaults.
                UpdateSaveData();
            }

            // register a save delegate function
            saveMgr.OnGameSaveHighestTriggered += OnSaveTriggered;
        }
    }

    protected override void OnUpdate()
    {
        // updates the gig info every X seconds or when a popup has closed (when the update is triggered)
        if (lastGetGigInfo < gtTime.SecondsSince1970())
        {
            // Parking the timer at int.MaxValue stops OnUpdate from sending again until a reply
            // re-arms it, so at most one poll is in flight from this loop.
            lastGetGigInfo = int.MaxValue;
            SendGetGigInfo();
        }
    }

    private void OnDestroy()
    {
        base.OnDestroy();

        SaveGameManager saveMgr = GameManager.Instance.GetGtComponent<SaveGameManager>();

        // always ensure we remove our save delegate
        if (saveMgr != null)
            saveMgr.OnGameSaveHighestTriggered -= OnSaveTriggered;
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        inProjectScene = false;

        if (activeGroupGig == null)
            return;

        // check if we are currently in a project scene
        ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
        ProjectManager.ProjectInstance projInstance = null;
        if (sceneData != null)
            projInstance = projMgr.GetProjectInstance(sceneData);

        // check if this is an active gig project (just to be sure)
        if (projInstance != null && projInstance.ProjectDefinition.Name == activeGroupGig.ProjectName)
        {
            inProjectScene = true;

            // place any members
            for (int i = 0; i < activeGroupGig.Members.Count; i++)
            {
                // The local player is skipped; PlaceCharacter also refuses the player.
                if (activeGroupGig.Members[i] == GameManager.Instance.GetGtComponent<Player>().PlayerId)
                    continue;

                PlaceCharacter(activeGroupGig.Members[i]);
            }

            // reflect the task objects to the gigs saved state
            TaskManager taskMgr = GameManager.Instance.GetGtComponent<TaskManager>();
            // Completed options are marked on the buttons before the active tasks are switched on
            // below.
            for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
            {
                if (activeGroupGig.AssignedTasks[i].Complete)
                {
                    GigTask gigTask = taskMgr.GetGigTask(activeGroupGig.AssignedTasks[i].TaskId);
                    gigTask.SetTaskOptionComplete(activeGroupGig.AssignedTasks[i].OptionIndex);
                }
            }

            // activate the active tasks
            GameManager.Instance.GetGtComponent<TaskManager>().SetGigTasksActive(activeGroupGig.ActiveTasks);
        }
    }

    public bool CanStartNewGig()
    {
        // cannot start a new gig
        if (activeGroupGig != null)
        {
            ShowWhoopsPopup("You're already on a group gig!");
            return false;
        }

        // the group needs to wait for a bit before they can start another gig
        if (nextGigAvaiableAt > gtTime.SecondsSince1970())
        {
            ShowTimerLeftPopup();
            return false;
        }

        return true;
    }

    public bool StartGroupGig(string groupId, string projectName, ServerCallResponse serverCallResponse = null)
    {
        if (!CanStartNewGig())
            return false;

        ProjectManager.ProjectDefinition projDefinition = GetProjectDefinition(projectName);
        if (projDefinition == null)
            return false;

        // now that the user has at least started the gig, we create a new active gig
        activeGroupGig = new GroupGig();

        SendGroupGigStarted(groupId, projDefinition, serverCallResponse);

        return true;
    }

    public bool JoinGroupGig(string gigId, ServerCallResponse serverCallResponse = null)
    {
        if (!CanStartNewGig())
        {
            return false;
        }

        // now that the user has at least started the gig, we create a new active gig
        activeGroupGig = new GroupGig();

        SendJoinGroupGig(gigId, serverCallResponse);

        return true;
    }

    // this function is called locally before a request or we will never start the project :c
    public bool StartActiveGigProject()
    {
        if (activeGroupGig == null)
            return false;

        ProjectManager.ProjectDefinition projDefinition = GetProjectDefinition(activeGroupGig.ProjectName);

        if (projDefinition == null)
            return false;

        // On load the project manager has brought the gig's project back from the save already: not started twice.
        if (GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstance(activeGroupGig.ProjectName) != null)
            return true;

        // start the project on the user's side
        GameManager.Instance.GetGtComponent<ProjectManager>().StartProject(projDefinition, (uint)activeGroupGig.StartTime);

        // now can we immediately update the project info? (in case any of the other member's have completed their tasks)
        // (won't this make a lot of requests? OYEA but thats okay!)
        UpdateProject();

        return true;
    }

    public void TransitionToGroupSpace()
    {
        if (activeGroupGig == null)
            return;

        // were done here, transition to the group's space!
        ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
        SceneManager scnMgr = GameManager.Instance.GetGtComponent<SceneManager>();
        ProjectManager.ProjectInstance projInstance = projMgr.GetProjectInstance(activeGroupGig.ProjectName);

        // transition to the first working scene
        string sceneLocId = projInstance.ProjectDefinition.ProjectScenes[0].SceneName;
        gtLocationData destination = scnMgr.GetLocationDataFromLocationId(sceneLocId);
        if (destination != null)
        {
            scnMgr.StartSceneTransition(destination);
        }
        else
            gtLogger.LogError(META_KEY, "Failed to load the frist project scene ({0}) from location data", sceneLocId);
    }

    // called when the space collects the reward
    public void ProjectRewardCollected(int amount)
    {
        // Paired with the additions in OnTaskOptionCompleted; the value can go negative if
        // collections exceed recorded rewards.
        uncollectedRewards -= amount;
    }

    // called when the project has ended
    public void ProjectEnded()
    {
        // set the project name to "syncing your group... in case anything random pops up while syncing"
        GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_name", "syncing your group...");

        // we don't want this to be called multiple times
        if (projectPendingEnd)
            return;

        projectPendingEnd = true;
        // checkPendingCompletes is true so unconfirmed local completions are settled once the
        // final state arrives.
        SendGetGigInfo(false, true);
    }

    public void EndGroupGig(bool forceEnd = false)
    {
        // ends the gig, saving the state, and schduling the next gig if need be
        if (forceEnd)
            nextGigAvaiableAt = 0;
        else
            nextGigAvaiableAt = (int)gtTime.SecondsSince1970() + COOLDOWN;

        // if the user has any pending tasks that were not send to the server,
        // we will give local versions of the rewards to the player.
        CheckPendingCompletes();

        // set the active gig null
        activeGroupGig = null;
        inProjectScene = false;
        projectPendingEnd = false;
        lastGetGigInfo = int.MaxValue;
        uncollectedRewards = 0;

        UpdateSaveData();
    }
    #endregion //public functions

    #region private functions
    // save any data on save trigger
    private bool OnSaveTriggered(string bucket)
    {
        // setup the save data, save it in the game manager
        if (saveData != null)
        {
            bool dirty = saveData.Dirty;
            // The dirty flag is read before DoFinalize, which may change it.
            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
                return true;
            }

        }

        gtLogger.LogWarning(META_KEY, "Failed to finalize save data!");
        return false;
    }

    // basic setup for the save data
    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(META_KEY, currentSaveVersion));
        pendingCompletes = new Dictionary<string, object>();

        saveData.AddToSave("id", string.Empty);
        saveData.AddToSave("project_name", string.Empty);
        saveData.AddToSave("start_time", 0);
        saveData.AddToSave("next_gig_at", 0);
        saveData.AddToSave("pending_end", false);
        saveData.AddToSave("pending_completes", pendingCompletes);
    }

    // called when we need to update the save data
    // (ended or started a gig, or event updaed the project (when a members has joined))
    private void UpdateSaveData()
    {
        // there is no gig - we don't need these values
        if (activeGroupGig == null)
        {
            saveData.UpdateInSave("id", string.Empty, false);
            saveData.UpdateInSave("project_name", string.Empty, false);
            saveData.UpdateInSave("start_time", 0, false);
            saveData.UpdateInSave("next_gig_at", nextGigAvaiableAt, false);
            saveData.UpdateInSave("pending_end", false, false);
            saveData.UpdateInSave("pending_completes", pendingCompletes, false);
        }
        else        // there is a gig - save all the things
        {
            saveData.UpdateInSave("id", activeGroupGig.GigId, false);
            saveData.UpdateInSave("project_name", activeGroupGig.ProjectName, false);
            saveData.UpdateInSave("start_time", activeGroupGig.StartTime, false);
            saveData.UpdateInSave("next_gig_at", nextGigAvaiableAt, false);
            saveData.UpdateInSave("pending_end", projectPendingEnd, false);
            saveData.UpdateInSave("pending_completes", pendingCompletes, false);
        }
    }

    // loads saved data
    private void LoadSavedData(Dictionary<string, object> loadedData)
    {
        // Data without a META block is ignored, leaving no active gig.
        if (loadedData.ContainsKey("META"))
        {
            SaveMetaData metaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);

            if (metaData.Version == 1 && loadedData.ContainsKey("next_gig_at"))
                nextGigAvaiableAt = System.Convert.ToInt32(loadedData["next_gig_at"]);

            // if the version is 1 and we have a gig id, fire the project back up and
            // load the gigs info
            if (metaData.Version == 1 && loadedData.ContainsKey("id") && !string.IsNullOrEmpty((string)loadedData["id"]))
            {
                activeGroupGig = new GroupGig();
                activeGroupGig.GigId = (string)loadedData["id"];
                activeGroupGig.ProjectName = (string)loadedData["project_name"];
                activeGroupGig.StartTime = System.Convert.ToInt32(loadedData["start_time"]);
                nextGigAvaiableAt = System.Convert.ToInt32(loadedData["next_gig_at"]);
                projectPendingEnd = System.Convert.ToBoolean(loadedData["pending_end"]);

                if (loadedData.ContainsKey("pending_completes"))
                {
                    pendingCompletes = new Dictionary<string, object>(loadedData["pending_completes"] as Dictionary<string, object>);
                }

                // start the project back up!
                StartActiveGigProject();

                // re-request the gigs info in case anything changed from when we left off
                // (_MULTIPLE_PROGRESS_, etc.)
                SendGetGigInfo(true, true, false);
            }
        }
    }

    #region helpers
    // returns the task assigned to this member
    private AssignedTask GetAssignedTask(string member, string taskId)
    {
        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (member == activeGroupGig.AssignedTasks[i].Member && taskId == activeGroupGig.AssignedTasks[i].TaskId)
                return activeGroupGig.AssignedTasks[i];
        }
        return null;
    }

    // returns the firend assigned to this option (taskId and option index)
    private string GetAssignedMember(string taskId, int option)
    {
        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (taskId == activeGroupGig.AssignedTasks[i].TaskId && option == activeGroupGig.AssignedTasks[i].OptionIndex)
                return activeGroupGig.AssignedTasks[i].Member;
        }

        return string.Empty;
    }

    // SocialManager: sets a friends info for the UI text (friend name) and for button text
    private void SetTaskOptionText(string taskId, int optionIndex, string member = "", string optionText = "")
    {
        TaskManager taskMgr = GameManager.Instance.GetGtComponent<TaskManager>();
        GigTask task = taskMgr.GetGigTask(taskId);
        gtTaskOption option = task.Definition.TaskOptions[optionIndex];

        Friend friend = GetFriendInfo(member);
        string memberName = string.Empty;
        if (friend != null)
            memberName = friend.Name;
        else
            memberName = member == GameManager.Instance.GetGtComponent<Player>().PlayerId ? "You" : "Friend";

        task.SetMemberName(option, memberName);
        task.SetTaskOptionText(option, !string.IsNullOrEmpty(optionText) ? optionText : option.Text);
    }

    // SocialManager stuff -- used to place a user's character if they joined mid-gig
    private void PlaceCharacter(string member)
    {
        Friend friendInfo = GetFriendInfo(member, true);
        if (friendInfo != null)
        {
            PlaceCharacter(friendInfo);
        }
    }

    private void PlaceCharacter(Friend friend)
    {
        string playerId = GameManager.Instance.GetGtComponent<Player>().PlayerId;

        // you are not supposed to place yourself in the project scene :3
        if (friend.Id == playerId)
            return;

        ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
        ProjectManager.ProjectDefinition projectDefinition = projMgr.GetProjectDefinition(activeGroupGig.ProjectName) as ProjectManager.ProjectDefinition;

        // we simplify the member into a 1, 2 or 3 based on how many friends we have (because the server doesn't give us any np)
        int user = activeGroupGig.Members.IndexOf(playerId);
        int member = activeGroupGig.Members.IndexOf(friend.Id);
        // Index 2 is left as 2 because the player must then sit at index 0 or 1, leaving it the
        // second friend slot.
        switch (member)
        {
            case 0:
                member = 1;
                break;
            // The case for index 1: if the player is first, this friend is the first friend.
            case 1:
                member = user == 0 ? 1 : 2;
                break;
            default:
                break;
        }

        string npc = "member" + member;
        if (!projectDefinition.NpcList.ContainsKey(npc))
        {
            gtLogger.LogError("gig", "The npc list for gig project \"{0}\" does not contain an entry for {1}", activeGroupGig.ProjectName, npc);
            return;
        }

        // loop through all the scenes, find the scene with the right npc name, then tell the placed character to setup the friends info
        for (int scene = 0; scene < projectDefinition.ProjectScenes.Count; scene++)
        {
            ProjectManager.ProjScene sceneInfo = projectDefinition.ProjectScenes[scene] as ProjectManager.ProjScene;
            // Only the scene currently loaded is searched, so a member whose marker is in another
            // project scene is not placed.
            if (sceneInfo.SceneName != gtLocation.CurrentLocation.Data.UniqueId)
                continue;

            foreach (var npcKeyVal in sceneInfo.Npcs)
            {
                if (npc == npcKeyVal.Value)
                {
                    PlacedCharacter.FindAndPlaceGigCharacter(friend, npcKeyVal.Key);
                    return;
                }
            }
        }

        gtLogger.LogWarning("gig", "Could not find any marker to place a member on :(");
    }

    // returns a friend based on id
    private Friend GetFriendInfo(string member, bool placeCharacter = false)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        // The player's own record is returned, never stored in FriendInfos.
        if (member == player.PlayerId)
        {
            return player.FriendRecord;
        }

        // check the active gigs friends for a friend
        for (int i = 0; i < activeGroupGig.FriendInfos.Count; i++)
        {
            if (member == activeGroupGig.FriendInfos[i].Id)
                return activeGroupGig.FriendInfos[i];
        }

        // check the social manager's friends for a friend
        SocialManager socialMgr = GameManager.Instance.GetGtComponent<SocialManager>();
        Friend friend = socialMgr.GetFriend(member);
        if (friend != null)
        {
            SetFriendInfo(friend);
            return friend;
        }

        // grab the friends info from the server
        if (placeCharacter)
        {
            SocialManager.OnFriendFromServer placeMemberOnJoin = (Friend frnd, object data) =>
            {
                SetFriendInfo(frnd);
                PlaceCharacter(frnd);
            };
            socialMgr.GetFriendFromServer(member, placeMemberOnJoin);
        }
        else
        {
            socialMgr.GetFriendFromServer(member, SetFriendInfo);
        }

        return null;
    }

    // sets the info or updates it for a friend in this project instance
    private void SetFriendInfo(Friend friend, object data = null)
    {
        // Friend entries are unique by id: an existing entry is replaced, else the friend is
        // appended.
        for (int i = 0; i < activeGroupGig.FriendInfos.Count; i++)
        {
            if (friend.Id == activeGroupGig.FriendInfos[i].Id)
            {
                activeGroupGig.FriendInfos[i] = friend;
                return;
            }
        }
        activeGroupGig.FriendInfos.Add(friend);
    }
    #endregion //helpers

    #region delegates
    // TaskManager: called right before the options are displayed
    private void OnTaskOptionsOpened(GigTask task)
    {
        // set the text for the task
        for (int i = 0; i < activeGroupGig.AssignedTasks.Count; i++)
        {
            if (task.Definition.TaskId == activeGroupGig.AssignedTasks[i].TaskId)
            {
                SetTaskOptionText(activeGroupGig.AssignedTasks[i].TaskId, activeGroupGig.AssignedTasks[i].OptionIndex
                    , activeGroupGig.AssignedTasks[i].Member);
            }
        }
    }

    // TaskManager: called when an option is selected
    // handles task progression (selecting an active group task, and cannot progress already active tasks)
    private void OnTaskOptionClicked(GigTask task, gtTaskOption taskOption, ServerCallResponse serverCallResponse)
    {
        // The click advances the task only when the option is already assigned to this player;
        // every other path leaves ActuallyProgress false.
        task.ActuallyProgress = false;

        // the synv was not successful
        if (projectPendingEnd)
        {
            serverCallResponse(false);
            return;
        }

        // grab the task options for the task
        Player player = GameManager.Instance.GetGtComponent<Player>();
        int optionIndex = task.Definition.TaskOptions.IndexOf(taskOption);

        // grab info on these tasks
        AssignedTask assignedForMe = GetAssignedTask(player.PlayerId, task.Definition.TaskId);
        string assignedToFriend = GetAssignedMember(task.Definition.TaskId, optionIndex);

        // Matching means this player holds this exact option; holding any option of the task marks
        // it as theirs.
        bool assingmentMatches = assignedForMe != null && assignedForMe.OptionIndex == optionIndex;
        bool activeTask = assignedForMe != null;

        gtLogger.Log("gig", "Player selected option {0}", optionIndex);

        // assignment matches, progress this task (do not send any requests b/c it's already active)
        if (assingmentMatches)
        {
            task.ActuallyProgress = true;
        }
        else if (!string.IsNullOrEmpty(assignedToFriend))
        {
            // fist bump popup thing
            ShowFistBumpPopup();
        }
        else if (activeTask)
        {
            string popupMsg = string.Format("You've already {0} a task! The others are for your krew members!"
                , assignedForMe.Complete ? "completed" : "selected");
            ShowWhoopsPopup(popupMsg);
        }
        else // assign this task as yours
        {
            // immediately set the task text to syncing your group
            SetTaskOptionText(task.Definition.TaskId, optionIndex, string.Empty, "syncing your group...");
            // The claim path returns early; its callback is passed to the request, so the false at
            // the end isn't also sent.
            SendSelectTask(task.Definition.TaskId, optionIndex, serverCallResponse);
            return;
        }

        // make the client move those clicks
        serverCallResponse(false);
        return;
    }

    // TaskManager: called when an option has been completed on the local end
    // this is only called this option was made active by the user (btw everything is synced, all clients will always have
    // the same tasks active, this decides who's button the user can use)
    private void OnTaskOptionCompleted(GigTask task, gtTaskOption taskOption, ServerCallResponse serverCallResponse)
    {
        string taskId = task.Definition.TaskId;
        int optionIndex = task.Definition.TaskOptions.IndexOf(taskOption);
        // projectReward is always 0 here and is passed on unused.
        int projectReward = 0;

        // don't save any duplicate entries
        string key = string.Format("{0};{1}", taskId, optionIndex);
        if (!pendingCompletes.ContainsKey(key))
        {
            Dictionary<string, object> valueRewardsCosts = new Dictionary<string, object>();

            string rewards = string.Empty;
            string costs = string.Empty;

            // save the rewards
            for (int i = 0; i < taskOption.Rewards.Count; i++)
            {
                // Entries are joined as "name=amount;name=amount", e.g. "coins=10;project=5";
                // CheckPendingCompletes splits on ';' and '='.
                rewards += i > 0 ? ";" : string.Empty;
                rewards += string.Format("{0}={1}", taskOption.Rewards[i].Name, taskOption.Rewards[i].Amount);

                // Project rewards enter uncollectedRewards at once so UpdateProject can discount
                // them until the space collects them.
                if (taskOption.Rewards[i].Name == "project")
                {
                    uncollectedRewards += taskOption.Rewards[i].Amount;
                }
            }

            // save the costs (first time task excludes dated task, not costs)
            if (taskOption.TotalClicks == 1)
            {
                for (int i = 0; i < taskOption.FirstTimeCosts.Count; i++)
                {
                    costs += i > 0 ? ";" : string.Empty;
                    costs += string.Format("{0}={1}", taskOption.FirstTimeCosts[i].Name, taskOption.FirstTimeCosts[i].Amount);
                }
            }

            // This loop adds a ';' whenever costs already holds entries, so both cost lists are
            // joined by the same separator.
            for (int i = 0; i < taskOption.PerClickCosts.Count; i++)
            {
                costs += !string.IsNullOrEmpty(costs) ? ";" : string.Empty;
                costs += string.Format("{0}={1}", taskOption.PerClickCosts[i].Name, taskOption.PerClickCosts[i].Amount);
            }

            valueRewardsCosts.Add("rewards", rewards);
            valueRewardsCosts.Add("costs", costs);

            // save the complete data in a pending complete bucket ...
            pendingCompletes.Add(key, valueRewardsCosts); // key = "taskId;optionIndex"

            // save imediately so we can try to give this back to the player later
            GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
        }

        // sets the text to say "syncing your group..."
        SetTaskOptionText(taskId, optionIndex, GameManager.Instance.GetGtComponent<Player>().PlayerId, "syncing your group...");

        SendTaskCompleted(taskId, optionIndex, projectReward, serverCallResponse);
    }
    #endregion //delegates

    #region popups
    // helper to popup the whoops popup
    private void ShowWhoopsPopup(string text)
    {
        PopupManager popProj = GameManager.Instance.GetGtComponent<PopupManager>();

        string title = "Whoops!";
        string cancel = "okay";

        popProj.PopupSimple(title, text, cancel, null);
    }

    // popup for when the user doesn't want to wait two hours for a new gig
    private void ShowTimerLeftPopup()
    {
        PopupManager popProj = GameManager.Instance.GetGtComponent<PopupManager>();

        string title = "Whoops!";
        string cancel = "okay";
        string format = "You can ask for another gig in {0}";

        // Only reached while nextGigAvaiableAt is ahead of the clock, so the difference is
        // positive.
        uint secUntilAvaiable = (uint)nextGigAvaiableAt - gtTime.SecondsSince1970();
        popProj.PopupSimpleTimer(title, cancel, format, secUntilAvaiable, null);
    }

    // popup for completing tasks where someone else is assigned to it
    private void ShowFistBumpPopup()
    {
        PopupManager popProj = GameManager.Instance.GetGtComponent<PopupManager>();

        string title = "Group Gig";
        string sec = "A different member of your krew must complete this task. Let them know you need their help!";

        string pokeText = "send a poke";
        string cancel = "cancel";
        popProj.PopupAlert(title, sec, pokeText, cancel, SendFistBump);
    }

    // function for when the fist bump popup
    private void ShowMemberJoinedPopup(string member)
    {
        PopupManager popProj = GameManager.Instance.GetGtComponent<PopupManager>();
        
        string title = "Project Update";
        string sec = string.Format("{0} has joined your project!", member);
        string conf = "okay";

        popProj.PopupSimple(title, sec, conf, null);
    }

    // helper to popup the giftbox popup
    private void ShowGiftboxPopup()
    {
        PopupManager popProj = GameManager.Instance.GetGtComponent<PopupManager>();

        string title = "Free Giftbox";
        string sec = "You received a giftbox for earning a perfect rating on your group gig! Would you liked to open it now?";
        string confirm = "open now";
        string cancel = "later";

        popProj.PopupAlert(title, sec, confirm, cancel);
    }
    #endregion //popups

    #region helper functions
    // returns the ProjectDefinition of a project with name = projectName if it exists.
    private ProjectManager.ProjectDefinition GetProjectDefinition(string projectName)
    {
        // attempt to start the project ourselves and join them
        ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
        ProjectManager.ProjectDefinition projDefinition = 
            projMgr.GetProjectDefinition(projectName) as ProjectManager.ProjectDefinition;

        // cannot start this project, maybe because they didn't link us the entire content...
        if (projDefinition == null)
        {
            gtLogger.LogError("gig", "There is no project with name \"{0}\" so we cannot start the gig", projectName);
            return null;
        }

        if (!projDefinition.IsCollab())
        {
            gtLogger.LogError("gig", "The project with name \"{0}\" is not a collaborative project.", projectName);
            return null;
        }

        if (projDefinition.ProjectScenes.Count == 0)
        {
            gtLogger.LogError("gig", "The collaborative project with name \"{0}\" has no working scenes.", projectName);
            return null;
        }

        // get the project role
        gtProjectManager.ProjectRole role = projMgr.GetProjectRole(projDefinition.RoleName);
        if (role == null)
        {
            gtLogger.LogError("gig", "Could not find the project role for project with name \"{0}\", role name \"{1}\".",
                projectName, projDefinition.RoleName);
            return null;
        }

        return projDefinition;
    }

    // Updates a vital project project based on server data
    private bool UpdateGigFromServer(Dictionary<string, object> gigInfo, bool update = true)
    {
        // check that all the values exist
        if (!gigInfo.ContainsKey("id") || !gigInfo.ContainsKey("project_name")
            || !gigInfo.ContainsKey("start_time") || !gigInfo.ContainsKey("progress")
            || !gigInfo.ContainsKey("members") || !gigInfo.ContainsKey("state"))
        {
            return false;
        }

        // save all the data
        activeGroupGig.ProjectName = (string) gigInfo["project_name"];
        activeGroupGig.StartTime = Convert.ToInt32(gigInfo["start_time"]);
        activeGroupGig.State = (string) gigInfo["state"];
        activeGroupGig.ProjectProgress = Convert.ToInt32(gigInfo["progress"]);

        // load the members
        List<object> membersList = gigInfo["members"] as List<object>;
        // Members are only added, never removed, so a member missing from a later reply keeps
        // their slot.
        foreach (string member in membersList)
        {            
            // adds a new member if they don't already exist
            if (!activeGroupGig.Members.Contains(member))
            {
                // the current user cannot show a popup thing
                bool isUser = member == GameManager.Instance.GetGtComponent<Player>().PlayerId;
                // update is false on the first sync after create, join or load, so existing
                // members don't raise "has joined" popups.
                if (update && !isUser)
                    ShowMemberJoinedPopup(member);

                activeGroupGig.Members.Add(member);
                // Outside the project scene the friend info is only fetched and cached, ready for
                // placing on scene entry.
                if (inProjectScene && !isUser)
                    PlaceCharacter(member);
                else
                    GetFriendInfo(member);
            }
        }

        // create a new list for all active tasks to save the tasks we're replacing
        activeGroupGig.ActiveTasks.Clear();

        // tasks that have been updated since the last update loop
        List<AssignedTask> updatedTasks = new List<AssignedTask>();

        // assign new tasks and update any new tasks
        if (gigInfo.ContainsKey("active_tasks"))
        {
            Dictionary<string, object> currentActiveTasks = gigInfo["active_tasks"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> pair in currentActiveTasks)
            {
                string taskId = pair.Key;
                var taskObj = pair.Value as Dictionary<string, object>;

                var options = taskObj["options"] as List<object>;
                for (int optionIndex = 0; optionIndex < options.Count; optionIndex++)
                {
                    var gigTaskOption = options[optionIndex] as Dictionary<string, object>;
                    string state = (string)gigTaskOption["state"];

                    // ignore any new unclaimed tasks, they'll stack lots of progress :3
                    if (state == "unclaimed")
                        continue;

                    AssignedTask assignedTask = new AssignedTask();
                    assignedTask.TaskId = taskId;
                    assignedTask.OptionIndex = optionIndex;
                    assignedTask.Member = (string)gigTaskOption["owner"];
                    assignedTask.Complete = state == "complete";

                    updatedTasks.Add(assignedTask);
                }

                // A task id is active even when all its options are unclaimed.
                activeGroupGig.ActiveTasks.Add(taskId);
            }
        }

        // handle the active task buttons
        if (inProjectScene)
        {
            GameManager.Instance.GetGtComponent<TaskManager>().SetGigTasksActive(activeGroupGig.ActiveTasks);
        }

        // clear any stale tasks
        for (int oldIndex = activeGroupGig.AssignedTasks.Count - 1; oldIndex >= 0; oldIndex--)
        {
            AssignedTask oldTask = activeGroupGig.AssignedTasks[oldIndex];
            bool matchFound = false;

            for (int newIndex = updatedTasks.Count - 1; newIndex >= 0; newIndex--)
            {
                AssignedTask newTask = updatedTasks[newIndex];

                if (oldTask.TaskId == newTask.TaskId && oldTask.OptionIndex == newTask.OptionIndex && oldTask.Member == newTask.Member)
                {
                    // A change in completion state forces a hard reset of the button; an unchanged
                    // match only refreshes its text and state.
                    bool hardReset = oldTask.Complete != newTask.Complete;
                    oldTask.Complete = newTask.Complete;

                    SetTaskOptionState(oldTask, hardReset);
                    // A matched entry is removed so that only new assignments remain for the add
                    // loop below.
                    updatedTasks.Remove(newTask);

                    matchFound = true;
                    break;
                }
            }
            
            // if this task was not updated, we need to get it off the screen!
            if (!matchFound)
            {
                // this task has been completed
                oldTask.Member = string.Empty;
                oldTask.Complete = false;

                // effectively refreshing the task
                SetTaskOptionState(oldTask, true);

                activeGroupGig.AssignedTasks.Remove(oldTask);
            }
        }

        // add all new tasks
        for (int i = 0; i < updatedTasks.Count; i++)
        {
            SetTaskOptionState(updatedTasks[i], true);
            activeGroupGig.AssignedTasks.Add(updatedTasks[i]);
        }

        UpdateProject();

        return true;
    }

    // Syncs the server's version of the project with the local version
    private void UpdateProject()
    {
        // sync the progress of the user's project
        ProjectManager projMng = GameManager.Instance.GetGtComponent<ProjectManager>();
        ProjectManager.ProjectInstance projectInstance = projMng.GetProjectInstance(activeGroupGig.ProjectName);
        if (projectInstance != null)
        {
            // subtract pending rewards to not conflict with rewards from the server
            int progress = activeGroupGig.ProjectProgress - uncollectedRewards;
            // Progress only moves forward here; a lower server figure never rewinds the local
            // project, except on completion below.
            if (progress > projectInstance.Progress)
            {
                projectInstance.Progress = progress;
            }

            // update project time
            projectInstance.StartTime = (uint)activeGroupGig.StartTime;

            // is this project done?
            if (activeGroupGig.State == "complete")
            {
                // On completion the server's progress replaces the local value outright, even if
                // lower, so the giftbox check uses the server total.
                projectInstance.Progress = activeGroupGig.ProjectProgress;
                projMng.EndCollabProject(projectInstance);
                // EndGroupGig clears activeGroupGig, so nothing after this line may read it.
                EndGroupGig();

                // are we receving the gigtbox?
                if (projectInstance.Progress >= projectInstance.ProjectRole.TargetPerformance)
                {
                    ShowGiftboxPopup();
                }
            }
        }
    }

    // sets a task option's text and sets it to complete if need be
    private void SetTaskOptionState(AssignedTask assignedTask, bool hardReset)
    {
        if (inProjectScene)
        {
            TaskManager taskMgr = GameManager.Instance.GetGtComponent<TaskManager>();
            GigTask gigTask = taskMgr.GetGigTask(assignedTask.TaskId);
            gtTaskOption option = gigTask.Definition.TaskOptions[assignedTask.OptionIndex];

            // write any new text
            SetTaskOptionText(assignedTask.TaskId, assignedTask.OptionIndex, assignedTask.Member);

            // set complete
            if (assignedTask.Complete)
            {
                gigTask.SetTaskOptionComplete(assignedTask.OptionIndex);

                // auto update the task button - another member completed
                if (assignedTask.Member != GameManager.Instance.GetGtComponent<Player>().PlayerId)
                {
                    gigTask.ManuallyProgress(assignedTask.OptionIndex, option.TotalClicksRequired);
                }
            }
            else
            {
                gigTask.ResetTaskOption(option, false, hardReset);
            }
        }
    }

    // iterate through all complete task requests that have not been sent to the server.
    // add these as project rewards to this project instance
    private void CheckPendingCompletes()
    {
        //dict<string, object>: key = "taskId;optionIndex" value = {"rewards": "a=b;c=d;e=g;...", "costs": "a=b;c=d;e=g;..."}
        string user = GameManager.Instance.GetGtComponent<Player>().PlayerId;

        // Every pending completion is settled exactly once, then the whole dictionary is cleared
        // at the end.
        foreach (var pendingComplete in pendingCompletes)
        {
            // save this taks
            string[] taskIdAndIndex = pendingComplete.Key.Split(new char[] { ';' });
            string taskId = taskIdAndIndex[0];
            // Keys always come from the "taskId;optionIndex" format; a task id holding ';' would
            // make this parse the wrong part.
            int optionIndex = Convert.ToInt32(taskIdAndIndex[1]);

            // the server assigned this task to this user but has not marked it complete
            bool didAssign = false;
            if (activeGroupGig != null)
            {
                for (int j = 0; j < activeGroupGig.AssignedTasks.Count; j++)
                {
                    AssignedTask assignedTask = activeGroupGig.AssignedTasks[j];

                    // matchup was found! see if the task was completed on the server
                    if (taskId == assignedTask.TaskId && optionIndex == assignedTask.OptionIndex)
                    {
                        // Only the first option matching task and index is checked; didAssign is
                        // true only if the server has it assigned to this player and still
                        // incomplete.
                        didAssign = user == assignedTask.Member && !assignedTask.Complete;
                        break;
                    }
                }
            }

            // grab the rewards
            TaskManager taskMgr = GameManager.Instance.GetGtComponent<TaskManager>();
            Dictionary<string, object> rewardsAndCosts = pendingComplete.Value as Dictionary<string, object>;
            // In that case the server never counted the completion, so the spent costs are
            // refunded and the pending project reward is withdrawn from uncollectedRewards.
            if (didAssign)
            {
                // give the costs, then take back the pending project rewards
                string[] costs = ((string)rewardsAndCosts["costs"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < costs.Length; i++)
                {
                    string[] pair = costs[i].Split(new char[] { '=' });
                    string name = pair[0];
                    int amount = Convert.ToInt32(pair[1]);

                    // Costs are given back through GiveCurrencies, which ignores "project" and
                    // "date".
                    GiveCurrencies(name, amount);
                }

                string[] rewards = ((string)rewardsAndCosts["rewards"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rewards.Length; i++)
                {
                    string[] pair = rewards[i].Split(new char[] { '=' });
                    string name = pair[0];
                    int amount = Convert.ToInt32(pair[1]);

                    if (name == "project")
                    {
                        uncollectedRewards -= amount;
                    }
                }
            }
            else
            {
                string[] rewards = ((string)rewardsAndCosts["rewards"]).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < rewards.Length; i++)
                {
                    string[] pair = rewards[i].Split(new char[] { '=' });
                    string name = pair[0];
                    int amount = Convert.ToInt32(pair[1]);

                    // get the button (will either be active and on screen or will be inactive but in the scene hierarchy)
                    GigTask task = taskMgr.GetGigTask(taskId);

                    // the project is active, we can use this commonly used function
                    if (inProjectScene && task != null)
                        gtRewardManager.Instance.GenerateReward(task.transform.position, name, amount);
                    else // who cares about the particles, just give 'em their stuffs!
                        GiveCurrencies(name, amount);
                }
            }
        }

        pendingCompletes.Clear();
    }

    // gives the player any rewards/costs
    private void GiveCurrencies(string name, int amount)
    {
        Player player = GameManager.Instance.GetGtComponent<Player>();
        switch (name)
        {
            // Project and date rewards are tracked by the project, not stored on the player, so
            // they are dropped here.
            case "project":
                break;
            case "date":
                break;
            case "energy":
                // Energy goes through GainEnergy; any other name is taken as a plain player value
                // key.
                player.Data.GainEnergy(amount, false);
                break;
            default:
                player.Data.IncrementValue(name, amount);
                break;
        }
    }

    // gets general data about a gig when the user isn't in the gig (won't do any updaing since gameplay isn't happening)
    public void SendGetGigInfo(string gigId, GetGigInfoResponse getGigInfoResponse)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendGetGigInfo");
        string data = string.Format("/gig/{0}?id={1}"
        , gigId, player.PlayerId);

        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = string.Empty; // or new vars
        request.Method = gtRequest.RequestMethod.Get;
        // This overload leaves the request unparented and never touches activeGroupGig; the
        // callback gets null on any failure.
        request.CallOnComplete += (gtResponse response) => getGigInfoResponse(GetGigInfoFromResponse(response));
        request.Send(SaltGigGet);
    }

    // gets updated information about an active gig, will update the UI
    private void SendGetGigInfo(bool endIfFail = false, bool checkPendingCompletes = false, bool update = true)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendGetGigInfo");
        string data = string.Format("/gig/{0}?id={1}"
            , activeGroupGig.GigId, player.PlayerId);

        // Requests are parented to this object, unlike the public overload.
        request.transform.SetParent(transform);
        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = string.Empty; // or new vars
        request.Method = gtRequest.RequestMethod.Get;
        request.CallOnComplete += (gtResponse response) => OnGetGigInfo(response, endIfFail, checkPendingCompletes, update);
        request.Send(SaltGigGet);
    }

    // called when the project has just started (might be after a load)
    private void SendGroupGigStarted(string groupId, ProjectManager.ProjectDefinition projectDefinition, ServerCallResponse serverCallResponse)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendGroupGigStarted");
        string data = string.Format("/gig_create?id={0}"
            , player.PlayerId);

        // configure the request data
        Dictionary<string, object> root = new Dictionary<string, object>();
        Dictionary<string, object> gigDef = new Dictionary<string, object>();

        ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
        gtProjectManager.ProjectRole role = projMgr.GetProjectRole(projectDefinition.RoleName);
        // Tasks and the active-task limit come from the first project scene only.
        gtProjectManager.ProjectTaskCategory taskCat = projectDefinition.ProjectScenes[0].TaskCategory;

        gigDef.Add("group_id", groupId);
        gigDef.Add("project_name", projectDefinition.Name);
        gigDef.Add("target", role.TargetPerformance); // int
        gigDef.Add("duration", role.TimeSeconds); // int
        gigDef.Add("max_active_tasks", taskCat.DisplayAmt); // int
        gigDef.Add("capacity", MAX_MEMBERS); // int

        // request all of the tasks that the project will ask the user to do
        List<TaskDefinition> taskDefinitions = GameManager.Instance.GetGtComponent<TaskManager>().GetTaskDefinitions(taskCat.CategoryId, projectDefinition.ProjectScenes[0].SceneName);
        
        // add all the tasks
        Dictionary<string, object> tasks = new Dictionary<string, object>();
        for (int i = 0; i < taskDefinitions.Count; i++)
        {
            TaskDefinition def = taskDefinitions[i];
            Dictionary<string, object> defDic = new Dictionary<string, object>();
            List<object> rewards = new List<object>();

            // The server model takes exactly three options per task; other tasks are left out of
            // the gig.
            if (def.TaskOptions.Count != 3)
            {
                gtLogger.LogError("gig", "Task \"{0}\" does not contain EXACTLY 3 options, get this junk out of here!", def.TaskId);
                continue;
            }

            for (int j = 0; j < def.TaskOptions.Count; j++)
            {
                gtTaskOption option = def.TaskOptions[j];

                // just set to 0 if no project reward exists
                int inRewards = 0;
                for (int k = 0; k < option.Rewards.Count; k++)
                {
                    if (option.Rewards[k].Name == "project")
                    {
                        inRewards = option.Rewards[k].Amount;
                        break;
                    }
                }

                rewards.Add(inRewards);
            }

            defDic.Add("option_rewards", rewards); // List<int>
            // Only the first option's cooldown is sent for the whole task.
            defDic.Add("cooldown", def.TaskOptions[0].Cooldown); // int (seconds)

            tasks.Add(def.TaskId, defDic);
        }

        gigDef.Add("tasks", tasks);
        root.Add("gig_def", gigDef);

        // configure the rest of the request object
        request.transform.SetParent(transform);
        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = MiniJSON.Json.Serialize(root);
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += (gtResponse response) => OnGroupGigStarted(response);

        if (serverCallResponse != null)
            request.CallOnComplete += (gtResponse response) => serverCallResponse(response.StatusCode == 200);

        // send the request
        request.Send(SaltGigCreate);
    }

    // called when we join an exisitng group (and attempt to start a project since we're not in a project)
    private void SendJoinGroupGig(string gigId, ServerCallResponse serverCallResponse)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendJoinGroupGig");
        string data = string.Format("/gig_join/{0}?id={1}"
            , gigId, player.PlayerId);

        request.transform.SetParent(transform);
        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = "{}"; // or new vars
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += (gtResponse response) => OnJoinGroupGig(response);

        if (serverCallResponse != null)
            request.CallOnComplete += (gtResponse response) => serverCallResponse(response.StatusCode == 200);

        // send the request
        request.Send(SaltGigJoin);
    }

    // called when we try to claim a task
    private void SendSelectTask(string taskId, int optionIndex, ServerCallResponse serverCallResponse)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendSelectTask");
        string data = string.Format("/gig_claim_task/{0}/{1}/{2}?id={3}"
            , activeGroupGig.GigId, taskId, optionIndex, player.PlayerId);
        
        request.transform.SetParent(transform);
        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = "{}"; // or new vars
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += (gtResponse response) => OnSelectTask(response);

        if (serverCallResponse != null)
            request.CallOnComplete += (gtResponse response) => serverCallResponse(response.StatusCode == 200);

        // send the request
        request.Send(SaltGigClaimTask);
    }

    // called when a user completes a task
    private void SendTaskCompleted(string taskId, int optionIndex, int projectReward, ServerCallResponse serverCallResponse)
    {
        // cache this players id
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // create the http request
        gtRequest request = gtRequest.GetRequestGameObject("SendTaskCompleted");
        string data = string.Format("/gig_complete_task/{0}/{1}/{2}?id={3}"
            , activeGroupGig.GigId, taskId, optionIndex, player.PlayerId);

        request.transform.SetParent(transform);
        request.Init();
        request.SetEndpoint(data, false);
        request.BodyData = "{}"; // or new vars
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += (gtResponse response) => OnTaskCompleted(response);

        if (serverCallResponse != null)
            request.CallOnComplete += (gtResponse response) => serverCallResponse(response.StatusCode == 200);

        // send the request
        request.Send(SaltGigCompleteTask);
    }
    #endregion //helper functions

    #region server request functions

    private void SendFistBump(Alert popup)
    {

    }
    #endregion //server request functions

    #region server callbacks
    // called when the server responds to us requesting gig info
    private void OnGetGigInfo(gtResponse response, bool endIfFail, bool checkPendingCompletes, bool update = true)
    {
        // endIfFail only applies when this sync fails.
        if (!TryUpdateGigFromServer(response, update) && endIfFail)
        {
            EndGroupGig(true);
        }

        // this request was made after ending a pending end.
        if (checkPendingCompletes)
        {
            CheckPendingCompletes();
        }
    }

    // called when we've just started the group up
    private void OnGroupGigStarted(gtResponse response, bool debugFail = false)
    {
        // trys to update the gig from the server, force a new smoke screen (this is our first sync with the server)
        if (debugFail || !TryUpdateGigFromServer(response, false) || !StartActiveGigProject())
        {
            // oh no! we failed to get the groupkig :c
            activeGroupGig = null;
            lastGetGigInfo = int.MaxValue;
            ShowWhoopsPopup("Something happened and your project wan unable to be started. Please try again.");
        }

        // there's nothing to do here, the user probably still needs to wait for the project to load its contents.
        // we don't even know if the project was started yet!
    }

    private void OnJoinGroupGig(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response, false) || !StartActiveGigProject())
        {
            // oh no! we failed to get the group gig :c
            activeGroupGig = null;
            lastGetGigInfo = int.MaxValue;
            ShowWhoopsPopup("Something happened and your project wan unable to be started. Please try again.");
        }

        // were done here, transition to the group's space!
        else
        {
            TransitionToGroupSpace();
        }
    }

    // called when we get a porposed responses to claiming a task
    private void OnSelectTask(gtResponse response, bool debugFail = false)
    {
        if (debugFail || !TryUpdateGigFromServer(response))
        {
            // grumble grumble. Time to bail!
            ShowWhoopsPopup("We couldn't sync your group's project. Please try again.");
        }
    }

    // called when we get a porposed responses to completing a task
    private void OnTaskCompleted(gtResponse response, bool debugFail = false)
    {
        // Pending completions are settled even if the sync failed, since this runs after every
        // completion reply.
        if (debugFail || !TryUpdateGigFromServer(response))
        {
            // grumble grumble. Time to bail!
            ShowWhoopsPopup("We couldn't sync your group's project. Please try again.");
        }

        CheckPendingCompletes();
    }

    // get the gig info
    private bool TryUpdateGigFromServer(gtResponse response, bool update = true)
    {
        // Every server reply, success or failure, re-arms the poll: OnUpdate fires SendGetGigInfo
        // once the clock passes this mark, e.g. a reply at t=1000 schedules the next fetch just
        // after t=1005.
        lastGetGigInfo = (int)gtTime.SecondsSince1970() + GET_GIG_INFO_TIMER;

        // the call was made successfully
        if (response.StatusCode == 200)
        {
            gtLogger.LogSuccess("gig", "gigInfo JSON:\n{0}", response.WWWRequest.text);

            Dictionary<string, object> gigInfo = GetGigInfoFromResponse(response);
            if (gigInfo != null)
            {
                // store gigId
                if (gigInfo.ContainsKey("id"))
                {
                    if (activeGroupGig != null)
                    {
                        activeGroupGig.GigId = (string)gigInfo["id"];
                    }
                }
                else
                {
                    gtLogger.LogError("gig", "gig info doesn't contain an \"id\" key");
                    return false;
                }

                // update the gigs items
                if (UpdateGigFromServer(gigInfo, update))
                {
                    UpdateSaveData();
                    return true;
                }
                else
                    gtLogger.LogError("gig", "Something went wrong when parsing the gigInfo");
            }
        }
        else
            gtLogger.Log("gig", "Send Failed {0} {1}", response.StatusCode, response.GetStatusString());

        return false;
    }

    private Dictionary<string, object> GetGigInfoFromResponse(gtResponse response)
    {
        // the call was made successfully
        if (response.StatusCode == 200)
        {
            Dictionary<string, object> root = MiniJSON.Json.Deserialize(response.WWWRequest.text) as Dictionary<string, object>;
            if (root == null)
            {
                gtLogger.LogError("gig", "gig info response JSON is invalid");
                return null;
            }

            if (!root.ContainsKey("result"))
            {
                gtLogger.LogError("gig", "response.WWWRequest.text doesn't contain a result key");
                return null;
            }

            Dictionary<string, object> result = root["result"] as Dictionary<string, object>;
            if (result == null)
            {
                gtLogger.LogError("gig", "result was not a dictionary");
                return null;
            }

            // I don't know if there is another way to grab the first key :c (alt is to use IndexOf which explodes the heap)
            foreach (var keyValPair in result)
            {
                return keyValPair.Value as Dictionary<string, object>;
            }

            gtLogger.LogError("gig", "result contained no gig info entries");
        }
        else
            gtLogger.LogError("gig", "GetGigInfoFromResponse did not return from the server successfully.");

        return null;
    }
    #endregion //server callbacks
    #endregion
}
