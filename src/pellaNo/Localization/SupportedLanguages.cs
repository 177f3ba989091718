using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.Localization
{
	/// <summary>
	/// Lookups compare lower-cased strings and return the first match in list order, so the
	/// earliest matching entry wins when several could match.
	/// </summary>
	[System.Serializable]
	public class SupportedLanguages
	{
		/// <summary>
		/// The primary language.
		/// </summary>
		public string PrimaryLanguage = string.Empty;

		/// <summary>
		/// The list of languages our game supports.
		/// </summary>
		public List< LanguageInfo > languages = new List< LanguageInfo >();

		/// <summary>
		/// Find language by international language code (e.g., "en", "fr", "ja")
		/// Also accepts locale variants in the form of "en-GB", or "pt-BR", which
		/// will return a language of "en" or "pt" respectively, if they exist in
		/// the list of supported languages.
		/// </summary>
		public LanguageInfo FindLanguageByCode( string languageCode = "en" )
		{
			// Converts to lower case so we don't run into case issues, i.e.,
			// [EN-GB] will appear identical to [en-gb] during lookup
			languageCode = languageCode.ToLower();
			// An exact (or alternate) code match anywhere in the list comes first: with "en-GB"
			// requested and entries "en" then "en-gb", the result is "en-gb".
			int exactIndex = FindLanguageIndexByCode( languageCode );
			if ( exactIndex >= 0 )
			{
				return languages[exactIndex];
			}
			for( int i = 0; i < languages.Count; ++i )
			{
				// Try to match the language code
				if ( languages[i].LanguageCode.ToLower() == languageCode )
				{
					return languages[i];
				}
				
				// Try to match the alternate language code, (usually the Android version)
				if ( ( string.IsNullOrEmpty( languages[i].AltLanguageCode ) == false )
				&&	 ( languages[i].AltLanguageCode.ToLower() == languageCode ) )
				{
					return languages[i];
				}
				
				// Try to match if the provided languageCode contains a locale variant such as:
				//  "en-US" matches to "en"
				//  "en-GB" matches to "en"
				//  "pt-BR" matches to "pt"
				if ( languageCode.Contains( languages[i].LanguageCode + "-" ) )
				{
					return languages[i];
				}				
				
				// Try to match the reverse of the above, when the languages accepted has
				// locale variants specified, but the requested language code is not
				// locale variant specific
				// If we have "es-MX", and the requested languageCode is "es" we should match AGAINST
				// the Spanish (Mexican) language.
				if ( languages[i].LanguageCode.Contains( languageCode + "-" ) )
				{
					return languages[i];
				}				
			}
			
			// A null or empty list gives null here; a null languageCode throws on ToLower before
			// the loop.
			return null; // Not found.
		}

		/// <summary>
		/// Find language index by international language code (e.g., "en", "fr", "ja")
		/// </summary>
		public int FindLanguageIndexByCode( string languageCode = "en" )
		{
			// Converts to lower case so we don't run into case issues, i.e.,
			// [EN-GB] will appear identical to [en-gb] during lookup
			languageCode = languageCode.ToLower();
			for( int i = 0; i < languages.Count; ++i )
			{
				// Try to match the language code
				if ( languages[i].LanguageCode.ToLower() == languageCode )
				{
					return i;
				}
				
				// Try to match the alternate language code, (usually the Android version)
				if ( ( string.IsNullOrEmpty( languages[i].AltLanguageCode ) == false )
				&&	 ( languages[i].AltLanguageCode.ToLower() == languageCode ) )
				{
					return i;
				}
			}
			return -1; // Not found.	
		}

		/// <summary>
		/// Find language by English name (e.g., "Japanese", "French", "German")
		/// Case-insensitive.
		/// </summary>
		public LanguageInfo FindLanguageByName( string name = "English" )
		{
			// A null name throws here, and so does any entry whose Name is null.
			name = name.ToLower();
			for( int i = 0; i < languages.Count; ++i )
			{
				if ( languages[i].Name.ToLower() == name )
				{
					return languages[i];
				}
			}
			
			return null; // Not found.
		}
		
		/// <summary>
		/// Find language by native name (e.g., "日本語", "Français", "Deutsch")
		/// Case-insensitive.
		/// </summary>
		public LanguageInfo FindLanguageByNativeName( string name = "English" )
		{
			// A null name throws here, and so does any entry whose NativeName is null.
			name = name.ToLower();
			for( int i = 0; i < languages.Count; ++i )
			{
				if ( languages[i].NativeName.ToLower() == name )
				{
					return languages[i];
				}
			}
			
			return null; // Not found.
		}
	}
}
