using System;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerHeadshotTests
    {
        [Fact]
        public void AHeadshotOnDiskIsLoadedSharedWhileHeldAndDroppedFromMemoryWhenReleased()
        {
            using (var game = new GameSession())
            {
                HeadshotStudio studio = game.Get<HeadshotStudio>();
                string id = "friend42";
                Assert.False(studio.HeadshotExists(id));
                var png = new Texture2D(4, 4);
                string folder = System.IO.Path.Combine(Application.temporaryCachePath + "/Headshots/");
                System.IO.Directory.CreateDirectory(folder);
                System.IO.File.WriteAllBytes(folder + "headshot_" + id + ".png", png.EncodeToPNG());
                Assert.True(studio.HeadshotExists(id));

                Texture2D first = null, second = null, afterRelease = null, none = new Texture2D(1, 1);
                studio.LoadHeadshot(id, t => first = t);
                studio.LoadHeadshot(id, t => second = t);
                studio.LoadHeadshot(null, t => none = t);
                Assert.NotNull(first);
                Assert.Same(first, second);
                Assert.Null(none);

                studio.ReleaseHeadshot(first);
                studio.UnloadUnusedHeadshots();
                game.Run(2);
                studio.LoadHeadshot(id, t => afterRelease = t);
                Assert.Same(first, afterRelease);   // one holder is left: still shared

                studio.ReleaseHeadshot(first);
                studio.ReleaseHeadshot(first);
                studio.UnloadUnusedHeadshots();
                game.Run(3);
                studio.LoadHeadshot(id, t => afterRelease = t);
                Assert.NotNull(afterRelease);
                Assert.NotSame(first, afterRelease);   // nobody held it: read again from disk
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}

namespace Game.Tests
{
    public class PlayerCreateJobTests
    {
        [Fact]
        public void ChoosingGirlAndPressingStartCreatesTheGirlAndMovesOnToTheGamesFirstScene()
        {
            using (var game = new GameSession())
            {
                Assert.Equal(0, game.Get<VariableTable>().GetValue("player_selected"));

                game.CreatePlayer(Player.SexType.girl);

                Player player = game.Get<Player>();
                Assert.Equal(Player.SexType.girl, player.Sex);
                Assert.NotNull(player.CustomizationHandler);
                Assert.Equal(Player.SexType.girl, player.CustomizationHandler.Sex);
                Assert.False(string.IsNullOrEmpty(player.PlayerId));
                Assert.Equal(1, game.Get<VariableTable>().GetValue("player_selected"));
                Assert.Equal(game.Get<SceneManager>().GetDefaultScene().UniqueId, game.Scene);
                Assert.NotEqual("PlayerSelect", game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    public class PlayerSaveLoadJobTests
    {
        [Fact]
        public void ACreatedPlayerIsSavedInTheFirstLocationAndFoundAgainAfterRestart()
        {
            using (var game = new GameSession())
            {
                game.CreatePlayer(Player.SexType.boy);
                string location = game.Scene;
                Assert.False(gtLocation.CurrentLocation.Data.isUIScreen);
                string playerId = game.Get<Player>().PlayerId;

                game.PlayPastAutosave();
                Assert.True(System.IO.Directory.Exists(pellaNo.Manager.gtSaveGameManager.SaveDirectory));
                Assert.NotEmpty(System.IO.Directory.GetFiles(pellaNo.Manager.gtSaveGameManager.SaveDirectory, "*", System.IO.SearchOption.AllDirectories));

                int logLines = Debug.History.Count;
                game.Restart();

                // The saved game is read back whole: no part of it fails to load.
                Assert.DoesNotContain(Debug.History.Skip(logLines), line => line.Contains("handled exception"));
                Player player = game.Get<Player>();
                Assert.Equal(location, game.Scene);
                Assert.Equal(Player.SexType.boy, player.Sex);
                Assert.Equal(playerId, player.PlayerId);
                Assert.NotNull(player.CustomizationHandler);
                Assert.Equal(1, game.Get<VariableTable>().GetValue("player_selected"));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void ALevelAboveTheLevelTableIsHeldAtTheTablesTopLevel()
        {
            using (var game = PlaySetup.InLocation())
            {
                var data = game.Get<Player>().Data;
                data.CurrentLevel = 9;   // as a save made with a longer level table loads it
                game.Run(30);
                Assert.True(data.CurrentLevelData.IsMaxLevel);
                Assert.Equal(data.CurrentLevelData.Level, data.CurrentLevel);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>Player select's "use a saved game": the found-save popup and the sign-ins it offers, which the stand-ins refuse.</summary>
    public class PlayerFoundSaveJobTests
    {
        /// <summary>On player select, taps "use save": the found-save popup asks which account to sign in with.</summary>
        static SaveFoundPopup OpenFoundSave(GameSession game)
        {
            game.Run(2);
            game.Press<PlayerSelect>("UseSaveButtonClicked");
            game.Run(5);
            return UnityEngine.Object.FindObjectOfType<SaveFoundPopup>();
        }

        [Fact]
        public void AFacebookSignInThatIsRefusedClosesTheFoundSavePopupAndItsOkOffersItAgain()
        {
            using (var game = new GameSession())
            {
                SaveFoundPopup popup = OpenFoundSave(game);
                Assert.Equal("Login to Facebook", ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "button1Text")).text);

                game.Press(popup, "Button1Clicked");
                game.Run(30);
                Assert.True(popup == null);
                game.Press<SimplePopup>("HandleButtonPressed");   // the refusal's "ok"
                game.Run(30);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SaveFoundPopup>());
                Assert.Equal("PlayerSelect", game.Scene);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AnAndroidSignInThatIsRefusedClosesTheFoundSavePopupAndItsOkOffersItAgain()
        {
            using (var game = new GameSession())
            {
                SaveFoundPopup popup = OpenFoundSave(game);
                Assert.Equal("Login to Google Play", ((pellaNo.UI.gtUIText)PlaySetup.GetField(popup, "button2Text")).text);

                game.Press(popup, "Button2Clicked");
                game.Run(30);
                Assert.True(popup == null);
                Assert.Null(CustomAndroidUtils.SocialLoginPopup);
                game.Press<SimplePopup>("HandleButtonPressed");   // the refusal's "ok"
                game.Run(30);
                Assert.NotNull(UnityEngine.Object.FindObjectOfType<SaveFoundPopup>());
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
