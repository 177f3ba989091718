/// <summary>
/// Group xp that a member sent to another and that waits for the receiver to collect it.
/// </summary>
public class GroupXpSender
{
	public string senderId = string.Empty;

	public int xpAmount;

	/// <summary>
	/// When it was sent, in seconds since 1970.
	/// </summary>
	public uint sentTime;

	public GroupXpSender(string senderId, int xpAmount, uint sentTime)
	{
		this.senderId = senderId;
		this.xpAmount = xpAmount;
		this.sentTime = sentTime;
	}
}
