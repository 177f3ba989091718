/*
 * Login methods, where NONE is last rather than the zero value.
 */
namespace zenmetor.Gluon
{
	public enum LoginType
	{
		DEVICE = 0,
		FACEBOOK = 1,
		EMAIL = 2,
		GAMECENTER = 3,
		NONE = 4
	}
}
