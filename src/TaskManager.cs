/*
 * Keeps a per-task list of save dictionaries and a SaveFile on top of gtTaskManager, so task
 * progress and active categories persist between sessions. OnPostLoadInit calls LoadInCostarTasks,
 * then, in play mode, restores saved categories and task entries from SaveGameManager before
 * building the SaveFile. SetupTask and the task event handlers find each task's entry by
 * category_id, task_id and an optional scene_name, then create or replace it and push the list
 * into the SaveFile. StartCategory and the EndCategory methods edit the "ActiveCategories" record
 * and trigger saves. SaveTriggered finalizes the file and registers it with SaveGameManager. Gig
 * tasks pass their option events to this manager's events and skip base completion.
 */
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.UI;

public class TaskManager : gtTaskManager
{
    /// <summary>
    /// Written into the SaveMetaData; LoadSaveData only reads data whose version equals 1, so
    /// raising this without changing that check makes the newly written saves unreadable on the
    /// next load.
    /// </summary>
    private const int currentSaveVersion = 1;
    /// <summary>
    /// Used as the key when reading the loaded data from SaveGameManager, as the SaveMetaData id,
    /// and as the log tag in SaveTriggered.
    /// </summary>
    private const string saveDataId = "TaskManager";

    private TaskUIObject currentlyOpenTask;
    /// <summary>
    /// Created by SetupSaveData, which only runs in play mode; StartCategory, EndCategoryOnly,
    /// EndCategory and TaskProgressCooldownUpdate dereference it, so OnPostLoadInit must have run
    /// first.
    /// </summary>
    private SaveFile saveData;
    /// <summary>
    /// One dictionary per task, holding "category_id", "task_id", an optional "scene_name" and
    /// whatever the task's GetSaveDataDictionary writes; the same list is handed to the SaveFile
    /// under "TaskData".
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> taskData;

    public event System.Action<GigTask> OnGigTaskOptionsOpened;
    public event System.Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionClicked;
    public event System.Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionCompleted;

    public TaskUIObject CurrentlyOpenTask
    {
        get { return currentlyOpenTask; }
        set { currentlyOpenTask = value; }
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Must exist before LoadSaveData appends restored entries and before any task setup
        // searches it.
        taskData = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();

        // Pass default task data to be used if we don't have one loaded.
        LoadInCostarTasks();

        // Outside play mode nothing is restored, no SaveFile is built and no save callback is
        // registered.
        if (UnityEngine.Application.isPlaying)
        {
            SaveGameManager svgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
            Dictionary<string, object> loadData = svgm.GetSaveData(saveDataId) as Dictionary<string, object>;
            if (loadData != null)
            {
                // Runs before SetupSaveData so the restored categories are already in
                // activeCategories when they are copied into the new SaveFile.
                LoadSaveData(loadData);
                SetupSaveData();
            }
            else
            {
                SetupSaveData();
                gtLogger.LogWarning("managers", "Tried to load save data for the taskmanager but failed to get anything. If this is not the first time starting the game, you may have a problem.");
            }
            // Subscribed on every call, so a second OnPostLoadInit would register SaveTriggered
            // twice.
            svgm.OnGameSaveHighestTriggered += SaveTriggered;
        }
    }

    /// <summary>
    /// Used in the gig system.
    /// </summary>
    /// <param name="taskId"></param>
    /// <returns></returns>
    public GigTask GetGigTask(string taskId)
    {
        // Linear search by TaskId only; the first match wins and is returned through an "as" cast,
        // so a match that is not a GigTask also yields null.
        for (int i = 0; i < registeredTasks.Count; i++)
        {
            if (taskId == registeredTasks[i].Definition.TaskId)
            {
                return registeredTasks[i] as GigTask;
            }
        }

        return null;
    }

