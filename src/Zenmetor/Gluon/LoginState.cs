/*
 * Results of starting a login, with separate cases for in-progress, already logged in and error.
 */
namespace zenmetor.Gluon
{
	public enum LoginState
	{
		LOGIN_IN_PROGRESS = 0,
		ALREADY_LOGGED_IN = 1,
		ERROR = 2
	}
}
