/// <summary>
/// One option the player can put into a selfie: a background, an emotion, a krew VIP, a sticker or
/// a chat bubble. The sheet rows (<see cref="SelfieCustOption"/>) and the wrappers around them
/// (emotions, chat bubble directions, krew VIPs and their emotions) all answer to this.
/// </summary>
public interface ISelfieCustData
{
	/// <summary>
	/// The category the option is listed and placed under.
	/// </summary>
	SelfieCustDataSource.CustType OptionType { get; }

	/// <summary>
	/// The id from the sheet. Wrappers made from one row share it.
	/// </summary>
	string Id { get; }

	/// <summary>
	/// The player level the option needs.
	/// </summary>
	int LevelRequirement { get; }

	/// <summary>
	/// The price in cash; 0 when free.
	/// </summary>
	int SoftCost { get; }

	/// <summary>
	/// The price in gems; 0 when free.
	/// </summary>
	int HardCost { get; }

	/// <summary>
	/// A variable that must be set before the option can be used; empty or null when none.
	/// </summary>
	string LockedOnVariable { get; }

	/// <summary>
	/// Free text from the sheet (for example "is_magazine" on a background, or "1" on a VIP that
	/// allows no chat bubbles).
	/// </summary>
	string AdditionalInfo { get; }

	/// <summary>
	/// The krew (group) level the option needs.
	/// </summary>
	int GroupLevel { get; }

	/// <summary>
	/// Vertical offset of a title sticker placed over a magazine background.
	/// </summary>
	int TitleStickerOffset { get; }

	/// <summary>
	/// Whether the option is offered in the group chat as well.
	/// </summary>
	bool UseInChat { get; }

	/// <summary>
	/// The id under which a purchase of this option is recorded.
	/// </summary>
	string GetPurchaseIdentifier();

	/// <summary>
	/// The sprite name of the option's icon.
	/// </summary>
	string GetIconIdentifier();
}
