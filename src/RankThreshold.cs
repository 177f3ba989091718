/// <summary>
/// One row of the rank thresholds file: passing the leaderboard rank rankToPass (0-based) pays the
/// cash, gems and energy rewards once. A struct, so a List.Find that matches nothing returns a row
/// whose rewards are all zero.
/// </summary>
public struct RankThreshold
{
    /// <summary>
    /// The 0-based leaderboard rank the player has to reach (the file holds it 1-based).
    /// </summary>
    public int rankToPass;
    public int cashReward;
    public int gemsReward;
    public int energyReward;
}
