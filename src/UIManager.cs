/*
 * Extends gtUIManager with the game's named screens, HUD toggles, breadcrumb callouts and saved UI
 * state. OnPostLoadInit maps each screen name to an opener. The three SceneScreens open through a
 * scene transition, the rest load a prefab and open it as a canvas, and each successful open
 * raises OnUIScreenChanged. Canvases that carry an IPersistentUI are collected as they load.
 * Before a scene change their states are written into persistentUIData and the list is cleared;
 * after the change, each registered element gets back the state stored under its SaveKey. That
 * dictionary sits in a SaveFile that is restored from the save manager at init and registered
 * again whenever OnGameSaveHighestTriggered fires.
 */
using System;
using System.Collections.Generic;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using UnityEngine;
using pellaNo.GameSystems;

public class UIManager : gtUIManager
{
    public delegate void ScreenChangeDelegate(string newScreenName);
    public delegate void ScreenClosedDelegate();

    /// <summary>
    /// Both events start with an empty lambda, so they can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public event ScreenChangeDelegate OnUIScreenChanged = (newScreenName) => { };

    public event ScreenClosedDelegate OnUIScreenClosed = () => { };

    public const string CONTACTS_SCREEN = "Contacts";
    public const string IAP_SCREEN = "IAP";
    public const string QUEST_SCREEN = "Quest";
    public const string SELFIE_SCREEN = "Selfie";
    public const string FEED_SCREEN = "Feed";
    public const string CUSTOMIZATION_SCREEN = "Customization";
    public const string MOST_FOLLOWED_SCREEN = "MostFollowed";
    public const string GACHA_SCREEN = "Gacha";
    public const string PROMOS = "Promos";
    public const string GIFT_SELECT_SCREEN = "GiftSelect";
    public const string FURNITURE_SELECT = "FurnitureSelect";
    public const string OPTIONS = "Options";
    public const string GROUP_CHAT_SCREEN = "Chat";    
    public const string BOTTOM_HUD = "BottomHUD";

    /// <summary>
    /// Written into the SaveMetaData of the SaveFile built in SetUpSaveData.
    /// </summary>
    private const int currentSaveVersion = 1;
    /// <summary>
    /// Also used as the tag for every log message in this class.
    /// </summary>
    private const string SaveKey = "UIManager";
    private const string PersistDataKey = "persistUIData";

    /// <summary>
    /// Names that IsCanvasScreenOpen tests against the current screen name; BottomHUD and the three
    /// scene screens are not among them.
    /// </summary>
    public static readonly string[] CanvasScreens = new string[] {
                                                                    CONTACTS_SCREEN,
                                                                    IAP_SCREEN,
                                                                    QUEST_SCREEN,
                                                                    MOST_FOLLOWED_SCREEN,
                                                                    FURNITURE_SELECT,
                                                                    OPTIONS,
                                                                    GACHA_SCREEN,
                                                                    PROMOS,
                                                                    GIFT_SELECT_SCREEN,
                                                                    GROUP_CHAT_SCREEN
                                                                 };

    /// <summary>
    /// Screens that open by scene transition; IsInUISceneScreen compares these names with the
    /// current location's asset file name.
    /// </summary>
    public static readonly string[] SceneScreens = new string[] { 
                                                                    SELFIE_SCREEN,
                                                                    FEED_SCREEN,
                                                                    CUSTOMIZATION_SCREEN
                                                                };

    // A list of persistent UI components loaded in the current scene
    private List<IPersistentUI> persistentUIs = new List<IPersistentUI>();

    // Data for persistant UI components. The Dictionary is keyed on IPersistentUI.SaveKey
    private Dictionary<string, object> persistentUIData = new Dictionary<string,object>();
    /// <summary>
    /// Both references are set in OnPostLoadInit, so the callout, scene-change and save methods
    /// that use them need that call to have happened first.
    /// </summary>
    private SaveGameManager saveGameMan;
    private VariableTable varTable;

    private SaveFile saveData;

