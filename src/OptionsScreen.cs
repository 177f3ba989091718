/*
 * Runs the options screen, where one of four sub-panels is shown at a time through
 * SwitchOptionState, which hides the previous panel, sets the back button and fills the new
 * panel's texts and toggles. Callouts follow the customer-care notification count, rechecked every
 * frame. Settings toggles write inverted on/off flags to PlayerPrefs and trigger a save, while the
 * Facebook login state shown on the Options panel is refreshed through a login event subscribed in
 * Start and removed on close. Restarting passes through a confirmation popup, an optional group
 * leave and a save wipe.
 */
using pellaNo;
using pellaNo.UI;
using UnityEngine;

public class OptionsScreen : UICanvasScreen
{
    public enum OptionsStates
    {
        Options,
        Settings,
        Help,
        About,
        NONE
    };
    [SerializeField]
    private GameObject options;
    [SerializeField]
    private GameObject settings;
    [SerializeField]
    private GameObject help;
    [SerializeField]
    private GameObject about;
    [SerializeField]
    private GameObject optionsCallout;
    [SerializeField]
    private GameObject helpCallout;

    [SerializeField]
    private GameObject backButton;
    [SerializeField]
    private gtUIText facebookText;
    [SerializeField]
    private gtUIText facebookButtonText;
    [SerializeField]
    private gtUIText helpSupportTitle;
    [SerializeField]
    private gtUIText idText;
    [SerializeField]
    private gtUIText aboutTitle;
    [SerializeField]
    private gtUIText aboutBody;
    [SerializeField]
    private TextAsset aboutBodyData;
    [SerializeField]
    private gtToggle soundToggle;
    [SerializeField]
    private gtToggle notificationToggle;
    [SerializeField]
    private gtToggle goalToggle;
    private GameObject currentOptionsObject;
    /// <summary>
    /// NONE as the start value makes the first request for any real panel act, since
    /// SwitchOptionState skips requests for the current state.
    /// </summary>
    private OptionsStates currentOptionsState = OptionsStates.NONE;
    private bool helpshiftNotifActive = false;
    private VariableTable varTableRef;

