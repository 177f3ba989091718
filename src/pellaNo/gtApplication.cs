/*
 * Holds global app settings in a scriptable-object asset named AppSettings and exposes them
 * through static getters and setters that go through Instance. The version lookup prefers a
 * non-empty override from CustomAndroidUtils over the stored appVersion. Several queries return
 * fixed values instead of reading the stored fields.
 */
using UnityEngine;
using System;
using pellaNo.Analytics;
using pellaNo.Objects;
using System.Collections.Generic;

namespace pellaNo
{
	/// <summary>
	/// Application  provide means for all system to query global game settings.
	/// </summary>
	public class gtApplication : gtScriptableObject<gtApplication>
	{
		/// <summary>
		/// Stored in buildType; among the methods below, only IsDistributionBuild compares against
		/// it.
		/// </summary>
		public enum BuildType
		{
			Debug,
			Release,	//Release is being deprecated in favor of Distribution which better represents the build type
			Distribution,
			QADebug,
			QARelease
		}

		/// <summary>
		/// Serializable so the pairs can be kept in the infoPlistAdditions list.
		/// </summary>
		[System.Serializable]
		public class InfoPlistKeyValuePair
		{
			public string key;
			public string value;
		}

		private const string appSettingsAssetName = "AppSettings";

		/// <summary>
		/// Calls Create when instance is unset, so each static accessor below works without prior
		/// setup.
		/// </summary>
		public static gtApplication Instance
		{
			get
			{
				if (instance == null)
				{
					Create();
				}
				return instance;
			}
		}

		[HideInInspector]
		public string appName = "AppName";

		[HideInInspector]
		public string appVersion = "0.0.0";

		[HideInInspector]
		public string bundleIdString;

		[HideInInspector]
		public string bundleVersion = "0.0.001";

		[HideInInspector]
		public bool useUnityAds;

		[HideInInspector]
		public BuildType buildType;

		[HideInInspector]
		public List<InfoPlistKeyValuePair> infoPlistAdditions = new List<InfoPlistKeyValuePair>();

		public static void SetApplication(out gtApplication app)
		{
			app = Instance;
		}

		public static void SetAppName(string appName)
		{
			Instance.appName = appName;
		}

		public static void SetAppVersion(string appVersion)
		{
			Instance.appVersion = appVersion;
		}

		public static string GetAppName()
		{
			return Instance.appName;
		}

		public static string GetAppVersion()
		{
			// The override is fetched twice: once for the emptiness check and once as the returned
			// value.
			if (CustomAndroidUtils.Instance != null && !String.IsNullOrEmpty(CustomAndroidUtils.Instance.GetAppVersionNameOverride()))
				return CustomAndroidUtils.Instance.GetAppVersionNameOverride();
			return Instance.appVersion;
		}

		public static void SetBundleId(string bundleIdString)
		{
			Instance.bundleIdString = bundleIdString;
		}

		/// <summary>
		/// Returns false without reading buildType.
		/// </summary>
		public static bool IsDebugBuild()
		{
			return false;
		}
		public static bool IsDistributionBuild()
		{
			return Instance.buildType == BuildType.Distribution;
		}

		public static string GetBundleId()
		{
			return Instance.bundleIdString;
		}

		public static string GetBundleVersion()
		{
			return Instance.bundleVersion;
		}

		/// <summary>
		/// Returns Distribution without reading buildType; IsDistributionBuild is the method that
		/// reads the stored value.
		/// </summary>
		public static BuildType GetApplicationBuildType()
		{
			return BuildType.Distribution;
		}

		/// <summary>
		/// Returns false for every url.
		/// </summary>
		public static bool Application_CanOpenURL(string url)
		{
			return false;
		}

		/// <summary>
		/// Supplies the AppSettings asset name to the base class.
		/// </summary>
		protected override string GetAssetName()
		{
			return appSettingsAssetName;
		}
	}
}
