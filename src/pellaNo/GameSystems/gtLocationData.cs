using System;
using System.Collections.Generic;

namespace pellaNo.Objects
{
	/// <summary>
	/// A location of the game: a row of locations.csv with the entrances (entrances.csv) and brand storefronts
	/// (brand_storefront.csv) placed in it, grouped by the navigation marker that shows them. The scene manager keeps
	/// one per location; the pathing fields (parent, distance) are filled by the scene manager's goal search.
	/// </summary>
	public class gtLocationData
	{
		public enum PartyPeopleVisibility { Visible, Hidden, ProjectOnly }

		// Columns of locations.csv (the first row holds headers):
		// id, scene_name, asset_file, user_facing_name, label, transition_text, is_ui_screen, is_social,
		// task_category, sound_category, max_fame, party_people
		public const int ColId = 0;
		public const int ColSceneName = 1;
		public const int ColAssetFile = 2;
		public const int ColUserFacingName = 3;
		public const int ColLabel = 4;
		public const int ColTransitionText = 5;
		public const int ColIsUIScreen = 6;
		public const int ColIsSocial = 7;
		public const int ColTaskCategory = 8;
		public const int ColSoundCategory = 9;
		public const int ColMaxFame = 10;
		public const int ColPartyPeople = 11;

		/// <summary>Normally the brand name pluralized in all caps, with underscores for spaces.</summary>
		public string UniqueId = string.Empty;
		public string SceneName = string.Empty;
		/// <summary>The scene that is loaded for this location.</summary>
		public string assetFileName = string.Empty;
		public string UserFacingSceneName = string.Empty;
		/// <summary>The text of an entrance button that leads here (may hold {variables}).</summary>
		public string label = string.Empty;
		/// <summary>The text card shown while travelling here with a text transition.</summary>
		public string text = string.Empty;
		public bool isUIScreen;
		public bool isSocial;
		public string taskCatagory = string.Empty;
		public string soundCatagory = string.Empty;
		/// <summary>The most fame a random contact met here may have (0: no limit).</summary>
		public long maxFame;
		public PartyPeopleVisibility partyPeopleVisibility = PartyPeopleVisibility.Visible;
		/// <summary>Set by the game when the player travels here for a project.</summary>
		public string ProjectName = string.Empty;

		/// <summary>Entrances of this location by the name of the marker that shows them.</summary>
		public Dictionary<string, List<gtEntranceData>> LocationMarkersList = new Dictionary<string, List<gtEntranceData>>();
		/// <summary>Unique ids of the locations that an entrance of this one leads to.</summary>
		public List<string> Adjacent = new List<string>();

		// Pathing toward a goal (breadth-first search over Adjacent).
		public string parent;
		public int distance = int.MaxValue;

		/// <summary>
		/// A scene screen that is not in the table (Customization, Selfie, Feed): its id and scene are the asset name.
		/// </summary>
		public gtLocationData(string uniqueId, string assetFileName)
			: this(uniqueId, assetFileName, uniqueId, true)
		{
		}

		/// <summary>
		/// A location that is not in the table (player select, air travel, ...).
		/// </summary>
		public gtLocationData(string uniqueId, string assetFileName, string userFacingName, bool isUIScreen)
		{
			UniqueId = uniqueId ?? string.Empty;
			SceneName = UniqueId;
			this.assetFileName = assetFileName ?? string.Empty;
			UserFacingSceneName = userFacingName ?? string.Empty;
			label = UserFacingSceneName;
			this.isUIScreen = isUIScreen;
		}

		/// <summary>
		/// Reads a row of locations.csv, and takes the entrances and storefronts of that location from the whole
		/// entrances and brand storefront tables (their first rows are headers). Throws on a row without an id.
		/// </summary>
		public gtLocationData(List<string> locationRow, List<List<string>> entranceList, List<List<string>> storefrontList)
		{
			UniqueId = gtEntranceData.Cell(locationRow, ColId);
			if (string.IsNullOrEmpty(UniqueId))
			{
				throw new ArgumentException("Location row without an id");
			}
			SceneName = gtEntranceData.Cell(locationRow, ColSceneName);
			if (string.IsNullOrEmpty(SceneName))
			{
				SceneName = UniqueId;
			}
			assetFileName = gtEntranceData.Cell(locationRow, ColAssetFile);
			if (string.IsNullOrEmpty(assetFileName))
			{
				assetFileName = SceneName;
			}
			UserFacingSceneName = gtEntranceData.Cell(locationRow, ColUserFacingName);
			label = gtEntranceData.Cell(locationRow, ColLabel);
			if (string.IsNullOrEmpty(label))
			{
				label = UserFacingSceneName;
			}
			text = gtEntranceData.Cell(locationRow, ColTransitionText);
			isUIScreen = ParseBool(gtEntranceData.Cell(locationRow, ColIsUIScreen));
			isSocial = ParseBool(gtEntranceData.Cell(locationRow, ColIsSocial));
			taskCatagory = gtEntranceData.Cell(locationRow, ColTaskCategory);
			soundCatagory = gtEntranceData.Cell(locationRow, ColSoundCategory);
			long fame;
			maxFame = long.TryParse(gtEntranceData.Cell(locationRow, ColMaxFame), out fame) ? fame : 0;
			partyPeopleVisibility = ParseVisibility(gtEntranceData.Cell(locationRow, ColPartyPeople));

			if (entranceList != null)
			{
				for (int i = 1; i < entranceList.Count; i++)
				{
					if (gtEntranceData.Cell(entranceList[i], gtEntranceData.ColLocationId) == UniqueId)
					{
						AddEntrance(new gtEntranceData(entranceList[i]));
					}
				}
			}
			if (storefrontList != null)
			{
				for (int i = 1; i < storefrontList.Count; i++)
				{
					if (gtEntranceData.Cell(storefrontList[i], gtEntranceData.ColStoreLocationId) == UniqueId)
					{
						AddEntrance(gtEntranceData.FromStorefrontRow(storefrontList[i]));
					}
				}
			}
		}

		/// <summary>
		/// Places an entrance on its marker, and records its target as adjacent.
		/// </summary>
		public void AddEntrance(gtEntranceData entrance)
		{
			if (entrance == null)
			{
				return;
			}
			List<gtEntranceData> onMarker;
			if (!LocationMarkersList.TryGetValue(entrance.markerName, out onMarker))
			{
				onMarker = new List<gtEntranceData>();
				LocationMarkersList.Add(entrance.markerName, onMarker);
			}
			onMarker.Add(entrance);

			if (!entrance.isStorefront && !string.IsNullOrEmpty(entrance.targetLocation) && !Adjacent.Contains(entrance.targetLocation))
			{
				Adjacent.Add(entrance.targetLocation);
			}
		}

		public override string ToString()
		{
			return string.Format("[gtLocationData {0} ({1})]", UniqueId, assetFileName);
		}

		private static bool ParseBool(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			value = value.Trim().ToLowerInvariant();
			return value == "1" || value == "true" || value == "yes" || value == "y" || value == "x";
		}

		private static PartyPeopleVisibility ParseVisibility(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return PartyPeopleVisibility.Visible;
			}
			try
			{
				return (PartyPeopleVisibility)Enum.Parse(typeof(PartyPeopleVisibility), value.Trim().Replace(" ", string.Empty), true);
			}
			catch (ArgumentException)
			{
				return PartyPeopleVisibility.Visible;
			}
		}
	}
}
