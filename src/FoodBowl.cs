/*
 * Puts a clickable food-bowl task marker next to a pet and keeps it in step with the pet's feed
 * cooldown. Start finds the marker and the pet from the bowl's own place in the hierarchy. It then
 * registers a Task on the marker with the TaskManager and looks up the task whose id is the pet's
 * furniture id. Update shows the bowl again once an option opens up, OnClick builds the option
 * buttons, and the button callbacks either feed the pet through PetHandler or progress the task.
 * OnDestroy detaches the task events that Start attached.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;

public class FoodBowl : MonoBehaviour
{
	#region Private Serialized Variables
	
	[SerializeField]
	private GameObject petObj;
	[SerializeField]
	private GameObject taskMarker;
	[SerializeField]
	private PetOption optionsPrefab;
	
	#endregion

	#region Events

	/// <summary>
	/// Signature of the per-button callbacks handed to PetOption.Setup; FeedPressed and
	/// PlayOrCuddlePressed both match it.
	/// </summary>
	public delegate void PetOptionDelegate(gtTaskOption taskOption);

	#endregion

	#region Private Variables

	private OptionsHandler optionsHandler;

	private PetHandler petHandler;
	
	private TaskManager taskManager;

	/// <summary>
	/// First child of the bowl; this child is shown or hidden as options become available, while
	/// the bowl object itself stays active.
	/// </summary>
	private GameObject taskObject;

	/// <summary>
	/// Stays null when the pet has no FurnitureItem definition or no task matches its id; OnClick
	/// and OnDestroy check for that.
	/// </summary>
	private gtTask task;
	
	#endregion

	#region Public Properties

	public GameObject PetObj
	{
		get { return petObj; }
		set { petObj = value; }
	}
	
	public GameObject TaskMarker
	{
		get { return taskMarker; }
		set { taskMarker = value; }
	}
	#endregion
	
	#region Monobehaviours
	
	private void Start()
	{
		//Get dependencies
		var uiManager = GameManager.Instance.GetGtComponent<UIManager>();
		optionsHandler = uiManager.GetUIObject( "bottom_options_canvas" ).GetComponent<OptionsHandler>();
		petHandler = GameManager.Instance.GetGtComponent<FurnitureManager>().PetHandler;
		taskManager = GameManager.Instance.GetGtComponent<TaskManager>();

		//Get task parent
		taskObject = transform.GetChild(0).gameObject;

		//Get references
		TaskMarker = transform.parent.gameObject;
		// These overwrite whatever PetHandler.CreateFoodBowl assigned. The bowl must sit directly
		// under the marker, and the marker directly under the pet object, whose own parent must
		// carry a gtMarker for the canvas sort settings below.
		PetObj = TaskMarker.transform.parent.gameObject;

		//Set canvas sort order based on marker
		GetComponent<Canvas>().sortingOrder = petObj.transform.parent.GetComponent<gtMarker>().sortOrder;
		GetComponent<Canvas>().sortingLayerName = petObj.transform.parent.GetComponent<gtMarker>().sortingLayer;
		
		//Hide the marker initially
		taskMarker.gameObject.SetActive(false);
		// The marker starts hidden and gets a fresh Task component, which is registered for the
		// current location before any task definition is copied into it.
		taskMarker.gameObject.AddComponent<Task>();
		
		//Register markers on map
		taskManager.RegisterTasks( gtLocation.CurrentLocation.Data, new [] {taskMarker.GetComponent<Task>()});

		//If we have a furniture item check if marker clicked
		if (petObj.GetComponent<FurnitureItem>() && petObj.GetComponent<FurnitureItem>().FurnitureDef != null)
		{
			taskMarker.SetActive(true);
			// Tasks are looked up by the pet's furniture id, so each pet needs a task with that
			// same id.
			task = taskManager.GetTaskById( petObj.GetComponent<FurnitureItem>().FurnitureDef.Id );
			if( task == null )
			{
				gtLogger.LogError("Pets", "No task found for pet(furniture) id: {0}", petObj.GetComponent<FurnitureItem>().FurnitureDef.Id );
			}
			else
			{
				taskMarker.GetComponent<Task>().Definition = task.Definition;
				// Loads saved progress, ends the task's category at the current location, and
				// hooks up task events; the events are unhooked again in OnDestroy.
				taskManager.GetTaskSaveData(task);
				GameManager.Instance.GetGtComponent<TaskManager>().EndCategoryOnly(gtLocation.CurrentLocation.Data.UniqueId, task.Definition.CategoryId );
				taskManager.AttachTaskEvents( task );

				//We wait for cooldown time, if the pet is sad
				if( !IsMarkerAvailable() )
				{
					// With no option usable yet, the bowl content stays hidden until Update sees
					// one open up.
					taskObject.SetActive(false);
				}

				//Play correct animation for pet
				if (petHandler.SadPets.Contains(task.Definition.TaskId))
				{
					petHandler.PlaySadAnim(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);
				}
				else
				{
					petHandler.PlayHappyAnim(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);
				}
			}
		}
	}

	private void Update()
	{
		//Check if sad pet is ready for feeding
		if (!taskObject.activeSelf && IsMarkerAvailable())
		{
			// Polled every frame, but the availability check only runs while the content is
			// hidden.
			taskObject.SetActive( true );
		}
	}

	private void OnDestroy()
	{
		//Remove Marker Dependencies
		if( task != null )
		{
			taskManager.AttachTaskEvents( task, false );
		}
	}
	
	#endregion

	#region UI Control

	/// <summary>
	/// A completed option that passes its requirements and is past its cooldown has its clicks
	/// reset, so it can be done again. After that, each usable, unfinished option gets a button,
	/// and so does the feed option in any state: index 0 gets FeedPressed, later indexes get
	/// PlayOrCuddlePressed.
	/// </summary>
	public void OnClick()
	{
		if (task == null)
		{
			gtLogger.LogError("Task for pet is null!");
			return;
		}
		string petId = petObj.GetComponent<FurnitureItem>().FurnitureDef.Id;
		List<GameObject> petOptions = new List<GameObject>();
		for (int i = 0; i < task.Definition.TaskOptions.Count; i++)
		{
			gtTaskOption option = task.Definition.TaskOptions[i];
			if( option.PassVarReqs() && option.IsFinishedCooldown() )
			{
				if( option.IsOptionComplete() )
				{
					Task taskDefinition = task as Task;
					taskDefinition.ResetClicks( option );
				}
			}
			//FormOrder determines the order options appear in UI, needs to use in progress clicks to determine what happens when clicked.
			if ((option.PassVarReqs() && option.IsFinishedCooldown() && !option.IsOptionComplete()) || option.Text == "feed" )
			{
				//The FormOrder for feed is 0, for play 1, and for cuddle 2
				//So that means only "Feed" option has FormOrder == 0
				PetOptionDelegate optionDelegate = FeedPressed;
				if (i > 0)
				{
					optionDelegate = PlayOrCuddlePressed;
				}

				//Force cuddle when we're sad
				if (petHandler.SadPets.Contains(petId))
				{
					// Take the options [feed, play, cuddle]. A happy pet skips feed and shows play
					// and cuddle. A sad pet gets the feed button at index 0, and setting i to 2
					// makes the next index 3, so feed is its only button.
					i = 2;
				}
				//Don't display the feed button unless sad
				else if (i == 0)
				{
					continue;
				}

				GameObject go = Instantiate( optionsPrefab ).gameObject;
				PetOption option2 = go.GetComponent<PetOption>();
				option2.Setup( GetComponent<TaskUIObject>(), option, optionDelegate, ProgressTask);
				petOptions.Add(go);
			}
		}

		// Nothing opens when every option was filtered out.
		if( petOptions.Count > 0 )
		{
			optionsHandler.OpenOptions( petOptions );
		}
	}

	private void ProgressTask(gtTaskOption taskOption)
	{
		Task taskDefinition = task as Task;
		taskDefinition.Progress( taskOption );
	}
	
	private void FeedPressed(gtTaskOption taskOption)
	{
		optionsHandler.CloseOptions();
		// FeedPet restarts the pet's cooldown and marks it happy; the availability check below
		// then decides whether the bowl content stays shown.
		petHandler.FeedPet(petObj.GetComponent<FurnitureItem>().FurnitureDef.Id);

		if( !IsMarkerAvailable() )
		{
			taskObject.SetActive(false);
		}
	}

	private void PlayOrCuddlePressed(gtTaskOption taskOption)
	{
		Task taskDefinition = task as Task;
		taskDefinition.DoProgressed( taskOption );

		// The options stay open between clicks and close only once this option's click count
		// reaches its requirement, for example 3 of 3.
		if (taskOption.TotalClicks >= taskOption.TotalClicksRequired)
		{
			optionsHandler.CloseOptions();

			if( !IsMarkerAvailable() )
			{
				taskObject.SetActive(false);
			}
		}
	}
	
	#endregion

	#region Utility Functions

	/// <summary>
	/// Returns true as soon as one option passes its requirements and cooldown, or when the feed
	/// option exists while the task id is in SadPets. An empty option list gives false. Needs task
	/// to be set.
	/// </summary>
	private bool IsMarkerAvailable()
	{
		int canAccessOptions = 0;
		
		for (int i = 0; i < task.Definition.TaskOptions.Count; i++)
		{
			gtTaskOption option = task.Definition.TaskOptions[i];
			if( (option.PassVarReqs() && option.IsFinishedCooldown() )
				|| (option.Text == "feed" && petHandler.SadPets.Contains(task.Definition.TaskId)))
			{
				canAccessOptions++;
				break;
			}	
		}
		
		if( canAccessOptions > 0 )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	#endregion
}
