using System;
using System.Collections.Generic;

using pellaNo.Manager;

namespace pellaNo.Objects
{
	/// <summary>
	/// One way out of a location: a row of the entrances table (or of the brand storefront table), placed on a
	/// navigation marker of its location and leading to a target location, a web link or the wardrobe.
	/// </summary>
	public class gtEntranceData
	{
		public enum EntranceButtonTypes { DEFAULT, EXIT, LOCKED, DATE, PROJECT, AIR_TRAVEL }

		// Columns of entrances.csv (the first row holds headers):
		// location_id, marker, target_location, button_type, button_text, soft_cost, hard_cost, energy_cost,
		// min_level, var_name, var_min
		public const int ColLocationId = 0;
		public const int ColMarker = 1;
		public const int ColTargetLocation = 2;
		public const int ColButtonType = 3;
		public const int ColButtonText = 4;
		public const int ColSoftCost = 5;
		public const int ColHardCost = 6;
		public const int ColEnergyCost = 7;
		public const int ColMinLevel = 8;
		public const int ColVarName = 9;
		public const int ColVarMin = 10;

		// Columns of brand_storefront.csv (the first row holds headers):
		// location_id, marker, target (Link or Wardrobe), button_text, android_link, wardrobe_link, min_level
		public const int ColStoreLocationId = 0;
		public const int ColStoreMarker = 1;
		public const int ColStoreTarget = 2;
		public const int ColStoreButtonText = 3;
		public const int ColStoreAndroidLink = 4;
		public const int ColStoreWardrobeLink = 5;
		public const int ColStoreMinLevel = 6;

		/// <summary>The location this entrance is placed in.</summary>
		public string locationId = string.Empty;
		/// <summary>The navigation marker of that location that shows this entrance.</summary>
		public string markerName = string.Empty;
		/// <summary>Unique id of the location it leads to, or "Link" / "Wardrobe" for a storefront.</summary>
		public string targetLocation = string.Empty;
		public EntranceButtonTypes buttonAppearance = EntranceButtonTypes.DEFAULT;
		public string buttonText = string.Empty;
		public int softCost;
		public int hardCost;
		public int engeryCost;
		public int minLevel;
		/// <summary>Variable that must reach requiredVarMin before the entrance is offered (empty: none).</summary>
		public string requiredVar = string.Empty;
		public int requiredVarMin = 1;
		public string androidLink = string.Empty;
		public string wardrobeLink = string.Empty;
		/// <summary>Set on copies that lead to a project's scene (see MakeCopy).</summary>
		public string ProjectName = string.Empty;

		public gtEntranceData()
		{
		}

		/// <summary>
		/// Reads a row of entrances.csv.
		/// </summary>
		public gtEntranceData(List<string> row)
		{
			locationId = Cell(row, ColLocationId);
			markerName = Cell(row, ColMarker);
			targetLocation = Cell(row, ColTargetLocation);
			buttonAppearance = ParseButtonType(Cell(row, ColButtonType));
			buttonText = Cell(row, ColButtonText);
			softCost = ParseInt(Cell(row, ColSoftCost), 0);
			hardCost = ParseInt(Cell(row, ColHardCost), 0);
			engeryCost = ParseInt(Cell(row, ColEnergyCost), 0);
			minLevel = ParseInt(Cell(row, ColMinLevel), 0);
			requiredVar = Cell(row, ColVarName);
			requiredVarMin = ParseInt(Cell(row, ColVarMin), 1);
		}

		/// <summary>
		/// Reads a row of brand_storefront.csv: an entrance to a brand's web page ("Link") or wardrobe ("Wardrobe").
		/// </summary>
		public static gtEntranceData FromStorefrontRow(List<string> row)
		{
			gtEntranceData data = new gtEntranceData();
			data.locationId = Cell(row, ColStoreLocationId);
			data.markerName = Cell(row, ColStoreMarker);
			data.targetLocation = Cell(row, ColStoreTarget);
			data.buttonText = Cell(row, ColStoreButtonText);
			data.androidLink = Cell(row, ColStoreAndroidLink);
			data.wardrobeLink = Cell(row, ColStoreWardrobeLink);
			data.minLevel = ParseInt(Cell(row, ColStoreMinLevel), 0);
			return data;
		}

		/// <summary>
		/// True for a storefront entrance (web link or wardrobe) rather than a way to another location.
		/// </summary>
		public bool isStorefront
		{
			get { return targetLocation == "Link" || targetLocation == "Wardrobe"; }
		}

		/// <summary>
		/// The entrance's variable requirement is met (or it has none).
		/// </summary>
		public bool isNotVarLocked
		{
			get
			{
				if (string.IsNullOrEmpty(requiredVar))
				{
					return true;
				}
				gtVariableTable table = GetVariableTable();
				return table != null && table.GetValue(requiredVar) >= requiredVarMin;
			}
		}

		/// <summary>
		/// The player's level is below the entrance's minimum level.
		/// </summary>
		public bool isLevelLocked
		{
			get
			{
				if (minLevel <= 0)
				{
					return false;
				}
				int level = 1;
				if (gtPlayer.Instance != null && gtPlayer.Instance.Data != null)
				{
					level = gtPlayer.Instance.Data.CurrentLevel;
				}
				return level < minLevel;
			}
		}

		/// <summary>
		/// Locked: the player may not use it yet, by level or by variable.
		/// </summary>
		public bool isLocked
		{
			get { return isLevelLocked || !isNotVarLocked; }
		}

		/// <summary>
		/// Available: it leads somewhere, a storefront or a location that is in the build, and it is not level locked.
		/// </summary>
		public bool isAvailable
		{
			get
			{
				if (string.IsNullOrEmpty(targetLocation) || isLevelLocked)
				{
					return false;
				}
				if (isStorefront)
				{
					return true;
				}
				gtSceneManager sceneManager = gtSceneManager.Instance;
				if (sceneManager == null || sceneManager.scenesInBuildLookup == null)
				{
					return true;
				}
				return sceneManager.scenesInBuildLookup.ContainsKey(targetLocation);
			}
		}

		public gtEntranceData MakeCopy()
		{
			return (gtEntranceData)MemberwiseClone();
		}

		public override string ToString()
		{
			return string.Format("[gtEntranceData {0}/{1} -> {2}]", locationId, markerName, targetLocation);
		}

		private static gtVariableTable GetVariableTable()
		{
			if (gtGameManager.Instance == null)
			{
				return null;
			}
			return gtGameManager.Instance.GetGtComponent<gtVariableTable>();
		}

		public static EntranceButtonTypes ParseButtonType(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return EntranceButtonTypes.DEFAULT;
			}
			try
			{
				return (EntranceButtonTypes)Enum.Parse(typeof(EntranceButtonTypes), value.Trim().Replace(' ', '_'), true);
			}
			catch (ArgumentException)
			{
				gtLogger.LogWarning("gtEntranceData", "Unknown entrance button type: " + value);
				return EntranceButtonTypes.DEFAULT;
			}
		}

		internal static string Cell(List<string> row, int index)
		{
			if (row == null || index < 0 || index >= row.Count || row[index] == null)
			{
				return string.Empty;
			}
			return row[index].Trim();
		}

		internal static int ParseInt(string value, int defaultValue)
		{
			int result;
			return int.TryParse(value, out result) ? result : defaultValue;
		}
	}
}
