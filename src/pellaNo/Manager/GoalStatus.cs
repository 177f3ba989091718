/*
 * Goal progress states, where NotStarted comes last rather than first.
 */
namespace pellaNo.Manager
{
	public enum GoalStatus
	{
		Incomplete,
		Complete,
		Failed,
		NotStarted
	}
}
