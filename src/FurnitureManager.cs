/*
 * Loads furniture definitions from a CSV, grouped by location, and tracks which pieces the player
 * has bought and which one sits on each marker. It saves that state together with the pet
 * handler's cooldowns and sad pets. Awake builds the definitions and the pet handler, and
 * post-load init restores saved purchases and registers the save callback. Each scene change
 * clears the per-scene maps, then matches tagged scene markers against the definitions to spawn
 * placed furniture, purchase task clickables and food bowls. Preview and placement use the marker
 * maps filled by the latest scene change, so they only reach markers in the current scene.
 */
using System.Collections.Generic;
using UnityEngine;
using pellaNo.Objects;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.UI;
using pellaNo.GameSystems;
using pellaNo.Utilities;
using Object = UnityEngine.Object;

public class FurnitureManager : gtComponent
{
    /// <summary>
    /// Each definition's Prefab name is appended to this folder with a .prefab extension to form
    /// the resource path.
    /// </summary>
    public const string PrefabResourceDir = "Prefabs/SceneAdditions/";

    /// <summary>
    /// Saved data is restored only when its META version equals this, so with any other version the
    /// player starts with no purchases.
    /// </summary>
    const int currentSaveVersion = 1;
    const string saveDataId = "FurnitureManager";

    /// <summary>
    /// Created in SetupSaveData after loading, so it is still null before OnPostLoadInit runs in
    /// play mode and save callbacks fail until then.
    /// </summary>
    SaveFile saveData;

    /// <summary>
    /// Fallback asset: ParseFurnitureCsv swaps it for an asset-bundle file with the same name plus
    /// .csv when one loads.
    /// </summary>
    [SerializeField]
    TextAsset furnitureCsv;

	[SerializeField]
	TextAsset petCsv;

    [SerializeField]
    FurnitureClickable taskPrefab;

    [SerializeField]
    FurnitureOption optionsPrefab;

	[SerializeField]
	FoodBowl foodBowlPrefab;

	PetHandler petHandler;
	/// <summary>
	/// Definitions grouped by LocationId, in CSV row order within each list and filled once in
	/// ParseFurnitureCsv. The private lookups index it directly, so they expect the location to
	/// have at least one row.
	/// </summary>
	Dictionary<string, List<FurnitureDef>> furnitureDefs;
    /// <summary>
    /// Scene markers keyed by placement-marker name, so PreviewFurniture and PlaceFurniture can
    /// find where a definition goes.
    /// </summary>
    Dictionary<string, gtMarker> placementMarkers;
    /// <summary>
    /// One purchase clickable per task-marker name, holding every definition that shares that
    /// marker.
    /// </summary>
    Dictionary<string, FurnitureClickable> furnitureTasks;
    /// <summary>
    /// The item currently occupying each placement marker, so only one piece per marker is tracked.
    /// </summary>
    Dictionary<string, FurnitureItem> furnitureItems;
    /// <summary>
    /// A present key means bought, and a true value means currently placed. Purchasing adds false,
    /// placing sets true, and a replaced piece goes back to false, so a purchase is never removed.
    /// This map is the persisted state.
    /// </summary>
    Dictionary<string, bool> purchasedFurnitures;
	/// <summary>
	/// Objects keyed by furniture Id that PlaceFurniture reuses instead of instantiating; each must
	/// already carry a FurnitureItem.
	/// </summary>
	public Dictionary<string, GameObject> loadedFurnitureObjs;

	public PetHandler PetHandler {
		get { return petHandler; }
	}

    #region Component Overrides

    protected override void OnAwake()
    {
		// Built here because LoadSavedData later writes straight into this handler's cooldown and
		// sad-pet collections.
		petHandler = new PetHandler(petCsv);

        purchasedFurnitures = new Dictionary<string, bool>();
        placementMarkers = new Dictionary<string, gtMarker>();
        furnitureTasks = new Dictionary<string, FurnitureClickable>();
        furnitureItems = new Dictionary<string, FurnitureItem>();
		loadedFurnitureObjs = new Dictionary<string, GameObject>();

        ParseFurnitureCsv();
    }