    /// <summary>
    /// Used in the gig system.
    /// </summary>
    /// <param name="taskIds"></param>
    public void SetGigTasksActive(List<string> taskIds)
    {
        // A copy, so ids can be struck off as they are matched without changing the caller's list.
        List<string> taskIdsToFind = new System.Collections.Generic.List<string>(taskIds);

        // Walks from the end so the index stays valid if moving a task out of activeTasks shrinks
        // the list. Example: active {A, B} with ids {B, C}: B is matched and struck off, A is
        // moved to available, then C is looked up and moved to active.
        for (int i = activeTasks.Count - 1; i >= 0; i--)
        {
            bool activeMatch = false;

            for (int idIdx = taskIdsToFind.Count - 1; idIdx >= 0; idIdx--)
            {
                if (activeTasks[i].Definition.TaskId == taskIdsToFind[idIdx])
                {
                    // Only one copy of a matched id is removed, so a duplicated id is left over
                    // and handed to the activation loop below.
                    taskIdsToFind.RemoveAt(idIdx);
                    activeMatch = true;
                    break;
                }
            }

            // Any active task not named in the list is moved out, whether or not it is a gig task.
            if (!activeMatch)
            {
                MoveTaskToAvailable(activeTasks[i]);
            }
        }

        for (int idx = 0; idx < taskIdsToFind.Count; idx++)
        {
            GigTask gt = GetGigTask(taskIdsToFind[idx]);
            if (gt != null)
            {
                MoveTaskToActive(GetGigTask(taskIdsToFind[idx]));
            }
            else
            {
                // Unknown ids are logged and skipped; the other ids are still handled.
                gtLogger.LogError("gig", "Tring to set task \"{0}\" to active but it doesnt exists", taskIdsToFind[idx]);
            }
        }
    }

    /// <summary>
    /// Does the job of getting the save data for a given task in one go.
    /// </summary>
    public void GetTaskSaveData(gtTask task)
    {
        // Holds the matched entry; when none matches it stays null, so LoadDataFromSave gets null
        // while a fresh dictionary from the task is appended.
        Dictionary<string, object> taskData = null;

        for (int i = 0; i < this.taskData.Count; i++)
        {
            var td = this.taskData[i];

            if (td.ContainsKey("category_id") && (string)td["category_id"] == task.Definition.CategoryId &&
               td.ContainsKey("task_id") && (string)td["task_id"] == task.Definition.TaskId)
            {
                // An entry without "scene_name" matches the task in any scene; with one, the scene
                // must match too.
                if (!td.ContainsKey("scene_name") || (td.ContainsKey("scene_name") && (string)td["scene_name"] == task.Definition.SceneName))
                {
                    taskData = this.taskData[i];
                    break;
                }
            }
        }

        if (taskData == null)
        {
            this.taskData.Add(task.GetSaveDataDictionary());
        }

        task.LoadDataFromSave(taskData);
    }

    /// <summary>
    /// The core function for setting up a new task. This gets overriden to add more setup for different types of task objects.
    /// </summary>
    /// <param name="activeCategory"></param>
    /// <param name="task"></param>
    /// <param name="initialize"></param>
    public override void SetupTask(ActiveCategory activeCategory, gtTask task, bool initialize = true)
    {
        // Null for tasks that are not GigTask, which sends them down the non-gig branches below.
        GigTask gigTask = task as GigTask;

        Dictionary<string, object> taskData = null;

        for (int i = 0; i < this.taskData.Count; i++)
        {
            var td = this.taskData[i];

            if (td.ContainsKey("category_id") && (string)td["category_id"] == task.Definition.CategoryId &&
               td.ContainsKey("task_id") && (string)td["task_id"] == task.Definition.TaskId)
            {
                if (!td.ContainsKey("scene_name") || (td.ContainsKey("scene_name") && (string)td["scene_name"] == task.Definition.SceneName))
                {
                    taskData = this.taskData[i];
                    break;
                }
            }
        }

        // With initialize false no initialization runs, but events are still attached and an entry
        // is still ensured.
        if (initialize)
        {
            if (gigTask != null)
            {
                // Gig tasks always go through InitializeTask, even when no saved entry was found
                // and taskData is null.
                InitializeTask(activeCategory, task, taskData);

                // Adding one event to another combines the delegates the manager holds at this
                // moment, so listeners added to the manager afterwards are not called for this
                // task.
                gigTask.OnGigTaskOptionsOpened += OnGigTaskOptionsOpened;
                gigTask.OnGigTaskOptionClicked += OnGigTaskOptionClicked;
                gigTask.OnGigTaskOptionCompleted += OnGigTaskOptionCompleted;
            }
            else if (taskData != null)
            {
                // the task data will be attached to the new task
                // since its added to the registered list in the
                // inherited class
                InitializeTask(activeCategory, task, taskData);
            }
            else
            {
                // Reached only by non-gig tasks with no saved entry.
                base.SetupTask(activeCategory, task, initialize);
            }
        }

        // Attached whatever the initialize flag; calling this again for the same task subscribes
        // the handlers a second time, so each fires twice.
        AttachTaskEvents(task, true);

        // The new entry is taken after setup, so it records the task's state once initialized.
        if (taskData == null)
        {
            this.taskData.Add(task.GetSaveDataDictionary());
        }
    }

