/*
 * Shows one quest row on the quest screen: the quest name, its goals, its overall progress and its
 * rewards. QuestScreenUI calls SetQuestItem with an ActiveQuest, and that call fills in the row
 * from pooled goal and reward items. SetQuestItem also decides whether the row shows a call-now
 * button, which happens for a delayed-project goal or a goal that waits for a new random project.
 * Update redraws the countdown in the name of a timed quest every frame, and it applies a
 * selection that SetQuestItem deferred. HandleButtonClicked first runs the selection callback,
 * then triggers the call-now action and closes the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using pellaNo.UI;
using pellaNo.Manager;

public class QuestItemUI : MonoBehaviour
{
    /// <summary>
    /// Assigned by SetQuestItem, and Update and SetSelected read it, so SetQuestItem has to run
    /// before the row is timed or selected.
    /// </summary>
    private ActiveQuest activeQuest;
    /// <summary>
    /// Stays null unless SetQuestItem matches one of the quest's delayed-project goals to an entry
    /// in QuestManager.DelayedProjects.
    /// </summary>
    private QuestManager.DelayedProject projectData;
    private gtObjectPooler goalObjectPool;
    private gtObjectPooler rewardObjectPool;
    private bool isSelected = false;
    private bool isTimed = false;

    /// <summary>
    /// Set when this quest is already the manager's current quest; the next Update clears it and
    /// calls SetSelected(true), so the animator, CurrentQuest and scene refresh happen there rather
    /// than during setup.
    /// </summary>
    private bool toBeSelected = false;
    public delegate void QuestItemDelegate(QuestItemUI item);

    public gtUIText QuestName;
    public gtImage ProgressBarFill;
    public GameObject GoalsContainer;
    public GoalItemUI GoalItemUIPrefab;
    public RewardUIItem RewardItemPrefab;

    public GameObject RewardsContainer;
    public gtUIText ProgressText;
    public gtButton CallNowButton;

    private QuestItemDelegate onSelectCallback;
    private QuestManager questManager;
    private QuestScreenUI questScreen;
    private VariableTable varTable;
    /// <summary>
    /// These are reset on every SetQuestItem call and pick what HandleButtonClicked does; the
    /// delayed-project branch is checked first there.
    /// </summary>
    private bool isDelayProjQuest = false;
    private bool isWaitForRandomQuest = false;

    /// <summary>
    /// These read through projectData, so they are only used after isDelayProjQuest has been set,
    /// which happens only once projectData was found.
    /// </summary>
    private bool seenOnce { get { return projectData.shownAtLeastOnce; } }
    private uint nextCallTime { get { return projectData.nextCallTime; } }
    private string projId { get { return projectData.delayedProjectId; } }

    public void Awake()
    {
        // One pool each for goal rows and reward icons, built from the prefabs assigned in the
        // inspector.
        goalObjectPool = new gtObjectPooler(1, GoalItemUIPrefab.gameObject, true, true);
        rewardObjectPool = new gtObjectPooler(1, RewardItemPrefab.gameObject, true, true);

        questManager = GameManager.Instance.GetGtComponent<QuestManager>();

        varTable = GameManager.Instance.GetGtComponent<VariableTable>();

        if (CallNowButton != null)
        {
            CallNowButton.gameObject.SetActive(false);
        }
    }

    public void Update()
    {
        if (toBeSelected)
        {
            toBeSelected = false;
            SetSelected(true);
        }

        // isTimed is true only when the linked quest has a failTime above zero, and SetQuestItem
        // sets it.
        if (isTimed)
        {
            uint failSeconds = 0;
            // With absoluteTime, failTime is a deadline in epoch seconds; otherwise it is an
            // offset from the quest's startTime. For example, startTime 1000, failTime 300 and now
            // 1100 give 200 seconds left.
            if (activeQuest.linkedQuest.absoluteTime)
            {
                failSeconds = (uint)activeQuest.linkedQuest.failTime - pellaNo.gtTime.SecondsSince1970();
            }
            else
            {
                failSeconds = (uint)activeQuest.startTime + (uint)activeQuest.linkedQuest.failTime - pellaNo.gtTime.SecondsSince1970();
            }

            // After the deadline the unsigned subtraction wraps around. For example, a deadline of
            // 100 with now at 105 gives 4294967291, which reads as -5 once cast to int, so the
            // clock shows zero.
            if ((int)failSeconds < 0)
            {
                failSeconds = 0;
            }

            QuestName.SetText(varTable.FillInString(activeQuest.linkedQuest.questName) + " ( " + gtHelpers.SecondsAsClockString(failSeconds) + " )");
        }
    }

    public void SetQuestItem(ActiveQuest quest, QuestScreenUI questUI)
    {
        activeQuest = quest;
        questScreen = questUI;
        projectData = null;
        isDelayProjQuest = false;
        isWaitForRandomQuest = false;
        if (CallNowButton != null)
        {
            CallNowButton.gameObject.SetActive(false);
        }

        // This compares references, so it only matches when the manager holds this exact
        // ActiveQuest instance.
        if (object.ReferenceEquals(GameManager.Instance.GetGtComponent<QuestManager>().CurrentQuest, quest))
        {
            toBeSelected = true;
        }

        // Hides every goal and reward child left from an earlier call; only the items set up below
        // are activated again.
        for (int i = 0; i < GoalsContainer.transform.childCount; i++)
        {
            GoalsContainer.transform.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < RewardsContainer.transform.childCount; i++)
        {
            RewardsContainer.transform.GetChild(i).gameObject.SetActive(false);
        }

        QuestName.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(activeQuest.linkedQuest.questName));

        int itemsComplete = 0;
        int goalsCompleteCount = 0;
        int totalGoalCount = 0;
        isTimed = activeQuest.linkedQuest.failTime > 0;

        for (int i = 0; i < activeQuest.activeGoals.Count; i++)
        {
            GameObject goalItem = goalObjectPool.GetPooledObject();
            if (goalItem != null)
            {
                GoalItemUI goalUI = goalItem.GetComponent<GoalItemUI>();
                goalUI.SetGoalItem(activeQuest.activeGoals[i]);
                goalItem.SetActive(true);
                goalItem.transform.SetParent(GoalsContainer.transform);
                goalItem.transform.localScale = Vector3.one;
            }

            // Progress adds up counts across all goals, not finished goals. Goals at 2 of 5 and 1
            // of 1 give 3/6 and a bar at 0.5.
            goalsCompleteCount += activeQuest.activeGoals[i].progressCount;
            totalGoalCount += (int)activeQuest.activeGoals[i].linkedGoal.timesToComplete;

            if (activeQuest.activeGoals[i].currentStatus == GoalStatus.Complete)
            {
                itemsComplete++;
            }
            else if (activeQuest.activeGoals[i].linkedGoal.goalCategory == "delayed_project")
            {
                // The project lookup runs only while the quest's last goal is still Incomplete.
                // Complete goals never reach this branch because of the else-if above.
                if (activeQuest.activeGoals[activeQuest.activeGoals.Count - 1].currentStatus == GoalStatus.Incomplete)
                {
                    var projects = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;
                    for (int delProjId = 0; delProjId < projects.Count; delProjId++)
                    {
                        // The project is matched by comparing its id with the goal's first
                        // hashData entry; the first match wins.
                        if (projects[delProjId].delayedProjectId == activeQuest.activeGoals[i].linkedGoal.hashData[0])
                        {
                            projectData = projects[delProjId];
                            break;
                        }
                    }

                    // A found project marks the row as a delayed project, but the button shows
                    // only when nextCallTime is above zero.
                    if ((projectData != null) && nextCallTime > 0)
                    {
                        isDelayProjQuest = true;
                        CallNowButton.gameObject.SetActive(true);
                    }
                    else if (projectData != null)
                    {
                        isDelayProjQuest = true;
                        CallNowButton.gameObject.SetActive(false);
                    }
                }
            }
            else if (activeQuest.activeGoals[i].linkedGoal.goalName == "waiting_for_new_random_project")
            {
                isWaitForRandomQuest = true;
                CallNowButton.gameObject.SetActive(true);
            }
        }

        ProgressBarFill.fillAmount = (float)goalsCompleteCount / (float)totalGoalCount;
        ProgressText.SetText(goalsCompleteCount.ToString() + "/" + totalGoalCount.ToString());

        List<QuestRewardData> questRewards = activeQuest.linkedQuest.successOutcome.outcomeRewards;

        for (int i = 0; i < questRewards.Count; i++)
        {
            GameObject rewardItem = rewardObjectPool.GetPooledObject();
            if (rewardItem != null)
            {
                RewardUIItem rewardUI = rewardItem.GetComponent<RewardUIItem>();
                if (rewardUI != null && questRewards[i] != null)
                {
                    var rewardId = questRewards[i].rewardId;
                    var amount = questRewards[i].rewardAmount;
                    rewardUI.SetRewardIcon(rewardId);
                    if (rewardId == "promoEvent")
                    {
                        // The promo amount is raised by the player's currency bonus, and the int
                        // cast drops fractions. For example, 100 with a bonus of 0.25 becomes 125,
                        // and 10 with 0.15 becomes 11.
                        amount += (int)(amount * GameManager.Instance.GetGtComponent<ProjectManager>().GetPlayerCurrencyBonus());
                    }
                    rewardUI.RewardText = String.Format("+{0}", amount);
                }
                rewardItem.SetActive(true);
                rewardItem.transform.SetParent(RewardsContainer.transform);
                rewardItem.transform.localScale = Vector3.one;
            }
        }
    }

    public void SetSelected(bool selected)
    {
        isSelected = selected;
        GetComponent<Animator>().SetBool("IsSelected", selected);

        if (isSelected)
        {
            // Selecting a row makes its quest the current quest and then refreshes every entrance
            // in the scene.
            QuestManager.Instance.CurrentQuest = activeQuest;
            GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
        }
    }

    public void SetOnSelectCallback(QuestItemDelegate callback)
    {
        this.onSelectCallback = callback;
    }

    /// <summary>
    /// The selection callback runs before the action, so QuestScreenUI updates selection across all
    /// rows even when the screen is closed right after.
    /// </summary>
    public void HandleButtonClicked()
    {
        if (onSelectCallback != null)
        {
            onSelectCallback(this);
        }

        if (questScreen != null)
        {
            if (isDelayProjQuest)
            {
                uint timeDiff = nextCallTime - pellaNo.gtTime.SecondsSince1970();
                if (timeDiff > 0)
                {
                    questManager.TriggerProjectDelayCallNow(projId);
                    questScreen.OnBackButton();
                }
            }
            else if (isWaitForRandomQuest)
            {
                GameManager.Instance.GetGtComponent<ProjectManager>().CheckForRandomProject(true, true);
                questScreen.OnBackButton();
            }
        }
    }
}
