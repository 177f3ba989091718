using System;
using System.Collections.Generic;
using pellaNo.GameSystems;
using pellaNo.Manager;
using UnityEngine;

/// <summary>
/// Adds level-up popup events and the popup-driven level advance on top of the shared player data.
/// </summary>
public class PlayerData : gtPlayerData
{
	public delegate void LevelUpPrePopup();
	/// <summary>
	/// Both events start with an empty handler, so they can be invoked without a null check.
	/// </summary>
	public event LevelUpPrePopup OnLevelPrePopup = () => {};

	public delegate void LevelUpPostPopup(List<LevelReward> levelUpRewards);
	public event LevelUpPostPopup OnLevelPostPopup = (List<LevelReward> a) => {};

	public PlayerData(TextAsset levelUpTable) : base(levelUpTable)
	{

	}
	/// <summary> Queries whether we're levelling up and invokes the popup if we are. </summary>
	/// <para>Returns the result of showing the level up popup, or false if no popup was shown.</para>
	public override bool LevelUpCheck(bool ignorePopup = false)
	{
		bool didLevelUp = false;
		bool doneWithPopup = false;
		//Are we currently levelling up?
		PlayerLevelData OldData = this.CurrentLevelData;
		if (OldData != null && GetValue("xp") >= (float)OldData.XpCutoff)
		{
			// An open popup blocks a second one; a re-check from OnLevelUpPopup passes ignorePopup
			// to skip this guard.
			if (UnityEngine.Object.FindObjectOfType<LevelupPopup>()!=null && !ignorePopup)
			{
				return false;
			}

			bool isUIInScene = GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen != null;

			bool isPromoInProgress = GameManager.Instance.GetGtComponent<PromoManager>().IsOfferLaunching();

			// An open UI screen or a launching promo postpones the level-up, with no content
			// download either.
			if (isUIInScene || isPromoInProgress)
			{
				return false;
			}
			
			PlayerLevelData data = this.NextLevelData;
			// At the last level there is no next entry, so no popup shows and level content is
			// fetched instead.
			if (data != null)
			{
				PopupManager POPUPS = GameManager.Instance.GetGtComponent<PopupManager>();
				if (POPUPS)
				{
					didLevelUp = true;
					doneWithPopup = POPUPS.PopupLevelup(data, OnLevelUpPopup, OnLevelPrePopup);
				}
			}
		}
		// Content for the current level is fetched only when no popup was requested.
		if(!didLevelUp)
		{
			CrossoverManager crossover = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<CrossoverManager>();
			if (crossover != null && OldData != null)
			{
				crossover.SetVar("level", OldData.Level.ToString());
			}
			pellaNo.Manager.gtGameManager.Instance.DownloadLevelBundles();
			pellaNo.Manager.gtGameManager.Instance.PrepareImmediateVideosForLevelup();
			pellaNo.Manager.gtGameManager.Instance.DownloadLevelVideos();
		}
		return doneWithPopup;
	}

	/** Called by the LevelUp popup when it completes.
	  */
	protected void OnLevelUpPopup(LevelupPopup popup)
	{
		PlayerLevelData OldData = this.CurrentLevelData;
		// Repeats the XP test, since the level is advanced only here, after the popup completes.
		if (OldData != null && GetValue("xp") >= (float)OldData.XpCutoff)
		{
			//Set the actual new level
			SetCurrentLevel(CurrentLevel+1);
			// Read after SetCurrentLevel, so the rewards belong to the new level.
			PlayerLevelData NewData = this.CurrentLevelData;
			if (NewData != null)
			{
				//Run any pickups
				OnLevelPostPopup(NewData.Rewards);
			}


			//-- Log analytics event
			Dictionary<string, object> analyticsData = new Dictionary<string, object>();
			AnalyticsManager analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
			analyticsManager.AddPlayerData(analyticsData);
			analyticsManager.LogEvent("LEVEL_UP", "PROG", "LEVEL_UP", null, GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, analyticsData);

			// if the player is in a TS promotion, we need to log a specific event with a custom status
			Promo activeEventPromo = GameManager.Instance.GetGtComponent<PromoManager>().GetActiveEventPromo();
			if (activeEventPromo != null && activeEventPromo.PromoEventType == PromoEventTypes.TierSpender)
			{
				analyticsManager.LogEvent("TS", "PROG", "TS", "LEVEL_UP", GameManager.Instance.GetGtComponent<Player>().Data.CurrentLevel, 0, analyticsData);
			}

			//-- Leave a breadcrumb
			gtCrittercism.LeaveBreadcrumb("Level Up");

			//-- OS backup
			GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false, false);

			// Check again for a further level up, ignoring the popup.
			LevelUpCheck(true);
		}
	}
}
