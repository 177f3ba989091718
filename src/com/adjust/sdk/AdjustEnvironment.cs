/*
 * Selects between the sandbox and production environments.
 */
namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox = 0,
		Production = 1
	}
}
