public class KickedGroupMember
{
	public uint KickedTime;

	/// <summary>
	/// Defaults to an empty string, so an unset id prints blank rather than null.
	/// </summary>
	public string FriendId = string.Empty;
}
