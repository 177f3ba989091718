/*
 * Extends the base reward manager to apply collected rewards to game systems, turn spawned rewards
 * into on-screen objects, and persist pending rewards. GenerateReward decides how many objects a
 * drop becomes. OnTriggered applies a reward's type and value when it is collected. Persistence
 * needs OnPostLoadInit to run first: it fetches the save manager and hooks OnSaveTriggered, which
 * copies displayedRewards and delayedRewards into saveData. Saved rewards are restored on the
 * first scene change that finds data while saveData is still unset, and restored displayed rewards
 * come back as delayed rewards rather than as on-screen objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.GameSystems;

public class RewardManager : gtRewardManager
{
	/// <summary>
	/// Prefab cloned once for each promo event reward object in GenerateReward.
	/// </summary>
	public RewardObject eventRewardObject;
	public TextHalo textHaloPrefab;
	
	private SaveGameManager saveGameManager;
	
	/// <summary>
	/// Written into new save metadata. Saves from version 2 on carry extra data for each reward;
	/// older saves are read with extra data left empty.
	/// </summary>
	private const int currentSaveVersion = 2;
	private const string fileName = "RewardManager";
	private const string displayedRewardsKey = "displayedRewards";
	private const string delayedRewardsKey = "delayedRewards";
	
	/// <summary>
	/// Field names used both when writing entries in UpdateSaveData and when reading them in
	/// LoadSavedData, so renaming one breaks loading of existing saves.
	/// </summary>
	private const string rewardTypeKey = "rewardType";
	private const string rewardValueKey = "rewardValue";
	private const string rewardExtraDataKey = "rewardExtraData";
	
	private const string spawnPosXKey = "spawnPositionX";
	private const string spawnPosYKey = "spawnPositionY";
	private const string spawnNameKey = "spawnName";
	private const string spawnAmountKey = "spawnAmount";
	
	/// <summary>
	/// Stays null until SetupSaveData or LoadSavedData runs. While it is null, a save only logs a
	/// warning and returns false.
	/// </summary>
	private SaveFile saveData;
	
	/// <summary>
	/// Applies a collected reward by its type string. Named types go to their own systems. Any
	/// other type falls to the default case: for example, "gems" with value 5 adds 5 to the
	/// player's value stored under "gems".
	/// </summary>
	public void OnTriggered(string rewardType, int value, string extraData)
	{
		ProjectManager projectManager = GameManager.Instance.GetGtComponent<ProjectManager>();
		Player player = GameManager.Instance.GetGtComponent<Player>();
		
		switch(rewardType)
		{
			case "energy":
				if(player != null)
				{
					player.Data.GainEnergy(value, false);
				}
				else
				{
					gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player.");
				}
				break;
			case "energy_max":
				if(player != null)
				{
					// The true flag is the only difference from the plain energy case.
					player.Data.GainEnergy(value, true);
				}
				else
				{
					gtLogger.LogError("game", "Player instance not found! Can't apply energy rewards of non-existant player.");
				}
				break;
			case "project":
				// Progress is applied before the active project is read, and that project's costar
				// gains as many relationship points as the progress added.
				projectManager.ProgressActiveProject(value);
				
				gtProjectManager.ProjectInstance pInst = projectManager.CurrentActiveProject;
				if(pInst != null && !string.IsNullOrEmpty(pInst.CostarNpcId))
				{
					NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
					NPC costar = npcMan.GetNPCByUniqueId(pInst.CostarNpcId);
					if(costar != null)
					{
						costar.IncrementRelationshipPoints(value);
					}
					else
					{
						gtCrittercism.LogHandledException("RewardManager.OnTriggered - project - costar was null.");
					}
				}
				break;
			case "date":
				projectManager.ProgressActiveProject(value);
				gtProjectManager.ProjectInstance dpInst = projectManager.CurrentActiveProject;
				if(dpInst != null)
				{
					if(!string.IsNullOrEmpty(dpInst.DateNpcId))
					{
						NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
						NPC costar = npcMan.GetNPCByUniqueId(dpInst.DateNpcId);
						if(costar != null)
						{
							costar.IncrementRelationshipPoints(value);
						}
						else
						{
							gtCrittercism.LogHandledException("RewardManager.OnTriggered - date - costar was null.");
						}
					}
					else
					{
						gtCrittercism.LogHandledException("RewardManager.OnTriggered - date - pInst.CostarNpcId was empty or null.");
					}
				}
				break;
			case "promoEvent":
				PromoManager pm = GameManager.Instance.GetGtComponent<PromoManager>();
				if(pm)
				{
					pm.RewardActiveEventPromoProgress(value);
				}
				break;
			case "npcdate":
			// Both types add relationship points to the active project's date NPC. Unlike "date",
			// they make no project progress and ignore a missing NPC without logging.
			case "npcprof":
				gtProjectManager.ProjectInstance curProject = projectManager.CurrentActiveProject;
				if(curProject != null)
				{
					NPCManager npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
					NPC costar = npcMan.GetNPCByUniqueId(curProject.DateNpcId);
					if(costar != null)
					{
						costar.IncrementRelationshipPoints(value);
					}
				}
				break;
			case "giftbox":
				// Extra data is the identifier passed to UnlockGiftbox. An empty value skips the
				// unlock without any log.
				if(!string.IsNullOrEmpty(extraData))
				{
					GachaManager gm = GameManager.Instance.GetGtComponent<GachaManager>();
					if(gm != null)
					{
						gm.UnlockGiftbox(extraData);
					}
				}
				break;
            case "kred":
				GroupManager groupMan = GameManager.Instance.GetGtComponent<GroupManager>();
				// The group xp call reports back through a callback. The unlock and level-up
				// checks run only in that callback, and only when it reports NoError; the level-up
				// check uses the member's group xp read at that point.
				groupMan.IncreaseGroupXp(value, (gtSocialGroup group, gtGroupManager.GroupServerError serverError) => {
					if (serverError.ErrorCode == gtGroupManager.GroupServerErrorCode.NoError)
					{
						groupMan.CheckForUnlockedItems();

						SocialGroupMember member = groupMan.GetSelfMember();
						if (member != null)
						{
							groupMan.CheckForGroupLevelUp(member.groupXp);
						}
					}
					else
					{
						gtLogger.LogError("groups", "RewardManager - failed to increase player's group xp via a drop: " + serverError.ErrorCode.ToString());
					}
				});
				break;
			default:
				if(player != null)
				{
					player.Data.IncrementValue(rewardType, value);
				}
				else
				{
					gtLogger.LogError("game", "Player instance not found! Can't increment costs of non-existant player.");
				}
				break;
		}
	}
	
	/// <summary>
	/// Sums the values of displayed "project" rewards whose extra data equals partyId. For example,
	/// three such rewards worth 1 each give 3. Returns 0 when the list is null or has no match.
	/// </summary>
	public int GetUncollectedProjectRewardProgress(string partyId)
	{
		int progress = 0;
		
		if(displayedRewards != null)
		{
			foreach(gtRewardObject ro in displayedRewards)
			{
				if(ro.RewardType == "project" &&
				   ro.ExtraData  == partyId)
				{
					progress += ro.Value;
				}
			}
		}
		
		return progress;
	}
	
	/// <summary>
	/// With no saved data, a fresh save file is built here. Existing data is left for
	/// OnPostSceneChange to load. The save hook is added in both cases.
	/// </summary>
	public override void OnPostLoadInit ()
	{
		base.OnPostLoadInit ();
		
		saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
		Dictionary<string, object> loadedData = (Dictionary<string, object>)saveGameManager.GetSaveData(fileName);
		if(loadedData == null)
		{
			SetupSaveData();
		}
		
		saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
	}
	
	public override void OnPostSceneChange (gtLocationData sceneData)
	{
		base.OnPostSceneChange (sceneData);
		
		// saveGameManager is set in OnPostLoadInit, so that must run first. The null check on
		// saveData means data is loaded at most once, and never after SetupSaveData has run.
		Dictionary<string, object> loadedData = (Dictionary<string, object>)saveGameManager.GetSaveData(fileName);
		if(loadedData != null)
		{
			if(saveData == null)
			{
				LoadSavedData(loadedData);
			}
		}
	}
	
	/// <summary>
	/// Turns one reward into on-screen objects. A zero amount is dropped with a warning.
	/// </summary>
	public override void GenerateReward(Vector2 position, int rewardType, int amount, string extraData = "", bool cleanup = true)
	{
		if(amount == 0)
		{
			gtLogger.LogWarning("managers", "Generating a reward with an amount of 0! Returning.");
			return;
		}
		
		if(rewardType == gtHelpers.Hash("promoEvent"))
		{
			// When the screen is full, the oldest displayed reward is triggered once to make room
			// before any new objects are added.
			if(displayedRewards.Count >= maximumRewardsOnScreen)
			{
				displayedRewards[0].Trigger();
			}
			int amtToSpawn = amount;
			int amtPerEvent = 1;
			// Large drops become a single object: an amount of 25 gives one object worth 25, while
			// an amount of 5 gives five objects worth 1 each.
			if(amtToSpawn >= 20)
			{
				amtPerEvent = amtToSpawn;
				amtToSpawn = 1;
			}
			
			// Server might be sending back more than one individual event 
			// reward so we need to spawn an event reward for each.
			for(int i = 0; i < amtToSpawn; ++i)
			{
				RewardObject rewardObj = UnityEngine.Object.Instantiate<RewardObject>(eventRewardObject);
				RewardObject ro = rewardObj.GetComponent<RewardObject>();
				
				PromoManager promoManager = GameManager.Instance.GetGtComponent<PromoManager>();
				if(promoManager)
				{
					Promo promo = promoManager.GetActiveEventPromo();
					if(promo != null && !string.IsNullOrEmpty(promo.EventCurrencyIcon))
					{
						// If there is an event currency icon, let's change sprite to
						// that instead of the one by default for stamps.
						CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
						Sprite sprite = null;
						string iconKey = promo.EventCurrencyIcon;
						// The 2x icon is tried first on high-resolution screens, with the plain
						// key as the fallback if the 2x icon is not cached.
						if(gtScreen.Use2xAssets())
						{
							sprite = iconCache.GetIconFromCache(iconKey + "_2x", true);
						}
						if(sprite == null)
						{
							sprite = iconCache.GetIconFromCache(iconKey, true);
						}
						
						ro.iconImage.sprite = sprite;
						ro.iconImage.SetNativeSize();
					}
				}
				
				SetUpRewardObject(ro, position, amtPerEvent, "promoEvent" , string.Empty);
			}
		}
		else if(rewardType == gtHelpers.Hash("project") || 
				rewardType == gtHelpers.Hash("date") || 
				rewardType == gtHelpers.Hash("giftbox"))
		{
			// Project xp and Date drop are different rewardtype events but still 
			// need to be generated one by one by amount.
			for(int i = 0; i < amount; i++)
			{
				// Each unit becomes its own object of value 1 and keeps the extra data, such as
				// the party id that GetUncollectedProjectRewardProgress matches on.
				base.GenerateReward(position, rewardType, 1, extraData,cleanup);
			}
		}
		else if(rewardType == gtHelpers.Hash("gems") || 
				rewardType == gtHelpers.Hash("droplets"))
		{
			// An amount of 20 or more is spawned as a single reward object.
			if(amount >= 20)
			{
				// Uses the same threshold of 20 as promo events. Extra data is not passed on for
				// these types.
				base.GenerateReward(position, rewardType, amount,"",cleanup);
			}
			else // Spawn them as single RewardObject.
			{
				for(int i = 0; i < amount; i++)
				{
					base.GenerateReward(position, rewardType, 1, "",cleanup);
				}
			}
		}
		else
		{
			// All the other reward types.
			base.GenerateReward(position, rewardType, amount, "",cleanup);
		}
	}
	
	protected override void OnRewardTriggered (gtRewardObject reward)
	{
		base.OnRewardTriggered (reward);
	}
	
	/// <summary>
	/// Registers the live reward lists under their keys. UpdateSaveData later replaces them with
	/// lists of plain dictionaries.
	/// </summary>
	private void SetupSaveData()
	{
		saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion));
		saveData.AddToSave(displayedRewardsKey, displayedRewards);
		saveData.AddToSave(delayedRewardsKey, delayedRewards);
	}
	
	private bool LoadSavedData(Dictionary<string, object> loadedData)
	{
		// Data whose META entry has no version is treated as version 1.
		int loadedVersion = 1;
		
		object metaDataReturn = null;
		if(loadedData.TryGetValue("META", out metaDataReturn))
		{
			Dictionary<string, object> metaData = metaDataReturn as Dictionary<string, object>;
			if(metaData.ContainsKey ("Version"))
			{
				loadedVersion = Convert.ToInt32(metaData["Version"]);
			}
		}
		
		// Without META nothing is restored and false is returned. OnPostSceneChange ignores this
		// return value.
		if(loadedData.ContainsKey("META"))
		{
			saveData = new SaveFile(new SaveMetaData(fileName, currentSaveVersion), loadedData);
			
			foreach(object o in (IEnumerable)loadedData[displayedRewardsKey])
			{
				Dictionary<string, object> savedReward = o as Dictionary<string, object>;
				if(savedReward != null)
				{
					int value = Convert.ToInt32(savedReward[rewardValueKey]);
					string type = (string)savedReward[rewardTypeKey];
					string extraData = string.Empty;
					if(loadedVersion >= 2)
					{
						if(savedReward.ContainsKey(rewardExtraDataKey))
						{
							extraData = (string)savedReward[rewardExtraDataKey];
						}
					}
					// Displayed rewards are queued again as delayed rewards at the origin rather
					// than recreated as objects.
					AddDelayedReward(new Vector2(0.0f,0.0f), type, value, extraData);
				}
			}
			
			foreach(object o in (IEnumerable)loadedData[delayedRewardsKey])
			{
				Dictionary<string, object> savedData = o as Dictionary<string, object>;
				if(savedData != null)
				{
					DelayedRewardData drd = new DelayedRewardData();
					drd.toSpawnName = (string)savedData[spawnNameKey];
					drd.toSpawnAmount = Convert.ToInt32(savedData[spawnAmountKey]);
					Vector2 position = new Vector2(Convert.ToInt32(savedData[spawnPosXKey]),Convert.ToInt32(savedData[spawnPosYKey]));
					drd.toSpawnPosition = position;
					string extra = string.Empty;
					if(loadedVersion >= 2)
					{
						if(savedData.ContainsKey (rewardExtraDataKey))
						{
							extra = (string)savedData[rewardExtraDataKey];
						}
					}
					drd.extraData = extra;
					
					delayedRewards.Add(drd);
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Rebuilds both lists as plain dictionaries on every save, so saveData matches the current
	/// lists. Does nothing before saveData exists.
	/// </summary>
	private void UpdateSaveData()
	{
		if(saveData != null)
		{
			List<Dictionary<string,object>> rewards = new List<Dictionary<string,object>>();
			foreach(gtRewardObject reward in displayedRewards)
			{
				Dictionary<string,object> thisReward = new Dictionary<string,object>();
				thisReward[rewardTypeKey] = reward.RewardType;
				thisReward[rewardValueKey] = reward.Value;
				thisReward[rewardExtraDataKey] = reward.ExtraData;
				rewards.Add (thisReward);
			}
			saveData.UpdateInSave(displayedRewardsKey, rewards, false);
			
			List<Dictionary<string,object>> delayedRewardsList = new List<Dictionary<string,object>>();
			foreach(gtRewardManager.DelayedRewardData drd in delayedRewards)
			{
				Dictionary<string,object> thisDelayedReward = new Dictionary<string,object>();
				thisDelayedReward[spawnNameKey] = drd.toSpawnName;
				thisDelayedReward[spawnPosXKey] = drd.toSpawnPosition.x;
				thisDelayedReward[spawnPosYKey] = drd.toSpawnPosition.y;
				thisDelayedReward[spawnAmountKey] = drd.toSpawnAmount;
				thisDelayedReward[rewardExtraDataKey] = drd.extraData;
				delayedRewardsList.Add (thisDelayedReward);
			}
			saveData.UpdateInSave(delayedRewardsKey, delayedRewardsList, false);
		}
	}
	
	/// <summary>
	/// Runs on the save manager's highest save event. Dirty is read before DoFinalize, so the flag
	/// passed to RegisterSaveData reflects the state before finalizing.
	/// </summary>
	private bool OnSaveTriggered(string bucket)
	{
		this.UpdateSaveData();
		
		if(saveData != null)
		{
			bool wasDirty = saveData.Dirty;
			if(saveData.DoFinalize())
			{
				GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, wasDirty);
				return true;
			}
		}
		
		gtLogger.LogWarning(fileName, "Failed to finalize save data!");
		
		return false;
	}
}
