using UnityEngine;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.Manager;

namespace pellaNo.GameSystems
{  
	/// <summary>
	/// Spawns DisplayPrefab as a character and names it after NPCUniqueId. It is placed either at
	/// the gtMarker on this object or at this object's own position. Nothing is placed while
	/// NPCUniqueId is null or empty.
	/// </summary>
	public class gtCharacterFactory : MonoBehaviour
	{
		#region MEMBERS

		/// <summary>
		/// Set to this object's name in Awake, through SetupFactoryMarker.
		/// </summary>
		[HideInInspector][SerializeField] protected string markerAttachedTo;
		[SerializeField][HideInInspector] protected bool hasMarker;
		[SerializeField][HideInInspector] protected bool attachedToMarker;

		
				/// <summary>
		/// The unique identifier.
		/// </summary>
		[HideInInspector] public string NPCUniqueId;

		/// <summary>
		/// The prefab of a flatfile Character to display. This is the prefab called by <see cref="GetDisplayObjectInstance"/>
		/// </summary>
		[HideInInspector] public GameObject DisplayPrefab;

		/// <summary>
		/// If set to <c>true</c>  Customizations on the display prefab will be turned on and selceted randomly.
		/// </summary>
		[HideInInspector] public bool RandomizePrefab;

		/// <summary>
		/// If set to <c>true</c> colors applied to the display prefab Customizations, when Randomize is true, will also be randomized
		/// </summary> 
		[HideInInspector] public bool RandomizePrefabColors;

		/// <summary>
		/// If set to <c>true</c> the prefabricated character will be flipped in x.
		/// </summary>
		[HideInInspector]public bool FlipInX;

		/// <summary>
		/// If set, display debug info in game.
		/// </summary>
		[HideInInspector] public bool DebugInfoVisible;
		#endregion

		#region PROPERTIES
		[HideInInspector]public string MarkerName
		{
			get { 
						return markerAttachedTo;
				}
		}

		public GameObject DisplayedCharacter{get{return this.displayPrefabInstance;}}

		private int UniqueIdHash { get { return gtHelpers.Hash(NPCUniqueId); } }
		#endregion
			
		#region PROTECTED_MEMBERS
			
		protected string lastUUID;
		protected GameObject displayPrefabInstance;
		protected gtMarkerDebugDisplay npcDebugDisplay;
		protected string loggingTag = "gtCharacterFactory";
		#endregion

		#region UNITY_DELEGATES

		public virtual void Awake ()
		{	
			// Runs before the asset bundle lookup, so the marker name and hasMarker are already
			// set when Start places the character.
			SetupFactoryMarker();	
			// search asset bundle for a prefab that matches the display prefab's name, override prefab reference with it
			if (DisplayPrefab != null) {
				// Looks in the asset bundle for "<prefab name>.prefab". The inspector reference is
				// replaced only when a match is found.
				var data = gtAssetBundleManager.LoadFile<GameObject> (DisplayPrefab.name + ".prefab");
				if (data != null) {
					DisplayPrefab = data;
				}
			}		
		}

		public virtual void Start ()
		{   
				InitializeFactory();		
		}

		public virtual void Update ()
		{

				// Placement is retried every frame while no instance exists. This covers an id
				// assigned after Start and an instance destroyed at runtime.
				if(DisplayPrefab != null && hasMarker && displayPrefabInstance == null )
				{
					PlaceCharacter(false);
				}

				if(DisplayPrefab != null && hasMarker == false && displayPrefabInstance == null && attachedToMarker == false )
				{
					PlaceCharacter(false);
				}



				// Keeps the instance's name equal to the current id. PlaceCharacter reuses only a
				// child whose name matches the id and destroys the other factory children.
				if(NPCUniqueId != lastUUID && displayPrefabInstance != null)
				{
					displayPrefabInstance.name = NPCUniqueId;
					lastUUID = NPCUniqueId;

				}
		}
		 public virtual void OnDestroy()
		 {
		 }
		#endregion
		#region PUBLIC_INTERFACE
		/// <summary>
		/// Instead of spawning a duplicate, this reuses the existing child named after the current
		/// id.
		/// </summary>
		public virtual void SafeRestartFactory()
		{
			InitializeFactory();
		}