    /// <summary>
    /// Play-mode-only setup: subscribes to the Facebook login event (removed in
    /// HandleUICloseEvent), sets the callouts from the notification count, and wires the bottom
    /// HUD's OK button, labelled Done, to CloseFromBigOkButton.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        if (Application.isPlaying)
        {
            GameManager.Instance.GetGtComponent<FacebookManager>().OnFacebookLogin += OnFacebookLoggedIn;
            varTableRef = GameManager.Instance.GetGtComponent<VariableTable>();
            if (ACS_Wrapper.Instance.NotificationCount > 0)
            {
                helpCallout.SetActive(true);
                optionsCallout.SetActive(true);
                helpshiftNotifActive = true;
            }
            else
            {
                helpCallout.SetActive(false);
                optionsCallout.SetActive(false);
                helpshiftNotifActive = false;
            }

            // The serialized asset serves as a name: a same-named asset loaded through the asset
            // bundle manager replaces it, otherwise the serialized one stays.
            if (aboutBodyData != null)
            {
                TextAsset loadedTA = pellaNo.Manager.gtAssetBundleManager.LoadFile<TextAsset>(aboutBodyData.name);
                if (loadedTA != null)
                {
                    aboutBodyData = loadedTA;
                }
            }

            BottomHUD.BottomHubButtonPressed osCloseCallback =  CloseFromBigOkButton;
            BottomHUD.UpdateOkButton(true, "Done", 0, 0, 0, null, osCloseCallback, false);
        }
    }

    /// <summary>
    /// Polls every frame, so callouts appear or vanish without reopening the screen.
    /// </summary>
    public void Update()
    { 
        if (ACS_Wrapper.Instance.NotificationCount > 0)
        {
            helpCallout.SetActive(true);
            optionsCallout.SetActive(true);
            helpshiftNotifActive = true;
        }
        else
        {
            helpCallout.SetActive(false);
            optionsCallout.SetActive(false);
            helpshiftNotifActive = false;
        }
    }

    public void OnResume()
    {
		// Change to options setting
        SwitchOptionState(OptionsStates.Options);
    }

    public OptionsStates CurrentOptionState
    {
        get
        {
            return this.currentOptionsState;
        }
    }

    public void BackButton()
    {
        SwitchOptionState(OptionsStates.Options);
    }

	/// <summary>
	/// Resets the bottom HUD OK button to hidden with the label OK before closing the screen.
	/// </summary>
	public void CloseFromBigOkButton(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null, string openingScreen = "")
    {
        BottomHUD.UpdateOkButton(false, "OK", 0, 0, 0, null, null, false);
        Close();
    }
    /// <summary>
    /// A visible back button means a sub-panel is open, so the back key returns to Options and the
    /// screen is added to the back-key stack again; otherwise the whole screen closes.
    /// </summary>
    public override void AndroidClose()
    {
        gtLogger.Log("SEM: Is BackButton active?? " + backButton.activeSelf);
        if (backButton.activeSelf)
        {
            BackButton();
            gtLogger.Log("SEM: Adding OptionsScreen to backstack---2" + gameObject.GetInstanceID());
            BackKeyManager.Instance.AddToStack(this.gameObject);
        }
        else
        {
            CloseFromBigOkButton();
        }
    }

    /// <summary>
    /// Cast by declaration order: 0 Options, 1 Settings, 2 Help, 3 About. 4 (NONE) or any other
    /// value finds no panel, so SwitchOptionState hides the current panel, logs an error and keeps
    /// the old state.
    /// </summary>
    public void SwitchOptionButton(int state)
    {
        OptionsStates switchState = (OptionsStates)state;
        SwitchOptionState(switchState);
    }

    /// <summary>
    /// The popup's title and body come from hashed list keys and its confirm action is RestartGame;
    /// without a PopupManager nothing happens.
    /// </summary>
    public void RestartGameBtn()
    {

        PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
        if (popupManager)
        {
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
            string popupTitle = listManager.GetRandomItem(gtHelpers.Hash("popup_text:restart_game_title"));
            string body = listManager.GetRandomItem(gtHelpers.Hash("popup_text:restart_game"));
            popupManager.PopupAlert(popupTitle,
                                 body,
                                 "yes",
                                 "no",
                                 RestartGame,
                                 null,
                                 "popup_generic", string.Empty, true, false);
        }
    }

    /// <summary>
    /// Zeroing the count lets the next Update hide both callouts.
    /// </summary>
    public void HelpshiftBtn()
    {
        ACS_Wrapper.Instance.LaunchCustomerCare();
        ACS_Wrapper.Instance.NotificationCount = 0;
    }

    /// <summary>
    /// Unknown keys are ignored.
    /// </summary>
    public void URLButton(string key)
    {
        if (GameManager.Instance.Links.ContainsKey(key))
        {
            Application.OpenURL(GameManager.Instance.Links[key]);
        }
    }

    public void PlayVideoBtn()
    {
    }

    /// <summary>
    /// Log-out updates both texts at once; log-in only starts the login, and the texts are filled
    /// later through OnFacebookLoggedIn and HandleFacebookGetMe.
    /// </summary>
    public void FbLoginBtn()
    {
        FacebookManager fbManager = GameManager.Instance.GetGtComponent<FacebookManager>();
        if (fbManager.IsLoggedIn())
        {
            fbManager.LogOut();
            facebookButtonText.SetText("log in to Facebook");
            facebookText.SetText("not logged in");
        }
        else
        {
            fbManager.LogIn();
        }
    }

    public void CopyIdBtn()
    {
        if (CustomAndroidUtils.Instance != null)
        {
            CustomAndroidUtils.Instance.CopyToClipboard(GameManager.Instance.GetGtComponent<Player>().PlayerId);
        }
    }

    /// <summary>
    /// isOn means sound on: true calls Mute(false) and stores sound_is_off as 0. Mute is called
    /// only when the audio manager's state differs, and the save is triggered even when the toggle
    /// reference is missing.
    /// </summary>
    public void SoundToggle()
    {
        if (soundToggle)
        {
            bool muteSound = soundToggle.isOn;
            AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();
            if (audioManager)
            {
                bool isMuted = audioManager.IsMuted();
                if (!muteSound != isMuted)
                {
                    audioManager.Mute(!muteSound);
                }
            }

            PlayerPrefs.SetInt("sound_is_off", muteSound ? 0 : 1);
        }

        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false);
    }

    /// <summary>
    /// isOn means notifications on; it is written straight to ANM_Wrapper.Instance.Enable and
    /// stored inverted as notifs_are_off.
    /// </summary>
    public void NotificationToggle()
    {
        if (notificationToggle)
        {
            bool muteMessages = notificationToggle.isOn;

            PlayerPrefs.SetInt("notifs_are_off", muteMessages ? 0 : 1);

            gtLogger.Log("Toggling notifications: " + muteMessages);

            ANM_Wrapper.Instance.Enable = muteMessages;
        }

        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false);
    }

    /// <summary>
    /// isOn means goal previews on: turning on re-adds the current quest's preview, turning off
    /// removes the tray's goal and goal_complete items; stored inverted as goal_previews_are_off.
    /// </summary>
    public void GoalPreviewToggle()
    {
        if (goalToggle)
        {
            bool goalsTurnedOn = goalToggle.isOn;

            PlayerPrefs.SetInt("goal_previews_are_off", goalsTurnedOn ? 0 : 1);

            if (goalsTurnedOn)
            {
                GameManager.Instance.GetGtComponent<QuestManager>().AddCurrentQuestGoalPreview();
            }
            else
            {
                NotificationTray notificationTray = GameManager.Instance.GetGtComponent<NotificationTray>();
                notificationTray.RemoveItems("goal");
                notificationTray.RemoveItems("goal_complete");
            }

            gtLogger.Log("Toggling goals: " + goalsTurnedOn);
        }

        GameManager.Instance.GetGtComponent<SaveGameManager>().TriggerSave(true, false);
    }

    public override string ScreenName
    {
        get
        {
            return "Options";
        }
    }

    /// <summary>
    /// Every open of the screen starts on the Options panel.
    /// </summary>
    protected override void HandleUIOpenEvent(object data)
    {
        SwitchOptionState(OptionsStates.Options);
    }

    /// <summary>
    /// Removes the login handler added in Start before shutting the screen down.
    /// </summary>
    protected override void HandleUICloseEvent(string openingScreen = "")
    {
        GameManager.Instance.GetGtComponent<FacebookManager>().OnFacebookLogin -= OnFacebookLoggedIn;

        Shutdown();
    }

    private void OnFacebookLoggedIn()
    {
        GameManager.Instance.GetGtComponent<FacebookManager>().GetMe(HandleFacebookGetMe);
    }

    /// <summary>
    /// Result of GetMe: on success the button and status texts show the logged-in state, each only
    /// if assigned; on error they stay as they were and the error is logged.
    /// </summary>
    private void HandleFacebookGetMe(string errorString, Prime31.FacebookMeResult result)
    {
        if (string.IsNullOrEmpty(errorString))
        {
            if (facebookButtonText != null)
            {
                facebookButtonText.SetText("log out of Facebook");
            }
            if (facebookText != null)
            {
                facebookText.SetText("logged in as: " + result.name);
            }
        }
        else
        {
            gtLogger.LogError("social", "Error getting player data: " + errorString);
        }
    }

    /// <summary>
    /// Does nothing when asked for the current state. Otherwise the old panel is hidden first, the
    /// back button shows for every target but Options, the matching panel is filled, and the state
    /// changes only if a panel was found.
    /// </summary>
    private void SwitchOptionState(OptionsStates switchToState)
    {
        if (currentOptionsState != switchToState)
        {
            if (currentOptionsObject)
            {
                currentOptionsObject.SetActive(false);
                currentOptionsObject = null;
            }

            if (backButton != null)
            {
                if (switchToState == OptionsStates.Options)
                {
                    backButton.SetActive(false);
                }
                else
                {
                    backButton.SetActive(true);
                }
            }

            switch (switchToState)
            {
                case OptionsStates.Options:
                    if (options)
                    {
                        currentOptionsObject = options;

                        // Logged in fetches the name asynchronously; logged out sets both texts
                        // immediately.
                        if (facebookText)
                        {
                            FacebookManager fbManager = GameManager.Instance.GetGtComponent<FacebookManager>();

                            if (fbManager.IsLoggedIn())
                            {
                                fbManager.GetMe(HandleFacebookGetMe);
                            }
                            else
                            {
                                facebookButtonText.SetText("log in to Facebook");
                                facebookText.SetText("not logged in");
                            }
                        }
                    }
                    break;
                case OptionsStates.Settings:
                    if (settings != null)
                    {
                        currentOptionsObject = settings;
                        if (soundToggle != null)
                        {
                            // Stored flags are off flags, so a stored 0, or a key never written
                            // (GetInt returns 0), shows the toggle as on.
                            soundToggle.isOn = (PlayerPrefs.GetInt("sound_is_off") == 0);
                        }
                        if (notificationToggle != null)
                        {
                            notificationToggle.isOn = (PlayerPrefs.GetInt("notifs_are_off") == 0);
                        }
                        if (goalToggle != null)
                        {
                            goalToggle.isOn = (PlayerPrefs.GetInt("goal_previews_are_off") == 0);
                        }
                    }
                    break;
                case OptionsStates.Help:
                    if (help)
                    {
                        currentOptionsObject = help;

                        if (helpSupportTitle != null)
                        {
                            helpSupportTitle.text = "HELP & SUPPORT V" + gtApplication.GetAppVersion();
                        }
                        if (idText != null)
                        {
                            idText.text = "id: " + GameManager.Instance.GetGtComponent<Player>().PlayerId;
                        }
                    }
                    break;
                case OptionsStates.About:
                    if (about)
                    {
                        currentOptionsObject = about;
                        if (aboutTitle != null)
                        {
                            aboutTitle.text = "KENDALL & KYLIE V" + gtApplication.GetAppVersion();
                            RectTransform aboutTextRect = aboutTitle.rectTransform;
                            aboutTextRect.sizeDelta = new Vector2(aboutTitle.Dimensions.x, aboutTitle.Dimensions.y + 40);
                            aboutTitle.fontSize = 25;

                            if (CustomAndroidUtils.Instance != null)
                            {
                                aboutTitle.text = CustomAndroidUtils.Instance.AddAndroidBuildTag(aboutTitle.text + "\nBuildTag: ");
                            }

                        }
                        // The about text is a template; unity_version is set in the VariableTable
                        // first so FillInString can put it in.
                        if (aboutBody != null && aboutBodyData != null)
                        {
                            VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
                            vt.SetString("unity_version", Application.unityVersion);
                            aboutBody.text = vt.FillInString(aboutBodyData.text);
                        }
                    }
                    break;
            }

            if (currentOptionsObject != null)
            {
                currentOptionsObject.SetActive(true);
                currentOptionsState = switchToState;
            }
            else
            {
                gtLogger.LogError("game", "Attempting to switch to invalid options state: " + switchToState);
            }
        }
    }

    /// <summary>
    /// In a group, the group is left first and the restart waits for that reply; without a group
    /// the restart runs at once.
    /// </summary>
    private void RestartGame(Alert alert)
    {
        var groupManager = GameManager.Instance.GetGtComponent<GroupManager>();
        if (groupManager.JoinedGroup != null)
        {
            groupManager.LeaveJoinedGroup((success, serverError) => 
            {
                // A failed leave still restarts when the group_restart_check kill switch is set;
                // otherwise an error popup is shown and nothing is wiped.
                if (success || KillSwitchManager.IsKilled("group_restart_check"))
                {
                    RestartGameCallback();
                }
                else
                {
                    var listManager = GameManager.Instance.GetGtComponent<ListManager>();
                    string popupTitle = listManager.GetRandomItem(gtHelpers.Hash(string.Format("group_popup_error_text:restart_failed_title")));
                    string body = listManager.GetRandomItem(gtHelpers.Hash(string.Format("group_popup_error_text:restart_failed")));
                    GameManager.Instance.GetGtComponent<PopupManager>()
                    .PopupSimple(popupTitle,
                                 body,
                                 "ok",
                                null, 
                                "popup_generic", true, false);
                }
            });
            

        }
        else
        {
            RestartGameCallback();
        }
        
    }

    /// <summary>
    /// After a successful wipe, the gem and cash restore values are copied from the VariableTable
    /// into PlayerPrefs before GameManager.Restart, which keeps them outside the wiped save, and
    /// saving is switched back on.
    /// </summary>
    private void RestartGameCallback()
    {
        SaveGameManager svg = GameManager.Instance.GetGtComponent<SaveGameManager>();
        if (svg)
        {
            if (svg.WipeSaveData())
            {
                VariableTable vt = GameManager.Instance.GetGtComponent<VariableTable>();
                PlayerPrefs.SetInt("GemsToRestore", vt.GetValue("GemsToRestore"));
                PlayerPrefs.SetInt("CashToRestore", vt.GetValue("CashToRestore"));
                svg.OnGameSaveComplete -= RestartGameCallback;
                GameManager.Instance.Restart(true);
                svg.ToggleSaving(true);
            }
            else
            {
                // Removing before adding leaves exactly one subscription; saving is paused, the
                // current save cancelled, and the restart is tried again when OnGameSaveComplete
                // is raised.
                svg.OnGameSaveComplete -= RestartGameCallback;
                gtLogger.LogWarning("saving", "Tried to start a wipesave, but it failed!");
                svg.OnGameSaveComplete += RestartGameCallback;
                svg.ToggleSaving(false);
                svg.CancelSave(true);
            }
        }
    }
}
