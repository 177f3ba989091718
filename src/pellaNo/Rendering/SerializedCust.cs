/*
 * Serializable record of the customization chosen for a named slot, with its colour and two flags.
 */
using System;
using UnityEngine;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SerializedCust
	{
		public int SelectedCust;

		public bool Manditory;

		public bool Excluded;

		public string SlotName = string.Empty;

		public Color SelectedColour = Color.white;
	}
}
