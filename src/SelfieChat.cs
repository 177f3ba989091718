/*
 * An editable chat bubble for a selfie scene. Init loads the bubble sprite and two pointer sprites
 * from paths built from the option's Id, assigns them to pointer slots by index, and shows the
 * slot matching the option's direction. A click on the delete button raises OnDeleteButton, and a
 * click on the bubble opens the touch keyboard. The static keyboardFocus, shared by all instances,
 * marks which bubble reads keyboard input; the SelfieSelectable selection event sets and clears
 * it. Update copies keyboard text into the label, capped at characterLimit, and after the keyboard
 * closes it restores, resets or profanity-checks the text.
 */
using System;
using System.Collections.Generic;
using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;

[ExecuteInEditMode]
public class SelfieChat : MonoBehaviour, ISelfieClickListener
{
	public bool CanHandlePointerEvent(Vector3 screenPosition, Camera eventCam)
	{
		return this.IsScreenPointInDeleteButton(screenPosition, eventCam) || this.IsScreenPointInChatBubble(screenPosition, eventCam);
	}

	public void HandleClick(Vector3 screenPosition, Camera eventCam)
	{
		// The delete button is tested first, so a point inside both regions deletes rather than
		// edits.
		if (this.IsScreenPointInDeleteButton(screenPosition, eventCam))
		{
			if (this.OnDeleteButton != null)
			{
				this.OnDeleteButton(this.chatBubbleOption, this);
			}
		}
		else if (this.IsScreenPointInChatBubble(screenPosition, eventCam))
		{
			// Saved so that cancelling the keyboard, in Update or SetKeyboardActive, can put this
			// text back.
			this.previousText = this.text.text;
			// Removing the placeholder makes the keyboard open empty rather than holding the
			// prompt text.
			if (this.text.text == this.placeholderString)
			{
				this.text.text = string.Empty;
			}
			this.SetKeyboardActive(true);
		}
	}

	public void Init(ChatBubbleOption chatBubbleOption, string assetPath)
	{
		this.chatBubbleOption = chatBubbleOption;
		// Example: assetPath "Chat" and "Chat/" both give "Chat/ChatPointers1/" for the slanted
		// folder, because the slash is inserted only when it is missing.
		bool endsWithSlash = assetPath.EndsWith("/");
		this.bubbleImage.sprite = gtFileManager.LoadResource<Sprite>(new AssetPath(assetPath, this.chatBubbleOption.Id, string.Empty));
		Sprite slantedPointer = gtFileManager.LoadResource<Sprite>(new AssetPath(string.Format(PointerSlantedPath, assetPath, (!endsWithSlash) ? "/" : string.Empty), this.chatBubbleOption.Id + "_angle_point", string.Empty));
		Sprite straightPointer = gtFileManager.LoadResource<Sprite>(new AssetPath(string.Format(PointerStraightPath, assetPath, (!endsWithSlash) ? "/" : string.Empty), this.chatBubbleOption.Id + "_straight_point", string.Empty));
		// The pointers list needs at least eight entries, because slots 0 to 7 are indexed here.
		for (int i = 0; i < this.SlantedPointerIndices.Length; i++)
		{
			gtImage pointer = this.pointers[this.SlantedPointerIndices[i]];
			pointer.sprite = slantedPointer;
			pointer.SetNativeSize();
		}
		for (int j = 0; j < this.StraightPointerIndices.Length; j++)
		{
			gtImage pointer = this.pointers[this.StraightPointerIndices[j]];
			pointer.sprite = straightPointer;
			pointer.SetNativeSize();
		}
		this.ClearText();
		// ShowPointer uses the direction's enum value as an index into pointers.
		this.ShowPointer(this.chatBubbleOption.PointerDir);
	}

	public void SetLockedState(bool isLocked, Color tintColour)
	{
		this.lockedIcon.SetActive(isLocked);
		this.bubbleImage.color = tintColour;
		// Every pointer is tinted, including hidden ones, so whichever one is shown later matches
		// the bubble.
		for (int i = 0; i < this.pointers.Count; i++)
		{
			this.pointers[i].color = tintColour;
		}
	}

	private void Awake()
	{
		// Paired with the unsubscription in OnDestroy, so the handler is removed when this object
		// goes.
		base.GetComponent<SelfieSelectable>().OnSelectedStateChanged += this.HandleSelectableStateChanged;
	}

	private void Start()
	{
		// Cached here because the profanity popups in Update and HandleSelectableStateChanged use
		// it.
		this.popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
	}

	private void OnDestroy()
	{
		base.GetComponent<SelfieSelectable>().OnSelectedStateChanged -= this.HandleSelectableStateChanged;
	}

