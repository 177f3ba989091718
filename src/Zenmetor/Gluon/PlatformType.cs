/*
 * Client platform kinds, with UNKNOWN as the final value.
 */
namespace zenmetor.Gluon
{
	public enum PlatformType
	{
		IOS = 0,
		ANDROID = 1,
		MAC = 2,
		PC = 3,
		WEB = 4,
		UNKNOWN = 5
	}
}
