using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

namespace Game.Tests
{
    /// <summary>Currency packs bought through billing (IAPManager, AndroidIAPModule, the billing stand-in).</summary>
    public class StoreCurrencyPackTests
    {
        [Fact]
        public void AnUnpaidPurchaseGrantsNothing()
        {
            using (var game = new GameSession())
            {
                var player = game.Get<Player>();
                var vars = game.Get<VariableTable>();
                int gems = player.Data.GetValue("gems");

                game.Get<IAPManager>().BeginPurchase(game.Get<IAPManager>().GetIAPProduct("kgems_1"));
                game.Run(10);

                Assert.Equal(gems, player.Data.GetValue("gems"));
                Assert.Equal(0, vars.GetValue("has_purchased_iap"));
                Assert.Equal(0, vars.GetValue(IAPManager.NumIapPurchasedVarKey));
                Assert.Null(Object.FindObjectOfType<GiftContentsPopup>());
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void APaidPurchaseWaitsForItsReceiptToBeValidatedBeforeGranting()
        {
            using (var game = new GameSession())
            {
                var player = game.Get<Player>();
                var iap = game.Get<IAPManager>();
                int gems = player.Data.GetValue("gems");

                AInAppPurchase.PayNextPurchase();
                iap.BeginPurchase(iap.GetIAPProduct("kgems_1"));
                game.Run(30);

                // The validation service can't be reached: nothing is granted and the receipt is kept unconfirmed.
                Assert.Equal(gems, player.Data.GetValue("gems"));
                Assert.Null(Object.FindObjectOfType<GiftContentsPopup>());
                Assert.NotNull(AInAppPurchase.GetReceiptBySku("kgems_1"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Clothes bought for in-game currency: the buy confirmation popup, Player's purchase, the not-enough popup.</summary>
    public class StoreClothesTests
    {
        static StoreItem PricedItem(GameSession game)
        {
            var player = game.Get<Player>();
            return game.Get<CustomizationEngine>().GetStoreItems(player.Sex).Values.SelectMany(l => l)
                .First(i => i.SoftCost > 0 && i.HardCost == 0);
        }

        [Fact]
        public void ConfirmingAClothesPurchaseTakesItsCashPrice()
        {
            using (var game = new GameSession())
            {
                var player = game.Get<Player>();
                StoreItem item = PricedItem(game);
                player.Data.IncrementValue("cash", item.SoftCost + 7);
                int gems = 0, cash = player.Data.GetValue("cash");
                Assert.True(player.CanPurchaseItem(item, ref gems, ref cash));

                // As the clothes item's buy button does: the confirmation popup, whose accept pays.
                bool bought = false;
                game.Get<PopupManager>().PopupClothesBuy(item.SoftCost, false, () => bought = player.PurchaseItem(item, null));
                game.Run(2);
                Object.FindObjectOfType<ClothesBuyConfirmPopup>().OnAcceptPress();
                game.Run(5);

                Assert.True(bought);
                Assert.Equal(7, player.Data.GetValue("cash"));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void NotEnoughCashRefusesThePurchaseAndShowsTheNotEnoughPopup()
        {
            using (var game = new GameSession())
            {
                var player = game.Get<Player>();
                StoreItem item = PricedItem(game);
                player.Data.IncrementValue("cash", item.SoftCost - 1);
                int gems = player.Data.GetValue("gems"), cash = player.Data.GetValue("cash");
                int cashBefore = cash;

                Assert.False(player.CanPurchaseItem(item, ref gems, ref cash));
                Assert.False(player.PurchaseItem(item, null));
                game.Get<PopupManager>().PopupNotEnoughCurrency("cash", item.SoftCost, string.Empty, null, null, null);
                game.Run(2);

                Assert.Equal(cashBefore, player.Data.GetValue("cash"));
                // The CVA offer stands in for the not-enough popup while it is active for the currency.
                if (game.Get<PopupManager>().cvaPopupManager.IsActiveForCurrency("cash"))
                    Assert.NotNull(Object.FindObjectOfType<CVAPopup>());
                else
                    Assert.NotNull(Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Home furniture bought and kept across a restart.</summary>
    public class StoreFurnitureTests
    {
        [Fact]
        public void PurchasedFurnitureIsOwnedAndKeptAfterARestart()
        {
            using (var game = new GameSession())
            {
                var furniture = game.Get<FurnitureManager>();
                Assert.NotNull(furniture.GetFurnitureDef("sofa_01"));
                Assert.False(furniture.IsFurniturePurchased("sofa_01"));

                game.Get<SaveGameManager>().ToggleSaving(true); // as entering a play scene does
                furniture.PurchaseFurniture("sofa_01");
                game.Run(5);
                Assert.True(furniture.IsFurniturePurchased("sofa_01"));
                Assert.False(furniture.IsFurniturePlaced("sofa_01"));

                game.Restart();
                Assert.True(game.Get<FurnitureManager>().IsFurniturePurchased("sofa_01"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