    public void AttachTaskEvents(gtTask task, bool attach = true)
    {
        // The null case is reported and the call returns before any subscription.
        if (task == null)
        {
            //This is an interesting edge case. I have only seen it once, but this is still here so we can track when it happens.
            gtCrittercism.LogHandledException("TaskManager.AttachTaskEvents - task was null.");
            return;
        }

        // Passing false detaches the same three handlers.
        if (attach)
        {
            task.OnTaskProgressed += TaskProgressCooldownUpdate;
            task.OnTaskCooldownUpdate += TaskProgressCooldownUpdate;
            task.OnTaskAdded += HandleOnTaskAdded;
        }
        else
        {
            task.OnTaskProgressed -= TaskProgressCooldownUpdate;
            task.OnTaskCooldownUpdate -= TaskProgressCooldownUpdate;
            task.OnTaskAdded -= HandleOnTaskAdded;
        }
    }

    public void HandleOnTaskAdded(gtTask task)
    {
        // Makes sure a newly added task has a save entry and loads its data from it.
        GetTaskSaveData(task);
    }

    public override void UnSetupTask(gtTask task)
    {
        GigTask gigTask = task as GigTask;
        if (gigTask != null)
        {
            gigTask.OnGigTaskOptionsOpened -= OnGigTaskOptionsOpened;
            gigTask.OnGigTaskOptionClicked -= OnGigTaskOptionClicked;
            gigTask.OnGigTaskOptionCompleted -= OnGigTaskOptionCompleted;
        }

        // Detaches progress and cooldown updates, so the task no longer rewrites its save entry.
        task.OnTaskProgressed -= TaskProgressCooldownUpdate;
        task.OnTaskCooldownUpdate -= TaskProgressCooldownUpdate;

        base.UnSetupTask(task);
    }

    protected override void TaskCompleted(gtTask task)
    {
        // Exact type comparison: only GigTask itself skips the base completion; a subclass of
        // GigTask still reaches base.
        if (task.GetType() != typeof(GigTask))
        {
            base.TaskCompleted(task);
        }
    }

    protected override gtTaskOption CreateTaskOption()
    {
        // The factory the base class uses for each option, so options built through it are
        // TaskOption instances.
        return new TaskOption();
    }

