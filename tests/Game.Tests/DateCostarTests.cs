using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Contacts met downtown, dates and costars through the buttons their scenes hold: the add-date button, the audition's
    /// date and its chat, the date's task; the add-costar button, the project's work raising the costar to a home visit,
    /// the home left by its exit.
    /// </summary>
    public class DateCostarJobs
    {
        /// <summary>
        /// Taps the button of the scene's add-date or add-costar canvas: the Contacts screen opens in that mode on the
        /// contact, whose button (the gift button's place) is pressed.
        /// </summary>
        static void PickWithSceneButton<T>(GameSession game, ContactsScreen.ScreenType mode, NPC contact) where T : MonoBehaviour
        {
            game.Press<T>("OnButtonPress");
            game.Run(10);
            var screen = Object.FindObjectOfType<ContactsScreen>();
            Assert.Equal(mode, screen.CurrentType);
            Assert.Equal(contact.UniqueId, screen.SelectedId);
            ScreenSetup.Tap(game, (Component)PlaySetup.GetField(screen, "sendGiftButton"));
            game.Run(20);
        }

        [Fact]
        public void TheAddDateButtonStartsAnAuditionWhoseDateChatRaisesTheLevelAndStartsTheDateDoneByItsTask()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                NPC npc = PeopleSetup.MeetPasserBy(game, 1);
                Assert.True(npc.isRomanticContact());
                TasksSetup.TravelBy(game, "home_marker");

                PickWithSceneButton<AddDateButton>(game, ContactsScreen.ScreenType.AddDate, npc);
                var projects = game.Get<ProjectManager>();
                ProjectManager.ProjectDefinition audition = projects.GetAuditionProjectForScene(game.Scene);
                Assert.True(audition.IsDate);
                Assert.Equal(npc.UniqueId, audition.DateNpc);

                // The date stands at the audition's marker; its chat raises the relationship and starts the date.
                CharacterFactory date = ChatSetup.Placed(game, "_chat2_marker");
                Assert.Equal(npc.UniqueId, date.NPCUniqueId);
                ChatWindow window = ChatSetup.Bubble(date);
                ChatSetup.TapBubble(window);
                ChatSetup.Pick(game, ChatSetup.Options(window).Single());
                var instance = Assert.Single(projects.ProjectInstances);
                Assert.True(instance.IsDate);
                Assert.Equal(npc.UniqueId, instance.DateNpcId);
                Assert.Equal(2, npc.RelationshipLevel);
                // The date's data gives three gift boxes, each sure, for a full date.
                instance.DateData.GiftboxId = "shop_box";
                instance.DateData.NumGiftboxes = 3;
                instance.DateData.GiftboxChance = 1;

                TasksSetup.TravelBy(game, "exit_marker");
                TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("home_date_task_marker"));
                TasksSetup.CollectDrops(game);
                Assert.Equal(instance.DateData.TargetPerformance, instance.Progress);
                Assert.Empty(projects.ProjectInstances);
                // Its complete popup lists the gift boxes among the rewards.
                var popup = Object.FindObjectOfType<ProjectCompletePopup>();
                Assert.Contains("+3", ((Transform)PlaySetup.GetField(popup, "rewardLayout")).GetComponentsInChildren<RewardUIItem>().Select(r => r.RewardText));
                // The date's headshot, made on the selfie engine's headshot rig, doesn't make the date the player's avatar
                // (on which a received item or the gacha's is shown).
                Assert.True(game.Get<HeadshotStudio>().HeadshotExists(npc.UniqueId));
                CharacterFactory avatar = game.Get<Player>().Avatar;
                Assert.True(avatar == null || avatar.NPCUniqueId == "player");
                Assert.Equal(exceptions, game.Exceptions);
            }
        }

        [Fact]
        public void AfterTheTutorialACostarAddedByTheCostarButtonOfTheAgentsNextShootReachesItsVisitLevelByItsWorkAndItsHomeIsVisitedAndLeft()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                var npcs = game.Get<NPCManager>();
                // Downtown, with the first project done, shows its passer-by; back home, the agent's next work starts the
                // shoot again, whose scene holds the add-costar button.
                NPC costar = PeopleSetup.MeetPasserBy(game, 0);
                Assert.True(costar.isProfessionalContact());
                TasksSetup.TravelBy(game, "home_marker");
                ChatWindow agent = ChatSetup.Bubble(ChatSetup.Placed(game, "_chat1_marker"));
                ChatSetup.TapBubble(agent);
                ChatSetup.Pick(game, ChatSetup.Options(agent).Single());
                TasksSetup.TravelBy(game, "exit_marker");

                PickWithSceneButton<AddCostarButton>(game, ContactsScreen.ScreenType.AddCostar, costar);
                var project = Assert.Single(game.Get<ProjectManager>().ProjectInstances);
                Assert.Equal(costar.UniqueId, project.CostarNpcId);

                // The project's work brings the costar close enough to visit.
                Assert.True(costar.RelationshipLevel < npcs.minRelLevelToVisit);
                TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("shoot_task_marker"));
                TasksSetup.CollectDrops(game);
                Assert.True(costar.RelationshipLevel >= npcs.minRelLevelToVisit);
                game.Press<ProjectNoPostPopup>("HandleButtonPressed");
                game.Run(60);
                TasksSetup.CollectDrops(game);

                // The apartment's travel button takes the player to the costar's home, its only place there; the costar stands
                // in it; its exit leads back.
                TasksSetup.TravelBy(game, "apartment_marker");
                Assert.Equal(costar.HomeLocationId, game.Scene);
                Assert.Equal(costar.UniqueId, game.Get<VariableTable>().GetString("npc_home"));
                Assert.Equal(costar.UniqueId, Object.FindObjectsOfType<CharacterFactory>().Single(f => f.MarkerName == "_chat0_marker").NPCUniqueId);
                TasksSetup.TravelBy(game, "downtown_marker");
                Assert.Equal("downtown", game.Scene);
                Assert.Equal(string.Empty, game.Get<VariableTable>().GetString("npc_home"));
                Assert.Equal(exceptions, game.Exceptions);

                // After a restart the costar is kept with their looks, and placed again at their home.
                var colours = new System.Collections.Generic.Dictionary<string, string>(costar.GetCustomizationHandler(null).EquippedColours);
                game.Restart();
                costar = game.Get<NPCManager>().GetNPCByUniqueId(costar.UniqueId);
                Assert.Equal(colours, costar.GetCustomizationHandler(null).EquippedColours);
                game.Run(30);
                TasksSetup.TravelBy(game, "apartment_marker");
                Assert.Equal(costar.UniqueId, Object.FindObjectsOfType<CharacterFactory>().Single(f => f.MarkerName == "_chat0_marker").NPCUniqueId);
                Assert.Equal(exceptions, game.Exceptions);
            }
        }
    }
}
