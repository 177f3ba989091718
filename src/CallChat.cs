/*
 * Shows a phone-style incoming text for a chat node and walks the player through its pages and
 * options. Init opens the gtCanvas at once or hooks ReInit to a scene change, flash-scene load or
 * UI screen close. CanvasOpening then fills the first page and, for a fresh message, slides in a
 * notification banner that retracts after a wait. The background panel then grows, the caller
 * bubble animates and option buttons from a pool stagger in. Page clicks and option choices clear
 * and refill the window and re-tween the panel, and isAnimating blocks input until each tween
 * chain ends. Some option user-data strings route to custom handlers for delayed projects, paid
 * random chats and dating charm or break-up.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake caches the required gtCanvas into canvas, and every open and close path runs through
/// canvas.Open or canvas.Close.
/// </summary>
[RequireComponent(typeof(gtCanvas))]
public class CallChat : gtBaseChatWindow
{
	/// <summary>
	/// Slide-in banner; notificationWaitTime is the seconds it stays up before
	/// WaitForNotificationToRing retracts it.
	/// </summary>
	[System.Serializable]
	public class NotificationPlate
	{
		public gtUIText text;
		public RawImage avatar;
		public float notificationWaitTime = 2.0f;
	}
	
	/// <summary>
	/// Caller message bubble; nameText height and bodyText preferred height feed
	/// GetChatBubbleHeight, and chatBubble stays non-interactable until the open animation
	/// finishes.
	/// </summary>
	[System.Serializable]
	public class CallerPlate
	{
		public RectTransform parentTransform;
		public gtUIText nameText;
		public gtUIText timeText;
		public RawImage avatar;
		public gtUIText bodyText;
		public gtButton chatBubble;
	}
	
	/// <summary>
	/// Tweened on anchored Y only: 0 is shown, minus its own height is hidden.
	/// </summary>
	[SerializeField]
	private gtImage incomingCallNotification;
	
	/// <summary>
	/// Panel whose anchored Y and height are both tweened to the total content height, so it rises
	/// by exactly its own size.
	/// </summary>
	[SerializeField]
	private gtImage backgroundImage;
	
	[SerializeField]
	private NotificationPlate notificationPlate;
	
	[SerializeField]
	private CallerPlate callerPlate;
	
	[SerializeField]
	private RectTransform optionList;
	
	/// <summary>
	/// Placed below the caller bubble at minus (bubble height + 2 * paddingSize).
	/// </summary>
	[SerializeField]
	private RectTransform recieverPlate;
	
	[SerializeField]
	private RawImage playerHeadshot;
	
	[SerializeField]
	private TweenRectTransformSize sizeTween;
	
	[SerializeField]
	private CallChatOption optionPrefab;
	
	/// <summary>
	/// Seconds; converted to milliseconds for gtTweener in Awake and used directly as the
	/// per-option delay in OpenChatOptionsAnim.
	/// </summary>
	[SerializeField]
	private float animTime = 0.25f;
	
	/// <summary>
	/// Created in Awake with two objects from optionPrefab; FillWindow takes objects from it and
	/// ClearWindow deactivates them rather than destroying them.
	/// </summary>
	private gtObjectPooler optionPool = null;
	
	/// <summary>
	/// Buttons shown for the current page; a non-zero count blocks OnPageClick.
	/// </summary>
	private List<CallChatOption> options = new List<CallChatOption>();
	
	private ChatWindow.ChatType chatWindowType;
	
	/// <summary>
	/// Panel height is bubble + options + 2 * 15, so 30 units are always added around the content.
	/// </summary>
	private readonly float paddingSize = 15;
	
	private Animator animator;
	
	private int animTimeMilliseconds;
	
	private LayoutElement optionPrefabLayout;
	
	/// <summary>
	/// Set by CloseChatUI and cleared by OpenChatUI; option handlers skip ProgressWindow while it
	/// is true so the panel is not grown during a close.
	/// </summary>
	private bool closing;
	
	private bool notificationDisabled;
	
	/// <summary>
	/// True from the start of an open, progress or close tween until its last callback; while set,
	/// OnPageClick and ChatOptionSelected do nothing.
	/// </summary>
	private bool isAnimating = false;
	
	/// <summary>
	/// Handle of the auto-close timer so CloseNotification can stop it and avoid a second close.
	/// </summary>
	private IEnumerator waitingFornotification = null;
	
	/// <summary>
	/// Empty means a fresh incoming message, which shows the banner first; non-empty means
	/// reopening mid-conversation, which goes straight to the chat panel.
	/// </summary>
	private string currentPage = string.Empty;
	
	/// <summary>
	/// Makes repeated Init calls no-ops; only OnChatUIClosed clears it.
	/// </summary>
	private bool alreadyInitted;
	
	private PopupManager popupMan = null;
	
	#region Properties
	public ChatWindow.ChatType ChatType
	{
		get
		{
			return chatWindowType;
		}
		set
		{
			chatWindowType = value;
		}
	}

	/// <summary>
	/// When true, OpenNotification does nothing and OnNotificationOpened retracts the banner at
	/// once; ReInit sets it back to false.
	/// </summary>
	public bool NotificationDisabled
	{
		get
		{
			return notificationDisabled;
		}
		set
		{
			notificationDisabled = value;
		}
	}
	#endregion

	#region MonoBehaviour Functions
	/// <summary>
	/// Runs before any Init, so canvas and the pool exist before canvas.Open can be called; with
	/// animTime 0.25 the tweens get 250 ms.
	/// </summary>
	void Awake()
	{
		optionPool = new gtObjectPooler(2, optionPrefab.gameObject, true, true);
		optionPrefabLayout = optionPrefab.GetComponent<LayoutElement>();		
		animTimeMilliseconds = (int)(animTime * 1000);
		animator = GetComponent<Animator>();
		canvas = GetComponent<gtCanvas>();
        popupMan = GameManager.Instance.GetGtComponent<PopupManager>();		
	}

	/// <summary>
	/// Returns the headshot textures that CanvasOpening loaded back to HeadshotStudio, then lets
	/// the base class clean up.
	/// </summary>
	void OnDestroy()
	{
		HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		if (headshotStudio != null)
		{
			headshotStudio.ReleaseHeadshot(playerHeadshot.texture as Texture2D);
			headshotStudio.ReleaseHeadshot(callerPlate.avatar.texture as Texture2D);
		}
		base.OnDestroy();
	}
	#endregion

	#region Public Functions
	/// <summary>
	/// Stores the node and page, then picks when to open, in this order of priority: after scenes
	/// finish changing, after flash scenes load, after an open UI screen closes, or immediately.
	/// Each deferred branch subscribes ReInit. alreadyInitted is set even when opening is deferred,
	/// so later calls are ignored until the window closes. With no SceneManager and no open screen,
	/// none of the branches opens the canvas.
	/// </summary>
	public void Init(ChatNodeData chatNode, string currentPage = "")
	{
		if (this.alreadyInitted)
		{
			return;
		}
		
		SceneManager gsm = GameManager.Instance.GetGtComponent<SceneManager>();
		ActiveChatNode = chatNode;
		this.currentPage = currentPage;
		this.alreadyInitted = true;
		UIManager ngui = GameManager.Instance.GetGtComponent<UIManager>();
		if (gsm != null && gsm.IsChangingScenes)
		{
			gsm.OnScenesFinishedChanging += ReInit;
		}
		else if (gsm != null && !gsm.IsFlashScenesFinishedLoading)
		{
			gsm.OnFlashScenesFinishedLoading += ReInit;
		}
		else if (ngui != null && ngui.IsCanvasScreenOpen())
		{
			ngui.OnUIScreenClosed += ReInit;
		}
		else if (gsm != null)
		{
			// OnStartOpen is assigned before Open so CanvasOpening runs as the canvas starts
			// opening.
			canvas.OnStartOpen = CanvasOpening;
			canvas.Open();
		}
	}
	#endregion
	
	#region Private Functions
	/// <summary>
	/// Deferred opening point; needs ActiveChatNode from Init. It also takes exclusive touch, which
	/// OnChatUIClosed gives back.
	/// </summary>
	public void ReInit()
	{
		if (ActiveChatNode != null)
		{
			canvas.OnStartOpen = CanvasOpening;
			this.NotificationDisabled = false;
			canvas.Open();
			canvas.exclusiveTouch = true;
		}
	}

	/// <summary>
	/// Matches the string-parameter signature of OnUIScreenClosed; the screen name is ignored.
	/// </summary>
	void ReInit(string screenName)
	{
		ReInit();
	}

	/// <summary>
	/// Fills text and options for the current page, then chooses between showing the banner and
	/// opening the panel. It also resolves the contact NPC and starts loading both headshots.
	/// </summary>
	void CanvasOpening()
	{
		RefreshUI(ActiveChatNode);
		FillNextPage(this.CurrentWindow.GetCurrentPage());
		if (string.IsNullOrEmpty(this.currentPage))
		{
			// The banner is always activated here, but it only slides in when no other canvas
			// screen is open.
			this.incomingCallNotification.gameObject.SetActive(true);
			if (!GameManager.Instance.GetGtComponent<UIManager>().IsCanvasScreenOpen())
			{
				OpenNotification();
			}
		}

		NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
		NPC contact = null;
		if (!string.IsNullOrEmpty(ActiveChatNode.entityName))
		{
			if (ActiveChatNode.entityName == "host")
			{
				//If the entityName is host, look for them by the event Id they are from
				contact = npcMan.GetNPCByUniqueId(ActiveChatNode.chatTreeName);
			}			
			else
			{
				contact = npcMan.GetNPCByUniqueId(ActiveChatNode.entityName);
			}
		}

		HeadshotStudio headshotStudio = GameManager.Instance.GetGtComponent<HeadshotStudio>();
		// Used when entityName is empty or no NPC matches the id.
		string npcName = "--NoName--";
		if (contact != null)
		{
			npcName = contact.Name;
		}
		this.notificationPlate.text.text = string.Format("New text from {0}...", npcName);
		this.callerPlate.nameText.text = npcName;
		this.callerPlate.timeText.text = "Sent " + System.DateTime.Now.ToShortTimeString();
		// Temporarily copies whatever the notification avatar held; the headshot callback below
		// replaces both textures.
		this.callerPlate.avatar.texture = this.notificationPlate.avatar.texture;

		// All three images stay hidden until their headshots arrive, and each callback shows its
		// image only when the texture is non-null.
		this.playerHeadshot.gameObject.SetActive(false);
		this.notificationPlate.avatar.gameObject.SetActive(false);
		this.callerPlate.avatar.gameObject.SetActive(false);

		if (headshotStudio != null && this.playerHeadshot != null)
		{
			if (this.playerHeadshot != null)
			{
				// The callback may run later, so it re-checks that its targets still exist before
				// assigning.
				headshotStudio.LoadHeadshot(GameManager.Instance.GetGtComponent<Player>().PlayerId, delegate(Texture2D headshot) 
	            {
					if (this.playerHeadshot != null)
					{
		                this.playerHeadshot.texture = headshot;
						if (this.playerHeadshot.gameObject != null)
						{
		                	this.playerHeadshot.gameObject.SetActive(headshot != null);
						}
					}
	            }, true);
			}

			// With no contact, no NPC headshot is requested and both avatars stay hidden.
			if (this.notificationPlate.avatar != null && this.callerPlate.avatar != null && contact != null)
			{
				headshotStudio.LoadHeadshot(contact.UniqueId, delegate(Texture2D headshot) 
	            {
					if (this.notificationPlate != null && this.notificationPlate.avatar != null)
					{
						this.notificationPlate.avatar.texture = headshot;
						if (this.notificationPlate.avatar.gameObject != null)
						{
		                	this.notificationPlate.avatar.gameObject.SetActive(headshot != null);
						}
					}
					if (this.callerPlate != null && this.callerPlate.avatar != null)
					{
		                this.callerPlate.avatar.texture = headshot;
						if (this.callerPlate.avatar.gameObject != null)
						{
		               	 	this.callerPlate.avatar.gameObject.SetActive(headshot != null);
						}
					}
	            }, true);
			}
		}

		// Reopening mid-conversation skips the banner and opens the panel directly.
		if (!string.IsNullOrEmpty(this.currentPage))
		{
			OpenChatUI();
		}
	}

	/// <summary>
	/// Advances only when more pages remain, no options are shown (they exist only on the last
	/// page) and nothing is animating. The old buttons are cleared, the new text is filled, and
	/// ProgressWindow resizes the panel to fit.
	/// </summary>
	public void OnPageClick()
	{
		if (!this.CurrentWindow.OnLastPage() && options.Count == 0 && !isAnimating)
		{
			string nextPage = this.CurrentWindow.NextPage();

			ClearWindow();

			FillWindow(nextPage);

			ProgressWindow();
		}
	}
	
	/// <summary>
	/// Drops the scene hooks so no later scene event reopens the window, then closes it.
	/// </summary>
	public override void LastChatOptionSelected()
	{
		SceneManager gsm = GameManager.Instance.GetGtComponent<SceneManager>();
		if (gsm != null)
		{
			gsm.OnScenesFinishedChanging -= ReInit;
			gsm.OnFlashScenesFinishedLoading -= ReInit;
		}
		CloseChatUI();		
	}

	/// <summary>
	/// Plays "celeb_text" for a VIP NPC and "npc_text" otherwise, then slides the banner to Y=0;
	/// OnNotificationOpened follows.
	/// </summary>
	public void OpenNotification()
	{
		if (!this.NotificationDisabled)
		{
			AudioManager am = GameManager.Instance.GetGtComponent<AudioManager>();
			if (am != null)
			{
				if (!string.IsNullOrEmpty(ActiveChatNode.entityName))
				{
					NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(ActiveChatNode.entityName);
					if (npc != null && npc.isVip)
					{
						am.PlaySoundById("celeb_text", false);
					}
					else
					{
						am.PlaySoundById("npc_text", false);
					}
				}
				else
				{
					//play the default
					am.PlaySoundById("npc_text", false);
				}
			}
			
			// Any running banner tween is removed first so a half-finished open or close does not
			// keep driving the same Y.
			if (gtTweener.HasTween(incomingCallNotification))
			{
				gtTweener.RemoveTween(incomingCallNotification);
			}

			gtTweener.AddTween(this.incomingCallNotification, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
				.TweenAnchoredY(0.0f)
					.WithCallback(OnNotificationOpened);
		}
	}

	/// <summary>
	/// Stops the pending timer, then slides the banner down by its own height (a 120-tall banner
	/// goes to Y=-120); OnNotificationClosed follows.
	/// </summary>
	public void CloseNotification()
	{
		if (waitingFornotification != null)
		{
			StopCoroutine(waitingFornotification);
			waitingFornotification = null;
		}
		float pos = -this.incomingCallNotification.rectTransform.sizeDelta.y;
		
		if (gtTweener.HasTween(incomingCallNotification))
		{
			gtTweener.RemoveTween(incomingCallNotification);
		}

		gtTweener.AddTween(this.incomingCallNotification, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(pos)
				.WithCallback(OnNotificationClosed);
	}

	public void StartHeightSizeTween()
	{
		// Target height is the bubble height as measured now, so the body text must already be
		// set.
		this.sizeTween.toSize.y = GetChatBubbleHeight();
		this.sizeTween.Play();
	}

	public override void RefreshUI(ChatNodeData chatNode)
	{
		base.RefreshUI(chatNode);
	}

	/// <summary>
	/// Finds the first cost the player cannot afford, closes the chat and shows a
	/// not-enough-currency popup. The first delegate restores the captured page and reopens through
	/// ReInit, and the second asks QuestManager to open a call chat for the same node, type and
	/// page. Nothing happens when popupMan is missing.
	/// </summary>
	public override void CannotAffordOption(ChatOptionData optionData)
	{
		if(popupMan)
		{
			foreach(ChatCostItem costItem in optionData.costs)
			{
				if(!GameManager.Instance.CheckCost(costItem.costName, costItem.costValue))
				{
					CloseChatUI();
					// Captured before the delegates run, because by then the window may have
					// closed.
					string thisCurrentPage = this.CurrentWindow.GetCurrentPage();
					popupMan.PopupNotEnoughCurrency(costItem.costName, costItem.costValue, string.Empty, delegate() 
					{
						this.currentPage = thisCurrentPage;
		                ReInit();
					}, delegate() 
					{
						QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
						qm.OpenCallChat(ActiveChatNode, this.ChatType, thisCurrentPage);
					});
					break;
				}
			}
		}
	}

	/// <summary>
	/// If notifications were disabled while the banner slid in, it retracts at once; otherwise the
	/// auto-close timer starts.
	/// </summary>
	void OnNotificationOpened(gtEvent e)
	{
		if (this.NotificationDisabled)
		{
			CloseNotification();
		}
		else
		{
			waitingFornotification = WaitForNotificationToRing();
			StartCoroutine(waitingFornotification);
		}
	}

	void OnNotificationClosed(gtEvent e)
	{
		// When disabled, the banner is left active and the chat panel is not opened.
		if (!this.NotificationDisabled)
		{
			this.incomingCallNotification.gameObject.SetActive(false);
			OpenChatUI();
		}
	}

	/// <summary>
	/// Sizes the panel to bubble height + 30 and hides the caller text until the bubble animation.
	/// It parks the receiver plate below the bubble and slides the panel up by its own height;
	/// OpenChatBubble follows. With a name height of 40 and a body height of 60, the bubble is 130,
	/// so the panel becomes 160 and rises to Y=160.
	/// </summary>
	void OpenChatUI()
	{
		isAnimating = true;
		closing = false;
		
		this.backgroundImage.gameObject.SetActive(true);
		this.callerPlate.parentTransform.gameObject.SetActive(true);
		this.callerPlate.nameText.gameObject.SetActive(false);
		this.callerPlate.timeText.gameObject.SetActive(false);
		this.callerPlate.bodyText.gameObject.SetActive(false);
		this.recieverPlate.gameObject.SetActive(true);
		this.callerPlate.chatBubble.interactable = false;
		this.recieverPlate.anchoredPosition = new Vector2(this.recieverPlate.anchoredPosition.x, -(GetChatBubbleHeight() + paddingSize * 2));
		this.backgroundImage.rectTransform.sizeDelta = new Vector2(this.backgroundImage.rectTransform.sizeDelta.x, GetChatBubbleHeight() + paddingSize * 2);

		if (gtTweener.HasTween(backgroundImage))
		{
			gtTweener.RemoveTween(backgroundImage);
		}

		gtTweener.AddTween(this.backgroundImage, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(backgroundImage.rectTransform.sizeDelta.y)
				.WithCallback(OpenChatBubble);
	}

	/// <summary>
	/// Unsubscribes all three ReInit hooks so later scene or screen events do not reopen the
	/// window, then slides the panel to Y=0; OnChatUIClosed follows.
	/// </summary>
	public void CloseChatUI()
	{
		UIManager ngui = GameManager.Instance.GetGtComponent<UIManager>();
		if (ngui != null)
		{
			ngui.OnUIScreenClosed -= ReInit;
		}
		SceneManager gsm = GameManager.Instance.GetGtComponent<SceneManager>();
		if (gsm != null)
		{
			gsm.OnScenesFinishedChanging -= ReInit;
			gsm.OnFlashScenesFinishedLoading -= ReInit;
		}

		closing = true;
		isAnimating = true;
		
		if (gtTweener.HasTween(backgroundImage))
		{
			gtTweener.RemoveTween(backgroundImage);
		}
		
		gtTweener.AddTween(this.backgroundImage, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(0.0f)
				.WithCallback(OnChatUIClosed);
	}

	/// <summary>
	/// Clears the flags so Init can run again, refreshes chat windows, releases exclusive touch and
	/// closes the canvas.
	/// </summary>
	void OnChatUIClosed(gtEvent e)
	{
		isAnimating = false;
		alreadyInitted = false;
		GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();
		canvas.exclusiveTouch = false;
		this.canvas.Close();
	}

	/// <summary>
	/// Tweens the panel height and anchored Y to the same total so the slide offset matches the new
	/// size. Only the Y tween calls OnOptionsOpened. The bubble is resized and the receiver plate
	/// moved alongside. With a 130 bubble and two options of preferred height 50, the options add
	/// (50+15)*2 = 130 and the target is 130+130+30 = 290.
	/// </summary>
	void ProgressWindow()
	{
		isAnimating = true;
		// Remove any previous tweens
		if (gtTweener.HasTween(backgroundImage))
		{
			gtTweener.RemoveTween(backgroundImage);
		}

		// Main Scaling
		gtTweener.AddTween(this.backgroundImage, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenSizeDeltaY(GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2);
		
		gtTweener.AddTween(this.backgroundImage, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2)
				.WithCallback(OnOptionsOpened);
		
		if (gtTweener.HasTween(callerPlate.chatBubble))
		{
			gtTweener.RemoveTween(callerPlate.chatBubble);
		}

		gtTweener.AddTween(callerPlate.chatBubble, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenSizeDeltaY(GetChatBubbleHeight());

		if (gtTweener.HasTween(this.recieverPlate.GetComponent<gtImage>()))
		{
			gtTweener.RemoveTween(this.recieverPlate.GetComponent<gtImage>());
		}

		gtTweener.AddTween(this.recieverPlate.GetComponent<gtImage>(), animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(-(GetChatBubbleHeight() + paddingSize * 2));
	}

	/// <summary>
	/// Waits notificationWaitTime seconds (2 by default), then retracts the banner.
	/// </summary>
	private IEnumerator WaitForNotificationToRing()
	{
		yield return new WaitForSeconds(this.notificationPlate.notificationWaitTime);
		CloseNotification();
	}

	void OpenChatBubble(gtEvent e)
	{
		StartCoroutine(OpenChatBubbleAnim());
	}

	/// <summary>
	/// Triggers "OpenCaller" and waits one frame so the animator enters the new state before
	/// normalizedTime is read. It then reveals the caller text and waits until layer 0 reaches
	/// normalizedTime 1. Without an Animator these steps are skipped. Afterwards it plays the
	/// node's start sound, then either opens the options or ends the animation.
	/// </summary>
	IEnumerator OpenChatBubbleAnim()
	{
		this.callerPlate.parentTransform.gameObject.SetActive(true);
		if (animator)
		{
			this.animator.SetTrigger("OpenCaller");
			
			yield return new WaitForEndOfFrame();
			
			this.callerPlate.nameText.gameObject.SetActive(true);
			this.callerPlate.timeText.gameObject.SetActive(true);
			this.callerPlate.bodyText.gameObject.SetActive(true);
			
			while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		if(!string.IsNullOrEmpty(this.ActiveChatNode.startSoundId))
		{
			GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(this.ActiveChatNode.startSoundId, false);
		}

		// With no options, the sequence ends here and isAnimating is cleared so page clicks work
		// again.
		if (options.Count > 0)
		{
			OpenChatOptions();
		}
		else
		{
			isAnimating = false;
		}
		this.callerPlate.chatBubble.interactable = true;
	}

	/// <summary>
	/// Sets the panel height to include the options before the tween reads it as the slide target;
	/// OnOptionsOpened follows.
	/// </summary>
	void OpenChatOptions()
	{
		this.backgroundImage.rectTransform.sizeDelta = new Vector2(this.backgroundImage.rectTransform.sizeDelta.x, GetChatBubbleHeight() + GetOptionsHeight() + paddingSize * 2);
		if (gtTweener.HasTween(backgroundImage))
		{
			gtTweener.RemoveTween(backgroundImage);
		}

		gtTweener.AddTween(this.backgroundImage, animTimeMilliseconds, gtTweener.ProgressStyle.EaseInOut)
			.TweenAnchoredY(backgroundImage.rectTransform.sizeDelta.y)
				.WithCallback(OnOptionsOpened);
	}

	void OnOptionsOpened(gtEvent e)
	{
		StartCoroutine(OpenChatOptionsAnim());
	}

	/// <summary>
	/// Each option restarts from "startclosed" with its button disabled, triggers "animateOpen" one
	/// frame later, and waits animTime before the next; three options at 0.25 s take about 0.75 s.
	/// Only after all are open are the buttons enabled and isAnimating cleared.
	/// </summary>
	IEnumerator OpenChatOptionsAnim()
	{
		for (int i = 0; i < options.Count; i++)
		{
			CallChatOption chatOption = options[i];
			chatOption.GetComponent<Animator>().Play("startclosed");
			chatOption.GetComponent<gtButton>().interactable = false;

			yield return new WaitForEndOfFrame();

			chatOption.GetComponent<Animator>().SetTrigger("animateOpen");
			yield return new WaitForSeconds(animTime);
		}

		for (int i = 0; i < options.Count; i++)
		{
			CallChatOption chatOption = options[i];
			chatOption.GetComponent<gtButton>().interactable = true;
		}

		isAnimating = false;
	}

	/// <summary>
	/// Measures the body text's preferred height at the body's width with the text generator and
	/// divides by the screen scale factor to get layout units. It then adds the name height and
	/// three 10-unit paddings: name 40, body 60 gives 40+10+60+10+10 = 130.
	/// </summary>
	float GetChatBubbleHeight()
	{
		float padding = 10;
		float startHeight = 0;
		TextGenerationSettings textGenSettings = callerPlate.bodyText.GetGenerationSettings(new Vector2(callerPlate.bodyText.rectTransform.sizeDelta.x, 0));
		float bodyTextHeight = callerPlate.bodyText.cachedTextGenerator.GetPreferredHeight(callerPlate.bodyText.text, textGenSettings) / gtScreen.ScreenScaleFactor();

		startHeight += this.callerPlate.nameText.rectTransform.sizeDelta.y + padding;
		startHeight += bodyTextHeight + padding;
		startHeight += padding;

		return startHeight;
	}

	/// <summary>
	/// (preferredHeight + 15) per shown option; 0 when the prefab has no LayoutElement or no
	/// options are shown.
	/// </summary>
	float GetOptionsHeight()
	{
		if (optionPrefabLayout)
		{
			return (optionPrefabLayout.preferredHeight + paddingSize) * options.Count;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Sets the body text and, only on the last page, builds one button per option from the pool. A
	/// null from the pool skips that option. Each button starts disabled until OpenChatOptionsAnim,
	/// and each option's CallbackData is expected to be ChatOptionData.
	/// </summary>
	void FillWindow(string pageText)
	{
		this.callerPlate.bodyText.text = pageText;
		if (this.CurrentWindow.OnLastPage())
		{
			for (int i = 0; i < this.CurrentWindow.Options.Count; i++)
			{
				Option chatOption = this.CurrentWindow.Options[i];
				GameObject newObj = optionPool.GetPooledObject();
				if (newObj != null)
				{
					CallChatOption co = newObj.GetComponent<CallChatOption>();
					co.GetComponent<gtButton>().interactable = false;
					co.gameObject.SetActive(true);
					co.transform.SetParent(this.optionList.transform);
					co.optionText.text = chatOption.Text;
					co.optionTextOff.text = chatOption.Text;
					co.transform.localScale = Vector3.one;
					co.SetupCosts(((ChatOptionData)chatOption.CallbackData).costs);
					co.SetTimeText(((ChatOptionData)chatOption.CallbackData).time);
					// chatOption and eventObj are declared inside the loop, so each listener
					// captures its own option.
					gtEvent eventObj = new gtEvent(TouchEventType.Click, chatOption.CallbackData);

					// Pooled buttons may still hold listeners from an earlier use, so they are
					// cleared before the new one is added.
					co.GetComponent<gtButton>().onClick.RemoveAllListeners();
					co.GetComponent<gtButton>().onClick.AddListener(() => { chatOption.Callback(eventObj); });
					options.Add(co);
				}
			}
		}
	}

	/// <summary>
	/// Maps an option's UserData string to a handler by exact match in order; unmatched values fall
	/// back to the base callback.
	/// </summary>
	protected override gtEventHandler.CallbackFunction GetOptionCallBack(ChatNodeData workingNode, int optionIndex)
	{
		if (workingNode.options[optionIndex].UserData == "DelayProjectAccept")
		{
			return AcceptDelayed;
		}
		else if (workingNode.options[optionIndex].UserData == "DelayProjectDecline")
		{
			return DeclineDelayed;
		}
		else if (workingNode.options[optionIndex].UserData == "DelayProjectDecline2")
		{
			return DeclinePartTwo;
		}
		else if (workingNode.options[optionIndex].UserData == "DelayProjectAccept2")
		{
			return AcceptPartTwo;
		}
		else if (workingNode.options[optionIndex].UserData == "RandomChatAccept")
		{
			return RandomProjectSpend;
		}
		else if (workingNode.options[optionIndex].UserData == "RandomChatDecline")
		{
			return base.GetOptionCallBack(workingNode, optionIndex);
		}
		else if (workingNode.options[optionIndex].UserData == "DatingCharm")
		{
			return Charm;
		}
		else if (workingNode.options[optionIndex].UserData == "DatingBreakUp")
		{
			return BreakUp;
		}
		return base.GetOptionCallBack(workingNode, optionIndex);
	}

	void ClearWindow()
	{
		foreach (CallChatOption co in options)
		{
			co.gameObject.SetActive(false);
		}

		options.Clear();
	}

	/// <summary>
	/// Clearing first keeps the previous page's buttons from staying next to the new ones.
	/// </summary>
	void FillNextPage(string nextPage)
	{
		ClearWindow();
		
		FillWindow(nextPage);
	}
	#endregion

	#region Option Delegates
	// Menu Options
	
	public override void ChatOptionSelected(gtEvent e)
	{
		// Ignored while animating. After the base handles the choice, the window is refilled from
		// the current page and the panel grows only if the object is active and no close has
		// begun.
		if (!isAnimating)
		{
			base.ChatOptionSelected(e);
			FillNextPage(this.CurrentWindow.GetCurrentPage());
			if (gameObject.activeInHierarchy && !closing)
			{
				ProgressWindow();
			}
		}
	}
	
	/// <summary>
	/// When any cost is gems, a confirm popup for the first gems cost calls ConfirmDelaySelect on
	/// accept; otherwise it is called directly.
	/// </summary>
	void AcceptDelayed(gtEvent e)
	{
		ChatOptionData optionData = (ChatOptionData)e.UserData;
		for (int i = 0; i < optionData.costs.Count; i++)
		{
			if (optionData.costs[i].costName == "gems")
			{
				popupMan.PopupSpendGems(optionData.costs[i].costValue, delegate(Alert popup)
				{
					ConfirmDelaySelect(optionData);
				});
				return;
			}
		}
		ConfirmDelaySelect(optionData);
	}
	
	/// <summary>
	/// gtChatDataManager decides whether the option goes through. On success the matching delayed
	/// project is marked paidToll, the gem spend is logged and a follow-up node is built with a
	/// random accept line and two options. Those options route through GetOptionCallBack to
	/// AcceptPartTwo and DeclinePartTwo. On failure CannotAffordOption runs. Either way the window
	/// is refilled.
	/// </summary>
	public void ConfirmDelaySelect(ChatOptionData optionData)
	{
		ChatNodeData workingNode = null;
		bool okToContinue = gtSingleton<gtChatDataManager>.Instance.ChatOptionSelected(optionData, out workingNode);
		if (okToContinue)
		{
			List<QuestManager.DelayedProject> projectsToDelay = GameManager.Instance.GetGtComponent<QuestManager>().DelayedProjects;
			for (int i = 0; i < projectsToDelay.Count; i++)
			{
				if (projectsToDelay[i].delayedProjectId == this.ActiveChatNode.chatTreeName)
				{
					for (int j = 0; j < optionData.costs.Count; j++)
					{
						if (optionData.costs[j].costName == "gems")
						{
							GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(optionData.costs[j].costValue, "hc", projectsToDelay[i].delayedProjectId, "Skiptime", null);
						}
					}
					projectsToDelay[i].paidToll = true;
					break;
				}
			}

			ChatNodeData customChat = new ChatNodeData();
			// The line is a random pick from ListManager, keyed by the hashed list name.
			customChat.text.Add(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(("agent1_unique_accept" + ":" + "agent_accept").Hash()));
			customChat.entityName = this.ActiveChatNode.entityName;
			customChat.chatTreeName = this.ActiveChatNode.chatTreeName;

			ChatOptionData option = new ChatOptionData();
			option.text = "I'm Ready";
			option.UserData = "DelayProjectAccept2";
			customChat.options.Add(option);

			option = new ChatOptionData();
			option.text = "No Thanks.";
			option.UserData = "DelayProjectDecline2";
			customChat.options.Add(option);

			this.chatWindowType = ChatWindow.ChatType.ProjectDelayAccept;
			RefreshUI(customChat);
		}
		else
		{
			CannotAffordOption(optionData);
		}

		FillNextPage(this.CurrentWindow.GetCurrentPage());
		if (gameObject.activeInHierarchy && !closing)
		{
			ProgressWindow();
		}
	}
	
	/// <summary>
	/// Reports trigger goal progress keyed on "start_delayed_" + chatTreeName (a tree named "x"
	/// gives "start_delayed_x"). It then removes the pending delay call, starts the project
	/// audition, refreshes scene entrances and closes.
	/// </summary>
	void AcceptPartTwo(gtEvent e)
	{
		QuestManager qm = GameManager.Instance.GetGtComponent<QuestManager>();
		string param2 = "start_delayed_" + this.ActiveChatNode.chatTreeName;
		qm.Data.GoalProgressCheck("trigger".Hash(), param2.Hash(), 0, 0);
		qm.RemoveDelayProjectCall(this.ActiveChatNode.chatTreeName);
		GameManager.Instance.GetGtComponent<ProjectManager>().StartProjectAudition(this.ActiveChatNode.chatTreeName, string.Empty);
		GameManager.Instance.GetGtComponent<SceneManager>().RefreshAllEntrancesInScene();
		this.CloseChatUI();
	}
	
	/// <summary>
	/// Builds a one-option follow-up whose "Okay" routes to DeclinePartTwo, then redraws and grows
	/// the panel.
	/// </summary>
	void DeclineDelayed(gtEvent e)
	{
		ChatNodeData customChat = new ChatNodeData();
		customChat.text.Add(GameManager.Instance.GetGtComponent<ListManager>().GetRandomItem(("agent1_unique_decline" + ":" + "agent_decline").Hash()));
		customChat.entityName = this.ActiveChatNode.entityName;
		customChat.chatTreeName = this.ActiveChatNode.chatTreeName;
		
		ChatOptionData option = new ChatOptionData();
		option.text = "Okay";
		option.UserData = "DelayProjectDecline2";
		customChat.options.Add(option);
		
		this.chatWindowType = ChatWindow.ChatType.ProjectDelayDecline;
		RefreshUI(customChat);
		FillNextPage(this.CurrentWindow.GetCurrentPage());
		ProgressWindow();
	}
	
	/// <summary>
	/// Asks QuestManager to schedule another delay call for this project, then closes.
	/// </summary>
	void DeclinePartTwo(gtEvent e)
	{
		GameManager.Instance.GetGtComponent<QuestManager>().AddProjectDelayCallTime(this.ActiveChatNode.chatTreeName);
		this.CloseChatUI();
	}
	
	/// <summary>
	/// Builds a yes/no alert from random title and message lines, filling the npc_name variable
	/// into the message; "yes" runs BreakupConfirm. Expects the NPC to exist.
	/// </summary>
	void BreakUp(gtEvent e)
	{
		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(this.ActiveChatNode.entityName);
		ListManager list = GameManager.Instance.GetGtComponent<ListManager>();
		VariableTable vars = GameManager.Instance.GetGtComponent<VariableTable>();
		string title = list.GetRandomItem("popup_text:break_up_title".Hash());
		string message = list.GetRandomItem("popup_text:break_up".Hash());
		
		vars.SetString("npc_name", npc.Name);
		message = vars.FillInString(message);

		popupMan.PopupAlert(title, message, "yes", "no", BreakupConfirm, null, "popup_generic", string.Empty, true, false, 0);
	}
	
	/// <summary>
	/// Logs the decision, sets NextBreakup to 0 and RelationshipStatus to -1, and saves; the chat
	/// closes whether or not the NPC was found.
	/// </summary>
	void BreakupConfirm(Alert popup)
	{
		NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(this.ActiveChatNode.entityName);
		if(npc != null)
		{
			GameManager.Instance.GetGtComponent<AnalyticsManager>().LogBreakupDecision(true, 0, npc.RelationshipStatus);
			npc.NextBreakup = 0;
			npc.RelationshipStatus = -1;
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);
		}
		CloseChatUI();
	}
	
	/// <summary>
	/// Gem price is the ceiling of Fame divided by the romantic or professional factor: Fame 250
	/// with factor 100 gives ceil(2.5) = 3. With no NPC, no popup appears.
	/// </summary>
	void Charm(gtEvent e)
	{
		NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
		NPC npc = npcMan.GetNPCByUniqueId(this.ActiveChatNode.entityName);
		if(npc != null)
		{
			double worker = npc.isRomanticContact() ? npcMan.RomanticMakeupCostFactor : npcMan.ProfessionalMakeupCostFactor;
			int gemSpend = (int)System.Math.Ceiling((npc.Fame/worker));
			popupMan.PopupSpendGems(gemSpend, CharmConfirm);
		}
	}
	
	/// <summary>
	/// Recomputes the price and rechecks affordability at confirm time. On success it logs, spends
	/// and pushes NextBreakup to now plus base hours * 3600 (24 hours gives 86400 seconds), then
	/// closes. Otherwise a not-enough-currency popup reopens the window through ReInit.
	/// </summary>
	void CharmConfirm(Alert popup)
	{
		NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
		NPC npc = npcMan.GetNPCByUniqueId(this.ActiveChatNode.entityName);
		if(npc != null)
		{			
			double worker = npc.isRomanticContact() ? npcMan.RomanticMakeupCostFactor : npcMan.ProfessionalMakeupCostFactor;
			int gemSpend = (int)System.Math.Ceiling((npc.Fame/worker));
			if(GameManager.Instance.CheckCost("gems", gemSpend))
			{
				AnalyticsManager am = GameManager.Instance.GetGtComponent<AnalyticsManager>();
				am.LogBreakupDecision(false, gemSpend, npc.RelationshipStatus);
				am.LogCurrencySink(gemSpend, "hc", "pay_charm", "Charm", null);
				GameManager.Instance.SpendCost("gems", gemSpend);
				int baseWaitTime = npc.isRomanticContact() ? npcMan.RomanticBreakupBaseTime : npcMan.ProfessionalBreakupBaseTime;
				npc.NextBreakup = (int)gtTime.SecondsSince1970() + (baseWaitTime * 3600);
				CloseChatUI();
			}
			else
			{
				popupMan.PopupNotEnoughCurrency("gems", gemSpend, string.Empty, delegate() 
				{
	                ReInit();
				});
			}
		}
	}

	/// <summary>
	/// Unlike AcceptDelayed, only gem costs above zero prompt for confirmation; a null optionData
	/// is logged and ignored.
	/// </summary>
	public virtual void RandomProjectSpend(gtEvent e)
	{
		ChatOptionData optionData = (ChatOptionData)e.UserData;
		if (optionData == null)
		{
			gtLogger.LogError("CallChat", "The optionData is null in RandomProjectSpend.");
			return;
		}

		for (int i = 0; i < optionData.costs.Count; i++)
		{
			if (optionData.costs[i].costName == "gems" && optionData.costs[i].costValue > 0)
			{
				popupMan.PopupSpendGems(optionData.costs[i].costValue, delegate(Alert popup)
				{
					ConfirmNodeSelect(optionData);
				});
				return;
			}
		}
		ConfirmNodeSelect(optionData);
	}

	/// <summary>
	/// On success it flags PaidCallChatCost, logs the gem spend, and either ends the chat when no
	/// next node exists or shows that node. On failure CannotAffordOption runs. The panel grows
	/// afterwards only if the object is active and not closing, since LastChatOptionSelected may
	/// already have started the close.
	/// </summary>
	void ConfirmNodeSelect(ChatOptionData optionData)
	{
		ChatNodeData workingNode = null;
		bool okToContinue = gtSingleton<gtChatDataManager>.Instance.ChatOptionSelected(optionData, out workingNode);
		if (okToContinue)
		{
			GameManager.Instance.GetGtComponent<QuestManager>().PaidCallChatCost = true;
			for (int j = 0; j < optionData.costs.Count; j++)
			{
				if (optionData.costs[j].costName == "gems")
				{
					GameManager.Instance.GetGtComponent<AnalyticsManager>().LogCurrencySink(optionData.costs[j].costValue, "hc", "Random", "Skiptime", null);
				}
			}

			if (workingNode == null)
			{
				LastChatOptionSelected();
			}
			else
			{
				RefreshUI(workingNode);
			}
		}
		else
		{
			CannotAffordOption(optionData);
		}
		FillNextPage(this.CurrentWindow.GetCurrentPage());
		if (gameObject.activeInHierarchy && !closing)
		{
			ProgressWindow();
		}
	}
	#endregion
}
