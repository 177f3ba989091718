using System.Linq;
using pellaNo.Manager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The shell from the start: the notification tray, the HUDs, the Options screen, travel buttons.</summary>
    public class ShellJobTests
    {
        [Fact]
        public void AStartedQuestShowsItsGoalInTheTrayAndItsCloseButtonTakesItAway()
        {
            using (var game = PlaySetup.InLocation())
            {
                var quests = game.Get<QuestManager>();
                quests.Data.StartQuest("Go Downtown");
                game.Run(5);
                var notice = UnityEngine.Object.FindObjectsOfType<GoalNotification>().Single();
                Assert.True(notice.gameObject.activeInHierarchy);
                Assert.Equal(game.Get<VariableTable>().FillInString(quests.Data.GetQuests().Find(q => q.questName == "Go Downtown").questGoals[0].goalName), notice.goalText.text);
                notice.CloseAndSuspendGoalNotif();
                game.Run(5);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<GoalNotification>());
                GoalNotification.NotifSuspended = false; // a static: the next test's game starts without it
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AfterTheTutorialTheNextStartShowsTheHudsWithTheFollowersAndTheGoalsButtonCountsTheActiveQuests()
        {
            using (var game = PlaySetup.InLocation())
            {
                Assert.False(game.Get<UIManager>().GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                game.Get<VariableTable>().SetValue("kk_tutorial_done", 1);   // the tutorial's last step
                game.Get<QuestManager>().Data.StartQuest("Go Downtown");
                game.Restart();
                game.Run(30);
                var ui = game.Get<UIManager>();
                Assert.True(ui.GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                var goals = ui.GetUIObjectComponent<BottomHUD>().GetComponentInChildren<GoalsButton>();
                Assert.False(goals.IsLocked);
                Assert.Equal("1", ((pellaNo.UI.gtUIText)PlaySetup.GetField(goals, "calloutText")).text);
                var followers = ui.GetUIObjectComponent<FollowersHUD>();
                Assert.True(followers.gameObject.activeInHierarchy);
                Assert.Equal(gtHelpers.FormatNumber((long)game.Get<FameManager>().GetPlayerFollowers()), followers.followersCountText.text);
                Assert.NotNull(ui.GetUIObjectComponent<ChatHUD>());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
