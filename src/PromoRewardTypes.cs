/// <summary>
/// Kind of a promo reward (PromoReward.RewardType), set from "currency", "clothing", "giftbox"
/// or "sticker". Community events save a reward by this enum's member name and read it back
/// with Enum.Parse, so the names must stay as they are.
/// GOLD is a reward kind the promo data never sets (SetRewardType has no string for it); the
/// community event manager checks for it.
/// </summary>
public enum PromoRewardTypes
{
	Undefined,
	Currency,
	Clothing,
	Giftbox,
	Sticker,
	GOLD
}
