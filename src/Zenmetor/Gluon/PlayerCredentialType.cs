/*
 * Kinds of credential a player account can be linked to.
 */
namespace zenmetor.Gluon
{
	public enum PlayerCredentialType
	{
		LOCAL = 0,
		EMAIL = 1,
		TWITTER = 2,
		FACEBOOK = 3,
		NICKNAME = 4
	}
}
