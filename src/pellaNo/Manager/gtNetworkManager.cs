using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using pellaNo.Objects;
using pellaNo.Web;

using MiniJSON;

namespace pellaNo.Manager
{
	/// <summary>
	/// The game's link to its server: which server requests go to (debug or live, by build type), how long they may
	/// take, the constants the server sets (remote constants, also the kill switches) and the soft update check that
	/// tells which asset bundles, videos and level packs the game should have (kept by Updater).
	/// </summary>
	public class gtNetworkManager : gtStaticComponent<gtNetworkManager>
	{
		public delegate void UpdateCheckCallback(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode);

		/// <summary>
		/// A server: its address ("http://host:port") and the path of the game's endpoints on it.
		/// </summary>
		[Serializable]
		public class ServerInfo
		{
			public string hostServer = string.Empty;
			public string gamePath = string.Empty;
		}

		/// <summary>Endpoint of the soft update check; the app version is appended.</summary>
		public const string Endpoint_UpdateCheck = "/assets/check";

		public ServerInfo debugServer = new ServerInfo();
		public ServerInfo liveServer = new ServerInfo();
		/// <summary>Seconds a request may take before it counts as timed out.</summary>
		public float normalRequestTimeout = 30.0f;
		/// <summary>Root address of developers' web builds.</summary>
		public string webBuildServerAddress = string.Empty;

		private readonly gtRemoteConstantsManager remoteConstants = new gtRemoteConstantsManager();
		private readonly gtAssetUpdater updater = new gtAssetUpdater();
		private bool isCheckingForUpdates;

		public gtRemoteConstantsManager RemoteConstantManager
		{
			get { return remoteConstants; }
		}

		public gtAssetUpdater Updater
		{
			get { return updater; }
		}

		/// <summary>
		/// The server of this build type.
		/// </summary>
		public ServerInfo CurrentServer
		{
			get
			{
				gtApplication.BuildType buildType = gtApplication.GetApplicationBuildType();
				if (buildType == gtApplication.BuildType.Debug || buildType == gtApplication.BuildType.QADebug)
				{
					return debugServer;
				}
				return liveServer;
			}
		}

		/// <summary>
		/// Address and game path of the current server: endpoints are appended to it.
		/// </summary>
		public string HostPath
		{
			get
			{
				ServerInfo server = CurrentServer;
				if (server == null)
				{
					return string.Empty;
				}
				return (server.hostServer ?? string.Empty).TrimEnd('/') + (server.gamePath ?? string.Empty);
			}
		}

		public int BundleCount()
		{
			return updater.NeededBundles.Count;
		}

		public gtBundleDef GetBundle(int index)
		{
			return (index >= 0 && index < updater.NeededBundles.Count) ? updater.NeededBundles[index] : null;
		}

		public int VideoCount()
		{
			return updater.NeededVideos.Count;
		}

		public gtBundleDef GetVideoBundle(int index)
		{
			return (index >= 0 && index < updater.NeededVideos.Count) ? updater.NeededVideos[index] : null;
		}

		/// <summary>
		/// Asks the server which assets this version of the game needs. The callback gets whether the server answered,
		/// how many bundles and videos are still to download, the server's update title and message, and its whole
		/// answer. Returns false when the request could not be sent (or a check is already running).
		/// </summary>
		public bool CheckForUpdates(UpdateCheckCallback callback)
		{
			if (isCheckingForUpdates)
			{
				return false;
			}

			gtRequest request = gtRequest.GetRequestGameObject("update_check");
			request.Init(normalRequestTimeout, true);
			if (request.SetEndpoint(Endpoint_UpdateCheck + "/" + gtApplication.GetAppVersion(), true) != gtErrorCode.Success)
			{
				Destroy(request.gameObject);
				return false;
			}
			request.Method = gtRequest.RequestMethod.Get;
			request.CallOnComplete = (gtResponse response) => OnUpdateCheckResponse(response, callback);
			if (request.Send() != gtErrorCode.Success)
			{
				return false;
			}
			isCheckingForUpdates = true;
			return true;
		}

		/// <summary>
		/// Reads the update check's answer:
		/// {"server_time": seconds since 1970, "constants": {name: value}, "update_title": "", "update_message": "",
		///  "bundles": [{"url", "version"}], "videos": [{"url", "version"}],
		///  "level_packs": [{"url", "version", "level", "immediate", "requires_restart"}],
		///  "level_videos": [{"url", "version", "level", "immediate"}]}
		/// </summary>
		private void OnUpdateCheckResponse(gtResponse response, UpdateCheckCallback callback)
		{
			isCheckingForUpdates = false;

			Dictionary<string, object> answer = null;
			if (response != null && response.StatusCode == 200)
			{
				answer = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
			}
			if (answer == null)
			{
				gtLogger.LogWarning("web", "Update check failed: {0}", response != null ? response.GetStatusString() : "no response");
				if (callback != null)
				{
					callback(false, 0, string.Empty, string.Empty, null);
				}
				return;
			}

			object value;
			if (answer.TryGetValue("server_time", out value) && value != null)
			{
				gtTime.SetServerTime(Convert.ToUInt32(value));
			}
			if (answer.TryGetValue("constants", out value) && value is Dictionary<string, object>)
			{
				foreach (KeyValuePair<string, object> constant in (Dictionary<string, object>)value)
				{
					remoteConstants.Set(constant.Key, ConstantValue(constant.Value));
				}
			}
			updater.ReadAssetLists(answer);

			string title = answer.TryGetValue("update_title", out value) && value != null ? value.ToString() : string.Empty;
			string message = answer.TryGetValue("update_message", out value) && value != null ? value.ToString() : string.Empty;
			int numAssets = updater.CountAssetsToDownload();

			if (callback != null)
			{
				callback(true, numAssets, title, message, answer);
			}
		}

		/// <summary>
		/// Whole numbers are kept as int, other numbers as float, the rest as given.
		/// </summary>
		private static object ConstantValue(object value)
		{
			if (value is long)
			{
				long number = (long)value;
				if (number >= int.MinValue && number <= int.MaxValue)
				{
					return (int)number;
				}
				return number;
			}
			if (value is double)
			{
				return (float)(double)value;
			}
			return value;
		}
	}
}
