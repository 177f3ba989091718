/*
 * Holds a sprite's geometry and metadata and loads it from .blsp files under ExternalSprites/,
 * either at once or through callbacks. A SpriteHeader picks the path, by resource name or by
 * width, height and hash, plus the current language code. Each load tries the language-suffixed
 * file first and falls back to the file without a language suffix. The payload is read as pixel
 * format, width, height, hash, four vertices and a length-prefixed image block, whose bytes are
 * returned alongside the SpriteInfo. Marker headers skip file loading and become a SpriteInfo
 * built straight from the header.
 */
using UnityEngine;
using pellaNo.Manager;
using System;

namespace pellaNo.Rendering
{
	[Serializable]
	public class SpriteInfo
	{
		/// <summary>
		/// Receives the sprite and its image bytes. The file loaders here pass null for both on
		/// failure, and data carries the caller's object through unchanged.
		/// </summary>
		public delegate void OnSpriteLoadedAsync(SpriteInfo sprite, byte[] imageData, SpritePathInfo spritePathInfo, object data);

		/// <summary>
		/// Carries the caller's callback and path through the two-step asynchronous resource load.
		/// </summary>
		public class AsyncSpriteData
		{
			public SpriteInfo.OnSpriteLoadedAsync onLoadedCb;

			public SpritePathInfo spritePathInfo;

			public object data;

			public AsyncSpriteData(SpriteInfo.OnSpriteLoadedAsync onLoadedCb, SpritePathInfo spritePathInfo, object data = null)
			{
				this.onLoadedCb = onLoadedCb;
				this.spritePathInfo = spritePathInfo;
				this.data = data;
			}
		}

		/// <summary>
		/// Wraps the header and the caller's callback so OnCreatedSpriteFromHeaderAsync can finish
		/// the sprite before handing it on.
		/// </summary>
		public class SpriteHeaderAsyncData
		{
			public SpriteHeader header;

			public SpriteInfo.OnSpriteLoadedAsync onSpriteLoaded;

			public object data;

			public SpriteHeaderAsyncData(SpriteHeader header, SpriteInfo.OnSpriteLoadedAsync onSpriteLoaded, object data)
			{
				this.header = header;
				this.onSpriteLoaded = onSpriteLoaded;
				this.data = data;
			}
		}

		public enum SpriteType
		{
			Texture,
			LinearGradient,
			RadialGradient,
			Marker,
			Count
		}

		/// <summary>
		/// File tag and version passed to gtFileManager.LoadBlFileData when parsing .blsp data.
		/// </summary>
		public static readonly int SpriteFileDataCode = gtHelpers.FourCC('B', 'L', 'S', 'P');

		public static readonly int SpriteFileVersion = 2;

		public SpriteInfo.SpriteType spriteType;

		public string resourceName;

		public int hashVal;

		public int spriteWidth;

		public int spriteHeight;

		public gtAtlasManager.gtPixelFormat pixelformat;

		public Vector2[] verts;

		public Vector2[] uvs;

		/// <summary>
		/// Buffer index at which the image size field was read. It is -1 for sprites not read from
		/// a file.
		/// </summary>
		public int imgDataIndex = -1;

		public bool IsMarker
		{
			get
			{
				return spriteType == SpriteInfo.SpriteType.Marker;
			}
		}

		/// <summary>
		/// Allocates the four vertices and four UVs that the file readers fill in.
		/// </summary>
		public SpriteInfo()
		{
			verts = new Vector2[4];
			uvs = new Vector2[4];
		}

		/// <summary>
		/// Makes a copy with its own vertex and UV arrays, so edits to one don't affect the other.
		/// A null original gives an empty four-vertex sprite.
		/// </summary>
		public SpriteInfo(SpriteInfo originalSprite)
		{
			if (originalSprite != null)
			{
				spriteType = originalSprite.spriteType;
				resourceName = originalSprite.resourceName;
				hashVal = originalSprite.hashVal;
				spriteWidth = originalSprite.spriteWidth;
				spriteHeight = originalSprite.spriteHeight;
				pixelformat = originalSprite.pixelformat;
				imgDataIndex = originalSprite.imgDataIndex;
				verts = new Vector2[originalSprite.verts.Length];
				uvs = new Vector2[originalSprite.uvs.Length];
				for (int i = 0; i < verts.Length; i++)
				{
					verts[i] = originalSprite.verts[i];
				}
				for (int j = 0; j < verts.Length; j++)
				{
					uvs[j] = originalSprite.uvs[j];
				}
			}
			else
			{
				verts = new Vector2[4];
				uvs = new Vector2[4];
			}
		}

