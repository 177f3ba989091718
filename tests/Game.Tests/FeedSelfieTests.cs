using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The feed and selfies: the Selfie and Feed scenes' screens the host builds, and the selfie share popup.</summary>
    public class FeedSelfieTests
    {
        [Fact]
        public void ASelfieGoesFromTheSelfieScreenThroughTheSharePopupToThePlayersPostInTheFeed()
        {
            using (var game = PlaySetup.InLocation())
            {
                var ui = game.Get<UIManager>();
                ui.OpenScreen(UIManager.SELFIE_SCREEN);
                game.Run(60);
                var screen = Object.FindObjectOfType<SelfieCustScreen>();
                var hud = ui.GetUIObjectComponent<BottomHUD>();
                // A new player's first selfie (the tutorial's) opens at its caption stage: the caption typed on the
                // keyboard, then Done opens the share popup.
                var caption = screen.GetComponentInChildren<SelectableTMPKeyboardText>();
                Assert.True(caption.gameObject.activeSelf);
                caption.OnPointerClick(null);
                ((TouchScreenKeyboard)PlaySetup.GetField(caption, "keyboard")).text = "Beach day";
                game.Run(1);
                hud.HandleOkButtonPressed();
                game.Run(10);
                var popup = Object.FindObjectOfType<SelfieSharePopup>();
                popup.HandlePostToFeedButtonPressed();
                game.Run(120);

                var feed = Object.FindObjectOfType<FeedUI>();
                Assert.Equal(UIManager.FEED_SCREEN, ui.CurrentUIScreenName);
                Assert.Contains(feed.GetComponentsInChildren<SocialPost>(), p => p.PostData.PostText == "Beach day" && p.PostData.PostImageURL != null);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
