using UnityEngine;

/// <summary>
/// Supplies the items of a gtScrollRect: how many there are, the size of each, which pooled
/// prefab each uses, and how to fill a pooled instance for an index.
/// </summary>
public interface gtScrollRectItemCreator
{
	int GetCount();

	Vector2 GetItemSize(int index);

	/// <summary>
	/// Names the pooled prefab the item at index uses.
	/// </summary>
	string GetItemIdentifier(int index);

	/// <summary>
	/// Fills a pooled instance for the item at index; isScrollSlowingDown is set while the list
	/// is coasting to a stop.
	/// </summary>
	void ConfigureItem(GameObject item, int index, bool isScrollSlowingDown);
}
