/// <summary>
/// A UI panel whose state the UI manager keeps across scene changes and in the save file, under
/// the panel's SaveKey.
/// </summary>
public interface IPersistentUI
{
	string SaveKey { get; }

	/// <summary>
	/// The state to keep, or null to keep nothing.
	/// </summary>
	object SaveState();

	void LoadState(object data);
}
