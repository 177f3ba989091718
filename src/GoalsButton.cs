/*
 * Runs the goals hub button, which shows one of two callouts. A counter of active quests appears
 * while the UI manager's Quest callout flag is off, and a separate achievements callout appears
 * while that flag is on. Once the button is unlocked, Update picks between them each frame, and a
 * press clears the flag, hides the achievements callout and opens the Quest screen.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Manager;
using System.Collections.Generic;

public class GoalsButton : BottomHUDButton
{
    protected void Start()
    {
        // Set in Start, after every Awake, so it replaces the handler the HUD gives each non-Gacha
        // button in its own Awake.
        OnButtonPressed = OpenGoalsScreen;

        uiManager = GameManager.Instance.GetGtComponent<UIManager>();
    }

    protected override void Update()
    {
        base.Update();

        // The counter wins when the Quest flag is off and quests are active. The achievements
        // callout is only turned on here, in the middle branch, and is turned off only by a press.
        if (!isLocked && uiManager != null)
        {
            if (IsCalloutVisible())
            {
                ShowCallout();
            }
            else if (uiManager != null && uiManager.IsCalloutVisible("Quest"))
            {
                ShowRealCallout();
                HideCallout();
            }
            else
            {
                HideCallout();
            }
        }
    }

    /// <summary>
    /// Clearing the Quest flag before opening the screen means the next Update no longer selects
    /// the achievements callout.
    /// </summary>
    private void OpenGoalsScreen()
    {
        if (uiManager != null)
        {
            if(uiManager.IsCalloutVisible("Quest"))
            {
                if(achievementsCallout != null)
                {
                    achievementsCallout.SetActive(false);
                }
                else
                {
                    gtLogger.LogError("debug", "achievementsCallout is null on the GoalsButton on the BottomHUD. Please attach it in the inspector.");
                }
                

                uiManager.EnableCalloutVisibility("Quest", false);
            }            
            uiManager.OpenScreen("Quest");
            GoalNotification.NotifSuspended = false;
        }
        else
        {
            gtLogger.LogError("debug", "The uiManager was null when we tried to open the goals screen (GoalsButton.OpenGoalsScreen).");
        }
    }

    protected override void SetLockedState(bool isLocked)
    {
        base.SetLockedState(isLocked);
    }

    /// <summary>
    /// The text shows the active quest count, or "+" in the 10-plus font size once the count
    /// exceeds 9, so 4 quests read "4" and 10 read "+". Without calloutText or quest data, only the
    /// visibility is updated, and a locked button never reveals the callout.
    /// </summary>
    public override void ShowCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (calloutText)
        {
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
            if (questManager != null && questManager.Data != null)
            {

                List<ActiveQuest> quests = questManager.Data.GetActiveQuests();
                int numQuests = quests.Count;

                calloutText.fontSize = calloutFontSize1To9;

                string calloutString = string.Empty;
                if (numQuests > 9)
                {
                    calloutString = "+";
                    calloutText.fontSize = calloutFontSize10Plus;
                }
                else
                {
                    calloutString = numQuests.ToString();
                }

                calloutText.text = calloutString;
            }
        }

        if (!callout.activeSelf && !isLocked)
        {
            callout.SetActive(true);
        }
    }

    private void ShowRealCallout()
    {
        if(achievementsCallout == null)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (!achievementsCallout.activeSelf && !isLocked)
        {
            achievementsCallout.SetActive(true);
        }
    }

    public override void HideCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (callout.activeSelf)
        {
            callout.SetActive(false);
        }
    }

    private void HideRealCallout()
    {
        if (achievementsCallout == null)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        if (achievementsCallout.activeSelf)
        {
            achievementsCallout.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false while uiManager is unset, while the Quest flag is on, or when quest data is
    /// missing; otherwise it is true for at least one active quest.
    /// </summary>
    public override bool IsCalloutVisible()
    {
        //these next two if's are just to check if we are active quests and we think we are not supposed to show the callout.
        if (uiManager != null && !uiManager.IsCalloutVisible("Quest"))
        {
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();
            if (questManager != null && questManager.Data != null)
            {

                List<ActiveQuest> quests = questManager.Data.GetActiveQuests();
                int numQuests = quests.Count;

                return numQuests > 0;
            }
        }

        return false;
    }

    #region Inspector Variables
    /// <summary>
    /// Looked up in Start and null until then, which keeps Update's callout logic off.
    /// </summary>
    private UIManager uiManager = null;
    
    [SerializeField]
    private gtUIText calloutText = null;

    /// <summary>
    /// Separate callout driven by the UI manager's Quest flag rather than by quest counts.
    /// </summary>
    [SerializeField]
    private GameObject achievementsCallout = null;

    [SerializeField]
    private int calloutFontSize1To9 = 30;

    [SerializeField]
    private int calloutFontSize10Plus = 25;
    #endregion
}
