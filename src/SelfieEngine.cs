using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using pellaNo;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.UI;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Builds the selfie: a backdrop, the player with an emotion, at most one krew VIP with an emotion,
/// stickers and chat bubbles, seen by the selfie camera and drawn into SelfieTexture. The same rig
/// makes headshots and emoji of the player and NPCs with the headshot camera.
/// One engine serves every screen, so users take turns through engineState: a screen waits while
/// another use is running, sets its own state, and sets None when done.
/// </summary>
public class SelfieEngine : gtStaticComponent<SelfieEngine>
{
	/// <summary>
	/// Who is using the engine: nobody, a selfie screen or popup, a headshot, or an emoji.
	/// </summary>
	public enum State
	{
		None,
		Selfie,
		Headshot,
		Emoji
	}

	public delegate void OptionDelegate(ISelfieCustData option);

	/// <summary>
	/// Raised when the buy button of a locked sticker in the selfie is tapped.
	/// </summary>
	public event OptionDelegate OnBuyButtonPressed;

	private const string LoggerTag = "SelfieEngine";
	private const string SelfieFilenameFormat = "selfie_{0}.png";
	private const string PlayerFactoryId = "player";
	/// <summary>
	/// How long a headshot waits for the character to be placed before it gives up.
	/// </summary>
	private const int MaxHeadshotWaitFrames = 30;

	public State engineState = State.None;

	[Header("Selfie")]
	[SerializeField] private Camera selfieCamera = null;
	[SerializeField] private RectTransform selfieContent = null;
	[SerializeField] private int selfieTextureWidth = 640;
	[SerializeField] private int selfieTextureHeight = 640;
	[SerializeField] private SelfieBackdrop backdrop = null;
	[SerializeField] private string backgroundAssetPath = "Selfie/Backgrounds/";
	[SerializeField] private Color lockedTintColour = new Color(0.5f, 0.5f, 0.5f, 1f);

	[Header("Player")]
	[SerializeField] private SelfiePlayer selfiePlayer = null;
	[SerializeField] private CharacterFactory playerFactory = null;
	[SerializeField] private RectTransform playerRoot = null;
	[SerializeField] private SelfieCharacterBounds playerBounds = null;
	[SerializeField] private float minScale = 0.5f;
	[SerializeField] private float maxScale = 2.5f;

	[Header("Placed items")]
	[SerializeField] private SelfieKrewVip krewVipPrefab = null;
	[SerializeField] private RectTransform krewVipParent = null;
	[SerializeField] private SelfieSticker stickerPrefab = null;
	[SerializeField] private RectTransform stickerParent = null;
	[SerializeField] private RectTransform foregroundParent = null;
	[SerializeField] private SelfieChat chatPrefab = null;
	[SerializeField] private RectTransform chatParent = null;
	[SerializeField] private string chatBubbleAssetPath = "Selfie/ChatBubbles/";
	[SerializeField] private int maxStickers = 10;
	[SerializeField] private int maxChatBubbles = 3;
	/// <summary>
	/// Each new sticker or bubble is placed this far from the one before, so new items don't hide
	/// each other.
	/// </summary>
	[SerializeField] private Vector2 newItemOffset = new Vector2(20f, -20f);

	[Header("Headshots")]
	[SerializeField] private Camera headshotCamera = null;
	[SerializeField] private CharacterFactory headshotFactory = null;
	[SerializeField] private int headshotTextureSize = 256;
	[SerializeField] private Color headshotBackgroundColour = Color.white;

	private RenderTexture selfieTexture;
	private bool isActive;

	private ISelfieCustData backgroundOption;
	private ISelfieCustData playerEmotion;
	private KrewVipData vipOption;
	private KrewVipOption vipEmotion;
	private SelfieKrewVip vipInstance;
	private CharacterFactory vipFactory;
	private readonly List<SelfieSticker> stickers = new List<SelfieSticker>();
	private readonly List<SelfieChat> chats = new List<SelfieChat>();
	private SelfieSticker foregroundItem;

	private SelfieSelectable selected;
	private RectTransform dragTarget;
	private Vector2 dragOffset;
	private int placedItemCount;

	private Vector2 defaultPlayerPosition;
	private Vector3 defaultPlayerScale = Vector3.one;
	private Vector2 defaultVipPosition;

	#region Properties

	/// <summary>
	/// The texture the selfie camera draws into; screens show it in a RawImage.
	/// </summary>
	public Texture SelfieTexture
	{
		get
		{
			return GetSelfieRenderTexture();
		}
	}

	/// <summary>
	/// The id of the backdrop in use, or an empty string when none is set.
	/// </summary>
	public string CurrentBackgroundId
	{
		get
		{
			return backgroundOption != null ? backgroundOption.Id : string.Empty;
		}
	}

	#endregion

	#region gtComponent

	protected override void OnAwake()
	{
		base.OnAwake();

		if (playerRoot != null)
		{
			defaultPlayerPosition = playerRoot.anchoredPosition;
			defaultPlayerScale = playerRoot.localScale;
		}

		if (selfieCamera != null)
		{
			selfieCamera.enabled = false;
		}
		if (headshotCamera != null)
		{
			headshotCamera.enabled = false;
		}
		if (selfieContent != null)
		{
			selfieContent.gameObject.SetActive(false);
		}
	}

	public override void OnDestroy()
	{
		if (selfieTexture != null)
		{
			selfieTexture.Release();
			Destroy(selfieTexture);
			selfieTexture = null;
		}
		base.OnDestroy();
	}

	#endregion

	#region Activation

