/// <summary>
/// The sex of a character under the names some scripts use; the values are Player.SexType's, so
/// they compare with NPC.Sex and Friend.Sex directly.
/// </summary>
public static class Character
{
	public static class CharacterSex
	{
		public const Player.SexType Guy = Player.SexType.boy;
	}
}
