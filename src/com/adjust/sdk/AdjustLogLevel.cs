/*
 * Logging verbosity levels from 1 to 6, so zero, the default value, names no level.
 */
namespace com.adjust.sdk
{
	public enum AdjustLogLevel
	{
		Verbose = 1,
		Debug = 2,
		Info = 3,
		Warn = 4,
		Error = 5,
		Assert = 6
	}
}
