/*
 * Packs sprite images into one runtime texture atlas and tracks which rectangle and UVs each
 * sprite uses. gtTextureAtlas either creates an empty texture or fills one from BLTA-tagged file
 * data. StoreNewSprite de-duplicates sprites by hash and size, then writes new ones either at a
 * spot found by FindSpaceInAtlas or, for batched sprites, at a fixed position. writtenCoords is
 * the occupancy list that placement, de-duplication and clearing all read and edit, while
 * storedSprites holds the gtStoredSprite records returned to callers. Pixel data reaches the GPU
 * texture through the AtlasWriter native plugin, followed by a plugin event issued with
 * GL.IssuePluginEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace pellaNo.Rendering
{
	/// <summary>
	/// Pixel rectangle taken in the atlas, plus the image hash that, together with w and h,
	/// identifies the same image in other entries.
	/// </summary>
	public class SpriteCoordinates
	{
		public int x;
		public int y;
		public int w;
		public int h;
		public uint imgDataHash;

		/// <summary>
		/// Takes width, height and hash from the sprite, so the rectangle can be matched against
		/// other entries for the same image.
		/// </summary>
		public SpriteCoordinates( int _x, int _y, SpriteInfo _sprite )
		{
			x = _x;
			y = _y;
			w = _sprite.spriteWidth;
			h = _sprite.spriteHeight;
			imgDataHash = ( uint )_sprite.hashVal;
		}
		public SpriteCoordinates( int _x, int _y, int _w, int _h, uint _imgDataHash )
		{
			x = _x;
			y = _y;
			w = _w;
			h = _h;
			imgDataHash = _imgDataHash;
		}
	}
	
	/// <summary>
	/// Per-atlas record of a sprite. Its flags decide whether a normal ClearAtlas keeps it: batched
	/// sprites, sprites loaded from BLTA data and sprites with numRefs above zero all survive.
	/// </summary>
	public class gtStoredSprite
	{
		public SpriteInfo sprite = null;
		public Vector2 spritePosition = Vector2.zero;

		public bool isBatchedIn = false;
		public bool isBltaSprite = false;
		
		public int numRefs = 0;
		/// <summary>
		/// A non-null batch entry marks the sprite as batched and fixes its atlas position to the
		/// entry's x and y. StoreNewSprite then writes it there directly instead of searching for
		/// free space.
		/// </summary>
		public gtStoredSprite( SpriteInfo sprite, Batch2DSpriteEntry spriteEntry = null )
		{
			this.sprite = sprite;
			
			if( spriteEntry != null )
			{
				isBatchedIn = true;
				spritePosition = new Vector2( spriteEntry.x, spriteEntry.y );
			}
		}

		public void AddReference()
		{
			numRefs++;
		}
		
		/// <summary>
		/// Never goes below zero, so extra removals leave the count at 0.
		/// </summary>
		public void RemoveReference()
		{
			if(numRefs > 0)
				numRefs--;
		}
	}

	/// <summary>
	/// One atlas texture with its material and pixel format. Two lists must stay in step:
	/// storedSprites for sprite records and writtenCoords for occupied rectangles.
	/// </summary>
	public class gtTextureAtlas
	{
		/// <summary>
		/// Tag and version passed to LoadBlFileData when the constructor reads atlas data.
		/// </summary>
		public static readonly int TextureAtlasFileDataCode = gtHelpers.FourCC('B', 'L', 'T', 'A');
		public static readonly int TextureAtlasFileVersion = 7;

		/// <summary>
		/// Occupied rectangles. CanPlaceSprite tests every candidate against all entries, and an
		/// entry with matching w, h and hash lets FindSpaceInAtlas reuse an existing copy of an
		/// image.
		/// </summary>
		List<SpriteCoordinates> writtenCoords = new List<SpriteCoordinates>();

		List< gtStoredSprite > storedSprites = new List< gtStoredSprite >();

		#region atlas_writer_native_calls
		
		[System.Runtime.InteropServices.DllImport("AtlasWriter", EntryPoint = "GetRenderEventFunc")]
        static extern System.IntPtr GetRenderEventFunc();

		[System.Runtime.InteropServices.DllImport("AtlasWriter", EntryPoint = "AddSpriteToNativeTexture")]
		static extern bool AddSpriteToNativeTexture( System.IntPtr nativePtr, float x, float y, int w, int h, int pixFmt, int sz, Byte [] textureData );

		[System.Runtime.InteropServices.DllImport("AtlasWriter", EntryPoint = "GetTexturePointer")]
        static extern int GetTexturePointer();

		[System.Runtime.InteropServices.DllImport("AtlasWriter", EntryPoint = "GetRenderingDevice")]
        static extern int GetRenderingDevice();
		
		#endregion
		
		
		public Material atlasMaterial;
		/// <summary>
		/// Format that every sprite must share; sprites with a different pixelformat are rejected
		/// with an error.
		/// </summary>
		pellaNo.Manager.gtAtlasManager.gtPixelFormat pixFmt;

		TextAsset bltaData = null;

		bool atlasIsFull = false;
		
		string name;
		Vector2 size;
		gtBatch2DLoader batchLoader;

		Texture2D atlasTexture;

		bool is2xMode = false;
		
		public List<gtStoredSprite> StoredSprites {
			get {
				return storedSprites;
			}
			set {
				storedSprites = value;
			}
		}
		public List<SpriteCoordinates> WrittenCoords {
			get {
				return writtenCoords;
			}
			set {
				writtenCoords = value;
			}
		}
		public pellaNo.Manager.gtAtlasManager.gtPixelFormat AtlasPixelFormat {
			get {
				return pixFmt;
			}
		}
		public TextAsset BltaData {
			get {
				return bltaData;
			}
			set {
				bltaData = value;
			}
		}
		public string AtlasName {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		public Vector2 AtlasSize {
			get {
				return size;
			}
			set {
				size = value;
			}
		}
		public Material AtlasMaterial {
			get {
				return atlasMaterial;
			}
			set {
				atlasMaterial = value;
			}
		}
		public gtBatch2DLoader BatchLoader {
			get {
				return batchLoader;
			}
			set {
				batchLoader = value;
			}
		}
		public bool AtlasIsFull {
			get {
				return atlasIsFull;
			}
			set {
				atlasIsFull = value;
			}
		}
		public bool Is2xMode {
			get {
				return is2xMode;
			}
			set {
				is2xMode = value;
			}
		}

		/// <summary>
		/// Without data, creates an empty texture of the requested size. With data, the file is
		/// parsed and LoadData replaces size and pixel format with the values it reads. Any load
		/// result other than SUCCESS or NotBlFile ends construction early.
		/// </summary>
		public gtTextureAtlas( string _name, Vector2 _size, pellaNo.Manager.gtAtlasManager.gtPixelFormat _pixFmt, TextAsset newData = null)
		{
			name = _name;
			size = _size;
			pixFmt = _pixFmt;
			atlasMaterial = new Material(Shader.Find("Custom/Transparent Vertex Colour"));
			
			if(newData == null)
			{
				// Automatically double size of atlas if supported
				if(gtScreen.Use2xAssets())
				{
					Vector2 newSize = new Vector2(size.x * 2, size.y * 2);
				
					// This isn't supported so log warning and keep texture atlas to a regular size
					if(newSize.x > 4096 || newSize.y > 4096)
					{
						gtLogger.LogWarning("Size of 2x texture is greater than 4096. This is not supported. Make sure the texture size for 1x devices is no greater than 2048 to prevent the texture being too large when it's size is doubled.");
					}
					else
					{
						size = newSize;	
					}
				}

				// Apply with makeNoLongerReadable set uploads the texture and drops its CPU copy,
				// so later pixel writes go through the native plugin.
				atlasTexture = new Texture2D( ( int )size.x, ( int )size.y, pellaNo.Manager.gtAtlasManager.GtPixFmtToUnityTexFmt( pixFmt ), false );
				atlasTexture.Apply( false, true );

				atlasTexture.name = AtlasName;

				atlasMaterial.mainTexture = atlasTexture;
			}
			else
			{
				gtBuffer buffer;
				gtErrorCode result = pellaNo.Manager.gtFileManager.LoadBlFileData( newData.bytes, TextureAtlasFileDataCode, TextureAtlasFileVersion, out buffer );
				if ( result != gtErrorCode.SUCCESS && result != gtErrorCode.NotBlFile )
					return;
				
				// bltaData must be set before LoadData. Otherwise StoreNewSprite, called for each
				// sprite read, would search for duplicates and try to write pixels instead of only
				// appending records.
				bltaData = newData;
				LoadData( buffer );

				atlasTexture.name = AtlasName;
			}

		}
		
		/// <summary>
		/// Returns the record the caller should keep. That is an existing record when one with the
		/// same hash, width and height is stored, otherwise newStoredSprite once added. When BLTA
		/// data is loaded, the search and pixel write are skipped and the record is simply
		/// appended. A record is added even if its pixel write fails.
		/// </summary>
		public gtStoredSprite StoreNewSprite( gtStoredSprite newStoredSprite, Byte [] imageData = null )
		{
			if ( bltaData == null )
			{
				for ( int i = 0; i < storedSprites.Count; ++i )
				{
					if ( storedSprites[ i ].sprite.hashVal == newStoredSprite.sprite.hashVal &&
						storedSprites[ i ].sprite.spriteWidth == newStoredSprite.sprite.spriteWidth && 
						 storedSprites[ i ].sprite.spriteHeight == newStoredSprite.sprite.spriteHeight )
					{
						// A batched duplicate upgrades the existing record, so a later non-forced
						// ClearAtlas keeps it.
						if( newStoredSprite.isBatchedIn )
						{
							storedSprites[ i ].isBatchedIn = true;
						}
						
						
						newStoredSprite = storedSprites[ i ];
						return storedSprites[ i ];
					}
				}

				// Non-batched sprites get a position from the free-space search; batched ones are
				// written at their stored spritePosition with no overlap check.
				if ( !newStoredSprite.isBatchedIn )
				{
					if(BatchLoader != null)
					{
						gtLogger.LogWarning("rendering", "Adding non-batched sprite \"" + newStoredSprite.sprite + "\" to batched atlas: " + AtlasName + ". This may cause visual artifacts.");
					}
					
					if ( imageData != null )
						AddSpriteToAtlas( newStoredSprite, ( Byte [] ) imageData);
					else
						AddSpriteToAtlas( newStoredSprite, (Byte [] )null);
				}
				else
				{
					if( imageData != null )
						AddSpriteToAtlasBlind( newStoredSprite, ( int )newStoredSprite.spritePosition.x, ( int )newStoredSprite.spritePosition.y , (Byte [] )imageData );
					else
						AddSpriteToAtlasBlind( newStoredSprite, ( int )newStoredSprite.spritePosition.x, ( int )newStoredSprite.spritePosition.y , (Byte [] )null );
				}
			}

			storedSprites.Add( newStoredSprite );
			return storedSprites[ storedSprites.Count - 1 ];
		}

		public SpriteInfo[] GetAllSprites()
		{
			List< SpriteInfo > sprites = new List<SpriteInfo>();
			for(int i = 0; i < storedSprites.Count; ++i)
			{
				sprites.Add( storedSprites[ i ].sprite );
			}

			return( sprites.ToArray() );
		}

		/// <summary>
		/// Linear search returning the first record with matching size and hash, or null.
		/// </summary>
		public gtStoredSprite GetSpriteFromData( int width, int height, int hash )
		{
			for(int i = 0; i < storedSprites.Count; ++i)
			{
				if( storedSprites[ i ].sprite.spriteWidth == width && storedSprites[ i ].sprite.spriteHeight == height && storedSprites[ i ].sprite.hashVal == hash )
					return( storedSprites[ i ] );
			}
			
			return( null );
		}

		public gtStoredSprite GetSpriteFromHeader( SpriteHeader header )
		{
			// On a hit, the header's spriteType is written onto the stored SpriteInfo, which every
			// holder of that record then sees.
			gtStoredSprite newStoredSprite = GetSpriteFromData( header.spriteWidth, header.spriteHeight, header.hashValue );
			if( newStoredSprite != null )
				newStoredSprite.sprite.spriteType = header.spriteType;

			return( newStoredSprite );
		}
		
		/// <summary>
		/// Only bookkeeping is removed: the pixels stay in the texture, but their rectangle becomes
		/// free for later placements. Only the first matching writtenCoords entry is dropped.
		/// </summary>
		public void RemoveStoredSpriteFromAtlas( gtStoredSprite storedSprite )
		{
			if(storedSprites.Contains( storedSprite ))
			{
				ClearStoredSpriteFromWrittenCoords( storedSprite );
				storedSprites.Remove( storedSprite );	
			}
		}

		// Removes all stored sprites and their written coordinates; unless a full clear is forced, batched, blta and still referenced sprites are kept
		public void ClearAtlas( bool forceFullClear = false )
		{
			// A normal clear leaves the rectangles of kept sprites in writtenCoords, so new
			// sprites are still placed around them. A forced clear empties writtenCoords
			// completely, including entries with no matching stored sprite.
			if( !forceFullClear )
			{
				List< gtStoredSprite > storedSpritesToIgnore = new List<gtStoredSprite>();
		
				// Erase all sprites from stored sprites
				for(int i = 0; i < storedSprites.Count; ++i)
				{
					if(storedSprites[ i ].isBatchedIn || storedSprites[ i ].isBltaSprite || storedSprites[i].numRefs > 0)
					{
						storedSpritesToIgnore.Add( storedSprites[ i ] );
					}
					else
					{
						ClearStoredSpriteFromWrittenCoords( storedSprites[ i ] );
					}
					
				}
				
				storedSprites.Clear();
				// A list obtained earlier through StoredSprites is the one cleared here, and it no
				// longer refers to the atlas's records.
				storedSprites = storedSpritesToIgnore;
			}
			else
			{
				for(int i = 0; i < storedSprites.Count; ++i)
				{
					ClearStoredSpriteFromWrittenCoords( storedSprites[ i ] );
				}
				
				writtenCoords.Clear();
				storedSprites.Clear();
			}
		}
		
		public bool GetIsAtlasFull()
		{
			return( atlasIsFull );
		}
		
		/// <summary>
		/// Keeps one entry per image where possible. A matching w, h and hash at the same spot is
		/// replaced in place; a match at a different spot is removed before the new entry is
		/// appended. Only the first match is handled.
		/// </summary>
		public void AddWrittenCoords( SpriteCoordinates newCoords )
		{
			for( int i = 0;i < writtenCoords.Count ; ++i)
			{
				SpriteCoordinates curCoords = writtenCoords[ i ];
				if( curCoords.w == newCoords.w && curCoords.h == newCoords.h && curCoords.imgDataHash == newCoords.imgDataHash)
				{
					if( curCoords.x == newCoords.x  && curCoords.y == newCoords.y)
					{
						writtenCoords[ i ] = newCoords;
						return;
					}
					else
					{
						writtenCoords.RemoveAt( i );
						break;
					}

				}
			}

			writtenCoords.Add( newCoords );
		}

		/// <summary>
		/// Maps the rectangle to UVs inset by one pixel on each side, or two with 2x assets. For
		/// x=10, y=20, w=32, h=16 on a 256x256 texture with inset 1, u runs from 11/256 to 41/256
		/// and v from 21/256 to 35/256. uvs[0] and uvs[1] sit on the y+h side, uvs[2] and uvs[3] on
		/// the y side.
		/// </summary>
		private void SetSpriteUVsToCoordinates( SpriteCoordinates spriteCoordinates, SpriteInfo sprite )
		{
			Texture2D tex = atlasTexture;


			float uv_pixel_size = 1f;
			if(gtScreen.Use2xAssets())
			{
				uv_pixel_size = 2f;
			}

			sprite.uvs[ 0 ].x = ( spriteCoordinates.x + uv_pixel_size) / tex.width;
			sprite.uvs[ 0 ].y = ( spriteCoordinates.y + ( spriteCoordinates.h - uv_pixel_size) ) / tex.height;
			
			sprite.uvs[ 1 ].x = ( spriteCoordinates.x + ( spriteCoordinates.w  - uv_pixel_size) ) / tex.width;
			sprite.uvs[ 1 ].y = sprite.uvs[ 0 ].y;
			
			sprite.uvs[ 2 ].x = sprite.uvs[ 0 ].x;
			sprite.uvs[ 2 ].y = ( spriteCoordinates.y + uv_pixel_size) / tex.height;
			
			sprite.uvs[ 3 ].x = sprite.uvs[ 1 ].x;
			sprite.uvs[ 3 ].y = sprite.uvs[ 2 ].y;
			
		}

		/// <summary>
		/// Returns true only when a new rectangle was reserved and appended to writtenCoords.
		/// oldCoords refers to the same object as destSpriteCoords, so position changes reach the
		/// caller. If the image already has a rectangle, destSpriteCoords is swapped for that entry
		/// and false is returned, so callers reuse it without copying pixels. If no room is found,
		/// destSpriteCoords becomes null, atlasIsFull is set and false is returned.
		/// </summary>
		public bool FindSpaceInAtlas( ref SpriteCoordinates destSpriteCoords )
		{
			SpriteCoordinates oldCoords = destSpriteCoords;

			int sourceWidth = destSpriteCoords.w;
			int sourceHeight = destSpriteCoords.h;

			uint sourceHashVal = destSpriteCoords.imgDataHash;

			// Invalid sprite input!
			if ( sourceWidth == 0 && sourceHeight == 0 )
				return( false );

			// Padding that CanPlaceSprite keeps around every sprite, via CalcAlphaRegion.
			int gap = 3;

			bool couldPlaceSprite = false;

			for ( int i = 0; i < writtenCoords.Count; ++i )
				if ( writtenCoords[ i ].w == sourceWidth && writtenCoords[ i ].h == sourceHeight && writtenCoords[ i ].imgDataHash == sourceHashVal )
				{
					destSpriteCoords = writtenCoords[ i ];
					return( false );
				}


			// Try to place the sprite at 0,0
			if ( !couldPlaceSprite )
			{
				oldCoords.x = 0;
				oldCoords.y = 0;
				couldPlaceSprite = CanPlaceSprite( oldCoords, gap );
			}

		   // Brute-force try to find free space
			if ( !couldPlaceSprite )
			{
				// Starting beyond the texture lets any valid candidate beat these values.
				// Candidates are ranked by x+y, so the one nearest the origin wins. Each written
				// rectangle contributes at most its first candidate that passes, because continue
				// skips the rest.
				int bestX = ( int )atlasTexture.width + 1;
				int bestY = ( int )atlasTexture.height + 1;

				bool couldPlaceSpriteForLoop = false;
				// Work in a diamond
				for( int i = 0;i < writtenCoords.Count; ++i)
				{
					SpriteCoordinates curCoords = this.writtenCoords[ i ];

					// Top-Right
					oldCoords.x = curCoords.x + curCoords.w + gap;
					oldCoords.y = curCoords.y + gap;
					if ( ( oldCoords.x + oldCoords.y ) < ( bestX + bestY ) && CanPlaceSprite( oldCoords, gap ) )
					{
						couldPlaceSpriteForLoop = true;
						bestX = oldCoords.x;
						bestY = oldCoords.y;
						continue;
					}

					// Bottom-Left
					oldCoords.x = curCoords.x + gap;
					oldCoords.y = curCoords.y + curCoords.h + gap;
					if ( ( oldCoords.x + oldCoords.y ) < ( bestX + bestY ) && CanPlaceSprite( oldCoords, gap ) )
					{
						couldPlaceSpriteForLoop = true;
						bestX = oldCoords.x;
						bestY = oldCoords.y;
						continue;
					}

					// Top-Left
					oldCoords.x = curCoords.x - oldCoords.w - gap;
					oldCoords.y = curCoords.y + gap;
					if ( ( oldCoords.x + oldCoords.y ) < ( bestX + bestY ) && CanPlaceSprite( oldCoords, gap ) )
					{
						couldPlaceSpriteForLoop = true;
						bestX = oldCoords.x;
						bestY = oldCoords.y;
						continue;
					}

					// Bottom-Right
					oldCoords.x = curCoords.x;
					oldCoords.y = curCoords.y - curCoords.h - oldCoords.h - gap;
					if ( ( oldCoords.x + oldCoords.y ) < ( bestX + bestY ) && CanPlaceSprite( oldCoords, gap ) )
					{
						couldPlaceSpriteForLoop = true;
						bestX = oldCoords.x;
						bestY = oldCoords.y;
						continue;
					}

					// Diagonal
					oldCoords.x = curCoords.x + curCoords.w + oldCoords.w + gap;
					oldCoords.y = curCoords.y + curCoords.h + oldCoords.h + gap;
					if ( ( oldCoords.x + oldCoords.y ) < ( bestX + bestY ) && CanPlaceSprite( oldCoords, gap ) )
					{
						couldPlaceSpriteForLoop = true;
						bestX = oldCoords.x;
						bestY = oldCoords.y;
						continue;
					}
					
				}
				
				
				couldPlaceSprite = couldPlaceSpriteForLoop;
				
				// If the loop found nothing, these still hold the starting values; the right-edge
				// attempt below overwrites them.
				oldCoords.x = bestX;
				oldCoords.y = bestY;
			}

			// Try to place it at the right side of the atlas
			if ( !couldPlaceSprite )
			{
				// Last attempt: against the right edge, less one pixel, on row 0.
				oldCoords.x = this.atlasTexture.width - oldCoords.w - 1;
				oldCoords.y = 0;
				couldPlaceSprite = CanPlaceSprite( oldCoords, gap );
			}

			// Give up
			if ( !couldPlaceSprite )
			{
				gtLogger.LogError("rendering", "NOT ENOUGH ROOM IN TEXTURE ATLAS: " + this.AtlasName);

				destSpriteCoords = null;

				if(!atlasIsFull)
				{
					atlasIsFull = true;
				}

				return( false );
			}


			destSpriteCoords.imgDataHash = sourceHashVal;

			// The reserved rectangle is the caller's object, so later changes to it also change
			// this entry.
			writtenCoords.Add( destSpriteCoords );
			return( true );
		}

		/// <summary>
		/// Reads the header (sprite count, width, height, pixel format) and rebuilds the texture at
		/// that size. Each sprite record then holds pixel format, one int read and discarded,
		/// width, height, hash, four vertices and four UVs. A length-prefixed block of texture
		/// bytes follows, covering the whole texture. Field order here defines what the file must
		/// contain.
		/// </summary>
		private void LoadData( gtBuffer buffer )
		{
			// Begin read
			buffer.BeginRead();

			int numContainedSprites = buffer.ReadInt32();

			size.x = buffer.ReadInt32();
			size.y = buffer.ReadInt32();

			pixFmt = ( pellaNo.Manager.gtAtlasManager.gtPixelFormat ) buffer.ReadInt32();

			atlasTexture = new Texture2D( ( int )size.x, ( int )size.y, pellaNo.Manager.gtAtlasManager.GtPixFmtToUnityTexFmt( pixFmt ), false );
			atlasTexture.Apply( false, true );

			atlasTexture.name = AtlasName;

			atlasMaterial.mainTexture = atlasTexture;
			
			for ( int i = 0; i < numContainedSprites; ++i )
			{
				SpriteInfo newSprite = new SpriteInfo();

				newSprite.pixelformat = ( pellaNo.Manager.gtAtlasManager.gtPixelFormat ) buffer.ReadInt32();
				buffer.ReadInt32();

				newSprite.spriteWidth = buffer.ReadInt32();
				newSprite.spriteHeight = buffer.ReadInt32();
				newSprite.hashVal = buffer.ReadInt32();

				newSprite.verts[ 0 ] = buffer.ReadVector2();
				newSprite.verts[ 1 ] = buffer.ReadVector2();
				newSprite.verts[ 2 ] = buffer.ReadVector2();
				newSprite.verts[ 3 ] = buffer.ReadVector2();

				newSprite.uvs[ 0 ] = buffer.ReadVector2();
				newSprite.uvs[ 1 ] = buffer.ReadVector2();
				newSprite.uvs[ 2 ] = buffer.ReadVector2();
				newSprite.uvs[ 3 ] = buffer.ReadVector2();

				// The sprite has no separate image source; its pixels come from the atlas block
				// read below.
				newSprite.imgDataIndex = -1;
				newSprite.resourceName = string.Empty;

				gtStoredSprite newStoredSprite = StoreNewSprite( new gtStoredSprite( newSprite ) );

				SpriteCoordinates newSpriteCoordinates = new SpriteCoordinates( 0, 0, newSprite );
				// Each BLTA sprite is recorded at 0,0 with its own size, so FindSpaceInAtlas
				// treats that image as already written. The UVs read from the file, not these
				// coordinates, locate the sprite in the texture.
				writtenCoords.Add( newSpriteCoordinates );


				newStoredSprite.isBltaSprite = true;
				
				// A format mismatch stops loading at this sprite: later sprites and the pixel
				// block are not read, and nothing is uploaded.
				if ( newSprite.pixelformat != pixFmt )
				{
					gtLogger.LogError("rendering", "Adding sprite: " + newSprite + " to .blta atlas: " + AtlasName + " failed. Different pixel formats detected. (" + newSprite.pixelformat.ToString() + " vs " + pixFmt.ToString() + ")" );
					buffer.EndRead();
					return;
				}
			}

			int textureSize = buffer.ReadInt32();
			Byte [] textureData = buffer.ReadBytes( textureSize );

			// Uploads the whole image at 0,0 through the native plugin; the plugin event is issued
			// only when that call reports success.
			bool result = AddSpriteToNativeTexture( atlasTexture.GetNativeTexturePtr(), 0, 0, ( int )size.x, ( int )size.y, ( int )pixFmt, textureData.Length, textureData );
			if(result)
				GL.IssuePluginEvent( GetRenderEventFunc(), 1 );
			else
				gtLogger.LogError("rendering", "Error loading blta. Couldn't add image data to texture!");
			

			// End read
			buffer.EndRead();
		}
		
		/// <summary>
		/// Removes only the first entry matching the sprite's hash, width and height.
		/// </summary>
		private void ClearStoredSpriteFromWrittenCoords( gtStoredSprite storedSprite )
		{
			for(int m = 0; m < writtenCoords.Count; ++m)
			{
				if( 
					( int )writtenCoords[ m ].imgDataHash == storedSprite.sprite.hashVal &&
					writtenCoords[ m ].w == storedSprite.sprite.spriteWidth &&
					writtenCoords[ m ].h == storedSprite.sprite.spriteHeight
				)
				{
					writtenCoords.RemoveAt( m );
					break;
				}
			}
		}
		
		private bool AddSpriteToAtlas( gtStoredSprite sprite, Byte [] imageData = null )
		{
			return AddSpriteToAtlas( sprite.sprite, ( Byte [] ) imageData );
		}

		private bool AddSpriteToAtlasBlind( gtStoredSprite sprite, int x, int y, Byte [] imageData = null )
		{
			if ( sprite == null )
				return( false );
			
			return AddSpriteToAtlasBlind( sprite.sprite, x, y, ( Byte [] ) imageData );
		}
		
		/// <summary>
		/// Returns true only when pixels were newly written. When FindSpaceInAtlas reports an
		/// existing rectangle, no upload happens, but UVs are still set to that rectangle and false
		/// is returned. Once atlasIsFull is true, this returns before setting UVs, even for a
		/// reused rectangle.
		/// </summary>
		private bool AddSpriteToAtlas( SpriteInfo sprite, Byte [] imageData = null )
		{
			// Markers don't need to be written
			if ( sprite.IsMarker )
				return( false );

			if ( sprite.pixelformat != pixFmt )
			{
				gtLogger.LogError("rendering", "Adding sprite " + sprite + " to atlas " + AtlasName + " failed. Different pixel formats detected. (" + sprite.pixelformat.ToString() + " vs " + pixFmt.ToString() + ")" );
				return( false );
			}

			SpriteCoordinates newSpriteCoordinates = new SpriteCoordinates( 0, 0, sprite );
			bool couldCopySprite = FindSpaceInAtlas( ref newSpriteCoordinates );

			if ( newSpriteCoordinates == null || atlasIsFull )
				return( false );

			if ( couldCopySprite )
			{
				// Without caller data, pixels are loaded by resource name, or by width, height and
				// hash when the sprite has no name.
				if ( imageData == null )
				{
					SpritePathInfo pathInfo;
					if ( string.IsNullOrEmpty( sprite.resourceName ) )
						pathInfo = new SpritePathInfo( sprite.spriteWidth, sprite.spriteHeight, (uint)sprite.hashVal, string.Empty );
					else
						pathInfo = new SpritePathInfo( sprite.resourceName, string.Empty );

					SpriteInfo spriteInfo = SpriteInfo.LoadSpriteData( pathInfo, out imageData );
					if ( spriteInfo == null )
						return( false );
				}

				// Writes into the material's texture, which the constructor and LoadData set to
				// atlasTexture.
				bool result = AddSpriteToNativeTexture( atlasMaterial.mainTexture.GetNativeTexturePtr(), newSpriteCoordinates.x, newSpriteCoordinates.y, newSpriteCoordinates.w, newSpriteCoordinates.h, (int)pixFmt, imageData.Length, imageData );
				if(result)
					GL.IssuePluginEvent( GetRenderEventFunc(), 1 );
				else
					return( false );
			}

			SetSpriteUVsToCoordinates( newSpriteCoordinates, sprite );

			return couldCopySprite;
		}

		/// <summary>
		/// Writes at the given x and y with no bounds or overlap test. It then records the
		/// rectangle through AddWrittenCoords, which replaces an older placement of the same image.
		/// </summary>
		private bool AddSpriteToAtlasBlind( SpriteInfo sprite, int x, int y, Byte [] imageData = null )
		{
			// Markers don't need to be written
			if ( sprite == null || sprite.IsMarker)
				return( false );

			if ( sprite.pixelformat != pixFmt )
			{
				gtLogger.LogError("rendering", "Adding sprite " + sprite + " to atlas " + AtlasName + " failed. Different pixel formats detected. (" + sprite.pixelformat.ToString() + " vs " + pixFmt.ToString() + ")" );
				return( false );
			}

			SpriteCoordinates newSpriteCoordinates = new SpriteCoordinates( x, y, sprite );

			if ( imageData == null )
			{
				SpritePathInfo pathInfo;
				if ( string.IsNullOrEmpty( sprite.resourceName ) )
					pathInfo = new SpritePathInfo( sprite.spriteWidth, sprite.spriteHeight, (uint)sprite.hashVal, string.Empty );
				else
					pathInfo = new SpritePathInfo( sprite.resourceName, string.Empty );

				SpriteInfo spriteInfo = SpriteInfo.LoadSpriteData( pathInfo, out imageData );
				if ( spriteInfo == null )
					return( false );
			}

			if( imageData == null || atlasMaterial == null || atlasMaterial.mainTexture == null )
				return( false );

			bool result = AddSpriteToNativeTexture( atlasMaterial.mainTexture.GetNativeTexturePtr(), newSpriteCoordinates.x, newSpriteCoordinates.y, newSpriteCoordinates.w, newSpriteCoordinates.h, (int)pixFmt, imageData.Length, imageData );
			if(result)
				GL.IssuePluginEvent( GetRenderEventFunc(), 1 );
			else
				return( false );
			
			
			AddWrittenCoords( newSpriteCoordinates );

			SetSpriteUVsToCoordinates( newSpriteCoordinates, sprite );

			return true;
		}

		/// <summary>
		/// The sprite must end at least one pixel inside the texture, since the far edges use
		/// &gt;=. Its rectangle widened by the gap must not overlap any written rectangle; overlap
		/// is strict, so rectangles that only touch are allowed.
		/// </summary>
		private bool CanPlaceSprite( SpriteCoordinates sCoords, int gap )
		{
			if ( ( sCoords.x + sCoords.w >= this.atlasTexture.width ) || ( sCoords.y + sCoords.h >= this.atlasTexture.height ) ||
				( sCoords.x < 0) || ( sCoords.y < 0 ) )
				return( false );

			SpriteCoordinates alphaCoords;
			CalcAlphaRegion( sCoords, gap, out alphaCoords );
			for ( int i = writtenCoords.Count - 1; i >= 0; --i )
			{
				SpriteCoordinates otherCoords = this.writtenCoords[ i ];

				if ( alphaCoords.x < otherCoords.x + otherCoords.w && alphaCoords.x + alphaCoords.w > otherCoords.x && 
					alphaCoords.y < otherCoords.y + otherCoords.h && alphaCoords.y + alphaCoords.h > otherCoords.y )
					return( false );
			}
			
			return( true );
		}

		/// <summary>
		/// Builds the padded test rectangle: gap pixels added on every side, then clipped to the
		/// texture. At x=0 with w=10 and gap 3, the width starts at 16 and loses 3, covering 0 to
		/// 13. At the far edges, width and height are cut so the region ends at the texture
		/// boundary.
		/// </summary>
		private void CalcAlphaRegion( SpriteCoordinates sCoords, int gap, out SpriteCoordinates alphaCoords )
		{
			alphaCoords = new SpriteCoordinates( 0, 0, sCoords.w + gap * 2, sCoords.h + gap * 2, 0 );

			if ( sCoords.x > gap )
				alphaCoords.x = sCoords.x - gap;
			else
			{
				alphaCoords.x = 0;
				alphaCoords.w -= gap - alphaCoords.x;
			}

			if ( sCoords.y > gap )
				alphaCoords.y = sCoords.y - gap;
			else
			{
				alphaCoords.y = 0;
				alphaCoords.h -= gap - alphaCoords.y;
			}

			if ( alphaCoords.x + alphaCoords.w > this.atlasTexture.width )
				alphaCoords.w = this.atlasTexture.width - alphaCoords.x;
			if ( alphaCoords.y + alphaCoords.h > this.atlasTexture.height )
				alphaCoords.h = this.atlasTexture.height - alphaCoords.y;
		}
	}
	
}
