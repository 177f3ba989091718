/*
 * Map navigation button that finds its enclosing marker, looks up that marker's entrance list in
 * the current location's data, and destroys itself when there is none. RefreshNavButton works out
 * the locked state from the entrances. It then restyles the icon, backing and colours from the
 * inspector's type definitions, choosing the type by priority. A click picks a destination from
 * the entrance list and hands it to the scene manager for a transition. targetLocationNames,
 * locked and the project fields are shared state that both the styling path and the click path
 * read.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using pellaNo.Utilities;

namespace pellaNo.GameSystems
{
	/// <summary>
	/// The class that handles the basic navigation buttons.
	/// </summary>
    public class gtNavigationButton : MonoBehaviour
    {
        /// <summary>
        /// One inspector entry per button appearance. GetTypeForButton returns the first entry
        /// whose ButtonType matches, so a later entry with the same type is never picked.
        /// </summary>
        [System.Serializable]
        public class gtNavigationButtonTypeDefinition
        {
            public Sprite OnexSprite;
            public Sprite OnexBacking;
            public Color theColor;
            public gtEntranceData.EntranceButtonTypes ButtonType;
            public bool IsPointed;
        }

		/// <summary>
		/// This allows the button to show all the options regardless of VAR requirements
		/// </summary>
        public bool alwaysShowLocationList;

		public gtNavigationButtonTypeDefinition[] buttonTypesList;

        public gtImage ImageToUpdate;
        public gtImage ColourToUpdate;
        public gtImage SelectorToUpdate;
        public gtImage BackgroundToUpdate;

        /// <summary>
        /// Entrances for this button's marker, taken from the current location's
        /// LocationMarkersList. It stays null when the marker has no entry there.
        /// </summary>
        protected List<gtEntranceData> targetLocationNames;
        protected bool locked;

        protected bool hasActiveProject;
        protected int hasActiveProjectLocationIndex;

        protected Color defaultColour = Color.white;
		public string markerName;

        /// <summary>
        /// markerName is recomputed only when the object has a parent; a root object keeps the name
        /// set in the inspector. A marker missing from the location data, or one with an empty
        /// entrance list, leaves nothing to navigate to, so the object is destroyed.
        /// </summary>
        protected virtual void Start()
        {
            if (Application.isPlaying)
            {
                if (gameObject.transform.parent != null)
                    markerName = GetMarkerName(gameObject);

                var curLocData = gtLocation.CurrentLocation.Data;
                if (curLocData != null && curLocData.LocationMarkersList != null && curLocData.LocationMarkersList.ContainsKey(markerName))
                {
                    targetLocationNames = curLocData.LocationMarkersList[markerName];
                    RefreshNavButton();
                }

                if (targetLocationNames == null || targetLocationNames.Count == 0)
                    Destroy(gameObject);
            }
        }

		/// <summary>
		/// Set up all the variables on the location and set the nav button according to its current parameters.
		/// </summary>
        public virtual void RefreshNavButton()
		{
            // The button is locked when no entrance has isLocked false. Example: three entrances
            // that are all locked give numUnlocked 0, so locked is true and the LOCKED appearance
            // is chosen, unless alwaysShowLocationList is set.
            int numUnlocked = GetNumUnlockedOptions();

            if (numUnlocked == 0 && !alwaysShowLocationList)
                locked = true;
			else
				locked = false;

			hasActiveProject = false;

			UpdatePrefabIcon();
		}

        /// <summary>
        /// Sets the nav button's variable lock state
        /// </summary>
        /// <param name="locked">The lock state to be set</param>
        public void SetLocked(bool locked)
        {
            if (this.locked == locked) return;

            this.locked = locked;
            RefreshNavButton();
        }

		/// <summary>
		/// Take the navigation button to the location it is supposed to.
		/// </summary>
        public virtual void OnNavButtonClicked()
        {
			// A locked button still navigates when hasActiveProject is set. Otherwise the click is
			// logged and ignored.
			if (locked && !hasActiveProject) // clicking project buttons are fine
            {
                gtLogger.Log("game", "Nav button on marker {0} locked!", name);
                return;
            }

            // With a single entrance, the button goes straight to its targetLocation. With
            // several, it uses the entrance at hasActiveProjectLocationIndex when that index is in
            // range and its appearance is PROJECT, and travels by its locationId. Failing that, it
            // uses the last available, non-var-locked entrance, unless alwaysShowLocationList is
            // set, in which case the click does nothing here.
            if (targetLocationNames.Count == 1)
            {
                ChangeScene(gtGameManager.GetLocationDataFromLocationId(targetLocationNames[0].targetLocation));
            }
            else if (hasActiveProjectLocationIndex < targetLocationNames.Count && targetLocationNames[hasActiveProjectLocationIndex].buttonAppearance == gtEntranceData.EntranceButtonTypes.PROJECT && targetLocationNames.Count > 1)
            {
                ChangeScene(gtGameManager.GetLocationDataFromLocationId(targetLocationNames[hasActiveProjectLocationIndex].locationId));
            }
            else if (targetLocationNames.Count > 1)
            {
                gtLogger.LogWarning("game", "Warning, You have a navigation button defined with mutiple entrances but you are using gtNavigationButton");
                if (!alwaysShowLocationList)
                {
                    gtEntranceData myLoc = GetLastAvailableOption(true);
                    if (myLoc == null)
                        return;
                    // The id is resolved through the scene manager component. An unknown id starts
                    // no transition.
                    gtLocationData newLoc = gtGameManager.Instance.GetGtComponent<gtSceneManager>().GetLocationDataFromLocationId(myLoc.targetLocation);
                    if(newLoc != null)
                    ChangeScene(newLoc);
                }
            }
        }

        /// <summary>
        /// Sprites are swapped only when both sprites of the definition are set, but native size
        /// and colours are applied either way. A missing definition only logs an error and leaves
        /// the visuals as they were.
        /// </summary>
        protected virtual void UpdatePrefabIcon()
        {
            gtNavigationButtonTypeDefinition typeDef = GetTypeForButton();

            if (typeDef != null)
            {
                gtImage iconSprite = ImageToUpdate;
                gtImage backingSprite = BackgroundToUpdate;

                if (iconSprite != null && backingSprite != null)
                {
                    if (typeDef.OnexSprite != null && typeDef.OnexBacking != null)
                    {
						// On 2x screens the sprites come from CustIconCache, keyed by the 1x
						// sprite's name, with the 1x sprite passed alongside.
						if(gtScreen.Use2xAssets())
                        {
							CustIconCache iconCache = GameManager.Instance.GetGtComponent<CustIconCache>();
							iconSprite.sprite = iconCache.GetIconFromCache(typeDef.OnexSprite.name,typeDef.OnexSprite);
							backingSprite.sprite = iconCache.GetIconFromCache(typeDef.OnexBacking.name,typeDef.OnexBacking);
						}
						else
						{
		                    iconSprite.sprite = typeDef.OnexSprite;
		                    backingSprite.sprite = typeDef.OnexBacking;
						}
                    }

                    iconSprite.SetNativeSize();
                    backingSprite.SetNativeSize();

                    ColourToUpdate.color = typeDef.theColor;
                    SelectorToUpdate.color = typeDef.theColor;
                    defaultColour = typeDef.theColor;
                }
            }
			else
			{
				gtLogger.LogError("NavButton", "ButtonType definition is null, check your prefab!");
			}
        }

		/// <summary>
		/// How many available options are there in this location. 
		/// </summary>
		/// <param name="excludeVarLocked">If we should exclude entrances with unmet EntraceVar Requirements.</param>
        protected virtual int GetNumAvailableOptions(bool excludeVarLocked = true)
        {
            // Returns 0 outside play mode or while the entrance list is unset. Example: one
            // available plain entrance and one available var-locked entrance count as 1 by default
            // and as 2 with excludeVarLocked false; unavailable or null entries never count.
            if (Application.isPlaying && targetLocationNames != null)
            {
                int num = 0;

                if (targetLocationNames.Count > 0)
                {
                    for (int i = 0; i < targetLocationNames.Count; i++)
                    {
                        var checkData = targetLocationNames[i];

                        if (checkData != null)
                        {
                            // With excludeVarLocked true only entrances where isNotVarLocked is
                            // true are counted; false counts var-locked entrances too.
                            if (checkData.isAvailable && (!excludeVarLocked || checkData.isNotVarLocked))
                                num++;
                        }
                    }
                }

                return num;
            }

            return 0;
        }

		/// <summary>
		/// How many unlocked options are there in this location. 
		/// </summary>
        protected virtual int GetNumUnlockedOptions()
        {
            // Counts the entries whose isLocked is false, skipping null entries and ignoring
            // availability. Unlike GetNumAvailableOptions, it also counts outside play mode.
            if (targetLocationNames != null)
            {
                int num = 0;

                if (targetLocationNames.Count > 0)
                {
                    for (int i = 0; i < targetLocationNames.Count; i++)
                    {
                        var checkData = targetLocationNames[i];

                        if (checkData != null)
                        {
                            if (!checkData.isLocked)
                                num++;
                        }
                    }
                }

                return num;
            }

            return 0;
        }

		/// <summary>
		/// Grab the last option in the nav button
		/// </summary>
		/// <param name="ExcludeVarLock">If we should exclude entrances with unmet EntraceVar Requirements.</param>
		protected virtual gtEntranceData GetLastAvailableOption(bool ExcludeVarLock = true)
        {
            // Each later match overwrites checkData, so the result is the last qualifying entrance
            // in list order. Example: A available, B unavailable and C available but var-locked
            // gives A with the default argument and C with false. Returns null outside play mode
            // or when nothing qualifies. The list must already be set.
            if (Application.isPlaying)
            {
                gtEntranceData checkData =  null;

                for (int i = 0; i < targetLocationNames.Count; i++)
                {
                    gtEntranceData ti = targetLocationNames[i];

					if (ti != null)
					{
						// With ExcludeVarLock true only entrances where isNotVarLocked is true are
						// accepted, as in GetNumAvailableOptions.
						if (ti.isAvailable && (!ExcludeVarLock || ti.isNotVarLocked))
							checkData = ti;
					}
                }

                return checkData;
            }


            return null;
        }

		/// <summary>
		/// Change to the scene the button was assigned to.
		/// </summary>
		/// <param name="loc">The scene we are going to.</param>
        protected virtual void ChangeScene(gtLocationData loc)
        {
                // A null location is logged as a warning and no transition starts. Otherwise the
                // transition is started with an empty string as its second argument.
                gtSceneManager sceneMgr = gtSceneManager.Instance;
                
                if (loc != null)
                {
                    sceneMgr.StartSceneTransition(loc, string.Empty);
                }
                else
                {
                    gtLogger.LogWarning("game", "Tried to travel to an invalid Location");
                }
        }

		/// <summary>
		/// Walks up the transform hierarchy, starting with the object itself, and returns the name
		/// of the first object that has a gtMarker, or an empty string if none does.
		/// </summary>
		protected string GetMarkerName(GameObject checkObject)
        {
            if (checkObject.GetComponent<gtMarker>() != null)
                return checkObject.name;

            if (checkObject.transform.parent != null)
            {
                return GetMarkerName(checkObject.transform.parent.gameObject);
            }

            return string.Empty;
        }

		/// <summary>
		/// True when any entrance's target location has a project according to gtProjectManager;
		/// the scan stops at the first hit. It expects targetLocationNames to be set.
		/// </summary>
		protected bool GetButtonHasProject()
		{
			var projectMgr = gtGameManager.Instance.GetGtComponent<gtProjectManager>();

			for (int i = 0; i < targetLocationNames.Count;i++)
			{
				if (projectMgr.ProjectInScene(targetLocationNames[i].targetLocation))
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Runs the same scan as GetButtonHasProject, using the project manager's date check for
		/// each target location.
		/// </summary>
		protected bool GetButtonHasDate()
		{
			var projectMgr = gtGameManager.Instance.GetGtComponent<gtProjectManager>();
			
			for (int i = 0; i < targetLocationNames.Count;i++)
			{
				if (projectMgr.DatetInScene(targetLocationNames[i].targetLocation))
				{
					return true;
				}
			}
			
			return false;
		}

		private gtNavigationButtonTypeDefinition GetTypeForButton(gtEntranceData.EntranceButtonTypes buttonType)
		{
			for (int i = 0;i < buttonTypesList.Length;i++)
			{
				if (buttonTypesList[i].ButtonType == buttonType)
					return buttonTypesList[i];
			}

			return null;
		}

		/// <summary>
		/// Priority is LOCKED, then DATE if any target has a date, then PROJECT, then the
		/// appearance of the last available entrance. Example: an unlocked button whose targets
		/// include both a date and a project shows DATE. Returns null when no definition matches,
		/// or when no check succeeds and no entrance is available.
		/// </summary>
		protected gtNavigationButtonTypeDefinition GetTypeForButton()
		{
			gtNavigationButtonTypeDefinition typeDef = null;

			gtEntranceData checkData = GetLastAvailableOption();

			if (locked)
				typeDef = GetTypeForButton(gtEntranceData.EntranceButtonTypes.LOCKED);
			else if (GetButtonHasDate())
				typeDef = GetTypeForButton(gtEntranceData.EntranceButtonTypes.DATE);
			else if (GetButtonHasProject())
				typeDef = GetTypeForButton(gtEntranceData.EntranceButtonTypes.PROJECT);
			else if (checkData != null)
				typeDef = GetTypeForButton(checkData.buttonAppearance);
			else
				gtLogger.LogError("NavButton","targetLocationName[0] was empty or null!");
	
			return typeDef;
		}
    }
}
