using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using pellaNo.Rendering;
using pellaNo.Web;

namespace pellaNo.Manager
{
	/// <summary>
	/// Static registry of downloaded bundles. Plain asset bundles live in m_loadedAssetBundles and
	/// are searched in m_keyList order; scene bundles live only in m_levelpacks and are never
	/// searched for assets.
	/// </summary>
	public static class gtAssetBundleManager
	{
		private static Dictionary<string, AssetBundleRef> m_loadedAssetBundles = new Dictionary<string, AssetBundleRef>();
		/// <summary>
		/// Priority order for lookups: index 0 is searched first. Every key here must also be in
		/// m_loadedAssetBundles, because the lookups index the dictionary without checking.
		/// </summary>
		private static List<string> m_keyList = new List<string>();
		
		private static Dictionary<string, LevelBundleRef> m_levelpacks = new Dictionary<string, LevelBundleRef>();
		
		/// <summary>
		/// Determines whether the asset bundle is loaded based on url and version.
		/// </summary>
		/// <returns><c>true</c> if the specified url and version are loaded otherwise, <c>false</c>.</returns>
		/// <param name="url">URL.</param>
		/// <param name="version">Version.</param>
		public static bool HasBundle(string url, int version)
		{
			// Keys are url and version joined with no separator, so "a.bundle" at version 12 and
			// "a.bundle1" at version 2 both give "a.bundle12".
			string key = url + version.ToString();
			return m_loadedAssetBundles.ContainsKey(key) || m_levelpacks.ContainsKey(key);
		}
		
		/// <summary>
		/// Gets the bundle names that this asset bundle manager has loaded
		/// </summary>
		public static string[] GetBundleNames()
		{
			List<string> toRet = new List<string>();
			foreach (string s in m_keyList)
			{
				AssetBundleRef bRef = m_loadedAssetBundles[s];
				string[] names = bRef.url.Split('/');
				// The version is treated as seconds and shown as a date. A negative version wraps
				// to a large unsigned value when cast to uint.
				toRet.Add(names[names.Length-1].Replace(".bundle", string.Empty) + " (v: " + gtHelpers.SecondsAsDateTime((uint)bRef.version).ToString() + " | Web?: " + bRef.isWebBuild + ")");
			}
			return toRet.ToArray();
		}
		
		/// <summary>
		/// Adds an asset bundle to this manager.
		/// </summary>
		/// <param name='bundleDef'>
		/// definition of this bundle (URL where it was loaded from, version and whether it is a web build)
		/// </param>
		/// <param name='bundle'>
		/// bundle form WWW object after the download is complete (WWW.assetBundle)
		/// </param>
		public static void AddBundle(gtBundleDef bundleDef, AssetBundle bundle)
		{
			if(bundleDef == null || bundle == null)
			{
				gtCrittercism.LogHandledException(string.Format("gtAssetBundleManager.AddBundle - {0} was null", bundleDef == null ? "bundleDef" : "bundle"));
				return;
			}
			
			string key = bundleDef.url + bundleDef.version.ToString();
			// Scene bundles cannot serve LoadAsset, so they are kept apart from the priority list.
			if(!bundle.isStreamedSceneAssetBundle)
			{
				if(!m_loadedAssetBundles.ContainsKey(key))
				{
					AssetBundleRef assRef = new AssetBundleRef(bundleDef.url, bundleDef.version, bundleDef.isWebBuild, bundle);
					m_loadedAssetBundles.Add(key, assRef);
					gtLogger.Log("bundles", "Added asset bundle {0}", key);
					
					// Check to see if we need to insert this bundle before any others for priority purposes
					if(m_keyList.Count > 0)
					{
						bool isInserted = false;
						// Web builds go ahead of every non-web build. Within the same kind, newer
						// versions go ahead of older ones. A non-web bundle never goes ahead of a
						// web bundle, so it falls through to the end of the list or to the first
						// older non-web entry.
						for(int i = 0; i < m_keyList.Count; i++)
						{
							string bundleRefKey = m_keyList[i];
							// Example: list [web v5, local v9]. Adding web v3 inserts it before
							// local v9, giving [web v5, web v3, local v9].
							if(m_loadedAssetBundles[key].isWebBuild && !m_loadedAssetBundles[bundleRefKey].isWebBuild)
							{
								isInserted = true;
								m_keyList.Insert(i, key);
								break;	
							}
							else if(m_loadedAssetBundles[key].version > m_loadedAssetBundles[bundleRefKey].version)
							{
								if((!m_loadedAssetBundles[key].isWebBuild && !m_loadedAssetBundles[bundleRefKey].isWebBuild) ||
									(m_loadedAssetBundles[key].isWebBuild && m_loadedAssetBundles[bundleRefKey].isWebBuild))
								{
									isInserted = true;
									m_keyList.Insert(i, key);	
									break;
								}
							}
						}
						// Equal versions, or nothing newer or more preferred found, append to the
						// end, so the bundle loaded first wins ties.
						if(!isInserted)
						{
							m_keyList.Add(key);	
						}
					}
					else
					{
						m_keyList.Add(key);	
					}
				}
				else
				{
					gtLogger.Log("bundles", "Did not load an asset bundle {0} because we have already loaded it", key);
				}
			}
			else
			{
				// A second add with the same key is ignored, and nothing is logged for it.
				if(!m_levelpacks.ContainsKey(key))
				{
					LevelBundleRef bundleRef = new LevelBundleRef();
					bundleRef.url = bundleDef.url;
					bundleRef.version = bundleDef.version;
					bundleRef.assetBundle = bundle;
					m_levelpacks.Add(key, bundleRef);
				}
			}
		}
		