    public override void OnPostLoadInit()
    {
        // The base runs first, then this method fills the opener table and sets up save data.
        base.OnPostLoadInit();

        this.saveGameMan = GameManager.Instance.GetGtComponent<SaveGameManager>();
        this.varTable = GameManager.Instance.GetGtComponent<VariableTable>();

        screenOpeners[CONTACTS_SCREEN] = OpenContactsScreen;
        screenOpeners[IAP_SCREEN] = OpenIAPScreen;
        screenOpeners[QUEST_SCREEN] = OpenQuestScreen;
        screenOpeners[SELFIE_SCREEN] = OpenSelfieScreen;
        screenOpeners[FEED_SCREEN] = OpenFeedScreen; 
        screenOpeners[CUSTOMIZATION_SCREEN] = OpenCustomizationScreen;
        screenOpeners[MOST_FOLLOWED_SCREEN] = OpenMostFollowedScreen;
        screenOpeners[FURNITURE_SELECT] = OpenFurnitureScreen;
        screenOpeners[OPTIONS] = OpenOptionsScreen;
        screenOpeners[GACHA_SCREEN] = OpenGacha;
        screenOpeners[PROMOS] = OpenPromos;
        screenOpeners[GIFT_SELECT_SCREEN] = OpenGiftSelect;
        screenOpeners[GROUP_CHAT_SCREEN] = OpenGroupChat;

        // Needs saveGameMan, which is assigned just above.
        SetUpSaveData();
    }

    public bool IsInUISceneScreen()
    {
        // Without a current location that has an asset file name, the method returns false.
        if(SceneScreens != null &&
            gtLocation.CurrentLocation != null &&
            gtLocation.CurrentLocation.Data != null &&
            gtLocation.CurrentLocation.Data.assetFileName != null)
        {
            // The IAP screen does not count as a UI scene screen
            if(null != GameManager.Instance.GetGtComponent<UIManager>() &&
               null != GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen &&
               GameManager.Instance.GetGtComponent<UIManager>().CurrentUIScreen.ScreenName == UIManager.IAP_SCREEN)
            {
                return false;
            }

            // An exact string match, so a location whose asset file name is "Feed" gives true.
            return Array.Find(SceneScreens, (screenName) => 
            { 
                return screenName == gtLocation.CurrentLocation.Data.assetFileName; 
            }) != null;

        }

        return false;
    }

    public bool IsCanvasScreenOpen()
    {
        if (CanvasScreens == null)
        {
            return false;
        }

        // True only when CurrentUIScreenName equals one of the ten names; a null or unknown name
        // gives false.
        return Array.Find(CanvasScreens, (screenName) =>
        {
            return screenName == this.CurrentUIScreenName;
        }) != null;
    }

    public void UIScreenFullClose()
    {
        // Only raises OnUIScreenClosed; no screen is shut down here.
        this.OnUIScreenClosed();
    }

    /// <summary>
    /// True when a location is loaded and either no screen is open or allowUIScreen is true; with
    /// no location it is always false.
    /// </summary>
    public bool IsUIReady(bool allowUIScreen = false)
    {
        if(null != gtLocation.CurrentLocation && 
            (null == this.CurrentUIScreen || allowUIScreen))
        {
            return true;
        }

        return false;
    }

    public void ToggleTopHud(bool showHud)
    {
        // Each toggle activates or deactivates the HUD's whole GameObject and does nothing if that
        // HUD component is not found.
        TopHUD th = this.GetUIObjectComponent<TopHUD>();

        if(th)
        {
            th.gameObject.SetActive(showHud);
        }
    }

    public void ToggleFollowersHud(bool showHud)
    {
        FollowersHUD th = this.GetUIObjectComponent<FollowersHUD>();

        if (th)
        {
            th.gameObject.SetActive(showHud);
        }
    }

    public void ToggleBottomHud(bool showHud)
    {
        BottomHUD th = this.GetUIObjectComponent<BottomHUD>();

        if (th)
        {
            th.gameObject.SetActive(showHud);
        }
    }

    public void ToggleChatHud(bool showHud)
    {
        ChatHUD th = this.GetUIObjectComponent<ChatHUD>();

        if (th)
        {
            th.gameObject.SetActive(showHud);
        }
    }