    public override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        // Outside play mode no saved purchases are loaded and no save callback is registered.
        if (Application.isPlaying)
        {
            var saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();

            Dictionary<string, object> loadedData = saveGameManager.GetSaveData(saveDataId) as Dictionary<string, object>;

            // Loading must come before SetupSaveData so the save file is built over the restored
            // collections and sad-pet snapshot rather than empty ones.
            LoadSavedData(loadedData);

            SetupSaveData();

            saveGameManager.OnGameSaveHighestTriggered += OnSaveTriggered;
        }
    }

    protected override void OnUpdate()
    {
        // Pet updates pause while time syncs with the server; nothing else in this class runs per
        // frame.
        if (GameManager.Instance.SyncingTimeWithServer)
            return;

		petHandler.Update ();
    }

    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        // A scene with no definitions of its own may be a working variant of a home. With a party
        // active, an id like "home1_working" is cut at its last underscore to "home1", and that
        // home's placement markers are registered without spawning furniture, so previews can
        // still attach to them.
        if (!furnitureDefs.ContainsKey(sceneData.UniqueId))
        {
            PartyManager.Party party = GameManager.Instance.GetGtComponent<PartyManager>().GetCurrentParty();

            if (party != null && sceneData.UniqueId.EndsWith("_working"))
            {
                string home_id = sceneData.UniqueId.Substring(0, sceneData.UniqueId.LastIndexOf('_'));

                if (furnitureDefs.ContainsKey(home_id))
                {
                    List<FurnitureDef> defs = furnitureDefs[home_id];
                    GameObject[] markerObjs = GameObject.FindGameObjectsWithTag("Marker");

                    for (int j = 0; j < defs.Count; ++j)
                    {
                        FurnitureDef furnitureDef = defs[j];

                        for (int k = 0; k < markerObjs.Length; ++k)
                        {
                            gtMarker markerComp = markerObjs[k].GetComponent<gtMarker>();
                            if (furnitureDef.PlacementMarker == markerComp.name)
                                SetupPlacementMarker(furnitureDef, markerComp, false);
                        }
                    }
                }
            }

            return;
        }

        HomeManager homeMgr = GameManager.Instance.GetGtComponent<HomeManager>();

        // In homes the player doesn't own, markers stay unregistered, so PreviewFurniture returns
        // null there.
        if (!homeMgr.PlayerOwnsHome(sceneData.UniqueId))
            return;

        List<FurnitureDef> definitions = furnitureDefs[sceneData.UniqueId];
        // Every object tagged Marker must carry a gtMarker. Its GameObject name is compared with
        // each definition's placement and task marker names, so one scene marker can serve several
        // definitions.
        GameObject[] markerObjects = GameObject.FindGameObjectsWithTag("Marker");

        for (int i = 0; i < definitions.Count; ++i)
        {
            FurnitureDef furnitureDef = definitions[i];

            bool foundPlacementMarker = false;
            bool foundTaskMarker = false;

            for (int j = 0; j < markerObjects.Length; ++j)
            {
                gtMarker markerComp = markerObjects[j].GetComponent<gtMarker>();

                if (furnitureDef.PlacementMarker == markerComp.name)
                {
                    foundPlacementMarker = true;
                    // Several definitions can share a placement marker; each re-registers the same
                    // marker, and any one already placed is spawned onto it.
                    SetupPlacementMarker(furnitureDef, markerComp);
                }

                if (furnitureDef.TaskMarker == markerComp.name)
                {
                    foundTaskMarker = true;
                    SetupTaskMarker(furnitureDef, markerComp);
                }
				if (markerComp.name == "_feed_taskmarker") {
					// The bowl is parented to the marker's parent object, so this marker must have
					// a parent.
					petHandler.CreateFoodBowl (markerComp, foodBowlPrefab , markerComp.transform.parent.gameObject);
				}
            }

            // A missing marker is only logged; that definition simply gets no spot or task in this
            // scene.
            if (!foundPlacementMarker)
                gtLogger.LogWarning("furniture", "Could not find a furniture placement marker to place the furniture on. Id: {0}, Location: {1}, Marker: {2}", furnitureDef.Id, furnitureDef.LocationId, furnitureDef.PlacementMarker);

            if (!foundTaskMarker)
                gtLogger.LogWarning("furniture", "Could not find a furniture task marker to place the furniture task on. Id: {0}, Location: {1}, Marker: {2}", furnitureDef.Id, furnitureDef.LocationId, furnitureDef.TaskMarker);
        }
		// Grab the furniture item defs for the current node, allows for optionsHandler previews to work
        foreach (var item in furnitureItems)
        {
            item.Value.FurnitureDefs = GetDefsOnPlacementMarker(sceneData.UniqueId, item.Key);
            // Reversed so that later CSV rows come first, the same order SetupTaskMarker builds by
            // inserting at index 0.
            item.Value.FurnitureDefs.Reverse();
        }
    }

    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        // The next scene's markers and items are registered from scratch; definitions and purchase
        // state are kept.
        furnitureItems.Clear();
        placementMarkers.Clear();
        furnitureTasks.Clear();
		loadedFurnitureObjs.Clear ();
    }

    #endregion

    #region Public API

    /// <summary>
    /// Spawns a temporary copy of a piece on its marker without buying or placing it. It returns
    /// null when the definition is null or its marker isn't registered in this scene. The caller
    /// owns the returned object.
    /// </summary>
    public GameObject PreviewFurniture(FurnitureDef furnitureDef)
    {
        if (furnitureDef != null && placementMarkers.ContainsKey(furnitureDef.PlacementMarker))
            return SoftPlaceFurniture(furnitureDef, placementMarkers[furnitureDef.PlacementMarker]);

        return null;
    }

    /// <summary>
    /// Puts a piece on its placement marker and marks it placed, which also counts as purchased. A
    /// piece that is already placed is left alone. The marker must be registered in this scene,
    /// because placementMarkers is indexed without a check.
    /// </summary>
    public void PlaceFurniture(FurnitureDef furnitureDef)
    {
        if (IsFurniturePlaced(furnitureDef.Id))
            return;

        List<FurnitureDef> furnitureDefs = null;

        // When another piece occupies the marker, that piece is marked not placed but stays
        // purchased, and its task category ends. Its alternatives list is carried over to the new
        // item.
        if (furnitureItems.ContainsKey(furnitureDef.PlacementMarker))
        {
            FurnitureDef defToUnpurchase = furnitureItems[furnitureDef.PlacementMarker].FurnitureDef;

            purchasedFurnitures[defToUnpurchase.Id] = false;

            if (!string.IsNullOrEmpty(defToUnpurchase.TaskCategory))
                GameManager.Instance.GetGtComponent<TaskManager>().EndCategory(defToUnpurchase.LocationId, defToUnpurchase.TaskCategory);

            furnitureDefs = furnitureItems[furnitureDef.PlacementMarker].FurnitureDefs;
        }
        else
        {
            // This is the first piece on the marker in this scene, so the alternatives list is
            // built from the definitions and reversed to match the options ordering.
            furnitureDefs = GetDefsOnPlacementMarker(gtLocation.CurrentLocation.Data.UniqueId, furnitureDef.PlacementMarker);
            furnitureDefs.Reverse();
        }

        PlaceFurniture(furnitureDef, placementMarkers[furnitureDef.PlacementMarker]);
        // Assigned after the private PlaceFurniture call, because that call replaces this marker's
        // entry with the new item.
        furnitureItems[furnitureDef.PlacementMarker].FurnitureDefs = furnitureDefs;
    }

    /// <summary>
    /// Records a purchase as bought but not placed, plays its sound, removes the task clickable
    /// once every definition on its task marker is bought, and forces a save. A repeat purchase
    /// logs an error and keeps the existing placed flag.
    /// </summary>
    public void PurchaseFurniture(string furnitureId)
    {
        if (!purchasedFurnitures.ContainsKey(furnitureId))
            purchasedFurnitures.Add(furnitureId, false);
        else
            gtLogger.LogError(saveDataId, "Purchased a furniture that is already owned.");

        FurnitureDef def = GetFurnitureDef(furnitureId);

        if (def == null)
        {
            gtLogger.LogError(saveDataId, "FurnitureManager.PurchaseFurniture - furnitureDef was null");
            return;
        }

        if (!string.IsNullOrEmpty(def.Sound))
            GameManager.Instance.GetGtComponent<AudioManager>().PlaySoundById(def.Sound);

        // Example: three definitions share a task marker and two are bought. Buying the third
        // makes AllFurnituresPurchased true, so the clickable is destroyed and dropped from the
        // map.
        if (furnitureTasks.ContainsKey(def.TaskMarker) && AllFurnituresPurchased(def.LocationId, def.TaskMarker))
        {
            Object.Destroy(furnitureTasks[def.TaskMarker].gameObject);
            furnitureTasks.Remove(def.TaskMarker);
        }
        
        //the save game won't pick up the purchased furnitures dict until its finalized, so we might as well trigger it here
        //(otherwise the save trigger would need to be rebucketed)
        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(/* force */ true);
    }

    // purchased and placed
    public bool IsFurniturePlaced(string furnitureId)
    {
        // The short-circuit avoids indexing a missing key, so ids that were never bought return
        // false instead of throwing.
        return IsFurniturePurchased(furnitureId) && purchasedFurnitures[furnitureId];
    }

    public bool IsFurniturePurchased(string furnitureId)
    {
        return purchasedFurnitures.ContainsKey(furnitureId);
    }

    public GameObject GetFurnitureObj(string furnitureId)
    {
        // Returns whatever item sits on this definition's marker, which may be a different
        // definition sharing it; returns null when the marker has no item in this scene.
        FurnitureDef def = GetFurnitureDef(furnitureId);

        if (def != null && furnitureItems.ContainsKey(def.PlacementMarker))
            return furnitureItems[def.PlacementMarker].gameObject;

        return null;
    }

    public void HideFurnitureOnCurrentNode(FurnitureDef def)
    {
        // This method and ShowFurnitureOnCurrentNode act on the marker's current occupant rather
        // than the given definition, and do nothing when the marker has no item.
        if (furnitureItems.ContainsKey(def.PlacementMarker))
            furnitureItems[def.PlacementMarker].gameObject.SetActive(false);
    }

    public void ShowFurnitureOnCurrentNode(FurnitureDef def)
    {
        if (furnitureItems.ContainsKey(def.PlacementMarker))
            furnitureItems[def.PlacementMarker].gameObject.SetActive(true);
    }

	/// <summary>
	/// Collects the ids of placed furniture across every location listed in the home data for this
	/// location, ordered by location and then by CSV row. It returns an empty list for an empty id
	/// or when no home data exists.
	/// </summary>
	public List<string> GetPurchasedAndPlacedFurnitureForLoc(string locationId)
	{
		List<string> list = new List<string>();
		if (string.IsNullOrEmpty(locationId))
		{
			gtLogger.LogError("furniture", "FurnitureManager.GetPurchasedAndPlacedFurnitureForLoc - locationId was null or empty");
			return list;
		}
		HomeManager.PlayerHomeData playerHomeData = GameManager.Instance.GetGtComponent<HomeManager>().GetPlayerHomeData(locationId);
		if (playerHomeData != null)
		{
			for (int i = 0; i < playerHomeData.LocationIds.Count; i++)
			{
				if (furnitureDefs != null && furnitureDefs.ContainsKey(playerHomeData.LocationIds[i]))
				{
					List<FurnitureDef> list2 = furnitureDefs[playerHomeData.LocationIds[i]];
					for (int j = 0; j < list2.Count; j++)
					{
						if (list2[j] != null && IsFurniturePurchased(list2[j].Id) && IsFurniturePlaced(list2[j].Id))
						{
							list.Add(list2[j].Id);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Don't use this unless you have to
	/// </summary>
	public FurnitureDef GetFurnitureDef(string furnitureId)
    {
        if (string.IsNullOrEmpty(furnitureId))
            return null;

        // A linear scan over every location's list that returns the first definition with a
        // matching Id, so its cost grows with the whole CSV.
        foreach (var entry in furnitureDefs)
            foreach (var furnitureDef in entry.Value)
                if (furnitureId == furnitureDef.Id)
                    return furnitureDef;

        return null;
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Overwrites any earlier marker stored under this name. With placeFurniture false, only the
    /// marker is recorded.
    /// </summary>
    private void SetupPlacementMarker(FurnitureDef furnitureDef, gtMarker marker, bool placeFurniture = true)
    {
        placementMarkers[furnitureDef.PlacementMarker] = marker;

        // if the furniture has already been owned and placed then go ahead and place it
        if (placeFurniture && IsFurniturePlaced(furnitureDef.Id))
            PlaceFurniture(furnitureDef, marker, true);
    }

    /// <summary>
    /// Keeps one purchase clickable per task-marker name and adds the definition to that
    /// clickable's option list.
    /// </summary>
    private void SetupTaskMarker(FurnitureDef furnitureDef, gtMarker marker)
    {
        if (taskPrefab == null)
        {
            gtLogger.LogError(saveDataId, "Can't place furniture task marker because the prefab is null");
            return;
        }

        //bomb out if the scene manages its own tasks
        if (GameManager.Instance.GetGtComponent<ProjectManager>().GetProjectInstanceForScene(gtLocation.CurrentLocation.Data.UniqueId) != null)
            return;

        //don't show the marker if the furniture has already been purchased
        if (AllFurnituresPurchased(furnitureDef.LocationId, furnitureDef.TaskMarker))
            return;

        FurnitureClickable clickable = null;

        // The first definition seen for a task marker creates the clickable at the marker's
        // origin; later ones only add to its list.
        if (!furnitureTasks.ContainsKey(furnitureDef.TaskMarker))
        {
            clickable = Instantiate(taskPrefab).GetComponent<FurnitureClickable>();

            clickable.transform.SetParent(marker.transform);
            clickable.transform.localPosition = Vector2.zero;
            furnitureTasks.Add(furnitureDef.TaskMarker, clickable);

            //set the sorting layer/order
            var fwCanvas = clickable.gameObject.GetComponent<gtCanvas>();
            // Copies the marker's sorting layer and order so the clickable draws at the marker's
            // depth. This is skipped when the prefab has no gtCanvas.
            if (marker && fwCanvas)
            {
                fwCanvas.SortingLayerName = marker.sortingLayer;
                fwCanvas.SortingOrder = marker.sortOrder;
            }
        }

        //insert at 0 so that older styled furniture appears last in the options panel
        furnitureTasks[furnitureDef.TaskMarker].FurnitureDefs.Insert(0, furnitureDef);
    }
		
    /// <summary>
    /// Spawns or reuses the piece's object, marks it placed, starts its task category as a quest,
    /// and records it as the marker's occupant. onSceneLoad is true when restoring a saved
    /// placement and is passed inverted to SetupPet.
    /// </summary>
    private void PlaceFurniture(FurnitureDef furnitureDef, gtMarker marker, bool onSceneLoad = false)
    {
		GameObject furnitureObj = null;

		if (loadedFurnitureObjs.ContainsKey(furnitureDef.Id)) {
			furnitureObj = loadedFurnitureObjs [furnitureDef.Id];
		} else {
			// New objects get a FurnitureItem added below; cached ones must already have one, or
			// the item lookup after this block returns null.
			GameObject prefabObj = gtFileManager.LoadResource<GameObject>(new AssetPath(PrefabResourceDir, furnitureDef.Prefab, ".prefab"));
			furnitureObj = Instantiate<GameObject>(prefabObj);

			gtFlashScene flashScene = furnitureObj.GetComponent<gtFlashScene>();

			furnitureObj.AddComponent<FurnitureItem>();

			// Aligns the prefab's own _placement_marker point with the scene marker.
			flashScene.AttachToMarker(marker, flashScene.FindMarkerByName("_placement_marker"), true);
			flashScene.tintColour = furnitureDef.Colour;

		}

        FurnitureItem item = furnitureObj.GetComponent<FurnitureItem>();
        item.optionsPrefab = optionsPrefab;
        // Needs a UI object named bottom_options_canvas that carries an OptionsHandler.
        item.optionsHandler = GameManager.Instance.GetGtComponent<UIManager>().GetUIObject("bottom_options_canvas").GetComponent<OptionsHandler>();

        // 'purchase' the furniture
        purchasedFurnitures[furnitureDef.Id] = true;

        // The category runs while the piece is placed; replacing the piece through the public
        // PlaceFurniture ends it.
        if (!string.IsNullOrEmpty(furnitureDef.TaskCategory))
        {
            TaskManager mgr = GameManager.Instance.GetGtComponent<TaskManager>();
			mgr.StartCategory(TaskTypes.Quest, furnitureDef.LocationId, furnitureDef.TaskCategory);
			mgr.RefreshTasks();
        }

        furnitureItems[furnitureDef.PlacementMarker] = furnitureObj.GetComponent<FurnitureItem>();
        furnitureItems[furnitureDef.PlacementMarker].FurnitureDef = furnitureDef;

        // The item becomes clickable only once every definition on its task marker is bought,
        // which is when no purchase clickable remains for that marker.
        if (AllFurnituresPurchased(furnitureDef.LocationId, furnitureDef.TaskMarker))
            furnitureItems[furnitureDef.PlacementMarker].SetClickable();

		if (petHandler.IsFurniturePet (furnitureDef.Id)) {
			petHandler.SetupPet (furnitureDef.Id , foodBowlPrefab , !onSceneLoad);
		}
    }

    /// <summary>
    /// Spawns a piece like PlaceFurniture does, but leaves purchase state, marker maps and tasks
    /// untouched, so nothing here is saved.
    /// </summary>
    private GameObject SoftPlaceFurniture(FurnitureDef furnitureDef, gtMarker marker)
    {
        GameObject prefabObj = gtFileManager.LoadResource<GameObject>(new AssetPath(PrefabResourceDir, furnitureDef.Prefab, ".prefab"));
        
        if (prefabObj == null)
            gtLogger.LogError(saveDataId, "Can't place furniture because '{0}'.prefab is null!", furnitureDef.Prefab);

        GameObject furnitureObj = Instantiate<GameObject>(prefabObj);

        gtFlashScene flashScene = furnitureObj.GetComponent<gtFlashScene>();

        furnitureObj.AddComponent<FurnitureItem>();

        flashScene.AttachToMarker(marker, flashScene.FindMarkerByName("_placement_marker"), true);
        flashScene.tintColour = furnitureDef.Colour;

		if (petHandler.IsFurniturePet (furnitureDef.Id)) {
			petHandler.PlayHappyAnim (furnitureDef.Id);
		}

        return furnitureObj;
    }

    /// <summary>
    /// True when every definition in the location that shares this task marker is bought, and also
    /// true when none share it.
    /// </summary>
    private bool AllFurnituresPurchased(string locationId, string taskMarker)
    {
        List<FurnitureDef> defs = GetDefsOnTaskMarker(locationId, taskMarker);

        for (int j = 0; j < defs.Count; ++j)
            if (!IsFurniturePurchased(defs[j].Id))
                return false;

        return true;
    }

    private List<FurnitureDef> GetDefsOnPlacementMarker(string locationId, string placementMarker)
    {
        // Matches come back in CSV order; callers reverse the list for the options panel.
        List<FurnitureDef> definitions = new List<FurnitureDef>();

        var defList = furnitureDefs[locationId];

        for (int i = 0; i < defList.Count; ++i)
            if (placementMarker == defList[i].PlacementMarker)
                definitions.Add(defList[i]);

        return definitions;
    }

    private List<FurnitureDef> GetDefsOnTaskMarker(string locationId, string taskMarker)
    {
        List<FurnitureDef> definitions = new List<FurnitureDef>();

		var defList = furnitureDefs[locationId];

        for(int i = 0; i < defList.Count; ++i)
			if (taskMarker == defList[i].TaskMarker)
				definitions.Add(defList[i]);

        return definitions;
    }

    private void SetupSaveData()
    {
        saveData = new SaveFile(new SaveMetaData(saveDataId, currentSaveVersion));
        saveData.AddToSave("purchased_furnitures", purchasedFurnitures);
		saveData.AddToSave ("pet_feed_cooldowns", petHandler.PetFeedCooldowns);
		// Sad pets are copied into a fresh array each time the save is built or updated, so each
		// save holds the set as it was at that moment.
		var sadPets = new string[petHandler.SadPets.Count];
		petHandler.SadPets.CopyTo (sadPets);
		saveData.AddToSave ("sad_pets", sadPets);
    }

    private void LoadSavedData(Dictionary<string, object> loadedData)
    {
        // With no saved data, everything stays empty, as for a new game.
        if (loadedData == null)
            return;

		if (loadedData.ContainsKey("META"))
		{
			SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			
			// All or nothing: a different version or any missing key means none of the three
			// collections is restored.
			if (meta.Version == currentSaveVersion && 
				loadedData.ContainsKey("purchased_furnitures") &&
				loadedData.ContainsKey("pet_feed_cooldowns") && 
				loadedData.ContainsKey("sad_pets"))
			{
				var syncedFurnitures = loadedData["purchased_furnitures"] as Dictionary<string, object>;
				
				// Values arrive as untyped objects, hence the conversions. Add throws on a
				// duplicate key, so this expects the collections to be as empty as OnAwake leaves
				// them.
				foreach(var purchasedFurniture in syncedFurnitures)
					purchasedFurnitures.Add(purchasedFurniture.Key, System.Convert.ToBoolean(purchasedFurniture.Value));

				Dictionary<string , object> petCooldowns = loadedData["pet_feed_cooldowns"] as Dictionary<string , object>;

				foreach (var petCooldown in petCooldowns)
					petHandler.PetFeedCooldowns.Add (petCooldown.Key, System.Convert.ToInt32(petCooldown.Value));

				System.Collections.IEnumerable sadPets = loadedData["sad_pets"] as System.Collections.IEnumerable;

				foreach (string sadPet in sadPets)
					petHandler.SadPets.Add(sadPet);
			}
		}

    }

    private void UpdateSaveData()
    {
        if (saveData == null)
            return;

        // Pushes the live collections into the save before each save; does nothing until
        // SetupSaveData has run.
        saveData.UpdateInSave("purchased_furnitures", purchasedFurnitures);
		saveData.UpdateInSave("pet_feed_cooldowns", petHandler.PetFeedCooldowns);
		var sadPets = new string[petHandler.SadPets.Count];
		petHandler.SadPets.CopyTo (sadPets);
		saveData.UpdateInSave ("sad_pets", sadPets);
    }

    private bool OnSaveTriggered(string bucket)
    {
        UpdateSaveData();

        if (saveData != null)
        {
            // Read before DoFinalize, so the registration receives the dirty state from before
            // finalizing.
            bool dirty = saveData.Dirty;

            if (saveData.DoFinalize())
            {
                GameManager.Instance.GetGtComponent<SaveGameManager>().RegisterSaveData(saveData, bucket, dirty);
                return true;
            }
        }

        // Reached when save data was never set up or DoFinalize failed; returning false reports
        // that nothing was registered.
        gtLogger.LogWarning(saveDataId, "Failed to finalize save data. Must not have loaded or set up save data yet.");
        return false;
    }

    private void ParseFurnitureCsv()
    {
        // A bundle file named after the inspector asset plus .csv, when it loads, replaces the
        // inspector asset.
        TextAsset asset = gtAssetBundleManager.LoadFile<TextAsset>(furnitureCsv.name + ".csv");
        if (asset != null)
        {
            furnitureCsv = asset;
        }

        furnitureDefs = new Dictionary<string, List<FurnitureDef>>();

        var csvLines = gtCSV.GetCSVDataFromTextAsset(furnitureCsv);

        //Id, Name, Location, Placement Marker, TaskMarker, Prefab , Colour , Soft Cost, Hard Cost, Category, Sound

        for (int i = 1; i < csvLines.Count; ++i)
        {
            var values = csvLines[i];

            if (values.Count > 0)
            {
                //if this is a comment line
                if (values[0].Length > 0 && values[0][0] == '#')
                    continue;
            }

            FurnitureDef def = new FurnitureDef();
            int val = 0;

            def.Id = values[val++];
            def.Name = values[val++];
            def.LocationId = values[val++];
            def.PlacementMarker = values[val++];
            def.TaskMarker = values[val++];
            def.Prefab = values[val++];
            def.Colour = gtConvert.ConvertStringToColor(values[val++]);

            var value = values[val++];
            // An empty cost leaves the field at 0; a non-number logs an error, and TryParse also
            // leaves it at 0.
            if (!string.IsNullOrEmpty(value) && !int.TryParse(value, out def.SoftCost))
                gtLogger.LogError("Furniture", "Unable to convert SoftCost '{0}' to int in row {1}", value, val - 1);

            value = values[val++];
            if (!string.IsNullOrEmpty(value) && !int.TryParse(value, out def.HardCost))
                gtLogger.LogError("Furniture", "Unable to convert HardCost '{0}' to int in row {1}", value, val - 1);

            def.TaskCategory = values[val++];
            def.Sound = values[val++];
            
            if (!furnitureDefs.ContainsKey(def.LocationId))
                furnitureDefs.Add(def.LocationId, new List<FurnitureDef>());

            furnitureDefs[def.LocationId].Add(def);
        }
    }

    #endregion
}