		/// <summary>
		/// Unloads all asset bundles.
		/// </summary>
		public static void UnloadAll()
		{
			gtLogger.Log("Unloading all asset bundles");
			for(int i = 0; i < m_keyList.Count; i++)
			{
				if(m_loadedAssetBundles[m_keyList[i]].assetBundle != null)
				{
					// Unload(true) also destroys objects already loaded from the bundle, so
					// references held elsewhere become null.
					m_loadedAssetBundles[m_keyList[i]].assetBundle.Unload(true);
				}
			}
			
			m_keyList.Clear();
			m_loadedAssetBundles.Clear();
			
			// Unload any level packs we might have 
			foreach(LevelBundleRef assetBundleRef in m_levelpacks.Values)
			{
				if(assetBundleRef != null && assetBundleRef.assetBundle != null)
				{
					assetBundleRef.assetBundle.Unload(true);
				}
			}
			m_levelpacks.Clear();
		}
		
		/// <summary>
		/// Unload a single asset bundle
		/// </summary>
		/// <param name="url">Url.</param>
		/// <param name="version">Version.</param>
		/// <param name="destroyAllObjects">If set to <c>true</c> destroy all objects.</param>
		public static void Unload(string url, int version, bool destroyAllObjects)
		{
			string key = url + version.ToString();
			gtLogger.Log(string.Format("Unloading Bundle {0}", key));
			AssetBundleRef assetRef;
			if(m_loadedAssetBundles.TryGetValue(key, out assetRef))
			{
				// If the ref was registered with a null bundle, this throws before the entry is
				// removed.
				assetRef.assetBundle.Unload(destroyAllObjects);
				assetRef.assetBundle = null;
				m_loadedAssetBundles.Remove(key);
				m_keyList.Remove(key);
			}
			else
			{
				LevelBundleRef levelRef;
				if(m_levelpacks.TryGetValue(key, out levelRef))
				{
					levelRef.assetBundle.Unload(destroyAllObjects);
					levelRef.assetBundle = null;
					m_levelpacks.Remove(key);
				}
			}
		}
		
