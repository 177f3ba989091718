using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.Web;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

namespace Game.Tests
{
    /// <summary>Shop helpers: the game's clock, the gift box screen's buy button on a box, and the data the game read.</summary>
    static class ShopSetup
    {
        /// <summary>
        /// The game's clock is its server's time (gtTime.SecondsSince1970: the time the server's update check last
        /// answered, plus the time since). No server answers here, so before a game that has reached its server once
        /// the clock reads about 0 and nothing timed (events, sales, offers) runs. This sets the time as the update
        /// check's answer does (gtTime.SetServerTime) and puts the clock back when disposed, for the tests after.
        /// </summary>
        public static System.IDisposable ServerClock()
        {
            pellaNo.gtTime.SetServerTime((uint)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            return new ClockReset();
        }

        sealed class ClockReset : System.IDisposable
        {
            public void Dispose()
            {
                typeof(pellaNo.gtTime).GetField("serverTimeFromServer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0u);
                pellaNo.gtTime.lastServerTimeFromServer = 0;
            }
        }

        /// <summary>
        /// The gacha screen, reached with the bottom HUD's gift box button (the running event's Promos screen comes
        /// first; closing it moves on to the gacha), and its card of the one box.
        /// </summary>
        public static GiftboxUI GachaCard(GameSession game)
        {
            ScreenSetup.Press<PromoScreen>(game, "Gacha");
            game.CloseEventScreen();
            return Object.FindObjectsOfType<GiftboxUI>().Single(c => c.gameObject.activeInHierarchy);
        }

        /// <summary>The label of the bottom HUD's OK, which the Promos screen sets for its promo.</summary>
        public static string OkText(GameSession game)
        {
            var ok = (BottomHudOkButton)PlaySetup.GetField(game.Get<UIManager>().GetUIObjectComponent<BottomHUD>(), "okButton");
            Assert.True(ok.gameObject.activeInHierarchy);
            return ((pellaNo.UI.gtUIText)PlaySetup.GetField(ok, "mainText")).text;
        }

        public static int SaleMinLevel(GameSession game, string type)
        {
            var sales = (IList)typeof(SaleManager).GetField("activeSales", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Get<SaleManager>());
            return sales.Cast<SaleManager.ActiveSaleData>().First(s => s.Category.ToString().ToLower() == type).MinLevel;
        }
    }

    /// <summary>Promos: the event running now (PromoManager/eventTimingCsv, GameContent/LocalPromos) and its rewards.</summary>
    public class ShopPromoTests
    {
        [Fact]
        public void SpendingGemsInTheEventThatStartsAfterTheTutorialEarnsItsRewardAtItsCostAndTheProgressIsKept()
        {
            using (ShopSetup.ServerClock())
            using (var game = new GameSession())
            {
                // Before the tutorial's end (the bottom HUD, whose OK is the screen's, is hidden) no event runs: its
                // screen doesn't open by itself, on arrival or after a restart.
                game.CreatePlayer();
                Assert.Null(game.Get<PromoManager>().GetActiveEventPromo());
                Assert.Null(Object.FindObjectOfType<PromoScreen>());
                game.Restart();
                game.Run(60);
                Assert.Null(Object.FindObjectOfType<PromoScreen>());

                // Past the tutorial, at the event's level, its screen opens by itself; its OK moves on to the featured
                // promo, whose link button shows the data's text and opens its page, and its No Thanks closes the
                // screen, which stays closed (its open delay).
                PlaySetup.PlayFirstQuest(game);
                PlaySetup.LevelUp(game);
                var promos = game.Get<PromoManager>();
                Promo promo = promos.GetActiveEventPromo();
                var screen = Object.FindObjectOfType<PromoScreen>();
                Assert.Equal(promo.PromoID, screen.CurrentPromo.PromoID);
                Assert.Equal("OK", ShopSetup.OkText(game));
                CustomizeWardrobeTests.PressOk(game);
                Promo featured = screen.CurrentPromo;
                Assert.Equal(PromoTypes.Featured, featured.PromoType);
                Assert.True(((GameObject)PlaySetup.GetField(screen, "urlButton")).activeInHierarchy);
                Assert.False(string.IsNullOrEmpty(featured.ExternalLinkDisplay));
                Assert.Equal(featured.ExternalLinkDisplay, ((pellaNo.UI.gtUIText)PlaySetup.GetField(screen, "urlButtonText")).text);
                Assert.StartsWith("https://", featured.ExternalLink);
                game.Press(screen, "OnUrlButtonClicked");
                lock (Debug.History) Assert.Equal("Application.OpenURL: " + featured.ExternalLink, Debug.History.Last(l => l.StartsWith("Application.OpenURL")));
                game.Press(screen, "CloseCurrentPromo");
                game.Run(5);
                Assert.Null(game.Get<UIManager>().CurrentUIScreen);
                Assert.Null(Object.FindObjectOfType<PromoScreen>());
                Assert.Equal(PromoEventTypes.GemSpending, promo.PromoEventType);
                PromoReward reward = promo.Rewards[0];
                var data = game.Get<Player>().Data;
                data.IncrementValue("gems", reward.Cost + 10);
                Assert.Equal(0, promo.CurrentEventProgress); // gaining gems is no progress
                int cash = data.GetValue("cash");

                data.AdjustValue("gems", -(reward.Cost - 1));
                game.Run(5);
                Assert.Equal(reward.Cost - 1, promo.CurrentEventProgress);
                Assert.NotNull(Object.FindObjectOfType<EventPopIn>()); // the progress notice in the tray
                Assert.Null(Object.FindObjectOfType<GiftContentsPopup>());

                data.AdjustValue("gems", -1);
                game.Run(5);
                Assert.Equal(reward.Cost, promo.CurrentEventProgress);
                Assert.NotNull(Object.FindObjectOfType<GiftContentsPopup>());
                // The reward drops on screen; the player collects it.
                game.Get<RewardManager>().TriggerAllRewards();
                game.Run(5);
                Assert.Equal(cash + reward.Amount, data.GetValue(reward.StringValue1));
                Assert.Equal(0, game.Exceptions);

                game.Restart();
                Assert.Equal(reward.Cost, game.Get<PromoManager>().GetActiveEventPromo().CurrentEventProgress);
            }
        }

        [Fact]
        public void ARewardCostingMoreThanTheProgressIsRefused()
        {
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.PastTutorial())
            {
                PlaySetup.LevelUpTo(game, 2);   // the event's level
                var promos = game.Get<PromoManager>();
                Promo promo = promos.GetActiveEventPromo();
                PromoReward reward = promo.Rewards[0];
                var data = game.Get<Player>().Data;
                int cash = data.GetValue(reward.StringValue1);
                Assert.False(promos.GivePromoReward(reward, false, promo.PromoType, reward.Cost - 1, promo.PromoID));
                Assert.Equal(cash, data.GetValue(reward.StringValue1));
                Assert.True(promos.GivePromoReward(reward, false, promo.PromoType, reward.Cost, promo.PromoID));
                Assert.Equal(cash + reward.Amount, data.GetValue(reward.StringValue1));
            }
        }
    }

