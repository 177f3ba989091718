/// <summary>
/// Values the game shares between its parts.
/// </summary>
public static class gtCommon
{
	/// <summary>
	/// An NPC's relationship with the player, as NPC.RelationshipStatus holds it: 0 while not (or no
	/// longer) a contact, 1 once a chat's set_relationship_status made them one, -1 once they broke up.
	/// None and Dating are both that 1: None is what ProjectManager.StartDate asks of a date (the
	/// Contacts screen's date button, before the audition whose chat starts the date).
	/// </summary>
	public static class RelationshipStatus
	{
		public const int None = 1;
		public const int Dating = 1;
	}
}