    /// <summary>
    /// This function is called for every new task option that is added via the InitializeTask call.
    /// This allows other tasks types classes to add checks for if the task option is an active child task.
    /// </summary>
    /// <param name="taskDef"></param>
    /// <returns></returns>
    protected override bool IsTaskActiveChild(TaskDefinition taskDef, bool isMarkerParent)
    {
        // Starts from isMarkerParent, so with false the result is true only when a matching entry
        // stores "IsActiveChild" as true.
        bool isActive = isMarkerParent;

        // this return our save data.
        if (taskData != null)
        {
            // Matches on task_id alone, so an entry with the same id in another category can
            // decide the result.
            foreach (var loadedTaskData in taskData)
            {
                //In very rare instances an empty dictionary can be on the taskData.
                if (!loadedTaskData.ContainsKey("task_id"))
                {
                    //Since this entry automatically is an empty dictionary, and is the only one (at least for now)
                    //we can break after we have hit it once since there is no point in trying to read anything else
                    //at this point.
                    isActive = false;
                    // Stops at the first entry without "task_id" and returns false, even for a
                    // marker parent and even if a later entry would match.
                    break;
                }

                if ((string)loadedTaskData["task_id"] == taskDef.TaskId)
                {
                    if (loadedTaskData.ContainsKey("IsActiveChild"))
                    {
                        isActive = (bool)loadedTaskData["IsActiveChild"];
                        break;
                    }
                    else if (!isMarkerParent)
                    {
                        // A matching entry without the flag forces false for a non-marker parent
                        // and the search goes on; a marker parent keeps true. Example:
                        // isMarkerParent true with entry {task_id: X}, no flag, returns true.
                        isActive = false;
                    }
                }
            }
        }

        return isActive;
    }

    private void TaskProgressCooldownUpdate(gtTask task)
    {
        // Does not stop at the first hit; every entry matching category, task and, where present,
        // scene is replaced.
        for (int i = 0; i < taskData.Count; i++)
        {
            if (taskData[i].ContainsKey("task_id") && taskData[i].ContainsKey("category_id") &&
                (taskData[i]["task_id"] as string) == task.Definition.TaskId && (taskData[i]["category_id"] as string) == task.Definition.CategoryId)
            {
                if (!taskData[i].ContainsKey("scene_name") || (taskData[i].ContainsKey("scene_name") && (taskData[i]["scene_name"] as string) == task.Definition.SceneName))
                {
                    // Replaces the dictionary object itself, so code still holding the old
                    // dictionary no longer sees updates.
                    taskData[i] = task.GetSaveDataDictionary();
                }
            }
        }

        // Pushes the whole list after every progress or cooldown event, even when no entry
        // matched.
        saveData.UpdateInSave("TaskData", taskData, false);
    }

