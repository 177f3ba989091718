using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Character customization: the wardrobe's items of a category, equipping, paying for what is worn, saving.</summary>
    public class CustomizeWardrobeTests
    {
        /// <summary>As the customization screen opens: the player's character placed, its handler on that scene, editing begun.</summary>
        static CustomizationHandler OpenWardrobe(GameSession game)
        {
            var placed = new GameObject("placedCharacter").AddComponent<PlacedCharacter>();
            game.Run(2);
            placed.PlacePlayerCharacter(true);
            CustomizationHandler handler = game.Get<Player>().CustomizationHandler;
            handler.FlashScene = placed.FlashScene;
            handler.StartEditing();
            return handler;
        }

        /// <summary>As the screen's item button does (CustItemSelected): the item's customization equipped.</summary>
        static void Equip(CustomizationEngine engine, CustomizationHandler handler, StoreItem item)
        {
            engine.EquipCustomization(handler, handler.FlashSceneData.GetCustomization(item.Name), item);
        }

        [Fact]
        public void EquippingAnOwnedItemChangesTheOutfitAndTheOutfitIsSavedAcrossRestart()
        {
            using (var game = PlaySetup.InLocation())
            {
                var engine = game.Get<CustomizationEngine>();
                CustomizationHandler handler = OpenWardrobe(game);
                List<StoreItem> tops = engine.GetEquippableStoreItems(handler, "tops", false);
                Assert.Equal(engine.GetStoreItems(handler.Sex)["tops"].Select(i => i.Name), tops.Select(i => i.Name));
                StoreItem owned = tops.First(i => handler.IsItemUnlocked(i.Name));
                string slot = handler.FlashSceneData.GetCustomization(owned.Name).slot;
                Assert.NotEqual(owned.Name, handler.EquippedCustomizations[slot]);

                Equip(engine, handler, owned);
                Assert.Equal(owned.Name, handler.EquippedCustomizations[slot]);
                Assert.Empty(engine.GetUnpurchasedStoreItems(handler));   // nothing to pay: the screen's OK closes it
                handler.EndEditing(false);                                 // as the screen's FinishEditing does

                game.PlayPastAutosave();
                game.Restart();
                Assert.Equal(owned.Name, game.Get<Player>().CustomizationHandler.EquippedCustomizations[slot]);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AnItemAboveTheStartLevelIsLockedAndUnpaidUntilBoughtAndIsRefusedWithoutTheCash()
        {
            using (var game = PlaySetup.InLocation())
            {
                var engine = game.Get<CustomizationEngine>();
                var player = game.Get<Player>();
                CustomizationHandler handler = OpenWardrobe(game);
                StoreItem locked = engine.GetStoreItems(handler.Sex).Values.SelectMany(l => l)
                    .First(i => i.Level > player.Data.CurrentLevel && i.SoftCost > 0 && i.HardCost == 0);
                Assert.False(handler.IsItemUnlocked(locked.Name));
                Assert.DoesNotContain(locked.Name, engine.GetEquippableStoreItems(handler, locked.CategoryId, false)
                    .Where(i => handler.IsItemUnlocked(i.Name)).Select(i => i.Name));

                // Tried on, it is worn but unpaid: the screen's OK asks to buy it before leaving.
                Equip(engine, handler, locked);
                Assert.Equal(new[] { locked.Name }, engine.GetUnpurchasedStoreItems(handler).Select(i => i.Name));

                // Buy now (OnBuyNow) without enough cash: refused, nothing paid, still locked.
                player.Data.IncrementValue("cash", locked.SoftCost - 1 - player.Data.GetValue("cash"));
                Assert.False(player.PurchaseItem(locked, handler));
                Assert.Equal(locked.SoftCost - 1, player.Data.GetValue("cash"));
                Assert.False(handler.IsItemUnlocked(locked.Name));

                // With enough cash: paid, unlocked, nothing left unpaid, and the outfit kept.
                player.Data.IncrementValue("cash", 1);
                Assert.True(player.PurchaseItem(locked, handler));
                Assert.Equal(0, player.Data.GetValue("cash"));
                Assert.Empty(engine.GetUnpurchasedStoreItems(handler));
                handler.EndEditing(false);

                game.PlayPastAutosave();
                game.Restart();
                CustomizationHandler saved = game.Get<Player>().CustomizationHandler;
                Assert.True(saved.IsItemUnlocked(locked.Name));
                Assert.Contains(locked.Name, saved.EquippedCustomizations.Values);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void LeavingTheWardrobeWithoutSavingPutsTheOldOutfitBack()
        {
            using (var game = PlaySetup.InLocation())
            {
                var engine = game.Get<CustomizationEngine>();
                CustomizationHandler handler = OpenWardrobe(game);
                var before = new Dictionary<string, string>(handler.EquippedCustomizations);
                StoreItem owned = engine.GetEquippableStoreItems(handler, "tops", false).First(i => handler.IsItemUnlocked(i.Name));
                Equip(engine, handler, owned);
                Assert.Contains(owned.Name, handler.EquippedCustomizations.Values);

                handler.EndEditing(true);   // "remove & exit" (RemoveAndExit: FinishEditing(true))
                Assert.Equal(before, handler.EquippedCustomizations);
                Assert.Equal(0, game.Exceptions);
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