		/// <summary>
		/// Copies only the type, name, hash and size, and leaves the vertex and UV arrays empty. A
		/// null header only logs an error and leaves both arrays null.
		/// </summary>
		public SpriteInfo(SpriteHeader header)
		{
			if (header != null)
			{
				spriteType = header.spriteType;
				resourceName = header.ResourceName;
				hashVal = header.hashValue;
				spriteWidth = header.spriteWidth;
				spriteHeight = header.spriteHeight;
				verts = new Vector2[0];
				uvs = new Vector2[0];
			}
			else
			{
				gtLogger.LogError("rendering", "Unable to make copy of sprite header. Sprite header is null!");
			}
		}

		/// <summary>
		/// Treats verts[3] as the far corner, so it needs at least four vertices. A corner of (64,
		/// 32) gives Rect(0, -32, 64, 32).
		/// </summary>
		public Rect GetBound()
		{
			return new Rect(0f, 0f - verts[3].y, verts[3].x, verts[3].y);
		}

		/// <summary>
		/// Rejects a non-marker header that loads by name with no spriteName, or loads by hash with
		/// a zero hash, width or height; a width of 0 returns null at once. Otherwise the loaded
		/// sprite takes the header's type, since the file reader sets none. Markers load nothing
		/// and leave imgData null.
		/// </summary>
		public static SpriteInfo CreateFromSpriteHeader(SpriteHeader _sheader, out byte[] imgData)
		{
			SpriteInfo result = null;
			if (_sheader.spriteType != SpriteInfo.SpriteType.Marker)
			{
				if ((_sheader.LoadByName && string.IsNullOrEmpty(_sheader.spriteName)) || (!_sheader.LoadByName && (_sheader.hashValue == 0 || _sheader.spriteWidth == 0 || _sheader.spriteHeight == 0)))
				{
					gtLogger.LogWarning("rendering", "CreateSpriteFromHeader header info is invalid. Aborting.");
					imgData = null;
					return null;
				}
				if (_sheader.LoadByName)
				{
					result = LoadSpriteData(new SpritePathInfo(_sheader.ResourceName, gtLocalizationManager.GetCurrentLanguageCode()), out imgData);
				}
				else
				{
					result = LoadSpriteData(new SpritePathInfo(_sheader.spriteWidth, _sheader.spriteHeight, (uint)_sheader.hashValue, gtLocalizationManager.GetCurrentLanguageCode()), out imgData);
				}
				if (result == null)
				{
					return null;
				}
				result.spriteType = _sheader.spriteType;
			}
			else
			{
				imgData = null;
				result = new SpriteInfo(_sheader);
			}
			return result;
		}

		/// <summary>
		/// Uses the same validation and path choice as CreateFromSpriteHeader, but the result
		/// arrives through onSpriteLoaded. An invalid header calls that callback at once with
		/// nulls, so it must be non-null there. Markers go straight to the completion step, and
		/// only when a callback is given.
		/// </summary>
		public static void CreateFromSpriteHeaderAsync(SpriteHeader header, SpriteInfo.OnSpriteLoadedAsync onSpriteLoaded, object data)
		{
			if (header.spriteType != SpriteInfo.SpriteType.Marker)
			{
				if ((header.LoadByName && string.IsNullOrEmpty(header.spriteName)) || (!header.LoadByName && (header.hashValue == 0 || header.spriteWidth == 0 || header.spriteHeight == 0)))
				{
					gtLogger.LogWarning("rendering", "CreateSpriteFromHeader header info is invalid. Aborting.");
					onSpriteLoaded(null, null, null, data);
					return;
				}
				SpritePathInfo spritePathInfo = null;
				spritePathInfo = ((!header.LoadByName) ? new SpritePathInfo(header.spriteWidth, header.spriteHeight, (uint)header.hashValue, gtLocalizationManager.GetCurrentLanguageCode()) : new SpritePathInfo(header.ResourceName, gtLocalizationManager.GetCurrentLanguageCode()));
				LoadSpriteDataAsync(OnCreatedSpriteFromHeaderAsync, spritePathInfo, new SpriteHeaderAsyncData(header, onSpriteLoaded, data));
			}
			else if (onSpriteLoaded != null)
			{
				OnCreatedSpriteFromHeaderAsync(null, null, null, new SpriteHeaderAsyncData(header, onSpriteLoaded, data));
			}
		}

