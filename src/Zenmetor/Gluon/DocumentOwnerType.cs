/*
 * Kinds of owner a stored document can belong to.
 */
namespace zenmetor.Gluon
{
	public enum DocumentOwnerType
	{
		PLAYER = 0,
		GAME = 1,
		GROUP = 2,
		ADMINISTRATOR = 3
	}
}
