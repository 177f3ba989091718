/// <summary>
/// Emotion option. Data class to handle emoticons.
/// </summary>
public class EmotionOption : ISelfieCustData {
	ISelfieCustData baseData = null;

	/// <summary>
	/// Initializes a new instance of the <see cref="EmotionOption"/> class.  
	/// Emotion option is the wrapper for the selfie type of Emoticon.
	/// </summary>
	/// <param name="baseData">Base data.</param>
	public EmotionOption(ISelfieCustData baseData)
	{
		// Every member reads through this reference, so a null base data fails on first access
		// rather than here.
		this.baseData = baseData;
	}

	/// <summary>
	/// Gets the type of the option by using the base data's option type.
	/// </summary>
	/// <value>The type of the option.</value>
	public SelfieCustDataSource.CustType OptionType {
		get {
			return this.baseData.OptionType;
		}
	}

	/// <summary>
	/// Gets the identifier by using the base data's Id.
	/// </summary>
	/// <value>The identifier.</value>
	public string Id {
		get {
			return this.baseData.Id;
		}
	}

	/// <summary>
	/// Gets the level requirement by using the base data's level requirement.
	/// </summary>
	/// <value>The level requirement.</value>
	public int LevelRequirement {
		get {
			return this.baseData.LevelRequirement;
		}
	}

	/// <summary>
	/// Gets the soft cost by using the base data's soft cost.
	/// </summary>
	/// <value>The soft cost.</value>
	public int SoftCost {
		get {
			return this.baseData.SoftCost;
		}
	}

	/// <summary>
	/// Gets the hard cost by using the base data's hard cost.
	/// </summary>
	/// <value>The hard cost.</value>
	public int HardCost {
		get {
			return this.baseData.HardCost;
		}
	}

	/// <summary>
	/// Gets the locked on variable by using the base data's locked on variable.
	/// </summary>
	/// <value>The locked on variable.</value>
	public string LockedOnVariable {
		get {
			return this.baseData.LockedOnVariable;
		}
	}

	/// <summary>
	/// Gets the additional info by using the base data's additional info.
	/// </summary>
	/// <value>The additional info.</value>
	public string AdditionalInfo {
		get {
			return baseData.AdditionalInfo;
		}
	}

	/// <summary>
	/// Gets the group level by using the base data's group level.
	/// </summary>
	/// <value>The group level.</value>
	public int GroupLevel {
		get {
			return baseData.GroupLevel;
		}
	}

	/// <summary>
	/// Passes through unchanged; only the icon identifier is altered by this wrapper.
	/// </summary>
	public int TitleStickerOffset {
		get {
			return baseData.TitleStickerOffset;
		}
	}

	/// <summary>
	/// Gets the purchase identifier base on the base data's purchase identifier.
	/// </summary>
	/// <returns>The purchase identifier.</returns>
	public string GetPurchaseIdentifier() {
		return this.baseData.GetPurchaseIdentifier();
	}

	/// <summary>
	/// Gets the icon identifier based on the base data's icon identifier.
	/// </summary>
	/// <returns>The icon identifier.</returns>
	public string GetIconIdentifier() {
		// Prefixes "emoticon_", so a base icon "happy" becomes "emoticon_happy"; the purchase
		// identifier keeps the unprefixed base value.
		return string.Format("emoticon_{0}", this.baseData.GetIconIdentifier());
	}

	public bool UseInChat {
		get {
			return this.baseData.UseInChat;
		}
	}
}
