/*
 * Runs a task whose options advance only after a server round trip. Progress checks costs, marks a
 * call as in flight and raises OnGigTaskOptionClicked, handing over ClickServerCallResponse as the
 * reply handler; on success that handler spends the costs and adds one click through
 * ManuallyProgress. Completing the option the player is working on raises OnGigTaskOptionCompleted
 * instead, whose handler either finishes the option or takes the last click back. Every change is
 * written both to the gtTaskOption and to the saveData arrays, indexed by the option's position in
 * Definition.TaskOptions.
 */
using System;

using pellaNo.GameSystems;
using pellaNo.Objects;

public class GigTask : Task
{
	public event System.Action<GigTask> OnGigTaskOptionsOpened;

	public event System.Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionClicked;

	public event System.Action<GigTask, gtTaskOption, GigManager.ServerCallResponse> OnGigTaskOptionCompleted;
	
	/// <summary>
	/// Set when a click or completion request is raised and cleared by either response handler;
	/// while it is set, Progress refuses every further click.
	/// </summary>
	private bool doingServerCall;
	/// <summary>
	/// When false, Progress stops after raising the click event and the click is counted later by
	/// ClickServerCallResponse; when true, the base progress also runs at once.
	/// </summary>
	private bool actuallyProgress;

    /// <summary>
    /// The option clicked while its server call is pending; ClickServerCallResponse makes it
    /// playerTaskOption on success and clears it in either case.
    /// </summary>
    private gtTaskOption pendingTaskOption;
    /// <summary>
    /// The option the player is working on, which CanCloseOption, CompleteTaskOption and hard
    /// resets treat differently from the other options.
    /// </summary>
    private gtTaskOption playerTaskOption;

	public bool ActuallyProgress
	{
		get { return actuallyProgress; }
		set { actuallyProgress = value; }
	}

	public override bool Progress(gtTaskOption taskOption)
	{
		if (doingServerCall)
		{
			return false;
		}

		if (!taskOption.CanSpendCosts())
		{
			ShowCantSpendPopup(taskOption);
			return false;
		}

		// The flag and the pending option are set before the event is raised, so the response
		// handler finds them whenever it runs.
		doingServerCall = true;
		pendingTaskOption = taskOption;
		OnGigTaskOptionClicked(this, taskOption, ClickServerCallResponse);

		if (!actuallyProgress)
		{
			return false;
		}

		playerTaskOption = taskOption;
		return base.Progress(taskOption);
	}

	/// <summary>
	/// Only a TaskUIObject view has per-option UI objects; with any other view, or an option that
	/// has no UI object, the text is left as it is.
	/// </summary>
	public void SetTaskOptionText(gtTaskOption taskOption, string text)
	{
		TaskUIObject taskUIObj = this.taskUIObject as TaskUIObject;
		if (taskUIObj != null)
		{
			TaskOptionUIObject taskOptionUIObj = taskUIObj.GetTaskOptionByData(taskOption);
			if (taskOptionUIObj != null)
			{
				taskOptionUIObj.optionText.SetText(text);
			}
		}
	}

	public void SetMemberName(gtTaskOption taskOption, string name)
	{
		TaskUIObject taskUIObj = this.taskUIObject as TaskUIObject;
		if (taskUIObj != null)
		{
			TaskOptionUIObject taskOptionUIObj = taskUIObj.GetTaskOptionByData(taskOption);
			if (taskOptionUIObj != null)
			{
				taskOptionUIObj.SetHeaderText(name);
			}
		}
	}

	/// <summary>
	/// Overwrites the click count for the option at optionIndex in both the option and saveData,
	/// then animates its UI bar; passing 3 leaves TotalClicks at 3 whatever it was before.
	/// </summary>
	public void ManuallyProgress(int optionIndex, int progressAmount)
	{
		gtTaskOption taskOption = Definition.TaskOptions[optionIndex];
		taskOption.TotalClicks = progressAmount;
		saveData.totalClicks[optionIndex] = progressAmount;

		TaskUIObject taskUIObj = this.taskUIObject as TaskUIObject;
		if (taskUIObj != null)
		{
			TaskOptionUIObject taskOptionUIObj = taskUIObj.GetTaskOptionByData(taskOption);
			if (taskOptionUIObj != null)
			{
				taskUIObj.AnimateProgress(taskOptionUIObj, taskUIObj.OnProgressAnimFinish);
			}
		}
	}

    public void OptionsOpened()
    {
        OnGigTaskOptionsOpened(this);

        // An option whose index appears in no slot of saveData.displayedOptions gets a
        // uint.MaxValue cooldown and stays locked; with three options and displayedOptions {0, 2},
        // only option 1 is locked.
        for (int i = 0; i < Definition.TaskOptions.Count; i++)
        {
            bool optionDisplayed = false;
            for (int j = 0; j < saveData.displayedOptions.Length; j++)
            {
                if (i == saveData.displayedOptions[j])
                {
                    optionDisplayed = true;
                    break;
                }
            }

            if (!optionDisplayed)
            {
                Definition.TaskOptions[i].CooldownTimer = uint.MaxValue;
                saveData.cooldownLeft[i] = uint.MaxValue;
            }
        }
    }

