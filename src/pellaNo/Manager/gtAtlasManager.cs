/*
 * Holds the per-atlas settings from TextureAtlasInfo and, at play time, builds one gtTextureAtlas
 * per entry, choosing the 2x data when the screen asks for 2x assets and that data is assigned.
 * Lookups then search that array by name. The batch loader path clears an atlas, reuses the
 * sprites it can already find and starts async loads for the rest, counting them down in a shared
 * set so the done callback fires once they have all reported. The remaining helpers convert
 * between Unity texture formats and gtPixelFormat and compute row strides and data sizes for blta
 * pixel data. Initialize must run before lookups, clearing or cleanup can find any atlases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Rendering;

namespace pellaNo.Manager
{
	/// <summary>
	/// Size defaults to 1024 by 1024 and format to RGBA_4444; blta2x is used instead of blta only
	/// when 2x assets are in use and it is assigned.
	/// </summary>
	[Serializable]
	public class TextureAtlasInfo
	{
		public string atlasName = string.Empty;
		public Vector2 size = new Vector2(1024.0f, 1024.0f);
		public gtAtlasManager.gtPixelFormat pixelFormat = gtAtlasManager.gtPixelFormat.RGBA_4444;
		public TextAsset blta;
		public TextAsset blta2x;
		[HideInInspector] public bool showAtlas = false;
	}
	
	public static class gtAtlasManager
	{
		/// <summary>
		/// Only these three formats are handled by the conversion, naming and size helpers below;
		/// any other value falls to their default cases.
		/// </summary>
		public enum gtPixelFormat
		{
			RGB_888 = 1,
			RGBA_8888 = 2,
			RGBA_4444 = 5,
		}

		const HideFlags EditorAtlasFlag = (HideFlags)20;

		/// <summary>
		/// textureAtlases is stored in every mode, but atlases is built only while playing, so it
		/// stays null until Initialize has run during play and lookups until then log an error and
		/// return null.
		/// </summary>
		static TextureAtlasInfo[]		textureAtlases;
		static gtTextureAtlas[]			atlases;

		/// <summary>
		/// Replaces any earlier atlases with a fresh array, one entry per info in the same order;
		/// an empty input gives an empty array.
		/// </summary>
		public static void Initialize(TextureAtlasInfo[] _textureAtlases)
		{
			textureAtlases = _textureAtlases;

			if (Application.isPlaying)
			{
				atlases = new gtTextureAtlas[textureAtlases.Length];
				
				for (int i = 0; i < textureAtlases.Length; ++i)
				{
					if (atlases[i] == null && Application.isPlaying)
					{
						// Example: with 2x assets in use but blta2x unassigned, the entry falls
						// back to blta and Is2xMode is not set here.
						if(gtScreen.Use2xAssets() && textureAtlases[i].blta2x)
						{
							atlases[i] = new gtTextureAtlas(textureAtlases[i].atlasName,
							                                textureAtlases[i].size,
							                                textureAtlases[i].pixelFormat,
							                                textureAtlases[i].blta2x);
							
							atlases[i].Is2xMode = true;
						}
						else
						{
							atlases[i] = new gtTextureAtlas(textureAtlases[i].atlasName,
						                               	textureAtlases[i].size,
						                               	textureAtlases[i].pixelFormat,
						                               	textureAtlases[i].blta);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Creates the game manager first if there is none, then does a linear, case-sensitive
		/// search; a miss, or no atlases built yet, logs an error and returns null.
		/// </summary>
		public static gtTextureAtlas GetAtlasByName(string atlasName)
		{
			if(!gtGameManager.Instance)
				gtGameManager.CreateGameManager();
			
			if(gtGameManager.Instance && atlases != null)
			{
				for(int i = 0; i < atlases.Length; i++)
				{
					if(atlases[i].AtlasName == atlasName)
					{
						return atlases[i];
					}
				}
			}
			gtLogger.LogError("managers", "Atlas \"" + atlasName + "\" not found.");
			return null;
		}
		
		/// <summary>
		/// Both sides are lowercased, so "HUD" matches an atlas named "hud"; the error message
		/// shows the lowercased name.
		/// </summary>
		public static gtTextureAtlas GetAtlasByNameLowerCase(string atlasName)
		{
			if(!gtGameManager.Instance)
				gtGameManager.CreateGameManager();
				
			atlasName = atlasName.ToLower();
			if(gtGameManager.Instance && atlases != null)
			{
				for(int i = 0; i < atlases.Length; i++)
				{
					if(atlases[i].AtlasName.ToLower() == atlasName)
					{
						return atlases[i];
					}
				}
			}
			gtLogger.LogError("managers", "Atlas \"" + atlasName + "\" not found.");
			return null;	
		}
		
		/// <summary>
		/// Searches the game manager's textureAtlases list rather than the array given to
		/// Initialize, and returns null without logging on a miss.
		/// </summary>
		public static TextureAtlasInfo GetAtlasInfoByName(string atlasName)
		{
			if(!gtGameManager.Instance)
				gtGameManager.CreateGameManager();
				
			for(int i = 0; i < gtGameManager.Instance.textureAtlases.Length; i++)
			{
				if(gtGameManager.Instance.textureAtlases[i].atlasName == atlasName)
				{
					return gtGameManager.Instance.textureAtlases[i];
				}
			}
			return null;	
		}
		
		/// <summary>
		/// Any unlisted Unity format maps to RGBA_8888, which the reverse map turns into ARGB32, so
		/// such a format does not survive a round trip.
		/// </summary>
		public static gtAtlasManager.gtPixelFormat UnityTexFmtToGtPixFmt(TextureFormat inputFormat)
		{
			switch( inputFormat )
			{
				case TextureFormat.RGB24: return gtAtlasManager.gtPixelFormat.RGB_888;
				case TextureFormat.RGBA4444: return gtAtlasManager.gtPixelFormat.RGBA_4444;
				case TextureFormat.ARGB32: return gtAtlasManager.gtPixelFormat.RGBA_8888;
				default: return gtAtlasManager.gtPixelFormat.RGBA_8888;
			}
		}
		
		public static TextureFormat GtPixFmtToUnityTexFmt(gtPixelFormat inputFormat)
		{
			switch(inputFormat)
			{
				case gtPixelFormat.RGB_888:     return TextureFormat.RGB24;
				case gtPixelFormat.RGBA_4444:   return TextureFormat.RGBA4444;
				case gtPixelFormat.RGBA_8888:   return TextureFormat.ARGB32;
				default:                        return TextureFormat.ARGB32;
			}
		}

		/// <summary>
		/// A null loader from this call is logged and ignored by the overload below.
		/// </summary>
		public static void LoadBLB2IntoAtlas(TextAsset blb2File, gtTextureAtlas intoAtlas, gtFlashScene.SpritesLoadedCallback doneCB)
		{
			gtBatch2DLoader loader = gtBatch2DLoader.LoadBatch2DLoaderInt(blb2File, intoAtlas);
			LoadBLB2IntoAtlas(loader, doneCB);
		}

		/// <summary>
		/// State handed to each async sprite load; spritesToLoad is the same set object for every
		/// sprite of one batch, which lets OnSpriteLoaded tell when the last one has finished.
		/// </summary>
		private class BatchedSpriteData
		{
			public gtTextureAtlas currentAtlas	                                    ;
			public Batch2DSpriteEntry spriteEntry	                                ;
			public gtFlashScene.SpritesLoadedCallback doneCB	                    ;
			public HashSet<string> spritesToLoad                                    ;
			
			public BatchedSpriteData(gtTextureAtlas currentAtlas,
				Batch2DSpriteEntry spriteEntry,
				gtFlashScene.SpritesLoadedCallback doneCB,
				HashSet<string> spritesToLoad)
			{
				this.currentAtlas = currentAtlas;
				this.spriteEntry = spriteEntry;
				this.doneCB = doneCB;
				this.spritesToLoad = spritesToLoad;
			}
		}

		
		public static void LoadBLB2IntoAtlas(gtBatch2DLoader loader, gtFlashScene.SpritesLoadedCallback doneCB)
		{
			if(loader == null)
			{
				gtLogger.LogError("managers", "Couldn't get HUD Atlas batch");
				return;
			}
			
			// The warning reads WrittenCoords before ClearAtlas(true) runs, so the count it
			// reports is the content being replaced.
			gtTextureAtlas currentAtlas = loader.pTextureAtlas;
			currentAtlas.BatchLoader = loader;
			if (currentAtlas.WrittenCoords.Count > 0)
			{
				gtLogger.LogWarning("rendering", "Adding batched sprites to texture atlas \"" + currentAtlas.AtlasName + "\", which already contains " + currentAtlas.WrittenCoords.Count + " sprites. This may cause visual artifacts.");
			}
			
			currentAtlas.ClearAtlas(true);
	

			// One set is shared by every pending load. doneCB fires when the last queued sprite
			// finishes. If every sprite was already cached, doneCB is called once the loop ends.
			HashSet<string> spritesToLoad = new HashSet<string>();
			bool anyQueued = false;

			for(int i = 0 ; i < loader.pSprites.Length; i++ )	
			{
				Batch2DSpriteEntry spriteEntr = loader.pSprites[i];
				// A sprite the atlas already holds, matched by width, height and data hash, is
				// stored again without image data instead of being reloaded.
				gtStoredSprite curSprite = currentAtlas.GetSpriteFromData(spriteEntr.width, spriteEntr.height, spriteEntr.dataHash);
				if(curSprite == null)
				{
					SpritePathInfo spriteBLSPPath = new SpritePathInfo(spriteEntr.width, spriteEntr.height, (uint)spriteEntr.dataHash, gtLocalizationManager.GetCurrentLanguageCode());
					// The name includes the current language code and is added before the load
					// starts so OnSpriteLoaded can find it; two entries with the same name count
					// once in the set, and the later callback finds nothing to remove.
					spritesToLoad.Add(spriteBLSPPath.GetBLSPName(false));

					anyQueued = true;
					BatchedSpriteData callbackData = new BatchedSpriteData(currentAtlas, spriteEntr, doneCB, spritesToLoad);
					SpriteInfo.LoadSpriteDataAsync(OnSpriteLoaded, spriteBLSPPath, callbackData);
				}
				else
				{
					currentAtlas.StoreNewSprite(curSprite,null);//Just nees to get the atlas 
				}	
			}

			if(!anyQueued && doneCB != null)
			{
				doneCB(true);
			}
		}
		
		/// <summary>
		/// A failed load is logged but still removed from the pending set, so doneCB is still
		/// called with true once every queued name has reported; a callback whose name is not in
		/// the set changes nothing.
		/// </summary>
		public static void OnSpriteLoaded(SpriteInfo newSprite, byte[] imageData, SpritePathInfo spritePathInfo, object data)
		{
			BatchedSpriteData callbackData = (BatchedSpriteData)data;
			gtTextureAtlas currentAtlas = callbackData.currentAtlas;
			Batch2DSpriteEntry spriteEntr = callbackData.spriteEntry;
			gtFlashScene.SpritesLoadedCallback doneCB = callbackData.doneCB;

			if(newSprite == null)
			{
				gtLogger.LogError("managers", "No Sprite found to add to atlas");
			}
			else
			{
				currentAtlas.StoreNewSprite(new gtStoredSprite(newSprite,spriteEntr),imageData);
			}
			
			if(callbackData.spritesToLoad != null && callbackData.spritesToLoad.Contains(spritePathInfo.GetBLSPName(false)))
			{
				callbackData.spritesToLoad.Remove(spritePathInfo.GetBLSPName(false));
				if(callbackData.spritesToLoad.Count == 0 && doneCB != null)
				{
					doneCB(true);	
				}
			}		
		}
		
		
		
		/// <summary>
		/// Calculates the image data size that will be read from the binary blta files
		/// </summary>
		/// <returns><c>size of the data block in bytes</c>.</returns>
		/// <param name="pixFmt">Pixel format.</param>
		/// <param name="width">Image width.</param>
		/// <param name="height">Image height.</param>
		public static int CalculateImageDataSize(gtPixelFormat pixFmt, int width, int height)
		{
			// Example: RGB_888 at width 5 is 120 bits, 15 bytes, padded to a 16-byte stride; times
			// a height of 3 this gives 48 bytes.
			return CalculatePixelRowStride(pixFmt, width) * height;
		}
		
		/// <summary>
		/// Atlases that have blta data are kept unless clearBlta is set; fullClear is passed on to
		/// each ClearAtlas call.
		/// </summary>
		public static void ClearAtlases(bool fullClear = false, bool clearBlta = false)
		{
			gtLogger.LogWarning("rendering", "Clearing all texture atlases");
			
			if(atlases == null || atlases.Length < 1) 
				return;

			for(int i = 0; i < atlases.Length; i++)
			{
				if(atlases[i].BltaData == null || clearBlta)
				{
					atlases[i].ClearAtlas(fullClear);
				}
			}
		}
		
		/// <summary>
		/// Destroys each atlas material, and its main texture as well only when the atlas has no
		/// blta data; the atlases array itself is kept.
		/// </summary>
		public static void Cleanup()
		{
			if(atlases == null || atlases.Length < 1) 
				return;
			
			for(int i = 0; i < atlases.Length; i++)
			{
				if (atlases[i].AtlasMaterial)
				{
					if (atlases[i].AtlasMaterial.mainTexture && !atlases[i].BltaData)
					{
						UnityEngine.Object.DestroyImmediate(atlases[i].AtlasMaterial.mainTexture);
					}
					
					UnityEngine.Object.DestroyImmediate(atlases[i].AtlasMaterial);
				}
			}
		}

		/// <summary>
		/// Returns lowercase names for the three known formats and "invalid" for anything else.
		/// </summary>
		public static string GetPixelFormatString(gtPixelFormat pixelFormat)
		{
			switch (pixelFormat)
			{
				case gtPixelFormat.RGB_888:
					return "rgb_888";
				case gtPixelFormat.RGBA_4444:
					return "rgba_4444";
				case gtPixelFormat.RGBA_8888:
					return "rgba_8888";
				default:
					return "invalid";
			}
		}
			
		// Pixel format conversions
		
		/// <summary>
		/// Calculate how big a pixel is in bits
		/// </summary>
		/// <returns><c>pixel size in bits</c>.</returns>
		/// <param name="pixFmt">Pixel format.</param>
		private static int CalculateBitsPerPixel(gtPixelFormat pixFmt)
		{
			// An unknown format gives 0 bits, which makes its stride and image size 0.
			switch( pixFmt )
			{
				case gtPixelFormat.RGBA_4444: return 16;
				case gtPixelFormat.RGB_888: return 24;
				case gtPixelFormat.RGBA_8888: return 32;
				default: return 0;
			}
		}
		
		/// <summary>
		/// Offset the curr offset by dword alignment bytes
		/// </summary>
		/// <returns><c>aligned offset in bytes</c>.</returns>
		/// <param name="currOffsetInBytes">Curr offset in bytes.</param>
		private static int BlWordAlignOffset(int currOffsetInBytes)
		{
			// Rounds up to the next multiple of 4 by adding 3 and clearing the low two bits: 15
			// becomes 16, and 16 stays 16.
			return (currOffsetInBytes + 3) & ~0x3;
		}
		
		/// <summary>
		///  below calculation shows how to calculate pitch (row-stride) in bytes.
		/// </summary>
		/// <returns><c>row stride in bytes</c>.</returns>
		/// <param name="pixFmt">Pixel format.</param>
		/// <param name="width">Image row width in pixels.</param>
		private static int CalculatePixelRowStride(gtPixelFormat pixFmt, int width)
		{
			// Bits per row are a multiple of 8 for all three formats, so the division by 8 loses
			// nothing; RGBA_4444 at width 3 is 48 bits, 6 bytes, padded to 8.
			int imageRowBitSize = CalculateBitsPerPixel(pixFmt) * width;
			int imageRowByteSize = imageRowBitSize / 8;
			return BlWordAlignOffset(imageRowByteSize);
		}	
	}
}
