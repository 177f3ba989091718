using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using pellaNo.IAP;
using pellaNo.Objects;
using pellaNo.Rendering;
using pellaNo.UI;
using pellaNo.Utilities;
using pellaNo.Web;
using UnityEngine;
using pellaNo.torveLio;


namespace pellaNo.Manager
{
    /// <summary>
    /// Represents a class that can be used to manage the various components of pellaNo and a Zenvatia game.
    /// </summary>
    public class gtGameManager : MonoBehaviour, IGtEventHandler
    {
        private const string cachedBundleKey = "downloaded_bundle_list";
        private const string cachedBundleSeperator = "$";
        private const string loadSequenceCrittersicmFunnel = "LoadSequence";

        /// <summary>
        /// Represents the various states of the asset updater
        /// </summary>
        public enum AssetUpdaterState
        {
            None = 0,        // Nothing is happening to the updater
            CheckNeeded,     // The updater needs to check for assets
            Checking,        // The check is currently active
            CheckFailed,     // The check failed
            CheckSucceeded,  // The check did not fail
            Downloading,     // Assets are being updated
            Complete,        // All updates are complete

            Count
        }

        /// <summary>
        /// Represents the various graphics device renderer types
        /// </summary>
        public enum GfxDeviceRenderer
        {
            OpenGL                     = 0,
            D3D9                       = 1,
            D3D11                      = 2,
            GCM                        = 3,
            Null                       = 4,
            Xenon                      = 6,
            OpenGLES20                 = 8,
            OpenGLES30                 = 11,
            GXM                        = 12,
            PS4                        = 13,
            XboxOne                    = 14,
            Metal                      = 16,

            Count
        }

        /// <summary>
        /// Scene loaded at the beginning of every app session. This should generally just be the loading screen.
        /// </summary>
        [SerializeField] [HideInInspector] protected string loadSceneName;
        /// <summary>
        /// Scene to load once the game has finished loading.
        /// </summary>
        [SerializeField] [HideInInspector] protected string defaultSceneName;

        /// <summary>
        /// String holding the app store link for the current device type - Sub-class should hold the logic for this as it will change from game to game
        /// </summary>
        [SerializeField]
        private string appleStoreLink = string.Empty;
        [SerializeField]
        private string androidStoreLink = string.Empty;

        /// <summary>
        /// List of steps to take when loading.
        /// </summary>
        [NonSerialized] protected List<LoadSequenceStep> loadSequence = new List<LoadSequenceStep>();
        /// <summary>
        /// Index of the current load step.
        /// </summary>
        protected int loadSequenceIndex;

        protected bool checkingForWebBuilds;
        protected bool checkingVersion;
        protected bool loadingAssetBundle;
        protected bool loadingAPKBundle;
        protected float sceneChangeStartTime;
        protected int sceneChangeStartFrame;

        /// <summary>
        /// HUD element used to see information in-game. Can be removed completely if unused
        /// </summary>
        [System.NonSerialized]
        protected torveLioHud debugHudObject;

        /// <summary>
        /// Current state of the asset updater.
        /// </summary>
        [System.NonSerialized]
        protected AssetUpdaterState assetUpdaterState;

        /// <summary>
        /// Tells us whether the game is still loading.
        /// </summary>
        protected bool isGameManagerLoading = true;
        /// <summary>
        /// Text to show on the loading screen. Really for just devs.
        /// </summary>
        protected string loadingStatusText = "Loading...";

        /// <summary>
        /// Logger used by the game.
        /// </summary>
        [HideInInspector]
        public gtLogger Logger = new gtLogger();

        [HideInInspector]
        public bool encryptProductionSaves = true;

        [HideInInspector]
        public bool skipFocusLoss = true;

        [HideInInspector]
        public torveLioHud debugHud;
        [HideInInspector]
        public bool savingDisabled;
        [HideInInspector]
        public bool savingProductionMode;
        [HideInInspector]
        public bool disableAudio;
        [HideInInspector]
        public bool force2xInEditor;

        /// <summary>
        /// String holding the link to the store on all platforms mapped from App ID to URL
        /// </summary>
        public Dictionary<string, string> Links
        {
            get { return links; }
        }

        /// <summary>
        /// Tells us whether the game is still loading.
        /// </summary>
        public bool IsLoading
        {
            get { return isGameManagerLoading; }
        }

        /// <summary>
        /// Indicates what the current version of the application is compared to the latest version that should be running.
        /// </summary>
        public gtGameVersionCheck.VersionStatus VersionStatus
        {
            get { return versionStatus; }
        }

        /// <summary>
        /// String used to get current BundlePrefsKey
        /// </summary>
        public string CachedBundlePrefsKey
        {
            get { return cachedBundleKey; }
        }
        /// <summary>
        /// Name of the scene that's currently loading.
        /// </summary>
        public string LoadSceneName
        {
            get { return loadSceneName; }
        }

        /// <summary>
        /// String holding current apple store link
        /// </summary>
        public string AppleStoreLink
        {
            get { return appleStoreLink; }
        }

        public string AndroidStoreLink
        {
            get { return androidStoreLink; }
        }

        /// <summary>
        /// Represents the main application object.
        /// </summary>
        public gtApplication MainApplication
        {
            get { return mainApplication; }
        }

        /// <summary>
        /// Singleton reference to the game manager.
        /// </summary>
        private static gtGameManager managerInstance = null;

        /// <summary>
        /// Tells us whether the game is currently downloading an asset bundle from the server.
        /// </summary>
        public bool AssetDownloading { get; private set; }
        
        protected string currentSceneName = string.Empty;
        protected string previousSceneName = string.Empty;

        private gtApplication mainApplication;

        private gtBundleDef currentBundleDef = null;

        private gtBundleDef currentVideoDownload = null;

        private string[] cachedBundles;

        private WWW currentAssetDownload;

        private int currentAssetIndex;

        private Dictionary<string, string> links;

        private string nameBase = string.Empty;
        private string nameFull = string.Empty;
        private string versionName = string.Empty;

        private List<gtBundleDef> immediateLevelBundles = new List<gtBundleDef>();
        private List<gtBundleDef> backgroundLevelBundles = new List<gtBundleDef>();
        private List<gtBundleDef> immediateLevelVideos = new List<gtBundleDef>();
        private List<gtBundleDef> backgroundLevelVideos = new List<gtBundleDef>();

        private Dictionary<string, gtFlashSceneData> cachedSceneDatas = new Dictionary<string, gtFlashSceneData>();

        private bool CantConnectPopupActive;
        private bool DiskFullPopupActive;
        private bool UnsupportedDevicePopupActive;

        /// <summary>
        /// Tells us whether the game has started up at least once.
        /// </summary>
        private bool isFirstTimeStartup = false;
        /// <summary>
        /// Tells us if we can check focus. 
        /// </summary>
        private bool canCheckFocus = false;
        /// <summary>
        /// Tells us whether we have downloaded new assets from the server.
        /// </summary>
        private bool hasDownloaded = false;
        /// <summary>
        /// Tells us whether the player used web build to load.
        /// </summary>
        private bool loadedWebBuild;
        /// <summary>
        /// Tells us whether the app is in a checking sate. This is used to re-restart when an asset is downloaded.
        /// </summary>
        [System.NonSerialized]
        private bool isCheckingVersion;

        private bool hasImmediateLevelVideos = false;
        private bool hasBackgroundLevelVideos = false;
        /// <summary>
        /// Tells us how many web bundles are left to download.
        /// </summary>
        private int numDownloadingBundles;
        /// <summary>
        /// Tells us whether the network manager is getting a list of assets that need to be updated.
        /// </summary>
        private bool isJoiningAssetGroup;
        /// <summary>
        /// Indicates what the current version of the application is compared to the latest version that should be running.
        /// </summary>
        private gtGameVersionCheck.VersionStatus versionStatus;
        /// <summary>
        /// The current type of device being used. This serves as the second step into determining if assets are the correct size.
        /// </summary>
        private GfxDeviceRenderer currentRenderer;
        private gtEventHandler eventHandler;
        private gtTransitionObject fadeObject;

        /// <summary>
        /// List of components loaded by the game.
        /// </summary>
        private List<IGtComponent> componentList = null;
        /// <summary>
        /// List of components that are updated by the MonoBehaviour Update.
        /// </summary>
        private List<IGtComponent> updatableComponentList = null;
        /// <summary>
        /// Holds all the texture atlas's that are used in the game. This array is controlled by unity using the inspector
        /// </summary>
        [HideInInspector]
        public TextureAtlasInfo[] textureAtlases;
        /// <summary>
        /// Extra offset used for in-between device sizes.
        /// </summary>
        [HideInInspector]
        public float inBetweenExtraOffset;

        /// <summary>
        /// Extra offset used for devices that are too large.
        /// </summary>
        [HideInInspector]
        public float tooLargeExtraOffset;


        /// <summary>
        /// Used to tell the screen what type of scale fix we want to use.
        /// </summary>
        [HideInInspector]
        public gtScreen.ScaleFixTypes inBetweenScaleFix = gtScreen.ScaleFixTypes.ScaleDown2x;

        /// <summary>
        /// The maximum 2x reference size
        /// </summary>
        [HideInInspector]
        public Vector2 max2x = new Vector2(2048, 1536);
        /// <summary>
        /// The minimum 2x reference size
        /// </summary>
        [HideInInspector]
        public Vector2 min2x = new Vector2(2048, 1536);
        /// <summary>
        /// The maximum 1x reference size
        /// </summary>
        [HideInInspector]
        public Vector2 max1x = new Vector2(1024, 768);

        /// <summary>
        /// The minimum 1x reference size
        /// </summary>
        [HideInInspector]
        public Vector2 min1x = new Vector2(960, 640);

        [HideInInspector]
        public int maxCachedBl2Ds = 4;

        [HideInInspector]
        public List<string> playerValues = new List<string>(gtConst.HardcodedValues);

        [HideInInspector]
        public uint playerEnergyRefreshTime = 300;
        [HideInInspector]
        public uint dropClickTimeReduction = 5;
        [HideInInspector]
        public int energyRegenAmount = 1;
        [HideInInspector]
        public int playerInitialEnergyMax = 20;
        [HideInInspector]
        public int maxABGroups = 20;

        [HideInInspector]
        public gtComponent[] coreComponents = new gtComponent[0];
        public gtComponent[] gameComponents = new gtComponent[0];

        /// <summary>
        /// When we turn of website debugging this will be set to true and asset bundles will not load from the .bl2d file, but all of the other asset types will
        /// </summary>
        [HideInInspector]
        public bool ignoreAssetBundles;

        /// <summary>
        /// Disables or enables network.
        /// </summary>
        [HideInInspector]
        public bool disableNetwork;


        [HideInInspector]
        public bool DisableClientChecks;
        /// <summary>
        /// Logs the load times of levels.
        /// </summary>
        [HideInInspector]
        public bool logLoadTimes;

        /// <summary>
        /// Set to true to skip level lock checks.
        /// </summary>
        [HideInInspector]
        public bool disableLocks;
        /// <summary>
        /// FPS dispaly that we want to use for the game. This will be automatically disabled unless this is debug build.
        /// </summary>
        [HideInInspector]
        public gtFPSHUD fpsHUDPrefab;

        /// <summary>
        /// Reference to the links.csv file which stores different links that can change by game or social site.
        /// </summary>
        public TextAsset linksCSV;

        /// <summary>
        /// Reference to the *.bl2d files to keep open through the life of all scenes. These bl2d files are used in the gtFlashScene() GameObject type. 
        /// </summary>
        [HideInInspector]
        public TextAsset[] alwaysCachedBl2ds;

        private uint lastUpdateTime = 0;
        private bool syncingTimeWithServer = false;
        public event gtQuestDataManager.QuestEventCallback OnGameEvent = (QuestEventData a) =>
        {
            return;
        };

        /// <summary>
        /// PInvoke for the rendering type
        /// </summary>
        /// <returns>the render type from unity.</returns>
        [DllImport("AtlasWriter")]
        private static extern int GetRenderingDevice();

