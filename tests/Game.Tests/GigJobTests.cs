using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Web;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    static class GigSetup
    {
        /// <summary>The texts of the simple popups on screen.</summary>
        public static List<string> SimplePopupTexts()
        {
            FieldInfo message = typeof(SimplePopup).GetField("message", BindingFlags.Instance | BindingFlags.NonPublic);
            return UnityEngine.Object.FindObjectsOfType<SimplePopup>()
                .Select(p => ((UnityEngine.UI.Text)message.GetValue(p)).text).ToList();
        }

        /// <summary>
        /// A currency gift message as the game server's message queue sends it (type 0: cash), handed to the handler that
        /// the gifting layer registered for its type, as the messaging manager does once it has checked its queue.
        /// </summary>
        public static void DeliverCashGift(GameSession game, uint id, string hash, int amount)
        {
            uint type = (uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem;
            gtMessage message = gtMessage.CreateFromDict(new Dictionary<string, object>
            {
                { "from_uuid", "solbetix" }, { "msg_type", type }, { "hash", hash }, { "ts", 0.0 }, { "sender_ver", "1" }, { "id", id },
                { "msg_data", new Dictionary<string, object> { { "type", "0" }, { "val", amount }, { "msg", "Thanks for playing!" } } }
            });
            var handlers = (IDictionary)typeof(gtMessagingManager).GetField("handlers", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(game.Get<MessagingManager>());
            ((gtMessagingManager.MessageHandler)handlers[type])(new List<gtMessage> { message });
        }
    }

    /// <summary>
    /// Gigs: started from the Contacts screen's gig button through the gig start popup and created by the game server;
    /// run in its project's scene, where an option of its task is claimed and completed through the server; at its
    /// role's target the server ends it and the player is paid: the option's rewards, then the complete popup's; the next
    /// start has no gig project left.
    /// </summary>
    public class GigJob
    {
        [Fact]
        public void AGigStartedThroughItsPopupRunsInItsSceneAndPaysThePlayer()
        {
            using (var game = GroupSetup.InLocation())
            {
                int exceptions = game.Exceptions;
                var gigs = game.Get<GigManager>();
                var projects = game.Get<ProjectManager>();
                var data = game.Get<Player>().Data;
                GroupSetup.CreateKrew(game, "Beach Crew");
                // The gig button's explanation popup leads to the gig start popup. The game's code hides the gig button on
                // every tab (HideButtons, ShowGiftButton, ShowKrewButton), so no tap reaches it: its handler is called.
                ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN).GigButtonClicked();
                game.Run(5);
                game.Press<SimplePopup>("HandleButtonPressed");
                game.Run(5);
                game.Press<GigStartPopup>("OnOkButtonClicked");
                Assert.True(GroupRun.Until(game, () => game.Scene == "Feed"));
                GroupGig gig = gigs.ActiveGroupGig;
                Assert.Equal(game.Get<Player>().PlayerId, Assert.Single(gig.Members));
                var instance = Assert.Single(projects.ProjectInstances);

                // Back home, then through its exit to downtown, the gig project's scene.
                BackKeyManager.Instance.OnBackKey();
                game.Run(30);
                TasksSetup.TravelBy(game, "exit_marker");
                Assert.True(gigs.InProjectScene);
                // A restart during the gig: its project comes back from the save once, with one gig task.
                GroupSetup.Restart(game);
                game.CloseEventScreen();
                gigs = game.Get<GigManager>();
                projects = game.Get<ProjectManager>();
                data = game.Get<Player>().Data;
                gig = gigs.ActiveGroupGig;
                instance = Assert.Single(projects.ProjectInstances);
                Assert.Single(UnityEngine.Object.FindObjectsOfType<GigTask>());

                // The first click claims an option on the server, the second completes it.
                data.Energy = 10;
                int cash = data.GetValue("cash");
                game.Press(UnityEngine.Object.FindObjectOfType<GigTask>().GetComponentInChildren<TaskUIObject>(true), "OpenTaskOptions");
                game.Run(5);
                TaskOptionUIObject option = UnityEngine.Object.FindObjectsOfType<TaskOptionUIObject>().First(o => o.OptionData != null);
                game.Press(option, "ClickOption");
                Assert.True(GroupRun.Until(game, () => gig.AssignedTasks.Count == 1));
                game.Run(10);   // the option's progress animation
                game.Press(option, "ClickOption");
                Assert.True(GroupRun.Until(game, () => gigs.ActiveGroupGig == null));
                TasksSetup.CollectDrops(game);
                Assert.Equal(8, data.Energy);
                Assert.Equal(cash + TasksSetup.Reward(option.OptionData, "cash"), data.GetValue("cash"));
                Assert.Equal(instance.ProjectRole.TargetPerformance, instance.Progress);
                Assert.Empty(projects.ProjectInstances);

                cash = data.GetValue("cash");
                game.Press<ProjectNoPostPopup>("HandleButtonPressed");
                game.Run(60);
                TasksSetup.CollectDrops(game);
                var reward = instance.ProjectRole.ProjectRewards.Find(r => r.Name == "cash");
                Assert.InRange(data.GetValue("cash") - cash, (int)reward.Min, (int)reward.Max);

                // The gig button again, during the krew's wait for its next gig: the timer popup.
                ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN).GigButtonClicked();
                game.Run(5);
                Assert.StartsWith("You can ask for another gig in ", GigSetup.SimplePopupTexts().Last());
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SimpleTimerPopup>());
                Assert.Equal(exceptions, game.Exceptions);

                // The finished gig's project is gone for good: the next start has none.
                game.PlayPastAutosave();
                game.Restart();
                Assert.Empty(game.Get<ProjectManager>().ProjectInstances);
                // The krew's wait is kept too: the gig button shows the timer popup, not the gig start popup.
                game.CloseEventScreen();
                ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN).GigButtonClicked();
                game.Run(5);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SimpleTimerPopup>());
                Assert.Null(UnityEngine.Object.FindObjectOfType<GigStartPopup>());
            }
        }
    }

    /// <summary>
    /// Gigs: a gig saved in progress is checked with the server on the next start; when the server doesn't know it the
    /// gig is ended without a cooldown, and an option the player finished but the server never counted pays locally, once.
    /// </summary>
    public class GigSavedGigUnknown
    {
        [Fact]
        public void ASavedGigTheServerDoesNotKnowIsEndedOnTheNextStartAndItsFinishedOptionPaysOnce()
        {
            using (var game = PlaySetup.InLocation())
            {
                var file = new SaveFile(new SaveMetaData("GigManager", 1));
                file.AddToSave("id", "gig-1");
                file.AddToSave("project_name", "gig_beach_party");
                file.AddToSave("start_time", 0);
                file.AddToSave("next_gig_at", 0);
                file.AddToSave("pending_end", false);
                // As OnTaskOptionCompleted keeps a finished option until the server confirms it.
                file.AddToSave("pending_completes", new Dictionary<string, object>
                {
                    { "beach_setup;0", new Dictionary<string, object> { { "rewards", "project=100;cash=10" }, { "costs", "energy=1" } } }
                });
                game.RegisterSave(file);
                game.Get<SaveGameManager>().ToggleSaving(true);
                int cash = game.Get<Player>().Data.GetValue("cash");
                game.PlayPastAutosave();

                game.Restart();
                Assert.True(GroupRun.Until(game, () => game.Get<GigManager>().ActiveGroupGig == null));
                Assert.Equal(cash + 10, game.Get<Player>().Data.GetValue("cash"));
                Assert.True(game.Get<GigManager>().CanStartNewGig());
                Assert.Empty(GigSetup.SimplePopupTexts());

                game.PlayPastAutosave();
                game.Restart();
                game.Run(10);
                Assert.Null(game.Get<GigManager>().ActiveGroupGig);
                Assert.Equal(cash + 10, game.Get<Player>().Data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>The reward claimer: a gift that arrives while rewards can't be given is queued, handed out on the next fade-in, and only once.</summary>
    public class GigRewardClaimer
    {
        [Fact]
        public void AGiftQueuedOnPlayerSelectIsHandedOutOnTheFirstFadeInOnceAndStaysClaimedAfterARestart()
        {
            using (var game = new GameSession())
            {
                game.Run(2);
                var claimer = game.Get<RewardClaimer>();
                Assert.False(claimer.CanGiveRewards());
                GigSetup.DeliverCashGift(game, 7, "gift-hash-1", 25);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimplePopup>());

                game.CreatePlayer();
                var data = game.Get<Player>().Data;
                int cash = data.GetValue("cash");
                SimplePopup gift = UnityEngine.Object.FindObjectsOfType<SimplePopup>().Single();
                Assert.Contains("Thanks for playing!", GigSetup.SimplePopupTexts());
                game.Press(gift, "HandleButtonPressed");
                game.Run(5);
                TasksSetup.CollectDrops(game);
                Assert.Equal(cash + 25, data.GetValue("cash"));

                // Claimed: the next fade-in hands out nothing more, nor does the next start.
                TasksSetup.TravelBy(game, "exit_marker");
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimplePopup>());
                Assert.Equal(cash + 25, data.GetValue("cash"));
                game.PlayPastAutosave();
                game.Restart();
                game.Run(30);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<SimplePopup>());
                Assert.Equal(cash + 25, game.Get<Player>().Data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
