using System;
using System.Collections.Generic;

/// <summary>
/// OptionData for handling the variantions that the chat bubbles include.
/// </summary>
public class ChatBubbleOption : ISelfieCustData
{
	/// <summary>
	/// All option data except the tail direction and icon identifier is read from this wrapped
	/// option.
	/// </summary>
	private ISelfieCustData baseCustOption;
	/// <summary>
	/// Enum of the different directions the talking tail could be facing.
	/// </summary>
	public enum PointerDirection
	{
		/// <summary>
		/// Enum member names are part of the icon identifier, so they must match the sprite names.
		/// </summary>
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
	}

	/// <summary>
	/// Constructor to wrap a base data option with the extra chat bubble tail direction.
	/// </summary>
	/// <param name="baseCustOption">Base cust option.</param>
	/// <param name="direction">Direction that the tail is facing.</param>
	public ChatBubbleOption(ISelfieCustData baseCustOption,PointerDirection direction) {
		this.baseCustOption = baseCustOption;
		PointerDir = direction;
	}

	/// <summary>
	/// Gets the option type by the base data.
	/// </summary>
	/// <value>The type of the option.</value>
	public SelfieCustDataSource.CustType OptionType {
		get {
			return baseCustOption.OptionType;
		}
	}

	/// <summary>
	/// Gets the identifier by using the base data id.
	/// </summary>
	/// <value>The identifier.</value>
	public string Id {
		get {
			return baseCustOption.Id;
		}
	}

	/// <summary>
	/// Gets the level requirement by using the base data level requirement.
	/// </summary>
	/// <value>The level requirement.</value>
	public int LevelRequirement {
		get {
			return baseCustOption.LevelRequirement;
		}
	}

	/// <summary>
	/// Gets the soft cost by using the base data soft cost.
	/// </summary>
	/// <value>The soft cost.</value>
	public int SoftCost {
		get {
			return baseCustOption.SoftCost;
		}
	}

	/// <summary>
	/// Gets the hard cost by using the base data hard cost.
	/// </summary>
	/// <value>The hard cost.</value>
	public int HardCost {
		get {
			return baseCustOption.HardCost;
		}
	}

	/// <summary>
	/// Gets the locked on variable by using the base data locked on variable.
	/// </summary>
	/// <value>The locked on variable.</value>
	public string LockedOnVariable {
		get {
			return baseCustOption.LockedOnVariable;
		}
	}

	/// <summary>
	/// Gets the additional info by using the base data additional info.
	/// </summary>
	/// <value>The additional info.</value>
	public string AdditionalInfo {
		get {
			return baseCustOption.AdditionalInfo;
		}
	}

	/// <summary>
	/// Passes through unchanged; only the icon identifier differs from the wrapped option.
	/// </summary>
	public int TitleStickerOffset {
		get {
			return baseCustOption.TitleStickerOffset;
		}
	}


	/// <summary>
	/// Gets the purchase identifier by using the base data id.
	/// </summary>
	/// <returns>The purchase identifier.</returns>
	public string GetPurchaseIdentifier() {
		return baseCustOption.GetPurchaseIdentifier();
	}

	/// <summary>
	/// Gets the icon identifier by using the card name and tail direction.
	/// </summary>
	/// <returns>The icon identifier.</returns>
	public string GetIconIdentifier() {
		// The base icon id comes first and the enum name is appended, so a base icon "bubble1"
		// with TopLeft gives "bubble1_TopLeft"; renaming an enum member changes the sprite name
		// looked up.
		return string.Format("{0}_{1}",baseCustOption.GetIconIdentifier(),PointerDir.ToString());
	}

	/// <summary>
	/// Gets the group level by using the base data group level.
	/// </summary>
	/// <value>The group level.</value>
	public int GroupLevel {
		get {
			return baseCustOption.GroupLevel;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="ChatBubbleOption"/> uses in chat by the base data.
	/// </summary>
	/// <value><c>true</c> if use in chat; otherwise, <c>false</c>.</value>
	public bool UseInChat {
		get {
			return baseCustOption.UseInChat;
		}
	}

	/// <summary>
	/// Gets the tail direction.
	/// </summary>
	/// <value>The tail direction.</value>
	public PointerDirection PointerDir { get; private set;}


	/// <summary>
	/// Generates a list of chat bubble options given a base data option.
	/// </summary>
	/// <returns>List of chat bubble options.</returns>
	/// <param name="baseCustOption">Base data option.</param>
	public static List<ISelfieCustData> GenerateChatBubbleOptions(ISelfieCustData baseCustOption)
	{
		// One option is made per enum value in declaration order, so adding a direction adds one
		// more option per chat row in the sheet.
		ChatBubbleOption.PointerDirection[] directions = 
			(ChatBubbleOption.PointerDirection[])Enum.GetValues(typeof(ChatBubbleOption.PointerDirection));
		List<ISelfieCustData> options = new List<ISelfieCustData>(directions.Length);

		for(int i = 0; i < directions.Length; i++) {
			// Every generated option shares the base option's Id and purchase identifier, so
			// buying one direction marks all eight as purchased.
			options.Add(new ChatBubbleOption(baseCustOption, directions[i]));
		}

		return options;
	}

}
