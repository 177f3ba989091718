/*
 * States of a request to join a group, with PENDING as the starting value.
 */
namespace zenmetor.Gluon
{
	public enum JoinGroupRequestStatus
	{
		PENDING = 0,
		ACCEPTED = 1,
		REJECTED = 2,
		ERROR = 3
	}
}
