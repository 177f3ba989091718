/// <summary>
/// Kind of a promo, read from the "type" row of its promo data (see Promo's type switch:
/// "event", "clothing", "giftbox", "general", "offer", "featured", "crossover", "community",
/// "gem_sale", "exclusive_pack", "gvg_leaderboard"). Undefined until a known type is read.
/// </summary>
public enum PromoTypes
{
	Undefined,
	General,
	Offer,
	EventPromo,
	Clothing,
	Giftbox,
	Featured,
	Crossover,
	Community,
	GemSale,
	ExclusivePack,
	GvgLeaderboard
}
