using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

namespace Game.Tests
{
    /// <summary>Currency packs bought on the IAP screen through billing (IAPManager, AndroidIAPModule, the billing stand-in).</summary>
    public class StoreCurrencyPackTests
    {
        [Fact]
        public void APackBoughtOnTheIAPScreenStaysUnpaidAndOncePaidIsValidatedGrantedAndConsumed()
        {
            using (var game = PlaySetup.InLocation())
            {
                var data = game.Get<Player>().Data;
                var vars = game.Get<VariableTable>();
                int gems = data.GetValue("gems");
                // The tutorial's step that shows the top HUD; its gems button opens the screen.
                GameManager.Instance.HandledGameEvent("show_top_hud", new System.Collections.Generic.List<object>());
                game.Run(2);
                game.Get<UIManager>().GetUIObjectComponent<TopHUD>().OpenGemsIAPScreen();
                game.Run(5);
                Assert.NotNull(Object.FindObjectOfType<IAPScreen>());
                IAPItem pack = Object.FindObjectsOfType<IAPItem>().First(i => i.Product.ProductId == "kgems_1");

                // Unpaid: billing answers cancelled, the failure popup shows and nothing is granted.
                pack.OnIAPItemClicked();
                game.Run(10);
                Assert.Equal(gems, data.GetValue("gems"));
                Assert.Equal(0, vars.GetValue("has_purchased_iap"));
                SimplePopup failed = Object.FindObjectOfType<SimplePopup>();
                Assert.NotNull(failed);
                failed.HandleButtonPressed();
                game.Run(5);

                // Paid by the test's own call: receipt validation finds the receipt the billing issued, and the reward
                // popup's collect grants the pack and consumes the receipt.
                AInAppPurchase.PayNextPurchase();
                pack.OnIAPItemClicked();
                Assert.True(PeopleSetup.RunUntil(() => Object.FindObjectOfType<GiftContentsPopup>() != null));
                Assert.Equal(1, vars.GetValue(IAPManager.NumIapPurchasedVarKey));
                game.Run(10);
                Object.FindObjectOfType<GiftContentsPopup>().HandleButtonPressed();
                game.Run(10);
                // The pack's gems and its reward list's.
                int paid = pack.Product.Amount + pack.Product.RewardList.Where(r => r.type == IAPProduct.RewardType.KGems).Sum(r => r.amount);
                Assert.Equal(gems + paid, data.GetValue("gems"));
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
                var data = game.Get<Player>().Data;
                data.SetValue("gems", 20);
                game.Get<UIManager>().GetUIObjectComponent<TopHUD>().OpenEnergyIAPScreen();
                game.Run(5);
                Object.FindObjectsOfType<IAPItem>().First(i => i.Product.ProductId == "energy_1").OnIAPItemClicked();
                game.Run(5);
                Object.FindObjectOfType<Alert>().HandlePositiveButtonPressed();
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

    /// <summary>Clothes bought for in-game currency: the buy confirmation popup, Player's purchase, the not-enough popup.</summary>
    public class StoreClothesTests
    {
        [Fact]
        public void ClothesAreBoughtForCashAndRefusedWithTheNotEnoughPopupWhenCashIsShort()
        {
            using (var game = PlaySetup.InLocation())
            {
                var player = game.Get<Player>();
                StoreItem item = game.Get<CustomizationEngine>().GetStoreItems(player.Sex).Values.SelectMany(l => l)
                    .First(i => i.SoftCost > 0 && i.HardCost == 0);
                player.Data.IncrementValue("cash", item.SoftCost + 7);

                // As the clothes item's buy button does: the confirmation popup, whose accept pays.
                bool bought = false;
                game.Get<PopupManager>().PopupClothesBuy(item.SoftCost, false, () => bought = player.PurchaseItem(item, null));
                game.Run(2);
                Object.FindObjectOfType<ClothesBuyConfirmPopup>().OnAcceptPress();
                game.Run(5);
                Assert.True(bought);
                Assert.Equal(7, player.Data.GetValue("cash"));

                // Short of cash: refused, and (the data has no cash offer) the not-enough popup.
                int gems = 0, cash = 7;
                Assert.False(player.CanPurchaseItem(item, ref gems, ref cash));
                game.Get<PopupManager>().PopupNotEnoughCurrency("cash", item.SoftCost, string.Empty, null, null, null);
                game.Run(2);
                Assert.NotNull(Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Null(Object.FindObjectOfType<CVAPopup>());
                Assert.Equal(7, player.Data.GetValue("cash"));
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
