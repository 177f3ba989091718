using UnityEngine;
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo;
using Object=UnityEngine.Object;

/// <summary>
/// Extension of the generic CharacterFactory class.
/// </summary>
public class PlacedCharacter : gtCharacterFactory 
{
    /// <summary>
    /// The player model will be retained to be re-used. This is the maximum number of models it will cache before purging the oldest.
    /// </summary>
    private const int maxCachedCharacters = 5;

    /// <summary>
    /// Gets or sets a value indicating whether to cache the character models that are created.
    /// </summary>
    /// <value>
    /// <c>true</c> if cache characters; otherwise, <c>false</c>.
    /// </value>
    public bool CacheCharacters { get; set; }

    /// <summary>
    /// The current flash scene placed on this object.
    /// </summary>
    private gtFlashScene placeFlashScene;

    /// <summary>
    /// Gets the currently displayed flash scene.
    /// </summary>
    /// <value>
    /// The flash scene.
    /// </value>
    public gtFlashScene FlashScene
    {
        get { return placeFlashScene; }
    }

    /// <summary>
    /// The flash scenes that have been instantiated and cached off.
    /// </summary>
    private Dictionary<string, gtFlashScene> cachedCharcters;

    /// <summary>
    /// Keeps track of cached character prefabs in a queue to purge in a LRU manner.
    /// </summary>
    private List<string> cachedPrefabs;

    /// <summary>
    /// find the gig character and drop in the friend's model
    /// </summary>
    /// <param name="friend">Friend.</param>
    /// <param name="markerName">Marker name.</param>
    public static void FindAndPlaceGigCharacter(Friend friend, string markerName)
    {
        // Searches every loaded PlacedCharacter and matches by GameObject name, so the marker name
        // must equal the object name exactly; only the first match is used.
        PlacedCharacter [] characters = UnityEngine.Object.FindObjectsOfType<PlacedCharacter> ();
        for (int i = 0; i < characters.Length; i ++)
        {
            if (markerName == characters[i].name)
            {
                characters[i].PlaceFriendCharacter(friend);
                return;
            }
        }

        // Reached only when no PlacedCharacter matched, so the friend is not shown anywhere.
        gtLogger.LogError("gig", "There is no PlacedCharacter attached to the marker \"{0}\"", markerName);
    }

    /// <summary>
    /// Unity-level initialization.
    /// </summary>
    public override void Awake()
    {
        // The cache collections are created here, so PlaceCharacter must not run before Awake.
        cachedCharcters = new Dictionary<string, gtFlashScene>();
        cachedPrefabs = new List<string>();
    }

    /// <summary>
    /// Unity-level start.
    /// </summary>
    public override void Start() 
    {
    }

    /// <summary>
    /// Unity-level frame update.
    /// </summary>
    public override void Update()
    {
    }
    
    /// <summary>
    /// Applies the customizations from a handler into this placed character.
    /// </summary>
    /// <param name="custHandler">Cust handler.</param>
    public void ApplyCustomizations(CustomizationHandler custHandler)
    {
        // Throws if nothing has been placed yet, because placeFlashScene is only set by
        // PlaceCharacter.
        if (!placeFlashScene.Initialized)
        {
            //Change the values that CustomizationHandler.SetCustomizations changes when the FlashScene initializes so they don't log errors.
            CustomizationHandler.SetCustomizationsForInit(placeFlashScene, custHandler.EquippedCustomizations, custHandler.EquippedColours);
        }
        else
        {
            CustomizationHandler.SetCustomizations(placeFlashScene, custHandler.EquippedCustomizations, custHandler.EquippedColours);
        }
    }

    /// <summary>
    /// Utility method to place a custom avatar character.
    /// </summary>
    /// 
    /// <param name="sex">Sex whether male or female.</param>
    public gtFlashScene PlaceCustomAvatar(Player.SexType sex)
    {
        PlaceCharacter(sex == Player.SexType.girl? "girl" : "boy");

        return placeFlashScene;
    }

