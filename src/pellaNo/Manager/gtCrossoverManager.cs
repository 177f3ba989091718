/*
 * Links this game with other games for crossover, keeping one gtCrossGameData per game id and
 * sharing the local player id and variables with them. Work starts on the first scene change to a
 * scene other than "PlayerSelect": crossovers are registered first, then the player id is saved
 * into each game's shared data, then each game's variables are requested. Every public entry point
 * first checks the remote constant "crossover_enabled" and does nothing when it is disabled.
 * HasReceivedVars turns true once any game reports a successful variable fetch.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using pellaNo.Web;
using pellaNo.Objects;

namespace pellaNo.Manager
{
	public class gtCrossoverManager : gtComponent
	{
		private const string Endpoint_SetVar				   = "xover_set";
		private const string Endpoint_SetMultipleVars		   = "xover_set_multiple";
		private const string RemoteConst_CrossoverEnabled      = "crossover_enabled";

		/// <summary>
		/// Keyed by game id; it stays empty unless a subclass adds entries in AddAllCrossovers.
		/// </summary>
		protected Dictionary<int, gtCrossGameData> crossGameData;
		protected bool initialized;
		protected bool receivedVars;

		public gtCrossoverManager() : base()
		{
			crossGameData = new Dictionary<int, gtCrossGameData>();
			initialized = false;
			receivedVars = false;
		}

		public override void OnPostLoadInit()
		{
			base.OnPostLoadInit();
		}

		public override void OnPostSceneChange(gtLocationData sceneData)
		{
			base.OnPostSceneChange(sceneData);

			// The flag is set even when Initialize returns early because crossover is disabled, so
			// later scene changes never retry it.
			if (sceneData.SceneName != "PlayerSelect" && !initialized)
			{
				Initialize();
				initialized = true;
			}
		}

		public void Initialize()
		{
			if(IsDisabled())
				return;

			// This must run before the two loops below, because they only visit games already in
			// crossGameData.
			AddAllCrossovers();
			SavePlayerIdToSharedData();
			GetAllVars();

		}

		public void AddCrossover(int gameId, string AppGroupNameSolbetix, string AppGroupNameZenmetor, string ThisGamePlayerIdAppGroupKey, string OtherGameUrl, string OtherGamePlayerIdAppGroupKey, string OtherGameDeeplinkUrl, string OtherGameDeeplinkUrlRemoteConst, string OtherGameStoreUrl, string OtherGameStoreUrlRemoteConst)
		{
			if (IsDisabled ())
				return;

			// Dictionary.Add throws ArgumentException if the same gameId is registered twice.
			crossGameData.Add(gameId, new gtCrossGameData(gameId, AppGroupNameSolbetix, AppGroupNameZenmetor, ThisGamePlayerIdAppGroupKey, OtherGameUrl, OtherGamePlayerIdAppGroupKey, OtherGameDeeplinkUrl, OtherGameDeeplinkUrlRemoteConst, OtherGameStoreUrl, OtherGameStoreUrlRemoteConst));
		}

		public  void SavePlayerIdToSharedData()
		{
			if (IsDisabled ())
				return;

			// With no stored "player_id", nothing is shared and a warning is logged.
			string playerID = PlayerPrefs.GetString("player_id");

			if(string.IsNullOrEmpty(playerID))
			{
				gtLogger.LogWarning("crossover", "No player ID set!");
				return;
			}

			foreach(KeyValuePair<int, gtCrossGameData> kvp in crossGameData)
			{
				kvp.Value.SavePlayerIdToSharedData(playerID);
			}
		}

		public void GetAllVars()
		{
			if(IsDisabled())
				return;

			foreach(KeyValuePair<int, gtCrossGameData> kvp in crossGameData)
			{
				// Each game reports back through GetAllVarsCb with its own id and a success flag.
				kvp.Value.GetAllVars(GetAllVarsCb);
			}
		}

		public void SetVar(string var, string value)
		{
			if(IsDisabled())
				return;

			string playerID = PlayerPrefs.GetString("player_id");

			if(string.IsNullOrEmpty(playerID))
				return;

			gtRequest request = gtRequest.GetRequestGameObject("crossover_set_var");
			request.Init(-1, true);
			// For example, var "level" with value "5" posts to /xover_set/{playerID}/level/5.
			request.SetEndpoint(String.Format("/{0}/{1}/{2}/{3}", Endpoint_SetVar, playerID, var, value));
			request.Method  = gtRequest.RequestMethod.Post;
			request.CallOnComplete += SetVarCb;

			// Failure is reported in two places: here from the send status, and in SetVarCb from
			// the response code.
			gtResponseStatus statusCode = request.Send();
			if(statusCode != gtResponseStatus.OK)
			{
				gtLogger.LogError("crossover", "Crossover Set Var failed");
			}
		}

		public String GetCrossoverVar(int gameId, string var)
		{
			if(IsDisabled())
				return null;

			if(!crossGameData.ContainsKey(gameId))
			{
				gtLogger.LogWarningOnce("crossover", String.Format("GetVar failed - game {0} does not exist", gameId));
				return null;
			}

			gtCrossGameData game = crossGameData[gameId];
			if(game == null)
			{
				gtLogger.LogError("crossover", String.Format("GetVar failed - game {0} does not exist", gameId));
				return null;
			}

			return game.GetVar(var);
		}

		public bool HasReceivedVars()
		{
			return receivedVars;
		}

		/// <summary>
		/// Crossover counts as disabled when the NetworkManager or its remote constants are
		/// unavailable, or when "crossover_enabled" reads 0.
		/// </summary>
		public bool IsDisabled()
		{
			NetworkManager networkManager = gtGameManager.Instance.GetGtComponent<NetworkManager>();
			if (networkManager != null && networkManager.RemoteConstantManager != null)
				return networkManager.RemoteConstantManager.Get<int>(RemoteConst_CrossoverEnabled) == 0;

			return true;

		}

		protected virtual void AddAllCrossovers()
		{
		}

		protected virtual void GetAllVarsCb(int gameId, bool success)
		{
			// A single successful game is enough, and a later failure does not reset the flag.
			if(success)
				receivedVars = true;

		}

		private void SetVarCb(gtResponse response)
		{
			if(response.StatusCode != 200)
			{
				gtLogger.LogError("crossover", String.Format("SetVar failed with status code {0}:{1}", response.StatusCode, response.GetStatusString()));
			}
		}
	}
}
