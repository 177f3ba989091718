using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The Customization scene from player select: its screen, the way back, and no save turned on.</summary>
    public class CustomizeWardrobeTests
    {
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
