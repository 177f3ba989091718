/*
 * Audio event code starting at 600, a range separate from the other numbered event enums.
 */
namespace pellaNo
{
	public enum AudioEventType
	{
		AudioComplete = 600
	}
}
