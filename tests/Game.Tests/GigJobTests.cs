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
    /// Gigs: a group gig is created by the game server (gig_create) and only runs on its replies; with the server out of
    /// reach the start is refused with a popup and no gig is left behind.
    /// </summary>
    public class GigStartOffline
    {
        [Fact]
        public void StartingAGigWithoutTheServerIsRefusedWithAPopupTheStartPopupStaysAndNothingChanges()
        {
            using (var game = PlaySetup.InLocation())
            {
                var gigs = game.Get<GigManager>();
                var data = game.Get<Player>().Data;
                int cash = data.GetValue("cash"), gems = data.GetValue("gems"), energy = data.Energy;
                string scene = game.Scene;

                game.Get<PopupManager>().PopupGigStart("krew-1", null);
                game.Run(5);
                GigStartPopup popup = UnityEngine.Object.FindObjectOfType<GigStartPopup>();
                Assert.NotNull(popup);

                // The request to create the gig finds no server: the start is refused at once.
                popup.OnOkButtonClicked();
                game.Run(60);

                Assert.Null(gigs.ActiveGroupGig);
                Assert.Contains(GigSetup.SimplePopupTexts(), t => t.Contains("unable to be started"));
                Assert.True(UnityEngine.Object.FindObjectOfType<GigStartPopup>() != null);
                Assert.Equal(scene, game.Scene);
                Assert.Equal(cash, data.GetValue("cash"));
                Assert.Equal(gems, data.GetValue("gems"));
                Assert.Equal(energy, data.Energy);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>
    /// Gigs: a gig saved in progress is checked with the server on the next start; when the server can't be reached the
    /// gig is ended without a cooldown, and a task the player finished but the server never counted pays locally, once.
    /// </summary>
    public class GigSavedGigOffline
    {
        [Fact]
        public void ASavedGigIsEndedOnTheNextStartWithoutTheServerAndItsFinishedTaskPaysOnce()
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
                    { "cafe_task;0", new Dictionary<string, object> { { "rewards", "cash=10;project=5" }, { "costs", "energy=2" } } }
                });
                game.RegisterSave(file);
                game.Get<SaveGameManager>().ToggleSaving(true);
                int cash = game.Get<Player>().Data.GetValue("cash");
                game.PlayPastAutosave();

                game.Restart();
                game.Run(10);
                Assert.Null(game.Get<GigManager>().ActiveGroupGig);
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
                gift.HandleButtonPressed();
                game.Run(5);
                TasksSetup.CollectDrops(game);
                Assert.Equal(cash + 25, data.GetValue("cash"));

                // Claimed: the next fade-in hands out nothing more, nor does the next start.
                game.Travel("downtown");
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
