/*
 * Extends the base scene manager with saving of the last world scene and project, an air travel
 * flow, tracking of navigation buttons, and quest pathing. After each non-UI scene change it saves
 * the scene id and project name. It then rebuilds a breadth-first tree over adjacent locations,
 * rooted at the current one, and recreates the navigation button list.
 * GetNameOfClosestLocationToGoal climbs that tree from the active goal's location toward the
 * current one to name the next location to head for, caching the answer until the next refresh or
 * scene change. OnPostLoadInit must run first, since it creates saveData and the button list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;

public class SceneManager : gtSceneManager
{
	/// <summary>
	/// Raised near the end of PostSceneChange, after pathing is rebuilt and the button list is
	/// recreated.
	/// </summary>
	public event Action PostSceneAction;

	private static string LocationSaveId = "LocationId";
	private static string ProjectSaveId = "ProjectName";
	private static string SaveDataId = "SceneManager";
	private const int currentSaveVersion = 1;

	private SaveFile saveData;
	private List<NavigationButton> navigationButtonsInScene;
	/// <summary>
	/// Cache for GetNameOfClosestLocationToGoal. An empty string means nothing is cached, so empty
	/// results are computed again on every call.
	/// </summary>
	private string cachedMapLocation = string.Empty;
	
	private bool isAirTravelScene = false;
	private gtLocationData airTravelDest = null;
	private gtEntranceData airTravelData = null;
	
	public List<NavigationButton> NavigationButtonsInScene
	{
		get
		{
			return navigationButtonsInScene;
		}
	}
	
	public string AirTravelDestination
	{
		get
		{
			return airTravelDest.UserFacingSceneName;
		}
	}
	public string AirTravelOrigin
	{
		get;
		private set;
	}
	public bool IsAirTravelScene
	{
		get
		{
			return isAirTravelScene;
		}
	}
	
	/// <summary>
	/// Stores the destination, entrance data and origin, and blocks touches until FinishedAirTravel
	/// runs.
	/// </summary>
	public void PrepForAirTravel(gtLocationData dest, gtEntranceData data, string originName)
	{
		isAirTravelScene = true;
		airTravelDest = dest;
		airTravelData = data;
		AirTravelOrigin = originName;
		
		gtUIManager.AllowTouches = false;
	}
	
	/// <summary>
	/// Charges the entrance's cash, gems and energy costs unless the player's travel subscription
	/// is active. It then moves to the destination, or to the default scene when none was set. The
	/// air travel state is cleared afterwards in both cases.
	/// </summary>
	public void FinishedAirTravel()
	{
		gtUIManager.AllowTouches = true;
		
		if(airTravelDest != null)
		{
			if(airTravelData != null && !GameManager.Instance.GetGtComponent<Player>().TravelSubscriptionActive())
			{
				if(airTravelData.softCost > 0)
				{
					GameManager.Instance.SpendCost("cash", airTravelData.softCost);
					GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(airTravelData.softCost, "sc", airTravelData.locationId, "Travel");
				}
				if(airTravelData.hardCost > 0)
				{
					GameManager.Instance.SpendCost("gems", airTravelData.hardCost);
					GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(airTravelData.hardCost, "hc", airTravelData.locationId, "Travel");
				}
				if(airTravelData.engeryCost > 0)
				{
					GameManager.Instance.SpendCost("energy", airTravelData.engeryCost);
				}
			}
			
			StartSceneTransition(airTravelDest);
		}
		else
		{
			StartSceneTransition(GetDefaultScene());
		}
		
		isAirTravelScene = false;
		airTravelDest = null;
		airTravelData = null;
	}
	
	public void RegisterWithSceneManager(NavigationButton navBtn)
	{
		// The list is null between BeginSceneTransition and the end of PostSceneChange, so buttons
		// that register in that window are logged and dropped.
		if(navigationButtonsInScene != null)
		{
			navigationButtonsInScene.Add(navBtn);
		}
		else
		{
			gtLogger.LogError("SceneManager", "Navigation button tried to register too early!");
		}
	}
	
	public void UnregisterWithSceneManager(NavigationButton navBtn)
	{
		if(navigationButtonsInScene != null)
		{
			navigationButtonsInScene.Remove(navBtn);
		}
	}
	
	public override void RefreshAllEntrancesInScene()
	{
		if(navigationButtonsInScene != null)
		{
			// Buttons may change when refreshed, so the cached goal location is cleared first.
			cachedMapLocation = string.Empty;
			for(int i = 0; i < navigationButtonsInScene.Count; i++)
			{
				navigationButtonsInScene[i].RefreshNavButton();
			}
		}
	}
	
	/// <summary>
	/// Example: with the path A to B to C, where A is the current location and C holds the goal,
	/// C.parent is B and B.parent is A. The loop stops at B, and B is returned.
	/// </summary>
	public string GetNameOfClosestLocationToGoal()
	{
		if(!string.IsNullOrEmpty(cachedMapLocation))
		{
			return cachedMapLocation;
		}
		
		QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
		ActiveQuest activeQ = qm.CurrentQuest;
		gtLocationData curLoc = gtLocation.CurrentLocation.Data;
		
		// Working and audition locations never get a suggestion.
		if(curLoc == null || curLoc.UniqueId.Contains("_working") || curLoc.UniqueId.Contains ("_audition"))
		{
			return string.Empty;
		}
		
		if(activeQ != null)
		{
			ActiveGoal ag = qm.Data.FindNextActiveGoal(activeQ);
			if(ag != null && ag.linkedGoal != null)
			{
				gtLocationData activeGoalData = GetLocationDataFromLocationId(ag.linkedGoal.goalLocation);
				if(activeGoalData != null)
				{
					if(activeGoalData.UniqueId == curLoc.UniqueId)
					{
						// We are basically there!
						return string.Empty;
					}
					else if(activeGoalData.parent == curLoc.UniqueId)
					{
						cachedMapLocation = activeGoalData.UniqueId;
						return activeGoalData.UniqueId;
					}
					
					// Climbs parent links from the goal until it reaches the location whose parent
					// is the current one, or a location with no parent when the goal was not
					// reached by the tree.
					while(!string.IsNullOrEmpty(activeGoalData.parent) && activeGoalData.parent != curLoc.UniqueId)
					{
						activeGoalData = GetLocationDataFromLocationId(activeGoalData.parent);
					}
					
					// A null parent means the climb ended without passing next to the current
					// location. In that case the current location's parent is suggested, if it has
					// one.
					if(activeGoalData.parent == null)
					{
						if(!string.IsNullOrEmpty(curLoc.parent))
						{
							// Quiet scene, default is to return the parent.
							cachedMapLocation = curLoc.parent;
							return curLoc.parent;
						}
					}
					else
					{
						cachedMapLocation = activeGoalData.UniqueId;
						return activeGoalData.UniqueId;
					}
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Walks outward from the current location, setting distance to int.MaxValue and clearing
	/// parent on each reachable location not already marked. This lets BuildPathingTree treat
	/// MaxValue as unvisited. The walk does not continue through locations that are already marked.
	/// </summary>
	public void ResetPathing()
	{
		if(gtLocation.CurrentLocation.Data == null || gtLocation.CurrentLocation.Data.isUIScreen)
		{
			return;
		}
		
		Queue<gtLocationData> bfsQueue = new Queue<gtLocationData>();
		
		gtLocationData curData = gtLocation.CurrentLocation.Data;
		curData.parent = null;
		curData.distance = 0;
		bfsQueue.Enqueue(curData);
		
		while(bfsQueue.Count > 0)
		{
			gtLocationData curDataInFromQueue = bfsQueue.Dequeue();
			for(int i = 0; i < curDataInFromQueue.Adjacent.Count; ++i)
			{
				// For each adjacent entrance, see if we know about it in the database
				gtLocationData potentialAdjacent = GetLocationDataFromLocationId(curDataInFromQueue.Adjacent[i]);
				if(potentialAdjacent != null)
				{
					if(potentialAdjacent.distance != int.MaxValue)
					{
						// mark as unvisited
						potentialAdjacent.distance = int.MaxValue;
						potentialAdjacent.parent = null;
						bfsQueue.Enqueue(potentialAdjacent);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Breadth-first search from the current location. Each newly reached location gets a distance
	/// one more than the location it was reached from, and that location's id as its parent.
	/// ResetPathing must run first, because only locations at int.MaxValue are visited.
	/// </summary>
	public void BuildPathingTree()
	{
		if(gtLocation.CurrentLocation.Data == null || gtLocation.CurrentLocation.Data.isUIScreen)
		{
			return;
		}
		
		Queue<gtLocationData> bfsQueue = new Queue<gtLocationData>();
		
		gtLocationData curData = gtLocation.CurrentLocation.Data;
		curData.parent = null;
		curData.distance = 0;
		bfsQueue.Enqueue(curData);
		
		while(bfsQueue.Count > 0)
		{
			gtLocationData curDataInFromQueue = bfsQueue.Dequeue();
			for(int i = 0; i < curDataInFromQueue.Adjacent.Count; ++i)
			{
				// For each adjacent entrance, see if we know about it in the database
				gtLocationData potentialAdjacent = GetLocationDataFromLocationId(curDataInFromQueue.Adjacent[i]);
				if(potentialAdjacent != null)
				{
					if(potentialAdjacent.distance == int.MaxValue)
					{
						// unvisited
						potentialAdjacent.distance = curDataInFromQueue.distance + 1;
						potentialAdjacent.parent = curDataInFromQueue.UniqueId;
						bfsQueue.Enqueue(potentialAdjacent);
					}
				}
			}
		}
	}
	
	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();
		
		// Skipped outside play mode, so saveData and the button list stay null there.
		if(!Application.isPlaying)
		{
			return;
		}
		
		SaveGameManager saveMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = saveMan.GetSaveData (SaveDataId) as Dictionary<string, object>;
		if(loadedData != null && loadedData.ContainsKey("META"))
		{
			SaveMetaData meta = new SaveMetaData ((Dictionary<string, object>)loadedData["META"]);
			
			// Only loading forward.
			if(meta.Version == 1)
			{
				if(loadedData.ContainsKey(LocationSaveId))
				{
					defaultSceneName = (string)loadedData[LocationSaveId];
				}
				else
				{
					gtLogger.LogError("SceneManager", "Scene manager save file missing the location id item.");
				}
				
				if(loadedData.ContainsKey(ProjectSaveId))
				{
					defaultProjectName = (string)loadedData[ProjectSaveId];
				}
			}
		}
		// The save file is always rebuilt from the current defaults, whether or not loading found
		// data.
		saveData = new SaveFile(new SaveMetaData(SaveDataId, currentSaveVersion));
		saveData.AddToSave(LocationSaveId, defaultSceneName);
		saveData.AddToSave(ProjectSaveId, defaultProjectName);
		
		navigationButtonsInScene = new List<NavigationButton>();
		
		saveMan.OnGameSaveHighestTriggered += OnSaveTriggered;
	}
	
	public override void OnPostFadeIn (gtLocationData sceneData)
	{
		base.OnPostFadeIn(sceneData);
		
		QuestManager mm = GameManager.Instance.GetGtComponent<QuestManager>();
		if(mm != null)
		{
			mm.AutoOpenChats();
		}
		
		AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
		if(am != null)
		{
			am.RegisterCIDSIdentity();
		}
	}
	
	protected override void BeginSceneTransition (gtLocationData sceneData, string transitionText = "")
	{
		if(gtLocation.CurrentLocation != null && gtLocation.CurrentLocation.Data != null)
		{
			var currentLoc = gtLocation.CurrentLocation.Data;
			if(currentLoc != null && !string.IsNullOrEmpty(currentLoc.taskCatagory))
			{
				var taskMan = GameManager.Instance.GetGtComponent<TaskManager>();
				if(taskMan.ShouldEndSceneCategory(currentLoc.UniqueId, currentLoc.taskCatagory))
				{
					taskMan.EndCategory(currentLoc.UniqueId, currentLoc.taskCatagory);
				}
			}
			
			// Nulling the list stops buttons from registering while the old scene is left.
			navigationButtonsInScene = null;
		}
		
		base.BeginSceneTransition (sceneData, transitionText);
	}
	
	protected override void PostSceneChange(gtLocationData sceneData)
	{
		if(sceneData != null && !sceneData.isUIScreen)
		{
			// UI screens are never stored, so the saved location is always a world scene.
			saveData.UpdateInSave(LocationSaveId, sceneData.UniqueId, false);
			saveData.UpdateInSave(ProjectSaveId, sceneData.ProjectName, false);
			
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave();
			
			gtChatDataManager.Instance.ClearActiveChats();
		}
		
		// Clear the rendercache after a scene change.
		var iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if(iconCache != null)
		{
			iconCache.ClearCache();
		}
		else
		{
			Resources.UnloadUnusedAssets();
		}
		
		base.PostSceneChange(sceneData);
		
		// Reset must come before the build, because BuildPathingTree only visits locations marked
		// unvisited.
		ResetPathing();
		BuildPathingTree();
		
		cachedMapLocation = string.Empty;
		
		// Recreated after the base change so that buttons in the new scene can register.
		navigationButtonsInScene = new List<NavigationButton>();
		
		if(!sceneData.isUIScreen)
		{
			GameManager.Instance.GetGtComponent<SaveGameManager>().ToggleSaving(true);
			GameManager.Instance.GetGtComponent<AdManager>().ShowMoPubAd();
		}
		
		if(PostSceneAction != null)
		{
			PostSceneAction();
		}
		
		//start storeObserver is player has in-app puchase and sceneName is different than Player Selectscene
		if(CustomAndroidUtils.Instance != null && !sceneData.SceneName.Equals (GetPlayerSelectScene().SceneName) && AIAP_Wrapper.Instance != null)
		{
			gtLogger.Log ("StoreLog", "Starting a scene other than Player Select: " + sceneData.SceneName);
			AIAP_Wrapper.Instance.QueryOwnedItems();
		} else 
		{
			gtLogger.Log("StoreLog", "Starting the Player Select scene");
		}
	}
	
	public override void OnPreSceneChange (gtLocationData sceneData)
	{
		base.OnPreSceneChange(sceneData);
		
		if(!sceneData.isUIScreen)
		{
			// When we're about to switch into a world scene, start fetching a mopub ad.
			GameManager.Instance.GetGtComponent<AdManager>().FetchMoPubAd("scene");
		}
	}
	
	/// <summary>
	/// Dirty is read before DoFinalize, so the flag passed to RegisterSaveData reflects the state
	/// before finalizing.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		if(saveData != null)
		{
			bool wasDirty = saveData.Dirty;
			if(saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}
		
		gtLogger.LogWarning("SceneManager", "Failed to finalize save data!");
		
		return false;
	}
}
