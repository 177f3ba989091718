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
                QuestsProjects.TalkToAgent(game);   // the agent's chat starts the first quest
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
        public void TappingTheNewContactNoticeOpensTheContactsScreen()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                PeopleSetup.MeetPasserBy(game, 1);
                PopIn notice = null;
                Assert.True(GroupRun.Until(game, () => (notice = UnityEngine.Object.FindObjectOfType<PopIn>()) != null));
                notice.OnClicked();
                game.Run(10);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ContactsScreen>());
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ANewPlayersFirstQuestEndsTheTutorialShowingTheHudsAtOnce()
        {
            using (var game = PlaySetup.InLocation())
            {
                var ui = game.Get<UIManager>();
                Assert.False(ui.GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                PlaySetup.PlayFirstQuest(game);
                game.Run(2);
                Assert.Equal("downtown", game.Scene);
                Assert.True(GameManager.Instance.IsTutorialDone);
                Assert.True(ui.GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                Assert.False(ui.GetUIObjectComponent<BottomHUD>().GetComponentInChildren<GoalsButton>().IsLocked);
                var followers = ui.GetUIObjectComponent<FollowersHUD>();
                Assert.True(followers.gameObject.activeInHierarchy);
                Assert.Equal(gtHelpers.FormatNumber((long)game.Get<FameManager>().GetPlayerFollowers()), followers.followersCountText.text);
                Assert.Equal(0, game.Exceptions);

                game.Restart();
                game.Run(30);
                Assert.True(game.Get<UIManager>().GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                Assert.NotNull(game.Get<UIManager>().GetUIObjectComponent<ChatHUD>());
            }
        }
    }
}
