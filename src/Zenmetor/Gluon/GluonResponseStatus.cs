/*
 * Two-valued response outcome, where SUCCESS is the zero value.
 */
namespace zenmetor.Gluon
{
	public enum GluonResponseStatus
	{
		SUCCESS = 0,
		FAILURE = 1
	}
}
