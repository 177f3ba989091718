/*
 * Shows one quest goal as a tray notification and keeps its text current. Initialize stores the
 * quest and goal and sorts the goal by its goalName into one of four modes: waiting for a random
 * project, waiting for a delayed project, timed, or plain. It records the mode in private flags,
 * which Update reads every frame to refresh countdowns and to hide the text-now button once a
 * delay has run out. Goal-complete notifications also play a fanfare and close themselves when it
 * ends. Closing always goes through NotificationTray.RemoveItems, and the static NotifSuspended
 * flag is shared by every instance.
 */
using pellaNo;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;

public class GoalNotification : MonoBehaviour
{
    /// <summary>
    /// Project id whose nextCallTime drives the delayed countdown in Update; set from hashData[1]
    /// in UpdateCurrentGoalDisplay.
    /// </summary>
    private string delayedId = string.Empty;

    /// <summary>
    /// Set for waiting_for_new_random_project goals; Update clears it once the player's next offer
    /// time has passed, which stops refreshing that text.
    /// </summary>
    private bool isWaitForRandomQuest = false;

    /// <summary>
    /// Set only when a delayed goal has a second hashData item; Update clears it when the countdown
    /// reaches zero.
    /// </summary>
    private bool isWaitForDelayed = false;

    //Flag to set if this is a timed quest of some kind (either task or goal) to show the time remaining on this notification.
    private bool isTimed = false;

    //Flag to set if this is a complete goal notification 
    private bool isGoalComplete = false;

    /// <summary>
    /// Turns true only after the animator reports the fanfare state; until then Play is issued
    /// again every frame.
    /// </summary>
    private bool isAnimPlaying = false;

    /// <summary>
    /// Set by CloseNotification so the fanfare check stops and cannot request removal again while
    /// the tray removes this object.
    /// </summary>
    private bool isClosing = false;

    /// <summary>
    /// Static, so one press of the x button affects every GoalNotification; nothing in this class
    /// reads or clears it.
    /// </summary>
    public static bool NotifSuspended = false;

    public gtUIText goalText;

    public Animator fanfareAnimator;

    public gtUIText timerText;

    public gtButton textNowButton;

    public ActiveQuest Quest { get; private set; }

    public ActiveGoal Goal { get; private set; }

    // Special Delay Project Quest Vars
    private bool isDelayProjQuest = false;

    /// <summary>
    /// Delayed project matched in Initialize; stays null unless the goal waits for a delayed
    /// project, the quest's first active goal is NotStarted and a matching project exists.
    /// </summary>
    private QuestManager.DelayedProject projectData;

    /// <summary>
    /// Seconds until projectData.nextCallTime, clamped so the unsigned subtraction cannot wrap:
    /// nextCallTime 1000 and now 940 give 60, while now 1200 gives 0 rather than a huge value. It
    /// is 0 when no project is matched.
    /// </summary>
    private uint TimeDiff
    {
        get
        {
            if (this.projectData != null)
            {
                uint now = gtTime.SecondsSince1970(false);
                return this.projectData.nextCallTime > now ? this.projectData.nextCallTime - now : (uint)(0);
            }
            return (uint)(0);
        }
    }

    /// <summary>
    /// Returns false and leaves all state unchanged if the quest, the goal or its linkedGoal is
    /// null; otherwise sets up the mode and text and returns true.
    /// </summary>
    public bool Initialize(ActiveQuest quest, ActiveGoal goal, bool isGoalComplete = false)
    {
        if (quest == null || goal == null || goal.linkedGoal == null)
        {
            return false;
        }

        Quest = quest;
        Goal = goal;

        // Goal Complete Check
        this.isGoalComplete = isGoalComplete;

        // The project is matched on an exact id or on hashData[0] ending with the project id, so
        // an invented hashData[0] of "abc_p1" would match project "p1"; the first match wins.
        if (goal.linkedGoal.goalName == "waiting_for_delayed_project")
        {
            if (Quest.activeGoals[0].currentStatus == GoalStatus.NotStarted)
            {

                var delayedProjects = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;

                for (int i = 0; i < delayedProjects.Count; i++)
                {
                    if (delayedProjects[i].delayedProjectId == goal.linkedGoal.hashData[0] || goal.linkedGoal.hashData[0].EndsWith(delayedProjects[i].delayedProjectId))
                    {
                        this.projectData = delayedProjects[i];
                        break;
                    }
                }

                // Both branches mark this as a delayed-project quest, but the text-now button is
                // shown only while time remains to skip. With no match, neither the flag nor the
                // button changes.
                if (this.projectData != null && this.TimeDiff > 0)
                {
                    this.isDelayProjQuest = true;

                    if (this.textNowButton != null)
                    {
                        this.textNowButton.gameObject.SetActive(true);
                    }
                }
                else if (this.projectData != null)
                {
                    this.isDelayProjQuest = true;

                    if (this.textNowButton != null)
                    {
                        this.textNowButton.gameObject.SetActive(false);
                    }
                }
            }
        }
        else if (goal.linkedGoal.goalName == "waiting_for_new_random_project")
        {
            if (this.textNowButton != null)
            {
                this.textNowButton.gameObject.SetActive(true);
            }
        }
        // Runs after the checks above because it reads Quest and sets the mode flags that Update
        // depends on.
        UpdateCurrentGoalDisplay(Goal);
        return true;
    }

