// The groups area's prefabs and scene parts: the krew Chat screen (its message and avatar lists, keyboard text), the group
// tab's row parts on the Contacts screen's row, and the start-party button that a home able to host a party holds.
using System;
using System.Linq;
using System.Reflection;
using pellaNo.UI;
using UnityEngine;

public static partial class Program
{
    static partial void RegisterGroups()
    {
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
        foreach (Transform part in row.transform)
            if (part.GetComponent<RectTransform>() == null) part.gameObject.AddComponent<RectTransform>();
        row.transform.Find("groupTitleObject").gameObject.AddComponent<UnityEngine.UI.LayoutElement>();

        // A home that can host a party holds the start-party button.
        SceneParts.Add((location, data, sceneName) =>
        {
            HomeManager homes = data != null && GameManager.Instance != null ? GameManager.Instance.GetGtComponent<HomeManager>() : null;
            HomeManager.PlayerHomeData home = homes != null ? homes.GetPlayerHomeData(data.UniqueId) : null;
            if (home != null && home.CanHostParty)
                NewChild(location, "StartPartyButton").AddComponent<StartPartyButton>();
        });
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
