/*
 * Persists each hunt's next-available time in a versioned save file keyed "sceneId;targetName".
 * After the base post-load init, OnPostLoadInit builds the save file from loaded data, drops
 * expired entries and subscribes to the save event. SetupHuntPeck hands each HuntPeck its parsed
 * data and a callback, and the callback writes changes back into the save dictionary. The virtual
 * create, parse, update and remove methods define which fields are stored, so a subclass can
 * extend them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;

public class HuntPeckManager : gtHuntPeckManager
{
	public override void OnPostLoadInit()
	{
		base.OnPostLoadInit();
		SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		this.SetupSaveData(saveGameManager.GetSaveData(this.MetaKey) as Dictionary<string, object>);
		saveGameManager.OnGameSaveHighestTriggered += this.OnSaveTriggered;
	}

	protected override void SetupHuntPeck(gtHuntPeck gtHuntPeck, gtHuntPeckDef def)
	{
		HuntPeck huntPeck = gtHuntPeck as HuntPeck;
		if (huntPeck != null)
		{
			// The hunt receives a freshly parsed HuntSaveData and reports changes through
			// OnHuntSaveDataUpdated.
			huntPeck.Initialize(def, this.GetHuntSaveData(this.GetHuntKey(def)), new HuntPeckManager.HuntSaveDataUpdated(this.OnHuntSaveDataUpdated));
		}
	}

	protected virtual HuntSaveData CreateHuntSaveData()
	{
		return new HuntSaveData();
	}

	protected virtual void UpdateHuntSaveData(Dictionary<string, object> savedHunt, HuntSaveData huntSaveData)
	{
		savedHunt["next_available"] = huntSaveData.NextAvailable;
	}

	protected virtual void ParseHuntSaveData(Dictionary<string, object> savedHunt, HuntSaveData huntSaveData)
	{
		huntSaveData.NextAvailable = Convert.ToInt32(savedHunt["next_available"]);
	}

	protected virtual bool CanRemoveHuntSaveData(HuntSaveData huntSaveData)
	{
		// The comparison is done in long to compare the signed int with the unsigned timestamp.
		// For example, NextAvailable 1000 at time 1200 is removable.
		return (long)huntSaveData.NextAvailable <= (long)((ulong)gtTime.SecondsSince1970(false));
	}

	private string GetHuntKey(gtHuntPeckDef def)
	{
		return string.Format("{0};{1}", def.SceneId, def.TargetName);
	}

	private bool OnSaveTriggered(string bucket)
	{
		if (this.saveData != null)
		{
			bool dirty = this.saveData.Dirty;
			if (this.saveData.DoFinalize())
			{
				SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
				saveGameManager.RegisterSaveData(this.saveData, bucket, dirty);
				return true;
			}
		}
		gtLogger.LogWarning("HuntPeckManager", "Failed to finalize save data!");
		return false;
	}

	private void SetupSaveData(Dictionary<string, object> loadedData)
	{
		Dictionary<string, object> huntData = new Dictionary<string, object>();
		if (loadedData != null && loadedData.ContainsKey("META"))
		{
			SaveMetaData saveMetaData = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			// Data of any other version, or data missing the hunt entry, is discarded and the file
			// starts with an empty hunt dictionary.
			if (saveMetaData.Version == 1 && loadedData.ContainsKey(this.HuntJsonKey))
			{
				huntData = (loadedData[this.HuntJsonKey] as Dictionary<string, object>);
			}
		}
		this.saveData = new SaveFile(new SaveMetaData(this.MetaKey, 1));
		this.saveData.AddToSave(this.HuntJsonKey, huntData);
		this.PruneSaveData();
	}

	private void PruneSaveData()
	{
		Dictionary<string, object> huntData = this.saveData.GetFromSave(this.HuntJsonKey) as Dictionary<string, object>;
		List<string> keysToRemove = new List<string>();
		// Keys are collected first and removed afterwards, because changing a Dictionary while
		// enumerating it throws.
		foreach (KeyValuePair<string, object> keyValuePair in huntData)
		{
			if (this.CanRemoveHuntSaveData(this.GetHuntSaveData(keyValuePair.Key)))
			{
				keysToRemove.Add(keyValuePair.Key);
			}
		}
		for (int i = 0; i < keysToRemove.Count; i++)
		{
			huntData.Remove(keysToRemove[i]);
		}
	}

	private void OnHuntSaveDataUpdated(gtHuntPeckDef def, HuntSaveData huntSaveData)
	{
		this.UpdateSaveData(this.GetHuntKey(def), huntSaveData);
	}

	private void UpdateSaveData(string huntKey, HuntSaveData huntSaveData)
	{
		Dictionary<string, object> huntData = this.saveData.GetFromSave(this.HuntJsonKey) as Dictionary<string, object>;
		// A hunt seen for the first time gets an empty entry, which UpdateHuntSaveData then fills.
		if (!huntData.ContainsKey(huntKey))
		{
			huntData.Add(huntKey, new Dictionary<string, object>());
		}
		this.UpdateHuntSaveData(huntData[huntKey] as Dictionary<string, object>, huntSaveData);
	}

	private HuntSaveData GetHuntSaveData(string huntKey)
	{
		Dictionary<string, object> huntData = this.saveData.GetFromSave(this.HuntJsonKey) as Dictionary<string, object>;
		// A new object is returned on each call. A hunt with no entry keeps the defaults, and a
		// NextAvailable of 0 always counts as expired.
		HuntSaveData huntSaveData = this.CreateHuntSaveData();
		if (huntData.ContainsKey(huntKey))
		{
			this.ParseHuntSaveData(huntData[huntKey] as Dictionary<string, object>, huntSaveData);
		}
		return huntSaveData;
	}

	private const int currentSaveVersion = 1;

	private Dictionary<string, HuntSaveData> huntSaveDatas;

	private SaveFile saveData;

	public delegate void HuntSaveDataUpdated(gtHuntPeckDef def, HuntSaveData saveData);
}
