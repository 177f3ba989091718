/*
 * Four test user slots, numbered from zero.
 */
namespace zenmetor.Gluon
{
	public enum TestUser
	{
		TESTUSER_1 = 0,
		TESTUSER_2 = 1,
		TESTUSER_3 = 2,
		TESTUSER_4 = 3
	}
}
