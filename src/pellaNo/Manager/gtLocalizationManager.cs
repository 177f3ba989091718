using UnityEngine;
using System;
using System.Collections.Generic;

using pellaNo.Objects;
using pellaNo.Localization;

using SimpleJSON;

namespace pellaNo.Manager
{
	/// <summary>
	/// Settings asset that holds the languages the game supports and the fonts per language, knows the current
	/// language, translates display strings and tells its listeners when the language changes.
	/// Translations are JSON objects in Resources, one file per language code under translationFolder, mapping the
	/// base language's string to the translated one. A string may start with a context tag in square brackets
	/// ("[genre]Pop") that tells apart equal strings of different meaning; the tag is never shown.
	/// </summary>
	public class gtLocalizationManager : gtScriptableObject<gtLocalizationManager>
	{
		private const string localizationManagerAssetName = "LocalizationManager";
		private const string languagePrefsKey = "language";

		public SupportedLanguages supportedLanguages = new SupportedLanguages();
		public List<LocalizedFontType> fontTypes = new List<LocalizedFontType>();
		public string translationFolder = "GameContent/Localization";

		private static readonly gtEventHandler languageChangeHandler = new gtEventHandler();

		private LanguageInfo currentLanguage;
		private Dictionary<string, string> translations = new Dictionary<string, string>();

		/// <summary>
		/// The language the game is shown in; null when there is no manager.
		/// </summary>
		public static LanguageInfo CurrentLanguage
		{
			get { return Exists() ? instance.currentLanguage : null; }
		}

		override protected string GetAssetName()
		{
			return localizationManagerAssetName;
		}

		override protected void OnCreate()
		{
			if (supportedLanguages == null)
			{
				supportedLanguages = new SupportedLanguages();
			}
			if (supportedLanguages.languages.Count == 0)
			{
				// Without a language list the game is in English only.
				LanguageInfo english = new LanguageInfo();
				english.LanguageCode = "en";
				english.Name = "English";
				english.NativeName = "English";
				english.IsPrimaryLanguage = true;
				supportedLanguages.languages.Add(english);
				supportedLanguages.PrimaryLanguage = "en";
			}
			if (fontTypes == null)
			{
				fontTypes = new List<LocalizedFontType>();
			}

			string code = PlayerPrefs.GetString(languagePrefsKey, string.Empty);
			if (string.IsNullOrEmpty(code) || supportedLanguages.FindLanguageByCode(code) == null)
			{
				code = Application.isPlaying ? pellaNo.Utilities.gtDevice.GetDeviceLanguageCode() : GetBaseLanguageCode();
			}
			SelectLanguage(code);
		}

		/// <summary>
		/// Code of the primary language, the one the game's strings are written in.
		/// </summary>
		public string GetBaseLanguageCode()
		{
			if (supportedLanguages == null)
			{
				return null;
			}
			if (!string.IsNullOrEmpty(supportedLanguages.PrimaryLanguage))
			{
				return supportedLanguages.PrimaryLanguage;
			}
			for (int i = 0; i < supportedLanguages.languages.Count; i++)
			{
				if (supportedLanguages.languages[i].IsPrimaryLanguage)
				{
					return supportedLanguages.languages[i].LanguageCode;
				}
			}
			return supportedLanguages.languages.Count > 0 ? supportedLanguages.languages[0].LanguageCode : null;
		}

		public static string GetCurrentLanguageCode()
		{
			LanguageInfo language = CurrentLanguage;
			return language != null ? language.LanguageCode : "en";
		}

		public static List<LanguageInfo> GetListOfSupportedLanuages()
		{
			if (!Exists() || instance.supportedLanguages == null)
			{
				return new List<LanguageInfo>();
			}
			return instance.supportedLanguages.languages;
		}

		/// <summary>
		/// The font type of that name, with an entry for the current language.
		/// </summary>
		public static LocalizedFontType GetFontType(string fontTypeName)
		{
			if (!Exists() || instance.fontTypes == null)
			{
				return null;
			}
			for (int i = 0; i < instance.fontTypes.Count; i++)
			{
				if (instance.fontTypes[i].FontTypeName == fontTypeName)
				{
					instance.fontTypes[i].CheckForLanguage(GetCurrentLanguageCode());
					return instance.fontTypes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The text of a string without its leading context tag: "[genre]Pop" gives "Pop".
		/// </summary>
		public static string RemoveTagFromString(string str)
		{
			if (string.IsNullOrEmpty(str) || str[0] != '[')
			{
				return str;
			}
			int close = str.IndexOf(']');
			if (close < 0)
			{
				return str;
			}
			return str.Substring(close + 1);
		}

		/// <summary>
		/// The string in the current language; the string itself (without its tag) when there is no translation.
		/// </summary>
		public string GetLocalizedString(string baseString)
		{
			if (string.IsNullOrEmpty(baseString))
			{
				return baseString;
			}
			string translated;
			if (translations.TryGetValue(baseString, out translated) && !string.IsNullOrEmpty(translated))
			{
				return translated;
			}
			return RemoveTagFromString(baseString);
		}

		public static void AddLanguageChangeListener(gtEventHandler.CallbackFunction listener)
		{
			languageChangeHandler.AddCallback(LocalizationEventType.LanguageChanged, listener);
		}

		public static void RemoveLanguageChangeListener(gtEventHandler.CallbackFunction listener)
		{
			languageChangeHandler.RemoveCallbacks(LocalizationEventType.LanguageChanged, listener);
		}

		public static void ClearLanguageChangeListeners()
		{
			languageChangeHandler.RemoveCallbacks(LocalizationEventType.LanguageChanged);
		}

		/// <summary>
		/// Makes the language of that code (or the base language when it isn't supported) current and loads its
		/// translations.
		/// </summary>
		private void SelectLanguage(string languageCode)
		{
			LanguageInfo language = string.IsNullOrEmpty(languageCode) ? null : supportedLanguages.FindLanguageByCode(languageCode);
			if (language == null)
			{
				language = supportedLanguages.FindLanguageByCode(GetBaseLanguageCode() ?? "en");
			}
			currentLanguage = language;
			LoadTranslations();
		}

		private void LoadTranslations()
		{
			translations = new Dictionary<string, string>();
			if (currentLanguage == null || currentLanguage.LanguageCode == GetBaseLanguageCode())
			{
				return;
			}

			TextAsset file = Resources.Load<TextAsset>(translationFolder + "/" + currentLanguage.LanguageCode);
			if (file == null)
			{
				gtLogger.LogWarning("managers", "No translations for language {0} in {1}.", currentLanguage.LanguageCode, translationFolder);
				return;
			}
			JSONNode json = JSON.Parse(file.text);
			if (json == null)
			{
				gtLogger.LogWarning("managers", "Could not parse the translations of language {0}.", currentLanguage.LanguageCode);
				return;
			}
			foreach (KeyValuePair<string, JSONNode> pair in json.AsObject)
			{
				translations[pair.Key] = (string)pair.Value;
			}
		}
	}
}
