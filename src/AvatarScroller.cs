using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Feeds the members of the chat room to the avatar strip of the group chat: the local player
/// first, then the members online, then those offline, each group in room order.
/// </summary>
public class AvatarScroller : MonoBehaviour, gtScrollRectItemCreator
{
	private const string AvatarKey = "avatar";

	[SerializeField] private gtScrollRect scroller = null;
	[SerializeField] private ChatAvatar avatarPrefab = null;

	private ChatManager chatManager;
	private HeadshotStudio headshotStudio;
	private Player player;
	private ChatAvatar.ChatAvatarDelegate onAvatarClicked;
	private readonly List<string> shownIds = new List<string>();

	public gtScrollRect Scroller { get { return scroller; } }

	/// <summary>
	/// Binds the strip to the chat room; onAvatarClicked gets the id of a tapped member.
	/// </summary>
	public void Init(ChatManager chatManager, ChatAvatar.ChatAvatarDelegate onAvatarClicked)
	{
		this.chatManager = chatManager;
		this.onAvatarClicked = onAvatarClicked;
		headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		player = GameManager.Instance.GetGtComponent<Player>();

		scroller.SetItemPools(new Dictionary<string, GameObject> { { AvatarKey, avatarPrefab.gameObject } });
		// The members are shown at once; a member's status change refreshes the strip after.
		scroller.RefreshContainer();
	}

	public int GetCount()
	{
		// The count is asked first on every refresh, so the order is worked out again here.
		UpdateShownIds();
		return shownIds.Count;
	}

	public Vector2 GetItemSize(int index)
	{
		RectTransform rect = avatarPrefab.transform as RectTransform;
		return rect != null ? rect.rect.size : Vector2.zero;
	}

	public string GetItemIdentifier(int index)
	{
		return AvatarKey;
	}

	public void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown)
	{
		if (index < 0 || index >= shownIds.Count)
		{
			return;
		}

		ChatAvatar avatar = item.GetComponent<ChatAvatar>();
		if (avatar == null)
		{
			gtLogger.LogError("AvatarScroller", "The avatar item has no ChatAvatar.");
			return;
		}

		string id = shownIds[index];
		bool isOnline = IsOnline(id);
		bool isMuted = chatManager != null && chatManager.IsPlayerMuted(id);
		avatar.SetUp(id, isOnline, isMuted, headshotStudio, onAvatarClicked);
	}

	private void UpdateShownIds()
	{
		shownIds.Clear();
		if (chatManager == null || chatManager.PlayersInChatRoom == null)
		{
			return;
		}

		string playerId = player != null ? player.PlayerId : null;
		List<string> offline = new List<string>();
		if (!string.IsNullOrEmpty(playerId) && chatManager.PlayersInChatRoom.Contains(playerId))
		{
			shownIds.Add(playerId);
		}
		for (int i = 0; i < chatManager.PlayersInChatRoom.Count; i++)
		{
			string id = chatManager.PlayersInChatRoom[i];
			if (id == playerId || shownIds.Contains(id) || offline.Contains(id))
			{
				continue;
			}
			if (IsOnline(id))
			{
				shownIds.Add(id);
			}
			else
			{
				offline.Add(id);
			}
		}
		shownIds.AddRange(offline);
	}

	private bool IsOnline(string id)
	{
		if (player != null && id == player.PlayerId)
		{
			return true;
		}
		return chatManager != null && chatManager.GetPlayerStatus(id) == ChatManager.StatusState.Online;
	}
}
