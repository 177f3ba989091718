/*
 * Tween event codes running from 100 to 102.
 */
namespace pellaNo
{
	public enum TweenEventType
	{
		Progress = 100,
		Complete,
		EarlyTermination
	}
}
