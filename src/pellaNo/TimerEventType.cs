/*
 * Timer event codes starting at 200, so Persistent is 201.
 */
namespace pellaNo
{
	public enum TimerEventType
	{
		Default = 200,
		Persistent
	}
}