    public void ActivateBreadCrumbCallouts(string screenName, string itemId)
    {
        // The Quest screen gets no bottom-HUD button callout; instead its own name gets a visible
        // flag in the switch below.
        if(screenName != UIManager.QUEST_SCREEN)
        {
            BottomHUD.ShowButtonCallout(screenName);
        }

        // The item's flag is set for every screen name, including names that the switch does not
        // handle.
        EnableCalloutVisibility(itemId, true);

        switch(screenName)
        {
            case UIManager.CUSTOMIZATION_SCREEN:
                GameManager.Instance.GetGtComponent<CustomizationEngine>().SetCallouts(itemId);
                break;
            case UIManager.SELFIE_SCREEN:
                GameManager.Instance.GetGtComponent<SelfieCustDataSource>().SetCallouts(itemId);
                break;
            case UIManager.QUEST_SCREEN:
                GameManager.Instance.GetGtComponent<MasteryManager>().SetCallouts(itemId, this);
                EnableCalloutVisibility(screenName, true);
                break;
        }
    }

    public void EnableCalloutVisibility(string itemId, bool enable)
    {
        // The flag lives in the variable table under itemId plus "_calloutVisible", so item
        // "hat01" uses key "hat01_calloutVisible", holding 1 or 0.
        varTable.SetValue(itemId + "_calloutVisible", (enable ? 1 : 0));
    }

    public bool IsCalloutVisible(string itemId)
    {
        // Any stored value other than 1 reads as not visible.
        return varTable.GetValue(itemId + "_calloutVisible") == 1;
    }

    public static Sprite GetIconFromResource(string icon, string[] folderPaths)
    {
        // The asset bundle is tried first with the bare icon name; only on a miss are the folders
        // searched.
        Sprite sIcon = gtAssetBundleManager.LoadFile<Sprite>(icon);
        if(sIcon != null)
        {
            return sIcon;
        }

        // Folders are tried in order and the first hit wins. With folders {"Icons","UI"} and icon
        // "star", the lookups are "Icons/star" then "UI/star". The result is null if none match.
        // folderPaths must be non-null whenever the bundle lookup misses.
        for(int i = 0; i < folderPaths.Length; ++i)
        {
            Sprite img = Resources.Load<Sprite>(string.Format("{0}/{1}", folderPaths[i], icon));
            if(img != null)
            {
                return img;
            }
        }

        return null;
    }

    /// <summary>
    /// This public overload with no parameters goes to FollowersHUD; the private overload taking a
    /// string opens the canvas screen.
    /// </summary>
    public void OpenMostFollowedScreen()
    {
        FollowersHUD th = this.GetUIObjectComponent<FollowersHUD>();

        if (th)
        {
            th.OpenMostFollowedScreen();
        }
    }

    /// <summary>
    /// Forwards to TopHUD; nothing happens if TopHUD is not found.
    /// </summary>
    public void SetKredText(int newAmount, int max, bool immediate = false)
    {
        TopHUD th = this.GetUIObjectComponent<TopHUD>();

        if (th)
        {
            th.SetKredText(newAmount, max, immediate);
        }
    }

    #region gtUIManager Overrides

    public override void ShutdownScreen(gtUIScreen screen)
    {
        base.ShutdownScreen(screen);

        // The screen change is announced after the base call, so listeners receive the name that
        // is current after the change.
        this.OnUIScreenChanged(this.CurrentUIScreenName);
    }
    public override object SetCurrentScreen(gtUIScreen screen)
    {
        object retval = base.SetCurrentScreen(screen);

        this.OnUIScreenChanged(this.CurrentUIScreenName);

        return retval;
    }

    protected override void OnScreenShutdownCanceled()
    {
        this.OnUIScreenChanged(this.CurrentUIScreenName);
    }

