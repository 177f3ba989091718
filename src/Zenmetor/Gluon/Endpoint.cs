/*
 * Deployment targets from LOCAL at 0 through PROD at 9.
 */
namespace zenmetor.Gluon
{
	public enum Endpoint
	{
		LOCAL = 0,
		STAGE1 = 1,
		STAGE2 = 2,
		PREPROD = 3,
		DEV = 4,
		TEST = 5,
		LOAD = 6,
		CERT = 7,
		SUBMISSION = 8,
		PROD = 9
	}
}
