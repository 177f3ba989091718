/*
 * Result codes for validating a string, with VALID as the zero value.
 */
namespace pellaNo.Manager
{
	public enum StringCheckErrorCode
	{
		VALID,
		INVALID_CHARACTERS,
		TOO_LONG,
		TOO_SHORT,
		PROFANITY,
		UNKNOWN
	}
}
