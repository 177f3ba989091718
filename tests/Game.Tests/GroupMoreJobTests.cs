using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    /// <summary>The krew (group) popup as the group tab opens it to create a krew, and what the player types into it.</summary>
    static class GroupMoreCreate
    {
        /// <summary>Opens the create popup with the create button of the Contacts screen's group tab, and lets it open.</summary>
        public static GroupPopup Open(GameSession game)
        {
            game.Press(Tab(game), "OnCreateInviteButton");
            game.Run(5);
            return UnityEngine.Object.FindObjectsOfType<GroupPopup>().Last();
        }

        /// <summary>The Contacts screen's group tab (the screen opened with the bottom HUD's button, on that tab once in).</summary>
        public static GroupTab Tab(GameSession game)
        {
            var screen = UnityEngine.Object.FindObjectOfType<ContactsScreen>();
            if (screen == null)
            {
                screen = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                game.Run(10);
            }
            Assert.Equal(ContactsScreen.ScreenTab.Group, screen.CurrentTab);
            return screen.GetComponentInChildren<GroupTab>();
        }

        /// <summary>Searches krews by name with the group tab's search button and popup; returns the found krew's row.</summary>
        public static GroupJoinUI Search(GameSession game, string text, string krew)
        {
            game.Press(Tab(game), "OnSearchButton");
            game.Run(5);
            GroupPopup search = UnityEngine.Object.FindObjectsOfType<GroupPopup>().Last();
            Type(search, "NameKeyboardText", text);
            game.Press(search, "OnSubmitButton");
            GroupJoinUI row = null;
            Assert.True(GroupRun.Until(game, () => (row = UnityEngine.Object.FindObjectsOfType<GroupJoinUI>().FirstOrDefault(j => j.gameObject.activeInHierarchy && j.Base.SocialName == krew)) != null));
            return row;
        }

        /// <summary>Taps a keyboard text field of the popup and types the text (what the keyboard's polling sets), then done.</summary>
        public static void Type(GroupPopup popup, string field, string text)
        {
            var keyboardText = popup.GetComponentsInChildren<SelectableKeyboardText>(true).First(k => k.gameObject.name == field);
            GameSession.Tap(keyboardText.gameObject);
            Assert.True(keyboardText.IsKeyboardActive());
            keyboardText.Text = text;
        }

        public static string[] AlertTitles()
        {
            return UnityEngine.Object.FindObjectsOfType<Alert>().Select(p => TitleOf(p)).ToArray();
        }

        public static string[] SimpleTitles()
        {
            return UnityEngine.Object.FindObjectsOfType<SimplePopup>().Select(p => TitleOf(p)).ToArray();
        }

        public static string[] SimpleTexts()
        {
            return UnityEngine.Object.FindObjectsOfType<SimplePopup>().Select(p => TitleOf(p, "message")).ToArray();
        }

        static string TitleOf(Component popup, string part = "title")
        {
            var field = popup.GetType().GetField(part, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return ((gtUIText)field.GetValue(popup)).text;
        }

        public static string ListItem(GameSession game, string list)
        {
            return game.Get<ListManager>().GetRandomItem(gtHelpers.Hash(list));
        }
    }

    /// <summary>Creating a krew through the group popup: the name rules and the cost.</summary>
    public class GroupMoreKrewCreate
    {
        [Fact]
        public void ATooShortOrProfaneKrewNameIsRefusedBeforeAnyRequest()
        {
            using (var game = GroupSetup.InLocation())
            {
                var groups = game.Get<GroupManager>();
                game.Get<Player>().Data.SetValue("cash", groups.GroupCreateCashCost + 100);
                string tooShort = new string('a', groups.MinPopupTextLength - 1);
                string profane = "my darn krew";
                Assert.True(gtScriptableObject<gtStringManager>.Instance.DoesStringContainProfanity(profane));

                var refusals = new List<string>();
                foreach (string name in new[] { tooShort, profane })
                {
                    GroupPopup popup = GroupMoreCreate.Open(game);
                    GroupMoreCreate.Type(popup, "NameKeyboardText", name);
                    int alerts = GroupSetup.Popups<Alert>();
                    string[] before = GroupMoreCreate.SimpleTitles();
                    game.Press(popup, "OnSubmitButton");
                    game.Run(5);
                    Assert.Equal(alerts, GroupSetup.Popups<Alert>());
                    refusals.Add(GroupMoreCreate.SimpleTitles().Except(before).Single());
                }

                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_error_text:error_length_title"), refusals[0]);
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_error_text:error_profanity_title"), refusals[1]);
                Assert.Null(groups.JoinedGroup);
            }
        }

        [Fact]
        public void WithoutTheCashForAKrewTheMissingCurrencyPopupShowsInsteadOfTheConfirmation()
        {
            using (var game = GroupSetup.InLocation())
            {
                var groups = game.Get<GroupManager>();
                var data = game.Get<Player>().Data;
                Assert.True(groups.GroupCreateCashCost > 0);
                data.SetValue("cash", groups.GroupCreateCashCost - 1);

                GroupPopup popup = GroupMoreCreate.Open(game);
                GroupMoreCreate.Type(popup, "NameKeyboardText", "Star Krew");
                int alerts = GroupSetup.Popups<Alert>(), notEnough = GroupSetup.Popups<NotEnoughPopup>() + GroupSetup.Popups<CVAPopup>();
                game.Press(popup, "OnSubmitButton");
                game.Run(5);

                // The missing-currency popup: the CVA offer where one is set up for the currency, else the not-enough popup.
                Assert.Equal(notEnough + 1, GroupSetup.Popups<NotEnoughPopup>() + GroupSetup.Popups<CVAPopup>());
                Assert.Equal(alerts, GroupSetup.Popups<Alert>());
                Assert.Equal(groups.GroupCreateCashCost - 1, data.GetValue("cash"));
            }
        }
    }

    /// <summary>
    /// Crossover with the sister game (KK:H): its player id and this game's are shared through app groups (files under
    /// the data folder); the offers are on only when the server's remote setting crossover_enabled says so.
    /// </summary>
    public class GroupMoreCrossover
    {
        internal static string Const(string name)
        {
            return (string)typeof(CrossoverManager).GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetRawConstantValue();
        }

        /// <summary>The crossover as this game sets it up (CrossoverManager.AddAllCrossovers), or as the sister game sets up its side (with this game's server).</summary>
        internal static gtCrossGameData Side(bool thisGame, string thisGameServer = null)
        {
            string mine = thisGame ? Const("KNK_PlayerIdAppGroupKey") : Const("KKH_PlayerIdAppGroupKey");
            string other = thisGame ? Const("KKH_PlayerIdAppGroupKey") : Const("KNK_PlayerIdAppGroupKey");
            return new gtCrossGameData(CrossoverManager.CrossoverGame_KKH, Const("KKH_AppGroup_Solbetix"), Const("KKH_AppGroup_Zenmetor"), mine,
                thisGame ? Const("KKH_Url") : thisGameServer, other, Const("KKH_DeeplinkUrl"), Const("KKH_DeeplinkUrlRemoteConst"), Const("KKH_StoreUrl"), Const("KKH_StoreUrlRemoteConst"));
        }

        [Fact]
        public void EachGameReadsThePlayerIdTheOtherLeftInTheSharedAppGroupAndGetsNoVarsTheOtherServiceDoesNotHold()
        {
            using (var game = GroupSetup.InLocation())
            {
                gtCrossGameData here = Side(true), sister = Side(false);
                Assert.Equal(gtCrossGameData.NoPlayerId, here.OtherPlayerId);
                bool? noId = null;
                here.GetAllVars((id, ok) => noId = ok);
                Assert.False(noId);

                sister.SavePlayerIdToSharedData("kkh-player-7");
                here.SavePlayerIdToSharedData(game.Get<Player>().PlayerId);
                Assert.Equal("kkh-player-7", here.OtherPlayerId);
                Assert.Equal(game.Get<Player>().PlayerId, sister.OtherPlayerId);
                Assert.True(File.Exists(Path.Combine(game.DataFolder, "app_groups", Const("KKH_AppGroup_Solbetix") + ".txt")));

                bool? fetched = null;
                here.GetAllVars((id, ok) => fetched = ok);
                Assert.True(GroupRun.Until(game, () => fetched != null));
                Assert.False(fetched);
                Assert.Null(here.GetVar("promo_shown"));
            }
        }

        [Fact]
        public void WithCrossoverOnFromTheServerTheIdAndLevelAreLeftForTheSisterGameAndWithoutItNoOfferOrRewardComes()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var crossover = game.Get<CrossoverManager>();
                Assert.False(crossover.IsDisabled());   // the server stand-in's crossover_enabled
                // The sister game's side: this game's player id from the shared app group, its vars from this game's server.
                gtCrossGameData sister = Side(false, game.Get<NetworkManager>().CurrentServer.hostServer);
                Assert.Equal(game.Get<Player>().PlayerId, sister.OtherPlayerId);

                TasksSetup.TapTaskOption(game, TasksSetup.TaskAt("cafe_task_marker"));   // xp earned: the level is set for the sister game
                TasksSetup.CollectDrops(game);
                bool? fetched = null;
                sister.GetAllVars((id, ok) => fetched = ok);
                Assert.True(GroupRun.Until(game, () => fetched != null) && fetched.Value);
                Assert.Equal(game.Get<Player>().Data.CurrentLevel.ToString(), sister.GetVar("level"));

                // No sister game on this device: no id of its own to fetch vars for, so neither crossover offer starts.
                var promos = game.Get<PromoManager>();
                Assert.False(crossover.HasReceivedVars());
                Assert.False(promos.GetSpecialOffer(SpecialOffer.SpecialOffer_CrossoverKKFirst).IsActive);
                Assert.False(promos.GetSpecialOffer(SpecialOffer.SpecialOffer_CrossoverKKHFirst).IsActive);
                Assert.NotEqual(1, game.Get<VariableTable>().GetValue(CrossoverManager.AwardedKKHRewardsKey));
            }
        }

        [Fact]
        public void WithCrossoverOffTheSharedIdIsNeitherWrittenNorReadAndNoRewardIsOffered()
        {
            using (var game = new GameSession())
            {
                game.Get<NetworkManager>().RemoteConstantManager.Set("crossover_enabled", 0);   // the server's switch, off
                game.CreatePlayer();
                var crossover = game.Get<CrossoverManager>();
                Assert.True(crossover.IsDisabled());
                Side(false).SavePlayerIdToSharedData("kkh-player-7");
                int popups = GroupSetup.Popups<SimplePopup>();

                TasksSetup.TravelBy(game, "exit_marker");
                crossover.Initialize();
                crossover.LaunchKKH();
                game.Run(10);

                Assert.Equal("0", crossover.GetKKHGameId());
                Assert.Null(crossover.GetCrossoverVar(CrossoverManager.CrossoverGame_KKH, "promo_shown"));
                Assert.False(crossover.HasReceivedVars());
                Assert.Equal(gtCrossGameData.NoPlayerId, Side(false).OtherPlayerId);
                Assert.Equal(popups, GroupSetup.Popups<SimplePopup>());
                Assert.NotEqual(1, game.Get<VariableTable>().GetValue(CrossoverManager.AwardedKKHRewardsKey));
            }
        }
    }

    /// <summary>Group vs group (GvG) events: the krew's queue and match leaderboard on the game server stand-in.</summary>
    public class GroupMoreGvg
    {
        [Fact]
        public void AKrewIsQueuedForTheRunningGvgEventAndItsPartyPointsGiveItsPlacement()
        {
            using (var game = GroupSetup.InLocation())
            {
                var promos = game.Get<PromoManager>();
                Assert.True(GroupRun.Until(game, () => promos.GetActiveEventPromo() != null && promos.GvgServer != null));
                Promo gvg = promos.GetActiveEventPromo();
                Assert.Equal(PromoEventTypes.Gvg, gvg.PromoEventType);
                uint? queued = null;
                promos.GvgServer.OnGroupQueued += t => queued = t;
                GroupSetup.CreateKrew(game, "Clash Krew");
                Assert.True(GroupRun.Until(game, () => queued != null));   // the promo queues the new krew

                // A party hosted during the event (its button at home, entered again) earns the krew its points.
                GroupSetup.Home(game);
                game.Press<StartPartyButton>("OnButtonPress");
                Assert.True(GroupRun.Until(game, () => game.Get<PartyManager>().PlayerIsHostingParty()));
                System.Threading.Thread.Sleep(1100);   // the server's matchmaking wait
                // The promo asks for the match's leaderboard once matched, and again every 30 s of play.
                int points = 0;
                promos.GvgServer.OnLeaderboardResponse += board => points = promos.GvgServer.GetGroupPoints();
                for (int i = 0; i < 40 && points == 0; i++)
                    FrameDriver.Step(1f);
                Assert.Equal(1, promos.GvgServer.LeaderboardData.Placement);
                Assert.Equal("1st", promos.GvgServer.GetPlacementString());
                Assert.True(points > 0);
            }
        }

        [Fact]
        public void AFailedMatchStatusCheckIsTriedAgainFiveSecondsLaterNotEveryFrame()
        {
            using (var game = GroupSetup.InLocation())
            {
                var promos = game.Get<PromoManager>();
                Assert.True(GroupRun.Until(game, () => promos.GetActiveEventPromo() != null && promos.GvgServer != null));
                uint? queued = null;
                promos.GvgServer.OnGroupQueued += t => queued = t;
                GroupSetup.CreateKrew(game, "Clash Krew");
                Assert.True(GroupRun.Until(game, () => queued != null));
                // The connection is lost during the matchmaking wait: the status check at its end fails.
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                game.Get<NetworkManager>().CurrentServer.hostServer = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Func<int> failures = () => { lock (Debug.History) return Debug.History.Count(l => l.Contains("Promo.UpdatePromo - GetGroupStatus returned")); };
                int before = failures();
                Assert.True(GroupRun.Until(game, () => failures() == before + 2));   // the wait's end, and the retry
                // Three seconds of play after the retry failed: no check yet.
                for (int i = 0; i < 90; i++)
                {
                    game.Run(1);
                    System.Threading.Thread.Sleep(2);
                }
                Assert.Equal(before + 2, failures());
            }
        }

        [Fact]
        public void AGvgRequestWithoutAnEventOrAKrewIsNotSent()
        {
            using (var game = GroupSetup.InLocation())
            {
                var gvg = new GvgNetworkLayer();
                var answers = new List<GvgNetworkLayer.GvgServerErrorCode>();
                int requests = GroupSetup.Popups<pellaNo.Web.gtRequest>();
                gvg.GetGroupStatus(string.Empty, "krew-1", answers.Add);
                gvg.QueueGroup("gvg-1", null, answers.Add);
                gvg.GetMatchLeaderboard(null, "krew-1", answers.Add);
                Assert.Equal(requests, GroupSetup.Popups<pellaNo.Web.gtRequest>());
                game.Run(60);
                Assert.Empty(answers);
            }
        }
    }
}
