/// <summary>
/// Values the game shares between its parts.
/// </summary>
public static class gtCommon
{
	/// <summary>
	/// An NPC's relationship with the player, as NPC.RelationshipStatus holds it: 0 until something
	/// happens, 1 while dating, -1 once they broke up. None is a lead with nothing in the way of a
	/// date (ProjectManager.StartDate), the 1 that the Contacts screen's date button asks before the
	/// audition whose chat starts the date.
	/// </summary>
	public static class RelationshipStatus
	{
		public const int None = 1;
		public const int Dating = 1;
	}
}
