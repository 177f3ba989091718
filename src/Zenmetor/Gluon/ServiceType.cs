/*
 * Server and service kinds, from BUS_SERVER at 0 through UNKNOWN at 10.
 */
namespace zenmetor.Gluon
{
	public enum ServiceType
	{
		BUS_SERVER = 0,
		EDGE_SERVER = 1,
		CHAT_SERVICE = 2,
		MAIL_SERVICE = 3,
		GROUP_SERVICE = 4,
		PLAYER_SERVICE = 5,
		PLAYER_SERVICE_RDBMS = 6,
		LEADERBOARD_SERVICE = 7,
		METRICS_SERVICE = 8,
		STORE_SERVICE = 9,
		UNKNOWN = 10
	}
}
