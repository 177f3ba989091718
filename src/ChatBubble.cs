using System;

using UnityEngine;
using UnityEngine.UI;

using pellaNo;
using pellaNo.Social;
using pellaNo.UI;

using TMPro;

/// <summary>
/// One message in the group chat list. A chat message shows its text; a sticker shows the icon
/// named by the message; an emotion shows the emotional headshot whose id is the message; a selfie
/// shows the picture fetched through the chat server (kept in the scroller's selfie cache). The
/// sender's headshot comes from HeadshotProvider.
/// </summary>
public class ChatBubble : HeadshotProvider
{
	[SerializeField]
	private TextMeshProUGUI messageBody = null;

	[SerializeField]
	private gtUIText senderName = null;

	[SerializeField]
	private gtUIText dateText = null;

	[SerializeField]
	private GameObject leaderCrown = null;

	[SerializeField]
	private GameObject textParent = null;

	/// <summary>
	/// Shows stickers and emotional headshots.
	/// </summary>
	[SerializeField]
	private RawImage contentImage = null;

	/// <summary>
	/// Shows a selfie; falls back to contentImage when not set.
	/// </summary>
	[SerializeField]
	private RawImage selfieImage = null;

	[SerializeField]
	private Vector2 imageSize = new Vector2(150, 150);

	[SerializeField]
	private Vector2 selfieSize = new Vector2(300, 400);

	private string message = string.Empty;
	private string senderId = string.Empty;
	private gtGluonChat.MessageTypes messageType = gtGluonChat.MessageTypes.Chat;
	private MessageScroller scroller = null;

	/// <summary>
	/// The emotional headshot this bubble shows; released when the bubble shows something else.
	/// </summary>
	private Texture2D emotionTexture = null;
	private string pendingEmotionId = null;
	private string pendingSelfieId = null;

	public TextMeshProUGUI MessageBody { get { return messageBody; } }

	/// <summary>
	/// The extra height that a sticker or emotion adds to the bubble.
	/// </summary>
	public Vector2 ImageSize { get { return imageSize; } }

	/// <summary>
	/// The extra height that a selfie adds to the bubble.
	/// </summary>
	public Vector2 SelfieSize { get { return selfieSize; } }

	/// <summary>
	/// Fills the bubble. A selfie that is not cached yet is fetched only once the list has slowed
	/// down (isScrollSlowingDown), so fast scrolling does not start a download per row.
	/// </summary>
	public void Init(string message, string senderId, gtGluonChat.MessageTypes messageType, string sender, string date,
		bool isScrollSlowingDown, MessageScroller scroller, bool isLeader, bool showProfile)
	{
		this.message = message ?? string.Empty;
		this.senderId = senderId;
		this.messageType = messageType;
		this.scroller = scroller;

		if (senderName != null)
		{
			senderName.gameObject.SetActive(showProfile);
			senderName.text = sender;
		}

		if (dateText != null)
		{
			dateText.text = date;
		}

		if (leaderCrown != null)
		{
			leaderCrown.SetActive(isLeader);
		}

		ReleaseEmotion();
		pendingSelfieId = null;
		ShowImage(contentImage, null);
		if (selfieImage != null)
		{
			ShowImage(selfieImage, null);
		}

		bool isText = messageType == gtGluonChat.MessageTypes.Chat;
		if (messageBody != null)
		{
			messageBody.gameObject.SetActive(isText);
			messageBody.text = isText ? this.message : string.Empty;
		}
		if (textParent != null)
		{
			textParent.SetActive(isText);
		}

		switch (messageType)
		{
			case gtGluonChat.MessageTypes.Sticker:
				ShowSticker(this.message);
				break;
			case gtGluonChat.MessageTypes.Emotion:
				LoadEmotion(this.message);
				break;
			case gtGluonChat.MessageTypes.Selfie:
				LoadSelfie(this.message, isScrollSlowingDown);
				break;
		}
	}

	private void ShowSticker(string iconId)
	{
		CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
		if (iconCache == null || string.IsNullOrEmpty(iconId))
		{
			return;
		}

		// As the chat screen's preview does: the icon under the id with "_icon", else the bare id.
		Sprite iconSprite = iconCache.GetIconFromCache(iconId + "_icon", true);
		if (iconSprite == null)
		{
			iconSprite = iconCache.GetIconFromCache(iconId, true);
		}

		if (iconSprite != null)
		{
			ShowImage(contentImage, iconSprite.texture);
		}
		else
		{
			gtLogger.LogError("ChatBubble", "Missing icon for chat sticker {0}", iconId);
		}
	}

	private void LoadEmotion(string headshotId)
	{
		HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		if (studio == null || string.IsNullOrEmpty(headshotId))
		{
			return;
		}

		pendingEmotionId = headshotId;
		studio.LoadHeadshot(headshotId, OnEmotionLoaded, true);
	}

	private void OnEmotionLoaded(Texture2D headshot)
	{
		// The bubble may have been reused for another message while the headshot loaded.
		if (this == null || messageType != gtGluonChat.MessageTypes.Emotion || pendingEmotionId != message)
		{
			HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
			if (studio != null && headshot != null)
			{
				studio.ReleaseHeadshot(headshot);
			}
			return;
		}

		pendingEmotionId = null;
		emotionTexture = headshot;
		ShowImage(contentImage, headshot);
	}

	private void ReleaseEmotion()
	{
		HeadshotStudio studio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		if (studio != null)
		{
			if (!string.IsNullOrEmpty(pendingEmotionId))
			{
				studio.CancelLoadHeadshot(pendingEmotionId, OnEmotionLoaded);
			}
			if (emotionTexture != null)
			{
				studio.ReleaseHeadshot(emotionTexture);
			}
		}
		pendingEmotionId = null;
		emotionTexture = null;
	}

	private void LoadSelfie(string selfieId, bool isScrollSlowingDown)
	{
		RawImage target = selfieImage != null ? selfieImage : contentImage;
		if (string.IsNullOrEmpty(selfieId))
		{
			return;
		}

		Texture2D cached = scroller != null ? scroller.GetSelfieFromCache(selfieId) : null;
		if (cached != null)
		{
			ShowImage(target, cached);
			return;
		}

		if (!isScrollSlowingDown)
		{
			return;
		}

		ChatManager chatManager = GameManager.Instance.GetGtComponent<ChatManager>();
		if (chatManager == null || chatManager.Server == null)
		{
			return;
		}

		pendingSelfieId = selfieId;
		string friendId = senderId;
		MessageScroller owner = scroller;
		chatManager.Server.GetSelfiePost(friendId, selfieId, delegate(Texture2D selfieTex)
		{
			if (selfieTex == null)
			{
				return;
			}

			// The texture belongs to the scroller's cache, which destroys it later.
			if (owner != null)
			{
				owner.CacheSelfie(selfieId, selfieTex);
			}

			if (this != null && pendingSelfieId == selfieId && message == selfieId)
			{
				pendingSelfieId = null;
				ShowImage(target, selfieTex);
			}
		});
	}

	private void ShowImage(RawImage image, Texture texture)
	{
		if (image == null)
		{
			return;
		}

		image.texture = texture;
		image.gameObject.SetActive(texture != null);

		AspectRatioFitter ar = image.GetComponent<AspectRatioFitter>();
		if (ar != null && texture != null && texture.height != 0)
		{
			ar.aspectRatio = (float)texture.width / texture.height;
		}
	}

	protected override void OnDestroy()
	{
		ReleaseEmotion();
		base.OnDestroy();
	}
}
