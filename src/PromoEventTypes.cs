/// <summary>
/// What makes progress in an event promo, read from its "event_type" row ("project", "date",
/// "house", "collaborative", "any", "tier_spender", "spending", "iap", "gvg").
/// ProjectOnly counts only plain projects: not dates, collaborations or parties.
/// </summary>
public enum PromoEventTypes
{
	Undefined,
	Project,
	ProjectOnly,
	Date,
	HouseParty,
	CollaborativeProject,
	Any,
	TierSpender,
	GemSpending,
	IAP,
	Gvg
}
