/*
 * Announces a reached mastery level, lists its currency rewards and shows the mastery's icon. Both
 * buttons start the close and at once call back with the stored mastery id and level, and "Show
 * Me" also opens the quest screen. A completion sound plays on Start.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using pellaNo.GameSystems;

public class MasteryPopup : Popup
{
    public delegate void MasteryLevelDelegate(string masteryId, int level);
    MasteryLevelDelegate buttonCallback;
    string masteryId = string.Empty;
    /// <summary>
    /// Passed back unchanged to the callback together with masteryId.
    /// </summary>
    int level = 0;
    Dictionary<string, int> rewardItems;

    [SerializeField]
    gtUIText title;

    [SerializeField]
    gtUIText message;

    [SerializeField]
    gtUIText buttonOnText;

    [SerializeField]
    gtUIText buttonOffText;

    [SerializeField]
    gtUIText showButtonOnText;

    [SerializeField]
    gtUIText showButtonOffText;

    [SerializeField]
    Transform rewardContainer;

    [SerializeField]
    gtImage masteryIcon;

    public void Init(string title, string text, List<TaskCurrency> rewards, string masteryId, int level, MasteryLevelDelegate onClickCallback)
    {
        this.masteryId = masteryId;
        this.level = level;
        this.title.text = title;
        this.message.text = text;
        buttonOnText.text = "Collect";
        buttonOffText.text = "Collect";
        showButtonOnText.text = "Show Me";
        showButtonOffText.text = "Show Me";

        // Display rewards
        rewardItems = new Dictionary<string, int>();
        // Only the four named currencies are kept, and Dictionary.Add throws if one of them
        // appears twice.
        foreach (var r in rewards)
        {
            switch (r.Name)
            {
                case "cash":
                    rewardItems.Add("cash", r.Amount);
                    break;
                case "xp":
                    rewardItems.Add("xp", r.Amount);
                    break;
                case "gems":
                    rewardItems.Add("gems", r.Amount);
                    break;
                case "energy":
                    rewardItems.Add("energy", r.Amount);
                    break;
                default:
                    // Unknown names are logged and skipped, not displayed.
                    gtLogger.LogError("Invalid currency type provided to mastery popup: " + r.Name);
                    break;
            }
        }

        // This checks the input list, so a list of only unknown names still calls the displayer
        // with an empty dictionary.
        if (rewards.Count > 0)
        {
            RewardDisplayer rewards2 = new RewardDisplayer();
            rewards2.DisplayRewards(rewardItems, rewardContainer, true, true);
        }

        // Display icon
        MasteryManager tracker = GameManager.Instance.GetGtComponent<MasteryManager>();
        // The sprite comes from the mastery's current entry in Masteries, not from the level
        // argument.
        masteryIcon.sprite = tracker.GetMasterySprite(masteryId, tracker.Masteries[masteryId]);
        masteryIcon.SetNativeSize();

        buttonCallback = onClickCallback;
    }

    protected void Start()
    {
        AudioManager a = GameManager.Instance.GetGtComponent<AudioManager>();
        if (a != null)
        {
            a.PlaySoundById("ach_complete", false);
        }
    }

    public void HandleButtonPressed()
    {
        HandleButtonClicked(buttonCallback);
    }

    public override void AndroidClose()
    {
        HandleButtonPressed();
    }

    public void HandleShowButtonPressed()
    {
        // The close runs as a coroutine, so the quest screen opens while this popup is still
        // animating out.
        HandleButtonClicked(buttonCallback);
        // Open quest screen
        UIManager u = GameManager.Instance.GetGtComponent<UIManager>();
        u.OpenScreen("Quest", null, "open_mastery");
    }

    private void HandleButtonClicked(MasteryLevelDelegate callback)
    {
        if (!IsOpened())
        {
            return;
        }
        // The callback fires right after the close starts, not when the close animation ends.
        OnCloseButton();
        if (callback != null)
        {
            callback(masteryId, level);
        }
    }
}
