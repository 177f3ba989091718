/*
 * Leaderboard ordering choices, where DEFAULT is distinct from both explicit directions.
 */
namespace zenmetor.Gluon
{
	public enum LeaderboardSortingOrder
	{
		DEFAULT = 0,
		ASCENDING = 1,
		DESCENDING = 2
	}
}
