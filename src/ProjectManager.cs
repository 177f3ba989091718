using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FyberPlugin;
using pellaNo;
using pellaNo.Utilities;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.GameSystems;

public class ProjectManager : gtProjectManager
{
	private const int currentSaveVersion = 2;
	private const string saveDataId = "ProjectManager";

	private SaveFile saveData;
	private ProjectInstance pendingProject;
	private List<ProjectInstance> completedProjects;
	private List<ProjectDefinition> auditionProjects;

	[SerializeField]
	private TypeIconDefinition[] typeIcons;

	#region Public Interface

	/// <summary>
	/// Seconds to wait between random offers, which is one hour.
	/// </summary>
	private static readonly uint randomProjectWaitTime = 3600;

	/// <summary>
	/// Returns the instance of the ProjectManager that is currently loaded.
	/// </summary>
	public static new ProjectManager Instance
	{
		get { return (ProjectManager)gtStaticComponent<gtProjectManager>.Instance; }
	}

	public static uint RandomProjectWaitTime
	{
		get { return randomProjectWaitTime; }
	}

	[Serializable]
	public class TypeIconDefinition
	{
		public string type;
		public Sprite Sprite1x;
		public Sprite Sprite1xSmall;
	}

	public class ProjectDefinition : gtProjectDefinition
	{
		public string ProjectTitle = string.Empty;
		public string RoleId = string.Empty;

		public Dictionary<string, string> NpcList;

		public ProjScene AuditionScene;
		public ProjectDateData DateData;
		public uint AutoCancelTime;

		//This holds on to the project role. It will be lost on any saves and reloads.
		public ProjectRole ProjectRole;

		public ProjectDefinition()
		{

		}

		public ProjectDefinition(ProjectDefinition pDef) : base(pDef)
		{
			// A null source gives an empty definition through the base copy, with no lists
			// allocated.
			if (pDef == null)
			{
				return;
			}

			// The lists and scenes are copied, so changes on this instance do not reach the loaded
			// definition.
			NpcList = new Dictionary<string, string>(pDef.NpcList);
			AuditionScene = new ProjScene(pDef.AuditionScene);
			DateData = new ProjectDateData(pDef.DateData);
			ProjectTitle = pDef.ProjectTitle;
			RoleId = pDef.RoleId;
			AutoCancelTime = pDef.AutoCancelTime;
			ProjectRole = new ProjectRole(pDef.ProjectRole);
		}

		public bool IsCollab()
		{
			// The first "is_collab" variable decides, and only the value "yes" counts. Projects
			// without the variable are not collabs.
			for (int i=0; i<Variables.Count; i++)
			{
				if (Variables[i].Name == "is_collab")
				{
					return (Variables[i].Value == "yes");
				}
			}

			return false;
		}

		public bool MakesPost()
		{
			// A project makes a post unless its first "no_post" variable is exactly "true".
			for (int i=0; i<Variables.Count; i++)
			{
				if (Variables[i].Name == "no_post")
				{
					return (Variables[i].Value != "true");
				}
			}

			return true;
		}
	}

	public class ProjScene : ProjectScene
	{
		public Dictionary<string, string> Npcs;
		public Dictionary<string, string> NPCLocations = new Dictionary<string, string>();
		public string AuditionChatName = string.Empty;

		public ProjScene()
		{

		}

		public ProjScene(ProjScene pScene) : base(pScene)
		{
			if (pScene == null)
			{
				return;
			}

			Npcs = new Dictionary<string, string>(pScene.Npcs);
			NPCLocations = new Dictionary<string, string>(pScene.NPCLocations);
			AuditionChatName = pScene.AuditionChatName;
		}
	}

	//New overridden function to perform Project Manager specific updates.
	protected override void OnUpdate()
	{
		// Nothing updates while the clock is syncing with the server, since the expiry checks
		// depend on gtTime.
		if (GameManager.Instance.SyncingTimeWithServer)
		{
			return;
		}

		// Before post-load init the audition list does not exist yet, and the base update is held
		// back as well.
		if(postLoadInitDone && auditionProjects != null)
		{
			//necessary for dates to update
			base.OnUpdate();

			for (int i = 0; i < auditionProjects.Count; i++)
			{
				ProjectDefinition projectDef = auditionProjects[i];

				if (projectDef == null)
				{
					continue;
				}

				if ((projectDef.AuditionScene != null) && projectDef.IsDate)
				{
					// Date auditions expire once AutoCancelTime has passed. Whether the player
					// stands in the audition scene is read before cancelling, because the cancel
					// removes the audition.
					if (projectDef.AutoCancelTime <= gtTime.SecondsSince1970())
					{
						bool playerInLocation = gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null
							&& projectDef.AuditionScene.SceneName == gtLocation.CurrentLocation.Data.UniqueId;

						CancelProject(projectDef.Name);
						// CancelProject removes this entry from auditionProjects, so the index
						// steps back to avoid skipping the next one.
						i--;

						if (playerInLocation) //if player is already in audtion location, send them back to their train car
						{
							GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(gtLocation.CurrentLocation.Data, string.Empty);
						}
					}
				}
			}
		}
	}

	//New override for when the player has fully faded in into a scene for the first time. Handles stuff for renaming ads
	public override void OnFirstPostFadeIn(gtLocationData sceneData)
	{	
		base.OnFirstPostFadeIn(sceneData);

		// While this kill switch is active, the two listed quest auditions are cancelled if their
		// quest is no longer active. Keys are project names and values are quest names.
		if (KillSwitchManager.IsKilled("project_audition_fix"))
		{
			Dictionary<string, string> projectMissionDictionary = new Dictionary<string, string>();
			projectMissionDictionary.Add("project_quest_13_versus_modeling", "Versus Fashion Show");
			projectMissionDictionary.Add("project_quest_9_vip_travel_appearance", "The Soma Show");

			List<ActiveQuest> activeQuests = GameManager.Instance.GetGtComponent<QuestManager>().Data.GetActiveQuests();

			for (int i = 0; i < auditionProjects.Count; i++)
			{
				ProjectDefinition projectDef = auditionProjects[i];

				foreach (KeyValuePair<string, string> questProjectPair in projectMissionDictionary)
				{
					if (projectDef.Name == questProjectPair.Key)
					{
						bool activeQuestFound = false;

						for (int j = 0; j < activeQuests.Count; j++)
						{
							if (activeQuests[j].linkedQuest.questName == questProjectPair.Value)
							{
								activeQuestFound = true;
							}
						}

						if (!activeQuestFound)
						{
							CancelProject(projectDef.Name);
							// Steps back because CancelProject removed the current entry. The
							// break leaves the inner loop, whose dictionary is not modified.
							i--;
						}

						break;
					}
				}
			}
		}
	}

	//New function to setup other specific Player systems.
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();

		//Get the lists setup.
		completedProjects = new List<ProjectInstance>();
		auditionProjects = new List<ProjectDefinition>();

