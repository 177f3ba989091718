/*
 * Progress of a social login, with ERROR as the zero value.
 */
namespace zenmetor.Gluon
{
	public enum FacebookStatus
	{
		ERROR = 0,
		NOT_STARTED = 1,
		LOGGING_IN = 2,
		COMPLETE = 3
	}
}
