using UnityEngine;
using pellaNo.Manager;

namespace pellaNo.Rendering
{
	/// <summary>
	/// One sprite of a batched atlas: where it goes in the atlas, its size, and the hash that
	/// names its sprite data file.
	/// </summary>
	public class Batch2DSpriteEntry
	{
		public int x;
		public int y;
		public int width;
		public int height;
		public int dataHash;

		public Batch2DSpriteEntry()
		{
		}
	}

	/// <summary>
	/// Reads a blb2 file: the precomputed layout of a texture atlas. After the BL file header
	/// (data code "BLB2") come the flags (Batch2DFlags), the sprite count, and for each sprite its
	/// x, y, width, height and data hash, all 32-bit integers.
	/// </summary>
	public class gtBatch2DLoader
	{
		public static readonly int Batch2DFileDataCode = gtHelpers.FourCC('B', 'L', 'B', '2');
		public static readonly int Batch2DFileVersion = 1;

		/// <summary>
		/// The atlas the batched sprites are written into.
		/// </summary>
		public gtTextureAtlas pTextureAtlas;

		public Batch2DSpriteEntry[] pSprites = new Batch2DSpriteEntry[0];

		public int flags = Batch2DFlags.None;

		public string fileName = string.Empty;

		/// <summary>
		/// Loads the layout from the blb2 file for the given atlas; null when the file is missing,
		/// is not a blb2 file of this version, or is cut short.
		/// </summary>
		public static gtBatch2DLoader LoadBatch2DLoaderInt(TextAsset blb2File, gtTextureAtlas intoAtlas)
		{
			if (blb2File == null)
			{
				gtLogger.LogError("rendering", "No blb2 file given to load.");
				return null;
			}

			if (intoAtlas == null)
			{
				gtLogger.LogError("rendering", "No texture atlas given to load blb2 file {0} into.", blb2File.name);
				return null;
			}

			gtBuffer mem;
			gtErrorCode result = gtFileManager.LoadBlFileData(blb2File.bytes, Batch2DFileDataCode, Batch2DFileVersion, out mem);
			if (result != gtErrorCode.Ok || mem == null)
			{
				gtLogger.LogError("rendering", "Failed loading blb2 file {0}.", blb2File.name);
				return null;
			}

			gtBatch2DLoader loader = new gtBatch2DLoader();
			loader.pTextureAtlas = intoAtlas;
			loader.fileName = blb2File.name;

			try
			{
				loader.flags = mem.ReadInt32();
				int numSprites = mem.ReadInt32();
				if (numSprites < 0)
				{
					gtLogger.LogError("rendering", "The blb2 file {0} has a negative sprite count.", blb2File.name);
					return null;
				}

				loader.pSprites = new Batch2DSpriteEntry[numSprites];
				for (int i = 0; i < numSprites; i++)
				{
					Batch2DSpriteEntry entry = new Batch2DSpriteEntry();
					entry.x = mem.ReadInt32();
					entry.y = mem.ReadInt32();
					entry.width = mem.ReadInt32();
					entry.height = mem.ReadInt32();
					entry.dataHash = mem.ReadInt32();
					loader.pSprites[i] = entry;
				}
			}
			catch (System.Exception e)
			{
				gtLogger.LogError("rendering", "The blb2 file {0} is cut short: {1}", blb2File.name, e.Message);
				return null;
			}

			return loader;
		}
	}
}