        /// <summary>
        /// Is checking server time because of time warp
        /// </summary>
        /// <returns>Returns whether or not the current update based on time warp is validated with the server.</returns>
        public bool SyncingTimeWithServer
        {
            get
            {
                // Players below level 7 are never reported as syncing, whatever the real flag
                // holds.
                bool result = syncingTimeWithServer;
                var player = GetGtComponent<gtPlayer>();
                // Game #3
                if (player != null && player.Data != null && player.Data.CurrentLevel < 7)
                {
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Game #3
        /// Used to keep track of time difference when game goes to sleep state and back
        /// </summary>
        public uint LastUpdateTime
        {
            set { lastUpdateTime = value; }
            get { return lastUpdateTime; }
        }
        /// <summary>
        /// Determines whether or not the save system on the server has been disabled caused by a kill switch
        /// </summary>
        public bool savingServerDisabled
        {
            get { return KillSwitchManager.IsKilled("saving"); }
        }

        /// <summary>
        /// Handler for sending and recieving events.
        /// </summary>
        public gtEventHandler EventHandler
        {
            get
            {
                if (eventHandler == null)
                {
                    eventHandler = new gtEventHandler();
                }
                return eventHandler;
            }
            protected set { eventHandler = value; }
        }

        /// <summary>
        /// Used to determine the device type of the current device the app is running on.
        /// </summary>
        /// <returns>The current renderer.</returns>
        public GfxDeviceRenderer CurrentRenderer
        {
            get
            {
                return currentRenderer;
            }
        }
        /// <summary>
        /// Used to get the list of scenes currently in the build settings.
        /// </summary>
        /// <returns></returns>
        static public gtLocationData[] GetScenesInBuild()
        {
            return Instance.GetGtComponent<gtSceneManager>().GetScenesInBuild();
        }

        public static gtLocationData GetLocationDataFromLocationId(string locationId)
        {
            return Instance.GetGtComponent<gtSceneManager>().GetLocationDataFromLocationId(locationId);
        }

        /// <summary>
        /// Gets the path of a bundle inside the APK's streaming assets.
        /// </summary>
        /// <param name="url">Url of the bundle.</param>
        /// <returns>Path to the bundle in the streaming assets, or null if the url is invalid.</returns>
        public static string GetStreamingAssetsBundlePath(string url)
        {
            // Example: "cdn/packs/ui.bundle" gives the APK streaming path plus "ui.bundle". Input
            // with no "/" returns null.
            if (string.IsNullOrEmpty(url) || !url.Contains("/"))
            {
                return null;
            }
            string apkPath = CustomAndroidUtils.StreamingAssetsAPKPath;
            string fileName = url.Substring(url.LastIndexOf("/") + 1);
            return apkPath + fileName;
        }

        public gtFPSHUD FpsHud
        {
            get { return fpsHUD; }
        }

        private gtFPSHUD fpsHUD;

        /// <summary>
        /// Method is used by the generic gtEventHandler class to register for events.
        /// </summary>
        /// <param name="type">Enum stating the type of </param>
        /// <param name="func"></param>
        /// <param name="userData"></param>
        public void AddCallback(Enum type, gtEventHandler.CallbackFunction func, object userData)
        {
            EventHandler.AddCallback(type, func, userData, true);
        }

        /// <summary>
        /// Method is used by the generic gtEventHandler class to register for events.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="method"></param>
        /// <param name="userData"></param>
        public void AddCallback(Enum type, System.Reflection.MethodInfo method, object userData)
        {
            EventHandler.AddCallback(type, method, userData);
        }

        /// <summary>
        /// Method is used by the generic gtEventHandler class to remove events by an enum type.
        /// </summary>
        /// <param name="type">Enum to remove the associated event listeners from.</param>
        public void RemoveCallbacks(Enum type)
        {
            EventHandler.RemoveCallbacks(type);
        }

        /// <summary>
        /// Method is used by the generic gtEventHandler class to remove events by an enum type, and function.
        /// </summary>
        /// <param name="type">Enum to remove the associated event listeners from.</param>
        /// <param name="func">Callback method to remove.</param>
        public void RemoveCallbacks(Enum type, gtEventHandler.CallbackFunction func)
        {
            EventHandler.RemoveCallbacks(type, func);
        }

        /// <summary>
        /// Method is used by the generic gtEventHandler class to rasie an event.
        /// </summary>
        /// <param name="pEvent">Event to raise.</param>
        public void Raise(gtEvent pEvent)
        {
            EventHandler.Raise(pEvent);
        }

        /// <summary>
        /// Check whether or not the player can afford a specific cost.
        /// </summary>
        /// <param name="costName">Name of the cost.</param>
        /// <param name="amount">Amount of the cost.</param>
        /// <returns>True - if the player can afford the cost; Otherwise, false.</returns>
        public virtual bool CheckCost(string costName, int amount)
        {
            // Only "energy" is checked. Any other cost name counts as affordable.
            if (String.Compare(costName, "energy") == 0)
            {
                return GetGtComponent<gtPlayer>().Data.Energy >= amount;
            }
            else
            {
                gtLogger.LogWarning("managers", "CheckCost function in gtGameManager has not been implemented.");
                return true;
            }
        }

        /// <summary>
        /// Spend the application Cost by name
        /// </summary>
        /// <param name="costName">Name of the cost to spend.</param>
        /// <param name="amount">Amount of the appCost</param>
        /// <returns>True - if the player can afford to spend the cost; Otherwise, false.</returns>
        public virtual bool SpendCost(string costName, int amount)
        {
            // Only "energy" is spent. Any other cost name reports success without spending
            // anything.
            if (String.Compare(costName, "energy") == 0)
            {
                return GetGtComponent<gtPlayer>().Data.SpendEnergy(amount);
            }
            else
            {
                gtLogger.LogWarning("managers", "SpendCost function in gtGameManager has not been implemented.");
                return true;
            }
        }

        /// <summary>
        /// This method is called whenever the manager has been destroyed. This method is called regardless of it being destroyed by the game (ie: during a restart) or by the user closing the app.
        /// </summary>
        protected virtual void OnManagerDestroy()
        {

        }

        /// <summary>
        /// Method is called by the loading screen to get the status of the game manager loading.
        /// <returns>String designating the current status of the game manager loading.</returns>
        /// </summary>
        virtual public string GetLoadingMessage()
        {
            return loadingStatusText;
        }

        /// <summary>
        /// Called by gtGameManager when the app has been resumed after a long time, ie. device was standby
        /// <returns></returns>
        /// </summary>
        virtual public void DEBUG_TimeSkipped()
        {

        }





        /// <summary>
        /// Marks the game for saving.
        /// </summary>
        /// <param name="forceNextUpdate">True - if the save should be forced on the next update; Otherwise, false.</param>
        virtual public void MarkForSave(bool forceNextUpdate = false)
        {
            GetGtComponent<gtSaveGameManager>().TriggerSave(true, false, false);
        }

        /// <summary>
        /// Method used for loading the last scene location that was saved as the save point.
        /// </summary>
        /// <returns></returns>
        virtual public bool LoadLastSaveLocation()
        {
            return !IsLoading;
        }

        /// <summary>
        /// Method used for loading the scene before the current one
        /// </summary>
        /// <returns></returns>
        virtual public bool LoadPreviousLocation()
        {
            return !IsLoading;
        }

        public static gtGameManager Instance
        {
            get
            {
                return managerInstance;
            }
        }
        public static void CreateGameManager()
        {
            if (gtGameManager.Instance == null)
            {
                gtGameManager instance = FindObjectOfType(typeof(gtGameManager)) as gtGameManager;
                if (instance == null)
                {
                    gtLogger.LogWarning("managers", "No game manager in current scene!");
                    return;
                }
                instance.Awake();
            }
        }
        /// <summary>
        /// Used to set up the A/B Variance configs for the game.
        /// </summary>
        public void SetAbGroup()
        {
            if (!PlayerPrefs.HasKey("ab_group"))
            {
                //Generate random number, value between 1 and 20.
                int value = UnityEngine.Random.Range(1, 21);
                if (value < 1 || value > 20)
                {
                    value = 20;
                }
                PlayerPrefs.SetInt("ab_group", value);
                gtLogger.Log("ABgroup", "ab_group set to " + value + ".");
            }
        }

        /// <summary>
        /// Forwards a game event to the game event listeners.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="eventParams">Params related to the event handler.</param>
        public virtual void HandledGameEvent(string eventName, List<object> eventParams)
        {
            QuestEventData pEvent = new QuestEventData();
            pEvent.eventType = eventName;
            for (int i = 0; i < eventParams.Count; i++)
                pEvent.eventParams.Add(System.Convert.ToString(eventParams[i]));
            OnGameEvent(pEvent);
        }

        /// <summary>
        /// Called when the object is being loaded.
        /// </summary>
        public void Awake()
        {
            UnityEngine.Profiler.maxNumberOfSamplesPerFrame = -1; // For good measure, fix client errors on some devices.

            // Make it so that there can only be one GameManager in the game at a time.
            if (!CreateSingleton() && Instance.gameObject != gameObject)
            {
                DestroyImmediate(gameObject);
                return;
            }

            // Log initializer stuff.
            Logger.SetAsSingleton();

            // Startup runs only once per life of the manager. RestartGameEvent clears the flag to
            // run it again.
            if (isFirstTimeStartup)
                return;
            // The load sequence is defined before OnAwake, so subclass overrides can insert steps
            // relative to the base steps.
            DefineLoadSequence();
            if (gtApplication.IsDebugBuild() && Application.isPlaying)
            {
                SetupDebugCommands();
            }

            gtScriptableObject<gtLocalizationManager>.Create();
            gtScriptableObject<gtStringManager>.Create();
            // Release builds force every debug switch to its production value, whatever the
            // inspector holds.
            if (!gtApplication.IsDebugBuild())
            {
                savingDisabled = false;
                savingProductionMode = true;
                disableAudio = false;
                skipFocusLoss = false;
                ignoreAssetBundles = false;
                force2xInEditor = false;
                disableNetwork = false;
                logLoadTimes = false;
                DisableClientChecks = true;
            }
            else if (Application.isPlaying)
            {
                gtLogger.Log("debug", "Saving Disabled: <b>{0}</b>", savingDisabled);
                gtLogger.Log("debug", "Production Mode Saving: <b>{0}</b>", savingProductionMode);
                gtLogger.Log("debug", "Disable Network: <b>{0}</b>", disableNetwork);
            }
            isFirstTimeStartup = true;
            // Get the current graphical device type.
            currentRenderer = (GfxDeviceRenderer)GetRenderingDevice();

            gtApplication.SetApplication(out mainApplication);

            gtHelpers.Random_Seed();
            gtDevice.CreateDeviceID();

            if (Application.isPlaying)
            {
                gtTimer.Create();
                gtTweener.Create();
                androidStoreLink = CustomAndroidUtils.AndroidStoreLink;
                CreateCoreComponents(); // Starts the components flow.

            }

            gtAtlasManager.Initialize(textureAtlases);

            // This has to be after the load sequence is defined.
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// Called when the object is initialized.
        /// </summary>
        public void Start()
        {
            OnStart();
            CustomAndroidUtils.Init();
        }

        /// <summary>
        /// Called every frame.
        /// </summary>
        public void Update()
        {
            // Restores the singleton if it was lost, for example after the editor reloads scripts.
            if (managerInstance == null)
            {
                Awake();
            }
            if (!Application.isPlaying)
            {
                return;
            }

            // Update Tweens and Timers, then Pass to Child Components
            gtTimer.Update();
            gtTweener.Update();

            //Check for clock manipulation
            if (CheckForClockManipulation()) Restart();

            if (IsLoading)
                DoLoading();
            OnUpdate(isGameManagerLoading);
            if (CustomAndroidUtils.Instance != null)
                CustomAndroidUtils.Instance.HandleUpdates();
        }

        /// <summary>
        /// Called whenever this script is going to be deleted.
        /// </summary>
        public void OnDestroy()
        {
            // Only the active singleton cleans up. A duplicate destroyed in Awake leaves the
            // shared atlases and bundles alone.
            if (!managerInstance || managerInstance != this)
            {
                return;
            }

            OnManagerDestroy();

            gtAtlasManager.Cleanup();
            gtAssetBundleManager.UnloadAll();
        }

        /// <summary>
        /// Call when the app quits.
        /// </summary>
        public void OnApplicationQuit()
        {
            OnAppExit();
        }

        /// <summary>
        /// Calls when the app gains or loses focus.
        /// </summary>
        /// <param name="gainFocus">True - if the app gained focus; Otherwise the app lost focus.</param>
        public void OnApplicationFocus(bool gainFocus)
        {
            //Android resume events
            if (CustomAndroidUtils.Instance != null && gainFocus)
                CustomAndroidUtils.Instance.OnResume();

            // The very first focus callback is only used to arm this handler. A focus event at
            // launch therefore does not trigger saves, soft-update checks or the clock handling.
            if (!canCheckFocus)
            {
                canCheckFocus = true;
                return;
            }
            // While an in-app purchase window is open, focus changes are ignored entirely,
            // including the save on focus loss.
            bool isIAPInPurchaseMode = false;
            gtIAP<IAPProduct> iapManager = GetGtComponent<gtIAP<IAPProduct>>();
            if (iapManager != null)
            {
                isIAPInPurchaseMode = iapManager.IsInIAPPurchaseMode;
            }

            // This check is used when the app is in the middle of an in app purchase transaction window
            // to stop the app from calling OnApplicationFocus - there was an instance where we kept getting a code 1 dupplicate error caused by this
            if (isIAPInPurchaseMode)
                return;
            if (gainFocus)
            {
                gtLogger.Log("managers", "Application GAINED focus");
                OnGainFocus();
                // The clock and save handling here only applies once the player has at least two
                // sessions.
                if (GameManager.Instance.Sessions >= 2)
                {
                    if (KillSwitchManager.IsKilled("clock_cheating"))
                    {
                        gtLogger.Log("Gain Focus - Clock cheating is currently enabled");
                    }
                    else
                    {
                        // Clearing the baseline makes the next clock check start over. The time
                        // spent in the background is then not counted as tampering. Saving stays
                        // off until OnServerTimeSyncComplete turns it back on.
                        lastUpdateTime = 0;
                        GetGtComponent<gtSaveGameManager>().ToggleSaving(false);
                    }
                }
                // A soft-update check on resume happens only after loading is done and while the
                // can't-connect popup is closed. During loading, the load sequence runs the check
                // itself.
                if (!CantConnectPopupActive && !isGameManagerLoading)
                {
                    assetUpdaterState = AssetUpdaterState.CheckNeeded;
                    CheckForSoftUpdates();
                }
                // With no update check sent, no reply will complete the pending time sync, so it
                // completes now.
                if (syncingTimeWithServer && assetUpdaterState != AssetUpdaterState.Checking)
                {
                    OnServerTimeSyncComplete();
                }

                CrossoverManager crossOverManager = GetGtComponent<CrossoverManager>();
                if (crossOverManager != null)
                {
                    crossOverManager.GetAllVars();
                }

                var analyticsManager = GameManager.Instance.GetGtComponent<AnalyticsManager>();
                if (analyticsManager != null) analyticsManager.RegisterCIDSIdentity();
            }
            else
            {
                gtLogger.Log("managers", "Application LOST focus");
                gtCrittercism.LeaveBreadcrumb("OnPause()");
                OnLoseFocus();
                if (KillSwitchManager.IsKilled("clock_cheating"))
                {
                    gtLogger.Log("Lose Focus - Clock cheating is currently enabled");
                    syncingTimeWithServer = false;
                }
                else if (GameManager.Instance.Sessions >= 2)
                {
                    /* Lose focus happens right starting up on iOS!!!!  MUST HAVE CHECK */
                    syncingTimeWithServer = true;
                }
            }

        }

        /// <summary>
        /// Creates a FlashSceneData object if it doesn't exist in the list and returns it.
        /// </summary>
        /// <param name="bl2dFile">Reference to the bl2dFile that is associater with this object.</param>
        /// <returns>Object of type gtFlashSceneData which is bassically a bl2d file. This is the main object the Flash scene uses to know how to render on the device</returns>
        public gtFlashSceneData LoadFlashSceneData(TextAsset bl2dFile)
        {
            gtFlashSceneData data = null;
            // If we are in the editor and not playing the game, just read the bytes directly.
            if (Application.isPlaying)
            {
                // A bl2d from a downloaded bundle with the same name replaces the one passed in.
                // Entries are keyed by that name.
                var bundleFile = gtAssetBundleManager.LoadFile<TextAsset>(new AssetPath(string.Empty, bl2dFile.name, string.Empty));
                if (bundleFile) bl2dFile = bundleFile;
                if (cachedSceneDatas.ContainsKey(bl2dFile.name))
                {
                    data = cachedSceneDatas[bl2dFile.name];
                    data.UpdateLastLoadedTime();
                }
                else
                {
                    data = new gtFlashSceneData(bl2dFile);
                    cachedSceneDatas.Add(bl2dFile.name, data);

                    // Cache size limit: maxCachedBl2Ds plus the always-cached files. Example: 4
                    // plus 2 allows 6 entries, so adding a 7th evicts the entry with the oldest
                    // LastLoadedTime that is not always loaded.
                    if (cachedSceneDatas.Count > maxCachedBl2Ds + alwaysCachedBl2ds.Length)
                    {
                        string keyToRemove = string.Empty;
                        gtFlashSceneData cachedSceneData = null;
                        foreach (var kvp in cachedSceneDatas)
                        {
                            if (IsFlashSceneDataAlwaysLoaded(kvp.Key))
                            {
                                continue;
                            }

                            if (cachedSceneData == null || kvp.Value.LastLoadedTime < cachedSceneData.LastLoadedTime)
                            {
                                keyToRemove = kvp.Key;
                                cachedSceneData = kvp.Value;
                            }
                        }

                        if (cachedSceneData != null && !string.IsNullOrEmpty(keyToRemove))
                        {
                            cachedSceneDatas.Remove(keyToRemove);
                        }
                    }
                }
            }
            else
            {
                // Outside play mode, nothing is cached. Each call parses the file again.
                data = new gtFlashSceneData(bl2dFile);
            }

            return data;
        }

        public bool IsFlashSceneDataAlwaysLoaded(string bl2dName)
        {
            foreach (TextAsset a in alwaysCachedBl2ds)
            {
                if (a.name == bl2dName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the app store to the App Store/Play store page for this game
        /// </summary>
        public void OpenAppStorePage()
        {
            if (AIAP_Wrapper.Instance != null)
            {
                AIAP_Wrapper.Instance.LaunchRateGame();
            }
        }
        /// <summary>
        /// Restarts the game.
        /// </summary>
        /// <param name="destroyObject">Tells us whether or not to destroy this object.</param>
        public void Restart(bool destroyObject = false)
        {
            gtCrittercism.LeaveBreadcrumb("Game Restart");
            // Used so world doesn't move.
            FadeToBlack();
        }

        /// <summary>
        /// Called when the game receives the event that restarts it.
        /// </summary>
        private void RestartGameEvent(gtEvent evnt)
        {
            string scene = string.Empty;
            gtSceneManager sceneManager = Instance.GetGtComponent<gtSceneManager>();
            gtAssetBundleManager.UnloadAll();
            // Store all the values we need.
            StartLoading();
            currentSceneName = string.Empty;
            // Retrieve the current scene so we can restart that scene.
            if (sceneManager != null)
            {
                scene = sceneManager.GetLoadScene();
            }
            else
            {
                gtLogger.LogError("debug", "Scene Manager was null, we will keep trucking for now!");
            }

            if (updatableComponentList != null)
            {
                updatableComponentList.Clear();
            }
            else
            {
                gtLogger.LogError("debug", "updatableComponetList was null, but lets keep trucking!");
            }

            // Remove all the components from the game and clear the componet list.
            // Loop backwards because removing a component will cause a removal to the list.
            if (componentList != null && componentList.Count > 0)
            {
                // Backwards, because destroying a component raises its Destroyed event.
                // OnComponentDestroyed then removes it from this same list.
                for (int i = componentList.Count - 1; i >= 0; i -= 1)
                {
                    if (componentList[i] != null)
                    {
                        componentList[i].DestroyComponent();
                    }
                }
                componentList.Clear();
            }



            // Cleared so the Awake call below runs the full startup again instead of returning
            // early.
            isFirstTimeStartup = false;

            gtScriptableObject<gtStringManager>.Destroy();
            gtAtlasManager.Cleanup();

            // Restart the game.
            Awake();
            isGameManagerLoading = true;

            // Re-load the scene.
            // The game MUST have the loadScene paramater set in order to properly restart the game.
            if (!string.IsNullOrEmpty(scene))
            {
                Application.LoadLevel(scene);
            }
            else
            {
                // Something has gone VERY wrong if we get into this loop, this is a backup plan and in case devs need to set the scene or we break a game.
                gtLogger.LogError("debug", "The loadscenename was null! This is super fucking bad, lets try loading the load scene.");
                Application.LoadLevel("Loading");
            }
        }

        private bool CheckForClockManipulation()
        {
            // Runs only when the "bring_old_time_back" kill switch is on and "clock_cheating" is
            // off, and never while loading or in debug builds. It compares wall-clock seconds
            // between two calls. Because Update calls it every frame, the normal gap is well under
            // a second, so a large gap means the clock jumped or frames stopped.
            if (KillSwitchManager.IsKilled("bring_old_time_back") && !KillSwitchManager.IsKilled("clock_cheating") && !IsLoading && !gtApplication.IsDebugBuild())
            {
                //Get timestamp now
                uint now = gtTime.SecondsSince1970(false);

                // A value of 0 means "no baseline yet". The first call after startup, or after a
                // focus gain resets it, only records the time and never reports tampering.
                if (lastUpdateTime == 0)
                {
                    //First timestamp
                    lastUpdateTime = now;
                }
                else
                {
                    // Both values are cast to int before subtracting, so a clock moved backwards
                    // gives a positive difference just like one moved forwards. Example: last
                    // 1000, now 1095 gives a diff of 95. That is at least the default threshold of
                    // 90, so the method returns true.
                    int diff = Mathf.Abs((int)now - (int)lastUpdateTime);

                    // The baseline is updated before the threshold test, so one detected jump
                    // triggers only one restart. It does not repeat on every later frame.
                    lastUpdateTime = now;

                    // The threshold comes from the remote constant "clock_manipulation_diff" and
                    // falls back to 90 seconds.
                    if (diff >= GetGtComponent<gtNetworkManager>().RemoteConstantManager.Get<int>("clock_manipulation_diff", 90))
                    {
                        //CRITICAL SECURITY CHECK
                        gtLogger.LogWarning("time", string.Format("Clock Manipulation detected (diff: {0}) - forcing game restart", diff));

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Game has finished syncing its time with server
        /// Carry on from there
        /// </summary>
        public void OnServerTimeSyncComplete()
        {
            if (!IsLoading)
            {
                gtLogger.Log("time", "Server Time Sync Complete - not in loading screen");
                // Saving is turned back on only when the clock check passes and the scene is fully
                // in (not transitioning). If the check fails while in a scene, the game restarts
                // instead. During a transition neither happens.
                if (!CheckForClockManipulation() && (gtSceneManager.Instance.TransitionStage == gtSceneManager.TransitionType.InScene))
                {
                    //All good to go on with saving
                    if (Application.loadedLevelName != "PlayerSelect")
                    {
                        gtLogger.Log("gtGameManager", "Server Time Sync Complete");

                        GetGtComponent<gtSaveGameManager>().ToggleSaving(true);
                    }
                }
                else if (gtSceneManager.Instance.TransitionStage == gtSceneManager.TransitionType.InScene)
                {
                    Restart();
                }

            }
            else
            {
                gtLogger.Log("time", "Server Time Sync Complete - STILL in loading screen");
            }

            // Cleared on every path, including while loading, so the sync flag never stays set
            // after a reply.
            syncingTimeWithServer = false;
        }

        public void WipeSave()
        {
            gtLogger.LogWarning("managers", "Erasing all save data.");
            if (!GetGtComponent<gtSaveGameManager>().WipeSaveData(string.Empty))
            {
                gtLogger.LogWarning("managers", "failed to wipe save, can't while saving.");
            }
        }

        /// <summary>
        /// Method is called when the scene needs to start being loaded.
        /// </summary>
        public void StartLoading()
        {
            loadSequenceIndex = 0;

            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            isGameManagerLoading = true;
            checkingForWebBuilds = false;
            checkingVersion = false;
            loadingAssetBundle = false;
            loadingAPKBundle = false;
            loadingStatusText = "Loading...";
        }

        /// <summary>
        /// Method is called after the scene has finished loading.
        /// </summary>
        public void FinishLoading()
        {
            isGameManagerLoading = false;
        }

        /// <summary>
        /// Method is called when a component needs to be added to the updater list.
        /// </summary>
        /// <param name="component">Component to add to the updater list.</param>
        public void AddUpdatableGtComponent(IGtComponent component)
        {
            updatableComponentList.Add(component);
            AddGtComponent(component);
        }

        public T GetGtComponent<T>() where T : IGtComponent
        {
            if (componentList != null)
            {
                for (int i = 0; i < componentList.Count; i++)
                {
                    if (componentList[i] is T)
                    {
                        return (T)componentList[i];
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Called before the scene changes.
        /// </summary>
        /// <param name="sceneData">Data of the scene being loaded.</param>
        public virtual void PreSceneChange(gtLocationData sceneData)
        {
            if (logLoadTimes)
            {
                sceneChangeStartTime = Time.realtimeSinceStartup;
                sceneChangeStartFrame = Time.frameCount;
            }
            for (int i = 0; i < componentList.Count; i++)
            {
                componentList[i].OnPreSceneChange(sceneData);
            }
        }

        /// <summary>
        /// Called after the scene has changed.
        /// </summary>
        /// <param name="sceneData">Data of the scene that was loaded.</param>
        public virtual void PostSceneChange(gtLocationData sceneData)
        {
            if (CheckForClockManipulation())
            {
                gtLogger.Log("PostSceneChange - clock manipulation detected! Killing it");
                Restart();
                return;
            }
            for (int i = 0; i < componentList.Count; i++)
            {
                componentList[i].OnPostSceneChange(sceneData);
            }
            if (logLoadTimes)
            {
                gtLogger.Log("debug", "Loaded scene: " + sceneData.UserFacingSceneName + " in " + (Time.realtimeSinceStartup - sceneChangeStartTime) + " seconds");
                sceneChangeStartTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Called before the scene fades in.
        /// </summary>
        /// <param name="sceneData">Data of the scene fading in.</param>
        public virtual void PreFadeIn(gtLocationData sceneData)
        {
            for (int i = 0; i < componentList.Count; i++)
            {
                componentList[i].OnPreFadeIn(sceneData);
            }
        }

        /// <summary>
        /// Called after the scene has faded in.
        /// </summary>
        /// <param name="sceneData">Data of the scene that faded in.</param>
        public virtual void PostFadeIn(gtLocationData sceneData)
        {
            gtCrittercism.LeaveBreadcrumb("Finished Fade");
            for (int i = 0; i < componentList.Count; i++)
            {
                componentList[i].OnPostFadeIn(sceneData);
            }
        }

        /// <summary>
        /// Logs the result of the version check.
        /// </summary>
        /// <param name="currentVersion">Current version of the game stored on the server.</param>
        /// <param name="status">Status of the current version according to the app.</param>
        public void PrintVersionCheck(string currentVersion, gtGameVersionCheck.VersionStatus status)
        {
            string buildVersion = gtApplication.GetAppVersion();
            switch (status)
            {
                case gtGameVersionCheck.VersionStatus.NotFound:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Not Found! Proceeding...", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.Unsupported:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Unsupported!", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.OutOfDate:
                    gtLogger.LogWarning("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Out of Date!", buildVersion, currentVersion);
                    break;
                case gtGameVersionCheck.VersionStatus.UpToDate:
                    gtLogger.LogSuccess("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Up to Date!", buildVersion, currentVersion);
                    break;
                default:
                    gtLogger.LogError("debug", "VERSION INFO - BUILD VERSION: {0} - LIVE VERSION: {1} STATUS: Unknown Code!", buildVersion, currentVersion);
                    break;
            }
        }

        private void HandleDiskFullPopupClicked(string buttonTitle)
        {
            Prime31.EtceteraManager.alertButtonClickedEvent -= HandleDiskFullPopupClicked;
            DiskFullPopupActive = false;
        }

        /// <summary>
        /// Prepares the texts of the popup shown when the device storage is full.
        /// </summary>
        public void DisplayDiskFullPopup()
        {
            if (DiskFullPopupActive)
            {
                return;
            }
            string[] buttons = { "OK" };
            string title = "UH OH!";
            string body = "There is not enough free storage space on your device! You may wish to view your device usage settings for ways to increase the available storage.";
            gtNetworkManager networkManager = GameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (networkManager != null)
            {
                gtRemoteConstantsManager remoteConstants = networkManager.RemoteConstantManager;
                if (remoteConstants != null)
                {
                    buttons[0] = remoteConstants.Get<string>("disk_full_button_text", buttons[0]);
                    title = remoteConstants.Get<string>("disk_full_title_text", title);
                    body = remoteConstants.Get<string>("disk_full_body_text", body);
                }
            }
        }

        protected bool CreateSingleton()
        {
            // The manager instance is not null and this is not the first time startup.
            if (managerInstance != null && managerInstance != this)
            {
                // At runtime the instance should not be different.
                if (Application.isPlaying)
                {
                    return false;
                }
                else
                {
                    // We are going to destroy the base manager and use the saved manager. This is specifically for edit time when a new base is created.
                    if (managerInstance.GetType() == typeof(gtGameManager) && GetType() != typeof(gtGameManager))
                    {
                        DestroyImmediate(managerInstance.gameObject);
                    }
                }
            }

            // Keep this alive through the lifetime of the game.
            if (Application.isPlaying)
            {
                // Keeps the manager across scene loads, which is why Restart reloads scenes
                // without creating a new one.
                DontDestroyOnLoad(this);
            }

            managerInstance = this;
            return true;
        }

        #region Game Manager Events

        /// <summary>
        /// Controlled by the gtGameManager. Adds the specified method to the load sequence after another method.
        /// </summary>
        /// <remarks>
        /// This should be used whenever you need to insert some methods that have to run before the LoadSequence.LoadComplete method above.
        /// </remarks>
        /// <param name="prevMethod">Step to add the method after.</param>
        /// <param name="method">Step to add.</param>
        protected void AddToLoadSequenceAfter(LoadSequenceStep prevMethod, LoadSequenceStep method)
        {
            AddToLoadSequence(method, prevMethod, true);
        }

        /// <summary>
        /// Adds the specified method to the load sequence before another method.
        /// </summary>
        /// <remarks>
        /// This should be used whenever you need to insert some methods that have to run before a specific method defined in the LoadSequence.
        /// </remarks>
        /// <param name="beforeMethod">Step to add the method before.</param>
        /// <param name="method">Step to add.</param>
        protected void AddToLoadSequenceBefore(LoadSequenceStep beforeMethod, LoadSequenceStep method)
        {
            AddToLoadSequence(method, beforeMethod, false);
        }

        /// <summary>
        /// Defines the order that the game loads.
        /// </summary>
        protected delegate void LoadSequenceStep();

        /// <summary>
        /// Controlled by the gtGameManager. Adds the specified method at the end of the load sequence.
        /// </summary>
        /// <param name="method">Method to add to the load sequence.</param>
        protected void AddToLoadSequence(LoadSequenceStep method)
        {
            loadSequence.Add(method);
        }

        protected static Predicate<LoadSequenceStep> CompareLoadSequenceStep(LoadSequenceStep step)
        {
            return (LoadSequenceStep compare) =>
            {
                return step == compare;
            };
        }

        /// <summary>
        /// Gets the index of a method from the load sequence. Returns -1 if the method has not been found.
        /// </summary>
        /// <param name="method">Step to find.</param>
        /// <returns>Index of the specified step. -1 if the step doesn't exist.</returns>
        protected int GetLoadSequenceIndex(LoadSequenceStep method)
        {
            // FindLastIndex means a step listed more than once, such as SignalAppLaunched, is
            // matched at its last occurrence. Inserting before or after it therefore lands next to
            // the third copy, not the first.
            return loadSequence.FindLastIndex(CompareLoadSequenceStep(method));
        }

        /// <summary>
        /// Defines the steps of the load sequence in the order they are run.
        /// </summary>
        protected virtual void DefineLoadSequence()
        {
            // Step order matters. Each step relies on the ones before it, for example
            // LoadGameComponents and LoadInitComponents need the save data loaded.
            // SignalAppLaunched is listed three times on purpose: each call moves the "log_start"
            // pref one stage further (0 to 1, 1 to 2, 2 to 3), so a fresh install logs the before,
            // after and downloaded launch events in a single run.
            loadSequence.Clear();
            AddToLoadSequence(LoadStart);
            AddToLoadSequence(JoinDefaultAssetGroup);
            AddToLoadSequence(SignalAppLaunched);
            AddToLoadSequence(CheckForSoftUpdates);
            AddToLoadSequence(CheckDeviceSupport);
            AddToLoadSequence(CheckVersion);
            AddToLoadSequence(DownloadSoftUpdateBundles);
            AddToLoadSequence(DownloadSoftUpdateVideos);
            AddToLoadSequence(LoadCachedLevelBundles);
            AddToLoadSequence(CheckForWebBuild);
            AddToLoadSequence(SignalAppLaunched);
            AddToLoadSequence(LoadSaveData);
            AddToLoadSequence(LoadGameComponents);
            AddToLoadSequence(LoadInitComponents);
            AddToLoadSequence(DownloadLevelBundles);
            AddToLoadSequence(DownloadLevelVideos);
            AddToLoadSequence(SignalAppLaunched);
            AddToLoadSequence(CheckForGameManagerUpdate);
            AddToLoadSequence(LoadCachedFlashScenes);
            AddToLoadSequence(LoadComplete);
        }

        /// <summary>
        /// Runs the current step of the load sequence.
        /// </summary>
        protected virtual void DoLoading()
        {
            // Runs one step per frame. A step moves the sequence on only by incrementing
            // loadSequenceIndex itself, so a step that returns without incrementing runs again
            // next frame. Waiting on a callback, a download or a popup works that way. An index
            // outside the list does nothing, so once the last step advances, no step runs until
            // StartLoading resets the index to 0.
            if (loadSequenceIndex >= 0 && loadSequenceIndex < loadSequence.Count)
            {
                loadSequence[loadSequenceIndex]();
            }
        }

        /// <summary>
        /// Handles version checking.
        /// </summary>
        protected virtual void CheckDeviceSupport()
        {
            gtCrittercism.LeaveBreadcrumb("LoadSequence - CheckDeviceSupport");
            // Loading waits here while the unsupported-device popup is open.
            if (UnsupportedDevicePopupActive)
                return;

            loadSequenceIndex++;
        }

        /// <summary>
        /// Starts the load of a scene.
        /// </summary>
        protected virtual void LoadStart()
        {
            loadSequenceIndex++;
            gtCrittercism.BeginTransaction(loadSequenceCrittersicmFunnel);
            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            gtHelpers.Random_Seed();
            SetAbGroup();
            gtCrittercism.LeaveBreadcrumb("Start Loading");
        }

        /// <summary>
        /// Handles version checking.
        /// </summary>
        protected virtual void CheckVersion()
        {
            gtCrittercism.LeaveBreadcrumb("LoadSequence - CheckVersion");
            // Only one version check is in flight at a time. Any result other than NotFound or
            // UpToDate leaves the index unchanged, so the check is sent again on a later frame.
            if (isCheckingVersion)
                return;

            gtGameVersionCheck gvCheck = new gtGameVersionCheck();
            gvCheck.Check(gtApplication.GetAppVersion(), OnVersionCheckCompleted);
            isCheckingVersion = true;
        }

        /// <summary>
        /// Version check has finished.
        /// </summary>
        /// <param name="currentVersion">Current version of the game stored on the server.</param>
        /// <param name="status">Status of the current version according to the app.</param>
        protected void OnVersionCheckCompleted(string currentVersion, gtGameVersionCheck.VersionStatus status)
        {
            versionStatus = status;

            PrintVersionCheck(currentVersion, status);

            switch (status)
            {
                case gtGameVersionCheck.VersionStatus.NotFound:
                case gtGameVersionCheck.VersionStatus.UpToDate:
                    loadSequenceIndex++;
                    break;
                default:
                    gtCrittercism.LeaveBreadcrumb("LoadSequence - Failed Version Check!");
                    gtCrittercism.FailTransaction(loadSequenceCrittersicmFunnel);
                    break;
            }
            isCheckingVersion = false;
        }
        /// <summary>
        /// Joins the default set of asset bundles.
        /// </summary>
        protected void JoinDefaultAssetGroup()
        {
            loadSequenceIndex++;
        }

        protected void SignalAppLaunched()
        {
            var analyticsManager = Instance.GetGtComponent<AnalyticsManager>();
            var player = Instance.GetGtComponent<Player>();
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - SingnalAppLaunched");
            if (analyticsManager != null && player != null)
            {
                analyticsManager.InitAnalytics();
                // "log_start" runs 0 to 3 across the three calls to this step. The first call on a
                // new install also creates the player id. Once the value reaches 3, no more launch
                // events are logged.
                if (PlayerPrefs.GetInt("log_start") < 1)
                {
                    player.GeneratePlayerId();
                    PlayerPrefs.SetInt("log_start", 1);
                    analyticsManager.LogEvent("launched_app", "APP", "START", "asset_before", 0, 0, null);
                }
                else if (PlayerPrefs.GetInt("log_start") == 1)
                {
                    PlayerPrefs.SetInt("log_start", 2);
                    analyticsManager.LogEvent("launched_app", "APP", "START", "asset_after", 0, 0, null);
                }
                else if (PlayerPrefs.GetInt("log_start") == 2)
                {
                    PlayerPrefs.SetInt("log_start", 3);
                    analyticsManager.LogEvent("launched_app", "APP", "START", "asset_downloaded", 0, 0, null);
                }
                PlayerPrefs.Save();
            }
            else
                gtLogger.LogError("loading", "AnalManager was null! This is bad.");

            loadSequenceIndex++;
        }

        /// <summary>
        /// Method is called when joining the assent group has been completed.
        /// </summary>
        /// <param name="success">Tells us whether the method was successful.</param>
        protected void OnJoinDefaultAssetGroupComplete(bool success)
        {
            gtLogger.LogSuccess("Default asset group joined!");

            if (!success)
            {
                gtLogger.LogError("Failed at joining default asset group!");
            }

            isJoiningAssetGroup = false;

            loadSequenceIndex++;
        }

        /// <summary>
        /// Loads all the initializer needs to run after all components are loaded. This step is only necessary when the component depends on other components being loaded.
        /// </summary>
        protected virtual void LoadInitComponents()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadInitComponets");

            // This runs after every component exists. Components use OnPostLoadInit to reach each
            // other.
            for (int i = 0; i < componentList.Count; ++i)
            {
                if (componentList[i] != null)
                {
                    componentList[i].OnPostLoadInit();
                }
                else
                {
                    gtLogger.LogError("managers", "A componet at {0} was null in the componetList!", i);
                }
            }

            OnPostLoadInit();

            loadSequenceIndex++;
        }

        protected virtual void OnPostLoadInit()
        {
        }

        /// <summary>
        /// Method is called right before the scene has officially loaded.
        /// </summary>
        protected virtual void LoadComplete()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadComplete");

            gtSingleton<gtChatDataManager>.Instance.Init();

            // Set the default scene if it doesn't already have been set.
            if (string.IsNullOrEmpty(defaultSceneName))
            {
                defaultSceneName = gtGameManager.Instance.GetGtComponent<gtSceneManager>().GetDefaultScene().UniqueId;
            }
            InitLinkData();
            // Finish the load.
            FinishLoading();
            CrittercismIOS.EndTransaction(loadSequenceCrittersicmFunnel);
            gtCrittercism.LeaveBreadcrumb("Finish Loading");
        }

        public void CheckSoftUpdates()
        {
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            CheckForSoftUpdates();
        }

        /// <summary>
        /// Checks and queries if there are any soft updates on the server.
        /// </summary>
        protected virtual void CheckForSoftUpdates()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForSoftUpdates");
            // Without a network manager, or with the network disabled, the step is skipped. The
            // asset updater state is left as it was.
            if (!gtNetworkManager.Exists() || Instance.disableNetwork)
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForSoftUpdates FAILED 1");
                loadSequenceIndex++;
                return;
            }

            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_connect_text"];

            // State machine across frames: CheckNeeded sends the request and moves to Checking.
            // OnUpdateCheck then sets CheckSucceeded or CheckFailed. CheckSucceeded becomes
            // Complete on the next frame, and Complete advances the load sequence the frame after
            // that. CheckFailed waits here until HandleCantConnectClick sets CheckNeeded again.
            switch (assetUpdaterState)
            {
                case AssetUpdaterState.CheckNeeded:
                    if (gtNetworkManager.Instance.CheckForUpdates(OnUpdateCheck))
                    {
                        syncingTimeWithServer = true;
                        assetUpdaterState = AssetUpdaterState.Checking;
                    }
                    else
                    {
                        CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForSoftUpdates FAILED 2");
                        gtLogger.LogWarning("managers", "Couldn't connect to server...");
                    }
                    break;
                case AssetUpdaterState.CheckSucceeded:
                    assetUpdaterState = AssetUpdaterState.Complete;
                    break;
                case AssetUpdaterState.Complete:
                    loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
                    loadSequenceIndex++;
                    break;
                case AssetUpdaterState.Checking:
                    break;
                case AssetUpdaterState.CheckFailed:
                    CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForSoftUpdates FAILED 3");
                    break;
                case AssetUpdaterState.None:
                default:
                    loadSequenceIndex++;
                    break;
            }
        }

        /// <summary>
        /// Handles downloading any in-line asset bundles that require updating.
        /// </summary>
        /// <remarks>
        /// This method should be overriden in the subclass if you want to implement anything less strict than forcing the downloads.
        /// </remarks>
        protected virtual void DownloadSoftUpdateBundles()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadSoftUpdateBundles");
            if (!gtNetworkManager.Exists() || gtApplication.IsDebugBuild() && ignoreAssetBundles)
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadSoftUpdateBundles - FALIED!");
                loadSequenceIndex++;
                // Steps that skip themselves still advance timers, like the steps that finish
                // normally.
                gtTimer.Update();
                return;
            }

            // While the can't-connect popup is open, bundle downloads pause. The popup's button
            // clears the flag.
            if (CantConnectPopupActive)
                return;

            // The asset updater is not currently handling an asset.
            if (!loadingAssetBundle)
            {

                // The index for the current asset is at the end of the assets so were done downloading so move to the next step of loading sequence.
                if (currentAssetIndex >= gtNetworkManager.Instance.BundleCount())
                {
                    loadSequenceIndex++;
                    currentAssetIndex = 0;
                    gtTimer.Update();
                    return; /// END of the the first step
                }

                if (currentAssetDownload == null)
                {
                    currentBundleDef = gtNetworkManager.Instance.GetBundle(currentAssetIndex);

                    // Get the bundle.
                    if (currentBundleDef == null)
                    {
                        loadingAssetBundle = false;
                        currentAssetIndex++;
                        return;
                    }

                    // A bundle already held by gtAssetBundleManager for this url and version is
                    // only registered with the updater, not fetched again.
                    if (gtAssetBundleManager.HasBundle(currentBundleDef.url, currentBundleDef.version))
                    {
                        currentAssetIndex++;
                        loadingAssetBundle = false;
                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(currentBundleDef);
                        return;
                    }

                    // The asset is already cached so don't show the download status.
                    bool cached = Caching.IsVersionCached(currentBundleDef.url, currentBundleDef.version);
                    if (!cached)
                    {
                        // Shown as 1-based. Example: index 0 of 5 bundles reads "1 of 5".
                        loadingStatusText = string.Format(gtScriptableObject<gtStringManager>.Instance["gt_download_text"], (currentAssetIndex + 1), gtNetworkManager.Instance.BundleCount());
                    }
                    else
                    {
                        loadingStatusText = string.Format("Loading Cached Bundle {0} of {1}", (currentAssetIndex + 1), gtNetworkManager.Instance.BundleCount());
                    }

                    // Fetch the current asset.
                    AssetDownloading = true;
                    loadingAssetBundle = true;
                    // Each fresh attempt flips between the APK copy and the web copy. After a
                    // successful load the flag is reset to false, so the next bundle starts with
                    // the APK again. If the APK copy fails, the index is not advanced, so the next
                    // frame flips to the web URL for the same bundle.
                    loadingAPKBundle = !loadingAPKBundle;
                    if (loadingAPKBundle)
                    {
                        currentAssetDownload = WWW.LoadFromCacheOrDownload(GetStreamingAssetsBundlePath(currentBundleDef.url), currentBundleDef.version);
                    }
                    else
                    {
                        currentAssetDownload = WWW.LoadFromCacheOrDownload(currentBundleDef.url, currentBundleDef.version);
                    }
                }
            }
            // Wait for the asset to finish loading.
            else
            {
                // Something went wrong during beginning to load the asset.
                if (currentAssetDownload == null)
                {
                    loadingAssetBundle = false;
                    loadingAPKBundle = false;
                    currentAssetIndex++;
                    return;
                }

                // The asset has finished downloading.
                if (currentAssetDownload.isDone)
                {
                    AssetDownloading = false;

                    // Something went wrong, most likely we didn't connect to the server.
                    if (currentAssetDownload.assetBundle == null)
                    {
                        // A failed APK load is only logged. The index stays, so the next frame
                        // retries the same bundle from the web.
                        if (loadingAPKBundle)
                        {
                            gtLogger.LogError("softupdate", string.Format("Failed to load assetBundle for {0} from the APK, trying the web.", currentBundleDef.url));
                        }
                        else if (!string.IsNullOrEmpty(currentAssetDownload.error))
                        {
                            if (currentBundleDef != null)
                            {
                                gtLogger.LogError("softupdate", "Failed to load asset bundle, url: {0}, error: {1}", currentBundleDef.url, currentAssetDownload.error);
                            }

                            // Only web failures that carry an error string reach the popup logic.
                            // A failure without an error string is retried silently on the next
                            // pass.
                            OnAssetBundleDownloadError(currentAssetDownload.error);
                        }
                    }
                    else
                    {
                        loadingAPKBundle = false;
                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(currentBundleDef);
                        gtAssetBundleManager.AddBundle(currentBundleDef, currentAssetDownload.assetBundle);
                        currentAssetIndex++;
                    }
                    // After any finished request these fields are cleared and the WWW is disposed,
                    // so the next frame starts a new request.
                    loadingAssetBundle = false;
                    if (currentAssetDownload != null)
                        currentAssetDownload.Dispose();
                    currentBundleDef = null;
                    currentAssetDownload = null;
                }
            }
        }

        /// <summary>
        /// Downloads or registers one video across several frames. It shares currentAssetDownload,
        /// currentAssetIndex and loadingAssetBundle with the bundle steps and with the background
        /// video coroutine, so only one of them may be driving these fields at a time.
        /// </summary>
        protected virtual void DownloadVideoFile(gtBundleDef video, int currentIndex, int videoCount)
        {
            if (video == null)
            {
                return; // END if the second step
            }
            loadingStatusText = string.Format("Loading {0} of {1} Videos", (currentIndex + 1), videoCount);
            if (currentAssetDownload == null)
            {
                currentVideoDownload = video;
                // Create a reference to the url with the version.
                if (!string.IsNullOrEmpty(currentVideoDownload.url))
                {
                    nameFull = Path.GetFileName(currentVideoDownload.url);
                    nameBase = Path.GetFileNameWithoutExtension(currentVideoDownload.url);
                    // Cache name format: file base name, the separator, then the version. Example:
                    // "clip.mp4" at version 3 gives "clip$3".
                    versionName = nameBase + cachedBundleSeperator + currentVideoDownload.version;
                }

                if (string.IsNullOrEmpty(versionName) || versionName == cachedBundleSeperator)
                {
                    gtLogger.LogError("softupdate", "Something failed and versionName for a video is empty. Abort!");
                    return;
                }

                // Check to see if the video has already been loaded.
                // this is because for over the air updates we don't have time to write the file to disk
                bool shouldDownloadVideo = false;
                // A video the updater already holds is only pointed to in the file manager's video
                // folder. It is not downloaded again, and the index moves on.
                if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(currentVideoDownload))
                {
                    shouldDownloadVideo = true;
                }

                if (shouldDownloadVideo == false)
                {
                    gtNetworkManager.Instance.Updater.UpdateFileManagerWithVideo(nameBase, gtNetworkManager.Instance.Updater.FullVideoFolderPath + nameFull);
                    nameBase = string.Empty;
                    loadingAssetBundle = false;
                    currentAssetIndex++;


                }
                else if (currentVideoDownload != null && !string.IsNullOrEmpty(currentVideoDownload.url))
                {
                    currentAssetDownload = new WWW(currentVideoDownload.url);
                    loadingAssetBundle = true;
                    gtLogger.Log("softupdate", "Downloading video from {0}", currentVideoDownload.url);
                }
                else
                {
                    gtLogger.LogError("SoftUpdate", "Unable to download a video file because currentVideoDownload is null or url is null!");
                }
            }
            // Wait for the video to finish loading
            else
            {
                // Something went wrong during beginning to load the video
                if (currentAssetDownload == null)
                {
                    nameBase = string.Empty;
                    nameFull = string.Empty;
                    versionName = string.Empty;
                    loadingAssetBundle = false;
                    currentAssetIndex++;
                    return;
                }

                // The video has finished downloading.
                if (currentAssetDownload.isDone)
                {
                    // The downloaded bytes go to the updater, which owns writing the file. Then
                    // the shared fields are cleared so the next video can start.
                    gtNetworkManager.Instance.Updater.RegisterVideoLoaded(currentVideoDownload, currentAssetDownload.bytes);
                    currentAssetDownload.Dispose();
                    loadingAssetBundle = false;
                    currentAssetIndex++;
                    currentVideoDownload = null;
                    currentAssetDownload = null;
                }
            }
        }
        /// <summary>
        /// Handles downloading any videos that require updating.
        /// </summary>
        /// <remarks>
        /// This method should be overriden in the subclass if you want to implement anything less strict than forcing the downloads.
        /// </remarks>
        protected virtual void DownloadSoftUpdateVideos()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadSoftUpdateVideos");
            if (!gtNetworkManager.Exists() || gtApplication.IsDebugBuild() && ignoreAssetBundles)
            {
                loadSequenceIndex++;
                gtTimer.Update();
                return;
            }
            DownloadVideoFile(gtNetworkManager.Instance.GetVideoBundle(currentAssetIndex), currentAssetIndex, gtNetworkManager.Instance.VideoCount());
            // The step ends only once no request is pending and every video index has been passed.
            // Then the shared index is reset to 0 for the next step.
            if (loadingAssetBundle == false && currentAssetIndex >= gtNetworkManager.Instance.VideoCount())
            {
                currentAssetIndex = 0;
                loadSequenceIndex++;
                gtTimer.Update();
            }
        }

        private void HandleAssetDownloadFailedClick(string buttonTitle)
        {
            Prime31.EtceteraManager.alertButtonClickedEvent -= HandleAssetDownloadFailedClick;
            CantConnectPopupActive = false;
        }
        private void OnAssetBundleDownloadError(string error)
        {
            // Errors from the APK attempt never show a popup, because the web attempt follows.
            if (loadingAPKBundle)
                return;

            if (CantConnectPopupActive)
                return;

            // The popup is shown only for errors containing "offline" or "hostname". Other errors
            // only leave the retry loop running.
            if (error.Contains("offline") || error.Contains("hostname"))
            {
                string[] buttons = { "Try Again" };
                AJavaTools.UI.ShowAlert(gameObject.name, "HandleAssetDownloadFailedClick", "Can't Connect", "We can't connect to the network. Please check your network connection and try again.", buttons[0], string.Empty, string.Empty);
                CantConnectPopupActive = true;
            }

        }
        private void OnAssetBundleDownloadComplete(gtBundleDef bundleDef, AssetBundle bundle, bool success = true)
        {
            if (!success)
                return;
            gtAssetBundleManager.AddBundle(bundleDef, bundle);
            gtNetworkManager.Instance.Updater.RegisterBundleLoaded(bundleDef);
            currentAssetIndex++;
        }

        /// <summary>
        /// Adds the level bundle to the list to cache, that way on loadup we will not have to wait to load it and can live in the array.
        /// </summary>
        /// <param name="bundle">the specific part of the json string to parse and assign</param>
        private void SaveLevelBundle(gtBundleDef bundle)
        {
            string savedBundles = PlayerPrefs.GetString(cachedBundleKey);
            if (!string.IsNullOrEmpty(savedBundles))
            {
                // Stored format: "url+version" entries joined by "$". Example: the list
                // "a/x.bundle+3" plus bundle b.bundle at version 5 becomes
                // "a/x.bundle+3$b/b.bundle+5". Each successful download appends one entry, so the
                // list only grows.
                PlayerPrefs.SetString(cachedBundleKey, savedBundles + cachedBundleSeperator + bundle.url + '+' + bundle.version);
            }
            else
            {
                PlayerPrefs.SetString(cachedBundleKey, bundle.url + '+' + bundle.version);
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// If the level pack has already been loaded we need to load it before moving forward.
        /// </summary>
        private void LoadCachedLevelBundles()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadCachedLevelBundles");
            // A null cachedBundles means parsing has not started yet. The first call only parses
            // the saved list and does no loading. Setting it back to null at the end lets the next
            // load run parse again.
            if (cachedBundles == null)
            {
                string savedBundles = PlayerPrefs.GetString(cachedBundleKey);
                if (string.IsNullOrEmpty(savedBundles))
                {
                    loadSequenceIndex++;
                    gtTimer.Update();
                    return;
                }

                cachedBundles = savedBundles.Split(cachedBundleSeperator.ToCharArray());
                currentAssetIndex = 0;
            }
            else
            {
                if (currentAssetDownload == null)
                {
                    if (currentAssetIndex >= cachedBundles.Length)
                    {
                        cachedBundles = null; // Need to clean this up because we don't want to reload these???
                        loadSequenceIndex++;
                        gtTimer.Update();
                        return;
                    }
                    string[] parts = cachedBundles[currentAssetIndex].Split("+".ToCharArray());

                    // An entry that does not split into exactly two parts is skipped. A url
                    // containing "+" is one such case.
                    if (parts.Length != 2)
                    {
                        ++currentAssetIndex;
                        return;
                    }

                    loadingStatusText = "Loading Cached Data...";
                    string bundleUrl = parts[0];
                    // Convert.ToInt32 throws if the stored version text is not a number.
                    int version = Convert.ToInt32(parts[1]);

                    bool needed = false;
                    var bundles = gtNetworkManager.Instance.Updater.NeededBundles;
                    for (int needIndex = 0; needIndex < bundles.Count; ++needIndex)
                    {
                        if (bundles[needIndex].version == version && bundles[needIndex].url.Equals(bundleUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            needed = true;
                            break;
                        }
                    }

                    // A cached entry is loaded only if the updater still lists it as needed or as
                    // a known level pack. Otherwise, or when it is already loaded, it is only
                    // registered as loaded.
                    needed = needed ? needed : gtNetworkManager.Instance.Updater.HasLevelPack(bundleUrl, version);
                    if (!needed || gtAssetBundleManager.HasBundle(bundleUrl, version))
                    {
                        gtLogger.Log("softupdate", string.Format("Cached level Bundle {0} - {1} not needed or already loaded", bundleUrl, version));

                        gtNetworkManager.Instance.Updater.RegisterBundleLoaded(new gtBundleDef(bundleUrl, version, false));
                        currentAssetIndex++;
                        return;
                    }


                    currentBundleDef = new gtBundleDef(bundleUrl, version, false);

                    currentAssetDownload = WWW.LoadFromCacheOrDownload(bundleUrl, version);
                }
                else
                {
                    if (currentAssetDownload.isDone)
                    {
                        if (currentBundleDef != null)
                        {
                            AssetBundle loadedBundle = currentAssetDownload.assetBundle;
                            if (loadedBundle != null)
                            {
                                gtLogger.LogSuccess("softupdate", string.Format("Loaded cached level bundle {0} - {1}", currentBundleDef.url, currentBundleDef.version));
                                // Only a loaded bundle is passed on to OnAssetBundleDownloadComplete.
                                OnAssetBundleDownloadComplete(currentBundleDef, loadedBundle);
                            }
                            else
                            {
                                gtLogger.LogError("softupdate", string.Format("Failed to load cached level bundle {0} - {1}", currentBundleDef.url, currentBundleDef.version));
                                currentAssetIndex++;
                            }
                        }

                        currentAssetDownload.Dispose();
                        currentAssetDownload = null;
                        currentBundleDef = null;
                    }

                }
            }
        }

        /// <summary>
        /// Downloads background packs the same way, but never advances the load sequence. Only
        /// packs marked requiresRestart set hasDownloaded.
        /// </summary>
        private IEnumerator DownloadLevelPackInBackground(int assetIndex)
        {
            if (assetIndex >= backgroundLevelBundles.Count)
            {
                loadingAssetBundle = false;
                yield break;
            }

            while (CantConnectPopupActive)
            {
                yield return null;
            }

            gtBundleDef bundleDef = backgroundLevelBundles[assetIndex];
            if (bundleDef == null || gtAssetBundleManager.HasBundle(bundleDef.url, bundleDef.version))
            {
                StartCoroutine(DownloadLevelPackInBackground(assetIndex + 1));
                yield break;
            }

            WWW asset = WWW.LoadFromCacheOrDownload(bundleDef.url, bundleDef.version);
            gtLogger.Log("softupdate", "Downloading {0} background level pack", bundleDef.url);
            yield return asset;

            if (asset.isDone)
            {
                if (!string.IsNullOrEmpty(asset.error))
                {
                    gtLogger.LogError("softupdate", "Failed to fetch background level pack, url: {0}, error: {1}", bundleDef.url, asset.error);
                    OnAssetBundleDownloadComplete(bundleDef, null, false);
                    OnAssetBundleDownloadError(asset.error);
                }
                else
                {
                    SaveLevelBundle(bundleDef);
                    OnAssetBundleDownloadComplete(bundleDef, asset.assetBundle);

                    if (bundleDef.requiresRestart)
                    {
                        hasDownloaded = true;
                    }

                    assetIndex++;
                }
                if (asset != null)
                    asset.Dispose();
                StartCoroutine(DownloadLevelPackInBackground(assetIndex));
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// During loading, this only forces the save and keeps the flag. The restart itself then
        /// comes from CheckForGameManagerUpdate. Outside of loading, it restarts right away. It
        /// returns true whenever a download was pending.
        /// </summary>
        private bool MustRestartGameForDownload(bool forceSave)
        {
            if (!hasDownloaded)
            {
                return false;
            }

            if (forceSave)
            {
                gtSaveGameManager saveGameManager = GetGtComponent<gtSaveGameManager>();
                // Any pending save is cancelled first so the forced save holds the state from
                // before the restart.
                if (saveGameManager)
                {
                    saveGameManager.CancelSave(true);
                    saveGameManager.TriggerSave(true, true, true);
                }
            }

            if (!IsLoading)
            {
                Restart(true);
                hasDownloaded = false;
            }

            return true;
        }

        /// <summary>
        /// Downloads the immediate level packs one after another, each in a new coroutine call.
        /// loadingAssetBundle stays true for the whole chain, which keeps DownloadLevelBundles from
        /// starting a second chain.
        /// </summary>
        private IEnumerator PrepareNextImmediateLevelPack(int assetIndex)
        {
            // Past the last pack, the load sequence moves on. If anything was downloaded, a save
            // is forced and a restart is requested. Background packs start only when no restart is
            // needed.
            if (assetIndex >= immediateLevelBundles.Count)
            {
                loadingAssetBundle = false;
                loadSequenceIndex++;
                gtTimer.Update();
                if (!MustRestartGameForDownload(true))
                {
                    if (backgroundLevelBundles.Count > 0)
                    {
                        StartCoroutine(DownloadLevelPackInBackground(0));
                    }
                }

                yield break;
            }

            while (CantConnectPopupActive)
            {
                yield return null;
            }

            loadingAssetBundle = true;

            gtBundleDef bundleDef = immediateLevelBundles[assetIndex];
            if (bundleDef == null || gtAssetBundleManager.HasBundle(bundleDef.url, bundleDef.version))
            {
                StartCoroutine(PrepareNextImmediateLevelPack(assetIndex + 1));
                yield break;
            }

            loadingStatusText = string.Format("Loading {0} of {1} Dynamic Data", (assetIndex + 1), immediateLevelBundles.Count);
            WWW asset = WWW.LoadFromCacheOrDownload(bundleDef.url, bundleDef.version);
            gtLogger.Log("softupdate", "Downloading {0} immediate level pack", bundleDef.url);
            yield return asset;

            if (asset.isDone)
            {
                // On error the index is not advanced, so the same pack is tried again. The retry
                // waits first while the can't-connect popup is open.
                if (!string.IsNullOrEmpty(asset.error))
                {
                    gtLogger.LogError("softupdate", "Failed to fetch level pack, url: {0}, error: {1}", bundleDef.url, asset.error);
                    OnAssetBundleDownloadComplete(bundleDef, null, false);
                    OnAssetBundleDownloadError(asset.error);
                }
                else
                {
                    SaveLevelBundle(bundleDef);
                    OnAssetBundleDownloadComplete(bundleDef, asset.assetBundle);
                    // Any new immediate pack sets hasDownloaded, which later makes
                    // CheckForGameManagerUpdate restart the game.
                    hasDownloaded = true;
                    assetIndex++;
                }
                if (asset != null)
                    asset.Dispose();
                StartCoroutine(PrepareNextImmediateLevelPack(assetIndex));
                yield break;
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// This is the second step of the AssetLoading second bundle that is not critical to restart the game, is downloaded slowly in the background.
        /// </summary>
        public virtual void DownloadLevelBundles()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadLevelBundles");
            if (!gtNetworkManager.Exists() || gtApplication.IsDebugBuild() && disableNetwork)
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadLevelBundles Failed!");
                loadSequenceIndex++;
                gtTimer.Update();
                return;
            }

            // Download all the immediate level logic bundles and stop the game to apply them
            // Do this first so we can download the rest in the background while the use is playing the game
            if (!loadingAssetBundle)
            {
                int level = GetGtComponent<gtVariableTable>().GetValue("player_level");
                immediateLevelBundles.Clear();
                backgroundLevelBundles.Clear();

                if (gtNetworkManager.Instance.Updater.CheckLevelPack(level, ref immediateLevelBundles, ref backgroundLevelBundles))
                {
                    // If the user isn't loading, it means we are in the middle of playing
                    if (!IsLoading)
                    {
                        if (immediateLevelBundles.Count > 0)
                        {
                            hasDownloaded = true;
                            MustRestartGameForDownload(true);
                            return;
                        }
                    }

                    if (immediateLevelBundles.Count > 0)
                    {
                        StartCoroutine(PrepareNextImmediateLevelPack(0));
                    }
                    else
                    {
                        StartCoroutine(DownloadLevelPackInBackground(0));
                        // With no immediate packs, the background download runs alongside the rest
                        // of the sequence. Only immediate packs hold loading back.
                        loadSequenceIndex++;
                        gtTimer.Update();
                    }
                }
                else
                {
                    loadSequenceIndex++;
                    gtTimer.Update();
                }
            }
        }

        private IEnumerator DownloadBackgroundVideos()
        {
            int level = GetGtComponent<gtVariableTable>().GetValue("player_level");
            if (!hasBackgroundLevelVideos)
            {
                backgroundLevelVideos.Clear();
                if (gtNetworkManager.Instance.Updater.GetBackgroundLevelVideos(level, ref backgroundLevelVideos))
                {
                    currentAssetIndex = 0;
                    hasBackgroundLevelVideos = true;
                    yield return null;
                }
            }

            while (true)
            {
                if (currentAssetIndex >= backgroundLevelVideos.Count)
                {
                    gtLogger.Log("softupdate", "Finished downloading {0} background level videos", currentAssetIndex);
                    currentAssetIndex = 0;
                    loadingAssetBundle = false;
                    yield break;
                }

                gtBundleDef def = backgroundLevelVideos[currentAssetIndex];
                if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(def))
                {
                    DownloadVideoFile(def, currentAssetIndex, backgroundLevelVideos.Count);
                }
                else
                {
                    currentAssetIndex++;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Clearing this makes the next DownloadLevelVideos call rebuild the immediate list for the
        /// new level.
        /// </summary>
        public void PrepareImmediateVideosForLevelup()
        {
            hasImmediateLevelVideos = false;
        }

        public virtual void DownloadLevelVideos()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadLevelVideos");
            if (!gtNetworkManager.Exists() || gtApplication.IsDebugBuild() && disableNetwork)
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - DownloadLevelVideos FAILED");
                loadSequenceIndex++;
                gtTimer.Update();
                return;
            }

            int level = GetGtComponent<gtVariableTable>().GetValue("player_level");
            if (!hasImmediateLevelVideos)
            {
                bool restart = false;
                // First check to see if we are missing any videos that need to be downloaded
                // If so, restart the game and trigger the download
                immediateLevelVideos.Clear();
                // The !IsLoading condition means this restart check only runs during play. During
                // loading, missing immediate videos are simply downloaded by the second pass
                // below.
                if (gtNetworkManager.Instance.Updater.GetImmediateLevelVideos(level, ref immediateLevelVideos) && !IsLoading)
                {
                    for (int i = 0; i < immediateLevelVideos.Count; i++)
                    {
                        gtBundleDef def = immediateLevelVideos[i];
                        if (!gtNetworkManager.Instance.Updater.IsVideoLoaded(def))
                        {
                            restart = true;
                        }
                    }

                    if (restart)
                    {
                        hasDownloaded = true;
                        MustRestartGameForDownload(true);
                        return;
                    }
                }

                // Video downloading a second pass so we don't have an issue with repeating ourselves on assets
                // Then from there, we start another coroutine to continue downloading the rest of the videos automatically
                currentAssetIndex = 0;
                // From here on the step runs the second pass: one call per frame downloads the
                // immediate videos by index.
                hasImmediateLevelVideos = true;
                if (restart == false && !IsLoading)
                {
                    // Outside of loading the background coroutine starts here; during loading it
                    // starts after the immediate pass. Both use currentAssetIndex and the current download field.
                    StartCoroutine(DownloadBackgroundVideos());
                }
            }
            else
            {
                if (currentAssetIndex >= immediateLevelVideos.Count)
                {
                    gtLogger.Log("softupdate", "Finished downloading {0} immediate level videos", currentAssetIndex);
                    loadSequenceIndex++;
                    loadingAssetBundle = false;
                    gtTimer.Update();
                    currentAssetIndex = 0;
                    // Clearing the flag makes the background coroutine ask the updater for a fresh
                    // list for the current level.
                    hasBackgroundLevelVideos = false;
                    StartCoroutine(DownloadBackgroundVideos());
                }
                else
                {
                    gtBundleDef video = immediateLevelVideos[currentAssetIndex];
                    DownloadVideoFile(video, currentAssetIndex, immediateLevelVideos.Count);
                }
            }
        }

        /// <summary>
        /// Method used to check for any kind of web build.
        /// </summary>
        /// <remarks>
        /// This method should only be used for the website and should not be checked for and used for any end user purposes.
        /// </remarks>
        protected virtual void CheckForWebBuild()
        {
            loadSequenceIndex++;
        }

        /// <summary>
        /// Handles loading any pieces that are dependent on saved data.
        /// This method should be overriden in the subclass if you want to implement anything less strict than forcing the saved data to be loaded.
        /// </summary>
        protected virtual void LoadGameComponents()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadGameComponets");
            // Load custom NonscreenObjects.
            for (int i = 0; i < gameComponents.Length; ++i)
            {
                if (gameComponents[i] == null)
                {
                    continue;
                }
                var gtComponent = CreateComponent(gameComponents[i]);
                if (gtComponent != null)
                {
                    gtComponent.transform.SetParent(this.transform);
                    AddGtComponent(gtComponent);
                }
                else
                {
                    gtLogger.LogError("Failed to load " + gameComponents[i].name + " component.");
                }
            }

            loadSequenceIndex++;
        }

        protected bool loadingSaveData = false;

        /// <summary>
        /// Loads the data necessary to save the game.
        /// This method should be overriden in the subclass if you want to implement anything less strict than forcing the saved data to be loaded.
        /// </summary>
        protected virtual void LoadSaveData()
        {
            // Guards against calling Load again on every frame while a load is in flight.
            if (loadingSaveData)
                return;
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadSaveData");

            loadingSaveData = true;
            loadingStatusText = "Loading Save Data";
            gtSaveGameManager saveManager = GetGtComponent<gtSaveGameManager>();
            if (saveManager != null)
            {
                saveManager.Load(OnLoadSaveDataDone);
            }
            else
            {
                OnLoadSaveDataDone(false);
            }
        }

        /// <summary>
        /// Called when LoadSaveData has Succeed or Failed
        /// </summary>
        /// <param name="success">Success?</param>
        /// <param name="failureLoadingStatusText">String to set Loadstatus text if failed</param>
        protected virtual void OnLoadSaveDataDone(bool success, string failureLoadingStatusText = null)
        {
            // A failed load does not advance the sequence. After loadingSaveData is cleared, the
            // next frame tries the load again.
            if (success)
            {
                loadSequenceIndex++;
                loadingStatusText = "Save Data Loaded";
            }
            else
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - Failed to Load save data!");
                CrittercismIOS.FailTransaction(loadSequenceCrittersicmFunnel);
                loadingStatusText = (failureLoadingStatusText == null ? "Failed to load Save Data" : failureLoadingStatusText);
            }
            loadingSaveData = false;
        }

        /// <summary>
        /// Checks for updates the gtGameManager has.
        /// </summary>
        /// <remarks>
        /// You should not have to override this method. Use it as a guide to line things up properly if you have to make a change.
        /// </remarks>
        protected virtual void CheckForGameManagerUpdate()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForGameManagerUpdate");
            if (!gtNetworkManager.Exists())
            {
                CrittercismIOS.LeaveBreadcrumb("LoadSequence - CheckForGameManagerUpdate FAIL");
                loadSequenceIndex++;
                gtTimer.Update();
                return;
            }

            // If the game didn't have to restart for a new asset, move forward otherwise restart so that we can properly render new assets.
            if (hasDownloaded)
            {
                loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_apply_text"];
                gtLogger.LogSuccess("Saving", "gtGameManager.CheckForGameManagerUpdate().Restart(true)");
                Restart(true);
                hasDownloaded = false;
                loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
            }
            else
            {
                currentAssetIndex = 0;
                loadSequenceIndex++;
            }
        }

        protected virtual void LoadCachedFlashScenes()
        {
            CrittercismIOS.LeaveBreadcrumb("LoadSequence - LoadCachedFlashScenes");
            loadingStatusText = gtScriptableObject<gtStringManager>.Instance["gt_loading_text"];
            foreach (TextAsset bundleFile in alwaysCachedBl2ds)
            {
                if (bundleFile)
                {
                    LoadFlashSceneData(bundleFile);
                }
            }

            loadSequenceIndex++;
        }

        virtual protected void OnFirstTimeStartup()
        {

        }

        virtual protected void OnStart()
        {

        }

        virtual protected void OnUpdate(bool isLoading)
        {

        }

        virtual protected void OnAppExit()
        {
            gtSaveGameManager saveGameManager = GetGtComponent<gtSaveGameManager>();
            if (saveGameManager)
            {
                saveGameManager.TriggerSave(true, true, false);
            }

            gtLogger.Destroy();
            gtScriptableObject<gtStringManager>.Destroy();
            gtScriptableObject<gtLocalizationManager>.Destroy();
        }

        virtual protected void OnLoseFocus()
        {
            gtSaveGameManager saveGameManager = GetGtComponent<gtSaveGameManager>();
            if (saveGameManager)
            {
                saveGameManager.TriggerSave(true, true, false);
            }

            gtCrossoverManager crossoverManager = GetGtComponent<gtCrossoverManager>();
            if (crossoverManager != null)
            {
                crossoverManager.SavePlayerIdToSharedData();
            }
        }

        virtual protected void OnGainFocus()
        {

        }

        virtual protected void OnEditorRecompile()
        {

            gtAtlasManager.Initialize(textureAtlases);

            if (!gtScriptableObject<gtLocalizationManager>.Exists())
            {
                gtScriptableObject<gtLocalizationManager>.Create();
            }
            if (!gtScriptableObject<gtStringManager>.Exists())
            {
                gtScriptableObject<gtStringManager>.Create();
            }
        }


        /// <summary>
        /// Event triggered by LanguageControl that corresponds to a scene component with host == StringManager.
        /// </summary>
        /// <remarks>
        /// Override this method if you need more custom events triggered by a localization change.
        /// </remarks>
        /// <param name="locEvent">The Object must be .</param>
        public virtual void OnLanguageChange(gtEvent locEvent)
        {
            bool destroyAndCreate = (bool)locEvent.UserData;
            if (Application.isPlaying && destroyAndCreate)
            {
                // Remove all onLanguageChangeListeners since they'll be repopulated anyways after restart.
                Instance.Restart(true);
                gtLocalizationManager.ClearLanguageChangeListeners();
            }
            else if (!Application.isPlaying)
            {
                Raise(locEvent);
                // NOTE: This is how things used to work, but the code being called is slow in the editor. 
                //       We really want to do this only to clear mesh memory, which will happen elsewhere.
                //       Since this is an editor time operation we wouldn't normally need to worry, but in this case
                //       we have to because this code is called when selecting a different language from the game manager.
                pellaNo.Rendering.gtFlashScene[] flashScenes = GameObject.FindObjectsOfType<pellaNo.Rendering.gtFlashScene>();
                for (int i = 0; i < flashScenes.Length; ++i)
                {
                    // In the editor, flash scenes rebuild their meshes at once so the new language
                    // shows up.
                    flashScenes[i].generateMeshesFlag = true;
                    flashScenes[i].Update();
                }
            }
        }

        protected virtual void HandleLocalAssetBundles(string directory = "../_AssetBundles")
        {
            if (Application.isPlaying)
            {
                if (hasDownloaded == false && !ignoreAssetBundles)
                {
                    if (!Application.isPlaying)
                    {
                        gtAssetBundleManager.UnloadAll();
                    }

                    string path = gtHelpers.PathCombine(Application.dataPath, directory);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    DirectoryInfo info = new DirectoryInfo(path);
                    FileInfo[] files = info.GetFiles("*.*");
                    for (int i = 0; i < files.Length; ++i)
                    {
                        if (files[i].Name != ".DS_Store")
                        {
                            if (files[i].Extension == string.Empty || files[i].Extension == ".bundle")
                            {
                                gtBundleDef bundleDef = new gtBundleDef("file://" + files[i].ToString(), 0, false);
                                if (!gtAssetBundleManager.HasBundle(bundleDef.url, bundleDef.version))
                                {
                                    WWW www = new WWW(bundleDef.url);
                                    gtAssetBundleManager.AddBundle(bundleDef, www.assetBundle);
                                }
                            }
                        }
                    }
                }
            }
        }
        protected virtual void UpdateCheckCallback(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode)
        {

        }

        /// <summary>
        /// Gets the delay between message checks.
        /// </summary>
        /// <returns>Delay in seconds.</returns>
        protected virtual uint GetMessageCheckDelay()
        {
            if (!PlayerPrefs.HasKey("message_check_delay"))
            {
                // Default delay of 15 seconds
                PlayerPrefs.SetInt("message_check_delay", 15);
            }

            return (uint)PlayerPrefs.GetInt("message_check_delay");
        }

        private void HandleUnsupportedDeviceClick(string buttonTitle)
        {
            Prime31.EtceteraManager.alertButtonClickedEvent -= HandleUnsupportedDeviceClick;
            UnsupportedDevicePopupActive = false;
        }

        private void HandleCantConnectClick(string buttonTitle)
        {
            assetUpdaterState = AssetUpdaterState.CheckNeeded;
            CantConnectPopupActive = false;
        }

        private void OnUpdateCheck(bool success, int numAssets, string updateTitle, string updateMsg, object appJSONNode)
        {
            // SUCCESS
            if (success)
            {
                // Outside of loading, a successful check that reports new assets restarts the game
                // so they are loaded through the load sequence.
                assetUpdaterState = AssetUpdaterState.CheckSucceeded;

                if (!isGameManagerLoading && numAssets > 0)
                {
                    gtLogger.Log("Restarting for assets!");
                    gtCrittercism.LeaveBreadcrumb("SoftUpdate Restart");
                    Restart(true);
                }
            }
            // FAILURE
            else
            {
                // Failure blocks CheckForSoftUpdates in CheckFailed. The Try Again button
                // (HandleCantConnectClick) re-arms it.
                assetUpdaterState = AssetUpdaterState.CheckFailed;

                string[] buttons = { "Try Again" };
                if (!CantConnectPopupActive)
                {
                    AJavaTools.UI.ShowAlert(gameObject.name, "HandleCantConnectClick", "Can't Connect", "We can't connect to the network. Please check your network connection and try again.", buttons[0], string.Empty, string.Empty);
                }

                // Outside of loading, a lost connection restarts the game back into the load
                // sequence, where the check is retried.
                if (!isGameManagerLoading)
                {
                    gtLogger.Log("No connection - restarting!");
                    Restart(true);
                }
            }

            // Every update-check reply also ends the pending server time sync.
            OnServerTimeSyncComplete();
            this.UpdateCheckCallback(success, numAssets, updateTitle, updateMsg, appJSONNode);

        }

        /// <summary>
        /// Designates a method to use during debug to turn on cheats.
        /// </summary>
        protected virtual void SetupDebugCommands()
        {
        }

        private string MakeBaseWebBuildURL()
        {
            string webRootFolder = gtNetworkManager.Instance.webBuildServerAddress;
            string webUser = PlayerPrefs.GetString("webBuildFolder");

            // Ensures both parts end in "/". Example: "host" and "user" become "host/user/".
            if (webRootFolder[webRootFolder.Length - 1] != '/')
            {
                webRootFolder = webRootFolder + "/";
            }
            if (webUser[webUser.Length - 1] != '/')
            {
                webUser = webUser + "/";
            }

            return webRootFolder + webUser;
        }

        private void BundleListCb(gtResponse response)
        {
            if (response.StatusCode != 200 || string.IsNullOrEmpty(response.ResponseString))
            {
                loadSequenceIndex++;
            }
            else
            {
                string assetList = response.ResponseString;

                string[] assetNames = assetList.Split(';');

                string baseUrl = MakeBaseWebBuildURL();

                for (int i = 0; i < assetNames.Length; ++i)
                {
                    // The counter also counts .mp4 names, which are skipped. The step advances
                    // when the counter drops to 0 after a finished download.
                    numDownloadingBundles++;

                    if (Path.GetExtension(assetNames[i]) == ".mp4")
                    {
                        continue;
                    }

                    StartCoroutine(DownloadWebBuildBundle(baseUrl + assetNames[i]));
                }

            }
        }

        private IEnumerator DownloadWebBuildBundle(string url)
        {
            WWW webBundle = WWW.LoadFromCacheOrDownload(url, GetWebBundleVersion());
            yield return webBundle;

            numDownloadingBundles--;

            if (!string.IsNullOrEmpty(webBundle.error))
            {
                gtLogger.LogError("manager", "Failed to fetch web bundle, url: \"{0}\", error: {1}", url, webBundle.error);
                if (numDownloadingBundles <= 0)
                {
                    loadSequenceIndex += 1;
                }
            }
            else
            {
                gtAssetBundleManager.AddBundle(new gtBundleDef(url, PlayerPrefs.GetInt("webBuildVersion"), true), webBundle.assetBundle);

                loadedWebBuild = true;
                if (numDownloadingBundles <= 0)
                {
                    loadSequenceIndex += 1;
                }
            }
        }

        private int GetWebBundleVersion()
        {
            // Unless "disable_auto_update_wb" is 1, every call returns the stored version and then
            // stores the next one. Example: a stored 4 returns 4 and saves 5, so the next fetch
            // bypasses the cached copy.
            bool bAutoUpdateWB = PlayerPrefs.GetInt("disable_auto_update_wb") == 1;
            if (bAutoUpdateWB)
            {
                return PlayerPrefs.GetInt("webBuildVersion");
            }
            int version = PlayerPrefs.GetInt("webBuildVersion");
            PlayerPrefs.SetInt("webBuildVersion", version + 1);
            return version;
        }

        private void CreateCoreComponents()
        {
            componentList = new List<IGtComponent>();
            updatableComponentList = new List<IGtComponent>();

            // Create pellaNo components
            for (int i = 0; i < coreComponents.Length; ++i)
            {
                if (coreComponents[i] == null)
                {
                    continue;
                }
                var gtComponent = CreateComponent(coreComponents[i]);
                if (gtComponent != null)
                {
                    gtComponent.transform.SetParent(this.transform);
                    AddGtComponent(gtComponent);
                }
                else
                {
                    Debug.LogError("Failed to load " + coreComponents[i].name + " component.");
                }
            }
        }

        private T CreateComponent<T>(T prefab) where T : gtComponent
        {
            if (prefab == null)
            {
                return default(T);
            }

            // A prefab with the same name in a loaded bundle is used before the built-in prefab.
            T newComponent = gtAssetBundleManager.LoadFile<T>(prefab.name);
            if (newComponent == null && prefab != null)
            {
                newComponent = (T)Instantiate(prefab);
            }

            return newComponent;
        }

        private void OnComponentDestroyed(gtEvent evnt)
        {
            // Removes the destroyed component, then rescans after each removal so every null entry
            // is dropped from both lists.
            componentList.Remove(evnt.UserData as IGtComponent);
            updatableComponentList.Remove(evnt.UserData as IGtComponent);

            bool allComponentsValid = false;
            while (!allComponentsValid)
            {
                allComponentsValid = true;
                for (int i = 0; i < componentList.Count; ++i)
                {
                    if (componentList[i] == null)
                    {
                        allComponentsValid = false;
                        componentList.RemoveAt(i);
                        break;
                    }
                }
            }

            allComponentsValid = false;
            while (!allComponentsValid)
            {
                allComponentsValid = true;
                for (int i = 0; i < updatableComponentList.Count; ++i)
                {
                    if (updatableComponentList[i] == null)
                    {
                        allComponentsValid = false;
                        updatableComponentList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        private void AddGtComponent(IGtComponent component)
        {
            // Each component reports its own destruction, and that keeps componentList free of
            // destroyed entries.
            component.EventHandler.AddCallback(ObjectEventType.Destroyed, OnComponentDestroyed, null, true);
            componentList.Add(component);
        }

        /// <summary>
        /// Called when we sround to call the method, the method will be added either before or after the specific load step.
        /// </summary>
        /// <param name="method">Step to add.</param>
        /// <param name="referenceMethod">Step to reference where to insert the step.</param>
        /// <param name="addAfter">Indicates if we should add the method before or after the reference method.</param>
        private void AddToLoadSequence(LoadSequenceStep method, LoadSequenceStep referenceMethod, bool addAfter)
        {
            // Example: with [A, B, C], inserting X after B gives index 1 + 1 = 2, so the result is
            // [A, B, X, C]. Inserting before B gives index 1, so the result is [A, X, B, C]. If
            // the reference step is missing, the new step is logged and dropped rather than
            // appended.
            int referenceMethodIndex = GetLoadSequenceIndex(referenceMethod);
            if (referenceMethodIndex == -1)
            {
                gtLogger.LogError("managers", "Could not add \"{0}\" to the load sequence because \"{1}\" does not exist in the load sequence.", method.Method.Name, referenceMethod.Method.Name);
                return;
            }

            referenceMethodIndex += addAfter ? 1 : 0;
            loadSequence.Insert(referenceMethodIndex, method);
        }

        /// <summary>
        /// Fades to black for a long impactful camera effect.
        /// </summary>
        private void FadeToBlack()
        {
            gtUIManager uiManager = GetGtComponent<gtUIManager>();
            if (uiManager != null)
            {
                fadeObject = uiManager.InstantiateUIPrefab<gtTransitionObject>().GetComponent<gtTransitionObject>();

                if (fadeObject != null)
                {
                    fadeObject.gameObject.SetActive(true);
                    fadeObject.image.gameObject.SetActive(true);
                    // The tween's callback is what actually restarts the game. If the UI manager
                    // or fade object is missing, the restart runs at once without a fade.
                    gtTweener.AddTween(fadeObject, Instance.GetGtComponent<gtSceneManager>().TransitionDuration * 1000f, gtTweener.ProgressStyle.EaseInOut, true).TweenAlpha(1, 0).WithCallback(RestartGameEvent, null);
                }
                else
                {
                    gtLogger.LogError("DEBUG", "Fade to black nulled. fade object was null.");
                    RestartGameEvent(null);
                }
            }
            else
            {
                gtLogger.LogError("DEBUG", "Fade object nulled! UIManager was null!");
                RestartGameEvent(null);
            }
        }

        private void InitLinkData()
        {
            if (linksCSV == null)
            {
                gtLogger.LogError("debug", "The links.csv is null. Please make sure a CSV is attached to Game Manager.");
                return;
            }
            // A links file from a downloaded bundle with the same name takes priority over the one
            // attached in the inspector.
            TextAsset file = gtAssetBundleManager.LoadFile<TextAsset>(linksCSV.name);
            if (!file)
            {
                file = linksCSV;
            }

            links = new Dictionary<string, string>();
            List<List<string>> csvData = gtCSV.GetCSVDataFromTextAsset(file);

            // Row 0 is the header. Each later row holds an id and a url. Dictionary.Add throws on
            // a duplicate id, so ids must be unique.
            for (int i = 1; i < csvData.Count; i++)
            {
                GetDataFromRow(csvData[i]);
            }
        }

        private void GetDataFromRow(List<string> csvRow)
        {
            string urlId = GetCsvCell(csvRow, 0);
            if (string.IsNullOrEmpty(urlId))
            {
                gtLogger.LogError("debug", "urlId in links.csv is empty.");
            }

            string urlString = GetCsvCell(csvRow, 1);
            if (string.IsNullOrEmpty(urlString))
            {
                gtLogger.LogError("debug", "urlString in links.csv is empty.");
            }

            links.Add(urlId, urlString);
        }

        private string GetCsvCell(List<string> csvLine, int index)
        {
            // A cell past the end of a short row reads as empty, so short rows never throw here.
            if (index < csvLine.Count)
            {
                return csvLine[index];
            }
            return string.Empty;
        }
        #endregion
    }
}
