namespace pellaNo.Manager
{
	/// <summary>
	/// What the notification schedule reads of a project definition: its type ("party", "salon",
	/// "date" ...), whether it is a party, and its genre. gtProjectManager.gtProjectDefinition
	/// implements it.
	/// </summary>
	public interface IProjectDefinition
	{
		string Type { get; }
		string Genre { get; }
		bool IsParty { get; }
	}
}
