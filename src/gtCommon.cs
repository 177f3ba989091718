/// <summary>
/// Values the game shares between its parts.
/// </summary>
public static class gtCommon
{
	/// <summary>
	/// An NPC's relationship with the player, as NPC.RelationshipStatus holds it: 0 until something
	/// happens, 1 while dating, -1 once they broke up.
	/// </summary>
	public static class RelationshipStatus
	{
		public const int None = 0;
		public const int Dating = 1;
	}
}