	private void Update()
	{
		try
		{
			// Only the focused bubble reads the keyboard, so bubbles don't copy each other's
			// typing.
			if (SelfieChat.keyboardFocus == this && this.keyboard != null)
			{
				if (this.IsKeyboardActive())
				{
					if (this.keyboard.text.Length > this.characterLimit)
					{
						// Example: with the limit of 150, a 151st typed character is trimmed off,
						// and the keyboard text is written back so the two stay equal.
						this.keyboard.text = this.TruncateToCharLimit(this.keyboard.text);
					}
					this.text.text = this.keyboard.text;
				}
				else if (this.keyboard.wasCanceled)
				{
					this.text.text = this.previousText;
				}
				else if (string.IsNullOrEmpty(this.text.text))
				{
					this.ClearText();
				}
				else
				{
					// Runs once the keyboard has closed with text. Profane text shows a popup with
					// a randomly picked title and message, then falls back to the placeholder.
					if (gtScriptableObject<gtStringManager>.Instance.DoesStringContainProfanity(this.text.text))
					{
						ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
						string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity_title"));
						string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity"));
						this.popupManager.PopupSimple(title, message, "ok", null, "popup_generic", true, false);
						this.ClearText();
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged and swallowed, so one failure doesn't stop later frames.
			gtCrittercism.LogHandledException(ex);
		}
	}

	private void HandleSelectableStateChanged(bool isSelected)
	{
		if (isSelected)
		{
			SelfieChat.keyboardFocus = this;
		}
		else
		{
			// Only the bubble that still holds focus closes the keyboard, so deselecting a bubble
			// that already lost focus leaves the new owner's keyboard open.
			if (SelfieChat.keyboardFocus == this)
			{
				SelfieChat.keyboardFocus = null;
				this.SetKeyboardActive(false);
			}
			if (string.IsNullOrEmpty(this.text.text))
			{
				this.ClearText();
			}
			else
			{
				if (gtScriptableObject<gtStringManager>.Instance.DoesStringContainProfanity(this.text.text))
				{
					ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
					string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity_title"));
					string message = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity"));
					this.popupManager.PopupSimple(title, message, "ok", null, "popup_generic", true, false);
					this.ClearText();
				}
			}
		}
	}

	private string TruncateToCharLimit(string str)
	{
		// Null or empty input yields an empty string. Otherwise the first characterLimit
		// characters are kept.
		return (!string.IsNullOrEmpty(str)) ? str.Substring(0, Mathf.Min(str.Length, this.characterLimit)) : string.Empty;
	}

	private void ClearText()
	{
		this.text.text = this.placeholderString;
	}

	private void ShowPointer(ChatBubbleOption.PointerDirection pointerDir)
	{
		foreach (gtImage pointer in this.pointers)
		{
			pointer.gameObject.SetActive(false);
		}
		// Hides all pointers, then shows exactly one; the direction's value must be a valid index.
		this.pointers[(int)pointerDir].gameObject.SetActive(true);
	}

	private void SetKeyboardActive(bool isActive)
	{
		if (isActive)
		{
			// A fresh keyboard is opened if none exists or the last one was cancelled, and an
			// existing one is reactivated otherwise. Its text is synced in both cases.
			if (this.keyboard == null || this.keyboard.wasCanceled)
			{
				this.keyboard = TouchScreenKeyboard.Open(this.text.text, TouchScreenKeyboardType.ASCIICapable);
			}
			else
			{
				this.keyboard.active = true;
			}
			this.keyboard.text = this.text.text;
		}
		else if (this.keyboard != null)
		{
			if (this.keyboard.wasCanceled)
			{
				this.text.text = this.previousText;
			}
			this.keyboard.active = false;
		}
	}

	private bool IsKeyboardActive()
	{
		return this.keyboard != null && this.keyboard.active;
	}

	private bool IsScreenPointInDeleteButton(Vector3 screenPosition, Camera eventCam)
	{
		// A hidden delete button never matches a click.
		return this.deleteButton.gameObject.activeSelf && RectTransformUtility.RectangleContainsScreenPoint(this.deleteButton, screenPosition, eventCam);
	}

	private bool IsScreenPointInChatBubble(Vector3 screenPosition, Camera eventCam)
	{
		return RectTransformUtility.RectangleContainsScreenPoint(this.bubbleImage.transform as RectTransform, screenPosition, eventCam);
	}

	/// <summary>
	/// Together with StraightPointerIndices this covers pointer slots 0 to 7 once each.
	/// </summary>
	private readonly int[] SlantedPointerIndices = new int[]
	{
		5,
		7,
		0,
		2
	};

	private readonly int[] StraightPointerIndices = new int[]
	{
		6,
		3,
		4,
		1
	};

	private const string PointerSlantedPath = "{0}{1}ChatPointers1/";

	private const string PointerStraightPath = "{0}{1}ChatPointers2/";

	[SerializeField]
	private gtUIText text;

	[SerializeField]
	private List<gtImage> pointers;

	[SerializeField]
	private gtImage bubbleImage;

	[SerializeField]
	private RectTransform deleteButton;

	[SerializeField]
	private GameObject lockedIcon;

	[SerializeField]
	private int characterLimit = 150;

	[SerializeField]
	private string placeholderString = "Tap to edit";

	/// <summary>
	/// One value shared by every bubble, so only one bubble at a time takes keyboard input.
	/// </summary>
	private static SelfieChat keyboardFocus = null;

	private TouchScreenKeyboard keyboard;

	private PopupManager popupManager;

	private string previousText = string.Empty;

	public ChatBubbleOption chatBubbleOption;

	/// <summary>
	/// Starts as an empty handler, so it stays non-null until something assigns null.
	/// </summary>
	public SelfieChat.ChatBubbleDelegate OnDeleteButton = delegate(ChatBubbleOption a, SelfieChat b)
	{
	};

	public delegate void ChatBubbleDelegate(ChatBubbleOption chatBubbleOption, SelfieChat chat);
}
