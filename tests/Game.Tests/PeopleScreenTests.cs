using System;
using System.Collections.Generic;
using System.Linq;
using pellaNo.GameSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    static class ScreenSetup
    {
        /// <summary>Taps a button or toggle (on the bottom HUD, a screen, a popup) as the player does and lets the game run.</summary>
        public static void Tap(GameSession game, Component button)
        {
            GameSession.Tap(button.gameObject);
            game.Run(10);
        }

        /// <summary>
        /// Presses the bottom HUD's button of that screen and lets the screen come in (a scene's screen with its
        /// scene); returns the screen's script.
        /// </summary>
        public static T Press<T>(GameSession game, string screen) where T : Component
        {
            Tap(game, UnityEngine.Object.FindObjectsOfType<BottomHUDButton>().Single(b => b.ScreenName == screen));
            for (int i = 0; i < 60 && UnityEngine.Object.FindObjectOfType<T>() == null; i++)
                game.Run(1);
            game.Run(10);
            return UnityEngine.Object.FindObjectOfType<T>();
        }
    }

    /// <summary>The Contacts screen: the player's contacts listed.</summary>
    public class PeopleContactsScreen
    {
        [Fact]
        public void AContactMetIsListedOnTheContactsScreen()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                NPC npc = PeopleSetup.MeetPasserBy(game, 1);

                var screen = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                Assert.NotNull(screen);
                Assert.Equal(ContactsScreen.ScreenTab.Contacts, screen.CurrentTab);
                var item = Assert.Single(screen.GtScrollRect.content.GetComponentsInChildren<BaseContactUIItem>());
                Assert.Equal(npc.UniqueId, item.FriendID);
                Assert.Equal(npc.FirstName + " " + npc.LastName, item.ContactName);
                Assert.Equal(npc.UniqueId, screen.SelectedId);
                Assert.Equal(exceptions, game.Exceptions);
            }
        }

        [Fact]
        public void ABrokenUpContactIsMadeUpWithThroughTheScreensButton()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                NPC npc = PeopleSetup.MeetPasserBy(game, 1);
                GameManager.Instance.HandledGameEvent("breakup", new List<object> { npc.UniqueId });
                game.Get<Player>().Data.IncrementValue("gems", 100);

                // The contact, selected, shows the makeup button; its popup's yes makes up.
                var screen = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                Assert.Equal(npc.UniqueId, screen.SelectedId);
                ScreenSetup.Tap(game, (Component)PlaySetup.GetField(screen, "sendGiftButton"));
                game.Press<Alert>("HandlePositiveButtonPressed");
                game.Run(10);
                Assert.Equal(1, npc.RelationshipStatus);
            }
        }
    }

    /// <summary>The Contacts screen's krew tab, reached by its toggle once the krew quest has started.</summary>
    public class PeopleKrewTab
    {
        [Fact]
        public void TheKrewToggleIsRefusedBeforeTheKrewQuestAndOpensTheKrewTabOnceItStarted()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                var screen = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                var krew = (UnityEngine.UI.Toggle)PlaySetup.GetField(screen, "krewToggle");
                ScreenSetup.Tap(game, krew);
                Assert.Equal(ContactsScreen.ScreenTab.Contacts, screen.CurrentTab);
                Assert.False(krew.isOn);
                Assert.Equal(GroupMoreCreate.ListItem(game, "group_popup_text:too_low_level_title"), GroupMoreCreate.SimpleTitles().Single());

                game.Press<SimplePopup>("HandleButtonPressed");
                game.Run(2);   // the popup, closed while it opened, closes once its open is over
                BackKeyManager.Instance.OnBackKey();
                game.Run(10);
                GroupSetup.KrewChat(game);   // the krew quest's chat started: the screen opens on the krew tab
                screen = ScreenSetup.Press<ContactsScreen>(game, UIManager.CONTACTS_SCREEN);
                Assert.Equal(ContactsScreen.ScreenTab.Group, screen.CurrentTab);
                ScreenSetup.Tap(game, (UnityEngine.UI.Toggle)PlaySetup.GetField(screen, "allContactsToggle"));
                Assert.Equal(ContactsScreen.ScreenTab.Contacts, screen.CurrentTab);
                krew = (UnityEngine.UI.Toggle)PlaySetup.GetField(screen, "krewToggle");
                ScreenSetup.Tap(game, krew);
                Assert.Equal(ContactsScreen.ScreenTab.Group, screen.CurrentTab);
                Assert.False(((UnityEngine.UI.Toggle)PlaySetup.GetField(screen, "allContactsToggle")).isOn);
                Assert.Equal(0, game.Exceptions);
            }
        }
    }

    /// <summary>The MostFollowed screen: the player's followers and rank among the most followed.</summary>
    public class PeopleMostFollowedScreen
    {
        [Fact]
        public void FameGainedShowsThePlayerWithMoreFollowersOnMostFollowed()
        {
            using (var game = PlaySetup.PastTutorial())
            {
                int exceptions = game.Exceptions;
                var fame = game.Get<FameManager>();
                // A date's post brings followers over its life.
                PeopleSetup.PostADate(game);
                Assert.True(PeopleSetup.RunUntil(() => fame.GetPlayerFollowers() >= 1));

                // The followers HUD's button opens it.
                ScreenSetup.Tap(game, game.Get<UIManager>().GetUIObjectComponent<FollowersHUD>());
                var screen = UnityEngine.Object.FindObjectOfType<MostFollowedScreen>();
                Assert.NotNull(screen);
                MFContactUI me = screen.GetComponentsInChildren<MFContactUI>().FirstOrDefault(c => c.FriendId == game.Get<Player>().PlayerId);
                Assert.NotNull(me);
                // The name typed in the agent's chat.
                Assert.Equal(QuestsProjects.Name, me.transform.Find("title").GetComponent<pellaNo.UI.gtUIText>().text);
                Assert.Equal(fame.GetPlayerFollowers().ToString("N0"), me.transform.Find("followersText").GetComponent<pellaNo.UI.gtUIText>().text);
                Assert.Equal(exceptions, game.Exceptions);
            }
        }
    }
}