		/// <summary>
		/// Finishes a header load. A loaded sprite takes the header's type, while a failed load or
		/// a marker gets a SpriteInfo built from the header. The callback therefore never gets a
		/// null sprite from this step, though the image data stays null in that case.
		/// </summary>
		private static void OnCreatedSpriteFromHeaderAsync(SpriteInfo sprite, byte[] imageData, SpritePathInfo spritePathInfo, object data)
		{
			SpriteHeaderAsyncData spriteHeaderAsyncData = (SpriteHeaderAsyncData)data;
			if (sprite != null)
			{
				sprite.spriteType = spriteHeaderAsyncData.header.spriteType;
			}
			else
			{
				sprite = new SpriteInfo(spriteHeaderAsyncData.header);
			}
			if (spriteHeaderAsyncData.onSpriteLoaded != null)
			{
				spriteHeaderAsyncData.onSpriteLoaded(sprite, imageData, spritePathInfo, spriteHeaderAsyncData.data);
			}
		}

		/// <summary>
		/// Tries the language-suffixed file, then the plain one. An error is logged only when the
		/// fallback also fails to produce an asset. On a non-OK parse result both the sprite and
		/// imageData come back null.
		/// </summary>
		public static SpriteInfo LoadSpriteData(SpritePathInfo spritePathInfo, out byte[] imageData)
		{
			string bLSPName = spritePathInfo.GetBLSPName(true);
			bool foundLanguageFile = true;
			TextAsset textAsset = gtFileManager.LoadResource<TextAsset>(new AssetPath("ExternalSprites/", bLSPName, string.Empty));
			if (textAsset == null)
			{
				bLSPName = spritePathInfo.GetBLSPName(false);
				textAsset = gtFileManager.LoadResource<TextAsset>(new AssetPath("ExternalSprites/", bLSPName, string.Empty));
				foundLanguageFile = false;
			}
			if (textAsset == null || textAsset.bytes == null)
			{
				if (!foundLanguageFile)
				{
					gtLogger.LogError("rendering", "Couldn't load sprite from resources: " + spritePathInfo.resourceName);
				}
				imageData = null;
				return null;
			}
			gtBuffer buffer;
			gtErrorCode gtErrorCode = gtFileManager.LoadBlFileData(textAsset.bytes, SpriteFileDataCode, SpriteFileVersion, out buffer);
			if (gtErrorCode == gtErrorCode.GT_ALL_OK)
			{
				// Payload order is pixel format, width, height, hash, four vertices, then an int
				// size followed by that many image bytes. UVs are not in the file and are zeroed.
				buffer.BeginRead();
				SpriteInfo spriteInfo = new SpriteInfo();
				spriteInfo.pixelformat = (gtAtlasManager.gtPixelFormat)buffer.ReadInt32();
				spriteInfo.spriteWidth = buffer.ReadInt32();
				spriteInfo.spriteHeight = buffer.ReadInt32();
				spriteInfo.hashVal = buffer.ReadInt32();
				spriteInfo.verts[0] = buffer.ReadVector2();
				spriteInfo.verts[1] = buffer.ReadVector2();
				spriteInfo.verts[2] = buffer.ReadVector2();
				spriteInfo.verts[3] = buffer.ReadVector2();
				spriteInfo.uvs[0] = Vector2.zero;
				spriteInfo.uvs[1] = Vector2.zero;
				spriteInfo.uvs[2] = Vector2.zero;
				spriteInfo.uvs[3] = Vector2.zero;
				// Records the position of the size field before ReadInt32 consumes it.
				spriteInfo.imgDataIndex = buffer.Index;
				int imageDataSize = buffer.ReadInt32();
				// A negative size can't be a byte count, so the load fails with null outputs.
				if (imageDataSize < 0)
				{
					imageData = null;
					gtLogger.LogError("rendering", "rawImgDataSz was less than Zero during creation of external sprite {0}, {1}, {2}", spriteInfo.spriteWidth, spriteInfo.spriteHeight, spriteInfo.hashVal);
					return null;
				}
				imageData = buffer.ReadBytes(imageDataSize);
				// The name comes from the path, so hash-based loads get the path's empty resource
				// name.
				spriteInfo.resourceName = spritePathInfo.resourceName;
				buffer = null;
				return spriteInfo;
			}
			imageData = null;
			return null;
		}

		/// <summary>
		/// Starts the asynchronous chain with the language-suffixed file, which
		/// OnLanguageSpriteLoaded handles.
		/// </summary>
		public static void LoadSpriteDataAsync(SpriteInfo.OnSpriteLoadedAsync onLoadedCb, SpritePathInfo spritePathInfo, object data)
		{
			gtFileManager.LoadResourceAsync<TextAsset>(OnLanguageSpriteLoaded, new AssetPath("ExternalSprites/", spritePathInfo.GetBLSPName(true), string.Empty), new AsyncSpriteData(onLoadedCb, spritePathInfo, data));
		}

