using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace pellaNo.Manager
{
	/// <summary>
	/// Keeps the lists of assets the server says the game should have (from the soft update check), which of them
	/// are loaded, and the downloaded videos (written to FullVideoFolderPath and remembered by version).
	/// </summary>
	public class gtAssetUpdater
	{
		private const string videoVersionPrefsPrefix = "video_version_";

		private readonly List<gtBundleDef> neededBundles = new List<gtBundleDef>();
		private readonly List<gtBundleDef> neededVideos = new List<gtBundleDef>();
		private readonly List<gtBundleDef> levelPacks = new List<gtBundleDef>();
		private readonly List<gtBundleDef> levelVideos = new List<gtBundleDef>();
		private readonly List<gtBundleDef> loadedBundles = new List<gtBundleDef>();

		/// <summary>Bundles every player needs (soft update), in download order.</summary>
		public List<gtBundleDef> NeededBundles
		{
			get { return neededBundles; }
		}

		/// <summary>Videos every player needs (soft update), in download order.</summary>
		public List<gtBundleDef> NeededVideos
		{
			get { return neededVideos; }
		}

		/// <summary>Folder of the downloaded videos, ending with a slash.</summary>
		public string FullVideoFolderPath
		{
			get { return Path.Combine(Application.persistentDataPath, "videos") + "/"; }
		}

		/// <summary>
		/// Replaces the lists with those of an update check's answer ("bundles", "videos", "level_packs",
		/// "level_videos").
		/// </summary>
		public void ReadAssetLists(Dictionary<string, object> answer)
		{
			ReadList(answer, "bundles", neededBundles);
			ReadList(answer, "videos", neededVideos);
			ReadList(answer, "level_packs", levelPacks);
			ReadList(answer, "level_videos", levelVideos);
		}

		/// <summary>
		/// How many needed bundles and videos are not loaded yet.
		/// </summary>
		public int CountAssetsToDownload()
		{
			int count = 0;
			for (int i = 0; i < neededBundles.Count; i++)
			{
				if (!IsBundleLoaded(neededBundles[i]) && !gtAssetBundleManager.HasBundle(neededBundles[i].url, neededBundles[i].version))
				{
					count++;
				}
			}
			for (int i = 0; i < neededVideos.Count; i++)
			{
				if (!IsVideoLoaded(neededVideos[i]))
				{
					count++;
				}
			}
			return count;
		}

		public void RegisterBundleLoaded(gtBundleDef bundleDef)
		{
			if (bundleDef == null || IsBundleLoaded(bundleDef))
			{
				return;
			}
			loadedBundles.Add(bundleDef);
		}

		public bool IsBundleLoaded(gtBundleDef bundleDef)
		{
			if (bundleDef == null)
			{
				return false;
			}
			for (int i = 0; i < loadedBundles.Count; i++)
			{
				if (loadedBundles[i].IsSameAs(bundleDef.url, bundleDef.version))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The level packs contain a pack of that url and version.
		/// </summary>
		public bool HasLevelPack(string url, int version)
		{
			for (int i = 0; i < levelPacks.Count; i++)
			{
				if (levelPacks[i].IsSameAs(url, version))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the lists with the level packs wanted at this player level that are not loaded yet: those the game
		/// waits for, and those that download in the background. True when there are any.
		/// </summary>
		public bool CheckLevelPack(int level, ref List<gtBundleDef> immediateBundles, ref List<gtBundleDef> backgroundBundles)
		{
			if (immediateBundles == null)
			{
				immediateBundles = new List<gtBundleDef>();
			}
			if (backgroundBundles == null)
			{
				backgroundBundles = new List<gtBundleDef>();
			}
			bool found = false;
			for (int i = 0; i < levelPacks.Count; i++)
			{
				gtBundleDef pack = levelPacks[i];
				if (pack.level > level || gtAssetBundleManager.HasBundle(pack.url, pack.version))
				{
					continue;
				}
				if (pack.immediate)
				{
					immediateBundles.Add(pack);
				}
				else
				{
					backgroundBundles.Add(pack);
				}
				found = true;
			}
			return found;
		}

		/// <summary>
		/// Fills the list with the videos the game waits for at this player level. True when there are any.
		/// </summary>
		public bool GetImmediateLevelVideos(int level, ref List<gtBundleDef> videos)
		{
			return GetLevelVideos(level, true, ref videos);
		}

		/// <summary>
		/// Fills the list with the videos that download in the background at this player level. True when there are any.
		/// </summary>
		public bool GetBackgroundLevelVideos(int level, ref List<gtBundleDef> videos)
		{
			return GetLevelVideos(level, false, ref videos);
		}

		/// <summary>
		/// The video of that version has been downloaded and is on disk.
		/// </summary>
		public bool IsVideoLoaded(gtBundleDef video)
		{
			if (video == null || string.IsNullOrEmpty(video.url))
			{
				return false;
			}
			string fileName = Path.GetFileName(video.url);
			string key = videoVersionPrefsPrefix + fileName;
			return PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) == video.version && File.Exists(FullVideoFolderPath + fileName);
		}

		/// <summary>
		/// Writes a downloaded video to the video folder, remembers its version and tells the file manager where it is.
		/// </summary>
		public void RegisterVideoLoaded(gtBundleDef video, byte[] bytes)
		{
			if (video == null || string.IsNullOrEmpty(video.url) || bytes == null || bytes.Length == 0)
			{
				gtLogger.LogError("softupdate", "Video download for {0} has no data.", video != null ? video.url : "null");
				return;
			}
			string fileName = Path.GetFileName(video.url);
			string path = FullVideoFolderPath + fileName;
			try
			{
				Directory.CreateDirectory(FullVideoFolderPath);
				File.WriteAllBytes(path, bytes);
			}
			catch (Exception e)
			{
				gtLogger.LogError("softupdate", "Could not write video {0}: {1}", path, e.Message);
				return;
			}
			PlayerPrefs.SetInt(videoVersionPrefsPrefix + fileName, video.version);
			PlayerPrefs.Save();
			UpdateFileManagerWithVideo(Path.GetFileNameWithoutExtension(fileName), path);
		}

		/// <summary>
		/// Lets the file manager play the movie of that name from that file.
		/// </summary>
		public void UpdateFileManagerWithVideo(string movieName, string path)
		{
			if (string.IsNullOrEmpty(movieName))
			{
				return;
			}
			gtFileManager.LoadedMovieFiles[movieName] = path;
		}

		private bool GetLevelVideos(int level, bool immediate, ref List<gtBundleDef> videos)
		{
			if (videos == null)
			{
				videos = new List<gtBundleDef>();
			}
			bool found = false;
			for (int i = 0; i < levelVideos.Count; i++)
			{
				if (levelVideos[i].level <= level && levelVideos[i].immediate == immediate)
				{
					videos.Add(levelVideos[i]);
					found = true;
				}
			}
			return found;
		}

		private static void ReadList(Dictionary<string, object> answer, string key, List<gtBundleDef> into)
		{
			into.Clear();
			object value;
			if (answer == null || !answer.TryGetValue(key, out value) || !(value is List<object>))
			{
				return;
			}
			foreach (object item in (List<object>)value)
			{
				Dictionary<string, object> entry = item as Dictionary<string, object>;
				if (entry == null)
				{
					continue;
				}
				gtBundleDef def = new gtBundleDef(GetString(entry, "url"), GetInt(entry, "version"), false);
				def.level = GetInt(entry, "level");
				def.immediate = GetBool(entry, "immediate");
				def.requiresRestart = GetBool(entry, "requires_restart");
				if (!string.IsNullOrEmpty(def.url))
				{
					into.Add(def);
				}
			}
		}

		private static string GetString(Dictionary<string, object> entry, string key)
		{
			object value;
			return entry.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
		}

		private static int GetInt(Dictionary<string, object> entry, string key)
		{
			object value;
			if (!entry.TryGetValue(key, out value) || value == null)
			{
				return 0;
			}
			try
			{
				return Convert.ToInt32(value);
			}
			catch (FormatException)
			{
				return 0;
			}
		}

		private static bool GetBool(Dictionary<string, object> entry, string key)
		{
			object value;
			if (!entry.TryGetValue(key, out value) || value == null)
			{
				return false;
			}
			if (value is bool)
			{
				return (bool)value;
			}
			return value.ToString() == "1" || string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
