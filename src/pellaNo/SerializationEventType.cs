/*
 * Serialization event codes starting at 300, so DataDestroyed is 301.
 */
namespace pellaNo
{
	public enum SerializationEventType
	{
		VersionConflict = 300,
		DataDestroyed
	}
}