    /// <summary>
    /// Function called via the x button on the notification.  Closes AND stops auto opening of any further goal notifications (until app is closed).
    /// </summary>
    public void CloseAndSuspendGoalNotif()
    {
        NotifSuspended = true;
        CloseNotification();
    }

    public void CloseNotification()
    {
        this.isClosing = true;
        // The type name must match the one the tray item was added under, and the predicate limits
        // removal to this notification's own gameObject.
        string typeName = this.isGoalComplete ? "goal_complete" : "goal";

        GameManager.Instance.GetGtComponent<NotificationTray>().RemoveItems(typeName, (goalNotif) => goalNotif == this.gameObject);
    }

    public void TextNowClicked()
    {
        // TimeDiff is above 0 only for a matched delayed project whose call is still in the
        // future, so only then is the call triggered early and the notification closed. Otherwise
        // it asks ProjectManager for a random project and stays open.
        if (this.TimeDiff > 0)
        {
            GameManager.Instance.GetGtComponent<QuestManager>().TriggerProjectDelayCallNow(this.projectData.delayedProjectId);
            this.CloseNotification();
        }
        else
        {
            GameManager.Instance.GetGtComponent<ProjectManager>().CheckForRandomProject(true, true);
        }
    }

    public void OnClicked()
    {
        // Logs a handled exception instead of throwing, then does nothing.
        if (Goal == null || Goal.linkedGoal == null)
        {
            gtCrittercism.LogHandledException("Entered GoalNotification.OnClicked with a null Goal or Goal.linkedgoal.");
            return;
        }

        //If there is a goal location, then pan the camera to that scene.
        if (!string.IsNullOrEmpty(Goal.linkedGoal.goalLocation))
        {
            // Pans to the first non-null navigation button flagged ClosestNode, keeping the
            // camera's y and z so only x changes. The goalLocation text only gates this branch and
            // plays no part in choosing the button. If no button qualifies, nothing happens.
            SceneCamera cam = Camera.main.GetComponent<SceneCamera>();
            SceneManager sceneManager = GameManager.Instance.GetGtComponent<SceneManager>();

            if (cam != null && sceneManager != null && sceneManager.NavigationButtonsInScene != null)
            {
                foreach (NavigationButton b in sceneManager.NavigationButtonsInScene)
                {
                    if (b == null)
                    {
                        continue;
                    }

                    if (b.ClosestNode)
                    {
                        //Pan the camera to the destination.
                        cam.PanCameraTo(new Vector3(b.transform.position.x, cam.transform.position.y, cam.transform.position.z), 0.5f, null);
                        return;
                    }
                }
            }
        }
        else if (Goal.linkedGoal.goalName == "waiting_for_delayed_project" || Goal.linkedGoal.goalName == "waiting_for_new_random_project")
        {
            // Wait goals without a location open the Quest screen instead of moving the camera.
            GameManager.Instance.GetGtComponent<UIManager>().OpenScreen("Quest", null, string.Empty);
        }
    }

