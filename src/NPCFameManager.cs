using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Handles updating the fame of NPCs
/// </summary>
public class NPCFameManager
{

	private FameManager fameManager;
	private NPCManager npcManager;
	private TextAsset NPCFameFile;
	private NPC rivalNpc;

	private List<float> maxFameGains = new List<float>();
	private List<float> minFameGains = new List<float>();
	private List<float> maxFameTethers = new List<float>();
	private List<float> minFameTethers = new List<float>();
	private float maxfameChange = 10.0f;
	private double rivalNpcFameMultiplier = 0.5;


	public NPCFameManager (FameManager fameManager, NPCManager npcManager , TextAsset NPCFameFile)
	{
		this.fameManager = fameManager;
		this.npcManager = npcManager;
		rivalNpc = this.npcManager.GetNPCByUniqueId ("rival");
		this.NPCFameFile = NPCFameFile;
		LoadNPCFameCSV ();
	}
	
	/// <summary>
	/// Updates the fame of unknown and contact NPCs; NPCs ranked beyond 149 only fluctuate slightly
	/// </summary>
	public void UpdateNPCFame()
	{
		UpdateNPCList (npcManager.Unknown);
		UpdateNPCList (npcManager.Contacts);
	}
	/// <summary>
	/// Adjusts the rivals fame by the given double
	/// </summary>
	/// <param name="playerFameGained">Player fame gained.</param>
	public void AdjustRivalFame(double playerFameGained)
	{
		// The rival gains half the player's gain by default; a negative gain lowers rival fame,
		// clamped to the range 0 to FameCap.
		var newFame = rivalNpc.Fame + (playerFameGained * rivalNpcFameMultiplier);
		if (newFame > fameManager.FameCap)
			newFame = fameManager.FameCap;
		else if (newFame < 0){
			newFame = 0;
		}
		rivalNpc.Fame = newFame;

	}

