/*
 * Loads task definitions from JSON files and sorts the scene's task objects into active, available
 * and unavailable lists. A category is started per scene name, and its file is parsed once and
 * cached by file name. RegisterTasks copies each cached definition and binds it to the first
 * unbound scene gtTask whose object name equals the definition's MarkerName. It then initializes
 * that task and places it in one of the lists, or only registers it. OnUpdate polls each task's
 * availability and moves it between the lists, capped by the category's maxActiveTasks.
 * LoadInCostarTasks must run before ParseTaskJson reaches its extra "costar" definition, which is
 * built from a CSV row matched to the scene's project platform.
 */
using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.UI;
using pellaNo.Objects;
using pellaNo.Utilities;
using UnityEngine;

namespace pellaNo.Manager
{
	/// <summary>
	/// Class gt task manager.
	/// </summary>
	public class gtTaskManager : gtStaticComponent<gtTaskManager>
	{
		private const string taskManagerTypeId = "TMSD";
		private const string taskManagerName = "task_manager";
		private const int taskManagerVersion = 2;

		/// <summary>
		/// Class active category.
		/// </summary>
		public class ActiveCategory
		{
			/// <summary>
			/// The scene name.
			/// </summary>
			public string sceneName;
			/// <summary>
			/// The active category.
			/// </summary>
			public string activeCategory;
			/// <summary>The active category type. </summary>
			public TaskTypes activeCategoryType;
			/// <summary>
			/// The max active tasks.
			/// </summary>
			public int maxActiveTasks;
		}

		/// <summary>
		/// One row of the costar CSV filled by LoadInCostarTasks, with columns in field order from
		/// id to cooldown. ParseTaskJson picks the row whose id equals the project's Platform. A
		/// numeric cell that fails to parse leaves its field at 0.
		/// </summary>
		public class CostarTaskData
		{
			public string	id					= string.Empty;
			public int		energyCost			= 0;
			public int		xpReward			= 0;
			public int		cashReward			= 0;
			public int		gemReward			= 0;
			public float	gemRewardChance		= 0;
			public int		energyReward		= 0;
			public float	energyRewardChance	= 0;
			public int		eventReward			= 0;
			public int		projectReward		= 0;
			public int		cooldown			= 0;
		}

		/// <summary>
		/// The active categories.
		/// </summary>
		protected List<ActiveCategory> activeCategories = new List<ActiveCategory>();

		/// <summary>
		/// The loaded task files.
		/// </summary>
		protected Dictionary<string, List<TaskDefinition>> loadedTaskFiles = new Dictionary<string, List<TaskDefinition>>();
		/// <summary>
		/// The registered tasks.
		/// </summary>
		protected List<gtTask> registeredTasks = new List<gtTask>();

		/// <summary>
		/// The active tasks.
		/// </summary>
		protected List<gtTask> activeTasks = new List<gtTask>();

		/// <summary>
		/// The available tasks.
		/// </summary>
		protected List<gtTask> availableTasks = new List<gtTask>();

		/// <summary>
		/// The unavailable tasks.
		/// </summary>
		protected List<gtTask> unavailableTasks = new List<gtTask>();

		/// <summary>
		/// The task ids that have branches
		/// </summary>
		private Dictionary<string, Dictionary<string, TaskBranch>> markerTasks = new Dictionary<string, Dictionary<string, TaskBranch>>();

		/// <summary>
		/// The task src folder.
		/// </summary>
		public string TaskSrcFolder = string.Empty;

		/// <summary>
		/// The quest task prefab.
		/// </summary>
		public gtTaskUIObject QuestTaskPrefab;
		/// <summary>
		/// The project task prefab.
		/// </summary>
		public gtTaskUIObject ProjectTaskPrefab;

		/// <summary>
		/// Fallback CSV for LoadInCostarTasks, which first asks the asset bundle manager for a file
		/// with this asset's name and uses this asset only when that lookup returns null.
		/// </summary>
		public TextAsset		CostarTasks;

		/// <summary>
		/// Holds no list until LoadInCostarTasks runs, and ParseTaskJson reads it whenever the
		/// scene's project has a working helper.
		/// </summary>
		protected List<CostarTaskData>	costarTaskDatas;

		/// <summary>
		/// Raised by RaiseTaskComplete, which InitializeTask subscribes after TaskCompleted, so
		/// outside listeners run after any random promotion and save marking for that completion.
		/// </summary>
		public event Action<gtTask> OnTaskComplete;

		/// <summary>
		/// Starts the location's quest category with no cap, keyed by the location's UniqueId, then
		/// binds scene tasks. StartCategory returns early for a category already started, so
		/// re-entering a location does not add a second entry.
		/// </summary>
		public override void OnPostSceneChange(gtLocationData sceneData)
		{
			gtLocationData location = sceneData;
			if (location == null)
				return;
			// With no category name here, RegisterTasks still runs for any categories started
			// elsewhere under this location's UniqueId.
			if (!string.IsNullOrEmpty(location.taskCatagory))
			{
				StartCategory(TaskTypes.Quest, location.UniqueId, location.taskCatagory, int.MaxValue);
			}
			RegisterTasks(location);
		}

		protected override void OnUpdate()
		{
			// While the game manager syncs time with the server, no task changes list at all
			// during that frame.
			if (GameManager.Instance.SyncingTimeWithServer)
			{
				return;
			}

			if (unavailableTasks.Count > 0)
			{
				// Walks backwards because TaskBecameAvailable removes the task from this list, and
				// reverse order keeps the indices still to visit valid.
				for (int i = unavailableTasks.Count-1; i >= 0; i--)
				{
					gtTask task = unavailableTasks[i];
					if (task.IsAvailable())
						TaskBecameAvailable(task);
					
				}
			}
			// Runs after the first loop, so a task just moved here is rechecked in the same frame
			// and stays put because it is still available.
			if (availableTasks.Count > 0)
			{
				for (int i = availableTasks.Count-1; i >= 0; i--)
				{
					gtTask task = availableTasks[i];
					if (!task.IsAvailable())
						TaskBecameUnavailable(task);
					
				}
			}
			// Active tasks that lose availability drop to unavailable. No loop here promotes a
			// task from availableTasks; that happens through SetRandomTaskActive, RefreshTasks,
			// InitializeTask or an outside MoveTaskToActive call.
			if (activeTasks.Count > 0)
			{
				for (int i = activeTasks.Count-1; i >= 0; i--)
				{
					gtTask task = activeTasks[i];
					if (!task.IsAvailable())
						TaskBecameUnavailable(task);
					
				}
			}
		}
		
