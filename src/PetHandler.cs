/*
 * Tracks pet hunger. Feeding a pet stores an absolute expiry time in PetFeedCooldowns, and Update
 * turns every expired entry into a sad pet. Happy and sad transitions write the pet's feed
 * variable (1 or 0) to the VariableTable and switch the pet's Animator trigger. Pet definitions
 * come from a CSV parsed once in the constructor and are keyed by furniture id, which is also the
 * key used to fetch pet objects from the FurnitureManager. SetupPet attaches a FoodBowl to a pet
 * outside house building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using pellaNo;
using pellaNo.Manager;
using pellaNo.GameSystems;
using pellaNo.Objects;
using pellaNo.Utilities;

public class PetHandler
{
    const string HAPPYTRIGGER = "happy";
    const string SADTRIGGER = "sad";

    public PetHandler( TextAsset petCsv )
    {
        PetFeedCooldowns = new Dictionary<string, int>();
        SadPets = new HashSet<string>();

        ParsePetCsv( petCsv );
    }

    /// <summary>
    /// Maps a pet id to the epoch second when its feed cooldown runs out; FeedPet adds entries and
    /// Update removes them once expired.
    /// </summary>
    public Dictionary<string, int> PetFeedCooldowns { get; set; }
    private Dictionary<string, PetDef> petDefs;
    /// <summary>
    /// Ids of pets that are currently sad; PetBecameSad adds to it and PetBecameHappy removes from
    /// it.
    /// </summary>
    public HashSet<string> SadPets { get; private set; }

    public void Update()
    {
        List<string> expiredCooldowns = null; //Only new this if we need to, bcuz GC

        foreach( var petCooldown in PetFeedCooldowns )
        {
			// Example: with a cooldown of 3600, feeding at second 1000 stores 4600, so the pet
			// turns sad on the first Update at or after second 4600.
			if (petCooldown.Value <= gtTime.SecondsSince1970())
            {
                string petId = petCooldown.Key;
                
                if( expiredCooldowns == null )
                {
                    expiredCooldowns = new List<string>();
                }
                expiredCooldowns.Add( petId );
                
                PetBecameSad( petId );
            }
        }

        //If we have stored any expired cooldowns, then remove them
        if( expiredCooldowns != null )
        {
            // Removal happens after the foreach because changing a Dictionary while enumerating it
            // throws.
            while( expiredCooldowns.Count > 0 )
            {
                PetFeedCooldowns.Remove( expiredCooldowns[0] );
                expiredCooldowns.RemoveAt( 0 );
            }
        }
    }

    public bool IsFurniturePet( string furnitureId )
    {
        return petDefs.ContainsKey( furnitureId );
    }

    public bool IsPetDog( string furnitureId )
    {
        return IsFurniturePet( furnitureId ) && petDefs[furnitureId].IsDog;
    }

    /// <summary>
    /// House building is detected when the current project's name is a key in PartyProjectLookup;
    /// in that case no food bowl is made.
    /// </summary>
    public void SetupPet( string petId, FoodBowl foodBowlPrefab, bool feed = false )
    {
        //Note, we don't want to show this icon when House Building
        bool houseBuilding = false;
        var game = GameManager.Instance;
        var partyManager = game.GetGtComponent<PartyManager>();
        var projectManager = game.GetGtComponent<ProjectManager>();
        var starter = projectManager.CurrentActiveProject;
        if( starter != null )
        {
            var projectName = projectManager.GetProjectName( starter );
            if( !string.IsNullOrEmpty( projectName ) && partyManager.PartyProjectLookup.ContainsKey( projectName ) )
                houseBuilding = true;
        }

        GameObject petObject = GetPetObj( petId );
        if (petObject != null)
        {
            gtCharacterAnimator animator = petObject.GetComponent<gtCharacterAnimator> ();
            if ( animator != null )
            {
                // The gtCharacterAnimator is switched off; the happy and sad animations here go
                // through Animator triggers instead.
                animator.enabled = false;
            }

            if (!houseBuilding )
            {
                // The bowl is only created when the pet has a child named _feed_taskmarker that
                // carries a gtMarker.
                Transform feedMarkerChild = petObject.transform.FindChild("_feed_taskmarker");
                if (feedMarkerChild != null && feedMarkerChild.gameObject != null)
                {
                    gtMarker feedMarker = feedMarkerChild.gameObject.GetComponent<gtMarker>();
                    if (feedMarker != null)
                    {
                        CreateFoodBowl(feedMarker, foodBowlPrefab, petObject);
                    }
                }
            }
        }

        if (feed)
        {
            FeedPet(petId);
        }

        // Re-applies sadness for a pet already in SadPets, so its feed variable and sad animation
        // match after setup.
        if (SadPets.Contains(petId))
        {
            PetBecameSad(petId);
        }
    }

    public void FeedPet( string petId )
    {
        if( !petDefs.ContainsKey( petId ) )
        {
            gtLogger.LogError( "pets", "Tried to feed a pet that does not have a definition in pets.csv" );
            return;
        }

        var petDef = petDefs[petId];
        // Now plus the pet's FeedCooldown seconds; feeding again before expiry restarts the
        // countdown.
        PetFeedCooldowns[petId] = (int)gtTime.SecondsSince1970() + petDef.FeedCooldown;
        PetBecameHappy(petId);
    }

    public void PlayHappyAnim( string petId )
    {
        var petObject = GetPetObj( petId );
        if (petObject != null)
        {
            petObject.GetComponent<Animator> ().ResetTrigger (SADTRIGGER);
            petObject.GetComponent<Animator> ().SetTrigger (HAPPYTRIGGER);
        }
    }

    public void PlaySadAnim( string petId )
    {
        var petObject = GetPetObj( petId );
        if (petObject != null)
        {
            petObject.GetComponent<Animator> ().ResetTrigger (HAPPYTRIGGER);
            petObject.GetComponent<Animator> ().SetTrigger (SADTRIGGER);
        }
    }

    public void CreateFoodBowl( gtMarker feedMarker, FoodBowl foodBowlPrefab, GameObject petObj )
    {
        // Parented to the marker at zero local offset, with x and y scaled by 2 for 2x assets;
        // FoodBowl.Start re-reads the marker and pet from this hierarchy.
        FoodBowl foodInst = GameObject.Instantiate( foodBowlPrefab );
        foodInst.transform.SetParent( feedMarker.transform );
        if (!gtScreen.Use2xAssets())
        {
            foodInst.transform.localScale = Vector3.one;
        }
        else
        {
            foodInst.transform.localScale = new Vector3(2,2,1);
        }
        foodInst.transform.localPosition = Vector2.zero;
        foodInst.TaskMarker = feedMarker.gameObject;
        foodInst.PetObj = petObj;
    }

    //Events / Callbacks
    private void PetBecameHappy( string petId )
    {
        SadPets.Remove( petId );
        // Both transitions look up petDefs[petId], which throws KeyNotFoundException for an id
        // with no definition.
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue( petDefs[petId].FeedVarName, 1);
        PlayHappyAnim( petId );
    }

    private void PetBecameSad( string petId )
    {
        SadPets.Add( petId );
        GameManager.Instance.GetGtComponent<VariableTable>().SetValue( petDefs[petId].FeedVarName, 0);
        PlaySadAnim( petId );
    }

    private GameObject GetPetObj( string petId )
    {
        return GameManager.Instance.GetGtComponent<FurnitureManager>().GetFurnitureObj( petId );
    }

    #region File Parsing

	private void ParsePetCsv( TextAsset petCsv )
	{
        // A file with the same name in an asset bundle takes precedence over the inspector asset.
        TextAsset csv = gtAssetBundleManager.LoadFile<TextAsset>( petCsv.name);

        if( csv != null )
        {
            petCsv = csv;
        }
        if( petCsv == null )
        {
            gtLogger.LogError( "Pets", "FurnitureManager is missing a pets csv reference in the inspector.");
            return;
        }
		//Declare the variable table
		petDefs = new Dictionary<string, PetDef>();

		//Parse the pet table
		List<List<string>> petTable = gtCSV.GetCSVDataFromTextAsset( petCsv );

		//Iterate over the varable table, starting after the header
		for( int i = 1; i < petTable.Count; i++ )
		{
			List<string> petData = petTable[i];

			//If our row is commented out continue
			if( petData.Count > 0 && petData[0].Length > 0 && petData[0][0] == '#' )
			{
				// Rows whose first cell starts with '#' are skipped; an empty first cell is not
				// treated as a comment.
				continue;
			}

			//Create a new variable for the row and add it to the dictionary
			PetDef petDef = new PetDef();

            // Columns in order: Id, FeedVarName, FeedCooldown and an optional IsDog.
            // Convert.ToInt32 throws on non-numeric cooldown text. IsDog falls back to false with
            // a warning when it is missing or not a valid bool.
            int index = 0;

            petDef.Id = petData[index++];
            petDef.FeedVarName = petData[index++];
            petDef.FeedCooldown = Convert.ToInt32( petData[index++] );

            petDef.IsDog = false;
            if( index >= petData.Count || !bool.TryParse( petData[index++], out petDef.IsDog ) )
                gtLogger.LogWarning( "Pets", "Pets CSV missing \"IsDog\" field. Defaulting to false." );
            
			// A later row with the same id replaces the earlier one.
			petDefs[petDef.Id] = petDef;
        }
    }

	#endregion
}
