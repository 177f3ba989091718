/*
 * Outcomes of an authentication request, including an already-authenticated case and an error
 * case.
 */
namespace zenmetor.Gluon
{
	public enum AuthenticationState
	{
		AUTHENTICATING = 0,
		ALREADY_AUTHENTICATED = 1,
		ERROR = 2
	}
}