		public virtual void Print ()
		{
			if(DisplayPrefab != null)
			{
				gtLogger.Log("game", "--------------------------------------------------------");
				gtLogger.Log("game", "This Object's  Unique ID is: {0}",NPCUniqueId);
				gtLogger.Log("game", "This Object's Display Prefab is {0}",DisplayPrefab.name);

				if(displayPrefabInstance != null)
				{
					gtLogger.Log("game", "This Object is currently Instantiated the scene.");
				}
				else gtLogger.Log("game", "This Object is currently not Instantiated in the scene.");
				if(RandomizePrefab)
				{
					gtLogger.Log("game","If this Object has Customizations, they will be randomized using the global random seed");
				}
				else gtLogger.Log("game", "This Object is using the Customizationa in my prefab.");
				gtLogger.Log("game", "--------------------------------------------------------");		

				if(hasMarker)
				{
					gtLogger.Log("game", "This Object has a marker named: {0}",markerAttachedTo);
					if(this.isAttachedToMarker())
					{
						gtLogger.Log("game", "This Object is attached to marker {0}",markerAttachedTo);
					}
					else gtLogger.Log("game", "this Object is detached from marker {0}",markerAttachedTo);

					gtLogger.Log("game", "--------------------------------------------------------");

				}

			}
			else gtLogger.Log("game", "This Object is missing a display prefab.");
		}


		/// <summary>
		/// Places the npc character from the character factory prefab.
		/// Other factory characters under this transform are destroyed; one named after the unique id is reused.
		/// </summary>
		/// <param name="destroyExisting">Not used.</param>
		public virtual void PlaceCharacter(bool destroyExisting=false)
		{
			// Returns with nothing changed. Update keeps calling back until an id is set.
			if(string.IsNullOrEmpty(NPCUniqueId)) return; //MUST HAVE UNIQUEID TO PLACE!
			

			if(DisplayPrefab != null)
			{
					displayPrefabInstance = null;
					// Only children that have a gtFlashScene and the "FactoryCharacter" tag are
					// considered. Other children are left alone.
					for(var idx = 0; idx < transform.childCount;idx++)
					{
						var child = transform.GetChild(idx).gameObject;
						if(child.GetComponent<gtFlashScene>() != null && child.tag == "FactoryCharacter")
						{
							if(child.name == NPCUniqueId)
							{
								displayPrefabInstance = child;
							}
							else
							{
								// Destroy is unavailable outside play mode, so edit-time calls use
								// DestroyImmediate.
								if(Application.isPlaying == true)
									Destroy(child);
								else DestroyImmediate(child);
							}
						}
					}

					if(displayPrefabInstance == null)
					{
                        // No parent is given here. Parenting comes from the marker or the factory
                        // attachment below.
                        displayPrefabInstance = Instantiate(DisplayPrefab, transform.position, Quaternion.identity);
                    }


                    // The name and tag are what the child search above uses to find this instance
                    // again.
                    displayPrefabInstance.gameObject.name = NPCUniqueId;
					displayPrefabInstance.gameObject.tag = "FactoryCharacter";
					
					SetCharacterFlip(); //conditionally flip the prefab
			}
			else 
			{
				gtLogger.LogError(loggingTag, "The Prefab for this Factory is null. It cannot be null. Factory UniqueId: {0}",NPCUniqueId );
				return;
			}


			var npcSceneObject = displayPrefabInstance.GetComponent<gtFlashScene>();	
			
			if(RandomizePrefab == true)
			{
				RandomizeDisplayPrefab();
			}

			//attach prefab instance to appropriate marker
			var markerToUse = gameObject.GetComponent<gtMarker>();

			// This branch applies only when the gtMarker sits on the same GameObject as this
			// factory.
			if(markerToUse != null)
			{
				//this case assumes the game object for the gtCharactorFactory and gtMarker
				// are attached the the same game object.
				SetMarkerAttachment(markerToUse);
			}
			else // is not, places it at the transform position of the factory
			{
				npcSceneObject.AttachToParent(this.transform, false, 0, false, true);
				// Here npcSceneObject is null if the prefab has no gtFlashScene.
				hasMarker = false;
			}
		}

		public void RandomizeDisplayPrefab()
		{
			if(displayPrefabInstance != null)
			{
				var npcSceneObject = displayPrefabInstance.GetComponent<gtFlashScene>();
				if(npcSceneObject != null)
				{
					npcSceneObject.RandomizeCustomizations(this.RandomizePrefabColors);
				}
			}
		}