	/// <summary>
	///   Loads the PlayerFame from NPCFameFile
	/// </summary>
	private void LoadNPCFameCSV ()
	{

		if (NPCFameFile == null) {
			gtLogger.LogError ("NPCFame", "FameManager has no NPC Fame File set in the inspector.");
			return;
		}
		
		TextAsset asset = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(NPCFameFile.name);
		if (asset != null) {
			NPCFameFile = asset;
		}
		
		// Read the data.
		List<List<string>> data = pellaNo.Utilities.gtCSV.GetCSVDataFromTextAsset (NPCFameFile);
		if (data != null) {
			// The last data row is never read by this loop; only rows 0 to 3 fill the tether
			// lists, rows 4 and 5 are handled below.
			for (int i = 0; i < (data.Count - 1); ++i) {
				
				List<string> row = data [i];
				if (row.Count != 5) {	
					gtLogger.LogError ("NPCFame", "NPC Fame File line {0} does not have 5 columns!", i);
					continue;
				}
				// Each of rows 0 to 3 holds a label column plus four coefficients for
				// GetFameValue, so a row skipped for a bad column count leaves its list empty and
				// GetFameValue will then throw on index 0.
				switch (i) {
				case 0:
					AddValuesToList (maxFameGains, row, i, 4);
					break;
				case 1:
					AddValuesToList (minFameGains, row, i, 4);
					break;
				case 2:
					AddValuesToList (maxFameTethers, row, i, 4);
					break;
				case 3:
					AddValuesToList (minFameTethers, row, i, 4);
					break;
					
				}
				
			}
			// Last 2 lines has a percentage column two, we need to handle otherwise we will get a parse error
			if (data.Count != 6) {
				gtLogger.LogError ("NPCFame", "NPC Fame File does not have 6 rows!");
			} else {
				// Rows 4 and 5 carry their value in column 1; rows is post-incremented so the
				// error logged by GetFloatFromString reports the next row number.
				var rows = 4;
				var column = 1;
				var row = data [rows++];
				maxfameChange = GetFloatFromString (row [column], rows, column);
				row = data [rows++];
				// On a failed parse TryParse sets the multiplier to 0, so the rival stops gaining
				// fame until the file is corrected.
				if (!double.TryParse (row [column], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out rivalNpcFameMultiplier)) {
					gtLogger.LogError ("NPCFame", "Unable to parse rival fame multiplier!");
				}
			}
		}

	}
	/// <summary>
	/// Updates the fame of the NPCs in npcList
	/// </summary>
	/// <param name="npcList">Npc list.</param>
	private void UpdateNPCList(List<NPC>npcList)
	{
		foreach (NPC npc in npcList) {
			// This function adjusts NPCs or a player in correspondance to npcs by max/minfme tethers. Since Friendcontact
			// already has a fame value deritave, we need to filter them out. Additionally the rival should have fme 
			// adjusted solely by Player changes since we dont want player fame to randomly fluctuate. 
			if (npc.isFriendContact () || npc == rivalNpc)
				continue;
			// Find Rank in FameLeaderboard of NPC, we only want to modify the fame of NPCs/people as a group instead of 
			// a one to one corrispondance between the fame rank of npcs so we get rank instead of fame
			var npcRank = fameManager.FameLeaderboard.GetNPCRank (npc.UniqueId);
			if (npcRank != -1) {
				// get fame tether values 
				// 0 base fame adjustment
				// if the value adjustment places them beyond the targets limits then tether their min fme to a certain 
				// fme value past the target, ie beyond the watered down player.
				// for npcs do the same thing but tether them if past their limits to the rival
				double newNpcFame = npc.Fame;
				// Ranks 0 to 149 get tethered drift; anything further down only jitters by up to 2
				// either way.
				if (npcRank <= 149) {
					var minFameValue =  GetFameValue (minFameGains, npcRank);
					var maxFameValue = GetFameValue (maxFameGains, npcRank);

					//Random the fame change within the restrictions of the minFameValue and maxFameValue
					var maxRestrictionBaseAdjustment = UnityEngine.Random.Range (minFameValue, maxFameValue); 
					// Add the fame change once we've bound it by the max and min floats, we dont want the rivals fame to
					// erratically change buy fame fluctuation
					newNpcFame = npc.Fame + maxRestrictionBaseAdjustment;

					// We need to check if Npc fame is less than player so it doesnt cap
					if (newNpcFame < fameManager.PlayerFame) {
						// Tether below the player: fame below PlayerFame minus the min tether is
						// raised to that floor, e.g. player 100, tether 20 gives a floor of 80.
						var fameLimit = fameManager.PlayerFame - GetFameValue (minFameTethers, npcRank);
						newNpcFame = (newNpcFame < fameLimit) ? fameLimit : newNpcFame;

					}else if(newNpcFame > fameManager.PlayerFame){
						// Tether above the player: fame is capped at PlayerFame plus the max
						// tether, e.g. player 100, tether 30 caps at 130.
						var fameLimit = fameManager.PlayerFame + GetFameValue(maxFameTethers, npcRank);
						newNpcFame = (newNpcFame < fameLimit) ? newNpcFame : fameLimit;

					}
					// We want some wiggle room for fame so lets randomly adjust the max/minfame change again
					newNpcFame *= UnityEngine.Random.Range(.95f, 1.05f);
					// Only increases are limited by maxfameChange; decreases are not limited here.
					newNpcFame = (newNpcFame - npc.Fame > maxfameChange) ? npc.Fame + maxfameChange : newNpcFame;
				}
				else{
					// Ignore fame restrictions since npc's minorly fluctuate.
					var fameFluctutation = UnityEngine.Random.Range(-2.0f, 2.0f);
					newNpcFame = npc.Fame + fameFluctutation;
				}
				// An out-of-range result is discarded rather than clamped, so the NPC keeps its
				// old fame for this update.
				npc.Fame = (newNpcFame >= 0 && newNpcFame <= fameManager.FameCap) ? newNpcFame: npc.Fame;
			} else {
				gtLogger.LogWarning("NPCFame", "NPC {0} not found in leaderboard!", npc.UniqueId);
			}
		}
	}
	/// <summary>
	/// A helper methods used to calculate the value at ([0] * Rank)^[1] + [2] * rank + [3];
	/// </summary>
	/// <returns>The fame value.</returns>
	/// <param name="fameValues">Fame Values list of the equation above</param>
	/// <param name="rank">Rank in which to calculate the change</param>
	private float GetFameValue(List<float> fameValues, int rank)
	{
		// Worked example with coefficients 0.1, 2, 0.5, 1 at rank 10: (0.1*10)^2 + 0.5*10 + 1 = 7.
		// A negative base with a fractional exponent gives NaN.
		return Mathf.Pow(fameValues[0]* (rank) , fameValues[1]) + (fameValues[2] * (rank)) + fameValues[3];
	}
	/// <summary>
	/// A helper methods to fill accumulate multiple rows/columns of fame values to a singe list
	/// </summary>
	/// <param name="floatList">Float list.</param>
	/// <param name="csvRow">Csv row.</param>
	/// <param name="row">Row.</param>
	/// <param name="columns">Collumns.</param>
	private void AddValuesToList(List<float> floatList, List<string> csvRow , int row , int columns)
	{
		// Reads columns 1 to columns inclusive; column 0 is the row label.
		for (int i = 1; i < (columns +1); i++) {
			floatList.Add (GetFloatFromString (csvRow[i], row, i));
		}
	}
	/// <summary>
	/// Tries to parse floats, logging if it is not a float with the row and column
	/// </summary>
	/// <returns>The float from string.</returns>
	/// <param name="floatString">Float string.</param>
	/// <param name="row">Row.</param>
	/// <param name="column">Collumn.</param>
	private float GetFloatFromString(string floatString, int row, int column)
	{
		// Stays 1.0 only until TryParse runs, which sets 0 on failure, so unparsable cells become
		// 0.
		float value = 1.0f;
		if (!float.TryParse (floatString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) {
			gtLogger.LogError ("NPCFame", "NPC Fame File line {0} column {1} is not a float!", row, column);
		}
		return value;
	}
}
