/*
 * Keeps game state in four priority buckets, each written as a zlib-compressed, Rijndael-encrypted
 * file in a dated folder, and mirrors saves to a server. Saving is pull-based: TriggerSave raises
 * per-bucket events, and their handlers call RegisterSaveData to fill stateToSave and mark buckets
 * dirty. Then either Update runs SaveCoroutine over several frames or SaveInOneFrame writes
 * everything at once, and both finish in OnLocalSaveComplete. Loading asks the server for save
 * info when a player id is stored and uses that copy only if it is newer. Otherwise it walks the
 * local index from the latest dated folder back to the root save. Load counters shared by
 * LoadBucketFile, DecryptBucket and ParseBucketJSON decide the final LoadStatus.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using pellaNo.IO;
using pellaNo.Objects;
using pellaNo.Web;
using MiniJSON;

namespace pellaNo.Manager
{

/// <summary>
/// One component drives both the local and the server save flows. Awake must run before anything
/// else, because the dirtiness and server-state maps it creates are indexed by bucket name without
/// key checks throughout the class.
/// </summary>
public class gtSaveGameManager : gtStaticComponent<gtSaveGameManager> {

    /// <summary>
    /// Fallback for the remote "save_serversave_interval" constant and the starting value of
    /// serverSaveRemainingSeconds. Update subtracts Time.deltaTime from it, so the unit is seconds.
    /// </summary>
    private const float DEF_SERVER_SAVE_INTERVAL = 24;
    /// <summary>
    /// Fallback for the remote "save_autosave_interval" constant, also in seconds. With both
    /// defaults, the server timer runs out on every second autosave.
    /// </summary>
    private const float DEF_AUTOSAVE_INTERVAL = 12;

    /// <summary>
    /// The UTF-8 bytes of this string are the Rijndael key in both SaveOneBucket and DecryptBucket,
    /// so the byte length must be a legal key size. Changing it makes every existing local and
    /// server save undecryptable.
    /// </summary>
    public static string CRYPT_KEY = "YOUR_SAVE_KEY_16";
    /// <summary>
    /// Block size in bits, applied to both the encryptor and the decryptor. The two must match, or
    /// FlushFinalBlock throws on load and the bucket counts as a critical failure.
    /// </summary>
    public static int CRYPT_BLOCK_SIZE = 128;

    /// <summary>
    /// Bucket names serve as event selectors, folder names and file name prefixes (for example
    /// "&lt;date&gt;/high/high.kk"). They are also the part before '_' in server file keys parsed
    /// by LoadSaveDataFromServer.
    /// </summary>
    public const string BUCKET_HIGHEST = "highest";
    public const string BUCKET_HIGH = "high";
    public const string BUCKET_MEDIUM = "medium";
    public const string BUCKET_LOW = "low";

    /// <summary>
    /// Transaction names for the reporting calls. Each Begin must be closed by an End or a Fail
    /// with the same string.
    /// </summary>
    public const string LOCAL_LOAD_FLOW = "LocalLoad";
    public const string LOCAL_SAVE_FLOW = "LocalSave";
    public const string SERVER_LOAD_FLOW = "ServerLoad";
    public const string SERVER_SAVE_FLOW = "ServerSave";

    /// <summary>
    /// PlayerPrefs key read by IsSaveDisabled. The default is 1, so saving stays enabled unless the
    /// key is explicitly set to 0.
    /// </summary>
    public static string SAVE_ENABLED_PLAYER_PREFS = "save_enabled";

    #region enumerators and delegates

    /// <summary>
    /// Update and TriggerSave refuse to save while the status is Uninitialized or IsLoading, so
    /// Load must reach a terminal status before any save can run. NoSaveDirectory counts as
    /// terminal.
    /// </summary>
    public enum LoadStatus {
        Uninitialized = 0,
        IsLoading = 1,
        LoadSucceeded = 2,
        LoadErrors = 3,
        LoadFailed = 4,
        NoSaveDirectory = 5
    }
    public delegate void LoadSaveDataFromServerCallback(bool success, string failureLoadingStatusText = null);
    public delegate void LoadSaveInfoFromServerCallback(gtSaveGameInfo[] info);
    /// <summary>
    /// Handlers get the bucket name and return false to veto the entire save. TriggerSaves calls
    /// each handler on its own so that a single false is not hidden by the others.
    /// </summary>
    public delegate bool SaveGameCallback(string bucket);
    public delegate void SaveGameCompleteCallback();
    /// <summary>
    /// Each bucket has its own event, and TriggerSave raises them highest first. Handlers are
    /// expected to call RegisterSaveData for that bucket while stateToSave exists.
    /// </summary>
    public event SaveGameCallback OnGameSaveLowTriggered;
    public event SaveGameCallback OnGameSaveMediumTriggered;
    public event SaveGameCallback OnGameSaveHighTriggered;
    public event SaveGameCallback OnGameSaveHighestTriggered;
    /// <summary>
    /// Raised after every finished local save and after CancelSave, so listeners are told the flow
    /// ended whether or not it succeeded.
    /// </summary>
    public event SaveGameCompleteCallback OnGameSaveComplete;

    #endregion

    #region fields

    /// <summary>
    /// Dated save folders read from index.json. Pop steps back to older entries during load
    /// fallback, and AddToday records a folder after each successful save.
    /// </summary>
    private gtSaveGameIndex localSaveIndex;

    private string pathToSave;

    private LoadStatus currentLoadStatus;
    /// <summary>
    /// Recoverable misses, such as a missing file, null data or a failed HTTP response. They are
    /// compared against loadTotalFilesLoaded to pick LoadFailed or LoadErrors.
    /// </summary>
    private int loadFailures;
    /// <summary>
    /// Broken data: an empty buffer, a decrypt or parse exception, missing META or a duplicate id.
    /// Any non-zero value prevents LoadSucceeded.
    /// </summary>
    private int loadCriticalFailures;
    /// <summary>
    /// Counts save objects accepted by ParseBucketJSON, not files. One bucket file holding 30
    /// objects adds 30.
    /// </summary>
    private int loadTotalFilesLoaded;
    /// <summary>
    /// Outstanding server downloads. Each response decrements it, and the response that brings it
    /// to zero evaluates the whole server load.
    /// </summary>
    private int queuedLoadFiles;

    private bool isSavingOn;
    private bool isLoading;

    /// <summary>
    /// Set by TriggerSave once dirty data sits in stateToSave. Update then starts SaveCoroutine,
    /// and OnLocalSaveComplete clears the flag.
    /// </summary>
    private bool isSaveReady;
    /// <summary>
    /// Whether the save in preparation should also upload. It is read in OnLocalSaveComplete and
    /// reset there or by CancelSave and Load.
    /// </summary>
    private bool pendingServerSave;
    /// <summary>
    /// Blocks SaveToServer while any server request this class sent is still outstanding. Each
    /// request's completion handler clears it.
    /// </summary>
    private bool activeServerRequest;

    /// <summary>
    /// The running SaveCoroutine enumerator. Non-null means a save is in progress: Load and
    /// WipeSaveData refuse, and Update holds the timers.
    /// </summary>
    private IEnumerator waitingForSave;
    private float serverSaveRemainingSeconds = DEF_SERVER_SAVE_INTERVAL;
    private float autoSaveRemaingSeconds = DEF_AUTOSAVE_INTERVAL;
    private PopupManager popupManager;

    /// <summary>
    /// Seeded with all four bucket keys in Awake and indexed directly when saving, so bucket names
    /// passed to RegisterSaveData should be these constants.
    /// </summary>
    private Dictionary<string, bool> localBucketDirtiness;
    /// <summary>
    /// Unlike the local flags this one is not cleared after a local save, so a bucket changed
    /// earlier keeps its server "update" marker until an upload clears it.
    /// </summary>
    private Dictionary<string, bool> serverBucketDirtiness;

    /// <summary>
    /// Flat map of uniqueId to saved object (including META), served by GetSaveData. Local loads
    /// fill it, and every local save rebuilds it from stateToSave.
    /// </summary>
    private Dictionary<string, Dictionary<string, object>> loadedState;
    /// <summary>
    /// Bucket, then uniqueId, then data. TriggerSave creates it fresh and OnLocalSaveComplete nulls
    /// it, and RegisterSaveData does nothing while it is null.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dictionary<string, object>>> stateToSave;
    /// <summary>
    /// When non-null, ParseBucketJSON stores loaded objects per bucket here instead of into
    /// loadedState. LoadSaveDataFromServer creates it to route downloaded buckets.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dictionary<string, object>>> loadedServerState;
    /// <summary>
    /// Per-bucket marker sent as "data" in the server save body. null means unchanged, "update"
    /// means rewritten and "delete" means the bucket should be removed.
    /// </summary>
    private Dictionary<string, string> stateForServer;
    /// <summary>
    /// Encrypted bytes of each bucket exactly as last written to disk. SaveToServerNoAWS uploads
    /// the highest entry.
    /// </summary>
    private Dictionary<string, byte[]> serverStateToWrite;
    /// <summary>
    /// Serialized JSON per bucket, prepared before SaveOneBucket, which reads it by key.
    /// </summary>
    private Dictionary<string, string> bucketJson;

    /// <summary>
    /// Kept in a field because a server load finishes in a later callback, not within Load.
    /// </summary>
    private LoadSaveDataFromServerCallback onLoadComplete;
    private string DebugServerId = "00000000-0000-0000-0000-000000000000";

    [SerializeField]
    private bool verbose = true;

    #endregion

    #region Properties

    /// <summary>
    /// These three salts are passed to Send for the save upload, the info request and the delete
    /// request respectively.
    /// </summary>
    public string SaveSalt { get; protected set;  }
    public string GetSalt { get; protected set; }
    public string DeleteSalt { get; protected set; }

    public static string SaveDirectory
    {
        get
        {
            // Ends with a slash, so other paths append folder names directly, for example
            // SaveDirectory + "high/".
            return Application.persistentDataPath + "/Save/";
        }
    }

    public static bool IsSaveDisabled
    {
        get
        {
            // Only debug builds can disable saving. In other builds the short-circuit returns
            // false before PlayerPrefs or the game manager flag are read.
            return gtApplication.IsDebugBuild() && (PlayerPrefs.GetInt(SAVE_ENABLED_PLAYER_PREFS, 1) == 0 || gtGameManager.Instance.savingDisabled);
        }
    }

    public string TestServerId {
        get {
            return DebugServerId;
        }
        set {
            DebugServerId = value;
        }
    }

    private int LastServerSaveTime {
        get {
            // Unix seconds of the last server save. OnInitialServerLoad compares it with the
            // server's save_time to decide which copy is newer.
            return PlayerPrefs.GetInt("save_time", 0);
        }
        set {
            PlayerPrefs.SetInt("save_time", value);
            // Flushed right away so the timestamp survives a crash before the next
            // PlayerPrefs.Save.
            PlayerPrefs.Save();
        }
    }

    private int LastServerSaveDay {
        get {
            // Only the day of the year is kept, so comparisons against today ignore the year.
            return gtTime.UnixTimeStampToDateTime((uint)LastServerSaveTime).DayOfYear;
        }
    }

    private int ServerSavesToday {
        get {
            return PlayerPrefs.GetInt("save_server_saves_today", 0);
        }
        set {
            PlayerPrefs.SetInt("save_server_saves_today", value);
            PlayerPrefs.Save();
        }
    }

    private bool ReachedDailyServerSaveMax {
        get {
            // The cap is off when the maximum is 0 or less. Example: maximum 3, last upload today
            // and a counter of 3 gives true, so Update stops uploading until the day changes.
            return MaxServerSavesPerDay > 0 && LastServerSaveDay == gtTime.UnixTimeStampToDateTime(gtTime.SecondsSince1970()).DayOfYear && ServerSavesToday >= MaxServerSavesPerDay;
        }
    }

    private int MaxServerSavesPerDay {
        get {
            // Remote constant with default 0, which ReachedDailyServerSaveMax treats as unlimited.
            return gtGameManager.Instance.GetGtComponent<gtNetworkManager>().RemoteConstantManager.Get<int>("save_max_daily_server_saves", 0);
        }
    }

    private float ServerSaveInterval {
        get {
            return gtGameManager.Instance.GetGtComponent<gtNetworkManager>().RemoteConstantManager.Get<float>("save_serversave_interval", DEF_SERVER_SAVE_INTERVAL);
        }
    }

    private float AutoSaveInterval {
        get {
            return gtGameManager.Instance.GetGtComponent<gtNetworkManager>().RemoteConstantManager.Get<float>("save_autosave_interval", DEF_AUTOSAVE_INTERVAL);
        }
    }

    #endregion

    #region Unity messages and helper functions

    // Use this for initialization
    public override void Awake() {

        // The maps must exist before the clean calls below, because markServerBucketsClean writes
        // into stateForServer and serverStateToWrite.
        stateForServer = new Dictionary<string, string>();
        serverStateToWrite = new Dictionary<string, byte[]>();
        localBucketDirtiness = new Dictionary<string, bool>();
        serverBucketDirtiness = new Dictionary<string, bool>();
        // Adds the four bucket keys set to false, and null server entries, so later direct
        // indexing by bucket does not throw.
        markLocalBucketsClean();
        markServerBucketsClean();
	}

    // Update is called once per frame
    public void Update() {
        if (IsSaveDisabled) {
            return;
        }

        // Saves run only after a load has reached a terminal status, so freshly loaded state is
        // never overwritten by defaults.
        if (isSavingOn && currentLoadStatus != LoadStatus.Uninitialized && currentLoadStatus != LoadStatus.IsLoading) {
            // Starts the coroutine once for each save TriggerSave prepared. The non-null check
            // stops a second copy from starting.
            if (isSaveReady && waitingForSave == null) {
                waitingForSave = SaveCoroutine();
                StartCoroutine(waitingForSave);
            }

            if (waitingForSave != null) {

                // Reset save intervals while in the middle of a larger save prepare task
                autoSaveRemaingSeconds = AutoSaveInterval;
                // The server timer is held only when this save will upload. Otherwise it simply
                // stops decreasing until the save ends.
                if (pendingServerSave) {
                    serverSaveRemainingSeconds = ServerSaveInterval;
                }
                return;
            }

            autoSaveRemaingSeconds -= Time.deltaTime;
            serverSaveRemainingSeconds -= Time.deltaTime;

            // Trigger a save if the timer is up
            if (autoSaveRemaingSeconds <= 0) {
                // An upload joins an autosave only when the server timer has also run out and the
                // daily cap is not reached. If nothing is dirty TriggerSave returns false and the
                // expired timer makes Update retry every frame.
                bool canSaveToServer = serverSaveRemainingSeconds <= 0 && !ReachedDailyServerSaveMax;
                TriggerSave(canSaveToServer);
            }
        }
    }

    public void ToggleSaving(bool toggle = true) {
        if (toggle) {
            gtCrittercism.LeaveBreadcrumb("Toggling saveing on");
        } else {
            gtCrittercism.LeaveBreadcrumb("Toggling saveing off");
        }

        isSavingOn = toggle;
    }

    /// <summary>
    /// Returns true when a save was queued or written. Because &amp;&amp; binds tighter than ||,
    /// singleFrame alone passes the gate even before a load or while another save is prepared.
    /// </summary>
    public bool TriggerSave(bool serverSave = true, bool singleFrame = false, bool ignoreDirty = false, bool quiet = false) {

        if (IsSaveDisabled) {
            return false;
        }

        if (isSavingOn && isSaveReady == false && currentLoadStatus != LoadStatus.Uninitialized && currentLoadStatus != LoadStatus.IsLoading || singleFrame) {

            // Safty first!
            if (OnGameSaveHighestTriggered == null 
                && OnGameSaveHighTriggered == null
                && OnGameSaveMediumTriggered == null
                && OnGameSaveLowTriggered == null) {

                // With no subscribers stateToSave would stay empty, and OnLocalSaveComplete treats
                // an empty result as a failed save, so the save is refused here.
                if (verbose && !quiet) gtLogger.LogWarning("Save", "Failed to trigger a save...");
                return false;
            }

            // A fresh map, because RegisterSaveData only records while stateToSave is non-null.
            // The handlers invoked by TriggerSaves below fill it.
            stateToSave = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();

            // A veto in any bucket stops the remaining buckets. TriggerSaves has already called
            // CancelSave, so only false is returned here.
            TriggerSaveStatus highestStatus = TriggerSaves(OnGameSaveHighestTriggered, BUCKET_HIGHEST);
            if (highestStatus == TriggerSaveStatus.Cancel) { 
                return false; 
            }

            TriggerSaveStatus highStatus = TriggerSaves(OnGameSaveHighTriggered, BUCKET_HIGH);
            if (highStatus == TriggerSaveStatus.Cancel) { return false; }

            TriggerSaveStatus mediumStatus = TriggerSaves(OnGameSaveMediumTriggered, BUCKET_MEDIUM);
            if (mediumStatus == TriggerSaveStatus.Cancel) { return false; }

            TriggerSaveStatus lowStatus = TriggerSaves(OnGameSaveLowTriggered, BUCKET_LOW);
            if (lowStatus == TriggerSaveStatus.Cancel) { return false; }

            // Only do a save if we have changes
            if (highestStatus == TriggerSaveStatus.Changes 
                || highStatus == TriggerSaveStatus.Changes
                || mediumStatus == TriggerSaveStatus.Changes
                || lowStatus == TriggerSaveStatus.Changes ) {

                // The local-save transaction starts only when something is dirty. Clean saves
                // return false without opening one.
                gtCrittercism.BeginTransaction(LOCAL_SAVE_FLOW);

                // Whether to upload is fixed at this point. An Update-driven autosave passes its
                // canSaveToServer through, and a server-disabled flag overrides it.
                pendingServerSave = serverSave && !gtGameManager.Instance.savingServerDisabled;
                // An immediate write happens only while saving is on. Otherwise the save is marked
                // ready, but Update will not start it until isSavingOn is true.
                if (singleFrame && isSavingOn) {
                    SaveInOneFrame(ignoreDirty, true);
                } else {
                    isSaveReady = true;
                }

                return true;

            }

            // Every handler agreed but no bucket was dirty, so nothing is written and no
            // transaction was begun.
            return false;

        } else {
            return false;
        }
    }

    /// <summary>
    /// Without forceCancel a running coroutine keeps going and only the queued save is dropped. The
    /// local-save transaction is failed if a coroutine was stopped, or ended if none was running.
    /// </summary>
    public void CancelSave(bool forceCancel = false) {
        if (verbose) gtLogger.LogWarning("Save", "Save was cancelled");
        isSaveReady = false;
        pendingServerSave = false;

        if (bucketJson != null) { bucketJson.Clear(); }

        // if we have a waiting for save, stop it!
        if (waitingForSave != null && forceCancel) {
            StopCoroutine(waitingForSave);
            waitingForSave = null;
            gtCrittercism.LeaveBreadcrumb("Save was cancelled and co-routine was stopped.");
            gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);

        // Pending task was cancelled, those break us out of the save flow.
        } else if (waitingForSave == null) {
            gtCrittercism.EndTransaction(LOCAL_SAVE_FLOW);
        }

        if (OnGameSaveComplete != null) {
            OnGameSaveComplete();
        }
    }

    public bool WipeSaveData(string fileName = "") {
        // Refuses while a save coroutine is running, so files are not deleted underneath
        // SaveOneBucket.
        if (waitingForSave == null) {
            gtCrittercism.LeaveBreadcrumb("Wipe Save");
            if (verbose) gtLogger.Log("Save", "Deleting all .json files from load path {0}.", SaveDirectory);

            if (Directory.Exists(SaveDirectory)) {
                // Removes every dated folder, the root buckets and index.json at once.
                Directory.Delete(SaveDirectory, true);
            }

            // The values to keep are read before DeleteAll. A key that was never set reads as 0 or
            // empty and is written back that way.
            int gemsToRestore = PlayerPrefs.GetInt("GemsToRestore");
            int cashToRestore = PlayerPrefs.GetInt("CashToRestore");
            int abGroup = PlayerPrefs.GetInt("ab_group");
            int soundIsOff = PlayerPrefs.GetInt("sound_is_off");
            int notifsAreOff = PlayerPrefs.GetInt("notifs_are_off");
            int goalPreviewIsOff = PlayerPrefs.GetInt("goal_previews_are_off");
            string installVersion = PlayerPrefs.GetString("install_version");
            string cachedBundle = PlayerPrefs.GetString(gtGameManager.Instance.CachedBundlePrefsKey);

            PlayerPrefs.SetString("player_id", string.Empty);
            PlayerPrefs.DeleteAll();

            PlayerPrefs.SetInt("GemsToRestore", gemsToRestore);
            PlayerPrefs.SetInt("CashToRestore", cashToRestore);
            PlayerPrefs.SetInt("ab_group", abGroup);
            PlayerPrefs.SetInt("sound_is_off", soundIsOff);
            PlayerPrefs.SetInt("notifs_are_off", notifsAreOff);
            PlayerPrefs.SetInt("goal_previews_are_off", goalPreviewIsOff);
            PlayerPrefs.SetString(gtGameManager.Instance.CachedBundlePrefsKey, cachedBundle);
            PlayerPrefs.SetString("install_version", installVersion);
            // Flushes so the wipe and the restored keys persist even if the app quits right away.
            PlayerPrefs.Save();

            return true;
        }

        return false;
    }

    /// <summary>
    /// A dirty registration marks the bucket for both local and server saving. A clean one never
    /// clears an earlier dirty mark within the same save.
    /// </summary>
    public void RegisterSaveData(gtSaveFile saveData, string bucket, bool isDirty) {
        if (stateToSave != null) {
            if (isDirty) {
                localBucketDirtiness[bucket] = true;
                serverBucketDirtiness[bucket] = true;
            }

            if (stateToSave.ContainsKey(bucket) == false) {
                stateToSave.Add(bucket, new Dictionary<string, Dictionary<string, object>>());
            }
            // When the same id is registered twice for a bucket, the later data replaces the
            // earlier data after an error is logged.
            if (stateToSave[bucket].ContainsKey(saveData.MetaData.UniqueId)) {
                // handle duplication
                gtLogger.LogError("Save", "stateToSave[{0}] already contains key {1}", bucket, saveData.MetaData.UniqueId);

                stateToSave[bucket].Remove(saveData.MetaData.UniqueId);
                stateToSave[bucket].Add(saveData.MetaData.UniqueId, saveData.Data);
            } else {
                stateToSave[bucket].Add(saveData.MetaData.UniqueId, saveData.Data);
            }
        }
}

#endregion

#region public functions

    public void Load(LoadSaveDataFromServerCallback onLoadComplete = null) {
        // Ignored while a save is running or a load is already in progress. The caller's callback
        // is not stored or invoked in that case.
        if (waitingForSave != null || currentLoadStatus == LoadStatus.IsLoading) {
            return;
        }

        this.onLoadComplete = onLoadComplete;

        currentLoadStatus = LoadStatus.IsLoading;
        // The server is asked first only when a non-empty player id is stored and server saving is
        // enabled. Otherwise the load is purely local and synchronous.
        if (PlayerPrefs.HasKey("player_id") && !string.IsNullOrEmpty(PlayerPrefs.GetString("player_id")) && !gtGameManager.Instance.savingServerDisabled) {
            LoadSaveInfoFromServer(OnInitialServerLoad,
                PlayerPrefs.GetString("player_id")
            );
        } else {
            LoadSaveLocally();
        }

        // Drops any save prepared before the load, so Update cannot write the old stateToSave over
        // the state just loaded.
        isSaveReady = false;
        pendingServerSave = false;
    }

    /// <summary>
    /// Runs synchronously and always reports true to the callback, even when files failed. Callers
    /// must check currentLoadStatus for the real outcome.
    /// </summary>
    private void LoadSaveLocally() {
        gtCrittercism.BeginTransaction(LOCAL_LOAD_FLOW);

        if (LoadSaveIndexList()) {
            // A readable index with a latest entry loads that dated folder. Everything else falls
            // back to the root save directly under SaveDirectory.
            if (localSaveIndex != null && localSaveIndex.GetLatestSaveDateTime() != null) {
                LoadLocalFiles(localSaveIndex.GetLatestSaveDateTime());
            } else {
                gtLogger.LogError("Save", "Failed to load save index! Defaulting to the root save!");
                LoadLocalFiles(null, true);
            }
        } else {
            gtLogger.LogError("Save", "Failed to load save index! Defaulting to the root save!");
            LoadLocalFiles(null, true);
        }


        if (onLoadComplete != null) {
            onLoadComplete(true);
        }
    }

    #endregion

    #region On Load

    private void OnInitialServerLoad(gtSaveGameInfo[] saveInfo) {
        // A null array covers a failed request, an unparsable response and an empty response, and
        // all three fall back to the local save.
        if (saveInfo == null) {
            LoadSaveLocally();
            return;
        }

        if (saveInfo.Length > 1) {
            // issue a warning, shouldn't happen
            if (verbose) {
                gtLogger.LogWarning("save", "Found more than one save for OnInitialServerLoad. This shouldn't be happening! Using save file index zero.");
            }
            gtCrittercism.LeaveBreadcrumb("Found more than 1 server save for a single player");
        }

        // Only the first entry is used. Its meta must contain player_id, auth_code, iv and
        // save_time, or the dictionary lookups throw.
        string playerId = (string)saveInfo[0].meta["player_id"];
        string authCode = (string)saveInfo[0].meta["auth_code"];
        string iv = (string)saveInfo[0].meta["iv"];
        // Convert.ToInt32 is used because MiniJSON yields integers as long, which a direct (int)
        // cast would reject.
        int saveTimestamp = Convert.ToInt32(saveInfo[0].meta["save_time"]);
        string gameVersion = saveInfo[0].meta.ContainsKey("game_version") ? (string)saveInfo[0].meta["game_version"] : null;

        // The server's iv is stored even when the local copy is chosen next, and LoadLocalFiles
        // decrypts with this PlayerPrefs value.
        PlayerPrefs.SetString("iv", iv);

        // if the save seems to be from the correct user, try and compare timestamps with local save
        if ( playerId == PlayerPrefs.GetString("player_id") &&
             authCode == PlayerPrefs.GetString("auth_code") &&
             saveTimestamp > PlayerPrefs.GetInt("save_time")) {
            gtCrittercism.BeginTransaction(SERVER_LOAD_FLOW);
            // if the file being loaded was saved by a version of the game greater than what the app was built with, force update
            if (!string.IsNullOrEmpty(gameVersion) && gameVersion != gtApplication.GetAppVersion() && gtGameManager.Instance.VersionStatus != gtGameVersionCheck.VersionStatus.UpToDate) {
                gtCrittercism.LeaveBreadcrumb("Server save was out of date, aborting load.");
                if (onLoadComplete != null) {
                    onLoadComplete(false);
                }
                ForceUpdate(gameVersion, gtApplication.GetAppVersion());
                gtCrittercism.EndTransaction(SERVER_LOAD_FLOW);
            } else {
                // this server save is considered newer, load it!
                gtCrittercism.LeaveBreadcrumb("Load a server save over the local save");
                // The whole info array goes along as savesToDelete, so a successful load deletes
                // the other listed accounts' saves.
                LoadSaveDataFromServer(saveInfo[0], onLoadComplete, saveInfo);

                // Clean v0.9 save files
                if (!string.IsNullOrEmpty(gameVersion) && gameVersion == "0.9.0") {
                    PlayerPrefs.SetInt("saveCleanVersion_server", 1);
                }
            }
        } else {
            LoadSaveLocally();
        }
    }

    private void ForceUpdate(string saveVersion, string appVersion) {
        // Only logs the version mismatch; the load has already been aborted by the caller.
        if (verbose) gtLogger.LogWarning("Saving", "Your game was last saved by a newer version. You must update to continue playing on this device. {0} :: {1}", saveVersion, appVersion);
    }

    private void HandleClickEvent(string buttonTitle) {
        gtGameManager.Instance.OpenAppStorePage();
    }

    #endregion

    #region delegate functions

    public object GetSaveData(string metaKey) {
        // Returns the stored object (META plus data) for the id, or null when it is absent or a
        // load is in progress. loadedState exists only after a local load or a local save, so call
        // this after Load.
        if (currentLoadStatus != LoadStatus.IsLoading) {
            if (loadedState.ContainsKey(metaKey)) {
                return loadedState[metaKey];
            } 
        } else {
            if (verbose) {
                gtLogger.LogWarning("Save", "Warning: Tried to get save data ({0}) while manager was not loaded", metaKey);
            }
        }

        return null;
    }

    #endregion

    #region server functions

    /// <summary>
    /// Sends a POST to "/wipe_data/{accountId}". The outcome is only logged by
    /// OnDeleteSaveDataFromServerComplete.
    /// </summary>
    public void DeleteSaveDataFromServer(gtSaveGameInfo saveToDelete) {

        if (gtGameManager.Instance.savingServerDisabled) {
            gtLogger.LogError("Save", "Unable to delete. Server saving disabled.");
            return;
        }

        if (saveToDelete == null || string.IsNullOrEmpty(saveToDelete.accountId)   ) {
            gtLogger.LogError("Save", "Can't delete null save.");
            return;
        }

        if (verbose) {
            gtLogger.Log("Deleting save file for ID: " + saveToDelete.accountId);
        }

        gtRequest request = gtRequest.GetRequestGameObject("DeleteServerSave");
        request.Init(-1, true, true);
        request.SetEndpoint("/wipe_data/" + saveToDelete.accountId);
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += OnDeleteSaveDataFromServerComplete;
        request.Send(DeleteSalt);
    }

#endregion

#region local load

    /// <summary>
    /// Returns true when at least one index entry names an existing folder. Each kind of failure
    /// logs a different numbered reason, and exceptions are reported and turned into false.
    /// </summary>
    protected bool LoadSaveIndexList() {

        try {
            localSaveIndex = new gtSaveGameIndex();

            string pathToIndex = string.Format("{0}/index.json", SaveDirectory);
            if (File.Exists(pathToIndex) == false) {
                gtLogger.LogError("Save", "Failed to load the save index!  Reason 1");
                return false;
            }

            string json = File.ReadAllText(pathToIndex);
            if (string.IsNullOrEmpty(json)) {
                gtLogger.LogError("Save", "Failed to load the save index!  Reason 2");
                return false;
            }
            
            object deserializedJSON = Json.Deserialize(json);
            if (deserializedJSON == null) {
                gtLogger.LogError("Save", "Failed to load the save index!  Reason 3");
                return false;
            }

            List<object> arrJSON = deserializedJSON as List<object>;
            if (arrJSON == null) {
                gtLogger.LogError("Save", "Failed to load the save index!  Reason 4");
                return false;
            }

            bool badIndex = true;
            // Entries are walked from the end of the array. Each entry has its version part
            // stripped before the folder check, and only entries whose folder still exists are
            // added.
            for (int i = arrJSON.Count - 1; i >= 0; i--) {
                object saveDateTime = arrJSON[i];

                try {
                    string dateTimeString = (string)saveDateTime;
                    if (string.IsNullOrEmpty(dateTimeString) == false && Directory.Exists(SaveDirectory + localSaveIndex.RemoveVersionFromDateTimeString(dateTimeString))) {
                        localSaveIndex.AddItem(dateTimeString);
                        badIndex = false;
                    }
                } catch (Exception castException) {
                    gtCrittercism.LogHandledException(castException);
                }
            }

            if (badIndex == true) {
                gtLogger.LogError("Save", "Failed to load the save index!  Reason 5");
                return false;
            }
            
            return true;
        } catch (Exception error) {
            gtCrittercism.LogHandledException(error);
            gtLogger.LogError("Save", "Failed to load the save index, somewhere we threw an exception!");
            return false;
        }
    }

    /// <summary>
    /// Rewrites index.json from localSaveIndex, truncating the old file through FileMode.Create.
    /// Returns false only on a write exception or a non-writable stream.
    /// </summary>
    protected bool WriteLocalSaveIndex() {
        if (localSaveIndex == null) { return false; }

        string jsonString = localSaveIndex.ToJSON();
        string pathToIndex = string.Format("{0}/index.json", SaveDirectory);
        FileStream file = new FileStream(pathToIndex, FileMode.Create, FileAccess.Write, FileShare.Write);
        if (file.CanWrite) {
            // The true argument only affects GetPreamble. GetBytes emits no byte order mark, so
            // the file is plain UTF-8 JSON.
            byte[] info = new UTF8Encoding(true).GetBytes(jsonString);
            try {
                file.Write(info, 0, info.Length);
                file.Close();
                file.Dispose();
            } catch (Exception writeError) {
                gtLogger.LogError("Save", "FileStream threw an exception, {0}", writeError.Message);
                return false;
            }
        } else {
            gtLogger.LogError("Save", "You do not have write permission for {0}", pathToIndex);
            return false;
        }

        return true;
    }

    protected string GetTempBucketPathForAWS(string bucket) {
        return Application.temporaryCachePath + "/tmp_saves_" + bucket;
    }

    /// <summary>
    /// With ignoreDate the path is the root copy "Save/high/high.kk". Otherwise it is
    /// "Save/&lt;yyyy-MM-dd&gt;/high/high.kk", with a missing date meaning today, and a suffix such
    /// as ".temp" gives "high.temp.kk".
    /// </summary>
    protected string GetBucketSavePath(string bucket, DateTime? date = null, bool ignoreDate = false, string suffix = "") {
        // Get path and filename
        string fileName = string.Format("{0}{1}.kk", bucket, suffix);
        if (ignoreDate) {
            return string.Format("{0}{1}/{2}", SaveDirectory, bucket, fileName);
        }

        if (date == null) {
            date = DateTime.Today;
        }

        string dateString = date.Value.ToString("yyyy-MM-dd");
        return string.Format("{0}{1}/{2}/{3}", SaveDirectory, dateString, bucket, fileName);
        
    }

    /// <summary>
    /// With ignoreDate this returns SaveDirectory itself whatever the bucket, so root loads only
    /// check that the save root exists. The default empty bucket gives today's dated folder.
    /// </summary>
    protected string GetSaveLocation(string bucket = "", DateTime? date = null, bool ignoreDate = false) {
        // Get path and filename
        if (ignoreDate) {
            return SaveDirectory;
        }

        if (date == null) {
            date = DateTime.Today;
        }

        string dateString = date.Value.ToString("yyyy-MM-dd");
        return string.Format("{0}{1}/{2}", SaveDirectory, dateString, bucket);
    }

    /// <summary>
    /// Creates the root and today's dated folder. CreateDirectory does nothing for folders that
    /// already exist, so it is safe to call on every save.
    /// </summary>
    protected void CreateSaveLocation() {
        Directory.CreateDirectory(SaveDirectory);
        Directory.CreateDirectory(GetSaveLocation());
    }

    /// <summary>
    /// Reports the exception and fails the local-load transaction. It returns false so callers can
    /// hand the result straight back.
    /// </summary>
    protected bool LogLoadFail(Exception e, string popupMessage = null) {
        gtCrittercism.LogHandledException(e);
        gtCrittercism.FailTransaction(LOCAL_LOAD_FLOW);

        return false;
    }

    /// <summary>
    /// Loads only the highest bucket and recurses through fallbacks. A missing dated folder or a
    /// failed load pops the index to the next entry, and an exhausted index ends with the root save
    /// (ignoreDate). Counters and loadedState are reset on each call, so only the final attempt's
    /// data remains.
    /// </summary>
    protected virtual void LoadLocalFiles(DateTime? date = null, bool ignoreDate = false) {
        loadFailures = 0;
        loadCriticalFailures = 0;
        loadTotalFilesLoaded = 0;

        // Clear existing data if any
        loadedState = new Dictionary<string, Dictionary<string, object>>();

        if (verbose) {
            gtLogger.Log("Save", "Beginning load of JSON files, from load path {0}", GetSaveLocation(BUCKET_HIGHEST, date, ignoreDate));
        }

        string fullPath = GetSaveLocation(BUCKET_HIGHEST, date, ignoreDate);
        // In the root case fullPath is SaveDirectory, so this branch also covers loading
        // "Save/highest/highest.kk".
        if (Directory.Exists(fullPath)) {
            byte[] iv = Convert.FromBase64String(PlayerPrefs.GetString("iv"));
            LoadBucketFile(iv, BUCKET_HIGHEST, date, ignoreDate);
        } else {
        
            // The dated folder is missing but the save root exists, so an older folder or the root
            // save may still load.
            if (Directory.Exists(SaveDirectory)) {
                if (date == null) {
                    string loadLogData = "Failed to load saves from index because date is null!";
                    LogLoadFail(new Exception(loadLogData), loadLogData);
                    LoadLocalFiles(null, true);
                    return;
                }

                // If Pop succeeds, the load is retried with the index's new latest entry.
                if (localSaveIndex != null && localSaveIndex.Pop()) {
                    
                    string loadLogData = "Failed to load a save from index, trying next index.";
                    LogLoadFail(new Exception(loadLogData), loadLogData);
                    LoadLocalFiles(localSaveIndex.GetLatestSaveDateTime());
                    return;
                }
                
                string loadDataLog = "Failed to load saves from index because we ran out of files to try!";
                LogLoadFail(new Exception(loadDataLog), loadDataLog);
                LoadLocalFiles(null, true);
            	return;
            }

            // Reached only when the save root itself is missing, such as on a fresh install or
            // after WipeSaveData.
            currentLoadStatus = LoadStatus.NoSaveDirectory;
            if (verbose) {
                gtLogger.LogWarning("Save", "Save directory does not exist, no save files will be loaded.");
            }
            gtCrittercism.LeaveBreadcrumb("No save directory to load from");
        }

        if (currentLoadStatus != LoadStatus.NoSaveDirectory) { 

            // Example: 0 failures and 0 objects loaded gives LoadFailed because 0 >= 0, while 1
            // failure against 5 objects gives LoadErrors.
            if (loadFailures >= loadTotalFilesLoaded) {
                currentLoadStatus = LoadStatus.LoadFailed;

                string loadLogData = string.Format("Load Failed! Load Failures: {0}, Critical Failures: {1}", loadFailures, loadCriticalFailures, loadTotalFilesLoaded);
                LogLoadFail(new Exception(loadLogData), loadLogData);
            } else if (loadFailures > 0 || loadCriticalFailures > 0) {
                currentLoadStatus = LoadStatus.LoadErrors;

                string loadLogData = string.Format("Load Errors Occured Files Loaded: {2}, Load Failures: {0}, Critical Failures: {1}", loadFailures, loadCriticalFailures, loadTotalFilesLoaded);
                LogLoadFail(new Exception(loadLogData), loadLogData);
            } else {
                currentLoadStatus = LoadStatus.LoadSucceeded;
                if (verbose) {
                    gtLogger.LogSuccess("Save", "Save Data LOAD SUCCESS!");
                }
                gtCrittercism.LeaveBreadcrumb("Save Data Load success");
                gtCrittercism.EndTransaction(LOCAL_LOAD_FLOW);
            }

        } else if (currentLoadStatus == LoadStatus.NoSaveDirectory) {
            // This is fine, it just means we don't have any save data to begin with!
            if (verbose) {
                gtLogger.LogWarning("Save", "Unable to load save because no save directory exists, likely fresh install.");
            } 

            gtCrittercism.LeaveBreadcrumb("Save Data Load failed, no save directory");
            gtCrittercism.EndTransaction(LOCAL_LOAD_FLOW);

        } else {
            gtLogger.LogError("Save", "Failed to load (some) save data because directory did not exist! Files Loaded: {2}, Load Failures: {0}, Critical Failures: {1}", loadFailures, loadCriticalFailures, loadTotalFilesLoaded);
        }

        // A dated attempt that did not succeed falls back to an older folder, or to the root save
        // once Pop has nothing left.
        if (currentLoadStatus != LoadStatus.LoadSucceeded && currentLoadStatus != LoadStatus.NoSaveDirectory && ignoreDate == false) {
            // we failed out of a load so we need to walk backwards through the save directories until we run out to attempt to load backed up saves
            // if we get past the save list, we should just load the root save
            gtCrittercism.LeaveBreadcrumb("Try and Load a backup save");

            if (localSaveIndex != null) {
                if (localSaveIndex.Pop() == true) {
                    gtLogger.LogError("Save","Trying to load next save version since previous one failed.");
                    LoadLocalFiles(localSaveIndex.GetLatestSaveDateTime());
                } else {
                    gtLogger.LogError("Save", "Trying to load default save from root directory");
                    LoadLocalFiles(null, true);
                }
            }
        } else if (currentLoadStatus != LoadStatus.LoadSucceeded && currentLoadStatus != LoadStatus.NoSaveDirectory && ignoreDate == true) {
            gtCrittercism.LeaveBreadcrumb("Failed to load any save files.");
            gtCrittercism.FailTransaction(LOCAL_LOAD_FLOW);
        }
    }

    /// <summary>
    /// Returns true only when the root-level file for the bucket existed and was deleted. The
    /// directory check uses the save root, because GetSaveLocation ignores the bucket when
    /// ignoreDate is set.
    /// </summary>
    private bool CleanOutOldBucket(string bucket) {
        if (Directory.Exists(GetSaveLocation(bucket, null, true))) {
            if (verbose) {
                gtLogger.Log("save", "Save bucket '{0}' is no longer required, deleting it.", bucket);
            }

            string filePath = GetBucketSavePath(bucket, null, true);
            if (File.Exists(filePath)) {
                try {
                    File.Delete(filePath);
                    if (verbose) {
                        gtLogger.LogSuccess("save", "Succesfully deleted {0} save bucket.", bucket);
                    }
                    return true;
                } catch (Exception e) {
                    if (verbose) {
                        gtLogger.LogWarning("save", "Failed to delete old save bucket {0}, message: {1}", bucket, e.Message);
                    }
                    // not a blocker. return false later!
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A missing main file is recovered first from the .temp file left by an interrupted write,
    /// then from the .bak file left by an interrupted replace. Only if both are absent does it
    /// count a failure.
    /// </summary>
    protected virtual void LoadBucketFile(byte[] iv, string bucket, DateTime? date = null, bool ignoreDate = false) {
        string dir = GetSaveLocation(bucket, date, ignoreDate);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
            loadFailures++;
            gtLogger.LogError("Save", "Save bucket '{0}' does not exist at path '{1}'.", bucket, GetSaveLocation(bucket, null, false));
            return;
        }

        string filePath = GetBucketSavePath(bucket, date, ignoreDate);
        string tempFilePath = GetBucketSavePath(bucket, date, ignoreDate, ".temp");
        string backupFilePath = GetBucketSavePath(bucket, date, ignoreDate, ".bak");
        try {
            // The temp file is copied into place before it is deleted, so a crash in between still
            // leaves a loadable main file.
            if (!File.Exists(filePath) && File.Exists(tempFilePath)) { // we were possibly saving when we crashed, swap the temp file into place!
                File.Copy(tempFilePath, filePath);
                try {
                    File.Delete(tempFilePath);
                } catch (Exception) {
                    // ignored
                }
            } else if (!File.Exists(filePath) && File.Exists(backupFilePath)) { // we were possibly replacing when we crashed, so instead of the backup failing to load, load the backup file we just replaced by copying it to the main file name
                // The backup is copied, not moved, so it stays available if this load fails too.
                File.Copy(backupFilePath, filePath);
            } else if (!File.Exists(filePath)) { // we have no file to load from!
                loadFailures++;
                LogLoadFail(new Exception("Failed to find a file for '" + bucket + "'"));

                return;
            }

            byte[] data = File.ReadAllBytes(filePath);
            DecryptBucket(iv, data, bucket);

        } catch (Exception e) {
            loadFailures++;
            LogLoadFail(e, "Failed to load file from " + filePath);
        }
    }

    /// <summary>
    /// Reverses SaveOneBucket: Rijndael decrypt with CRYPT_KEY and the iv, zlib inflate, UTF-8
    /// decode, MiniJSON parse, then ParseBucketJSON. A wrong key or iv usually throws on
    /// FlushFinalBlock and is counted as a critical failure.
    /// </summary>
    protected virtual void DecryptBucket(byte[] iv, byte[] info, string bucket = null) {
        if (info == null) {
            loadFailures++;
            if (verbose) {
                gtLogger.LogWarning("save", "Loading NULL data from byte buffer - production!");
            }
            return;
        }

        // An empty file is treated as corruption, unlike null data, which only counts as an
        // ordinary failure.
        if (info.Length == 0) {
            loadCriticalFailures++;
            gtLogger.LogError("save", "Corrupted save in bucket {0}!", bucket);
            return;
        }

        MemoryStream outStream = null;
        CryptoStream cryptoStream = null;

        try {
            RijndaelManaged crypter = new RijndaelManaged();
            crypter.Key = Encoding.UTF8.GetBytes(CRYPT_KEY);
            crypter.IV = iv;
            crypter.BlockSize = CRYPT_BLOCK_SIZE;

            if (crypter.IV == null) {
                loadCriticalFailures++;

                gtLogger.LogError("save", "Error! IV was null, abort!");
                return;
            }

            outStream = new MemoryStream();
            // In Write mode the ciphertext written in is decrypted into outStream. FlushFinalBlock
            // processes the last block and removes its padding.
            cryptoStream = new CryptoStream(outStream, crypter.CreateDecryptor(), CryptoStreamMode.Write);

            cryptoStream.Write(info, 0, info.Length);
            cryptoStream.FlushFinalBlock();

            // prepare the text file
            info = outStream.ToArray();
            byte[] decompressed = gtCompression.Uncompress(info, 0, 0, CompressionType.ZLib);

            string text = new UTF8Encoding(true).GetString(decompressed);
            
            // turn the text file into json
            object json = Json.Deserialize(text);
            ParseBucketJSON(json, bucket);
        } catch (Exception e) {
            loadCriticalFailures++;
            LogLoadFail(e, "Failed to decrypt '" + bucket + "' bucket");
            try {
                // Attempt to close the streams now before we throw
                if (cryptoStream != null) {
                    cryptoStream.Close();
                }
                if (outStream != null) {
                    outStream.Close();
                }
            } catch (Exception) {
                // do nothing
            }
        }
    }
    
    // ParseBucketJSON
    protected virtual void ParseBucketJSON(object json, string bucket = null) {
        // Expects an object whose values are objects that each carry a META entry. A value that is
        // not such an object fails the cast in the foreach, and DecryptBucket catches that as a
        // critical failure.
        if (json == null) {
            gtLogger.LogError("Save","Failed to read save data!");
            loadFailures++;
        } else {
            // make sure this is a dictionary
            if (json.GetType() != typeof(Dictionary<string, object>)) { loadFailures++; }

            // Make sure the json is a dictionary
            Dictionary<string, object> topLevelDictionary = json as Dictionary<string, object>;
            if (topLevelDictionary == null) {
                loadFailures++;
                gtLogger.LogError("Save", "Load failure in bucket {0} json is not a valid dictionary", bucket);
                return;
            }

            // we need to iterate over the dictionary here
            foreach (Dictionary<string, object> saveObject in topLevelDictionary.Values) {
                if (saveObject.ContainsKey("META") == false) {
                    loadCriticalFailures++;
                    continue;
                }

                gtSaveMetaData metaData;
                try {
                    // Only gtException is handled here. Any other exception escapes to
                    // DecryptBucket and ends parsing of the whole bucket.
                    metaData = new gtSaveMetaData((Dictionary<string, object>)saveObject["META"]);
                } catch (gtException e) {
                    // Unique id was bad! Clobbered save data, or just plain broken.
                    gtLogger.LogError("Save", "SaveMetaData was invalid beacuse {0} aborting file load!", e.Message);
                    loadCriticalFailures++;
                    continue;
                }

                if (loadedServerState == null) {
                    // On local loads every bucket shares one flat map, so ids must be unique
                    // across buckets or the later object is rejected.
                    if (loadedState.ContainsKey(metaData.UniqueId) == true) {
                        // there is already a key for the unique id
                        gtLogger.LogError("Save", "Load failed because save id '{0}' already exists in loaded data. Don't share keys across buckets!", metaData.UniqueId);
                        loadCriticalFailures++;
                        continue;
                    }
                    loadedState.Add(metaData.UniqueId, saveObject);
                } else if (string.IsNullOrEmpty(bucket) == false) {
                    // Server loads keep one map per bucket, so the duplicate check applies within
                    // a bucket only, and objects arriving without a bucket name are still counted.
                    if (loadedServerState.ContainsKey(bucket) == false) {
                        loadedServerState.Add(bucket, new Dictionary<string, Dictionary<string, object>>());
                    }
                    if (loadedServerState[bucket].ContainsKey(metaData.UniqueId) == true) {
                        // there is already a key for the unique id
                        gtLogger.LogError("Save", "Load failed because save id '{0}' already exists in loaded server data. Don't share keys across buckets!", metaData.UniqueId);
                        loadCriticalFailures++;
                        continue;
                    }
                    loadedServerState[bucket].Add(metaData.UniqueId, saveObject);
                }

                loadTotalFilesLoaded += 1;
            }
        }
    }

#endregion

#region on server load/save

    /// <summary>
    /// Sends a POST to "/save_get_multiple/" with the labels as "account_ids". When server saving
    /// is disabled it returns without calling onLoad, so callers must check that flag first, as
    /// Load does.
    /// </summary>
    public void LoadSaveInfoFromServer(LoadSaveInfoFromServerCallback onLoad, params string[] labels) {
        if (gtGameManager.Instance.savingServerDisabled) {
            gtLogger.LogError("Save", "Failed to load save. Server saving disabled.");
            return;
        }

        activeServerRequest = true;

        gtRequest request = gtRequest.GetRequestGameObject("loadFromServer");

        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("account_ids", labels);
        request.Init(-1, true, true);
        request.BodyData = Json.Serialize(body, false);
        request.SetEndpoint("/save_get_multiple/");
        request.Method = gtRequest.RequestMethod.Post;
        // The closure carries onLoad to the completion, because the request outlives this call.
        request.CallOnComplete += delegate(gtResponse response) {
            OnLoadSaveInfoFromServerComplete(response, onLoad);
        };
        request.Send(GetSalt);
    }

    protected void OnLoadSaveInfoFromServerComplete(gtResponse response, LoadSaveInfoFromServerCallback onLoad) {
        // Cleared for every status, so a failed info request does not block later uploads.
        activeServerRequest = false;
        
        gtSaveGameInfo[] loadSaveInfo = null;

        if (response.StatusCode == 200) {
            if (verbose) {
                gtLogger.LogSuccess("Save", "SERVER LOAD INFO RESPONSE SUCCESS!");
            }

            // we could have more than one save game? I don't think this is correct. This is probably a bug.
            loadSaveInfo = ParseLoadResponseJSON(response.ResponseString);
        } else {
            gtLogger.LogError("Save", "Server Load Info failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }

        if (loadSaveInfo == null) {
            gtLogger.LogError("Save", "gtSaveGameInfo loaded from server is null. Aborting load!");
        }

        if (onLoad != null) {
            onLoad(loadSaveInfo);
        }

    }

    /// <summary>
    /// Any malformed entry makes the whole parse return null rather than a partial array, and an
    /// empty object also yields null.
    /// </summary>
    protected gtSaveGameInfo[] ParseLoadResponseJSON(string jsonString) {
        Dictionary<string, object> json = Json.Deserialize(jsonString) as Dictionary<string, object>;
        if (json == null) {
            gtLogger.LogError("Save", "Failed to parse load json: {0}", jsonString);
            return null;
        }

        List<gtSaveGameInfo> aResult = new List<gtSaveGameInfo>();

        foreach (KeyValuePair<string, object> pair in json) {
            // continue enumerating data
            Dictionary<string, object> parsedInfo = pair.Value as Dictionary<string, object>;
            if (parsedInfo == null) {
                gtLogger.LogError("Save", "Failed to parse load json!");
                return null;
            }

            gtSaveGameInfo saveGameInfo = new gtSaveGameInfo();
            Dictionary<string, object> fileInfo, lastSaveSummary, charSummary;
            try {
                // A present value of the wrong type throws InvalidCastException, which the catch
                // turns into a null result.
                saveGameInfo.accountId = tryGetObject<string>("account_id", parsedInfo);
                saveGameInfo.deviceId = tryGetObject<string>("device_id", parsedInfo);
                saveGameInfo.deviceType = tryGetObject<string>("device_type", parsedInfo);
                saveGameInfo.files = new Dictionary<string, string>();
                saveGameInfo.lastBucketSaves = new Dictionary<string, int>();
                saveGameInfo.meta = tryGetObject<Dictionary<string, object>>("meta", parsedInfo);
                fileInfo = tryGetObject<Dictionary<string, object>>("files", parsedInfo);
                lastSaveSummary = tryGetObject<Dictionary<string, object>>("last_save", parsedInfo);
                charSummary = tryGetObject<Dictionary<string, object>>("char_summary", parsedInfo);
            } catch {
                gtLogger.LogError("Save", "Failed to parse load json! Catching exception.");
                return null;
            }

            if (verbose) gtLogger.Log("Save", "You loaded a file from {0}:{1}:{2}", saveGameInfo.accountId, saveGameInfo.deviceId, saveGameInfo.deviceType);

            foreach (KeyValuePair<string, object> file in fileInfo) {
                saveGameInfo.files.Add(file.Key, (string)file.Value);
            }
            foreach (KeyValuePair<string, object> save in lastSaveSummary) {
                saveGameInfo.lastBucketSaves.Add(save.Key, Convert.ToInt32(save.Value));
            }
            SocialManager socialManager = gtGameManager.Instance.GetGtComponent<SocialManager>();
            // The implicit bool conversion of the Unity object also rejects a destroyed component.
            if (socialManager) {
                saveGameInfo.charSummary = socialManager.BuildFriend(saveGameInfo.accountId, charSummary);

            }

            aResult.Add(saveGameInfo);
        }

        if (aResult != null && aResult.Count > 0) { 
            return aResult.ToArray();
        }

        return null;
    }

    /// <summary>
    /// Returns def when the key is missing or its value is null. The cast does not convert, so a
    /// MiniJSON number, which arrives as long or double, cannot be read as int here.
    /// </summary>
    protected T tryGetObject<T>(string key, Dictionary<string, object> dict, T def = default(T)){
        if (dict.ContainsKey(key) && dict[key] != null) {
            return (T)dict[key];
        }
        else {
            return def;
        }
    }

    public void LoadSaveDataFromServer(gtSaveGameInfo saveGameInfo, LoadSaveDataFromServerCallback onLoad, gtSaveGameInfo[] savesToDelete) {

        // With null info or files, no request is sent and onLoad is never called.
        if ( saveGameInfo != null && saveGameInfo.files != null) {

            loadFailures = 0;
            loadCriticalFailures = 0;
            activeServerRequest = true;
            queuedLoadFiles = saveGameInfo.files.Count;
            // Creating this map makes ParseBucketJSON store the downloaded objects per bucket
            // instead of in loadedState.
            loadedServerState = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();

            // One iv from the save's meta decrypts every bucket file of that save.
            byte[] iv = Convert.FromBase64String((string)saveGameInfo.meta["iv"]);
            int skippedFiles = 0;
            foreach (KeyValuePair<string, string> file in saveGameInfo.files) {
                // The file key names the bucket before its first '_'. For example "highest_2"
                // gives "highest", and a key without '_' is used whole.
                string bucket = file.Key.Split('_')[0];
                string url = file.Value;

                if (string.IsNullOrEmpty(bucket) || string.IsNullOrEmpty(url)) {
                    gtLogger.LogWarning("save", "Null load file. Skipping...");
                    queuedLoadFiles -= 1;
                    loadFailures++;
                    skippedFiles++;
                    continue;
                }

                gtRequest request = gtRequest.GetRequestGameObject(name);
                request.Init(-1, true, true);
        
                request.SetUrl(url);
                request.Method = gtRequest.RequestMethod.Get;
                // bucket is declared inside the loop body, so each delegate captures its own
                // bucket, not the last one.
                request.CallOnComplete += delegate(gtResponse response) {
                    OnLoadSaveDataFromServerComplete(iv, response, bucket, onLoad, saveGameInfo, savesToDelete);
                };

                request.Send(string.Empty);
            }

            // Every entry was skipped, so no request is left to finish the load.
            if (skippedFiles > 0 && skippedFiles == saveGameInfo.files.Count) {
                activeServerRequest = false;
                currentLoadStatus = LoadStatus.LoadFailed;
                gtCrittercism.FailTransaction(SERVER_LOAD_FLOW);
                if (onLoad != null) {
                    onLoad(false);
                }
            }
        }
    }

    /// <summary>
    /// Each response decrements queuedLoadFiles. Only the last one decides the status, deletes
    /// other saves, adopts the credentials, re-saves locally and restarts.
    /// </summary>
    protected void OnLoadSaveDataFromServerComplete(byte[] iv, gtResponse response, string bucket, LoadSaveDataFromServerCallback onLoad, gtSaveGameInfo saveGameInfo, gtSaveGameInfo[] savesToDelete) {
        activeServerRequest = false;

        if (response.StatusCode == 200) {
            byte[] data = response.ResponseBytes;
            DecryptBucket(iv, data, bucket);

            if (verbose) {
                gtLogger.LogSuccess("Save", "SERVER LOAD DATA RESPONSE SUCCESS!");
            }
        } else {
            loadFailures++;
            gtLogger.LogError("Save", "Server Load Data failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }

        queuedLoadFiles -= 1;

        if (queuedLoadFiles == 0) {

            bool success = false;

            // The same rule as local loads applies: failures at or above the objects loaded give
            // LoadFailed, any failure gives LoadErrors.
            if (loadFailures >= loadTotalFilesLoaded) {
                currentLoadStatus = LoadStatus.LoadFailed;
                gtLogger.LogError("Save", "Failed to load save data! Files Loaded: {2}, Load Failures: {0}, Critical Failures: {1}", loadFailures, loadCriticalFailures, loadTotalFilesLoaded);

                gtCrittercism.FailTransaction(SERVER_LOAD_FLOW);

            } else if (loadFailures > 0 || loadCriticalFailures > 0) {
                currentLoadStatus = LoadStatus.LoadErrors;
                gtLogger.LogError("Save", "Loading errors! Failed to some load save data! Files Loaded: {2}, Load Failures: {0}, Critical Failures: {1}", loadFailures, loadCriticalFailures, loadTotalFilesLoaded);
                
                gtCrittercism.FailTransaction(SERVER_LOAD_FLOW);

            } else {
                if (verbose) {
                    gtLogger.LogSuccess("Save", "Loaded data with no Errors!");
                }
                success = true;

                currentLoadStatus = LoadStatus.LoadSucceeded;
                
                gtCrittercism.EndTransaction(SERVER_LOAD_FLOW);

                gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();

                // Delete old save!
                string oldPlayerId = string.Empty;
                // The player object is only used when the game is not loading. During loading, the
                // credentials are written straight to PlayerPrefs below.
                if ( gtGameManager.Instance.IsLoading == false && player != null) {
                    oldPlayerId = player.PlayerId;
                    if (string.IsNullOrEmpty(oldPlayerId) == false && oldPlayerId != saveGameInfo.accountId) {
                        DeleteSaveDataFromServer(new gtSaveGameInfo(oldPlayerId));
                    }
                }
                
                // Skips the loaded save, its account and the old player already deleted above.
                // Example: with A loaded and B, C listed, where B is the old player, only C is
                // deleted here.
                for (int i = 0; i < savesToDelete.Length; i++) {
                    if (savesToDelete[i] != saveGameInfo && savesToDelete[i].accountId != saveGameInfo.accountId) {
                        if (string.IsNullOrEmpty(oldPlayerId) || savesToDelete[i].accountId != oldPlayerId) {
                            DeleteSaveDataFromServer(savesToDelete[i]);
                        }
                    }
                }
                
                if (gtGameManager.Instance.IsLoading == false && player != null) {
                    player.PlayerId = (string)saveGameInfo.meta["player_id"];
                    player.AuthCode = (string)saveGameInfo.meta["auth_code"];
                    player.IV = Convert.FromBase64String((string)saveGameInfo.meta["iv"]);
                    // Storing the server's save_time makes the next OnInitialServerLoad see the
                    // server copy as not newer and keep the local one.
                    LastServerSaveTime = Convert.ToInt32(saveGameInfo.meta["save_time"]);
                } else {
                    PlayerPrefs.SetString("player_id", (string)saveGameInfo.meta["player_id"]);
                    PlayerPrefs.SetString("auth_code", (string)saveGameInfo.meta["auth_code"]);
                    PlayerPrefs.SetString("iv", (string)saveGameInfo.meta["iv"]);
                    LastServerSaveTime = Convert.ToInt32(saveGameInfo.meta["save_time"]);
                }
                // The coroutine is stopped and cleared here, so SaveInOneFrame does not go through
                // CancelSave and raise OnGameSaveComplete for it.
                if (waitingForSave != null) {
                    StopCoroutine(waitingForSave);
                    waitingForSave = null;
                }

                // Re-save to force change over
                stateToSave = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>(loadedServerState);
                // ignoreDirty writes every downloaded bucket, and noServer avoids uploading the
                // data that was just downloaded.
                SaveInOneFrame(true, true);

                if (gtGameManager.Instance.IsLoading == false) {
                    // The restart makes the running game pick up the newly written save.
                    gtGameManager.Instance.Restart(true);
                } else if (verbose) {
                    gtLogger.LogWarning("Saving", "Not restarting after OnLoadSaveDataFromServerComplete.SaveInOneFrame because we're already/still loading");
                }
            }

            if (onLoad != null) {
                onLoad(success);
            }        
        }
    }

    void OnDeleteSaveDataFromServerComplete(gtResponse response) {
        if (response.StatusCode == 200) {
            if (verbose) {
                gtLogger.LogSuccess("Successfully deleted save from server");
            }
        } else {
            gtLogger.LogError("Failed to delete save from server");
        }
    }

#endregion

#region save functions

    protected void markLocalBucketsClean() {
        localBucketDirtiness[BUCKET_HIGHEST] = false;
        localBucketDirtiness[BUCKET_HIGH] = false;
        localBucketDirtiness[BUCKET_MEDIUM] = false;
        localBucketDirtiness[BUCKET_LOW] = false;
    }

    /// <summary>
    /// Besides clearing the flags, this resets every bucket's server marker and cached bytes to
    /// null, so the next upload carries no stale entries.
    /// </summary>
    protected void markServerBucketsClean() {

        serverBucketDirtiness[BUCKET_HIGHEST] = false;
        serverBucketDirtiness[BUCKET_HIGH] = false;
        serverBucketDirtiness[BUCKET_MEDIUM] = false;
        serverBucketDirtiness[BUCKET_LOW] = false;

        stateForServer.Clear();
        updateServerBucket(BUCKET_HIGHEST, null);
        updateServerBucket(BUCKET_HIGH, null);
        updateServerBucket(BUCKET_MEDIUM, null);
        updateServerBucket(BUCKET_LOW, null);

        serverStateToWrite.Clear();
        updateBucketDataToSave(BUCKET_HIGHEST, null);
        updateBucketDataToSave(BUCKET_HIGH, null);
        updateBucketDataToSave(BUCKET_MEDIUM, null);
        updateBucketDataToSave(BUCKET_LOW, null);
    }

    /// <summary>
    /// Returns Cancel on the first handler that returns false. Otherwise it returns Changes when
    /// the handlers' RegisterSaveData calls left the bucket dirty, and NoChanges when there are no
    /// handlers.
    /// </summary>
    protected TriggerSaveStatus TriggerSaves(SaveGameCallback triggers, string bucket) {

        if (triggers != null) {
            Delegate[] saveDelegates = triggers.GetInvocationList();
            for (int i = 0; i < saveDelegates.Length; i++) {
                // Each delegate in the invocation list is called on its own, because invoking the
                // multicast delegate directly would return only the last handler's result.
                if (saveDelegates[i] != null && ((SaveGameCallback)saveDelegates[i])(bucket) == false) {
                    CancelSave();

                    gtCrittercism.LeaveBreadcrumb("Save Cancelled");
                    gtCrittercism.EndTransaction(LOCAL_SAVE_FLOW);
                    return TriggerSaveStatus.Cancel;
                }
            }

            return localBucketDirtiness[bucket] ? TriggerSaveStatus.Changes : TriggerSaveStatus.NoChanges;
        }

        return TriggerSaveStatus.NoChanges;
    }

    /// <summary>
    /// Reports the exception and fails the local-save transaction. Only the IOException path in
    /// SaveOneBucket asks for the disk-full popup.
    /// </summary>
    protected bool LogSaveFail(Exception e, string popupMessage = null, bool diskFull = false) {
        gtCrittercism.LogHandledException(e);
        gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);

        if (diskFull) {
            gtGameManager.Instance.DisplayDiskFullPopup();
        }

        return false;
    }

    /// <summary>
    /// Writes into today's folder, which the caller must have created, and bucketJson must already
    /// hold the bucket. On success it marks the bucket "update" for the server and caches the
    /// written bytes.
    /// </summary>
    protected bool SaveOneBucket(byte[] iv, string bucket) {
        gtCrittercism.LeaveBreadcrumb("SaveOneBucket({0}) - Begin", bucket);

        if (iv == null) {
            return LogSaveFail(new Exception(string.Format("IV was null on attempt to SaveOneBucket({0})!", bucket)));
        }
        if (string.IsNullOrEmpty(bucket)) {
            return LogSaveFail(new Exception("bucket was null or empty on attempt to SaveOneBucket!"));
        }

        // Extract the data we want to save
        string json = bucketJson[bucket];
        if (string.IsNullOrEmpty(json)) {
            return LogSaveFail(new Exception("Json data is empty! Aborting save of bucket " + bucket));
        }

        string filePath = GetBucketSavePath(bucket);
        string temporaryPath = GetBucketSavePath(bucket, null, false, ".temp");
        string backupPath = GetBucketSavePath(bucket, null, false, ".bak");

        try {

            // Compress the output and store into the buffer, going to write this buffer to disk soon
            byte[] outputBuffer = new UTF8Encoding(true).GetBytes(json);
            // The data is compressed before it is encrypted. DecryptBucket reverses the two steps
            // in the opposite order.
            outputBuffer = gtCompression.Compress(outputBuffer, CompressionType.ZLib);

            if (outputBuffer == null || outputBuffer.Length <= 0) {
                return LogSaveFail(new Exception("Failed to save because compression failed!"));
            }

            // Encrypt that buffer that we wrote to
            MemoryStream outStream = new MemoryStream();
            RijndaelManaged crypter = new RijndaelManaged();
            crypter.Key = Encoding.UTF8.GetBytes(CRYPT_KEY);
            crypter.IV = iv;
            crypter.BlockSize = CRYPT_BLOCK_SIZE;
            CryptoStream cryptoStream = new CryptoStream(outStream, crypter.CreateEncryptor(), CryptoStreamMode.Write);

            cryptoStream.Write(outputBuffer, 0, outputBuffer.Length);
            cryptoStream.FlushFinalBlock();

            // Store that encrypted data into the file
            File.WriteAllBytes(temporaryPath, outStream.ToArray());
            cryptoStream.Dispose();
            outStream.Dispose();

            if (SwapTempBucketIntoPlace(temporaryPath, filePath, backupPath)) {
                updateServerBucket(bucket, "update");
                // The final file is re-read, so the cached server bytes are exactly what is on
                // disk.
                updateBucketDataToSave(bucket, File.ReadAllBytes(filePath));
                gtCrittercism.LeaveBreadcrumb("SaveOneBucket({0}) - Success", bucket);
                return true;
            }
            return false;

        } catch (EncoderFallbackException e) {
            return LogSaveFail(e, "Failed to get UTF8Encoding.GetBytes(json)");
        } catch (Ionic.Zlib.ZlibException e) {
            return LogSaveFail(e, "Failed to compress save data");
        } catch (CryptographicException e) {
            return LogSaveFail(e, "Encryption failed");
        } catch (UnauthorizedAccessException e) {
            return LogSaveFail(e, "Failed to save because of file write permissions");
        } catch (IOException e) {
            return LogSaveFail(e, "Failed to save because of an IOException", true);
        } catch (Exception e) {
            return LogSaveFail(e, "Failed to save for some reason");
        }
    }

    /// <summary>
    /// File.Replace moves the temp file over the real one and keeps the old real file as the
    /// backup. On the first save of a day the real file is missing, so the temp file is copied
    /// instead and stays on disk.
    /// </summary>
    protected bool SwapTempBucketIntoPlace(string temporayfilePath, string realfilePath, string backupFilePath) {
        try {
            File.Replace(temporayfilePath, realfilePath, backupFilePath);
        } catch (FileNotFoundException e) {
            if (verbose) gtLogger.LogWarning("Save Manager", "Caught and handled exception {0}", e.Message);

            try {
                File.Copy(temporayfilePath, realfilePath);
            } catch (Exception ex) {
                return LogSaveFail(ex, "Failed to Replace and also to Copy the temp save file");
            }
        } catch (IOException e) {
            // An IOException, for example when the backup cannot be written, is retried as a
            // replace without a backup.
            if (verbose) gtLogger.LogWarning("Save Manager", "Caught and handled exception {0}", e.Message);

            try {
                File.Replace(temporayfilePath, realfilePath, null);
            } catch (Exception ex) {
                return LogSaveFail(ex, "Failed to swap temp/real save file");
            }
        } catch (Exception e) {
            return LogSaveFail(e, "failed to swap temp/real save file");
        }

        return true;
    }

    protected void updateServerBucket(string bucket, string base64) {
        if (stateForServer.ContainsKey(bucket)) {
            stateForServer[bucket] = base64;
        } else {
            stateForServer.Add(bucket, base64);
        }
    }

    protected void updateBucketDataToSave(string bucket, byte[] bytesData) {
        if (serverStateToWrite.ContainsKey(bucket)) {
            serverStateToWrite[bucket] = bytesData;
        } else {
            serverStateToWrite.Add(bucket, bytesData);
        }
    }

    /// <summary>
    /// The synchronous variant. It takes the iv only from PlayerPrefs, writes each selected bucket
    /// in one pass and always finishes through OnLocalSaveComplete, even when a bucket failed.
    /// stateToSave must be non-null.
    /// </summary>
    protected void SaveInOneFrame(bool ignoreDirty = false, bool noServer = false) {
        
        if (verbose) {
            gtLogger.LogSuccess("Saving", "**************One Frame Save Starting**************");
        }

        // if we have a normal save in progress, cancel it!
        if (waitingForSave != null) {            
            if (verbose) {
                gtLogger.LogWarning("save", "Save in one frame has been triggered during normal save, cancelling normal save!");
            }
            // A forced cancel stops the running coroutine so two writers never touch the same
            // bucket files.
            CancelSave(true);
        }

        bucketJson = new Dictionary<string, string>();

        byte[] iv = GetIVFromFromPlayerPrefs();
        if (iv == null) {
            gtLogger.LogError("save", "IV was null when saving!, abort save!");
            gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);
            return;
        }

        CreateSaveLocation();

        foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, object>>> item in stateToSave) {
            string bucket = item.Key;

            if (localBucketDirtiness[bucket] || ignoreDirty) {
                bucketJson.Add(bucket, Json.Serialize(item.Value, false));

                Directory.CreateDirectory(GetSaveLocation(bucket));
                if (!SaveOneBucket(iv, bucket)) {
                    gtLogger.LogError("Saving", "Failed to save {0} bucket!", bucket);
                }
            } else if (!serverBucketDirtiness[bucket] && !ignoreDirty) {
                updateServerBucket(bucket, null);
            }
        }

        OnLocalSaveComplete(false, noServer);

        if (verbose) {
            gtLogger.LogSuccess("Saving", "**************SaveInOneFrame Save Complete**************");
        }

        gtCrittercism.LeaveBreadcrumb("Fast Saved Game");
    }

    /// <summary>
    /// The save runs in two phases. First it builds JSON, spreading large buckets over frames. Then
    /// it writes one bucket per frame and finishes in OnLocalSaveComplete.
    /// </summary>
    protected IEnumerator SaveCoroutine(bool restart = false, bool ignoreDirty = false) {
        gtLogger.LogSuccess("Saving", "**************Save Starting**************");

        bucketJson = new Dictionary<string, string>();
        foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, object>>> bucketPair in stateToSave) {
            string bucket = bucketPair.Key;
            Dictionary<string, Dictionary<string, object>> data = bucketPair.Value;

            if (localBucketDirtiness[bucket] || ignoreDirty) {
                StringBuilder chunkJSON = new StringBuilder();
                chunkJSON.Append('{');
                bool first = true;
                int frameLoop = 1;
                int targetFrames = 40;
                // perFrame is ceil(count/40), and a yield happens whenever frameLoop reaches it.
                // With 200 entries perFrame is 5, frameLoop resets after reaching 5, and a yield
                // comes every 4 entries. Buckets of 40 entries or fewer never yield inside the
                // loop.
                int perFrame = (int)Math.Ceiling((float)data.Keys.Count / (float)targetFrames);

                foreach (KeyValuePair<string, Dictionary<string, object>> chunk in data) {
                    frameLoop += 1;

                    if (first) {
                        first = false;
                    } else {
                        chunkJSON.Append(',');
                    }

                    // This builds the same {"id":{...},...} shape that SaveInOneFrame gets from
                    // Json.Serialize on the whole bucket.
                    chunkJSON.AppendFormat("\"{0}\":{1}", chunk.Key, Json.Serialize(chunk.Value, false));

                    // Only yeild when we have a lot to do
                    bool wait = data.Keys.Count > targetFrames && frameLoop == perFrame;
                    if (frameLoop == perFrame) { frameLoop = 1; }
                    if (wait) { yield return new WaitForEndOfFrame(); }                    
                }

                chunkJSON.Append('}');            

                if (bucketJson.ContainsKey(bucket) == false) {
                    bucketJson.Add(bucket, chunkJSON.ToString());
                } else {
                    bucketJson[bucket] = chunkJSON.ToString(); // replace it!
                }
            }
            // Every bucket, dirty or not, costs at least one frame.
            yield return new WaitForEndOfFrame();
        }

        byte[] iv = null;

        // we need to get the iv from the player object now.
        Player player =  gtGameManager.Instance.GetGtComponent<Player>();
        if (player != null) {
            if (player.IV != null) {
                iv = player.IV;
            } else {
                gtLogger.LogError("save", "IV was null inside player, we should try player prefs!");
                iv = GetIVFromFromPlayerPrefs();
                if (iv == null) {
                    gtLogger.LogError("save", "IV was null when saving!, abort save!");
                    yield break;
                }
            }
        } else {
            gtLogger.LogError("save", "Player was null when saving!, we should retry from PlayerPrefs");
            iv = GetIVFromFromPlayerPrefs();
            if (iv == null) {
                gtLogger.LogError("save", "IV was null when saving!, abort save!");
                yield break;
            }
        }


        CreateSaveLocation();

        if (stateToSave != null) {
            foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, object>>> bucketPair in stateToSave) {
                string bucket = bucketPair.Key;

                if (localBucketDirtiness[bucket] || ignoreDirty) {
                    Directory.CreateDirectory(GetSaveLocation(bucket));
                    // Bucket failures are not checked here. The save still completes and the
                    // failure shows only in the log and the transaction.
                    SaveOneBucket(iv, bucket);
                } else if (!serverBucketDirtiness[bucket] && !ignoreDirty) {
                    // only remove the files if there have been no other changes from a previous try
                    updateServerBucket(bucket, null);
                }
                yield return new WaitForEndOfFrame();
            }
        } else {
            gtLogger.LogError("save", "stateToSave is null when saving (SaveCoroutine)! We should abort!");
        }

        OnLocalSaveComplete(restart);

        if (verbose) {
            gtLogger.LogSuccess("Saving", "**************Save Complete**************");
        }
    }

    /// <summary>
    /// The order matters. Flags are cleaned and loadedState is rebuilt, the upload runs while the
    /// new bytes are still cached, and working state is cleared afterwards. Then the index is
    /// written and pruned, listeners are told and the app restarts if asked.
    /// </summary>
    protected void OnLocalSaveComplete(bool restart, bool noServer = false) {
        markLocalBucketsClean(); // we done!

        bool success = true;

        // Build new master dictionary from the save data buckets we have
        loadedState = new Dictionary<string, Dictionary<string, object>>();
        if (stateToSave != null) {
            foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, object>>> buckets in stateToSave) {
                foreach (KeyValuePair<string, Dictionary<string, object>> save in buckets.Value) {
                    // An id registered in two buckets does not throw here, unlike a local load.
                    // The bucket enumerated last wins.
                    loadedState[save.Key] = save.Value;
                }
            }
        } else {
            gtLogger.LogError("save", "stateToSave is null when saving (OnLocalSaveComplete)! We should abort!");
            success = false;
            gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);
        }

        // The upload must come before stateToSave and bucketJson are cleared below. It reads
        // stateForServer and serverStateToWrite, which keep the new bytes.
        if (!noServer && pendingServerSave && !gtGameManager.Instance.savingServerDisabled) { SaveToServer(); }

        if (loadedServerState != null) {
            loadedServerState.Clear();
        }
        if (stateToSave != null) {
            stateToSave.Clear();
            stateToSave = null;
        }
        if (bucketJson != null) {
            bucketJson.Clear();
            bucketJson = null;
        } else {
            gtLogger.LogError("save", "bucketJson is null when saving (OnLocalSaveComplete)! We should abort!");
            success = false;

            gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);
        }

        // verify that loadedState has data
        if (loadedState.Count > 0) {
            // The one-time local cleanup runs only after a save that produced data.
            SaveGarbageCollection();
            isSaveReady = false;
        } else {
            gtLogger.LogError("Save", "Save Complete: The loaded save data is empty after a save. Something has gone wrong!");
            isSaveReady = false;
            success = false;

            gtCrittercism.FailTransaction(LOCAL_SAVE_FLOW);
        }

        pendingServerSave = false;
        waitingForSave = null;

        bool writeSuccess = false;

        // Today's folder is added to the index only after a fully successful save, so a failed
        // save never becomes the latest load target.
        if (success && localSaveIndex != null) {
            writeSuccess = localSaveIndex.AddToday(gtApplication.GetAppVersion());
            WriteLocalSaveIndex();

            gtNetworkManager netManager = gtGameManager.Instance.GetGtComponent<gtNetworkManager>();
            if (netManager != null) {
                // "max_num_saves" defaults to 10 and -1 turns pruning off. A kill switch can also
                // stop the deletion.
                int localSavetMax = netManager.RemoteConstantManager.Get<int>("max_num_saves", 10);
                if (!KillSwitchManager.IsKilled("delete_old_saves") && writeSuccess && localSavetMax != -1 && localSaveIndex.Records != null && localSaveIndex.Records.Count > localSavetMax) {
                    string[] current = localSaveIndex.Records.ToArray();
                    if (current != null) {
                        // Deletes the folders of the last Count − max records. With 12 records and
                        // a maximum of 10, i starts at 2 and j at 11, so current[11] and
                        // current[10] go. The index entries stay, but LoadSaveIndexList skips
                        // entries whose folder is gone.
                        for (int i = current.Length - localSavetMax, j = current.Length - 1; j >= 0 && i > 0; i--, j--) {
                            string path = string.Format("{0}/{1}", SaveDirectory, localSaveIndex.RemoveVersionFromDateTimeString(current[j]));
                            if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) {
                                try {
                                    Directory.Delete(path, true);
                                } catch (Exception e) {
                                    gtCrittercism.LogHandledException(e);
                                    // The first folder that cannot be deleted stops the pruning;
                                    // the rest is retried after a later save.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        } else {
            gtLogger.LogError("save", "Failed to save seccesfully! Do not write out a version folder!");
        }

        if (OnGameSaveComplete != null) {
            OnGameSaveComplete();
        }

        // The transaction is ended here even after earlier failures, because a Fail already
        // recorded those outcomes.
        gtCrittercism.EndTransaction(LOCAL_SAVE_FLOW);

        if (restart) {
            GameManager.Instance.Restart(true);
        }
    }

    /// <summary>
    /// A one-time migration. Locally it deletes the root-level high, medium and low files. For the
    /// server it marks those buckets "delete" once and sets the flag so that happens only once.
    /// </summary>
    protected virtual void SaveGarbageCollection(bool isServer = false) {
        // Since we cannot depend on all buckets existing in the object model anymore, explicitly delete buckets here!
        if (!isServer) {
            if (PlayerPrefs.GetInt("SaveCleanVersion_local") <= 0) {
                bool cleaned = false;
                cleaned = CleanOutOldBucket(BUCKET_HIGH);
                // The clean call comes before && so every delete runs even after an earlier one
                // failed. The flag is set only when all three files were actually deleted,
                // otherwise the cleanup is retried after later saves.
                cleaned = CleanOutOldBucket(BUCKET_MEDIUM) && cleaned;
                cleaned = CleanOutOldBucket(BUCKET_LOW) && cleaned;

                if (cleaned) {
                    PlayerPrefs.SetInt("SaveCleanVersion_local", 1);
                }
            }
        } else {
            if (PlayerPrefs.GetInt("SaveCleanVersion_server") <= 0) {
                updateServerBucket(BUCKET_HIGH, "delete");
                updateServerBucket(BUCKET_MEDIUM, "delete");
                updateServerBucket(BUCKET_LOW, "delete");
                PlayerPrefs.SetInt("SaveCleanVersion_server", 1);
            }
        }
    }

    /// <summary>
    /// Returns null when no iv is stored. Text that is not valid base64 throws FormatException from
    /// Convert.FromBase64String to the caller.
    /// </summary>
    private byte[] GetIVFromFromPlayerPrefs() {
        byte[] iv;
        string ivBase64 = PlayerPrefs.GetString("iv");
        if (!string.IsNullOrEmpty(ivBase64)) {
            iv = Convert.FromBase64String(ivBase64);
            if (iv == null) {
                gtLogger.LogError("save", "Error. iv was null after 64bit convert! Abort!");
                return null;
            }
        } else {
            gtLogger.LogError("save", "iv string in player prefs is empty! Abort!");
            return null;
        }

        return iv;
    }

    /// <summary>
    /// Skipped while another server request is outstanding. A gtPlayer component must exist, since
    /// its id, auth code, iv and data are read directly.
    /// </summary>
    protected void SaveToServer() {
        if (activeServerRequest || gtGameManager.Instance.savingServerDisabled) { return; }

        gtCrittercism.BeginTransaction(SERVER_SAVE_FLOW);
        gtCrittercism.LeaveBreadcrumb("Server Save Start");

        // The day is compared before LastServerSaveTime is updated. The counter goes up within a
        // day and restarts at 1 on a new day.
        if (LastServerSaveDay == gtTime.UnixTimeStampToDateTime().DayOfYear) {
            ServerSavesToday += 1;
        } else {
            ServerSavesToday = 1;
        }

        LastServerSaveTime = (int)gtTime.SecondsSince1970();

        activeServerRequest = true;

        gtPlayer player = gtGameManager.Instance.GetGtComponent<gtPlayer>();

        string playerId  = player.PlayerId;
        string authCode = player.AuthCode;

        Dictionary<string, object> saveSummary = new Dictionary<string, object>();      

        int hard = player.Data.GetValue("gems");
        int soft = player.Data.GetValue("cash");

        saveSummary["player_id"] = playerId;
        saveSummary["game_version"] = gtApplication.GetAppVersion();
        saveSummary["auth_code"] = authCode;
        // The iv goes along in the meta so another device loading this save stores it and can
        // decrypt the buckets.
        saveSummary["iv"] = Convert.ToBase64String(player.IV);

        // The same value goes into PlayerPrefs and the server meta. This device's next
        // OnInitialServerLoad then sees equal times and keeps the local save.
        saveSummary["save_time"] = LastServerSaveTime;
        saveSummary["level"] = player.Data.CurrentLevel.ToString();
        saveSummary["hard"] = hard.ToString();
        saveSummary["soft"] = soft.ToString();

        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("meta", saveSummary);
        // stateForServer tells the server per bucket whether it was updated, deleted or left
        // unchanged.
        body.Add("data", stateForServer);

        SaveToServerNoAWS(playerId, body);
    }

    public void SaveToServerNoAWS(string playerId, Dictionary<string, object> body) {
        // The JSON body travels base64-encoded in the URL path, while the request body carries the
        // raw encrypted bytes.
        string jsonString = Convert.ToBase64String(Encoding.UTF8.GetBytes(Json.Serialize(body, false))); 

        gtRequest request = gtRequest.GetRequestGameObject("SaveToServer");
        request.Init(-1, true, true);
        
        request.SetEndpoint(string.Format("/save_post_nb64/{0}/{1}", playerId, jsonString));

        // These are the highest bucket's bytes as last written to disk. The entry is null when
        // that bucket has not been written since the server maps were last reset.
        request.ByteData = serverStateToWrite[BUCKET_HIGHEST];
        request.Method = gtRequest.RequestMethod.Post;
        request.CallOnComplete += delegate(gtResponse response) {
            // Cleared for every status, so one failed upload does not block later ones.
            activeServerRequest = false;

            if (response.StatusCode != 200) {
                gtLogger.LogError("save", String.Format("Server Save failed - {0} - {1}", response.StatusCode, response.GetStatusString()));
                gtCrittercism.FailTransaction(SERVER_SAVE_FLOW);
            } else {
                if (verbose) {
                    gtLogger.LogSuccess("Save", "SERVER SAVE SUCCESS!");
                }

                gtCrittercism.LeaveBreadcrumb("Server Save Complete");
                gtCrittercism.EndTransaction(SERVER_SAVE_FLOW);
            }
        };

        request.SendBinaryFile(SaveSalt);
    }

    /// <summary>
    /// Clears all server tracking and runs the server cleanup before reading the response. For each
    /// bucket in "upload_info" it hands the local file from uploadPaths to AWSManager with that
    /// bucket and key.
    /// </summary>
    protected void OnSaveToServerComplete(gtResponse response, Dictionary<string, string> uploadPaths) {
        markServerBucketsClean();

        SaveGarbageCollection(true);

        activeServerRequest = false;

        if (response.StatusCode == 200) {
            if (verbose) {
                gtLogger.LogSuccess("Save", "SERVER SAVE SUCCESS!");
            }
            Dictionary<string, object> json = Json.Deserialize(response.ResponseString) as Dictionary<string, object>;
            if (json == null) {
                gtLogger.LogError("Save", "Invalid response json!");
                return;
            }

            // We are just doing single file uploads
            Dictionary<string, object> uploadInfoObject = json.ContainsKey("upload_info") ? json["upload_info"] as Dictionary<string, object> : null;
            if (uploadInfoObject == null) {
                gtLogger.LogError("Save", "No upload_info json!");
                return;
            }

            foreach (KeyValuePair<string, object> uploadInfoKv in uploadInfoObject) {

                string bucket = uploadInfoKv.Key;
                Dictionary<string, object> upload = uploadInfoObject[bucket] as Dictionary<string, object>;
                if (upload == null) {
                    // Save up fail
                    gtLogger.LogError("Save", string.Format("Could not find upload info for bucket {0}", bucket));
                    continue;
                }

                string s3Bucket = upload["bucket"] as string;
                string s3Path = upload["key"] as string;
                if (s3Bucket == null || s3Path == null) {
                    gtLogger.LogError("Save", string.Format("Missing S3 bucket or key for {0}", bucket));
                    continue;
                }

                string filePath = uploadPaths[bucket];
                if (filePath == null) {
                    gtLogger.LogError("Save", string.Format("Missing file path for AWS upload for {0}", bucket));
                    continue;
                }

                AWSManager manager = gtGameManager.Instance.GetGtComponent<AWSManager>();
                manager.UploadFile(s3Bucket, s3Path, filePath, null, true);

            }
        } else {
            gtLogger.LogError("Save", "Server Save failed with status {0} {1}", response.StatusCode, response.GetStatusString());
        }
    }


    #endregion

}

}
