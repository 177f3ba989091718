/*
 * Result of a save trigger: cancelled, no changes, or changes present.
 */
namespace pellaNo.Manager
{
	public enum TriggerSaveStatus
	{
		Cancel,
		NoChanges,
		Changes
	}
}