    /// <summary>
    /// A completed option is locked and filled through SetTaskOptionComplete. Otherwise its
    /// cooldown is cleared, and a hard reset also zeroes its clicks, except on playerTaskOption,
    /// whose count is kept.
    /// </summary>
    public void ResetTaskOption(gtTaskOption taskOption, bool completed, bool hardReset)
    {
        int index = Definition.TaskOptions.IndexOf(taskOption);

        if (completed)
        {
            SetTaskOptionComplete(index);
        }
        else
        {
            taskOption.CooldownTimer = 0u;
            saveData.cooldownLeft[index] = 0u;

            if (hardReset && playerTaskOption != taskOption)
            {
                taskOption.TotalClicks = 0;
                saveData.totalClicks[index] = 0;
            }
        }
    }

    /// <summary>
    /// Marks the option complete, fires the option's configured game event, restarts the hunt
    /// object if there is one and closes the options panel.
    /// </summary>
    public void ManuallyCompleteTaskOption(gtTaskOption taskOption)
    {
        ResetTaskOption(taskOption, true, true);

        GameManager.Instance.HandledGameEvent(taskOption.Event.Name, taskOption.Event.EventParams);
        
        if (huntPeckObj != null)
        {
            huntPeckObj.ActivateHunt(null);
        }

        TaskUIObject taskUIObj = this.taskUIObject as TaskUIObject;
        if (taskUIObj != null)
        {
            taskUIObj.CloseTaskOptions();
        }
    }
    
    /// <summary>
    /// An index at or beyond the length of the task options, saveData.totalClicks or
    /// saveData.displayedOptions changes nothing.
    /// </summary>
    public void SetTaskOptionComplete(int optionIndex)
    {
        if (Definition.TaskOptions.Count > optionIndex
            && saveData.totalClicks.Length > optionIndex
            && saveData.displayedOptions.Length > optionIndex)
        {
            gtTaskOption taskOption = Definition.TaskOptions[optionIndex];
            taskOption.CooldownTimer = uint.MaxValue;
            saveData.cooldownLeft[optionIndex] = uint.MaxValue;
            taskOption.TotalClicks = taskOption.TotalClicksRequired;
            saveData.totalClicks[optionIndex] = taskOption.TotalClicksRequired;
            // Every displayedOptions slot that holds this index becomes -1, so the option is no
            // longer counted as displayed.
            for (int j = 0; j < saveData.displayedOptions.Length; j++)
            {
                if (saveData.displayedOptions[j] == optionIndex)
                {
                    saveData.displayedOptions[j] = -1;
                }
            }
        }
    }

    public override bool CanCloseOption(gtTaskOption taskOption)
    {
        return playerTaskOption != taskOption;
    }
    
    /// <summary>
    /// Only the player's own option waits on the server before completing; any other option
    /// completes locally at once.
    /// </summary>
    protected override void CompleteTaskOption(gtTaskOption taskOption)
    {
        if (playerTaskOption == taskOption)
        {
            doingServerCall = true;
            OnGigTaskOptionCompleted(this, taskOption, CompleteServerCallResponse);
        }
        else
        {
            ManuallyCompleteTaskOption(taskOption);
        }
    }

    private void ClickServerCallResponse(bool succeeded)
    {
        doingServerCall = false;
        
        // Success! Spend task option items and add clicks.
        if (succeeded)
        {
            playerTaskOption = pendingTaskOption;
            
            // Costs are checked again here because the check in Progress ran before the server
            // call.
            if (playerTaskOption.CanSpendCosts())
            {
                playerTaskOption.SpendCosts();
                
                int taskIndex = Definition.TaskOptions.IndexOf(playerTaskOption);
                // ManuallyProgress sets the click count rather than adding to it, so the current
                // count plus one is passed.
                ManuallyProgress(taskIndex, playerTaskOption.TotalClicks + 1);
            }
            else
            {
                ShowCantSpendPopup(playerTaskOption);
            }
        }

        // Cleared after success and after failure alike, so a failed call leaves playerTaskOption
        // unchanged.
        pendingTaskOption = null;
    }

    private void CompleteServerCallResponse(bool succeeded)
    {
        doingServerCall = false;

        // Success! Complete the task option.
        if (succeeded)
        {
            ManuallyCompleteTaskOption(playerTaskOption);
        }
            
        // Task is failed! Subtract from our click count and go back to "in progress".
        else
        {
            int taskIndex = Definition.TaskOptions.IndexOf(playerTaskOption);
            playerTaskOption.TotalClicks--;
            saveData.totalClicks[taskIndex]--;
            // The count is already decremented, so ManuallyProgress writes the same value again
            // and replays the animation; 5 clicks become 4.
            ManuallyProgress(taskIndex, playerTaskOption.TotalClicks);
        }
    }
}
