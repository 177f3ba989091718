/*
 * How a failed message is handled: it is discarded, held and resent, or fixed and resent.
 */
namespace zenmetor.Gluon
{
	public enum ErrorAction
	{
		DISCARD = 0,
		HOLD_AND_RESEND = 1,
		FIX_AND_RESEND = 2
	}
}
