using System.Collections.Generic;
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
            using (var game = PlaySetup.PastTutorial())
            {
                var ui = game.Get<UIManager>();
                var screen = ScreenSetup.Press<SelfieCustScreen>(game, UIManager.SELFIE_SCREEN);
                // The selfie opens at its options; Next moves on to the caption, typed on the keyboard, then Done opens
                // the share popup.
                var caption = screen.GetComponentInChildren<SelectableTMPKeyboardText>(true);
                Assert.False(caption.gameObject.activeSelf);
                CustomizeWardrobeTests.PressOk(game);
                game.Run(5);
                Assert.True(caption.gameObject.activeSelf);
                GameSession.Tap(caption.gameObject);
                ((TouchScreenKeyboard)PlaySetup.GetField(caption, "keyboard")).text = "Beach day";
                game.Run(1);
                CustomizeWardrobeTests.PressOk(game);
                game.Run(10);
                game.Press<SelfieSharePopup>("HandlePostToFeedButtonPressed");
                game.Run(120);

                var feed = Object.FindObjectOfType<FeedUI>();
                Assert.Equal(UIManager.FEED_SCREEN, ui.CurrentUIScreenName);
                SocialPost post = feed.GetComponentsInChildren<SocialPost>().Single(p => p.PostData.PostText == "Beach day");
                // Its picture is the selfie saved as an image in the save folder.
                Assert.True(System.IO.File.Exists(SelfieCache.GetPlayerSelfieSavePath() + post.PostData.PostImageURL));
                Assert.Equal(0, game.Exceptions);
            }
        }
        [Fact]
        public void TheSelfieScreensCategoryTabsTappedListTheirOptions()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var screen = ScreenSetup.Press<SelfieCustScreen>(game, UIManager.SELFIE_SCREEN);
                var tabs = (pellaNo.UI.gtToggle[])PlaySetup.GetField(screen, "categoryButtons");
                foreach (var category in new[] { SelfieCustDataSource.CustType.Sticker, SelfieCustDataSource.CustType.Background })
                {
                    ScreenSetup.Tap(game, tabs[(int)category]);
                    Assert.Equal(new[] { category }, screen.GetComponentsInChildren<SelfieCustOptionCell>().Where(c => c.CustOption != null).Select(c => c.CustOption.OptionType).Distinct());
                }
                Assert.Equal(0, game.Exceptions);
            }
        }

        /// <summary>A friend's selfie post with the text, as her game uploads it: the post's data in the path, its image the body.</summary>
        static void FriendPosts(GameSession game, string text)
        {
            var sent = new Dictionary<string, object>
            {
                { "post_type", (int)SocialPostData.PostTypes.PlayerPost }, { "poster_id", "friend-7" }, { "category", "selfie" }, { "ttl", SocialNetworkLayer.ServerPostTTL },
                { "feedData", new Dictionary<string, object> { { "post_text", text }, { "life_time", 3600 }, { "gig_id", null }, { "is_project", false }, { "project_stars", 0 } } },
            };
            game.FriendSends("/feed_post_nb64/friend-7/" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(MiniJSON.Json.Serialize(sent))),
                new System.Net.Http.ByteArrayContent(new Texture2D(8, 8).EncodeToPNG()));
        }

        /// <summary>Opens the feed with the bottom HUD's button (it fetches the global feed from the server) and waits for the post with the text.</summary>
        static SocialPost FeedPost(GameSession game, string text)
        {
            ScreenSetup.Press<FeedUI>(game, UIManager.FEED_SCREEN);
            SocialPost post = null;
            Assert.True(PeopleSetup.RunUntil(() => (post = Object.FindObjectsOfType<SocialPost>().FirstOrDefault(p => p.PostData != null && p.PostData.PostText == text)) != null));
            return post;
        }

        [Fact]
        public void AFriendsPostInTheFeedIsLikedOnTheServerAndComesBackLiked()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                FriendPosts(game, "Gig tonight");
                SocialPost post = FeedPost(game, "Gig tonight");
                game.Run(2);
                Assert.Equal(SocialPostData.PostTypes.FriendPost, post.PostData.PostType);
                var like = (pellaNo.UI.gtToggle)PlaySetup.GetField(post, "likeButton");
                ScreenSetup.Tap(game, like);
                // The like button is taken only when the server's answer has the post liked.
                Assert.True(PeopleSetup.RunUntil(() => !like.interactable));
                Assert.True(like.isOn);
                // Its selfie comes from the server's images.
                Assert.True(PeopleSetup.RunUntil(() => post.PostImage != null && post.PostImage.width == 8));
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void AFriendsPostsCurlyApostropheDashAndEllipsisStayInItsTextOnTheFeed()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                const string text = "Mia\u2019s gig \u2013 tonight\u2026";
                FriendPosts(game, text);
                Assert.Equal(text, FeedPost(game, text).BodyText.text);
                Assert.Equal(0, game.Exceptions);
            }
        }

        [Fact]
        public void TheAgentsPostAtTheTutorialsEndIsAnnouncedWithItsHeadshotAndLikedOnTheFeed()
        {
            using (var game = PlaySetup.InLocation())
            {
                // The first quest's success has the agent post to the Feed: its notice in the tray shows her headshot.
                PlaySetup.EndTutorial(game);
                SocialPostNotification notice = null;
                Assert.True(PeopleSetup.RunUntil(() => (notice = Object.FindObjectOfType<SocialPostNotification>()) != null));
                Assert.True(game.Get<HeadshotStudio>().HeadshotExists("agent1"));
                var headshot = (UnityEngine.UI.RawImage)PlaySetup.GetField(notice, "headshot");
                Assert.True(headshot.gameObject.activeSelf);
                Assert.True(headshot.texture.width > 1);

                // Its tap opens the Feed with the post.
                game.Press(notice, "HandleNotificationClicked");
                game.Run(120);
                var post = Object.FindObjectOfType<FeedUI>().GetComponentsInChildren<SocialPost>().Single(p => p.PostData.AuthorId == "agent1");
                Assert.Equal(SocialPostData.PostTypes.GamePost, post.PostData.PostType);
                var like = (pellaNo.UI.gtToggle)PlaySetup.GetField(post, "likeButton");
                Assert.False(like.isOn);
                game.Press(post, "OnClickLike");
                game.Run(10);
                // A game post's like is taken at once: the like button stays on and can't be pressed again.
                Assert.True(like.isOn);
                Assert.False(like.interactable);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }
}
