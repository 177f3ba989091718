using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using pellaNo.Web;

using MiniJSON;

namespace pellaNo.Manager
{
	/// <summary>
	/// A sister game linked by a crossover: the app groups both games share (where each game leaves its player id
	/// for the other), and the other game's web service (which hands out the variables its player has set for
	/// crossovers).
	/// On this desktop an app group is a file in the data folder (app_groups/&lt;group&gt;.txt, one key=value a line).
	/// </summary>
	public class gtCrossGameData
	{
		/// <summary>The other game's service answers GET {OtherGameUrl}xover_get/{player id} with a JSON object of its vars.</summary>
		public const string Endpoint_GetVars = "xover_get";
		public const string NoPlayerId = "0";

		public delegate void GetAllVarsCallback(int gameId, bool success);

		private readonly int gameId;
		private readonly string appGroupNameSolbetix;
		private readonly string appGroupNameZenmetor;
		private readonly string thisGamePlayerIdAppGroupKey;
		private readonly string otherGameUrl;
		private readonly string otherGamePlayerIdAppGroupKey;
		private readonly Dictionary<string, string> vars = new Dictionary<string, string>();

		/// <summary>The deeplink and store page arguments go unused: nothing opens the other game.</summary>
		public gtCrossGameData(int gameId, string appGroupNameSolbetix, string appGroupNameZenmetor, string thisGamePlayerIdAppGroupKey, string otherGameUrl, string otherGamePlayerIdAppGroupKey, string otherGameDeeplinkUrl, string otherGameDeeplinkUrlRemoteConst, string otherGameStoreUrl, string otherGameStoreUrlRemoteConst)
		{
			this.gameId = gameId;
			this.appGroupNameSolbetix = appGroupNameSolbetix;
			this.appGroupNameZenmetor = appGroupNameZenmetor;
			this.thisGamePlayerIdAppGroupKey = thisGamePlayerIdAppGroupKey;
			this.otherGameUrl = otherGameUrl;
			this.otherGamePlayerIdAppGroupKey = otherGamePlayerIdAppGroupKey;
		}

		/// <summary>
		/// The other game's player id, as it left it in a shared app group; "0" when it left none.
		/// </summary>
		public string OtherPlayerId
		{
			get
			{
				string id = ReadAppGroup(appGroupNameSolbetix, otherGamePlayerIdAppGroupKey);
				if (string.IsNullOrEmpty(id))
				{
					id = ReadAppGroup(appGroupNameZenmetor, otherGamePlayerIdAppGroupKey);
				}
				return string.IsNullOrEmpty(id) ? NoPlayerId : id;
			}
		}

		/// <summary>
		/// Leaves this game's player id in both app groups, for the other game.
		/// </summary>
		public void SavePlayerIdToSharedData(string playerId)
		{
			WriteAppGroup(appGroupNameSolbetix, thisGamePlayerIdAppGroupKey, playerId);
			WriteAppGroup(appGroupNameZenmetor, thisGamePlayerIdAppGroupKey, playerId);
		}

		/// <summary>
		/// A variable the other game's player has set; null when unknown.
		/// </summary>
		public string GetVar(string var)
		{
			string value;
			return vars.TryGetValue(var, out value) ? value : null;
		}

		/// <summary>
		/// Fetches the variables of the other game's player from its service; the callback says whether that worked.
		/// </summary>
		public void GetAllVars(GetAllVarsCallback callback)
		{
			string otherId = OtherPlayerId;
			if (otherId == NoPlayerId || string.IsNullOrEmpty(otherGameUrl))
			{
				if (callback != null)
				{
					callback(gameId, false);
				}
				return;
			}

			gtRequest request = gtRequest.GetRequestGameObject("crossover_get_vars");
			request.Init(-1, false);
			string url = otherGameUrl + (otherGameUrl.EndsWith("/") ? string.Empty : "/") + Endpoint_GetVars + "/" + WWW.EscapeURL(otherId);
			if (request.SetUrl(url) != gtErrorCode.Success)
			{
				if (callback != null)
				{
					callback(gameId, false);
				}
				return;
			}
			request.Method = gtRequest.RequestMethod.Get;
			request.CallOnComplete = (gtResponse response) =>
			{
				bool success = response.StatusCode == 200 && ReadVars(response.ResponseString);
				if (!success)
				{
					gtLogger.LogWarning("crossover", "Getting the vars of game {0} failed: {1} {2}", gameId, response.StatusCode, response.GetStatusString());
				}
				if (callback != null)
				{
					callback(gameId, success);
				}
			};
			if (request.Send() != gtErrorCode.Success && callback != null)
			{
				callback(gameId, false);
			}
		}

		private bool ReadVars(string json)
		{
			Dictionary<string, object> answer = Json.Deserialize(json) as Dictionary<string, object>;
			if (answer == null)
			{
				return false;
			}
			object nested;
			if (answer.TryGetValue("vars", out nested) && nested is Dictionary<string, object>)
			{
				answer = (Dictionary<string, object>)nested;
			}
			foreach (KeyValuePair<string, object> pair in answer)
			{
				vars[pair.Key] = pair.Value != null ? Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture) : null;
			}
			return true;
		}

		private static string AppGroupPath(string group)
		{
			return Path.Combine(Path.Combine(Application.persistentDataPath, "app_groups"), group + ".txt");
		}

		private static Dictionary<string, string> LoadAppGroup(string group)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(group))
			{
				return values;
			}
			string path = AppGroupPath(group);
			if (!File.Exists(path))
			{
				return values;
			}
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
				{
					values[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			}
			return values;
		}

		private static string ReadAppGroup(string group, string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}
			string value;
			return LoadAppGroup(group).TryGetValue(key, out value) ? value : null;
		}

		private static void WriteAppGroup(string group, string key, string value)
		{
			if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key))
			{
				return;
			}
			Dictionary<string, string> values = LoadAppGroup(group);
			values[key] = value ?? string.Empty;
			try
			{
				string path = AppGroupPath(group);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				List<string> lines = new List<string>();
				foreach (KeyValuePair<string, string> pair in values)
				{
					lines.Add(pair.Key + "=" + pair.Value.Replace("\n", " "));
				}
				File.WriteAllLines(path, lines.ToArray(), Encoding.UTF8);
			}
			catch (IOException e)
			{
				gtLogger.LogWarning("crossover", "Could not write app group {0}: {1}", group, e.Message);
			}
		}
	}
}
