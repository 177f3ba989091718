using pellaNo;
using pellaNo.GameSystems;

/// <summary>
/// Base Task class with some default behaviours this game typically uses
/// </summary>
public class Task : gtTask
{
	/// <summary>
	/// Progresses the given option and reports whether it was already complete beforehand.
	/// </summary>
	/// <param name="optionInfo"></param>
	/// <returns></returns>
	public bool DoProgressed(gtTaskOption optionInfo)
	{
		// Reads completion before progressing, so the result says whether the option was already
		// complete, not whether this call completed it.
		bool taskComplete = optionInfo.IsOptionComplete();
		Progressed(optionInfo);
		return taskComplete;
	}
    /// <summary>
    /// Progresses the option; when it cannot be progressed, shows a popup for the missing currency.
    /// </summary>
    /// <param name="optionInfo"></param>
    /// <returns></returns>
    public override bool Progress(gtTaskOption optionInfo)
    {
        bool progressed = base.Progress(optionInfo);

        if (!progressed)
        {
            ShowCantSpendPopup(optionInfo);
        }

        return progressed;
    }

    /// <summary>
    /// Shows at most one popup, for the first cost found unaffordable. First-time costs are only
    /// checked on an option that has never been clicked.
    /// </summary>
    public virtual void ShowCantSpendPopup(gtTaskOption optionInfo)
    {
        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (popupManager)
        {
            if (optionInfo.TotalClicks == 0)
            {
                for (int i = 0; i < optionInfo.FirstTimeCosts.Count; i++)
                {
                    string currType = optionInfo.FirstTimeCosts[i].Name;
                    int currAmount = optionInfo.FirstTimeCosts[i].Amount;

                    if (!GameManager.Instance.CheckCost(currType, currAmount))
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(currType, currAmount);
                        return;
                    }
                }
            }

            for (int i = 0; i < optionInfo.PerClickCosts.Count; i++)
            {
                if (!GameManager.Instance.CheckCost(optionInfo.PerClickCosts[i].Name, optionInfo.PerClickCosts[i].Amount))
                {
                    string currType = optionInfo.PerClickCosts[i].Name;
                    int currAmount = optionInfo.PerClickCosts[i].Amount;

                    if (!GameManager.Instance.CheckCost(currType, currAmount))
                    {
                        GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency(currType, currAmount);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets the option and its saved click count.
    /// </summary>
    /// <param name="optionInfo"></param>
    public void ResetClicks(gtTaskOption optionInfo)
	{
		optionInfo.ResetOption();

		// The slot is found by the option's position in the definition list, so
		// saveData.totalClicks must follow the same order.
		saveData.totalClicks[Definition.TaskOptions.IndexOf(optionInfo)] = optionInfo.TotalClicks;
	}

	private void OnFinishedClosing(gtEvent e)
    {
        Destroy(e.Target);
    }
}
