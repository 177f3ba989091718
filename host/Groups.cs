// The groups area's prefabs and scene parts: the krew Chat screen (its message and avatar lists, keyboard text), the group
// tab's row parts on the Contacts screen's row, the krew popup, and the start-party button's marker and canvas in each
// location; the buttons of these and of the club, event reward and event progress prefabs.
using System;
using System.Linq;
using System.Reflection;
using pellaNo.UI;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// The groups area's buttons (ButtonTable): the group tab's create (or invite) and search buttons, a group row's join,
    /// invite, assign and remove buttons, the krew title's, the krew popup's, the kred card's and the Chat screen's; the
    /// club popup's two (the most followed screen, or only collect), the event reward popup's collect, the event progress
    /// notice's tap and close.
    /// </summary>
    static readonly (Type, string, string, object)[] GroupButtons =
    {
        (typeof(GroupTab), "OnCreateInviteButton", "createButton", null),
        (typeof(GroupTab), "OnSearchButton", "searchButton", null),
        (typeof(GroupJoinUI), "OnJoinButton", "joinButton", null),
        (typeof(GroupJoinUI), "OnAskJoinButton", "askToJoinButton", null),
        (typeof(GroupJoinUI), "OnStopRequestButton", "stopRequestButton", null),
        (typeof(GroupInviteUI), "OnInviteButton", "inviteButton", null),
        (typeof(GroupAssignUI), "OnAssignButton", "assignButton", null),
        (typeof(GroupAssignUI), "OnUnbanButton", "unbanButton", null),
        // A row's remove button: on the group tab it removes the member (the player's own row: leaves the krew).
        (typeof(BaseContactUIItem), "OnRemoveButtonClicked", "removeButton", null),
        (typeof(GroupTitleUI), "CommitGroupTitle", null, null),
        (typeof(GroupTitleUI), "RevertGroupTitle", null, null),
        // The krew popup: OK submits, cancel declines (the big decline button too, wired with the popup), accept (or
        // remove) kicks or takes in, and the ban, assign-leader and banned-list buttons.
        (typeof(GroupPopup), "OnSubmitButton", "okButton", null),
        (typeof(GroupPopup), "OnDeclineButton", "cancelButton", null),
        (typeof(GroupPopup), "OnKickButton", "acceptButton", null),
        (typeof(GroupPopup), "OnBanButton", null, null),
        (typeof(GroupPopup), "OnAssignLeaderButton", "assignButton", null),
        (typeof(GroupPopup), "OnShowBannedButton", "bannedButton", null),
        (typeof(GroupKredUI), "OnSendButton", "sendButton", null),
        (typeof(GroupKredUI), "OnCollectButton", "collectButton", null),
        (typeof(GroupKredUI), "OnRSVPButton", "rsvpButton", null),
        (typeof(GroupKredUI), "OnUnMuteButton", "unmuteButton", null),
        // The Chat screen's selfie, reaction and sticker buttons, the sticker or reaction's send button and its list's close.
        (typeof(GroupChatScreen), "OnSelfieButton", "selfieButton", null),
        (typeof(GroupChatScreen), "OnReactionButton", "reactionButton", null),
        (typeof(GroupChatScreen), "OnStickerButton", "stickerButton", null),
        (typeof(GroupChatScreen), "OnSendButton", "emojiSendButton", null),
        (typeof(GroupChatScreen), "OnCloseButton", null, null),
        (typeof(ClubPopup), "HandleButtonPressed", null, true),
        (typeof(ClubPopup), "HandleButtonPressed", null, false),
        (typeof(EventRewardPopup), "OnCollectClicked", null, null),
        (typeof(EventPopIn), "OnClick", null, null),
        (typeof(EventPopIn), "CloseNotification", null, null),
    };

    static partial void RegisterGroups()
    {
        ButtonTable.AddRange(GroupButtons);
        // The Chat screen: the message list (a bubble prefab for members and one for the player, the load-more
        // button), the avatar list (the chat avatar prefab), the keyboard text the player types into.
        Component chat = PeopleScreenPrefab(UIManager.GROUP_CHAT_SCREEN, typeof(GroupChatScreen));   // with its open animation
        PartField(chat, "inputField", KeyboardTextField(chat, "inputField"));
        var messages = NewChild(chat, "chatScrollRect").AddComponent<MessageScroller>();
        messages.gameObject.AddComponent<RectTransform>();
        PartField(messages, "scroller", ScrollRectPart(messages, "Scroller"));
        GameObject loadMore = ListItemPrefab("LoadMoreButton");
        loadMore.AddComponent<gtButton>();
        PartField(messages, "loadMoreButtonPrefab", loadMore);
        PartField(messages, "memberBubblePrefab", ChatBubblePrefab("MemberBubble"));
        PartField(messages, "playerBubblePrefab", ChatBubblePrefab("PlayerBubble"));
        // The chat manager's page of messages shown at once (older ones behind the load-more button).
        PrefabSetups.Add(component =>
        {
            if (component is ChatManager) PartField(component, "messageDisplayLimit", 20);
            // The community event's remote constants: the seconds between sends of the player's droplets and between
            // reads of the community's progress.
            if (component is CommunityEventManager) PartField(component, "playerProgressIntervalKey", "community_player_interval");
            if (component is CommunityEventManager) PartField(component, "communityProgressIntervalKey", "community_progress_interval");
        });
        PartField(chat, "chatScrollRect", messages);
        var avatars = NewChild(chat, "avatarScrollRect").AddComponent<AvatarScroller>();
        PartField(avatars, "scroller", ScrollRectPart(avatars, "Scroller"));
        PartField(avatars, "avatarPrefab", ListItemPrefab("ChatAvatar", typeof(ChatAvatar)).GetComponent<ChatAvatar>());
        PartField(chat, "avatarScrollRect", avatars);
        // The sticker, reaction and selfie list (its cell prefab) and the kred panel (its raycaster); the screen's rect.
        var selfies = NewChild(chat, "selfieScroller");
        selfies.SetActive(false);
        var selfieList = selfies.AddComponent<SelfieCustListItemSetCreator>();
        PartField(selfieList, "scrollRect", ScrollRectPart(selfieList, "Scroller"));
        PartField(selfieList, "cellPrefab", ListItemPrefab("SelfieCustOptionCell", typeof(SelfieCustOptionCell)));
        selfies.SetActive(true);
        PartField(chat, "selfieScroller", selfieList);
        var kred = NewChild(chat, "groupKredUI");
        kred.SetActive(false);
        kred.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        PartField(chat, "groupKredUI", kred.AddComponent<GroupKredUI>());
        WireParts(kred.GetComponent<GroupKredUI>(), 1);
        kred.SetActive(true);
        chat.gameObject.AddComponent<RectTransform>();
        WireParts(chat, 1);

        // The Contacts screen's row also holds the group tab's row parts (a krew to join, its leader, a member, an invite,
        // a leader to assign, kred), each with its UI parts; its layout gives a group row's spacing, the krew title's its height.
        Component contacts = ScreenPrefabs.First(p => p.ScreenName == UIManager.CONTACTS_SCREEN).canvasPrefab.GetComponent<ContactsScreen>();
        GameObject row = ((Component)contacts.GetType().GetField("contactUIPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(contacts)).gameObject;
        row.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
        foreach (Type part in new[] { typeof(GroupJoinUI), typeof(GroupXpUI), typeof(GroupLeaderUI), typeof(GroupMemberUI), typeof(GroupInviteUI), typeof(GroupAssignUI) })
            WireParts((MonoBehaviour)row.GetComponent(part), 1);
        // The row's remove button and the group tab's buttons (built with the Contacts screen, before this table);
        // the krew title's edit button, shown to the leader, edits the krew with its popup.
        WireCalls(row.GetComponent<BaseContactUIItem>());
        WireCalls(contacts.GetComponentInChildren<GroupTab>(true));
        GroupLeaderUI leader = row.GetComponent<GroupLeaderUI>();
        ButtonCalls((GameObject)PartField(leader, "groupTitleEdit"), (GroupTitleUI)PartField(leader, "groupTitle"), "OnEditTitle");
        foreach (Transform part in row.transform)
            if (part.GetComponent<RectTransform>() == null) part.gameObject.AddComponent<RectTransform>();
        row.transform.Find("groupTitleObject").gameObject.AddComponent<UnityEngine.UI.LayoutElement>();

        // The start-party button's marker in each location (its placer puts the button's canvas there when the player
        // can host a party in that home).
        FrameDriver.Prefabs["Prefabs/UI/start_party_button_canvas-dev"] = ButtonCanvasPrefab("start_party_button_canvas-dev", typeof(StartPartyButton));
        SceneParts.Add((location, data, sceneName) =>
        {
            if (data != null && !data.isUIScreen) NewChild(location, "start_party_marker").AddComponent<StartPartyButtonPlacer>();
        });

        // The krew (group) popup with its name and slogan keyboard texts (opened by a tap) and its big decline button,
        // which declines as its cancel button does.
        SceneReferences[(typeof(PopupManager), "groupPopup")] = owner =>
        {
            var popup = (GroupPopup)PopupPrefab(typeof(GroupPopup));
            var bigCancel = (GameObject)PartField(popup, "bigCancelButton");
            bigCancel.AddComponent<gtButton>();
            ButtonCalls(bigCancel, popup, "OnDeclineButton");
            return popup;
        };
    }

    /// <summary>A chat bubble's prefab, one line of text high: its parts and its message text, laid out to its width.</summary>
    static ChatBubble ChatBubblePrefab(string name)
    {
        GameObject item = ListItemPrefab(name, typeof(ChatBubble));
        item.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 120);
        var bubble = item.GetComponent<ChatBubble>();
        GameObject body = NewChild(bubble, "messageBody");
        body.AddComponent<RectTransform>();
        body.AddComponent<UnityEngine.UI.LayoutElement>().preferredWidth = 400;
        PartField(bubble, "messageBody", body.AddComponent<TMPro.TextMeshProUGUI>());
        return WithFont(bubble);
    }
}