		/// <summary>
		/// Loads the task file.
		/// </summary>
		/// <returns><c>true</c>, if task file was loaded, <c>false</c> otherwise.</returns>
		/// <param name="filename">Filename.</param>
		public bool LoadTaskFile(string filename, string sceneName)
		{
			// The cache key is the file name alone, so sceneName affects only the first parse,
			// where it selects the project for the costar definition; later calls from another
			// scene get the same cached list.
			if (loadedTaskFiles.ContainsKey(filename))
				return true;

			// The task file is looked up under TaskSrcFolder with the category name as file name.
			TextAsset taskTextAsset = gtFileManager.LoadResource<TextAsset>(new AssetPath(TaskSrcFolder, filename, string.Empty));
			if (taskTextAsset == null)
			{
				gtLogger.LogError("manager", "The task file \"{0}\" does not exist in folder \"{1}\"", filename, TaskSrcFolder);
				return false;
			}

			// The top level must be a JSON object whose keys are task ids; any other shape gives
			// null and a logged error.
			var taskJson = MiniJSON.Json.Deserialize(taskTextAsset.text) as Dictionary<string, object>;
			if (taskJson == null)
			{
				gtLogger.LogError("manager", "Failed to parse task file \"{0}\"", filename);
				return false;
			}

			// Only a successful parse is cached, so a missing or broken file is retried on the
			// next call.
			loadedTaskFiles.Add(filename, ParseTaskJson(taskJson, filename, sceneName));

			return true;
		}

		/// <summary>
		/// Initializes the child task.
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="childId">Child identifier.</param>
		public void InitializeChildTask(gtTask task, string childId)
		{
			// Swaps the task onto a sibling definition from the same marker group that
			// RegisterTasks built. ParentId keeps the old TaskId for GetTaskParentDef. Save data
			// is cleared because it belonged to the old definition. If the marker or child id is
			// not in markerTasks, the task is left unchanged.
			if (markerTasks.ContainsKey(task.Definition.MarkerName) && markerTasks[task.Definition.MarkerName].ContainsKey(childId))
			{
				task.ParentId = task.Definition.TaskId;
				TaskDefinition def = markerTasks[task.Definition.MarkerName][childId].TaskDef;
				task.Definition = def;
				task.ClearSaveData();
			}
		}

		/// <summary>
		/// Determines if a task definition is a parent
		/// </summary>
		/// <returns><c>true</c> if this instance is task parent the specified task; otherwise, <c>false</c>.</returns>
		/// <param name="task">Task.</param>
		public bool IsTaskParent(gtTask task)
		{
			// The parent of a marker group is the first definition RegisterTasks met for that
			// marker, created as TaskBranch(true, ...); later definitions in that group get false.
			if (markerTasks.ContainsKey(task.Definition.MarkerName))
			{
				return markerTasks[task.Definition.MarkerName][task.Definition.TaskId].IsParent;
			}
			return false;
		}

		/// <summary>
		/// Gets the task parent def.
		/// </summary>
		/// <returns>The task parent def.</returns>
		/// <param name="task">Task.</param>
		public TaskDefinition GetTaskParentDef(gtTask task)
		{
			// ParentId is set only by InitializeChildTask. markerTasks is rebuilt on every
			// RegisterTasks call, so a parent missing from the latest rebuild gives null.
			if (markerTasks != null && markerTasks.ContainsKey(task.Definition.MarkerName) && markerTasks[task.Definition.MarkerName].ContainsKey(task.ParentId))
			{
				return markerTasks[task.Definition.MarkerName][task.ParentId].TaskDef;
			}
			return null;
		}

		/// <summary>
		/// Setup the task and add it to the active tasks list if necessary.
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="initialize">If set to <c>true</c> initialize.</param>
		public virtual void SetupTask(ActiveCategory activeCategory, gtTask task, bool initialize = true)
		{
			// Duplicates are detected by TaskId, not by object, so a second scene object carrying
			// an already registered TaskId is ignored. With initialize false the task is neither
			// initialized nor registered.
			if (TaskRegistered(task))
			{
				return;
			}
			if (initialize)
			{
				InitializeTask(activeCategory, task);
			}
		}

		/// <summary>
		/// Ends the task.
		/// </summary>
		/// <param name="task">Task.</param>
		public virtual void UnSetupTask(gtTask task)
		{
			// Undoes everything InitializeTask did: it deactivates the task, drops all three
			// subscriptions and removes the task from every list. Because it is also the
			// OnTaskDestroyed handler, a destroyed task removes itself. Removing a handler that
			// was never added is a no-op for C# events.
			task.SetActive(false);
			task.OnTaskComplete -= TaskCompleted;
			task.OnTaskComplete -= RaiseTaskComplete;
			task.OnTaskDestroyed -= UnSetupTask;
			registeredTasks.Remove(task);
			activeTasks.Remove(task);
			availableTasks.Remove(task);
			unavailableTasks.Remove(task);
		}

		/// <summary>
		/// Starts the category.
		/// </summary>
		/// <param name="categoryType">The type of category</param>
		/// <param name="sceneName">Scene name</param>
		/// <param name="category">Category.</param>
		/// <param name="maxActiveTasks">Max active tasks.</param>
		public virtual void StartCategory(TaskTypes categoryType, string sceneName, string category, int maxActiveTasks = int.MaxValue)
		{
			// A category is identified by scene name plus category id, and the category id also
			// serves as the task file name. Nothing is recorded if that file cannot be loaded.
			if (GetActiveCategory(sceneName, category) != null)
				return;

			if (!LoadTaskFile(category, sceneName))
				return;

			// maxActiveTasks is enforced in TaskBecameAvailable. For example, with a cap of 2 and
			// two active tasks, a third task that becomes available goes to availableTasks
			// instead.
			ActiveCategory activeTaskCategory = new ActiveCategory();
			activeTaskCategory.sceneName = sceneName;
			activeTaskCategory.activeCategory = category;
			activeTaskCategory.activeCategoryType = categoryType;
			activeTaskCategory.maxActiveTasks = maxActiveTasks;
			activeCategories.Add(activeTaskCategory);
		}

