using pellaNo.GameSystems;
using pellaNo.IAP;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.UI;
using pellaNo.Utilities;

using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

using System;
using System.Collections;
using System.Collections.Generic;


namespace pellaNo.Manager
{
	/// <summary>
	/// Singleton that owns the fade or text-card transition between locations and the location
	/// table read from the Locations CSV files. The transition runs InScene -&gt; FadeOut -&gt;
	/// Loading -&gt; FadeIn -&gt; InScene.
	/// </summary>
	public class gtSceneManager : gtStaticComponent<gtSceneManager>
	{
		// Delegates:
		public delegate void SceneFinishedLoading();

		// Hard-Coded:
		public enum TransitionType { FadeIn, FadeOut, Loading, InScene }
		/// <summary>
		/// Starts at InScene so the first BeginSceneTransition call is not rejected by the FadeOut
		/// guard.
		/// </summary>
		private TransitionType transitionType = TransitionType.InScene;
		private gtTransitionObject transitionObject;
		private gtTextTransitionObject textTransObject;
		/// <summary>
		/// Set in BeginSceneTransition, then moved into sceneJustLoaded and cleared in
		/// OnFadeOutComplete once ChangeScene runs.
		/// </summary>
		private gtLocationData targetSceneToLoad;
		/// <summary>
		/// Consumed by the next OnLevelWasLoaded, which runs PostSceneChange for it and then sets
		/// it to null, so each load is handled once.
		/// </summary>
		private gtLocationData sceneJustLoaded;
		private bool isTextTransing;
		private bool isChangingScenes;
		private bool isFlashScenesLoaded;
		/// <summary>
		/// A HashSet so that registering the same flash scene twice cannot leave a second entry
		/// behind. WaitForSceneFinishLoading spins until this set is empty.
		/// </summary>
		private HashSet<gtFlashScene> loadingFlashScenes = new HashSet<gtFlashScene>();
		private AsyncOperation asyncLoad;
		/// <summary>
		/// One-shot: it is invoked once and then set to null after the flash scenes finish, so
		/// listeners have to re-subscribe for every transition.
		/// </summary>
		public SceneFinishedLoading OnFlashScenesFinishedLoading;
		/// <summary>
		/// One-shot as well: it is invoked and cleared in PostSceneChange, and only when the scene
		/// data is valid.
		/// </summary>
		public SceneFinishedLoading OnScenesFinishedChanging;
			// Only add to this list using UpdateScenesInBuild()
		public List<gtLocationData> scenesInBuild;
			// Only add to this dictionary using UpdateScenesInBuild()
		public Dictionary<string, gtLocationData> scenesInBuildLookup;

		// Inspector:
		public gtTransitionObject TransitionPrefab = null;
		public gtTextTransitionObject TextTransitionPrefab = null;
		public string loadSceneName = "Loading";
		public string playerSelectName = "PlayerSelect";
		public string defaultSceneName = string.Empty;
		public string defaultProjectName = string.Empty;
		public bool EnableTransitionFade = true;
		/// <summary>
		/// In seconds. A text transition stays on screen at least this long, counted from when the
		/// new level finished loading. Time already spent waiting on flash scenes counts toward it.
		/// </summary>
		public float textTransMinLength = 8.0f;
		public gtTweener.ProgressStyle TweenProgressStyle = gtTweener.ProgressStyle.EaseInOut;
		/// <summary>
		/// In seconds. It is multiplied by 1000 wherever a tween is added, because the tweener
		/// takes milliseconds. For example, 1.0 becomes a 1000 ms fade.
		/// </summary>
		public float TransitionDuration = 1.0f;
		public bool UseFixedGameTime = true;

		// Read-Only Properties:
		public bool IsChangingScenes { get { return isChangingScenes; } }
		public bool IsFlashScenesFinishedLoading { get { return isFlashScenesLoaded; } }
		public TransitionType TransitionStage { get { return transitionType; } }


