/*
 * Feeds the chat message list to a pooled gtScrollRect through the item-creator callbacks
 * GetCount, GetItemIdentifier, GetItemSize and ConfigureItem. Only the newest shownMsgCount
 * messages are listed. When older ones exist, a "load more" item takes index 0 and every other
 * index shifts down by one. An item index becomes a message index by adding Messages.Count minus
 * shownMsgCount. Init must run before the scroller queries it. Selfie textures are also cached
 * here and destroyed on removal or on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

using pellaNo;
using pellaNo.UI;
using pellaNo.Social;

public class MessageScroller : MonoBehaviour, gtScrollRectItemCreator
{
    [SerializeField]
    private gtScrollRect scroller;

    [SerializeField]
    private GameObject loadMoreButtonPrefab;
    [SerializeField]
    private ChatBubble memberBubblePrefab;
    [SerializeField]
    private ChatBubble playerBubblePrefab;
    
    private GroupChatScreen chatScreen;
    private ChatManager chatManager;
    private SocialManager socialManager;
    private GroupManager groupManager;
    private Player player;

    /// <summary>
    /// Number of newest messages that are visible. It starts at the smaller of the display limit
    /// and the message count, and each load more adds up to one more limit.
    /// </summary>
    private int shownMsgCount = 0;

    private gtButton loadMoreButton = null;
    /// <summary>
    /// Hidden instance used only to measure the height of chat text in GetItemSize.
    /// </summary>
    private ChatBubble memberBubblePlaceholder = null;

    /// <summary>
    /// Pool identifiers; they must match the keys passed to SetItemPools in Init.
    /// </summary>
    private string memberMessageKey = "member";
    private string playerMessageKey = "player";
    private string moreButtonKey = "more";

    /// <summary>
    /// Owns the cached textures; RemoveSelfie and OnDestroy destroy them.
    /// </summary>
    private Dictionary<string, Texture2D> SelfieCache = new Dictionary<string, Texture2D>();

    public gtScrollRect Scroller { get { return this.scroller; } }

    public void Init(ChatManager chatManager, GroupChatScreen chatScreen)
    {
        this.chatManager = chatManager;
        this.chatScreen = chatScreen;

        this.socialManager = GameManager.Instance.GetGtComponent<SocialManager>();
        this.groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
        player = GameManager.Instance.GetGtComponent<Player>();

        this.shownMsgCount = chatManager.MessageDisplayLimit < chatManager.Messages.Count ?
            chatManager.MessageDisplayLimit : chatManager.Messages.Count;

        this.scroller.SetItemPools(new Dictionary<string, GameObject>{
            {memberMessageKey, this.memberBubblePrefab.gameObject},
            {playerMessageKey, this.playerBubblePrefab.gameObject},
            {moreButtonKey, this.loadMoreButtonPrefab}
        });
    }

    public void OnScreenOpenFinished()
    {
        // A normalized vertical position of 0 is the bottom of the scroll rect, so the newest
        // message is in view.
        this.scroller.RefreshContainer(null, null, true);
        this.scroller.normalizedPosition = new Vector2(this.scroller.normalizedPosition.x, 0.0f);
    }

    /// <summary>
    /// While only the first page is visible, the count tracks the smaller of limit and count. For
    /// example, limit 20, shown 20, count 21 stays at 20. Once more has been loaded, every message
    /// is shown; for example, shown 40 and count 41 become 41.
    /// </summary>
    public void OnMessageReceived()
    {
        if (this.shownMsgCount <= this.chatManager.MessageDisplayLimit && this.shownMsgCount < this.chatManager.Messages.Count)
        {
            this.shownMsgCount = this.chatManager.MessageDisplayLimit < this.chatManager.Messages.Count ?
                this.chatManager.MessageDisplayLimit : this.chatManager.Messages.Count;
        }
        else
        {
            shownMsgCount = chatManager.Messages.Count;
        }

        scroller.RefreshContainer(null, null, false);
        this.scroller.verticalNormalizedPosition = 0.0f;
    }

    /// <summary>
    /// For example, limit 20 and 45 messages take shown from 20 to 40, and the next press adds the
    /// remaining 5. The list is refreshed only when the count changes.
    /// </summary>
    public void OnLoadMoreButton()
    {
        int oldShown = this.shownMsgCount;

        if (this.shownMsgCount + this.chatManager.MessageDisplayLimit <= this.chatManager.Messages.Count)
        {
            this.shownMsgCount += this.chatManager.MessageDisplayLimit;
        }
        else if (this.shownMsgCount != this.chatManager.Messages.Count)
        {
            this.shownMsgCount += this.chatManager.Messages.Count - this.shownMsgCount;
        }

        if (oldShown != this.shownMsgCount)
        {
            this.scroller.RefreshContainer(null, null, false);
        }
    }

    public void CacheSelfie(string selfieId, Texture2D selfieTex)
    {
        this.SelfieCache[selfieId] = selfieTex;
    }

    public Texture2D GetSelfieFromCache(string selfieId)
    {
        if (this.SelfieCache.ContainsKey(selfieId))
        {
            return this.SelfieCache[selfieId];
        }
        return null;
    }

    public void RemoveSelfie(string selfieId)
    {
        if (this.SelfieCache.ContainsKey(selfieId))
        {
            Destroy(this.SelfieCache[selfieId]);
            this.SelfieCache.Remove(selfieId);
        }
    }

    /// <summary>
    /// Shown messages plus one for the load-more item when older messages remain. Returns 0 if
    /// shownMsgCount exceeds the message count.
    /// </summary>
    public int GetCount()
    {
        if (chatManager.Messages.Count >= this.shownMsgCount)
        {
            int count = this.shownMsgCount;
            if (this.chatManager.Messages.Count > this.shownMsgCount)
            {
                count++;
            }

            return count;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// With 45 messages and 20 shown, index 0 is the load-more button, and index 1 becomes 0 and
    /// then message 25, the oldest visible one. An out-of-range index or no joined group is logged
    /// and returns an empty string.
    /// </summary>
    public string GetItemIdentifier(int index)
    {
        if (this.shownMsgCount < this.chatManager.Messages.Count)
        {
            if (index == 0)
            {
                return this.moreButtonKey;
            }
            else
            {
                index--;
            }
        }

        index = index + this.chatManager.Messages.Count - this.shownMsgCount;

        if (this.chatManager.Messages.Count > index && index >= 0 && groupManager.JoinedGroup != null)
        {
            if (chatManager.Messages[index].SenderId == player.PlayerId)
            {
                return this.playerMessageKey;
            }
            else
            {
                return this.memberMessageKey;
            }
        }
        else
        {
            string mes1 = "Could not get chat messages";
            gtLogger.LogError("MessageScroller", mes1);
            gtCrittercism.LogHandledException(new System.Exception(mes1));
        }

        return string.Empty;
    }

    public Vector2 GetItemSize(int index)
    {
        // Item width is the screen width divided by the chat screen's scale, so it fills the
        // screen in local units.
        RectTransform myRect = chatScreen.GetComponent<RectTransform>();
        float width = Screen.width / myRect.localScale.x;

        if (this.shownMsgCount < this.chatManager.Messages.Count)
        {
            if (index == 0)
            {
                return new Vector2(width, this.loadMoreButtonPrefab.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                index--;
            }
        }

        index = index + this.chatManager.Messages.Count - this.shownMsgCount;

        Vector2 itemSize = this.memberBubblePrefab.GetComponent<RectTransform>().sizeDelta;

        float textWidth = this.memberBubblePrefab.MessageBody.GetComponent<UnityEngine.UI.LayoutElement>().preferredWidth;
        // Subtracting the height of a single-space line leaves the bubble's chrome; the switch
        // then adds the measured content height. Other message types get only that base height.
        itemSize.y = itemSize.y - this.memberBubblePrefab.MessageBody.GetPreferredValues(" ", textWidth, 0.0f).y;

        switch (this.chatManager.Messages[index].MessageType)
        {
            case gtGluonChat.MessageTypes.Chat:

                // The placeholder is created once, activated only while measuring, and deactivated
                // again afterwards.
                if (this.memberBubblePlaceholder == null)
                {
                    memberBubblePlaceholder = Instantiate(this.memberBubblePrefab);
                    memberBubblePlaceholder.transform.SetParent(transform.parent);
                }
                else
                {
                    memberBubblePlaceholder.gameObject.SetActive(true);
                }

                itemSize.y += memberBubblePlaceholder.MessageBody.GetPreferredValues(this.chatManager.Messages[index].Message, textWidth, 0.0f).y;

                memberBubblePlaceholder.gameObject.SetActive(false);
                break;

            case gtGluonChat.MessageTypes.Sticker:
            case gtGluonChat.MessageTypes.Emotion:
                itemSize.y += this.memberBubblePrefab.ImageSize.y;
                break;

            case gtGluonChat.MessageTypes.Selfie:
                itemSize.y += this.memberBubblePrefab.SelfieSize.y;
                break;
        }

        itemSize.x = width;

        return itemSize;
    }

    public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
    {
        if (this.chatManager.Messages == null)
        {
            gtLogger.LogError("MessageScroller", "The chatmanager's messages were somehow null in ConfigureItem.");
            return;
        }

        RectTransform myRect = chatScreen.GetComponent<RectTransform>();
        float width = Screen.width / myRect.localScale.x;

        // The load-more item gets its listener and width only the first time; that button is kept
        // so it can be hidden later.
        if (this.shownMsgCount < this.chatManager.Messages.Count)
        {
            if (index == 0)
            {
                gtButton button = item.GetComponentInChildren<gtButton>();
                if (this.loadMoreButton == null)
                {
                    button.onClick.AddListener(this.OnLoadMoreButton);
                    this.loadMoreButton = button;
                    RectTransform rt = item.GetComponent<RectTransform>();
                    rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
                }
                return;
            }
            else
            {
                index--;
            }
        }
        else if (this.loadMoreButton != null && this.loadMoreButton.gameObject.activeSelf)
        {
            this.loadMoreButton.gameObject.SetActive(false);
        }

        if (this.chatManager.Messages.Count > index && this.chatManager.Messages[index] != null)
        {
            index = index + this.chatManager.Messages.Count - this.shownMsgCount;

            bool showProfile = true;
            // The profile is shown unless the previous message came from the same sender. The
            // first visible message always shows it.
            if (index > this.chatManager.Messages.Count - this.shownMsgCount)
            {
                showProfile = this.chatManager.Messages[index - 1].SenderId != this.chatManager.Messages[index].SenderId;
            }

            ChatBubble bubble = item.GetComponent<ChatBubble>();

            string sender = "You";
            string senderId = this.chatManager.Messages[index].SenderId;
            if (senderId != this.player.PlayerId)
            {
                Friend friend = this.socialManager.GetFriend(senderId);
                sender = "Friend";
                if (friend != null)
                {
                    sender = friend.Name;
                }
            }

            // Messages a day or more old show a short date, those an hour or more old show hours
            // and minutes, those a minute or more old show minutes, and anything newer gets no
            // date.
            string date = string.Empty;

            System.DateTimeOffset timeOff = this.chatManager.Messages[index].Timestamp;
            uint hoursSinceMessage = gtTime.HoursSinceDateTime(timeOff);
            if (gtTime.DaysSinceDateTime(timeOff) >= 1)
            {
                date = this.chatManager.Messages[index].Timestamp.ToShortDateString();
            }
            else if (hoursSinceMessage >= 1 && gtTime.HoursSinceDateTime(timeOff) < uint.MaxValue)
            {
                date = string.Format("{0}h {1}min ago", gtTime.HoursSinceDateTime(timeOff), gtTime.MinutesSinceDateTime(timeOff));
            }
            else if (gtTime.MinutesSinceDateTime(timeOff) >= 1 && hoursSinceMessage < uint.MaxValue)
            {
                date = string.Format("{0}min ago", gtTime.MinutesSinceDateTime(timeOff));
            }

            RectTransform itemRect = bubble.GetComponent<RectTransform>();
            itemRect.sizeDelta = new Vector2(width, itemRect.sizeDelta.y);

            // The leader flag is true when the sender is the joined group's leader; without a
            // group it is false.
            if (groupManager.JoinedGroup != null)
            {
                bubble.Init(this.chatManager.Messages[index].Message, senderId, this.chatManager.Messages[index].MessageType, sender, date, isScrollSlowingDown, this, this.groupManager.JoinedGroup.LeaderId == senderId, showProfile);
            }
            else
            {
                bubble.Init(this.chatManager.Messages[index].Message, senderId, this.chatManager.Messages[index].MessageType, sender, date, isScrollSlowingDown, this, false, showProfile);
            }

            if (showProfile)
            {
                bubble.SetHeadshot(senderId, true);
            }
            else
            {
                bubble.DisableHeadshot();
            }
        }
        else
        {
            string mes1 = "Could not get chat messages";
            gtLogger.LogError("MessageScroller", mes1);
            gtCrittercism.LogHandledException(new System.Exception(mes1));
        }
    }

    /// <summary>
    /// Destroys every cached selfie texture along with this component.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var v in this.SelfieCache.Values)
        {
            Destroy(v);
        }
        this.SelfieCache.Clear();
    }
}