    public override void OnPreSceneChange(gtLocationData sceneData)
    {
        // States must be saved before the list is cleared; in the other order every element's
        // state would be lost.
        base.OnPreSceneChange(sceneData);

        this.SaveUIState();
        this.persistentUIs.Clear();
    }
    public override void OnPostSceneChange(gtLocationData sceneData)
    {
        base.OnPostSceneChange(sceneData);

        // restore all persistent UI states
        for (int i = 0; i < this.persistentUIs.Count; i++)
        {
            IPersistentUI element = this.persistentUIs[i];

            object state = null;
            if (this.persistentUIData.TryGetValue(element.SaveKey, out state))
            {
                element.LoadState(state);
            }
        }

        bool isAirtravel = GameManager.Instance.GetGtComponent<SceneManager>().IsAirTravelScene;

        // A flag of 0 or an air-travel scene hides the HUD; any other flag value shows it.
        if (varTable.GetValue("show_top_hud") == 0 || isAirtravel)
        {
            this.ToggleTopHud(false);
        }
        else
        {
            this.ToggleTopHud(true);
        }

        if (varTable.GetValue("show_bot_hud") == 0 || isAirtravel)
        {
            // Even when hidden by flag or air travel, the bottom HUD stays visible while the
            // customization screen is current.
            this.ToggleBottomHud(this.CurrentUIScreenName == UIManager.CUSTOMIZATION_SCREEN);
        }
        else
        {
            this.ToggleBottomHud(true);
        }

        if (varTable.GetValue("show_follow_hud") == 0 || isAirtravel)
        {
            this.ToggleFollowersHud(false);
        }
        else
        {
            this.ToggleFollowersHud(true);
        }
    }

    public override void OnFirstPostFadeIn(gtLocationData sceneData)
    {
        base.OnFirstPostFadeIn(sceneData);

        // Once the tutorial is done, all three HUD flags are forced to 1 and the HUDs shown, so
        // later scene changes keep them visible unless a flag is set back to 0.
        if (GameManager.Instance.IsTutorialDone)
        {
            this.varTable.SetValue("show_top_hud", 1);
            this.varTable.SetValue("show_bot_hud", 1);
            this.varTable.SetValue("show_follow_hud", 1);

            this.ToggleTopHud(true);
            this.ToggleBottomHud(true);
            this.ToggleFollowersHud(true);
        }
    }

    protected override GameObject LoadCanvas(gtCanvas prefab, string uiNodeName)
    {
        GameObject inst = base.LoadCanvas(prefab, uiNodeName);

        // A null instance or one without an IPersistentUI is returned without being registered.
        IPersistentUI element = (inst == null) ? null : inst.GetComponent<IPersistentUI>();
        if (element != null)
        {
            this.persistentUIs.Add(element);
        }

        return inst;
    }

    #endregion

    #region Open Screens

    private void OpenCustomizationScreen(string overrideAnim = "")
    {
        this.TransitionToUIScene(UIManager.CUSTOMIZATION_SCREEN);
    }

    private void OpenSelfieScreen(string overrideAnim = "")
    {
        this.TransitionToUIScene(UIManager.SELFIE_SCREEN);
    }

    private void OpenFeedScreen(string overrideAnim = "")
    {
        this.TransitionToUIScene(UIManager.FEED_SCREEN);        
    }

