/*
 * Recurrence intervals in increasing length, from hourly to annual.
 */
namespace zenmetor.Gluon
{
	public enum RecurrenceType
	{
		HOURLY = 0,
		DAILY = 1,
		WEEKLY = 2,
		MONTHLY = 3,
		ANNUAL = 4
	}
}