    /// <summary>
    /// Utility method to place the current player's character.
    /// 
    /// return: CustomizationHandler managing how to save and update the character.<br />
    /// </summary>
    /// 
    /// <param name='usePlayerHandler'>Whether to return player's cust handler or a placed character cust handler.</param>
    public CustomizationHandler PlacePlayerCharacter(bool usePlayerHandler = true)
    {
        // grab the player
        Player player = GameManager.Instance.GetGtComponent<Player>();

        // place the character
        PlaceCharacter(player.Sex == Player.SexType.girl? "girl" : "boy");

        // A scene that has not initialized takes its values through the init path, so setup does
        // not log errors.
        if(!placeFlashScene.Initialized)
        {
            //Change the values that CustomizationHandler.SetCustomizations changes when the FlashScene initializes so they don't log errors.
            CustomizationHandler.SetCustomizationsForInit(placeFlashScene, player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
        }
        else
        {
            // apply customizations
            CustomizationHandler.SetCustomizations(placeFlashScene, player.CustomizationHandler.EquippedCustomizations, player.CustomizationHandler.EquippedColours);
        }

        if(usePlayerHandler)
        {
            return player.CustomizationHandler;
        }
        else
        {
            // This handler wraps the placed model, so saving through it is kept apart from the
            // player's own handler.
            return new CustomizationHandler(placeFlashScene, player.Sex, null, null);
        }
    }

    /// <summary>
    /// Utility method to place an NPC in this placed character with default clothes.
    /// </summary>
    /// <param name="npc"></param>
    public void PlaceNPCCharacter(NPC npc)
    {
        //place the character
        PlaceCharacter(npc.PrefabName);
        
        //grab the customization handler
        npc.GetCustomizationHandler(FlashScene);
    }

    /// <summary>
    /// Utility method to place the provided friend's character.
    /// </summary>
    /// <param name='friend'>Friend.</param>
    public void PlaceFriendCharacter(Friend friend)
    {
        // place the character
        PlaceCharacter(friend.Sex == Player.SexType.girl? "girl" : "boy");

        // make sure custs aren't null
        if(friend.Customizations == null)
        {
            // Null maps are swapped for empty ones so the copy and the SetCustomizations call
            // below never see null.
            gtLogger.LogWarning("character", "Friend does not have any Customizations.");
            friend.Customizations = new Dictionary<string, string>();
        }
        
        // make sure colours aren't null
        if(friend.CustomizationColours == null)
        {
            gtLogger.LogWarning("character", "Friend does not have any CustomizationColours.");
            friend.CustomizationColours = new Dictionary<string, string>();
        }
            
        // create a list of existing customizations - first copy the custs from the friend, then create a list of keys so we can modify it
        CustomizationEngine customizationEngine = GameManager.Instance.GetGtComponent<CustomizationEngine>();
        // Default selections come from the placed model's serialized data, so PlaceCharacter must
        // have succeeded just before this.
        List<SerializedCust> serializedCustList = FlashScene.serializedCustomizations;
        // The friend's map is copied, so the substitutions below never change the Friend object.
        Dictionary<string, string> existingCustomizations = new Dictionary<string, string>(friend.Customizations);
        // The keys are snapshotted because values are reassigned inside the loop, which a live key
        // enumeration would not allow.
        List<string> customizationKeys = new List<string>(existingCustomizations.Keys);

        //Friends don't generate the clothes data until they go into the closet.
        //This makes sure that any outfits that they sent us get loaded properly.
        for (int i = 0; i < customizationKeys.Count; i++)
        {
            //For each customization in the cust handler.
            string custKey = customizationKeys[i];
            // Empty slots and the iris, body and feet slots keep the friend's value and are never
            // checked against the store.
            if (string.IsNullOrEmpty(existingCustomizations[custKey]) || custKey == "iris" || custKey == "body" || custKey == "feet")
            {
                // nothing in this slot or skip the body slot
                continue;
            }
            //Check the friend's clothes against the player's if the friends clothes don't show up in the Camera scene model then us the 
            //Camera scene data for the item because the friend doesn't have the item yet.
            Dictionary<string, List<StoreItem>> customizationList = customizationEngine.GetStoreItems(friend.Sex);
            // The flag stays true only if the last slot checked matched, which the break below
            // guarantees.
            bool foundCust = false;
            foreach(KeyValuePair<string, List<StoreItem>> entry in customizationList)
            {
                // An item counts as owned if any store slot lists its name, even a slot other than
                // custKey.
                foundCust = entry.Value.Exists((StoreItem obj) => obj.Name == existingCustomizations[custKey]);
                if(foundCust)
                {
                    //If we find a customization, don't keep checking through the other slots.
                    break;
                }
            }
            // An unknown item is replaced with the model's serialized default for that slot, so
            // the friend never shows a missing item.
            if(!foundCust)
            {
                //The customization wasn't found, pick out a default customization.
                SerializedCust serCust = serializedCustList.Find((SerializedCust obj) => obj.SlotName == custKey);
                // A slot with no serialized default keeps the friend's unknown value.
                if(serCust!=null)
                {
                    //Get the customization slot.
                    CustomizationSlot slot = FlashScene.GetSceneData().GetSlot(custKey);
                    if(slot!=null)
                    {
                        //Set the cust to the seriailzed custs selected cust instead.
                        existingCustomizations[custKey] = slot.CustomizationNames[serCust.SelectedCust];
                        //The geek uniform requires a top and a dress to look correctly.
                        if(friend.Sex == Player.SexType.girl && custKey == "tops" && existingCustomizations[custKey] == "None")
                        {
                            //If we changed the top cust to None we need to also add a dress to the dress slot.
                            string custSlot = "dresses";
                            // The dresses slot may not be among the friend's keys; it is then
                            // added to the copy, and it is never visited by this loop.
                            SerializedCust serCustDress = serializedCustList.Find((SerializedCust obj) => obj.SlotName == custSlot);
                            if(serCustDress!=null)
                            {
                                //Get the customization slot for the dress slot.
                                CustomizationSlot custSlotDresses = FlashScene.GetSceneData().GetSlot(custSlot);
                                if(custSlotDresses!=null)
                                {
                                    //Set the cust to the seriailzed custs selected cust instead.
                                    existingCustomizations[custSlot] = custSlotDresses.CustomizationNames[serCustDress.SelectedCust];
                                }
                            }                            
                        }
                    }
                }
            }
        }

        // customize the character
        if(!placeFlashScene.Initialized)
        {
            //Change the values that CustomizationHandler.SetCustomizations changes when the FlashScene initializes so they don't log errors.
            CustomizationHandler.SetCustomizationsForInit(placeFlashScene, existingCustomizations, friend.CustomizationColours);
        }
        else
        {
            // The fixed-up copy is applied while the friend's colours stay as they were.
            CustomizationHandler.SetCustomizations(placeFlashScene, existingCustomizations, friend.CustomizationColours);
        }
    }
    
    /// <summary>
    /// Utility method to place a character with the passed in prefab.
    /// </summary>
    /// <param name='prefabName'>The prefab name.</param>
    public gtFlashScene PlaceCharacter(string prefabName)
    {
        // if we already have a placed character and it's a different kind than the one requested
        if(placeFlashScene != null && placeFlashScene.gameObject.name != prefabName)
        {
            // With caching on, the old model is hidden rather than destroyed, so switching back is
            // cheap; a model not yet cached leaves null and forces a load.
            if(CacheCharacters)
            {
                // turn off the current character
                placeFlashScene.gameObject.SetActive(false);
                
                // switch to the new character if it exists
                placeFlashScene = cachedCharcters.ContainsKey(prefabName)? cachedCharcters[prefabName] : null;
            }
            else
            {
                // Without caching, the old model is destroyed before the new one loads.
                RemovePlacedCharacter();
            }
        }

        // if we have a placed character already
        if(placeFlashScene != null)
        {
            // move it to the end of the prefab queue
            if(CacheCharacters)
            {
                // Removing and then re-adding moves the name to the end of the list, so index 0 is
                // always the least recently used.
                cachedPrefabs.Remove(placeFlashScene.gameObject.name);
                cachedPrefabs.Add(placeFlashScene.gameObject.name);
            }
            
            // Cached models were hidden when switched away from, so they are shown again here.
            placeFlashScene.gameObject.SetActive(true);

            return placeFlashScene;
        }

        //If the character can't be found via the asset bundles, use the resources folder.
        GameObject character = gtAssetBundleManager.LoadFile<GameObject>(prefabName + ".prefab");
        // Asset bundles are tried first; Resources/Characters is the fallback.
        if(character == null)
        {
            character = Resources.Load<GameObject>(string.Format("Characters/{0}", prefabName));
        }
        
        if(character == null)
        {
            gtLogger.LogError("character", "Could not load character from resources using prefab name \"{0}\"", prefabName);
            // When neither source has the prefab, null is returned and placeFlashScene keeps its
            // earlier value.
            return null;
        }

        // instantiate the character
        placeFlashScene = Instantiate(character).GetComponent<gtFlashScene>();
        // Keeps the base factory's display reference on the new instance.
        displayPrefabInstance = placeFlashScene.gameObject;

        // set the flip
        SetCharacterFlip();

        // set the name of the character to the current player type for easy access later
        placeFlashScene.gameObject.name = prefabName;

        // attach character to marker
        placeFlashScene.AttachToMarker(gameObject.GetComponent<gtMarker>(), placeFlashScene.FindMarkerByName("_placement_marker"), true, 1, true, true);

        // cache off if enabled
        if(CacheCharacters)
        {
            // see if the queue is too big
            if(cachedPrefabs.Count >= maxCachedCharacters)
            {
                // remember the oldest prefab in the list
                string oldestPrefabName = cachedPrefabs[0];
                
                // remove it off the list
                cachedPrefabs.RemoveAt(0);
                
                // destroy it
                Destroy(cachedCharcters[oldestPrefabName].gameObject);
                
                // remove it from the dictionary of created characters
                cachedCharcters.Remove(oldestPrefabName);
            }
            
            // store the current placed character in the cached player & queue
            cachedCharcters[prefabName] = placeFlashScene;
            // The entry is evicted when the count reaches five, so at most five models stay alive,
            // the active one included.
            cachedPrefabs.Add(prefabName);
        }

        return placeFlashScene;
    }
    
    /// <summary>
    /// Destroys only the active model; cached models stay alive.
    /// </summary>
    public void RemovePlacedCharacter()
    {
        // destroy current character if exists
        if(placeFlashScene != null)
        {
            Destroy(placeFlashScene.gameObject);
            placeFlashScene = null;
        }
    }
}
