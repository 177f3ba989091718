using System;
using System.Collections.Generic;
using System.Reflection;
using pellaNo.Manager;
using pellaNo.Objects;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    static class QuestsSetup
    {
        /// <summary>
        /// A player in the home location (PlaySetup.InLocation) with the notification tray's items that quests and projects
        /// queue, as the tray's prefab lists them: the goal notices and the running project's progress bar.
        /// </summary>
        public static GameSession InLocation()
        {
            var game = PlaySetup.InLocation();
            var tray = game.Get<NotificationTray>();
            AddTrayItem<GoalNotification>(tray, "goal");
            AddTrayItem<GoalNotification>(tray, "goal_complete");
            AddTrayItem<ProjectProgressUI>(tray, "project_5star");
            return game;
        }

        /// <summary>A tray item prefab with its script and a child for each of its texts and containers (no art).</summary>
        static void AddTrayItem<T>(NotificationTray tray, string name) where T : MonoBehaviour
        {
            GameObject prefab = FrameDriver.NewPrefab(name);
            prefab.AddComponent<Canvas>(); // drawn on the tray's canvas
            T script = prefab.AddComponent<T>();
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(script, Child(prefab, f.Name));
                else if (f.FieldType == typeof(pellaNo.UI.gtUIText))
                    f.SetValue(script, Child(prefab, f.Name).AddComponent<pellaNo.UI.gtUIText>());
            }
            var items = (List<NotificationTray.TrayItem>)typeof(NotificationTray).GetField("trayItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tray);
            items.Add(new NotificationTray.TrayItem { Name = name, Prefab = prefab });
        }

        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }

    /// <summary>Projects: started by the game's start_project event, progressed in their scene, completed at their role's target.</summary>
    public class QuestsProjects
    {
        const string Plain = "project_plain_shoot";

        static List<Dictionary<string, object>> Saved(GameSession game, string list)
        {
            var save = (Dictionary<string, object>)game.Get<SaveGameManager>().GetSaveData("ProjectManager");
            var items = new List<Dictionary<string, object>>();
            foreach (object o in (System.Collections.IEnumerable)save[list]) items.Add((Dictionary<string, object>)o);
            return items;
        }

        [Fact]
        public void AProjectStartedByItsEventProgressesInItsSceneAndCompletesAtItsTargetWithItsRewardsSaved()
        {
            using (var game = QuestsSetup.InLocation())
            {
                int exceptions = game.Exceptions;
                var projects = game.Get<ProjectManager>();
                var vars = game.Get<VariableTable>();
                GameManager.Instance.HandledGameEvent("start_project", new List<object> { Plain });
                game.Run(5);
                var instance = Assert.Single(projects.ProjectInstances);
                var role = projects.GetProjectRole(projects.GetProjectDefinition(Plain).RoleName);
                Assert.Same(role, instance.ProjectRole);
                Assert.Equal((int)gtProjectManager.ProjectVariable.InProgress, vars.GetValue(Plain));
                Assert.Equal(1, vars.GetValue("num_professional"));
                game.PlayPastAutosave();
                Assert.Single(Saved(game, "ProjectInstances"));

                game.Travel(projects.GetProjectDefinition(Plain).ProjectScenes[0].SceneName);
                Assert.Same(instance, projects.CurrentActiveProject);
                var rewards = game.Get<RewardManager>();
                rewards.OnTriggered("project", role.TargetPerformance / 2, "");
                Assert.Equal(role.TargetPerformance / 2, instance.Progress);
                game.PlayPastAutosave();
                Assert.Equal(role.TargetPerformance / 2, Convert.ToInt32(Saved(game, "ProjectInstances")[0]["Progress"]));
                Assert.Same(instance, Assert.Single(projects.ProjectInstances));

                // Overshooting the target clamps to it and ends the project: five stars.
                rewards.OnTriggered("project", role.TargetPerformance, "");
                game.Run(5);
                Assert.Empty(projects.ProjectInstances);
                Assert.Null(projects.CurrentActiveProject);
                Assert.Equal(role.TargetPerformance, instance.Progress);
                Assert.Equal((int)gtProjectManager.ProjectVariable.Completed, vars.GetValue(Plain));
                Assert.Equal(0, vars.GetValue("num_professional"));
                Assert.Equal(1, vars.GetValue("xplatform_total_projects_completed"));
                // The role's rewards, rolled in their ranges at full performance.
                var paid = projects.GetRewardsForProject(instance);
                foreach (var reward in role.ProjectRewards)
                    Assert.InRange(paid[reward.Name], (int)reward.Min, (int)reward.Max);
                Assert.Equal(exceptions, game.Exceptions);

                game.Restart();
                Assert.Equal((int)gtProjectManager.ProjectVariable.Completed, game.Get<VariableTable>().GetValue(Plain));
                Assert.Empty(game.Get<ProjectManager>().ProjectInstances);
                var completed = Assert.Single(Saved(game, "CompletedProjects"));
                Assert.Equal(Plain, completed["DefinitionName"]);
                Assert.Equal(role.TargetPerformance, Convert.ToInt32(completed["Progress"]));
            }
        }

        [Fact]
        public void AnUnknownProjectRefusesToStartAndNoOfferIsMadeWithoutThreeProjectsToOffer()
        {
            using (var game = QuestsSetup.InLocation())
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

        [Fact]
        public void AQuestsLocationGoalCompletesOnArrivalAndCollectingItAppliesItsOutcomeAndLeavesTheSave()
        {
            using (var game = QuestsSetup.InLocation())
            {
                int exceptions = game.Exceptions;
                var quests = game.Get<QuestManager>();
                QuestData data = quests.Data.GetQuests().Find(q => q.questName == Quest);
                QuestGoalData goal = Assert.Single(data.questGoals);
                QuestVarChangeData done = data.successOutcome.outcomeVarChanges[0];
                quests.Data.StartQuest(Quest);
                ActiveQuest active = Assert.Single(quests.Data.GetActiveQuests());
                Assert.Same(active, quests.CurrentQuest);

                game.Travel(goal.hashData[0]);
                Assert.True(active.goalsComplete);
                Assert.Equal(GoalStatus.Complete, active.activeGoals[0].currentStatus);
                Assert.Equal(0, game.Get<VariableTable>().GetValue(done.variableName));
                var popup = UnityEngine.Object.FindObjectOfType<GoalCompletePopup>();
                Assert.NotNull(popup);
                popup.HandleButtonPressed();
                game.Run(10);
                Assert.Empty(quests.Data.GetActiveQuests());
                Assert.Equal(done.variableValue, game.Get<VariableTable>().GetValue(done.variableName));
                Assert.Equal(exceptions, game.Exceptions);

                game.Restart();
                Assert.Empty(game.Get<QuestManager>().Data.GetActiveQuests());
                Assert.Equal(done.variableValue, game.Get<VariableTable>().GetValue(done.variableName));
            }
        }

        [Fact]
        public void AGoalIgnoresOtherPlacesAQuestStartsOnceAndItsSavedGoalStillCompletesAfterARestart()
        {
            using (var game = QuestsSetup.InLocation())
            {
                var quests = game.Get<QuestManager>();
                quests.Data.StartQuest(Quest);
                quests.Data.StartQuest(Quest);
                ActiveQuest active = Assert.Single(quests.Data.GetActiveQuests());
                game.Travel("uptown");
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
