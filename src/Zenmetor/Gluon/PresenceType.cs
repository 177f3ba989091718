/*
 * Presence filter: online, offline, or either of the two.
 */
namespace zenmetor.Gluon
{
	public enum PresenceType
	{
		ONLINE = 0,
		OFFLINE = 1,
		EITHER = 2
	}
}
