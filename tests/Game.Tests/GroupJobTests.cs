using System;
using System.Collections.Generic;
using System.Linq;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.Social;
using pellaNo.torveLio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Setup for the krew tests: a player created as player select does, in the first location. The game server's REST
    /// endpoints can't be reached here, so a krew the player is in comes from the save of an earlier session (as the
    /// group manager keeps it for when the server can't be reached).
    /// </summary>
    static class GroupSetup
    {
        public static GameSession InLocation(int level = 1)
        {
            var game = new GameSession();
            game.CreatePlayer();
            if (level > 1) game.Get<Player>().Data.CurrentLevel = level;
            return game;
        }

        /// <summary>A krew as the server (and the group manager's save) describes it: the player leads, one friend.</summary>
        public static Dictionary<string, object> Krew(string playerId, string groupId)
        {
            return new Dictionary<string, object>
            {
                { "group_id", groupId }, { "name", "Test Krew" }, { "slogan", "hi" }, { "leader_id", playerId }, { "max_members", 20 },
                { "members", new List<object>
                    {
                        new Dictionary<string, object> { { "id", playerId }, { "xp", 0 } },
                        new Dictionary<string, object> { { "id", "friend-1" }, { "xp", 0 } }
                    } }
            };
        }

        /// <summary>
        /// The player was in the krew in an earlier session: the group manager's save holds it. Plays past the autosave
        /// and restarts the game on that save.
        /// </summary>
        public static string SaveInKrewAndRestart(GameSession game)
        {
            string groupId = "krew-" + Guid.NewGuid().ToString("N");
            var file = new SaveFile(new SaveMetaData("GroupManager", 1));
            file.AddToSave("group", Krew(game.Get<Player>().PlayerId, groupId));
            game.RegisterSave(file);
            game.Get<SaveGameManager>().ToggleSaving(true);
            game.PlayPastAutosave();
            game.Restart();
            game.Run(10);
            return groupId;
        }

        public static int Popups<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>().Length;
        }
    }

    /// <summary>Joining, leaving and keeping a krew while the game server can't be reached.</summary>
    public class GroupKrewJoinLeave
    {
        [Fact]
        public void JoiningAKrewWithoutTheServerShowsTheErrorPopupAndLeavesThePlayerOutOfAnyKrew()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                var groups = game.Get<GroupManager>();
                int popups = GroupSetup.Popups<SimplePopup>();
                gtGroupManager.GroupServerError answer = null;
                groups.JoinOrConfirmLeaveGroup("some-krew", (group, error) => answer = error);
                Assert.True(GroupRun.Until(game, () => answer != null));
                game.Run(5);

                Assert.False(answer.IsOk);
                Assert.Null(groups.JoinedGroup);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
            }
        }

        [Fact]
        public void AKrewFromTheSaveShowsAfterARestartAndLeavingItWithoutTheServerKeepsIt()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                string groupId = GroupSetup.SaveInKrewAndRestart(game);
                var groups = game.Get<GroupManager>();
                Assert.NotNull(groups.JoinedGroup);
                Assert.Equal(groupId, groups.JoinedGroup.Id);
                Assert.True(groups.IsLeader);
                Assert.Equal(2, groups.JoinedGroup.Members.Count);

                bool? left = null;
                groups.LeaveJoinedGroup((success, error) => left = success);
                Assert.True(GroupRun.Until(game, () => left != null));
                Assert.False(left.Value);
                Assert.Equal(groupId, groups.JoinedGroup.Id);
            }
        }

        [Fact]
        public void LeavingOrKickingWithoutAKrewIsRefusedAtOnce()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                var groups = game.Get<GroupManager>();
                gtGroupManager.GroupServerError leaveError = null, kickError = null;
                groups.LeaveJoinedGroup((success, error) => leaveError = error);
                groups.KickGroupMember("friend-1", (group, error) => kickError = error);
                Assert.Equal(gtGroupManager.GroupServerErrorCode.NotInGroup, leaveError.ErrorCode);
                Assert.Equal(gtGroupManager.GroupServerErrorCode.NotInGroup, kickError.ErrorCode);
            }
        }
    }

    /// <summary>Kred: the group level table, the level-up at a cutoff, and sending xp.</summary>
    public class GroupKred
    {
        [Fact]
        public void KredAtALevelCutoffRaisesTheHighestGroupLevelOnceWithItsPopup()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                var groups = game.Get<GroupManager>();
                var vars = game.Get<VariableTable>();
                GroupManager.GroupLevel first = groups.GetGroupLevel(0);
                int cutoff = first.XpCutoff;
                int before = vars.GetValue("highest_group_level");

                groups.CheckForGroupLevelUp(cutoff - 1);
                Assert.Equal(Math.Max(before, first.LevelIndex), vars.GetValue("highest_group_level"));
                int popups = GroupSetup.Popups<SimplePopup>();

                GroupManager.GroupLevel next = groups.GetGroupLevel(cutoff);
                Assert.True(next.LevelIndex > first.LevelIndex);
                groups.CheckForGroupLevelUp(cutoff);
                Assert.Equal(next.LevelIndex, vars.GetValue("highest_group_level"));
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());

                groups.CheckForGroupLevelUp(cutoff);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
            }
        }

        [Fact]
        public void SendingKredOutsideAKrewOrWithoutTheServerStartsNoCooldown()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                var groups = game.Get<GroupManager>();
                gtGroupManager.GroupServerError outside = null;
                groups.SendGroupXp("friend-1", 10, (g, e) => outside = e);
                Assert.Equal(gtGroupManager.GroupServerErrorCode.NotInGroup, outside.ErrorCode);

                GroupSetup.SaveInKrewAndRestart(game);
                groups = game.Get<GroupManager>();
                int amount = groups.GetGroupLevel(groups.CurrentXp).XpSendAmount;
                gtGroupManager.GroupServerError offline = null;
                groups.SendGroupXp("friend-1", amount, (g, e) => offline = e);
                Assert.True(GroupRun.Until(game, () => offline != null));
                Assert.False(offline.IsOk);
                Assert.False(groups.XpIsWaitingForCooldown("friend-1"));
                Assert.False(groups.XpIsWaitingForAccept("friend-1"));
            }
        }
    }

    /// <summary>Krew chat: the chat manager logs in to the chat server (Gluon) and talks in the krew's room.</summary>
    public class GroupChat
    {
        [Fact]
        public void AKrewMemberJoinsTheKrewRoomAndAMessageSentThereComesBackStored()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                string groupId = GroupSetup.SaveInKrewAndRestart(game);
                var chat = game.Get<ChatManager>();
                Assert.True(GroupRun.Until(game, () => chat.IsInRoom));
                var received = new List<gtGluonMessage>();
                chat.OnChatOpened(m => { if (m != null) received.Add(m); }, () => { });

                chat.SendMessageToRoom(gtGluonChat.MessageTypes.Chat, "hello krew");
                Assert.True(GroupRun.Until(game, () => received.Count > 0));

                string me = game.Get<Player>().PlayerId;
                Assert.Equal("hello krew", received[0].Message);
                Assert.Equal(me, received[0].SenderId);
                Assert.Contains(chat.Messages, m => m.Message == "hello krew" && m.SenderId == me);
                Assert.Contains(me, chat.PlayersInChatRoom);
                Assert.Contains("friend-1", chat.PlayersInChatRoom);
                Assert.Equal(ChatManager.StatusState.Offline, chat.GetPlayerStatus("friend-1"));
            }
        }

        [Fact]
        public void AMutedSendersMessagesAreDroppedAndEmptyMessagesAreNotSent()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                GroupSetup.SaveInKrewAndRestart(game);
                var chat = game.Get<ChatManager>();
                Assert.True(GroupRun.Until(game, () => chat.IsInRoom));
                string me = game.Get<Player>().PlayerId;
                int stored = chat.Messages.Count;

                chat.SendMessageToRoom(gtGluonChat.MessageTypes.Chat, "");
                chat.MutePlayer(me, true);
                Assert.True(chat.IsPlayerMuted(me));
                chat.SendMessageToRoom(gtGluonChat.MessageTypes.Chat, "muted words");
                game.Run(10);
                Assert.Equal(stored, chat.Messages.Count);

                chat.MutePlayer(me, false);
                chat.SendMessageToRoom(gtGluonChat.MessageTypes.Chat, "heard");
                Assert.True(GroupRun.Until(game, () => chat.Messages.Count > stored));
                Assert.Equal("heard", chat.Messages.Last().Message);
            }
        }

        [Fact]
        public void BelowTheMinimumKrewLevelTheChatWaitsForTheLevelUp()
        {
            using (var game = GroupSetup.InLocation())
            {
                GroupSetup.SaveInKrewAndRestart(game);
                Assert.True(game.Get<Player>().Data.CurrentLevel < game.Get<GroupManager>().MinGroupLevel);
                var chat = game.Get<ChatManager>();
                game.Run(10);
                Assert.False(chat.IsInRoom);
                Assert.Equal(zenmetor.Gluon.LoginType.NONE, zenmetor.Gluon.Gluon.Instance.loginType);
            }
        }
    }

    /// <summary>Parties: starting one at a home that can host, while the server can't be reached.</summary>
    public class GroupParty
    {
        [Fact]
        public void StartingAPartyAtHomeWithoutTheServerShowsTheErrorAndStartsNothing()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                game.Travel("home");
                Assert.Equal("home", game.Scene);
                var homes = game.Get<HomeManager>();
                var home = homes.GetPlayerHomeData("home");
                Assert.True(home.CanHostParty);
                int cooldown = homes.GetPartyCooldownRemaining("home");
                int popups = GroupSetup.Popups<SimplePopup>();

                new GameObject("StartPartyButton").AddComponent<StartPartyButton>().OnButtonPress();
                Assert.True(GroupRun.Until(game, () => GroupSetup.Popups<SimplePopup>() > popups));

                var parties = game.Get<PartyManager>();
                Assert.False(parties.PlayerIsHostingParty());
                Assert.Null(parties.GetCurrentParty());
                Assert.Equal(0, game.Get<VariableTable>().GetValue(home.ActivePartyVar));
                Assert.Equal(cooldown, homes.GetPartyCooldownRemaining("home"));
            }
        }

        [Fact]
        public void APartyCannotBeStartedAwayFromAHomeThatHosts()
        {
            using (var game = GroupSetup.InLocation(5))
            {
                game.Travel("downtown");
                Assert.Null(game.Get<HomeManager>().GetPlayerHomeData(game.Scene));
                int popups = GroupSetup.Popups<SimplePopup>();
                game.Get<PartyManager>().StartParty();
                game.Run(30);
                Assert.Equal(popups, GroupSetup.Popups<SimplePopup>());
                Assert.False(game.Get<PartyManager>().PlayerIsHostingParty());
            }
        }
    }

    /// <summary>Community events: droplets bought for the event, and the thank-you popup that rewards them.</summary>
    public class GroupCommunityEvent
    {
        [Fact]
        public void BoughtDropletsAreCreditedUpToTheContributionCap()
        {
            using (var game = GroupSetup.InLocation())
            {
                var events = game.Get<CommunityEventManager>();
                var data = game.Get<Player>().Data;
                var vars = game.Get<VariableTable>();
                int droplets = data.GetValue("droplets");

                events.RedeemOnReceiptVerified(30);
                Assert.Equal(droplets + 30, data.GetValue("droplets"));
                Assert.Equal(30, vars.GetValue("dropletcontribution"));

                int cap = game.Get<NetworkManager>().RemoteConstantManager.Get<int>("dropletcontributionmax", int.MaxValue);
                vars.SetValue("dropletcontribution", cap);
                events.RedeemOnReceiptVerified(30);
                Assert.Equal(droplets + 30, data.GetValue("droplets"));
                Assert.Equal(cap, vars.GetValue("dropletcontribution"));
            }
        }

        [Fact]
        public void PendingDropletsShowTheThankYouPopupOnceUntilItIsCollected()
        {
            using (var game = GroupSetup.InLocation())
            {
                var vars = game.Get<VariableTable>();
                int popups = GroupSetup.Popups<SimplePopup>();
                vars.SetValue("droplets_pending", 20);
                game.Run(5);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
                game.Run(30);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
                Assert.Equal(20, vars.GetValue("droplets_pending"));
            }
        }
    }

    /// <summary>The developer console is for debug builds only; this game is built as a distribution build.</summary>
    public class GroupDeveloperConsole
    {
        [Fact]
        public void AReleaseBuildListsNoConsoleCommandsAndHasNoConsole()
        {
            using (var game = GroupSetup.InLocation())
            {
                Assert.False(gtApplication.IsDebugBuild());
                Assert.Equal("no commands", gtCommandInterpreter.Instance.ListCommands(string.Empty));
                Assert.Equal("Command not found", gtCommandInterpreter.Instance.ProcessCommand("help"));
                Assert.Null(UnityEngine.Object.FindObjectOfType<gtDeveloperConsoleObject>());
            }
        }
    }

    static class GroupRun
    {
        /// <summary>Runs frames until the condition holds (answers from the web request or the chat server), or a limit.</summary>
        public static bool Until(GameSession game, Func<bool> condition, double seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds)
            {
                game.Run(1);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }
    }
}
