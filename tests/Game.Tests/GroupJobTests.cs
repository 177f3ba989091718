using System;
using System.Collections.Generic;
using System.Linq;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Social;
using pellaNo.UI;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

namespace Game.Tests
{
    /// <summary>Setup for the krew tests: a new player past the tutorial, at the krew level, the krew quest started by the agent's chat, at home.</summary>
    static class GroupSetup
    {
        public static GameSession InLocation()
        {
            return KrewChat(PlaySetup.PastTutorial());
        }

        /// <summary>At the krew level (its level-up popups closed), home by the travel button, the agent's krew chat taken.</summary>
        public static GameSession KrewChat(GameSession game)
        {
            PlaySetup.LevelUpTo(game, 5);
            game.CloseEventScreen();   // the event of the player's level
            TasksSetup.TravelBy(game, "home_marker");
            // The agent's krew chat sets group_quest_start: the Contacts screen then opens on its group tab.
            ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, "_chat1_marker"));
            ChatSetup.TapBubble(window);
            ChatSetup.Pick(game, ChatSetup.Options(window).Single());
            Assert.Equal(1, game.Get<VariableTable>().GetValue("group_quest_start"));
            game.CloseEventScreen();   // it opens again on arrival, once the chat is done
            return game;
        }

        /// <summary>Creates a krew through the group popup (the name typed, the confirmation accepted) and waits for the server's answer.</summary>
        public static gtSocialGroup CreateKrew(GameSession game, string name)
        {
            var groups = game.Get<GroupManager>();
            game.Get<Player>().Data.SetValue("cash", groups.GroupCreateCashCost + 100);
            GroupPopup popup = GroupMoreCreate.Open(game);
            GroupMoreCreate.Type(popup, "NameKeyboardText", name);
            GroupMoreCreate.Type(popup, "SloganKeyboardText", "we shine");
            game.Press(popup, "OnSubmitButton");
            game.Run(5);
            game.Press<Alert>("HandlePositiveButtonPressed");
            Assert.True(GroupRun.Until(game, () => groups.JoinedGroup != null));
            return groups.JoinedGroup;
        }

        /// <summary>Leaves the krew with the remove button of the player's own row on the group tab and its alert's OK.</summary>
        public static void Leave(GameSession game)
        {
            GroupMoreCreate.Tab(game);
            BaseContactUIItem own = UnityEngine.Object.FindObjectsOfType<BaseContactUIItem>()
                .Single(r => r.gameObject.activeInHierarchy && r.FriendID == game.Get<Player>().PlayerId && r.RemoveButton.activeSelf);
            string[] alerts = GroupMoreCreate.AlertTitles();
            game.Press(own, "OnRemoveButtonClicked");
            game.Run(5);
            Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_text:leave_group_title"), GroupMoreCreate.AlertTitles().Except(alerts).Single());
            game.Press<Alert>("HandlePositiveButtonPressed");
            Assert.True(GroupRun.Until(game, () => game.Get<GroupManager>().JoinedGroup == null));
        }

        /// <summary>Leaves the Contacts screen with the bottom HUD's OK, and home for downtown and back by the travel buttons.</summary>
        public static void Home(GameSession game)
        {
            CustomizeWardrobeTests.PressOk(game);
            game.Run(30);
            TasksSetup.TravelBy(game, "exit_marker");
            TasksSetup.TravelBy(game, "home_marker");
            Assert.Equal("home", game.Scene);
        }

        /// <summary>Plays past the autosave and starts the game again: the chat logs in and the event is picked at the player's level.</summary>
        public static void Restart(GameSession game)
        {
            game.Get<SaveGameManager>().ToggleSaving(true);
            game.PlayPastAutosave();
            game.Restart();
            game.Run(10);
        }

        public static int Popups<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>().Length;
        }
    }

    /// <summary>Krews through the group popup and the game server stand-in.</summary>
    public class GroupKrewJoinLeave
    {
        [Fact]
        public void KrewsAreCreatedWithTheGroupTabsPopupOnceANameIsGivenLeftAndSwitchedAfterTheLeaveToJoinAlert()
        {
            using (var game = GroupSetup.InLocation())
            {
                var groups = game.Get<GroupManager>();
                var data = game.Get<Player>().Data;
                // An empty name is refused with its popup, before any request.
                GroupPopup empty = GroupMoreCreate.Open(game);
                string[] before = GroupMoreCreate.SimpleTitles();
                game.Press(empty, "OnSubmitButton");
                game.Run(5);
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_error_text:error_empty_title"), GroupMoreCreate.SimpleTitles().Except(before).Single());

                gtSocialGroup krew = GroupSetup.CreateKrew(game, "Star Krew");
                Assert.Equal("Star Krew", krew.Name);
                Assert.Equal("we shine", krew.Slogan);
                Assert.Equal(game.Get<Player>().PlayerId, krew.LeaderId);
                Assert.Equal(100, data.GetValue("cash"));   // the cost paid

                GroupSetup.Leave(game);
                GroupSetup.CreateKrew(game, "Moon Krew");

                // Star Krew found with the tab's search; its row's join button asks first to leave Moon Krew.
                GroupJoinUI row = GroupMoreCreate.Search(game, "Star", "Star Krew");
                string[] alerts = GroupMoreCreate.AlertTitles();
                game.Press(row, "OnJoinButton");
                game.Run(5);
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_text:leave_to_join_title"), GroupMoreCreate.AlertTitles().Except(alerts).Single());
                game.Press<Alert>("HandlePositiveButtonPressed");
                Assert.True(GroupRun.Until(game, () => groups.JoinedGroup != null && groups.JoinedGroup.Id == krew.Id));

                // Left again from the krew's page (the bottom HUD's Cancel leaves the search's); a krew the server doesn't know: its error popup.
                CustomizeWardrobeTests.PressOk(game);
                game.Run(5);
                GroupSetup.Leave(game);
                int popups = GroupSetup.Popups<SimplePopup>();
                gtGroupManager.GroupServerError unknown = null;
                groups.JoinOrConfirmLeaveGroup("no-such-krew", (group, e) => unknown = e);
                Assert.True(GroupRun.Until(game, () => unknown != null));
                Assert.Equal(gtGroupManager.GroupServerErrorCode.GroupNotFound, unknown.ErrorCode);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void LeavingOrKickingWithoutAKrewIsRefusedAtOnce()
        {
            using (var game = GroupSetup.InLocation())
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

    /// <summary>Kred: the group level table, the level-up at a cutoff.</summary>
    public class GroupKred
    {
        [Fact]
        public void KredAtALevelCutoffRaisesTheHighestGroupLevelOnceWithItsPopup()
        {
            using (var game = GroupSetup.InLocation())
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
                Assert.Equal("You reached krew level " + next.LevelIndex + "!", GroupMoreCreate.SimpleTexts().Last());

                groups.CheckForGroupLevelUp(cutoff);
                Assert.Equal(popups + 1, GroupSetup.Popups<SimplePopup>());
            }
        }
    }

    /// <summary>Krew chat: the Chat screen opened from the chat HUD, on the chat server stand-in (Gluon).</summary>
    public class GroupChat
    {
        /// <summary>Opens the Chat screen with the chat HUD's button once the krew's room is joined.</summary>
        internal static GroupChatScreen Open(GameSession game)
        {
            Assert.True(GroupRun.Until(game, () => game.Get<ChatManager>().IsInRoom));
            game.Press<ChatHUD>("OnChatButton");
            game.Run(10);
            return UnityEngine.Object.FindObjectOfType<GroupChatScreen>();
        }

        /// <summary>Taps the screen's text field, types on the device keyboard and presses its done key.</summary>
        internal static void Send(GameSession game, GroupChatScreen screen, string text)
        {
            var field = screen.GetComponentInChildren<SelectableKeyboardText>();
            GameSession.Tap(field.gameObject);
            var keyboard = (TouchScreenKeyboard)PlaySetup.GetField(field, "keyboard");
            keyboard.text = text;
            keyboard.status = TouchScreenKeyboard.Status.Done;   // done pressed: the keyboard closes
            keyboard.active = false;
            game.Run(5);
        }

        /// <summary>The texts of the message bubbles the Chat screen shows.</summary>
        static string[] Bubbles(GroupChatScreen screen)
        {
            return screen.GetComponentsInChildren<ChatBubble>().Select(b => b.MessageBody.text).ToArray();
        }

        [Fact]
        public void AMessageTypedOnTheChatScreenComesBackInTheKrewRoomAndAfterARestartAProfaneOneIsRefused()
        {
            using (var game = GroupSetup.InLocation())
            {
                GroupSetup.CreateKrew(game, "Chat Krew");
                GroupSetup.Restart(game);
                GroupChatScreen screen = Open(game);
                string me = game.Get<Player>().PlayerId;
                string[] before = GroupMoreCreate.SimpleTitles();
                Send(game, screen, "you darn krew");
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_error_text:chat_message_profanity_title"), GroupMoreCreate.SimpleTitles().Except(before).Single());
                Send(game, screen, "hello krew");
                Assert.True(GroupRun.Until(game, () => Bubbles(screen).Contains("hello krew")));

                GroupSetup.Restart(game);
                screen = Open(game);
                Assert.True(GroupRun.Until(game, () => Bubbles(screen).Contains("hello krew")));
                Assert.Contains(game.Get<ChatManager>().Messages, m => m.Message == "hello krew" && m.SenderId == me);
                Assert.DoesNotContain(game.Get<ChatManager>().Messages, m => m.Message.Contains("darn"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Parties: the home's start-party button, the host project and the table's cooldown.</summary>
    public class GroupParty
    {
        [Fact]
        public void ThePartyButtonAtHomeHostsAPartyWithItsProjectAndTheTablesCooldown()
        {
            using (var game = GroupSetup.InLocation())
            {
                var homes = game.Get<HomeManager>();
                var home = homes.GetPlayerHomeData("home");
                // No button at home before the player has a krew; once she has one, home entered again holds it.
                Assert.Null(UnityEngine.Object.FindObjectOfType<StartPartyButton>());
                GroupSetup.CreateKrew(game, "Party Krew");
                GroupSetup.Home(game);
                game.Press<StartPartyButton>("OnButtonPress");
                var parties = game.Get<PartyManager>();
                Assert.True(GroupRun.Until(game, () => parties.PlayerIsHostingParty()));

                Assert.Equal(game.Get<Player>().PlayerId, parties.GetCurrentParty().HostId);
                Assert.NotNull(game.Get<ProjectManager>().GetAuditionProject("home_party_host"));
                Assert.InRange(homes.GetPartyCooldownRemaining("home"), home.PartyCooldown - 5, home.PartyCooldown);
                Assert.Equal(1, game.Get<VariableTable>().GetValue(home.ActivePartyVar));

                // At home, the audition's agent offers the party's chat, whose option starts its project; its task is
                // played to its collect, which ends the party. The button pressed again within the table's cooldown: no party.
                ChatWindow window = ChatSetup.Bubble(ChatSetup.Placed(game, "_chat3_marker"));
                ChatSetup.TapBubble(window);
                ChatSetup.Pick(game, ChatSetup.Options(window).Single());
                game.Run(30);   // the chat's load of home brings in the project's task, and no party button while she hosts
                Assert.True(Assert.Single(game.Get<ProjectManager>().ProjectInstances).ProjectDefinition.IsParty);
                Assert.Null(UnityEngine.Object.FindObjectOfType<StartPartyButton>());
                TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("shoot_task_marker"));
                TasksSetup.CollectDrops(game);
                Assert.True(parties.PlayerIsHostingParty());
                game.Press<ProjectNoPostPopup>("HandleButtonPressed");
                game.Run(30);
                Assert.False(parties.PlayerIsHostingParty());
                Assert.Empty(game.Get<ProjectManager>().ProjectInstances);
                game.Press<StartPartyButton>("OnButtonPress");
                game.Run(30);
                Assert.False(parties.PlayerIsHostingParty());
                Assert.Equal(0, game.Exceptions);
            }
        }

        /// <summary>
        /// Plays a party from its character at home: her chat's option starts its project (home loaded again with its
        /// task), whose task is played to its collect and its popup paid.
        /// </summary>
        static void PlayParty(GameSession game, CharacterFactory character, string taskMarker)
        {
            ChatWindow window = ChatSetup.Bubble(character);
            ChatSetup.TapBubble(window);
            ChatSetup.Pick(game, ChatSetup.Options(window).Single());
            game.Run(30);
            TasksSetup.TapTaskOption(game, TasksSetup.TaskAt(taskMarker));
            TasksSetup.CollectDrops(game);
            game.Press<ProjectNoPostPopup>("HandleButtonPressed");
            game.Run(30);
        }

        [Fact]
        public void AKrewmatesPartyIsJoinedFromHerKredCardOnTheKrewChatAndItsGuestProjectPlayedToItsCollect()
        {
            using (var game = GroupSetup.InLocation())
            {
                // The second player, Mia: her profile and her krew, as her device sends them. The player finds her krew
                // with the krew tab's search and joins it from its row.
                game.FriendSends("/player_profile/friend-7", new System.Net.Http.StringContent("{\"Name\": \"Mia\", \"Sex\": \"girl\", \"Customizations\": {}, \"CustomizationColours\": {}}"));
                game.FriendSends("/group_create/friend-7", new System.Net.Http.StringContent("{\"name\": \"Mia Krew\", \"slogan\": \"party on\", \"private\": false}"));
                GroupJoinUI row = GroupMoreCreate.Search(game, "Mia", "Mia Krew");
                game.Press(row, "OnJoinButton");
                Assert.True(GroupRun.Until(game, () => game.Get<GroupManager>().JoinedGroup != null));

                // A party of the player's own at home, played to its collect (home keeps its project's name).
                GroupSetup.Home(game);
                game.Press<StartPartyButton>("OnButtonPress");
                Assert.True(GroupRun.Until(game, () => game.Get<PartyManager>().PlayerIsHostingParty()));
                PlayParty(game, ChatSetup.Placed(game, "_chat3_marker"), "shoot_task_marker");

                // Mia's party at her home; at the next start (the krew chat logs in) it is seen.
                game.FriendSends("/start_party/friend-7", new System.Net.Http.StringContent("{\"house\": \"home\", \"duration\": 3600, \"furniture_list\": [], \"max_progress\": 100, \"max_guests\": 4, \"guest_points\": 10, \"host_points\": 50}"));
                GroupSetup.Restart(game);
                var parties = game.Get<PartyManager>();
                Assert.True(GroupRun.Until(game, () => parties.CanShowRSVPButton("friend-7")));

                // On the krew Chat screen (the chat HUD's button), her avatar opens her kred card, whose RSVP, confirmed, joins her party.
                Assert.True(GroupRun.Until(game, () => game.Get<ChatManager>().IsInRoom));
                game.Press<ChatHUD>("OnChatButton");
                game.Run(10);
                GameSession.Tap(UnityEngine.Object.FindObjectsOfType<ChatAvatar>().Single(a => a.Id == "friend-7").gameObject);
                game.Run(5);
                GroupKredUI kred = UnityEngine.Object.FindObjectOfType<GroupKredUI>();
                Assert.True(((Component)PlaySetup.GetField(kred, "rsvpButton")).gameObject.activeSelf);
                // Its text: kred to send her, her name filled in.
                string kredText = ((gtUIText)PlaySetup.GetField(kred, "normalText")).text;
                Assert.Contains("Mia", kredText);
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_kred_text:kred_send").Replace("%name%", "Mia"), kredText);
                game.Press(kred, "OnRSVPButton");
                game.Run(5);
                game.Press<Alert>("HandlePositiveButtonPressed");
                Assert.True(GroupRun.Until(game, () => parties.GetCurrentParty() != null));
                Assert.Equal("friend-7", parties.GetCurrentParty().HostId);

                // At home she offers the party's chat; its guest project played to its collect leaves her party.
                BackKeyManager.Instance.OnBackKey();
                game.Run(10);
                CharacterFactory host = ChatSetup.Placed(game, "_chat3_marker");
                Assert.Equal("friend-7", host.NPCUniqueId);
                PlayParty(game, host, "party_task_marker");
                Assert.Null(parties.GetCurrentParty());
                Assert.Empty(game.Get<ProjectManager>().ProjectInstances);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void APartyCannotBeStartedAwayFromAHomeThatHosts()
        {
            using (var game = GroupSetup.InLocation())
            {
                TasksSetup.TravelBy(game, "exit_marker");
                Assert.Null(UnityEngine.Object.FindObjectOfType<StartPartyButton>());
                game.Get<PartyManager>().StartParty();
                game.Run(30);
                Assert.False(game.Get<PartyManager>().PlayerIsHostingParty());
            }
        }
    }

    /// <summary>Community events: contributions sent to the server and the progress shown against its goals.</summary>
    public class GroupCommunityEvent
    {
        [Fact]
        public void DropletsBoughtFromTheEventsScreenAreSentToTheCommunityEventOnceAndItsProgressShown()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                // At the krew event's level (its screen, open by itself, closed) the gift box button opens the event's
                // screen; the back key moves on to the community promo, whose OK, with its data's label, opens the IAP
                // screen's droplets tab. The pack is paid by the test's own call.
                PlaySetup.LevelUpTo(game, 5);
                var events = game.Get<CommunityEventManager>();
                Assert.True(GroupRun.Until(game, () => events.CommunityGoal == 100));   // the server's first goal
                Assert.Equal(0, events.CommunityProgress);
                var screen = ScreenSetup.Press<PromoScreen>(game, "Gacha");
                for (int i = 0; i < 3 && screen.CurrentPromo.PromoType != PromoTypes.Community; i++)
                {
                    BackKeyManager.Instance.OnBackKey();
                    game.Run(5);
                }
                Assert.False(string.IsNullOrEmpty(screen.CurrentPromo.EventButtonText));
                Assert.Equal(screen.CurrentPromo.EventButtonText, ShopSetup.OkText(game));
                CustomizeWardrobeTests.PressOk(game);
                game.Run(10);
                IAPItem pack = UnityEngine.Object.FindObjectsOfType<IAPItem>().Single(i => i.Product.Product == IAPProduct.ProductType.Droplets);
                AInAppPurchase.PayNextPurchase();
                game.Press(pack, "OnIAPItemClicked");
                Assert.True(PeopleSetup.RunUntil(() => UnityEngine.Object.FindObjectOfType<GiftContentsPopup>() != null));
                Assert.Equal(30, game.Get<VariableTable>().GetValue("dropletcontribution"));
                game.Run(10);
                game.Press<GiftContentsPopup>("HandleButtonPressed");   // collected: the receipt is consumed
                game.Run(10);
                // Sent at the player's interval during play; a restart doesn't send them again.
                Assert.True(GroupRun.Until(game, () => events.CommunityProgress == 30));
                Assert.Equal(0, game.Get<Player>().Data.GetValue("droplets"));
                GroupSetup.Restart(game);
                events = game.Get<CommunityEventManager>();
                Assert.True(GroupRun.Until(game, () => events.CommunityGoal == 100));
                Assert.Equal(30, events.CommunityProgress);
                Assert.Equal(0.3f, events.GetCommunityProgressPercentDisplay(), 3);
            }
        }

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
