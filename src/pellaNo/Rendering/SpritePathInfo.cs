/*
 * Builds the .blsp file name for a sprite from either a resource name or a width, height and hash,
 * with an optional language code suffix.
 */
using UnityEngine;

namespace pellaNo.Rendering
{
	public class SpritePathInfo
	{
		public uint spriteHash;

		public string resourceName = string.Empty;

		public int spriteWidth = -1;

		public int spriteHeight = -1;

		public string langCode = string.Empty;

		public SpritePathInfo(string resourceName, string langCode = "")
		{
			this.resourceName = resourceName;
			this.langCode = langCode;
		}

		public SpritePathInfo(int spriteWidth, int spriteHeight, uint spriteHash, string langCode = "")
		{
			this.spriteWidth = spriteWidth;
			this.spriteHeight = spriteHeight;
			this.spriteHash = spriteHash;
			this.langCode = langCode;
		}

		/// <summary>
		/// A resource name wins over the hash fields and gets "_2x" when gtScreen.Use2xAssets() is
		/// true; "hud" with code "fr" gives "hud_2x_fr.blsp", or "hud_fr.blsp" without 2x. Hash
		/// names never get "_2x": 64, 32 and hash 7 give "bl2d_64_32_7.blsp". An empty langCode, or
		/// useLangCode set to false, drops the language part.
		/// </summary>
		public string GetBLSPName(bool useLangCode)
		{
			if (!string.IsNullOrEmpty(resourceName))
			{
				string text = string.Empty;
				if (gtScreen.Use2xAssets())
				{
					text = "_2x";
				}
				if (!useLangCode || string.IsNullOrEmpty(langCode))
				{
					return string.Format("{0}{1}.blsp", resourceName, text);
				}
				return string.Format("{0}{1}_{2}.blsp", resourceName, text, langCode);
			}
			if (spriteWidth != -1 && spriteHeight != -1 && spriteHash != 0)
			{
				if (!useLangCode || string.IsNullOrEmpty(langCode))
				{
					return string.Format("bl2d_{0}_{1}_{2}.blsp", spriteWidth, spriteHeight, spriteHash);
				}
				return string.Format("bl2d_{0}_{1}_{2}_{3}.blsp", spriteWidth, spriteHeight, spriteHash, langCode);
			}
			// Neither form is usable, so it logs a warning and returns fixed text rather than
			// throwing.
			gtLogger.LogWarning("rendering", "Attempting to get BLSP name for an invalid SpritePathInfo");
			return "Invalid Sprite Path Info";
		}
	}
}
