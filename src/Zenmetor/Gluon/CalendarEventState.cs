/*
 * Lifecycle of a calendar event: active, being consumed, then consumed.
 */
namespace zenmetor.Gluon
{
	public enum CalendarEventState
	{
		ACTIVE = 0,
		CONSUMING = 1,
		CONSUMED = 2
	}
}
