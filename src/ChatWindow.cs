using System;
using System.Collections.Generic;

using UnityEngine;

using pellaNo;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;

/// <summary>
/// The speech bubble beside a character in a scene. It finds the chat node for its location,
/// character and anchor (or for its chat type), shows the first line as a bubble and, when tapped,
/// plays the chat: pages of text, then the options as ChatUIOption buttons. The quest manager keeps
/// a list of these windows to refresh, auto-open and close them.
/// </summary>
public class ChatWindow : gtBaseChatWindow
{
	/// <summary>
	/// What a chat window is for; decides where its chat node comes from.
	/// </summary>
	public enum ChatType
	{
		None,
		Quest,
		Project,
		FameProject,
		ProjectDate,
		ProjectDateActive,
		ProjectDelayed,
		ProjectDelayAccept,
		ProjectDelayDecline,
		RandomNpcChat,
	}

	/// <summary>
	/// An emotion sticker: options whose emotion is styleName show sprite.
	/// </summary>
	[Serializable]
	public class StyleSprite
	{
		public string styleName = string.Empty;
		public Sprite sprite;
	}

	/// <summary>
	/// The list key of the delayed project call text; used when the list has no item, the
	/// fallback text below is shown.
	/// </summary>
	private const string DelayCallListKey = "agent1_unique_call:agent_call";
	private const string DelayCallFallbackText = "Your project %project_name% at %project_location% is ready for you. Want to start now?";
	private const string DelayAcceptText = "Let's do it!";
	private const string DelayDeclineText = "Not now.";

	public StyleSprite[] styleSprites = new StyleSprite[0];

	[SerializeField]
	private GameObject bubbleRoot = null;

	[SerializeField]
	private gtUIText bubbleText = null;

	[SerializeField]
	private gtButton bubbleButton = null;

	[SerializeField]
	private RectTransform optionList = null;

	[SerializeField]
	private ChatUIOption optionPrefab = null;

	[SerializeField]
	private string optionOpenAnim = "open";

	private List<ChatUIOption> optionItems = new List<ChatUIOption>();
	private bool isOpen = false;
	private bool registered = false;

	private string chatLocation = string.Empty;
	private string chatAnchor = string.Empty;
	private string chatEntity = string.Empty;
	private string type = string.Empty;
	private ChatType chatWindowType = ChatType.None;

	public string ChatLocation { get { return chatLocation; } set { chatLocation = value ?? string.Empty; } }

	public string ChatAnchor { get { return chatAnchor; } set { chatAnchor = value ?? string.Empty; } }

	/// <summary>
	/// The character (NPC unique id) this window speaks for.
	/// </summary>
	public string ChatEntity { get { return chatEntity; } set { chatEntity = value ?? string.Empty; } }

	/// <summary>
	/// The chat tree type this window asks for ("intro", "dating_encounter" ...); "none" stops
	/// the character from offering a chat.
	/// </summary>
	public string Type { get { return type; } set { type = value ?? string.Empty; } }

	public ChatType ChatWindowType { get { return chatWindowType; } set { chatWindowType = value; } }

	public CharacterFactory SpeakerFactory { get; set; }

	public ProjectManager.ProjectDefinition AuditionProjDef { get; set; }

	void Awake()
	{
		canvas = GetComponent<gtCanvas>();
		if (bubbleButton != null)
		{
			bubbleButton.onClick.AddListener(OnBubbleClick);
		}
	}

	void Start()
	{
		QuestManager questManager = GetQuestManager();
		if (questManager != null)
		{
			questManager.AddChatWindow(this);
			registered = true;
		}
		Refresh();
	}

	protected override void OnDestroy()
	{
		QuestManager questManager = GetQuestManager();
		if (questManager != null)
		{
			if (registered)
			{
				questManager.RemoveChatWindow(this);
			}
			if (questManager.ActiveChat == this)
			{
				questManager.ActiveChat = null;
			}
		}
		base.OnDestroy();
	}

	/// <summary>
	/// The chat node this window would show now, without opening it. Once found it is kept until
	/// the next Refresh.
	/// </summary>
	public ChatNodeData GetActiveChatNode()
	{
		if (ActiveChatNode == null && !isOpen)
		{
			ActiveChatNode = FindChatNode();
		}
		return ActiveChatNode;
	}

	/// <summary>
	/// Looks the chat node up again (quests, variables and goals may have changed) and updates the
	/// bubble. An open chat keeps playing.
	/// </summary>
	public void Refresh()
	{
		if (isOpen)
		{
			return;
		}

		ActiveChatNode = FindChatNode();
		UpdateBubble();
	}