    public void Update()
    {

        // The fanfare check runs every frame before the text updates. After it, at most one of the
        // three timer branches runs, in this priority order: random wait, delayed wait, timed.
        this.UpdateGoalCompleteAnimation();

        //Handle updating any timer if this is a timed quest or goal.
        if (this.isWaitForRandomQuest && this.goalText != null)
        {
            Player local_player = gtGameManager.Instance.GetGtComponent<Player>();

            if (local_player != null)
            {
                // Once the offer time has passed, the flag is cleared and the text stays fixed at
                // zero.
                if (local_player.NextOfferTime > gtTime.SecondsSince1970())
                {
                    goalText.SetText("Wait " + gtHelpers.SecondsAsDurationString(local_player.NextOfferTime - gtTime.SecondsSince1970()) + " for Perry's text");
                }
                else
                {
                    this.isWaitForRandomQuest = false;
                    goalText.SetText("Wait 0s for Perry's text");
                }
            }
        }
        else if (this.isWaitForDelayed && this.goalText != null && this.timerText != null)
        {
            string s = "Wait for text from Perry ";
            uint t = 0;
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

            if (questManager != null)
            {
                var projects = questManager.DelayedProjects;

                if (projects != null)
                {
                    for (int x = 0; x < projects.Count; x++)
                    {
                        // If delayedId matches no project, t stays 0, so on the same frame the
                        // timer shows "(available soon)" and the countdown stops.
                        if (projects[x] != null && this.delayedId == projects[x].delayedProjectId)
                        {
                            t = projects[x].nextCallTime;
                            break;
                        }
                    }
                    // Comparing before subtracting keeps the unsigned difference from wrapping.
                    if (t > gtTime.SecondsSince1970())
                    {
                        this.timerText.text = gtHelpers.SecondsAsDurationString(t - gtTime.SecondsSince1970());
                    }
                    else
                    {
                        this.isWaitForDelayed = false;
                        this.timerText.text = "(available soon)";
                    }

                    this.goalText.SetText(s);
                }
            }
        }
        else if (this.isTimed && this.goalText != null && this.timerText != null && this.Goal != null && this.Goal.linkedGoal != null)
        {
            VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();
            QuestManager questManager = GameManager.Instance.GetGtComponent<QuestManager>();

            if (table != null && questManager != null && questManager.Data != null)
            {
                string text = table.FillInString(this.Goal.linkedGoal.goalName);
                if (this.Goal.linkedGoal.timesToComplete > 1)
                {
                    text += string.Format(" ({0}/{1})", this.Goal.progressCount, this.Goal.linkedGoal.timesToComplete);
                }

                //Set the clock time text.
                uint timeLeft = questManager.Data.GetQuestTimeRemaining(this.Quest);
                // Both 0 and uint.MaxValue count as no timer. Clearing isTimed stops later
                // refreshes and leaves the last clock text on screen.
                if (timeLeft != 0 && timeLeft != uint.MaxValue)
                {
                    timerText.text = gtHelpers.SecondsAsClockString(timeLeft);
                }
                else
                {
                    this.isTimed = false;
                }

                goalText.SetText(text);
            }
        }

        if (this.isDelayProjQuest)
        {
            // TimeDiff is unsigned, so this is true only at exactly 0. The activeSelf check avoids
            // calling SetActive on every frame once the button is hidden.
            if (this.TimeDiff <= 0)
            {
                if (this.textNowButton != null)
                {
                    if (this.textNowButton.gameObject.activeSelf)
                    {
                        this.textNowButton.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads layer 0's state before calling Play, so isAnimPlaying becomes true only on a later
    /// frame, once the animator reports the fanfare state. After that, the first frame in which
    /// layer 0 is in any other state closes the notification.
    /// </summary>
    private void UpdateGoalCompleteAnimation()
    {
        if (!this.isGoalComplete || this.isClosing || this.fanfareAnimator == null)
        {
            return;
        }

        string animUpdate = "fanfare";

        AnimatorStateInfo currentAnimatorStateInfo = this.fanfareAnimator.GetCurrentAnimatorStateInfo(0);

        if (!this.isAnimPlaying)
        {
            this.fanfareAnimator.Play(animUpdate);

            if (currentAnimatorStateInfo.shortNameHash == Animator.StringToHash(animUpdate))
            {
                this.isAnimPlaying = true;
            }
        }
        else
        {
            if (currentAnimatorStateInfo.shortNameHash != Animator.StringToHash(animUpdate))
            {
                // Animator just finished, close notif
                CloseNotification();
            }
        }
    }

    /// <summary>
    /// Chooses the mode flags and sets the initial text. Timed goals leave the text to Update, and
    /// random waits rely on Update for all their text.
    /// </summary>
    private void UpdateCurrentGoalDisplay(ActiveGoal goal)
    {
        VariableTable table = GameManager.Instance.GetGtComponent<VariableTable>();

        if (goal != null && goal.linkedGoal != null && goal.linkedGoal.goalName == "waiting_for_new_random_project")
        {
            this.isWaitForRandomQuest = true;
        }
        else if (goal != null && goal.linkedGoal != null && goal.linkedGoal.goalName == "waiting_for_delayed_project")
        {
            // A completed delayed goal shows a fixed prompt with no countdown.
            if (goal.currentStatus == GoalStatus.Complete)
            {
                this.goalText.SetText("Wait for text from Perry");
            }
            else
            {
                // The project id is read from hashData[1]; without it the goal logs an error and
                // falls back to showing its filled-in name.
                if (goal.linkedGoal.hashData.Count < 2)
                {
                    gtLogger.LogError("quests", "For some reason delayed quest goal was missing a second hashdata item for the projectname.");
                    this.goalText.SetText(table.FillInString(goal.linkedGoal.goalName));
                }
                else
                {
                    this.isWaitForDelayed = true;
                    this.delayedId = goal.linkedGoal.hashData[1];
                }
            }
        }

        //Check for timers only if this isn't a waitforproject goal.
        else if (goal != null && goal.linkedGoal != null)
        {
            this.isWaitForRandomQuest = false;

            // Timed goals get their name and clock from Update on the next frame. Untimed goals
            // get their text once, here: with timesToComplete 3 and progressCount 1 the text reads
            // "Name (1/3)".
            uint timeRemaining = GameManager.Instance.GetGtComponent<QuestManager>().Data.GetQuestTimeRemaining(Quest);

            //If this is a timed quest or goal, set that flag for start of Update calls.
            if (timeRemaining != 0 && timeRemaining != uint.MaxValue)
            {
                this.isTimed = true;
            }
            else
            {
                string text = table.FillInString(goal.linkedGoal.goalName);

                if (goal.linkedGoal.timesToComplete > 1)
                {
                    text += string.Format(" ({0}/{1})", goal.progressCount, goal.linkedGoal.timesToComplete);
                }

                goalText.SetText(text);
            }
        }

        //Show the timer only for timed or delayed goals.
        this.timerText.gameObject.SetActive(this.isTimed || this.isWaitForDelayed);
    }
}
