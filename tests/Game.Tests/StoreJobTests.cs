using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

namespace Game.Tests
{
    static class StoreSetup
    {
        /// <summary>The free offers' terms (freeOffersCsv: level 3 reached by play, a second session, an hour in the game) met: the top HUD shows its gems and cash boxes.</summary>
        public static void FreeOffersDue(GameSession game)
        {
            PlaySetup.LevelUpTo(game, 3);
            game.Get<VariableTable>().SetValue("sessions", 2);
            game.Get<VariableTable>().SetValue("ttig", 3600);
            game.Run(2);
        }

        /// <summary>Taps a box of the top HUD (getMoreGemsBox, getMoreCashBox, getMoreEnergyBox).</summary>
        public static void TapBox(GameSession game, string box)
        {
            var top = game.Get<UIManager>().GetUIObjectComponent<TopHUD>();
            ScreenSetup.Tap(game, ((GameObject)PlaySetup.GetField(top, box)).GetComponent<UnityEngine.UI.Button>());
        }
    }

    /// <summary>The top HUD's boxes: each opens the IAP screen on its packs (or turns the open screen to them).</summary>
    public class StoreTopHudBoxTests
    {
        static IAPProduct.ProductType[] Packs()
        {
            return Object.FindObjectsOfType<IAPItem>().Select(i => i.Product.Product).Distinct().ToArray();
        }

        [Fact]
        public void TheGemsCashAndEnergyBoxesOpenTheIAPScreenOnTheirPacks()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                StoreSetup.FreeOffersDue(game);
                StoreSetup.TapBox(game, "getMoreCashBox");
                Assert.Equal(new[] { IAPProduct.ProductType.Cash }, Packs());
                StoreSetup.TapBox(game, "getMoreGemsBox");
                Assert.Equal(new[] { IAPProduct.ProductType.KGems }, Packs());
                BackKeyManager.Instance.OnBackKey();
                game.Run(10);

                game.Get<Player>().Data.Energy = 3;   // spent down: the refill box shows
                game.Run(2);
                StoreSetup.TapBox(game, "getMoreEnergyBox");
                Assert.Equal(new[] { IAPProduct.ProductType.Energy }, Packs());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Currency packs bought on the IAP screen through billing (IAPManager, AndroidIAPModule, the billing stand-in).</summary>
    public class StoreCurrencyPackTests
    {
        [Fact]
        public void APackBoughtOnTheIAPScreenStaysUnpaidAndOncePaidIsValidatedGrantedAndConsumed()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var data = game.Get<Player>().Data;
                var vars = game.Get<VariableTable>();
                // The top HUD (shown from the tutorial's end): its gems box opens the screen.
                StoreSetup.FreeOffersDue(game);
                int gems = data.GetValue("gems");
                StoreSetup.TapBox(game, "getMoreGemsBox");
                Assert.NotNull(Object.FindObjectOfType<IAPScreen>());
                IAPItem pack = Object.FindObjectsOfType<IAPItem>().First(i => i.Product.ProductId == "kgems_1");

                // Unpaid: billing answers cancelled, the failure popup shows and nothing is granted.
                game.Press(pack, "OnIAPItemClicked");
                game.Run(10);
                Assert.Equal(gems, data.GetValue("gems"));
                Assert.Equal(0, vars.GetValue("has_purchased_iap"));
                SimplePopup failed = Object.FindObjectOfType<SimplePopup>();
                Assert.NotNull(failed);
                game.Press(failed, "HandleButtonPressed");
                game.Run(5);

                // Paid by the test's own call: receipt validation finds the receipt the billing issued, and the reward
                // popup's collect grants the pack and consumes the receipt.
                AInAppPurchase.PayNextPurchase();
                game.Press(pack, "OnIAPItemClicked");
                Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<GiftContentsPopup>() != null));
                Assert.Equal(1, vars.GetValue(IAPManager.NumIapPurchasedVarKey));
                game.Run(10);
                game.Press<GiftContentsPopup>("HandleButtonPressed");
                game.Run(10);
                // The pack's listed amount, once.
                Assert.Equal(gems + pack.Product.Amount, data.GetValue("gems"));
                Assert.Null(AInAppPurchase.GetReceiptBySku("kgems_1"));
                Assert.Equal(0, vars.GetValue("is_cheater"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>The shop event's reward for gems spent on the IAP screen, queued while the screen is open.</summary>
    public class StoreEventRewardTests
    {
        [Fact]
        public void TheEventRewardForGemsSpentOnTheIAPScreenShowsOnceTheScreenHasClosed()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                PlaySetup.LevelUpTo(game, 2);   // the event's level
                var data = game.Get<Player>().Data;
                data.SetValue("gems", 20);
                data.Energy = 3;   // spent down: the top HUD's refill box shows
                game.Run(2);
                StoreSetup.TapBox(game, "getMoreEnergyBox");
                game.Press(Object.FindObjectsOfType<IAPItem>().First(i => i.Product.ProductId == "energy_1"), "OnIAPItemClicked");
                game.Run(5);
                game.Press<Alert>("HandlePositiveButtonPressed");
                game.Run(10);
                Assert.Equal(15, data.GetValue("gems"));
                Assert.Null(Object.FindObjectOfType<GiftContentsPopup>());

                BackKeyManager.Instance.OnBackKey();
                game.Run(10);
                Assert.Null(Object.FindObjectOfType<IAPScreen>());
                Assert.NotNull(Object.FindObjectOfType<GiftContentsPopup>());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Clothes tried on in the wardrobe and paid at its checkout: the OK button's spend popup, its buy, the not-enough popup.</summary>
    public class StoreClothesTests
    {
        /// <summary>Presses the wardrobe's OK and the buy button of the spend popup that it opens for unpaid clothes.</summary>
        static void Checkout(GameSession game)
        {
            CustomizeWardrobeTests.PressOk(game);
            game.Run(5);
            game.Press<LevelupPopup>("HandleButtonPressed");
            game.Run(5);
        }

        [Fact]
        public void ClothesAreBoughtForCashAtCheckoutAndRefusedWithTheNotEnoughPopupWhenCashIsShort()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var player = game.Get<Player>();
                PlaySetup.LevelUpTo(game, 2);
                StoreItem item = game.Get<CustomizationEngine>().GetStoreItems(player.Sex).Values.SelectMany(l => l)
                    .First(i => i.SoftCost > 0 && i.HardCost == 0 && i.Level <= 2 && !player.CustomizationHandler.IsItemUnlocked(i.Name));
                CustomizeWardrobeTests.OpenWardrobe(game, item.CategoryId);
                CustomizeWardrobeTests.TapItem(game, item.Name);   // tried on

                // Short of cash: refused, and (the data has no cash offer) the not-enough popup.
                player.Data.SetValue("cash", item.SoftCost - 1);
                Checkout(game);
                Assert.NotNull(Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Null(Object.FindObjectOfType<CVAPopup>());
                Assert.Equal(item.SoftCost - 1, player.Data.GetValue("cash"));
                Assert.False(player.CustomizationHandler.IsItemUnlocked(item.Name));
                game.Press<NotEnoughPopup>("OnCloseButton");
                game.Run(5);

                player.Data.SetValue("cash", item.SoftCost + 7);
                Checkout(game);
                Assert.True(player.CustomizationHandler.IsItemUnlocked(item.Name));
                Assert.Equal(7, player.Data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
