using UnityEngine;
using pellaNo;
using pellaNo.Manager;


#pragma warning disable 0168
#pragma warning disable 1591

namespace pellaNo.Utilities {
public static class gtDevice {
	
	private static string deviceLanguageCode;
	private static string deviceLanguageName;
	private static string deviceLanguageNativeName;

	// This string contains the unqiue settings and data associated with the device
	// This is 32 hex chars long and uses 0 - 9 and a - f as these are easier to work with in the database and in code
	private static string deviceGUID = string.Empty; 


	////////// Static properties ////////////
	
	public static string DeviceGUID{ get{ return deviceGUID; } }
	public static string DeviceLanguageCode{ get{ return deviceLanguageCode; } }
	public static string DeviceLanguageName{ get{ return deviceLanguageName; } }
	public static string DeviceLanguageNativeName{ get{ return deviceLanguageNativeName; } }


	/// <summary>
	/// DeviceGUID stays empty until this method or SetDeviceID runs. A stored "device_id" is always
	/// reused, so a new ID is made only when the key is missing.
	/// </summary>
	public static void CreateDeviceID() {
		if(PlayerPrefs.HasKey("device_id")) {
			deviceGUID = PlayerPrefs.GetString("device_id");

			gtLogger.Log ("ZPW", "gtDevice.CreateDeviceID - deviceGUID = {0}", deviceGUID);
		}
		else {
			// This is the user's first play or all of their data has been erased.

			// Create a new unique device ID and save it to PlayerPrefs. We won't see this in the profiling data till
			// the next game session, but that's OK as we can still simply query for one to find out what it was for this session.
			string newId = gtHelpers.GUID();
			
			// SetDeviceID only sets the PlayerPrefs value; the Save below writes it to disk right
			// away.
			SetDeviceID(newId);
			
			// This is designed to be saved as soon as possible so as to not lose entropy
			PlayerPrefs.Save();

			
		}
	}

	public static void SetDeviceID(string deviceId) {
		
		deviceGUID = deviceId;
		gtLogger.Log ("ZPW", "gtDevice.SetDeviceID - deviceGUID = {0}", deviceGUID);
		PlayerPrefs.SetString ("device_id", deviceGUID);
	}


	public static string GetAndroidDefaultLanguageProperty( string propertyName )
	{
		// Uses the Android Java bridge. On other platforms this throws, which
		// GetDeviceLanguageCode catches. propertyName is a Locale getter such as "getLanguage".
		AndroidJavaClass localeClass = new AndroidJavaClass( "java.util.Locale" );
		AndroidJavaObject defaultLocaleJO = localeClass.CallStatic<AndroidJavaObject>("getDefault");
		//Get the requested property of the device's default locale.
		string language = defaultLocaleJO.Call<string>( propertyName );
		return language;
	}
	
	public static void ClearDeviceLangauge()
	{
		// Resets the caches so the next getter calls query the device again.
		deviceLanguageCode = null;
		deviceLanguageName = null;
		deviceLanguageNativeName = null;
	}
	
	public static string GetDeviceLanguageCode()
	{
		if (deviceLanguageCode != null)
		{
			return deviceLanguageCode;
		}

		gtLogger.Log ("device", "Getting LanguageCode");
		
		try
		{
            // The result is cached, including the "en" fallback.
            deviceLanguageCode = GetAndroidDefaultLanguageProperty( "getLanguage" );

			// ISO 639-1 compliant, Handling of the Chinese languages/locales on Android (and the server 
			//for that matter) is broken since we use the language code to figure out which language to translate to.
			// This is because Android incorrectly uses the code zh for traditional chinese, but all Chinese should use
			// zh as the language code. Android only uses two Chinese locales as the simplified and traditional 
			// varients are considered two contries. WebHosts fails as a result. 
			// The following is a hotfix to this problem. 
			if( deviceLanguageCode.CompareTo("zh") == 0)
			{
				// Countries other than CN and TW keep plain "zh".
				string countryCode = GetAndroidDefaultLanguageProperty( "getCountry" );

				if( countryCode.CompareTo("CN") == 0 )
				{
					deviceLanguageCode = "zh-hans";
				}
				else if(countryCode.CompareTo("TW") == 0)
				{
					deviceLanguageCode = "zh-hant";
				}
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
            deviceLanguageCode = "en";
		}

		// The code is logged only while playing and when more than one language is supported.
		if( Application.isPlaying && gtLocalizationManager.GetListOfSupportedLanuages().Count >1 )
		{
			gtLogger.Log("device","Language Code {0}",deviceLanguageCode);
		}

		return deviceLanguageCode;
	}

	public static string GetDeviceLanguageNativeName()
	{
		if( deviceLanguageNativeName != null )
		{
			return deviceLanguageNativeName;
		}
		
		// A failure returns the name of Application.systemLanguage's enum value, and that result
		// is cached as well.
		deviceLanguageNativeName = GetLanguageNativeNameFromDevice(GetDeviceLanguageCode());
		return deviceLanguageNativeName;
	}

	public static string GetDeviceLanguageName()
	{
		if( deviceLanguageName != null )
		{
			return deviceLanguageName;
		}
		
		string deviceLangCode = GetDeviceLanguageCode();
		deviceLanguageName = GetLanguageNameFromDevice( deviceLangCode, "en" );
		return deviceLanguageName;
	}

	public static string GetLanguageNativeNameFromDevice(string srcLanguage) {
		try {
			// Both locales are the same, so the name is written in the language itself; for
			// example, "fr" gives "français".
			AndroidJavaObject srcLocale = new AndroidJavaObject("java.util.Locale", srcLanguage);
			AndroidJavaObject inLocale = new AndroidJavaObject("java.util.Locale", srcLanguage);
			return inLocale.Call<string>("getDisplayLanguage", srcLocale);
		} catch(System.Exception e) {
			Debug.LogException(e);
			return Application.systemLanguage.ToString();
		}
	}

	public static string GetLanguageNameFromDevice(string srcLanguage, string destLanguage) {
		try {
			// Gives the display name of srcLanguage written in destLanguage. The caller above
			// passes "en".
			AndroidJavaObject dstLocal = new AndroidJavaObject("java.util.Locale", destLanguage);
			AndroidJavaObject srcLocale = new AndroidJavaObject("java.util.Locale", srcLanguage);
			return srcLocale.Call<string>("getDisplayLanguage", dstLocal);
		} catch(System.Exception e) {
			Debug.LogException(e);
			return Application.systemLanguage.ToString();
		}
	}
}

}

#pragma warning restore 0168
#pragma warning restore 1591
