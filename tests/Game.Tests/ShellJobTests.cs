/*
 * Checks that the game's shell reacts to play the way a player sees it: the goal tray, the
 * new-contact, customization and selfie notices, the HUDs after the first quest, and the autosave
 * while the network is off. Each test starts its own game through the PlaySetup helpers, which it
 * disposes at the end, presses UI handlers by their method names, runs frames so the game can
 * answer, and then asserts on the objects it finds. Each test also checks game.Exceptions, so an
 * exception the game logged counts as a failure even when every other assertion holds.
 */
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
                // Single throws when the tray holds no notice or more than one, so exactly one
                // goal notice must be showing.
                var notice = UnityEngine.Object.FindObjectsOfType<GoalNotification>().Single();
                Assert.True(notice.gameObject.activeInHierarchy);
                // The quest data's goal name may hold variables, so it goes through FillInString
                // before it is compared with the tray's text.
                Assert.Equal(game.Get<VariableTable>().FillInString(quests.Data.GetQuests().Find(q => q.questName == "Go Downtown").questGoals[0].goalName), notice.goalText.text);
                // Its goal's place makes the exit's travel button (to downtown) the one its tap pans the camera to.
                Assert.True(PlayTravel.NavButton(game, "exit_marker").ClosestNode);
                // The tap comes first and the close button second, as a player would use them; the
                // tray must be empty after the close.
                game.Press(notice, "OnClicked");
                game.Press(notice, "CloseAndSuspendGoalNotif");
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
                // The lambda assigns the notice as it polls, so once Until returns true the
                // variable holds the PopIn that was found.
                Assert.True(GroupRun.Until(game, () => (notice = UnityEngine.Object.FindObjectOfType<PopIn>()) != null));
                game.Press(notice, "OnClicked");
                game.Run(10);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ContactsScreen>());
                Assert.Equal(0, game.Exceptions);
            }
        }

        /// <summary>Waits for the tray's plain notice of that kind and taps it.</summary>
        static void TapNotice(GameSession game, string kind)
        {
            PopIn notice = null;
            // Only a notice whose object name starts with the given kind is taken, so other
            // notices that are in the tray at the same time are passed over.
            Assert.True(GroupRun.Until(game, () => (notice = UnityEngine.Object.FindObjectsOfType<PopIn>().FirstOrDefault(p => p.name.StartsWith(kind))) != null));
            game.Press(notice, "OnClicked");
            game.Run(30);
        }

        [Fact]
        public void TheNewCustomizationAndNewSelfieNoticesComeByPlayAndOpenTheirScreens()
        {
            // The clock is set before the game so that timed content runs; the inner using
            // disposes the game first, and the clock is put back after that.
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.PastTutorial())
            {
                // The next quest's success (the flight to Paris) gives a dress.
                TasksSetup.TravelBy(game, "airport_marker");
                game.Run(150);
                game.Press<GoalCompletePopup>("HandleButtonPressed");
                TapNotice(game, "new_customization");
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<CustScreen>());
                BackKeyManager.Instance.OnBackKey();
                game.Run(60);

                // The second gift box gives its sticker sheet (the first its cash); the notice comes as the gacha closes.
                game.Get<Player>().Data.IncrementValue("gems", 2 * game.Get<GachaManager>().Data.Giftboxes["shop_box"].OpenCost);
                for (int i = 0; i < 2; i++)
                {
                    game.Press(ShopSetup.GachaCard(game), "OnBuyButton");
                    game.Run(2);
                    game.Press<Alert>("HandlePositiveButtonPressed");
                    game.Run(10);
                    // Picks the fifth of the gift select screen's gifts, the same one the gacha
                    // test picks.
                    game.Press(UnityEngine.Object.FindObjectOfType<GiftSelectScreen>().GetComponentsInChildren<GiftItemOpen>()[4], "OnPressed");
                    game.Run(10);
                    CustomizeWardrobeTests.PressOk(game);
                    game.Run(90);
                    BackKeyManager.Instance.OnBackKey();
                    game.Run(30);
                }
                // This back key closes the gacha, which is when the selfie notice arrives.
                BackKeyManager.Instance.OnBackKey();
                TapNotice(game, "new_selfie");
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SelfieCustScreen>());
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ReturningToTheGameWithTheNetworkOffKeepsTheAutosaveGoing()
        {
            using (var game = PlaySetup.InLocation())
            {
                // The network is turned off before the focus changes, so every return to the game
                // happens offline.
                game.Manager.disableNetwork = true;
                for (int i = 0; i < 3; i++)   // the player leaves and returns, a few sessions in
                {
                    // Each focus loss followed by a gain counts as leaving and coming back, which
                    // is what the Sessions count checks.
                    FrameDriver.Focus(false);
                    FrameDriver.Focus(true);
                }
                Assert.True(game.Manager.Sessions >= 2);
                game.PlayPastAutosave();
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ANewPlayersFirstQuestEndsTheTutorialShowingTheHudsAtOnce()
        {
            using (var game = PlaySetup.InLocation())
            {
                var ui = game.Get<UIManager>();
                // Before the first quest the tutorial keeps the bottom HUD hidden.
                Assert.False(ui.GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                PlaySetup.PlayFirstQuest(game);
                game.Run(2);
                Assert.Equal("downtown", game.Scene);
                Assert.True(GameManager.Instance.IsTutorialDone);
                Assert.True(ui.GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                Assert.False(ui.GetUIObjectComponent<BottomHUD>().GetComponentInChildren<GoalsButton>().IsLocked);
                var followers = ui.GetUIObjectComponent<FollowersHUD>();
                Assert.True(followers.gameObject.activeInHierarchy);
                // The follower count is cast to long and formatted the way the HUD formats it
                // before the text is compared.
                Assert.Equal(gtHelpers.FormatNumber((long)game.Get<FameManager>().GetPlayerFollowers()), followers.followersCountText.text);
                Assert.Equal(0, game.Exceptions);

                // After the restart the HUDs must show again without any further play, so the
                // tutorial's end has to be saved.
                game.Restart();
                game.Run(30);
                Assert.True(game.Get<UIManager>().GetUIObjectComponent<BottomHUD>().gameObject.activeInHierarchy);
                Assert.NotNull(game.Get<UIManager>().GetUIObjectComponent<ChatHUD>());
            }
        }
    }
}
