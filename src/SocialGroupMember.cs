using System.Collections.Generic;

public class SocialGroupMember
{
	public int JoinedTime;

	public string FriendId = string.Empty;

	public int groupXp;

	/// <summary>
	/// Starts empty rather than null, so it can be enumerated or added to right away.
	/// </summary>
	public List<GroupXpSender> senders = new List<GroupXpSender>();
}