		/// <summary>
		/// A null asset means the language file wasn't found, so it retries with the plain name and
		/// passes the same AsyncSpriteData on to OnSpriteLoaded.
		/// </summary>
		private static void OnLanguageSpriteLoaded(TextAsset spriteBytes, object data)
		{
			if (spriteBytes != null)
			{
				OnSpriteLoaded(spriteBytes, data);
				return;
			}
			AsyncSpriteData asyncSpriteData = (AsyncSpriteData)data;
			SpritePathInfo spritePathInfo = asyncSpriteData.spritePathInfo;
			gtFileManager.LoadResourceAsync<TextAsset>(OnSpriteLoaded, new AssetPath("ExternalSprites/", spritePathInfo.GetBLSPName(false), string.Empty), data);
		}

		/// <summary>
		/// Parses the file the same way as LoadSpriteData and reports every outcome through
		/// onLoadedCb: nulls for a missing asset, a non-OK parse or a negative size. The logged
		/// name is the plain file name even when the language file was the one read.
		/// </summary>
		private static void OnSpriteLoaded(TextAsset spriteBytes, object data)
		{
			AsyncSpriteData asyncSpriteData = (AsyncSpriteData)data;
			OnSpriteLoadedAsync onLoadedCb = asyncSpriteData.onLoadedCb;
			SpritePathInfo spritePathInfo = asyncSpriteData.spritePathInfo;
			byte[] imageData = null;
			string bLSPName = spritePathInfo.GetBLSPName(false);
			if (spriteBytes == null || spriteBytes.bytes == null)
			{
				gtLogger.LogError("rendering", "Couldn't load sprite from resources: " + bLSPName);
				if (onLoadedCb != null)
				{
					onLoadedCb(null, null, spritePathInfo, asyncSpriteData.data);
				}
				return;
			}
			gtBuffer buffer;
			gtErrorCode gtErrorCode = gtFileManager.LoadBlFileData(spriteBytes.bytes, SpriteFileDataCode, SpriteFileVersion, out buffer);
			if (gtErrorCode == gtErrorCode.GT_ALL_OK)
			{
				buffer.BeginRead();
				SpriteInfo spriteInfo = new SpriteInfo();
				spriteInfo.pixelformat = (gtAtlasManager.gtPixelFormat)buffer.ReadInt32();
				spriteInfo.spriteWidth = buffer.ReadInt32();
				spriteInfo.spriteHeight = buffer.ReadInt32();
				spriteInfo.hashVal = buffer.ReadInt32();
				spriteInfo.verts[0] = buffer.ReadVector2();
				spriteInfo.verts[1] = buffer.ReadVector2();
				spriteInfo.verts[2] = buffer.ReadVector2();
				spriteInfo.verts[3] = buffer.ReadVector2();
				spriteInfo.uvs[0] = Vector2.zero;
				spriteInfo.uvs[1] = Vector2.zero;
				spriteInfo.uvs[2] = Vector2.zero;
				spriteInfo.uvs[3] = Vector2.zero;
				spriteInfo.imgDataIndex = buffer.Index;
				int imageDataSize = buffer.ReadInt32();
				if (imageDataSize < 0)
				{
					imageData = null;
					gtLogger.LogError("rendering", "rawImgDataSz was less than Zero during creation of external sprite {0}, {1}, {2}", spriteInfo.spriteWidth, spriteInfo.spriteHeight, spriteInfo.hashVal);
					if (onLoadedCb != null)
					{
						onLoadedCb(null, null, spritePathInfo, asyncSpriteData.data);
					}
				}
				else
				{
					imageData = buffer.ReadBytes(imageDataSize);
					spriteInfo.resourceName = spritePathInfo.resourceName;
					buffer = null;
					if (onLoadedCb != null)
					{
						onLoadedCb(spriteInfo, imageData, spritePathInfo, asyncSpriteData.data);
					}
				}
			}
			else if (onLoadedCb != null)
			{
				onLoadedCb(null, null, spritePathInfo, asyncSpriteData.data);
			}
		}

		/// <summary>
		/// Identifies the sprite by width, height and hash for logging.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[SSpriteInfo] = {0}, {1}, {2}", spriteWidth, spriteHeight, hashVal);
		}
	}
}
