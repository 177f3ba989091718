using System;

namespace pellaNo.Localization
{
	/// <summary>
	/// Class to hold the language info, which contains what the language code is, the native name, english name, if its a RIGHT
	/// to LEFT language, and if its the primary language.
	/// </summary>
	[Serializable]
	public class LanguageInfo
	{
		/// <summary>
		/// Set for languages written right to left.
		/// </summary>
		public bool IsRightLeft;
		public bool IsPrimaryLanguage;
		public string LanguageCode = string.Empty;
		/// <summary>
		/// Holds a second code for the same language, empty when there is none.
		/// </summary>
		public string AltLanguageCode = string.Empty;
		public string Name = string.Empty;
		public string NativeName = string.Empty;
	}
}
