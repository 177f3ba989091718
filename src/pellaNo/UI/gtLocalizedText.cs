using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using pellaNo.Objects;
using pellaNo.Localization;
using pellaNo.Manager;
using System.Collections.Generic;

namespace pellaNo.UI
{
	/// <summary>
	/// A simple text component. 
	/// </summary>	
	[AddComponentMenu( "UI/Localized Text", 12)]
	public class gtLocalizedText : gtUIText
	{
		/// <summary>
		/// Name of associated stringtable to look up in
		/// </summary>
		public string 					StringTableName;

		/// <summary>
		/// The fonts associated with this object
		/// </summary>
		[HideInInspector]
		public LocalizedFontType		FontType;

		/// <summary>
		/// Fonts kept per language.
		/// </summary>
		public List<LocalizedFont>		LocalizedFonts = new List<LocalizedFont>();

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <value>
        /// The localized text.
        /// </value>
        public string LocalizedText
		{
			get
			{
				//If we have a valid a) string table and b) manager
				if(!string.IsNullOrEmpty(StringTableName) && gtStringManager.Exists())
				{
					//Use that to return the value for this string
					string result = gtStringManager.Instance.GetString(StringTableName);
					// An empty or missing table string falls back to the text already on the
					// component.
					if(!string.IsNullOrEmpty(result))
						return result;
				}
				return text;
			}
		}
		

		/// <summary>
		/// Called by the MenuItems script
		/// </summary>
		/// <returns></returns>
		private static gtLocalizedText CreateUILocalizedText_Editor()
		{
			return CreateUILocalizedText("Text(Localized)", false);
		}
		
		/// <summary>
		/// Creates a gtiLocalizedText object
		/// </summary>
		/// <param name="name">The name of the UI Text</param>
		/// <param name="ignoreHierarchy">Set to ignore the scene hierarchy</param>
		/// <returns></returns>
		public static gtLocalizedText CreateUILocalizedText(string name = "Text(Localized)", bool ignoreHierarchy = true)
		{
			GameObject obj = new GameObject(name, 
				typeof(RectTransform), 
				typeof(CanvasRenderer),
				typeof(gtLocalizedText));
			gtLocalizedText text = obj.GetComponent<gtLocalizedText>();
			text.StringTableName	= string.Empty;
			text.text 				= "New Text";
			text.Colour				= Color.black;
			gtUIObject.AttachToHierarchy(text.transform, ignoreHierarchy);
			return text;
		}

		/// <summary>
		/// Refresh the text to reflect a language change
		/// </summary>
		/// <param name="pEvent">Language change event</param>
		public void Refresh(gtEvent pEvent = null)
		{
			//Get the Font
			if(FontType != null && !string.IsNullOrEmpty(FontType.FontTypeName))
			{
				string currentLCode = gtLocalizationManager.GetCurrentLanguageCode();
				// Takes the manager's current definition of the font type when one is found, else
				// keeps the existing one.
				LocalizedFontType newFont = gtLocalizationManager.GetFontType(FontType.FontTypeName);
				if(newFont != null)
					FontType = newFont;
				// The font lookup result is used without a null check.
				LocalizedFont locFont = FontType.GetFont(currentLCode);
				font = locFont.LocFont;
				fontSize = locFont.FontSize;
			}
			else
			{
				// Without a font type, the built-in Arial at size 14 is used.
				font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
				fontSize = 14;
			}

			text = LocalizedText;
		}

		#region Unity Functions
		/// <summary>
		/// Start this instance.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			// Remove before add keeps a single subscription if Start runs again.
			gtLocalizationManager.RemoveLanguageChangeListener(Refresh);
			gtLocalizationManager.AddLanguageChangeListener(Refresh);
		}
		
		/// <summary>
		/// This method is called when the object is enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
		}
		
		/// <summary>
		/// This method is called when the object is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			gtLocalizationManager.RemoveLanguageChangeListener(Refresh);
			base.OnDestroy();
		}
		
		#endregion
	}	
}
