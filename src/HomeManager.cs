/*
 * Loads player and NPC home definitions from two CSV assets, answers ownership and lookup queries
 * against them, and keeps party cooldown start times in a save file. OnAwake fills the three home
 * lists. Start then restores or creates the save data and subscribes to the save event. Party
 * cooldowns are keyed by a home's first location id, so any of its location ids reaches the same
 * entry. Ownership is read from the VariableTable, where a home's owned variable must equal 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Utilities;

public class HomeManager : gtComponent
{
	protected override void OnAwake()
	{
		this.playerHomeDatas = new List<HomeManager.PlayerHomeData>();
		this.romanticHomeDatas = new List<HomeManager.NPCHomeData>();
		this.professionalHomeDatas = new List<HomeManager.NPCHomeData>();
		// The CSVs are parsed here so the lists are filled before Start or any query runs.
		this.ParsePlayerHomesCSV();
		this.ParseNPCHomesCSV();
	}

	private void Start()
	{
		SaveGameManager component = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = (Dictionary<string, object>)component.GetSaveData(this.fileName);
		if (loadedData != null)
		{
			if (!this.LoadSavedData(loadedData))
			{
				this.SetupSaveData();
			}
		}
		else
		{
			this.SetupSaveData();
		}
		// Subscribing only after saveData exists means the first save event can finalize it.
		component.OnGameSaveHighestTriggered += this.OnSaveTriggered;
	}

	public void StartPartyCooldown(string locationId, uint timeToStartCooldown)
	{
		// While time is syncing with the server, the call is ignored and no start time is
		// recorded.
		if (GameManager.Instance.SyncingTimeWithServer)
		{
			return;
		}
		HomeManager.PlayerHomeData playerHomeData = this.GetPlayerHomeData(locationId);
		if (playerHomeData != null && playerHomeData.LocationIds.Count > 0)
		{
			// The stored value is a start time that is later compared with
			// gtTime.SecondsSince1970, so it is a seconds timestamp.
			this.partyCooldowns[playerHomeData.LocationIds[0]] = timeToStartCooldown;
			this.saveData.UpdateInSave("partyCooldowns", this.partyCooldowns, false);
		}
		else
		{
			gtCrittercism.LogHandledException(string.Format("Tried to start a party cooldown on a location that is not a home. Id: {0}", locationId));
		}
	}

	public void EndPartyCooldown(string locationId)
	{
		HomeManager.PlayerHomeData playerHomeData = this.GetPlayerHomeData(locationId);
		if (playerHomeData != null && playerHomeData.LocationIds.Count > 0)
		{
			// A start time of 0 makes the elapsed time equal to the whole current timestamp, so
			// GetPartyCooldownRemaining returns a large negative number.
			this.partyCooldowns[playerHomeData.LocationIds[0]] = 0U;
			this.saveData.UpdateInSave("partyCooldowns", this.partyCooldowns, false);
		}
		else
		{
			gtCrittercism.LogHandledException(string.Format("Tried to end a party cooldown on a location that is not a home. Id: {0}", locationId));
		}
	}

	/// <summary>
	/// Returns the seconds left, or -1 when the location is not a home or has never had a cooldown
	/// recorded. The result turns negative once the cooldown has passed.
	/// </summary>
	public int GetPartyCooldownRemaining(string locationId)
	{
		HomeManager.PlayerHomeData playerHomeData = this.GetPlayerHomeData(locationId);
		if (playerHomeData != null && playerHomeData.LocationIds.Count > 0)
		{
			if (this.partyCooldowns.ContainsKey(playerHomeData.LocationIds[0]))
			{
				if (GameManager.Instance.SyncingTimeWithServer)
				{
					// During time sync the full cooldown is reported, because the current time
					// can't be relied on.
					return playerHomeData.PartyCooldown;
				}
				// For example, with PartyCooldown 3600, a start of 1000 and a current time of
				// 1600, the elapsed time is 600 and the result is 3000. The arithmetic is done in
				// long to keep the unsigned subtraction from wrapping.
				return (int)((long)playerHomeData.PartyCooldown - (long)((ulong)gtTime.SecondsSince1970(false) - (ulong)this.partyCooldowns[playerHomeData.LocationIds[0]]));
			}
		}
		else
		{
			gtLogger.LogError("Homes", "Tried to get a party cooldown on a location that is not a home. Id: {0}", new object[]
			{
				locationId
			});
		}
		return -1;
	}

	/// <summary>
	/// Both bounds are inclusive and the first row in CSV order wins, so overlapping ranges resolve
	/// to the earlier row. For example, with rows [0,49] and [50,100], a fame of 50 gives the
	/// second row. Returns an empty string when no range matches.
	/// </summary>
	public string GetHomeLocationId(bool romantic, double fameValue)
	{
		if (romantic)
		{
			for (int i = 0; i < this.romanticHomeDatas.Count; i++)
			{
				if (fameValue >= this.romanticHomeDatas[i].minFame && fameValue <= this.romanticHomeDatas[i].maxFame)
				{
					return this.romanticHomeDatas[i].sceneId;
				}
			}
		}
		else
		{
			for (int j = 0; j < this.professionalHomeDatas.Count; j++)
			{
				if (fameValue >= this.professionalHomeDatas[j].minFame && fameValue <= this.professionalHomeDatas[j].maxFame)
				{
					return this.professionalHomeDatas[j].sceneId;
				}
			}
		}
		return string.Empty;
	}

	public void GoToNpcHomeScene(NPC npc, gtLocationData locationData)
	{
		VariableTable component = GameManager.Instance.GetGtComponent<VariableTable>();
		// These variables are set before the transition so the destination scene can read which
		// NPC's home it is.
		component.SetString("npc_home", npc.UniqueId);
		component.SetString("npc_firstname", npc.FirstName);
		GameManager.Instance.GetGtComponent<SceneManager>().StartSceneTransition(locationData, string.Empty);
	}

	/// <summary>
	/// The first home that lists the id decides the result. A location that is not a home returns
	/// false.
	/// </summary>
	public bool PlayerOwnsHome(string locationId)
	{
		for (int i = 0; i < this.playerHomeDatas.Count; i++)
		{
			HomeManager.PlayerHomeData playerHomeData = this.playerHomeDatas[i];
			for (int j = 0; j < playerHomeData.LocationIds.Count; j++)
			{
				if (locationId == playerHomeData.LocationIds[j])
				{
					VariableTable component = GameManager.Instance.GetGtComponent<VariableTable>();
					return component.GetValue(playerHomeData.OwnedVariable) == 1;
				}
			}
		}
		return false;
	}

	public bool SceneIsNPCHome(string sceneId)
	{
		// Only the romantic list is searched, so professional NPC home scenes return false.
		for (int i = 0; i < this.romanticHomeDatas.Count; i++)
		{
			if (this.romanticHomeDatas[i].sceneId == sceneId)
			{
				return true;
			}
		}
		return false;
	}

	public int GetNumOwnedHomes()
	{
		// The count starts at 1, so the result is always at least one. Each owned home is added
		// once, however many location ids it lists.
		int ownedCount = 1;
		VariableTable component = GameManager.Instance.GetGtComponent<VariableTable>();
		for (int i = 0; i < this.playerHomeDatas.Count; i++)
		{
			HomeManager.PlayerHomeData playerHomeData = this.playerHomeDatas[i];
			for (int j = 0; j < playerHomeData.LocationIds.Count; j++)
			{
				if (component.GetValue(playerHomeData.OwnedVariable) == 1)
				{
					ownedCount++;
					break;
				}
			}
		}
		return ownedCount;
	}

	public bool IsOwnableHome(string locationId)
	{
		for (int i = 0; i < this.playerHomeDatas.Count; i++)
		{
			HomeManager.PlayerHomeData playerHomeData = this.playerHomeDatas[i];
			for (int j = 0; j < playerHomeData.LocationIds.Count; j++)
			{
				if (locationId == playerHomeData.LocationIds[j])
				{
					return true;
				}
			}
		}
		return false;
	}

	public HomeManager.PlayerHomeData GetPlayerHomeData(string locationId)
	{
		for (int i = 0; i < this.playerHomeDatas.Count; i++)
		{
			for (int j = 0; j < this.playerHomeDatas[i].LocationIds.Count; j++)
			{
				if (this.playerHomeDatas[i].LocationIds[j] == locationId)
				{
					return this.playerHomeDatas[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A host gets the host project name. A guest gets the guest project name with hostId appended,
	/// and only when hostId is given. Every path that doesn't produce a name falls through to the
	/// log call and returns an empty string.
	/// </summary>
	public string GetProjectNameForHome(string locationId, bool host, string hostId = "")
	{
		if (string.IsNullOrEmpty(locationId))
		{
			gtLogger.LogError("Homes", "Tried to get a project name for a home with a blank location id.", new object[0]);
			return string.Empty;
		}
		HomeManager.PlayerHomeData playerHomeData = this.GetPlayerHomeData(locationId);
		if (playerHomeData != null)
		{
			ProjectManager component = GameManager.Instance.GetGtComponent<ProjectManager>();
			if (host)
			{
				gtProjectManager.gtProjectDefinition projectDefinition = component.GetProjectDefinition(playerHomeData.HostProjectDefId);
				if (projectDefinition != null)
				{
					return projectDefinition.ProjectName;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(hostId))
				{
					gtProjectManager.gtProjectDefinition projectDefinition2 = component.GetProjectDefinition(playerHomeData.GuestProjectDefId);
					if (projectDefinition2 != null)
					{
						return projectDefinition2.ProjectName + hostId;
					}
				}
			}
		}
		gtCrittercism.LogHandledException(string.Format("No player home data found for location id: {0}", locationId));
		return string.Empty;
	}

	private void ParsePlayerHomesCSV()
	{
		// A copy from the asset bundle, looked up by the serialized asset's name, is preferred.
		// The serialized asset is used when none loads.
		TextAsset textAsset = gtAssetBundleManager.LoadFile<TextAsset>(this.playerHomeCSV.name);
		if (!textAsset)
		{
			textAsset = this.playerHomeCSV;
		}
		List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(textAsset);
		// Row 0 is the header. Rows whose first cell begins with '#' are skipped.
		for (int i = 1; i < csvData.Count; i++)
		{
			List<string> row = csvData[i];
			if (row.Count <= 0 || row[0].Length <= 0 || row[0][0] != '#')
			{
				// Column layout: 0 is the owned variable, 1-6 are location ids, and 7 is
				// can_host_party. Columns 8-16 are party settings, read only when the home can
				// host.
				int column = 0;
				HomeManager.PlayerHomeData playerHomeData = new HomeManager.PlayerHomeData();
				playerHomeData.OwnedVariable = this.GetCsvCell(csvData[i], column++);
				// The column advances even for blank ids, so later columns keep fixed positions.
				// Six is the same count as MAX_LOCATION_IDS.
				for (int j = 0; j < 6; j++)
				{
					string locationId = this.GetCsvCell(row, column);
					if (!string.IsNullOrEmpty(locationId))
					{
						playerHomeData.LocationIds.Add(locationId);
					}
					column++;
				}
				if (column < row.Count)
				{
					if (row[column] != null)
					{
						// The comparison is case-insensitive: "TRUE" is accepted, and any other
						// text gives false.
						playerHomeData.CanHostParty = (row[column].ToLower() == "true");
					}
					else
					{
						gtLogger.LogError("HomeManager", string.Format("can_host_party value on line {0} was null.", i));
					}
					column++;
				}
				if (playerHomeData.CanHostParty)
				{
					// Each party column is read only if the row is long enough, so a short row
					// keeps the field defaults.
					if (column < row.Count)
					{
						// On a failed parse, int.TryParse sets the output to 0, so MinLevel
						// becomes 0 rather than its default of 1. The same goes for the other int
						// columns below.
						if (!int.TryParse(row[column], out playerHomeData.MinLevel))
						{
							// The reported line i counts the header as 0.
							gtLogger.LogError("HomeManager", string.Format("min_level value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!string.IsNullOrEmpty(row[column]))
						{
							playerHomeData.ActivePartyVar = row[column];
						}
						else
						{
							gtLogger.LogError("HomeManager", string.Format("active_party_var value on line {0} was empty or null.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!int.TryParse(row[column], out playerHomeData.MinGuests))
						{
							gtLogger.LogError("HomeManager", string.Format("min_guests value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!int.TryParse(row[column], out playerHomeData.MaxGuests))
						{
							gtLogger.LogError("HomeManager", string.Format("max_guests value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!int.TryParse(row[column], out playerHomeData.FiveStarGuests))
						{
							gtLogger.LogError("HomeManager", string.Format("five_star_guests value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!int.TryParse(row[column], out playerHomeData.PartyCooldown))
						{
							gtLogger.LogError("HomeManager", string.Format("party_cooldown value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!string.IsNullOrEmpty(row[column]))
						{
							playerHomeData.HostProjectDefId = row[column];
						}
						else
						{
							gtLogger.LogError("HomeManager", string.Format("host_proj_def value on line {0} was empty or null.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!string.IsNullOrEmpty(row[column]))
						{
							playerHomeData.GuestProjectDefId = row[column];
						}
						else
						{
							gtLogger.LogError("HomeManager", string.Format("guest_proj_def value on line {0} was empty or null.", i));
						}
						column++;
					}
					if (column < row.Count)
					{
						if (!int.TryParse(row[column], out playerHomeData.CostPerMinToSkip))
						{
							gtLogger.LogError("HomeManager", string.Format("skip_cost_per_min value on line {0} failed to convert to an int.", i));
						}
						column++;
					}
				}
				this.playerHomeDatas.Add(playerHomeData);
			}
		}
	}

	private void ParseNPCHomesCSV()
	{
		TextAsset textAsset = gtAssetBundleManager.LoadFile<TextAsset>(this.npcHomeCSV.name);
		if (!textAsset)
		{
			textAsset = this.npcHomeCSV;
		}
		List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(textAsset);
		// Unlike the player CSV, every row after the header is kept here. There is no '#'
		// skipping.
		for (int i = 1; i < csvData.Count; i++)
		{
			string sceneId = this.GetCsvCell(csvData[i], 0);
			// Only the exact text "romantic" selects the romantic list. Anything else, including
			// blank, is treated as professional.
			bool isRomantic = this.GetCsvCell(csvData[i], 1) == "romantic";
			double minFame = 0.0;
			// A fame value that can't be parsed becomes 0.0, because double.TryParse sets the
			// output to 0 on failure.
			double.TryParse(this.GetCsvCell(csvData[i], 2), out minFame);
			double maxFame = 0.0;
			double.TryParse(this.GetCsvCell(csvData[i], 3), out maxFame);
			HomeManager.NPCHomeData homeData = new HomeManager.NPCHomeData(sceneId, minFame, maxFame);
			if (isRomantic)
			{
				this.romanticHomeDatas.Add(homeData);
			}
			else
			{
				this.professionalHomeDatas.Add(homeData);
			}
		}
	}

	/// <summary>
	/// Out-of-range indexes read as empty, so short rows behave like rows with blank trailing
	/// cells.
	/// </summary>
	private string GetCsvCell(List<string> csvLine, int index)
	{
		if (index < csvLine.Count)
		{
			return csvLine[index];
		}
		return string.Empty;
	}

	private void SetupSaveData()
	{
		this.saveData = new SaveFile(new SaveMetaData(this.fileName, 1));
		// The cooldown dictionary is registered under the same key that StartPartyCooldown and
		// EndPartyCooldown update.
		this.saveData.AddToSave("partyCooldowns", this.partyCooldowns);
	}

	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Data without a META entry is not restored; Start then sets up a new save file.
		if (loadedData.ContainsKey("META"))
		{
			// The metadata is built fresh at version 1 rather than read from the loaded data.
			this.saveData = new SaveFile(new SaveMetaData(this.fileName, 1), loadedData);
			// A missing or malformed partyCooldowns entry leaves the dictionary empty, yet still
			// counts as a successful load.
			if (loadedData.ContainsKey("partyCooldowns") && loadedData["partyCooldowns"] is Dictionary<string, object>)
			{
				Dictionary<string, object> savedCooldowns = loadedData["partyCooldowns"] as Dictionary<string, object>;
				if (savedCooldowns != null)
				{
					foreach (KeyValuePair<string, object> keyValuePair in savedCooldowns)
					{
						uint value = 0U;
						try
						{
							value = Convert.ToUInt32(keyValuePair.Value);
						}
						catch (Exception)
						{
							gtCrittercism.LogHandledException(string.Format("Party cooldown timestamp with id {0} could not be converted to uint", keyValuePair.Key));
						}
						// An entry that fails to convert is still stored, with a start time of 0.
						this.partyCooldowns[keyValuePair.Key] = value;
					}
				}
			}
			return true;
		}
		return false;
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (this.saveData != null)
		{
			// Dirty is read before DoFinalize and passed on to RegisterSaveData with the bucket.
			bool dirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize())
			{
				SaveGameManager component = GameManager.Instance.GetGtComponent<SaveGameManager>();
				component.RegisterSaveData(this.saveData, bucket, dirty);
				return true;
			}
		}
		// Reached when Start has not run yet or finalizing fails. Returning false reports that
		// nothing was registered.
		gtLogger.LogWarning("Homes", "Failed to finalize save data. Must not have loaded or set up save data yet.");
		return false;
	}

	private const int MAX_LOCATION_IDS = 6;

	private List<HomeManager.PlayerHomeData> playerHomeDatas;

	private List<HomeManager.NPCHomeData> romanticHomeDatas;

	private List<HomeManager.NPCHomeData> professionalHomeDatas;

	private const string PartyCooldownsKey = "partyCooldowns";

	/// <summary>
	/// Maps a home's first location id to its cooldown start time in seconds. 0 means the cooldown
	/// was ended.
	/// </summary>
	private Dictionary<string, uint> partyCooldowns = new Dictionary<string, uint>();

	private SaveFile saveData;

	[SerializeField]
	private TextAsset playerHomeCSV;

	[SerializeField]
	private TextAsset npcHomeCSV;

	/// <summary>
	/// Used both as the key for GetSaveData and as the name in the save metadata.
	/// </summary>
	private string fileName = "HomeManager";

	public class PlayerHomeData
	{
		public bool CanHostParty;

		public int MinGuests;

		public int MaxGuests;

		public int FiveStarGuests;

		/// <summary>
		/// In seconds, since it is compared against a difference of SecondsSince1970 values.
		/// </summary>
		public int PartyCooldown;

		public int CostPerMinToSkip;

		public string OwnedVariable = string.Empty;

		public List<string> LocationIds = new List<string>();

		/// <summary>
		/// The default of 1 stays when the home can't host a party or the column is missing.
		/// </summary>
		public int MinLevel = 1;

		public string ActivePartyVar = string.Empty;

		public string HostProjectDefId = string.Empty;

		public string GuestProjectDefId = string.Empty;
	}

	public class NPCHomeData
	{
		public NPCHomeData(string sceneId, double minFame, double maxFame)
		{
			this.sceneId = sceneId;
			this.minFame = minFame;
			this.maxFame = maxFame;
		}

		/// <summary>
		/// Together with maxFame this forms an inclusive range that GetHomeLocationId tests fame
		/// against.
		/// </summary>
		public double minFame;

		public double maxFame;

		public string sceneId = string.Empty;
	}
}
