using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Projects: started from the agent's chat, its task done in its scene, completed at its role's target.</summary>
    public class QuestsProjects
    {
        const string Plain = "project_plain_shoot";

        /// <summary>The name the player types when the agent's chat asks for it.</summary>
        public const string Name = "Ana";

        /// <summary>The name popup's title, the second parameter of the agent's chat's launch_keyboard event.</summary>
        const string NameTitle = "What's Your Name?";

        /// <summary>
        /// Taps the home agent's bubble and its options in turn (by default "Any work for me?"), as the player does, and
        /// types the player's name in the name popup that follows.
        /// </summary>
        public static void TalkToAgent(GameSession game, params int[] answers)
        {
            ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, "_chat1_marker"));
            ChatSetup.TapBubble(window);
            foreach (int answer in answers.Length > 0 ? answers : new[] { 2 })
                ChatSetup.Pick(game, ChatSetup.Options(window)[answer]);
            // The popup's text field has opened the device keyboard: the name typed, then its done key.
            game.Run(5);
            var popup = UnityEngine.Object.FindObjectOfType<KeyboardPopup>();
            Assert.Equal(NameTitle, ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "headerText")).text);
            var field = popup.GetComponentInChildren<SelectableKeyboardText>();
            var keyboard = (TouchScreenKeyboard)PlaySetup.GetField(field, "keyboard");
            keyboard.text = Name;
            game.Run(1);
            keyboard.status = TouchScreenKeyboard.Status.Done;
            keyboard.active = false;
            game.Run(10);
            Assert.Null(UnityEngine.Object.FindObjectOfType<KeyboardPopup>());
        }

        [Fact]
        public void TheAgentsOtherAnswersLeadOnToTheFirstQuestAndProjectToo()
        {
            // "Let's go!"; "Tell me more." then "Got it."
            foreach (int[] answers in new[] { new[] { 0 }, new[] { 1, 0 } })
                using (var game = PlaySetup.InLocation())
                {
                    TalkToAgent(game, answers);
                    Assert.Equal((int)gtProjectManager.ProjectVariable.InProgress, game.Get<VariableTable>().GetValue(Plain));
                    TasksSetup.TravelBy(game, "exit_marker");
                    Assert.NotNull(UnityEngine.Object.FindObjectOfType<GoalCompletePopup>());
                }
        }

        [Fact]
        public void AProjectStartedFromAChatIsDoneByItsTaskAndItsCompletePopupPaysThePlayer()
        {
            using (var game = PlaySetup.InLocation())
            {
                int exceptions = game.Exceptions;
                var projects = game.Get<ProjectManager>();
                var vars = game.Get<VariableTable>();
                var data = game.Get<Player>().Data;
                TalkToAgent(game);
                var instance = Assert.Single(projects.ProjectInstances);
                Assert.Equal((int)gtProjectManager.ProjectVariable.InProgress, vars.GetValue(Plain));

                TasksSetup.TravelBy(game, "exit_marker");
                Assert.Equal(projects.GetProjectDefinition(Plain).ProjectScenes[0].SceneName, game.Scene);
                Assert.Same(instance, projects.CurrentActiveProject);
                data.Energy = 10;
                TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("shoot_task_marker"));
                TasksSetup.CollectDrops(game);
                Assert.Equal(instance.ProjectRole.TargetPerformance, instance.Progress);
                Assert.Empty(projects.ProjectInstances);
                Assert.Equal((int)gtProjectManager.ProjectVariable.Completed, vars.GetValue(Plain));

                // The complete popup, its title and text those of five stars (the role's target reached); its button pays
                // the role's rewards once the scene has come in again.
                var popup = UnityEngine.Object.FindObjectOfType<ProjectNoPostPopup>();
                Assert.NotNull(popup);
                string title = ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "title")).text, text = ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "message")).text;
                Assert.NotEmpty(title);
                Assert.NotEmpty(text);
                Assert.Equal(GroupMoreCreate.ListItem(game, "project_complete_nopost_header:five_star"), title);
                Assert.Equal(GroupMoreCreate.ListItem(game, "project_complete_nopost_body:five_star"), text);
                int cash = data.GetValue("cash");
                game.Press(popup, "HandleButtonPressed");
                game.Run(60);
                TasksSetup.CollectDrops(game);
                int paid = data.GetValue("cash") - cash;
                var reward = instance.ProjectRole.ProjectRewards.Find(r => r.Name == "cash");
                Assert.InRange(paid, (int)reward.Min, (int)reward.Max);
                Assert.Equal(exceptions, game.Exceptions);

                game.Restart();
                Assert.Equal((int)gtProjectManager.ProjectVariable.Completed, game.Get<VariableTable>().GetValue(Plain));
                Assert.Equal(cash + paid, game.Get<Player>().Data.GetValue("cash"));
            }
        }

        [Fact]
        public void AnUnknownProjectRefusesToStartAndNoOfferIsMadeWithoutThreeProjectsToOffer()
        {
            using (var game = PlaySetup.InLocation())
            {
                var projects = game.Get<ProjectManager>();
                var vars = game.Get<VariableTable>();
                Assert.Null(projects.StartProject("no_such_project"));
                Assert.Empty(projects.ProjectInstances);

                vars.SetValue("player_manager", 1);
                projects.CheckForRandomProject(true);
                Assert.Equal(0, vars.GetValue("player_manager"));
                Assert.False(game.Get<QuestManager>().HasCallChat);
                Assert.Null(game.Get<Player>().AssignedRandomProject);
            }
        }
    }

    /// <summary>Quests and goals: a quest started as a chat's TODO event does, its goal met by the event it waits for.</summary>
    public class QuestsGoals
    {
        const string Quest = "Go Downtown";

        /// <summary>The quest that the first quest's success starts.</summary>
        const string Next = "Fly to Paris";

        /// <summary>The airport's fare from that place.</summary>
        static int Fare(GameSession game, string from)
        {
            return game.Get<SceneManager>().GetLocationDataFromLocationId(from).LocationMarkersList["airport_marker"][0].softCost;
        }

        /// <summary>Presses the airport's travel button and lets the flight's scene play to its end.</summary>
        static void Fly(GameSession game)
        {
            TasksSetup.TravelBy(game, "airport_marker");
            game.Run(120);
        }

        [Fact]
        public void TheQuestAfterTheTutorialShowsOnTheQuestScreenAndItsGoalMetByPlayPaysOnceThroughItsPopup()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                var quests = game.Get<QuestManager>();
                var data = game.Get<Player>().Data;
                QuestData quest = quests.Data.GetQuests().Find(q => q.questName == Next);
                ActiveQuest active = Assert.Single(quests.Data.GetActiveQuests());

                // The goals button opens the Quest screen: it lists the quest with its goal and reward.
                ScreenSetup.Press<QuestScreenUI>(game, "Quest");
                var row = Assert.Single(UnityEngine.Object.FindObjectsOfType<QuestItemUI>());
                Assert.Equal(Next, row.QuestName.text);
                Assert.Equal(quest.questGoals[0].goalName, Assert.Single(row.GetComponentsInChildren<GoalItemUI>()).GoalName.text);
                Assert.Equal("+25", Assert.Single(row.GetComponentsInChildren<RewardUIItem>()).RewardText);
                // Its mastery tab, shown since the tutorial's end allowed achievements, lists the masteries in place of
                // the quests.
                game.Press<QuestScreenUI>("OnAchievementsButton");
                game.Run(2);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<QuestItemUI>());
                Assert.Equal(game.Get<MasteryManager>().Masteries.Values.Select(m => m.name).OrderBy(n => n),
                    UnityEngine.Object.FindObjectsOfType<AchievementItemUI>().Select(r => r.AchievementName.text).OrderBy(n => n));
                BackKeyManager.Instance.OnBackKey();
                game.Run(30);

                // The goal's place is reached by air: the airport's travel button, its flight, the fare paid on arrival.
                int cash = data.GetValue("cash") - Fare(game, "downtown");
                Fly(game);
                Assert.True(active.goalsComplete);
                var popup = UnityEngine.Object.FindObjectOfType<GoalCompletePopup>();
                Assert.NotNull(popup);
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:goal_complete_popup_title"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "title")).text);
                game.Press(popup, "HandleButtonPressed");
                game.Run(10);
                TasksSetup.CollectDrops(game);
                Assert.Empty(quests.Data.GetActiveQuests());
                Assert.Equal(cash + quest.successOutcome.outcomeRewards[0].rewardAmount, data.GetValue("cash"));
                // Once: back downtown, cafe shifts for the fare, and there again: no popup, nothing more paid.
                Fly(game);
                while (data.GetValue("cash") < Fare(game, "downtown"))
                {
                    TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("cafe_task_marker"));
                    TasksSetup.CollectDrops(game);
                }
                cash = data.GetValue("cash") - Fare(game, "downtown");
                Fly(game);
                Assert.Equal("paris", game.Scene);
                TasksSetup.CollectDrops(game);
                Assert.Null(UnityEngine.Object.FindObjectOfType<GoalCompletePopup>());
                Assert.Equal(cash, data.GetValue("cash"));
                Assert.Equal(exceptions, game.Exceptions);
            }
        }

        [Fact]
        public void AGoalIgnoresOtherPlacesAQuestStartsOnceAndItsSavedGoalStillCompletesAfterARestart()
        {
            using (var game = PlaySetup.InLocation())
            {
                // Started downtown, the goal's place; the player then goes home, another place.
                TasksSetup.TravelBy(game, "exit_marker");
                var quests = game.Get<QuestManager>();
                quests.Data.StartQuest(Quest);
                quests.Data.StartQuest(Quest);
                ActiveQuest active = Assert.Single(quests.Data.GetActiveQuests());
                TasksSetup.TravelBy(game, "home_marker");
                Assert.False(active.goalsComplete);
                Assert.Equal(0, active.activeGoals[0].progressCount);

                game.Restart();
                quests = game.Get<QuestManager>();
                active = Assert.Single(quests.Data.GetActiveQuests());
                Assert.Equal(Quest, active.questIdentifier);
                Assert.NotNull(active.activeGoals[0].linkedGoal);
                quests.Data.GoalProgressCheck(gtHelpers.Hash("location"), gtHelpers.Hash(active.activeGoals[0].linkedGoal.hashData[0]));
                Assert.True(active.goalsComplete);
            }
        }
    }
}
