/*
 * Track priorities in ascending numeric order: Low 0, Music 1, High 2.
 */
namespace pellaNo.Manager
{
	public enum TrackPriority
	{
		Low,
		Music,
		High
	}
}
