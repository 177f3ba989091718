using System;
using System.IO;
using System.Linq;
using pellaNo.GameSystems;
using pellaNo.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The options screen: its settings panel's sound toggle.</summary>
    public class PlayerMoreOptionsTests
    {
        /// <summary>Opens the options screen with the top HUD's options button and goes to its settings panel, as the player does.</summary>
        static OptionsScreen OpenOptions(GameSession game)
        {
            game.Run(2);
            game.Press<TopHUD>("ToggleOptions");
            game.Run(5);
            var screen = Assert.IsType<OptionsScreen>(game.Get<UIManager>().CurrentUIScreen);
            game.Press(screen, "SwitchOptionButton", (int)OptionsScreen.OptionsStates.Settings);
            return screen;
        }

        static gtToggle SoundToggleOf(OptionsScreen screen)
        {
            return (gtToggle)PlaySetup.GetField(screen, "soundToggle");
        }

        [Fact]
        public void TurningSoundOffInSettingsMutesTheAudioAndStaysOffAfterRestart()
        {
            using (var game = PlaySetup.PastTutorial())   // the top HUD shows from the tutorial's end
            {
                OptionsScreen screen = OpenOptions(game);
                Assert.True(SoundToggleOf(screen).isOn);
                Assert.False(game.Get<AudioManager>().IsMuted());

                game.Press(screen, "SoundToggle");
                Assert.True(game.Get<AudioManager>().IsMuted());
                Assert.Equal(1, PlayerPrefs.GetInt("sound_is_off"));
                // The options button again closes the screen.
                game.Press<TopHUD>("ToggleOptions");
                game.Run(5);
                Assert.Null(game.Get<UIManager>().CurrentUIScreen);
                Assert.Null(UnityEngine.Object.FindObjectOfType<OptionsScreen>());
                Assert.Equal(0, game.Exceptions);

                game.Restart();
                Assert.True(game.Get<AudioManager>().IsMuted());
                screen = OpenOptions(game);
                Assert.False(SoundToggleOf(screen).isOn);

                game.Press(screen, "SoundToggle");
                Assert.False(game.Get<AudioManager>().IsMuted());
                game.Restart();
                Assert.False(game.Get<AudioManager>().IsMuted());
            }
        }

        [Fact]
        public void TheSettingsRestartButtonsYesWipesTheSaveAndReachesPlayerSelect()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                game.Press(OpenOptions(game), "RestartGameBtn");
                game.Run(5);
                game.Press<Alert>("HandlePositiveButtonPressed");
                for (int i = 0; i < 600 && game.Scene != "PlayerSelect"; i++)
                    game.Run(1);

                // The wiped save starts anew: a new player is made there and plays on.
                Assert.Equal("PlayerSelect", game.Scene);
                int exceptions = game.Exceptions;
                game.CreatePlayer();
                Assert.Equal("home", game.Scene);
                Assert.Equal(0, game.Get<VariableTable>().GetValue("kk_tutorial_done"));
                Assert.Equal(exceptions, game.Exceptions);
            }
        }
    }

    /// <summary>The player's headshot, made with the selfie engine's headshot rig when the player's record is saved with an upper-body change.</summary>
    public class PlayerMoreHeadshotTests
    {
        [Fact]
        public void ACreatedPlayerGetsAHeadshotImageThatTheStudioLoads()
        {
            using (var game = PlaySetup.InLocation())
            {
                var player = game.Get<Player>();
                var studio = game.Get<HeadshotStudio>();
                for (int i = 0; i < 60 && !studio.HeadshotExists(player.PlayerId); i++)
                    game.Run(1);
                Assert.True(studio.HeadshotExists(player.PlayerId));

                // A new outfit's upper body (as the customization screen's close does) makes it again.
                string path = System.IO.Directory.GetFiles(Application.temporaryCachePath, "*" + player.PlayerId + "*", SearchOption.AllDirectories).Single();
                File.Delete(path);
                player.SaveFriendRecord(true);
                for (int i = 0; i < 60 && !studio.HeadshotExists(player.PlayerId); i++)
                    game.Run(1);

                Assert.True(File.Exists(path));
                Texture2D headshot = null;
                studio.LoadHeadshot(player.PlayerId, t => headshot = t);
                Assert.NotNull(headshot);
                Assert.True(headshot.width > 1);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