		//If we are not running in the editor, we need to load the saved data
		if (Application.isPlaying)
		{
			SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

			Dictionary<string, object> loadedData = (Dictionary<string, object>)saveGameManager.GetSaveData(saveDataId);
			if (loadedData != null)
			{
				LoadSavedData(loadedData);
				// The save file is rebuilt from the freshly loaded lists, so it always starts out
				// matching memory.
				SetupSaveData();
			}
			else
			{
				//If we are starting NOT in the editor and there is no save data, we do something drastic. We could just be starting our very first playthrough.
				SetupSaveData();

				gtLogger.LogWarning("projects", "No save data found for ProjectManager. If this is not the first time you are starting the game, there may be an issue.");
			}

			//Always attach data to the Player save game.
			saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTrigger;
		}
	}

	public void StartDateAuditionByLocation(string locationId, string dateNpcId)
	{
		ProjectDefinition dateDef = null;

		for (int i = 0; i < ProjectDefinitions.Count; i++)
		{
			ProjectDefinition pDef = (ProjectDefinition)ProjectDefinitions[i];

			if (pDef.AuditionScene == null)
			{
				continue; //skip this 
			}

			if (pDef.AuditionScene.SceneName == locationId && pDef.IsDate)
			{
				dateDef = pDef;
				break;
			}
		}

		if (dateDef == null)
		{
			gtLogger.LogError(saveDataId, "Tried to launch a date adution for location ({0}) when no definition exists for that location.", locationId);
			return;
		}

		dateDef.DateNpc = dateNpcId;

		NPC n = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(dateNpcId);
		if (n != null)
		{
			dateDef.DateData = GetDateDataForRelationshipMastery(n.RelationshipPoints);
		}

		if (dateDef.ProjectScenes.Count > 0)
		{
			gtLocationData dateLocData = (gtLocationData)GameManager.Instance.GetGtComponent<SceneManager>().GetLocationDataFromLocationId(dateDef.ProjectScenes[0].SceneName);

			if (dateLocData != null)
			{
				dateLocData.ProjectName = GetProjectName(dateDef);
			}
			else
			{
				gtCrittercism.LogHandledException("ProjectManager.StartDateAuditionByLocation - dateLocData was null");
			}
		}
		else
		{
			gtCrittercism.LogHandledException("ProjectManager.StartDateAuditionByLocation - dateDef.ProjectScenes did not contain any scenes");
		}

		StartProjectAudition(dateDef);
	}

	/// <summary>
	/// Starts the project audition (whether modeling, acting, voice, photoshoot, etc)
	/// </summary>
	/// <param name="projectName">Project name.</param>
	/// <param name="dateNpcId">Date npc identifier.</param>
	public void StartProjectAudition(string projectName, string dateNpcId = "")
	{
		//Turn the name into a definition.
		ProjectDefinition projectDef = (ProjectDefinition)GetProjectDefinition(projectName);

		if (projectDef == null)
		{
			gtLogger.LogError(saveDataId, "Tried to launch an adution for a project ({0}) that does not exist", projectName);
			return;
		}

		if (!string.IsNullOrEmpty(dateNpcId))
		{
			projectDef.DateNpc = dateNpcId;
		}

		StartProjectAudition(projectDef);
	}

	//Sets the issue values for the project variables and saves the audition
	public void StartProjectAudition(ProjectDefinition projectDef)
	{
		if(projectDef != null)
		{
			// An audition expires 1800 seconds, which is 30 minutes, after it starts.
			projectDef.AutoCancelTime = gtTime.SecondsSince1970() + 1800;

			projectDef.ProjectRole = GetRoleForProject(projectDef, projectDef.RoleId);
			if (projectDef.ProjectRole != null)
			{
				// The chosen role's id replaces RoleId, so the save and the reload resolve the
				// same role.
				projectDef.RoleId = projectDef.ProjectRole.Id;
			}
			else
			{
				gtLogger.LogError("manager", "You're starting an audition with a null role. This is a bad thing probably.");
			}

			auditionProjects.Add(projectDef);

			List<string> savedAuditionProjects = saveData.GetFromSave("AuditionProjects") as List<string>;
			List<string> savedAuditionDates = saveData.GetFromSave("AuditionDates") as List<string>;
			List<List<int>> savedDateRoles = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
			List<string> savedAuditionRoles = saveData.GetFromSave("AuditionRoleIds") as List<string>;
			List<string> savedAuditionTitles = saveData.GetFromSave("AuditionTitles") as List<string>;
			List<uint> savedAuditionCancelTimes = saveData.GetFromSave("AuditionCancelTimes") as List<uint>;

			// The save lists are appended only when all six lists exist, which keeps their indexes
			// aligned with auditionProjects.
			if (savedAuditionProjects != null && savedAuditionDates != null && savedAuditionRoles != null && savedAuditionTitles != null && savedAuditionCancelTimes != null && savedDateRoles != null)
			{
				savedAuditionProjects.Add(projectDef.Name);
				savedAuditionDates.Add(projectDef.DateNpc);
				savedAuditionRoles.Add(projectDef.RoleId);
				savedAuditionTitles.Add(projectDef.ProjectTitle);
				savedAuditionCancelTimes.Add(projectDef.AutoCancelTime);

				// The date data triple of min mastery, max mastery and duration is appended for
				// auditions with DateData. Other auditions get an empty entry to keep indexes aligned.
				if (projectDef.DateData != null)
				{
					List<int> dateData = new List<int>();
					dateData.Add(projectDef.DateData.MinMastery);
					dateData.Add(projectDef.DateData.MaxMastery);
					dateData.Add(projectDef.DateData.Duration);
					savedDateRoles.Add(dateData);
				}
				else
				{
					savedDateRoles.Add(new List<int>());
				}

				saveData.UpdateInSave("AuditionProjects", savedAuditionProjects);
				saveData.UpdateInSave("AuditionDates", savedAuditionDates);
				saveData.UpdateInSave("AuditionDateRoles", savedDateRoles);
				saveData.UpdateInSave("AuditionRoleIds", savedAuditionRoles);
				saveData.UpdateInSave("AuditionTitles", savedAuditionTitles);
				saveData.UpdateInSave("AuditionCancelTimes", savedAuditionCancelTimes);
			}

			QuestManager qMan = GameManager.Instance.GetGtComponent<QuestManager>();
			// The count of open auditions tracked in the quest variables goes up by one here and
			// down by one on cancel.
			qMan.ChangeNumProjectVariable(projectDef, 1);

			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
		}
	}

	//This was a simple command to call cancel with an index. Now it handles project type specific logic.
	public void CancelProject(string projectName)
	{
		// Only the first audition with this name is cancelled. Its index into auditionProjects is
		// also its index into the saved lists.
		for(int i=0; i < auditionProjects.Count; i++)
		{
			if(string.Compare(auditionProjects[i].Name, projectName) == 0)
			{
				List<string> savedAuditionProjects = (List<string>)saveData.GetFromSave("AuditionProjects");
				List<string> savedAuditionDates = (List<string>)saveData.GetFromSave("AuditionDates");
				List<List<int>> savedDateData = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
				List<string> savedAuditionRoles = (List<string>)saveData.GetFromSave("AuditionRoleIds");
				List<string> savedAuditionTitles = (List<string>)saveData.GetFromSave("AuditionTitles");
				List<uint> savedAuditionCancelTimes = (List<uint>)saveData.GetFromSave("AuditionCancelTimes");

				savedAuditionProjects.RemoveAt(i);
				savedAuditionDates.RemoveAt(i);
				// Guards the date-data list, which may hold fewer entries than the other audition
				// lists.
				if (savedDateData != null && i < savedDateData.Count)
				{
					savedDateData.RemoveAt(i);
				}
				savedAuditionRoles.RemoveAt(i);
				savedAuditionTitles.RemoveAt(i);
				savedAuditionCancelTimes.RemoveAt(i);

				saveData.UpdateInSave("AuditionProjects", savedAuditionProjects);
				saveData.UpdateInSave("AuditionDates", savedAuditionDates);
				if (savedDateData != null)
				{
					saveData.UpdateInSave("AuditionDateRoles", savedDateData);
				}
				saveData.UpdateInSave("AuditionRoleIds", savedAuditionRoles);
				saveData.UpdateInSave("AuditionTitles", savedAuditionTitles);
				saveData.UpdateInSave("AuditionCancelTimes", savedAuditionCancelTimes);

				QuestManager qMan = GameManager.Instance.GetGtComponent<QuestManager>();
				// Reads the definition before it is removed from auditionProjects below.
				qMan.ChangeNumProjectVariable(auditionProjects[i], -1);

				auditionProjects.RemoveAt(i);

				GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();

				break;
			}
		}
	}

	public override bool ProjectInScene(string sceneName)
	{
		ProjectDefinition auditionProj = GetAuditionProjectForScene(sceneName);
		ProjectInstance activeProj = GetProjectInstanceForScene(sceneName);

		return auditionProj != null || activeProj != null;
	}

	//New override for a project or audition date in a scene
	public override bool DatetInScene(string sceneName)
	{
		ProjectDefinition auditionProj = GetAuditionProjectForScene(sceneName);
		if (auditionProj != null && auditionProj.IsDate)
		{
			return true;
		}

		return base.DatetInScene(sceneName);
	}

	//New function to see if a passed in project definition is included in this player's existing projects
	public bool GetIfDefInProject(ProjectDefinition def)
	{
		for(int i=0; i < auditionProjects.Count; i++)
		{
			// Compares by reference, so a copy of the same definition does not count.
			if(object.ReferenceEquals(auditionProjects[i], def))
			{
				return true;
			}
		}

		for(int i=0; i < ProjectInstances.Count; i++)
		{
			if(object.ReferenceEquals(ProjectInstances[i].ProjectDefinition, def))
			{
				return true;
			}
		}

		return false;
	}

	//Cleaned up and cleared out old location functions. Slowly but surely this will get everything cleared out and will be fully project management functionality.
	#region Location
	/// <summary>
	/// Gets the audition project based on name or based on audition scene.
	/// </summary>
	/// <returns>The audtion project.</returns>
	public ProjectDefinition GetAuditionProject(gtLocationData locData)
	{
		// An entry or location that carries a project name is matched by name. Otherwise it is
		// matched by audition scene.
		if (string.IsNullOrEmpty(locData.ProjectName))
		{
			return GetAuditionProjectForScene(locData.UniqueId);
		}
		else
		{
			return GetAuditionProject(locData.ProjectName) ?? GetAuditionProjectForScene(locData.UniqueId);
		}
	}

	/// <summary>
	/// Gets the audition project based on name or based on audition scene.
	/// </summary>
	/// <returns>The audition project.</returns>
	public ProjectDefinition GetAuditionProject(gtEntranceData entData)
	{
		if (string.IsNullOrEmpty(entData.ProjectName))
		{
			return GetAuditionProjectForScene(entData.targetLocation);
		}
		else
		{
			return GetAuditionProject(entData.ProjectName);
		}
	}

	//New function to get the Audition Project for a paritcular scene.
	public ProjectDefinition GetAuditionProjectForScene(string sceneName)
	{
		for (int i = 0; i < auditionProjects.Count; i++)
		{
			if (auditionProjects[i].AuditionScene != null && sceneName == auditionProjects[i].AuditionScene.SceneName)
			{
				//Project is active and there is a new audition in this scene. Show the player they need to change location for the next step
				return auditionProjects[i];
			}
		}

		return null;
	}

	//New function to get the Audition Project by name.
	public ProjectDefinition GetAuditionProject(string projectName)
	{
		ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();

		for (int i = 0; i < auditionProjects.Count; i++)
		{
			// Compares against the formatted project name from GetProjectName, not the
			// definition's Name.
			if (projManager.GetProjectName(auditionProjects[i]) == projectName)
			{
				return auditionProjects[i];
			}
		}

		return null;
	}

	public List<gtEntranceData> GetProjectEntranceDataForScene(gtEntranceData baseData)
	{
		List<gtEntranceData> newLocationData = new List<gtEntranceData>();

		if (baseData == null)
		{
			gtLogger.LogError(saveDataId, "The basedata is null in GetProjectEntranceForScene.");

			return newLocationData;
		}

		string targetLocation = baseData.targetLocation;

		// Every matching audition and active project gets its own copy of the entrance, tagged
		// with that project's name.
		for (int i = 0; i < auditionProjects.Count; i++)
		{
			if (auditionProjects[i].AuditionScene != null && targetLocation == auditionProjects[i].AuditionScene.SceneName)
			{
				//We are trying to go to an audition scene for a lead in project
				gtEntranceData activationEntranceData = baseData.MakeCopy();
				activationEntranceData.ProjectName = GetProjectName(auditionProjects[i]);

				newLocationData.Add(activationEntranceData);
			}
		}

		for (int i = 0; i < ProjectInstances.Count; i++)
		{
			// An active project is entered through its first scene only.
			if (ProjectInstances[i].ProjectDefinition != null && targetLocation == ProjectInstances[i].ProjectDefinition.ProjectScenes[0].SceneName)
			{
				//We are trying to go to the scene of an active project
				gtEntranceData activationEntranceData = baseData.MakeCopy();
				activationEntranceData.ProjectName = GetProjectName(ProjectInstances[i]);

				newLocationData.Add(activationEntranceData);
			}
		}

		return newLocationData;
	}
		
	/// <summary>
	/// Doesn't just mean an active project, also checks for audition projects
	/// </summary>
	/// <param name="npcId">Npc identifier.</param>
	/// <returns></returns>
	public bool NPCAlreadyDate(string npcId)
	{
		//Also handle the auditions for dates.
		for (int i = 0; i < auditionProjects.Count; i++)
		{
			if (auditionProjects[i].DateNpc == npcId)
			{
				return true;
			}
		}

		for (int i = 0; i < ProjectInstances.Count; i++)
		{
			if (ProjectInstances[i].DateNpcId == npcId)
			{
				return true;
			}
		}

		return false;

	}

	public bool NPCAlreadyCostar(string npcId)
	{
		for (int i = 0; i < ProjectInstances.Count; i++)
		{
			if (ProjectInstances[i].CostarNpcId == npcId)
			{
				return true;
			}
		}

		return false;
	}
		
	public void StartDate(string locationName, NPC npcDate, ProjectDateData audDateData = null)
	{

		gtProjectDefinition projectDef = null;

		// Only romantic contacts with no current relationship status can be dated.
		if(npcDate == null || ((npcDate != null) && !npcDate.isRomanticContact()) || ((npcDate != null) && npcDate.RelationshipStatus != gtCommon.RelationshipStatus.None))
		{
			gtLogger.LogWarning("projects", "Tried to start a date with an NPC that is not eligable to date with.");
				return;
		}

		for(int i=0; i<ProjectDefinitions.Count; i++)
		{
			// Takes the first date definition whose first scene matches the location.
			if(string.Compare(ProjectDefinitions[i].Type, "date") == 0 && string.Compare(ProjectDefinitions[i].ProjectScenes[0].SceneName, locationName) == 0)
			{
				projectDef = ProjectDefinitions[i];
				break;
			}
		}

		if(projectDef != null)
		{
			//Update music
			AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
			if (am != null && !string.IsNullOrEmpty(projectDef.MusicFile))
			{
				am.PlayBGM(projectDef.MusicFile);
			}

			ProjectInstance newProj = new ProjectInstance();
			newProj.StartTime = gtTime.SecondsSince1970();
			newProj.Progress = 0;
			newProj.ProjectDefinition = projectDef;
			newProj.ProjectPrefix = null;
			newProj.ProjectRole = null;

			if (audDateData != null)
			{
				newProj.DateData = audDateData;
			}
			else
			{
				// When no audition date data is passed in, it is derived from the NPC's current
				// relationship points.
				newProj.DateData = GetDateDataForRelationshipMastery(npcDate.RelationshipPoints);
			}

			newProj.IsDate = true;
			newProj.DateNpcId = npcDate.UniqueId;
			// The date NPC is also the co-star, so NPC lookups by either id resolve to them.
			newProj.CostarNpcId = npcDate.UniqueId;

			ProjectInstances.Add(newProj);

			for (int i = 0; i < projectDef.ProjectScenes.Count; i++)
			{
				ProjectTaskCategory taskCategory = projectDef.ProjectScenes[i].TaskCategory;
				if (taskCategory == null)
					continue;

				// Random-display categories start with DisplayAmt tasks. Any other display type
				// starts with all of its tasks.
				int actualCount = (taskCategory.DisplayType == TaskDisplayType.Random) ? taskCategory.DisplayAmt : int.MaxValue;

				gtStaticComponent<gtTaskManager>.Instance.StartCategory(TaskTypes.Project, projectDef.ProjectScenes[i].SceneName, taskCategory.CategoryId, actualCount);
			}

			SetProjectVariable(projectDef.Name, ProjectVariable.InProgress);

			Dictionary<string, object> data = new Dictionary<string, object>();
			AnalyticsManager analiticMang = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analiticMang.AddPlayerData(data);
			analiticMang.AddProjectData(data, newProj);
			//Start Mission e: level Mission t:mission_started p:progression si:$ami
			analiticMang.LogEvent("Mission Started", "PROG", "MISSION_STARTED", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, data);

			// ProjectStarted moves the matching audition out of the audition lists and adds the
			// instance to the save.
			ProjectStarted(newProj);
		}
		else
		{
			gtLogger.LogError("projects", "Definition was not found for date project for scene {0}.", locationName);
		}
	}

	//New function to get list of Dictionary Keys (Char Roles) and stored values (Npc Ids)
	public Dictionary<string, string> GetNpcsForScene(gtLocationData locData)
	{
		ProjectInstance proj = GetProjectInstance(locData);
		ProjectDefinition audProj = GetAuditionProject(locData);

		Dictionary<string, string> dialogPairs = new Dictionary<string, string>();

		if (audProj != null && audProj.AuditionScene != null)
		{
			foreach (KeyValuePair<string, string> item in audProj.AuditionScene.Npcs)
			{
				// Roles whose NPC key is missing from the project's NpcList are left out, not
				// given an empty entry.
				if (audProj.NpcList.ContainsKey(item.Value))
				{
					dialogPairs.Add(item.Key, audProj.NpcList[item.Value]);
				}
			}

			return dialogPairs;
		}
		else if (proj != null)
		{
			ProjectDefinition pro = proj.ProjectDefinition as ProjectDefinition;
			for (int i = 0; i < pro.ProjectScenes.Count; i++)
			{
				bool inScene = locData.UniqueId == pro.ProjectScenes[i].SceneName;

				// Additional scenes count as this project scene. An NPC with a listed location
				// appears only when locData.SceneName matches that location.
				if (!inScene && pro.ProjectScenes[i].AddScenes.Count > 0)
				{
					inScene = pro.ProjectScenes[i].AddScenes.Contains(locData.UniqueId);
				}

				if (inScene)
				{
					ProjScene scene = pro.ProjectScenes[i] as ProjScene;

					foreach (KeyValuePair<string, string> item in scene.Npcs)
					{
						if (!scene.NPCLocations.ContainsKey(item.Value) || scene.NPCLocations[item.Value] == locData.SceneName)
						{
							dialogPairs.Add(item.Key, pro.NpcList[item.Value]);
						}
					}

					return dialogPairs;
				}
			}
		}

		// Null, not an empty dictionary, means no audition or project applies to this location.
		return null;
	}
	#endregion Location

	//New override to handle project variable settings for the current project.
	public override void OnPostSceneChange(gtLocationData sceneData)
	{
		base.OnPostSceneChange(sceneData);

		//If we have an active project or active audition, set it's variables so it can be toasted
		gtLocationData d = gtLocation.CurrentLocation.Data;

		if(d != null)
		{
			ProjectDefinition def = GetAuditionProject(d.ProjectName);
			ProjectDefinition proj = CurrentActiveProject != null ? CurrentActiveProject.ProjectDefinition as ProjectDefinition : null;

			// The audition named by the location wins over the current active project when setting
			// the toast variables.
			if (def != null || CurrentActiveProject != null)
			{
				SetProjectVariables(def != null ? def : proj);
			}
		}
	}

	//New override to refresh some specific project UI things.
	public override void OnPostFadeIn(gtLocationData sceneData)
	{
		//Make sure the next logical step happens (Anything to do with the UI and world happens after the fade is done)
		base.OnPostFadeIn(sceneData);

		//Check for a random project
		CheckForRandomProject();

		RefreshProjectProgressUI(CurrentActiveProject != null, CurrentActiveProject);


		//If the user has just returned from a project, we want to update other stuff and show the popup
		if (pendingProject != null && gtLocation.CurrentLocation.mainScene != null)
		{
			ProjectDefinition weCanCallProjectsIKnowWeCan = pendingProject.ProjectDefinition as ProjectDefinition;
			if (weCanCallProjectsIKnowWeCan.MakesPost())
			{
				ShowProjectCompletePopup();
			}
			else
			{
				ShowProjectCompletePopupNoPost();
			}
		}
		else
		{
			SetNextPendingProject();
		}
	}

	//New functionality to handle starting a random project.
	public void CheckForRandomProject(bool forceCall = false, bool callback = false)
	{
		if (!forceCall)
		{
			//Check that we don't have any other projects in progress. If we do, don't call.
			if ((auditionProjects != null && auditionProjects.Count > 0) ||
				(ProjectInstances != null && ProjectInstances.Count > 0))
			{
				return;
			}
		}


		//Check that the player is eligible, a certain amount of time has passed since the last random project, and we don't have a regular call chat up.
		Player player = gtGameManager.Instance.GetGtComponent<Player>();

		// A forced call skips the eligibility, assignment and timer checks, but still never opens
		// while another call chat is up.
		if ((forceCall && !QuestManager.Instance.HasCallChat) || (player.EligableForRandomProj && player.AssignedRandomProject == null && player.NextOfferTime <= gtTime.SecondsSince1970() && !QuestManager.Instance.HasCallChat))
		{
			// An offer always presents exactly three projects. With fewer available, no chat opens
			// and player_manager is set to 0.
			List<ProjectDefinition> availableProjects = GetRandomProjects<ProjectDefinition>(3);

			//Safety check in case there are not enough projects available.
			if (availableProjects == null || availableProjects.Count < 3)
			{
				GameManager.Instance.GetGtComponent<VariableTable>().SetValue("player_manager", 0);
				return;
			}

			//Setup the projects.
			for (int i = 0; i < availableProjects.Count; i++)
			{
				if (String.IsNullOrEmpty(availableProjects[i].RoleName))
				{
					ProjectRole role = GetRandomProjectRole();
					if (role != null)
					{
						availableProjects[i].RoleId = role.Id;
					}
				}
				else
				{
					// A fixed RoleName on the definition wins over a random role. The title is
					// filled in afterwards because it may refer to the role.
					availableProjects[i].RoleId = availableProjects[i].RoleName;
				}

				//Once the role has been applied, apply the project title.
				availableProjects[i].ProjectTitle = GameManager.Instance.GetGtComponent<VariableTable>().FillInString(availableProjects[i].ProjectName);
			}

			//Create the chat.
			ChatNodeData chatRoot;
			if (callback)
			{
				chatRoot = CreateSkipWaitChat(availableProjects, "perry_young");
			}
			else
			{
				chatRoot = CreateChatForRandomProjects(availableProjects, "perry_young");
			}

			//Open the call chat.
			QuestManager.Instance.OpenCallChat(chatRoot, ChatWindow.ChatType.Quest, String.Empty);

			if(!callback)
			{
				GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("trigger"), gtHelpers.Hash("waitingForNewProject"), 0, 0);
			}
		}
	}

	public int GetTextNowCost(uint timeToCallSeconds)
	{
		// Each gem skips 225 seconds of waiting, rounded up. For example, 3600 seconds costs 16
		// gems and 1 second costs 1 gem.
		return Mathf.CeilToInt((float)timeToCallSeconds / 225f);
	}

	private ChatNodeData CreateChatForRandomProjects(List<ProjectDefinition> projectDefinitions, string entityName)
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

		//Set the variable to filter on in the load data.
		varTable.SetValue("random_project_call_chat", 1);

		ChatNodeData rootNode = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(ChatType.Quest);

		List<ChatNodeData> chatNodeList = new List<ChatNodeData>();
		chatNodeList.Add(rootNode);

		int projectIndex = -1;
		string name = string.Empty;
		// Breadth-first walk over the chat tree. The list grows as option target nodes are
		// appended, so the count is re-read each pass.
		for (int i = 0; i < chatNodeList.Count; i++)
		{
			ChatNodeData chatNode = chatNodeList[i];

			chatNode.entityName = entityName;

			for (int j = 0; j < chatNode.text.Count; j++)
			{
				string chatNodeText = listManager.GetRandomItem(gtHelpers.Hash(chatNode.text[j]));

				// Each offer text advances to the next project. Texts and options after it are
				// filled from that project until the next offer text appears.
				if (chatNode.text[j] == "agent1_offer:agent_offer")
				{
					projectIndex++;
					if (projectIndex < projectDefinitions.Count && projectDefinitions[projectIndex] != null)
					{
						name = varTable.FillInString(projectDefinitions[projectIndex].ProjectTitle);
					}
				}

				if (projectIndex >= 0)
				{
					chatNodeText = ParseStringForProjectInfo(chatNodeText, projectDefinitions[projectIndex], name);
				}

				chatNodeText = varTable.FillInString(chatNodeText);
				if (!String.IsNullOrEmpty(chatNodeText))
				{
					chatNode.text[j] = chatNodeText;
				}
			}

			foreach (ChatOptionData option in chatNode.options)
			{
				// An option's targetNodeIndex is set to the index of the node that holds it, not
				// to the index of its target.
				option.targetNodeIndex = i;

				foreach (QuestEventData qEvent in option.onSelectOutcome.outcomeEvents)
				{
					if (projectIndex >= 0 && projectIndex < projectDefinitions.Count && projectDefinitions[projectIndex] != null)
					{
						if (qEvent.eventType == "set_random_project")
						{
							qEvent.eventParams.Add(projectDefinitions[projectIndex].Name);
							qEvent.eventParams.Add(name);
							qEvent.eventParams.Add(projectDefinitions[projectIndex].RoleId);

							ProjectRole role = GetProjectRoleById(projectDefinitions[projectIndex].RoleId);
							if (role != null)
							{
								// The option's time becomes the role's duration in seconds.
								option.time = Convert.ToUInt32(role.TimeSeconds);
							}
						}
					}
				}

				if (option.targetNode != null)
				{
					chatNodeList.Add(option.targetNode);
				}
			}
		}

		varTable.SetValue("random_project_call_chat", 0);

		return rootNode;
	}

	private ChatNodeData CreateSkipWaitChat(List<ProjectDefinition> projectDefinitions, string entityName)
	{
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

		//Set the variable to filter on in the load data.
		varTable.SetValue("random_project_callback_chat", 1);

		ChatNodeData rootNode = gtSingleton<gtChatDataManager>.Instance.GetChatNodeForEntity(ChatType.Quest);

		List<ChatNodeData> chatNodeList = new List<ChatNodeData>();
		chatNodeList.Add(rootNode);

		int projectIndex = -1;
		int gemCost = 0;

		uint nextOfferTime = GameManager.Instance.GetGtComponent<Player>().NextOfferTime;
		// The check comes before the subtraction because the values are unsigned. An offer time
		// already reached would otherwise wrap to a huge wait. The gem cost stays 0 in that case.
		if (nextOfferTime > gtTime.SecondsSince1970())
		{
			uint timeToOffer = nextOfferTime - gtTime.SecondsSince1970(); 
			if (timeToOffer > 0)
			{
				gemCost = GetTextNowCost(timeToOffer);
			}
		}

		for (int i = 0; i < chatNodeList.Count; i++)
		{
			ChatNodeData chatNode = chatNodeList[i];

			chatNode.entityName = entityName;

			string name = string.Empty;
			for (int j = 0; j < chatNode.text.Count; j++)
			{
				string chatNodeText = listManager.GetRandomItem(gtHelpers.Hash(chatNode.text[j]));

				if (chatNode.text[j] == "agent1_offer:agent_offer")
				{
					projectIndex++;
					name = varTable.FillInString(projectDefinitions[projectIndex].ProjectTitle);
				}

				if (projectIndex >= 0)
				{
					chatNodeText = ParseStringForProjectInfo(chatNodeText, projectDefinitions[projectIndex], name);
				}

				chatNodeText = varTable.FillInString(chatNodeText);
				if (!String.IsNullOrEmpty(chatNodeText))
				{
					chatNode.text[j] = chatNodeText;
				}
			}

			foreach (ChatOptionData option in chatNode.options)
			{
				option.targetNodeIndex = i;

				// While the call-chat cost is still unpaid, the option's costs are replaced by one
				// gem cost. Once it is paid, the costs are cleared and the option is free.
				if(option.costs != null && option.costs.Count > 0 && !questManager.PaidCallChatCost)
				{
					ChatCostItem costItem = new ChatCostItem();
					costItem.costName = "gems";
					costItem.costValue = gemCost;

					option.costs.Clear();
					option.costs.Add(costItem);

					//Turn off analytics for getting the offer now
					option.UserData = "RandomChatAccept";
				}
				else if (option.costs != null && option.costs.Count > 0 )
				{				
					option.costs.Clear();

					//Turn off analytics for getting the offer now
					option.UserData = "RandomChatAccept";
				}

				foreach (QuestEventData qEvent in option.onSelectOutcome.outcomeEvents)
				{
					if (projectIndex >= 0 && projectIndex < projectDefinitions.Count && projectDefinitions[projectIndex] != null)
					{
						if (qEvent.eventType == "set_random_project")
						{
							qEvent.eventParams.Add(projectDefinitions[projectIndex].Name);
							qEvent.eventParams.Add(name);
							qEvent.eventParams.Add(projectDefinitions[projectIndex].RoleId);


							ProjectRole role = GetProjectRoleById(projectDefinitions[projectIndex].RoleId);
							if (role != null)
							{
								option.time = Convert.ToUInt32(role.TimeSeconds);
							}
						}
					}
				}

				if (option.targetNode != null)
				{
					chatNodeList.Add(option.targetNode);
				}
			}
		}

		varTable.SetValue("random_project_callback_chat", 0);

		return rootNode;
	}

	private string ParseStringForProjectInfo(string inputString, gtProjectDefinition project, string projectName = "")
	{
		string resultString = inputString;

		//Test the prefix. In the future we will need to roll on the prefixes based on a modifier to their overall chance. For now 
		//we will select them uniformly
		if (project.PrefixNames != null && project.PrefixNames.Count > 0)
		{
			ProjectPrefix prefix = this.GetPrefixForProject(project);
			if (prefix != null)
			{
				resultString = resultString.Replace("%project_prefix%", prefix.Name);
			}
		}

		resultString = resultString.Replace("%project_genre%", project.Genre);

		// If several "location" variables exist, the last one wins. With none, the token is
		// replaced by an empty string.
		string locName = string.Empty; //We don't actually need a default value, but just to be safe.
		foreach (ProjectVar projVar in project.Variables)
		{
			if (projVar.Name == "location")
			{
				locName = projVar.Value;
			}
		}

		resultString = resultString.Replace("%project_location%", locName);

		resultString = resultString.Replace("%project_name%", projectName);

		return resultString;
	}
		

	//A totally new function that ends the project once the user has left the place they completed the project from.
	public void CompletePendingProject()
	{
		if (pendingProject == null)
		{
			gtCrittercism.LogHandledException("Entered ProjectManager.CompletePendingProject without a pendingProject set.");
			return;
		}

		Player player = GameManager.Instance.GetGtComponent<Player>();

		Vector2 posRef = Vector2.zero; //no click position
		if (player != null && player.Avatar != null && player.Avatar.transform != null)
		{
			Vector3 playerPos = player.Avatar.transform.position; 
			posRef = new Vector2(playerPos.x, 0f);
		}

		RewardManager rewardManager = GameManager.Instance.GetGtComponent<RewardManager>();
		AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();

		//The reward manager handles the selfie payments. It handles choice chests and other rewards as well and can handle them all delayed
		Dictionary<string, int> rewardDictionary = GetRewardsForProject(pendingProject);
		foreach (KeyValuePair<string, int> reward in rewardDictionary)
		{
			//EXCEPTION: For now we want to pull out the gvg reward and put it in a seperate pool so that it doesn't count towards promo only limits.
			if(reward.Key == "promoEvent")
			{
				PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

				if (promoManager)
				{
					Promo activeEventPromo = promoManager.GetActiveEventPromo();

					// Promo event rewards are not paid here while a Gvg promo is active.
					if (activeEventPromo != null && activeEventPromo.PromoEventType == PromoEventTypes.Gvg)
					{
						continue;
					}
				}
			}

			if (rewardManager != null)
			{
				//Added new giftbox support for handling rewards from projects
				if (reward.Key.Contains("giftbox_"))
				{
					// Removes the eight-character "giftbox_" prefix, so "giftbox_abc" gives the
					// box id "abc".
					string giftBoxId = reward.Key.Substring(8);

					rewardManager.AddDelayedReward(posRef, "giftbox", reward.Value, giftBoxId);
				}
				else
				{
					rewardManager.AddDelayedReward(posRef, reward.Key, reward.Value);
				}
			}

			if (analyticsManager != null)
			{
				if (reward.Key == "gems")
				{
					analyticsManager.LogCurrencySource(reward.Value, "hc", "Game", "Project_Completion");
				}
				else if (reward.Key == "cash")
				{
					analyticsManager.LogCurrencySource(reward.Value, "sc", "Game", "Project_Completion");
				}
			}
		}

		//Prompt for an app rating after a high-scoring project
		bool dailyProjectComplete = false;
		if (pendingProject != null)
		{
			if (player != null && pendingProject.ProjectDefinition != null && pendingProject.ProjectDefinition.IsRandomlyAssigned)
			{
				// Sets the next offer time to now, so a new random offer can be made straight
				// after a randomly assigned project is collected.
				player.NextOfferTime = gtTime.SecondsSince1970();
			}

			if (pendingProject.IsDate)
			{
				// Scores of at least 80% are eligible for the rating prompt. For example, progress
				// 40 against a target of 50 is 0.8 and qualifies.
				dailyProjectComplete = (((float)pendingProject.Progress) / pendingProject.DateData.TargetPerformance) >= 0.8f;
			}
			else
			{
				dailyProjectComplete = (((float)pendingProject.Progress) / pendingProject.ProjectRole.TargetPerformance) >= 0.8f;
			}
		}

		if (dailyProjectComplete)
		{
			VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();

			// The prompt needs player level 7 or more and the kk tutorial finished. It then shows
			// for a new app version, or after a postponed time has passed. A ratingPromptNextTime
			// of 0 means no postponement is pending.
			if (varTable != null && player != null && player.Data != null && player.Data.CurrentLevel >= 7 && varTable.GetValue("kk_tutorial_done") == 1)
			{
				if (varTable.GetString("currentRatingVersion") != gtApplication.GetAppVersion() ||
					(varTable.GetValue("ratingPromptNextTime") != 0 && (long)gtTime.SecondsSince1970() >= varTable.GetValue("ratingPromptNextTime")))
				{
					//open dialog
					string storeName = "Play Store";
					PopupManager popupMan = GameManager.Instance.GetGtComponent<PopupManager>();
					ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

					string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:rate_title"));
					string content = listManager.GetRandomItem(gtHelpers.Hash("popup_text:rate"));

					varTable.SetString("store_name", storeName);

					content = varTable.FillInString(content);

					if (popupMan != null)
					{
						popupMan.PopupAlert(
							title,
							string.Format(content, storeName),
							"ok",
							"later",
							new Alert.AlertDelegate((Alert p) =>
						{
							varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
							// Accepting clears the postponement, so the prompt returns only when
							// the app version changes.
							varTable.SetValue("ratingPromptNextTime", 0);

							//open app store
							GameManager.Instance.OpenAppStorePage();
						}),
							new Alert.AlertDelegate((Alert p) =>
						{
							varTable.SetString("currentRatingVersion", gtApplication.GetAppVersion());
							// "Later" postpones the prompt by 432000 seconds, which is five days.
							varTable.SetValue("ratingPromptNextTime", (int)gtTime.SecondsSince1970() + 432000);
						}));
					}
				}
			}
		}

		//If the project was a "perfect" score the whole way through, we want to trigger a VariableTable event
		bool perfectProjGet = false;
		if (pendingProject != null && pendingProject.ProjectDefinition != null)
		{
			if (pendingProject.IsDate)
			{
				perfectProjGet = (((float)pendingProject.Progress) / pendingProject.DateData.TargetPerformance) >= 1f;
			}
			else
			{
				perfectProjGet = (((float)pendingProject.Progress) / pendingProject.ProjectRole.TargetPerformance) >= 1f;
			}
		}

		if(perfectProjGet && !string.IsNullOrEmpty(pendingProject.ProjectDefinition.FiveStarVarName))
		{
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue(pendingProject.ProjectDefinition.FiveStarVarName, pendingProject.ProjectDefinition.FiveStarVarValue);
		}

		if (pendingProject.ProjectDefinition.IsParty)
		{
			GameManager.Instance.GetGtComponent<PartyManager>().EndParty(GetProjectName(pendingProject));
		}

		if (completedProjects != null)
		{
			// The collected project leaves the completed queue before the queue is re-packed into
			// the save, so it is not shown again after a reload.
			completedProjects.Remove(pendingProject);
		}

		List<Dictionary<string, object>> completedProjectsList = new List<Dictionary<string, object>>();
		foreach (ProjectInstance projInst in completedProjects)
		{
			if (projInst == null)
			{
				continue;
			}

			Dictionary<string, object> newDict = PackProjectInstanceForSave(projInst);
			completedProjectsList.Add(newDict);
		}

		if (saveData != null)
		{
			saveData.UpdateInSave("CompletedProjects", completedProjectsList);
		}

		// This must be cleared before SetNextPendingProject, which only queues a new popup while
		// no project is pending.
		pendingProject = null;
		SetNextPendingProject();

		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}
		
	/// <summary>
	/// New function to re-format projectInstance rewards to the old reward strings so the game event popup can parse them.
	/// </summary>
	/// <returns>The rewards for project.</returns>
	public Dictionary<string, int> GetRewardsForProject(ProjectInstance projectInstance)
	{
		Dictionary<string, int> projectRewardStrings = new Dictionary<string, int>();

		List<ProjectReward> rewardsList = new List<ProjectReward>();
		List<ProjectRewardScale> rewardScaleList = new List<ProjectRewardScale>();
		float pct = 0f;

		if (projectInstance == null)
		{
			gtLogger.LogError(saveDataId, "ProjectManager.GetRewardsForProject, for some reason projectInstance is null.");
			return null;
		}

		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();

		if (projectInstance.IsDate)
		{
			ProjectReward cashReward = new ProjectReward();
			cashReward.Name = "cash";
			cashReward.Min = projectInstance.DateData.CashReward;
			cashReward.Max = projectInstance.DateData.CashReward;
			rewardsList.Add(cashReward);

			ProjectReward xpReward = new ProjectReward();
			xpReward.Name = "xp";
			xpReward.Min = projectInstance.DateData.XpReward;
			xpReward.Max = projectInstance.DateData.XpReward;
			rewardsList.Add(xpReward);

			ProjectReward gemsReward = new ProjectReward();
			gemsReward.Name = "gems";
			gemsReward.Min = projectInstance.DateData.GemsChance;
			gemsReward.Max = projectInstance.DateData.GemsChance;
			rewardsList.Add(gemsReward);

			if (promoManager != null)
			{
				Promo promo = promoManager.GetActiveEventPromo();
				if (promo != null && promo.PromoType != PromoTypes.Community)
				{
					ProjectReward promoReward = new ProjectReward();
					promoReward.Name = "promoEvent";
					promoReward.Min = projectInstance.DateData.EventReward;
					promoReward.Max = projectInstance.DateData.EventReward;
					rewardsList.Add(promoReward);
				}
			}

			pct = (((float)projectInstance.Progress) / projectInstance.DateData.TargetPerformance);

			if ((!KillSwitchManager.IsKilled("gacha")) && pct >= 1f)
			{
				ProjectReward giftboxReward = new ProjectReward();
				giftboxReward.Name = "giftbox_" + projectInstance.DateData.GiftboxId;
				giftboxReward.Min = projectInstance.DateData.NumGiftboxes;
				giftboxReward.Max = projectInstance.DateData.NumGiftboxes;
				giftboxReward.Chance = projectInstance.DateData.GiftboxChance;
				rewardsList.Add(giftboxReward);
			}
		}
		else
		{
			rewardsList = new List<ProjectReward>(projectInstance.ProjectRole.ProjectRewards);

			if (promoManager != null)
			{
				Promo promo = promoManager.GetActiveEventPromo();
				if (promo == null || (promo != null && promo.PromoType == PromoTypes.Community))
				{
					for (int i = 0; i < rewardsList.Count; i++)
					{
						if (rewardsList[i].Name == "promoEvent" || rewardsList[i].Name == "promoDateEvent")
						{
							rewardsList.RemoveAt(i);
							i--;
						}
					}
				}
			}

			rewardScaleList = (projectInstance.ProjectPrefix != null) ? projectInstance.ProjectPrefix.ProjectRewardScales : new List<ProjectRewardScale>();

			pct = (((float)projectInstance.Progress) / projectInstance.ProjectRole.TargetPerformance);
		}

		//The user gets no reward if they don't get to 20% of the performance.
		if (pct >= 0.2f)
		{
			bool gems = false;
			int numGems = 0;

			//Go through the rewards list and get all the stuff out of there
			for (int i = 0; i < rewardsList.Count; i++)
			{
				//Skip any rewards set to 0 as we don't want the player to see them
				if (gtMath.DoubleEqualityCheck(rewardsList[i].Min, 0) && gtMath.DoubleEqualityCheck(rewardsList[i].Max, 0))
				{
					continue;
				}

				if (rewardsList[i].Name == "gems") //Special case for gems (chance rollover)
				{
					// Gems are a chance reward. Min..Max gives the percentage rolled, the amount
					// comes from starRewardsAmt, and both a full score and a successful roll are
					// needed.
					if (pct >= 1 && gtHelpers.PercentageCheck(UnityEngine.Random.Range((float)rewardsList[i].Min, (float)rewardsList[i].Max)))
					{
						gems = true;
					}
				}
				else if (rewardsList[i].Name == "starRewardsAmt") //Special case for Promo Star Rating Bonus
				{
					numGems = (int)rewardsList[i].Max;
				}
				//Ahhh handling of the giftbox again. If we don't have a project instance roll, we have to do a whole thing
				else if (rewardsList[i].Name.Contains("giftbox_"))
				{
					// The giftbox roll is cached on the instance. ProjectEnded and
					// CompletePendingProject both call this method, and the cache makes the popup
					// and the payout see the same giftbox count.
					if (projectInstance.RolledForRewards)
					{
						if (projectInstance.NumAwardedGiftboxes > 0)
						{
							//We only want to give out giftboxes if they get to the completed requirement level.
							if (!KillSwitchManager.IsKilled("gacha") && pct >= 1f)
							{
								projectRewardStrings.Add(rewardsList[i].Name, projectInstance.NumAwardedGiftboxes);
							}
						}
					}
					else
					{
						int numGiftboxes = 0;
						// Min is used as the number of rolls, each with Chance percent. For
						// example, Min 3 at Chance 50 yields 0 to 3 boxes.
						for (int j = 0; j < (int)rewardsList[i].Min; j++)
						{
							if (gtHelpers.PercentageCheck((float)rewardsList[i].Chance))
							{
								numGiftboxes += 1;
							}
						}

						if (numGiftboxes > 0)
						{
							//We only want to give out giftboxes if they get to the completed requirement level.
							if (!KillSwitchManager.IsKilled("gacha") && pct >= 1f)
							{
								projectRewardStrings.Add(rewardsList[i].Name, numGiftboxes);
							}
						}

						projectInstance.RolledForRewards = true;
						projectInstance.NumAwardedGiftboxes = numGiftboxes;
					}
				}
				else if (rewardsList[i].Name != "fame" && rewardsList[i].Name != "promoEvent" && rewardsList[i].Name != "promoDateEvent")
				{
					float addAmt = UnityEngine.Random.Range((float)rewardsList[i].Min, (float)rewardsList[i].Max);

					for (int j = 0; j < rewardScaleList.Count; j++)
					{
						if (rewardScaleList[j].Name == rewardsList[i].Name)
						{
							// The prefix scale for a reward of the same name multiplies the rolled
							// amount, and only the first matching scale is applied.
							addAmt *= (float)rewardScaleList[j].Scale;
							break;
						}
					}

					//We need to strip the energy out as we don't want it to work like the other rewards
					if (rewardsList[i].Name != "energy" || pct >= 1f)
					{
						projectRewardStrings.Add(rewardsList[i].Name, (int)addAmt);
					}
				}

				// promoEvent needs an exact score of 1, not merely 1 or more, so a performance
				// above target earns nothing here.
				if (rewardsList[i].Name == "promoEvent" && pct == 1f)
				{
					//Check and see if there is an active promo for this. Add it to the list
					if (promoManager && promoManager.HasActivePromo())
					{
						Promo promo = promoManager.GetActiveEventPromo();
						if (promo != null)
						{
							float addAmt = UnityEngine.Random.Range((float)rewardsList[i].Min, (float)rewardsList[i].Max);

							// The promo amount is raised by the summed CurrencyBonus of the
							// player's unlocked items for the active promo. For example, a bonus
							// of 0.25 turns 40 into 50.
							addAmt += addAmt * GetPlayerCurrencyBonus();

							if (promo.PromoEventType == PromoEventTypes.Any
							    || (promo.PromoEventType == PromoEventTypes.Date && projectInstance.IsDate)
							    || (promo.PromoEventType == PromoEventTypes.CollaborativeProject && ((ProjectDefinition)projectInstance.ProjectDefinition).IsCollab())
							    || (promo.PromoEventType == PromoEventTypes.HouseParty && projectInstance.ProjectDefinition.IsParty))
							{
								projectRewardStrings.Add(rewardsList[i].Name, (int)addAmt);
							}
							else if (promo.PromoEventType == PromoEventTypes.ProjectOnly && !projectInstance.IsDate && !((ProjectDefinition)projectInstance.ProjectDefinition).IsCollab() && !projectInstance.ProjectDefinition.IsParty)
							{
								projectRewardStrings.Add(rewardsList[i].Name, (int)addAmt);
							}
							else if (promo.PromoEventType == PromoEventTypes.Gvg && projectInstance.ProjectDefinition.IsParty && GameManager.Instance.GetGtComponent<VariableTable>().GetValue("gvg_started") > 0)
							{
								projectRewardStrings.Add(rewardsList[i].Name, (int)addAmt);
							}
						}
					}
				}
				//New logic to handle date promo events
				else if (rewardsList[i].Name == "promoDateEvent" && pct == 1f)
				{
					if (promoManager && promoManager.HasActivePromo())
					{
						Promo promo = promoManager.GetActiveEventPromo();

						if (promo != null)
						{
							float addAmt = UnityEngine.Random.Range((float)rewardsList[i].Min, (float)rewardsList[i].Max);

							addAmt += addAmt * GetPlayerCurrencyBonus();

							// A date-promo reward is paid out under the "promoEvent" key, and only
							// for non-date projects.
							if (promo.PromoEventType == PromoEventTypes.Date && projectInstance.ProjectDefinition.Type != "date")
							{
								projectRewardStrings.Add("promoEvent", (int)addAmt);
							}
						}
					}
				}
			}

			if (gems && numGems > 0)
			{
				projectRewardStrings.Add("gems", numGems);
			}
		}

		return projectRewardStrings;
	}

	public float GetPlayerCurrencyBonus()
	{
		float currencyBonus = 0;

		Player player = GameManager.Instance.GetGtComponent<Player>();
		PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
		CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();

		if (customizationEngine && player && promoManager)
		{
			//For each item unlocked by the player, check if it is an item of the active promo - if so, add its CurrencyBonus.
			foreach(string item in player.CustomizationHandler.UnlockedItems)
			{
				StoreItem storeItem = customizationEngine.GetStoreItem(player.Sex, item);
				if (storeItem != null)
				{
					if (promoManager.GetActiveEventPromo() != null && storeItem.PromoId == promoManager.GetActiveEventPromo().PromoID)
					{
						currencyBonus += (float)storeItem.CurrencyBonus;
					}
				}
			}
		}

		return currencyBonus;
	}

	//Use this to do all the extra background stuff
	public override void EndProject(ProjectInstance projectInstance)
	{
		//Give out the rewards.
		gtStaticComponent<gtRewardManager>.Instance.TriggerAllRewards();
		// Collab projects stop here, before the completion count, masteries and base.EndProject.
		// EndCollabProject ends them separately.
		ProjectDefinition def = projectInstance.ProjectDefinition as ProjectDefinition;
		if(def.IsCollab())
		{
			return;
		}

		IncrementTotalProjectsCompleted();

		MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
		
		switch (projectInstance.ProjectDefinition.Platform)
		{
			case "audio":
				masteryManager.AwardMastery("audio", 1);
			break;
			case "video":
				masteryManager.AwardMastery("video", 1);
			break;
			case "appearance":
				masteryManager.AwardMastery("appearances", 1);
			break;
			case "modeling":
				masteryManager.AwardMastery("modeling", 1);
			break;
			case "photoshoot":
				masteryManager.AwardMastery("photoshoots", 1);
			break;
			case "party":
				masteryManager.AwardMastery("party", 1);
			break;
			case "date":
				masteryManager.AwardMastery("dates", 1);
			break;
		}

		var partyManager = GameManager.Instance.GetGtComponent<PartyManager>();
		var currentParty = partyManager.GetCurrentParty();
		// A guest at another player's party gets use_loc_without_party set.
		if (currentParty != null && def.PartyHostId != GameManager.Instance.GetGtComponent<Player>().PlayerId)
		{
			GameManager.Instance.GetGtComponent<VariableTable>().SetValue("use_loc_without_party", 1);
		}

		base.EndProject(projectInstance);
	}


	/// <summary>
	/// Ends the collaboration project. We need to reset it ourselves due to the custom rewards and resetting we have to do.
	/// </summary>
	public void EndCollabProject(ProjectInstance projectInstance)
	{
		base.EndProject(projectInstance);
	}

	/// <summary>
	/// Gets the type icon.
	/// </summary>
	/// <returns>The type icon.</returns>
	/// <param name="definition">Definition.</param>
	public TypeIconDefinition GetTypeIcon(gtProjectDefinition definition)
	{
		TypeIconDefinition returnIcon;

		if (definition.Type == "date")
		{
			returnIcon = GetTypeIcon("dating");
			return returnIcon;
		}

		returnIcon = GetTypeIcon(definition.Platform);

		return returnIcon;
	}

	/// <summary>
	/// Gets the type icon.
	/// </summary>
	/// <returns>The type icon.</returns>
	/// <param name="typeId">Type we want.</param>
	public TypeIconDefinition GetTypeIcon(string typeId)
	{
		for (int i = 0; i < typeIcons.Length; i++)
		{
			if (typeIcons[i].type == typeId)
			{
				return typeIcons[i];
			}
		}

		// Falls back to the first icon, so typeIcons must hold at least one entry.
		return typeIcons[0]; //Return the "Earning" logo if we don't find what we are looking for.
	}

	public void SetProjectCostarNpc(ProjectInstance inst, string id)
	{
		inst.CostarNpcId = id;

		List<Dictionary<string, object>> savedProjectInstances = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");

		for (int i = 0; i < savedProjectInstances.Count; i++)
		{
			// A saved instance is identified by its start time together with its definition name.
			if ((uint)savedProjectInstances[i]["StartTime"] == inst.StartTime && (string)savedProjectInstances[i]["DefinitionName"] == inst.ProjectDefinition.Name)
			{
				savedProjectInstances[i]["CostarNpcId"] = id;
				break;
			}
		}
	}
	#endregion

	#region Local
	//	Modified function to handle project cleanup when called. Instead of using a callback, we need to have the callback data do this.
	protected override void ProjectEnded(ProjectInstance projectInstance)
	{
		if (projectInstance == null || projectInstance.ProjectDefinition == null)
		{
			return;
		}

		// Removes the ended instance from the saved running projects. It is re-added to the save
		// under CompletedProjects further below.
		List<Dictionary<string, object>> savedProjectInstances = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");

		//Remove this completed project from the list.
		for (int i = 0; i < savedProjectInstances.Count; i++)
		{
			if ((uint)savedProjectInstances[i]["StartTime"] == projectInstance.StartTime &&
				(string)savedProjectInstances[i]["DefinitionName"] == projectInstance.ProjectDefinition.Name)
			{
				savedProjectInstances.RemoveAt(i);
				break;
			}
		}

		QuestManager qMan = GameManager.Instance.GetGtComponent<QuestManager>();
		TaskManager tManager = GameManager.Instance.GetGtComponent<TaskManager>();
		NPCManager nManager = GameManager.Instance.GetGtComponent<NPCManager>();

		ProjectDefinition projectDef = projectInstance.ProjectDefinition as ProjectDefinition;

		//This is a lot like the previous behavior (before the QuestManager variable update was up) in that we make the npc save their event data here still.
		NPC npc = null;
		if (projectInstance.IsDate)
		{
			npc = nManager.GetNPCByUniqueId(projectInstance.DateNpcId);
		}
		else
		{
			npc = nManager.GetNPCByUniqueId(projectInstance.CostarNpcId);
		}

		//Get the NPC and pass in the project event.
		if(npc != null)
		{
			npc.CompleteProjectWithPlayer(projectInstance);
		}

		if (projectDef.IsDate)
		{
			gtCrittercism.LeaveBreadcrumb("Date Complete");
		}
		else
		{
			gtCrittercism.LeaveBreadcrumb("Project Complete");
		}

		float totalPct = 0f;

		if (projectInstance.IsDate)
		{
			npc = nManager.GetNPCByUniqueId(projectInstance.DateNpcId);

			totalPct = ((float)projectInstance.Progress) / projectInstance.DateData.TargetPerformance;
		}
		else
		{
			npc = nManager.GetNPCByUniqueId(projectInstance.CostarNpcId);

			totalPct = ((float)projectInstance.Progress) / projectInstance.ProjectRole.TargetPerformance;
		}

		//If we have an NPC with the project, we still need to give it the event data for multiplayer to work below.
		if (npc != null)
		{
			// The NPC receives the completion event a second time here, after the lookup is
			// repeated.
			npc.CompleteProjectWithPlayer(projectInstance);
		}

		//Convert total pct to star rating
		int rating = (int)Math.Floor((float)(totalPct * 5));

		//Test Cash Amount
		int cash = 0;
		Dictionary<string, int> rewards = GetRewardsForProject(projectInstance);

		// Cash is reported to the quest goals only when it appears among the rolled rewards. This
		// call also fixes the giftbox roll on the instance.
		if (rewards.ContainsKey("cash"))
		{
			cash = rewards["cash"];
		}

		//Give a new variable table update so that quests triggers will fire - We pass in multiple different possible triggers for determining when this can be hit by a quest reward.
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("project"), gtHelpers.Hash(projectDef.Name), 0, 0);
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("delayed_project"), gtHelpers.Hash(projectDef.Name), 0, 0);

		qMan.Data.GoalProgressCheck(gtHelpers.Hash("any_project"), gtHelpers.Hash("NO_GENRE"), 0, 0);
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("any_project"), gtHelpers.Hash(projectInstance.ProjectDefinition.Genre), 0, 0);
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("any_project_platform"), gtHelpers.Hash(projectInstance.ProjectDefinition.Platform), 0, 0);

		qMan.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_project"), 0, cash, rating);
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_genre_project"), gtHelpers.Hash(projectInstance.ProjectDefinition.Genre), cash, rating);
		qMan.Data.GoalProgressCheck(gtHelpers.Hash("earn_in_genre_project"), gtHelpers.Hash("NO_GENRE"), cash, rating);

		if(projectInstance.IsDate)
		{
			//New goals so that you can do a goal for going to a date at a specific place.
			NPC dateNpc = nManager.GetNPCByUniqueId(projectInstance.DateNpcId);

			if (dateNpc != null)
			{
				qMan.Data.GoalProgressCheck(gtHelpers.Hash("date_at_location"), gtHelpers.Hash(projectInstance.ProjectDefinition.ProjectScenes[0].SceneName), 0, 0);
				qMan.Data.GoalProgressCheck(gtHelpers.Hash("date_any_npc"), gtHelpers.Hash(dateNpc.Industry), (int)dateNpc.Fame, 0);
				qMan.Data.GoalProgressCheck(gtHelpers.Hash("date_any_npc"), gtHelpers.Hash("NO_INDUSTRY"), (int)dateNpc.Fame, 0);
			}
		}

		//Update project variables and save.
		GameManager.Instance.GetGtComponent<QuestManager>().ChangeNumProjectVariable(projectDef, -1);

		// The finished project joins the completed queue that drives the completion popups, which
		// are shown one at a time.
		completedProjects.Add(projectInstance);

		List<Dictionary<string, object>> completedProjectsList = new List<Dictionary<string, object>>();
		foreach (ProjectInstance projInst in completedProjects)
		{
			Dictionary<string, object> newDict = PackProjectInstanceForSave(projInst);
			completedProjectsList.Add(newDict);
		}

		saveData.UpdateInSave("CompletedProjects", completedProjectsList);

		//Move onto the next projectPopup
		SetNextPendingProject();

		//Address the occasional task UI panel still being active
		if (tManager.CurrentlyOpenTask != null)
		{
			tManager.CurrentlyOpenTask.CloseTaskOptions();
		}

		qMan.RefreshAllChatWindows();

		GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
		RefreshProjectProgressUI(false, null);

		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}

	//New function that handles the manager side of starting a project.
	protected override void ProjectStarted(ProjectInstance projectInstance)
	{
		if (projectInstance == null || projectInstance.ProjectDefinition == null)
		{
			return;
		}

		//Remove this audition scene from the audition projects list
		for (int i = 0; i < auditionProjects.Count; i++)
		{
			if (projectInstance.ProjectDefinition.Name == auditionProjects[i].Name)
			{
				List<string> savedAuditionProjects = (List<string>)saveData.GetFromSave("AuditionProjects");
				List<string> savedAuditionDates = (List<string>)saveData.GetFromSave("AuditionDates");
				List<List<int>> savedDateData = saveData.GetFromSave("AuditionDateRoles") as List<List<int>>;
				List<string> savedAuditionRoles = (List<string>)saveData.GetFromSave("AuditionRoleIds");
				List<string> savedAuditionTitles = (List<string>)saveData.GetFromSave("AuditionTitles");
				List<uint> savedAuditionCancelTimes = (List<uint>)saveData.GetFromSave("AuditionCancelTimes");

				savedAuditionProjects.RemoveAt(i);
				savedAuditionDates.RemoveAt(i);
				// As in CancelProject, the audition index is shared across the saved lists, and
				// the date-data list may be shorter.
				if (savedDateData != null && i < savedDateData.Count)
				{
					savedDateData.RemoveAt(i);
				}
				savedAuditionRoles.RemoveAt(i);
				savedAuditionTitles.RemoveAt(i);
				savedAuditionCancelTimes.RemoveAt(i);

				saveData.UpdateInSave("AuditionProjects", savedAuditionProjects);
				saveData.UpdateInSave("AuditionDates", savedAuditionDates);
				if (savedDateData != null)
				{
					saveData.UpdateInSave("AuditionDateRoles", savedDateData);
				}
				saveData.UpdateInSave("AuditionRoleIds", savedAuditionRoles);
				saveData.UpdateInSave("AuditionTitles", savedAuditionTitles);
				saveData.UpdateInSave("AuditionCancelTimes", savedAuditionCancelTimes);

				auditionProjects.RemoveAt(i);

				break;
			}
		}

		//Packaging up project data for saving
		Dictionary<string, object> instanceData = PackProjectInstanceForSave(projectInstance);

		//Add the new project instance into the ProjectInstances variable
		List<Dictionary<string, object>> savedProjectInstances = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");
		// The new instance is added to the saved list that ProjectProgressed and ProjectEnded
		// later search by start time and definition name.
		savedProjectInstances.Add(instanceData);

		if (projectInstance.IsDate)
		{
			gtCrittercism.LeaveBreadcrumb("Date Start");
		}
		else
		{
			gtCrittercism.LeaveBreadcrumb("Project Start");
		}

		//Save off the project data.
		saveData.UpdateInSave("ProjectInstances", savedProjectInstances);

		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}

	/// <summary>
	/// Projects the progressed. We need to save off the progress of the project.
	/// </summary>
	/// <param name="projectInstance">Project instance.</param>
	/// <param name="amountProgressed">Progress amount.</param>
	protected override void ProjectProgressed(ProjectInstance projectInstance, int amountProgressed)
	{
		//We give the save data callback the index now, so we have to find it again, which pretty much sucks hard.
		List<Dictionary<string, object>> savedProjectInstances = (List<Dictionary<string, object>>)saveData.GetFromSave("ProjectInstances");

		//Update the saved progress of this project.
		for (int i = 0; i < savedProjectInstances.Count; i++)
		{
			if ((uint)savedProjectInstances[i]["StartTime"] == projectInstance.StartTime &&
				(string)savedProjectInstances[i]["DefinitionName"] == projectInstance.ProjectDefinition.Name)
			{
				// Writes into the saved dictionary in place. The save is triggered at the end of
				// this method.
				savedProjectInstances[i]["Progress"] = projectInstance.Progress;
				break;
			}
		}
			
		if (CurrentActiveProject == projectInstance)
		{
			//Refresh the display UI.
			RefreshProjectProgressUI(true, projectInstance);
		}

		var projectDef = projectInstance.ProjectDefinition as ProjectDefinition;
		if (projectDef.IsCollab())
		{
			// Collab projects also report each progress step to the GigManager.
			GameManager.Instance.GetGtComponent<GigManager>().ProjectRewardCollected(amountProgressed);
		}

		GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
	}

	//Simple as shit override of one of the basic gtProjectManager superclass' functions to add in loading Player Project data.
	protected override gtProjectDefinition ParseProjectFile<T>(string filename, Dictionary<string, object> json)
	{
		// Always parses as ProjectDefinition, whatever T is, so the result can be cast.
		ProjectDefinition returnProject = (ProjectDefinition)base.ParseProjectFile<ProjectDefinition>(filename, json);

		//Parse any Player Project specific stuff. 
		if (json.ContainsKey("audition_scene"))
		{
			Dictionary<string, object> auditionSceneJson = json["audition_scene"] as Dictionary<string, object>;
			if (auditionSceneJson != null)
			{
				returnProject.AuditionScene = (ProjScene)ParseProjectScene<ProjScene>(auditionSceneJson);
			}

			//At least for now - we are going to assume that a single audition exists for a single project. It's possible to possibly have multiple auditions in the same scene
			//for a single project though. This would change how we could load the data actually.
		}
			
		if(json.ContainsKey("npc_list"))
		{
			Dictionary<string, object> npcListJson = json["npc_list"] as Dictionary<string, object>;

			if (npcListJson != null)
			{
				returnProject.NpcList = ParseNpcList(npcListJson);
			}
			else
			{
				returnProject.NpcList = new Dictionary<string, string>();
			}
		}
		else
		{
			returnProject.NpcList = new Dictionary<string, string>();
		}

		return returnProject;
	}
		

	//New override to handle  specific constructor calls for audition projects.
	protected override ProjectScene ParseProjectScene< T>(Dictionary<string, object> projectSceneJson)
	{
		// Always builds a ProjScene regardless of T. Missing "npcs" gives an empty map, while
		// missing "npcLocations" keeps the empty default.
		ProjScene projectSceneData = (ProjScene)base.ParseProjectScene<ProjScene>(projectSceneJson);

		//See of the data exists before reading it.
		if (projectSceneJson.ContainsKey("npcs"))
		{
			projectSceneData.Npcs = ParseNpcList(projectSceneJson["npcs"] as Dictionary<string, object>);
		}
		else
		{
			projectSceneData.Npcs = new Dictionary<string, string>();
		}

		if (projectSceneJson.ContainsKey("npcLocations"))
		{
			projectSceneData.NPCLocations = ParseNpcList(projectSceneJson["npcLocations"] as Dictionary<string, object>);
		}
			
		if (projectSceneJson.ContainsKey("chat"))
		{
			Dictionary<string, object> chatData = projectSceneJson["chat"] as Dictionary<string, object>;

			if (chatData != null)
			{
				if (chatData.ContainsKey("npc_id"))
				{
					projectSceneData.AuditionChatName = (string)chatData["npc_id"];
				}
			}
		}

		return projectSceneData;
	}
		
	//New function to setup the save game data.
	private void SetupSaveData()
	{
		//Setup a new save file for use when saving the manager data.
		saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));

		// Writes the current in-memory state as a fresh save file. It needs auditionProjects and
		// completedProjects to exist already.
		List<Dictionary<string, object>> projectInstances = new List<Dictionary<string, object>>();

		//Add player data to the save
		for (int i = 0; i < ProjectInstances.Count; i++)
		{
			Dictionary<string, object> newDict = PackProjectInstanceForSave(ProjectInstances[i]);

			projectInstances.Add(newDict);
		}

		saveData.AddToSave("ProjectInstances", projectInstances);

		//Setup a list to store the audition project data in.
		List<string> auditionList = new List<string>();
		List<string> dateList = new List<string>();
		List<List<int>> dateDataList = new List<List<int>>();
		List<string> auditionRoleList = new List<string>();
		List<string> auditionTitles = new List<string>();
		List<uint> auditionCancelTimes = new List<uint>();

		//Add the audition information to the save.
		for (int i = 0; i < auditionProjects.Count; i++)
		{
			auditionList.Add(auditionProjects[i].Name);
			dateList.Add(auditionProjects[i].DateNpc);

			if (auditionProjects[i].DateData != null)
			{
				List<int> dateData = new List<int>();
				dateData.Add(auditionProjects[i].DateData.MinMastery);
				dateData.Add(auditionProjects[i].DateData.MaxMastery);
				dateData.Add(auditionProjects[i].DateData.Duration);
				dateDataList.Add(dateData);
			}
			else
			{
				dateDataList.Add(new List<int>());
			}

			auditionRoleList.Add(auditionProjects[i].RoleId);
			auditionTitles.Add(auditionProjects[i].ProjectTitle);
			auditionCancelTimes.Add(auditionProjects[i].AutoCancelTime);
		}

		//Attach all that nifty audition data per usual
		saveData.AddToSave("AuditionProjects", auditionList);
		saveData.AddToSave("AuditionDates", dateList);
		saveData.AddToSave("AuditionDateRoles", dateDataList);
		saveData.AddToSave("AuditionRoleIds", auditionRoleList);
		saveData.AddToSave("AuditionTitles", auditionTitles);
		saveData.AddToSave("AuditionCancelTimes", auditionCancelTimes);

		//Setup a list to store the completed project data in.
		List<Dictionary<string, object>> completedProjectsList = new List<Dictionary<string, object>>();

		for (int i = 0; i < completedProjects.Count; i++)
		{
			Dictionary<string, object> newDict = PackProjectInstanceForSave(completedProjects[i]);
			completedProjectsList.Add(newDict);
		}

		saveData.AddToSave("CompletedProjects", completedProjectsList);
	}
		
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Saves without a META version are read as version 1. That version skips the
		// RolledForRewards and NumAwardedGiftboxes fields that ReadProjectInstanceFromSave reads
		// only from version 2 on.
		int loadedDataVersion = 1; //For test/temp people launching new game and keeping their app.
		
		object META = null;
		if (loadedData.TryGetValue("META", out META))
		{
			Dictionary<string, object> metaData = META as Dictionary<string, object>;
			// A save with META but no Version keeps the version-1 default.
			if (metaData.ContainsKey("Version"))
			{
				loadedDataVersion = Convert.ToInt32(metaData["Version"]);
			}
		}


		if (loadedData.ContainsKey("META"))
		{
			// A save with META but no ProjectInstances is rejected entirely. In that case no
			// auditions or completed projects are loaded.
			if (!loadedData.ContainsKey("ProjectInstances"))
			{
				gtLogger.LogError("projects", "Problem loading project manager data, missing ProjectInstances entry.");
				return false;
			}
			
			//Stick all the saved project instances into our manager list of project instances.
			List<object> projectInstances = loadedData["ProjectInstances"] as List<object>;
			for (int i = 0; i < projectInstances.Count; i++)
			{
				Dictionary<string, object> item = projectInstances[i] as Dictionary<string, object>;

				//Read the project instance back.
				ProjectInstance newProjectinstance = ReadProjectInstanceFromSave(item, loadedDataVersion);

				if (newProjectinstance != null)
				{
					ProjectInstances.Add(newProjectinstance);
				}
			}

			//Load any audition project data the manager has saved.
			if (loadedData.ContainsKey("AuditionProjects") && loadedData.ContainsKey("AuditionDates"))
			{
				List<object> savedAuditionProjects = loadedData["AuditionProjects"] as List<object>;
				List<object> dateList = loadedData["AuditionDates"] as List<object>;
				List<object> dateDataList = loadedData["AuditionDateRoles"] as List<object>;
				List<object> auditionRoleList = loadedData["AuditionRoleIds"] as List<object>;
				List<object> auditionTitles = loadedData["AuditionTitles"] as List<object>;
				List<object> auditionCancelTimes = loadedData["AuditionCancelTimes"] as List<object>;


				if (savedAuditionProjects != null && dateList != null && auditionRoleList != null && auditionTitles != null && auditionCancelTimes != null)
				{
					for (int i = 0; i < savedAuditionProjects.Count; i++)
					{
						// Each index i refers to the same audition across the project, date, role,
						// title and cancel-time lists, so one entry is skipped as a whole when any
						// of its string parts is null.
						if (savedAuditionProjects[i] == null || dateList[i] == null || auditionRoleList[i] == null || auditionTitles[i] == null)
						{
							continue;
						}

						ProjectDefinition newAuditionProject = (ProjectDefinition)GetProjectDefinition((string)savedAuditionProjects[i]);
						newAuditionProject.DateNpc = (string)dateList[i];

						// A missing or short date triple leaves DateData as the definition had it.
						// A null result then falls back to the NPC's relationship level.
						if (dateDataList != null && i < dateDataList.Count && dateDataList[i] != null)
						{
							List<object> dateData = dateDataList[i] as List<object>;
							if (dateData != null && dateData.Count >= 3)
							{
								int dateMasteryMin = Convert.ToInt32(dateData[0]);
								int dateMasteryMax = Convert.ToInt32(dateData[1]);
								int dateMasteryTime = Convert.ToInt32(dateData[2]);

								newAuditionProject.DateData = GetDateDataUsingValues(dateMasteryMin, dateMasteryMax, dateMasteryTime);
							}

							//Still didn't find droid, try grabbing it from the active relationship NPC
							if(newAuditionProject.DateData == null && !string.IsNullOrEmpty(newAuditionProject.DateNpc))
							{
								NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
								if(npcMan != null)
								{
									NPC dateProjNpc = npcMan.GetNPCByUniqueId(newAuditionProject.DateNpc);
									if(dateProjNpc != null)
									{
										newAuditionProject.DateData = GetDateDataForRelationshipMastery(dateProjNpc.RelationshipLevel);
									}
								}
							}
						}

						newAuditionProject.RoleId = (string)auditionRoleList[i];
						newAuditionProject.ProjectTitle = (string)auditionTitles[i];
						newAuditionProject.AutoCancelTime = Convert.ToUInt32(auditionCancelTimes[i]);

						newAuditionProject.ProjectRole = GetProjectRoleById(newAuditionProject.RoleId);

						auditionProjects.Add(newAuditionProject);
					}
				}
			}

			//Load the completed projects.
			if (loadedData.ContainsKey("CompletedProjects"))
			{
				List<object> completedProjectsList = loadedData["CompletedProjects"] as List<object>;
				if (completedProjectsList != null)
				{
					foreach (object arrayObj in completedProjectsList)
					{
						Dictionary<string, object> item = arrayObj as Dictionary<string, object>;

						//Read the project instance back.
						ProjectInstance newProjectinstance = ReadProjectInstanceFromSave(item, loadedDataVersion);

						if (newProjectinstance != null)
						{
							this.completedProjects.Add(newProjectinstance);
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

	//New functionality to package data into a dictionary for saving.
	private Dictionary<string, object> PackProjectInstanceForSave(ProjectInstance projectInstance)
	{
		Dictionary<string, object> ret = new Dictionary<string, object>();
		ret.Add("StartTime", projectInstance.StartTime);
		ret.Add("Progress", projectInstance.Progress);
		ret.Add("DefinitionName", projectInstance.ProjectDefinition.Name);

		if (projectInstance.ProjectRole != null)
		{
			ret.Add("RoleName", projectInstance.ProjectRole.Id);
		}
		else
		{
			ret.Add("RoleName", string.Empty);
		}

		if (projectInstance.ProjectPrefix != null)
		{
			ret.Add("PrefixName", projectInstance.ProjectPrefix.Id);
		}
		else
		{
			ret.Add("PrefixName", string.Empty);
		}

		ret.Add("IsDate", projectInstance.IsDate);
		if (projectInstance.IsDate)
		{
			ret.Add("DateMasteryMin", projectInstance.DateData.MinMastery);
			ret.Add("DateMasteryMax", projectInstance.DateData.MaxMastery);
			ret.Add("DateMasteryTime", projectInstance.DateData.Duration);
		}

		ret.Add("InitialMastery", projectInstance.InitialMastery);
		ret.Add("DateNpcId", projectInstance.DateNpcId);
		ret.Add("CostarNpcId", projectInstance.CostarNpcId);
		ret.Add("ProjectTitle", projectInstance.ProjectTitle);

		ret.Add("RolledForRewards", projectInstance.RolledForRewards);
		ret.Add("NumAwardedGiftboxes", projectInstance.NumAwardedGiftboxes);

		if (projectInstance.ProjectDefinition.IsParty && !string.IsNullOrEmpty(projectInstance.ProjectDefinition.PartyHostId))
		{
			ret.Add("PartyHostId", projectInstance.ProjectDefinition.PartyHostId);
		}

		if (projectInstance.ProjectDefinition.IsParty && !string.IsNullOrEmpty(projectInstance.ProjectDefinition.MatchingPartyId))
		{
			ret.Add("MatchingPartyId", projectInstance.ProjectDefinition.MatchingPartyId);
		}

		return ret;
	}

	//New function to read in a project instance so we can pick up where we left off.
	private ProjectInstance ReadProjectInstanceFromSave(Dictionary<string, object> item, int loadedDataVersion)
	{
		// Instances missing any of these keys are dropped. CostarNpcId, ProjectTitle, RoleName and
		// PrefixName are read without a key check.
		if (item == null ||
			!item.ContainsKey("StartTime") || !item.ContainsKey("Progress") || !item.ContainsKey("IsDate") || 
			!item.ContainsKey("DefinitionName") || !item.ContainsKey("InitialMastery") ||
			!item.ContainsKey("DateNpcId"))
		{
			gtLogger.LogError("projects", "Problem loading project manager data, missing one or more ProjectInstance data items.");
			return null;
		}

		ProjectInstance projectInstance = new ProjectInstance();
						
		projectInstance.StartTime = Convert.ToUInt32(item["StartTime"]);
		projectInstance.Progress = Convert.ToInt32(item["Progress"]);
		projectInstance.InitialMastery = Convert.ToInt32(item["InitialMastery"]);
		projectInstance.IsDate = Convert.ToBoolean(item["IsDate"]);
		projectInstance.DateNpcId = Convert.ToString(item["DateNpcId"]);
		projectInstance.CostarNpcId = Convert.ToString(item["CostarNpcId"]);
		projectInstance.ProjectTitle = Convert.ToString(item["ProjectTitle"]);

		if (loadedDataVersion >= 2)
		{
			if(item.ContainsKey("RolledForRewards"))
			{
				projectInstance.RolledForRewards = Convert.ToBoolean(item["RolledForRewards"]);
			}

			if(item.ContainsKey("NumAwardedGiftboxes"))
			{
				projectInstance.NumAwardedGiftboxes = Convert.ToInt32(item["NumAwardedGiftboxes"]);
			}
		}


		ProjectDefinition projectDef = (ProjectDefinition)GetProjectDefinition(Convert.ToString(item["DefinitionName"]));

		if (projectDef != null)
		{
			// The definition is copied so that the party host and matching party ids read from the
			// save stay on this instance's copy.
			projectInstance.ProjectDefinition = new ProjectDefinition(projectDef);

			if (item.ContainsKey("PartyHostId"))
			{
				projectInstance.ProjectDefinition.PartyHostId = Convert.ToString(item["PartyHostId"]);
			}

			if(item.ContainsKey("MatchingPartyId"))
			{
				projectInstance.ProjectDefinition.MatchingPartyId = Convert.ToString(item["MatchingPartyId"]);
			}
		}

		projectInstance.ProjectRole = null;
		if (!string.IsNullOrEmpty((string)item["RoleName"]))
		{
			projectInstance.ProjectRole = GetProjectRole(Convert.ToString(item["RoleName"]));
		}

		projectInstance.ProjectPrefix = null;
		if (!string.IsNullOrEmpty((string)item["PrefixName"]))
		{
			projectInstance.ProjectPrefix = GetProjectPrefix(Convert.ToString(item["PrefixName"]));
		}

		projectInstance.DateData = null;
		if (projectInstance.IsDate)
		{
			projectInstance.DateData = GetDateDataForRelationshipMastery(projectInstance.InitialMastery);
			int dateMasteryMin = 0;
			int dateMasteryMax = 0;
			int dateMasteryTime = 0;

			if (item.ContainsKey("DateMasteryMin") && item.ContainsKey("DateMasteryMax") && item.ContainsKey("DateMasteryTime"))
			{
				dateMasteryMin = Convert.ToInt32(item["DateMasteryMin"]);
				dateMasteryMax = Convert.ToInt32(item["DateMasteryMax"]);
				dateMasteryTime = Convert.ToInt32(item["DateMasteryTime"]);
			}

			// Saved date values take priority. When they resolve to no date data, the instance
			// falls back to data derived from its initial mastery.
			ProjectDateData gPDD = GetDateDataUsingValues(dateMasteryMin, dateMasteryMax, dateMasteryTime);
			if (gPDD != null)
			{
				projectInstance.DateData = gPDD;
			}
			else
			{
				projectInstance.DateData = GetDateDataForRelationshipMastery(projectInstance.InitialMastery);	
			}
		}

		return projectInstance;
	}

	//New function to handle finalizing the manager save data and registering with the Save Game Manager.
	private bool OnSaveTrigger(string bucket)
	{
		if (saveData != null)
		{
			// Dirty is read before DoFinalize so that the state as it was before finalizing is
			// what gets passed on with the registration.
			bool dirtyCheck = saveData.Dirty;

			if (saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirtyCheck);

				return true;
			}
		}

		gtLogger.LogWarning(saveDataId, "Failed to finalize save data!");

		return false;
	}

	//New function to get the project name variable value filled in with the project title or ins
	private void SetProjectVariables(ProjectDefinition projectDefinition)
	{
		string projectName = projectDefinition.ProjectTitle;
		// Falls back to the definition's ProjectName when no filled-in title was set.
		if (string.IsNullOrEmpty(projectName))
		{
			projectName = projectDefinition.ProjectName;
		}

		GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_name", projectName);
	}

	private void RefreshProjectProgressUI(bool visible, ProjectInstance projectInstance)
	{
		if (!visible)
		{
			GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems("project_5star");
		}
		else
		{
			ProjectProgressUI projectProgress = NotificationTray.Instance.QueueItem("project_5star").GetComponent<ProjectProgressUI>();
			projectProgress.Initialize(projectInstance);
		}
	}
		
	//Function / logic for queuing up any completed projects in the player save data.
	private void SetNextPendingProject()
	{
		//If we don't have a current pending project and the Player has completed projects - grab the latest completed project
		if (pendingProject == null && completedProjects.Count > 0)
		{
			// Completed projects wait until there is no current location or a main scene is
			// loaded. The oldest completed project is shown first.
			if (gtLocation.CurrentLocation == null || gtLocation.CurrentLocation.mainScene != null)
			{
				pendingProject = completedProjects[0];

				if ((pendingProject.ProjectDefinition as ProjectDefinition).MakesPost())
				{
					ShowProjectCompletePopup();
				}
				else
				{
					ShowProjectCompletePopupNoPost();
				}

				//Play sound.
				// need to communicate to player when things are complete
				AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
				if (am != null)
				{
					//Not just trigger - also check for rand projects first
					ProjectDefinition compProj = (pendingProject.ProjectDefinition as ProjectDefinition);
					// Randomly assigned projects take priority over dates for the fanfare.
					if (compProj.IsRandomlyAssigned)
					{
						am.PlaySoundById("project_fanfare_rand", false);
					}
					//Or dates separately
					else if (compProj.IsDate)
					{
						am.PlaySoundById("date_complete", false);
					}
					else
					{
						am.PlaySoundById("project_fanfare", false);
					}
				}
			}
		}
	}
		
	//New function that toasts the project complete stuff and handles the page navigation / actions.
	private void ShowProjectCompletePopup()
	{
		//Toast if we just finished a project.
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

		// Fame is computed before the popup, and the instance is stored back as pendingProject.
		pendingProject = SetFameReward(pendingProject);

		//Strip all the Project Variables out and set them.
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		varTable.SetString("project_name", pendingProject.ProjectDefinition.ProjectName);

		if (pendingProject.IsDate)
		{
			varTable.SetString("project_genre", "date");
		}
		else
		{
			varTable.SetString("project_genre", pendingProject.ProjectDefinition.Genre);
		}

		//Get the scene by iterating through the project definition variables (Needs the location variable to be set in the project file)
		string locName = string.Empty; //We don't actually need a default value, but just to be safe.
		foreach (ProjectVar projVar in pendingProject.ProjectDefinition.Variables)
		{
			if (projVar.Name == "location")
			{
				locName = projVar.Value;
			}
		}
		varTable.SetString("project_location", locName);

		// Without SelfieCusts no popup is shown, so CompletePendingProject is not reached through
		// this path.
		if (pendingProject.ProjectDefinition.SelfieCusts != null)
		{
			//Get the 0f-1f that they rated themselves and determine toast effects.
			float progPct = 0f;

			if(pendingProject.IsDate)
			{
				progPct = (((float)pendingProject.Progress) / pendingProject.DateData.TargetPerformance);
			}
			else
			{
				progPct = (((float)pendingProject.Progress) / pendingProject.ProjectRole.TargetPerformance);
			}

			// Maps performance onto the selfie message keys. With 5 keys and a performance of 0.7,
			// (5 - 1) * 0.7 = 2.8 truncates to message_2. Only a full score reaches the last key.
			float selfieIndex = ((pendingProject.ProjectDefinition.SelfieCusts.Keys.Count - 1) * progPct);
			int selfieInt = (int)selfieIndex;

			//"selfieInt" is determiend by percentage of star rating (score out of 5). 0, 1, 2, 3, or 4.
			string selfieSelect = string.Format("project_complete_selfie_message:message_{0}", selfieInt);

			// Guests at another player's party get the party message set, using the same index.
			if (!string.IsNullOrEmpty(pendingProject.ProjectDefinition.PartyHostId) && GameManager.Instance.GetGtComponent<Player>().PlayerId != pendingProject.ProjectDefinition.PartyHostId)
			{
				selfieSelect = string.Format("party_complete_selfie_message:message_{0}", selfieInt);
			}

			//Get the selfie and toast text
			ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

			string selfieText = varTable.FillInString(listManager.GetRandomItem(gtHelpers.Hash(selfieSelect)));

			SelfieSharePopup.SharePopupDelegate dkn = (popup) => 
				{
					// Skipping the selfie still collects the project and counts toward selfie
					// goals.
					CompletePendingProject();
					GameManager.Instance.GetGtComponent<QuestManager>().Data.GoalProgressCheck(gtHelpers.Hash("selfie"), 0, 0, 0);
				};

			SelfieSharePopup.SharePopupDelegate ss = (popup) => 
				{
					SelfieCustScreen.Data selfieData = new SelfieCustScreen.Data();
					selfieData.projInstance = pendingProject;
					selfieData.selfieText = selfieText;

					GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Selfie", selfieData);
				};

		
			popupManager.PopupProjectComplete(selfieText, dkn, ss, pendingProject, true, false);
		}
	}

	//New function to show project complete popup without the selfie dancery
	private void ShowProjectCompletePopupNoPost()
	{
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

		popupManager.PopupProjectCompleteNoPost(pendingProject, (popup) =>
			{
				CompletePendingProject();
			});
	}

	//New function to setup the NPCs for the scene.
	private void SetupProjectNpcs(ProjectDefinition projDefinition, ProjScene projScene)
	{
		foreach (KeyValuePair<string, string> pair in projScene.Npcs)
		{
			string npcName = pair.Key;

			GameObject npcObj = GameObject.Find(npcName);
		}
	}

	//Helper function for parsing the npc list
	private Dictionary<string, string> ParseNpcList(Dictionary<string, object> json)
	{
		Dictionary<string, string> procNpcList = new Dictionary<string, string>();
		if (json != null)
		{
			foreach (KeyValuePair<string, object> npc in json)
			{
				// Every value must be a string, or the cast throws.
				procNpcList.Add(npc.Key, (string)npc.Value);
			}
		}

		return procNpcList;
	}

	//Function to set the fame reward for a project once we complete it.
	private ProjectInstance SetFameReward(ProjectInstance projectInstance)
	{
		double fameReward = 0;
		if (projectInstance.IsDate)
		{
			//Dates follow a set range number
			ProjectDateData gpDD = projectInstance.DateData;
			float totalPct = (((float)projectInstance.Progress) / gpDD.TargetPerformance);

			// Date fame is bucketed down to the nearest 20%, and anything under 20% earns only
			// MinFame. For example, MinFame 10, MaxFame 60 and a performance of 0.7 bucket to 0.6,
			// giving 10 + 50 * 0.6 = 40.
			if (totalPct < 0.2f) //less than 20% means no reward.
				totalPct = 0f;
			else if (totalPct < 0.4f)
				totalPct = 0.2f;
			else if (totalPct < 0.6f)
				totalPct = 0.4f;
			else if (totalPct < 0.8f)
				totalPct = 0.6f;
			else if (totalPct < 1f)
				totalPct = 0.8f;
			//1f = no change

			fameReward = gpDD.MinFame + ((double)(gpDD.MaxFame - gpDD.MinFame) * totalPct);
		}
		else
		{
			ProjectReward gpR = null;
			for (int i = 0; i < projectInstance.ProjectRole.ProjectRewards.Count; i++)
			{
				if (projectInstance.ProjectRole.ProjectRewards[i].Name == "fame")
				{
					gpR = projectInstance.ProjectRole.ProjectRewards[i];
					break;
				}
			}

			//Get the fame scaling if it exists (not all project scenes will be required to have it)
			ProjectRewardScale gpRS = null;
			if (pendingProject.ProjectPrefix != null)
			{
				for (int i = 0; i < projectInstance.ProjectPrefix.ProjectRewardScales.Count; i++)
				{
					if (projectInstance.ProjectPrefix.ProjectRewardScales[i].Name == "fame")
					{
						gpRS = projectInstance.ProjectPrefix.ProjectRewardScales[i];
						break;
					}
				}
			}

			if (gpR != null)
			{
				float totalPct = (((float)projectInstance.Progress) / projectInstance.ProjectRole.TargetPerformance);

				// Non-date fame never goes below the 0.2 bucket, so any finished project earns at
				// least Min + 20% of the range. A value above 1 is left unchanged and scales past
				// Max.
				if (totalPct < 0.4f) //less than 40% means the lowest fame reward.
					totalPct = 0.2f;
				else if (totalPct < 0.6f)
					totalPct = 0.4f;
				else if (totalPct < 0.8f)
					totalPct = 0.6f;
				else if (totalPct < 1f)
					totalPct = 0.8f;
				//1f = no change

				fameReward = gpR.Min + ((gpR.Max - gpR.Min) * totalPct);

				if (gpRS != null)
				{
					fameReward *= gpRS.Scale;
				}
			}
		}
		projectInstance.FameReward = fameReward;

		return projectInstance;
	}

	//To be used wherever we complete the last project. Or whatever the media thing lines up with publicly
	private void IncrementTotalProjectsCompleted()
	{
		if(GameManager.Instance != null && GameManager.Instance.GetGtComponent<VariableTable>() != null)
		{
			VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
			// The running total is stored in the variable table and also pushed to the "projects"
			// leaderboard when the social wrapper exists.
			int totalProjects = varTable.GetValue("xplatform_total_projects_completed");
			totalProjects++;

			varTable.SetValue("xplatform_total_projects_completed", totalProjects);

			if(ASocial_Wrapper.Instance != null)
			{
				ASocial_Wrapper.Instance.UpdateLeaderboard("projects", totalProjects);
			}
		}
	}
	#endregion Local
}