    private void SetupSaveData()
    {
        // Each call builds a new SaveFile, replacing any earlier one.
        saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));

        List<Dictionary<string, object>> activeText = new List<Dictionary<string, object>>();

        // Writes the same four keys that LoadSaveData requires for each category record.
        for (int i = 0; i < activeCategories.Count; i++)
        {
            Dictionary<string, object> catText = new Dictionary<string, object>();

            catText.Add("SceneName", activeCategories[i].sceneName);
            catText.Add("ActiveCategory", activeCategories[i].activeCategory);
            // The enum is stored as an int and cast back from Convert.ToInt32 on load.
            catText.Add("CategoryType", (int)activeCategories[i].activeCategoryType);
            catText.Add("MaxActiveTasks", activeCategories[i].maxActiveTasks);

            activeText.Add(catText);
        }

        saveData.AddToSave("ActiveCategories", activeText);

        //Dont want to include task or marker data immediatly since, for one we may not need them
        //and also it would create a lot of overhead to create them everytime they have an update
        //as they are relatively large structures.
        //Note: in a scene where there are no tasks or markers, this will be an empty list.
        saveData.AddToSave("TaskData", taskData);
    }

    private void LoadSaveData(Dictionary<string, object> loadData)
    {
        // Without "META", or with any version other than 1, nothing is restored and no error is
        // logged.
        if (loadData.ContainsKey("META"))
        {
            SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loadData["META"]);

            if (meta.Version == 1)
            {
                if (loadData.ContainsKey("ActiveCategories"))
                {
                    // A direct cast: the stored value must be a List<object>, or an
                    // InvalidCastException is thrown.
                    List<object> activeTexts = (List<object>)loadData["ActiveCategories"];
                    for (int i = 0; i < activeTexts.Count; i++)
                    {
                        Dictionary<string, object> workDict = activeTexts[i] as Dictionary<string, object>;
                        // A record that is not a dictionary or lacks any of the four keys is
                        // logged and skipped; the rest still load.
                        if (workDict == null || !workDict.ContainsKey("SceneName") || !workDict.ContainsKey("ActiveCategory") || !workDict.ContainsKey("CategoryType") || !workDict.ContainsKey("MaxActiveTasks"))
                        {
                            gtLogger.LogError("managers", "Problem loading TaskManager active category data, one or more items are missing.");
                        }
                        else
                        {
                            ActiveCategory ac = new ActiveCategory();
                            ac.sceneName = System.Convert.ToString(workDict["SceneName"]);
                            ac.activeCategory = System.Convert.ToString(workDict["ActiveCategory"]);
                            ac.activeCategoryType = (TaskTypes)System.Convert.ToInt32(workDict["CategoryType"]);
                            ac.maxActiveTasks = System.Convert.ToInt32(workDict["MaxActiveTasks"]);

                            // The category's task file is loaded before the category is added to
                            // activeCategories.
                            LoadTaskFile(ac.activeCategory, ac.sceneName);

                            activeCategories.Add(ac);
                        }
                    }
                }

                if (loadData.ContainsKey("TaskData"))
                {
                    // An "as" cast, so a "TaskData" value of another type is skipped.
                    List<object> progressTexts = loadData["TaskData"] as List<object>;
                    if (progressTexts != null)
                    {
                        for (int i = 0; i < progressTexts.Count; i++)
                        {
                            Dictionary<string, object> savedTask = progressTexts[i] as Dictionary<string, object>;
                            if (savedTask != null)
                            {
                                //This fixes Id's that are saved with the wrong case.

                                if (savedTask.ContainsKey("TaskId"))
                                {
                                    // If both spellings are present, the older "TaskId" value
                                    // overwrites "task_id" before it is removed.
                                    savedTask["task_id"] = savedTask["TaskId"];
                                    savedTask.Remove("TaskId");
                                }
                                if (savedTask.ContainsKey("CategoryId"))
                                {
                                    savedTask["category_id"] = savedTask["CategoryId"];
                                    savedTask.Remove("CategoryId");
                                }
                                if (savedTask.ContainsKey("MarkerId"))
                                {
                                    savedTask["marker_name"] = savedTask["MarkerId"];
                                    savedTask.Remove("MarkerId");
                                }

                                // Entries are appended after the costar tasks' data, so an entry
                                // added by LoadInCostarTasks comes first in searches.
                                taskData.Add(savedTask);
                            }
                        }
                    }
                }
            }
        }
    }

    public override void StartCategory(TaskTypes categoryType, string sceneName, string category, int maxActiveTasks = int.MaxValue)
    {
        // Base runs first; the category is then recorded with the same four keys SetupSaveData
        // writes.
        base.StartCategory(categoryType, sceneName, category, maxActiveTasks);

        Dictionary<string, object> activeText = new Dictionary<string, object>();

        activeText.Add("SceneName", sceneName);
        activeText.Add("ActiveCategory", category);
        activeText.Add("CategoryType", (int)categoryType);
        activeText.Add("MaxActiveTasks", maxActiveTasks);

        // The record must still be a List<Dictionary<string, object>>; if it is null the category
        // is started but not saved, and an error is logged.
        List<Dictionary<string, object>> activeList = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveCategories");
        if (activeList != null)
        {
            activeList.Add(activeText);
            saveData.UpdateInSave("ActiveCategories", activeList, false);

            SaveGameManager svgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
            // Saves at once so the new category survives a restart.
            svgm.TriggerSave(true);
        }
        else
        {
            gtLogger.LogError("managers", "For some reason the 'ActiveCategories' list is missing from the TaskManager save file.");
        }
    }

    /// <summary>
    /// Drops the category record only; saved task entries stay unless the caller is EndCategory.
    /// </summary>
    public void EndCategoryOnly(string sceneName, string categoryId, bool endBase = false)
    {
        List<Dictionary<string, object>> activeList = (List<Dictionary<string, object>>)saveData.GetFromSave("ActiveCategories");
        if (activeList != null)
        {
            List<Dictionary<string, object>> workList = new List<Dictionary<string, object>>();

            for (int i = 0; i < activeList.Count; i++)
            {
                // A record is dropped only when both scene and category match; every duplicate
                // record is removed. Each record needs "SceneName" and "ActiveCategory", as
                // StartCategory and SetupSaveData write them.
                if (sceneName != (string)activeList[i]["SceneName"] || categoryId != (string)activeList[i]["ActiveCategory"])
                {
                    workList.Add(activeList[i]);
                }
            }

            saveData.UpdateInSave("ActiveCategories", workList, false);
            SaveGameManager svgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
            svgm.TriggerSave(true);
        }
        else
        {
            gtLogger.LogError("managers", "For some reason the 'ActiveCategories' list is missing from the TaskManager save file.");
        }

        if (endBase)
        {
            // The base category is ended only on request, so by default the tasks stay live while
            // the record is gone.
            base.EndCategory(sceneName, categoryId);
        }
    }

    public override void EndCategory(string sceneName, string categoryId)
    {
        // Calls with endBase false, since base.EndCategory runs once at the end of this method.
        EndCategoryOnly(sceneName, categoryId);

        // Removes entries by category_id only, in every scene.
        for (int i = 0; i < taskData.Count; i++)
        {
            if (taskData[i].ContainsKey("category_id") && ((string)taskData[i]["category_id"]) == categoryId)
            {
                taskData.RemoveAt(i);
                // Steps back after RemoveAt so the item moved into this slot is checked. Example:
                // [A, A, B] ending A: remove at 0 gives [A, B], then index 0 again gives [B].
                i--;
            }
        }

        saveData.UpdateInSave("TaskData", taskData, false);
        SaveGameManager svgm = GameManager.Instance.GetGtComponent<SaveGameManager>();
        // A second save; EndCategoryOnly has already triggered one.
        svgm.TriggerSave(true);

        base.EndCategory(sceneName, categoryId);
    }

    /// <summary>
    /// Checks to see if we need to end the current tasks geometry category.
    /// </summary>
    /// <param name="sceneName"></param>
    /// <param name="categoryId"></param>
    /// <returns></returns>
    public bool ShouldEndSceneCategory(string sceneName, string categoryId)
    {
        // Returns true when the category's task file is not loaded or no saved entry belongs to
        // the category.
        if (loadedTaskFiles.ContainsKey(categoryId))
        {
            var loadedTaskFile = loadedTaskFiles[categoryId];
            for (int i = 0; i < taskData.Count; i++)
            {
                Dictionary<string, object> savedTaskData = taskData[i];
                if (savedTaskData.ContainsKey("category_id") && ((string)savedTaskData["category_id"]) == categoryId)
                {
                    for (int tdIdx = 0; tdIdx < loadedTaskFile.Count; tdIdx++)
                    {
                        if (savedTaskData.ContainsKey("task_id") && ((string)savedTaskData["task_id"]) == loadedTaskFile[tdIdx].TaskId)
                        {
                            for (int i2 = 0; i2 < loadedTaskFile[tdIdx].TaskOptions.Count; i2++)
                            {
                                // Any single option with its requirements met, on any saved task
                                // of the category, keeps the category alive.
                                if (loadedTaskFile[tdIdx].TaskOptions[i2].PassVarReqs())
                                {
                                    return false; ;
                                }
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    private bool SaveTriggered(string bucket)
    {
        if (saveData != null)
        {
            // Read before DoFinalize, so the value passed to RegisterSaveData is the state before
            // finalizing.
            bool taskDataDirty = saveData.Dirty;

            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, taskDataDirty);
                return true;
            }
        }

        // Reached when no SaveFile was built, such as outside play mode, or when finalizing fails;
        // false tells the caller nothing was registered.
        gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");
        return false;
    }
}
