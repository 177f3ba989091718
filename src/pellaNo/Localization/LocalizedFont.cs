using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Manager;

namespace pellaNo.Localization
{
	/// <summary>
	/// Class to hold the font for a language
	/// </summary>
	[Serializable]
	public class LocalizedFont
	{
		public string LanguageCode;
		public Font LocFont;
		/// <summary>
		/// Not serialized, so the size always comes from the owning font type when a font is handed
		/// out.
		/// </summary>
		[NonSerialized]
		public int FontSize = 14;
	}
	
	/// <summary>
	/// Class to hold the font type variations
	/// </summary>
	[Serializable]
	public class LocalizedFontType
	{
		public string FontTypeName = string.Empty;
		public int FontSize = 14;
		public List<LocalizedFont> FontList = new List<LocalizedFont>();
		
		/// <summary>
		/// Gets the localized font.
		/// </summary>
		/// <param name="languageCode">language code</param>
		/// <returns>Localized font</returns>
		public LocalizedFont GetFont(string languageCode)
		{
			LocalizedFont locFont = null;
			for (int index = 0; index < FontList.Count; index++)
			{
				if (FontList[index].LanguageCode == languageCode)
				{
					locFont = FontList[index];
					// This writes to the shared list entry, so every caller gets the font type's
					// current size.
					locFont.FontSize = FontSize;
					break;
				}
			}

			// something went wrong -- try to recover
			if (locFont == null)
			{
				gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to Arial.ttf", FontTypeName, languageCode);
				// The Arial fallback is built anew on each call and is not added to the list, so a
				// missing language logs an error every time.
				locFont = new LocalizedFont();
				locFont.LocFont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
				locFont.LanguageCode = languageCode;
				locFont.FontSize = FontSize;
			}

			return locFont;
		}

		/// <summary>
		/// Checks for language and adds it to the font list if not available
		/// </summary>
		/// <param name="languageCode">language code</param>
		public void CheckForLanguage(string languageCode)
		{
			// A null or empty code is ignored, so no entry is ever added for it.
			if (string.IsNullOrEmpty(languageCode))
				return;

			// otherwise, lets find the font for this language
			LocalizedFont locFont = null;
			for (int index = 0; index < FontList.Count; index++)
			{
				if (FontList[index].LanguageCode == languageCode)
				{
					locFont = FontList[index];
					break;
				}
			}

			if (locFont == null)
			{
				// default back to base language for the mode
				string baseLanguageCode = gtLocalizationManager.Instance.GetBaseLanguageCode();
				if (baseLanguageCode != null)
				{
					gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to base language.", FontTypeName, languageCode);
					for (int index = 0; index < FontList.Count; index++)
					{
						if (FontList[index].LanguageCode == baseLanguageCode)
						{
							// The fallback reuses the base language's font asset in a new entry
							// under the requested code, so later lookups find it directly.
							locFont = new LocalizedFont();
							locFont.LocFont = FontList[index].LocFont;
							break;
						}
					}
				}

				// something went wrong -- try to recover
				if (locFont == null)
				{
					gtLogger.LogError("managers", "Failed to find font for type \"{0}\" and \"{1}\", falling back to Arial.ttf", FontTypeName, languageCode);
					locFont = new LocalizedFont();
					locFont.LocFont = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
				}

				locFont.LanguageCode = languageCode;
				locFont.FontSize = FontSize;
				// After this call the language is always in the list, so GetFont finds it without
				// falling back.
				FontList.Add(locFont);
			}
		}
	}
}
