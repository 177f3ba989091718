using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Setup for the people tests: a player created the way player select does, in the first location.</summary>
    static class PeopleSetup
    {
        public static GameSession Playing()
        {
            var game = new GameSession();
            game.CreatePlayer();
            return game;
        }

        /// <summary>Runs frames until the condition holds or some seconds have passed (the game's timers read the real clock).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 6)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                FrameDriver.Step();
                System.Threading.Thread.Sleep(5);
            }
            return condition();
        }

        /// <summary>A selfie saved in the player's selfie folder, as the selfie screen saves it: its file name, as a post names it.</summary>
        public static string Selfie()
        {
            string name = Guid.NewGuid().ToString("N") + ".png";
            System.IO.File.WriteAllBytes(SelfieCache.GetPlayerSelfieSavePath() + name, new Texture2D(8, 8).EncodeToPNG());
            return name;
        }

        /// <summary>
        /// Meets the passer-by that downtown (a social location) holds: its intro chat's option makes them a contact of
        /// that kind (0: professional, 1: romantic), dating.
        /// </summary>
        public static NPC MeetPasserBy(GameSession game, int option)
        {
            CharacterFactory passerBy = ChatSetup.Placed(game, "_npc0_marker");
            ChatWindow window = ChatSetup.Bubble(passerBy);
            ChatSetup.TapBubble(window);
            ChatSetup.Pick(game, ChatSetup.Options(window)[option]);
            NPC npc = game.Get<NPCManager>().GetNPCByUniqueId(passerBy.NPCUniqueId);
            Assert.True(game.Get<NPCManager>().IsNPCinContacts(npc));
            Assert.Equal(1, npc.RelationshipStatus);
            return npc;
        }

        /// <summary>
        /// A date with a passer-by met downtown, played as DateCostarJobs plays it (home's add-date button, the date's
        /// chat, its task downtown), whose complete popup posts it to the feed; the game goes on to the Feed scene.
        /// </summary>
        public static void PostADate(GameSession game)
        {
            MeetPasserBy(game, 1);
            TasksSetup.TravelBy(game, "home_marker");
            game.Press<AddDateButton>("OnButtonPress");
            game.Run(10);
            game.Press<ContactsScreen>("GiftButtonClicked");
            game.Run(30);
            ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, "_chat2_marker"));
            ChatSetup.TapBubble(window);
            ChatSetup.Pick(game, ChatSetup.Options(window).Single());
            TasksSetup.TravelBy(game, "exit_marker");
            TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("home_date_task_marker"));
            TasksSetup.CollectDrops(game);
            // The complete popup's title and text, those of five stars (the date's target reached).
            var popup = UnityEngine.Object.FindObjectOfType<ProjectCompletePopup>();
            string title = ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "headerText")).text, text = ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "bodyText")).text;
            Assert.NotEmpty(title);
            Assert.NotEmpty(text);
            Assert.Equal(GroupMoreCreate.ListItem(game, "project_complete_header:five_star"), title);
            Assert.Equal(GroupMoreCreate.ListItem(game, "project_complete_body:five_star"), text);
            game.Press<ProjectCompletePopup>("HandlePostToFeedButtonPressed");
            game.Run(120);
        }

        /// <summary>A stranger the player can meet (a generated NPC that may become a contact).</summary>
        public static NPC Stranger(GameSession game)
        {
            return game.Get<NPCManager>().Unknown.First(n => n.AppearOnMostFollowed && !n.isVip);
        }
    }

    /// <summary>Contacts: meeting an NPC adds a contact, kept in the save, with the new-contact notice.</summary>
    public class PeopleContacts
    {
        [Fact]
        public void MeetingAStrangerMakesAContactThatIsSavedAndAnnounced()
        {
            using (var game = PlaySetup.InLocation())
            {
                var npcs = game.Get<NPCManager>();
                TasksSetup.TravelBy(game, "exit_marker");
                NPC stranger = PeopleSetup.MeetPasserBy(game, 1);
                string id = stranger.UniqueId;

                Assert.Contains(stranger, npcs.Contacts);
                Assert.DoesNotContain(stranger, npcs.Unknown);
                Assert.True(game.Get<NotificationTray>().IsQueued("new_contact"));
                // The looks rolled for the passer-by are the ones saved.
                var colours = new System.Collections.Generic.Dictionary<string, string>(stranger.GetCustomizationHandler(null).EquippedColours);
                Assert.DoesNotContain("", colours.Values);

                game.Get<SaveGameManager>().TriggerSave(true, false, false);
                game.Run(5);
                game.Restart();
                Assert.Equal(colours, game.Get<NPCManager>().Contacts.Single(n => n.UniqueId == id).GetCustomizationHandler(null).EquippedColours);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ContactsRefuseDuplicatesVipsAndHiddenNpcsAndRemovalFreesTheContact()
        {
            using (var game = PeopleSetup.Playing())
            {
                var npcs = game.Get<NPCManager>();
                NPC stranger = PeopleSetup.Stranger(game);
                npcs.AddNPCtoContacts(stranger);
                npcs.AddNPCtoContacts(stranger);
                Assert.Equal(1, npcs.Contacts.Count(n => n == stranger));

                // An NPC not shown among the most followed (the sheet's agent) can't become a contact.
                NPC hidden = npcs.AllNPCs.Values.First(n => !n.AppearOnMostFollowed);
                npcs.AddNPCtoContacts(hidden);
                Assert.DoesNotContain(hidden, npcs.Contacts);

                Assert.True(npcs.RemoveNPCContact(stranger.UniqueId));
                Assert.DoesNotContain(stranger, npcs.Contacts);
                Assert.False(npcs.RemoveNPCContact(stranger.UniqueId));
                // A removed contact (not a real friend) may be met again.
                npcs.AddNPCtoContacts(stranger);
                Assert.Contains(stranger, npcs.Contacts);
            }
        }

        [Fact]
        public void WithEveryNpcAlreadyInASceneDowntownOpensWithoutAPasserBy()
        {
            using (var game = PlaySetup.InLocation())
            {
                // Every NPC is held by a character of some scene, so none is free for the passer-by marker.
                foreach (NPC npc in game.Get<NPCManager>().AllNPCs.Values) npc.IsInAScene = true;
                // The travel runs beside the test, so a scene set-up that never ends fails here rather than hangs.
                var travel = new System.Threading.Thread(() => TasksSetup.TravelBy(game, "exit_marker")) { IsBackground = true };
                travel.Start();
                Assert.True(travel.Join(TimeSpan.FromSeconds(60)));
                Assert.Equal("downtown", game.Scene);
                Assert.True(string.IsNullOrEmpty(ChatSetup.Placed(game, "_npc0_marker").NPCUniqueId));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Fame and followers: the player's fame, its bounds, the followers and club it gives.</summary>
    public class PeopleFame
    {
        [Fact]
        public void FameGainedRaisesFollowersAndIsSaved()
        {
            using (var game = PeopleSetup.Playing())
            {
                var fame = game.Get<FameManager>();
                double before = fame.GetPlayerFollowers();
                double gained = fame.IncrementFame(fame.Clubs[1].Fame);

                Assert.Equal(fame.Clubs[1].Fame, gained);
                Assert.Equal(fame.Clubs[1].Fame, fame.PlayerFame);
                Assert.Equal((int)fame.PlayerFame, game.Get<VariableTable>().GetValue("player_fame"));
                Assert.True(fame.GetPlayerFollowers() > before);
                Assert.Equal(fame.Clubs[1].ClubName, fame.GetPlayerClub().ClubName);

                game.Get<SaveGameManager>().TriggerSave(true, false, false);
                game.Run(5);
                game.Restart();
                Assert.Equal(fame.Clubs[1].Fame, game.Get<FameManager>().PlayerFame);
            }
        }

        [Fact]
        public void FameStaysBetweenZeroAndTheCap()
        {
            using (var game = PeopleSetup.Playing())
            {
                var fame = game.Get<FameManager>();
                double applied = fame.IncrementFame(fame.FameCap * 3);
                Assert.Equal(fame.FameCap, applied);
                Assert.Equal(fame.FameCap, fame.PlayerFame);

                applied = fame.IncrementFame(-fame.FameCap * 3);
                Assert.Equal(-fame.FameCap, applied);
                Assert.Equal(0, fame.PlayerFame);
            }
        }
    }

    /// <summary>The most-followed leaderboard: the player's rank among the shown NPCs by fame.</summary>
    public class PeopleLeaderboard
    {
        static int ExpectedRank(GameSession game)
        {
            var fame = game.Get<FameManager>();
            var npcs = game.Get<NPCManager>();
            var player = game.Get<Player>();
            string hiddenRival = player.Sex == Player.SexType.girl ? "rival_male" : "rival_female";
            return npcs.Contacts.Concat(npcs.Unknown).Concat(npcs.MostFollowed)
                .Count(n => n.AppearOnMostFollowed && n.UniqueId != hiddenRival && n.Fame > fame.PlayerFame);
        }

        [Fact]
        public void GainingFameMovesThePlayerUpTheLeaderboard()
        {
            using (var game = PeopleSetup.Playing())
            {
                var fame = game.Get<FameManager>();
                string me = game.Get<Player>().PlayerId;
                fame.FameLeaderboard.RefreshLeaderboard();
                int before = fame.FameLeaderboard.GetNPCRank(me);
                Assert.Equal(ExpectedRank(game), before);

                fame.IncrementFame(fame.Clubs[1].Fame + 500);

                int after = fame.FameLeaderboard.GetNPCRank(me);
                Assert.Equal(ExpectedRank(game), after);
                Assert.True(after < before, "rank " + before + " -> " + after);
                Assert.Equal(me, fame.FameLeaderboard.GetCharacterIdAtRank(after));
            }
        }
    }

    /// <summary>The social feed: the player's post in the "Me" feed, its fame paid, kept in the save; a friend's like of it.</summary>
    public class PeopleFeed
    {
        [Fact]
        public void APlayerPostShowsInTheFeedPaysItsFameAndIsSaved()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var fame = game.Get<FameManager>();
                PeopleSetup.PostADate(game);

                // The date's post, in the Feed scene the post leads to; its fame is paid over its life.
                var post = UnityEngine.Object.FindObjectOfType<FeedUI>().GetComponentsInChildren<SocialPost>().Single(p => p.PostData.AuthorId == game.Get<Player>().PlayerId);
                Assert.True(post.PostData.IsProjectItem);
                Assert.True(PeopleSetup.RunUntil(() => fame.PlayerFame > 0), "the post's fame was never paid");
                double paid = ((LocalPostData)post.PostData).PostFameInfo.fameAwarded;
                Assert.True(paid > 0);
                Assert.Equal(paid, fame.PlayerFame);

                game.Get<SaveGameManager>().TriggerSave(true, false, false);
                game.Run(5);
                game.Restart();
                Assert.Contains(game.Get<SocialNetwork>().GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me), p => p.PostText == post.PostData.PostText);
                Assert.True(game.Get<FameManager>().PlayerFame >= paid);

                // A check window of the post's life later (an eighth of it: the server's update check moves the game's
                // clock on), the post's notice in the tray tells of its likes, its project's name and genre filled in. A
                // window whose likes an NPC's like notice told already has none, so the clock moves on a window at a time.
                var saved = (LocalPostData)game.Get<SocialNetwork>().GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me).Single(p => p.PostText == post.PostData.PostText);
                var date = game.Get<ProjectManager>().GetProjectDefinition(saved.PostFameInfo.projectId);
                string notice = GroupMoreCreate.ListItem(game, "social_post_notif_texts:project");
                Assert.NotEmpty(notice);
                notice = notice.Replace("%project_name%", date.ProjectName).Replace("%project_genre%", date.Genre);
                var tray = (GameObject)PlaySetup.GetField(game.Get<NotificationTray>(), "itemContainer");
                Func<bool> told = () => tray.GetComponentsInChildren<SocialPostNotification>(true).Any(n => ((pellaNo.UI.gtUIText)PlaySetup.GetField(n, "postContent")).text == notice);
                for (int i = 0; i < 8 && !told(); i++)
                {
                    pellaNo.gtTime.SetServerTime(pellaNo.gtTime.SecondsSince1970() + saved.PostFameInfo.Lifespan / 8);
                    PeopleSetup.RunUntil(told, 3);
                }
                Assert.True(told());
                pellaNo.gtTime.SetServerTime((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AFriendsLikeOfThePlayersPostComesToThePlayerAsAMessage()
        {
            using (var game = PeopleSetup.Playing())
            {
                var social = game.Get<SocialNetwork>();
                social.MakePlayerPost("Hello fans", 100, 3600, PeopleSetup.Selfie(), true);
                var post = (LocalPostData)social.GetCurrentFeedPosts(SocialNetwork.FeedFilter.Me).Single(p => p.PostText == "Hello fans");
                Assert.True(PeopleSetup.RunUntil(() => post.Id != string.Empty));   // uploaded: the server's id

                // The friend's like, as her game sends it.
                game.FriendSends("/like/" + game.Get<Player>().PlayerId + "/" + post.Id + "?liker=friend-7&fame=5000&name=Mia", null);

                // The player's game finds the message in its queue on its next check (every 30 s): the post counts the
                // friend's like, and its notice waits to be shown.
                for (int i = 0; i < 60 && post.PostFameInfo.numFriendsLiked == 0; i++)
                    FrameDriver.Step(1f);
                Assert.Equal(1, post.PostFameInfo.numFriendsLiked);
                Assert.Equal("Mia liked your post!", post.PostFameInfo.pendingNotification.contentText);
                Assert.Equal("friend-7", post.PostFameInfo.pendingNotification.headshotId);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Notifications: reminders scheduled on the device as the player leaves, cleared on return, off when turned off.</summary>
    public class PeopleNotifications
    {
        static int Scheduled(int from)
        {
            lock (Debug.History) return Debug.History.Skip(from).Count(l => l.StartsWith("ANM_Wrapper: notification in"));
        }

        [Fact]
        public void LeavingTheGameSchedulesTheRemindersOnTheDevice()
        {
            using (var game = PeopleSetup.Playing())
            {
                // The name the player types in the name popup, as it saves it.
                game.Get<VariableTable>().SetString("player_name", "Ana");
                int mark;
                lock (Debug.History) mark = Debug.History.Count;
                FrameDriver.Focus(false);
                string comeback;
                lock (Debug.History) comeback = Debug.History.Skip(mark).FirstOrDefault(l => l.Contains("We miss you"));
                Assert.NotNull(comeback);
                Assert.Contains("notification in " + 1440 * 60 + "s", comeback);
                FrameDriver.Focus(true);
            }
        }

        [Fact]
        public void NoRemindersWhenTurnedOffOrForAnUnknownId()
        {
            using (var game = PeopleSetup.Playing())
            {
                game.Get<VariableTable>().SetString("player_name", "Ana");
                PlayerPrefs.SetInt("notifs_are_off", 1);
                int mark;
                lock (Debug.History) mark = Debug.History.Count;
                game.Get<NotificationManager>().ScheduleManualNotification("no_such_notification", 60, "x");
                FrameDriver.Focus(false);
                Assert.Equal(0, Scheduled(mark));
                FrameDriver.Focus(true);
                PlayerPrefs.SetInt("notifs_are_off", 0);
            }
        }
    }
}