    /// <summary>Special offers (PromoManager/offersCsv, GameContent/Offers): an offer starts when the player reaches its level, and is bought.</summary>
    public class ShopSpecialOfferTests
    {
        [Fact]
        public void AnOfferStartsAtItsLevelForItsDurationAndStaysActiveAfterARestart()
        {
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.InLocation())
            {
                var promos = game.Get<PromoManager>();
                SpecialOffer offer = promos.Offers["shop_offer"];
                uint duration = offer.Data.StartTime; // before it starts, the offer's start holds its length
                var data = game.Get<Player>().Data;
                Assert.True(data.CurrentLevel < offer.Data.LevelReq);
                game.Run(5);
                Assert.False(offer.IsActive);
                Assert.False(promos.IsPromoActive("shop_offer"));

                PlaySetup.LevelUpTo(game, offer.Data.LevelReq);
                game.Run(5);
                Assert.True(offer.IsActive);
                Assert.True(promos.IsPromoActive("shop_offer"));
                Assert.True(promos.HasActiveOffer());
                uint end = offer.Data.EndTime;
                Assert.Equal(duration, end - offer.Data.StartTime);
                Assert.Equal(0, game.Exceptions);

                game.Get<SaveGameManager>().TriggerSave(true, false, false);
                game.Run(2);
                game.Restart();
                SpecialOffer again = game.Get<PromoManager>().Offers["shop_offer"];
                Assert.True(again.IsActive);
                Assert.Equal(end, again.Data.EndTime);
            }
        }

