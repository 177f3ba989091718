/*
 * Parses a BL2D scene asset into the frames, animations, sprite headers and customization slots
 * that gtFlashScene reads through GetSceneData. The constructor reads the whole buffer once, in a
 * fixed field order. On a bad version or any other load failure it logs, sets failed and returns
 * with most fields unset. Customization entries create CustomizationSlot objects as they appear
 * and attach sprites to the slots named inside sprite names, and the constructor finishes by
 * calling Init on each slot. Afterwards the object serves lookups and a per-sprite
 * current-transform array that callers fill through SetCurrentTransform.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using pellaNo.Manager;

namespace pellaNo.Rendering
{
    [System.Serializable]
    public class gtFlashSceneData
    {
        /// <summary>
        /// Passed together with the version to gtFileManager.LoadBlFileData, which reports
        /// BadVersion or another error code when the asset does not match.
        /// </summary>
        public static readonly int Bl2DSceneFileDataCode = gtHelpers.FourCC('B', 'L', '2', 'D');
        public static readonly int Bl2DSceneFileVersion = 3;
        
        public int Timestamp = 0;
        
        //sprite sheet details
        [System.NonSerialized]
        public Vector2 cropBottomLeftPercent;
        
        /// <summary>
        /// The pixel size read from the file, reachable only through GetWidth and GetHeight.
        /// </summary>
        int width;
        int height;
        
        /// <summary>
        /// A flag word tested with gtHelpers.GetBitState. HasUnscaledSprites tests 4, the
        /// customization block depends on 2, and the negation of 16 is passed to the SpriteHeader
        /// constructor. Loading clears 2 when a sprite names an unknown slot.
        /// </summary>
        public int bitState;
        /// <summary>
        /// This field and cropBottomLeftPercent are marked NonSerialized, so Unity's serializer
        /// leaves them out of any saved copy.
        /// </summary>
        [System.NonSerialized]
        public int numFrames;
        public int numTotalFrames;
        public int numSprites;
        public float fps;
        public int numAnimations;
        public int numCustomizations;
        public Color backColour;
        
        public int numUniqueSprites;
        /// <summary>
        /// This array and numFramesPerSprite each hold numSprites entries, in file order.
        /// </summary>
        public int[] startFramesPerSprite;
        public int[] numFramesPerSprite;
        /// <summary>
        /// Prefix sums of numFramesPerSprite, computed after reading, giving each sprite's offset
        /// into animFrames.
        /// </summary>
        public int[] spriteFirstFrameIndex;
        /// <summary>
        /// All per-sprite frame lists placed back to back. Sprite k's entries start at
        /// spriteFirstFrameIndex[k] and run for numFramesPerSprite[k] entries.
        /// </summary>
        public int[] animFrames;
        public SceneFrame[] framesPool;
        public SceneAnimation[] animations;
        public SpriteHeader[] spriteHeaders;
        /// <summary>
        /// Holds numUniqueSprites entries, with null wherever the loader skipped the sprite type.
        /// Its Length, not the count of non-null entries, decides whether slots use defaults.
        /// </summary>
        public SpriteHeader[] defaultSprites;
        public Customization[] customizationList;

        private uint lastLoadedTime;
        /// <summary>
        /// Keyed by slot name in order of first appearance, with CustomizationSlot values.
        /// </summary>
        public OrderedDictionary slots = new OrderedDictionary();

        public int atlasWidth;
        public int atlasHeight;
        public int atlasHash;

        public gtAtlasManager.gtPixelFormat pixelFormat;

        public uint LastLoadedTime
        {
            get{ return lastLoadedTime; }
        }
        
        public bool failed = false;
        
        /// <summary>
        /// A width of 200 with scaleMultiplier 0.5 returns 100.0.
        /// </summary>
        public float GetWidth(float scaleMultiplier = 1)
        {
            return (int)width * scaleMultiplier;
        }
        
        public float GetHeight(float scaleMultiplier = 1)
        {
            return (int)height * scaleMultiplier;
        }
        
        /// <summary>
        /// Stores the result of gtTime.SecondsSince1970(false). The constructor calls this only as
        /// the last step of a successful load, so after a failed load LastLoadedTime stays 0.
        /// </summary>
        public void UpdateLastLoadedTime()
        {
            lastLoadedTime = gtTime.SecondsSince1970(false);
        }
        
        /// <summary>
        /// There is no bounds check here, so listIndex must be below numSprites.
        /// </summary>
        public int GetSpriteFirstFrameIndex(int listIndex)
        {
            return spriteFirstFrameIndex[listIndex];
        }
        
        public bool HasUnscaledSprites()
        {
            return gtHelpers.GetBitState(this.bitState, 4);
        }
        
        /// <summary>
        /// Sized to numSprites after loading; SetCurrentTransform and GetCurrentTransforms share
        /// this one array.
        /// </summary>
        [SerializeField]
        private SceneFrame[] currTransforms;
        
        // Load the file
        public gtFlashSceneData(TextAsset textFile)
        {
            gtBuffer mem;
            
            // On any result other than Ok the constructor returns early with failed set. Arrays
            // such as defaultSprites and customizationList then stay null.
            gtErrorCode result = gtFileManager.LoadBlFileData( textFile.bytes, Bl2DSceneFileDataCode, Bl2DSceneFileVersion, out mem );
            
            if( result == gtErrorCode.BadVersion )
            {
                failed = true;
                gtLogger.LogError("Flash Scene", "Flash scene {0} used version number {1} for loading its BL2D. Correct version number is {2}.", textFile.name, gtFileManager.LastFailedVersionNumber, Bl2DSceneFileVersion);
                return;
            }
            else if( result != gtErrorCode.Ok )
            {
                failed = true;
                gtLogger.LogError("Flash Scene", "Flash scene {0} failed loading its BL2D file.", textFile.name);
                return;
            }
            
            // Every Read call advances the buffer, so one skipped or extra read shifts every later
            // value; the order below must match the file exactly.
            mem.BeginRead();
            
            Timestamp = mem.ReadInt32();

            this.bitState = mem.ReadInt32();
            this.cropBottomLeftPercent = mem.ReadVector2();
            width = mem.ReadInt32();
            height = mem.ReadInt32();
            this.numFrames = mem.ReadInt32();
            this.numTotalFrames = mem.ReadInt32();
            this.numSprites = mem.ReadInt32();
            this.fps = mem.ReadFloat();
            this.numAnimations = mem.ReadInt32();
            this.numCustomizations = mem.ReadInt32();
            this.pixelFormat = (gtAtlasManager.gtPixelFormat)mem.ReadInt32();
            this.backColour = mem.ReadColour();
            
            this.numUniqueSprites = mem.ReadInt32();
            
            // Read the first frame index of each sprite
            this.startFramesPerSprite = new int[this.numSprites];
            
            for( int i = 0; i < this.numSprites; ++i )
            {
                this.startFramesPerSprite[i] = mem.ReadInt32();
            }
            
            this.numFramesPerSprite = new int[this.numSprites];
            
            for( int i = 0; i < this.numSprites; ++i )
            {
                this.numFramesPerSprite[i] = mem.ReadInt32();
            }
            
            // animFrames is sized by numFramesPerSprite. With counts {2, 3} it reads 5 ints:
            // sprite 0's two, then sprite 1's three.
            List<int> animFramesList = new List<int>();
            
            for( int i = 0; i < this.numSprites; ++i )
            {
                for( int j = 0; j < this.numFramesPerSprite[i]; ++j )
                {
                    animFramesList.Add( mem.ReadInt32() );
                }
            }
            
            this.animFrames = animFramesList.ToArray();
            
            // Read the frames
            this.framesPool = new SceneFrame[this.numTotalFrames];
            
            // Each frame record holds, in order, the visible flag, depth, 2x3 transform, colour,
            // sprite id and parallax.
            for( int i = 0; i < this.numTotalFrames; ++i )
            {
                this.framesPool[i] = new SceneFrame();
                
                this.framesPool[i].visible = mem.ReadBlBool();
                this.framesPool[i].depth = mem.ReadFloat();
                this.framesPool[i].transform = mem.ReadMatrix2x3();
                this.framesPool[i].colour = mem.ReadColour();
                this.framesPool[i].spriteId = mem.ReadInt32();
                this.framesPool[i].parallax = mem.ReadFloat();
            }
            
            // Read sprite head (shared definitions)
            
            SpriteHeader[] unscaledSpriteHeaders = new SpriteHeader[this.numUniqueSprites];
            
            // The unscaled block is present in the stream only when this flag is set, and it
            // always comes before the scaled block. When it is absent, unscaledSpriteHeaders stays
            // all null.
            if( HasUnscaledSprites() )
            {
                for ( int i = 0; i < this.numUniqueSprites; ++i )
                {
                    SpriteInfo.SpriteType type    = (SpriteInfo.SpriteType)mem.ReadInt32();
                    int                   width   = mem.ReadInt32();
                    int                   height  = mem.ReadInt32();
                    uint                  hash    = mem.ReadUInt32();
                    int                   nameLen = mem.ReadInt32();
                    string                name    = mem.ReadString( nameLen );

                    // Each record's bytes are consumed whatever its type, but only Texture,
                    // RadialGradient and Marker get a header. LinearGradient, or any other type,
                    // leaves null at index i.
                    switch(type)
                    {
                    case SpriteInfo.SpriteType.Texture:
                    case SpriteInfo.SpriteType.RadialGradient:
                    case SpriteInfo.SpriteType.Marker:
                        unscaledSpriteHeaders[i]              = new SpriteHeader();
                        unscaledSpriteHeaders[i].spriteName     = name;
                        unscaledSpriteHeaders[i].spriteType   = type;
                        unscaledSpriteHeaders[i].spriteWidth  = width;
                        unscaledSpriteHeaders[i].spriteHeight = height;
                        unscaledSpriteHeaders[i].hashValue    = (int)hash;
                        break;
                    case SpriteInfo.SpriteType.LinearGradient:
                        break;
                    }
                }
            }
            
            
            SpriteHeader[] scaledSpriteHeaders = new SpriteHeader[this.numUniqueSprites];
            for ( int i = 0; i < this.numUniqueSprites; ++i )
            {
                SpriteInfo.SpriteType type    = (SpriteInfo.SpriteType)mem.ReadInt32();
                int                   width   = mem.ReadInt32();
                int                   height  = mem.ReadInt32();
                uint                  hash    = mem.ReadUInt32();
                int                   nameLen = mem.ReadInt32();
                string                name    = mem.ReadString( nameLen );

                switch(type)
                {
                case SpriteInfo.SpriteType.Texture:
                case SpriteInfo.SpriteType.RadialGradient:
                case SpriteInfo.SpriteType.Marker:
                    scaledSpriteHeaders[i]              = new SpriteHeader();
                    scaledSpriteHeaders[i].spriteName     = name;

                    scaledSpriteHeaders[i].spriteType   = type;
                    scaledSpriteHeaders[i].spriteWidth  = width;
                    scaledSpriteHeaders[i].spriteHeight = height;
                    scaledSpriteHeaders[i].hashValue    = (int)hash;
                    break;
                case SpriteInfo.SpriteType.LinearGradient:
                    break;
                }
            }
            
            // Unscaled headers are used only when the file has them and the screen does not use 2x
            // assets. Both blocks are read either way, so the stream position is right for what
            // follows.
            if( HasUnscaledSprites() && !gtScreen.Use2xAssets() )
                this.defaultSprites = unscaledSpriteHeaders;
            else
                this.defaultSprites = scaledSpriteHeaders;

            // Read the animations
            this.animations = new SceneAnimation[this.numAnimations];
            
            for ( int i = 0; i < this.numAnimations; ++i )
            {
                this.animations[i] = new SceneAnimation();
                
                // Like every string in this file, the name is stored with its length first.
                int length = mem.ReadInt32();

                animations[i].name = mem.ReadString(length);
                animations[i].startFrame = mem.ReadInt32();
                animations[i].endFrame = mem.ReadInt32();
                // The weight is clamped into 0..1, so a stored 1.5 becomes 1.
                animations[i].weight = Mathf.Clamp01( mem.ReadFloat() );

                int excludeSize = mem.ReadInt32();
                
                // A zero length leaves excludeCustomizations unset. Otherwise the string is split
                // on ';', so "hat;cape" gives {"hat", "cape"}.
                if ( excludeSize > 0 ) {
                    string exclCust = mem.ReadString(excludeSize);
                    this.animations[i].excludeCustomizations = exclCust.Split( ';' );
                }
            }
            
            // Without this flag customizationList stays null and no slots are created, so GetSlot
            // returns null for every name and GetCustomization cannot run.
            bool hasCustomizations = gtHelpers.GetBitState(this.bitState, 2);
            
            if (hasCustomizations)
            {
                this.customizationList = new Customization[this.numCustomizations];
                
                for (int i = 0; i < this.numCustomizations; ++i)
                {
                    this.customizationList[i] = new Customization();
                    this.customizationList[i].excludeSlots = new List<string>();
                    
                    int customizationStringLength = mem.ReadInt32();
                    this.customizationList[i].name = mem.ReadString(customizationStringLength);
                    
                    int iconStringLength = mem.ReadInt32();
                    this.customizationList[i].icon = mem.ReadString(iconStringLength);
                    this.customizationList[i].iconColor = mem.ReadColour();
                    this.customizationList[i].heightOffset = mem.ReadInt32();
                    
                    int slotStringLength = mem.ReadInt32();
                    this.customizationList[i].slot = mem.ReadString(slotStringLength);
                    
                    this.customizationList[i].numSprites = mem.ReadInt32();
                    this.customizationList[i].sprites = new List<SpriteHeader>();

                    String slotName = this.customizationList[i].slot;

                    // add empty slot if not yet created for this customization as the csv
                    // could be not altogether in order
                    if (!slots.Contains(slotName))
                    {
                        // Created before this customization's sprite entries are read, so an entry
                        // naming this customization's own slot finds it.
                        CustomizationSlot newSlot = new CustomizationSlot(slotName);
                        slots.Add(slotName, newSlot);
                    }
                    
                    for (int j = 0; j < this.customizationList[i].numSprites; ++j)
                    {
                        int spritestringLength = mem.ReadInt32();
                        
                        string spritename = mem.ReadString(spritestringLength);
                        int atlasStringLength = mem.ReadInt32();
                        
                        string atlasfile = mem.ReadString(atlasStringLength);

                        // Any ".bl2d" in the atlas name marks the entry as a BL2D resource and is
                        // removed, so "cape.bl2d" becomes "cape".
                        bool isBl2dResource = false;
                        if( atlasfile.Contains(".bl2d") )
                        {
                            atlasfile = atlasfile.Replace(".bl2d", String.Empty);
                            isBl2dResource = true;
                        }
                        
                        SpriteHeader newSpriteHeader = new SpriteHeader( spritename, atlasfile, !gtHelpers.GetBitState(this.bitState, 16), isBl2dResource );

                        // A sprite name packs up to three '$'-separated parts: sprite, slot and
                        // colour category. "hair&$head$dark" gives name "hair", slot "head" and
                        // category "dark", and the trailing '&' removed below makes the sprite
                        // non-colourable.
                        string[] splitSpriteNames = newSpriteHeader.spriteName.Split( '$' );
                        String name = splitSpriteNames.Length > 0 ? splitSpriteNames[0] : String.Empty;
                        String slot = splitSpriteNames.Length > 1 ? splitSpriteNames[1] : String.Empty;
                        String colorCat = splitSpriteNames.Length > 2 ? splitSpriteNames[2] : String.Empty;
                        bool colourable = true;
                        
                        if( name.Length > 0 && name[name.Length - 1] == '&' )
                        {
                            name = name.Substring( 0, name.Length - 1 );
                            colourable = false;
                        }
                        
                        // The slot named here may differ from the customization's own slot, and it
                        // must already exist, meaning a customization for it came earlier in the
                        // stream. If it does not exist, the customization flag is cleared and
                        // loading stops with an exception.
                        if( !string.IsNullOrEmpty( slot ) )
                        {
                            if ( slots.Contains(slot) == true )
                            {
                                CustomizationSlot custSlot = (CustomizationSlot)this.slots[slot];
                                custSlot.AddSlotSprite(name, colourable);
                                // Every sprite that names this slot overwrites the category, so
                                // the last one read sets it, even if its category is empty.
                                custSlot.ColourCategory = colorCat;
                            }
                            else
                            {
                                gtHelpers.SetBitState(ref this.bitState, 2, false);
                                throw new pellaNo.Objects.gtException("Missing catagory which should already exist! This is a CSV error. Ensure your catagories and sprite_name$catgory match one another!");
                            }
                        }
                        
                        // An "excludes" entry carries no size, hash or colour data. Its
                        // ResourceName is a ';'-separated list of slot names with "none" entries
                        // dropped, and the next entry follows straight after its two strings.
                        if( newSpriteHeader.spriteName == "excludes" )
                        {
                            //Expecting semi-colon seperated list of exlucded slot names...
                            String[] exclSlots = newSpriteHeader.ResourceName.Split(';');
                            for (int e = 0; e < exclSlots.Length; ++e)
                            {
                                if (exclSlots[e] != "none")
                                {
                                    this.customizationList[i].excludeSlots.Add(exclSlots[e]);
                                }
                            }
                        }
                        else
                        {
                            // Read the sprite dimensions and hash
                            newSpriteHeader.spriteWidth = mem.ReadInt32();
                            newSpriteHeader.spriteHeight = mem.ReadInt32();
                            newSpriteHeader.hashValue = mem.ReadInt32();

                            int unscaledWidth = 0, unscaledHeight = 0, unscaledHash = 0;

                            if( HasUnscaledSprites() )
                            {
                                unscaledWidth = mem.ReadInt32();
                                unscaledHeight = mem.ReadInt32();
                                unscaledHash = mem.ReadInt32();
                            }
                            
                            newSpriteHeader.spriteColor = mem.ReadColour();

                            // Without 2x assets the second set of values takes the place of the
                            // first. The order of those two sets in the stream is fixed whatever
                            // is then kept.
                            if( HasUnscaledSprites() && !gtScreen.Use2xAssets() )
                            {
                                newSpriteHeader.spriteWidth = unscaledWidth;
                                newSpriteHeader.spriteHeight = unscaledHeight;
                                newSpriteHeader.hashValue = unscaledHash;
                            }
                            
                            this.customizationList[i].sprites.Add(newSpriteHeader);
                        }
                    }
                    
                    ((CustomizationSlot)this.slots[slotName]).customizations.Add(this.customizationList[i]);
                }

                // Init runs once, after every customization has been added, so each slot's name
                // list covers its whole set. Passing defaultSprites.Length > 0 gives defaultCount
                // 1 exactly when OnCustomizationChange takes its defaults branch.
                foreach( DictionaryEntry customizationSlot in slots )
                {
                    ((CustomizationSlot)customizationSlot.Value).Init( defaultSprites.Length > 0 );
                }
            }
            
            mem.EndRead();
            
            // Resize the transforms array
            spriteFirstFrameIndex = new int[this.numSprites];
            // These arrays are built even when the file had no customization data.
            this.currTransforms = new SceneFrame[this.numSprites];
            
            // Calculate the first frame index per sprite
            int tempI = 0;
            
            // Frame counts {2, 3, 4} give first indices {0, 2, 5}.
            for( int i = 0; i < this.numSprites; ++i )
            {
                spriteFirstFrameIndex[i] = tempI;
                tempI += numFramesPerSprite[i];
            }
            
            UpdateLastLoadedTime();
        }
        
        /// <summary>
        /// index must be below numSprites, and the new frame replaces whatever was stored there.
        /// </summary>
        public void SetCurrentTransform(int index, SceneFrame frameData)
        {
            this.currTransforms[index] = frameData;
        }
        
        /// <summary>
        /// Returns the array itself, so writes through it change this object's state.
        /// </summary>
        public SceneFrame[] GetCurrentTransforms()
        {
            return this.currTransforms;
        }

        /// <summary>
        /// A linear search that returns the first customization whose name matches exactly, or
        /// null. customizationList must have been loaded.
        /// </summary>
        public Customization GetCustomization( string customizationName )
        {
            for( int i = 0; i < customizationList.Length; i++ )
            {
                if( customizationName == customizationList[i].name )
                    return customizationList[i];
            }
            return null;
        }
        
        /// <summary>
        /// Returns null for unknown names; ApplyCustIfManditory relies on that to log the name and
        /// skip it.
        /// </summary>
        public CustomizationSlot GetSlot(string slot)
        {
            if (this.slots.Contains(slot) == true)
            {
                return (CustomizationSlot)this.slots[slot];
            }
            else
            {
                return null;
            }
        }
    }
}
