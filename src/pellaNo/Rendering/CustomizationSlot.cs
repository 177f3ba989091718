/*
 * Holds one customization slot of a scene: the customizations a player can choose from, the named
 * sprite positions the slot drives, and the logic that applies a choice to a gtFlashScene. The
 * chosen index and colour are stored in the scene's SerializedCust record for the slot, not here.
 * ChangeCustomization and ChangeCustomizationAsync write that record, and once the scene is
 * initialized OnCustomizationChange reads it back and swaps sprites through ReplaceSprite or
 * ReplaceSpriteAsync. Before this slot's sprites change, RemoveExcludes deselects the slots the
 * new choice excludes and then calls ApplyCustIfManditory so that required choices elsewhere are
 * put back. Init must run after all customizations are added, so that the name list and
 * defaultCount match the list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Class containing a slot name, its customizations and the sprites it governs
namespace pellaNo.Rendering
{
    [System.Serializable]
    public class CustomizationSlot
    {
        /// <summary>
        /// Kept in the order the scene file lists them. In scenes with default sprites,
        /// SelectedCust 3 picks customizations[3 - defaultCount], which is customizations[2].
        /// Without defaults, OnCustomizationChange subtracts one itself.
        /// </summary>
        public List<Customization> customizations;
        /// <summary>
        /// The sprite positions this slot controls, unique by Name because AddSlotSprite ignores
        /// repeats. Their order matters: OnCustomizationChange pairs entry i with sprite i of the
        /// chosen customization and uses entry i's Colourable flag.
        /// </summary>
        private List<SlotSprite> _slotSprites;
        public string name = string.Empty;
        /// <summary>
        /// Set from the third '$' field of sprite names while the scene file loads. The last sprite
        /// read for this slot sets the final value.
        /// </summary>
        private string _colourCategory = string.Empty;
        
        /// <summary>
        /// A per-sprite-name record in displayedCustomizations. isSelected true means the current
        /// customization supplies a non-empty sprite for that name, so the default for that name is
        /// not restored.
        /// </summary>
        [System.Serializable]
        private class SelectedCustomization
        {
            public string name;
            public bool isSelected;
            
            public SelectedCustomization(string _name, bool _select)
            {
                name = _name;
                isSelected = _select;
            }
            
            public void setSelected()
            {
                isSelected = true;
            }
        }
        
        /// <summary>
        /// A scratch table keyed by sprite name, with SelectedCustomization values, rebuilt on
        /// every change. Only names that are keys and still unselected have their default sprites
        /// redrawn.
        /// </summary>
        private Hashtable displayedCustomizations;
        
        // The number of default customizations to skip
        private int defaultCount;
        
        /// <summary>
        /// Starts with empty lists. customizationNames stays null and defaultCount stays 0 until
        /// Init runs.
        /// </summary>
        public CustomizationSlot(string name)
        {
            this.name = name;
            customizations = new List<Customization>();
            _slotSprites = new List<SlotSprite>();
            displayedCustomizations = new Hashtable();
        }
        
        public string ColourCategory
        {
            get{ return _colourCategory; }
            set{ _colourCategory = value; }
        }
        
        /// <summary>
        /// Returns the array built by Init itself rather than a copy, so every caller shares it. It
        /// is null before Init.
        /// </summary>
        public string[] CustomizationNames
        {
            get { return customizationNames; }
        }
        
        public List<SlotSprite> SlotSprites
        {
            get { return _slotSprites; }
        }
        
        /// <summary>
        /// After Init its length is always customizations.Count + 1, and entry k names the choice
        /// SelectedCust k. With two customizations and defaults it is {"None", first, second}.
        /// </summary>
        public string[] customizationNames;
        
        /// <summary>
        /// For each named slot whose scene record is mandatory and currently 0, selects a
        /// customization through flashScene.SelectCustomization. Names with no slot in the scene
        /// data are logged and skipped, so one bad name does not stop the rest of the list.
        /// </summary>
        public static void ApplyCustIfManditory(gtFlashScene flashScene, List<string> slotNames)
        {
            for (int i = 0; i < slotNames.Count; i++)
            {
                CustomizationSlot slot = flashScene.GetSceneData().GetSlot(slotNames[i]);
                
                if (slot == null)
                {
                    gtLogger.LogWarning ("rendering", "Slot name does not exist when attempting to apply a customization in method ApplyCustIfManditory, slot name is: \"{0}\"", slotNames [i]);
                    continue;
                }
                
                SerializedCust currentSlot = flashScene.GetSlot(slot.name);
                
                if (currentSlot.Manditory && currentSlot.SelectedCust == 0)
                {
                    // If the slot has exactly one customization, index 0 is taken. Otherwise the
                    // second one is taken, so a count of 3 gives customizations[1].
                    int newCustIndex = slot.customizations.Count == 1 ? 0 : 1;
                    flashScene.SelectCustomization(slot.customizations[newCustIndex].name, slot.name, true);
                }
            }
        }

        /* 
         * returns the UUID of the customization at the
         * given index, or 0 when the slot has no
         * customizations.
         */
        public int GetCustomizationUUIDHash(int customizationIndex)
        {
            // The Count check only covers an empty list. For a non-empty list, customizationIndex
            // must be in 0..Count-1, or the List indexer throws ArgumentOutOfRangeException. A
            // null entry also yields 0.
            if (customizations.Count > 0 && customizations[customizationIndex] != null)
            {
                return customizations[customizationIndex].uuid;
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Adds the slot sprite if it does not already exist in the list of slot sprites
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="colourable">If set to <c>true</c> colourable.</param>
        public void AddSlotSprite(string name, bool colourable)
        {
            // A linear scan by name. On a repeat the first entry's Colourable flag is kept and the
            // new flag is dropped.
            for (int i = 0; i < _slotSprites.Count; i++)
            {
                if (name == _slotSprites[i].Name) // slot already exists
                    return;
            }
            
            SlotSprite newSlotSprite = new SlotSprite();
            newSlotSprite.Name = name;
            newSlotSprite.Colourable = colourable;
            _slotSprites.Add(newSlotSprite);
        }
        
        /// <summary>
        /// Builds customizationNames so that index k matches SelectedCust k, and sets defaultCount,
        /// which OnCustomizationChange and RemoveExcludes subtract from the selected index. The
        /// scene loader passes true exactly when the scene has default sprites, the same test
        /// OnCustomizationChange uses to pick its branch.
        /// </summary>
        public void Init(bool hasDefaults)
        {
            if (hasDefaults)
            {
                customizationNames = new string[customizations.Count + 1];
                
                // Add the first name as "None"
                customizationNames[0] = "None";
                defaultCount = 1;
                
                // Fill the rest of the names
                for (int i = 1; i < customizations.Count + 1; i++)
                {
                    customizationNames[i] = customizations[i - 1].name;
                }
            }
            else
            {
                // Without defaults entry 0 stays empty (nothing chosen), as SelectedCust counts
                // from 1 here too.
                customizationNames = new string[customizations.Count + 1];
                defaultCount = 0;
                
                // Fill the rest of the names
                for (int i = 1; i < customizations.Count + 1; i++)
                {
                    customizationNames[i] = customizations[i - 1].name;
                }
            }
        }
        
        /// <summary>
        /// Stores the choice in the scene's SerializedCust for this slot even before the scene is
        /// initialized. Sprites change now only for an initialized scene, and the change is
        /// synchronous because no callback is passed on.
        /// </summary>
        public void ChangeCustomization(int selected, Color passedColour, gtFlashScene flashScene)
        {
            SerializedCust currCust = flashScene.GetSlot(name);
            // can't turn off a manditory
            if (selected == 0 && currCust.Manditory && currCust.Excluded == false)
                return;
            
            // These are written before any sprite work because OnCustomizationChange reads the
            // index and colour back from this record, not from its own arguments.
            currCust.SelectedCust = selected;
            currCust.SelectedColour = passedColour;
            
            // If we've been initted, actually change it
            if (flashScene.Initialized == true)
                OnCustomizationChange(flashScene);
        }
        
        
        /// <summary>
        /// Uses the same guard and bookkeeping as ChangeCustomization, but sprites are requested
        /// through ReplaceSpriteAsync with loadedCB, and the pending counts in loadingSprites are
        /// raised first.
        /// </summary>
        public void ChangeCustomizationAsync(int selected, Color passedColour, gtFlashScene flashScene, gtFlashScene.SpriteLoadedCallback loadedCB )
        {
            SerializedCust currCust = flashScene.GetSlot(name);
            // can't turn off a manditory
            if (selected == 0 && currCust.Manditory && currCust.Excluded == false)
                return;
            
            currCust.SelectedCust = selected;
            currCust.SelectedColour = passedColour;
            
            // If we've been initted, actually change it
            if (flashScene.Initialized == true)
                OnCustomizationChangeAsync(flashScene, loadedCB);
        }

        /// <summary>
        /// Applies the slot's stored choice to the scene. In a scene with no default sprites it
        /// simply draws the chosen customization. Otherwise an index at or past defaultCount
        /// replaces defaults position by position and restores the ones left uncovered, while a
        /// lower index resets this slot's sprite names to their defaults. With loadedCB set, every
        /// sprite about to be requested is first counted by name in flashScene.loadingSprites, and
        /// the same work then runs through ReplaceSpriteAsync.
        /// </summary>
        private void OnCustomizationChange( gtFlashScene flashScene, gtFlashScene.SpriteLoadedCallback loadedCB = null )
        {
            if( !flashScene.Initialized )
                return;

            // The index and colour come from the record that ChangeCustomization wrote.
            SerializedCust currCust = flashScene.GetSlot( name );
            int currCustIndex       = currCust.SelectedCust;
            Color currCustColour    = currCust.SelectedColour;

            // scene without default sprites
            if ( flashScene.GetSceneData().defaultSprites.Length == 0 )
            {
                // SelectedCust counts from 1 here too (0: nothing chosen), as SelectCustomization sets it.
                if ( currCustIndex-- <= 0 )
                    return;
                // currCustIndex was decremented after the test above, so SelectedCust 1 reads
                // customizations[0] and SelectedCust 3 reads customizations[2].
                if ( loadedCB != null )
                {
                    // Adds one count per sprite entry before the first async request is issued. A
                    // name that appears in two entries ends at 2.
                    foreach ( SpriteHeader sprite in customizations[ currCustIndex ].sprites )
                    {
                        if ( flashScene.loadingSprites.ContainsKey( sprite.SpriteName ) )
                        {
                            ++flashScene.loadingSprites[sprite.SpriteName];
                        }
                        else
                        {
                            flashScene.loadingSprites.Add( sprite.SpriteName, 1 );
                        }
                    }
                }

                // In this branch every non-empty sprite is tinted by the chosen colour, without
                // checking Colourable flags. Empty customization sprites are passed with white and
                // false.
                foreach ( SpriteHeader currSpriteHeader in customizations[ currCustIndex ].sprites )
                {
                    if( !currSpriteHeader.IsEmptyCustomizationSprite )
                    {

                        //for the hairstyle/moustach/weapon issue
                        Color spriteColor = currSpriteHeader.spriteColor * currCustColour;
                        if( currSpriteHeader != null )
                        {
                            if( loadedCB == null ) {
                                flashScene.ReplaceSprite( currSpriteHeader, spriteColor );
                            }
                            else {
                                flashScene.ReplaceSpriteAsync( currSpriteHeader, spriteColor, true, loadedCB );
                            }
                        }
                    }
                    else
                    {
                        if( loadedCB == null ) {
                            flashScene.ReplaceSprite(currSpriteHeader, Color.white,false);
                        }
                        else {
                            flashScene.ReplaceSpriteAsync(currSpriteHeader, Color.white,false, loadedCB);
                        } 
                    }
                }
                
            }
            else
            {
                // Choosing a customization from a slot to replace its defaults //

                if (currCustIndex > defaultCount - 1)
                {
                    // Reached when SelectedCust >= defaultCount. With defaultCount 1 that means
                    // any real customization, and SelectedCust 1 means customizations[0]. Slots
                    // that this choice excludes are deselected before any of this slot's sprites
                    // change.
                    RemoveExcludes(flashScene);

                    // The constructor creates this table, but an instance produced another way may
                    // hold null here.
                    if (displayedCustomizations == null) {
                        displayedCustomizations = new Hashtable();
                    }

                    displayedCustomizations.Clear();

                    // This first pass only counts pending loads. It builds the same table as the
                    // drawing pass below, so the counts cover exactly the sprites that pass will
                    // request.
                    if ( loadedCB != null )
                    {
                        // Mark the slot sprites that this customization covers as selected
                        for ( int i = 0; i < _slotSprites.Count; ++i )
                        {
                            if ( !displayedCustomizations.ContainsKey( _slotSprites[i].Name ) )
                            {
                                displayedCustomizations[_slotSprites[i].Name] = new SelectedCustomization( _slotSprites[i].Name, false );
                            }
                            
                            // find unloaded bl2d slot sprites to load
                            if ( i < customizations[ currCustIndex - defaultCount ].sprites.Count )
                            {
                                SpriteHeader spriteHeader = customizations[ currCustIndex - defaultCount ].sprites[i];
                                if ( !spriteHeader.IsEmptyCustomizationSprite )
                                {
                                    displayedCustomizations[spriteHeader.SpriteName] = new SelectedCustomization( spriteHeader.SpriteName, true );
                                }
                                
                                // Counted even for an empty customization sprite, because the
                                // drawing pass also sends a request for empty entries.
                                if ( flashScene.loadingSprites.ContainsKey( spriteHeader.SpriteName ) )
                                {
                                    ++flashScene.loadingSprites[spriteHeader.SpriteName];
                                }
                                else
                                {
                                    flashScene.loadingSprites.Add( spriteHeader.SpriteName, 1 );
                                }
                            }
                        }
                        
                        // find unloaded deafult slot sprites to load
                        for ( int i = 0; i < flashScene.GetSceneData().defaultSprites.Length; ++i )
                        {
                            // Only defaults whose name is a key and still unselected are counted,
                            // which are the same ones the restore loop below requests.
                            SpriteHeader currSprite = flashScene.GetSceneData().defaultSprites[i];
                            if ( currSprite != null && displayedCustomizations.ContainsKey( currSprite.spriteName ) )
                            {
                                if ( !((SelectedCustomization)displayedCustomizations[currSprite.spriteName]).isSelected )
                                {
                                    if ( flashScene.loadingSprites.ContainsKey( currSprite.SpriteName ) )
                                    {
                                        ++flashScene.loadingSprites[currSprite.SpriteName];
                                    }
                                    else
                                    {
                                        flashScene.loadingSprites.Add( currSprite.SpriteName, 1 );
                                    }
                                }
                            }
                        }
                    }
                    
                    // Cleared again so the drawing pass rebuilds the table from scratch instead of
                    // reusing entries from the counting pass.
                    displayedCustomizations.Clear();
                    
                    // Give it the chosen sprites, and update a record of which were updated
                    for( int i = 0; i < _slotSprites.Count; ++i )
                    {
                        if (!(displayedCustomizations.ContainsKey(_slotSprites[i].Name)))
                        {
                            displayedCustomizations[_slotSprites[i].Name] = new SelectedCustomization(_slotSprites[i].Name, false);
                        }
                        
                        // Pairing is by position: slot sprite i takes sprite i of the chosen
                        // customization. Take slot sprites A, B, C and a customization with two
                        // entries, the first non-empty and named A, the second empty. A is marked
                        // selected and drawn; B and C stay unselected and get their defaults
                        // below.
                        if (i < customizations[ currCustIndex - defaultCount ].sprites.Count)
                        {
                            Color newColour = customizations[currCustIndex - defaultCount].sprites[i].spriteColor;
                            SpriteHeader currSpriteHeader = customizations[ currCustIndex - defaultCount ].sprites[i];

                            // Only Colourable positions take the chosen tint. Unity multiplies
                            // colours component by component, so spriteColor (1, 0.5, 0.5, 1)
                            // times the chosen (0.5, 1, 1, 1) gives (0.5, 0.5, 0.5, 1). A sprite
                            // name ending in '&' in the scene file makes the position
                            // non-colourable.
                            if (_slotSprites[i].Colourable)
                            {
                                newColour *= currCustColour;
                            }
                            
                            // don't override the colour if blank
                            if( !currSpriteHeader.IsEmptyCustomizationSprite )
                            {
                                if( currSpriteHeader != null )
                                {
                                    // A customization sprite name need not match any slot sprite
                                    // name, so a missing name is added as a new selected key.
                                    if (displayedCustomizations.ContainsKey(currSpriteHeader.SpriteName))
                                    {
                                        ((SelectedCustomization)displayedCustomizations[currSpriteHeader.SpriteName]).isSelected = true;
                                    }
                                    else
                                    {
                                        displayedCustomizations[currSpriteHeader.SpriteName] = new SelectedCustomization(currSpriteHeader.SpriteName, true);
                                    }

                                    if( loadedCB == null ) {
                                        flashScene.ReplaceSprite( currSpriteHeader, newColour );
                                    }
                                    else {
                                        flashScene.ReplaceSpriteAsync( currSpriteHeader, newColour, true, loadedCB );
                                    }
                                }
                            }
                            else
                            {
                                // Empty entries are still requested, with the computed colour and
                                // false, and they leave their key unselected. The default restore
                                // loop below then runs afterwards for that name if it is a key.
                                if( loadedCB == null ) {
                                    flashScene.ReplaceSprite(currSpriteHeader, newColour, false);
                                }
                                else {
                                    flashScene.ReplaceSpriteAsync(currSpriteHeader, newColour, false, loadedCB);
                                } 
                            }                           
                        }
                    }
                    
                    // if it wasn't in displayedCustomizations, then use white
                    for (int i = 0; i < flashScene.GetSceneData().defaultSprites.Length; ++i)
                    {
                        // Redraws in white with false every default whose name is an unselected
                        // key, so positions the choice does not fill fall back to the scene's
                        // defaults.
                        SpriteHeader currSprite = flashScene.GetSceneData().defaultSprites[i];
                        
                        if (currSprite != null && displayedCustomizations.ContainsKey(currSprite.spriteName))
                        {
                            if (!((SelectedCustomization)displayedCustomizations[currSprite.spriteName]).isSelected)
                            {
                                if( loadedCB == null ) {
                                    flashScene.ReplaceSprite(currSprite, Color.white,false);
                                }
                                else {
                                    flashScene.ReplaceSpriteAsync(currSprite, Color.white, false, loadedCB);
                                }
                            }
                        }
                    }
                    
                }
                else
                {
                    // Choosing the 'None' customization, reset to defaults
                    
                    if ( loadedCB != null )
                    {
                        // find unloaded default sprites
                        for ( int i = 0; i < _slotSprites.Count; ++i )
                        {
                            // don't replace if a selected customization is using it
                            if( IsActiveSlotUsingSprite( flashScene, _slotSprites[i] ) )
                                continue;
                                
                            // Matches defaults by name against each slot sprite that no other
                            // active slot claims. The inner loop runs over every default, so each
                            // default with a matching name is counted.
                            for ( int j = 0; j < flashScene.GetSceneData().defaultSprites.Length; ++j )
                            {
                                SpriteHeader currSprite = flashScene.GetSceneData().defaultSprites[j];
                                if ( currSprite != null && currSprite.spriteName == _slotSprites[i].Name )
                                {
                                    if ( flashScene.loadingSprites.ContainsKey( currSprite.SpriteName ) )
                                    {
                                        ++flashScene.loadingSprites[currSprite.SpriteName];
                                    }
                                    else
                                    {
                                        flashScene.loadingSprites.Add( currSprite.SpriteName, 1 );
                                    }
                                }
                            }
                        }
                    }

                    // Resets only the sprite names that no other slot with a non-zero selection
                    // also registers, so switching this slot off leaves sprites shared with such a
                    // slot alone.
                    for( int i = 0; i < _slotSprites.Count; ++i )
                    {
                        // don't replace if a selected customization is using it
                        if( IsActiveSlotUsingSprite( flashScene, _slotSprites[i] ) )
                            continue;
                            
                        for (int j = 0; j < flashScene.GetSceneData().defaultSprites.Length; ++j)
                        {
                            // defaultSprites can hold null entries for sprite types the loader
                            // skips, hence the null test.
                            SpriteHeader currSprite = flashScene.GetSceneData().defaultSprites[j];
                            
                            if (currSprite != null && currSprite.spriteName == _slotSprites[i].Name)
                            {
                                Color white = Color.white;
                                
                                if( loadedCB == null ) {
                                    flashScene.ReplaceSprite(currSprite, white, false);
                                }
                                else {
                                    flashScene.ReplaceSpriteAsync(currSprite, white, false, loadedCB);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A thin wrapper that passes loadedCB on. The shared method uses the async calls only when
        /// the callback is non-null, so a null loadedCB here behaves like the synchronous path.
        /// </summary>
        private void OnCustomizationChangeAsync( gtFlashScene flashScene, gtFlashScene.SpriteLoadedCallback loadedCB )
        {
            OnCustomizationChange( flashScene, loadedCB );
        }

        /// <summary>
        /// Returns true when some other slot in the scene with a non-zero selection registers a
        /// slot sprite of the same name. It compares registered slot sprites, not the sprites of
        /// that slot's chosen customization, and it scans every slot on each call.
        /// </summary>
        private bool IsActiveSlotUsingSprite(  gtFlashScene flashScene, SlotSprite slotSprite )
        {
            foreach( DictionaryEntry slotData in flashScene.GetSceneData().slots )
            {
                CustomizationSlot otherSlot = (CustomizationSlot)slotData.Value;
                SerializedCust otherSlotData = flashScene.GetSlot( otherSlot.name );

                //if this is what we're changing, or it's set to default. Don't mark the defaults
                if( otherSlot == this || otherSlotData.SelectedCust == 0 )
                    continue;


                foreach( var otherSlotSprite in otherSlot._slotSprites )
                {
                    if( otherSlotSprite.Name == slotSprite.Name )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Deselects every slot named in the chosen customization's excludeSlots that currently has
        /// a selection, then refills the mandatory slots that the deselected choice had itself
        /// excluded. Slots the new choice still excludes, and this slot, are left out of the
        /// refill. For example, if a choice in "head" excludes "cape" and cape's current choice
        /// excludes "belt" and "head", cape is deselected and ApplyCustIfManditory runs on
        /// {"belt"}. SelectedCust must be at least defaultCount.
        /// </summary>
        private void RemoveExcludes( gtFlashScene flashScene )
        {
            SerializedCust currCust = flashScene.GetSlot(name);
            int currCustIndex = currCust.SelectedCust;
            
            // Names that are absent from the scene's slots are skipped without a message.
            List<string> slotIds = customizations[currCustIndex - defaultCount].excludeSlots;
            
            for (int i = 0; i < slotIds.Count; ++i)
            {
                // find the slot
                if (flashScene.GetSceneData().slots.Contains(slotIds[i]) == true)
                {
                    // found the slot we need to remove the customization from
                    CustomizationSlot removeFrom = (CustomizationSlot)flashScene.GetSceneData().slots[slotIds[i]];
                    
                    // Find out what's currently selected
                    SerializedCust rSlot = flashScene.GetSlot(removeFrom.name);
                    if (rSlot.SelectedCust == 0)
                    {
                        // If nothing is selected then there's no custom data left to remove
                        continue;
                    }
                    
                    // duplicate the list so we can remove it while iterating over the old list
                    List<string> temps = new List<string>(removeFrom.customizations[rSlot.SelectedCust - removeFrom.defaultCount].excludeSlots);
                    
                    // temps was copied from the current choice's excludes before this deselection.
                    // The Remove calls below work on that copy, so the Customization's stored
                    // excludeSlots keep all their names.
                    flashScene.DeselectCustomization(removeFrom.name, true);
                    
                    // Each List.Remove call drops only one occurrence of the name.
                    for (int j = 0; j < slotIds.Count; ++j)
                    {
                        temps.Remove(slotIds[j]);
                    }
                    
                    // Removed so that ApplyCustIfManditory does not refill the slot being changed;
                    // as above, only one occurrence is removed.
                    temps.Remove(name);
                    
                    // reset any manditory customizations
                    ApplyCustIfManditory(flashScene, temps);
                }
            }
        }
    }

    /// <summary>
    /// A per-choice record filled by the gtFlashSceneData loader. slot names the owning
    /// CustomizationSlot, sprites holds the drawable entries in file order, and excludeSlots
    /// gathers the names from an "excludes" entry except "none". numSprites counts every entry in
    /// the file, including an "excludes" entry, so it can exceed sprites.Count.
    /// </summary>
    [Serializable]
    public class Customization
    {
        public string name;
        public string icon;
        public Color iconColor;
        public int heightOffset;
        public string slot;
        public int uuid;
        public int numSprites;
        public List<SpriteHeader> sprites;
        public List<string> excludeSlots;
    }
}