        /// <summary>
        /// The Starter Offer bought on the Promos screen by its OK, through billing (its product in IAPManager/iapTextFile,
        /// named by PromoManager/offersCsv): unpaid first, then paid by the test's own call, validated, granted by the
        /// reward popup's collect and consumed, once.
        /// </summary>
        [Fact]
        public void TheStarterOfferIsBoughtByItsOKUnpaidFirstThenPaidAndItsRewardIsGrantedOnce()
        {
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.PastTutorial())
            {
                var promos = game.Get<PromoManager>();
                SpecialOffer offer = promos.Offers["shop_offer"];
                PlaySetup.LevelUpTo(game, offer.Data.LevelReq);
                Assert.True(offer.IsActive);
                var data = game.Get<Player>().Data;
                var vars = game.Get<VariableTable>();
                PromoReward reward = Assert.Single(offer.Data.Rewards);
                int cash = data.GetValue(reward.StringValue1);

                // The gift box button opens the running promos' screen; No Thanks moves on to the offer, whose OK
                // shows its product's store price (the billing stand-in lists none), not the "$" of a product not found.
                var screen = ScreenSetup.Press<PromoScreen>(game, "Gacha");
                for (int i = 0; i < 5 && screen.CurrentPromo.PromoID != offer.UniqueId; i++)
                {
                    game.Press(screen, "CloseCurrentPromo");
                    game.Run(5);
                }
                Assert.Equal(offer.UniqueId, screen.CurrentPromo.PromoID);
                IAPProduct product = game.Get<IAPManager>().GetIAPProduct(offer.StoreIapId);
                Assert.NotNull(product);
                Assert.Equal(game.Get<IAPManager>().GetFormattedPrice(product), ShopSetup.OkText(game));

                // Unpaid: billing answers cancelled, the failure popup shows and nothing is granted.
                CustomizeWardrobeTests.PressOk(game);
                lock (Debug.History) Assert.DoesNotContain(Debug.History, l => l.Contains("was not found!"));
                Assert.Equal(cash, data.GetValue(reward.StringValue1));
                Assert.Equal(0, vars.GetValue("has_purchased_iap"));
                Assert.False(offer.IsExpired);
                game.Press<SimplePopup>("HandleButtonPressed");
                game.Run(5);

                // Paid: receipt validation finds the billing's receipt, the reward popup's collect grants the offer's
                // reward and consumes the receipt, and the offer ends.
                AInAppPurchase.PayNextPurchase();
                CustomizeWardrobeTests.PressOk(game);
                Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<GiftContentsPopup>() != null));
                Assert.True(offer.IsExpired);
                game.Run(10);
                game.Press<GiftContentsPopup>("HandleButtonPressed");
                game.Run(10);
                Assert.Equal(cash + reward.Amount, data.GetValue(reward.StringValue1));
                Assert.Equal(1, vars.GetValue(IAPManager.NumIapPurchasedVarKey));
                Assert.Null(AInAppPurchase.GetReceiptBySku(product.ProductId));
                Assert.False(promos.IsPromoActive(offer.UniqueId));
                Assert.Equal(0, vars.GetValue("is_cheater"));
                Assert.Equal(0, game.Exceptions);

