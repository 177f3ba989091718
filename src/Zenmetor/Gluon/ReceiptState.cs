/*
 * States of a receipt, from received through denied or accepted.
 */
namespace zenmetor.Gluon
{
	public enum ReceiptState
	{
		RECEIVED = 0,
		SENT = 1,
		DENIED = 2,
		ACCEPTED = 3
	}
}
