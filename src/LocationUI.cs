using UnityEngine;
using System.Collections.Generic;

public class LocationUI : MonoBehaviour {
	// Serialized properties
	[SerializeField] private pellaNo.UI.gtUIText text;

	/// <summary>
	/// A name longer than 36 characters is cut to its first 36 and gets "..." appended, so the
	/// shown text is at most 39 characters.
	/// </summary>
	public void Initialize(string locationName) {

		// Target an arbitrary char number that could fit in 2 lines before adding trailing dots
		if (locationName.Length > 36) {
			locationName = locationName.Remove(36) + "...";
		}
		// The cut is applied before variable substitution, so the 36-character limit counts the
		// raw template text, not the filled-in result.
		text.SetText(GameManager.Instance.GetGtComponent<VariableTable>().FillInString(locationName));
	}
}
