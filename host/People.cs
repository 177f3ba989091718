// The people area's prefabs and scene parts: the Contacts and MostFollowed screens, a character at each chat anchor,
// the Feed and Selfie scenes' screens; the button calls of these screens, their rows and popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pellaNo.UI;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
    /// <summary>
    /// The people area's buttons (ButtonTable): the Contacts screen's gift (date, costar), gig and sign-in buttons and a
    /// contact row's tap and remove button; a MostFollowed row's tap and a club's or rank's collect button; the Feed's
    /// tabs; a feed post's gig, link and video buttons and a post notice's tap; the keyboard popup's OK; the Selfie screen's back, krew clear
    /// and NPC emotions back buttons, an option cell's tap and buy button; the selfie share popup's post, share and
    /// change selfie buttons.
    /// </summary>
    static readonly (Type, string, string, object)[] PeopleButtons =
    {
        (typeof(ContactsScreen), "GiftButtonClicked", "sendGiftButton", null),
        (typeof(ContactsScreen), "GigButtonClicked", "gigStartButton", null),
        (typeof(ContactsScreen), "FacebookSignInClicked", null, null),
        (typeof(ContactsScreen), "FacebookInviteClicked", null, null),
        (typeof(ContactsScreen), "GameCenterSignInClicked", null, null),
        (typeof(BaseContactUIItem), "OnClicked", null, null),
        (typeof(BaseContactUIItem), "OnRemoveButtonClicked", "removeButton", null),
        (typeof(MFContactUI), "OnPressed", "button", null),
        (typeof(MFThresholdUI), "OnCollectButton", "collectButton", null),
        (typeof(SocialPost), "OnJoinGigClicked", "joinGigButton", null),
        (typeof(SocialPost), "OnGoToGigClicked", "goToGigButton", null),
        (typeof(SocialPost), "OnUrlButtonClicked", "urlButton", null),
        (typeof(SocialPost), "PlayPostVideo", null, null),
        // The Feed's tabs: its home (global), own and news feeds (the news tab is its toggle, which the screen turns on
        // to open on unseen news).
        (typeof(FeedUI), "OnFeedFilterClicked", null, "global"),
        (typeof(FeedUI), "OnFeedFilterClicked", null, "me"),
        (typeof(FeedUI), "OnFeedFilterClicked", "newsButton", "news"),
        (typeof(SocialPostNotification), "HandleNotificationClicked", null, null),
        (typeof(KeyboardPopup), "OnSubmitButton", null, null),
        (typeof(SelfieCustScreen), "HandleBackButtonPressed", null, null),
        (typeof(SelfieCustScreen), "KrewCleared", null, null),
        (typeof(SelfieCustScreen), "HideSecondaryList", null, null),
        (typeof(SelfieCustOptionCell), "HandleButtonClicked", null, null),
        (typeof(SelfieCustOptionCell), "HandleBuyButtonClicked", "buyButton", null),
        (typeof(SelfieSharePopup), "HandlePostToFeedButtonPressed", null, null),
        (typeof(SelfieSharePopup), "HandleShareItButtonPressed", null, null),
        (typeof(SelfieSharePopup), "HandleChangeSelfieButtonPressed", null, null),
    };

    static partial void RegisterPeople()
    {
        ButtonTable.AddRange(PeopleButtons);
        // The Contacts screen: its contact list (contact item prefab, whose gift button sends the contact clothes; scroll
        // rect), the placed character of the contact selected, and the group tab.
        var contacts = PeopleScreenPrefab(UIManager.CONTACTS_SCREEN, typeof(ContactsScreen));
        var contactRow = ListItemPrefab("ContactItem", typeof(BaseContactUIItem), typeof(ContactUI)).GetComponent<BaseContactUIItem>();
        GameObject rowGift = NewChild(contactRow, "giftButton");
        rowGift.AddComponent<RectTransform>();
        ButtonCalls(rowGift, contactRow, "OnGiftButtonClicked");
        PartField(contacts, "contactUIPrefab", contactRow);
        PartField(contacts, "gtScrollRect", ScrollRectPart(contacts, "ScrollRect"));
        PartField(contacts, "placedCharacter", CharacterDisplay<PlacedCharacter>(contacts, "PlacedCharacter"));
        GameObject groupTab = NewChild(contacts, "GroupTab");
        PartField(groupTab.AddComponent<GroupTab>(), "contactsScreen", contacts);
        WireParts(groupTab.GetComponent<GroupTab>(), 0);
        PartField(contacts, "groupTab", groupTab.GetComponent<GroupTab>());
        // Its two tabs (all contacts, the krew) in one toggle group, all contacts on; each calls its handler on the screen.
        var tabs = NewChild(contacts, "Tabs").AddComponent<ToggleGroup>();
        var tabToggles = new[] { "allContactsToggle", "krewToggle" }.Select(f => (Toggle)PartField(contacts, f)).ToArray();
        tabToggles[0].isOn = true;
        foreach (Toggle tab in tabToggles) tab.group = tabs;
        ToggleCallsOn((MonoBehaviour)contacts, tabToggles, "ShowAllContacts", "ShowGroup");
        // The MostFollowed screen: its two list item prefabs (a contact's row; a club or rank threshold with its collect
        // button), its list and the placed character.
        var mostFollowed = PeopleScreenPrefab(UIManager.MOST_FOLLOWED_SCREEN, typeof(MostFollowedScreen));
        foreach (string item in new[] { "mostFollowedItemPrefab", "mostFollowedCollectItemPrefab" })
        {
            GameObject row = ListItemPrefab(item, typeof(MFBaseUI), typeof(MFContactUI), typeof(MFClubUI), typeof(MFRankUI));
            // The contact backing's and the selection circle's images, coloured for the player, a rival or a friend.
            row.GetComponent<MFContactUI>().contactBacking.AddComponent<gtImage>();
            row.transform.Find("selectCircle").gameObject.AddComponent<gtImage>();
            PartField(mostFollowed, item, row.GetComponent<MFBaseUI>());
        }
        PartField(mostFollowed, "scroller", ScrollRectPart(mostFollowed, "Scroller"));
        PartField(mostFollowed, "placedCharacter", CharacterDisplay<PlacedCharacter>(mostFollowed, "PlacedCharacter"));
        // A character (its factory on a marker named after the anchor) at the anchor of each chat written for the scene's
        // location, as the location's scene holds it; a social location's passer-by marker, where the game places a
        // random NPC.
        SceneParts.Add((location, data, sceneName) =>
        {
            if (data == null) return;
            if (data.isSocial) SceneCharacter(location, "_npc0_marker");
            foreach (TextAsset file in Resources.LoadAll<TextAsset>("GameContent/Quests"))
            {
                var chat = (MiniJSON.Json.Deserialize(file.text) as Dictionary<string, object>)?.GetValueOrDefault("chat") as Dictionary<string, object>;
                if (chat == null || (string)chat["location"] != data.UniqueId || location.transform.Find((string)chat["anchor"]) != null) continue;
                SceneCharacter(location, (string)chat["anchor"]);
            }
        });
        // The Feed and Selfie scenes' screens; the selfie share popup that posts a selfie to the feed.
        SceneParts.Add((location, data, sceneName) =>
        {
            if (sceneName == UIManager.FEED_SCREEN) FeedScreen(location);
            if (sceneName == UIManager.SELFIE_SCREEN) SelfieScreen(location);
        });
        SceneReferences[(typeof(PopupManager), "selfiePrefab")] = owner => WithFont(PopupPrefab(typeof(SelfieSharePopup)));
        // The keyboard popup (the player's name): its text field opens the device keyboard as the popup comes in.
        SceneReferences[(typeof(PopupManager), "keyboardPopupPrefab")] = owner => PopupPrefab(typeof(KeyboardPopup));
        SceneReferences[(typeof(KeyboardPopup), "keyboardText")] = owner =>
        {
            var field = (SelectableKeyboardText)KeyboardTextField(owner, "KeyboardText");
            PartField(field, "autoSelect", true);
            return field;
        };
        // The gift (date, costar) button's image, which the screen sets to the mode's sprite.
        contacts.transform.Find("sendGiftButton").gameObject.AddComponent<gtImage>();
    }

    /// <summary>A character of a scene: its factory on a marker of that name, with the character prefab to display.</summary>
    static void SceneCharacter(Component location, string marker)
    {
        GameObject character = NewChild(location, marker);
        character.SetActive(false);
        character.AddComponent<CharacterFactory>().DisplayPrefab = FrameDriver.Prefabs["Characters/girl"];
        character.SetActive(true);
    }

    /// <summary>
    /// The Feed scene's screen on its canvas: its parts, its post list (a scroll rect whose items the screen creates),
    /// its open tween, and its three post prefabs (text, image and video posts).
    /// </summary>
    static void FeedScreen(Location location)
    {
        GameObject screen = NewChild(location, "FeedUI");
        screen.SetActive(false);
        screen.AddComponent<pellaNo.UI.gtCanvas>();
        var feed = screen.AddComponent<FeedUI>();
        WireParts(feed, 0);
        gtScrollRect scroller = ScrollRectPart(feed, "FeedScroller");
        PartField(feed, "feedScroller", scroller);
        // Its status texts are laid out in the list by their rects.
        foreach (string text in new[] { "noFeedText", "refreshText", "moreText" })
            screen.transform.Find(text).gameObject.AddComponent<RectTransform>();
        GameObject container = screen.transform.Find("feedContainer").gameObject;
        container.SetActive(false);
        var tween = container.AddComponent<TweenPositionTransforms>();
        tween.FromTrans = NewChild(tween, "From").transform;
        tween.ToTrans = NewChild(tween, "To").transform;
        tween.enabled = false;
        container.SetActive(true);
        PartField(feed, "feedTween", tween);
        foreach (string post in new[] { "postPrefab", "imagePostPrefab", "videoPostPrefab" })
            PartField(feed, post, WithFont(SocialPostPrefab(post)));
        screen.SetActive(true);
    }

    /// <summary>A feed post's prefab: its layouts, like button (calling its like handler), image, follower ticker and project stars.</summary>
    static SocialPost SocialPostPrefab(string name)
    {
        GameObject item = ListItemPrefab(name, typeof(SocialPost), typeof(VerticalLayoutGroup));
        var post = item.GetComponent<SocialPost>();
        ToggleCallsOn(post, new[] { (Toggle)PartField(post, "likeButton") }, "OnClickLike");
        item.transform.Find("postLayout").gameObject.AddComponent<VerticalLayoutGroup>();
        PartField(post, "titleLayout", NewChild(post, "titleLayout").AddComponent<VerticalLayoutGroup>());
        ((Component)typeof(SocialPost).GetField("selfieImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(post)).gameObject.AddComponent<LayoutElement>();
        var ticker = NewChild(post, "valueTicker").AddComponent<ValueTicker>();
        WireParts(ticker, 0);
        PartField(post, "valueTicker", ticker);
        var stars = NewChild(post, "projectStars").AddComponent<ProjectFinalStarsUI>();
        for (int i = 0; i < 5; i++) stars.stars.Add(NewChild(stars, "Star" + i).AddComponent<pellaNo.UI.gtImage>());
        stars.gameObject.AddComponent<RectTransform>();   // a project post's row height counts the stars' rect
        PartField(post, "projectStars", stars);
        return post;
    }

    /// <summary>
    /// The Selfie scene's screen on its canvas: the preview (with its touch events), a button per selfie category, the
    /// option, krew VIP and NPC emotion lists with their cell prefabs, the caption field and the lists' animator.
    /// </summary>
    static void SelfieScreen(Location location)
    {
        GameObject screen = NewChild(location, "SelfieCustScreen");
        screen.SetActive(false);
        screen.AddComponent<pellaNo.UI.gtCanvas>();
        var selfie = screen.AddComponent<SelfieCustScreen>();
        WireParts(selfie, 0);
        screen.transform.Find("selfiePreview").gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        // Each category's toggle calls the screen's ToggleCategory and its cell's HandleOnToggle with itself.
        var categories = (Toggle[])PartField(selfie, "categoryButtons", Enum.GetNames(typeof(SelfieCustDataSource.CustType)).Select(category =>
        {
            var button = NewChild(selfie, category).AddComponent<pellaNo.UI.gtToggle>();
            var cell = button.gameObject.AddComponent<SelfieCustCategoryCell>();
            WireParts(cell, 0);
            ToggleCallsOn(cell, new Toggle[] { button }, "HandleOnToggle");
            return button;
        }).ToArray());
        ToggleCallsOn(selfie, categories, categories.Select(c => "ToggleCategory").ToArray());
        foreach (string list in new[] { "optionsItemCreator", "krewVipItemCreator", "npcEmotionsItemCreator" })
        {
            GameObject creatorObject = NewChild(selfie, list);
            creatorObject.SetActive(false);
            var creator = creatorObject.AddComponent<SelfieCustListItemCreator>();
            PartField(creator, "scrollRect", ScrollRectPart(creator, "ScrollRect"));
            PartField(creator, "cellPrefab", ListItemPrefab(list + "Cell", typeof(SelfieCustOptionCell)));
            creatorObject.SetActive(true);
            PartField(selfie, list, creator);
        }
        // The option and krew VIP cells' parents, each in its list's panel.
        foreach (string parent in new[] { "optionCellsParent", "krewVipCellsParent" })
            PartField(selfie, parent, NewChild(NewChild(selfie, parent + "Panel").transform, parent).AddComponent<RectTransform>());
        PartField(selfie, "textField", WithFont(TMPKeyboardTextField(selfie, "textField")));
        // The lists' slide clips end with their Mecanim events (opened, closed, a side shown).
        GameObject lists = NewChild(selfie, "contentListAnimator");
        var slides = new TriggerStateController();
        var slideEvents = lists.AddComponent<ClipMecanimEvents>();
        foreach (var slide in new[] { ("SlideUp", "Opened"), ("SlideUpKrew", "Opened"), ("SlideDown", "Closed"), ("SlideLeft", "LeftShown"), ("SlideRight", "RightShown") })
        {
            slides.StateAfterTrigger[slide.Item1] = slide.Item1;
            slideEvents.Events[slide.Item1] = slide.Item2;
        }
        lists.AddComponent<Animator>().runtimeAnimatorController = slides;
        PartField(selfie, "contentListAnimator", lists.AddComponent<MecanimController>());
        screen.SetActive(true);
    }
    /// <summary>A keyboard text field (TMP text, placeholder) of a screen, hidden until its stage shows it.</summary>
    static SelectableTMPKeyboardText TMPKeyboardTextField(Component owner, string name)
    {
        GameObject field = NewChild(owner, name);
        field.SetActive(false);
        var keyboardText = field.AddComponent<SelectableTMPKeyboardText>();
        WireParts(keyboardText, 0);
        return keyboardText;
    }

    /// <summary>The font asset of the game's TMP texts (no glyphs drawn here).</summary>
    static readonly TMPro.TMP_FontAsset TextFont = new TMPro.TMP_FontAsset { name = "main" };

    /// <summary>A prefab's TMP texts with the font asset the editor assigns them.</summary>
    static T WithFont<T>(T prefab) where T : Component
    {
        foreach (pellaNo.UI.gtTMPUIText text in prefab.GetComponentsInChildren<pellaNo.UI.gtTMPUIText>(true))
            text.font = TextFont;
        return prefab;
    }

    /// <summary>A people canvas screen's prefab, with its open animation (a short slide in, still at its place) on the object that holds its animations.</summary>
    static Component PeopleScreenPrefab(string screenName, Type type)
    {
        Component screen = CanvasScreenPrefab(screenName, type);
        var open = screen.transform.Find("tweenerAnimationCurves").gameObject.AddComponent<TweenPositionVectors>();
        open.Identifier = UICanvasScreen.OpenAnimId;
        open.animDuration = 0.25f;
        open.enabled = false;
        return screen;
    }

    /// <summary>A list item prefab: its rect, its scripts, and their UI parts as children.</summary>
    static GameObject ListItemPrefab(string name, params Type[] scripts)
    {
        GameObject item = FrameDriver.NewPrefab(name);
        item.AddComponent<RectTransform>();
        foreach (Type script in scripts)
            item.AddComponent(script);
        // Its scripts and the ones they require.
        foreach (MonoBehaviour script in item.GetComponents<MonoBehaviour>())
            WireParts(script, 0);
        // Its parts are UI objects, laid out by their rects.
        foreach (Transform part in item.transform)
            part.gameObject.AddComponent<RectTransform>();
        return item;
    }

    /// <summary>A screen's list: a scroll rect whose items the screen creates, with its content rect.</summary>
    static gtScrollRect ScrollRectPart(Component screen, string name)
    {
        GameObject list = NewChild(screen, name);
        list.SetActive(false);
        // The screen's height, as the editor lays the list out on a phone screen.
        list.AddComponent<RectTransform>().sizeDelta = new Vector2(640, 1136);
        var scroll = list.AddComponent<gtScrollRect>();
        scroll.ItemCreator = screen.gameObject;
        GameObject content = NewChild(scroll, "Content");
        scroll.content = content.AddComponent<RectTransform>();
        list.SetActive(true);
        return scroll;
    }
}
