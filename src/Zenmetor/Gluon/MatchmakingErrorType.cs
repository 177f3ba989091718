/*
 * Matchmaking outcome codes, in which NONE is distinct from SUCCESS and the rest name specific
 * failure causes.
 */
namespace zenmetor.Gluon
{
	public enum MatchmakingErrorType
	{
		NONE = 0,
		SUCCESS = 1,
		FAILURE = 2,
		UNKNOWN_ERROR = 3,
		INVALID_TTL = 4,
		INVALID_MATCHMAKING_ID = 5,
		PID_NOT_FOUND = 6,
		ACTIVE_PID_NOT_FOUND = 7,
		INACTIVE_PID_NOT_FOUND = 8,
		MATCHMAKING_SERVER_DOWN = 9
	}
}
