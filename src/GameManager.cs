/*
 * Adds this game's own boot routing, save migration, cost checks and play-time tracking on top of
 * the framework game manager. LoadLastSaveLocation picks the first scene from saved variables.
 * PostSceneChange keeps currentSceneName and previousSceneName up to date, so later loads and
 * LoadPreviousLocation can return to those scenes. Play time is measured between focus events:
 * OnStart and OnGainFocus stamp sessionStartTime, and OnLoseFocus adds the elapsed seconds to the
 * saved "ttig" total and raises the session count. Most of this state lives in the shared
 * VariableTable component, which is reached through GetGtComponent.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using System;
using UnityEngine;

public class GameManager : gtGameManager
{
    public event Action OnPostFadeIn;

    [SerializeField]
    private string titleSoundCategory = "title";

    /// <summary>
    /// Wall-clock seconds since 1970. sessionStartTime is reset on start and on every focus gain,
    /// so it always marks the start of the current foreground span.
    /// </summary>
    private uint sessionStartTime, sessionEndTime;

    /// <summary>
    /// Null when the base singleton is not a GameManager, because the as cast yields null rather
    /// than throwing.
    /// </summary>
    public new static GameManager Instance
    {
        get
        {
            return gtGameManager.Instance as GameManager;
        }
    }

    public bool IsTutorialDone
    {
        get
        {
            // Only a stored value of exactly 1 counts as done; 0, 2 or any other value reads as
            // not done.
            return GetGtComponent<VariableTable>().GetValue("kk_tutorial_done") == 1;
        }
    }

    public bool IsLoaded
    {
        get
        {
            // True once every step of the inherited load sequence has run, and at once if that
            // sequence is empty.
            return loadSequenceIndex >= loadSequence.Count;
        }
    }

    public int Sessions
    {
        // Backed by the saved "sessions" variable, so the count persists with the save and grows
        // by one on each focus loss.
        get
        {
            return GetGtComponent<VariableTable>().GetValue("sessions");
        }
        set
        {
            GetGtComponent<VariableTable>().SetValue("sessions", value);
        }
    }

    /// <summary>
    /// Picks the first scene after loading, in this order: player select when no player is chosen,
    /// then a one-shot "loc_without_party" override, then the current scene, then a pending
    /// "load_scene_dest", then the default scene. Returns false and does nothing while a load is
    /// already running.
    /// </summary>
    public override bool LoadLastSaveLocation()
    {
        if (IsLoading)
        {
            return false;
        }

        SceneManager sceneManager = GetGtComponent<SceneManager>();
        VariableTable variables = GetGtComponent<VariableTable>();
        // The platform helper is told that a player is selected whenever the flag is set,
        // whichever branch below is taken.
        if (variables.GetValue("player_selected") != 0 && CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.PlayerSelected();
        }

        if (variables.GetValue("player_selected") == 0)
        {
            var location = sceneManager.GetPlayerSelectScene();
            location.soundCatagory = titleSoundCategory;
            sceneManager.StartSceneTransition(location);
        }
        else if (variables.GetValue("use_loc_without_party") > 0 && !string.IsNullOrEmpty(variables.GetString("loc_without_party")))
        {
            var location = sceneManager.GetLocationDataFromLocationId(variables.GetString("loc_without_party"));
            if (location != null)
            {
                sceneManager.StartSceneTransition(location);
            }
            else
            {
                // An unknown override id falls back to reloading the current scene, and the id
                // that failed is logged.
                var oldLocation = sceneManager.GetLocationDataFromLocationId(currentSceneName);
                sceneManager.StartSceneTransition(oldLocation);
                gtLogger.LogError("game", string.Format("GameManager.LoadLastSaveLocation - no location data found for: {0}", variables.GetString("loc_without_party")));
            }
            // Clearing the flag makes the override one-shot: the next call falls through to the
            // current-scene branch.
            variables.SetValue("use_loc_without_party", 0);
        }
        else if (!string.IsNullOrEmpty(currentSceneName))
        {
            var location = sceneManager.GetLocationDataFromLocationId(currentSceneName);
            sceneManager.StartSceneTransition(location);
        }
        else
        {
            var location = sceneManager.GetDefaultScene();
            gtLocationData loadOnStart = null;
            string foundDestination = variables.GetString("load_scene_dest");
            // A destination equal to the default scene name is ignored, because the default scene
            // is loaded anyway.
            if (!string.IsNullOrEmpty(foundDestination) && foundDestination != location.SceneName)
            {
                loadOnStart = sceneManager.GetLocationDataFromLocationId(foundDestination);
            }
            // Cleared before the transition so that a stale destination is never reused on a later
            // load.
            variables.SetString("load_scene_dest", string.Empty);
            if (loadOnStart != null)
            {
                sceneManager.StartSceneTransition(loadOnStart);
            }
            else
            {
                sceneManager.StartSceneTransition(location);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns to previousSceneName, or to the default scene when there is none; like
    /// LoadLastSaveLocation, it refuses to act while loading.
    /// </summary>
    public override bool LoadPreviousLocation()
    {
        if (IsLoading)
        {
            return false;
        }

        SceneManager sceneManager = GetGtComponent<SceneManager>();
        var pastLocation = sceneManager.GetLocationDataFromLocationId(previousSceneName);
        if (string.IsNullOrEmpty(previousSceneName))
        {
            sceneManager.StartSceneTransition(sceneManager.GetDefaultScene());
        }
        else
        {
            sceneManager.StartSceneTransition(pastLocation);
        }
        return true;
    }

    protected override void OnPostLoadInit()
    {
        base.OnPostLoadInit();

        var vt = GetGtComponent<VariableTable>();
        var versionString = vt.GetString("save_version");
        // A save without a version is treated as "0.0.0", so it is older than every threshold and
        // gets every migration.
        if (string.IsNullOrEmpty(versionString))
        {
            versionString = "0.0.0";
        }
        Version version = new Version(versionString);

        // Saves below 2.1.0 copy the rival NPC's username and sex into variables. For example,
        // "2.0.5" compares lower and migrates, while "2.1.0" compares equal and skips.
        if (version.CompareTo(new Version("2.1.0")) < 0)
        {
            NPC rival = GetGtComponent<NPCManager>().GetNPCByUniqueId("rival");
            if (rival != null)
            {
                vt.SetString("rival_username", rival.Username);
                if (rival.Sex == Character.CharacterSex.Guy)
                {
                    vt.SetString("rival_guygirl", "guy");
                }
                else
                {
                    vt.SetString("rival_guygirl", "girl");
                }
            }
        }

        // Stamping the running app version afterwards makes each migration run only once per save.
        vt.SetString("save_version", gtApplication.GetAppVersion());
    }

    protected override void LoadComplete()
    {
        base.LoadComplete();
    }

    public override void PostSceneChange(gtLocationData sceneData)
    {
        // The names change only when the new location has a main scene and differs from the
        // current one, so reloading the same scene keeps the previous name.
        if (gtLocation.CurrentLocation.mainScene != null && currentSceneName != gtLocation.CurrentLocation.Data.UniqueId)
        {
            previousSceneName = sceneData.UniqueId;
            currentSceneName = gtLocation.CurrentLocation.Data.UniqueId;
        }
        GetGtComponent<VariableTable>().SetString("load_scene_dest", string.Empty);

        base.PostSceneChange(sceneData);
    }

    public override void PostFadeIn(gtLocationData sceneData)
    {
        base.PostFadeIn(sceneData);
        if (OnPostFadeIn != null)
        {
            OnPostFadeIn();
        }
    }

    /// <summary>
    /// A cost is affordable when the player's stored value is at least the amount: holding 50 with
    /// an amount of 50 passes, and holding 49 fails. With no Player component it logs an error and
    /// returns false.
    /// </summary>
    public override bool CheckCost(string costName, int amount)
    {
        Player p = GetGtComponent<Player>();
        if (p != null)
        {
            return p.Data.GetValue(costName) >= amount;
        }
        else
        {
            gtLogger.LogError("game", "Player instance not found! Can't check costs of non-existant player.");
            return false;
        }
    }

    public override bool SpendCost(string costName, int amount)
    {
        Player p = GetGtComponent<Player>();

        // Nothing is deducted and no popup is shown when CheckCost fails.
        if (CheckCost(costName, amount) == false)
        {
            return false;
        }

        p.Data.DecrementValue(costName, amount);

        if (Instance != null && Instance.GetGtComponent<PopupManager>() != null)
        {
            Instance.GetGtComponent<PopupManager>().PopupCVA(costName, 0, false);
        }

        return true;
    }

    public override void DEBUG_TimeSkipped()
    {
        if (gtApplication.IsDebugBuild())
        {
            GetGtComponent<FameManager>().CheckInactivity(gtTime.SecondsSince1970(false));
        }
    }

    public int GetSessionTime()
    {
        // Each value is cast to int before the subtraction; a start of 1000 and a current time of
        // 1300 give 300.
        return (int)gtTime.SecondsSince1970(false) - (int)sessionStartTime;
    }

    public int GetTotalTimeInGame()
    {
        // Adds the live session to the saved total, so time since the last focus gain is included
        // before it is folded into "ttig".
        return GetGtComponent<VariableTable>().GetValue("ttig") + Instance.GetSessionTime();
    }

    protected override void OnStart()
    {
        base.OnStart();
        sessionStartTime = gtTime.SecondsSince1970(false);
    }

    protected override void OnLoseFocus()
    {
        sessionEndTime = gtTime.SecondsSince1970(false);
        // Example: a start of 1000 and an end of 1600 add 600 seconds to "ttig".
        uint sessionTime = sessionEndTime - sessionStartTime;

        VariableTable vt = GetGtComponent<VariableTable>();
        if ((bool)vt)
        {
            vt.SetValue("ttig", vt.GetValue("ttig") + (int)sessionTime);
            Sessions++;
        }

        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.OnPause();
        }

        if (Instance.GetGtComponent<PopupManager>() != null && Instance.GetGtComponent<PopupManager>().cvaPopupManager != null)
        {
            Instance.GetGtComponent<PopupManager>().cvaPopupManager.ResetImpressionCounters();
        }

        base.OnLoseFocus();
    }

    protected override void OnGainFocus()
    {
        base.OnGainFocus();
        // Restarting the clock here keeps the next OnLoseFocus from counting background time or
        // counting an earlier span twice.
        sessionStartTime = gtTime.SecondsSince1970(false);
        // Goal notifications and the quest goal preview are resumed only when no load is running.
        if (IsLoading == false)
        {
            GoalNotification.NotifSuspended = false;
            GetGtComponent<QuestManager>().AddCurrentQuestGoalPreview();
        }
        // The friend refresh on resume is skipped while the "get_friends_on_resume" kill switch is
        // set. Otherwise an existing social login is handled again before the friend list is
        // fetched.
        if (!KillSwitchManager.IsKilled("get_friends_on_resume"))
        {
            SocialManager soc = GetGtComponent<SocialManager>();
            if (soc)
            {
                FacebookManager fb = GetGtComponent<FacebookManager>();
                if (fb != null && fb.IsLoggedIn())
                {
                    soc.HandleFacebookLoggedIn();
                }
                soc.GetFriends(null, false);
            }
        }
        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.OnResume();
        }
    }
}
