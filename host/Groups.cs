// The groups area's prefabs and scene parts: the krew Chat screen (its message and avatar lists, keyboard text) and the
// start-party button that a home able to host a party holds.
using pellaNo.UI;
using UnityEngine;

public static partial class Program
{
    static partial void RegisterGroups()
    {
        // The Chat screen: the message list (a bubble prefab for members and one for the player, the load-more
        // button), the avatar list (the chat avatar prefab), the keyboard text the player types into.
        Component chat = PeopleScreenPrefab(UIManager.GROUP_CHAT_SCREEN, typeof(GroupChatScreen));   // with its open animation
        SetField(chat, "inputField", KeyboardTextField(chat, "inputField"));
        var messages = NewChild(chat, "chatScrollRect").AddComponent<MessageScroller>();
        messages.gameObject.AddComponent<RectTransform>();
        SetField(messages, "scroller", ScrollRectPart(messages, "Scroller"));
        GameObject loadMore = ListItemPrefab("LoadMoreButton");
        loadMore.AddComponent<gtButton>();
        SetField(messages, "loadMoreButtonPrefab", loadMore);
        SetField(messages, "memberBubblePrefab", ListItemPrefab("MemberBubble", typeof(ChatBubble)).GetComponent<ChatBubble>());
        SetField(messages, "playerBubblePrefab", ListItemPrefab("PlayerBubble", typeof(ChatBubble)).GetComponent<ChatBubble>());
        SetField(chat, "chatScrollRect", messages);
        var avatars = NewChild(chat, "avatarScrollRect").AddComponent<AvatarScroller>();
        SetField(avatars, "scroller", ScrollRectPart(avatars, "Scroller"));
        SetField(avatars, "avatarPrefab", ListItemPrefab("ChatAvatar", typeof(ChatAvatar)).GetComponent<ChatAvatar>());
        SetField(chat, "avatarScrollRect", avatars);
        // The sticker, reaction and selfie list (its cell prefab) and the kred panel (its raycaster); the screen's rect.
        var selfies = NewChild(chat, "selfieScroller");
        selfies.SetActive(false);
        var selfieList = selfies.AddComponent<SelfieCustListItemSetCreator>();
        SetField(selfieList, "scrollRect", ScrollRectPart(selfieList, "Scroller"));
        SetField(selfieList, "cellPrefab", ListItemPrefab("SelfieCustOptionCell", typeof(SelfieCustOptionCell)));
        selfies.SetActive(true);
        SetField(chat, "selfieScroller", selfieList);
        var kred = NewChild(chat, "groupKredUI");
        kred.SetActive(false);
        kred.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        SetField(chat, "groupKredUI", kred.AddComponent<GroupKredUI>());
        WireParts(kred.GetComponent<GroupKredUI>(), 1);
        kred.SetActive(true);
        chat.gameObject.AddComponent<RectTransform>();
        WireParts(chat, 1);

        // A home that can host a party holds the start-party button.
        SceneParts.Add((location, data, sceneName) =>
        {
            HomeManager homes = data != null && GameManager.Instance != null ? GameManager.Instance.GetGtComponent<HomeManager>() : null;
            HomeManager.PlayerHomeData home = homes != null ? homes.GetPlayerHomeData(data.UniqueId) : null;
            if (home != null && home.CanHostParty)
                NewChild(location, "StartPartyButton").AddComponent<StartPartyButton>();
        });
    }
}
