namespace pellaNo.Manager
{
	/// <summary>
	/// The chat tree types that gtChatDataManager.GetChatNodeForEntity(type) filters on: a tree whose
	/// root node has this type is picked whatever its location, character or anchor.
	/// </summary>
	public static class ChatType
	{
		/// <summary>Calls that offer the player work (random project calls and their callbacks).</summary>
		public const string Quest = "quest";
	}
}
