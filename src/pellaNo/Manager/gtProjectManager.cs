/*
 * Loads project definitions, roles, prefixes and date data from JSON text assets when the
 * component wakes, preferring a same-named asset-bundle file over each built-in asset. It then
 * runs projects: starting one turns a definition into a ProjectInstance, adds it to
 * projectInstances, starts its task categories in gtTaskManager and marks it InProgress in the
 * variable table. Each frame OnUpdate ends instances whose time is up, and ProgressProject ends
 * one early once its progress reaches the target. Ending an instance reverses those steps and
 * records Completed. currentActiveProject is chosen from the instance list after each scene change
 * and cleared when that instance ends. Subclasses hook in through the protected virtual callbacks
 * and Parse methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using MiniJSON;

using pellaNo.Objects;
using pellaNo.Utilities;


namespace pellaNo.Manager
{
	/// <summary>
	/// Singleton-style component that owns every loaded definition table and every running project;
	/// the nested public classes are plain data holders filled by the JSON parsing region below.
	/// </summary>
	public class gtProjectManager : gtStaticComponent<gtProjectManager>
	{
		// gtComponent Variables -----------------------------------------|
		//---------------------------------------------------------------|
		// These classes are public so they can be easily parsed as JSONS|
		//---------------------------------------------------------------|
		//------------------------------Project Structure-------------------------------
		// [HasNone\ <= Project		<= ProjectRole		<= Requirements(s) <= Ranges(s)
		//					<= ProjectPrefixes	<= Requirements(s) <= Ranges(s)
		//					<= ProjectVariable
		//					<= ProjectScripted (list)  <= QuestID(s) (list)
		//--------------------------------------------------------------------------------

		public enum ProjectVariable
		{
			/// <summary>
			/// Stored in the variable table as its int value under the definition's Name: Inactive
			/// is 0, InProgress is 1, Completed is 2.
			/// </summary>
			Inactive,
			InProgress,
			Completed
		}

		/// <summary>
		/// Chooses how many tasks of a category StartProject asks for: Random passes the category's
		/// DisplayAmt, any other value passes int.MaxValue. ParseTaskCategory only produces All or
		/// Random.
		/// </summary>
		public enum TaskDisplayType
		{
			All,
			Random,
			Count
		}


		/// <summary>
		/// Only the DefinitionsDirectory string is read when loading; this object reference is not
		/// read by the loading code.
		/// </summary>
		[HideInInspector] public UnityEngine.Object DefinitionsFolder;			// Contains all project definition JSON files
		/// <summary>
		/// Resources-relative path searched for *.json definition files; when empty,
		/// LoadProjectFiles logs an error and no definitions are loaded.
		/// </summary>
		[HideInInspector] public string DefinitionsDirectory;
		/// <summary>
		/// Its asset name is also used to look up a downloaded replacement in the asset bundles,
		/// which wins when present.
		/// </summary>
		[HideInInspector] public TextAsset ProjectRolesFile;		// Contains the global list of Roles to choose from
		/// <summary>
		/// Same override rule as the roles file: a bundle asset with this asset's name replaces it.
		/// </summary>
		[HideInInspector] public TextAsset ProjectPrefixesFile;		// Contains the global list of Prefixes to choose from
		/// <summary>
		/// Parsed into projectDateDatas, the mastery bands that GetDateDataForRelationshipMastery
		/// and GetDateDataUsingValues search.
		/// </summary>
		[HideInInspector] public TextAsset ProjectDateDataFile;		// Contains the global list of dates available and associated incentives

		/// <summary>
		/// CSV whose first column holds resource paths of definition files that replace or extend
		/// the ones found in DefinitionsDirectory.
		/// </summary>
		[HideInInspector] public TextAsset SoftUpdateProjectCsv;	// Contains a list of definition files to be updated through download

		/// <summary>
		/// Filled once in OnAwake; lookups by Name scan it linearly.
		/// </summary>
		private List<gtProjectDefinition> projectDefinitions;
		private List<ProjectRole> projectRoles;
		private List<ProjectPrefix> projectPrefixes;
		private List<ProjectDateData> projectDateDatas;
		/// <summary>
		/// Projects currently running; StartProject appends and EndProject removes, and every
		/// instance lookup scans it in order.
		/// </summary>
		private List<ProjectInstance> projectInstances;

		/// <summary>
		/// Set after each scene change by OnPostSceneChange and cleared by EndProject when that
		/// instance ends; ProgressActiveProject does nothing while it is null.
		/// </summary>
		private ProjectInstance currentActiveProject;


		/// <summary>
		/// Exposes the live list itself, so callers that modify it change the manager's state.
		/// </summary>
		public List<gtProjectManager.gtProjectDefinition> ProjectDefinitions { get { return projectDefinitions; } }
		public List<ProjectInstance> ProjectInstances { get { return projectInstances; } }
		public ProjectInstance CurrentActiveProject { get { return currentActiveProject; } }

		/// <summary>
		/// The lists are created first because each Load method appends into the list it is given;
		/// a load that fails early leaves its list empty rather than null.
		/// </summary>
		protected override void OnAwake()
		{
			projectRoles = new List<ProjectRole>();
			projectPrefixes = new List<ProjectPrefix>();
			projectDefinitions = new List<gtProjectDefinition>();
			projectDateDatas = new List<ProjectDateData>();
			projectInstances = new List<ProjectInstance>();

			// Definitions keep only role and prefix names, so they can load before roles and
			// prefixes; the names are resolved later when instances are created.
			LoadProjectFiles(projectDefinitions);
			LoadProjectRoles(projectRoles);
			LoadProjectPrefixes(projectPrefixes);
			LoadProjectDateData(projectDateDatas);

		}

		/// <summary>
		/// Polls every running project each frame and ends those whose duration has elapsed.
		/// </summary>
		protected override void OnUpdate()
		{
			// While the clock is being synced, the current time that CheckProjectTime compares
			// against is skipped entirely, so no project ends during that window.
			if (GameManager.Instance.SyncingTimeWithServer) {
				return;
			}

			// When these evaluate to true, the task is finished
			for (int i = 0; i < ProjectInstances.Count; ++i)
			{
				ProjectInstance projectInstance = ProjectInstances[i];
				// True once the current time reaches StartTime plus the date or role duration.
				if (CheckProjectTime(projectInstance))
				{
					EndProject(projectInstance);
				}
			}
		}

		/// <summary>
		/// Starts by definition Name with no preset role id or title, so the role and title are
		/// resolved by CreateProjectInstance.
		/// </summary>
		public virtual ProjectInstance StartProject(string name)
		{
			return StartProject(name, string.Empty, string.Empty, null);
		}

		/// <summary>
		/// Looks up the definition by Name, plays its music, creates and registers an instance,
		/// starts each scene's task categories, marks the project InProgress, calls ProjectStarted
		/// and then logs an analytics event. A non-empty randomRoleId or projectRole overrides the
		/// role choice, and a non-empty projectTitle replaces the generated title.
		/// </summary>
		public virtual ProjectInstance StartProject(string name, string randomRoleId, string projectTitle, ProjectRole projectRole = null)
		{
			// Find the project the user intends to start
			gtProjectDefinition projectDefinition = GetProjectDefinition(name);
			// An unknown name stops here: nothing is played, registered or recorded.
			if (projectDefinition == null)
			{
				gtLogger.LogError("managers", "Could not find project definition for name: {0}", name);
				return null;
			}

			// Music is optional: both a missing audio manager and an empty MusicFile skip
			// playback.
			gtAudioManager audioManager = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
			if (audioManager != null && !string.IsNullOrEmpty(projectDefinition.MusicFile)) {
				audioManager.PlayBGM(projectDefinition.MusicFile);
			}

			// Create an instance of the project and Assign a random role
			ProjectInstance projectInstance = CreateProjectInstance<ProjectInstance>(projectDefinition, randomRoleId, projectTitle, projectRole);

			// Set Progress bar to 0
			ProjectInstances.Add(projectInstance);

			// Every scene may carry one main task category plus extra ones; each is started with
			// TaskTypes.Project.
			for (int i = 0; i < projectDefinition.ProjectScenes.Count; ++i)
			{
				var taskCategory = projectDefinition.ProjectScenes[i].TaskCategory;
				// For example a Random category with DisplayAmt 3 asks for 3 tasks, while an All
				// category asks for int.MaxValue, meaning no cap.
				int amt = (taskCategory != null && taskCategory.DisplayType == TaskDisplayType.Random) ? taskCategory.DisplayAmt : int.MaxValue;

				if (taskCategory != null)
					gtTaskManager.Instance.StartCategory(TaskTypes.Project, projectDefinition.ProjectScenes[i].SceneName, taskCategory.CategoryId, amt);

				// Extra categories are started under their own SceneName, not the enclosing
				// scene's, so one scene entry can start tasks in other scenes.
				foreach (var category in projectDefinition.ProjectScenes[i].AddCategories)
				{
					if (category != null)
					{
						amt = (category.DisplayType == TaskDisplayType.Random) ? category.DisplayAmt : int.MaxValue;

						gtTaskManager.Instance.StartCategory(TaskTypes.Project, category.SceneName, category.CategoryId, amt);
					}
				}
			}

			// Recorded under the definition's Name (its file name), the same key
			// GetProjectDefinition matches on.
			SetProjectVariable(projectDefinition.Name, ProjectVariable.InProgress);

			// Runs after the instance is in ProjectInstances, so overrides can already find it
			// through the lookup methods.
			ProjectStarted(projectInstance);

			// The event carries player and project data plus the player's current level.
			Dictionary<string, object> eventProperties = new Dictionary<string, object>();
			AnalyticsManager analyticsMan = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analyticsMan.AddPlayerData(eventProperties);
			analyticsMan.AddProjectData(eventProperties, projectInstance);
			analyticsMan.LogEvent("Mission Started", "PROG", "MISSION_STARTED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, eventProperties);

			return projectInstance;
		}

		/// <summary>
		/// Same start sequence for a definition object the caller already holds, with no analytics
		/// event. A non-zero startTime is stored as the instance's StartTime, so CheckProjectTime
		/// measures the duration from that moment instead of from now.
		/// </summary>
		public ProjectInstance StartProject(gtProjectDefinition projectDefinition, uint startTime = 0)
		{
			// Find the project the user intends to start
			if (projectDefinition == null)
			{
				gtLogger.LogError("managers", "Could not find project definition for name: {0}", name);
				return null;
			}

			gtAudioManager audioManager = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
			if (audioManager != null && !string.IsNullOrEmpty(projectDefinition.MusicFile)) {
				audioManager.PlayBGM(projectDefinition.MusicFile);
			}

			// Create an instance of the project and Assign a random role
			ProjectInstance projectInstance = CreateProjectInstance<ProjectInstance>(projectDefinition, string.Empty, string.Empty, null, startTime);

			// Set Progress bar to 0
			ProjectInstances.Add(projectInstance);

			for (int i = 0; i < projectDefinition.ProjectScenes.Count; ++i)
			{
				var taskCategory = projectDefinition.ProjectScenes[i].TaskCategory;
				int amt = (taskCategory != null && taskCategory.DisplayType == TaskDisplayType.Random) ? taskCategory.DisplayAmt : int.MaxValue;

				if (taskCategory != null)
					gtTaskManager.Instance.StartCategory(TaskTypes.Project, projectDefinition.ProjectScenes[i].SceneName, taskCategory.CategoryId, amt);

				foreach (var category in projectDefinition.ProjectScenes[i].AddCategories)
				{
					if (category != null)
					{
						amt = (category.DisplayType == TaskDisplayType.Random) ? category.DisplayAmt : int.MaxValue;

						gtTaskManager.Instance.StartCategory(TaskTypes.Project, category.SceneName, category.CategoryId, amt);
					}
				}
			}

			SetProjectVariable(projectDefinition.Name, ProjectVariable.InProgress);

			ProjectStarted(projectInstance);

			return projectInstance;
		}

		/// <summary>
		/// Undoes StartProject in order: ends every category the definition's scenes started, drops
		/// the active reference, removes the instance, records Completed and finally calls
		/// ProjectEnded.
		/// </summary>
		public virtual void EndProject(ProjectInstance projectInstance)
		{
			// Clear the progress bar
			foreach (var scene in projectInstance.ProjectDefinition.ProjectScenes)
			{
				// Mirrors the StartProject loop so each category ended matches one that was
				// started, including extra categories under their own scene names.
				if (scene.TaskCategory != null)
					gtTaskManager.Instance.EndCategory(scene.SceneName, scene.TaskCategory.CategoryId);

				foreach (var category in scene.AddCategories)
				{
					if (category != null)
					{
						gtTaskManager.Instance.EndCategory(category.SceneName, category.CategoryId);
					}
				}
			}

			// Clearing this stops ProgressActiveProject from crediting a finished project.
			if (projectInstance == currentActiveProject)
			{
				currentActiveProject = null;
			}

			//remove the project instance from the "in progress" list
			ProjectInstances.Remove(projectInstance);

			//set the variable for which scene the progress bar will appear in
			SetProjectVariable(projectInstance.ProjectDefinition.Name, ProjectVariable.Completed);

			// The hook runs after removal, so overrides no longer find the instance through
			// ProjectInstances.
			ProjectEnded(projectInstance);
		}


		/// <summary>
		/// Picks the running project that belongs to the newly loaded location and notifies the
		/// subclass. A loaded location with no matching project sets currentActiveProject to null.
		/// </summary>
		public override void OnPostSceneChange(gtLocationData sceneData)
		{
			// Find any Projects in the sceneData
			gtLocationData locData = sceneData;

			// With no location data the previous active project is kept unchanged.
			if (locData != null)
			{
				currentActiveProject = GetProjectInstance(locData);
			}

			if (currentActiveProject != null)
			{
				ProjectSceneLoaded(currentActiveProject);
			}
		}


		/// <summary>
		/// True when any running project uses this scene as a main or additional scene.
		/// </summary>
		public virtual bool ProjectInScene(string sceneName)
		{
			var instance = GetProjectInstanceForScene(sceneName);

			return (instance != null);
		}

		/// <summary>
		/// Like ProjectInScene but also requires the matching instance to be flagged as a date.
		/// </summary>
		public virtual bool DatetInScene(string sceneName)
		{
			var instance = GetProjectInstanceForScene(sceneName);

			return (instance != null) ? instance.IsDate : false;
		}
		/// <summary>
		/// Gets the project instance.
		///  preferring to match by ProjectName where available,
		///  otherwise match by current scene
		/// </summary>
		/// <returns>The project instance.</returns>
		public ProjectInstance GetProjectInstance (gtLocationData locData)
		{
			// A location without a project name falls back to the scene match using its UniqueId.
			if (string.IsNullOrEmpty(locData.ProjectName))
			{
				return GetProjectInstanceForScene(locData.UniqueId);
			}

			// A name that matches no running instance still falls back to the scene match.
			return GetProjectInstance(locData.ProjectName) ?? GetProjectInstanceForScene(locData.UniqueId);
		}

		/// <summary>
		/// Gets the project instance.
		///  preferring to match by ProjectName where available,
		///  otherwise match by target location
		/// </summary>
		/// <returns>The project instance.</returns>
		public ProjectInstance GetProjectInstance(gtEntranceData entData)
		{
			if (string.IsNullOrEmpty(entData.ProjectName))
			{
				return GetProjectInstanceForScene(entData.targetLocation);
			}

			// Unlike the location overload, a given but unmatched project name returns null
			// without trying the target location.
			return GetProjectInstance(entData.ProjectName);
		}

		/// <summary>
		/// Scans instances in list order; for each it checks main scene names before AddScenes, and
		/// the first instance with any match wins, so overlapping projects resolve to the
		/// earlier-started one.
		/// </summary>
		public ProjectInstance GetProjectInstanceForScene(string sceneName)
		{
			for (int i = 0; i < ProjectInstances.Count; ++i)
			{
				for (int j = 0; j < ProjectInstances[i].ProjectDefinition.ProjectScenes.Count; ++j)
				{
					if (sceneName == ProjectInstances[i].ProjectDefinition.ProjectScenes[j].SceneName)
					{
						return ProjectInstances[i];
					}
				}

				for (int j = 0; j < ProjectInstances[i].ProjectDefinition.ProjectScenes.Count; ++j)
				{
					if (ProjectInstances[i].ProjectDefinition.ProjectScenes[j].AddScenes.Contains(sceneName))
					{
						return ProjectInstances[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Forwards to ProgressProject for the project of the current scene, if there is one.
		/// </summary>
		public void ProgressActiveProject(int amount)
		{
			if (currentActiveProject == null)
			{
				return;
			}

			ProgressProject(currentActiveProject, amount);
		}

		/// <summary>
		/// Adds amount to the instance's progress, clamps at the target and ends the project when
		/// the target is reached; otherwise it reports the increment through ProjectProgressed.
		/// </summary>
		public void ProgressProject(ProjectInstance projectInstance, int amount)
		{
			if (projectInstance == null)
			{
				gtLogger.LogWarning("Trying to increment the progress of a null project instance.");
				return;
			}

			// Dates use their date band's target; every other project uses its role's target.
			int targetValue = (projectInstance.IsDate) ? projectInstance.DateData.TargetPerformance : projectInstance.ProjectRole.TargetPerformance;

			// If the project progress is currently at or above the target performance, then 
			// there is no need to attempt to increment the progress, or end the project.  
			if (projectInstance.Progress >= targetValue)
			{
				return;
			}

			projectInstance.Progress += amount;

			// For example with target 100: progress 90 plus 25 becomes 115, is clamped to 100 and
			// ends the project; progress 40 plus 25 becomes 65 and only raises ProjectProgressed
			// with 25.
			if (projectInstance.Progress >= targetValue)
			{
				projectInstance.Progress = targetValue;
				EndProject(projectInstance);
			}
			else
			{
				ProjectProgressed(projectInstance, amount);
			}
		}


		/// <summary>
		/// Collects every date band whose inclusive range holds masteryValue and returns one at
		/// random; for example a band with MinMastery 10 and MaxMastery 20 matches both 10 and 20.
		/// Returns null and logs an error when none match or no bands loaded.
		/// </summary>
		public ProjectDateData GetDateDataForRelationshipMastery(int masteryValue)
		{
			if (projectDateDatas != null && projectDateDatas.Count > 0)
			{
				List<ProjectDateData> dateList = new List<ProjectDateData>();
				for (int i = 0; i < projectDateDatas.Count; ++i)
				{
					ProjectDateData dateData = projectDateDatas[i];
					if (dateData != null && dateData.MinMastery <= masteryValue && dateData.MaxMastery >= masteryValue)
					{
						dateList.Add(dateData);
					}
				}

				if (dateList != null && dateList.Count > 0)
				{
					// Random.Range with int bounds excludes the upper bound, so the index stays
					// within the list.
					int randomIndex = UnityEngine.Random.Range(0, dateList.Count);
					return dateList[randomIndex];
				}
			}

			gtLogger.LogError("projects", "Date data not found for mastery value of {0}.", masteryValue);
			return null;
		}

		/// <summary>
		/// Returns the first band whose min, max and duration all equal the given values exactly;
		/// partial matches are not considered.
		/// </summary>
		public ProjectDateData GetDateDataUsingValues(int masteryLow, int masteryHigh, int timeLength)
		{
			if (projectDateDatas != null && projectDateDatas.Count > 0)
			{
				for (int i = 0; i < projectDateDatas.Count; ++i)
				{
					if (projectDateDatas[i].MinMastery == masteryLow && projectDateDatas[i].MaxMastery == masteryHigh && projectDateDatas[i].Duration == timeLength)
					{
						return projectDateDatas[i];
					}
				}
			}

			gtLogger.LogError("projects", "Date data not found for mastery value of Low: {0}, High {1} and Duration {2}.", masteryLow, masteryHigh, timeLength);
			return null;
		}

		/// <summary>
		/// Returns up to count distinct definitions eligible for random assignment, or null when
		/// none are eligible at all.
		/// </summary>
		public List<T> GetRandomProjects<T>(int count) where T : gtProjectDefinition
		{
			// Filter all the projects that can be randomly assigned
			List<T> validRandomProjects = new List<T>();
			for (int i = 0; i < projectDefinitions.Count; ++i)
			{
				T projectDef = (projectDefinitions[i] as T);

				// Only randomly assignable definitions whose Type is exactly "professional"
				// (case-sensitive) are candidates.
				if (!projectDef.IsRandomlyAssigned || (string.Compare(projectDef.Type, "professional") != 0))
				{
					continue;
				}

				// A definition without a known role is tested against a random role instead;
				// GetRandomProjectRole only returns roles that already pass their requirements.
				ProjectRole role = GetProjectRole(projectDef.RoleName);
				if (role == null)
				{
					role = GetRandomProjectRole();
				}

				// A null role skips the requirement test, so the definition stays eligible.
				if (role != null && !CheckReqs(role.Level, role.Reqs))
				{
					continue;
				}

				// A definition that lists prefixes needs at least one of them to pass
				// requirements; the prefix picked here is only tested for null and then discarded.
				if (projectDef.PrefixNames.Count > 0)
				{
					var prefix = GetPrefixForProject(projectDef);
					if (prefix == null)
					{
						continue;
					}
				}

				validRandomProjects.Add(projectDef);
			}

			if (validRandomProjects.Count == 0)
			{
				return null;
			}

			List<T> randomProjects = new List<T>();
			// Picked entries are removed from the pool, so no definition repeats. For example with
			// 5 eligible and count 3 the result has 3; with count 7 it has 5 and a warning is
			// logged.
			for (int i = 0; i < count; ++i)
			{
				if (validRandomProjects.Count == 0)
				{
					gtLogger.LogWarning("projects", "There were not enough valid random projects, tried to get {0} but only got {1}", count, randomProjects.Count);
					break;
				}

				T randomProjectDef = validRandomProjects[UnityEngine.Random.Range(0, validRandomProjects.Count)];
				randomProjects.Add(randomProjectDef);
				validRandomProjects.Remove(randomProjectDef);
			}

			return randomProjects;
		}

		/// <summary>
		/// Matches on Name, the file name of the definition, not on the JSON "name" stored in
		/// ProjectName.
		/// </summary>
		public gtProjectDefinition GetProjectDefinition(string name)
		{
			if (projectDefinitions != null)
			{
				for (int i = 0; i < projectDefinitions.Count; ++i)
				{
					if (projectDefinitions[i].Name == name)
					{
						return projectDefinitions[i];
					}
				}
				return null;
			}
			else
			{
				gtLogger.LogError("projects", "Your Project Definitions are null or empty!");
				return null;
			}
		}

		/// <summary>
		/// Builds the display key of a definition: ProjectName followed by DateNpc for dates or by
		/// PartyHostId for parties, with no separator. For example ProjectName "Dinner" with
		/// DateNpc "npc1" gives "Dinnernpc1".
		/// </summary>
		public string GetProjectName(gtProjectDefinition pDef)
		{
			// A null definition or empty ProjectName is reported as a handled exception and yields
			// an empty string.
			if (pDef == null) {
				gtCrittercism.LogHandledException("ProjectManager.GetProjectName - pDef was null");
				return string.Empty;
			}
			if (string.IsNullOrEmpty(pDef.ProjectName)) {
				gtCrittercism.LogHandledException("ProjectManager.GetProjectName - pDef.ProjectName was null or empty");
				return string.Empty;
			}

			// Date takes precedence; the party suffix is only considered when the definition is
			// not a date with an NPC.
			if (pDef.IsDate && !string.IsNullOrEmpty(pDef.DateNpc))
			{
				return pDef.ProjectName + pDef.DateNpc;
			}
			else if (pDef.IsParty && !string.IsNullOrEmpty(pDef.PartyHostId))
			{
				return pDef.ProjectName + pDef.PartyHostId;
			}

			return pDef.ProjectName;
		}

		/// <summary>
		/// Instance version of the name key; it reads the instance's IsDate flag and prefers the
		/// instance's DateNpcId over the definition's DateNpc, so two dates from one definition can
		/// get different keys.
		/// </summary>
		public string GetProjectName(ProjectInstance pInst)
		{
			if(pInst == null || pInst.ProjectDefinition == null) {
				gtCrittercism.LogHandledException(string.Format("ProjectManager.GetProjectName - {0} was null", 
					(pInst == null ? "pInst" : "pInst.ProjectDefinition")));
				return string.Empty;
			}
			if(string.IsNullOrEmpty(pInst.ProjectDefinition.ProjectName)) {
				gtCrittercism.LogHandledException("ProjectManager.GetProjectName - pInst.ProjectDefinition.ProjectName was null or empty");
				return string.Empty;
			}

			if (pInst.IsDate)
			{
				if (!string.IsNullOrEmpty(pInst.DateNpcId))
				{
					return pInst.ProjectDefinition.ProjectName + pInst.DateNpcId;
				}
				else if(!string.IsNullOrEmpty(pInst.ProjectDefinition.DateNpc))
				{
					return pInst.ProjectDefinition.ProjectName + pInst.ProjectDefinition.DateNpc;
				}
			}

			// Reached for non-dates and for dates with no NPC id on either the instance or
			// definition.
			if (pInst.ProjectDefinition.IsParty && 
				!string.IsNullOrEmpty(pInst.ProjectDefinition.PartyHostId))
			{
				return pInst.ProjectDefinition.ProjectName + pInst.ProjectDefinition.PartyHostId;
			}

			return pInst.ProjectDefinition.ProjectName;
		}

		/// <summary>
		/// Finds a running instance by the composed key from GetProjectName, not by definition
		/// Name; instances whose key comes out empty are reported and skipped.
		/// </summary>
		public ProjectInstance GetProjectInstance(string name)
		{
			if (string.IsNullOrEmpty(name)) {
				return null;
			}

			for (int i = 0; i < ProjectInstances.Count; ++i)
			{
				string projectName = GetProjectName(ProjectInstances[i]);

				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(projectName)) {
					gtCrittercism.LogHandledException(string.Format("gtProjectManager.GetProjectInstance - {0} was null or empty",
						string.IsNullOrEmpty(name) ? "name" : "projectName"));
					continue;
				}
				else if (name == projectName) 
				{
					return ProjectInstances[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the first running instance whose definition's MatchingPartyId equals partyId;
		/// instances with no MatchingPartyId are skipped.
		/// </summary>
		public ProjectInstance GetProjectInstanceByPartyId(string partyId)
		{
			if (string.IsNullOrEmpty(partyId)) {
				return null;
			}

			for (int i = 0; i < ProjectInstances.Count; ++i)
			{
				string matchingParytId = ProjectInstances[i].ProjectDefinition.MatchingPartyId;
				if (string.IsNullOrEmpty(matchingParytId))
				{
					continue;
				}
				else if (matchingParytId == partyId)
				{
					return ProjectInstances[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Linear search by role Id; returns null when no role has that Id.
		/// </summary>
		public ProjectRole GetProjectRole(string id)
		{
			for (int i = 0; i < projectRoles.Count; ++i)
			{
				if (projectRoles[i].Id == id)
				{
					return projectRoles[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Picks uniformly among roles whose level and requirements the player currently meets;
		/// null when none qualify or none loaded.
		/// </summary>
		public ProjectRole GetRandomProjectRole()
		{
			if (projectRoles != null && projectRoles.Count > 0)
			{
				List<ProjectRole> validRoleList = new List<ProjectRole>();
				for (int i = 0; i < projectRoles.Count; ++i)
				{
					ProjectRole role = projectRoles[i];
					if (role != null && CheckReqs(role.Level, role.Reqs))
					{
						validRoleList.Add(role);
					}
				}

				if (validRoleList != null && validRoleList.Count > 0)
				{
					return validRoleList[UnityEngine.Random.Range(0, validRoleList.Count)];
				}
			}

			return null;
		}

		/// <summary>
		/// Same lookup as GetProjectRole, but returns null instead of scanning when the role list
		/// is null or empty.
		/// </summary>
		public ProjectRole GetProjectRoleById(string id)
		{
			if (projectRoles != null && projectRoles.Count > 0)
			{
				for (int i = 0; i < projectRoles.Count; ++i)
				{
					if (projectRoles[i].Id == id)
					{
						return projectRoles[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Linear search by prefix Id; null when not found.
		/// </summary>
		public ProjectPrefix GetProjectPrefix(string id)
		{
			for (int i = 0; i < projectPrefixes.Count; ++i)
			{
				if (projectPrefixes[i].Id == id)
				{
					return projectPrefixes[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Empty extension points; subclasses override them to react to the lifecycle events raised
		/// above.
		/// </summary>
		protected virtual void ProjectStarted(ProjectInstance projectInstance) { }
		protected virtual void ProjectEnded(ProjectInstance projectInstance) { }
		protected virtual void ProjectSceneLoaded(ProjectInstance projectInstance) { }
		protected virtual void ProjectProgressed(ProjectInstance projectInstance, int amountProgressed) { }

		/// <summary>
		/// True when the player's level is at least levelReq and every requirement holds. A
		/// requirement with ranges needs its value inside every min/max pair; one without ranges
		/// only needs a non-zero value.
		/// </summary>
		protected virtual bool CheckReqs(int levelReq, List<ProjectReq> reqs)
		{
			// The level check comes first, so a low-level player fails before any variable is
			// read.
			if (gtGameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel < levelReq)
			{
				return false;
			}

			for (int i = 0; i < reqs.Count; ++i)
			{
				int value = 0;
				// The name "fame" in any letter case reads the player's fame, truncated to int;
				// any other name reads the variable table.
				if (reqs[i].Name.ToLower() == "fame")
				{
					value = (int)GameManager.Instance.GetGtComponent<FameManager>().PlayerFame;
				}
				else
				{
					value = gtGameManager.Instance.GetGtComponent<gtVariableTable>().GetValue(reqs[i].Name);
				}

				//If the Project JSON contains Ranges, we're going to check against those first
				if (reqs[i].Ranges.Count > 0)
				{
					// Ranges is a flat list of inclusive min/max pairs, which ParseProjectReq
					// always adds two at a time. Every pair must hold: with ranges [5, 10, 20, 30]
					// a value of 7 passes the first pair but fails the second, so the check
					// returns false.
					for (int j = 0; j < reqs[i].Ranges.Count; j += 2)
					{
						if (value < reqs[i].Ranges[j] || value > reqs[i].Ranges[j + 1])
						{
							return false;
						}
					}
				}
				else if (value == 0)
				{
					return false;
				}
			}

			return true;
		}

		//ProjectInstance Creation
		protected virtual ProjectInstance CreateProjectInstance<T>(gtProjectDefinition projectDefinition, string randomRoleId = "", 
			string projectTitle = "", ProjectRole projectRole = null, uint startTime = 0) where T : ProjectInstance, new()
		{
			// Generic so subclasses can create their own ProjectInstance subtype; it fills time,
			// progress, definition, role, prefix and title but leaves date fields unset.
			T instance = new T();

			// 0 stands for "now"; any other value is taken as the start in seconds since 1970.
			instance.StartTime = (startTime == 0) ? gtTime.SecondsSince1970(false) : startTime;
			instance.Progress = 0;
			instance.ProjectDefinition = projectDefinition;

			// A passed role wins; otherwise GetRoleForProject picks by id, by the definition's
			// RoleName or at random.
			if (projectRole == null)
			{
				instance.ProjectRole = GetRoleForProject(projectDefinition, randomRoleId);
			}
			else
			{
				instance.ProjectRole = projectRole;
			}

			// The prefix is drawn at random on every creation, so two instances of one definition
			// may differ.
			instance.ProjectPrefix = GetPrefixForProject(projectDefinition);

			// If a string has been given through the available project list, assume the project in question
			if (string.IsNullOrEmpty(projectTitle))
			{
				VariableTable vTable = gtGameManager.Instance.GetGtComponent<VariableTable>();

				// Don't like this, but dynamically changing the party arborgram is causing way more 
				// headaches than it's worth.  So in party situations, just insert the host's name 
				// into the title manually.
				if (projectDefinition.IsParty)
				{
					// "host_name" must be stored before FillInString runs so the party title can
					// insert the host's name.
					string partyHostName = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCName(projectDefinition.PartyHostId);
					vTable.SetString("host_name", partyHostName);
				}

				instance.ProjectTitle = vTable.FillInString(instance.ProjectDefinition.ProjectName);
			}
			else
			{
				instance.ProjectTitle = projectTitle;
			}

            return instance;
		}

		/// <summary>
		/// Writes the status as an int under projectName, e.g. Completed becomes 2.
		/// </summary>
		protected virtual void SetProjectVariable(string projectName, ProjectVariable var)
		{
			gtGameManager.Instance.GetGtComponent<gtVariableTable>().SetValue(projectName, (int)var);
		}

		/// <summary>
		/// Returns true once now reaches StartTime plus the date duration or the role's
		/// TimeSeconds. For example StartTime 1000 and Duration 300 give a finish of 1300. When the
		/// needed data is missing it logs an error and uses 600 seconds.
		/// </summary>
		protected virtual bool CheckProjectTime(ProjectInstance projectInstance)
		{
			uint finishTime;

			if (projectInstance.IsDate)
			{
				if (projectInstance.DateData != null)
				{
					finishTime = projectInstance.StartTime + (uint)projectInstance.DateData.Duration;
				}
				else
				{
					gtLogger.LogError("ProjectManager", "DateData was null! This is bad. Using default values");
					finishTime = projectInstance.StartTime + 600;
				}
			}
			else
			{
				if (projectInstance.ProjectRole != null)
				{
					finishTime = projectInstance.StartTime + (uint)projectInstance.ProjectRole.TimeSeconds;
				}
				else
				{
					gtLogger.LogError("ProjectManager", "ProjectRole was null! This is bad. Using default values");
					finishTime = projectInstance.StartTime + 600;
				}
			}

			return (gtTime.SecondsSince1970(false) >= finishTime);
		}

		/// <summary>
		/// Resolves a role in priority order: explicit id, then the definition's RoleName, then a
		/// random qualifying role.
		/// </summary>
		public ProjectRole GetRoleForProject(gtProjectDefinition projectDefinition, string randomRoleId = "")
		{
			// Do we have a passed in role name from the calling class
			if (!string.IsNullOrEmpty(randomRoleId))
            {
				// A given id that matches no role returns null without falling back to the other
				// choices.
				ProjectRole assignedRole = GetProjectRole(randomRoleId);
				if(assignedRole == null) {
					gtLogger.LogWarning("manager", "Role with name \"{0}\" does not exist", projectDefinition.RoleName);
				}				

				return assignedRole;
            }

            // Does the project definition have a RoleName specified
            if (!string.IsNullOrEmpty(projectDefinition.RoleName))
            {
                // A RoleName that matches no role also returns null instead of a random role.
                ProjectRole assignedRole = GetProjectRole(projectDefinition.RoleName);
				if(assignedRole == null) {
					gtLogger.LogWarning("manager", "Role with name \"{0}\" does not exist", projectDefinition.RoleName);
				}

                return assignedRole;
            }

            //  Otherwise, assign a random Role
            return GetRandomProjectRole();
        }

		/// <summary>
		/// Creates a new ProjectPrefix.  If the ProjectDefinition has a list of allowable Prefixes, 
		/// one will be chosen randomly from the submitted list.
		/// </summary>
		/// <returns>The prefix for project.</returns>
		/// <param name="projectDefinition">Project definition.</param>
		protected ProjectPrefix GetPrefixForProject(gtProjectDefinition projectDefinition)
		{
			// A definition with no prefix names gets no prefix.
			if (projectDefinition.PrefixNames.Count == 0)
			{
				return null;
			}

			List<ProjectPrefix> validPrefix = new List<ProjectPrefix>();
			for (int i = 0; i < projectDefinition.PrefixNames.Count; ++i)
			{
				var prefix = GetProjectPrefix(projectDefinition.PrefixNames[i]);
				// Unknown prefix names are logged and skipped; known ones must pass their level
				// and requirements to be eligible.
				if(prefix == null) {
					gtLogger.LogWarning("manager", "Prefix with name \"{0}\" does not exist", projectDefinition.PrefixNames[i]);
				}
				else if (CheckReqs(prefix.Level, prefix.Reqs))
				{
					validPrefix.Add(prefix);
				}
			}

			// Null when no listed prefix qualifies; GetRandomProjects treats that as making the
			// definition ineligible.
			if (validPrefix.Count == 0)
			{
				return null;
			}

			return validPrefix[UnityEngine.Random.Range(0, validPrefix.Count)];
		}

		/// <summary>
		/// Runtime state of one running project: which definition, role and prefix it uses, when it
		/// started and how far it has progressed, plus date and reward data.
		/// </summary>
		public class ProjectInstance
		{
			private gtProjectDefinition projectDefinition;
			private ProjectRole projectRole;
			private ProjectPrefix projectPrefix;
			private uint startTime;
			private int progress;

			// New project properties
			private string costarNpcId;
			private string projectTitle;

			// Project Migration properties
			private string savedDefinitionName;
			private string savedRoleName;
			private string savedPrefixName;

			// Date properties
			private bool isDate;
			/// <summary>
			/// Read instead of the role for duration and target whenever isDate is true.
			/// </summary>
			private ProjectDateData dateData;
			private int initialMastery;
			private string dateNpcId;

			// Rewards
			private double fameReward;
			private bool rolledForRewards;
			private int numAwardedGiftboxes;

			public gtProjectDefinition ProjectDefinition { get { return projectDefinition; } set { projectDefinition = value; } }
			public ProjectRole ProjectRole { get { return projectRole; } set { projectRole = value; } }
			public ProjectPrefix ProjectPrefix { get { return projectPrefix; } set { projectPrefix = value; } }

			public uint StartTime { get { return startTime; } set { startTime = value; } }
			/// <summary>
			/// Only ProgressProject changes this in the shown code, clamping it at the target.
			/// </summary>
			public int Progress { get { return progress; } set { progress = value; } }

			/// <summary>
			/// Set by callers, not derived from the definition's Type; CreateProjectInstance leaves
			/// it false.
			/// </summary>
			public bool IsDate { get { return isDate; } set { isDate = value; } }
			public int InitialMastery { get { return initialMastery; } set { initialMastery = value; }}
			public ProjectDateData DateData { get { return dateData; } set { dateData = value; } }
			/// <summary>
			/// When set on a date, GetProjectName uses it as the suffix ahead of the definition's
			/// DateNpc.
			/// </summary>
			public string DateNpcId { get { return dateNpcId; } set { dateNpcId = value; } }
			public string CostarNpcId { get { return costarNpcId; } set { costarNpcId = value; } }
			public string ProjectTitle { get { return projectTitle; } set { projectTitle = value; } }

			public double FameReward { get { return fameReward; } set { fameReward = value; } }
			public bool RolledForRewards { get { return rolledForRewards; } set { rolledForRewards = value; } }
			public int NumAwardedGiftboxes { get { return numAwardedGiftboxes; } set { numAwardedGiftboxes = value; } }

			public string PopupTitle { get; set; }
			public string PopupMessage { get; set; }
		}

		/// <summary>
		/// Static description of one project loaded from a definition JSON file; instances refer to
		/// it rather than copying it.
		/// </summary>
		public class gtProjectDefinition : IProjectDefinition
		{
			/// <summary>
			/// Filled with the JSON file name and used as the lookup key and the variable-table
			/// key.
			/// </summary>
			private string name;                // Name of Project in GT.py format
			/// <summary>
			/// Filled from the JSON "name" field; used for titles and as the base of composed
			/// names.
			/// </summary>
			private string projectName;         // Name of Project in DB
			private string type;
			private string platform;            // NativeIOS, NativeAndroid, or Web
			private List<string> prefixNames;
			private string roleName;
			private string genre;
			private string musicFile;
			private bool isRandomlyAssigned;
			private List<ProjectVar> variables;
			/// <summary>
			/// Each entry names a scene with its task categories and extra scenes.
			/// </summary>
			private List<ProjectScene> projectScenes; 			//projectScenes is a list of scene names, with their Ids list
			private string questLineId;
			private string projectId;

			// New properties
			public string DateNpc = string.Empty;

			public gtProjectDefinition() {}

			/// <summary>
			/// Copy constructor: lists and the selfie dictionary get new containers, while the
			/// elements inside them are shared with the source.
			/// </summary>
			public gtProjectDefinition(gtProjectDefinition pDef)
			{
				if(pDef == null) return;

				name = pDef.Name;
				projectName = pDef.ProjectName;
				type = pDef.Type;
				platform = pDef.Platform;
				prefixNames = new List<string>(pDef.PrefixNames);
				roleName = pDef.RoleName;
				genre = pDef.Genre;
				musicFile = pDef.MusicFile;
				isRandomlyAssigned = pDef.IsRandomlyAssigned;
				variables = new List<ProjectVar>(pDef.Variables);
				projectScenes = new List<ProjectScene>(pDef.ProjectScenes);
				SelfieCusts = new Dictionary<string, List<string>>(pDef.SelfieCusts);
				questLineId = pDef.QuestLineId;
				projectId = pDef.ProjectId;
				FiveStarVarName = pDef.FiveStarVarName;
				FiveStarVarValue = pDef.FiveStarVarValue;

				// New constructors
				PartyHostId = pDef.PartyHostId;
				MatchingPartyId = pDef.MatchingPartyId;
				DateNpc = pDef.DateNpc;
			}

			public string Name { get { return name; } set { name = value; } }
			public string ProjectName { get { return projectName; } set { projectName = value; } }
			public string Type { get { return type; } set { type = value; } }
			public string Platform { get { return platform; } set { platform = value; } }
			public List<string> PrefixNames { get { return prefixNames; } set { prefixNames = value; } }
			public string RoleName { get { return roleName; } set { roleName = value; } }
			public string Genre { get { return genre; } set { genre = value; } }
			public string MusicFile { get { return musicFile; } set { musicFile = value; } }
			public bool IsRandomlyAssigned { get { return isRandomlyAssigned; } set { isRandomlyAssigned = value; } }
			public List<ProjectVar> Variables { get { return variables; } set { variables = value; } }
			public List<ProjectScene> ProjectScenes { get { return projectScenes; } set { projectScenes = value; } }
			public Dictionary<string, List<string>> SelfieCusts { get; set; }
			public string QuestLineId { get { return questLineId; } set { questLineId = value; } }
			public string ProjectId { get { return projectId; } set { projectId = value; } } // this is for grabbing downloadable custom avatar data
			public string FiveStarVarName { get; set; } //name of variable being set for this project when it's completed with 5-star rating
			public int FiveStarVarValue { get; set; } //value of variable being set for this project when it's completed with 5-star rating

			public string PartyHostId { get; set; }
			public string MatchingPartyId { get; set; }

			/// <summary>
			/// Type comes from "project_type" and defaults to "none", which makes both flags false.
			/// </summary>
			public bool IsParty { get { return Type == "party"; } }
			public bool IsDate { get { return Type == "date"; } }

			/// <summary>
			/// A collaborative project: its first "is_collab" variable is "yes".
			/// </summary>
			public bool IsCollab()
			{
				// The first "is_collab" entry decides; later duplicates are ignored.
				if (Variables == null) return false;
				for (int i = 0; i < Variables.Count; i++)
				{
					if (Variables[i].Name == "is_collab")
					{
						return Variables[i].Value == "yes";
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Role data from the roles file: the role's Level and Reqs gate who can get it, and
		/// TimeSeconds and TargetPerformance set a non-date project's duration and goal.
		/// </summary>
		public class ProjectRole
		{
			private string id;                                                 // ex. t1_p1
			private string name;
			private int level;
			private int timeSeconds;
			private int targetPerformance;
			private List<ProjectReq> reqs;
			private List<ProjectReward> projectRewards;

			public ProjectRole() { }

			/// <summary>
			/// Copy constructor; requirement and reward lists get new containers holding the same
			/// element objects.
			/// </summary>
			public ProjectRole(ProjectRole pRole)
			{
				if(pRole == null) return;

				id = pRole.Id;
				name = pRole.Name;
				level = pRole.Level;
				timeSeconds = pRole.TimeSeconds;
				targetPerformance = pRole.TargetPerformance;
				reqs = new List<ProjectReq>(pRole.Reqs);
				projectRewards = new List<ProjectReward>(pRole.ProjectRewards);
			}

			public string Id { get { return id; } set { id = value; } }
			public string Name { get { return name; } set { name = value; } }
			public int Level { get { return level; } set { level = value; } }
			public int TimeSeconds { get { return timeSeconds; } set { timeSeconds = value; } }
			public int TargetPerformance { get { return targetPerformance; } set { targetPerformance = value; } }
			public List<ProjectReq> Reqs { get { return reqs; } set { reqs = value; } }
			public List<ProjectReward> ProjectRewards { get { return projectRewards; } set { projectRewards = value; } }
		}

		/// <summary>
		/// Prefix data from the prefixes file; its Level and Reqs decide eligibility in
		/// GetPrefixForProject.
		/// </summary>
		public class ProjectPrefix
		{
			private string id;                                                 // ex: t2_pfx3
			private string name;
			private int level;
			private string platform;                                           // Native or Web ("N", "W", "NW" or null)
			private List<ProjectReq> reqs;
			private List<ProjectRewardScale> projectRewardScales;

			public string Id { get { return id; } set { id = value; } }
			public string Name { get { return name; } set { name = value; } }
			public int Level { get { return level; } set { level = value; } }
			public string Platform { get { return platform; } set { platform = value; } }
			public List<ProjectReq> Reqs { get { return reqs; } set { reqs = value; } }
			public List<ProjectRewardScale> ProjectRewardScales { get { return projectRewardScales; } set { projectRewardScales = value; } }
		}

		/// <summary>
		/// One date band: inclusive mastery range, duration in seconds and target used by
		/// CheckProjectTime and ProgressProject, plus reward values.
		/// </summary>
		public class ProjectDateData
		{
			public int MinMastery;
			public int MaxMastery;
			public int Duration;
			public int TargetPerformance;
			public int XpReward;
			public int CashReward;
			public float GemsChance;
			public int MinFame;
			public int MaxFame;
			public int EventReward;
			public string GiftboxId = string.Empty;
			public int NumGiftboxes;
			public float GiftboxChance;

			public ProjectDateData() { }

			/// <summary>
			/// Copy constructor copying every field.
			/// </summary>
			public ProjectDateData(ProjectDateData pDateData)
			{
				if(pDateData == null) return;

				MinMastery = pDateData.MinMastery;
				MaxMastery = pDateData.MaxMastery;
				Duration = pDateData.Duration;
				TargetPerformance = pDateData.TargetPerformance;
				XpReward = pDateData.XpReward;
				CashReward = pDateData.CashReward;
				GemsChance = pDateData.GemsChance;
				MinFame = pDateData.MinFame;
				MaxFame = pDateData.MaxFame;
				EventReward = pDateData.EventReward;
				GiftboxId = pDateData.GiftboxId;
				NumGiftboxes = pDateData.NumGiftboxes;
				GiftboxChance = pDateData.GiftboxChance;
			}
		}

		/// <summary>
		/// One scene a project runs in; GetProjectInstanceForScene matches on SceneName and
		/// AddScenes.
		/// </summary>
		public class ProjectScene
		{
			private string sceneName;
			/// <summary>
			/// Initialized empty so lookups and copies work when the JSON has no "add_scenes".
			/// </summary>
			private List<string> addScenes = new List<string>();	//additional scenes that use the task and scene data
			private ProjectTaskCategory taskCategory;
			/// <summary>
			/// Initialized empty so the StartProject and EndProject loops can iterate when the JSON
			/// has fewer than two task groups.
			/// </summary>
			private List<ProjectTaskCategory> addCategories = new List<ProjectTaskCategory>();
			private WorkingHelper workingHelper;

			public ProjectScene() { }

			public ProjectScene(ProjectScene pScene)
			{
				if(pScene == null) return;

				sceneName = pScene.SceneName;
				addScenes = new List<string>(pScene.addScenes);
				taskCategory = new ProjectTaskCategory(pScene.TaskCategory);
				addCategories = new List<ProjectTaskCategory>(pScene.AddCategories);
				workingHelper = new WorkingHelper(pScene.WorkingHelper);
			}

			public string SceneName { get { return sceneName; } set { sceneName = value; } }
			public List<string> AddScenes { get { return addScenes; } set { addScenes = value; } }
			public ProjectTaskCategory TaskCategory { get { return taskCategory; } set { taskCategory = value; } }
			public List<ProjectTaskCategory> AddCategories { get {return addCategories;} set { addCategories= value; } }
			public WorkingHelper WorkingHelper { get { return workingHelper; } set { workingHelper = value; } }
		}

		/// <summary>
		/// A task category to start for a project; DisplayType and DisplayAmt decide how many tasks
		/// are requested.
		/// </summary>
		public class ProjectTaskCategory
		{
			private string categoryId;
			private TaskDisplayType displayType;
			private int displayAmt;

			public ProjectTaskCategory() { }

			public ProjectTaskCategory(ProjectTaskCategory pTaskCat)
			{
				if(pTaskCat == null) return;

				categoryId = pTaskCat.CategoryId;
				displayType = pTaskCat.DisplayType;
				displayAmt = pTaskCat.DisplayAmt;

				SceneName = pTaskCat.SceneName;
			}

			public string CategoryId { get { return categoryId; } set { categoryId = value; } }
			public TaskDisplayType DisplayType { get { return displayType; } set { displayType = value; } }
			public int DisplayAmt { get { return displayAmt; } set { displayAmt = value; } }


			//new property
			public string SceneName { get; set; }
		}

		/// <summary>
		/// Scene marker names read from the optional "working_helper" JSON object.
		/// </summary>
		public class WorkingHelper
		{
			private string npcAnchorNode;
			private string taskAnchorNode;
			private string addNpcAnchorNode;
			private string sceneName;
			private string taskName;

			public WorkingHelper() { }

			public WorkingHelper(WorkingHelper wHelper)
			{
				if(wHelper == null) return;

				npcAnchorNode = wHelper.NpcAnchorNode;
				taskAnchorNode = wHelper.TaskAnchorNode;
				addNpcAnchorNode = wHelper.AddNpcAnchorNode;
				sceneName = wHelper.SceneName;
				taskName = wHelper.TaskName;
			}

			public string NpcAnchorNode { get { return npcAnchorNode; } set { npcAnchorNode = value; } }
			public string TaskAnchorNode { get { return taskAnchorNode; } set { taskAnchorNode = value; } }
			public string AddNpcAnchorNode { get { return addNpcAnchorNode; } set { addNpcAnchorNode = value; } }
			public string SceneName { get { return sceneName; } set { sceneName = value; } }
			public string TaskName { get { return taskName; } set { taskName = value; } }
		}

		/// <summary>
		/// Ranges holds min/max pairs flattened into one list, e.g. [5, 10, 20, 30] is two ranges.
		/// </summary>
		public class ProjectReq
		{
			private string name;
			private List<int> ranges;

			public string Name { get { return name; } set { name = value; } }
			public List<int> Ranges { get { return ranges; } set { ranges = value; } }
		}

		/// <summary>
		/// A name/value string pair from "scene_variables", or the added "no_post" flag.
		/// </summary>
		public class ProjectVar
		{
			private string name;
			private string value;

			public string Name { get { return name; } set { name = value; } }
			public string Value { get { return value; } set { this.value = value; } }
		}

		/// <summary>
		/// Min and Max are parsed as ints and stored as doubles; missing bounds default to
		/// int.MinValue and int.MaxValue, and a missing chance defaults to 1.
		/// </summary>
		public class ProjectReward
		{
			private string name;
			private double min;
			private double max;
			private double chance;

			public string Name { get { return name;} set { name = value; } }
			public double Min { get { return min; } set { min = value; } }
			public double Max { get { return max; } set { max = value; } }
			public double Chance {get { return chance; } set { chance = value; } }
		}

		/// <summary>
		/// Scale is read from the JSON key "amount" and defaults to 0.
		/// </summary>
		public class ProjectRewardScale
		{
			private string name;
			private double scale;

			public string Name { get { return name; } set { name = value; } }
			public double Scale { get { return scale; } set { scale = value; } }
		}

		#region JSON file parsing methods
		/// <summary>
		/// Loads every *.json in DefinitionsDirectory, swaps in or adds downloaded files listed in
		/// the soft-update CSV, then parses each file into a definition; files that fail to parse
		/// are logged and skipped.
		/// </summary>
		protected void LoadProjectFiles(List<gtProjectDefinition> projectDefinitions)
		{
			if (string.IsNullOrEmpty(DefinitionsDirectory))
			{
				gtLogger.LogError("managers", "Project Manager has no Definitions Folder assigned or it is not located in the Resources folder.");
				return;
			}

			List<TextAsset> files = null;
			// Any error code other than NONE aborts the whole load, so no definitions are added.
			gtErrorCode errorCode = gtFileManager.LoadAllTextFilesFromResource(DefinitionsDirectory, "*.json", out files);

			if (errorCode != gtErrorCode.NONE)
			{
				gtLogger.LogError("managers", errorCode, string.Format("Project Manager was unable to load the project definition files located in: {0}", DefinitionsDirectory));
				return;
			}

			// Replace text files if they are in the managed update list
			TextAsset updateProjectAsset = gtAssetBundleManager.LoadFile<TextAsset>(SoftUpdateProjectCsv.name);
			if (updateProjectAsset == null)
			{
				updateProjectAsset = SoftUpdateProjectCsv;
			}

			List<List<string>> projectLines = gtCSV.GetCSVDataFromTextAsset(updateProjectAsset);

			for(int idx = 0; projectLines != null && idx < projectLines.Count; idx++)
			{
				List<string> row = projectLines[idx];

				// Rows that are empty, have an empty first cell or start with '#' are skipped.
				if (row.Count == 0 || row[0].Length == 0 || row[0][0] == '#')
				{
					// Ignore any empty or commented lines
					continue;
				}

				string resourcePath = row[0];
				TextAsset updateAsset = gtAssetBundleManager.LoadFile<TextAsset>(resourcePath);
				if (updateAsset != null)
				{
					int assetIdx = -1;
					for (int assetPos = 0; assetPos < files.Count; ++assetPos)
					{
						// Files are matched by asset name, so a downloaded file replaces the
						// built-in file of the same name.
						if(files[assetPos].name.Equals(updateAsset.name))
						{
							assetIdx = assetPos;
							break;
						}
					}

					if (assetIdx != -1)
					{
						// File already exists in list.  Replace it
						files.RemoveAt(assetIdx);
						files.Insert(assetIdx, updateAsset);
					}
					else
					{
						// Add this new file to the list
						files.Add(updateAsset);
					}
				}
				else
				{
					gtLogger.LogWarning("managers", string.Format("Project Manager tried to load updated JSON {0} but it does not exist", resourcePath));
				}
			}

			for (int i = 0; i < files.Count; ++i)
			{
				string filename = files[i].name;
				var json = Json.Deserialize(files[i].text);

				if (json == null)
				{
					gtLogger.LogWarning("managers", "Project Manager failed to parse JSON in file: {0}", filename);
					continue;
				}

				// Only a JSON object at the root is accepted; a root list or value is skipped with
				// a warning.
				if (json.GetType() != typeof(Dictionary<string, object>))
				{
					gtLogger.LogWarning("managers", "Project Manager expects project definition JSON files to start with a dictonary: {0}", filename);
					continue;
				}

				gtProjectDefinition projectDefinition = ParseProjectFile<gtProjectDefinition>(filename, (Dictionary<string, object>)json);
				if (projectDefinition != null)
				{
					projectDefinitions.Add(projectDefinition);
				}
				else
				{
					gtLogger.LogError("managers", errorCode, string.Format("Project Manager incountered an error trying to load project definition JSON file: {0}", filename));
				}
			}
		}

		/// <summary>
		/// Builds a definition from one file's JSON object; missing optional keys fall back to the
		/// defaults passed to ConvertJsonValue.
		/// </summary>
		protected virtual gtProjectDefinition ParseProjectFile<T>(string filename, Dictionary<string, object> json) where T : gtProjectDefinition, new()
		{
			T projectDefinition = new T();
			projectDefinition.Name						= filename;
			projectDefinition.ProjectName				= gtConvert.ConvertJsonValue<string>(json, "name", null);
			projectDefinition.RoleName					= gtConvert.ConvertJsonValue<string>(json, "role", null);
			projectDefinition.IsRandomlyAssigned		= gtConvert.ConvertJsonValue<bool>(json, "randomly_assigned", false);
			projectDefinition.Genre						= gtConvert.ConvertJsonValue<string>(json, "genre", null);
			projectDefinition.MusicFile					= gtConvert.ConvertJsonValue<string>(json, "music", null);
			// Missing platform becomes "unknown" and missing project_type becomes "none".
			projectDefinition.Platform					= gtConvert.ConvertJsonValue<string>(json, "platform", "unknown");
			projectDefinition.Type						= gtConvert.ConvertJsonValue<string>(json, "project_type", "none");
			projectDefinition.QuestLineId				= gtConvert.ConvertJsonValue<string>(json, "quest_line_id", string.Empty);
			projectDefinition.ProjectId					= gtConvert.ConvertJsonValue<string>(json, "project_id", string.Empty);

			// Both lists start empty so later code can read Count without null checks.
			projectDefinition.PrefixNames = new List<string>();
			projectDefinition.Variables = new List<ProjectVar>();

			// Optional; each of var_name and var_val is read only if present.
			if (json.ContainsKey("five_star_set_var"))
			{
				
				Dictionary<string, object> variables = json["five_star_set_var"] as Dictionary<string, object>;
				if(variables != null) {
					if (variables.ContainsKey("var_name"))
					{
						projectDefinition.FiveStarVarName = Convert.ToString(variables["var_name"]);
					}
					
					if(variables.ContainsKey("var_val"))
					{
						projectDefinition.FiveStarVarValue = Convert.ToInt32(variables["var_val"]);
					}
				}
			}

			if (json.ContainsKey("prefix"))
			{
				// Each entry is cast to string, so the "prefix" value must be a list of strings.
				var prefixNames = (List<object>)json["prefix"];
				for (int i = 0; i < prefixNames.Count; ++i)
				{
					projectDefinition.PrefixNames.Add((string)prefixNames[i]);
				}
			}

			if (json.ContainsKey("scene_variables"))
			{
				// Every key becomes a ProjectVar with its value cast to string.
				var variables = (Dictionary<string, object>)json["scene_variables"];
				foreach (var variable in variables)
				{
					ProjectVar pVar = new ProjectVar();
					pVar.Name = variable.Key;
					pVar.Value = (string)variable.Value;
					projectDefinition.Variables.Add(pVar);
				}
			}

			string noPost = "no_post";
			// Only the key's presence matters; the variable is stored as "true" whatever value the
			// JSON holds.
			if (json.ContainsKey(noPost))
			{
				ProjectVar pVal = new ProjectVar();
				pVal.Name = noPost;
				pVal.Value = "true";
				projectDefinition.Variables.Add(pVal);
			}

			if (json.ContainsKey("selfie"))
			{
				Dictionary<string, object> selfieDict = json["selfie"] as Dictionary<string, object>;
				if (selfieDict != null)
				{
					// SelfieCusts is only created when a "selfie" object exists; each key maps to
					// its list of costume ids.
					projectDefinition.SelfieCusts = new Dictionary<string, List<string>>(selfieDict.Count);
					foreach(var selfieCust in selfieDict)
					{
						var custObjId = selfieCust.Key;
						var costumeData = selfieCust.Value as List<object>;
						var costumeIds = new List<string>(costumeData.Count);
						foreach (var costumeId in costumeData) //to convert from objects to strings
						{
							costumeIds.Add(costumeId as string);
						}

						projectDefinition.SelfieCusts[custObjId] = costumeIds;
					}
				}
			}

			// A missing "project_scenes" key yields an empty scene list.
			projectDefinition.ProjectScenes = ParseProjectScenes(gtConvert.ConvertJsonValue<List<object>>(json, "project_scenes", new List<object>()));

			return projectDefinition as gtProjectDefinition;
		}

		/// <summary>
		/// Parses one scene object; a missing "scene" name is only a warning, and the scene is kept
		/// with a null name.
		/// </summary>
		protected virtual ProjectScene ParseProjectScene<T>(Dictionary<string, object> projectSceneJson) where T : ProjectScene, new()
		{
			T projectScene = new T();

			string scene = gtConvert.ConvertJsonValue<string>(projectSceneJson, "scene", null);
			if(string.IsNullOrEmpty(scene)) {
				gtLogger.LogWarning("exporters", "Project Scene does not have a \"scene\" name set");
			}
			projectScene.SceneName = scene;

			if (projectSceneJson.ContainsKey("add_scenes"))
			{
				List<string> addScenes = new List<string>();
				foreach (var item in (List<object>)projectSceneJson["add_scenes"])
				{
					var addScene = Convert.ToString(item);
					addScenes.Add(addScene);
				}
				projectScene.AddScenes = addScenes;
			}

			//projectDefinition.ProjectScenes[i].TaskCategory can be parsed either as an object or a list
			string taskCatName = "task_group";
			// "task_group" may be one object or a list of objects; the object form sets only
			// TaskCategory.
			if (projectSceneJson.ContainsKey(taskCatName))
			{
				if (projectSceneJson[taskCatName] is Dictionary<string, object>)
				{
					var taskGroup = projectSceneJson[taskCatName] as Dictionary<string, object>;
					if (taskGroup != null)
					{
						projectScene.TaskCategory = ParseTaskCategory<ProjectTaskCategory>(taskGroup);
					}
				}
				else
				{
					List<Dictionary<string, object>> taskGroups = new List<Dictionary<string, object>>();
					foreach (var item in (List<object>)projectSceneJson[taskCatName])
					{
						var taskGroup = item as Dictionary<string, object>;
						if (taskGroup != null)
						{
							taskGroups.Add(taskGroup);
						}
					}

					if (taskGroups.Count > 0)
					{
						// In the list form the first entry becomes TaskCategory and the rest go to
						// AddCategories; three entries give one main and two extra. Non-object
						// entries are dropped, and an empty list leaves TaskCategory null.
						projectScene.TaskCategory = ParseTaskCategory<ProjectTaskCategory>(taskGroups[0]);
						for (int j = 1; j < taskGroups.Count; ++j)
						{
							projectScene.AddCategories.Add(ParseTaskCategory<ProjectTaskCategory>(taskGroups[j]));
						}
					}
				}
			}

			// Not every project definition has a "working_helper"
			if(projectSceneJson.ContainsKey("working_helper")) {
				var item = (Dictionary<string, object>)projectSceneJson["working_helper"];
			 	projectScene.WorkingHelper = ParseWorkingHelper<WorkingHelper>(item);
			}
	

			return projectScene as ProjectScene;
		}

		/// <summary>
		/// Reads id, display_total (default 0) and display_type, plus the extra-category scene
		/// name.
		/// </summary>
		protected virtual ProjectTaskCategory ParseTaskCategory<T>(Dictionary<string, object> taskGroup) where T : ProjectTaskCategory, new()
		{
			T taskCategory = new T();
			taskCategory.CategoryId         = gtConvert.ConvertJsonValue<string>(taskGroup, "id", null);
			taskCategory.DisplayAmt         = gtConvert.ConvertJsonValue<int>(taskGroup, "display_total", 0);
			string displayType              = gtConvert.ConvertJsonValue<string>(taskGroup, "display_type", null);

			switch (displayType)
			{
				case "all":
					taskCategory.DisplayType = TaskDisplayType.All;
					break;

				case "random":
					taskCategory.DisplayType = TaskDisplayType.Random;
					break;

				// A missing or unknown display_type is logged and treated as Random; with no
				// display_total that requests 0 tasks.
				default:
					gtLogger.LogError("managers", "Unknown display_type: \"{0}\" needs to be either \"all\" or \"random\"", displayType);
					taskCategory.DisplayType = TaskDisplayType.Random;
					break;
			}

			//new property
			taskCategory.SceneName = gtConvert.ConvertJsonValue<string>(taskGroup, "scene_name", null);

			return taskCategory as ProjectTaskCategory;
		}

		/// <summary>
		/// Maps the marker keys onto the WorkingHelper's properties, with null for absent keys.
		/// </summary>
		protected virtual WorkingHelper ParseWorkingHelper<T>(Dictionary<string, object> workingHelperJson) where T : WorkingHelper, new()
		{
			T workingHelper = new T();

			workingHelper.NpcAnchorNode        = gtConvert.ConvertJsonValue<string>(workingHelperJson, "npc_marker", null);
			workingHelper.TaskAnchorNode       = gtConvert.ConvertJsonValue<string>(workingHelperJson, "task_marker", null);
			workingHelper.AddNpcAnchorNode     = gtConvert.ConvertJsonValue<string>(workingHelperJson, "add_npc_marker", null);
			workingHelper.TaskName             = gtConvert.ConvertJsonValue<string>(workingHelperJson, "task_name", null);
			workingHelper.SceneName            = gtConvert.ConvertJsonValue<string>(workingHelperJson, "scene_name", null);

			return workingHelper as WorkingHelper;
		}

		/// <summary>
		/// Loads the roles list, preferring a bundle asset named like ProjectRolesFile; a root that
		/// is not a list adds nothing.
		/// </summary>
		protected void LoadProjectRoles(List<ProjectRole> projectRoles)
		{
			if (ProjectRolesFile == null)
			{
				gtLogger.LogError("managers", "Project Manager has no Project Roles File assigned.");
				return;
			}

			TextAsset updateRolesFile = gtAssetBundleManager.LoadFile<TextAsset>(ProjectRolesFile.name);
			if(updateRolesFile == null) {
				updateRolesFile = ProjectRolesFile;
			}

			List<object> json = GetJsonList(updateRolesFile.text, updateRolesFile.name);
			if(json == null) {
				return;
			}

			for (int i = 0; i < json.Count; ++i)
			{
				// Each entry must be a JSON object.
				Dictionary<string, object> rolesJson = (Dictionary<string, object>)json[i];
				projectRoles.Add(ParseProjectRole<ProjectRole>(rolesJson));
			}
		}

		/// <summary>
		/// "time" becomes TimeSeconds and "target" becomes TargetPerformance, both 0 when missing.
		/// </summary>
		protected virtual ProjectRole ParseProjectRole<T>(Dictionary<string, object> rolesJson) where T : ProjectRole, new()
		{
			T projectRole = new T();
			projectRole.Id                  = gtConvert.ConvertJsonValue<string>(rolesJson, "id", null);
			projectRole.Name                = gtConvert.ConvertJsonValue<string>(rolesJson, "name", null);
			projectRole.Level               = gtConvert.ConvertJsonValue<int>(rolesJson, "level", 0);
			projectRole.TimeSeconds         = gtConvert.ConvertJsonValue<int>(rolesJson, "time", 0);
			projectRole.TargetPerformance   = gtConvert.ConvertJsonValue<int>(rolesJson, "target", 0);

			projectRole.Reqs = ParseProjectReqs(gtConvert.ConvertJsonValue<List<object>>(rolesJson, "var_reqs", new List<object>()));

			projectRole.ProjectRewards = ParseProjectRewards(gtConvert.ConvertJsonValue<List<object>>(rolesJson, "rewards", new List<object>()));

			return projectRole as ProjectRole;
		}

		/// <summary>
		/// Same override and list rules as LoadProjectRoles, for prefixes.
		/// </summary>
		protected void LoadProjectPrefixes(List<ProjectPrefix> projectPrefixes)
		{
			if (ProjectPrefixesFile == null)
			{
				gtLogger.LogError("ProjectManager", "Project Manager has no Project Prefixes file assigned");
				return;
			}

			TextAsset updatePrefixFile = gtAssetBundleManager.LoadFile<TextAsset>(ProjectPrefixesFile.name);
			if(updatePrefixFile == null) {
				updatePrefixFile = ProjectPrefixesFile;
			}

			List<object> json = GetJsonList(updatePrefixFile.text, updatePrefixFile.name);

			if(json == null) {return;}

			for (int i = 0; i < json.Count; ++i)
			{
				Dictionary<string, object> prefixJson = (Dictionary<string, object>)json[i];
				projectPrefixes.Add(ParseProjectPrefix<ProjectPrefix>(prefixJson));
			}
		}

		/// <summary>
		/// Missing var_reqs or reward_scales give empty lists, so CheckReqs then tests only the
		/// level.
		/// </summary>
		protected virtual ProjectPrefix ParseProjectPrefix<T>(Dictionary<string, object> prefixJson) where T : ProjectPrefix, new()
		{
			T projectPrefix = new T();
			projectPrefix.Id                    = gtConvert.ConvertJsonValue<string>(prefixJson, "id", null);
			projectPrefix.Name                  = gtConvert.ConvertJsonValue<string>(prefixJson, "name", null);
			projectPrefix.Level                 = gtConvert.ConvertJsonValue<int>(prefixJson, "level", 0);
			projectPrefix.Platform              = gtConvert.ConvertJsonValue<string>(prefixJson, "platform", null);
			projectPrefix.Reqs                  = ParseProjectReqs(gtConvert.ConvertJsonValue<List<object>>(prefixJson, "var_reqs", new List<object> ()));
			projectPrefix.ProjectRewardScales   = ParseProjectRewardScales(gtConvert.ConvertJsonValue<List<object>>(prefixJson, "reward_scales", new List<object> ()));

			return projectPrefix as ProjectPrefix;
		}

		/// <summary>
		/// Same override and list rules as LoadProjectRoles, for date bands.
		/// </summary>
		protected void LoadProjectDateData(List<ProjectDateData> projectDateDatas)
		{
			if (ProjectDateDataFile == null)
			{
				gtLogger.LogError("ProjectManager", "The Project Data file was missing!");
				return;
			}

			TextAsset updateFile = gtAssetBundleManager.LoadFile<TextAsset>(ProjectDateDataFile.name);
			if(updateFile == null) {
				updateFile = ProjectDateDataFile;
			}

			List<object> json = GetJsonList(updateFile.text, updateFile.name);

			if(json == null) {return;}

			for (int i = 0; i < json.Count; ++i)
			{
				Dictionary<string, object> dateDataJson = (Dictionary<string, object>)json[i];
				projectDateDatas.Add(ParseProjectDateData<ProjectDateData>(dateDataJson));
			}
		}

		/// <summary>
		/// Reads each numeric key with default 0; the two chance values are read as double and
		/// narrowed to float.
		/// </summary>
		protected virtual ProjectDateData ParseProjectDateData<T>(Dictionary<string, object> dateDataJson) where T : ProjectDateData, new()
		{
			T projectDateData = new T();
			projectDateData.MinMastery = gtConvert.ConvertJsonValue<int>(dateDataJson, "date_mastery_min", 0);
			projectDateData.MaxMastery = gtConvert.ConvertJsonValue<int>(dateDataJson, "date_mastery_max", 0);
			projectDateData.Duration = gtConvert.ConvertJsonValue<int>(dateDataJson, "duration", 0);
			projectDateData.TargetPerformance = gtConvert.ConvertJsonValue<int>(dateDataJson, "target_performance", 0);
			projectDateData.XpReward = gtConvert.ConvertJsonValue<int>(dateDataJson, "xp_rewards", 0);
			projectDateData.CashReward = gtConvert.ConvertJsonValue<int>(dateDataJson, "cash_reward", 0);
			projectDateData.GemsChance = (float)gtConvert.ConvertJsonValue<double>(dateDataJson, "gems_chance", 0);
			projectDateData.MinFame = gtConvert.ConvertJsonValue<int>(dateDataJson, "fame_reward_min", 0);
			projectDateData.MaxFame = gtConvert.ConvertJsonValue<int>(dateDataJson, "fame_reward_max", 0);
			projectDateData.EventReward = gtConvert.ConvertJsonValue<int>(dateDataJson, "event_rewards", 0);
			projectDateData.GiftboxId = gtConvert.ConvertJsonValue<string>(dateDataJson, "giftbox_reward_id", null);
			projectDateData.NumGiftboxes = gtConvert.ConvertJsonValue<int>(dateDataJson, "giftbox_reward_num", 0);
			projectDateData.GiftboxChance = (float)gtConvert.ConvertJsonValue<double>(dateDataJson, "giftbox_reward_chance", 0);

			return projectDateData as ProjectDateData;
		}

		/// <summary>
		/// Each range object adds two ints to Ranges, with a missing bound widened to the int
		/// extreme; {"min": 5} adds 5 and int.MaxValue, a one-sided bound.
		/// </summary>
		protected virtual ProjectReq ParseProjectReq<T>(Dictionary<string, object> projectReqJson) where T : ProjectReq, new()
		{
			T projectReq = new T();
			projectReq.Name = gtConvert.ConvertJsonValue<string>(projectReqJson, "name", null);
			projectReq.Ranges = new List<int>();
			List<object> ranges = gtConvert.ConvertJsonValue<List<object>>(projectReqJson, "ranges", new List<object>());
			for (int j = 0; j < ranges.Count; ++j)
			{
				Dictionary<string, object> rangeJson = (Dictionary<string, object>)ranges[j];
				projectReq.Ranges.Add(gtConvert.ConvertJsonValue<int>(rangeJson, "min", int.MinValue));
				projectReq.Ranges.Add(gtConvert.ConvertJsonValue<int>(rangeJson, "max", int.MaxValue));
			}

			return projectReq as ProjectReq;
		}

		/// <summary>
		/// Parses one reward entry with the defaults described on ProjectReward.
		/// </summary>
		protected virtual ProjectReward ParseProjectReward<T>(Dictionary<string, object> projectRewardJson) where T : ProjectReward, new()
		{
			T projectReward = new T();
			projectReward.Name = gtConvert.ConvertJsonValue<string>(projectRewardJson, "name", null);
			projectReward.Min = gtConvert.ConvertJsonValue<int>(projectRewardJson, "min", int.MinValue);
			projectReward.Max = gtConvert.ConvertJsonValue<int>(projectRewardJson, "max", int.MaxValue);
			projectReward.Chance = gtConvert.ConvertJsonValue<double>(projectRewardJson, "chance", 1);

			return projectReward as ProjectReward;
		}

		/// <summary>
		/// Parses one reward scale entry; the factor comes from "amount".
		/// </summary>
		protected virtual ProjectRewardScale ParseProjectRewardScale<T>(Dictionary<string, object> projectRewardScaleJson) where T : ProjectRewardScale, new()
		{
			T projectRewardScale = new T();
			projectRewardScale.Name = gtConvert.ConvertJsonValue<string>(projectRewardScaleJson, "name", null);
			projectRewardScale.Scale = gtConvert.ConvertJsonValue<double>(projectRewardScaleJson, "amount", 0);

			return projectRewardScale as ProjectRewardScale;
		}

		#endregion JSON file parsing methods

		#region JSON parsing helper methods

		/// <summary>
		/// Each element of the list must be a JSON object; each one is parsed in order.
		/// </summary>
		private List<ProjectScene> ParseProjectScenes(List<object> projectScenesJson)
		{
			List<ProjectScene> scenes = new List<ProjectScene>();
			for (int j = 0; j < projectScenesJson.Count; ++j)
			{
				Dictionary<string, object> projectSceneJson = (Dictionary<string, object>)projectScenesJson[j];
				scenes.Add(ParseProjectScene<ProjectScene>(projectSceneJson));
			}

			return scenes;
		}

		/// <summary>
		/// Turns a "var_reqs" list into ProjectReq objects, keeping the JSON order.
		/// </summary>
		private List<ProjectReq> ParseProjectReqs(List<object> reqsJson)
		{
			List<ProjectReq> reqs = new List<ProjectReq>();
			for (int j = 0; j < reqsJson.Count; ++j)
			{
				Dictionary<string, object> projectReqJson = (Dictionary<string, object>)reqsJson[j];
				reqs.Add(ParseProjectReq<ProjectReq>(projectReqJson));
			}

			return reqs;
		}

		/// <summary>
		/// Turns a "rewards" list into ProjectReward objects.
		/// </summary>
		private List<ProjectReward> ParseProjectRewards(List<object> rewardsJson)
		{
			var rewards = new List<ProjectReward>();
			for (int j = 0; j < rewardsJson.Count; ++j)
			{
				var projectRewardJson = (Dictionary<string, object>)rewardsJson[j];
				rewards.Add(ParseProjectReward<ProjectReward>(projectRewardJson));
			}

			return rewards;
		}

		/// <summary>
		/// Turns a "reward_scales" list into ProjectRewardScale objects.
		/// </summary>
		private List<ProjectRewardScale> ParseProjectRewardScales(List<object> scalesJson)
		{
			var scales = new List<ProjectRewardScale>();
			for (int j = 0; j < scalesJson.Count; ++j)
			{
				var projectRewardScaleJson = (Dictionary<string, object>)scalesJson[j];
				scales.Add(ParseProjectRewardScale<ProjectRewardScale>(projectRewardScaleJson));
			}

			return scales;
		}

		/// <summary>
		/// Returns the root list of a JSON text, or null after logging when the text fails to parse
		/// or its root is not a list; callers then load nothing from that file.
		/// </summary>
		private List<object> GetJsonList(string jsonStr, string fileName)
		{
			var json = Json.Deserialize(jsonStr);
			if (json == null)
			{
				gtLogger.LogError("managers", "Project Manager failed to parse JSON in file: {0}", fileName);
				return null;
			}

			if (json.GetType() != typeof(List<object>))
			{
				gtLogger.LogError("managers", "Project Manager expected JSON file to start with a list, file: {0}", fileName);
				return null;
			}

			return (List<object>)json;
		}

		#endregion JSON parsing helper methods
	}
}