		/// <summary>
		/// Ends the category.
		/// </summary>
		/// <param name="sceneName">Scene name</param>
		/// <param name="categoryId">Category identifier.</param>
		public virtual void EndCategory(string sceneName, string categoryId)
		{
			// cleanup registered tasks
			List<gtTask> tasks = GetTasksByCategory(categoryId);
			// GetTasksByCategory returns a new list, so UnSetupTask can remove entries from
			// registeredTasks while this loop runs. The match is on CategoryId only, whatever
			// scene the task came from.
			for (int i = 0; i < tasks.Count; i++)
			{
				UnSetupTask(tasks[i]);
			}

			// remove active category
			List<ActiveCategory> tempList = new List<ActiveCategory>();
			// Rebuilds activeCategories without the matched entry. If no category matched, nothing
			// is filtered out, because every stored entry is a non-null object from StartCategory.
			ActiveCategory activeCategory = GetActiveCategory(sceneName, categoryId);
			for (int i = 0; i < activeCategories.Count; i++)
			{
				if (activeCategories[i] != activeCategory)
				{
					tempList.Add(activeCategories[i]);
				}
			}
			activeCategories = tempList;

			// Marked for save after both the tasks and the category are gone.
			gtGameManager.Instance.MarkForSave();
		}

		/// <summary>
		/// Gets the task by identifier.
		/// </summary>
		/// <returns>The task by identifier.</returns>
		/// <param name="taskId">Task identifier.</param>
		public gtTask GetTaskById(string taskId)
		{
			// Linear scan that returns the first registered task with this TaskId, or null.
			for (int i = 0; i < registeredTasks.Count; i++)
			{
				gtTask task = registeredTasks[i];
				if (task.Definition.TaskId == taskId)
				{
					return task;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the tasks by category.
		/// </summary>
		/// <returns>The tasks by category.</returns>
		/// <param name="categoryId">Category identifier.</param>
		public List<gtTask> GetTasksByCategory(string categoryId)
		{
			// Returns a fresh list, so callers can unregister tasks while iterating over it.
			List<gtTask> taskList = new List<gtTask>();
			for (int i = 0; i < registeredTasks.Count; i++)
			{
				gtTask task = registeredTasks[i];
				if (task.Definition.CategoryId == categoryId)
				{
					taskList.Add(task);
				}
			}
			return taskList;
		}

		public void RefreshTasks(gtTask[] tasks = null, bool initializeTask = true)
		{
			// Binds definitions for the current location first, including any extra tasks passed
			// in; SetupTask's TaskId check keeps already registered tasks from being set up twice.
			RegisterTasks(gtLocation.CurrentLocation.Data, tasks, initializeTask);
			// Re-sorts the registered tasks of every active category, from all scenes. IsActive
			// tasks go to active, and other non-disabled tasks go to unavailable for OnUpdate to
			// promote. Disabled tasks stay in whatever list they were in.
			for (int i = 0; i < activeCategories.Count; i++)
			{
				List<gtTask> categoryTasks = GetTasksByCategory(activeCategories[i].activeCategory);
				for (int ii = 0; ii < categoryTasks.Count; ii++)
				{
					gtTask task = categoryTasks[ii];
					if (task.IsActive())
						MoveTaskToActive(task);
					else if (!task.IsDisabled())
						MoveTaskToUnavailable(task);
				}
			}
		}

		/// <summary>
		/// Gets the task definitions.
		/// </summary>
		/// <returns>The task definitions.</returns>
		/// <param name="categoryId">Category identifier.</param>
		public List<TaskDefinition> GetTaskDefinitions(string categoryId, string sceneName)
		{
			LoadTaskFile(categoryId, sceneName);
			// Returns the cached list itself, so a caller that edits it changes what later
			// RegisterTasks calls copy from.
			return loadedTaskFiles[categoryId];
		}

		/// <summary>
		/// Debugs the print tasks.
		/// </summary>
		/// <returns>The print tasks.</returns>
		public string DebugPrintTasks()
		{
			if (registeredTasks.Count == 0)
			{
				// Output uses Unity rich-text bold tags and is meant for on-screen debug text.
				return "<b>There are no tasks in this scene</b>\n";
			}
			string taskPrint = string.Empty;

			taskPrint += "<b>Active Tasks:</b>\n";
			foreach (gtTask task in activeTasks)
			{
				taskPrint += string.Format("\t{0} : {1}\n", task.Definition.CategoryId, task.Definition.TaskId);
			}

			taskPrint += "\n<b>Available Tasks:</b>\n";
			foreach (gtTask task in availableTasks)
			{
				taskPrint += string.Format("\t{0} : {1}\n", task.Definition.CategoryId, task.Definition.TaskId);
			}

			taskPrint += "\n<b>Unavailable Tasks:</b>\n";
			foreach (gtTask task in unavailableTasks)
			{
				taskPrint += string.Format("\t{0} : {1}\n", task.Definition.CategoryId, task.Definition.TaskId);
			}

			taskPrint += "\n<b>All Registered Tasks:</b>\n";
			foreach (gtTask task in registeredTasks)
			{
				taskPrint += string.Format("\t{0} : {1}\n", task.Definition.CategoryId, task.Definition.TaskId);
			}

			return taskPrint;
		}

		/// <summary>
		/// Registers the task.
		/// </summary>
		/// <param name="task">Task.</param>
		public void RegisterTask(gtTask task)
		{
			// No duplicate check here; the TaskId check lives in SetupTask, and RegisterTasks
			// calls this directly only when initializeTask is false.
			registeredTasks.Add(task);
		}

		/// <summary>
		/// Initializes the task.
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="taskLoadingData">Loading data</param>
		protected virtual void InitializeTask(ActiveCategory activeCategory, gtTask task, Dictionary<string, object> taskLoadingData = null, gtTaskUIObject taskPrefab = null)
		{
			// When no prefab is passed, it is chosen from the category type; types other than
			// Quest and Project leave it null.
			if (taskPrefab == null)
			{
				switch (activeCategory.activeCategoryType)
				{
					case TaskTypes.Quest:
						taskPrefab = QuestTaskPrefab;
						break;
					case TaskTypes.Project:
						taskPrefab = ProjectTaskPrefab;
						break;
				}
			}
			task.Initialize(taskPrefab, taskLoadingData);
			// TaskCompleted is added before RaiseTaskComplete, so internal bookkeeping runs before
			// outside listeners are notified.
			task.OnTaskComplete += TaskCompleted;
			task.OnTaskComplete += RaiseTaskComplete;
			task.OnTaskDestroyed += UnSetupTask;
			RegisterTask(task);

			// Tasks already active go straight to the active list, other non-disabled tasks start
			// as unavailable until OnUpdate sees IsAvailable, and disabled tasks stay registered
			// but in no state list.
			if (task.IsActive())
			{
				MoveTaskToActive(task);
				return;
			}
			if (!task.IsDisabled())
				MoveTaskToUnavailable(task);
		}

		private void RaiseTaskComplete(gtTask task)
		{
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			Action<gtTask> handler = OnTaskComplete;
			if (handler != null)
				handler(task);
		}

		/// <summary>
		/// Tasks the completed.
		/// </summary>
		/// <param name="task">Task.</param>
		protected virtual void TaskCompleted(gtTask task)
		{
			// The category is looked up under the current location's UniqueId. A task whose
			// category was started under another scene name is neither followed up nor marked for
			// save.
			ActiveCategory activeCategory = GetActiveCategory(gtLocation.CurrentLocation.Data.UniqueId, task.Definition.CategoryId);
			if (activeCategory == null)
			{
				return; // All tasks should have a category
			}

			if (activeCategory.activeCategoryType == TaskTypes.Project)
			{
				// In a project category, finishing a task promotes one random available task from
				// the same category.
				SetRandomTaskActive(task.Definition.CategoryId);
			}

			gtGameManager.Instance.MarkForSave();
		}

		/// <summary>
		/// Move task to active list
		/// </summary>
		/// <param name="task">Task.</param>
		public void MoveTaskToActive(gtTask task)
		{
			// All three Move methods return early when the task is already in the target list, and
			// they remove it from the other two. A task is therefore in at most one state list,
			// and its SetActive flag matches the list.
			if (activeTasks.Contains(task))
				return;

			task.SetActive(true);
			availableTasks.Remove(task);
			unavailableTasks.Remove(task);
			activeTasks.Add(task);
		}

		/// <summary>
		/// Moves the task to the available list.
		/// </summary>
		/// <param name="task">Task.</param>
		protected void MoveTaskToAvailable(gtTask task)
		{
			if (availableTasks.Contains(task))
				return;

			// A task waiting in the available list is deactivated, just as in the unavailable
			// list; only activeTasks holds active tasks.
			task.SetActive(false);
			activeTasks.Remove(task);
			unavailableTasks.Remove(task);
			availableTasks.Add(task);
		}

		/// <summary>
		/// Moves the task to the unavailable list.
		/// </summary>
		/// <param name="task">Task.</param>
		protected void MoveTaskToUnavailable(gtTask task)
		{
			if (unavailableTasks.Contains(task))
				return;

			task.SetActive(false);
			availableTasks.Remove(task);
			activeTasks.Remove(task);
			unavailableTasks.Add(task);
		}

		/// <summary>
		/// Creates the task option.
		/// </summary>
		/// <returns>The task option.</returns>
		protected virtual gtTaskOption CreateTaskOption()
		{
			// Factory used for every JSON option, so a subclass can supply its own option type;
			// the costar option in ParseTaskJson is created directly instead.
			return new gtTaskOption();
		}

		protected void LoadInCostarTasks()
		{
			// Replaces any earlier rows, so calling this again reloads the data rather than
			// appending to it.
			costarTaskDatas = new List<CostarTaskData>();

			TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>(CostarTasks.name);

			if (csv == null)
			{
				csv = CostarTasks;
			}

			List<List<string>> csvRows = gtCSV.GetCSVDataFromTextAsset(csv);

			// Row 0 is skipped as the header, and each following row must have at least 11 cells.
			for (int i = 1; i < csvRows.Count; i++)
			{
				CostarTaskData data = new CostarTaskData();

				data.id						= csvRows[i][0];
				// A failed TryParse leaves the field at 0. Integers use the current culture, while
				// the two chance columns use the invariant culture with thousands separators
				// allowed, so "0.25" reads as 0.25 in any locale.
				int.TryParse(	csvRows[i][1], out data.energyCost);
				int.TryParse(	csvRows[i][2], out data.xpReward);
				int.TryParse(	csvRows[i][3], out data.cashReward);
				int.TryParse(	csvRows[i][4], out data.gemReward);
				float.TryParse(	csvRows[i][5], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out data.gemRewardChance);
				int.TryParse(	csvRows[i][6], out data.energyReward);
				float.TryParse(	csvRows[i][7], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out data.energyRewardChance);
				int.TryParse(	csvRows[i][8], out data.eventReward);
				int.TryParse(	csvRows[i][9], out data.projectReward);
				int.TryParse(	csvRows[i][10], out data.cooldown);

				costarTaskDatas.Add(data);
			}
		}

		/// <summary>
		/// The base version accepts every definition. isMarkerParent is true when the definition
		/// was the first one seen for its marker in this RegisterTasks pass.
		/// </summary>
		protected virtual bool IsTaskActiveChild(TaskDefinition taskDef, bool isMarkerParent)
		{
			return true;
		}
		/// <summary>
		/// Registers the tasks.
		/// </summary>
		public void RegisterTasks(gtLocationData locData, gtTask[] tasks = null, bool initializeTask = true, bool isPetTask = false)
		{
			// Cleared before the null check, so even a call with no location empties the marker
			// groups used by InitializeChildTask, IsTaskParent and GetTaskParentDef.
			markerTasks.Clear();
			if (locData == null)
				return;
			
			// Only categories started under this location's UniqueId take part; with none, nothing
			// is bound.
			List<ActiveCategory> categories = GetActiveCategories(locData.UniqueId);
			if (categories.Count == 0)
			{
				return;
			}

			// Also update the registered tasks and set them up
			gtHuntPeck[] huntPeckList = UnityEngine.Object.FindObjectsOfType<gtHuntPeck>();

			List<gtTask> foundTasks = new List<gtTask>();
			// Candidates are the gtTask components that Unity's FindObjectsOfType returns, which
			// excludes inactive objects, plus any tasks passed in by the caller.
			gtTask[] sceneTasks = UnityEngine.Object.FindObjectsOfType<gtTask>();
			foundTasks.AddRange(sceneTasks);
			if (tasks != null)
				foundTasks.AddRange(tasks);

			PartyManager partyMgr = GameManager.Instance.GetGtComponent<PartyManager>();
			Player player = GameManager.Instance.GetGtComponent<Player>();

			for (int i = 0; i < categories.Count; i++)
			{
				List<TaskDefinition> definitions = null;
				// A category whose file was never loaded is skipped.
				if (!loadedTaskFiles.TryGetValue(categories[i].activeCategory, out definitions))
				{
					continue;
				}

				var definitionCount = definitions.Count;
				for (int ii = 0; ii < definitionCount; ii++)
				{
					// A new TaskDefinition is built from the cached one, and that new object is
					// what receives SceneName and is bound to a task.
					TaskDefinition def = new TaskDefinition(definitions[ii]);
					// The name is the location id with the project name appended without a
					// separator, so "loc1" and "P" give "loc1P".
					def.SceneName = GetProjectSceneName(locData);
					bool isMarkerParent = false;

					// Collect information needed to determine which tasks are active
					if (!string.IsNullOrEmpty(def.TaskId))
					{
						// During a party the host only gets host tasks and guests only guest tasks
						PartyManager.Party party = partyMgr.GetCurrentParty();
						// During a party, the host keeps only ids without "guest", and guests keep
						// only ids containing it, by case-sensitive substring. Skipped definitions
						// never enter markerTasks.
						if (party != null)
						{
							bool isGuestTask = def.TaskId.Contains("guest");
							bool isHost = party.HostId == player.PlayerId;
							if ((isHost && isGuestTask) || (!isHost && !isGuestTask))
								continue;
						}

						// The first definition seen for a marker opens a group and becomes its
						// parent. Later definitions for that marker join as children, and a
						// repeated TaskId keeps its first branch. Definitions with an empty TaskId
						// skip grouping entirely.
						if (markerTasks.ContainsKey(def.MarkerName))
						{
							if (!markerTasks[def.MarkerName].ContainsKey(def.TaskId))
							{
								TaskBranch branch = new TaskBranch(false, def);
								markerTasks[def.MarkerName][def.TaskId] = branch;
							}
						}
						else
						{
							TaskBranch branch = new TaskBranch(true, def);
							Dictionary<string, TaskBranch> taskGroup = new Dictionary<string, TaskBranch>();
							taskGroup.Add(def.TaskId, branch);
							markerTasks.Add(def.MarkerName, taskGroup);
							isMarkerParent = true;
						}
					}

					// In pet-task mode the child filter is bypassed, so the definition is always
					// tried for binding.
					if (!isPetTask && !IsTaskActiveChild(def, isMarkerParent))
						continue;

					for (int taskIdx = 0; taskIdx < foundTasks.Count; taskIdx++)
					{
						gtTask task = foundTasks[taskIdx];
						// Binds to the first candidate with no definition whose object name equals
						// the marker name, and the break stops the search there. Each definition
						// therefore claims at most one task, and a task bound earlier is never
						// rebound.
						if (task.Definition == null && def.MarkerName == task.name)
						{
							task.Definition = def;
							// The hunt object is matched by GameObject name. If none matches, a
							// warning is logged but the task is still set up.
							if (!string.IsNullOrEmpty(def.HuntMarkerName))
							{
								bool foundHuntObject = false;
								for (int hindIdx = 0; hindIdx < huntPeckList.Length; hindIdx++)
								{
									if (def.HuntMarkerName == huntPeckList[hindIdx].name)
									{
										task.HuntPeckObj = huntPeckList[hindIdx];
										foundHuntObject = true;
										break;
									}
								}

								if (!foundHuntObject)
								{
									gtLogger.LogWarning("manager", "Could not find a gtHuntPeck component for the task definition \"{0}\", make sure there is a gtHuntPeck component attached to the \"{1}\" marker", def.TaskId, def.HuntMarkerName);
								}
							}
							
							// Without initialization the task is only registered, with no prefab,
							// subscriptions or list placement.
							if (initializeTask)
							{
								SetupTask(categories[i], task);
							}
							else
							{
								RegisterTask(task);
							}
							break;
						}
					}

					// In pet-task mode both loops stop after the first definition that passes the
					// party filter, whether or not a scene task was bound to it.
					if (isPetTask)
						break;
				}

				if (isPetTask)
					break;
			}
		}

		/// <summary>
		/// Determines if this instance is task registered the specified task.
		/// </summary>
		/// <param name="task">Task.</param>
		private bool TaskRegistered(gtTask task)
		{
			for (int i = 0; i < registeredTasks.Count; i++)
			{
				// Matches on TaskId alone, so the same id in a different category also counts as
				// registered.
				if (task.Definition.TaskId == registeredTasks[i].Definition.TaskId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the active task category.
		/// </summary>
		/// <returns>The task category.</returns>
		/// <param name="sceneName">Scene name.</param>
		/// <param name="category">Category.</param>
		public ActiveCategory GetActiveCategory(string sceneName, string category)
		{
			for (int i = 0; i < activeCategories.Count; i++) {
				// Both scene name and category must match exactly, using ordinal string equality.
				if (activeCategories[i].sceneName == sceneName && activeCategories[i].activeCategory == category) {
					return activeCategories[i];
				}
			}
			return null;
		}

		private List<ActiveCategory> GetActiveCategories(string sceneName)
		{
			// Returns a new list of every category started under this scene name, in start order.
			List<ActiveCategory> tmpList = new List<ActiveCategory>();
			for (int i = 0; i < activeCategories.Count; i++) {
				if (activeCategories[i].sceneName == sceneName) {
					tmpList.Add(activeCategories[i]);
				}
			}
			return tmpList;
		}

		/// <summary>
		/// Gets the active category tasks.
		/// </summary>
		/// <returns>The active category tasks.</returns>
		/// <param name="category">Category.</param>
		/// <param name="list">List.</param>
		private List<gtTask> GetActiveCategoryTasks(string category, List<gtTask> list)
		{
			// Filters the given state list by CategoryId, leaving the list itself untouched.
			List<gtTask> tmpList = new List<gtTask>();
			for (int i = 0; i < list.Count; i++) {
				if (category == list[i].Definition.CategoryId) {
					tmpList.Add(list[i]);
				}
			}
			return tmpList;
		}

		/// <summary>
		/// Sets the random task active.
		/// </summary>
		/// <param name="category">Category.</param>
		private void SetRandomTaskActive(string category)
		{
			List<gtTask> tasks = GetActiveCategoryTasks(category, availableTasks);
			if (tasks.Count == 0)
				return;
			
			// Unity's integer Random.Range excludes its maximum, so three candidates give an index
			// of 0, 1 or 2. This promotion does not check maxActiveTasks.
			int taskIndex = UnityEngine.Random.Range(0, tasks.Count);
			gtTask availableTask = tasks[taskIndex];
			MoveTaskToActive(availableTask);
		}

		/// <summary>
		/// Removes the task from lists.
		/// </summary>
		/// <param name="task">Task.</param>
		private void RemoveTaskFromLists(gtTask task)
		{
			// Unlike UnSetupTask, this leaves the task in registeredTasks and keeps its event
			// subscriptions.
			task.SetActive(false);
			activeTasks.Remove(task);
			availableTasks.Remove(task);
			unavailableTasks.Remove(task);
		}

		private string GetProjectSceneName(gtLocationData locData)
		{
			ProjectManager projMgr = GameManager.Instance.GetGtComponent<ProjectManager>();
			gtProjectManager.ProjectInstance projectInstance = projMgr.GetProjectInstance(locData);
			
			// The base name comes from the current location, while locData only selects the
			// project instance whose name is appended.
			string sceneName = gtLocation.CurrentLocation.Data.UniqueId;
			if (projectInstance != null) {
				sceneName += projMgr.GetProjectName(projectInstance.ProjectDefinition);
			}

			return sceneName;
		}

		/// <summary>
		/// Tasks the became available.
		/// </summary>
		/// <param name="task">Task.</param>
		private void TaskBecameAvailable(gtTask task)
		{
			// Without a current location or a matching category, the task stays in
			// unavailableTasks and OnUpdate checks it again next frame.
			gtLocationData location = gtLocation.CurrentLocation.Data;
			if (location == null)
			{
				return;
			}

			ActiveCategory activeCategory = GetActiveCategory(location.UniqueId, task.Definition.CategoryId);
			if (activeCategory == null)
			{
				return; // All tasks should have a category
			}
			List<gtTask> activeList = GetActiveCategoryTasks(activeCategory.activeCategory, activeTasks);
			// The cap counts active tasks with the same CategoryId, and the "costar" task bypasses
			// it. With a cap of 1 and one active task, costar still becomes active while any other
			// task goes to available.
			if (activeList.Count < activeCategory.maxActiveTasks || task.Definition.TaskId == "costar") {
				MoveTaskToActive(task);
				return;
			}
			MoveTaskToAvailable(task);
		}

		/// <summary>
		/// Tasks the became unavailable.
		/// </summary>
		/// <param name="task">Task.</param>
		private void TaskBecameUnavailable(gtTask task)
		{
			gtLocationData location = gtLocation.CurrentLocation.Data;
			if (location == null)
			{
				return;
			}

			// Same guard as TaskBecameAvailable; a task with no matching category stays in its
			// current list.
			ActiveCategory activeCategory = GetActiveCategory(location.UniqueId, task.Definition.CategoryId);
			if (activeCategory == null)
			{
				return; // All tasks should have a category
			}

			MoveTaskToUnavailable(task);
		}
		
		private void ClearRegisteredTasks()
		{
			// Clears all four lists but, unlike UnSetupTask, neither deactivates the tasks nor
			// removes their event handlers.
			registeredTasks.Clear();
			activeTasks.Clear();
			availableTasks.Clear();
			unavailableTasks.Clear();
		}

		/// <summary>
		/// Parses the task json.
		/// </summary>
		/// <returns>The task json.</returns>
		/// <param name="json">Json.</param>
		private List<TaskDefinition> ParseTaskJson(Dictionary<string, object> json, string filename, string sceneName)
		{
			List<TaskDefinition> definitions = new List<TaskDefinition>();
			// Each top-level key becomes a TaskId. options_visible defaults to 1 and locked
			// defaults to 0 when absent.
			foreach (var definitionKeyPair in json)
			{
				string taskId = definitionKeyPair.Key;
				var definition = definitionKeyPair.Value as Dictionary<string, object>;
				TaskDefinition taskDefinition = new TaskDefinition();
				taskDefinition.TaskOptions = new List<gtTaskOption>();
				taskDefinition.TaskId = taskId;
				taskDefinition.CategoryId = gtConvert.ConvertJsonValue<string>(definition, "category_id");
				taskDefinition.MarkerName = gtConvert.ConvertJsonValue<string>(definition, "marker_name");
				taskDefinition.HuntMarkerName = gtConvert.ConvertJsonValue<string>(definition, "hunt_marker_name");
				taskDefinition.VisibleOptions = gtConvert.ConvertJsonValue<int>(definition, "options_visible", 1);
				taskDefinition.Locked = gtConvert.ConvertJsonValue<int>(definition, "locked", 0);
				if (definition.ContainsKey("task_options"))
				{
					List<object> optionsJson = definition["task_options"] as List<object>;
					foreach (object optionJsonObj in optionsJson)
					{
						var optionJson = optionJsonObj as Dictionary<string, object>;
						var option = CreateTaskOption();
						if (optionJson.ContainsKey("target_id"))
						{
							option.TaskTargetId = gtConvert.ConvertJsonValue<string>(optionJson, "target_id");
						}
						if (string.IsNullOrEmpty(option.TaskTargetId))
						{
							option.TaskTargetId = taskId;
						}
						option.Text = gtConvert.ConvertJsonValue<string>(optionJson, "text");
						// Text is localized at parse time, so the cached definitions keep the
						// language that was active when the file was first loaded.
						option.Text = Objects.gtScriptableObject<gtLocalizationManager>.Instance.GetLocalizedString(option.Text);
						// Missing cost, reward and requirement blocks become empty lists, so later
						// code can iterate them without null checks.
						if (optionJson.ContainsKey("first_time_costs"))
						{
							option.FirstTimeCosts = ParseCurrency(optionJson["first_time_costs"] as Dictionary<string, object>);
						}
						else
						{
							option.FirstTimeCosts = new List<TaskCurrency>();
						}
						// Without a per_click_costs block the option needs one click and has no
						// per-click costs; with the block but no total_clicks, the count also
						// defaults to 1.
						if (optionJson.ContainsKey("per_click_costs"))
						{
							var perClickJson = optionJson["per_click_costs"] as Dictionary<string, object>;
							option.TotalClicksRequired = gtConvert.ConvertJsonValue<int>(perClickJson, "total_clicks", 1);
							if (perClickJson.ContainsKey("costs"))
							{
								var perClick = ParseCurrency(perClickJson["costs"] as Dictionary<string, object>);
								if (perClick != null)
								{
									option.PerClickCosts = perClick;
								}
							}
							else
							{
								option.PerClickCosts = new List<TaskCurrency>();
							}
						}
						else
						{
							option.TotalClicksRequired = 1;
							option.PerClickCosts = new List<TaskCurrency>();
						}
						if (optionJson.ContainsKey("rewards"))
						{
							option.Rewards = ParseCurrency(optionJson["rewards"] as Dictionary<string, object>);
						}
						else
						{
							option.Rewards = new List<TaskCurrency>();
						}
						// Cooldown, level and fame limits are set only when their key is present;
						// otherwise the option keeps its own initial values.
						if (optionJson.ContainsKey("cooldown"))
						{
							option.Cooldown = gtConvert.ConvertJsonValue<int>(optionJson, "cooldown", 0);
						}
						if (optionJson.ContainsKey("min_level"))
						{
							option.MinLevel = gtConvert.ConvertJsonValue<int>(optionJson, "min_level", 0);
						}
						if (optionJson.ContainsKey("max_level"))
						{
							option.MaxLevel = gtConvert.ConvertJsonValue<int>(optionJson, "max_level", 0);
						}
						if (optionJson.ContainsKey("min_fame"))
						{
							option.MinFame = gtConvert.ConvertJsonValue<double>(optionJson, "min_fame", 0);
						}
						if (optionJson.ContainsKey("max_fame"))
						{
							option.MaxFame = gtConvert.ConvertJsonValue<double>(optionJson, "max_fame", 0);
						}
						if (optionJson.ContainsKey("famereward"))
						{
							option.FameReward = gtConvert.ConvertJsonValue<double>(optionJson, "famereward", 0);
						}
						// energyreward is an object with amount and chance; the chance is read as
						// a double and narrowed to float.
						if (optionJson.ContainsKey("energyreward"))
						{
							var energyReward = optionJson["energyreward"] as Dictionary<string, object>;
							if (energyReward.ContainsKey("amount"))
							{
								option.EnergyRewardAmount = gtConvert.ConvertJsonValue<int>(energyReward, "amount", 0);
							}
							if (energyReward.ContainsKey("chance"))
							{
								option.EnergyRewardChance = (float)gtConvert.ConvertJsonValue<double>(energyReward, "chance", 0);
							}
						}
						if (optionJson.ContainsKey("var_reqs"))
						{
							option.VarReqs = ParseVarReqs(optionJson["var_reqs"] as Dictionary<string, object>);
						}
						else
						{
							option.VarReqs = new List<TaskVarReq>();
						}
						if (optionJson.ContainsKey("var_changes"))
						{
							option.VarChanges = ParseVarChanges(optionJson["var_changes"] as Dictionary<string, object>);
						}
						else
						{
							option.VarChanges = new List<TaskVarChange>();
						}
						if (optionJson.ContainsKey("event"))
						{
							option.Event = ParseEvent(optionJson["event"] as Dictionary<string, object>);
						}
						if (optionJson.ContainsKey("mastery"))
						{
							option.Mastery = gtConvert.ConvertJsonValue<string>(optionJson, "mastery");
						}
						// Only "host" or "guest" marks a party option; any other value clears the
						// flag, and an absent key leaves the option's default.
						if (optionJson.ContainsKey("partyType"))
						{
							option.PartyType = gtConvert.ConvertJsonValue<string>(optionJson, "partyType");
							if (option.PartyType == "host" || option.PartyType == "guest")
							{
								option.IsPartyTask = true;
							}
							else
							{
								option.IsPartyTask = false;
							}
						}
						taskDefinition.TaskOptions.Add(option);
					}
				}
				// Only a warning is logged; the definition is still added with fewer options than
				// it asks to show.
				if (taskDefinition.TaskOptions.Count < taskDefinition.VisibleOptions)
				{
					// There aren't enough task options for the ones that are suppose to be visible
					gtLogger.LogWarning("tasks", "Visible options count higher than actual options defined for task: " + taskId);
				}

				definitions.Add(taskDefinition);
			}

			ProjectManager projectMgr = GameManager.Instance.GetGtComponent<ProjectManager>();

			// The costar definition is added only when the scene's project has at least one scene
			// whose first entry has a working helper and a CSV row id equals the project's
			// Platform.
			gtProjectManager.ProjectInstance pInst = projectMgr.GetProjectInstanceForScene(sceneName);
			if (pInst != null && pInst.ProjectDefinition.ProjectScenes != null && pInst.ProjectDefinition.ProjectScenes.Count > 0 && pInst.ProjectDefinition.ProjectScenes[0].WorkingHelper != null)
			{
				CostarTaskData	taskData = null;
				for(int index = 0; index < costarTaskDatas.Count; ++index)
				{
					if(costarTaskDatas[index].id == pInst.ProjectDefinition.Platform)
					{
						taskData = costarTaskDatas[index];
						break;
					}
				}

				if(taskData != null)
				{
					TaskDefinition	taskDef		= new TaskDefinition();
					// It takes the category of the first JSON definition so it falls under the
					// same category as the file. Its MarkerName is the helper's anchor node, so
					// RegisterTasks binds it to the scene object with that name.
					taskDef.CategoryId			= definitions[0].CategoryId;
					taskDef.HuntMarkerName		= string.Empty;
					taskDef.Locked				= 0;
					taskDef.MarkerName			= pInst.ProjectDefinition.ProjectScenes[0].WorkingHelper.TaskAnchorNode;
					// TaskBecameAvailable looks for this exact id to exempt the task from the
					// category cap.
					taskDef.TaskId				= "costar";
					taskDef.VisibleOptions		= 1;
					taskDef.TaskOptions			= new List<gtTaskOption>();

					gtTaskOption option			= new gtTaskOption();
					option.Cooldown				= taskData.cooldown;
					option.GemReward			= taskData.gemReward;
					option.GemRewardChance		= taskData.gemRewardChance;
					option.EnergyRewardAmount	= taskData.energyReward;
					option.EnergyRewardChance	= taskData.energyRewardChance;
					TaskCurrency energyCost		= new TaskCurrency("energy", 1);		// 1 energy per click
					option.PerClickCosts.Add(energyCost);
					option.Text					= pInst.ProjectDefinition.ProjectScenes[0].WorkingHelper.TaskName;
					// Each click costs 1 energy, and the click count is the CSV energyCost, so an
					// energyCost of 5 means 5 clicks and 5 energy in total.
					option.TotalClicksRequired	= taskData.energyCost;

					TaskVarReq taskVarReq		= new TaskVarReq();
					// The two range values form one min/max pair, in the same flat layout that
					// ParseVarReqs produces.
					taskVarReq.Name				= "##_costar";
					taskVarReq.Ranges			= new List<int>();
					taskVarReq.Ranges.Add(999);
					taskVarReq.Ranges.Add(1000);
					option.VarReqs.Add(taskVarReq);

					// Only positive rewards are added; a zero or negative cell adds no currency
					// entry.
					if(taskData.cashReward > 0)
					{
						TaskCurrency cashReward = new TaskCurrency("cash", taskData.cashReward);
						option.Rewards.Add(cashReward);
					}

					if(taskData.xpReward > 0)
					{
						TaskCurrency xpReward = new TaskCurrency("xp", taskData.xpReward);
						option.Rewards.Add(xpReward);
					}

					if(taskData.eventReward > 0)
					{
						TaskCurrency eventReward = new TaskCurrency("promoEvent", taskData.eventReward);
						option.Rewards.Add(eventReward);
					}

					if(taskData.projectReward > 0)
					{
						TaskCurrency projectReward = new TaskCurrency("project", taskData.projectReward);
						option.Rewards.Add(projectReward);
					}
					

					taskDef.TaskOptions.Add(option);

					definitions.Add(taskDef);
				}
			}

			return definitions;
		}

		private List<TaskVarReq> ParseVarReqs(Dictionary<string, object> varReqsJson)
		{
			// Each variable maps to an array of range objects that is flattened into Ranges as
			// min,max pairs. A missing min becomes int.MinValue and a missing max becomes
			// int.MaxValue, so [{min:2},{max:5}] gives [2, MaxValue, MinValue, 5].
			List<TaskVarReq> varReqs = new List<TaskVarReq>();
			foreach (var varReqPair in varReqsJson)
			{
				var varName = varReqPair.Key;
				var rangesJson = varReqPair.Value as List<object>;
				TaskVarReq varReq = new TaskVarReq();
				varReq.Name = varName;
				varReq.Ranges = new List<int>();
				for (int rangeIdx = 0; rangeIdx < rangesJson.Count; rangeIdx++)
				{
					var rangeJson = rangesJson[rangeIdx] as Dictionary<string, object>;
					varReq.Ranges.Add(gtConvert.ConvertJsonValue<int>(rangeJson, "min", int.MinValue));
					varReq.Ranges.Add(gtConvert.ConvertJsonValue<int>(rangeJson, "max", int.MaxValue));
				}
				varReqs.Add(varReq);
			}
			return varReqs;
		}

		private List<TaskVarChange> ParseVarChanges(Dictionary<string, object> varChangesJson)
		{
			List<TaskVarChange> varChanges = new List<TaskVarChange>();
			foreach (var varChangePair in varChangesJson)
			{
				var varChangeJson = varChangePair.Value as Dictionary<string, object>;
				TaskVarChange changeVar = new TaskVarChange();
				var varName = varChangePair.Key;
				string type = string.Empty;
				// "set" wins when both keys appear. An entry with neither key is skipped.
				if (varChangeJson.ContainsKey("set"))
				{
					type = "set";
				}
				else if (varChangeJson.ContainsKey("change"))
				{
					type = "change";
				}
				else
				{
					continue;
				}
				changeVar.Name = varName;
				changeVar.Type = type;
				// Convert.ToInt32 accepts whichever numeric type the JSON parser produced; a
				// fractional value rounds to nearest with ties to even, so 2.5 becomes 2.
				changeVar.Amount = Convert.ToInt32(varChangeJson[type]);
				varChanges.Add(changeVar);
			}
			return varChanges;
		}

		private TaskEvent ParseEvent(Dictionary<string, object> eventJson)
		{
			// The name is converted to a string; params is kept only when it is a JSON array and
			// is otherwise null.
			return new TaskEvent()
			{
				Name = Convert.ToString(eventJson["name"]),
				EventParams = eventJson["params"] as List<object>
			};
		}

		private List<TaskCurrency> ParseCurrency(Dictionary<string, object> currencyJson)
		{
			// Each key is a currency name and each value its amount, so {"cash":100,"xp":5} gives
			// two entries in dictionary order.
			List<TaskCurrency> currencyCosts = new List<TaskCurrency>();
			foreach (var costPair in currencyJson)
			{
				TaskCurrency cost = new TaskCurrency(costPair.Key, Convert.ToInt32(costPair.Value));
				currencyCosts.Add(cost);
			}
			return currencyCosts;
		}
	}
}
