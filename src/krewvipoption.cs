/// <summary>
/// Krew vip option. Handles individual emotion and emoticon data for each krew member.
/// </summary>
public class KrewVipOption : ISelfieCustData {

	/// <summary>
	/// Initializes a new instance of the <see cref="KrewVipOption"/> class.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="emotion">Emotion.</param>
	/// <param name="emoticon">Emoticon.</param>
	/// <param name="levelReq">Level req.</param>
	/// <param name="softCost">Soft cost.</param>
	/// <param name="hardCost">Hard cost.</param>
	/// <param name="lockedOnVariable">Locked on variable.</param>
	/// <param name="additionalInfo">Additional info.</param>
	public KrewVipOption(
		string id,string emotion,string emoticon,
		int levelReq,int softCost,int hardCost,
		string lockedOnVariable,string additionalInfo,
		int groupLevel,int titleOffset
	) {
		// Several options share the same Id, one per emotion, so Id alone does not identify an
		// option; use the purchase identifier.
		Id = id;
		Emotion = emotion;
		Emoticon = emoticon;
		LevelRequirement = levelReq;
		SoftCost = softCost;
		HardCost = hardCost;
		LockedOnVariable = lockedOnVariable;
		AdditionalInfo = additionalInfo;
		GroupLevel = groupLevel;
		// Always true for krew options, unlike sheet rows where it depends on the column.
		UseInChat = true;
		TitleStickerOffset = titleOffset;
	}

	/// <summary>
	/// Gets the type of the option and defaulted to SelfieCustDataSource.CustType.KrewVIP.
	/// </summary>
	/// <value>The type of the option.</value>
	public SelfieCustDataSource.CustType OptionType {
		get {
			return SelfieCustDataSource.CustType.KrewVIP;
		}
	}

	/// <summary>
	/// Gets the identifier.
	/// </summary>
	/// <value>The identifier.</value>
	public string Id { get; private set;}

	/// <summary>
	/// Gets the level requirement.
	/// </summary>
	/// <value>The level requirement.</value>
	public int LevelRequirement { get; private set;}

	/// <summary>
	/// Gets the soft cost.
	/// </summary>
	/// <value>The soft cost.</value>
	public int SoftCost { get; private set;}

	/// <summary>
	/// Gets the hard cost.
	/// </summary>
	/// <value>The hard cost.</value>
	public int HardCost { get; private set;}

	/// <summary>
	/// Gets the locked on variable.
	/// </summary>
	/// <value>The locked on variable.</value>
	public string LockedOnVariable { get; private set;}

	/// <summary>
	/// Gets the additional info.
	/// </summary>
	/// <value>The additional info.</value>
	public string AdditionalInfo { get; private set;}

	/// <summary>
	/// Gets the group level.
	/// </summary>
	/// <value>The group level.</value>
	public int GroupLevel { get; private set;}

	public int TitleStickerOffset { get; private set;}

	/// <summary>
	/// Gets the purchase identifier formatted with a krew char and an emotion.
	/// </summary>
	/// <returns>The purchase identifier.</returns>
	public string GetPurchaseIdentifier() {
		// Combines Id and Emotion, so id "kim" with emotion "smile" is bought as "kim_smile"; each
		// emotion is purchased on its own.
		return string.Format("{0}_{1}",
					this.Id, 
					this.Emotion);
	}

	/// <summary>
	/// Gets the icon identifier with the emoticons attached.
	/// </summary>
	/// <returns>The icon identifier.</returns>
	public string GetIconIdentifier() {
		// Uses the emoticon column, not the emotion, for the sprite name.
		return string.Format("emoticon_{0}", Emoticon);
	}

	/// <summary>
	/// Gets a value indicating whether this instance use in chat and is set true by default
	/// </summary>
	/// <value><c>true</c> if use in chat; otherwise, <c>false</c>.</value>
	public bool UseInChat { get; private set;}

	/// <summary>
	/// Gets the emotion.
	/// </summary>
	/// <value>The emotion.</value>
	public string Emotion { get; private set;}

	/// <summary>
	/// Gets the emoticon.
	/// </summary>
	/// <value>The emoticon.</value>
	public string Emoticon { get; private set;}
}
