/*
 * Represents one selectable option row in a task's UI. Init binds the row to its parent
 * TaskUIObject and its gtTaskOption, shows the text and type icon, builds the remaining-cost
 * badges through RefreshCostUI and sizes the progress bar to the share of clicks already done.
 * Clicks are ignored until Init completes. ClickOption asks the task to progress with this option
 * and, on success, hands control to the parent's progress animation. FadeOut tweens every visible
 * element to transparent and destroys the row when the background tween ends, while FadeIn tweens
 * them back without destroying anything.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.UI;
using UnityEngine;
using pellaNo.Manager;

public class TaskOptionUIObject : MonoBehaviour
{
    /// <summary>
    /// Static, so every row shares it. It is used as the spacing between cost badges and as the
    /// offset from the anchor, and its negative value places the badges leftward.
    /// </summary>
    [SerializeField]
    private static int costObjectGap = -10;

    private TaskUIObject taskObject;

    public gtUIText optionText;

    public RectTransform cashCost;

    public RectTransform starsCost;

    public RectTransform energyCost;

    /// <summary>
    /// These are fetched from each badge's second child in RefreshCostUI, so they stay null until a
    /// nonzero cost of that kind has been shown.
    /// </summary>
    private gtUIText cashCostText, starsCostText, energyCostText;

    public gtImage progressBar;

    private gtTaskOption optionData;

    /// <summary>
    /// Set at the very end of Init; ClickOption does nothing while it is false.
    /// </summary>
    private bool initialized;

    public GameObject headerContainer;

    public gtUIText headerText;

    public gtImage TaskType;
    public Sprite pinkBar1x;

    public gtTaskOption OptionData
    {
        get { return this.optionData; }
        set { this.optionData = value; }
    }

    public void Init(TaskUIObject task, gtTaskOption optionInfo, Sprite TaskTypeSprite)
    {
        this.taskObject = task;
        this.optionData = optionInfo;

        if (this.optionText)
        {
            optionText.SetText(optionInfo.Text);
        }

        if (this.TaskType != null)
        {
            TaskType.gameObject.SetActive(true);
            if (TaskTypeSprite != null)
            {
                TaskType.sprite = TaskTypeSprite;
                TaskType.SetNativeSize();
            }
        }
        this.RefreshCostUI();

        // When the current location's project is a date, the bar uses the pink sprite. On 2x
        // screens it comes from the icon cache, keyed by the sprite's name; otherwise the 1x
        // sprite is used directly.
        ProjectManager.ProjectInstance proj = GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstance(gtLocation.CurrentLocation.Data);
        if (proj != null && proj.IsDate)
        {
            if (pinkBar1x != null)
            {
                if (gtScreen.Use2xAssets())
                {
                    progressBar.sprite = GameManager.Instance.GetGtComponent<CustIconCache>().GetIconFromCache(pinkBar1x.name, pinkBar1x);
                }
                else
                {
                    progressBar.sprite = pinkBar1x;
                }
            }
        }

        float containerWidth = gameObject.GetComponent<RectTransform>().rect.width;
        // The fraction of clicks done, clamped to 0..1, scales the bar's width: 3 of 10 clicks in
        // a 400-wide row gives a width of 120, while the height is kept.
        float percent = Mathf.Clamp01((float)optionInfo.TotalClicks / (float)optionInfo.TotalClicksRequired);
        progressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(containerWidth * percent, progressBar.GetComponent<RectTransform>().sizeDelta.y);
        this.initialized = true;
    }

    public void ClickOption()
    {
        // Also ignores the click while the parent task is still animating a previous step.
        if (!this.initialized || this.taskObject.IsProgressing)
        {
            return;
        }

        // Task.Progress decides whether the click counts, and only an accepted click starts the
        // parent's animation. The parent's OnProgressAnimFinish is passed along as the callback.
        if (this.taskObject != null && this.taskObject.Task.Progress(this.optionData))
        {
            this.taskObject.AnimateProgress(this, this.taskObject.OnProgressAnimFinish, 250d);
        }
    }

    public void FadeOut(float animationTime = 0)
    {
        // Only the background tween carries a callback, so the row is destroyed when it finishes.
        // The other tweens use the same duration, and hidden badges are skipped.
        gtTweener.AddTween(gameObject.GetComponent<gtImage>(), animationTime).TweenAlpha(0.0f).WithCallback(OnFinishClosing);
        gtTweener.AddTween(optionText, animationTime).TweenAlpha(0.0f);
        gtTweener.AddTween(progressBar, animationTime).TweenAlpha(0.0f);
        if (cashCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime).TweenAlpha(0.0f);
            gtTweener.AddTween(cashCostText, animationTime).TweenAlpha(0.0f);
        }
        if (energyCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime).TweenAlpha(0.0f);
            gtTweener.AddTween(energyCostText, animationTime).TweenAlpha(0.0f);
        }
        if (starsCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime).TweenAlpha(0.0f);
            gtTweener.AddTween(starsCostText, animationTime).TweenAlpha(0.0f);
        }
    }

    public void FadeIn(float animationTime = 0)
    {
        // Mirrors FadeOut with the same rule for hidden badges, but with no callback, so the row
        // is kept.
        gtTweener.AddTween(gameObject.GetComponent<gtImage>(), animationTime).TweenAlpha(1.0f, 0.0f);
        gtTweener.AddTween(optionText, animationTime).TweenAlpha(1.0f, 0.0f);
        gtTweener.AddTween(progressBar, animationTime).TweenAlpha(1.0f, 0.0f);
        if (cashCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(cashCost.GetComponent<gtImage>(), animationTime).TweenAlpha(1.0f, 0.0f);
            gtTweener.AddTween(cashCostText, animationTime).TweenAlpha(1.0f, 0.0f);
        }
        if (energyCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(energyCost.GetComponent<gtImage>(), animationTime).TweenAlpha(1.0f, 0.0f);
            gtTweener.AddTween(energyCostText, animationTime).TweenAlpha(1.0f, 0.0f);
        }
        if (starsCost.gameObject.activeInHierarchy)
        {
            gtTweener.AddTween(starsCost.GetComponent<gtImage>(), animationTime).TweenAlpha(1.0f, 0.0f);
            gtTweener.AddTween(starsCostText, animationTime).TweenAlpha(1.0f, 0.0f);
        }
    }

    /// <summary>
    /// Remaining cost is each per-click cost times the clicks still needed, plus the first-time
    /// costs only while no click has been made. For example, cash 5 per click with 4 required and 1
    /// done gives 15; with 0 done and a first-time cash cost of 20 it gives 5×4+20=40. Unrecognized
    /// currency names are ignored.
    /// </summary>
    public void RefreshCostUI()
    {
        int cash = 0;
        int gems = 0;
        int energy = 0;

        for (int i = 0; i < this.optionData.PerClickCosts.Count; i++)
        {
            TaskCurrency cost = this.optionData.PerClickCosts[i];
            switch (cost.Name)
            {
                case "cash":
                    cash += cost.Amount * (this.optionData.TotalClicksRequired - this.optionData.TotalClicks);
                    break;
                case "gems":
                    gems += cost.Amount * (this.optionData.TotalClicksRequired - this.optionData.TotalClicks);
                    break;
                case "energy":
                    energy += cost.Amount * (this.optionData.TotalClicksRequired - this.optionData.TotalClicks);
                    break;
            }
        }

        if (this.optionData.TotalClicks == 0)
        {
            for (int i = 0; i < this.optionData.FirstTimeCosts.Count; i++)
            {
                TaskCurrency cost = this.optionData.FirstTimeCosts[i];
                switch (cost.Name)
                {
                    case "cash":
                        cash += cost.Amount;
                        break;
                    case "gems":
                        gems += cost.Amount;
                        break;
                    case "energy":
                        energy += cost.Amount;
                        break;
                }
            }
        }

        // Counts the badges already placed. Each badge's x is (-width + gap) × count + gap, so
        // with a gap of -10 and width 60 the first badge sits at -10 and the second at -80. Badges
        // fill from right to left in the order cash, energy, gems.
        int count = 0;

        if (cash != 0 && this.cashCost)
        {
            this.cashCost.gameObject.SetActive(true);
            this.cashCost.anchoredPosition = new Vector2((-cashCost.sizeDelta.x + costObjectGap) * count + costObjectGap, this.cashCost.anchoredPosition.y);
            // Expects the amount text on the second child. With fewer children, the previously
            // cached reference, possibly null, is kept.
            if (this.cashCost.childCount >= 2)
            {
                cashCostText = this.cashCost.GetChild(1).GetComponent<gtUIText>();
            }
            if (this.cashCostText)
            {
                this.cashCostText.SetText(cash.ToString());
            }
            count++;
        }
        else if (this.cashCost)
        {
            this.cashCost.gameObject.SetActive(false);
        }
        if (energy != 0 && this.energyCost)
        {
            this.energyCost.gameObject.SetActive(true);
            this.energyCost.anchoredPosition = new Vector2((-energyCost.sizeDelta.x + costObjectGap) * count + costObjectGap, this.energyCost.anchoredPosition.y);
            if (this.energyCost.childCount >= 2)
            {
                energyCostText = this.energyCost.GetChild(1).GetComponent<gtUIText>();
            }
            if (this.energyCostText)
            {
                this.energyCostText.SetText(energy.ToString());
            }
            count++;
        }
        else if (this.energyCost)
        {
            this.energyCost.gameObject.SetActive(false);
        }

        // Gems are shown on the stars badge. It is placed last, so count is not incremented
        // afterward.
        if (gems != 0 && this.starsCost)
        {
            this.starsCost.gameObject.SetActive(true);
            this.starsCost.anchoredPosition = new Vector2((-starsCost.sizeDelta.x + costObjectGap) * count + costObjectGap, this.starsCost.anchoredPosition.y);
            if (this.starsCost.childCount >= 2)
            {
                starsCostText = this.starsCost.GetChild(1).GetComponent<gtUIText>();
            }
            if (this.starsCostText)
            {
                this.starsCostText.SetText(gems.ToString());
            }
        }
        else if (this.starsCost)
        {
            this.starsCost.gameObject.SetActive(false);
        }
    }

    public void SetHeaderText(string text)
    {
        // Hides the header when the text is null or empty, but still passes the text to the label.
        this.headerContainer.SetActive(!string.IsNullOrEmpty(text));
        this.headerText.SetText(text);
    }

    /// <summary>
    /// Callback for the background fade in FadeOut; destroys this row's whole GameObject.
    /// </summary>
    private void OnFinishClosing(gtEvent e)
    {
        Destroy(this.gameObject);
    }
}
