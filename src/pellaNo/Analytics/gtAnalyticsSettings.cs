/*
 * Keeps analytics and geolocation settings as serialized fields of a scriptable-object asset and
 * exposes them through static read-only properties. Every property reads through Instance, so the
 * first access calls Create while the inherited instance field is still null, and later reads
 * reuse that object. The asset name this type reports is supplied by the GetAssetName override.
 */
using UnityEngine;
using pellaNo.Objects;

namespace pellaNo.Analytics
{
	public class gtAnalyticsSettings : gtScriptableObject<gtAnalyticsSettings>
	{
		/// <summary>
		/// Lazy accessor used by every static property below; it returns whatever Create leaves in
		/// the inherited instance field.
		/// </summary>
		static private gtAnalyticsSettings Instance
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
		
		private const string 				AnalyticsSettingsAssetName 				= "AnalyticsSettings";		
		
		/// <summary>
		/// HideInInspector hides these public fields from Unity's default Inspector, but Unity
		/// still serializes them, so values stored in the asset are kept.
		/// </summary>
		[HideInInspector]
		public bool 						useUpsight								= false;
		[HideInInspector]
		public bool 						useUpsightTesting						= false;		
		[HideInInspector]
		public bool 						doSubmitMessages						= true;
		[HideInInspector]
		public string 						upsightAppToken							= string.Empty;
		[HideInInspector]
		public string 						upsightSecretKey						= string.Empty;
		[HideInInspector]
		public string 						zenmetorAnalyticsAppNameQA					= string.Empty;
		[HideInInspector]
		public string 						zenmetorAnalyticsAppNameProd					= string.Empty;
		[HideInInspector]
		public string 						geoLocationDevURL						= string.Empty;
		[HideInInspector]
		public string 						geoLocationProdURL						= string.Empty;
		[HideInInspector]
		public string 						appLovinSdkKey							= string.Empty;
		
		
		public static bool DoSubmitMessages
		{
			get { return Instance.doSubmitMessages; }
		}
		
		public static bool UseUpsight
		{
			get { return Instance.useUpsight; }
		}
		
		public static bool UseUpsightTesting
		{
			get { return Instance.useUpsightTesting; }
		}		
		
		public static string UpsightAppToken
		{
			get { return Instance.upsightAppToken; }
		}

		public static string UpsightSecretKey
		{
			get { return Instance.upsightSecretKey; }
		}
		
		public static string ZenmetorAnalyticsAppNameQA
		{
			get { return Instance.zenmetorAnalyticsAppNameQA; }
		}
		
		public static string ZenmetorAnalyticsAppNameProd
		{
			get { return Instance.zenmetorAnalyticsAppNameProd; }
		}

		public static string GeoLocationDevURL
		{
			get { return Instance.geoLocationDevURL; }
		}
		
		public static string GeoLocationProdURL
		{
			get { return Instance.geoLocationProdURL; }
		}				

		protected override string GetAssetName()
		{
			return AnalyticsSettingsAssetName;
		}
	}
}
