/*
 * Whether a calendar event's transition has not started, has started or has ended.
 */
namespace zenmetor.Gluon
{
	public enum CalendarEventTransitionState
	{
		NOT_STARTED = 0,
		STARTED = 1,
		ENDED = 2
	}
}
