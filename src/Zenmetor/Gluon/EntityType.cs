/*
 * Distinguishes whether an entity is a single player or a group.
 */
namespace zenmetor.Gluon
{
	public enum EntityType
	{
		PLAYER = 0,
		GROUP = 1
	}
}