		/// <summary>
		/// Returns true only when the customization is selected on an existing instance that has a
		/// gtFlashScene.
		/// </summary>
		public virtual bool ApplyCustomizationToPrefab(string custID)
		{
			if(displayPrefabInstance != null)
			{
				var flashScene = displayPrefabInstance.GetComponent<gtFlashScene>();
				if(flashScene != null)
				{
					bool rv = flashScene.SelectCustomization(custID,string.Empty, true);
					if(rv == true)
					{
						//manual lifecycle management was necessary.
                        if (!Application.isPlaying)
                        {
                            flashScene.Start();
                            flashScene.isDirty = true;
                            flashScene.Update();
                        }
                        return true;
					}
					return false;
				}
			}
			return false;
		}

		public GameObject GetDisplayObjectInstance()
		{
			if( this.displayPrefabInstance != null)
			{
				return this.displayPrefabInstance;
			} 
			gtLogger.LogWarning(this.loggingTag, "Tried to get a CharactorDisplayObject when it was null");
			return null;
		}

		/// <summary>
		/// Determines whether this instance is attached to marker.
		/// Will always return false, if <see cref="hasMarker" /> is false.
		/// </summary>
		/// <returns><c>true</c> if this instance is attached to marker; otherwise, <c>false</c>.</returns>
		public bool isAttachedToMarker() 
		{
			// Always false once hasMarker has been cleared, whatever attachedToMarker holds.
			if(this.hasMarker)
			{
				return attachedToMarker;
			}
			else return false;
		}

        /// <summary>
        /// A null marker leaves all state unchanged. The prefab's "_placement_marker" child is used
        /// as the alignment point.
        /// </summary>
        public virtual void SetMarkerAttachment(gtMarker newMarker)
        {
            if (newMarker == null)
            {
                return;
            }

            if (displayPrefabInstance != null)
            {
                var flashScene = displayPrefabInstance.GetComponent<gtFlashScene>();
                if (flashScene != null)
                {
                    flashScene.AttachToMarker(newMarker, flashScene.FindMarkerByName("_placement_marker"), true, 1, true, true);
                    attachedToMarker = true;
                }
                else
                {
                    // An instance without a gtFlashScene cannot be attached, so both flags are
                    // cleared.
                    hasMarker = false;
                    attachedToMarker = false;
                }
            }
            else attachedToMarker = false;
        }

        public virtual void SetCharacterFlip()
        {
            // Requires displayPrefabInstance to be set and to carry a gtFlashScene.
            displayPrefabInstance.GetComponent<gtFlashScene> ().flipX = this.FlipInX;
        }
		#endregion
		#region PROTECTED_INTERFACE

		/// <summary>
		/// Sets the factory marker name to the gameobject name.
		/// This makes it cheaper to find the factory later using name of the marker.
		/// </summary>
		/// <returns><c>true</c> if this instance has a marker, <c>false</c> otherwise.</returns>
		protected virtual bool SetupFactoryMarker()
		{
			if(gameObject!= null)
			{
				 markerAttachedTo = gameObject.name;
				 hasMarker = true;
			}
			else
			{
				markerAttachedTo = string.Empty;
				hasMarker = false;
			}

			return hasMarker;
		}

		protected virtual void InitializeFactory()
		{
			// An empty id is skipped here. Update places the character once an id arrives.
			if(!string.IsNullOrEmpty(NPCUniqueId))
				PlaceCharacter(false);
		}

		protected virtual void OnDrawGizmos( )
		{
			Gizmos.DrawIcon(transform.position, "characterGizmo.png", false);
		}

		/// <summary>
		/// Works only in play mode on debug builds, and the argument is ignored. newVal is the
		/// inverse of DebugInfoVisible.
		/// </summary>
		protected virtual void OnNPCInfoDebug(bool ingorned)
		{
			if( Application.isPlaying && gtApplication.IsDebugBuild() == true)
			{
				var oldVal = this.DebugInfoVisible;
				var newVal = !oldVal;
				if(newVal == true)
				{
					// A label is created only when there is an id to show. It sits at local zero
					// under the character if one exists, otherwise under the factory.
					if(!string.IsNullOrEmpty(this.NPCUniqueId))
					{
						npcDebugDisplay = Instantiate(Resources.Load<gtMarkerDebugDisplay>("Prefabs/NpcDebugDisplay"));
						npcDebugDisplay.Text = NPCUniqueId;

						if(GetDisplayObjectInstance() != null)
						{
							npcDebugDisplay.transform.SetParent(GetDisplayObjectInstance().transform);
						}
						else npcDebugDisplay.transform.SetParent(gameObject.transform);
						npcDebugDisplay.transform.localPosition = Vector3.zero;

					}
				}
				else
				{
					if(npcDebugDisplay != null)
					{
						Destroy(npcDebugDisplay.gameObject);
					}
				}
			}


		}
		#endregion



		}
}
