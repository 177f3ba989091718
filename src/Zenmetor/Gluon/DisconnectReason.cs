/*
 * Why a connection ended: the client closed it, the server dropped it, or a network error
 * occurred.
 */
namespace zenmetor.Gluon
{
	public enum DisconnectReason
	{
		ClientInitiated = 0,
		ServerDisconnected = 1,
		NetworkError = 2
	}
}
