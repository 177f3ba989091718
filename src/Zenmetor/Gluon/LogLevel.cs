/*
 * Log severities in ascending order, from debug at 0 up to error at 3.
 */
namespace zenmetor.Gluon
{
	public enum LogLevel
	{
		LOG_LEVEL_DEBUG = 0,
		LOG_LEVEL_INFO = 1,
		LOG_LEVEL_WARN = 2,
		LOG_LEVEL_ERROR = 3
	}
}
