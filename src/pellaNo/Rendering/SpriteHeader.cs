/*
 * Serializable description of a sprite that SpriteInfo uses to find and load its data, either by
 * resource name or by width, height and hash.
 */
using System;
using UnityEngine;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SpriteHeader
	{
		public SpriteInfo.SpriteType spriteType;

		public string spriteName = string.Empty;

		public int spriteWidth;

		public int spriteHeight;

		public int hashValue;

		public Color spriteColor = Color.white;

		private bool loadByName;

		private bool isFullSWF;

		private string resourceName = string.Empty;

		public string ResourceName
		{
			get
			{
				return resourceName;
			}
		}

		public bool LoadByName
		{
			get
			{
				return loadByName;
			}
		}

		public bool IsFullSWF
		{
			get
			{
				return isFullSWF;
			}
		}

		public bool IsEmptyCustomizationSprite
		{
			get
			{
				// Markers are never empty. Any other sprite is empty when its resource name is
				// "none" or when width, height and hash are all -1.
				return spriteType != SpriteInfo.SpriteType.Marker && (resourceName == "none" || (spriteWidth == -1 && spriteHeight == -1 && hashValue == -1));
			}
		}

		public string SpriteName
		{
			get
			{
				// spriteName may carry a slot after '$'. For example, "hat&&$head" gives
				// SpriteName "hat" and SlotName "head".
				return spriteName.Split('$')[0].TrimEnd('&');
			}
		}

		public string SlotName
		{
			get
			{
				string[] array = spriteName.Split('$');
				if (array.Length > 1)
				{
					return array[1];
				}
				return string.Empty;
			}
		}

		public SpriteHeader()
		{
		}

		/// <summary>
		/// Only this constructor sets resourceName, loadByName and isFullSWF. The parameterless one
		/// leaves them empty and false.
		/// </summary>
		public SpriteHeader(string spriteName, string resourceName, bool loadByName, bool isFullSWF)
		{
			this.spriteName = spriteName;
			this.resourceName = resourceName;
			this.loadByName = loadByName;
			this.isFullSWF = isFullSWF;
		}
	}
}