		// Used by Unity after all levels will have been loaded into memory.
		public override void OnPostLoadInit()
		{
			// The location table is built before the transition objects exist, so any lookup made
			// during setup can already find locations.
			base.OnPostLoadInit();
			UpdateScenesInBuild();
			// The null checks keep a repeated init from creating a second overlay. Without a
			// prefab the transitions skip the fade and swap scenes straight away.
			if (transitionObject == null && TransitionPrefab != null)
			{
				transitionObject = Instantiate(TransitionPrefab) as gtTransitionObject;
				transitionObject.transform.SetParent(this.transform);
			}
			if (textTransObject == null && TextTransitionPrefab != null)
			{
				textTransObject = Instantiate(TextTransitionPrefab) as gtTextTransitionObject;
				textTransObject.transform.SetParent(this.transform);
			}
		}

		// Register a Flash Scene that will be loaded at the start of a new scene
		public void RegisterLoadingFlashScene(gtFlashScene flashScene)
		{
			if (flashScene != null && !loadingFlashScenes.Contains(flashScene))
			{
				loadingFlashScenes.Add(flashScene);
			}
		}

		public void DeregisterLoadingFlashScene(gtFlashScene flashScene)
		{
			if (flashScene != null && loadingFlashScenes.Contains(flashScene))
			{
				loadingFlashScenes.Remove(flashScene);
			}
		}

		public void StartSceneTransition(gtLocationData location, string transitionText = "")
		{
			BeginSceneTransition(location, transitionText);
		}

		// Used to trigger a scene tranistion.
		public void StartSceneTransition(string locationAssetName, string transitionText = "")
		{
			// Both ids are set to the asset name, so this location does not come from the CSV
			// table. A text transition still replaces it by looking up that asset name.
			gtLocationData target = new gtLocationData(locationAssetName, locationAssetName);
			BeginSceneTransition(target, transitionText);
		}

		// Used by Unity when any new level has been loaded into memory and is ready to use.
		public void OnLevelWasLoaded(int level)
		{
			// The load has finished, so ChangeScene no longer has a pending operation to activate.
			if (asyncLoad != null)
			{
				asyncLoad = null;
			}
			// Scenes loaded outside a transition leave sceneJustLoaded null, so PostSceneChange is
			// skipped for them. The wait coroutine still runs and still calls EndSceneTransition.
			if (sceneJustLoaded != null)
			{
				PostSceneChange(sceneJustLoaded);
				sceneJustLoaded = null;
			}

			StartCoroutine(WaitForSceneFinishLoading());
		}