	/// <summary>
	/// Turns the selfie rig on or off. Turning it on builds the player with the current outfit and
	/// puts up a backdrop when none is set; turning it off clears the selfie, so the next one starts
	/// anew. onActivated, when given, runs once the first frame with the rig on has been drawn.
	/// </summary>
	public void SetActive(bool active, Action onActivated = null)
	{
		if (active)
		{
			bool wasActive = isActive;
			isActive = true;

			if (selfieContent != null)
			{
				selfieContent.gameObject.SetActive(true);
			}
			if (selfieCamera != null)
			{
				selfieCamera.targetTexture = GetSelfieRenderTexture();
				selfieCamera.enabled = true;
			}

			// The composition is built only when the rig comes on; a second screen turning it on
			// while it is already running keeps the selfie being made.
			if (!wasActive)
			{
				ShowPlayer();
				if (backgroundOption == null)
				{
					SetDefaultBackground();
				}
				RefreshLockedStates();
			}

			if (onActivated != null)
			{
				StartCoroutine(InvokeAfterFrame(onActivated));
			}
		}
		else
		{
			if (!isActive)
			{
				return;
			}
			isActive = false;

			Clear();

			if (selfieCamera != null)
			{
				selfieCamera.enabled = false;
			}
			if (selfieContent != null)
			{
				selfieContent.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Removes every placed item and resets the player, emotion and backdrop.
	/// </summary>
	public void Clear()
	{
		Select(null);
		dragTarget = null;

		for (int i = stickers.Count - 1; i >= 0; i--)
		{
			DestroyItem(stickers[i]);
		}
		stickers.Clear();

		for (int i = chats.Count - 1; i >= 0; i--)
		{
			DestroyItem(chats[i]);
		}
		chats.Clear();

		ClearForegroundItem();
		RemoveVIP();

		playerEmotion = null;
		if (selfiePlayer != null)
		{
			selfiePlayer.emotionData = null;
		}
		backgroundOption = null;
		if (backdrop != null)
		{
			backdrop.data = null;
		}

		placedItemCount = 0;
		SetPlayerScale(0f);
		SetPlayerToDefaultPosition();
	}

	private IEnumerator InvokeAfterFrame(Action callback)
	{
		yield return new WaitForEndOfFrame();
		callback();
	}

	#endregion

	#region Options

	/// <summary>
	/// Puts an option into the selfie: a backdrop or player emotion replaces the one in use, a
	/// krew VIP is shown (an emotion of the VIP goes on the VIP shown), and a sticker or chat bubble
	/// is added. With isSelected, an added item becomes the selected one.
	/// </summary>
	public void Set(ISelfieCustData option, bool isSelected = true)
	{
		if (option == null)
		{
			return;
		}

		switch (option.OptionType)
		{
			case SelfieCustDataSource.CustType.Background:
				SetBackground(option);
				break;

			case SelfieCustDataSource.CustType.Emotion:
				SetPlayerEmotion(option);
				break;

			case SelfieCustDataSource.CustType.KrewVIP:
				if (option is KrewVipData)
				{
					ShowVIP((KrewVipData)option, isSelected, true);
				}
				else if (option is KrewVipOption)
				{
					SetVIPEmotion((KrewVipOption)option);
				}
				else
				{
					gtLogger.LogError(LoggerTag, "Krew VIP option {0} is neither a VIP nor a VIP emotion.", option.Id);
				}
				break;

			case SelfieCustDataSource.CustType.Sticker:
				AddSticker(option, isSelected);
				break;

			case SelfieCustDataSource.CustType.Chat:
				AddChatBubble(option, isSelected);
				break;
		}

		RefreshLockedStates();
	}

	/// <summary>
	/// Takes an option back out of the selfie. A removed backdrop falls back to the default one, a
	/// removed VIP takes its emotion with it, and a removed sticker or bubble is the first one placed
	/// with that option.
	/// </summary>
	public void Remove(ISelfieCustData option)
	{
		if (option == null)
		{
			return;
		}

		if (backgroundOption != null && IsSameOption(backgroundOption, option))
		{
			backgroundOption = null;
			SetDefaultBackground(option);
		}
		else if (playerEmotion != null && IsSameOption(playerEmotion, option))
		{
			playerEmotion = null;
			if (selfiePlayer != null)
			{
				selfiePlayer.emotionData = null;
			}
			ResetPose(playerFactory);
		}
		else if (vipOption != null && IsSameOption(vipOption, option))
		{
			RemoveVIP();
		}
		else if (vipEmotion != null && IsSameOption(vipEmotion, option))
		{
			vipEmotion = null;
			if (vipInstance != null)
			{
				vipInstance.emotionData = null;
			}
			ResetPose(vipFactory);
		}
		else
		{
			SelfieSticker sticker = stickers.Find(s => IsSameOption(s.selfieCustOption, option));
			if (sticker != null)
			{
				RemoveSticker(sticker);
			}
			else
			{
				SelfieChat chat = chats.Find(c => IsSameOption(c.chatBubbleOption, option));
				if (chat != null)
				{
					RemoveChatBubble(chat);
				}
			}
		}

		RefreshLockedStates();
	}

	/// <summary>
	/// True when the option is in the selfie.
	/// </summary>
	public bool HasOption(ISelfieCustData option)
	{
		if (option == null)
		{
			return false;
		}
		List<ISelfieCustData> used = GetAllUsedOptions();
		for (int i = 0; i < used.Count; i++)
		{
			if (IsSameOption(used[i], option))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Every option in the selfie, in this order: backdrop, player emotion, VIP, VIP emotion,
	/// stickers, chat bubbles. The magazine title placed with a magazine backdrop belongs to the
	/// backdrop and is not listed.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions()
	{
		List<ISelfieCustData> used = new List<ISelfieCustData>();
		if (backgroundOption != null)
		{
			used.Add(backgroundOption);
		}
		if (playerEmotion != null)
		{
			used.Add(playerEmotion);
		}
		if (vipOption != null)
		{
			used.Add(vipOption);
			if (vipEmotion != null)
			{
				used.Add(vipEmotion);
			}
		}
		for (int i = 0; i < stickers.Count; i++)
		{
			if (stickers[i] != null && stickers[i].selfieCustOption != null)
			{
				used.Add(stickers[i].selfieCustOption);
			}
		}
		for (int i = 0; i < chats.Count; i++)
		{
			if (chats[i] != null && chats[i].chatBubbleOption != null)
			{
				used.Add(chats[i].chatBubbleOption);
			}
		}
		return used;
	}

	/// <summary>
	/// The options of one category in the selfie, in the order of <see cref="GetAllUsedOptions()"/>.
	/// </summary>
	public List<ISelfieCustData> GetAllUsedOptions(SelfieCustDataSource.CustType type)
	{
		return GetAllUsedOptions().FindAll(option => option.OptionType == type);
	}

	/// <summary>
	/// Tints every item whose option the player can't use yet and shows its lock, so the player
	/// sees what must be bought or unlocked before posting.
	/// </summary>
	public void RefreshLockedStates()
	{
		SelfieCustDataSource dataSource = GetDataSource();
		if (dataSource == null)
		{
			return;
		}

		if (backdrop != null && backgroundOption != null)
		{
			bool isLocked = dataSource.IsOptionLocked(backgroundOption);
			backdrop.SetLockedState(isLocked, GetTint(isLocked));
		}

		if (selfiePlayer != null)
		{
			bool isLocked = playerEmotion != null && dataSource.IsOptionLocked(playerEmotion);
			selfiePlayer.SetLocked(isLocked, GetTint(isLocked));
		}

		if (vipInstance != null && vipOption != null)
		{
			vipInstance.SetVipLocked(dataSource.IsOptionLocked(vipOption));
			vipInstance.SetEmotionLocked(vipEmotion != null && dataSource.IsOptionLocked(vipEmotion));
		}

		for (int i = 0; i < stickers.Count; i++)
		{
			if (stickers[i] != null && stickers[i].selfieCustOption != null)
			{
				bool isLocked = dataSource.IsOptionLocked(stickers[i].selfieCustOption);
				stickers[i].SetLockedState(isLocked, GetTint(isLocked));
			}
		}

		for (int i = 0; i < chats.Count; i++)
		{
			if (chats[i] != null && chats[i].chatBubbleOption != null)
			{
				bool isLocked = dataSource.IsOptionLocked(chats[i].chatBubbleOption);
				chats[i].SetLockedState(isLocked, GetTint(isLocked));
			}
		}
	}

	#endregion

	#region Backdrop and player

	private void SetBackground(ISelfieCustData option)
	{
		backgroundOption = option;
		if (backdrop != null)
		{
			backdrop.data = option;
			Sprite sprite = LoadOptionSprite(backgroundAssetPath, option);
			if (sprite != null)
			{
				backdrop.SetBackdrop(sprite);
			}
			else
			{
				gtLogger.LogWarning(LoggerTag, "No backdrop image for {0}.", option.Id);
			}
		}
	}

	/// <summary>
	/// Puts up the first backdrop the player can use (else the first one there is), other than the
	/// one being taken out.
	/// </summary>
	private void SetDefaultBackground(ISelfieCustData except = null)
	{
		SelfieCustDataSource dataSource = GetDataSource();
		if (dataSource == null || dataSource.AllCustOptions == null)
		{
			return;
		}

		List<ISelfieCustData> backgrounds = dataSource.AllCustOptions.FindAll(option =>
			option.OptionType == SelfieCustDataSource.CustType.Background && (except == null || !IsSameOption(option, except)));
		if (backgrounds.Count == 0)
		{
			gtLogger.LogWarning(LoggerTag, "There is no selfie backdrop to use.");
			return;
		}

		ISelfieCustData background = backgrounds.Find(option => !dataSource.IsOptionLocked(option)) ?? backgrounds[0];
		SetBackground(background);
	}

	private void SetPlayerEmotion(ISelfieCustData option)
	{
		playerEmotion = option;
		if (selfiePlayer != null)
		{
			selfiePlayer.emotionData = option;
		}
		PlayEmotion(playerFactory, option.Id);
	}

	/// <summary>
	/// Scales the player against its default size; 0 or less puts the default size back.
	/// </summary>
	public void SetPlayerScale(float scale)
	{
		if (playerRoot == null)
		{
			return;
		}
		float factor = scale > 0f ? scale : 1f;
		playerRoot.localScale = defaultPlayerScale * factor;
		UpdatePlayerBounds();
	}

	public void SetPlayerToDefaultPosition()
	{
		if (playerRoot == null)
		{
			return;
		}
		playerRoot.anchoredPosition = defaultPlayerPosition;
		UpdatePlayerBounds();
	}

	/// <summary>
	/// Moves the player to a position given against its default position, so (0, -44) is 44 units
	/// below where the player normally stands.
	/// </summary>
	public void SetPlayerPosition(Vector2 position)
	{
		if (playerRoot == null)
		{
			return;
		}
		playerRoot.anchoredPosition = defaultPlayerPosition + position;
		UpdatePlayerBounds();
	}

	private void ShowPlayer()
	{
		if (playerFactory == null)
		{
			return;
		}
		BuildPlayer(playerFactory);
		if (playerEmotion != null)
		{
			PlayEmotion(playerFactory, playerEmotion.Id);
		}
		UpdatePlayerBounds();
	}

	/// <summary>
	/// Shows the player with the current outfit on a factory of the engine. The factory registers
	/// itself as the player's avatar; the avatar of the scene is given back afterwards.
	/// </summary>
	private void BuildPlayer(CharacterFactory factory)
	{
		Player player = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<Player>() : null;
		CharacterFactory sceneAvatar = player != null ? player.Avatar : null;

		factory.UpdateFactoryWithPlayer();
		// A just placed character has no scene data until its scene starts: the outfit goes in as it starts (as PlacedCharacter does).
		pellaNo.Rendering.gtFlashScene shown = factory.DisplayedCharacter != null ? factory.DisplayedCharacter.GetComponent<pellaNo.Rendering.gtFlashScene>() : null;
		if (shown != null && !shown.Initialized && player != null && player.CustomizationHandler != null)
		{
			CustomizationHandler.SetCustomizationsForInit(shown, player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
		}
		else
		{
			factory.UpdateAvatarCustomizations();
		}

		if (player != null)
		{
			player.Avatar = sceneAvatar;
		}
	}

	private void UpdatePlayerBounds()
	{
		if (playerBounds == null || playerRoot == null)
		{
			return;
		}

		Vector3[] corners = new Vector3[4];
		playerRoot.GetWorldCorners(corners);
		Bounds bounds = new Bounds(corners[0], Vector3.zero);
		for (int i = 1; i < corners.Length; i++)
		{
			bounds.Encapsulate(corners[i]);
		}
		playerBounds.SetBounds(bounds);
	}

	#endregion

	#region Krew VIP

	/// <summary>
	/// Makes the VIP the one of this selfie, so the VIP list marks it and VIP emotions go on it. An
	/// emotion of another VIP is dropped.
	/// </summary>
	public void SetVIPSelected(KrewVipData vip)
	{
		if (vip == null || vipOption == vip)
		{
			return;
		}

		vipOption = vip;
		if (vipEmotion != null && (vip.Emotions == null || Array.IndexOf(vip.Emotions, vipEmotion) < 0))
		{
			vipEmotion = null;
		}
		if (vipInstance != null)
		{
			vipInstance.vipData = vip;
			vipInstance.emotionData = vipEmotion;
		}
	}

	/// <summary>
	/// Shows the VIP in the selfie. With useDefaultEmotion the VIP takes its first emotion the
	/// player can use (else its first one) unless it already shows one of its own; without it, the
	/// caller sets the emotion.
	/// </summary>
	public void ShowVIP(KrewVipData vip, bool isSelected, bool useDefaultEmotion)
	{
		if (vip == null)
		{
			return;
		}

		SetVIPSelected(vip);

		if (vipInstance == null && krewVipPrefab != null)
		{
			Transform parent = krewVipParent != null ? krewVipParent : (Transform)selfieContent;
			vipInstance = Instantiate(krewVipPrefab, parent, false);
			vipFactory = vipInstance.GetComponentInChildren<CharacterFactory>(true);
			vipInstance.SetUp(vipFactory, lockedTintColour);
			vipInstance.OnDeleteButton += HandleVipDeleteButton;
			RectTransform vipRect = vipInstance.transform as RectTransform;
			if (vipRect != null)
			{
				defaultVipPosition = vipRect.anchoredPosition;
			}
		}

		if (vipInstance != null)
		{
			vipInstance.vipData = vip;
			vipInstance.gameObject.SetActive(true);

			if (vipFactory != null && GameManager.Instance != null)
			{
				NPC npc = GameManager.Instance.GetGtComponent<NPCManager>().GetNPCByUniqueId(vip.Id);
				if (npc != null)
				{
					vipFactory.UpdateFactoryWithNPC(npc);
				}
				else
				{
					gtLogger.LogError(LoggerTag, "No NPC for krew VIP {0}.", vip.Id);
				}
			}
		}

		if (useDefaultEmotion && vipEmotion == null && vip.Emotions != null && vip.Emotions.Length > 0)
		{
			SelfieCustDataSource dataSource = GetDataSource();
			KrewVipOption emotion = dataSource != null ? Array.Find(vip.Emotions, e => !dataSource.IsOptionLocked(e)) : null;
			SetVIPEmotion(emotion ?? vip.Emotions[0]);
		}
		else if (vipEmotion != null)
		{
			PlayEmotion(vipFactory, vipEmotion.Emotion);
		}

		RefreshLockedStates();

		if (isSelected && vipInstance != null)
		{
			Select(vipInstance.GetComponent<SelfieSelectable>());
		}
	}

	private void SetVIPEmotion(KrewVipOption emotion)
	{
		if (emotion == null)
		{
			return;
		}
		if (vipOption == null)
		{
			gtLogger.LogError(LoggerTag, "Krew VIP emotion {0} set with no VIP in the selfie.", emotion.Emotion);
			return;
		}

		vipEmotion = emotion;
		if (vipInstance != null)
		{
			vipInstance.emotionData = emotion;
		}
		PlayEmotion(vipFactory, emotion.Emotion);
	}

	private void RemoveVIP()
	{
		if (vipInstance != null)
		{
			if (selected != null && selected.gameObject == vipInstance.gameObject)
			{
				Select(null);
			}
			vipInstance.vipData = null;
			vipInstance.emotionData = null;
			RectTransform vipRect = vipInstance.transform as RectTransform;
			if (vipRect != null)
			{
				vipRect.anchoredPosition = defaultVipPosition;
				vipRect.localScale = Vector3.one;
			}
			vipInstance.gameObject.SetActive(false);
		}
		vipOption = null;
		vipEmotion = null;
	}

	private void HandleVipDeleteButton()
	{
		RemoveVIP();
		RefreshLockedStates();
	}

	#endregion

	#region Stickers and chat bubbles

	private void AddSticker(ISelfieCustData option, bool isSelected)
	{
		SelfieCustOption stickerOption = option as SelfieCustOption;
		if (stickerOption == null)
		{
			gtLogger.LogError(LoggerTag, "Sticker {0} is not a sheet option.", option.Id);
			return;
		}
		if (stickerPrefab == null)
		{
			gtLogger.LogError(LoggerTag, "No sticker prefab to place {0}.", option.Id);
			return;
		}

		// The oldest sticker makes room once the limit is reached.
		if (stickers.Count >= maxStickers && stickers.Count > 0)
		{
			RemoveSticker(stickers[0]);
		}

		SelfieSticker sticker = CreateSticker(stickerOption, stickerParent);
		sticker.OnDeleteButton += (SelfieCustOption deleted, gtImage image) => { HandleStickerDeleteButton(sticker); };
		sticker.OnBuyButton += HandleStickerBuyButton;
		stickers.Add(sticker);
		PlaceNewItem(sticker.transform as RectTransform);

		if (isSelected)
		{
			Select(sticker.GetComponent<SelfieSelectable>());
		}
	}

	private SelfieSticker CreateSticker(SelfieCustOption option, RectTransform parent)
	{
		Transform itemParent = parent != null ? parent : (Transform)selfieContent;
		SelfieSticker sticker = Instantiate(stickerPrefab, itemParent, false);
		sticker.name = option.Id;
		sticker.selfieCustOption = option;

		gtImage image = sticker.GetComponentInChildren<gtImage>(true);
		Sprite sprite = LoadOptionSprite(null, option);
		if (image != null && sprite != null)
		{
			image.sprite = sprite;
			image.SetNativeSize();
		}
		return sticker;
	}

	private void AddChatBubble(ISelfieCustData option, bool isSelected)
	{
		ChatBubbleOption bubbleOption = option as ChatBubbleOption;
		if (bubbleOption == null)
		{
			gtLogger.LogError(LoggerTag, "Chat option {0} has no tail direction.", option.Id);
			return;
		}
		if (chatPrefab == null)
		{
			gtLogger.LogError(LoggerTag, "No chat bubble prefab to place {0}.", option.Id);
			return;
		}

		if (chats.Count >= maxChatBubbles && chats.Count > 0)
		{
			RemoveChatBubble(chats[0]);
		}

		Transform parent = chatParent != null ? chatParent : (Transform)selfieContent;
		SelfieChat chat = Instantiate(chatPrefab, parent, false);
		chat.name = bubbleOption.GetIconIdentifier();
		chat.Init(bubbleOption, chatBubbleAssetPath);
		chat.OnDeleteButton += HandleChatDeleteButton;
		chats.Add(chat);
		PlaceNewItem(chat.transform as RectTransform);

		if (isSelected)
		{
			Select(chat.GetComponent<SelfieSelectable>());
		}
	}

	/// <summary>
	/// Puts the title that goes with a magazine backdrop over the selfie, offset from the centre.
	/// It can't be selected, moved or deleted; it goes with <see cref="ClearForegroundItem"/>.
	/// </summary>
	public void PlaceForegroundItem(SelfieCustOption option, Vector2 offset)
	{
		ClearForegroundItem();
		if (option == null || stickerPrefab == null)
		{
			return;
		}

		foregroundItem = CreateSticker(option, foregroundParent != null ? foregroundParent : stickerParent);
		foregroundItem.SetLockedState(false, Color.white);
		SelfieSelectable selectable = foregroundItem.GetComponent<SelfieSelectable>();
		if (selectable != null)
		{
			selectable.enabled = false;
		}
		RectTransform rect = foregroundItem.transform as RectTransform;
		if (rect != null)
		{
			rect.anchoredPosition = offset;
			rect.SetAsLastSibling();
		}
	}

	public void ClearForegroundItem()
	{
		if (foregroundItem != null)
		{
			DestroyItem(foregroundItem);
		}
		foregroundItem = null;
	}

	private void RemoveSticker(SelfieSticker sticker)
	{
		stickers.Remove(sticker);
		DestroyItem(sticker);
	}

	private void RemoveChatBubble(SelfieChat chat)
	{
		chats.Remove(chat);
		DestroyItem(chat);
	}

	private void HandleStickerDeleteButton(SelfieSticker sticker)
	{
		RemoveSticker(sticker);
		RefreshLockedStates();
	}

	private void HandleStickerBuyButton(SelfieCustOption option, gtImage sticker)
	{
		if (OnBuyButtonPressed != null)
		{
			OnBuyButtonPressed(option);
		}
	}

	private void HandleChatDeleteButton(ChatBubbleOption option, SelfieChat chat)
	{
		RemoveChatBubble(chat);
		RefreshLockedStates();
	}

	/// <summary>
	/// New items go to the middle, each one a step further along, and on top of the others.
	/// </summary>
	private void PlaceNewItem(RectTransform rect)
	{
		if (rect == null)
		{
			return;
		}
		rect.anchoredPosition = newItemOffset * (placedItemCount % 5);
		rect.SetAsLastSibling();
		placedItemCount++;
	}

	private void DestroyItem(Component item)
	{
		if (item == null)
		{
			return;
		}
		if (selected != null && selected.gameObject == item.gameObject)
		{
			Select(null);
		}
		if (dragTarget != null && dragTarget.gameObject == item.gameObject)
		{
			dragTarget = null;
		}
		Destroy(item.gameObject);
	}

	#endregion

	#region Selection and touch

	/// <summary>
	/// Selects one placed item (its border and delete button show) and deselects the one before;
	/// null deselects.
	/// </summary>
	public void Select(SelfieSelectable selectable)
	{
		if (selected == selectable)
		{
			return;
		}
		if (selected != null)
		{
			selected.IsSelected = false;
		}
		selected = selectable;
		if (selected != null)
		{
			selected.IsSelected = true;
		}
	}

	/// <summary>
	/// A tap on the selfie preview, as a point from 0 to 1 across it. The item on top under the
	/// point handles the tap on its buttons and becomes selected; a tap on nothing deselects.
	/// </summary>
	public void HandleClick(Vector2 viewportPoint, BaseEventData eventData)
	{
		Vector3 screenPosition = ViewportToScreenPoint(viewportPoint);
		List<ISelfieClickListener> listeners = GetClickListenersTopFirst();
		for (int i = 0; i < listeners.Count; i++)
		{
			ISelfieClickListener listener = listeners[i];
			if (!listener.CanHandlePointerEvent(screenPosition, selfieCamera))
			{
				continue;
			}

			Component item = (Component)listener;
			listener.HandleClick(screenPosition, selfieCamera);

			// The tap may have deleted the item; only one still in the selfie is selected.
			if (IsPlaced(item))
			{
				SelfieSelectable selectable = item.GetComponent<SelfieSelectable>();
				if (selectable != null && selectable.enabled)
				{
					Select(selectable);
				}
			}
			return;
		}

		Select(null);
	}

	/// <summary>
	/// Starts moving the item on top under the point, else the player when the point is on the
	/// player.
	/// </summary>
	public void HandleDragBegin(Vector2 viewportPoint)
	{
		dragTarget = null;
		Vector3 screenPosition = ViewportToScreenPoint(viewportPoint);

		List<ISelfieClickListener> listeners = GetClickListenersTopFirst();
		for (int i = 0; i < listeners.Count; i++)
		{
			RectTransform rect = ((Component)listeners[i]).transform as RectTransform;
			if (rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, screenPosition, selfieCamera))
			{
				dragTarget = rect;
				break;
			}
		}

		if (dragTarget == null && playerRoot != null)
		{
			RectTransform playerArea = playerBounds != null ? playerBounds.transform as RectTransform : playerRoot;
			if (RectTransformUtility.RectangleContainsScreenPoint(playerArea, screenPosition, selfieCamera))
			{
				dragTarget = playerRoot;
			}
		}

		if (dragTarget != null)
		{
			Vector2 point;
			if (TryGetLocalPoint(dragTarget, screenPosition, out point))
			{
				dragOffset = dragTarget.anchoredPosition - point;
			}
			else
			{
				dragOffset = Vector2.zero;
			}

			if (dragTarget != playerRoot)
			{
				SelfieSelectable selectable = dragTarget.GetComponent<SelfieSelectable>();
				if (selectable != null && selectable.enabled)
				{
					Select(selectable);
				}
			}
		}
	}

	public void HandleDrag(Vector2 viewportPoint)
	{
		if (dragTarget == null)
		{
			return;
		}

		Vector2 point;
		if (TryGetLocalPoint(dragTarget, ViewportToScreenPoint(viewportPoint), out point))
		{
			dragTarget.anchoredPosition = ClampToContent(dragTarget, point + dragOffset);
			if (dragTarget == playerRoot)
			{
				UpdatePlayerBounds();
			}
		}
	}

	public void HandleDragEnd(Vector2 viewportPoint, BaseEventData eventData)
	{
		HandleDrag(viewportPoint);
		dragTarget = null;
	}

	/// <summary>
	/// Two fingers moving apart or together scale the selected item, else the player, by the ratio
	/// of the two distances.
	/// </summary>
	public void HandlePinch(float currentDistance, float previousDistance)
	{
		if (previousDistance <= 0f || currentDistance <= 0f)
		{
			return;
		}

		Transform target = selected != null ? selected.transform : (Transform)playerRoot;
		if (target == null)
		{
			return;
		}

		Vector3 baseScale = target == playerRoot ? defaultPlayerScale : Vector3.one;
		float baseSize = Mathf.Abs(baseScale.x) > 0f ? Mathf.Abs(baseScale.x) : 1f;
		float current = Mathf.Abs(target.localScale.x) / baseSize;
		float scale = Mathf.Clamp(current * (currentDistance / previousDistance), minScale, maxScale);
		target.localScale = baseScale * scale;

		if (target == playerRoot)
		{
			UpdatePlayerBounds();
		}
	}

	/// <summary>
	/// Chat bubbles lie over stickers, stickers over the VIP; the last placed of each kind is on top.
	/// </summary>
	private List<ISelfieClickListener> GetClickListenersTopFirst()
	{
		List<ISelfieClickListener> listeners = new List<ISelfieClickListener>();
		for (int i = chats.Count - 1; i >= 0; i--)
		{
			if (chats[i] != null && chats[i].gameObject.activeInHierarchy)
			{
				listeners.Add(chats[i]);
			}
		}
		for (int i = stickers.Count - 1; i >= 0; i--)
		{
			if (stickers[i] != null && stickers[i].gameObject.activeInHierarchy)
			{
				listeners.Add(stickers[i]);
			}
		}
		if (vipInstance != null && vipOption != null && vipInstance.gameObject.activeInHierarchy)
		{
			listeners.Add(vipInstance);
		}
		return listeners;
	}

	private bool IsPlaced(Component item)
	{
		if (item == null)
		{
			return false;
		}
		return stickers.Contains(item as SelfieSticker)
			|| chats.Contains(item as SelfieChat)
			|| (vipInstance != null && item == vipInstance && vipOption != null);
	}

	private Vector3 ViewportToScreenPoint(Vector2 viewportPoint)
	{
		if (selfieCamera != null)
		{
			return selfieCamera.ViewportToScreenPoint(new Vector3(viewportPoint.x, viewportPoint.y, 0f));
		}
		return new Vector3(viewportPoint.x * Screen.width, viewportPoint.y * Screen.height, 0f);
	}

	/// <summary>
	/// The screen point in the space of the item's parent, where its anchored position lives.
	/// </summary>
	private bool TryGetLocalPoint(RectTransform item, Vector3 screenPosition, out Vector2 point)
	{
		RectTransform parent = item.parent as RectTransform;
		if (parent == null)
		{
			point = Vector2.zero;
			return false;
		}
		return RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPosition, selfieCamera, out point);
	}

	/// <summary>
	/// Keeps a moved item's centre inside its parent's rectangle, so nothing is dragged out of the
	/// picture.
	/// </summary>
	private Vector2 ClampToContent(RectTransform item, Vector2 position)
	{
		RectTransform parent = item.parent as RectTransform;
		if (parent == null)
		{
			return position;
		}
		Rect area = parent.rect;
		return new Vector2(Mathf.Clamp(position.x, area.xMin, area.xMax), Mathf.Clamp(position.y, area.yMin, area.yMax));
	}

	#endregion

	#region Textures and files

	/// <summary>
	/// The name a selfie with this id is stored under, in the player's album or the temp cache.
	/// </summary>
	public static string GetSelfieFilename(string selfieId)
	{
		return string.Format(SelfieFilenameFormat, selfieId);
	}

	/// <summary>
	/// A copy of the selfie as it is now. The caller owns the texture and destroys it.
	/// </summary>
	public Texture2D GetTexture()
	{
		return CaptureSelfie(false);
	}

	/// <summary>
	/// Captures the selfie as PNG bytes under a new id and saves it: in the player's album when
	/// saveToPlayerAlbum, else in the temp selfie cache. fileName is the saved name within that
	/// folder; both outputs are null when the capture or the save fails. With forceRender the
	/// camera draws the selfie again first, so changes made this frame are in it.
	/// </summary>
	public void GenerateTextureData(out byte[] textureData, out string fileName, out string selfieId, bool saveToPlayerAlbum = true, bool forceRender = false)
	{
		textureData = null;
		fileName = null;
		selfieId = Guid.NewGuid().ToString("N");

		Select(null);
		Texture2D capture = CaptureSelfie(forceRender);
		if (capture == null)
		{
			gtLogger.LogError(LoggerTag, "The selfie could not be captured.");
			return;
		}

		byte[] pngData = capture.EncodeToPNG();
		Destroy(capture);

		string savedName;
		if (SaveSelfieToFile(pngData, selfieId, out savedName, saveToPlayerAlbum))
		{
			textureData = pngData;
			fileName = savedName;
		}
	}

	/// <summary>
	/// Writes selfie image bytes under the id's file name, in the player's album or the temp selfie
	/// cache. Returns false (and fileName null) when there is nothing to write or the write fails.
	/// </summary>
	public bool SaveSelfieToFile(byte[] imageData, string selfieId, out string fileName, bool saveToPlayerAlbum)
	{
		fileName = null;
		if (imageData == null || string.IsNullOrEmpty(selfieId))
		{
			gtLogger.LogError(LoggerTag, "No selfie data or id to save.");
			return false;
		}

		string name = GetSelfieFilename(selfieId);
		string folder = saveToPlayerAlbum ? SelfieCache.GetPlayerSelfieSavePath() : SelfieCache.GetTempSelfieCachePath();
		try
		{
			File.WriteAllBytes(folder + name, imageData);
		}
		catch (Exception e)
		{
			gtLogger.LogError(LoggerTag, "Could not save selfie {0}: {1}", name, e.Message);
			gtCrittercism.LogHandledException(e);
			return false;
		}

		fileName = name;
		return true;
	}

	/// <summary>
	/// Makes a headshot of the player (npc null) or an NPC, with no particular emotion, on the
	/// headshot background colour.
	/// </summary>
	public IEnumerator GetHeadshotTexture(NPC npc, Action<Texture2D> callback)
	{
		return GetHeadshotTexture(npc, null, null, callback);
	}

	/// <summary>
	/// Makes a headshot of the player (npc null) or an NPC showing the emotion, on a background of
	/// the colour given as RRGGBBAA hex (empty: the headshot background colour). The callback gets
	/// a new texture the caller owns, or null when no headshot could be made.
	/// </summary>
	public IEnumerator GetHeadshotTexture(NPC npc, string emotion, string backgroundColourHex, Action<Texture2D> callback)
	{
		if (headshotFactory == null || headshotCamera == null)
		{
			gtLogger.LogError(LoggerTag, "The headshot rig is missing, no headshot made.");
			if (callback != null)
			{
				callback(null);
			}
			yield break;
		}

		Player player = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<Player>() : null;
		CharacterFactory sceneAvatar = player != null ? player.Avatar : null;
		headshotFactory.gameObject.SetActive(true);
		if (npc == null)
		{
			BuildPlayer(headshotFactory);
		}
		else
		{
			headshotFactory.UpdateFactoryWithNPC(npc);
		}

		int waitedFrames = 0;
		while (headshotFactory.DisplayedCharacter == null && waitedFrames < MaxHeadshotWaitFrames)
		{
			waitedFrames++;
			yield return null;
		}

		Texture2D headshot = null;
		if (headshotFactory.DisplayedCharacter == null)
		{
			gtLogger.LogError(LoggerTag, "The character for the headshot of {0} was not placed.", npc != null ? npc.UniqueId : PlayerFactoryId);
		}
		else
		{
			PlayEmotion(headshotFactory, emotion);
			headshotCamera.backgroundColor = string.IsNullOrEmpty(backgroundColourHex)
				? headshotBackgroundColour
				: gtHelpers.Colour_FromHexString(backgroundColourHex);

			// The pose is drawn at the end of the frame it was set in.
			yield return new WaitForEndOfFrame();

			RenderTexture target = new RenderTexture(headshotTextureSize, headshotTextureSize, 24);
			target.Create();
			headshot = Capture(headshotCamera, target, TextureFormat.ARGB32);
			target.Release();
			Destroy(target);
		}

		// The NPC is only borrowed for the picture.
		if (npc != null)
		{
			npc.IsInAScene = false;
		}
		// Holding the player, the rig registers itself as the player's avatar as it starts (CharacterFactory.Start),
		// after BuildPlayer gave the scene's back; it doesn't stay the avatar (the next NPC's headshot would load into it).
		if (player != null && player.Avatar == headshotFactory)
		{
			player.Avatar = sceneAvatar;
		}
		headshotFactory.gameObject.SetActive(false);

		if (callback != null)
		{
			callback(headshot);
		}
	}

	private RenderTexture GetSelfieRenderTexture()
	{
		if (selfieTexture == null)
		{
			selfieTexture = new RenderTexture(selfieTextureWidth, selfieTextureHeight, 24);
			selfieTexture.name = "SelfieTexture";
			selfieTexture.Create();
			if (selfieCamera != null)
			{
				selfieCamera.targetTexture = selfieTexture;
			}
		}
		return selfieTexture;
	}

	private Texture2D CaptureSelfie(bool forceRender)
	{
		RenderTexture target = GetSelfieRenderTexture();
		if (selfieCamera == null)
		{
			return ReadTexture(target, TextureFormat.RGB24);
		}
		if (forceRender || !isActive)
		{
			return Capture(selfieCamera, target, TextureFormat.RGB24);
		}
		return ReadTexture(target, TextureFormat.RGB24);
	}

	/// <summary>
	/// Lets the camera draw into the target once and reads the result back.
	/// </summary>
	private Texture2D Capture(Camera cam, RenderTexture target, TextureFormat format)
	{
		RenderTexture previousTarget = cam.targetTexture;
		bool wasEnabled = cam.enabled;
		cam.targetTexture = target;
		cam.Render();
		Texture2D result = ReadTexture(target, format);
		cam.targetTexture = previousTarget;
		cam.enabled = wasEnabled;
		return result;
	}

	private Texture2D ReadTexture(RenderTexture source, TextureFormat format)
	{
		RenderTexture previousActive = RenderTexture.active;
		RenderTexture.active = source;
		Texture2D result = new Texture2D(source.width, source.height, format, false);
		result.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
		result.Apply();
		RenderTexture.active = previousActive;
		return result;
	}

	#endregion

	#region Helpers

	private SelfieCustDataSource GetDataSource()
	{
		return GameManager.Instance != null ? GameManager.Instance.GetGtComponent<SelfieCustDataSource>() : null;
	}

	private Color GetTint(bool isLocked)
	{
		return isLocked ? lockedTintColour : Color.white;
	}

	private static void PlayEmotion(CharacterFactory factory, string emotion)
	{
		if (factory == null || string.IsNullOrEmpty(emotion))
		{
			return;
		}
		factory.PlayCharacterAnimation(emotion);
	}

	/// <summary>
	/// Places the character anew, so it stands in its first pose again (the player keeps the
	/// outfit).
	/// </summary>
	private void ResetPose(CharacterFactory factory)
	{
		if (factory == null || factory.DisplayedCharacter == null)
		{
			return;
		}
		factory.PlaceCharacter(true);
		if (factory.NPCUniqueId == PlayerFactoryId)
		{
			factory.UpdateAvatarCustomizations();
		}
	}

	/// <summary>
	/// The full image of an option from its folder, else its icon from the icon cache.
	/// </summary>
	private Sprite LoadOptionSprite(string folder, ISelfieCustData option)
	{
		Sprite sprite = null;
		if (!string.IsNullOrEmpty(folder))
		{
			sprite = gtFileManager.LoadResource<Sprite>(new AssetPath(folder, option.GetIconIdentifier(), string.Empty));
		}
		if (sprite == null && GameManager.Instance != null)
		{
			CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
			if (iconCache != null)
			{
				sprite = iconCache.GetIconFromCache(option.GetIconIdentifier(), true);
			}
		}
		return sprite;
	}

	/// <summary>
	/// The same object, or the same kind of option bought and shown the same way (chat bubbles of
	/// one row differ only in their tail, so their icons tell them apart).
	/// </summary>
	private static bool IsSameOption(ISelfieCustData a, ISelfieCustData b)
	{
		if (a == null || b == null)
		{
			return false;
		}
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		return a.OptionType == b.OptionType
			&& a.GetType() == b.GetType()
			&& a.GetPurchaseIdentifier() == b.GetPurchaseIdentifier()
			&& a.GetIconIdentifier() == b.GetIconIdentifier();
	}

	#endregion
}
