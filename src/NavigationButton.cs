/*
 * Drives a scene navigation button that either travels straight to its single destination or opens
 * a paged list of entrances and NPC homes in the bottom options canvas. Start hides or destroys
 * the button when it has no targets and registers it with SceneManager, and OnDestroy unregisters
 * it. RefreshNavButton marks the button as the closest node when one of its targets matches
 * SceneManager's closest location to the goal, and Update then keeps the Bounce animation running.
 * On click, OnNavButtonClicked checks locks and currencies before changing scene. Otherwise
 * OpenEntranceList fills currentOptionList, and ShowOptions shows it five items at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using pellaNo.Utilities;
using pellaNo.Objects;
using System;
using pellaNo.GameSystems;
using pellaNo.Manager;

public class NavigationButton : gtNavigationButton 
{
	/// <summary>
	/// Page size for ShowOptions: a page covers at most this many entries of currentOptionList, and
	/// the More/Back buttons step by this amount.
	/// </summary>
	private const int MaxOptions = 5;

	private OptionsHandler optionsHandler;
	/// <summary>
	/// Holds gtEntranceData and NPC objects side by side. ShowOptions tells them apart by exact
	/// runtime type, so subclasses of either would be skipped.
	/// </summary>
	private List<object> currentOptionList;

	private Animator animator;
	/// <summary>
	/// These hashes are compared against AnimatorStateInfo.shortNameHash in Update, so they must
	/// match the state names on layer 0 of the button's animator.
	/// </summary>
	private int highlightState = Animator.StringToHash("Highlighted");
	private int pressState = Animator.StringToHash("Pressed");
	private int bounceState = Animator.StringToHash("Bounce");

	/// <summary>
	/// Set only by RefreshNavButton. Update reads it to keep re-triggering the bounce.
	/// </summary>
	private bool closestNode = false;
	public bool ClosestNode
	{
		get { return closestNode; }
	}

	public EntranceUIObject EntranceObjectPrefab;
	public EntranceMoreOption MoreBackOptionPrefab;
	public Color highlightColour = Color.white;

	protected void Awake()
	{
		animator = GetComponent<Animator>();
	}

	protected override void Start()
	{
		base.Start();

		// With no targets the button has no use, so it is destroyed before it ever registers with
		// SceneManager.
		if (targetLocationNames == null || targetLocationNames.Count == 0)
		{
			Destroy (gameObject);
			return;
		}

		var sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();

		optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject ("bottom_options_canvas").GetComponent<OptionsHandler>();
		currentOptionList = new List<object>();

		// A button with targets but no available options is only deactivated, not destroyed.
		// RefreshNavButton can activate it again later.
		if (targetLocationNames == null || targetLocationNames.Count <= 0 || GetNumAvailableOptions() <= 0)
		{
			gameObject.SetActive(false);
		}

		sceneManager.RegisterWithSceneManager(this);

		gtNavigationButton.gtNavigationButtonTypeDefinition _type = GetTypeForButton ();
		// Pointed button types shift the image and selector to different anchored offsets than
		// plain buttons.
		if (_type != null && _type.IsPointed) {
			ImageToUpdate.GetComponent<RectTransform>().anchoredPosition = new Vector2(-3.5f, 5f);
			SelectorToUpdate.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2, -4f);
		} else {
			ImageToUpdate.GetComponent<RectTransform>().anchoredPosition = new Vector2(-3.5f, 1f);
			SelectorToUpdate.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		}
	}



	// Update is called once per frame
	protected void Update () {

		if (animator)
		{
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);

			// Highlighted reassigns the highlight colour every frame. Pressed assigns it only when
			// a colour differs, so a press keeps the highlight colour instead of falling back to
			// default.
			if (state.shortNameHash == highlightState ||
				(state.shortNameHash == pressState && (ColourToUpdate.color != highlightColour || SelectorToUpdate.color != highlightColour)))
			{
				ColourToUpdate.color = highlightColour;
				SelectorToUpdate.color = highlightColour;
			}
			else if (state.shortNameHash != highlightState && state.shortNameHash != pressState &&
				(ColourToUpdate.color != defaultColour || SelectorToUpdate.color != defaultColour))
			{
				ColourToUpdate.color = defaultColour;
				SelectorToUpdate.color = defaultColour;
			}

			// Any state other than Highlighted or Bounce fires the Bounce trigger again on every
			// frame, so the closest node keeps bouncing once it returns to idle.
			if (closestNode && state.shortNameHash != highlightState && state.shortNameHash != bounceState)
			{
				animator.SetTrigger("Bounce");
			}
		}
	}

	void OnDestroy()
	{
		var sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
		if (sceneManager != null)
		{
			sceneManager.UnregisterWithSceneManager(this);
		}
	}

	public override void RefreshNavButton()
	{
		base.RefreshNavButton ();

		// The button is reactivated whenever options exist. With zero options it is left in
		// whatever active state it already has.
		if (GetNumAvailableOptions() > 0)
		{
			gameObject.SetActive(true);

			closestNode = false;
			string nameOfClosestNode = GameManager.Instance.GetGtComponent<SceneManager>().GetNameOfClosestLocationToGoal();
			if(!string.IsNullOrEmpty(nameOfClosestNode))
			{
				for(int i = 0; i < targetLocationNames.Count; i ++)
				{
					if(targetLocationNames[i].targetLocation == nameOfClosestNode)
					{
						closestNode = true;
						break;
					}
				}

				// The opposite trigger is reset before each SetTrigger. Animator triggers stay set
				// until a transition uses them, and a stale one would flip the state back.
				if(closestNode)
				{
					animator.ResetTrigger("Normal");
					animator.SetTrigger("Bounce");
				}
				else
				{
					animator.ResetTrigger("Bounce");
					animator.SetTrigger("Normal");
				}
			}
			else
			{
				animator.ResetTrigger("Bounce");
				animator.SetTrigger("Normal");
			}
		}
	}

	public override void OnNavButtonClicked()
	{
		// Uses the same false flag that GetLastAvailableOption(false) gets below, so the count and
		// the chosen single option come from the same rule.
		int numOptions = GetNumAvailableOptions(false);
		
		if (locked)
		{
			var lockReason = GameManager.Instance.GetGtComponent<ListManager>();
			var lockTitle = lockReason.GetRandomItem(gtHelpers.Hash("popup_text:location_lock_title"));
			var lockMessage = lockReason.GetRandomItem(gtHelpers.Hash("popup_text:location_lock"));
			GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(lockTitle, lockMessage, "okay", null, "popup_lock", true, false);
		}
		else if (numOptions == 1)
		{
			gtEntranceData targetName = GetLastAvailableOption(false);
			
			SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();
			PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();

			if (targetName != null)
			{
				// Cash, gems and energy are all checked before anything is spent. The first
				// shortfall shows a popup and returns, so a failed check never leaves a partial
				// charge.
				if (!GameManager.Instance.CheckCost("cash", targetName.softCost))
				{
					popupManager.PopupNotEnoughCurrency("cash", targetName.softCost);
					return;
				}
				
				if (!GameManager.Instance.CheckCost("gems", targetName.hardCost))
				{
					popupManager.PopupNotEnoughCurrency("gems", targetName.hardCost);
					return;
				}
				
				if (!GameManager.Instance.CheckCost("energy", targetName.engeryCost))
				{
					popupManager.PopupNotEnoughCurrency("energy", targetName.engeryCost);
					return;
				}
				
				
				// Air-travel entrances pass the cost checks, but their costs are not deducted
				// here.
				if (targetName.buttonAppearance != gtEntranceData.EntranceButtonTypes.AIR_TRAVEL)
				{
					if (targetName.softCost > 0)
					{
						GameManager.Instance.SpendCost("cash", targetName.softCost);
					}
					
					if (targetName.hardCost > 0)
					{
						GameManager.Instance.SpendCost("gems", targetName.hardCost);
					}
					
					if (targetName.engeryCost > 0)
					{
						GameManager.Instance.SpendCost("energy", targetName.engeryCost);
					}
				}

				// An unavailable entrance leads to the home scene of the first NPC whose home is
				// the target location.
				if (!targetName.isAvailable)
				{
					List<NPC> npcsHere = GameManager.Instance.GetGtComponent<NPCManager>().GetNpcsForHomeLocation(targetName.targetLocation);
					GameManager.Instance.GetGtComponent<HomeManager>().GoToNpcHomeScene(npcsHere[0], sceneManager.GetLocationDataFromLocationId(targetName.targetLocation));
				}
				else if (!targetName.isLocked)
				{
					gtLocationData location = sceneManager.GetLocationDataFromLocationId(targetName.targetLocation);
					
					// PrepForAirTravel receives the real destination and the current scene's
					// user-facing name. The location passed to ChangeScene is then swapped for the
					// AirTravel scene.
					if (targetName.buttonAppearance == gtEntranceData.EntranceButtonTypes.AIR_TRAVEL)
					{
						GameManager.Instance.GetGtComponent<SceneManager>().PrepForAirTravel(location, targetName, gtLocation.CurrentLocation.Data.UserFacingSceneName);
						location = new gtLocationData("AirTravel", "AirTravel", "Air Travel", true);
					}

					// Add in what project this entrance goes to if it's not back to your room.
					var projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
					if (projectManager.CurrentActiveProject != null)
					{
						bool backToRoom = false;
						for (int i = 0; i < targetLocationNames.Count; ++i)
						{
							backToRoom = targetLocationNames[i].buttonAppearance == gtEntranceData.EntranceButtonTypes.EXIT;
						}
						if (!backToRoom)
						{
							var projName = projectManager.GetProjectName(projectManager.CurrentActiveProject);
							location.ProjectName = projName;
						}
					}

					//Go to project name stuff.
					ProjectManager.ProjectDefinition audition = projectManager.GetAuditionProjectForScene(targetName.targetLocation);
					gtProjectManager.ProjectInstance current = projectManager.GetProjectInstanceForScene(targetName.targetLocation);
					var projectName = string.Empty;
					// An audition project takes precedence over an active project instance. In
					// each case the title is used first and the project name only when the title
					// is empty.
					if (audition != null)
					{
						projectName = audition.ProjectTitle;
						if (string.IsNullOrEmpty(projectName))
							projectName = audition.ProjectName;
					}
					else if (current != null)
					{
						projectName = current.ProjectTitle;
						if (string.IsNullOrEmpty(projectName))
							projectName = current.ProjectDefinition.ProjectName;
					}

					// "project_name" is written only when a name was found, so any earlier value
					// stays in place otherwise.
					if (!string.IsNullOrEmpty(projectName))
						GameManager.Instance.GetGtComponent<VariableTable>().SetString("project_name", projectName);

					ChangeScene(location);
				}
			}
			else
			{
				gtLogger.LogError("Navigation", "Tried to goto a a location where num-aviable was 1 but single option was null");
			}
		}
		else
		{
			// Reached when the count is zero as well as when it is two or more.
			OpenEntranceList();
		}
	}
	
	public void OpenEntranceList()
	{
		// optionsHandler is assigned in Start, so this does nothing before Start has run.
		if (optionsHandler != null)
		{
			currentOptionList.Clear();
			for (int i = 0; i < targetLocationNames.Count; i++)
			{
				// Var-locked entrances are left out of the list, but NPCs homed at their target
				// location are still added.
				if (targetLocationNames[i].isNotVarLocked)
				{
					currentOptionList.Add(targetLocationNames[i]);
				}
				
				List<NPC> npcsHere = GameManager.Instance.GetGtComponent<NPCManager>().GetNpcsForHomeLocation(targetLocationNames[i].targetLocation);
				
				for (int npcI = 0; npcI < npcsHere.Count; npcI++)
				{
					currentOptionList.Add(npcsHere[npcI]);
				}
			}
			
			ShowOptions(0);
		}
	}
	
	protected override int GetNumAvailableOptions(bool ExcludeVarLocked = true)
	{
		// Returns 0 outside play mode, because the NPC lookup below needs GameManager.
		if (!Application.isPlaying || targetLocationNames == null) return 0;
		
		if (targetLocationNames.Count > 0)
		{
			// Every NPC homed at a target location counts as one more option. For example, a base
			// count of 1 plus two NPCs at that entrance gives 3, which sends a click to the list
			// instead of direct travel.
			int numAvailable = base.GetNumAvailableOptions(ExcludeVarLocked);
			
			for (int i = 0; i < targetLocationNames.Count; ++i)
			{
				gtEntranceData entranceData = targetLocationNames[i];
				
				if (entranceData != null)
				{
					List<NPC> npcsHere = GameManager.Instance.GetGtComponent<NPCManager>().GetNpcsForHomeLocation(entranceData.targetLocation);
					numAvailable += npcsHere.Count;
				}
			}
			
			return numAvailable;
		}
		return 0;
	}
	
	protected override int GetNumUnlockedOptions()
	{
		// Same NPC addition as GetNumAvailableOptions, but without the play-mode guard.
		int numUnlocked = base.GetNumUnlockedOptions();
		
		if (targetLocationNames != null)
		{
			for (int i = 0; i < targetLocationNames.Count; ++i)
			{
				gtEntranceData entranceData = targetLocationNames[i];
				
				if (entranceData != null)
				{
					List<NPC> npcsHere = GameManager.Instance.GetGtComponent<NPCManager>().GetNpcsForHomeLocation(entranceData.targetLocation);
					numUnlocked += npcsHere.Count;
				}
			}
		}
		
		return numUnlocked;
	}
	
	protected override gtEntranceData GetLastAvailableOption(bool ExcludeVarLock = true)
	{
		if (Application.isPlaying)
		{
			gtEntranceData availableEntranceData = null;
			
			// Scans the whole list and keeps the last match. An entry matches when it is available
			// and passes the var-lock filter, or when it fails that test but has NPCs homed at its
			// target. For [A available, B unavailable with one NPC], this returns B.
			for (int i = 0; i < targetLocationNames.Count; ++i)
			{
				gtEntranceData entranceData = targetLocationNames[i];
				
				if (entranceData != null && entranceData.isAvailable && (!ExcludeVarLock || entranceData.isNotVarLocked))
				{
					availableEntranceData = entranceData;
				}
				else if (entranceData != null)
				{
					List<NPC> npcsHere = GameManager.Instance.GetGtComponent<NPCManager>().GetNpcsForHomeLocation(entranceData.targetLocation);
					if (npcsHere.Count > 0)
					{
						availableEntranceData = entranceData;
					}
				}
			}
			
			return availableEntranceData;
		}
		else
		{
			return null;
		}
	}
	
	protected override void ChangeScene(gtLocationData loc)
	{
		if (loc != null)
		{
			//makes sure we go back to the player's room rather than an npc's


			GameManager.Instance.GetGtComponent<VariableTable>().SetString ("npc_home", string.Empty);
			GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(loc);
		}
	}
	
	
	private void ShowOptions(int startIndex)
	{
		if (currentOptionList == null)
			return;
		
		// Back appears when this is not the first page. More appears when entries remain beyond
		// this page. With 12 entries and startIndex 5, both show (12 > 10). With startIndex 10,
		// only Back shows.
		bool showBackButton = startIndex > 0;
		bool showMoreButton = currentOptionList.Count > startIndex + MaxOptions;
		bool hasClosest = false;
		string nameOfClosestNode = GameManager.Instance.GetGtComponent<SceneManager>().GetNameOfClosestLocationToGoal();
		// hasClosest is true only when the closest location's entrance lies outside the current
		// page, which tells the More/Back control that the goal is on another page.
		for (var i = 0; i < currentOptionList.Count; i++)
		{
			if (currentOptionList[i].GetType() == typeof (gtEntranceData))
			{
				var ed = currentOptionList[i] as gtEntranceData;
				if (ed != null)
				{
					if (i >= startIndex && i < startIndex + MaxOptions) continue;
					if (ed.targetLocation == nameOfClosestNode)
					{
						hasClosest = true;
						break;
					}
				}
			}
		}
		
		List<GameObject> options = new List<GameObject>();
		bool taskNewDisplay = false;

		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		for (int i = startIndex; i < currentOptionList.Count && i < (startIndex + MaxOptions); ++i)
		{
			if (currentOptionList[i].GetType() == typeof (gtEntranceData))
			{
				gtEntranceData entrance = currentOptionList[i] as gtEntranceData;

				// A "Link" or "Wardrobe" entrance on this page sets the flag below, which
				// increments a view counter and logs an analytics event once per page shown.
				if (entrance.targetLocation == "Link" || entrance.targetLocation == "Wardrobe")
				{
					taskNewDisplay = true;
				}


				//check for project entrances
				List<gtEntranceData> projectEntrances = projectManager.GetProjectEntranceDataForScene(entrance);
				// An entrance that has project entrances is replaced by all of them. A page can
				// therefore hold more than MaxOptions objects.
				if (projectEntrances.Count > 0)
				{
					for (int j = 0; j < projectEntrances.Count; j++)
					{
						options.Add(CreateEntranceObject(projectEntrances[j]));
					}
				}
				else
				{
					options.Add(CreateEntranceObject(entrance));
				}
			}
			else if (currentOptionList[i].GetType() == typeof (NPC))
			{
				options.Add(CreateEntranceObject(currentOptionList[i] as NPC));
			}
		}
		
		if (taskNewDisplay)
		{
			var varTable = GameManager.Instance.GetGtComponent<VariableTable>();
			varTable.SetValue ("w_storef_views", varTable.GetValue ("w_storef_views") + 1);

			var analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			var eventData = new Dictionary<string, object>();
			analyticsManager.AddPlayerData(eventData);
			analyticsManager.LogEvent("w_storef_views", "ECO", "BRAND", null,
				GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, varTable.GetValue("w_storef_views"),
				eventData);
		}
		
		// The More/Back control is added as the last option. It receives startIndex and hands it
		// back to the two callbacks below.
		if (showBackButton || showMoreButton)
		{
			var moreBack = Instantiate(MoreBackOptionPrefab).GetComponent<EntranceMoreOption>();
			moreBack.Setup(
				startIndex, 
				showMoreButton,
				showBackButton,
				MoreOptionClicked,
				BackOptionClicked,
				hasClosest);
			options.Add(moreBack.gameObject);
		}
		
		optionsHandler.OpenOptions(options);
	}
	
	private GameObject CreateEntranceObject(gtEntranceData entranceData)
	{
		EntranceUIObject entrance = Instantiate(EntranceObjectPrefab).GetComponent<EntranceUIObject>();
		entrance.Init (entranceData);
		
		
		return entrance.gameObject;
	}
	
	private GameObject CreateEntranceObject(NPC npc)
	{
		EntranceUIObject entrance = Instantiate(EntranceObjectPrefab).GetComponent<EntranceUIObject>();
		entrance.Init(npc);
		
		return entrance.gameObject;
	}
	
	private void MoreOptionClicked(int currentStartIndex)
	{
		ShowOptions(currentStartIndex + MaxOptions);
	}
	
	/// <summary>
	/// Relies on Back being shown only when startIndex &gt; 0, which keeps the result from going
	/// negative.
	/// </summary>
	private void BackOptionClicked(int currentStartIndex)
	{
		ShowOptions(currentStartIndex - MaxOptions);
	}
}