		/// <summary>
		/// Blocks the fade-in until every registered flash scene has deregistered, and until any
		/// text card has shown for textTransMinLength seconds. It then fires the flash callback and
		/// starts the fade-in.
		/// </summary>
		IEnumerator WaitForSceneFinishLoading()
		{
			// Raise the background loading priority while the new scene finishes loading
			ThreadPriority tp = Application.backgroundLoadingPriority;
			Application.backgroundLoadingPriority = ThreadPriority.High;

			float loadingTime = 0.0f;
			isFlashScenesLoaded = false;

			// Waits one frame so flash scenes that register in their own start-up code are counted
			// before the set is checked.
			yield return new WaitForEndOfFrame();

			// Wait for any Flash Scenes to finish
			while (loadingFlashScenes.Count > 0)
			{
				loadingTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			if (isTextTransing)
			{
				while (loadingTime < textTransMinLength)
				{
					loadingTime += Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
			}

			if (OnFlashScenesFinishedLoading != null)
			{
				OnFlashScenesFinishedLoading();
				OnFlashScenesFinishedLoading = null;
			}

			// Set only after the callback runs, so code that polls IsFlashScenesFinishedLoading
			// sees true only once listeners have been notified.
			isFlashScenesLoaded = true;

			// Restore the previous loading priority
			Application.backgroundLoadingPriority = tp;

			EndSceneTransition();
			yield break;
		}

		public void ReloadScene()
		{
			// A reload keeps the current scene. It fades out, restarts character factories and
			// location state in place, then fades back in.
			if (transitionObject == null)
			{
				ReloadFadeOutComplete(null);
				return;
			}
			transitionObject.image.gameObject.SetActive(true);
			// The alpha is tweened from 1 to 0 on the overlay, and here that is the fade-out leg.
			gtTweenObject tweenObj = gtTweener.AddTween(transitionObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
			tweenObj.TweenAlpha(1.0f, 0.0f).WithCallback(ReloadFadeOutComplete);
		}

		private List<List<string>> LoadCSVDataForAssetFile(string asset)
		{
			string resPath = "GameContent/Locations";
			// Resolves to a TextAsset named asset under "GameContent/Locations". A null return
			// tells the caller to abort the rebuild.
			TextAsset loadedFile = gtFileManager.LoadResource<TextAsset>(new AssetPath(resPath, asset));
			if (loadedFile == null)
			{
				gtLogger.LogError("gtSceneManager", string.Format("Could not load {0}!", asset));
				return null;
			}
			return gtCSV.GetCSVDataFromTextAsset(loadedFile);
		}

		// Reads the entrances and locations text assets and creates lists of gtLocationData objects
		public void UpdateScenesInBuild()
		{
			// Create gtLocationData objects from the .csv files
			scenesInBuild = new List<gtLocationData>();
			// Both collections are replaced, not cleared, so a missing CSV leaves them empty
			// rather than keeping stale entries.
			scenesInBuildLookup = new Dictionary<string, gtLocationData>();

			List<List<string>> locationList = LoadCSVDataForAssetFile("locations");
			List<List<string>> entranceList = LoadCSVDataForAssetFile("entrances");
			List<List<string>> storefrontList = LoadCSVDataForAssetFile("brand_storefront");

			// All three files are needed to build any location, so a single missing file leaves
			// the table empty.
			if (locationList == null || entranceList == null || storefrontList == null)
			{
				return;
			}

			// Skipping the first row, because it is just headers
			for (int locationIndex = 1; locationIndex < locationList.Count; locationIndex++)
			{
                gtLocationData data;
                try
                {
                    // A row that throws is logged and skipped, so one bad row does not drop the
                    // rest of the table.
                    data = new gtLocationData(locationList[locationIndex], entranceList, storefrontList);
                }
                catch
                {
                    // Log Warning
                    gtLogger.LogWarning("gtSceneManager", "There was an error, a location was not added from the list at row {0}", locationIndex);
                    data = null;
                    continue;
                }

				// A duplicate UniqueId is still added to the list. The lookup keeps only the first
				// row with that id.
				scenesInBuild.Add(data);

				if (scenesInBuildLookup.ContainsKey(data.UniqueId) == false)
				{
					scenesInBuildLookup.Add(data.UniqueId, data);
				}
				else
				{
					gtLogger.LogWarning("gtSceneManager", "Same location defined in the location csv twice!");
				}
			}
		}

		// Return a gtLocationData for all locations in the build
		public gtLocationData[] GetScenesInBuild()
		{
			return scenesInBuild.ToArray();
		}

		public string GetLoadScene()
		{
			// Load the default load scene
			return loadSceneName;
		}

		// Load the scene involved in switching players
		public gtLocationData GetPlayerSelectScene()
		{
			// Built directly rather than read from the CSV, so player select works even when the
			// location table is empty.
			gtLocationData target = new gtLocationData("PlayerSelect", playerSelectName, "Player Select", true);
			return target;
		}

		// gtLocationData object with the game's default location, falling back to the first location in the build.
		public gtLocationData GetDefaultScene()
		{
			// If no valid default id is set, the first built location becomes the default and its
			// id is written back. Later calls then find it directly.
			gtLocationData target = GetLocationDataFromLocationId(defaultSceneName);
			if (target == null)
			{
				gtLogger.LogWarningOnce("Game", "No scene or non-existant scene specificed in SceneManager");
				if (scenesInBuild != null && scenesInBuild.Count > 0 && scenesInBuild[0] != null)
				{
					defaultSceneName = scenesInBuild[0].UniqueId;
					target = scenesInBuild[0];
				}
			}
            else
            {
                // The project name is stamped only on a location found by id. The first-location
                // fallback keeps whatever project name it already has.
                target.ProjectName = defaultProjectName;
            }

			return target;
		}

		// Given the unique id for a location, find its gtLocationData.
		// Normally the unique id is the brand name pluralized in all caps w/ underscores for spaces
		public gtLocationData GetLocationDataFromLocationId(string locationId)
		{
			if (scenesInBuild == null || scenesInBuild.Count < 1)
			{
				gtLogger.LogError("gtSceneManager", "No scenes in this build. Try re-building scenes in build.");
				// Rebuilds the table lazily, so lookups made before OnPostLoadInit still work when
				// the CSVs can be loaded.
				UpdateScenesInBuild();
			}
			if (scenesInBuild != null && scenesInBuildLookup.ContainsKey(locationId))
			{
				return scenesInBuildLookup[locationId];
			}
			return null;
		}

		// Find all navigation widgets in the scene and refresh them - useful to update arrows if data becomes erroneous
		public virtual void RefreshAllEntrancesInScene()
		{
			gtNavigationButton[] navButtons = FindObjectsOfType(typeof(gtNavigationButton)) as gtNavigationButton[];
			for (int index = 0; index < navButtons.Length; index++)
			{
				navButtons[index].RefreshNavButton();
			}
		}

		// Called when a transition is triggered.
		protected virtual void BeginSceneTransition(gtLocationData sceneData, string transitionText = "")
		{
			// Make sure we're not already fading out.  Only do 1 at a time.
			if (transitionType == TransitionType.FadeOut)
			{
				// A request made during fade-out is dropped. A request during Loading or FadeIn is
				// not, and it restarts the sequence.
				return;
			}

			// If any new rewards were unlocked, trigger them now.
			if (gtRewardManager.Exists())
			{
				var rewardMgr = gtRewardManager.Instance;
				rewardMgr.TriggerAllRewards();
			}

			transitionType = TransitionType.FadeOut;
			isTextTransing = !string.IsNullOrEmpty(transitionText);

			if (isTextTransing)
			{
				// For a text transition, a location with that asset name is looked up as a unique id
				// in the table, otherwise the given sceneData is kept.
				gtLocationData tableData = GetLocationDataFromLocationId(sceneData.assetFileName);
				if (tableData != null) { sceneData = tableData; }
			}

			// The level starts loading now but is held with allowSceneActivation false. It only
			// activates after the fade-out finishes, in ChangeScene.
			targetSceneToLoad = sceneData;

			// Start the new scene loading
			if(sceneData != null) { StartCoroutine(LoadLevelAsync(sceneData.assetFileName)); }

			// Leave a breadcrumb
			gtCrittercism.LeaveBreadcrumb(string.Format ("Changing scene to: {0}", sceneData.SceneName));

			// If we don't have any transition objects available, jump to fading out complete now.
			if ((!isTextTransing && transitionObject == null) ||
				(isTextTransing && textTransObject == null) ||
				EnableTransitionFade == false)
			{
				// With no overlay or with fades disabled, the fade-out is treated as already
				// finished, so the scene swap happens this frame.
				OnFadeOutComplete(null);
				return;
			}

			// Set up the transition object and tween away to reveal the new scene
			if (isTextTransing)
			{
				textTransObject.gameObject.SetActive(true);
				textTransObject.displayText.SetText(transitionText);

				gtTweenObject tweenObj = gtTweener.AddTween(textTransObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
				// The text overlay's alpha goes from 1 to 0. OnFadeOutComplete fires at the end
				// and triggers the swap.
				tweenObj.TweenAlpha(1.0f, 0.0f).WithCallback(OnFadeOutComplete);
			}
			else
			{
				transitionObject.gameObject.SetActive(true);

				gtTweenObject tweenObj = gtTweener.AddTween(transitionObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
				tweenObj.TweenAlpha(1.0f, 0.0f).WithCallback(OnFadeOutComplete);
			}
		}

		// Called after the new Level is loaded and we are ready to fade into the new scene
		protected virtual void EndSceneTransition()
		{
			// Trigger a custom GameManager function before fading in
			gtGameManager.Instance.PreFadeIn(gtLocation.CurrentLocation.Data);

			transitionType = TransitionType.FadeIn;

			// Set up the transition object and tween in to reveal the new scene
			if ((!isTextTransing && transitionObject == null) ||
				(isTextTransing && textTransObject == null) ||
				EnableTransitionFade == false)
			{
                // Skips the tween but still runs the in-scene cleanup and the PostFadeIn hook.
                OnFadeInComplete(null);
				return;
			}

			if (isTextTransing)
			{
				textTransObject.gameObject.SetActive(true);

				gtTweenObject tweenObj = gtTweener.AddTween(textTransObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
				// The alpha tweens the other way, from 0 to 1, for the fade-in leg.
				tweenObj.TweenAlpha(0.0f, 1.0f).WithCallback(OnFadeInComplete);
			}
			else
			{
				transitionObject.gameObject.SetActive(true);

				gtTweenObject tweenObj = gtTweener.AddTween(transitionObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
				tweenObj.TweenAlpha(0.0f, 1.0f).WithCallback(OnFadeInComplete);
			}
		}

		// Called right before the new level is added to memory and we can safely remove stuff from the current level
		protected virtual void PreSceneChange(gtLocationData sceneData)
		{
			// Stays true until PostSceneChange gets valid data, so a failed post-change leaves
			// IsChangingScenes stuck on true.
			isChangingScenes = true;

			// Trigger GameManager function for pre scene change
			gtGameManager.Instance.PreSceneChange(sceneData);

			// Data check
			if (gtLocation.CurrentLocation != null)
			{
				// The outgoing location is recorded before the scene swap replaces
				// CurrentLocation.
				gtLocation.SetPrevLocationData(gtLocation.CurrentLocation.Data);
			}

			// Remove cached font character info to prevent warnings
			StartCoroutine(ClearAllFontCharacterData());
		}

		// Called right after the new level is added to memory and as we fade in, so we don't have to wait for the fade to finish loading
		protected virtual void PostSceneChange(gtLocationData sceneData)
		{
			// Needs both a unique id and an asset file name. Otherwise the location is not
			// initialised and listeners are not notified.
			if (sceneData != null && !string.IsNullOrEmpty(sceneData.UniqueId) && !string.IsNullOrEmpty(sceneData.assetFileName))
			{
				// Init our new location
				gtLocation.CurrentLocation.Init(sceneData);

				// Trigger GameManager function for post scene change
				gtGameManager.Instance.PostSceneChange(gtLocation.CurrentLocation.Data);
                gtGameManager.Instance.MarkForSave(false);

				isChangingScenes = false;

				// if we were waiting for scenes to finish transisitoning, call the callback before it was wiped
				if (OnScenesFinishedChanging != null)
				{
					OnScenesFinishedChanging();
					OnScenesFinishedChanging = null;
				}
			}
			else
			{
				gtLogger.LogError("Game", "CRITICAL ERROR: Tried to trigger post scene change while scene data was invalid or null!");
			}
		}

		// Called after the call to fade out after a transition request has completed
		protected virtual void OnFadeOutComplete(gtEvent evnt)
		{
			// Trigger the scene change
			if (transitionType == TransitionType.FadeOut)
			{
				ChangeScene(targetSceneToLoad);
				sceneJustLoaded = targetSceneToLoad;
				targetSceneToLoad = null;
				// Moving to Loading lets BeginSceneTransition accept a new request again.
				transitionType = TransitionType.Loading;
			}
		}

		// Called after the call to fade in after a scene change has been completed
		protected virtual void OnFadeInComplete(gtEvent e)
		{
			if (transitionObject != null)
			{
				transitionObject.gameObject.SetActive(false);
			}
			if (textTransObject != null)
			{
				textTransObject.gameObject.SetActive(false);
			}
			isTextTransing = false;
			transitionType = TransitionType.InScene;

			// Trigger GameManager function for post fade in
			gtGameManager.Instance.PostFadeIn(gtLocation.CurrentLocation.Data);
		}

		protected virtual void ChangeScene(gtLocationData sceneData)
		{
			PreSceneChange(sceneData);

			if (asyncLoad != null)
			{
				// Releases the held async load so the new level activates, which in turn triggers
				// OnLevelWasLoaded.
				asyncLoad.allowSceneActivation = true;
			}
		}

		protected IEnumerator LoadLevelAsync(string loadScene)
		{
			// Activation is turned off right after the call, so the level loads in the background
			// but does not replace the current scene until ChangeScene allows it.
			asyncLoad = Application.LoadLevelAsync(loadScene);

			if (asyncLoad != null)
			{
				asyncLoad.allowSceneActivation = false;
			}
			while (asyncLoad != null && !asyncLoad.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		// Clear the character info of all fonts in the scene to prevent warnings about unsupported characters
		IEnumerator ClearAllFontCharacterData()
		{
			// Five frames at end of frame, giving the outgoing scene's text time to stop drawing
			// before glyph caches are cleared.
			int waitFrames = 5;
			while (waitFrames > 0)
			{
				yield return new WaitForEndOfFrame();
				waitFrames--;
			}

			// Each font is cleared only once, even when many Text components share it.
			List<Font> clearedFonts = new List<Font>();
			Text[] textObjects = (FindObjectsOfType(typeof(Text)) as Text[]);
			foreach (Text textObject in textObjects)
			{
				if (textObject.font && !clearedFonts.Contains(textObject.font))
				{
					clearedFonts.Add(textObject.font);
					textObject.font.characterInfo = null;
				}
			}
		}

		private void ReloadFadeOutComplete(gtEvent ev)
		{
			CharacterFactory[] charactersToReload = FindObjectsOfType(typeof(CharacterFactory)) as CharacterFactory[];
			foreach (CharacterFactory characterFactory in charactersToReload)
			{
				characterFactory.SafeRestartFactory();
			}

			gtLocation.CurrentLocation.Awake();
			PreSceneChange(gtLocation.CurrentLocation.Data);
			if (transitionObject == null)
			{
				ReloadFadeInComplete(null);
				return;
			}
			transitionObject.image.gameObject.SetActive(true);
			gtTweenObject tweenObj = gtTweener.AddTween(transitionObject, TransitionDuration * 1000.0f, gtTweener.ProgressStyle.EaseInOut, true);
			// This fade-in ends in ReloadFadeInComplete, which re-initialises the location and then
			// runs OnFadeInComplete to hide the overlays and reset the stage to InScene.
			tweenObj.TweenAlpha(0.0f, 1.0f).WithCallback(ReloadFadeInComplete);
		}

		private void ReloadFadeInComplete(gtEvent e)
		{
			PostSceneChange(gtLocation.CurrentLocation.Data);
			OnFadeInComplete(e);
		}
	}

	/// <summary>
	/// Result of a name check. Only the last error found is kept in errorCode, while
	/// invalidCharacterList collects every bad character.
	/// </summary>
	public class StringCheckError
	{
		public StringCheckErrorCode errorCode;
		public List<string> invalidCharacterList;

		public StringCheckError(StringCheckErrorCode errorCode)
		{
			invalidCharacterList = new List<string>();
			this.errorCode = errorCode;
		}

		override public string ToString()
		{
			// Display invalid characters
			if (errorCode == StringCheckErrorCode.INVALID_CHARACTERS)
			{
				if (invalidCharacterList.Count > 0)
				{
					// Gives output like "INVALID_CHARACTERS: ! @ " with a space after each
					// character.
					string invalidString = errorCode.ToString() + ": ";
					foreach (string invalidCharacter in invalidCharacterList)
					{
						invalidString += invalidCharacter + " ";
					}

					return invalidString;
				}
			}

			return errorCode.ToString();
		}
	}
}
