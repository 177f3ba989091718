using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using pellaNo.Manager;

namespace pellaNo.UI
{
	/// <summary>
	/// A UnityEngine.UI.Image that changes images based on a language change
	/// </summary>
	[AddComponentMenu( "UI/Localized Image", 11)]
	public class gtLocalizedImage : gtImage
	{
		/// <summary>
		/// One language code mapped to a sprite and tint; the first matching entry wins.
		/// </summary>
		[Serializable]
		public class LocalizeSprites
		{
			public string		LangCode;
			public Sprite		LocSprite;
			public Color		LocSpriteColour = Color.white;
		}

		///The sprite properties for individual languages
		[HideInInspector]
		public List<LocalizeSprites>	LocalizationImages = new List<LocalizeSprites>();		

		
		/// <summary>
		/// Called by the MenuItems script
		/// </summary>
		/// <returns></returns>
		private static gtLocalizedImage CreateUILocalizedImage_Editor()
		{
			return CreateUILocalizedImage("Image(Localized)", false);
		}
		
		/// <summary>
		/// Creates a gtiLocalizedImage object
		/// </summary>
		/// <param name="name"></param>
		/// <param name="ignoreHierarchy"></param>
		/// <returns></returns>
		public static gtLocalizedImage CreateUILocalizedImage(string name = "Image(Localized)", bool ignoreHierarchy = true)
		{
			GameObject obj = new GameObject(name, 
			                                typeof(RectTransform), 
			                                typeof(CanvasRenderer),
			                                typeof(gtLocalizedImage));
			gtLocalizedImage image = obj.GetComponent<gtLocalizedImage>();
			gtUIObject.AttachToHierarchy(image.transform, ignoreHierarchy);
			return image;
		}

		/// <summary>
		/// Updates this object's language information
		/// </summary>
		public void UpdateLanguageLists()
		{
		}


		#region Unity functions

		/// <summary>
		/// This method is called when the object is enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			UpdateLanguageLists ();
		}
		
		/// <summary>
		/// Remove language change listener on destroy
		/// </summary>
		protected override void OnDestroy()
		{
			// Undoes the listener added in LoadAssets.
			gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
			base.OnDestroy();
		}
		
		#endregion
		
		/// <summary>
		/// Called when a language change event occurs, but not the first one (ie: new language != default language) - would be if the player changes language after initial textures are applied.
		/// </summary>
		/// <param name="locEvent"></param>
		protected virtual void OnLanguageChange(gtEvent locEvent)
		{
			// Cast assumes every language change event is a gtLocalizationEvent; any other event
			// throws.
			gtLocalizationEvent le = (gtLocalizationEvent)locEvent;
			var langInfo = le.LanguageInfo;
			if(langInfo == null)
			{
				gtLogger.LogError("managers", gtErrorCode.BadOperation, "No LanguageInfo");
				return;
			}
			
			//Find the sprite to apply
			for(int i = 0; i < LocalizationImages.Count; i++)
			{
				
				//For each code, if we have the same languagecode in image list, apply localized sprite
				if(langInfo.LanguageCode == LocalizationImages[i].LangCode)
				{
					//Set the sprite from our localization images list
					sprite = LocalizationImages[i].LocSprite;
					// The colour is applied even if the entry's sprite is null.
					color = LocalizationImages[i].LocSpriteColour;
					// Stops at the first match; later entries with the same code are ignored.
					break;
				}
			}
		}


        /// <summary>
        /// Load the sprites with a 2x assets
        /// </summary>
        protected override void LoadAssets()
        {
            // Without a current language nothing is subscribed, so later language changes are also
            // missed.
            if (gtLocalizationManager.CurrentLanguage != null)
            {
                // Remove before add so calling this again never registers the listener twice.
                gtLocalizationManager.RemoveLanguageChangeListener(OnLanguageChange);
                // The base 2x lookup is not called; the localized sprite replaces it.
                gtLocalizationManager.AddLanguageChangeListener(OnLanguageChange);

                for (int i = 0; i < LocalizationImages.Count; i++)
                {
                    //For each code, if we have the same languagecode in image list, apply localized sprite
                    if (gtLocalizationManager.CurrentLanguage.LanguageCode == LocalizationImages[i].LangCode)
                    {
                        //Set the image
                        if (LocalizationImages[i].LocSprite != null)
                        {
                            //Check for 2x
                            CustIconCache iconCache = GameManager.Instance != null ? GameManager.Instance.GetGtComponent<CustIconCache>() : null;
                            // GameManager.Instance is checked for null above, as in the
                            // base class.
                            if(gtScreen.Use2xAssets() && iconCache != null)
                            {
                                // The localized sprite is passed as the second argument; its
                                // effect depends on GetIconFromCache.
                                sprite = iconCache.GetIconFromCache(LocalizationImages[i].LocSprite.name, LocalizationImages[i].LocSprite);
                            }
                            else
                            {
                                sprite = LocalizationImages[i].LocSprite;
                            }
                        }
                        color = LocalizationImages[i].LocSpriteColour;
                        break;
                    }
                }
            }
        }

    }
}
