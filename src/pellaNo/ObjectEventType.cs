/*
 * Object lifecycle event codes, numbered from zero.
 */
namespace pellaNo
{
	public enum ObjectEventType
	{
		LoadComplete,
		Destroyed,
		Deleted,
		NoParent
	}
}
