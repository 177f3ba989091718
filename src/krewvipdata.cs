using System;

/// <summary>
/// Krew vip data.
/// </summary>
public class KrewVipData : ISelfieCustData {

	/// <summary>
	/// Purchase identifier and Id come from this wrapped option, so buying the krew entry is
	/// tracked separately from its emotions.
	/// </summary>
	ISelfieCustData baseData = null;

	/// <summary>
	/// Initializes a new instance of the <see cref="KrewVipData"/> class.
	/// This is a wrapper for a basis data class to allow for both a given and a set of 
	/// emotions to be included in this class instance.
	/// </summary>
	/// <param name="baseData">Base data.</param>
	/// <param name="emotions">Emotions under the krew data.</param>
	public KrewVipData(ISelfieCustData baseData,KrewVipOption[] emotions) {
		this.baseData = baseData;
		// The array is kept by reference; the shared npc emotions array is passed to every
		// contact, so they all hold the same instances.
		Emotions = emotions;
	}

	/// <summary>
	/// Gets the type of the option by the base data.
	/// </summary>
	/// <value>The type of the option.</value>
	public SelfieCustDataSource.CustType OptionType {
		get {
			return this.baseData.OptionType;
		}
	}

	/// <summary>
	/// Gets the identifier by the base data.
	/// </summary>
	/// <value>The identifier.</value>
	public string Id {
		get {
			return this.baseData.Id;
		}
	}

	/// <summary>
	/// Gets the level requirement by the base data.
	/// </summary>
	/// <value>The level requirement.</value>
	public int LevelRequirement {
		get {
			return this.baseData.LevelRequirement;
		}
	}

	/// <summary>
	/// Gets the soft cost by the base data.
	/// </summary>
	/// <value>The soft cost.</value>
	public int SoftCost {
		get {
			return this.baseData.SoftCost;
		}
	}

	/// <summary>
	/// Gets the hard cost by the base data.
	/// </summary>
	/// <value>The hard cost.</value>
	public int HardCost {
		get {
			return this.baseData.HardCost;
		}
	}

	/// <summary>
	/// Gets the locked on variable by the base data.
	/// </summary>
	/// <value>The locked on variable.</value>
	public string LockedOnVariable {
		get {
			return this.baseData.LockedOnVariable;
		}
	}

	/// <summary>
	/// Gets the additional info by the base data.
	/// </summary>
	/// <value>The additional info.</value>
	public string AdditionalInfo {
		get {
			return this.baseData.AdditionalInfo;
		}
	}

	/// <summary>
	/// Gets the group level by the base data.
	/// </summary>
	/// <value>The group level.</value>
	public int GroupLevel {
		get {
			return this.baseData.GroupLevel;
		}
	}

	public int TitleStickerOffset {
		get {
			return baseData.TitleStickerOffset;
		}
	}

	/// <summary>
	/// Gets the purchase identifier by the base data.
	/// </summary>
	/// <returns>The purchase identifier.</returns>
	public string GetPurchaseIdentifier() {
		return this.baseData.GetPurchaseIdentifier();
	}

	/// <summary>
	/// Gets the icon identifier by the base data, but with a krew prefix and a truncated name.
	/// </summary>
	/// <returns>The icon identifier.</returns>
	public string GetIconIdentifier() {
		string identifier = this.baseData.GetIconIdentifier();
		// Keeps only the text before the first underscore, so "kim_smile" gives "krew_kim" while
		// "kim" stays "krew_kim".
		int firstUnderscore = identifier.IndexOf('_');
		// An underscore at index 0 or none at all leaves the whole identifier, so "_x" becomes
		// "krew__x".
		if (firstUnderscore >= 1) {
			identifier = identifier.Substring(0,firstUnderscore);
		}
		return string.Format("krew_{0}", identifier);
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="KrewVipData"/> should use in chat by the base data.
	/// </summary>
	/// <value><c>true</c> if use in chat; otherwise, <c>false</c>.</value>
	public bool UseInChat {
		get {
			return this.baseData.UseInChat;
		}
	}

	/// <summary>
	/// Gets the emotions that are available in this krew object.
	/// </summary>
	/// <value>The emotions.</value>
	public KrewVipOption[] Emotions { get; private set;}
	
}
