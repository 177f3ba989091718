using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Character customization through the Customization scene's screen: equipping, buying, OK and back.</summary>
    public class CustomizeWardrobeTests
    {
        /// <summary>Opens the wardrobe with the bottom HUD's button, lets its scene come in and taps the category's tab.</summary>
        public static void OpenWardrobe(GameSession game, string category)
        {
            var screen = ScreenSetup.Press<CustScreen>(game, UIManager.CUSTOMIZATION_SCREEN);
            screen.CustomizationTypes.First(t => t.CategoryId == category).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            game.Run(2);
        }

        /// <summary>Taps the bottom HUD's OK, which the wardrobe sets to its own OK.</summary>
        public static void PressOk(GameSession game)
        {
            var hud = game.Get<UIManager>().GetUIObjectComponent<BottomHUD>();
            var ok = ((Component)PlaySetup.GetField(hud, "okButton")).gameObject;
            // The OK shows as itself or, with a text of its screen's, as the Done button.
            GameObject shown = ok.activeInHierarchy ? ok : (GameObject)PlaySetup.GetField(hud, "doneButton");
            Assert.True(shown.activeInHierarchy);
            ScreenSetup.Tap(game, shown.transform);
        }

        /// <summary>The item's cell in the list.</summary>
        static CustItem Cell(string item)
        {
            return UnityEngine.Object.FindObjectsOfType<CustItem>().Single(c => c.CustInfo.Name == item);
        }

        /// <summary>Taps the item's cell in the list.</summary>
        public static void TapItem(GameSession game, string item)
        {
            game.Press(Cell(item), "OnClicked");
            game.Run(2);
        }

        /// <summary>Taps the buy button that the selected, unpaid item's cell shows.</summary>
        static void TapBuy(GameSession game, string item)
        {
            Assert.True(Cell(item).BuyButton.activeSelf);
            game.Press(Cell(item), "OnBuyButtonClicked");
            game.Run(2);
        }

        [Fact]
        public void EquippingAnOwnedItemChangesTheOutfitAndIsKeptAfterOkAndARestart()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                string location = game.Scene;
                var handler = game.Get<Player>().CustomizationHandler;
                OpenWardrobe(game, "hair");
                string other = new[] { "girl_hair_01", "girl_hair_02" }.First(h => h != handler.EquippedCustomizations["hair"]);
                TapItem(game, other);
                Assert.Equal(other, handler.EquippedCustomizations["hair"]);

                PressOk(game);   // nothing to pay: back to the location
                game.Run(30);
                Assert.Equal(location, game.Scene);
                game.PlayPastAutosave();
                game.Restart();
                Assert.Equal(location, game.Scene);
                Assert.Equal(other, game.Get<Player>().CustomizationHandler.EquippedCustomizations["hair"]);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void TheBottomHudsOkLeavesTheWardrobeWithNothingTriedOn()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                string location = game.Scene;
                ScreenSetup.Press<CustScreen>(game, UIManager.CUSTOMIZATION_SCREEN);
                PressOk(game);
                game.Run(30);
                Assert.Equal(location, game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AnItemIsBoughtWithCashThroughItsConfirmPopupAndRefusedWithoutEnough()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var player = game.Get<Player>();
                PlaySetup.LevelUpTo(game, 2);
                OpenWardrobe(game, "tops");
                StoreItem top = game.Get<CustomizationEngine>().GetStoreItem(Player.SexType.girl, "girl_top_02");
                TapItem(game, top.Name);   // tried on
                Assert.Equal(top.Name, player.CustomizationHandler.EquippedCustomizations["tops"]);

                // Its buy button without the cash: the not-enough popup, nothing paid.
                player.Data.IncrementValue("cash", top.SoftCost - 1 - player.Data.GetValue("cash"));
                TapBuy(game, top.Name);
                game.Press<NotEnoughPopup>("OnCloseButton");
                game.Run(5);
                Assert.Equal(top.SoftCost - 1, player.Data.GetValue("cash"));
                Assert.False(player.CustomizationHandler.IsItemUnlocked(top.Name));

                // With it: the buy confirm popup's accept pays and unlocks it.
                player.Data.IncrementValue("cash", 1);
                TapBuy(game, top.Name);
                game.Press<ClothesBuyConfirmPopup>("OnAcceptPress");
                game.Run(5);
                Assert.Equal(0, player.Data.GetValue("cash"));
                Assert.True(player.CustomizationHandler.IsItemUnlocked(top.Name));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void LeavingWithoutPayingPutsTheOldOutfitBack()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                PlaySetup.LevelUpTo(game, 2);
                var handler = game.Get<Player>().CustomizationHandler;
                string before = handler.EquippedCustomizations["tops"];
                OpenWardrobe(game, "tops");
                TapItem(game, "girl_top_02");
                Assert.NotEqual(before, handler.EquippedCustomizations["tops"]);

                PressOk(game);   // unpaid: the spend popup; not buying leads to the "remove & exit" alert
                game.Run(5);
                LevelupPopup spend = UnityEngine.Object.FindObjectsOfType<LevelupPopup>().Last();
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:cust_spend_currency_title"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(spend, "title")).text);
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:cust_spend_currency"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(spend, "message")).text);
                game.Press(spend, "HandleCancelPressed");
                game.Run(5);
                Alert alert = UnityEngine.Object.FindObjectsOfType<Alert>().Last();
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:cust_done_title"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(alert, "title")).text);
                Assert.Equal(GroupMoreCreate.ListItem(game, "popup_text:cust_done"), ((pellaNo.UI.gtUIText)PlaySetup.GetField(alert, "text")).text);
                game.Press(alert, "HandlePositiveButtonPressed");
                game.Run(30);
                Assert.Equal(before, handler.EquippedCustomizations["tops"]);
                Assert.NotEqual(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ANewPlayersRandomizedOutfitLeavesTheWardrobeWithNothingToPay()
        {
            using (var game = new GameSession())
            {
                game.CreatePlayer(randomize: true);   // player select's Randomize button
                game.CloseEventScreen();
                PlaySetup.PlayFirstQuest(game);
                OpenWardrobe(game, "tops");
                BackKeyManager.Instance.OnBackKey();   // the wardrobe's OK, as its back key calls it
                game.Run(30);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<LevelupPopup>());
                Assert.NotEqual(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
            }
        }

        [Fact]
        public void TheWardrobeFromPlayerSelectGoesBackToPlayerSelectAndSavesNothing()
        {
            using (var game = new GameSession())
            {
                game.Run(2);
                game.Press<PlayerSelect>("KustomizeButtonClicked");
                game.Run(30);
                CustScreen screen = UnityEngine.Object.FindObjectOfType<CustScreen>();
                Assert.Equal(UIManager.CUSTOMIZATION_SCREEN, game.Scene);

                screen.AndroidClose();   // back
                game.Run(30);
                Assert.Equal("PlayerSelect", game.Scene);
                game.Get<VariableTable>().SetValue("gigs_done", 3);
                FrameDriver.Run(20, 1f);   // past the autosave interval
                game.Restart();
                Assert.Equal("PlayerSelect", game.Scene);
                Assert.Equal(0, game.Get<VariableTable>().GetValue("gigs_done"));
            }
        }
    }

    /// <summary>Gifting an NPC clothes: from the gift button of its row on the Contacts screen through the Customization screen in gift mode.</summary>
    public class CustomizeGiftTests
    {
        [Fact]
        public void AContactIsGiftedATopBoughtInTheWardrobeAndWearsIt()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var player = game.Get<Player>();
                PlaySetup.LevelUpTo(game, 2);
                player.Data.IncrementValue("cash", 200 - player.Data.GetValue("cash"));
                var npcs = game.Get<NPCManager>();
                NPC npc = npcs.Unknown.First(n => n.AppearOnMostFollowed && !n.isVip && n.Sex == Player.SexType.girl);
                npcs.AddNPCtoContacts(npc);
                var contacts = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                ScreenSetup.Tap(game, contacts.GtScrollRect.content.GetComponentInChildren<BaseContactUIItem>().transform.Find("giftButton"));
                game.Run(30);
                Assert.Equal(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
                Assert.True(game.Get<GiftingEngine>().IsActive);

                // Gift mode lists only items with a gift price; the contact's cell shows its NPC price.
                CustScreen screen = UnityEngine.Object.FindObjectOfType<CustScreen>();
                screen.CustomizationTypes.First(t => t.CategoryId == "tops").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
                game.Run(2);
                CustItem cell = Assert.Single(UnityEngine.Object.FindObjectsOfType<CustItem>().Where(c => c.CustInfo != null));
                Assert.Equal("girl_top_02", cell.CustInfo.Name);
                game.Press(cell, "OnClicked");   // tried on the contact
                game.Run(2);
                Assert.Equal("girl_top_02", npc.Customizations.EquippedCustomizations["tops"]);
                Assert.Equal("150", cell.CostText.text);
                Assert.True(cell.BuyButton.activeSelf);

                game.Press(cell, "OnBuyButtonClicked");
                game.Run(2);
                game.Press<ClothesBuyConfirmPopup>("OnAcceptPress");
                game.Run(5);
                Assert.Equal(50, player.Data.GetValue("cash"));
                Assert.False(player.CustomizationHandler.IsItemUnlocked("girl_top_02"));

                // OK sends the gift: the contact owns and wears it, and the game goes back to the Contacts screen.
                CustomizeWardrobeTests.PressOk(game);
                game.Run(40);
                Assert.NotEqual(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
                Assert.False(game.Get<GiftingEngine>().IsActive);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<ContactsScreen>());
                Assert.True(npc.Customizations.IsItemUnlocked("girl_top_02"));
                Assert.Equal("girl_top_02", npc.Customizations.EquippedCustomizations["tops"]);
                Assert.Equal(0, game.Exceptions);

                // Kept in the contact's save.
                string id = npc.UniqueId;
                game.PlayPastAutosave();
                game.Restart();
                NPC again = game.Get<NPCManager>().GetNPCByUniqueId(id);
                Assert.Equal("girl_top_02", again.Customizations.EquippedCustomizations["tops"]);
            }
        }
    }

    /// <summary>Emoji: the player's headshot in each emotion of the selfie data, made once the tutorial is done.</summary>
    public class CustomizeEmojiTests
    {
        [Fact]
        public void ThePlayersEmojisAreMadeForEachEmotionAsPngFilesAndDeletedWhenTheOutfitChanges()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var emoji = game.Get<PlayerEmoji>();
                var player = game.Get<Player>();
                var vars = game.Get<VariableTable>();
                List<string> emotions = game.Get<SelfieCustDataSource>().AllCustOptions
                    .Where(o => o.OptionType == SelfieCustDataSource.CustType.Emotion).Select(o => o.Id).ToList();
                Assert.NotEmpty(emotions);

                // After the tutorial, the next scene change made them (PlayerEmoji.OnPostSceneChange).
                for (int i = 0; i < 120 && vars.GetValue("made_initial_emojis") == 0; i++)
                    game.Run(1);
                Assert.Equal(1, vars.GetValue("made_initial_emojis"));

                string folder = Application.temporaryCachePath + "/Emojis/";
                foreach (string emotion in emotions)
                {
                    string file = folder + player.PlayerId + "_emoji_" + emotion + "_1_1.png";
                    Assert.True(File.Exists(file), file);
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4).ToArray());
                }

                // Asked again (a chat's emoji), it comes without being made again, in the size asked.
                Texture2D again = null;
                emoji.GetWithEmotion(emotions[0], Vector2.one, t => again = t);
                Assert.NotNull(again);
                Assert.Equal(1, again.width);

                // A new outfit (the customization screen's FinishEditing) deletes them, to be made again.
                emoji.DeleteEmojis();
                Assert.False(File.Exists(folder + player.PlayerId + "_emoji_" + emotions[0] + "_1_1.png"));
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