    private void OpenContactsScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.CONTACTS_SCREEN, overrideAnim);
    }

    private void OpenQuestScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.QUEST_SCREEN, overrideAnim);        
    }

    private void OpenIAPScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.IAP_SCREEN, overrideAnim);
    }

    private void OpenOptionsScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.OPTIONS, overrideAnim); 
    }

    private void OpenMostFollowedScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.MOST_FOLLOWED_SCREEN, overrideAnim);
    }

    private void OpenFurnitureScreen(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.FURNITURE_SELECT, overrideAnim);
    }

    private void OpenPromos(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.PROMOS, overrideAnim);
    }

    private void OpenGacha(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.GACHA_SCREEN, overrideAnim);
    }

    private void OpenGiftSelect(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.GIFT_SELECT_SCREEN, overrideAnim);
    }

    private void OpenGroupChat(string overrideAnim = "")
    {
        this.OpenCanvasScreen(UIManager.GROUP_CHAT_SCREEN, overrideAnim);
    }

    private void TransitionToUIScene(string screenName)
    {
        // Scene screens open through a scene transition, and the event is raised with the
        // requested name right after the transition is started.
        gtSceneManager.Instance.StartSceneTransition(screenName, string.Empty);
        OnUIScreenChanged(screenName);
    }

    private void OpenCanvasScreen(string screenName, string overrideAnim = "")
    {
        GameObject prefab = this.LoadScreenPrefab(screenName);

        if (prefab != null)
        {
            UICanvasScreen screen = prefab.GetComponent<UICanvasScreen>();
            gtCanvas canvas = prefab.GetComponent<gtCanvas>();

            // The prefab needs both components; if either is missing, or the prefab fails to load,
            // an error is logged and no event is raised.
            if(screen != null && canvas != null)
            {
                screen.Open(canvas, overrideAnim);
                OnUIScreenChanged(screenName);
            }
            else
            {
                gtLogger.LogError(UIManager.SaveKey, "OpenCanvasScreen({0}) failed because the prefab did not contain either a UICanvasScreen component and/or a gtCanvas component", screenName);
            }
        }
        else
        {
            gtLogger.LogError(UIManager.SaveKey, "OpenCanvasScreen({0}) failed because LoadScreenPrefab failed", screenName);
        }
    }

    #endregion

    #region Save Game

    private void SetUpSaveData()
    {
        var savedData = this.saveGameMan.GetSaveData(UIManager.SaveKey) as Dictionary<string, object>;
        // A new SaveFile is built each time, and the current dictionary is registered in it under
        // PersistDataKey.
        this.saveData = new SaveFile(new SaveMetaData(UIManager.SaveKey, currentSaveVersion));

        this.saveData.AddToSave(UIManager.PersistDataKey, this.persistentUIData);

        if (savedData != null)
        {
            object persistentData = null;
            if (savedData.TryGetValue(UIManager.PersistDataKey, out persistentData))
            {
                // Stored data replaces the dictionary; data that is not a Dictionary<string,
                // object> is logged and replaced with an empty one.
                this.persistentUIData = persistentData as Dictionary<string, object>;
                if (this.persistentUIData == null)
                {
                    gtLogger.LogError(UIManager.SaveKey, "Data not formatted properly!");
                    this.persistentUIData = new Dictionary<string, object>();
                }

                // The save entry was given the earlier dictionary object, so it is pointed at the
                // replacement; otherwise saves would write the discarded one.
                this.saveData.UpdateInSave(UIManager.PersistDataKey, this.persistentUIData, false);
            }
        }

        // From here on, each OnGameSaveHighestTriggered call runs HandleSaveTriggered.
        this.saveGameMan.OnGameSaveHighestTriggered += this.HandleSaveTriggered;
    }

    private void SaveUIState()
    {
        // save the state of all persistent UI components
        for (int i = 0; i < this.persistentUIs.Count; i++)
        {
            IPersistentUI element = this.persistentUIs[i];

            object state = element.SaveState();
            // A null state removes the key, so no stale state is restored after the next scene
            // change.
            if (state == null)
            {
                this.persistentUIData.Remove(element.SaveKey);
            }
            else
            {
                this.persistentUIData[element.SaveKey] = state;
            }
        }
    }

    private bool HandleSaveTriggered(string bucket)
    {
        if(this.saveData != null)
        {
            // Dirty is read before DoFinalize runs and is passed on to RegisterSaveData.
            bool wasDirty = this.saveData.Dirty;
            if(this.saveData.DoFinalize())
            {
                // Current states are copied into the dictionary after finalizing and before
                // registering, so the registered save holds them.
                this.SaveUIState();
                this.saveGameMan.RegisterSaveData(this.saveData, bucket, wasDirty);
                return true;
            }
        }

        // Reached when there is no save file or when DoFinalize returns false; the save is then
        // reported as failed.
        gtLogger.LogWarning(UIManager.SaveKey, "Failed to finalize save data!");
        return false;
    }

    #endregion
}
