/*
 * Shows a task's icon button and opens that task's option buttons through the shared
 * OptionsHandler found in Start. Opening fills the visible slots in two passes. It first restores
 * options whose indexes into Definition.TaskOptions are saved in task.SaveData.displayedOptions,
 * where -1 marks an empty slot. It then fills the remaining slots with random eligible options and
 * writes their indexes back. TaskManager.CurrentlyOpenTask records which task is open;
 * OnCloseTaskOptions, passed to the handler as the close callback, clears it and undoes the
 * tutorial camera lock. Progress clicks animate a bar tween whose callback, OnProgressAnimFinish,
 * records the progress and prunes unavailable options from the saved slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;

public class TaskUIObject : gtTaskUIObject
{
	#region Variables - Editor

	/// <summary>
	/// Instantiated once per displayed option; its RectTransform offsets are copied onto each copy.
	/// </summary>
	public TaskOptionUIObject taskOptionPrefab;
	public gtImage ImageToRepalce;
	[SerializeField] private Animator animator;

	#endregion
	
	#region Properties

	/// <summary>
	/// Set when a progress tween starts, and cleared when it finishes on a still-available task or
	/// when options reopen.
	/// </summary>
	public bool IsProgressing
	{
		get
		{
			return isProgressing;
		}
	}

	#endregion
	
	#region Interface

	/// <summary>
	/// Resetting dateStatSet makes Update re-evaluate the animator's DateType the next time this
	/// object is active.
	/// </summary>
	public override void HideTask()
	{
		gameObject.SetActive(false);
		dateStatSet = false;
		TaskManager tm = GameManager.Instance.GetGtComponent<TaskManager>();
		if (tm && tm.CurrentlyOpenTask == this)
		{
			CloseTaskOptions();
		}
	}

	/// <summary>
	/// The icon comes from the project type of the current location, using the cache keyed by the
	/// 1x sprite's name on 2x screens. SetNativeSize then resizes the image to that sprite. With no
	/// project instance the icon is left as is, but the object is still shown.
	/// </summary>
	public override void ShowTask()
	{
		if (task)
		{
			ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			ProjectManager.ProjectInstance pi = projManager.GetProjectInstance(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
			if (pi != null)
			{
				myButtonType = projManager.GetTypeIcon(pi.ProjectDefinition);
				if (myButtonType != null && myButtonType.Sprite1x != null)
				{
					if (gtScreen.Use2xAssets() && iconCache != null)
					{
						ImageToRepalce.sprite = iconCache.GetIconFromCache(myButtonType.Sprite1x.name, myButtonType.Sprite1x);
					}
					else
					{
						ImageToRepalce.sprite = myButtonType.Sprite1x;
					}

					ImageToRepalce.SetNativeSize();
				}
			}	

			gameObject.SetActive(true);
		}
		else
		{
			gtLogger.LogWarning("game", "Trying to show a task UI object without corresponding task data");
		}
	}

	public void OpenTaskOptions()
	{
		if (task)
		{
			// A completed task has its options reset before opening.
			if (task.IsTaskCompleted())
			{
				task.ResetTaskOptions(false);
			}
			// Pressing again while this task's options are showing hides them only after the
			// tutorial or when task_lockcamera is 1. Otherwise the press does nothing.
			if (((TaskManager)TaskManager.Instance).CurrentlyOpenTask == this && optionsHandler.gameObject.activeSelf)
			{
				if (GameManager.Instance.IsTutorialDone 
					|| GameManager.Instance.GetGtComponent<VariableTable>().GetValue("task_lockcamera") == 1)
				{
					optionsHandler.HideCurrentOptions();
				}
			}
			else
			{
				// Any pending wait is stopped first, so at most one delayed open runs at a time.
				if (optionsClosingCoroutine != null)
				{
					StopCoroutine(optionsClosingCoroutine);
				}
				optionsClosingCoroutine = StartCoroutine(WaitForOptionsToClose());
			}
		}
		else
		{
			gtLogger.LogError("game", "Trying to open a task UI without a task defined");
		}
	}

	private void OpenTaskOptionsNow()
	{
		//lock the camera when the option opens if this is a tutorial
		if (!GameManager.Instance.IsTutorialDone 
			&& GameManager.Instance.GetGtComponent<VariableTable>().GetValue("task_lockcamera") == 0)
		{
			SceneCamera sceneCamera = Camera.main.GetComponent<SceneCamera>();
			sceneCamera.PanCameraTo(sceneCamera.GetParallaxedMarkerPosition(task.GetComponent<gtMarker>(), pellaNo.GameSystems.gtLocation.CurrentLocation.mainScene, transform), 0.5f);
			sceneCamera.IsLocked = true;
			optionsHandler.GetComponent<gtCanvas>().exclusiveTouch = true;
		}
		
		isProgressing = false;
		
		displayedTaskOptions.Clear();
		//check if there are any saved display options
		List<GameObject> openedGos = new List<GameObject>();
		// Restores saved slots. For example, with VisibleOptions 3 and saved [4,-1,2], options 4
		// and 2 are created first, giving the list [4,2], and slot 1 is filled in the next loop.
		// The list order therefore need not match slot order.
		for (int i = 0; i < task.Definition.VisibleOptions; i++)
		{
			if (i < task.SaveData.displayedOptions.Length && task.SaveData.displayedOptions[i] != -1)
			{
				TaskOptionUIObject newObj = CreateTaskOptionFromData(task.Definition.TaskOptions[task.SaveData.displayedOptions[i]]);
				displayedTaskOptions.Add(newObj);
				openedGos.Add(newObj.gameObject);
			}
		}
		//now spawn any remaining options
		for (int i = 0; i < task.Definition.VisibleOptions; i++)
		{
			if (i < task.SaveData.displayedOptions.Length && task.SaveData.displayedOptions[i] != -1)
			{
				continue;
			}
			// A null result means no eligible option remains, so the slot stays -1 and fewer
			// buttons are shown.
			TaskOptionUIObject newObj = OpenRandomTaskOption();
			if(newObj != null)
			{
				displayedTaskOptions.Add(newObj);
				// The save index is the empty slot being filled; slots past the saved array are not
				// stored.
				if (i < task.SaveData.displayedOptions.Length)
				{
					task.SaveData.displayedOptions[i] = task.Definition.TaskOptions.IndexOf(newObj.OptionData);
				}
				openedGos.Add(newObj.gameObject);
			}
		}
		optionsHandler.OpenOptions(openedGos, OnCloseTaskOptions);
		if (animator != null)
		{
			animator.SetBool("IsActive", true);
		}

		GigTask gigTask = task as GigTask;
		if (gigTask != null)
		{
			gigTask.OptionsOpened();
		}

		((TaskManager)TaskManager.Instance).CurrentlyOpenTask = this;
		task.SaveTask();
	}

	/// <summary>
	/// Polls once per frame while the handler is still in its Closing state. A null or inactive
	/// handler lets the open happen at the end of the current frame.
	/// </summary>
	IEnumerator WaitForOptionsToClose()
	{
		while (optionsHandler != null && optionsHandler.gameObject.activeSelf && optionsHandler.CurrentState == OptionsHandler.State.Closing)
		{
			yield return new WaitForEndOfFrame();
		}
		OpenTaskOptionsNow();
	}

	public void CloseTaskOptions()
	{
		if (optionsHandler)
		{
			optionsHandler.CloseOptions();
		}
	}

	/// <summary>
	/// Tween callback from AnimateProgress, with the option passed as the event's UserData.
	/// </summary>
	public void OnProgressAnimFinish(gtEvent e)
	{
		gtTaskOption option = (gtTaskOption)e.UserData;
		if (option == null)
		{
			return;
		}
		task.Progressed(option);
		//get the progressed task option
		TaskOptionUIObject toui = GetTaskOptionByData(option);
		// When the task stops being available, the finished option is dropped. Every slot is
		// cleared, then refilled from the remaining displayed options by list position, so the
		// slots are compacted. isProgressing stays true on this path.
		if (!task.IsAvailable())
		{
			displayedTaskOptions.Remove(toui);
			//reset all task option references
			for (int i = 0; i < task.SaveData.displayedOptions.Length; i++)
			{
				task.SaveData.displayedOptions[i] = -1;
			}

			//then re-add the available options
			for (int i = 0; i < displayedTaskOptions.Count; i++)
			{
				TaskOptionUIObject curTo = displayedTaskOptions[i];
				if (toui != curTo)
				{
					task.SaveData.displayedOptions[i] = task.Definition.TaskOptions.IndexOf(curTo.OptionData);
				}
			}
		}
		//else update the cost UI and allow an other option to be clicked again
		else
		{
			if (toui != null)
			{
				toui.RefreshCostUI();
			}
			isProgressing = false;
		}

		AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
		if (!task.IsAvailable() && audioManager != null)
		{
			audioManager.PlaySoundById("button_press_02", false);
		}

	}

	/// <summary>
	/// Linear search by option data; returns null when that option is not displayed.
	/// </summary>
	public TaskOptionUIObject GetTaskOptionByData(gtTaskOption optionData)
	{
		for (int i = 0; i < displayedTaskOptions.Count; i++)
		{
			if (displayedTaskOptions[i].OptionData == optionData)
			{
				return displayedTaskOptions[i];
			}
		}
		return null;
	}

	public void AnimateProgress(TaskOptionUIObject taskOption, gtTweenObject.TweenCallbackFunction callback, double duration = 250.0f)
	{
		if (taskOption != null && taskOption.progressBar != null)
		{
			// A tween already running on this bar makes the call a no-op, so repeated clicks do
			// not stack animations.
			if (!gtTweener.HasTween(taskOption.progressBar))
			{
				isProgressing = true;

				float maxTask = taskOption.gameObject.GetComponent<RectTransform>().rect.width;
				// Target width is the option's width times the clamped click ratio: a width of 400
				// with 3 of 4 clicks gives 300.
				float progress = Mathf.Clamp01(taskOption.OptionData.TotalClicks / (float)taskOption.OptionData.TotalClicksRequired);
				gtTweener.AddTween(taskOption.progressBar, duration, gtTweener.ProgressStyle.EaseInOut)
					.TweenSizeDeltaX(maxTask * progress)
					.WithCallback(callback, taskOption.OptionData);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (animator != null)
		{
			animator.SetBool("IsActive", false);
		}
	}

	protected void Start()
	{
		// Looked up by UI object name; OpenTaskOptions and HideTask rely on this having run.
		optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject("bottom_options_canvas").GetComponent<OptionsHandler>();
		iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
	}

	protected void Update()
	{
		// Runs once per activation, setting DateType when the current location's project type is
		// "date".
		if (!dateStatSet)
		{
			dateStatSet = true;
			ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			ProjectManager.ProjectInstance pi = projManager.GetProjectInstance(pellaNo.GameSystems.gtLocation.CurrentLocation.Data);
			if (pi != null && pi.ProjectDefinition.Type == "date")
			{
				animator.SetBool("DateType", true);
			}
			else
			{
				animator.SetBool("DateType", false);
			}
		}
	}
	
	#endregion

	#region Properties - Private

	private OptionsHandler optionsHandler;
	private ProjectManager.TypeIconDefinition myButtonType;
	
	private bool isProgressing;
	private bool dateStatSet;
	private CustIconCache iconCache;

	private Coroutine optionsClosingCoroutine;

	#endregion
	#region Variables - Private
	
	private List<TaskOptionUIObject> displayedTaskOptions = new List<TaskOptionUIObject>();
	
	public int optionGap = 5;
	public int bottomScreenOffset = 125;
	public int optionsAnimateTime = 250;

	#endregion

	#region Methods
	
	/// <summary>
	/// Fires Hide only when layer 0 is in the pressed_idle state. It unlocks the camera even if it
	/// was never locked here. Save slots are kept, so reopening restores the same options.
	/// </summary>
	private void OnCloseTaskOptions(GameObject[] gameObjects)
	{
		if (animator != null && animator.gameObject != null && animator.gameObject.activeInHierarchy)
		{
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("pressed_idle"))
				animator.SetTrigger("Hide");
			animator.SetBool("IsActive", false);
		}
		if (Camera.main != null)
		{
			SceneCamera sceneCamera = Camera.main.GetComponent<SceneCamera>(); 
			if (sceneCamera != null)
				sceneCamera.IsLocked = false;
		}

		if (optionsHandler != null && optionsHandler.GetComponent<gtCanvas>() != null)
		{
			optionsHandler.GetComponent<gtCanvas>().exclusiveTouch = false;
		}
		
		if (displayedTaskOptions != null)
			displayedTaskOptions.Clear();
		TaskManager tm = GameManager.Instance.GetGtComponent<TaskManager>();
		// Only clears the open-task record if it still points at this task.
		if (tm != null && tm.CurrentlyOpenTask == this)
		{
			tm.CurrentlyOpenTask = null;
		}
	}

	//Attempts to spawn a new option from the available ones, if any is available
	private TaskOptionUIObject OpenRandomTaskOption()
	{
		//first get all available task options
		List<gtTaskOption> availableTaskOptions = new List<gtTaskOption>();
		for (int i = 0; i < task.Definition.TaskOptions.Count; i++)
		{
			gtTaskOption option = task.Definition.TaskOptions[i];
			// Eligible options are not complete, pass their variable requirements and are not
			// already displayed; one is then chosen uniformly.
			if (!option.IsOptionComplete() && option.PassVarReqs()
				&& !displayedTaskOptions.Contains(GetTaskOptionByData(option)))
			{
				availableTaskOptions.Add(option);
			}
		}

		//now possibly display one
		if (availableTaskOptions.Count > 0)
		{
			int taskIndex = UnityEngine.Random.Range(0, availableTaskOptions.Count);
			TaskOptionUIObject newTaskOption = CreateTaskOptionFromData(availableTaskOptions[taskIndex]);
			return newTaskOption;
		}

		return null;
	}

	private TaskOptionUIObject CreateTaskOptionFromData(gtTaskOption optionData)
	{
		// Scale and offsets are copied from the prefab so each instance keeps the prefab's layout.
		TaskOptionUIObject newTaskOption = Instantiate<TaskOptionUIObject>(taskOptionPrefab).GetComponent<TaskOptionUIObject>();
		newTaskOption.transform.localScale = Vector3.one;
		newTaskOption.GetComponent<RectTransform>().offsetMax = taskOptionPrefab.GetComponent<RectTransform>().offsetMax;
		newTaskOption.GetComponent<RectTransform>().offsetMin = taskOptionPrefab.GetComponent<RectTransform>().offsetMin;

		Sprite spriteToUse = null;
		// The icon comes from the mastery's taskIconName when that mastery is known; a missing
		// mastery key leaves the name empty.
		if (!string.IsNullOrEmpty(optionData.Mastery))
		{
			ProjectManager projManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			MasteryManager masteryManager = GameManager.Instance.GetGtComponent<MasteryManager>();
			string taskName = string.Empty;
			if (masteryManager.Masteries.ContainsKey(optionData.Mastery))
			{
				taskName = masteryManager.Masteries[optionData.Mastery].taskIconName;
			}
			
			ProjectManager.TypeIconDefinition curTypeDef = projManager.GetTypeIcon(taskName);
			if (curTypeDef != null && curTypeDef.Sprite1xSmall != null)
			{
				if (gtScreen.Use2xAssets() && iconCache != null)
				{
					spriteToUse = iconCache.GetIconFromCache(curTypeDef.Sprite1xSmall.name, curTypeDef.Sprite1xSmall);
				}
				else
				{
					spriteToUse = curTypeDef.Sprite1xSmall;
				}
			}
		}
		
		// Falls back to the task button type's small icon. On 2x screens that icon is read through
		// the cache only when the sprite and the cache exist.
		if (spriteToUse == null && myButtonType != null)
		{
			if (gtScreen.Use2xAssets() && myButtonType.Sprite1xSmall != null && iconCache != null)
			{
				spriteToUse = iconCache.GetIconFromCache(myButtonType.Sprite1xSmall.name, myButtonType.Sprite1xSmall);
			}
			else
			{
				spriteToUse = myButtonType.Sprite1xSmall;
			}
		}
		
		newTaskOption.Init(this, optionData, spriteToUse);
		return newTaskOption;
	}

	/// <summary>
	/// Walks up the transform parents recursively and returns true when any of them, including obj
	/// itself, has a TaskOptionUIObject.
	/// </summary>
	private bool FindTextOptionInParents(Transform obj)
	{
		if (obj != null)
		{
			if (obj.gameObject != null && obj.gameObject.GetComponent<TaskOptionUIObject>() != null)
			{
				return true;
			}

			if (obj.parent != null)
			{
				return FindTextOptionInParents(obj.parent);
			}
		}
		return false;
	}

	#endregion
}
