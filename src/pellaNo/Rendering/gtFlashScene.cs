/*
 * Renders an animated 2D scene from a bl2d TextAsset as one aggregated mesh, drawn by a
 * MeshRenderer or, under a Canvas, by a gtUIRenderer. Start calls InitFlashScene, which loads the
 * scene data, picks the atlas and runs InitSprites. Customization slots and default sprites then
 * load, synchronously or through callbacks that count down loadingSprites, and the last of them
 * calls OnSpritesLoaded to build the mesh, markers and animator. Each Update resolves every
 * sprite's current frame with UpdateCurrentFrames, and DrawCurrentFrames rewrites allVerts,
 * allColors and allUVs in the slot layout CreateMeshFilter laid out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Rendering;
using pellaNo.Objects;
using pellaNo.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace pellaNo.Rendering
{
	/// <summary>
	/// Runs in edit mode too, so most paths branch on Application.isPlaying: edit mode works on
	/// sharedMesh and DestroyImmediate, play mode on MeshFilter.mesh and Destroy.
	/// </summary>
	[ExecuteInEditMode]
	public class gtFlashScene : gtSceneObject
	{
		public delegate void SpritesLoadedCallback(bool asyncLoad);
		/// <summary>
		/// Reports one sprite by name; OnCustomizationLoaded and the ReplaceSpriteAsync callbacks
		/// use this shape.
		/// </summary>
		public delegate void SpriteLoadedCallback(string spriteName, bool asyncLoad);
		/// <summary>
		/// Invoked once by OnSpritesLoaded with the asyncLoad flag of the load that finished, then
		/// cleared, so a handler added later only runs after another load.
		/// </summary>
		public SpritesLoadedCallback OnSpritesFinishedLoading = null;

		/// <summary>
		/// Generated meshes carry these flags so their geometry is not written into scenes or
		/// builds; it is rebuilt from the scene data or taken from meshAsset.
		/// </summary>
		private const HideFlags SceneMeshFlag = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

		/// <summary>
		/// This field, not the GameObject's name, is used in logs; InitFlashScene strips a .bl2d
		/// suffix from it, and the mesh builders reset it to the bl2d file name.
		/// </summary>
		public string name;

		/// <summary>
		/// False from InitFlashScene until OnSpritesLoaded completes; meanwhile the play-mode
		/// Update returns early and DrawCurrentFrames draws nothing.
		/// </summary>
		[NonSerialized]
		public bool doneLoadingSprites = true;
		/// <summary>
		/// When set, RemoveStoredSpriteRef keeps sprites whose reference count reaches zero in the
		/// atlas, unless the caller passes removePermSprite as the replace paths do.
		/// </summary>
		[System.NonSerialized]
		public bool permanentSprites = false;
		
		/// <summary>
		/// Timestamp of the scene data meshAsset was baked from; OnSpritesLoaded compares it with
		/// the loaded data and regenerates the meshes at runtime when they differ.
		/// </summary>
		[HideInInspector]
		public int curBl2dTimestamp;
		
		public TextAsset bl2dFile;
		[NonSerialized]
		public string loadDataFilePath;

		/// <summary>
		/// Set by SetAsChildFlashScene. A child never draws its own renderer; its parent reads it
		/// through GetMeshForCurrentFrame and copies the vertices into its own buffers.
		/// </summary>
		[SerializeField]
		private bool isChildFlashScene = false;
		public bool IsChildFlashScene { get { return isChildFlashScene; } }
		/// <summary>
		/// Parsed scene: sprite headers, frame pool, per-sprite frame ranges, animations and
		/// customization slots. Most methods read it directly, so LoadBl2dFile must have filled it
		/// first.
		/// </summary>
		gtFlashSceneData sceneData = null;
		MeshFilter m_meshFilter = null;

		//Transform things when the scene is drawn
		public bool flipY = false;
		/// <summary>
		/// The prev flags hold the state Flip last applied, letting Update rebuild flipTransform
		/// only when flipX or flipY was changed from outside.
		/// </summary>
		private bool prevFlipY = false;
		public bool flipX = false;
		private bool prevFlipX = false;
		public override bool SceneFlipY { get { return flipY; } set { flipY = value; } }
		public override bool SceneFlipX { get { return flipX; } set { flipX = value; } }

		/// <summary>
		/// Multiplier for every frame matrix and the scene size; InitFlashScene sets it to 2 only
		/// for a non-UI, non-child scene using 2x assets whose data has unscaled sprites.
		/// </summary>
		private int flashSceneScale = 1;
		public int FlashSceneScale { get { return flashSceneScale; } }
		
		/// <summary>
		/// Each frame matrix is composed with defaultTransform first; flipTransform is applied on
		/// top only when it differs from identity, and Flip chooses it from the flip flags.
		/// </summary>
		Matrix2x3 defaultTransform = Matrix2x3.inverseY;
		Matrix2x3 flipTransform = Matrix2x3.identity;
		
		/// <summary>
		/// Half the scene size, with signs taken from the flip flags. Vertices subtract its x and
		/// add its y, which centres the scene on the GameObject.
		/// </summary>
		Vector3 gameObjectOffset = Vector3.zero;
		/// <summary>
		/// Set by DisableRenderUntilNextFrame; the next Update re-enables the MeshRenderer after
		/// drawing, so one frame is skipped.
		/// </summary>
		bool delayRender = false;
		/// <summary>
		/// Holds back OnSpritesLoaded while loads are still being issued, so a load that completes
		/// synchronously inside a loop cannot finish the scene early.
		/// </summary>
		bool waitingForSpriteLoad = false;

		/// <summary>
		/// Extra vertices requested by child customizations added before the buffers existed; the
		/// next allocation in OnSpritesLoaded or CreateMeshFilter adds them and resets this to 0.
		/// </summary>
		int childSceneVerts = 0;

		/// <summary>
		/// Sprite name to the number of loads still outstanding under that name. Callbacks
		/// decrement and remove entries; loading is complete once it is empty and
		/// waitingForSpriteLoad is false.
		/// </summary>
		public Dictionary<string, int> loadingSprites = new Dictionary<string, int>();
		
		/// <summary>
		/// Cleared for child scenes; InitSprites then loads synchronously whatever its caller asked
		/// for.
		/// </summary>
		public bool allowAsyncLoad = true;
		
		//customizations
		public List<SerializedCust> serializedCustomizations = null;

		#region UI variables
		/// <summary>
		/// Set by CheckIsUIFlashScene to the Canvas on this object or its nearest ancestor.
		/// Non-null means UI mode, drawn by gtUIRenderer; prevUICanvas lets SetUIMode notice a
		/// switch.
		/// </summary>
		private Canvas uiCanvas = null;
		public Canvas UICanvas { get { return uiCanvas; } }
		private Canvas prevUICanvas = null;
		private gtUIRenderer uiRenderer = null;
		public gtUIRenderer UIRenderer { get { return uiRenderer; } }
		#endregion

		/// <summary>
		/// Atlas looked up by name through gtAtlasManager; at runtime InitFlashScene replaces an
		/// empty or unknown name with the game manager's first atlas.
		/// </summary>
		[SerializeField]
		public string textureAtlas = string.Empty;

		/// <summary>
		/// One entry per unique sprite, indexed by a frame's spriteId; an entry holds sprite data
		/// or a child flash scene, plus its own visibility and colour.
		/// </summary>
		LocalSprite[] localSprites = null;
		/// <summary>
		/// Atlas sprites this scene holds a reference on, by sprite index; each entry gained one
		/// reference in SetStoredSpriteRef and loses it in RemoveStoredSpriteRef.
		/// </summary>
		gtStoredSprite[] storedSpriteRefs = null;

		//blrb variables
		public TextAsset blb2File = null;
		/// <summary>
		/// Batched texture data from blb2File; when it loads, it goes into the atlas before
		/// InitSprites runs.
		/// </summary>
		gtBatch2DLoader batchedTextureData = null;

		//Mesh auto gen flag
		[NonSerialized]
		[HideInInspector]
		public bool generateMeshesFlag = true;

		/// <summary>
		/// Mesh baked by the editor import. At runtime OnSpritesLoaded assigns it to the MeshFilter
		/// and copies its arrays into the draw buffers unless the timestamp check forces
		/// regeneration.
		/// </summary>
		public Mesh meshAsset = null;
		public bool generateSubMeshes = false;
		/// <summary>
		/// Depth bands built by GenerateSubMeshes, each drawn by its own child object; a frame
		/// assigned to a band is drawn there and only placeholders stay for it in the main mesh.
		/// </summary>
		List<SubMesh> subMeshes = new List<SubMesh>();

		/// <summary>
		/// Multiplied into main-mesh vertex colours and marker colours; the Alpha property reads
		/// and writes its alpha.
		/// </summary>
		public Color tintColour = Color.white;

		//marker related things below
		public gtMarker parentMarker = null;
		/// <summary>
		/// Locator marker inside this scene; with parentMarker set, Update and AttachToMarker shift
		/// this object so the locator lands on the parent marker.
		/// </summary>
		public gtMarker placementOffsetMarker = null;

		public bool useMarkerLayer = false;
		public int sortOrderOffset = 0;
		public bool useMarkerObjectLayer = false;

		//Animation related variables
		Animator animator;

		/// <summary>
		/// UpdateCurrentFrames rounds currentFrameFloat into this on each call, so animation has to
		/// drive currentFrameFloat; a value written through CurrentFrame is overwritten.
		/// </summary>
		int m_currentFrame = 0;
		public float currentFrameFloat = 0;
		[SerializeField]
		public gtMarker[] markers = null;

		/// <summary>
		/// Full path hash of the animator state whose speed was last set; UpdateAnimatorSpeed only
		/// recomputes when the current state's hash differs.
		/// </summary>
		int currentAnimationNameHash = -1;

		public int CurrentFrame { get { return m_currentFrame; } set { m_currentFrame = value; } }


		/// <summary>
		/// For FlashScenes loaded from the editor
		/// </summary>
		public string[] _spriteNames;

		/// <summary>
		/// Control flag
		/// </summary>
		public bool isDirty = false;

		public bool isTemplate = false;

		/// <summary>
		/// One flag per marker, reset to true at the start of each DrawCurrentFrames, lowered for
		/// hidden marker frames, then applied with SetActive.
		/// </summary>
		private List<bool> markerEnabledStates = null;

		/// <summary>
		/// Set by InitFlashScene once scene data exists, before sprites finish loading; SetUIMode
		/// and the edit-mode Update clear it to force a full reinit.
		/// </summary>
		bool initialized = false;
		public bool Initialized { get { return initialized; } }
		/// <summary>
		/// CPU copies of the main mesh arrays. Each scene frame owns a fixed run of slots;
		/// DrawCurrentFrames rewrites those runs and uploads the arrays, so their length must match
		/// the mesh.
		/// </summary>
		Vector3[] allVerts;
		Color[] allColors;
		Vector2[] allUVs;

		/// <summary>
		/// Sum of the selected customizations' height offsets from UpdateCharacterOffset; shadow
		/// vertices are lowered by it and placement under a parent marker is raised by it.
		/// </summary>
		public int currentHeightOffset { get; private set; }

		#region gameobject overrides
		public override float Alpha
		{
			get { return tintColour.a; }
			set { tintColour.a = value; }
		}
		#endregion

		/// <summary>
		/// Loads sceneData once. SetUIMode runs first so the renderer components match the Canvas
		/// state. Data marked failed leaves sceneData null and deactivates the GameObject, which
		/// stops its Update.
		/// </summary>
		public void LoadBl2dFile()
		{
			// A missing file is silent in edit mode and logged only in play mode.
			if(bl2dFile == null)
			{
				//Only want to print an error if we're playing the scene
				if(Application.isPlaying)
				{
					gtLogger.LogError("rendering", "FlashScene " + name + " has no bl2d attached!");
				}
				return;
			}

			// Already-loaded data is never reloaded, so repeated calls from Update or GetSceneData
			// are cheap.
			if(sceneData != null)
			{
				gtLogger.LogWarning("rendering", "FlashScene " + name + " already has sceneData loaded!");
				return;
			}
			SetUIMode();
			sceneData = pellaNo.Manager.gtGameManager.Instance.LoadFlashSceneData(bl2dFile);

			if(sceneData.failed)
			{
				sceneData = null;
				gtLogger.LogError("rendering", "The data for flash scene {0} is invalid.", bl2dFile.name);
				gameObject.SetActive(false);
				return;
			}
		}

		public void Start()
		{
			InitFlashScene();
		}

		/// <summary>
		/// Runs only while initialized is false. At runtime it registers the scene as loading and
		/// hides the renderers; OnSpritesLoaded deregisters and re-enables them. Edit mode
		/// regenerates meshes when generateMeshesFlag is set; play mode picks the atlas and starts
		/// sprite loading. overrideCustomizations replaces the serialized selections before
		/// loading.
		/// </summary>
		public void InitFlashScene(List<SerializedCust> overrideCustomizations = null)
		{
			if(!initialized)
			{
				if(Application.isPlaying)
				{
					gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
					if(sceneManager != null)
					{
						sceneManager.RegisterLoadingFlashScene(this);
					}
				}

				// Cleared before the data load, so DrawCurrentFrames and the play-mode Update stay
				// idle until OnSpritesLoaded sets it again.
				doneLoadingSprites = false;
				
				if(Application.isPlaying)
				{
					m_meshFilter = gameObject.GetComponent<MeshFilter>();
					meshRenderer = gameObject.GetComponent<MeshRenderer>();
					uiRenderer = gameObject.GetComponent<gtUIRenderer>();

					//hide the renderers until our sprites are loaded
					if(meshRenderer != null)
					{
						meshRenderer.enabled = false;
					}

					if(uiRenderer)
					{
						uiRenderer.enabled = false;
					}
				}
				if(sceneData == null)
				{
					LoadBl2dFile ();
				}
				if(sceneData == null)
				{
					return;
				}
				
				// Example: 2x assets, unscaled sprites in the data, no Canvas and not a child
				// gives 2; any one condition failing gives 1.
				flashSceneScale = (gtScreen.Use2xAssets() && sceneData.HasUnscaledSprites() && UICanvas == null && !isChildFlashScene) ? 2 : 1;

				if(overrideCustomizations != null)
				{
					serializedCustomizations = overrideCustomizations;
				}
				// References from a previous initialization are released before the array is
				// reallocated, so reinitializing does not leave atlas counts raised.
				RemoveStoredSpriteRefs();
				storedSpriteRefs = new gtStoredSprite[sceneData.defaultSprites.Length];
				initialized = true;
				// The name falls back to the baked mesh's name when empty; with neither, only an
				// error is logged and loading continues.
				if(!string.IsNullOrEmpty(name))
				{
					name = name.Replace(".bl2d", string.Empty);
				}
				else if(meshAsset != null)
				{
					name = meshAsset.name;
				}
				else
				{
					gtLogger.LogError("Flash Scene", "You need to re-export this FlashScene, as your serilized data has been cleared somehow");
				}
				if(!Application.isPlaying)
				{
					//Better check if we're forcing regen first
					if(generateMeshesFlag)
					{
						GenerateMeshesFromFlashImport();
					}
				}
				else
				{
					// An empty or unknown atlas name falls back to textureAtlases[0], so at least
					// one atlas must be registered with the game manager.
					if(string.IsNullOrEmpty(textureAtlas) || gtAtlasManager.GetAtlasByName(textureAtlas) == null)
					{
						textureAtlas = pellaNo.Manager.gtGameManager.Instance.textureAtlases[0].atlasName;
					}
					
					//Loading will asynchronously load all sprites we would need
					if(blb2File)
					{
						// InitSprites becomes the atlas load's callback; without blb2 data, or
						// when it fails to load, InitSprites is called directly.
						batchedTextureData = gtBatch2DLoader.LoadBatch2DLoaderInt(blb2File, gtAtlasManager.GetAtlasByName(textureAtlas));
						if(batchedTextureData != null)
						{
							gtLogger.Log("rendering", "Loaded blb2 for " + name);
							// InitSprites runs as the callback once the blb2 data is in the atlas.
							// If the blb2 fails to load, the sprites are loaded one by one instead.
							gtAtlasManager.LoadBLB2IntoAtlas(batchedTextureData, InitSprites);
						}
						else
						{
							InitSprites(true);
						}
					}
					else
					{
						InitSprites(true);
					}
				}
			}
		}

		//Build UVs
		//Fetch marker objects
		void OnSpritesLoaded(bool asyncLoad)
		{
			// Final loading step, reached from OnCustomizationLoaded, OnSpriteLoaded,
			// AbortAsyncLoad or GenerateMeshesFromFlashImport. Unity's overloaded null check drops
			// the call when the component was destroyed while sprites were loading.
			if(this == null || gameObject == null)
			{
				return;
			}

			bool regenAllMeshFlag = false;
			if(Application.isPlaying)
			{
				// A timestamp mismatch means meshAsset no longer matches the data, so the meshes
				// are rebuilt here instead of being taken from the asset.
				if(curBl2dTimestamp != sceneData.Timestamp)
				{
					regenAllMeshFlag = true;
					curBl2dTimestamp = sceneData.Timestamp;

					gtLogger.LogWarning("rendering", "Current BL2D timestamp does not equal the one loaded from the BL2D. " +
						"This makes loading slow. Please run \"RecreateSceneData\" on this prefab. GameObject: {0}, BL2D file: {1}",
						this.gameObject.name, this.name);
				}

				//if we're in editor mode, we've already got copies of our markers.
				//BUT we need to fetch them here if we're playing so we can modify positions at runtime
				List<gtMarker> markersList = new List<gtMarker>();
				// Markers are gathered from the children in child order; markerEnabledStates is
				// recreated empty and DrawCurrentFrames grows it to the marker count.
				for(int i =0; i < transform.childCount; i++)
				{
					if(transform.GetChild(i).gameObject.GetComponent<gtMarker>() != null)
					{
						markersList.Add(transform.GetChild(i).gameObject.GetComponent<gtMarker>());
					}
				}
				markers = markersList.ToArray();
				markerEnabledStates = new List<bool>(markers.Length);

				if(regenAllMeshFlag)
				{
					RegenerateMeshes();
				}
			}

			//Set the mesh from the meshAsset
			if(Application.isPlaying && m_meshFilter != null && meshAsset != null && !regenAllMeshFlag)
			{
				m_meshFilter.mesh = meshAsset;
				if(UICanvas && uiRenderer)
				{
					// In UI mode the gtUIRenderer is handed the same mesh and marked dirty; an
					// exception there is logged and swallowed so loading still completes.
					uiRenderer.UIMesh = m_meshFilter.mesh;
					
					try
					{
						uiRenderer.SetVerticesDirty();
					}
					catch(Exception e)
					{
						gtCrittercism.LogHandledException(e);
					}
				}
			}

			//all verts array is used for storing vertex data as we aggregate all the FlashScene objects into one huge Mesh
			if(!regenAllMeshFlag && meshAsset != null)
			{
				// Child customizations added before the buffers existed queued their extra
				// vertices; the new arrays are zero-filled and the DrawCurrentFrames call below
				// fills them. Example: 40 mesh vertices plus 16 queued gives 56 slots.
				if(childSceneVerts > 0)
				{
					allVerts = new Vector3[meshAsset.vertices.Length + childSceneVerts];
					allUVs = new Vector2[allVerts.Length];
					allColors = new Color[allVerts.Length];

					childSceneVerts = 0;
				}
				else
				{
					// Mesh.vertices, uv and colors return copies, so the buffers can be rewritten
					// without touching meshAsset until they are uploaded.
					allVerts = meshAsset.vertices;
					allUVs = meshAsset.uv;
					allColors = meshAsset.colors;
				}
			}

			// Current transforms must be resolved before the submesh build and the
			// DrawCurrentFrames call below read them.
			UpdateCurrentFrames();
			
			if(generateSubMeshes)
			{
				GenerateSubMeshes();
			}
			
			UpdateMaterial();
			SetSortingLayer(SortingLayerName);
			SetSortingOrder(LayerSortingOrder);
			
			animator = gameObject.GetComponent<Animator>();
			if(animator != null && animator.runtimeAnimatorController != null)
			{
				// The controller is replaced by the asset-bundle file named after it plus
				// .controller when that loads; otherwise the existing controller stays.
				RuntimeAnimatorController newController = (RuntimeAnimatorController)gtAssetBundleManager.LoadFile <UnityEngine.Object>(animator.runtimeAnimatorController.name + ".controller");
	            if(newController != null)
	            {
	                animator.runtimeAnimatorController =  newController;
	            }				
			}
			else
			{
				if(Application.isPlaying)
				{
					gtLogger.LogError("FlashScene", "No Animator attached to {0} or the runtime animation controller was null!", this.name);
				}
			}
			
			// Flip rebuilds flipTransform from the serialized flags, and SetupFlashSceneSize must
			// follow because gameObjectOffset takes its signs from the same flags.
			prevFlipX = false;
			prevFlipY = false;
			Flip();
			SetupFlashSceneSize();

			UpdateCharacterOffset();
			// Marking dirty makes the next edit-mode Update draw instead of returning early.
			isDirty = true;
			isTemplate = false;

			// Applied again after the possible mesh rebuild above, since CreateMeshFilter enables
			// the MeshRenderer and a child must stay hidden.
			if(isChildFlashScene)
			{
				SetAsChildFlashScene();
			}
			
			// Must be set before DrawCurrentFrames, which returns immediately while it is false.
			doneLoadingSprites = true;
			
			DrawCurrentFrames();
			if(!isChildFlashScene)
			{
				if(meshRenderer != null)
				{
					meshRenderer.enabled = true;
				}
				if(uiRenderer)
				{
					uiRenderer.enabled = true;
				}
			}
			
			if(Application.isPlaying)
			{
				gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
				if(sceneManager != null)
				{
					sceneManager.DeregisterLoadingFlashScene(this);
				}
			}
			
			// Cleared after invoking, so a later reload does not fire the same handlers again.
			if(OnSpritesFinishedLoading != null)
			{
				OnSpritesFinishedLoading(asyncLoad);
				OnSpritesFinishedLoading = null;
			}
		}

		/// <summary>
		/// Looks for a Canvas on this object, then walks up the ancestors and keeps the first one
		/// found; with none, uiCanvas is null and the MeshRenderer path is used.
		/// </summary>
		private void CheckIsUIFlashScene()
		{
			//Check if we are a child of a canvas
			if(gameObject.GetComponent<Canvas>())
			{
				uiCanvas = gameObject.GetComponent<Canvas>();
				return;
			}
			Transform parent = this.transform.parent;
			while(parent)
			{
				if(parent.gameObject.GetComponent<Canvas>())
				{
					uiCanvas = parent.gameObject.GetComponent<Canvas>();
					return;
				}
				else
				{
					parent = parent.parent;
				}
			}

			//If we don't have a parent canvas, we're not a UI Flashscene
			uiCanvas = null;
		}

		/// <summary>
		/// Determines if we're in 2d mode or not, and makes the appropriate changes if we are changing
		/// </summary>
		private void SetUIMode(bool allowInit = false)
		{
			// Components are swapped only when the Canvas differs from the last call, so running
			// this every Update costs a hierarchy walk but no rebuild.
			CheckIsUIFlashScene();
			if(UICanvas != prevUICanvas)
			{
				if(UICanvas != null)
				{
					//If we are 2d mode, but the prev UI Canvas was nothing
					//It means we've made a change from 3d to 2d
					if(prevUICanvas == null)
					{
						//Add a gtUIRenderer if we don't have one
						if(gameObject.GetComponent<gtUIRenderer>() == null)
						{
							// Switching into UI mode: a gtUIRenderer is added when missing and the
							// MeshRenderer is removed.
							uiRenderer = gameObject.AddComponent<gtUIRenderer>();
						}

						if(gameObject.GetComponent<MeshRenderer>() != null)
						{
							MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
							// Only in edit mode are the renderer's material and its texture
							// destroyed along with it; at runtime just the MeshRenderer component
							// is removed.
							if(!Application.isPlaying && mr != null && mr.sharedMaterial != null)
							{
								if(mr.sharedMaterial.mainTexture != null)
								{
									Object.DestroyImmediate(mr.sharedMaterial.mainTexture);
								}
								Object.DestroyImmediate(mr.sharedMaterial);
							}
							Object.DestroyImmediate(gameObject.GetComponent<MeshRenderer>());
						}
					}
				}
				else
				{
					// Switching out of UI mode: the gtUIRenderer (and its texture in edit mode)
					// and the CanvasRenderer are removed and a MeshRenderer is added when missing.
					if(gameObject.GetComponent<gtUIRenderer>() != null)
					{
						gtUIRenderer uiRenderer = gameObject.GetComponent<gtUIRenderer>();
						if(!Application.isPlaying)
						{
							Object.DestroyImmediate(uiRenderer.Texture);
						}
						Object.DestroyImmediate(uiRenderer);
					}
					if(gameObject.GetComponent<CanvasRenderer>() != null)
					{
						Object.DestroyImmediate(gameObject.GetComponent<CanvasRenderer>());
					}
					if(gameObject.GetComponent<MeshRenderer>() == null)
					{
						meshRenderer = gameObject.AddComponent<MeshRenderer>();
					}
				}

				prevUICanvas = UICanvas;

				// Only Update passes true; it forces mesh regeneration and a full InitFlashScene
				// so buffers and renderers are rebuilt for the new mode.
				if(allowInit)
				{
					generateMeshesFlag = true;
					initialized = false;
					InitFlashScene();
				}
			}
		}

		/// <summary>
		/// Stores the atlas sprite for index i and adds one reference to it. The array is created
		/// lazily from the scene's sprite count; an index past its end or a null sprite only logs
		/// an error and takes no reference.
		/// </summary>
		public void SetStoredSpriteRef(gtStoredSprite _storedSprite, int i)
		{
			if(storedSpriteRefs == null)
			{
				storedSpriteRefs = new gtStoredSprite[sceneData.defaultSprites.Length];
			}
			if(storedSpriteRefs != null && storedSpriteRefs.Length > i && _storedSprite != null)
			{
				storedSpriteRefs[i] = _storedSprite;
				storedSpriteRefs[i].AddReference();
			}
			else
			{
				gtLogger.LogError("rendering", "Setting stored sprite ref failed.");
			}
		}

		/// <summary>
		/// Sets the material of our texture atlas on the renderer
		/// </summary>
		public void UpdateMaterial()
		{
			//Only really load stuff if we're playing
			if(Application.isPlaying)
			{
				// Edit mode keeps whatever material the import set up; at runtime the atlas named
				// by textureAtlas must exist, as its material is read directly.
				gtTextureAtlas theAtlas = gtAtlasManager.GetAtlasByName(textureAtlas);
				SetMaterial(theAtlas.atlasMaterial);
			}
		}
		
		#region Customizations
		/// <summary>
		/// Replaces a sprite at run time on this flash scene.
		/// </summary>
		/// <param name="newSpriteName">The new sprite to put in this flashscene. Note, the sprite must be in the texture
		/// atlas the current flash scene already uses. So you cannot replace a sprite with one from a different atlas.</param>
		/// <param name="replaceAt">The sprite name on this flash scene to replace.</param>
		public void ReplaceSprite(SpriteHeader newSprite, Color newCol, bool visible = true, int replaceAt = -1)
		{
			//kind of lame, but we need to do this
			if(newSprite.spriteType == SpriteInfo.SpriteType.Marker)
			{
				gtLogger.LogWarning("rendering", "Can't replace a marker sprite with a non-marker sprite. Markers shouldn't be part of customizations!");
				return;
			}

			// A replaceAt of -1 means look the slot up by name: the first _spriteNames entry equal
			// to the header's sprite name. An unknown name returns without any change.
			if(replaceAt == -1)
			{
				for(int i = 0; i < _spriteNames.Length; i++)
				{
					if(_spriteNames[i] == newSprite.SpriteName)
					{
						replaceAt = i;
						break;
					}
				}
				if(replaceAt == -1)
				{
					return;
				}
			}

			// A missing LocalSprite is created empty so visibility and colour are recorded even
			// before data arrives; a hidden replacement stops once they are recorded.
			if(localSprites[replaceAt] == null)
			{
				localSprites[replaceAt] = new LocalSprite(null, _spriteNames[replaceAt], null);
			}
			localSprites[replaceAt].IsVisible = visible;
			localSprites[replaceAt].spriteColor = newCol;

			if(!visible)
			{
				return;
			}

			// Ordinary sprite: kept when its resource name is unchanged, otherwise taken from the
			// atlas cache or built synchronously from the header.
			if(!newSprite.IsFullSWF)
			{
				//Just use the sprite we already have
				if(localSprites[replaceAt].SpriteData != null && localSprites[replaceAt].SpriteData.resourceName == newSprite.ResourceName)
				{
					//Do nothing
					return;
				}
			
				// Edit mode never consults the atlas, so the sprite is always built from the
				// header and stored straight on the LocalSprite.
				gtTextureAtlas theAtlas = null;
				
				//Only really load stuff if we're playing
				if(Application.isPlaying)
				{
					theAtlas = gtAtlasManager.GetAtlasByName(textureAtlas);
				}
				byte[] imageData = null;
				
				gtStoredSprite preReplaceSprite = null;
				if(Application.isPlaying && theAtlas != null)
				{
					preReplaceSprite = theAtlas.GetSpriteFromHeader(newSprite);
				}
			
				SpriteInfo sd = null;
				if(preReplaceSprite == null)
				{
					//don't have the sprite stored in our current texture atlas, so load it
					sd = SpriteInfo.CreateFromSpriteHeader(newSprite, out imageData);
					if(sd != null)
					{
						if(!Application.isPlaying)
						{
							localSprites[replaceAt].SpriteData = sd;
						}
					}
					else
					{
						//set the local sprite as not visible since we don't have a valid sprite to replace with
						localSprites[replaceAt].IsVisible = false;
						gtLogger.LogError("rendering", "Couldn't find valid sprite to replace in. Setting local sprite not visible: " + _spriteNames[replaceAt]);
					}
				}
				
				// Runtime swap order: a child scene in this slot is removed first, the new stored
				// sprite gains a reference, then the old one is released. Adding before releasing
				// means replacing a sprite with itself never drops its count to zero and out of
				// the atlas.
				if(preReplaceSprite != null || sd != null)
				{
					//Actually replace the local sprite with the data from our texture atlas
					if(Application.isPlaying)
					{
						if(localSprites[replaceAt].FlashScene)
						{
							RemoveCustomizationFlashScene(localSprites[replaceAt]);
						}
						
						//We need to store a ref to the sprite we're nulling out, so that we can remove our reference to that old sprite
						//And also properly delete it, if needed
						gtStoredSprite storedSpriteToNull = storedSpriteRefs[replaceAt];
						if(preReplaceSprite == null)
						{
							preReplaceSprite = theAtlas.StoreNewSprite(new gtStoredSprite(sd, null), imageData);
						}
						localSprites[replaceAt].SetSprite(preReplaceSprite.sprite);
						
						SetStoredSpriteRef(preReplaceSprite, replaceAt);
						if(storedSpriteToNull != null)
						{
							RemoveStoredSpriteRef(storedSpriteToNull, true);
						}
					}
				}
			}
			else
			{
				// Full SWF customizations are prefabs instantiated as child scenes, which exist
				// only at runtime; edit mode shows the slot's default sprite instead.
				if(!Application.isPlaying)
				{
					gtLogger.LogWarning("rendering", name + " - Full swf customizations are only available at runtime (" + 
						newSprite.ResourceName + "). Replacing with default sprite.");
					
					byte[] dump;
					localSprites[replaceAt].SetSprite(SpriteInfo.CreateFromSpriteHeader(sceneData.defaultSprites[replaceAt], out dump));
					if(localSprites[replaceAt].FlashScene)
					{
						RemoveCustomizationFlashScene(localSprites[replaceAt]);
					}
					
					return;
				}

				// The prefab is loaded by resource name from the SwfCustomizations folder.
				GameObject swfCust = gtFileManager.LoadResource<GameObject>(new AssetPath("SwfCustomizations/", newSprite.ResourceName));
				if(!swfCust)
				{
					gtLogger.LogError("rendering", "Unable to load flash scene customization: " + newSprite.ResourceName);
					return;
				}

				gtFlashScene childFlashScene = swfCust.GetComponent<gtFlashScene>();
				childFlashScene.SetAsChildFlashScene();
				if(swfCust && childFlashScene)
				{
					// The same prefab is already attached in this slot, so nothing changes.
					if(localSprites[replaceAt].FlashScene && localSprites[replaceAt].FlashScene.name == swfCust.name)
					{
						//Do Nothing
						return;
					}

					//When loading in children prefabs, we need to set the correct atlas for those prefabs
					//But NOT actually edit the prefab
					string prevAtlasName = childFlashScene.textureAtlas;
					// The prefab's atlas name is swapped only around Instantiate, so the instance
					// inherits this scene's atlas and the prefab asset gets its own value back.
					childFlashScene.textureAtlas = textureAtlas;
					GameObject custInstance = Instantiate(swfCust) as GameObject;//add the attachment as a child gameobject
					childFlashScene.textureAtlas = prevAtlasName;

					if(custInstance)
					{
						gtFlashScene instanceFlashScene = custInstance.GetComponent<gtFlashScene>();
						if(instanceFlashScene)
						{
							//We need to properly delete our reference to the child flash scene
							if(localSprites[replaceAt].FlashScene)
							{
								RemoveCustomizationFlashScene(localSprites[replaceAt]);
							}
							
							// The previous child is removed and its vertices released before the
							// new child's vertices are added to the buffers.
							AddNewCustomizationFlashScene(instanceFlashScene);
							// The slot now holds only the child scene; DrawCurrentFrames takes its
							// FlashScene branch for a LocalSprite without sprite data.
							localSprites[replaceAt].SetSprite(null);
							localSprites[replaceAt].SetFlashScene(instanceFlashScene);
						}
						else
						{
							Destroy(custInstance);
							gtLogger.LogError("rendering", "No flash scene component present on: " + custInstance.name);
						}
					}
					else
					{
						gtLogger.LogError("rendering", "Couldn't instantiate prefab: " + newSprite.spriteName);
					}
				}
				else
				{
					gtLogger.LogError("rendering", "Didn't find the flash scene: " + newSprite.spriteName);
				}
			}
		}

		/// <summary>
		/// Context passed through SpriteInfo.CreateFromSpriteHeaderAsync to OnReplacedSpriteAsync;
		/// storedSprite is null when the sprite still has to be stored in the atlas, or the cached
		/// atlas entry when the lookup already found it.
		/// </summary>
		public class ReplaceSpriteAsyncData
		{
        	public int replaceAt;
			public SpriteHeader spriteHeader;
        	public gtStoredSprite storedSprite;
        	public SpriteLoadedCallback loadedCB;
			public ReplaceSpriteAsyncData(int replaceAt, gtStoredSprite storedSprite, SpriteLoadedCallback loadedCB, SpriteHeader spriteHeader)
			{
				this.replaceAt = replaceAt;
				this.storedSprite = storedSprite;
				this.loadedCB = loadedCB;
				this.spriteHeader = spriteHeader;
			}
		}

		/// <summary>
		/// Completes a replacement from ReplaceSpriteAsync, after an async load or directly on an
		/// atlas cache hit. A result is ignored, without the callback, when this object was
		/// destroyed, its refs were released, or loadingSprites no longer names the sprite, as
		/// after AbortAsyncLoad or a new InitSprites.
		/// </summary>
		private void OnReplacedSpriteAsync(SpriteInfo sprite, byte[] imageData, SpritePathInfo spritePathInfo, object data)
		{
			ReplaceSpriteAsyncData replaceSpriteAsyncData = (ReplaceSpriteAsyncData)data;
			int replaceAt = replaceSpriteAsyncData.replaceAt;
			SpriteHeader spriteHeader = replaceSpriteAsyncData.spriteHeader;

			if(this == null || gameObject == null || storedSpriteRefs == null || !loadingSprites.ContainsKey(spriteHeader.SpriteName))
			{
				return;
			}

			// Same swap as in ReplaceSprite: the child scene goes, the new sprite gains its
			// reference, then the old one is released.
			if(sprite != null)
			{
				gtStoredSprite preReplaceSprite = replaceSpriteAsyncData.storedSprite;
				if(!Application.isPlaying)
				{
					localSprites[replaceAt].SpriteData = sprite;
				}
				else
				{
					if(localSprites[replaceAt].FlashScene)
					{
						RemoveCustomizationFlashScene(localSprites[replaceAt]);
					}
					
					//We need to store a ref to the sprite we're nulling out, so that we can remove our reference to that old sprite
					//And also properly delete it, if needed
					gtStoredSprite storedSpriteToNull = storedSpriteRefs[replaceAt];
					if(preReplaceSprite == null)
					{
						gtTextureAtlas theAtlas = null;
						if(Application.isPlaying)
						{
							theAtlas = gtAtlasManager.GetAtlasByName(textureAtlas);
						}
						// Only an async load arrives here without a stored sprite, so the fresh
						// data and image bytes are stored into the atlas first.
						preReplaceSprite = theAtlas.StoreNewSprite(new gtStoredSprite(sprite, null), imageData);
					}
					localSprites[replaceAt].SetSprite(preReplaceSprite.sprite);
					
					SetStoredSpriteRef(preReplaceSprite, replaceAt);
					if(storedSpriteToNull != null)
					{
						RemoveStoredSpriteRef(storedSpriteToNull, true);
					}
				}
				if(replaceSpriteAsyncData.loadedCB != null)
				{
					replaceSpriteAsyncData.loadedCB(spriteHeader.SpriteName, true);
				}
			}
			else
			{
				//set the local sprite as not visible since we don't have a valid sprite to replace with
				localSprites[replaceAt].IsVisible = false;
				// A failed load hides the slot rather than keeping the previous sprite, and
				// loadedCB still runs so the caller is not left waiting.
				gtLogger.LogError("rendering", "Couldn't find valid sprite to replace in. Setting local sprite not visible: " + _spriteNames[replaceAt]);

				if(replaceSpriteAsyncData.loadedCB != null)
				{
					replaceSpriteAsyncData.loadedCB(spriteHeader.SpriteName, true);
				}
			}
		}

		/// <summary>
		/// Replaces a sprite at run time on this flash scene.
		/// </summary>
		/// <param name="newSpriteName">The new sprite to put in this flashscene. Note, the sprite must be in the texture
		/// atlas the current flash scene already uses. So you cannot replace a sprite with one from a different atlas.</param>
		/// <param name="replaceAt">The sprite name on this flash scene to replace.</param>
		public void ReplaceSpriteAsync(SpriteHeader newSprite, Color newCol, bool visible, SpriteLoadedCallback loadedCB, int replaceAt = -1)
		{
			//kind of lame, but we need to do this
			if(newSprite.spriteType == SpriteInfo.SpriteType.Marker)
			{
				gtLogger.LogWarning("rendering", "Can't replace a marker sprite with a non-marker sprite. Markers shouldn't be part of customizations!");
				// Unlike ReplaceSprite, loadedCB is called on the early exits for a marker header,
				// an unknown name, a hidden sprite and an unchanged resource, so a caller counting
				// pending loads is released.
				if(loadedCB != null)
				{
					loadedCB(newSprite.SpriteName, true);
				}
				return;
			}

			//Need to loop through spritenames which is sloppy
			if(replaceAt == -1)
			{
				for(int i = 0; i < _spriteNames.Length; i++)
				{
					if(_spriteNames[i] == newSprite.SpriteName)
					{
						replaceAt = i;
						break;
					}
				}
				if(replaceAt == -1)
				{
					if(loadedCB != null)
					{
						loadedCB(newSprite.SpriteName, true);
					}
					return;
				}
			}

			if(localSprites[replaceAt] == null)
			{
				localSprites[replaceAt] = new LocalSprite(null, _spriteNames[replaceAt], null);
			}
			localSprites[replaceAt].IsVisible = visible;
			localSprites[replaceAt].spriteColor = newCol;

			if(!visible)
			{
				if(loadedCB != null)
				{
					loadedCB(newSprite.SpriteName, true);
				}
				return;
			}

			if(!newSprite.IsFullSWF)
			{
				//Just use the sprite we already have
				if(localSprites[replaceAt].SpriteData != null && localSprites[replaceAt].SpriteData.resourceName == newSprite.ResourceName)
				{
					if(loadedCB != null)
					{
						loadedCB(newSprite.SpriteName, true);
					}
					//Do nothing
					return;
				}
			
				gtStoredSprite preReplaceSprite = null;
				gtTextureAtlas theAtlas = null;
				
				//Only really load stuff if we're playing
				if(Application.isPlaying)
				{
					theAtlas = gtAtlasManager.GetAtlasByName(textureAtlas);
					if(theAtlas != null)
					{
						preReplaceSprite = theAtlas.GetSpriteFromHeader(newSprite);
					}
				}

				// Cache miss: the load finishes later in OnReplacedSpriteAsync. Cache hit: the
				// same handler runs immediately with the stored sprite and no image bytes.
				if(preReplaceSprite == null)
				{
					//don't have the sprite stored in our current texture atlas, so load it
					SpriteInfo.CreateFromSpriteHeaderAsync(newSprite, OnReplacedSpriteAsync, new ReplaceSpriteAsyncData(replaceAt, null, loadedCB, newSprite));
				}
				else
				{
					OnReplacedSpriteAsync(preReplaceSprite.sprite, null, null, new ReplaceSpriteAsyncData(replaceAt, preReplaceSprite, loadedCB, newSprite));
				}
			}
			else
			{
				if(!Application.isPlaying)
				{
					gtLogger.LogWarning("rendering", name + " - Full swf customizations are only available at runtime (" + 
						newSprite.ResourceName + "). Replacing with default sprite.");
					
					byte[] dump;
					localSprites[replaceAt].SetSprite(SpriteInfo.CreateFromSpriteHeader(sceneData.defaultSprites[replaceAt], out dump));
					if(localSprites[replaceAt].FlashScene)
					{
						RemoveCustomizationFlashScene(localSprites[replaceAt]);
					}
					
					return;
				}

				// Same child-scene attachment as ReplaceSprite, with loadedCB called once the
				// child is in place.
				GameObject swfCust = gtFileManager.LoadResource<GameObject>(new AssetPath("SwfCustomizations/", newSprite.ResourceName));
				if(!swfCust)
				{
					gtLogger.LogError("rendering", "Unable to load flash scene customization: " + newSprite.ResourceName);
					return;
				}

				gtFlashScene childFlashScene = swfCust.GetComponent<gtFlashScene>();
				childFlashScene.SetAsChildFlashScene();
				if(swfCust && childFlashScene)
				{
					if(localSprites[replaceAt].FlashScene && localSprites[replaceAt].FlashScene.name == swfCust.name)
					{
						//Do Nothing
						return;
					}

					//When loading in children prefabs, we need to set the correct atlas for those prefabs
					//But NOT actually edit the prefab
					string prevAtlasName = childFlashScene.textureAtlas;
					childFlashScene.textureAtlas = textureAtlas;
					GameObject custInstance = Instantiate(swfCust) as GameObject;//add the attachment as a child gameobject
					childFlashScene.textureAtlas = prevAtlasName;

					if(custInstance)
					{
						gtFlashScene instanceFlashScene = custInstance.GetComponent<gtFlashScene>();
						if(instanceFlashScene)
						{
							//We need to properly delete our reference to the child flash scene
							if(localSprites[replaceAt].FlashScene)
							{
								RemoveCustomizationFlashScene(localSprites[replaceAt]);
							}
							
							AddNewCustomizationFlashScene(instanceFlashScene);
							localSprites[replaceAt].SetSprite(null);
							localSprites[replaceAt].SetFlashScene(instanceFlashScene);

							// loadedCB runs only after the new child is attached and its vertices
							// added.
							if(loadedCB != null)
							{
								loadedCB(newSprite.SpriteName, true);
							}
						}
						else
						{
							Destroy(custInstance);
							gtLogger.LogError("rendering", "No flash scene component present on: " + custInstance.name);
						}
					}
					else
					{
						gtLogger.LogError("rendering", "Couldn't instantiate prefab: " + newSprite.spriteName);
					}
				}
				else
				{
					gtLogger.LogError("rendering", "Didn't find the flash scene: " + newSprite.spriteName);
				}
			}
		}

		/// <summary>
		/// Marks this scene as drawn by a parent: both renderers are disabled and allowAsyncLoad is
		/// cleared, so its sprites load synchronously.
		/// </summary>
		public void SetAsChildFlashScene()
		{
			isChildFlashScene = true;
			allowAsyncLoad = false;
			if(meshRenderer)
			{
				meshRenderer.enabled = false;
			}
			if(uiRenderer)
			{
				uiRenderer.enabled = false;
			}
		}

		/// <summary>
		/// Adds the new customization's vertices to the larger list of verts. Usesd when adding SWF elements
		/// </summary>
		/// <param name="custFlashScene">Cust flash scene.</param>
		private void AddNewCustomizationFlashScene(gtFlashScene custFlashScene)
		{
			if(!Application.isPlaying)
			{
				return;
			}

			// The child is initialised, reparented under this object and centred before its vertex
			// count is read.
			custFlashScene.SetAsChildFlashScene();
			custFlashScene.InitFlashScene();
			custFlashScene.transform.SetParent(transform);
			custFlashScene.transform.localPosition = Vector3.zero;
			
			// A child's frame already owns 4 placeholder slots in the buffers, so only the
			// remainder is added. Example: a child mesh of 20 vertices grows each array by 16.
			int numVertsToAdd = custFlashScene.GetNumVertsInMesh() - 4;
			if(allVerts != null)
			{
				// The arrays are reallocated zero-filled rather than resized; the next
				// DrawCurrentFrames refills each slot, and bounds are recomputed for the new
				// length.
				allVerts = new Vector3[allVerts.Length + numVertsToAdd];
				allColors = new Color[allColors.Length + numVertsToAdd];
				allUVs = new Vector2[allUVs.Length + numVertsToAdd];
				
				m_meshFilter.mesh.vertices = allVerts;
				m_meshFilter.mesh.colors = allColors;
				m_meshFilter.mesh.uv = allUVs;
			
				m_meshFilter.mesh.RecalculateBounds();
			}
			else
			{
				// With no buffers yet, the count waits in childSceneVerts for the allocation in
				// OnSpritesLoaded or CreateMeshFilter.
				childSceneVerts += numVertsToAdd;
			}
		}
		
		/// <summary>
		/// Removes a swfCustomization from the mesh at run time.
		/// </summary>
		/// <param name="flashSceneSprite">The localsprite to remove from our swf object</param>
		private void RemoveCustomizationFlashScene(LocalSprite flashSceneSprite)
		{
			// Shrinks the buffers by the child's vertices beyond the 4 slots its frame keeps, then
			// destroys the child and clears the slot; the vertex count is read before the child is
			// destroyed.
			if(flashSceneSprite.FlashScene)
			{
				//Get rid of those verts
				int numVertsToRemove = flashSceneSprite.FlashScene.GetNumVertsInMesh() - 4;
				if(Application.isPlaying)
				{
					allVerts = new Vector3[allVerts.Length - numVertsToRemove];
					allColors = new Color[allColors.Length - numVertsToRemove];
					allUVs = new Vector2[allUVs.Length - numVertsToRemove];
					
					m_meshFilter.mesh.vertices = allVerts;
					m_meshFilter.mesh.uv = allUVs;
					m_meshFilter.mesh.colors = allColors;
					
					m_meshFilter.mesh.RecalculateBounds();
					m_meshFilter.mesh.RecalculateNormals();

					Destroy(flashSceneSprite.FlashScene.gameObject);
				}
				else
				{
					DestroyImmediate(flashSceneSprite.FlashScene.gameObject);
				}
				
				//Remove the dependent FlashScene
				flashSceneSprite.SetFlashScene(null);
			}
		}
		#endregion

		/// <summary>
		/// Edit mode reads sharedMesh because reading MeshFilter.mesh outside play mode makes an
		/// instanced copy.
		/// </summary>
		public int GetNumVertsInMesh()
		{
			if(!Application.isPlaying)
			{
				return m_meshFilter.sharedMesh.vertexCount;
			}
			else
			{
				return m_meshFilter.mesh.vertexCount;
			}
		}

		/// <summary>
		/// Called from a parent's DrawCurrentFrames to pull this child's current frame. Vertices
		/// are transformed from identity rather than defaultTransform, with no centring offset,
		/// flip or parallax, because the parent then applies its own frame transform to the result.
		/// </summary>
		public Mesh GetMeshForCurrentFrame()
		{
			if(m_meshFilter == null || (meshRenderer == null && uiRenderer == null))
			{
				gtLogger.LogWarning("rendering", "FlashScene " + this.gameObject.name + " has no mesh filter or mesh renderer attached!");
				return null;
			}

			if(generateSubMeshes)
			{
				gtLogger.LogWarning("rendering", "Submeshes not supported for customization Swfs");
			}

			int verticesNeeded = 0;
			Matrix2x3 currentTransformMat = Matrix2x3.zero;
			Vector2 transformedVert = Vector2.zero;

			// Uses the same slot layout as DrawCurrentFrames; marker frames write nothing and take
			// no slot.
			for(int i = 0; i < sceneData.numSprites; i++)
			{
				SceneFrame transform = sceneData.GetCurrentTransforms()[i];
				LocalSprite sprite = localSprites[transform.spriteId];
				bool shouldDraw = true;
				if(sprite.SpriteData != null)
				{
					if(!sprite.SpriteData.IsMarker)
					{
						if (sprite.IsVisible && transform.visible && shouldDraw) 
						{
							for(int j = 0; j < sprite.SpriteData.verts.Length; j++)
							{
								Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, Matrix2x3.identity, transform.transform * flashSceneScale); 

								if(parentMarker && parentMarker.MarkerScale != Vector3.one)
								{
									Matrix2x3.Vector2Multiply(ref currentTransformMat, 
									                          currentTransformMat, (Vector2)parentMarker.MarkerScale);
								}

								Matrix2x3.Vector2Multiply(ref transformedVert, currentTransformMat, sprite.SpriteData.verts[j]);
								
								//if we're the shadow sprite, we need to deal with the height offset
								if(sprite.Name == "shadow")
								{
									if(parentMarker)
									{
										transformedVert.y -= currentHeightOffset * 
											parentMarker.MarkerScale.y * this.transform.localScale.y;
									}
									else
									{
										transformedVert.y -= currentHeightOffset * this.transform.localScale.y;
									}
								}
								
								// Colour is the frame colour times the sprite colour times
								// tintColour; z is always 0.
								allVerts[verticesNeeded].Set(transformedVert.x, transformedVert.y, 0);
								allColors[verticesNeeded] = transform.colour * sprite.spriteColor * tintColour;
								allUVs[verticesNeeded] = sprite.SpriteData.uvs[j];
								verticesNeeded++;
							}
						} 
						else 
						{
							for(int j = 0; j < sprite.SpriteData.verts.Length; j++)
							{
								allVerts[verticesNeeded].Set(0, 0, 0);
								verticesNeeded++;
							}
						}
					}
				}
				//non-marker scene frame which represents a non-marker child object
				else if(sprite.FlashScene)
				{
					gtLogger.LogWarning("rendering", "Customization Swfs not supported for child customizations.");
				}
				//there's a visible child swf in our transforms but the child swf wasn't been loaded in yet. Don't draw any verts
				else
				{
					// A frame with no sprite data and no child scene keeps its 4 placeholder slots
					// at zero.
					for(int i2 = 0; i2 < 4; i2++)
					{
						allVerts[verticesNeeded].Set(0, 0, 0);
						verticesNeeded++;
					}
				}
			}
			
			// The mesh written to is the one returned, so the caller reads exactly what was just
			// updated.
			if(!Application.isPlaying)
			{
				m_meshFilter.sharedMesh.vertices = allVerts;
				m_meshFilter.sharedMesh.colors = allColors;
				m_meshFilter.sharedMesh.uv = allUVs;
				m_meshFilter.sharedMesh.RecalculateBounds();
				return m_meshFilter.sharedMesh;
			}
			else
			{
				m_meshFilter.mesh.vertices = allVerts;
				m_meshFilter.mesh.colors = allColors;
				m_meshFilter.mesh.uv = allUVs;
				m_meshFilter.mesh.RecalculateBounds();
				return m_meshFilter.mesh;
			}
		}

		/// <summary>
		/// Helper function for constructing static Meshes from our bl2d + blrb files
		/// </summary>
		//It would be good to unify this and RegenerateMeshes
		//but GenerateMeshesFromFlashImport is used exclusively by gtFlashExporterHelper. Just need to swap that api
		//to using RegenerateMeshes()
		public void GenerateMeshesFromFlashImport(string localPath = "")
		{
			// Editor-only bake: loads data and sprites synchronously, builds markers, submeshes
			// and the main mesh, saves it through gtFlashExporterHelper.CreateMeshAsset, records
			// the timestamp that lets runtime skip regeneration, and finishes with
			// OnSpritesLoaded.
			if(Application.isPlaying)
			{
				gtLogger.LogWarning("rendering", "Don't call this function during runtime. This is an editor-only function!");
				return;
			}

			bool useCrappyMeshes = false;
			if(!useCrappyMeshes || !generateSubMeshes)
			{
				//reset generate meshes flag
				generateMeshesFlag = false;
			}
			
			//Editor-time function
			//We need to do all our calcualtion work here to construct our meshes
			SetUIMode();
			
			if(sceneData == null)
			{
				LoadBl2dFile();
			}
			
			// A MeshFilter is always ensured; a MeshRenderer only outside UI mode.
			m_meshFilter = gameObject.GetComponent<MeshFilter>();
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			uiRenderer = gameObject.GetComponent<gtUIRenderer>();
			
			//create a mesh filter if we don't have one
			if(m_meshFilter == null)
			{
				m_meshFilter = gameObject.AddComponent<MeshFilter>();
			}
			//create a mesh renderer, since we're also using it in Editor-Time
			//technically, we could be in 2D mode, in which case we don't need a mesh renderer
			if(UICanvas == null && meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}

			// Sprites load synchronously because the mesh is built right after.
			InitSprites(false);
			name = bl2dFile.name;
			_spriteNames = new string[sceneData.defaultSprites.Length];
			for(int i =0; i < sceneData.defaultSprites.Length; i++)
			{
				_spriteNames[i] = sceneData.defaultSprites[i].SpriteName;
			}
			
			// This offset is not signed by the flip flags; OnSpritesLoaded later runs
			// SetupFlashSceneSize, which does sign it.
			Vector2 fsSize = GetFlashSceneSize();
			gameObjectOffset = new Vector2(fsSize.x / 2f, fsSize.y / 2f);
			
			//Updates which sprites, and markers (etc) are active
			UpdateCurrentFrames();
			
			SetSortingLayer(SortingLayerName);

			UpdateMarkers();
			
			//Generate all sub meshes based on swf transforms
			for(int i = 0; i < subMeshes.Count; i++)
			{
				for(int j = 0; j < sceneData.numTotalFrames; j++)
				{
					// While previous submeshes exist, each pool frame's submeshIndex is reset to
					// -1 so GenerateSubMeshes assigns bands from scratch; with none, the indices
					// stay as they are.
					sceneData.framesPool[j].submeshIndex = -1;
				}
			}
			subMeshes.Clear();
			if(generateSubMeshes && !useCrappyMeshes)
			{
				GenerateSubMeshes();
			}
			
			// Must follow the submesh assignment: frames with a submeshIndex get placeholders and
			// no triangles in the main mesh.
			CreateMeshFilter();
		
			gtFlashExporterHelper.CreateMeshAsset(this, localPath);		

			curBl2dTimestamp = sceneData.Timestamp;

			OnSpritesLoaded(false);
		}
		
		/// <summary>
		/// Runtime counterpart of the bake, called from OnSpritesLoaded when the stored timestamp
		/// is stale. It skips component creation, sprite loading and the asset save, and sizes
		/// through SetupFlashSceneSize so the offset follows the flip flags.
		/// </summary>
		public void RegenerateMeshes()
		{
			if(!generateSubMeshes)
			{
				//reset generate meshes flag
				generateMeshesFlag = false;
			}
			
			m_meshFilter = gameObject.GetComponent<MeshFilter>();
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			uiRenderer = gameObject.GetComponent<gtUIRenderer>();
			name = bl2dFile.name;
			_spriteNames = new string[sceneData.defaultSprites.Length];
			for(int i =0; i < sceneData.defaultSprites.Length; i++)
			{
				_spriteNames[i] = sceneData.defaultSprites[i].SpriteName;
			}
			
			//Updates which sprites, and markers (etc) are active
			SetupFlashSceneSize();
			UpdateCurrentFrames();
			
			SetSortingLayer(SortingLayerName);

			//Need to update markers here
			UpdateMarkers();
			
			//Generate all sub meshes based on swf transforms
			for(int i = 0; i < subMeshes.Count; i++)
			{
				for(int j = 0; j < sceneData.numTotalFrames; j++)
				{
					sceneData.framesPool[j].submeshIndex = -1;
				}
			}
			subMeshes.Clear();
			if(generateSubMeshes)
			{
				GenerateSubMeshes();
			}
			
			CreateMeshFilter();
		}
		
		/// <summary>
		/// Builds the main mesh. Each frame gets a run of slots: a plain sprite writes its
		/// transformed quad and two triangles, a submesh sprite writes placeholders with no
		/// triangles, a marker writes nothing but positions its marker object, and a frame without
		/// sprite data writes a zeroed quad with triangles.
		/// </summary>
		private void CreateMeshFilter()
		{
			//create an array of Vector3 verts
			allVerts = new Vector3[(sceneData.numSprites*4) + childSceneVerts];
			allUVs = new Vector2[allVerts.Length];
			allColors = new Color[allVerts.Length];
			//setup indices
			int[] triangles = new int[sceneData.numSprites * 6];//two triangles per sprite
			childSceneVerts = 0;
			
			int verticesNeeded = 0; //we can ask the total number of sprites, because markers will have a vector3.zero
			int trianglesNeeded = 0;

			for(int i = 0; i < sceneData.numSprites; i++)
			{
				SceneFrame transform = sceneData.GetCurrentTransforms()[i];
				LocalSprite sprite = localSprites[transform.spriteId];
				SpriteInfo spriteData = null;
				if(sprite != null)
				{
					spriteData = sprite.SpriteData;
				}
				
				if(spriteData != null)
				{
					if(!spriteData.IsMarker)
					{
						// submeshIndex == -1 means no submeshes
						if (transform.submeshIndex == -1) 
						{
							for(int j = 0; j < spriteData.verts.Length; j++)
							{												
								Matrix2x3 currentTransform = defaultTransform * (transform.transform * flashSceneScale);
								if(flipTransform != Matrix2x3.identity)
								{
									currentTransform = flipTransform * currentTransform;
								}
								
								Vector2 transformedVert2 = currentTransform * spriteData.verts[j];
								// The sprite named shadow is moved down by currentHeightOffset
								// times this object's y scale, and also times the parent marker's
								// y scale when attached. Example: offset 30, scale 1, no parent
								// marker lowers it by 30.
								if(localSprites[transform.spriteId].Name == "shadow")
								{
									if(parentMarker)
									{
										transformedVert2.y -= currentHeightOffset * parentMarker.MarkerScale.y
											* this.transform.localScale.y;
									}
									else
									{
										transformedVert2.y -= currentHeightOffset * this.transform.localScale.y;
									}
								}

								// Example: a 200 by 100 unflipped scene has offset (100, 50), so a
								// vertex at (100, -50) lands at (0, 0).
								allVerts[verticesNeeded] = new Vector3(transformedVert2.x - gameObjectOffset.x, 
								                                       transformedVert2.y + gameObjectOffset.y, 
								                                       0);

								allColors[verticesNeeded] = transform.colour * tintColour;
								allUVs[verticesNeeded] = spriteData.uvs[j];
				
								verticesNeeded++;
							}
							
							// Indices refer to the quad just written, which assumes 4 vertices per
							// sprite. Example: after the second sprite verticesNeeded is 8, giving
							// triangles (4, 6, 5) and (6, 7, 5).
							triangles[trianglesNeeded] = (0) + (verticesNeeded - 4);
							trianglesNeeded++;
							triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
							trianglesNeeded++;
							triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
							trianglesNeeded++;
							
							triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
							trianglesNeeded++;
							triangles[trianglesNeeded] = (3) + (verticesNeeded - 4);
							trianglesNeeded++;
							triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
							trianglesNeeded++;
						}
						else
						{
							// Submesh sprites keep placeholder vertices here, matching DrawCurrentFrames.
							for(int j = 0; j < spriteData.verts.Length; j++)
							{
								allVerts[verticesNeeded] = Vector3.zero;
								allColors[verticesNeeded] = Color.white;
								allUVs[verticesNeeded] = Vector2.zero;
								verticesNeeded++;
							}
						}
					}
					else if(spriteData.IsMarker)
					{
						// Only the first marker with a matching spriteID is placed: at the frame's
						// transformed origin, with scale and sorting taken from the frame and
						// active state following its visibility.
						for(int j2 = 0; j2 < markers.Length; j2++) // Repeat for each marker
						{
							gtMarker marker = markers[ j2 ];
							if(marker.spriteID == transform.spriteId)
							{
								Matrix2x3 newMatrix = defaultTransform * (transform.transform * flashSceneScale);
								
								if(flipTransform != Matrix2x3.identity)
								{
									newMatrix = flipTransform * newMatrix;
								}

								Vector2 transformedVert2 = Vector2.zero;
								Matrix2x3.Vector2Multiply(ref transformedVert2, newMatrix, Vector2.zero);
								marker.gameObject.transform.localPosition = new Vector3(transformedVert2.x - gameObjectOffset.x, 
								                                           transformedVert2.y + gameObjectOffset.y, 0);

								SetMarkerScale(marker, transform.transform * flashSceneScale);
								// Sorting order is the negated depth, so deeper frames sort lower.
								// Example: depth 12 gives -12.
								marker.SetSortingOrder(-(int)transform.depth);
								marker.SetSortingLayer(SortingLayerName);
								
								if (transform.visible) 
								{
									marker.gameObject.SetActive(true);
								} 
								else 
								{
									marker.gameObject.SetActive(false);
								}
								break;
							}
						}
					}
				}
				else
				{
					
					//dummy scene frame
					for(int i2 = 0; i2 < 4; i2++)
					{
						allVerts[verticesNeeded] = Vector3.zero;
						allColors[verticesNeeded] = Color.white;
						allUVs[verticesNeeded] = Vector2.zero;
						verticesNeeded++;
					}
					//set the indices
					triangles[trianglesNeeded] = (0) + (verticesNeeded - 4);
					trianglesNeeded++;
					
					triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
					trianglesNeeded++;
					
					triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
					trianglesNeeded++;
					
					triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
					trianglesNeeded++;
					
					triangles[trianglesNeeded] = (3) + (verticesNeeded - 4);
					trianglesNeeded++;
					
					triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
					trianglesNeeded++;
				}
			}	//end for loop
			
			//setup the mesh filter		
			Mesh mesh = null;
			// Edit mode builds on sharedMesh; play mode on MeshFilter.mesh, creating a mesh when
			// none is present.
			if(!Application.isPlaying)
			{
				if(m_meshFilter.sharedMesh == null)
				{
					m_meshFilter.sharedMesh = new Mesh();
				}
				mesh = m_meshFilter.sharedMesh;
			}
			else
			{
				//mesh renderer is enabled - we're not in 3d.
				if(m_meshFilter.mesh == null)
				{
					m_meshFilter.mesh = new Mesh();
				}
				mesh = m_meshFilter.mesh;
			}
			
			mesh.Clear();
			
			// MarkDynamic is Unity's hint for meshes updated often; it is skipped when the
			// renderer is D3D11.
			if(gtGameManager.Instance != null && gtGameManager.Instance.CurrentRenderer != gtGameManager.GfxDeviceRenderer.D3D11)
			{
				mesh.MarkDynamic();
			}
			mesh.hideFlags = SceneMeshFlag;
			mesh.vertices = allVerts;
			mesh.uv = allUVs;
			mesh.colors = allColors;
			// Triangles are set after the vertices, so every index already refers to an existing
			// vertex.
			mesh.SetTriangles(triangles, 0);

			// Not optimized: Optimize can reorder vertices, and the per-frame writes set them by
			// their index here.
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			
			//If we're in 3d mode, we need to assign the new mesh replaced in memory here.
			//UI Mode will always point to the same mesh, but still require a SetAllVertsDirty() every frame to keep it updated
			if(meshRenderer != null)
			{
				// A MeshRenderer is enabled here; in UI mode the gtUIRenderer receives the mesh
				// instead, with failures logged.
				meshRenderer.enabled = true;
			}
			else if(UICanvas != null && uiRenderer)
			{
				uiRenderer.UIMesh = mesh;
				
				try
				{
					uiRenderer.SetVerticesDirty();
				}
				catch(Exception e)
				{
					gtCrittercism.LogHandledException(e);
				}
			}
		}
		
		/// <summary>
		/// Keeps one marker child per marker sprite. The first pass runs backwards so destroying a
		/// child does not shift those still to visit, and deletes gtMarker children not named
		/// underscore plus a sprite name. The second finds or creates each marker child and
		/// rebuilds markers in sprite order.
		/// </summary>
		private void UpdateMarkers()
		{
			//strip out missing marker children
			for(int i = transform.childCount - 1; i >= 0; --i)
			{
				gtMarker marker = transform.GetChild(i).GetComponent<gtMarker>();
				bool found = false;
				
				if(marker == null) //not a marker
				{
					continue;
				}
				for(int j = 0; j < _spriteNames.Length; j++)
				{
					if(marker.name == "_" + _spriteNames[j])
					{
						found = true;
						break;
					}
				}
				if(found == false)
				{
					if(Application.isPlaying)
					{
						Destroy(marker.gameObject);
					}
					else
					{
						DestroyImmediate(marker.gameObject);
					}
				}
			}
			
			//create a marker for every marker sprite
			int numMarkers = 0;
			List<gtMarker> markerslist = new List<gtMarker>();
			for(int i = 0; i < localSprites.Length; i++)
			{
				if(localSprites[i] == null || localSprites[i].SpriteData == null)
				{
					continue;
				}
				if(localSprites[i].SpriteData.IsMarker)
				{
					numMarkers++;
					// Example: sprite hand gives _hand; Marker_N, counting marker sprites from 1,
					// is used only when the sprite name is empty.
					string markerName = "Marker_" + numMarkers;
					if(!string.IsNullOrEmpty(_spriteNames[i]))
					{
						markerName = "_" + _spriteNames[i];
					}
					
					GameObject newMarker = null;
					
					//look for markers already in our transform.
					for(int j = 0; j < transform.childCount; j++)
					{
						// Existing children are matched by the Marker tag and exact name, and gain
						// a gtMarker when missing.
						if(transform.GetChild(j).tag == "Marker")
						{
							if(transform.GetChild(j).name == markerName)
							{
								newMarker = transform.GetChild(j).gameObject;
								gtMarker marker = transform.GetChild(j).gameObject.GetComponent<gtMarker>();
								if(marker == null)
								{
									marker = newMarker.AddComponent<gtMarker>();
								}
								marker.spriteID = i;
								marker.markerName = markerName;
							}
						}
					}
					//we need to add a new game object marker to the transform
					if(newMarker == null)
					{
						newMarker = new GameObject(markerName, typeof (gtMarker));
						newMarker.tag = "Marker";
						newMarker.transform.parent = gameObject.transform;
						
						gtMarker marker = newMarker.GetComponent<gtMarker>();
						marker.spriteID = i;
						marker.markerName = markerName;
					}
					
					markerslist.Add(newMarker.GetComponent<gtMarker>());
				}
			}
			markers = markerslist.ToArray();
			markerEnabledStates = new List<bool>(markers.Length);
		}
		
		/// <summary>
		/// Per-frame update that keeps the animator speed in line with the scene's fps
		/// </summary>
		public void UpdateAnimatorSpeed()
		{
			// Speed is recomputed only when layer 0 enters a new state whose first clip name
			// matches that state's name or tag; the animation is then found by clip name.
			if(animator == null || animator.layerCount <= 0)
			{
				return;
			}
			
			//populate currentStateInfo
			AnimatorStateInfo currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);

			if(currentStateInfo.fullPathHash != currentAnimationNameHash)
			{
				AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
				if(clipInfo.Length > 0 && (currentStateInfo.IsName(clipInfo[0].clip.name) ||
					currentStateInfo.IsTag(clipInfo[0].clip.name)))
				{
					currentAnimationNameHash = currentStateInfo.fullPathHash;
					
					//get the current scene animation, in order to calculate the correct animator speed based on fps
					for(int j = 0; j < sceneData.animations.Length; j++)
					{
						SceneAnimation currentSceneAnim = sceneData.animations[j];
						if(currentSceneAnim.name == clipInfo[0].clip.name)
						{
							if(currentSceneAnim.endFrame != currentSceneAnim.startFrame)
							{
								// Example: frames 0 to 60 at 30 fps give 1 / (60 / 30) = 0.5; a
								// one-frame animation keeps speed 1.
								animator.speed = 1f / ((currentSceneAnim.endFrame - currentSceneAnim.startFrame) / sceneData.fps);
							}
							else
							{
								animator.speed = 1f;
							}
							
							// A negative result, from an end frame before the start frame, is
							// reset to 1.
							if(animator.speed < 0)
							{
								animator.speed = 1;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Needs a MeshRenderer; the next Update draws and re-enables it.
		/// </summary>
		public void DisableRenderUntilNextFrame()
		{
			delayRender = true;
			meshRenderer.enabled = false;
		}

		public void AbortAsyncLoad()
		{
			// Drops every pending count and finishes at once with whatever sprites are present.
			loadingSprites.Clear();
			OnSpritesLoaded(false);
		}

		//Take this time to add custs to our dictionary
		public void InitSprites(bool asyncLoad)
		{
			// First loading stage, from InitFlashScene or the blb2 callback. It rebuilds
			// _spriteNames and localSprites, destroys child scenes left by a previous load,
			// applies each customization slot, and then through OnCustomizationLoaded loads
			// default sprites for entries still empty.
			if(!allowAsyncLoad)
			{
				asyncLoad = false;
			}
			
			if(sceneData == null)
			{
				gtLogger.LogError("rendering", "Attempting to load sprites before scene data has been loaded. Aborting.");
				return;
			}
			_spriteNames = new string[sceneData.defaultSprites.Length];
			for(int i =0; i < sceneData.defaultSprites.Length; i++)
			{
				_spriteNames[i] = sceneData.defaultSprites[i].SpriteName;
			}
			
			// Child scenes of the old localSprites array are destroyed here, since the array is
			// about to be replaced.
			if(localSprites != null)
			{
				for(int i = 0; i < localSprites.Length; i++)
				{
					if(localSprites[i] != null && localSprites[i].FlashScene)
					{
						//Clean up any lingering children flashScenes.
						if(Application.isPlaying)
						{
							Destroy(localSprites[i].FlashScene.gameObject);
						}
						else
						{
							DestroyImmediate(localSprites[i].FlashScene.gameObject);
						}
					}
				}
			}
			
			//Grab all the default textures from spriteData.
			localSprites = new LocalSprite[sceneData.numUniqueSprites];
			loadingSprites.Clear();

			//Only load customizations if we have them, so we can save a ton of time
			if(sceneData.numCustomizations > 0)
			{
				// FixSerializedCusts aligns serializedCustomizations with the slot order first,
				// because slot i is applied with the selection at index i.
				FixSerializedCusts();
				
				int i = 0;
				waitingForSpriteLoad = true;
				
				foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
				{
					CustomizationSlot slot = (CustomizationSlot)entry.Value;
					SerializedCust cust = serializedCustomizations[i];
					int custToSelect = cust.SelectedCust;
					//Defensive check to make sure we're never sending an index higher than is available
					if(custToSelect >= slot.customizations.Count+1)
					{
						// Selections count customizations from 1 and use 0 for none, so Count + 1
						// is the first invalid value. Example: 3 customizations and a stored 5
						// gives 2; a single customization gives 1.
						custToSelect = slot.customizations.Count == 1 ? 1 : 2;
					}

					// Lowered just before the last slot is applied, so that slot's
					// OnCustomizationLoaded can move on to default sprites while earlier callbacks
					// only count down.
					if(i == sceneData.slots.Count - 1)
					{
						waitingForSpriteLoad = false;
					}
					if(asyncLoad)
					{
						slot.ChangeCustomizationAsync(custToSelect, cust.SelectedColour, this, OnCustomizationLoaded);
					}
					else
					{
						slot.ChangeCustomization(custToSelect, cust.SelectedColour, this);
					}
					i++;
				}
			}
			// With no slots or with synchronous loading no slot callback arrives, so the next
			// stage is started once by hand; the name passed matches no pending entry.
			if(sceneData.numCustomizations <= 0 || !asyncLoad)
			{
				//Call this once to make sure we load sprites
				OnCustomizationLoaded("Not Waiting for Async Custs", asyncLoad);
			}
		}
		
		/// <summary>
		/// Second stage, run after each slot load and once directly. With nothing pending it fills
		/// empty LocalSprite entries and, for visible ones holding neither data nor a child scene,
		/// takes the default sprite from the atlas cache or loads it.
		/// </summary>
		private void OnCustomizationLoaded(string spriteName, bool asyncLoad)
		{
			// Example: two pending loads named arm; the first callback leaves 1 and the second
			// removes the entry.
			if(loadingSprites.ContainsKey (spriteName))
			{
				loadingSprites[spriteName] --;
				if(loadingSprites[spriteName] <= 0)
				{
					loadingSprites.Remove(spriteName);
				}
			}
			
			if(loadingSprites.Count <= 0 && !waitingForSpriteLoad)
			{
				loadingSprites.Clear();
				for(int i = 0; i < localSprites.Length; i++)
				{
					if(localSprites[i] == null)
					{
						localSprites[i] = new LocalSprite(null, _spriteNames[i], null);
					}
					
					if(localSprites[i].IsVisible && localSprites[i].SpriteData == null && localSprites[i].FlashScene == null)
					{
						SpriteHeader[] spriteDataDefaults = sceneData.defaultSprites;

						gtStoredSprite spriteReference = null;
						gtTextureAtlas atlasToUse = null;
						if(Application.isPlaying)
						{
							atlasToUse = gtAtlasManager.GetAtlasByName(textureAtlas);
							if(atlasToUse != null)
							{
								//Check if we've loaded this sprite before
								spriteReference = atlasToUse.GetSpriteFromHeader(spriteDataDefaults[i]);
							}
						}

						//We haven't loaded this one before, so load it now
						if(spriteReference == null)
						{
							// Raised while loads are issued, so a synchronous OnSpriteLoaded
							// inside this loop cannot reach OnSpritesLoaded before the remaining
							// sprites are queued.
							waitingForSpriteLoad = true;
							if(asyncLoad)
							{
								// Several entries sharing a default sprite name raise the same
								// counter, and each callback lowers it once.
								if(!loadingSprites.ContainsKey(spriteDataDefaults[i].SpriteName))
								{
									loadingSprites.Add(spriteDataDefaults[i].SpriteName, 1);
								}
								else
								{
									loadingSprites[spriteDataDefaults[i].SpriteName] ++;
								}
								SpriteInfo.CreateFromSpriteHeaderAsync(spriteDataDefaults[i], OnSpriteLoaded, i);
							}
							else
							{
								byte[] dump;
								SpriteInfo dump2 = SpriteInfo.CreateFromSpriteHeader(spriteDataDefaults[i], out dump);
								OnSpriteLoaded(dump2, dump, null, i);
							}	
						}
						else if(spriteReference != null && Application.isPlaying)
						{
							// A cache hit is used directly and gains a reference, with no load.
							localSprites[i].SpriteData = spriteReference.sprite;
							SetStoredSpriteRef(spriteReference, i);
						}
					}
				}
				//waiting for sprite load being set to false
				//means that the holdup was actually getting our sprite from the atlas
				waitingForSpriteLoad = false;
				// Only play mode finishes here; edit-mode callers such as
				// GenerateMeshesFromFlashImport call OnSpritesLoaded themselves. With async loads
				// still pending, the last OnSpriteLoaded finishes instead.
				if(loadingSprites.Count <= 0 && Application.isPlaying)
				{
					OnSpritesLoaded(asyncLoad);
				}
			}
		}
		
		//Called when we use async loading to load textures before we do anything else
		public void OnSpriteLoaded(SpriteInfo sprite, byte[] imageData, SpritePathInfo spritePathInfo, object data)
		{
			// data is the sprite index boxed as an int. At runtime a non-marker sprite is stored
			// in the atlas, referenced, and its atlas copy goes on the LocalSprite; markers and
			// edit-mode sprites are kept as loaded. A null sprite leaves the slot empty but still
			// counts down.
			int i = (int)data;
			if(sprite != null)
			{
				SpriteInfo spriteData = sprite;

				if(Application.isPlaying && !sprite.IsMarker)
				{
					gtTextureAtlas theAtlas = gtAtlasManager.GetAtlasByName(textureAtlas);				
					gtStoredSprite theStoredSprite = theAtlas.StoreNewSprite(new gtStoredSprite(sprite, null), imageData);
					spriteData = theStoredSprite.sprite;

					SetStoredSpriteRef(theStoredSprite, i);
				}

				if(localSprites[i] == null)
				{
					localSprites[i] = new LocalSprite(spriteData, _spriteNames[i], null);
				}
				else
				{
					localSprites[i].SpriteData = spriteData;
				}
			}

			if(loadingSprites.ContainsKey(sceneData.defaultSprites[i].SpriteName))
			{
				loadingSprites[sceneData.defaultSprites[i].SpriteName] --;
				if(loadingSprites[sceneData.defaultSprites[i].SpriteName] <= 0)
				{
					loadingSprites.Remove(sceneData.defaultSprites[i].SpriteName);
				}
			}
			if(loadingSprites.Count <= 0 && !waitingForSpriteLoad)
			{
				//Call this once to make sure we load sprites
				OnSpritesLoaded(true);
			}
		}
		
		/// <summary>
		/// Makes serializedCustomizations hold exactly one entry per slot, in slot enumeration
		/// order, creating the list when null.
		/// </summary>
		public void FixSerializedCusts()
		{
			if(serializedCustomizations == null)
			{
				serializedCustomizations = new List<SerializedCust>();
			}
			
			int i = 0;
			if(sceneData.numCustomizations > 0)
			{
				foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
				{
					CustomizationSlot slot = (CustomizationSlot) entry.Value;
					// Entry i must name slot i. A mismatch moves the named entry to i or inserts a
					// default selecting 1 for a single-customization slot, otherwise 2. Example:
					// slots hat, shirt with list [shirt] inserts hat at 0, then shirt matches at
					// 1.
					if(serializedCustomizations.Count <= i || serializedCustomizations[i].SlotName != slot.name)
					{
						SerializedCust foundSerializedCust = FindSerializedCust(slot.name);
						if(foundSerializedCust != null)
						{
							serializedCustomizations.Remove(foundSerializedCust);
						}
						else
						{
							foundSerializedCust = new SerializedCust();
							foundSerializedCust.SlotName = slot.name;
							foundSerializedCust.SelectedCust = slot.customizations.Count == 1 ? 1 : 2;
						}
						
						serializedCustomizations.Insert(i, foundSerializedCust);
					}
					i++;
				}
	
				if(sceneData.slots.Count < serializedCustomizations.Count)
				{
					// Entries past the slot count are dropped. Example: 3 entries for 2 slots
					// removes the last one.
					serializedCustomizations.RemoveRange(sceneData.slots.Count, serializedCustomizations.Count - sceneData.slots.Count);
				}
			}
		}
		
		/// <summary>
		/// Picks a random selection, and optionally a random opaque colour, per slot and reapplies
		/// only slots that changed. Unity's integer Random.Range excludes its maximum, so the pick
		/// spans 0 to Count, or 1 to Count for a mandatory slot. The material is refreshed once at
		/// the end.
		/// </summary>
		public void RandomizeCustomizations(bool randomizeColor = true)
		{
			bool isDirty = false;
			int i = 0;
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot cs = (CustomizationSlot)entry.Value;
				SerializedCust serializedCust = GetSlot(cs.name);
				if(cs == null)
				{
					continue;
				}
				if(cs.customizations == null)
				{
					continue;
				}

				Color newCustColor = serializedCust.SelectedColour;
				if(randomizeColor)
				{
					float r = UnityEngine.Random.Range(0f, 1);
					float g = UnityEngine.Random.Range(0f, 1);
					float b = UnityEngine.Random.Range(0f, 1);
					newCustColor = new Color(r, g, b);
				}
				int startingIndex = serializedCust.Manditory ? 1 : 0;
				int newCust = UnityEngine.Random.Range(startingIndex, cs.customizations.Count+1);

				if(newCust != serializedCust.SelectedCust || newCustColor != serializedCust.SelectedColour)
				{
					cs.ChangeCustomization(newCust, newCustColor, this);
					// Indexing by i relies on the entries being in slot order, as
					// FixSerializedCusts arranges.
					serializedCustomizations[i].Excluded = false;
					isDirty = true;
				}
				i++;
			}
		   
			if(isDirty)
			{
				UpdateMaterial();
				this.isDirty = true;
			}
		}

		/// <summary>
		/// The customization is applied without a material update and then the colour with one, so
		/// the material updates at most once; both steps always run and the result is true only
		/// when both found the slot.
		/// </summary>
		public bool SelectCustomization(string customizationSelected, Color selectedColor, string slotName, bool updateMaterial = true)
		{
			bool slotSuccess = SelectCustomization(customizationSelected, slotName, false);
			bool colourSuccess = SelectCustomizationColour(slotName, selectedColor, updateMaterial);
			return slotSuccess && colourSuccess;
		}

		/// <summary>
		/// An empty slotName searches every slot, and the first customization with a matching name
		/// wins. A match returns true even when nothing changed; the slot is reapplied when the
		/// index differs or any of its sprites is missing, then the height offset is recomputed.
		/// </summary>
		public bool SelectCustomization(string customizationSelected, string slotName = "", bool updateMaterial = true)
		{
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot slot = (CustomizationSlot)entry.Value;
				SerializedCust cust = GetSlot(slot.name);
				if(string.IsNullOrEmpty(slotName) || slotName == slot.name)
				{
					for(int i = 0; i < slot.customizations.Count; i++)
					{
						if(slot.customizations[i].name == customizationSelected)
						{
							if((cust.SelectedCust != (i + 1)) || !SpritesForCusomizationLoaded(slot, slot.customizations[i]))
							{
								slot.ChangeCustomization(i+1, cust.SelectedColour, this);
								cust.Excluded = false;

								if(updateMaterial)
								{
									UpdateMaterial();
								}
								UpdateCharacterOffset();
							}
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when each of the customization's sprites, up to the slot's sprite count, has a
		/// LocalSprite with data under that name.
		/// </summary>
		private bool SpritesForCusomizationLoaded(CustomizationSlot slot, Customization customization)
		{
			for(int i = 0; i < slot.SlotSprites.Count; i++)
			{
				if (i < customization.sprites.Count)
				{
					SpriteHeader defaultSprite = customization.sprites[i];
					LocalSprite sprite = GetLocalSpriteByName(defaultSprite.SpriteName);
					if(sprite == null || sprite.SpriteData == null)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the first local sprite with that name, or null, including before sprites exist.
		/// </summary>
		private LocalSprite GetLocalSpriteByName(string name)
		{
			if(localSprites != null)
			{
				for(int i = 0; i < localSprites.Length; i++)
				{
					if(localSprites[i] != null && localSprites[i].Name == name)
					{
						return localSprites[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Reapplies the slot's current selection with the new colour and stores the colour; false
		/// when no slot has that name.
		/// </summary>
		public bool SelectCustomizationColour(string slotName, Color selectedColor, bool updateMaterial = true)
		{
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot slot = (CustomizationSlot)entry.Value;
				SerializedCust cust = GetSlot(slot.name);
				if(slotName == slot.name)
				{
					slot.ChangeCustomization(cust.SelectedCust, selectedColor, this);
					cust.SelectedColour = selectedColor;
					if(updateMaterial)
					{
						UpdateMaterial();
					}
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Colours every slot in the category, then updates the material once even when none
		/// matched.
		/// </summary>
		public void ColourAllCategories(string colourCategory, Color selectedColor)
		{
			int i = 0;
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot slot = (CustomizationSlot)entry.Value;
				SerializedCust cust = GetSlot(slot.name);
				if(colourCategory == slot.ColourCategory)
				{
					slot.ChangeCustomization(cust.SelectedCust, selectedColor, this);
					cust.SelectedColour = selectedColor;
				}
				i++;
			}
			UpdateMaterial();
		}
		
		/// <summary>
		/// Selection 0 empties a slot. A mandatory slot refuses unless the call marks it excluded.
		/// Returns true whenever the slot exists, including when it was already empty.
		/// </summary>
		public bool DeselectCustomization(string slotName, bool isExcluded = false)
		{
			int i = 0;
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot slot = (CustomizationSlot)entry.Value;
				SerializedCust cust = GetSlot(slot.name);
				if(slotName == slot.name)
				{
					//If this is a manditory customization, we can't deselect it
                    if ( cust.Manditory && !isExcluded)
                    {
                        return false;
                    }
					if (cust.SelectedCust != 0)
					{
						cust.Excluded = isExcluded;
						slot.ChangeCustomization(0, cust.SelectedColour, this);
						UpdateMaterial();
						
						//Just figure out the height offset again
						UpdateCharacterOffset();
					}
					return true;
				}
				i++;
			}
			return false;
		}
		
		/// <summary>
		/// Looks up each slot's name at its raw selection index in customizationNames.
		/// </summary>
		public bool IsCustomizationSelected(string customizationName)
		{
			foreach(System.Collections.DictionaryEntry entry in sceneData.slots)
			{
				CustomizationSlot slot = (CustomizationSlot)entry.Value;
				SerializedCust cust = GetSlot(slot.name);
				
				if(slot.customizationNames[cust.SelectedCust] == customizationName)
				{
					return true;
				}
			}
			return false;
		}
		
		public SceneAnimation GetSceneAnimation(string sceneAnimName)
		{
			for(int i = 0; i < sceneData.animations.Length; i++)
			{
				if(sceneData.animations[i].name == sceneAnimName)
				{
					return sceneData.animations[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Per-frame driver. Play mode waits until sprites are loaded; edit mode reinitialises when
		/// the mesh or sprites are gone or regeneration was requested, and otherwise draws only
		/// when isDirty. A draw resolves current frames, renders unless this is a child, and clears
		/// isDirty.
		/// </summary>
		public void Update()
		{
			if(sceneData == null)
			{
				// Scene data not loaded yet is loaded late here; if it still fails, nothing else
				// runs this frame.
				gtLogger.LogWarning("rendering", "loading bl2d " + name + " on first update...");
				LoadBl2dFile();
			}
			if(sceneData == null)
			{
				gtLogger.LogError("rendering", "Failed to get scene data " + name);
				return;
			}
			if(Application.isPlaying && !doneLoadingSprites)
			{
				return;
			}
			
			if(!initialized)
			{
				gtLogger.LogError("rendering", "Initializing " + name + " on first update...");
				InitFlashScene();
			}
			
			if(!Application.isPlaying)
			{
				//reinit everything when the scene updates in editor time. For the following scenarios:
				//when a parent FlashScene has changed sprites resulting in new sprites needing to be loaded
				if(generateMeshesFlag || m_meshFilter == null || m_meshFilter.sharedMesh == null || localSprites == null || sceneData == null || !initialized)
				{
					initialized = false; //Forces init
					InitFlashScene();
				}
			}

			// Checked every frame so moving the object under or out of a Canvas swaps its
			// renderers and reinitialises.
			SetUIMode(true);
			if(UICanvas == null)
			{
				//Double check our sorting layer
				if(meshRenderer.sortingLayerName != SortingLayerName)
				{
					// An empty layer name on the renderer counts as Default, so only a real
					// mismatch calls SetSortingLayer.
					if((meshRenderer.sortingLayerName == string.Empty && SortingLayerName != "Default") ||
				   		(meshRenderer.sortingLayerName != string.Empty))
						SetSortingLayer(SortingLayerName);
				}
				if(meshRenderer.sortingOrder != LayerSortingOrder)
				{
					SetSortingOrder(LayerSortingOrder);
				}
			}

			if(!Application.isPlaying && !isDirty)
			{
				return;
			}
			
			// Only the play-mode path or a dirty edit-mode scene reaches the animation update and
			// redraw.
			UpdateAnimatorSpeed();
			
			//check if the flip state changed
			if(flipX != prevFlipX || flipY != prevFlipY)
			{
				Flip();
			}
			
			//Needs to happen every frame just in case we come up on a new SWF frame
			UpdateCurrentFrames();
			if(!IsChildFlashScene)
			{
				DrawCurrentFrames();
			}
			if(delayRender)
			{
				delayRender = false;
				meshRenderer.enabled = true;
			}
			
			//if draw needs to be called again, it will set dirty again.
			isDirty = false;
			
			//Support for SWFs which live in another swf
			if(parentMarker && placementOffsetMarker)
			{
				// Example: locator at (10, 20, 0), unit scale, height offset 6, parent marker y
				// scale 1 places this object at (-10, -14, 0).
				SetupFlashSceneSize();
				Vector3 offset = placementOffsetMarker.gameObject.transform.localPosition * -1.0f;
				gameObject.transform.localPosition = new Vector3(offset.x * transform.localScale.x,
				                                                 offset.y + currentHeightOffset * parentMarker.MarkerScale.y
					* transform.localScale.y,
				                                                 offset.z * transform.localScale.z);
			}
		}
		
		/// <summary>
		/// Returns the named animation's end frame, not its length; -1 for a null or unknown name.
		/// </summary>
		public int GetCurrentAnimationTotalFrames(string animationName)
		{
			//Protect from new strings everywhere
			if(animationName == null)
			{
				return -1;
			}
			
			for (int i = 0; i < sceneData.animations.Length; i++)
			{
				if(sceneData.animations[i] != null)
				{
					string curAnimName = sceneData.animations[i].name;
					if(animationName.Equals(curAnimName))
					{
						return sceneData.animations[i].endFrame;
					}
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Returns currPos unchanged when attached to a marker. Otherwise it adds parallax times
		/// (object x minus camera x plus the smaller of screen width and max width minus the scene
		/// width). Example: parallax 0.5, object 100, camera 40, width 1024, scene 1000 adds 0.5 *
		/// 84 = 42.
		/// </summary>
		public float CalcParallaxPos(float currPos, float parallax)
		{
			if(onMarker != null)
			{
				return currPos;
			}

			float maxWidth;
			if(gtScreen.Use2xAssets())
			{
				maxWidth = gtScreen.Get2xMax().x;
			}
			else
			{
				maxWidth = gtScreen.Get1xMax().x;
			}
			
			return currPos + parallax * (transform.position.x - Camera.main.transform.position.x + Math.Min(Screen.width, maxWidth) - GetFlashSceneSize().x); 
		}
		
		/// <summary>
		/// Matches the marker's GameObject name exactly; first match or null.
		/// </summary>
		public gtMarker FindMarkerByName(string name)
		{
			for(int i=0; i<markers.Length; ++i)
			{
				if(markers[i].gameObject.name == name)
				{
					return markers[i];
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// id is compared with gtHelpers.Hash of each marker's GameObject name.
		/// </summary>
		public gtMarker FindMarkerById(int id)
		{
			for(int i = 0; i < markers.Length; ++i)
			{
				if(id == gtHelpers.Hash(markers[i].gameObject.name))
				{
					return markers[i];
				}
			}
			
			return null;
		}

		/// <summary>
		/// keepOriginalScale restores the local scale the base attach may change.
		/// </summary>
		public void AttachToParent(Transform parent, bool useParentSortLayer = false, int sortOrderOffset = 0, bool useParentObjectLayer = false, bool keepOriginalScale = false)
		{
			Vector3 oldScale = transform.localScale;
			base.AttachToParent(parent, useParentSortLayer, sortOrderOffset, useParentObjectLayer);
			if(keepOriginalScale)
			{
				transform.localScale = oldScale;
			}
		}
		
		/// <summary>
		/// Records the marker and options so drawing and GetFlashSceneSize apply the marker's
		/// scale; a null marker only logs an error.
		/// </summary>
		public void AttachToMarker(gtMarker marker, bool useMarkerLayer = false, int sortOrderOffset = 0, 
			bool useMarkerObjectLayer = false, bool keepOriginalScale = false)
		{
			//Support for SWFs which live in another swf
			if(marker != null && marker.transform != null)
			{
				parentMarker = marker;
				this.useMarkerLayer = useMarkerLayer;
				this.sortOrderOffset = sortOrderOffset;
				this.useMarkerObjectLayer = useMarkerObjectLayer;

				Vector3 oldScale = transform.localScale;
				base.AttachToMarker(marker, useMarkerLayer, sortOrderOffset, useMarkerObjectLayer);
				if(keepOriginalScale)
				{
					transform.localScale = oldScale;
				}
			}
			else
			{
				gtLogger.LogError("FlashScene", "No marker set when trying to AttachToMarker");
			}
		}
	
		/// <summary>
		/// Also records a locator and moves this object at once so the locator sits at the parent
		/// marker, raised by the height offset; Update keeps this placement each frame.
		/// </summary>
		public void AttachToMarker(gtMarker marker, gtMarker locatorMarker, bool useMarkerLayer = false,
			int sortOrderOffset = 0, bool useMarkerObjectLayer = false, bool keepOriginalScale = false)
		{
			if(locatorMarker == null)
			{
				gtLogger.LogError("rendering", "Attempting to attach flash scene \"" + name + "\" to a null locator marker!");
				return;
			}
			
			//Support for SWFs which live in another swf
			if(marker != null && marker.transform != null)
			{
				parentMarker = marker;
				placementOffsetMarker = locatorMarker;
				this.useMarkerLayer = useMarkerLayer;
				this.sortOrderOffset = sortOrderOffset;
				this.useMarkerObjectLayer = useMarkerObjectLayer;

				Vector3 oldScale = transform.localScale;
				base.AttachToMarker(marker, useMarkerLayer, sortOrderOffset, useMarkerObjectLayer);
				if(keepOriginalScale)
				{
					transform.localScale = oldScale;
				}

				if(locatorMarker != null)
				{
					SetupFlashSceneSize();
					// The locator's local position is negated; x and z are scaled by this object's
					// scale, y is raised by the height offset scaled by the marker's and this
					// object's y scale.
					Vector3 offset = placementOffsetMarker.gameObject.transform.localPosition * -1.0f;
					gameObject.transform.localPosition = new Vector3(offset.x * transform.localScale.x,
					                                                 offset.y + currentHeightOffset * parentMarker.MarkerScale.y
					                                                 * transform.localScale.y,
					                                                 offset.z * transform.localScale.z);
				}
			}
			else
			{
				gtLogger.LogError("FlashScene", "No marker set when trying to AttachToMarker");
			}
		}
		
		public void FlipX()
		{
			Flip(true);
		}
		
		public void FlipY()
		{
			Flip(false, true);
		}
		
		/// <summary>
		/// Toggles the requested axes, then maps the flags to a matrix: both gives inverse, x alone
		/// inverseX, y alone inverseY, neither identity.
		/// </summary>
		private void Flip(bool forceFlipX = false, bool forceFlipY = false)
		{
			if(forceFlipX)
			{
				flipX = !flipX;
			}
			if(forceFlipY)
			{
				flipY = !flipY;
			}

			if(flipX)
			{
				if(flipY)
				{
					flipTransform = Matrix2x3.inverse;
				}
				else
				{
					flipTransform = Matrix2x3.inverseX;
				}
			}
			else if(flipY)
			{
				flipTransform = Matrix2x3.inverseY;
			}
			else
			{
				flipTransform = Matrix2x3.identity;
			}
			
			prevFlipX = flipX;
			prevFlipY = flipY;
		}
		
		/// <summary>
		/// Loads the data lazily; still null when no bl2d is attached or it failed.
		/// </summary>
		public gtFlashSceneData GetSceneData()
		{
			if(sceneData == null)
			{
				LoadBl2dFile();
			}
			return sceneData;
		}
		
		/// <summary>
		/// Linear search by slot name. Callers here use the result directly, so each slot needs an
		/// entry, which FixSerializedCusts provides.
		/// </summary>
		public SerializedCust GetSlot(string slotName)
		{
			foreach(SerializedCust serializedCust in serializedCustomizations)
			{
				if(serializedCust.SlotName == slotName)
				{
					return serializedCust;
				}
			}
			return null;
		}

		public LocalSprite[] GetLocalSprites()
		{
			return localSprites;
		}
		
		/// <summary>
		/// Matches either the marker's spriteID or the hash of its GameObject name.
		/// </summary>
		public gtMarker GetMarker(int name)
		{
			for(int i = 0; i < markers.Length; ++i)
			{
				if(markers[i].spriteID == name || gtHelpers.Hash(markers[i].gameObject.name) == name)
				{
					return markers[i];
				}
			}
			
			return null;
		}
		
		public Mesh GetSharedMesh()
		{
			if(m_meshFilter != null)
			{
				return m_meshFilter.sharedMesh;
			}
			return null;
		}
		
		/// <summary>
		/// Sets the filter's shared mesh and records it as meshAsset for the runtime load.
		/// </summary>
		public void SetSharedMesh(Mesh mesh)
		{
			m_meshFilter.sharedMesh = mesh;
			meshAsset = mesh;
		}
		
		/// <summary>
		/// Vertices are assigned before triangles so every index is valid when the triangles are
		/// set.
		/// </summary>
		public static Mesh CloneMesh(Mesh copyFrom)
		{
			Mesh copyTo = new Mesh();
			if(gtGameManager.Instance != null && gtGameManager.Instance.CurrentRenderer != gtGameManager.GfxDeviceRenderer.D3D11)
			{
				copyTo.MarkDynamic();
			}
			copyTo.vertices = copyFrom.vertices;
			copyTo.colors = copyFrom.colors;
			copyTo.uv = copyFrom.uv;
			copyTo.triangles = copyFrom.triangles;
			copyTo.RecalculateBounds();
			copyTo.RecalculateNormals();
			return copyTo;
		}

		public static void CopyMeshData(Mesh copyFrom, ref Mesh copyTo)
		{
			// Triangles are cleared before vertices, so assigning a shorter vertex array never
			// leaves indices pointing past its end.
			copyTo.triangles = null;
			copyTo.vertices = null;
			copyTo.colors = null;
			copyTo.uv = null;

			if(gtGameManager.Instance != null && gtGameManager.Instance.CurrentRenderer != gtGameManager.GfxDeviceRenderer.D3D11)
			{
				copyTo.MarkDynamic();
			}
			copyTo.vertices = copyFrom.vertices;
			copyTo.colors = copyFrom.colors;
			copyTo.uv = copyFrom.uv;
			copyTo.triangles = copyFrom.triangles;
			copyTo.RecalculateBounds();
			copyTo.RecalculateNormals();
		}
      
		/// <summary>
		/// A MeshRenderer takes the material directly; in UI mode only its main texture goes to the
		/// gtUIRenderer. Submesh objects follow: UI ones get the UI texture, others the material.
		/// </summary>
		public void SetMaterial(Material newMaterial)
		{
			//Default
			if(meshRenderer)
			{
				meshRenderer.sharedMaterial = newMaterial;
			}
			else if(uiRenderer)
			{
				uiRenderer.Texture = newMaterial.mainTexture;

				//Cleanup the old material
				if(!Application.isPlaying)
				{
					DestroyImmediate(newMaterial);
				}
				uiRenderer.SetMaterialDirty();
			}

			//Set our submeshes 
			for(int i = 0; i < subMeshes.Count; i++)
			{
				if(subMeshes[i].sortedObject)
				{
					if(UICanvas)
					{
						subMeshes[i].sortedObject.GetComponent<gtUIRenderer>().Texture = uiRenderer.Texture;
						subMeshes[i].sortedObject.GetComponent<gtUIRenderer>().SetMaterialDirty();
					}
					else
					{
						subMeshes[i].sortedObject.GetComponent<Renderer>().sharedMaterial =  newMaterial;
					}
				}
			}
		}
		
		public Bounds GetBounds()
		{
			if(sceneData != null) 
			{
				return new Bounds(transform.position, GetFlashSceneSize());
			} 
			else 
			{
				return new Bounds(transform.position, new Vector3(1,1,1));
			}
		}

		/// <summary>
		/// Releases atlas sprite references, destroys submesh meshes, and in edit mode also
		/// destroys the generated mesh unless this is a template, plus the generated material and
		/// textures. At runtime it leaves the scene manager's loading list.
		/// </summary>
		public override void SceneObjectDestroyed()
		{
			base.SceneObjectDestroyed();
			RemoveStoredSpriteRefs();
			
			if(meshRenderer && m_meshFilter && m_meshFilter.sharedMesh)
			{
				//Only delete the mesh if we're not a template(where m_meshFilter wouldn't be valid and we're not actually destroying)
				if(!isTemplate && !Application.isPlaying)
				{
					DestroyImmediate(m_meshFilter.sharedMesh);
				}
			}
			
			//We need to delete out SortedObjects.
			if(subMeshes != null)
			{
				for(int i = 0; i < subMeshes.Count; i++)
				{
					if(subMeshes[i] != null && subMeshes[i].sortedObject)
					{
						MeshFilter mf = subMeshes[i].sortedObject.GetComponent<MeshFilter>();
						if(mf.sharedMesh)
						{
							DestroyImmediate(mf.sharedMesh);
						}
					}
				}
			}
			
			//If we're not playing, we need to cleanup meshrenderer material
			if(!Application.isPlaying && meshRenderer && 
				meshRenderer.sharedMaterial && sceneData != null)
			{
				if(meshRenderer.sharedMaterial.mainTexture)
				{
					DestroyImmediate(meshRenderer.sharedMaterial.mainTexture);
				}
				DestroyImmediate(meshRenderer.sharedMaterial);
			}
			if(!Application.isPlaying && uiRenderer && uiRenderer.Texture && sceneData != null)
			{
				DestroyImmediate(uiRenderer.Texture);
			}
			
			if(Application.isPlaying)
			{
				gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
				if(sceneManager != null)
				{
					sceneManager.DeregisterLoadingFlashScene(this);
				}
			}
		}
		
		/// <summary>
		/// Draws the outline, markers and visible sprite positions
		/// </summary>
		protected override void DrawDebug()
		{
			// Gizmos: green wire spheres of radius 10 at markers and spheres at visible local
			// sprite positions.
			if(!IsVisible)
			{
				return;
			}
			//Draw Outline
			base.DrawDebug();

			Gizmos.color = Color.green;
			if(markers != null)
			{
				for(int i = 0; i < markers.Length; ++i)
				{
					if(markers[i] != null && markers[i].gameObject != null)
					{
						Gizmos.DrawWireSphere(markers[i].gameObject.transform.position, 10);
					}
				}
			}
			
			if(localSprites != null)
			{
				for(int i = 0; i < localSprites.Length; ++i)
				{
					LocalSprite lSprite = localSprites[i];
					if(lSprite == null)
					{
						break;
					}
					if(!lSprite.IsVisible)
					{
						continue;
					}
					Gizmos.color = gtSceneObject.ButtonColour;
					Gizmos.DrawWireSphere(lSprite.localPosition, 10);
				}
			}
		}
		
		public Matrix2x3 GetFlipTransform()
		{
			return flipTransform;
		}
		
		public Vector2 GetGameObjectOffset()
		{
			return new Vector2(gameObjectOffset.x, gameObjectOffset.y);
		}
		
		#region old mc stuff
		/// <summary>
		/// Shows every local sprite with that name, not only the first.
		/// </summary>
		public void ShowSprite(string spriteName)
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(localSprites[i] == null)
				{
					continue;
				}
				if(localSprites[i].Name == spriteName)
				{
					localSprites[i].IsVisible = true;
				}
			}	
		}

		/// <summary>
		/// Hides every local sprite with that name.
		/// </summary>
		public void HideSprite(string spriteName)
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(localSprites[i] == null)
				{
					continue;
				}
				if(localSprites[i].Name == spriteName)
				{
					localSprites[i].IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Hides every local sprite whose name satisfies the predicate; a null predicate does
		/// nothing.
		/// </summary>
		public void HideSprite(Predicate<string> hidePredicate)
		{
			if(hidePredicate == null)
			{
				return;
			}
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(localSprites[i] == null)
				{
					continue;
				}
				if(hidePredicate(localSprites[i].Name))
				{
					localSprites[i].IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Returns the first non-null local sprite whose _spriteNames entry matches, or null.
		/// </summary>
		public LocalSprite GetSprite(string spriteName)
		{
			if(localSprites == null)
			{
				return null;
			}
			for(int i = 0; i < _spriteNames.Length; i++)
			{
				if(localSprites[i] == null)
				{
					continue;
				}
				if(_spriteNames[i] == spriteName)
				{
					return localSprites[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Null before sprites exist; otherwise an array, possibly empty, of every match.
		/// </summary>
		public LocalSprite[] GetSpritesWithName(string spriteName)
		{
			List<LocalSprite> spritesWithName = new List<LocalSprite>();
			if(localSprites == null)
			{
				return null;
			}
			for(int i = 0; i < localSprites.Length; i++)
			{
				if(localSprites[i] == null)
				{
					continue;
				}
				if(localSprites[i].Name == spriteName)
				{
					spritesWithName.Add(localSprites[i]);
				}
			}
			return spritesWithName.ToArray();
		}
	
		/// <summary>
		/// Expects each entry to hold sprite data; only marker sprites change.
		/// </summary>
		public void HideAllMarkers()
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(localSprites[i].SpriteData.IsMarker)
				{
					localSprites[i].IsVisible = false;
				}
			}	
		}

		public void ShowAllMarkers()
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(localSprites[i].SpriteData.IsMarker)
				{
					localSprites[i].IsVisible = true;
				}
			}	
		}
		
		/// <summary>
		/// Expects each entry to hold sprite data; only non-marker sprites change.
		/// </summary>
		public void HideAllSprites()
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(!localSprites[i].SpriteData.IsMarker)
				{
					localSprites[i].IsVisible = false;
				}
			}	
		}

		public void ShowAllSprites()
		{
			for(int i = 0; i < localSprites.Length; ++i)
			{
				if(!localSprites[i].SpriteData.IsMarker)
				{
					localSprites[i].IsVisible = true;
				}
			}	
		}
		#endregion
		
		#region submesh stuff
		/// <summary>
		/// Children named with SubMesh - SortOrder, the pattern CreateSortedGameObject uses, are
		/// collected for reuse.
		/// </summary>
		private List<GameObject> GetSortedGameObjects()
		{
			List<GameObject> goList = new List<GameObject>();
			for(int i = 0; i < gameObject.transform.childCount; i++)
			{
				Transform t = gameObject.transform.GetChild(i);
				if(!string.IsNullOrEmpty(t.name) && t.name.Contains("SubMesh - SortOrder"))
				{
					goList.Add(t.gameObject);
				}
			}
			return goList;
		}
		
		/// <summary>
		/// Reuses or creates the child object for one band, named by the band's rounded middle,
		/// converts its renderer for UI or mesh mode, and builds one quad per band frame. Example:
		/// band (-10, -4) gives sort order -7.
		/// </summary>
		public void CreateSortedGameObject(Transform parent, SubMesh subMesh, List<GameObject> existingSortedObjects)
		{
			int sortOrder = Mathf.RoundToInt(subMesh.low + ((subMesh.high - subMesh.low) / 2f));
			
			//See if there's an existing sorted object as a child
			bool objectExists = false;
			for(int i = 0; i < existingSortedObjects.Count; i++)
			{
				if(existingSortedObjects[i].name == "SubMesh - SortOrder(" + sortOrder + ")")
				{
					objectExists = true;
					subMesh.sortedObject = existingSortedObjects[i];
					// Removed from existingSortedObjects so GenerateSubMeshes can destroy whatever
					// stays unclaimed.
					existingSortedObjects.RemoveAt(i);
					
					//Add an attached gtUIRenderer if we're in 2d mode
					if(UICanvas)
					{
						if(subMesh.sortedObject.GetComponent<gtUIRenderer>() == null)
						{
							subMesh.sortedObject.AddComponent<gtUIRenderer>();
						}
						
						RectTransform trans = subMesh.sortedObject.GetComponent<RectTransform>();
						if(trans)
						{
							trans.sizeDelta = new Vector2(0f, 0f);
						}
						
						//Remove the attached mesh renderer if it exists
						if(subMesh.sortedObject.GetComponent<MeshRenderer>() != null)
						{
							Object.DestroyImmediate(subMesh.sortedObject.GetComponent<MeshRenderer>());
						}
					}
					else
					{
						if(subMesh.sortedObject.GetComponent<gtUIRenderer>() != null)
						{
							gtUIRenderer uiRenderer = subMesh.sortedObject.GetComponent<gtUIRenderer>();
							if(!Application.isPlaying)
							{
								Object.DestroyImmediate(uiRenderer.Texture);
							}
							Object.DestroyImmediate(uiRenderer);
						}
						if(subMesh.sortedObject.GetComponent<CanvasRenderer>() != null)
						{
							Object.DestroyImmediate(subMesh.sortedObject.GetComponent<CanvasRenderer>());
						}
						if(subMesh.sortedObject.GetComponent<MeshRenderer>() == null)
						{
							subMesh.sortedObject.AddComponent<MeshRenderer>();
						}
						subMesh.sortedObject.GetComponent<Renderer>().sortingLayerName = parent.GetComponent<Renderer>().sortingLayerName;
						subMesh.sortedObject.GetComponent<Renderer>().sortingOrder = sortOrder;
					}
					break;
				}
			}
			
			//create a new one
			if(!objectExists)
			{
				if(UICanvas)
				{
					subMesh.sortedObject = new GameObject("SubMesh - SortOrder(" + sortOrder + ")",
		              typeof(gtUIRenderer), typeof(MeshFilter));
				}
				else
				{
					subMesh.sortedObject = new GameObject("SubMesh - SortOrder(" + sortOrder + ")",
		              typeof(MeshRenderer), typeof(MeshFilter));
			  
					//internal mesh-sorting layer properties for frame sorting - not actual sorting layer & sorting order
					subMesh.sortedObject.GetComponent<Renderer>().sortingLayerName = parent.GetComponent<gtFlashScene>().SortingLayerName;
					subMesh.sortedObject.GetComponent<Renderer>().sortingOrder = sortOrder;
			
					subMesh.sortedObject.GetComponent<Renderer>().sharedMaterial = parent.GetComponent<Renderer>().sharedMaterial;
				}
				subMesh.sortedObject.transform.parent = parent;
				subMesh.sortedObject.transform.localPosition = Vector3.zero;
			}
			
			//create an array of Vector3 verts
			Vector3[] verts = new Vector3[subMesh.numFrames * 4];
			Vector2[] uvs = new Vector2[verts.Length];
			Color[] colors = new Color[verts.Length];
			//setup indices
			int[] triangles = new int[subMesh.numFrames * 6];

			int verticesNeeded = 0;
			int trianglesNeeded = 0;
			int framesWithSubMesh = 0;
			
			for(int i = 0; i < sceneData.numSprites; i++)
			{
				SceneFrame transform = sceneData.GetCurrentTransforms()[i];
				SpriteInfo sprite = localSprites[transform.spriteId].SpriteData;
				if(sprite == null)
				{
					continue;
				}
				if(!sprite.IsMarker)
				{
					// submeshIndex == -1 means no submeshes
					if(transform.submeshIndex != -1 && transform.visible && subMeshes[transform.submeshIndex] == subMesh) 
					{
						framesWithSubMesh++;
						for(int j = 0; j < sprite.verts.Length; j++)
						{
							Matrix2x3 currentTransform = defaultTransform * (transform.transform * flashSceneScale);
							if(flipTransform != Matrix2x3.identity)
							{
								currentTransform = flipTransform * currentTransform;
							}
							
							//work in a matrix 3x2 instead of a full matrix4x4
							//convert Vector2 to Vector3, and then back
							//can't multiple a Vector2 by a Matrix4x4
							//to do the multiplication, we need to convert the Vector2 into a format that can be multiplied by the Matrix4x4
							Vector2 transformedVert2 = currentTransform * sprite.verts[j];
							if(localSprites[transform.spriteId].Name == "shadow")
							{
								if(parentMarker)
								{
									transformedVert2.y -= currentHeightOffset * parentMarker.MarkerScale.y * this.transform.localScale.y;
								}
								else
								{
									transformedVert2.y -= currentHeightOffset * this.transform.localScale.y;
								}
							}
							
							verts[verticesNeeded] = new Vector3(transformedVert2.x - gameObjectOffset.x, transformedVert2.y + gameObjectOffset.y, 0);
							colors[verticesNeeded] = transform.colour * tintColour;
							uvs[verticesNeeded] = sprite.uvs[j];
							
							verticesNeeded++;
						}
						
						//set the indices
						triangles[trianglesNeeded] = (0) + (verticesNeeded - 4);
						trianglesNeeded++;
						
						triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
						trianglesNeeded++;
						
						triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
						trianglesNeeded++;
						
						triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
						trianglesNeeded++;
						
						triangles[trianglesNeeded] = (3) + (verticesNeeded - 4);
						trianglesNeeded++;
						
						triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
						trianglesNeeded++;
					}
				}
			}
			
			// Example: a band of 5 frames with 3 visible pads 2 zero quads with triangles.
			for(int framesWithoutSubMeshes = 0; 
				framesWithoutSubMeshes < subMesh.numFrames - framesWithSubMesh; framesWithoutSubMeshes++)
			{
				for(int j = 0; j < 4; j++)
				{
					verts[verticesNeeded] = Vector3.zero;
					verticesNeeded++;
				}
				//set the indices
				triangles[trianglesNeeded] = (0) + (verticesNeeded - 4);
				trianglesNeeded++;
				
				triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
				trianglesNeeded++;
				
				triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
				trianglesNeeded++;
				
				triangles[trianglesNeeded] = (2) + (verticesNeeded - 4);
				trianglesNeeded++;
				
				triangles[trianglesNeeded] = (3) + (verticesNeeded - 4);
				trianglesNeeded++;
				
				triangles[trianglesNeeded] = (1) + (verticesNeeded - 4);
				trianglesNeeded++;
			}

			//apply changes
			if(!objectExists)
			{
				MeshFilter meshFilter = subMesh.sortedObject.GetComponent<MeshFilter>();
				if(meshFilter.sharedMesh == null)
				{
					meshFilter.sharedMesh = new Mesh();
				}

				meshFilter.sharedMesh.Clear();
				if(gtGameManager.Instance != null && gtGameManager.Instance.CurrentRenderer != gtGameManager.GfxDeviceRenderer.D3D11)
				{
					meshFilter.sharedMesh.MarkDynamic();
				}
				meshFilter.sharedMesh.vertices = verts;
				meshFilter.sharedMesh.uv = uvs;
				meshFilter.sharedMesh.SetTriangles(triangles, 0);
				meshFilter.sharedMesh.colors = colors;
				
				meshFilter.sharedMesh.Optimize();
				meshFilter.sharedMesh.RecalculateBounds();
				meshFilter.sharedMesh.RecalculateNormals();
				subMesh.sortedObject.GetComponent<Renderer>().enabled = true;
				
				if(Application.isPlaying)
				{
					meshFilter.mesh.hideFlags = SceneMeshFlag;
				}
				else
				{
					meshFilter.sharedMesh.hideFlags = SceneMeshFlag;
				}
				
				//Apply mesh to our UIRenderer if we're in UI mode
				if(UICanvas)
				{
					gtUIRenderer renderer = subMesh.sortedObject.GetComponent<gtUIRenderer>();
					if(renderer != null)
					{
						renderer.UIMesh = (Mesh)meshFilter.sharedMesh;
						try
						{
							renderer.SetVerticesDirty();
						}
						catch(Exception ex2)
						{
							gtCrittercism.LogHandledException(ex2);
						}
					}
				}
				
			}

			//Assign temporary arrays to our subMesh
			subMesh.verts = verts;
			subMesh.uvs = uvs;
			subMesh.tris = triangles;
			subMesh.cols = colors;
		}
		
		/// <summary>
		/// Per-draw cycle: Begin resets the write cursor, UpdateSubMeshSprites appends each visible
		/// frame of the band, EndSubMeshUpdate pads and uploads.
		/// </summary>
		public void BeginSubMeshUpdate(SubMesh subMesh)
		{
			subMesh.vIndex = 0;
			subMesh.numSpritesDrawn = 0;
		}
		
		/// <summary>
		/// Composes matrices in the same order as the main mesh path of DrawCurrentFrames and
		/// appends at subMesh.vIndex, so frames must arrive between Begin and End.
		/// </summary>
		public void UpdateSubMeshSprites(SubMesh subMesh, SceneFrame currentTransform)
		{
			LocalSprite lSprite = localSprites[currentTransform.spriteId];
			Matrix2x3 currentTransformMat = Matrix2x3.zero;
			Vector2 transformedVert = Vector2.zero;
			if(!lSprite.SpriteData.IsMarker && (currentTransform.submeshIndex != -1) && (lSprite.IsVisible) 
					&& currentTransform.visible && subMeshes[currentTransform.submeshIndex] == subMesh) 
			{
				for(int j = 0; j < lSprite.SpriteData.verts.Length; j++)
				{
					Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, defaultTransform, currentTransform.transform * flashSceneScale); 
					if(parentMarker && parentMarker.MarkerScale != Vector3.one)
					{
						Matrix2x3.Vector2Multiply(ref currentTransformMat, 
						                          currentTransformMat, (Vector2) parentMarker.MarkerScale);
					}

					if(Application.isPlaying)
					{
						currentTransformMat.Cw.x = CalcParallaxPos(currentTransformMat.Cw.x, currentTransform.parallax);
					}

					if(flipTransform != Matrix2x3.identity)
					{
						Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, flipTransform, currentTransformMat);
					}
					Matrix2x3.Vector2Multiply(ref transformedVert, currentTransformMat, lSprite.SpriteData.verts[j]);

					subMesh.verts[subMesh.vIndex].Set(transformedVert.x - gameObjectOffset.x, 
					                                  transformedVert.y + gameObjectOffset.y, 0);
					subMesh.cols[subMesh.vIndex] = currentTransform.colour * lSprite.spriteColor;
					subMesh.uvs[subMesh.vIndex] = lSprite.SpriteData.uvs[j];
					
					subMesh.vIndex++;
				}
				subMesh.numSpritesDrawn++;
			}
		}
		
		public void EndSubMeshUpdate(SubMesh subMesh)
		{
			// Example: numFrames 5 with 3 drawn zeroes 2 quads, 8 vertices, so the fixed triangle
			// list stays valid.
			for(int framesWithoutSubMeshes = 0; 
				framesWithoutSubMeshes < subMesh.numFrames - subMesh.numSpritesDrawn; framesWithoutSubMeshes++)
			{
				for(int j = 0; j < 4; j++)
				{
					subMesh.verts[subMesh.vIndex] = Vector3.zero;
					subMesh.vIndex ++;
				}
			}
			
			//apply
			MeshFilter meshFilter = subMesh.sortedObject.GetComponent<MeshFilter>();
			if(!Application.isPlaying)
			{
				if(meshFilter.sharedMesh == null)
				{
					meshFilter.sharedMesh = new Mesh();
				}
				else
				{
					// Triangles are cleared before vertices are replaced, so the old index list
					// never refers past a shorter array.
					meshFilter.sharedMesh.triangles = null;
					meshFilter.sharedMesh.vertices = null;
					meshFilter.sharedMesh.colors = null;
					meshFilter.sharedMesh.uv = null;
				}
				
				meshFilter.sharedMesh.vertices = subMesh.verts;
				meshFilter.sharedMesh.colors = subMesh.cols;
				meshFilter.sharedMesh.uv = subMesh.uvs;
				meshFilter.sharedMesh.triangles = subMesh.tris;
				meshFilter.sharedMesh.RecalculateBounds();
				meshFilter.sharedMesh.hideFlags = SceneMeshFlag;
				
				//Apply mesh to our UIRenderer if we're in UI mode
				if(UICanvas && UIRenderer)
				{
					gtUIRenderer renderer = subMesh.sortedObject.GetComponent<gtUIRenderer>();
					if(renderer != null)
					{
						renderer.UIMesh = (Mesh)meshFilter.sharedMesh;
						try
						{
							renderer.SetVerticesDirty();
						}
						catch(Exception ex)
						{
							gtLogger.LogException(ex);
							gtCrittercism.LogHandledException(ex);
						}
					}
				}
				
			} 
			else 
			{
				if(meshFilter.mesh == null)
				{
					meshFilter.mesh = new Mesh();
				}
				else
				{
					meshFilter.mesh.triangles = null;
					meshFilter.mesh.vertices = null;
					meshFilter.mesh.colors = null;
					meshFilter.mesh.uv = null;
				}
				
				meshFilter.mesh.vertices = subMesh.verts;
				meshFilter.mesh.colors = subMesh.cols;
				meshFilter.mesh.uv = subMesh.uvs;
				meshFilter.mesh.triangles = subMesh.tris;
				meshFilter.mesh.RecalculateBounds();
				meshFilter.mesh.hideFlags = SceneMeshFlag;
				
				//Apply mesh to our UIRenderer if we're in UI mode
				if(UICanvas && UIRenderer)
				{
					gtUIRenderer renderer = subMesh.sortedObject.GetComponent<gtUIRenderer>();
					if(renderer != null)
					{
						renderer.UIMesh = (Mesh)meshFilter.mesh;
						try
						{
							renderer.SetVerticesDirty();
						}
						catch(Exception ex)
						{
							gtCrittercism.LogHandledException(ex);
						}
					}
				} 
			}
		}
		
		/// <summary>
		/// Outside UI mode, submesh renderers follow the new layer.
		/// </summary>
		public override void SetSortingLayer(string layerName)
		{
			base.SetSortingLayer(layerName);
			
			//Also sets our submesh layers
			if(!UICanvas)
			{
				for(int i = 0; i < subMeshes.Count; i++)
				{
					if(subMeshes[i].sortedObject.GetComponent<MeshRenderer>())
					{
						subMeshes[i].sortedObject.GetComponent<Renderer>().sortingLayerName = layerName;
					}
				}
			}
		}
		
		/// <summary>
		/// Splits non-marker frames into bands bounded by marker depths. Depths become negated sort
		/// orders and the marker ones are kept ascending. A frame strictly between two neighbours
		/// joins that band, one at or above the highest joins an open band with high -1, the rest
		/// stay in the main mesh. Example: marker depths 10 and 4 give [-10, -4]; depth 7 joins
		/// (-10, -4), depth 2 joins (-4, -1), depth 12 stays.
		/// </summary>
		private void GenerateSubMeshes()
		{
			List<float> uniqueDepths = new List<float>();
			for(int i = 0; i < sceneData.numTotalFrames; i++)
			{
				SceneFrame sceneFrame = sceneData.framesPool[i];
				
				if(localSprites[sceneFrame.spriteId] == null)
				{
					continue;
				}
				
				SpriteInfo spriteInfo = localSprites[sceneFrame.spriteId].SpriteData;
				if(spriteInfo == null)
				{
					continue;
				}
				
				// Insertion keeps uniqueDepths ascending; with no marker frames it stays empty and
				// no bands are made.
				if(spriteInfo.IsMarker && !uniqueDepths.Contains(sceneFrame.depth))
				{
					if(uniqueDepths.Count == 0)
					{
						uniqueDepths.Add(-sceneFrame.depth);
					}
					else
					{
						bool foundDepthSlot = false;
						for(int j = 0; j < uniqueDepths.Count; j++)
						{
							if(-sceneFrame.depth < uniqueDepths[j])
							{
								uniqueDepths.Insert(j, -sceneFrame.depth);
								foundDepthSlot = true;
								break;
							}
						}
						if(!foundDepthSlot)
						{
							uniqueDepths.Add(-sceneFrame.depth);
						}
					}
				}
			}
			
			for (int i = 0; i < sceneData.numTotalFrames; i++)
			{
				SceneFrame sceneFrame = sceneData.framesPool[i];
				SpriteInfo spriteInfo = localSprites[sceneFrame.spriteId].SpriteData;
				float sortOrder = -sceneFrame.depth; // Invert the depth, helps with the sorting 
				if(spriteInfo == null)
				{
					continue;
				}
				
				if(!spriteInfo.IsMarker)
				{
					//loop through all sub meshes and put this frame into one of them or create a new one
					for(int j = 0; j < uniqueDepths.Count + 1; j++) 
					{
						float currentDepth = 0;
						if(j < uniqueDepths.Count)
						{
							currentDepth = uniqueDepths[j];
						}

						// The effective loop starts at 1, comparing each value with the one below
						// it.
						if(j == 0)
						{
							continue;
						}
						
						//if this is the last one - don't check the boundaries
						if(j == uniqueDepths.Count) 
						{
							// Last pass: the open band at and above the highest marker value.
							currentDepth = uniqueDepths[j - 1];
							if(sortOrder >= currentDepth) //if so - add the item to this or a new mesh
							{
								if(subMeshes.Count == 0) //no sub meshes so far? create one
								{
									SubMesh subMesh = new SubMesh(currentDepth, -1);
									// AddSceneFrame receives the index the band has or will have
									// in subMeshes.
									subMesh.AddSceneFrame(sceneFrame, subMeshes.Count);
									subMeshes.Add(subMesh);
								}
								else
								{
									//check if such a submesh exists
									bool foundMatchingSubMesh = false;
									for(int k = 0; k < subMeshes.Count; k++)
									{
										if(subMeshes[k].low == currentDepth && subMeshes[k].high == -1)
										{
											subMeshes[k].AddSceneFrame(sceneFrame, k);
											foundMatchingSubMesh = true;
											break;
										}
									}
									
									if(!foundMatchingSubMesh)
									{
										SubMesh subMesh = new SubMesh(currentDepth, -1);
										subMesh.AddSceneFrame(sceneFrame, subMeshes.Count);
										subMeshes.Add(subMesh);
									}
								}
							}
						}
						else 
						{
							float nextDepth = uniqueDepths[j-1];
							
							if(sortOrder > nextDepth && sortOrder < currentDepth)//check if we're between a unique depth
							{
								if(subMeshes.Count == 0) //no sub meshes so far? create one
								{
									SubMesh subMesh = new SubMesh(nextDepth, currentDepth);
									subMesh.AddSceneFrame(sceneFrame, subMeshes.Count);
									subMeshes.Add(subMesh);
								}
								else 
								{
									//check if such a submesh exists
									bool foundMatchingSubMesh = false;
									for(int k = 0; k < subMeshes.Count; k++) 
									{
										if(subMeshes[k].low == nextDepth && subMeshes[k].high == currentDepth)
										{
											subMeshes[k].AddSceneFrame(sceneFrame, k);
											foundMatchingSubMesh = true;
											break;
										}
									}
									
									if(!foundMatchingSubMesh) 
									{
										SubMesh subMesh = new SubMesh(nextDepth, currentDepth);
										subMesh.AddSceneFrame(sceneFrame, subMeshes.Count);
										subMeshes.Add(subMesh);
									}
								}
							}
						}
					}
				}
			}
			
			//update our subMeshes
			UpdateCurrentFrames();
			// Bands are matched to existing sorted children first; unclaimed children are
			// destroyed only at runtime.
			List<GameObject> existingSortedObjects = GetSortedGameObjects();
			for(int i = 0; i < subMeshes.Count; i++) 
			{
				CreateSortedGameObject(gameObject.transform, subMeshes[i], existingSortedObjects);
			}
			
			//Cleanup 'dead' sorted objects by iterating through those that don't get modified.
			//Only delete if we're playing, because DestroyImmediate isn't allowed in gamemode
			if(Application.isPlaying)
			{
				for(int i = 0; i < existingSortedObjects.Count; i++)
				{
					Destroy(existingSortedObjects[i]);
				}
			}
		}
		#endregion

		/// <summary>
		/// Example: hat 10 and shoes 5 selected give 15, doubled to 30 with 2x assets outside UI
		/// mode; an empty slot adds nothing.
		/// </summary>
		public void UpdateCharacterOffset()
		{
			if(sceneData != null && sceneData.slots != null)
			{
				currentHeightOffset = 0;
				foreach(System.Collections.DictionaryEntry entry in sceneData.slots) 
				{
					CustomizationSlot slot = (CustomizationSlot)entry.Value;
					SerializedCust cust = GetSlot(slot.name);
					
					if (cust.SelectedCust > 0) 
					{
						int slotHeight = slot.customizations[cust.SelectedCust - 1].heightOffset;
						
						if(gtScreen.Use2xAssets() && UICanvas == null)
						{
							slotHeight *= 2;
						}
						
						currentHeightOffset += slotHeight;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first entry for the slot name, or null.
		/// </summary>
		private SerializedCust FindSerializedCust(string slotName)
		{
			for(int i = 0; i < serializedCustomizations.Count; i++)
			{
				if(slotName == serializedCustomizations[i].SlotName)
				{
					return serializedCustomizations[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Releases each held reference and drops the array; the next initialization allocates a
		/// new one.
		/// </summary>
		private void RemoveStoredSpriteRefs()
		{
			if(storedSpriteRefs != null)
			{
				for(int i = 0; i < storedSpriteRefs.Length; i++)
				{
					RemoveStoredSpriteRef(storedSpriteRefs[i]);
				}
				storedSpriteRefs = null;
			}
		}

		//The sprite removal itself is handled entirely by gtTextureAtlas.
		//It can then make the distinction between gtTextureAtlas-managed
		//sprites, and sprites which are bltas, and thus can't manage their own memory.
		private void RemoveStoredSpriteRef(gtStoredSprite storedSprite, bool removePermSprite = false)
		{
			// Drops one reference; at zero a non-blta sprite leaves the atlas unless
			// permanentSprites is set and removePermSprite is not. Nothing is removed once the
			// game manager is gone.
			if(storedSprite != null)
			{
				storedSprite.RemoveReference();
				if(gtGameManager.Instance != null && storedSprite.numRefs == 0 && !storedSprite.isBltaSprite)
				{
					if(!permanentSprites || removePermSprite)
					{
						gtAtlasManager.GetAtlasByName(textureAtlas).RemoveStoredSpriteFromAtlas(storedSprite);
					}
				}
			}
		}
		
		#region Render Code

		/// <summary>
		/// Very important = updates the currentScene frames
		/// </summary>
		private void UpdateCurrentFrames()
		{
			// Each sprite's global frame is clamped into its own range and mapped through
			// animFrames to a pool frame, which becomes its current transform. Example: a sprite
			// starting at 10 with 5 frames shows local frame 0 at frame 8, 2 at frame 12 and 4 at
			// frame 20.
			m_currentFrame = Mathf.RoundToInt(currentFrameFloat);
			int currentFrame = m_currentFrame;
			for (int i = 0; i < sceneData.numSprites; ++i)
			{
				int localCurrentFrame = currentFrame;
				int overallCurrentFrame = currentFrame;
				
				//look up what the current frame is, and update various arrays to stay consistent with that
				if(currentFrame < sceneData.startFramesPerSprite[i])
				{
					localCurrentFrame = 0; //clamp at beginning
				}
				else if(currentFrame > (sceneData.startFramesPerSprite[i] + (sceneData.numFramesPerSprite[i] - 1)))
				{
					localCurrentFrame = (sceneData.numFramesPerSprite[i] - 1); //clamp at end
				}
				else
				{
					localCurrentFrame = currentFrame - sceneData.startFramesPerSprite[i];
				}
				
				overallCurrentFrame = sceneData.GetSpriteFirstFrameIndex(i) + localCurrentFrame;
				int framePoolIndex = sceneData.animFrames[overallCurrentFrame];
				// An out-of-range pool index stops the update, leaving later sprites on their
				// previous transforms.
				if(framePoolIndex >= sceneData.numTotalFrames) 
				{
					gtLogger.LogWarning("rendering", "Anim update error - frame pool index too high");
					return;
				}
				
				sceneData.SetCurrentTransform(i, sceneData.framesPool[framePoolIndex]);
			}
		}
		
		/// <summary>
		/// Matrix math stuff, that helps with properly showing the marker input scaling
		/// </summary>
		private void SetMarkerScale(gtMarker marker, Matrix2x3 transform)
		{
			//We want to modify the marker to match our transform, as adding custs... scale
			Vector3 newMarkerScale = new Vector3(transform.Cx.x, transform.Cy.y, 1);
			// Scale comes from the matrix diagonal, halved with 2x assets. Exactly 1 on both axes
			// is not written, so the marker keeps its previous scale. Example: diagonal (-2, 2)
			// with 2x assets gives (-1, 1) and sets FlipX.
			if(gtScreen.Use2xAssets())
			{
				newMarkerScale /= 2f;
			}
			if(newMarkerScale.x != 1 || newMarkerScale.y != 1)
			{
				marker.MarkerScale = newMarkerScale;

				marker.FlipX = newMarkerScale.x < 0f;
				marker.FlipY = newMarkerScale.y < 0f;
			}
		}

		/// <summary>
		/// Draws the current frames into our mesh, submeshes and markers
		/// </summary>
		public void DrawCurrentFrames()
		{
			// Writes the current frame into the main buffers in CreateMeshFilter's slot layout,
			// feeds submesh frames through the Begin, Update and End cycle, places markers, and
			// pulls child meshes. Nothing happens until loading is done and a filter and a
			// renderer exist.
			if(!doneLoadingSprites)
			{
				return;
			}
			if(m_meshFilter == null || (meshRenderer == null && uiRenderer == null))
			{
				gtLogger.LogWarning("rendering", "FlashScene " + this.gameObject.name + " has no mesh filter or mesh renderer attached!");
				return;
			}
				
			//Setup some tracker stuff
			for(int i = 0; i < markers.Length; i++)
			{
				// States are grown to the marker count and reset to true; markers with no frame
				// this draw stay active.
				if(markerEnabledStates.Count - 1 < i)
				{
					markerEnabledStates.Add(true);
				}
				else
				{
					markerEnabledStates[i] = true;
				}
			}
			
			
			int verticesNeeded = 0; //we can ask the total number of sprites, because markers will have a vector3.zero

			//Reset the uv stuff so we can refresh
			for(int i = 0; i < subMeshes.Count; i++) 
			{
				BeginSubMeshUpdate(subMeshes[i]);
			}
			
			Matrix2x3 currentTransformMat = Matrix2x3.zero;
			Vector2 transformedVert = Vector2.zero;
			for(int i = 0; i < sceneData.numSprites && i < sceneData.GetCurrentTransforms ().Length; i++)
			{
				SceneFrame currentTransform = sceneData.GetCurrentTransforms()[i];

				// A spriteId beyond localSprites is reported as a handled exception and the frame
				// is skipped.
				if(currentTransform.spriteId >= localSprites.Length)
				{
					CrittercismIOS.LogHandledException(
						new Exception("gtFlashScene.DrawCurrentFrames - currentTransform.spriteId was greater than localSprites.Length"));
					continue;
				}

				LocalSprite lSprite = localSprites[currentTransform.spriteId];
				if(lSprite != null && lSprite.SpriteData != null)
				{
					if(!lSprite.SpriteData.IsMarker)
					{
						//support for normal mesh drawn sprites
						if(currentTransform.submeshIndex == -1)
						{
							if (lSprite.IsVisible && currentTransform.visible) 
							{
								for(int j = 0; j < lSprite.SpriteData.verts.Length; j++)
								{
									// Composition order: defaultTransform with the scaled frame
									// matrix, then the parent marker scale, parallax on the x
									// translation at runtime, and the flip last.
									Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, defaultTransform, currentTransform.transform * flashSceneScale); 
									if(parentMarker && parentMarker.MarkerScale != Vector3.one)
									{
										Matrix2x3.Vector2Multiply(ref currentTransformMat, 
																  currentTransformMat, (Vector2) parentMarker.MarkerScale);
									}

									if(Application.isPlaying)
									{
										currentTransformMat.Cw.x = CalcParallaxPos(currentTransformMat.Cw.x, currentTransform.parallax);
									}

									if(flipTransform != Matrix2x3.identity)
									{
										Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, flipTransform, currentTransformMat);
									}
									Matrix2x3.Vector2Multiply(ref transformedVert, currentTransformMat, lSprite.SpriteData.verts[j]);
									
									//if we're the shadow sprite, we need to deal with the height offset
									if(lSprite.Name == "shadow")
									{
										// Same shadow lowering as CreateMeshFilter, scaled by the
										// parent marker's y scale when attached.
										if(parentMarker)
										{
											transformedVert.y -= currentHeightOffset * 
												parentMarker.MarkerScale.y * transform.localScale.y;
										}
										else
										{
											transformedVert.y -= currentHeightOffset * transform.localScale.y;
										}
									}
									
									allVerts[verticesNeeded].Set(transformedVert.x - gameObjectOffset.x, 
									                                       transformedVert.y + gameObjectOffset.y, 0);
									allColors[verticesNeeded] = currentTransform.colour * lSprite.spriteColor * tintColour;
									allUVs[verticesNeeded] = lSprite.SpriteData.uvs[j];
									
									verticesNeeded++;
								}
							} 
							else 
							{
								// Hidden sprites keep their slots but collapse them to the origin.
								for(int j = 0; j < lSprite.SpriteData.verts.Length; j++)
								{
									allVerts[verticesNeeded].Set(0, 0, 0);
									verticesNeeded++;
								}
							}
						}
						//support for drawing sprite meshes
						else
						{
							// A submeshIndex past the band list is reported and drawn nowhere.
							if(currentTransform.submeshIndex >= subMeshes.Count)
							{
								CrittercismIOS.LogHandledException(
									new Exception("gtFlashScene.DrawCurrentFrames - currentTransform.submeshIndex was greater than subMeshes.Count"));
							}
							else
							{
								UpdateSubMeshSprites(subMeshes[currentTransform.submeshIndex], currentTransform);
							}
							
							//Set default vertex data
							for(int j = 0; j < lSprite.SpriteData.verts.Length; j++)
							{
								// Submesh frames keep their main-mesh slots as zeros.
								allVerts[verticesNeeded].Set(0, 0, 0);
								verticesNeeded++;
							}
						}
					}
					else if(lSprite.SpriteData.IsMarker)
					{
						for(int j = 0; j < markers.Length; j++) // Repeat for each marker
						{
							gtMarker marker = markers[j];
							if(marker.spriteID == currentTransform.spriteId)
							{
								//Transform the marker to the right spot on the screen
								Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, defaultTransform, currentTransform.transform * flashSceneScale);

								//Decompose the matrix into the z rotation angle
								float marker_z_angle = -Mathf.Asin(currentTransform.transform.Cx.y);
								// Asin of a matrix entry outside [-1, 1], possible with scaling,
								// gives NaN, which is treated as no rotation.
								if(float.IsNaN(marker_z_angle))
								{
									marker_z_angle = 0;
								}
								// Converts radians to the degrees Quaternion.AngleAxis takes.
								// Example: Cx.y of 0.5 gives -asin(0.5), about -30 degrees.
								marker_z_angle = (57.2957795f) * marker_z_angle;

								if(parentMarker && parentMarker.MarkerScale != Vector3.one)
								{
									Matrix2x3.Vector2Multiply(ref currentTransformMat, 
									                          currentTransformMat, (Vector2) parentMarker.MarkerScale);
								}

								if(Application.isPlaying)
								{
									currentTransformMat.Cw.x = CalcParallaxPos(currentTransformMat.Cw.x, currentTransform.parallax);
								}

								if(flipTransform != Matrix2x3.identity)
								{
									Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, flipTransform, currentTransformMat);
								}
								Matrix2x3.Vector2Multiply(ref transformedVert, currentTransformMat, Vector2.zero);

								marker.gameObject.transform.localPosition = new Vector3(transformedVert.x - gameObjectOffset.x, 
									transformedVert.y + gameObjectOffset.y, 0);
								marker.MarkerRotation = Quaternion.AngleAxis(marker_z_angle, new Vector3(0, 0, 1));
							
								//Marker scaling
								SetMarkerScale(marker, currentTransform.transform * flashSceneScale);
							
								//Marker depth
								marker.SetSortingOrder(-(int)currentTransform.depth);
								marker.SetSortingLayer(SortingLayerName);
								marker.markerColour = currentTransform.colour * lSprite.spriteColor * tintColour;
								// The marker is active only when both the local sprite and the
								// frame are visible.
								markerEnabledStates[j] = lSprite.IsVisible && currentTransform.visible;
								break;
							}						
						}
					}
				}
				else if(lSprite != null && lSprite.FlashScene)
				{
					// The child mesh is fetched even when hidden, since its vertex count sizes the
					// zeroed run; a visible child is copied through this frame's matrices with its
					// colours multiplied in.
					Mesh childMesh = lSprite.FlashScene.GetMeshForCurrentFrame();
					if(lSprite.IsVisible && currentTransform.visible) 
					{
						Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, defaultTransform, currentTransform.transform * flashSceneScale);
						if(parentMarker && parentMarker.MarkerScale != Vector3.one)
						{
							Matrix2x3.Vector2Multiply(ref currentTransformMat, 
							                          currentTransformMat, (Vector2) parentMarker.MarkerScale);
						}
						if(Application.isPlaying)
						{
							currentTransformMat.Cw.x = CalcParallaxPos(currentTransformMat.Cw.x, currentTransform.parallax);
						}
						if(flipTransform != Matrix2x3.identity)
						{
							Matrix2x3.Matrix2x3Multiply(ref currentTransformMat, flipTransform, currentTransformMat);
						}

						if(childMesh != null)
						{
							for(int j = 0; j < childMesh.vertexCount; j++)
							{
								Matrix2x3.Vector2Multiply(ref transformedVert, currentTransformMat, (Vector2)childMesh.vertices[j]);
								if(lSprite.Name == "shadow")
								{
									if(parentMarker)
									{
										transformedVert.y -= currentHeightOffset * 
											parentMarker.MarkerScale.y * transform.localScale.y;
									}
									else
									{
										transformedVert.y -= currentHeightOffset * transform.localScale.y;
									}
								}
								// offset
								allVerts[verticesNeeded].Set(transformedVert.x - gameObjectOffset.x, 
								                                       transformedVert.y + gameObjectOffset.y, 0);
								allColors[verticesNeeded] = childMesh.colors[j] * currentTransform.colour * lSprite.spriteColor * tintColour;
								allUVs[verticesNeeded] = childMesh.uv[j];
								
								verticesNeeded++;
							}
						}
					}
					else
					{
						for(int j = 0; j < childMesh.vertexCount; j++)
						{
							allVerts[verticesNeeded].Set(0, 0, 0);
							verticesNeeded++;
						}
					}
				}
				//there's a visible child swf in our transforms but the child swf wasn't been loaded in yet. Don't draw any verts
				else
				{
					// Placeholder slots for a frame whose child scene is not loaded yet.
					for(int i2 = 0; i2 < 4; i2++)
					{
						allVerts[verticesNeeded].Set(0, 0, 0);
						verticesNeeded++;
					}
				}
			}
			
			//Cleanup
			for(int i = 0; i < subMeshes.Count; i++) 
			{ 
				EndSubMeshUpdate(subMeshes[i]);
			}
			//disable markers, if they were not drawn int his frame
			for(int i = 0; i < markers.Length; i++)
			{
				// Markers change state once, after every frame was visited.
				markers[i].gameObject.SetActive(markerEnabledStates[i]);
			}
			
			//Final mesh data update
			if(!Application.isPlaying)
			{
				// Edit mode writes sharedMesh and play mode writes MeshFilter.mesh, matching where
				// CreateMeshFilter built the mesh.
				m_meshFilter.sharedMesh.vertices = allVerts;
				m_meshFilter.sharedMesh.colors = allColors;
				m_meshFilter.sharedMesh.uv = allUVs;
				m_meshFilter.sharedMesh.RecalculateBounds();
				m_meshFilter.sharedMesh.hideFlags = SceneMeshFlag;
			} 
			else 
			{
				m_meshFilter.mesh.vertices = allVerts;
				m_meshFilter.mesh.colors = allColors;
				m_meshFilter.mesh.uv = allUVs;
				m_meshFilter.mesh.RecalculateBounds();
				m_meshFilter.mesh.hideFlags = SceneMeshFlag;
			}
			
			//Apply mesh to our UIRenderer if we're in UI mode
			if(UICanvas && uiRenderer)
			{
				// The UI renderer draws the same mesh, so it only needs marking dirty; exceptions
				// are logged and swallowed.
				try
				{
					uiRenderer.SetVerticesDirty();
				}
				catch(Exception ex)
				{
					gtCrittercism.LogHandledException(ex);
				}
			}
		}
		#endregion

		/// <summary>
		/// Data size at flashSceneScale, times the parent marker's scale when attached; a negative
		/// marker scale makes it negative, which SetupFlashSceneSize takes absolute values of. Zero
		/// without data.
		/// </summary>
		public Vector2 GetFlashSceneSize()
		{
			Vector2 fsSize = Vector2.zero;
			if(sceneData != null)
			{
				fsSize = new Vector2(sceneData.GetWidth(flashSceneScale), sceneData.GetHeight(flashSceneScale));
				if(parentMarker)
				{
					fsSize.x *= parentMarker.MarkerScale.x;
					fsSize.y *= parentMarker.MarkerScale.y;
				}
			}
			return fsSize;
		}
		
		/// <summary>
		/// Example: a 200 by 100 scene with flipX gives offset (-100, 50), sizeDelta (200, 100) and
		/// bounds from (-100, -50). A RectTransform is added when missing.
		/// </summary>
		private void SetupFlashSceneSize()
		{
			Vector2 flashSize = GetFlashSceneSize();
			Vector2 unsignedFlashSize = new Vector2(Mathf.Abs(flashSize.x), Mathf.Abs(flashSize.y));
			gameObjectOffset = new Vector2(flashSize.x / 2f, flashSize.y / 2f);
			if(flipX)
			{
				gameObjectOffset.x = -gameObjectOffset.x;
			}
			if(flipY)
			{
				gameObjectOffset.y = -gameObjectOffset.y;
			}
			
			//set bounds
			RectTransform rectTransform;
			rectTransform = gameObject.GetComponent<RectTransform>();
			if(rectTransform == null)
			{
				rectTransform = gameObject.AddComponent<RectTransform>();
			}
			if(rectTransform != null)
			{
				rectTransform.sizeDelta = new Vector2(unsignedFlashSize.x, unsignedFlashSize.y);
			}
			// Bounds are centred on the object and always use the unsigned size.
			Bounds = new Rect(-unsignedFlashSize.x / 2f, -unsignedFlashSize.y / 2f, unsignedFlashSize.x, unsignedFlashSize.y);
		}
	}
}