		/// <summary>
		/// Loads the file from any loaded asset bundle.
		/// </summary>
		/// <returns>The file.</returns>
		/// <param name="fileName">File name.</param>
		/// <typeparam name="T">The type of file requested must extend from UnityEngine.Object</typeparam>
		public static T LoadFile<T>(string fileName) where T : UnityEngine.Object
		{
			// An empty extension means the file name must already carry its extension, unless one
			// of the raw data types below rewrites it.
			return LoadFile<T>(new AssetPath(String.Empty, fileName, String.Empty));
		}
		
		public static T LoadFile<T>(AssetPath assetPath) where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(assetPath.fileName))
			{
				gtCrittercism.LogHandledException("Attempted to fetch a file with a blank filename.");
				return null;
			}

			// These binary types are stored with a .bytes extension, so the lookup key is
			// rewritten. This changes the caller's AssetPath object.
			if(assetPath.fileName.Contains(".blb2")||
			   assetPath.fileName.Contains(".bl2d")||
			   assetPath.fileName.Contains(".blsp"))
			{
				assetPath.extension = ".bytes";
			}
			
			string key = assetPath.fileName + assetPath.extension;
			
			T toRet = null;
			// Returns the first match in priority order, so a web or newer bundle overrides older
			// copies of the same file.
			for(int i = 0; i < m_keyList.Count; i++)
			{

				AssetBundleRef bundle = m_loadedAssetBundles[m_keyList[i]];
				// Stops the whole search rather than skipping, so bundles after a broken entry are
				// never tried.
				if(bundle == null)
					break;
				if(bundle.assetBundle == null)
				{
					gtLogger.LogError("softupdate", "ERROR Loading {0} from asset bundle {1} - Version mismatch?", key, m_keyList[i]);
					break;
				}
				else if(bundle.assetBundle.isStreamedSceneAssetBundle)
				{
					gtLogger.LogWarningOnce("gtAssetBundleManager", "We have a scene bundle in the list and attempted to load from it: {0}", bundle.assetBundle.name);
				}
				else
				{
					toRet = bundle.assetBundle.LoadAsset<T>(key);
					if(toRet != null)
					{
						// Per-file logging only when the webbuildlogging player pref is set to 1.
						if(PlayerPrefs.GetInt("webbuildlogging", 0) == 1)
							gtLogger.Log("softupdate", "Loading {0} from asset bundle {1}", key, m_keyList[i]);
						break;
					}
				}
			}
			
