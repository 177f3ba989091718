using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One member of the chat room in the avatar strip of the group chat: the member's headshot, whether
/// the member is online or muted, and a callout. Tapping it hands the member's id to the strip's
/// listener.
/// </summary>
public class ChatAvatar : MonoBehaviour, IPointerClickHandler
{
	public delegate void ChatAvatarDelegate(string id);

	[SerializeField] private RawImage headshotImage = null;
	[SerializeField] private GameObject onlineIndicator = null;
	[SerializeField] private GameObject offlineIndicator = null;
	[SerializeField] private GameObject mutedIndicator = null;
	[SerializeField] private GameObject callout = null;

	private HeadshotStudio headshotStudio;
	private Action<Texture2D> headshotCallback;
	private ChatAvatarDelegate onClicked;

	/// <summary>
	/// The player id of the member shown.
	/// </summary>
	public string Id { get; private set; }

	public bool IsOnline { get; private set; }

	/// <summary>
	/// Shows a member. The headshot is loaded unless the same member is shown already; the one held
	/// before is handed back to the studio.
	/// </summary>
	public void SetUp(string id, bool isOnline, bool isMuted, HeadshotStudio studio, ChatAvatarDelegate onClicked)
	{
		this.onClicked = onClicked;
		IsOnline = isOnline;

		if (onlineIndicator != null)
		{
			onlineIndicator.SetActive(isOnline);
		}
		if (offlineIndicator != null)
		{
			offlineIndicator.SetActive(!isOnline);
		}
		if (mutedIndicator != null)
		{
			mutedIndicator.SetActive(isMuted);
		}
		if (headshotImage != null)
		{
			// Offline members are shown greyed out.
			headshotImage.color = isOnline ? Color.white : Color.gray;
		}

		if (id == Id && headshotStudio == studio)
		{
			return;
		}

		ReleaseHeadshot();
		Id = id;
		headshotStudio = studio;
		ToggleCallout(false);

		if (headshotStudio != null && !string.IsNullOrEmpty(id))
		{
			headshotCallback = HandleHeadshotLoaded;
			headshotStudio.LoadHeadshot(id, headshotCallback, true);
		}
	}

	public void ToggleCallout(bool isVisible)
	{
		if (callout != null)
		{
			callout.SetActive(isVisible);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		HandleClicked();
	}

	/// <summary>
	/// A tap hides the callout and tells the strip which member was tapped.
	/// </summary>
	public void HandleClicked()
	{
		ToggleCallout(false);
		if (onClicked != null && !string.IsNullOrEmpty(Id))
		{
			onClicked(Id);
		}
	}

	private void OnDestroy()
	{
		ReleaseHeadshot();
	}

	private void HandleHeadshotLoaded(Texture2D headshot)
	{
		headshotCallback = null;
		if (headshotImage == null)
		{
			if (headshotStudio != null)
			{
				headshotStudio.ReleaseHeadshot(headshot);
			}
			return;
		}
		headshotImage.texture = headshot;
		headshotImage.gameObject.SetActive(headshot != null);
	}

	private void ReleaseHeadshot()
	{
		if (headshotStudio == null)
		{
			return;
		}
		if (headshotCallback != null)
		{
			headshotStudio.CancelLoadHeadshot(Id, headshotCallback);
			headshotCallback = null;
		}
		if (headshotImage != null && headshotImage.texture != null)
		{
			headshotStudio.ReleaseHeadshot(headshotImage.texture as Texture2D);
			headshotImage.texture = null;
		}
	}
}
