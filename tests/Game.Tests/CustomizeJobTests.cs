using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Character customization through the Customization scene's screen: equipping, paying, OK and back.</summary>
    public class CustomizeWardrobeTests
    {
        /// <summary>Opens the wardrobe as the game's openers do and lets its scene come in; returns its screen.</summary>
        internal static CustScreen OpenWardrobe(GameSession game, object data = null)
        {
            game.Get<UIManager>().OpenScreen(UIManager.CUSTOMIZATION_SCREEN, data);
            game.Run(30);
            return UnityEngine.Object.FindObjectOfType<CustScreen>();
        }

        /// <summary>Taps a category tab, then the item's cell in the list.</summary>
        static void TapItem(GameSession game, CustScreen screen, string category, string item)
        {
            screen.CustomizationTypes.First(t => t.CategoryId == category).GetComponent<UnityEngine.UI.Toggle>().isOn = true;
            System.Console.WriteLine("DBG " + string.Join("|", Debug.History.Where(l => l.Contains("rror") || l.Contains("xception") || l.Contains("   at ")).TakeLast(40)));
            System.Console.WriteLine("DBG items " + string.Join(",", UnityEngine.Object.FindObjectsOfType<CustItem>().Select(c => c.name + ":" + c.gameObject.activeInHierarchy + ":" + (c.CustInfo == null ? "-" : c.CustInfo.Name))));
            UnityEngine.Object.FindObjectsOfType<CustItem>().First(c => c.gameObject.activeInHierarchy && c.CustInfo != null && c.CustInfo.Name == item).OnClicked();
            game.Run(2);
        }

        /// <summary>The screen's OK (the bottom HUD's OK button), then the buy (true) or cancel button of the spend popup it opens.</summary>
        static void OkThenBuy(GameSession game, CustScreen screen, bool buy)
        {
            screen.OnOkClicked();
            game.Run(5);
            var popup = UnityEngine.Object.FindObjectsOfType<LevelupPopup>().Last();
            if (buy) popup.HandleButtonPressed(); else popup.HandleCancelPressed();
            game.Run(30);
        }

        [Fact]
        public void AnItemTriedOnIsRefusedWithoutTheCashThenBoughtAndTheGameGoesBackToTheLocation()
        {
            using (var game = PlaySetup.InLocation())
            {
                string location = game.Scene;
                var player = game.Get<Player>();
                player.Data.CurrentLevel = 2;
                CustScreen screen = OpenWardrobe(game);
                Assert.Equal(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
                StoreItem top = game.Get<CustomizationEngine>().GetStoreItem(Player.SexType.girl, "girl_top_02");
                Assert.False(player.CustomizationHandler.IsItemUnlocked(top.Name));

                TapItem(game, screen, "tops", top.Name);
                Assert.Equal(top.Name, player.CustomizationHandler.EquippedCustomizations["tops"]);
                Assert.True(screen.CustColourPicker.IsOpen);

                // Without the cash: the not-enough popup, nothing paid, the screen stays.
                player.Data.IncrementValue("cash", top.SoftCost - 1 - player.Data.GetValue("cash"));
                OkThenBuy(game, screen, true);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<NotEnoughPopup>());
                Assert.Equal(top.SoftCost - 1, player.Data.GetValue("cash"));
                Assert.False(player.CustomizationHandler.IsItemUnlocked(top.Name));
                Assert.Equal(UIManager.CUSTOMIZATION_SCREEN, game.Scene);

                // With it: paid, unlocked, and back in the location, which stays the place the game resumes at.
                player.Data.IncrementValue("cash", 1);
                OkThenBuy(game, screen, true);
                Assert.Equal(0, player.Data.GetValue("cash"));
                Assert.True(player.CustomizationHandler.IsItemUnlocked(top.Name));
                Assert.Equal(location, game.Scene);

                game.PlayPastAutosave();
                game.Restart();
                Assert.Equal(location, game.Scene);
                Assert.Equal(top.Name, game.Get<Player>().CustomizationHandler.EquippedCustomizations["tops"]);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void LeavingWithoutPayingPutsTheOldOutfitBack()
        {
            using (var game = PlaySetup.InLocation())
            {
                game.Get<Player>().Data.CurrentLevel = 2;
                var handler = game.Get<Player>().CustomizationHandler;
                string before = handler.EquippedCustomizations["tops"];
                CustScreen screen = OpenWardrobe(game);
                TapItem(game, screen, "tops", "girl_top_02");

                OkThenBuy(game, screen, false);                                        // not buying: the "remove & exit" alert
                UnityEngine.Object.FindObjectsOfType<Alert>().Last().HandlePositiveButtonPressed();
                game.Run(30);
                Assert.Equal(before, handler.EquippedCustomizations["tops"]);
                Assert.NotEqual(UIManager.CUSTOMIZATION_SCREEN, game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void TheWardrobeFromPlayerSelectGoesBackToPlayerSelectAndSavesNothing()
        {
            using (var game = new GameSession())
            {
                game.Run(2);
                UnityEngine.Object.FindObjectOfType<PlayerSelect>().KustomizeButtonClicked();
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

    /// <summary>Emoji: the player's headshot in each emotion of the selfie data, made once the tutorial is done.</summary>
    public class CustomizeEmojiTests
    {
        [Fact]
        public void ThePlayersEmojisAreMadeForEachEmotionAsPngFilesAndDeletedWhenTheOutfitChanges()
        {
            using (var game = PlaySetup.InLocation())
            {
                var emoji = game.Get<PlayerEmoji>();
                var player = game.Get<Player>();
                var vars = game.Get<VariableTable>();
                List<string> emotions = game.Get<SelfieCustDataSource>().AllCustOptions
                    .Where(o => o.OptionType == SelfieCustDataSource.CustType.Emotion).Select(o => o.Id).ToList();
                Assert.NotEmpty(emotions);

                // After the tutorial, the next scene change makes them (PlayerEmoji.OnPostSceneChange).
                vars.SetValue("kk_tutorial_done", 1);
                emoji.OnPostSceneChange(gtLocation.CurrentLocation.Data);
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