                // Once: after a restart it is neither granted again nor offered.
                game.PlayPastAutosave();
                game.Restart();
                game.Run(60);
                Assert.Null(Object.FindObjectOfType<GiftContentsPopup>());
                Assert.Equal(cash + reward.Amount, game.Get<Player>().Data.GetValue(reward.StringValue1));
                Assert.True(game.Get<PromoManager>().Offers[offer.UniqueId].IsExpired);
                Assert.False(game.Get<PromoManager>().IsPromoActive(offer.UniqueId));
            }
        }
    }

    /// <summary>
    /// The crossover with the sister game (CrossoverManager, SpecialOffer): the sister game can't run here, so the test
    /// does its part as it would: its player id left in the shared app group, its promo_shown variable set on its own
    /// service (the code's address for it). With "0" the first crossover offer starts; with "2" (its player reached the
    /// reward's level) the reward popup opens on the next start, and collect pays crossover_kk_first's rewards, once.
    /// </summary>
    public class ShopCrossoverTests
    {
        /// <summary>The sister game sets its player's promo_shown on its service.</summary>
        static void SisterSets(string promoShown)
        {
            var set = new WWW(GroupMoreCrossover.Const("KKH_Url") + "xover_set/sister-player-7/promo_shown/" + promoShown, System.Text.Encoding.UTF8.GetBytes("post"));
            Assert.True(PeopleSetup.RunUntil(() => set.isDone) && set.error == null);
        }

        [Fact]
        public void TheSisterGamesVariablesStartTheOfferAndItsRewardPopupPaysOnce()
        {
            using (var game = new GameSession())
            {
                GroupMoreCrossover.Side(false).SavePlayerIdToSharedData("sister-player-7");
                SisterSets("0");
                game.CreatePlayer();
                Assert.True(PeopleSetup.RunUntil(() => game.Get<PromoManager>().GetSpecialOffer(SpecialOffer.SpecialOffer_CrossoverKKFirst).IsActive));
                // Its screen, open by itself, stays closed once the player has left it.
                Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<PromoScreen>() != null));
                game.CloseEventScreen();
                game.Run(60);
                Assert.Null(Object.FindObjectOfType<PromoScreen>());

                SisterSets("2");
                game.PlayPastAutosave();
                game.Restart();
                var data = game.Get<Player>().Data;
                int paid = data.GetValue("cash") + game.Get<PromoManager>().GetSpecialOffer(SpecialOffer.SpecialOffer_CrossoverKKFirst).Data.Rewards.Sum(r => r.Amount);
                Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<SimplePopup>() != null));
                game.Run(10);
                game.Press<SimplePopup>("HandleButtonPressed");
                game.Run(5);
                TasksSetup.CollectDrops(game);
                Assert.Equal(paid, data.GetValue("cash"));

                // Once: the next start reads the same variable and offers nothing more.
                game.PlayPastAutosave();
                game.Restart();
                Assert.True(PeopleSetup.RunUntil(() => game.Get<CrossoverManager>().HasReceivedVars()));
                game.Run(10);
                Assert.Null(Object.FindObjectOfType<SimplePopup>());
                Assert.Equal(paid, game.Get<Player>().Data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Gacha: a gift box bought on the gacha screen and drawn in the gift select screen (GachaManager, GiftboxUI, GiftSelectScreen).</summary>
    public class ShopGachaTests
    {
        [Fact]
        public void ABoxBoughtOnTheGachaScreenOpensInGiftSelect()
        {
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.PastTutorial())
            {
                var gacha = game.Get<GachaManager>();
                var box = gacha.Data.Giftboxes["shop_box"];
                var data = game.Get<Player>().Data;
                data.IncrementValue("gems", box.OpenCost + 3);
                int gems = data.GetValue("gems"), cash = data.GetValue("cash");

                game.Press(ShopSetup.GachaCard(game), "OnBuyButton");
                // The screen lists the one box on sale, not the data's daily box that has ended.
                Assert.Equal(1, Object.FindObjectOfType<GachaScreen>().GetCount());
                game.Run(2);
                game.Press<Alert>("HandlePositiveButtonPressed");
                game.Run(10);
                Assert.Equal(gems - box.OpenCost, data.GetValue("gems"));
                Assert.Equal(1, gacha.PendingGiftboxes["shop_box"]);

                // The gift select screen opens on the box with its nine gifts; the one picked (the box's cash, the only
                // item drawn) is the player's, and the box is no longer pending.
                var select = Object.FindObjectOfType<GiftSelectScreen>();
                GiftItemOpen[] gifts = select.GetComponentsInChildren<GiftItemOpen>();
                Assert.Equal(9, gifts.Length);
                game.Press(gifts[4], "OnPressed");
                game.Run(10);
                var item = box.GiftboxItems["shop_cash"];
                Assert.Equal(cash + item.Quantity, data.GetValue("cash"));
                Assert.False(gacha.PendingGiftboxes.ContainsKey("shop_box") && gacha.PendingGiftboxes["shop_box"] > 0);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void WithoutEnoughGemsTheBoxIsRefusedWithTheNotEnoughPopup()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var gacha = game.Get<GachaManager>();
                var data = game.Get<Player>().Data;
                data.SetValue("gems", gacha.Data.Giftboxes["shop_box"].OpenCost - 1);

                game.Press(ShopSetup.GachaCard(game), "OnBuyButton");
                game.Run(2);
                Assert.Null(Object.FindObjectOfType<Alert>());
                Assert.NotNull(Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Equal(gacha.Data.Giftboxes["shop_box"].OpenCost - 1, data.GetValue("gems"));
                Assert.False(gacha.PendingGiftboxes.ContainsKey("shop_box"));
            }
        }
    }

    /// <summary>Sales (SaleManager/activeSaleData): the gift box sale prices boxes at their sale cost from its level on.</summary>
    public class ShopSaleTests
    {
        [Fact]
        public void TheGiftboxSaleChargesTheSalePriceFromItsMinimumLevel()
        {
            using (ShopSetup.ServerClock())
            using (var game = PlaySetup.PastTutorial())
            {
                var sales = game.Get<SaleManager>();
                var box = game.Get<GachaManager>().Data.Giftboxes["shop_box"];
                var data = game.Get<Player>().Data;
                int minLevel = ShopSetup.SaleMinLevel(game, "giftbox");
                Assert.True(data.CurrentLevel < minLevel);
                Assert.False(sales.GetSaleActive("giftbox"));

                PlaySetup.LevelUpTo(game, minLevel);
                Assert.True(sales.GetSaleActive("giftbox"));
                data.IncrementValue("gems", box.OpenCost);
                int gems = data.GetValue("gems");
                game.Press(ShopSetup.GachaCard(game), "OnBuyButton");
                game.Run(2);
                game.Press<Alert>("HandlePositiveButtonPressed");
                game.Run(5);
                Assert.True(box.SaleOpenCost > 0 && box.SaleOpenCost < box.OpenCost);
                Assert.Equal(gems - box.SaleOpenCost, data.GetValue("gems"));
                Assert.Equal(1, game.Get<GachaManager>().PendingGiftboxes["shop_box"]);
            }
        }
    }

    /// <summary>Gifting: currency gifts that arrive as messages (GiftingNetworkLayer, GiftingEngine, RewardClaimer).</summary>
    public class ShopGiftingTests
    {
        static void Deliver(GameSession game, uint id, string hash, int type, int amount, string text = "A gift")
        {
            var gift = new Dictionary<string, object> { { "type", type }, { "val", amount } };
            if (text != null) gift["msg"] = text;
            var message = gtMessage.CreateFromDict(new Dictionary<string, object>
            {
                { "from_uuid", "fyber" }, { "msg_type", (uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem },
                { "hash", hash }, { "ts", 0.0 }, { "sender_ver", "1" }, { "id", id }, { "msg_data", gift }
            });
            var handlers = (IDictionary)typeof(gtMessagingManager).GetField("handlers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Get<MessagingManager>());
            ((gtMessagingManager.MessageHandler)handlers[(uint)GiftingMessageTypes.SendGiftMessageType.GiftTypeGiftItem])(new List<gtMessage> { message });
            game.Run(3);
        }

        [Fact]
        public void ACurrencyGiftIsCreditedOnceEvenWhenItsMessageArrivesTwice()
        {
            using (var game = PlaySetup.InLocation())
            {
                var data = game.Get<Player>().Data;
                int cash = data.GetValue("cash");
                Deliver(game, 77, "gift-hash-77", 0, 40);
                SimplePopup popup = Object.FindObjectOfType<SimplePopup>();
                Assert.NotNull(popup);
                game.Press(popup, "HandleButtonPressed");
                game.Run(3);
                game.Get<RewardManager>().TriggerAllRewards();
                game.Run(3);
                Assert.Equal(cash + 40, data.GetValue("cash"));

                Deliver(game, 77, "gift-hash-77", 0, 40);
                Assert.Null(Object.FindObjectOfType<SimplePopup>());
                game.Get<RewardManager>().TriggerAllRewards();
                game.Run(3);
                Assert.Equal(cash + 40, data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ACurrencyGiftWithoutAStatusTextIsCreditedToo()
        {
            using (var game = PlaySetup.InLocation())
            {
                var data = game.Get<Player>().Data;
                int cash = data.GetValue("cash");
                Deliver(game, 78, "gift-hash-78", 0, 30, null);
                game.Press(Object.FindObjectOfType<SimplePopup>(), "HandleButtonPressed");
                game.Run(3);
                game.Get<RewardManager>().TriggerAllRewards();
                game.Run(3);
                Assert.Equal(cash + 30, data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }

        /// <summary>
        /// Gifts the first locked item to that friend, as the customization screen does when the player gifts a friend
        /// the chosen clothes; plays until the game answers with its "sent" popup or its "try again" alert.
        /// </summary>
        static StoreItem GiftTo(GameSession game, Friend friend, System.Action sent)
        {
            var gifting = game.Get<GiftingEngine>();
            var player = game.Get<Player>();
            StoreItem item = game.Get<CustomizationEngine>().GetStoreItems(player.Sex).Values.SelectMany(l => l).First(i => !player.CustomizationHandler.IsItemUnlocked(i.Name));
            gifting.OnGiftSent = () => sent();
            gifting.CustCharType = GiftingEngine.CharacterType.Friend;
            gifting.CustFriend = friend;
            gifting.SendGiftedItems(new[] { item.Name }, new Dictionary<string, string>(), new Dictionary<string, string>());
            Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<Alert>() != null || Object.FindObjectOfType<SimplePopup>() != null));
            game.Run(3);
            return item;
        }

        [Fact]
        public void AGiftToAFriendGoesToTheServerAndThePlayerIsToldItWasSent()
        {
            using (var game = PlaySetup.InLocation())
            {
                // The friend's device has sent her profile, so the server knows her; the player gets it from there.
                var player = game.Get<Player>();
                game.FriendSends("/player_profile/friend-7", new System.Net.Http.StringContent("{\"Name\": \"Mia\", \"Sex\": \"girl\", \"Customizations\": {}, \"CustomizationColours\": {}}"));
                Friend friend = null;
                game.Get<SocialManager>().GetFriendFromServer("friend-7", (f, data) => friend = f);
                Assert.True(PeopleSetup.RunUntil(() => friend != null));

                bool done = false;
                StoreItem item = GiftTo(game, friend, () => done = true);
                Assert.Null(Object.FindObjectOfType<Alert>());
                // The "sent" popup's title and its text naming the friend.
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:sent_gift_title"), Assert.Single(GroupMoreCreate.SimpleTitles()));
                Assert.Contains(friend.Name, GroupMoreCreate.SimpleTexts()[0]);
                game.Press<SimplePopup>("HandleButtonPressed");
                game.Run(3);
                Assert.True(done);
                // The gift is the friend's: nothing unlocks here.
                Assert.False(player.CustomizationHandler.IsItemUnlocked(item.Name));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AFriendsClothesGiftComesToThePlayerWithTheGiftReceivedPopup()
        {
            using (var game = PlaySetup.InLocation())
            {
                // The friend's gift of a locked item, as her device's gift request sends it: the gift message (type
                // MsgTypeSimple) from her id to the player's queue.
                var player = game.Get<Player>();
                StoreItem item = game.Get<CustomizationEngine>().GetStoreItems(player.Sex).Values.SelectMany(l => l).First(i => !player.CustomizationHandler.IsItemUnlocked(i.Name));
                string gift = "{\"gifts\": [\"" + item.Name + "\"], \"msg_type\": " + (uint)GiftingMessageTypes.ClientMessageType.MsgTypeSimple
                    + ", \"sender_ver\": \"1\", \"recip_uuid\": \"" + player.PlayerId + "\", \"from_uuid\": \"friend-7\"}";
                game.FriendSends("/msg/" + player.PlayerId, new System.Net.Http.StringContent("{\"msg_data\": " + gift + "}"));

                // The player's game finds the message in its queue on its next check (every 30 s).
                for (int i = 0; i < 60 && Object.FindObjectOfType<UnpaidItemsPopup>() == null; i++)
                    FrameDriver.Step(1f);
                var popup = Object.FindObjectOfType<UnpaidItemsPopup>();
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:gift_received_title"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "title")).text);
                Assert.EndsWith(GroupMoreCreate.ListItem(game, "popup_text:gift_received").Replace("%friend_name%", ""), ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "message")).text);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AGiftToAPlayerTheServerDoesntKnowReportsTheFailure()
        {
            using (var game = PlaySetup.InLocation())
            {
                bool done = false;
                GiftTo(game, new Friend("friend-1", "Fran", "fran", 0, 1, null, 0, Player.SexType.girl, 0, 0), () => done = true);

                // The server answers that it has no such player: the "try again / cancel" alert, not the "sent" popup.
                Assert.Null(Object.FindObjectOfType<SimplePopup>());
                game.Press<Alert>("HandleNegativeButtonPressed");
                game.Run(3);
                Assert.True(done);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
