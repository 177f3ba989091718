/*
 * Ties a task definition to a scene object. Initialize builds the task's world-space UI, then
 * loads or creates the TaskSaveData whose click counts and cooldown end times are copied onto the
 * definition's options. Progress spends an option's costs and records the new click count.
 * Progressed then checks whether that option is done; if so, CompleteTaskOption grants rewards,
 * updates quest goals, stamps a cooldown and may spawn a child task through the task manager. The
 * save arrays are indexed by each option's position in Definition.TaskOptions, so the two must
 * stay in the same order. Definition must be set before Initialize runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Analytics;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;

namespace pellaNo.GameSystems
{
	public class gtTask : MonoBehaviour
	{
		/// <summary>
		/// Key under which GetSaveDataDictionary stores ParentId.
		/// </summary>
		public const string ParentIdKey = "ParentId";

		protected TaskDefinition taskDefinition;
		/// <summary>
		/// Each event starts with an empty handler, so the raise sites below can invoke it even
		/// when nothing has subscribed.
		/// </summary>
		public event Action<gtTask> OnTaskComplete = delegate (gtTask a) { };
		public event Action<gtTask> OnTaskDestroyed = delegate (gtTask a) { };
		public event Action<gtTask> OnTaskProgressed = delegate (gtTask a) { };
		public event Action<gtTask> OnTaskCooldownUpdate = delegate (gtTask a) { };
		public event Action<gtTask> OnTaskAdded = delegate (gtTask a) { };
		/// <summary>
		/// Persistent state for this task. IsDisabled, SetDisabled and ResetTaskOptions read it
		/// without a null check, so they expect it to have been set by Initialize, LoadDataFromSave
		/// or GetSaveDataDictionary.
		/// </summary>
		protected TaskSaveData saveData;
		protected gtTaskUIObject taskUIObject;
		protected gtHuntPeck huntPeckObj;
		protected gtMarker marker;
		public TaskDefinition Definition
		{
			get { return taskDefinition; }
			set { taskDefinition = value; }
		}
		/// <summary>
		/// When non-empty, IsAvailable asks the task manager for the parent definition and checks
		/// cooldowns on that definition's options.
		/// </summary>
		public string ParentId { get; set; }

		public TaskSaveData SaveData { get { return saveData; } }

		public gtHuntPeck HuntPeckObj { get { return huntPeckObj; } set { huntPeckObj = value; }}

		// instantiate the task UI object
		public void Initialize(gtTaskUIObject taskObjPrefab, Dictionary<string, object> loadingData = null)
		{
			// Definition must already be set, because LoadDataFromSave reads its TaskOptions.
			marker = gameObject.GetComponent<gtMarker>();
			
			taskUIObject = Instantiate<gtTaskUIObject>(taskObjPrefab);
			gtCanvas canvasComponent = taskUIObject.GetComponent<gtCanvas>();
			// When the prefab has no gtCanvas, a world-space canvas on the Hud sorting layer is
			// created under this object and the UI is placed inside it. Otherwise the UI goes
			// directly under this object.
			if (!canvasComponent)
			{
				canvasComponent = gtCanvas.CreateUICanvas("Canvas", RenderMode.WorldSpace);
				canvasComponent.transform.SetParent(transform);
				canvasComponent.transform.localPosition = Vector3.zero;
				canvasComponent.canvas.sortingLayerName = "Hud";
				taskUIObject.transform.SetParent(canvasComponent.transform);
			}
			else
				taskUIObject.transform.SetParent(transform);
			
			// A gtMarker on the same object overrides the canvas sorting layer and order,
			// including the Hud default set above.
			if ((marker != null) && (canvasComponent != null))
			{
				canvasComponent.SortingLayerName = marker.sortingLayer;
				canvasComponent.SortingOrder = marker.sortOrder;
			}
			taskUIObject.transform.localPosition = Vector3.zero;
			taskUIObject.Task = this;
			
			// Runs after the UI is linked, so SetActive(false) below can hide it when the saved
			// state is inactive.
			LoadDataFromSave(loadingData);

			if (!this.saveData.isActive)
			{
				SetActive(false);
			}
		}

		public void OnDestroy()
		{
			// Unlinks the UI object from this task before listeners are told it is destroyed.
			if (taskUIObject != null)
			{
				taskUIObject.Task = null;
			}
			if (OnTaskDestroyed != null)
			{
				OnTaskDestroyed(this);
			}
		}

		public void LoadDataFromSave(Dictionary<string, object> loadingData = null)
		{
			// There are three cases. With no dictionary and no existing save, a fresh save is
			// sized to the option count. A dictionary replaces any existing save. With no
			// dictionary but an existing save, the save is kept and only reapplied.
			if (loadingData == null && this.saveData == null)
			{
				this.saveData = new TaskSaveData(this.Definition.TaskOptions.Count, this.Definition.VisibleOptions, string.Empty);
			}
			else if (loadingData != null)
			{
				this.saveData = new TaskSaveData(loadingData);
			}
			if (this.Definition.TaskOptions != null)
			{
				// Saved values are copied onto options by index. Saved entries beyond the option
				// count log a warning and are dropped, and options past the saved length keep
				// their current values. Example: 3 saved clicks and 2 options copy two values and
				// warn once.
				for (int i = 0; i < this.saveData.totalClicks.Length; ++i)
				{
					if (i < this.Definition.TaskOptions.Count)
					{
						this.Definition.TaskOptions[i].TotalClicks = this.saveData.totalClicks[i];
					}
					else
					{
						gtLogger.LogWarning("tasks", "More task options saved than task options exist");
						break;
					}
				}

				for (int i = 0; i < this.saveData.cooldownLeft.Length; ++i)
				{
					if (i < this.Definition.TaskOptions.Count)
					{
						this.Definition.TaskOptions[i].CooldownTimer = this.saveData.cooldownLeft[i];
					}
					else
					{
						gtLogger.LogWarning("tasks", "More task options saved than task options exist");
						break;
					}
				}
			}
		}

		public void ClearSaveData()
		{
			this.saveData = null;
		}

		public virtual Dictionary<string, object> GetSaveDataDictionary()
		{
			if (saveData == null)
			{
				saveData = new TaskSaveData(this.Definition.TaskOptions.Count, this.Definition.VisibleOptions, string.Empty);
			}

			// Task identity fields are added on top of the save dictionary; Dictionary.Add throws
			// if GetDataAsDictionary already contains one of these keys.
			Dictionary<string, object> saveDat = this.saveData.GetDataAsDictionary();
			saveDat.Add("task_id", this.taskDefinition.TaskId);
			saveDat.Add("category_id", this.taskDefinition.CategoryId);
			saveDat.Add("marker_name", this.taskDefinition.MarkerName);
			saveDat.Add("scene_name", this.taskDefinition.SceneName);
			saveDat.Add(ParentIdKey, this.ParentId);
			return saveDat;
		}

		// Method that overrides can implement to add progression to a goal system
		public virtual bool Progressed(gtTaskOption optionInfo)
		{
			// Completion is processed only once the option has reached its required clicks. The
			// return value reports whether every option of the task is now complete.
			if (optionInfo.IsOptionComplete())
			{
				CompleteTaskOption(optionInfo);
			}
			return IsTaskCompleted();
		}

		public virtual bool Progress(gtTaskOption optionInfo)
		{
			// On a successful click, the count is written to saveData at the option's index and
			// OnTaskProgressed fires through SaveTask. With no saveData, the click still counts on
			// the option, but nothing is saved or raised.
			if (optionInfo.Progress())
			{
				if (saveData != null)
				{
					this.saveData.totalClicks[this.Definition.TaskOptions.IndexOf(optionInfo)] = optionInfo.TotalClicks;
					this.SaveTask();
				}
				return true;
			}
			return false;
		}

		public virtual void SetActive(bool isActive)
		{
			// The flag is stored only if saveData exists; the UI is shown or hidden either way.
			if (this.saveData != null)
			{
				this.saveData.isActive = isActive;
			}

			if (this.taskUIObject != null)
			{
				if (isActive)
				{
					taskUIObject.ShowTask();
				}
				else
				{
					taskUIObject.HideTask();
				}
			}
		}

		public void SaveTask()
		{
			// Saving is left to OnTaskProgressed listeners; this method only raises the event.
			this.OnTaskProgressed(this);
		}

		public virtual bool IsAvailable()
		{
			bool showTask = false;
			bool oneTimeComplete = false;
			TaskDefinition def = this.Definition;

			// For a child task, the parent's definition is used for the cooldown check. The task
			// falls back to its own definition if the manager returns none.
			if (!string.IsNullOrEmpty(this.ParentId))
			{
				gtTaskManager manager = gtGameManager.Instance.GetGtComponent<gtTaskManager>();
				TaskDefinition parentDef = manager.GetTaskParentDef(this);
				if (parentDef != null)
				{
					def = parentDef;
				}
			}

			// If any task option is on cooldown then hide the task under any circumstance
			for (int i = 0; i < def.TaskOptions.Count; i++)
			{
				if (!def.TaskOptions[i].IsFinishedCooldown())
				{
					return false;
				}
			}

			// The task is available when at least one of its own options passes its variable
			// requirements and at least one is not a complete-only-once option that is already
			// finished. Example: two completed host options leave oneTimeComplete false, so the
			// task is hidden.
			for (int i = 0; i < Definition.TaskOptions.Count; i++)
			{
				if (!showTask && Definition.TaskOptions[i].PassVarReqs())
				{
					showTask = true;
				}

				if (!oneTimeComplete)
				{
					if (!Definition.TaskOptions[i].CompleteOnlyOnce() || !Definition.TaskOptions[i].IsOptionComplete())
					{
						oneTimeComplete = true;
					}
				}
			}

			return showTask && oneTimeComplete;
		}

		public virtual bool IsActive()

		{
			// Without saveData, a task counts as active.
			if (this.saveData != null)
			{
				return this.saveData.isActive;
			}
			return true;
		}

		public virtual bool IsDisabled()
		{
			return this.saveData.isDisabled;
		}

		public virtual void SetDisabled(bool disabled)
		{
			this.saveData.isDisabled = disabled;
		}

		public virtual bool CanCloseOption(gtTaskOption taskOption)
		{
			return taskOption.IsOptionComplete();
		}

		public virtual bool IsTaskCompleted()
		{
			// A task with no options counts as completed.
			for (int i = 0; i < this.Definition.TaskOptions.Count; ++i)
			{
				if (!this.Definition.TaskOptions[i].IsOptionComplete())
				{
					return false;
				}
			}
			return true;
		}

		public virtual void ResetTaskOptions(bool forceResetAll = false)
		{
			for (int i = 0; i < this.Definition.TaskOptions.Count; ++i)
			{
				gtTaskOption option = this.Definition.TaskOptions[i];
				// Only completed options are reset unless forceResetAll is set, and ResetOption
				// itself keeps the clicks of a completed host or guest option. Cooldown listeners
				// are notified even when nothing changed.
				if (option.IsOptionComplete() || forceResetAll)
				{
					option.ResetOption();
					// Only the click count is saved here; cooldownLeft is left as it is.
					this.saveData.totalClicks[this.Definition.TaskOptions.IndexOf(option)] = option.TotalClicks;
				}
			}
			OnTaskCooldownUpdate(this);
		}

		protected virtual void CompleteTaskOption(gtTaskOption optionInfo)
		{
			// The option hands out rewards and variable changes and sets its own CooldownTimer
			// before the goal, event and hunt steps below run.
			optionInfo.CompleteTaskOption(this.transform.position, this);

			// update goal progression
			gtQuestManager qm = gtGameManager.Instance.GetGtComponent<gtQuestManager>();
			qm.Data.GoalProgressCheck(gtHelpers.Hash("task"), gtHelpers.Hash(this.Definition.TaskId), 0, 0);

			// if the option has a custom event, trigger it
			if (optionInfo.Event != null)
			{
				GameManager.Instance.HandledGameEvent(optionInfo.Event.Name, optionInfo.Event.EventParams);
			}
			// if there's a huntpeck object attached, activate it to spawn more huntpecks
			if (huntPeckObj != null)
			{
				huntPeckObj.ActivateHunt(null);
			}

			int cooldown = optionInfo.Cooldown;
			// The saved cooldown end is the current Unix seconds plus the option's cooldown, e.g.
			// 1,000,000 + 300 gives 1,000,300. On load it is copied back to the option's
			// CooldownTimer.
			if (saveData != null)
				saveData.cooldownLeft[this.Definition.TaskOptions.IndexOf(optionInfo)] = (uint)(gtTime.SecondsSince1970() + cooldown);

			// Some tasks (all are currently taskparent type) want to reset the currently completed child task and then respawn it after the task added callback
			if (!string.IsNullOrEmpty(optionInfo.TaskTargetId))
			{
				gtTaskManager manager = GameManager.Instance.GetGtComponent<gtTaskManager>();
				// isActiveChild stays false while the child task is created and is set back to
				// true after OnTaskAdded fires.
				this.saveData.isActiveChild = false;
				// For a task that is not itself a parent, the completed option is reset and all
				// click counts are saved before the child is created. The option is reset again
				// afterwards.
				if (!manager.IsTaskParent(this))
				{
					optionInfo.ResetOption();
					for (int i = 0; i < this.Definition.TaskOptions.Count; i++)
					{
						this.saveData.totalClicks[i] = this.Definition.TaskOptions[i].TotalClicks;
					}
				}

				OnTaskCooldownUpdate(this);
				manager.InitializeChildTask(this, optionInfo.TaskTargetId);

				if (!manager.IsTaskParent(this))
				{
					optionInfo.ResetOption();
				}
				OnTaskAdded(this);
				this.saveData.isActiveChild = true;
			}

			// When a child was spawned, cooldown listeners are notified a second time here.
			// OnTaskComplete follows only if every option is now complete.
			OnTaskCooldownUpdate(this);
			if (IsTaskCompleted())
			{
				OnTaskComplete(this);
			}
		}

	}
}