	/// <summary>
	/// Opens the chat at once when its node asks for it.
	/// </summary>
	public void AutoOpen()
	{
		if (!isOpen && GetActiveChatNode() != null && ActiveChatNode.autoOpen)
		{
			Open();
		}
	}

	/// <summary>
	/// Starts playing the chat; only one chat window is active at a time.
	/// </summary>
	public void Open()
	{
		if (isOpen || GetActiveChatNode() == null)
		{
			return;
		}

		QuestManager questManager = GetQuestManager();
		if (questManager != null)
		{
			if (questManager.ActiveChat != null && questManager.ActiveChat != this)
			{
				return;
			}
			questManager.ActiveChat = this;
		}

		isOpen = true;
		if (canvas != null)
		{
			canvas.exclusiveTouch = true;
		}

		if (!string.IsNullOrEmpty(ActiveChatNode.startSoundId))
		{
			AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
			if (audioManager != null)
			{
				audioManager.PlaySoundById(ActiveChatNode.startSoundId, false);
			}
		}

		RefreshUI(ActiveChatNode);
	}

	/// <summary>
	/// Tapping the bubble opens the chat, then turns the pages; options take over on the last
	/// page.
	/// </summary>
	public void OnBubbleClick()
	{
		if (!isOpen)
		{
			Open();
			return;
		}

		if (!CurrentWindow.OnLastPage())
		{
			CurrentWindow.NextPage();
			ShowPage();
		}
	}

	public override void RefreshUI(ChatNodeData chatNode)
	{
		base.RefreshUI(chatNode);
		if (isOpen)
		{
			ShowPage();
		}
		else
		{
			UpdateBubble();
		}
	}

	public override void LastChatOptionSelected()
	{
		Close();
	}

	public override void CannotAffordOption(ChatOptionData optionData)
	{
		PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
		if (popupManager == null || optionData == null)
		{
			return;
		}

		for (int i = 0; i < optionData.costs.Count; i++)
		{
			ChatCostItem costItem = optionData.costs[i];
			if (!GameManager.Instance.CheckCost(costItem.costName, costItem.costValue))
			{
				// Only the first cost the player can't pay is reported; the chat stays on this
				// node so the option can be picked again.
				popupManager.PopupNotEnoughCurrency(costItem.costName, costItem.costValue, string.Empty, null);
				break;
			}
		}
	}

	/// <summary>
	/// Ends the chat: the options go, the quest manager's active chat is cleared, the closed
	/// handlers run once, and the bubble shows whatever chat comes next.
	/// </summary>
	public void Close()
	{
		if (!isOpen)
		{
			return;
		}

		for (int i = 0; i < optionItems.Count; i++)
		{
			if (optionItems[i] != null && optionItems[i].OptionAnimator != null)
			{
				optionItems[i].OptionAnimator.SetTrigger("close");
			}
		}

		FinishClose();
	}

	/// <summary>
	/// Closes without animation and hides the bubble (used on scene changes).
	/// </summary>
	public void ForceClose()
	{
		if (isOpen)
		{
			FinishClose();
		}
		if (bubbleRoot != null)
		{
			bubbleRoot.SetActive(false);
		}
	}

	/// <summary>
	/// Called by an option when its close animation has finished; options of a closed chat are
	/// removed then.
	/// </summary>
	public void OnCloseChatOptionsFinished()
	{
		if (!isOpen)
		{
			ClearOptions();
		}
	}

	/// <summary>
	/// The call chat node that offers to start a delayed project now. delayTime is the time
	/// (seconds since 1970) the project would call by itself; before then, starting now costs
	/// gems for the remaining wait. 0 means no toll.
	/// </summary>
	public static ChatNodeData CreateDelayProjectData(string delayedProjectId, string entityName, uint delayTime)
	{
		ChatNodeData chatNode = new ChatNodeData();
		chatNode.chatTreeName = delayedProjectId;
		chatNode.entityName = entityName;
		chatNode.isCall = true;
		chatNode.autoOpen = true;

		string text = null;
		ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		if (listManager != null)
		{
			text = listManager.GetRandomItem(gtHelpers.Hash(DelayCallListKey));
		}
		if (string.IsNullOrEmpty(text))
		{
			text = DelayCallFallbackText;
		}
		VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
		if (varTable != null)
		{
			text = varTable.FillInString(text);
		}
		chatNode.text.Add(text);

		uint now = gtTime.SecondsSince1970(false);
		uint remaining = delayTime > now ? delayTime - now : 0u;

		ChatOptionData accept = new ChatOptionData();
		accept.text = DelayAcceptText;
		accept.UserData = "DelayProjectAccept";
		accept.ownerNode = chatNode;
		accept.time = remaining;
		if (remaining > 0)
		{
			ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
			int gems = projectManager != null ? projectManager.GetTextNowCost(remaining) : Mathf.CeilToInt(remaining / 225f);
			ChatCostItem cost = new ChatCostItem();
			cost.costName = "gems";
			cost.costValue = gems;
			accept.costs.Add(cost);
		}
		chatNode.options.Add(accept);

		ChatOptionData decline = new ChatOptionData();
		decline.text = DelayDeclineText;
		decline.UserData = "DelayProjectDecline";
		decline.ownerNode = chatNode;
		chatNode.options.Add(decline);

		return chatNode;
	}

