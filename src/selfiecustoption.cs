using UnityEngine;

/// <summary>
/// Selfie cust option handles all the options that a player can customize.
/// </summary>
public class SelfieCustOption : ISelfieCustData {

	/// <summary>
	/// Initializes a new instance of the <see cref="SelfieCustOption"/> class.
	/// </summary>
	/// <param name="optionType">Option type.</param>
	/// <param name="id">Identifier.</param>
	/// <param name="levelReq">Level req.</param>
	/// <param name="softCost">Soft cost.</param>
	/// <param name="hardCost">Hard cost.</param>
	/// <param name="lockedOnVariable">Locked on variable.</param>
	/// <param name="additionalInfo">Additional info.</param>
	/// <param name="groupLevel">Targeted Group Level</param>
	/// <param name="useInChat">For emotions and emoticons to identify whether or not to be used in the chat box </param>
	/// <param name="titleStickerOffset">Title sticker offset.</param>
	public SelfieCustOption(SelfieCustDataSource.CustType optionType,string id,int levelReq,int softCost,int hardCost,string lockedOnVariable,string additionalInfo,int groupLevel = 0,bool useInChat = false,int titleStickerOffset = 0) {
		OptionType = optionType;
		Id = id;
		LevelRequirement = levelReq;
		SoftCost = softCost;
		HardCost = hardCost;
		LockedOnVariable = lockedOnVariable;
		AdditionalInfo = additionalInfo;
		GroupLevel = groupLevel;
		UseInChat = useInChat;
	    TitleStickerOffset = titleStickerOffset;
	}

	/// <summary>
	/// Gets the type of the option.
	/// </summary>
	/// <value>The type of the option.</value>
	public SelfieCustDataSource.CustType OptionType { get; private set;}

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
	/// Gets the purchase identifier. 
	/// </summary>
	/// <returns>The purchase identifier.</returns>
	public string GetPurchaseIdentifier() {
		// Purchase and icon identifiers are both the Id, so wrappers that change only the icon
		// still share the purchase record.
		return Id;
	}

	/// <summary>
	/// Gets the icon identifier also identified as a sprite name.
	/// </summary>
	/// <returns>The icon identifier.</returns>
	public string GetIconIdentifier() {
		return Id;
	}

	/// <summary>
	/// Gets a value indicating whether this instance should us in chat.
	/// </summary>
	/// <value><c>true</c> if use in chat; otherwise, <c>false</c>.</value>
	public bool UseInChat { get; private set;}


	public override string ToString ()
	{
		return string.Format ("[SelfieCustOption: OptionType={0}, Id={1}, LevelRequirement={2}, SoftCost={3}, HardCost={4}, LockedOnVariable={5}]", OptionType, Id, LevelRequirement, SoftCost, HardCost, LockedOnVariable);
	}
}