			return toRet;
		}

		public static void LoadFileAsync<T>(AssetPath assetPath, gtFileManager.AssetBundleLoadedCallback<T> onAssetBundleLoaded, gtFileManager.AssetLoadedCallback<T> onAssetLoaded, object data = null) where T : UnityEngine.Object
		{
			if (onAssetBundleLoaded == null)
			{
				gtLogger.LogError("softupdate", "Can't load asset async without a callback for the loaded asset. Aborting.");
				return;
			}

			if (assetPath == null)
			{
				gtLogger.LogError("softupdate", "Can't load asset async without an asset path. Aborting.");
				return;
			}

			string key = string.Empty;

			if (!string.IsNullOrEmpty(assetPath.fileName))
			{
				if(assetPath.fileName.Contains(".blb2")||
				   assetPath.fileName.Contains(".bl2d")||
				   assetPath.fileName.Contains(".blsp"))
				{
					assetPath.extension = ".bytes";
				}
				key = assetPath.fileName + assetPath.extension;
			}
			else
			{
				gtLogger.LogError("softupdate", "asset path file name is null or empty. We can't load assets without this.");
			}


			bool a_foundAsset = false;
			if (!string.IsNullOrEmpty(key))
			{
				// Stops at the first bundle in priority order that contains the file, so only one
				// coroutine starts and the callback fires once.
				for (int i = 0; i < m_keyList.Count; i++)
				{
					AssetBundleRef bundle = null;
					if (m_loadedAssetBundles != null &&
					    !string.IsNullOrEmpty(m_keyList[i]) &&
					    m_loadedAssetBundles.ContainsKey(m_keyList[i]))
					{
						bundle = m_loadedAssetBundles[m_keyList[i]];
					}

					if(bundle == null)
						continue;

					if(bundle.assetBundle == null)
					{
						gtLogger.LogError("softupdate", "ERROR Loading {0} from asset bundle {1} - Version mismatch?", key, m_keyList[i]);
					}
					else if (bundle.assetBundle.Contains(assetPath.fileName+assetPath.extension))
					{
						gtGameManager.Instance.StartCoroutine(WaitForAssetBundleLoad<T>(bundle, assetPath, onAssetBundleLoaded, onAssetLoaded, data));
						a_foundAsset = true;
						break;
					}
				}
			}
			// The callback is always called with null when nothing matched, so callers get a reply
			// on every path.
			if (!a_foundAsset)
			{
				onAssetBundleLoaded(assetPath, onAssetLoaded, null, data);
			}
		}

		private static IEnumerator WaitForAssetBundleLoad<T>(AssetBundleRef assRef, AssetPath assetPath, gtFileManager.AssetBundleLoadedCallback<T> onAssetBundleLoaded, gtFileManager.AssetLoadedCallback<T> onAssetLoaded, object data) where T:UnityEngine.Object
		{
			if(assetPath == null)
			{
				string errStr = string.Format("WaitForAssetBundleLoad assetPath was null.");

				gtLogger.LogError("softupdate", errStr);
				
				gtCrittercism.LogHandledException(errStr);
			}

			if(assRef == null)
			{
				string errStr = string.Format("WaitForAssetBundleLoad assRef was null.");

				gtLogger.LogError("softupdate", errStr);
				
				gtCrittercism.LogHandledException(errStr);

				// When the kill switch is on, execution falls through and dereferences the null
				// assRef.
				if(!KillSwitchManager.IsKilled("asset_null_checks"))
				{
					onAssetBundleLoaded(assetPath, onAssetLoaded, null, data);
					yield break;
				}
			}

			AssetBundleRequest request = assRef.assetBundle.LoadAssetAsync<T>(assetPath.fileName+assetPath.extension);
			yield return request;
			
			if(request != null && request.asset != null)
			{
				UnityEngine.Object requestObject = request.asset;
				// A direct cast: if the stored asset is not a T, this throws.
				T typedObj = (T)(requestObject);
				onAssetBundleLoaded(assetPath, onAssetLoaded, typedObj, data);		
			}
			else
			{
				onAssetBundleLoaded(assetPath, onAssetLoaded, null, data);	
			}
		}
		
		/// <summary>
		/// Loads all files that match an asset path.
		/// This is used a lot when loading from prefixes or languages.
		/// </summary>
		/// <returns>A list of all loaded files.</returns>
		/// <param name="assetPath">A path relative to the asset bundle's root.</param>
		/// <typeparam name="T">The type of the loaded files. Must derive from UnityEngine.Object.</typeparam>
		public static List<T> LoadAllFiles<T>(string assetPath) where T : UnityEngine.Object
		{
			List<T> toRet = new List<T>();
			// Asset names are compared across bundles, so the first bundle in priority order wins
			// when a name appears in several.
			List<string> alreadyAdded = new List<string>();
			if(assetPath == null)
				return toRet;
		
			for(int i = 0; i < m_keyList.Count; i++)
			{
				AssetBundleRef bundle = m_loadedAssetBundles[m_keyList[i]];
				if(bundle == null)
				{
					gtLogger.LogError("assetBundles", "Looking for a file in an asset bundle, but this asset ref is null!");
				}
				else if(bundle.assetBundle == null)
				{
					gtLogger.LogError("assetBundles", "Looking for a file in an asset bundle, but this bundle is null! Asset Ref: {0}", bundle.url);
				}
				else if(bundle.assetBundle.isStreamedSceneAssetBundle)
				{
					gtLogger.LogWarningOnce("gtAssetBundleManager", "We have an assetbundle with scene files in it that we are trying to load from: {0}", bundle.assetBundle.name);
				}
				else
				{
					string[] list = bundle.assetBundle.GetAllAssetNames();
					for(int j = 0; j < list.Length; j++)
					{
						// A substring match, so "ui/en" also matches "ui/en_gb/…". Names from
						// GetAllAssetNames are lowercase, so assetPath must be lowercase too.
						if(list[j].Contains(assetPath) && !alreadyAdded.Contains(list[j]))
						{
							T res = bundle.assetBundle.LoadAsset<T>(list[j]);
							if(res != null) 
							{
								if(PlayerPrefs.GetInt("webbuildlogging", 0) == 1)
									gtLogger.Log("softupdate", "Loading {0} from asset bundle {1}", list[j], m_keyList[i]);
								toRet.Add(res);
								alreadyAdded.Add(list[j]);//Possibility that you load the same file from two different bundles.
							}
						}
					}
				}
			}
			return toRet;
		}
		
		/// <summary>
		/// This class is used to track which asset bundles have been downloaded and from where.
		/// </summary>
		private class AssetBundleRef
		{
			public string url = string.Empty;
			public int version;
			public bool isWebBuild;
			
			[NonSerialized]
			public AssetBundle assetBundle;
			
			public AssetBundleRef(string url, int version, bool isWebBuild, AssetBundle assetBundle)
			{
				this.url = url;
				this.version = version;
				this.isWebBuild = isWebBuild;
				this.assetBundle = assetBundle;
			}	
		}
		
		/// <summary>
		/// For larger asset bundles that contain scenes, we want to store the asset bundle so we can unload it when we are finished.
		/// </summary>
		private class LevelBundleRef
		{
			public string url;
			public int version;
			[NonSerialized]
			public AssetBundle assetBundle;
		}
		
		/// <summary>
		/// Name lookup over an already loaded object array. Duplicate names keep the first object,
		/// and empty names are skipped.
		/// </summary>
		public class gtPackFile
		{
			private UnityEngine.Object[] m_objectReferences;
			private Dictionary<string, UnityEngine.Object> m_objectList;
			
			//-----------------
			/// <summary>
			/// Initializes a new instance of the <see cref="pellaNo.Manager.gtAssetBundleManager.gtPackFile"/> class.
			/// </summary>
			/// <param name='objList'>
			/// An array of all the objects returned by the WWW.assetBundle.LoadAll()
			/// </param>
			public gtPackFile(UnityEngine.Object[] objList)
			{
				m_objectReferences = objList;
				m_objectList = new Dictionary<string, UnityEngine.Object>();
				for(int i = 0; i < m_objectReferences.Length; i++)
				{
					if(!string.IsNullOrEmpty(m_objectReferences[i].name) && !m_objectList.ContainsKey(m_objectReferences[i].name))
						m_objectList.Add(m_objectReferences[i].name, m_objectReferences[i]);
				}
			}
			
			/// <summary>
			/// Loads the object from memory that is associated with a key
			/// </summary>
			/// <returns>
			/// The load.
			/// </returns>
			/// <param name='name'>
			/// object name
			/// </param>
			/// <typeparam name='T'>
			/// The 1st type parameter.
			/// </typeparam>
			public T Load<T>(string name) where T : UnityEngine.Object
			{
				// Falls back to the full object array when the stored object is not a T.
				T found = m_objectList.ContainsKey(name) ? m_objectList[name] as T : null;
				if(found == null && m_objectReferences != null)
				{
					for(int i = 0; i < m_objectReferences.Length; i++)
					{
						if(m_objectReferences[i] != null && m_objectReferences[i].name == name && m_objectReferences[i] is T)
							return (T)m_objectReferences[i];
					}
				}
				return found;
			}
			
			/// <summary>
		    /// Unload object from memory
			/// </summary>
			/// <param name='unloadAllLoadedObjects'>
			/// Unload objects not linked to a scene
			/// </param>
			public void Unload(bool unloadAllLoadedObjects = false)
			{
				// Only drops references here; the unloadAllLoadedObjects argument is not used.
				m_objectReferences = null;
				m_objectList.Clear();
			}
		}
	}
}