	private void FinishClose()
	{
		isOpen = false;
		ClearOptions();

		if (canvas != null)
		{
			canvas.exclusiveTouch = false;
		}

		QuestManager questManager = GetQuestManager();
		if (questManager != null && questManager.ActiveChat == this)
		{
			questManager.ActiveChat = null;
		}

		RaiseWindowClosed();

		// The node that ended is dropped; the next lookup decides what the character says now.
		ActiveChatNode = null;
		Refresh();
	}

	/// <summary>
	/// Where the node comes from: "none" gives no chat; an audition names the chat's character;
	/// otherwise the chat type (or, without one, this location, character and anchor) chooses
	/// among the loaded chat trees.
	/// </summary>
	private ChatNodeData FindChatNode()
	{
		if (type == "none")
		{
			return null;
		}

		gtChatDataManager chatData = gtSingleton<gtChatDataManager>.Instance;
		if (chatData == null || chatData.m_activeChatTrees == null)
		{
			return null;
		}

		ChatNodeData node = null;
		bool isAudition = chatWindowType == ChatType.Project || chatWindowType == ChatType.FameProject || chatWindowType == ChatType.ProjectDate;
		if (isAudition && AuditionProjDef != null && AuditionProjDef.AuditionScene != null && !string.IsNullOrEmpty(AuditionProjDef.AuditionScene.AuditionChatName))
		{
			node = chatData.GetChatNodeForEntity(string.Empty, AuditionProjDef.AuditionScene.AuditionChatName, string.Empty, string.Empty);
		}

		if (node == null && !string.IsNullOrEmpty(type))
		{
			node = chatData.GetChatNodeForEntity(chatLocation, chatEntity, chatAnchor, type);
		}

		if (node == null && string.IsNullOrEmpty(type))
		{
			node = chatData.GetChatNodeForEntity(chatLocation, chatEntity, chatAnchor, string.Empty);
			if (node == null && !string.IsNullOrEmpty(chatAnchor))
			{
				// A chat written for the character, not for one anchor, plays at any anchor.
				node = chatData.GetChatNodeForEntity(chatLocation, chatEntity, string.Empty, string.Empty);
			}
		}

		if (node != null && string.IsNullOrEmpty(node.entityName))
		{
			node.entityName = chatEntity;
		}
		return node;
	}

	private void UpdateBubble()
	{
		bool hasChat = ActiveChatNode != null;
		if (bubbleRoot != null)
		{
			bubbleRoot.SetActive(hasChat);
		}

		if (hasChat && !isOpen && bubbleText != null)
		{
			bubbleText.text = ActiveChatNode.text.Count > 0 ? ResolveText(ActiveChatNode.text[0]) : string.Empty;
		}
	}

	private void ShowPage()
	{
		ClearOptions();

		if (bubbleRoot != null)
		{
			bubbleRoot.SetActive(true);
		}
		if (bubbleText != null)
		{
			bubbleText.text = CurrentWindow.GetCurrentPage();
		}

		if (!CurrentWindow.OnLastPage() || optionPrefab == null)
		{
			return;
		}

		Transform parent = optionList != null ? (Transform)optionList : transform;
		for (int i = 0; i < CurrentWindow.Options.Count; i++)
		{
			ChatUIOption item = Instantiate(optionPrefab);
			item.gameObject.SetActive(true);
			item.transform.SetParent(parent);
			item.transform.localScale = Vector3.one;
			item.InitOption(CurrentWindow.Options[i], this, optionOpenAnim);
			optionItems.Add(item);
		}
	}

	private void ClearOptions()
	{
		for (int i = 0; i < optionItems.Count; i++)
		{
			if (optionItems[i] != null)
			{
				optionItems[i].Clear();
				Destroy(optionItems[i].gameObject);
			}
		}
		optionItems.Clear();
	}

	private static QuestManager GetQuestManager()
	{
		if (GameManager.Instance == null)
		{
			return null;
		}
		return GameManager.Instance.GetGtComponent<QuestManager>();
	}
}
