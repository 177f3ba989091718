using System;
using System.Linq;
using pellaNo.GameSystems;
using pellaNo.Rendering;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Setup shared by the task tests: travel buttons, the task at a marker, its option tapped, its costs, rewards and drops.</summary>
    static class TasksSetup
    {
        /// <summary>Presses the travel button the scene holds at that entrance marker and lets the next scene come in.</summary>
        public static void TravelBy(GameSession game, string marker)
        {
            game.Press(PlayTravel.NavButton(game, marker), "OnNavButtonClicked");
            game.Run(30);
        }

        /// <summary>The task the scene holds at a marker (its button is the task's UI object).</summary>
        public static Task TaskAt(string marker)
        {
            return UnityEngine.Object.FindObjectsOfType<Task>().Single(t => t.name == marker);
        }

        /// <summary>Taps the task's button (its options open) and then its first option, as the player does.</summary>
        public static TaskOptionUIObject TapTaskOption(GameSession game, Task task)
        {
            var button = task.GetComponentInChildren<TaskUIObject>(true);
            // A tap on the open task closes its options; the next tap opens them again.
            if (game.Get<TaskManager>().CurrentlyOpenTask == button)
            {
                game.Press(button, "OpenTaskOptions");
                game.Run(10);
            }
            game.Press(button, "OpenTaskOptions");
            game.Run(5);
            var option = UnityEngine.Object.FindObjectsOfType<TaskOptionUIObject>().Single(o => o.OptionData != null);
            game.Press(option, "ClickOption");
            game.Run(30);
            return option;
        }

        public static int Cost(gtTaskOption option, string name)
        {
            return option.PerClickCosts.Where(c => c.Name == name).Sum(c => c.Amount) * option.TotalClicksRequired;
        }

        public static int Reward(gtTaskOption option, string name)
        {
            return option.Rewards.Where(c => c.Name == name).Sum(c => c.Amount);
        }

        /// <summary>Runs until the drops on screen have hovered their lifetime and collected themselves.</summary>
        public static void CollectDrops(GameSession game)
        {
            float lifetime = UnityEngine.Object.FindObjectsOfType<RewardObject>().Select(r => r.LifeTime).DefaultIfEmpty(0f).Max();
            game.Run((int)((lifetime + 10f) * 30f));
        }
    }

    /// <summary>Tasks: an option of a location's task costs energy per click and pays its rewards as drops the player collects.</summary>
    public class TasksTaskOptions
    {
        [Fact]
        public void DoingATaskOptionSpendsEnergyAndItsDropsPayCashAndXp()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var data = game.Get<Player>().Data;
                Task task = TasksSetup.TaskAt("cafe_task_marker");
                gtTaskOption option = task.Definition.TaskOptions[0];
                Assert.True(TasksSetup.Cost(option, "energy") > 0);
                data.Energy = TasksSetup.Cost(option, "energy") + 1;
                int energy = data.Energy, cash = data.GetValue("cash"), xp = data.XP;

                TasksSetup.TapTaskOption(game, task);
                Assert.Equal(energy - TasksSetup.Cost(option, "energy"), data.Energy);
                Assert.True(option.IsOptionComplete());
                // The rewards fly out as drops; they are the player's once collected.
                Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<RewardObject>());
                Assert.Equal(cash, data.GetValue("cash"));
                TasksSetup.CollectDrops(game);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());
                Assert.Equal(cash + TasksSetup.Reward(option, "cash"), data.GetValue("cash"));
                Assert.Equal(xp + TasksSetup.Reward(option, "xp"), data.XP);
                Assert.Equal(0, game.Exceptions);

                game.Restart();
                Assert.Equal(cash + TasksSetup.Reward(option, "cash"), game.Get<Player>().Data.GetValue("cash"));
            }
        }

        [Fact]
        public void WithoutTheEnergyTheOptionIsRefusedWithTheNotEnoughPopupAndValuesStay()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var data = game.Get<Player>().Data;
                Task task = TasksSetup.TaskAt("cafe_task_marker");
                gtTaskOption option = task.Definition.TaskOptions[0];
                data.Energy = TasksSetup.Cost(option, "energy") - 1;
                int energy = data.Energy, cash = data.GetValue("cash"), xp = data.XP;

                TasksSetup.TapTaskOption(game, task);
                Assert.Equal(0, option.TotalClicks);
                Assert.False(option.IsOptionComplete());
                Assert.True(UnityEngine.Object.FindObjectOfType<NotEnoughPopup>() != null || UnityEngine.Object.FindObjectOfType<CVAPopup>() != null);
                game.Run(30);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());
                Assert.Equal(energy, data.Energy);
                Assert.Equal(cash, data.GetValue("cash"));
                Assert.Equal(xp, data.XP);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void TheTapThatSpendsTheLastEnergyOpensTheEnergyOfferAndStillPaysItsTask()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var data = game.Get<Player>().Data;
                Task task = TasksSetup.TaskAt("cafe_task_marker");
                gtTaskOption option = task.Definition.TaskOptions[0];
                int xp = data.XP, taps = 0;
                while (data.Energy >= TasksSetup.Cost(option, "energy") && taps < 30)
                {
                    TasksSetup.TapTaskOption(game, task);
                    TasksSetup.CollectDrops(game);
                    taps++;
                }
                // The last tap spent all energy: the energy offer shows, and the player closes it.
                Assert.Equal(0, data.Energy);
                game.Press<CVAPopup>("OnCloseButton");
                game.Run(30);
                TasksSetup.CollectDrops(game);
                Assert.Equal(xp + taps * TasksSetup.Reward(option, "xp"), data.XP);
            }
        }
    }

    /// <summary>Rewards: drops are split per unit for small gem amounts, and a drop still on screen when the player leaves is collected.</summary>
    public class TasksRewards
    {
        [Fact]
        public void SmallGemDropsComeOneByOneAndLeavingTheLocationCollectsThem()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var data = game.Get<Player>().Data;
                int gems = data.GetValue("gems");
                game.Get<RewardManager>().GenerateReward(Vector2.zero, "gems", 3);
                game.Run(2);
                Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<RewardObject>().Count(r => r.RewardType == "gems" && r.Value == 1));
                Assert.Equal(gems, data.GetValue("gems"));
                // Leaving collects every drop on screen; the next location is still reached.
                TasksSetup.TravelBy(game, "home_marker");
                Assert.Equal("home", game.Scene);
                Assert.Equal(gems + 3, data.GetValue("gems"));
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<RewardObject>());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Mastery: a task option's mastery is awarded for the work, only once achievements are allowed.</summary>
    public class TasksMastery
    {
        [Fact]
        public void ATaskOptionsMasteryIsRefusedUntilAchievementsAreAllowedThenAwardedAndSaved()
        {
            using (var game = PlaySetup.InLocation())
            {
                // Downtown before the first quest (the tutorial's end).
                TasksSetup.TravelBy(game, "exit_marker");
                var mastery = game.Get<MasteryManager>();
                Task task = TasksSetup.TaskAt("cafe_task_marker");
                string masteryId = task.Definition.TaskOptions[0].Mastery;
                Assert.True(mastery.Masteries.ContainsKey(masteryId));

                TasksSetup.TapTaskOption(game, task);
                Assert.True(task.Definition.TaskOptions[0].IsOptionComplete());
                Assert.Equal(0, mastery.GetMasterPoints(masteryId));

                TasksSetup.CollectDrops(game);
                TasksSetup.TravelBy(game, "home_marker");
                PlaySetup.PlayFirstQuest(game);
                task = TasksSetup.TaskAt("cafe_task_marker");
                TasksSetup.TapTaskOption(game, task);
                Assert.Equal(1, mastery.GetMasterPoints(masteryId));
                Assert.Equal(0, game.Exceptions);

                game.Restart();
                Assert.Equal(1, game.Get<MasteryManager>().GetMasterPoints(masteryId));
            }
        }

        [Fact]
        public void ReachingAMasteryLevelByTasksShowsItsPopupWhoseButtonPaysTheLevelAndShowsItOnTheQuestScreen()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                var mastery = game.Get<MasteryManager>();
                var data = game.Get<Player>().Data;
                Task task = TasksSetup.TaskAt("cafe_task_marker");
                string masteryId = task.Definition.TaskOptions[0].Mastery;
                MasteryManager.MasteryLevel level = mastery.GetMasteryLevelInfo(masteryId, 1);
                data.Energy = (level.threshold + 1) * TasksSetup.Cost(task.Definition.TaskOptions[0], "energy");

                for (int i = 0; i < level.threshold; i++)
                    TasksSetup.TapTaskOption(game, task);
                TasksSetup.CollectDrops(game);
                Assert.Equal(1, mastery.GetMasteryLevel(masteryId));
                var popup = UnityEngine.Object.FindObjectOfType<MasteryPopup>();
                Assert.NotNull(popup);
                int cash = data.GetValue("cash"), xp = data.XP;

                // "Show Me" pays the level's rewards and opens the Quest screen on its mastery tab.
                game.Press(popup, "HandleShowButtonPressed");
                game.Run(10);
                var row = UnityEngine.Object.FindObjectsOfType<AchievementItemUI>().Single(r => r.AchievementName.text == mastery.Masteries[masteryId].name);
                Assert.Equal(mastery.GetMasteryLevelInfo(masteryId, 2).description, row.AchievementDescription.text);
                TasksSetup.CollectDrops(game);
                Assert.Equal(cash + level.rewards.Find(r => r.Name == "cash").Amount, data.GetValue("cash"));
                Assert.Equal(xp + level.rewards.Find(r => r.Name == "xp").Amount, data.XP);
                Assert.Equal(exceptions, game.Exceptions);

                // Paid once: the next fade-in shows no popup for it.
                TasksSetup.TravelBy(game, "home_marker");
                Assert.Null(UnityEngine.Object.FindObjectOfType<MasteryPopup>());
            }
        }
    }
}
