/*
 * Marks a mail item as either sent or received.
 */
namespace zenmetor.Gluon
{
	public enum MailType
	{
		SENT = 0,
		RECEIVED = 1
	}
}
