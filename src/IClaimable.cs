/// <summary>
/// A reward waiting in the RewardClaimer's queue until the game can hand it out (a purchase that
/// still needs verifying, or a gift from a friend). The type tells the claimer how to serialize it
/// and which concrete class to cast it back to.
/// </summary>
public interface IClaimable
{
	RewardClaimer.RewardTypes RewardType { get; }
}
