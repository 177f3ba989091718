public class SocialGroupInvite
{
	public int Timestamp;

	/// <summary>
	/// Defaults to an empty string, so an unset invite prints a blank line in group listings.
	/// </summary>
	public string playerId = string.Empty;
}
