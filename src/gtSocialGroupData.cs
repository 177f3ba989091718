/// <summary>
/// Holds a group's basic fields and prints each on a labeled line, ending with isPrivate and no
/// trailing newline, which callers add.
/// </summary>
public struct gtSocialGroupData
{
	public override string ToString()
	{
		string text = "Id: " + this.Id + "\n";
		text += "Name: ";
		text += this.Name;
		text += "\n";
		text += "Slogan: ";
		text += this.Slogan;
		text += "\n";
		text += "LeaderId: ";
		text += this.LeaderId;
		text += "\n";
		text += "isPrivate: ";
		return text + this.isPrivate;
	}

	public string Id;

	public string Name;

	public string Slogan;

	public string LeaderId;

	public bool isPrivate;
}
