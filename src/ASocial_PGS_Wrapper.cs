using Zenmetor.Plugins.ASocial;
using System;
using UnityEngine;

/// <summary>
/// Play Games variant of the social wrapper. Signed-in status needs both the plugin's own flag and
/// a connection callback having fired.
/// </summary>
public class ASocial_PGS_Wrapper : ASocial_Wrapper
{
	/// <summary>
	/// The first call only initializes and does not start a sign-in; a second call is needed once
	/// initialized and not yet signed in.
	/// </summary>
	public override void SignIn()
	{
		if (!mHasInitialized)
		{
			Initialize();
		}
		else if (!IsSignedIn())
		{
			PlayGameServices.SignIn();
		}
	}

	public override bool IsSignedIn()
	{
		// mIsConnected is set only by the connection callbacks below, so this stays false until
		// the plugin reports a connection.
		return PlayGameServices.IsSignedIn && mIsConnected;
	}

	protected override void Initialize()
	{
		if (!mHasInitialized)
		{
			// Handlers are attached before Init so that a connection event raised during startup
			// is not missed.
			AddCallbacks();
			PlayGameServices.Init(false, true, 1);
			mSocialPlatformName = "Google Play";
			mMarketPrefix = "gc_G:gpgs_";
			// Set last so that a repeat call after this point does nothing and handlers are never
			// attached twice.
			mHasInitialized = true;
		}
	}

	protected override void AddCallbacks()
	{
		PlayGameServices.onConnectedToPGSHandler += OnConnectedToPGS;
		PlayGameServices.onDisconnectedFromPGSHandler += OnDisconnectedFromPGS;
		PlayGameServices.onConnectionToPGSFailed += OnConnectionToPGSFailed;
		PlayGameServices.onLeaderboardScoresRetrievalCompleteHandler += OnLeaderboardScoresRetrieval;
		PlayGameServices.onLeaderboardScoresRetrievalCompleteNoDataHandler += OnLeaderboardScoresNoData;
		PlayGameServices.onLeaderboardScoresRetrievalFailedHandler += OnLeaderboardScoresFailed;
		base.AddCallbacks();
	}

	protected override void RemoveCallbacks()
	{
		// The disconnect handler is not detached here, so it stays subscribed after this runs.
		PlayGameServices.onConnectedToPGSHandler -= OnConnectedToPGS;
		PlayGameServices.onConnectionToPGSFailed -= OnConnectionToPGSFailed;
		PlayGameServices.onLeaderboardScoresRetrievalCompleteHandler -= OnLeaderboardScoresRetrieval;
		PlayGameServices.onLeaderboardScoresRetrievalCompleteNoDataHandler -= OnLeaderboardScoresNoData;
		PlayGameServices.onLeaderboardScoresRetrievalFailedHandler -= OnLeaderboardScoresFailed;
		base.RemoveCallbacks();
	}

	public override void ShowAchievements()
	{
		if (IsSignedIn())
		{
			PlayGameServices.ShowAchievements();
		}
	}

	public override void UpdateAchievementProgress(string achievementId, float achievementProgress)
	{
		PlayGameServices.UpdateProgress(achievementId, achievementProgress);
	}

	public override void UnlockAchievement(string achievementId)
	{
		PlayGameServices.UnlockAchievement(achievementId);
	}

	public override float GetAchievementProgress(string achievementId)
	{
		return PlayGameServices.GetAchievementProgress(achievementId);
	}

	public override void ShowLeaderboards()
	{
		if (IsSignedIn())
		{
			PlayGameServices.ShowLeaderboards();
		}
	}

	public override void UpdateLeaderboard(string leaderboardId, long score)
	{
		if (IsSignedIn())
		{
			PlayGameServices.SubmitScore(leaderboardId, score);
		}
	}

	public override Sprite GetIconSprite()
	{
		if (IsSignedIn())
		{
			return Resources.Load<Sprite>("XPlatform/GPGS_Controller_Green");
		}
		return Resources.Load<Sprite>("XPlatform/GPGS_Controller_White");
	}

	public override string GetUserIdentifier()
	{
		// The player id is refreshed from the plugin on every call, before the base returns it.
		mPlayerId = PlayGameServices.GetPlayerID();
		if (ACS_Wrapper.Instance != null)
		{
			// The stored id is the market prefix joined to the raw player id.
			ACS_Wrapper.Instance.SetUserData("gpgsId", mMarketPrefix + mPlayerId);
		}
		return base.GetUserIdentifier();
	}

	public override void TryUpdatePlayerName()
	{
		if (!string.IsNullOrEmpty(PlayGameServices.GetDisplayName()))
		{
			string displayName = PlayGameServices.GetDisplayName();
			// Keeps only the first word of the display name, so "Ann Lee" becomes "Ann"; a name
			// with no space is kept whole.
			int spaceIndex = displayName.IndexOf(" ");
			if (spaceIndex >= 0 && spaceIndex < displayName.Length)
			{
				displayName = displayName.Substring(0, spaceIndex);
			}
			mPlayerName = displayName;
		}
		else
		{
			mPlayerName = string.Empty;
		}
	}

	private void OnConnectedToPGS(object sender, EventArgs args)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.onConnectedToPGS()");
		TryUpdatePlayerName();
		// The name is read before the connected flag is set; the flag is set before listeners and
		// buttons run, so they see IsSignedIn as true.
		mIsConnected = true;
		HandleOnMarketLoginSuccess();
		RefreshSocialButtons();
		UpdateAchievements();
	}

	private void OnDisconnectedFromPGS(object sender, EventArgs args)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.OnDisconnectedFromPGS()");
		TryUpdatePlayerName();
		mIsConnected = false;
		HandleOnMarketLogout();
		RefreshSocialButtons();
	}

	private void OnConnectionToPGSFailed(object sender, EventArgs args)
	{
		gtLogger.Log("SEM", "ASocial_Wrapper.onConnectionToPGSFailed()");
		TryUpdatePlayerName();
		mIsConnected = false;
		// Null arguments pass a null message on to the failure listeners.
		HandleOnMarketLoginFailed((args != null) ? args.ToString() : null);
		RefreshSocialButtons();
	}

	private void OnLeaderboardScoresRetrieval(object sender, RetrievedLeaderboardScoresArgs args)
	{
		gtLogger.Log("SEM: ASocial_Wrapper.onLeaderboardScoresRetrieval()");
	}

	private void OnLeaderboardScoresNoData(object sender, RetrievedLeaderboardScoresArgs args)
	{
		gtLogger.Log("SEM: ASocial_Wrapper.onLeaderboardScoresNoData()");
	}

	private void OnLeaderboardScoresFailed(object sender, EventArgs args)
	{
		gtLogger.Log("SEM: ASocial_Wrapper.onLeaderboardScoresFailed()");
	}
}
