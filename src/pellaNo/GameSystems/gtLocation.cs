/*
 * Keeps the loaded level's location state: one surviving component per scene, its location data,
 * and static records of the last location and the last non-UI location. Init stores the data,
 * reports the location and current party to quest goal checks, and chooses background music. When
 * a main scene is set, Init also subscribes to the scene manager's loading event. When loading
 * finishes, party sprites are hidden according to the data's visibility setting, and OnDestroy
 * removes that subscription.
 */
using UnityEngine;
using System; 
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.Rendering;

/// <summary>
/// Contains Data about the actual level scene.
/// </summary>
namespace pellaNo.GameSystems
{
    public class gtLocation : MonoBehaviour
    {    
        /// <summary>
        /// Reference to the main scene of the location, can be assigned directly from the begining through the inspector
		/// or through code before accurate data is set. 
        /// </summary>
        public gtFlashScene mainScene;

        /// <summary>
        /// When true, Init leaves the music that is already playing instead of starting the
        /// location's sound category.
        /// </summary>
        public bool usePreviousSceneAudio;


        public AudioClip locationAudio;
        
		private string sceneName;
        private gtLocationData locationData;

        /// <summary>
        /// Searches the scene only while the cache is null; Unity's overloaded null check also
        /// treats a destroyed cached component as null, so a fresh search follows.
        /// </summary>
        public static gtLocation CurrentLocation {
            get {
				if (null == currentLocation) {				
					currentLocation = (gtLocation) GameObject.FindObjectOfType(typeof(gtLocation));
				}
                return currentLocation;
            }
        }
        private static gtLocation currentLocation = null;

        public static gtLocationData PreviousLocationData { get; private set; }

        /// <summary>
        /// Set only for data that is not a UI screen, so it still holds the last gameplay location
        /// while UI screens are shown.
        /// </summary>
        public static gtLocationData PreviousGameLocationData { get; private set; }


        /// <summary>
        /// Logs an error and returns null until Init has stored non-null data.
        /// </summary>
        public gtLocationData Data
        {
            get
            {
                if (locationData != null) {
                    return locationData;
                } else {
                    gtLogger.LogError ("Location", "Tried to get the location data but it was null!");
                    return null;
                }
            }
        }
          
        public void Awake() {
            // Keeps this component and destroys the whole game object of every other gtLocation
            // found.
            gtLocation[] locations = (gtLocation[]) GameObject.FindObjectsOfType(typeof(gtLocation));

            if (locations != null && locations.Length > 1) {
                for (int i = 0; i < locations.Length; ++i) {

                    if (locations[i] != this) {
                        GameObject.Destroy(locations[i].gameObject);
                    }
                }
            }

			// Used only to name the location in the missing-sound warning.
			sceneName = Application.loadedLevelName;
        }



        protected virtual void OnDestroy()
        {
            // Undoes the subscription made in Init.
            gtSceneManager sceneManager = gtGameManager.Instance.GetGtComponent<gtSceneManager>();
            if (sceneManager != null)
                sceneManager.OnFlashScenesFinishedLoading -= SetPartyPeopleVisibility;
        }
		
		public static void SetPrevLocationData(gtLocationData prevLocationData){
			PreviousLocationData = prevLocationData;
			if(!prevLocationData.isUIScreen){
				PreviousGameLocationData = prevLocationData;
			}
		}
		
		public void Init(gtLocationData locationData){  
            // With null data, the stored data is left as it was and no quest checks run.
            if (locationData != null) {
                this.locationData = locationData;

                var questManager = GameManager.Instance.GetGtComponent<QuestManager>();
                // Both the goal key and the location id are hashed before the quest check.
                questManager.Data.GoalProgressCheck(gtHelpers.Hash("location"), gtHelpers.Hash(locationData.UniqueId), 0, 0);
                var currentParty = GameManager.Instance.GetGtComponent<PartyManager>().GetCurrentParty();
                if (currentParty != null) {
                    questManager.Data.GoalProgressCheck(gtHelpers.Hash("party_location"), gtHelpers.Hash(currentParty.PartyId), 0, 0);
                }
            }

            var audioManager = gtGameManager.Instance.GetGtComponent<gtAudioManager>();
			if(audioManager != null && this.locationData != null){
				// Keeps the music already playing.
				if(usePreviousSceneAudio){
                    // Nothing to play.
				}
                else if (!string.IsNullOrEmpty(this.locationData.soundCatagory))
                {
                    audioManager.PlayBGM(this.locationData.soundCatagory);
                }
                else
                {
                    gtLogger.LogWarning("gtLocation", "No sound category specified for location: " + sceneName);
                }
			}

            if (mainScene != null) {
                gtGameManager.Instance.GetGtComponent<gtSceneManager>().OnFlashScenesFinishedLoading += SetPartyPeopleVisibility;
            }
        }

        private void SetPartyPeopleVisibility()
        {
            // Any value other than Hidden starts as visible; ProjectOnly then depends on whether a
            // project instance exists for the current location.
            var visibility = locationData.partyPeopleVisibility != gtLocationData.PartyPeopleVisibility.Hidden;
            if (locationData.partyPeopleVisibility == gtLocationData.PartyPeopleVisibility.ProjectOnly)
            {
                var projectManager = gtGameManager.Instance.GetGtComponent<gtProjectManager>();
                visibility = projectManager.GetProjectInstance(CurrentLocation.Data) != null;
            }

            if (!visibility)
            {
                // Hides sprites whose names contain "party", such as "party_member". It skips
                // "party_button_taskmarker" and null or empty names.
                mainScene.HideSprite(spriteName => !string.IsNullOrEmpty(spriteName) && spriteName.Contains("party") && spriteName != "party_button_taskmarker");
            }
        }
    }
}
