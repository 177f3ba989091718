/*
 * Drives a popup that lets the player choose between one or more saves found on the server and the
 * current game, or shows a generic two-button message. In save mode, each button first opens a
 * confirm step through SetConfirm. SetConfirm stores the current texts and callbacks and makes
 * button 2 call EndConfirm to restore them. The confirm step's button 1 then either loads the
 * displayed save or saves locally and closes. The cancel button cycles through saves, and a
 * loading overlay started by StartLoading hides itself from Update once its wait time runs out.
 */
using pellaNo;
using pellaNo.UI;
using pellaNo.Manager;
using UnityEngine;

public class SaveFoundPopup : Popup
{
    private gtSaveGameInfo[] saveGameInfos;
    /// <summary>
    /// Index into saveGameInfos of the save being shown; ShowNextSave wraps it from the last save
    /// back to 0.
    /// </summary>
    private int currSaveIndex;
    /// <summary>
    /// Current handlers for the two buttons. SetConfirm and EndConfirm swap them, and
    /// Button1Clicked and Button2Clicked call whatever is set.
    /// </summary>
    private SaveFoundButtonCallback OnButton1;
    private SaveFoundButtonCallback OnButton2;

    /// <summary>
    /// The caller's callbacks, run after the chosen action in UseSavedGame and SaveAndClose.
    /// </summary>
    private SaveFoundButtonCallback OnUseSaved;
    private SaveFoundButtonCallback OnUseCurrent;
    public gtSaveGameInfo CurrentlyDisplayedSave
    {
        get
        {
            // Returns null when no saves are set or the index is past the end, so callers check
            // for null first.
            if (saveGameInfos != null && saveGameInfos.Length > currSaveIndex)
            {
                return saveGameInfos[currSaveIndex];
            }

            return null;
        }
    }

    [SerializeField] private gtUIText levelText;
    [SerializeField] private gtUIText gemsText;
    [SerializeField] private gtUIText cashText;
    [SerializeField] private PlacedCharacter characterPreview;
    [SerializeField] private GameObject characterInfo;

    [SerializeField] private gtUIText titleText;
    [SerializeField] private gtUIText bodyText;
    [SerializeField] private gtUIText button1Text;
    [SerializeField] private gtUIText button2Text;

    [SerializeField] private gtButton cancelButton;
    [SerializeField] private gtUIText cancelButtonText;

    [SerializeField] private gtImage loadingBackground;
    [SerializeField] private gtUIText loadingText;

    private bool isLoading;
    /// <summary>
    /// Seconds the overlay stays up before Update hides it; StartLoading resets it from its
    /// argument on each call.
    /// </summary>
    private float loadWaitTime = 10f;
    private readonly float defaultLoadWaitTime = 10f;
    private float timeLoading;
    private bool isConfirming;

    private bool deleteSavesOnUseCurrent;

    /// <summary>
    /// Snapshot taken by SetConfirm and restored by EndConfirm.
    /// </summary>
    private string prevTitleText;
    private string prevBodyText;
    private string prevButton1Text;
    private string prevButton2Text;
    private bool prevPreviewState;
    private SaveFoundButtonCallback prevButton1;
    private SaveFoundButtonCallback prevButton2;
    private bool prevCancelState;

    public delegate void SaveFoundButtonCallback();

    public bool IsConfirming
    {
        get { return isConfirming; }
    }

    public void Button1Clicked()
    {
        if (OnButton1 != null)
        {
            OnButton1();
        }
    }

    public override void AndroidClose()
    {
        OnClickCancel();
    }

    public void Button2Clicked()
    {
        if (OnButton2 != null)
        {
            OnButton2();
        }
    }

    public void StartLoading(string loadingText, float loadTime = -1)
    {
        // -1 selects the 10 second default; any other value, such as 30 from UseSavedGame, is used
        // as given.
        if (loadTime == -1)
        {
            loadWaitTime = defaultLoadWaitTime;
        }
        else
        {
            loadWaitTime = loadTime;
        }

        isLoading = true;
        timeLoading = 0f;
        loadingBackground.gameObject.SetActive(true);
        this.loadingText.text = loadingText;
    }

    public void EndLoading()
    {
        isLoading = false;
        loadingBackground.gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves the current texts, preview visibility, callbacks and cancel button state, then
    /// replaces them with the confirm step. In that step button 2 reads "Go Back" and runs
    /// EndConfirm.
    /// </summary>
    public void SetConfirm(SaveFoundButtonCallback OnButton1, string button1Text, string titleText, string bodyText, bool showCharacterPreview = false)
    {
        prevTitleText = this.titleText.text;
        prevBodyText = this.bodyText.text;
        prevButton1Text = this.button1Text.text;
        prevButton2Text = button2Text.text;
        prevPreviewState = characterInfo.activeSelf;
        prevButton1 = this.OnButton1;
        prevButton2 = this.OnButton2;
        prevCancelState = cancelButton.gameObject.activeSelf;

        this.titleText.text = titleText;
        this.bodyText.text = bodyText;
        this.button1Text.text = button1Text;
        button2Text.text = "Go Back";
        characterInfo.SetActive(showCharacterPreview);
        this.OnButton1 = OnButton1;
        this.OnButton2 = EndConfirm;
        cancelButton.gameObject.SetActive(false);

        isConfirming = true;
    }
        
	public void EndConfirm()
    {
        // Does nothing unless a confirm step is showing, so an extra call cannot restore an old
        // snapshot.
        if (isConfirming)
        {
            this.titleText.text = prevTitleText;
            this.bodyText.text = prevBodyText;
            this.button1Text.text = prevButton1Text;
            button2Text.text = prevButton2Text;
            characterInfo.SetActive(prevPreviewState);
            this.OnButton1 = prevButton1;
            this.OnButton2 = prevButton2;
            cancelButton.gameObject.SetActive(prevCancelState);

            isConfirming = false;
        }
    }

    public void Init(gtSaveGameInfo[] saveGameInfos, SaveFoundButtonCallback OnUseSaved, SaveFoundButtonCallback OnUseCurrent, bool deleteSavesOnUseCurrent, string socialAcctName = "")
    {
        // A null or empty list only logs an error and leaves the popup unchanged.
        if (saveGameInfos != null && saveGameInfos.Length > 0)
        {
           
            this.saveGameInfos = saveGameInfos;
            this.deleteSavesOnUseCurrent = deleteSavesOnUseCurrent;
            currSaveIndex = 0;

            // Debug builds append the social account name to the body text already shown.
            if (!string.IsNullOrEmpty(socialAcctName) && gtApplication.IsDebugBuild())
            {
                bodyText.text += " Social Account: " + socialAcctName;
            }

            string useSavedButtonText;
            string useSavedTitleText;
            string useSavedBodyText;

            string useCurrentButtonText;
            string useCurrentTitleText;
            string useCurrentBodyText;


            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
            // The texts for both confirm steps are chosen once here and captured by the delegates
            // below, so reopening a confirm step shows the same wording.
            useSavedButtonText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_saved_button"));
            useSavedTitleText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_saved_title"));
            useSavedBodyText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_saved_text"));

            useCurrentButtonText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_current_button"));
            useCurrentTitleText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_current_title"));
            useCurrentBodyText = listManager.GetRandomItem(gtHelpers.Hash("popup_text:save_game_popup_current_text"));


            // Different text variables for different button pushes. 
            OnButton1 = delegate {
                SetConfirm(UseSavedGame, useSavedButtonText, useSavedTitleText, useSavedBodyText, true);
            }; 

            OnButton2 = delegate {
                SetConfirm(SaveAndClose, useCurrentButtonText, useCurrentTitleText, useCurrentBodyText, false);
            }; 

            this.OnUseSaved = OnUseSaved;
            this.OnUseCurrent = OnUseCurrent;

            ShowCurrentSave();
            // The cancel button becomes a Next Save button only when there is more than one save;
            // with a single save it is left as it was.
            if (saveGameInfos.Length > 1)
            {
                cancelButtonText.text = "Next Save";
                cancelButton.gameObject.SetActive(true);
            }
        }
        else
        {
            gtLogger.LogError("Can't display found save popup. No saves in list!");
        }
    }

    /// <summary>
    /// Generic message mode hides the character info and shows the cancel button. saveGameInfos is
    /// not touched, so cancel closes the popup unless the save-list Init ran earlier.
    /// </summary>
    public void Init(string titleText, string bodyText, string button1Text, string button2Text, SaveFoundButtonCallback OnButton1, SaveFoundButtonCallback OnButton2)
    {
        characterInfo.SetActive(false);
        cancelButton.gameObject.SetActive(true);

        this.titleText.text = titleText;
        this.bodyText.text = bodyText;
        this.button1Text.text = button1Text;
        this.button2Text.text = button2Text;

        this.OnButton1 = OnButton1;
        this.OnButton2 = OnButton2;
    }

	public void Update()
	{
        if (isLoading)
        {
            timeLoading += UnityEngine.Time.deltaTime;
            // With loadWaitTime 30, the overlay hides on the first frame after more than 30
            // seconds of accumulated frame time.
            if (timeLoading > loadWaitTime)
            {
                EndLoading();
            }
        }
	}

    public void OnClickCancel()
    {
        // With saves set, cancel shows the next save; otherwise it closes the popup. AndroidClose
        // goes through the same path.
        if (saveGameInfos != null)
        {
            ShowNextSave();
        }
        else
        {
            OnCloseButton();
        }
    }

    private void ShowNextSave()
    {
        // Wraps around: with three saves, index 0 goes to 1, 1 goes to 2, and 2 goes back to 0.
        if (currSaveIndex < (saveGameInfos.Length - 1))
        {
            currSaveIndex++;
        }
        else if (currSaveIndex == (saveGameInfos.Length - 1))
        {
            currSaveIndex = 0;
        }

        ShowCurrentSave();
    }

    private void ShowCurrentSave()
    {
        gtSaveGameInfo curSaveInfo = CurrentlyDisplayedSave;

        if (curSaveInfo != null)
        {
            // if the strings aren't set, just use the numbers
            if (string.IsNullOrEmpty(curSaveInfo.hardCurrencyString) || string.IsNullOrEmpty(curSaveInfo.softCurrencyString) || string.IsNullOrEmpty(curSaveInfo.levelString))
            {
                levelText.text = curSaveInfo.charSummary.Level.ToString();
                gemsText.text = curSaveInfo.charSummary.HardCurrency.ToString();
                cashText.text = curSaveInfo.charSummary.SoftCurrency.ToString();
            }
            else
            {
                levelText.text = curSaveInfo.levelString;
                gemsText.text = curSaveInfo.hardCurrencyString;
                cashText.text = curSaveInfo.softCurrencyString;

            }
            characterPreview.PlaceFriendCharacter(curSaveInfo.charSummary);
        }
        else
        {
            gtLogger.LogError("Save", "curSaveInfo was null when we went to display a current save popup!!");
        }
    }

    private void UseSavedGame()
    {
        if (CurrentlyDisplayedSave != null)
        {
            // The overlay uses a 30 second wait. OnLoaded hides it only on failure, so after a
            // successful load it stays up until that wait ends.
            StartLoading("Downloading save data from server...", 30);

            gtCrittercism.LeaveBreadcrumb("Loading Server save on users request");
            gtCrittercism.BeginTransaction("ServerLoad");

            gtGameManager.Instance.GetGtComponent<gtSaveGameManager>().LoadSaveDataFromServer(CurrentlyDisplayedSave, OnLoaded, saveGameInfos);
        }

        // OnUseSaved runs once the load request call returns, whether or not OnLoaded has fired.
        // It also runs when no save is displayed.
        if (OnUseSaved != null)
        {
            OnUseSaved();
        }
    }

    private void OnLoaded(bool success, string failureLoadingStatusText = null)
    {
        if (success)
        {
            gtLogger.LogSuccess("save", "Loaded server save data successfully (save found popup)");
        }
        else
        {
            // On failure, a simple popup built from list text reports the problem, and the overlay
            // is dismissed.
            ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();

            // generate text for popup
            string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:server_load_fail_title"));
            string text = listManager.GetRandomItem(gtHelpers.Hash("popup_text:server_load_fail"));
            GameManager.Instance.GetGtComponent<PopupManager>().PopupSimple(title, text, "OK");
            EndLoading();

            gtLogger.LogError("save", "Failed to load server save data! (save found popup)");
        }
    }

    private void SaveAndClose()
    {
        SaveGameManager saveGameManager = GameManager.Instance.GetGtComponent<SaveGameManager>();
        if (saveGameManager)
        {
            // The local game is saved first. If deleteSavesOnUseCurrent was set in Init, every
            // listed server save is then deleted.
            saveGameManager.TriggerSave(true);
            if (deleteSavesOnUseCurrent && saveGameInfos != null)
            {
                foreach (gtSaveGameInfo saveGame in saveGameInfos)
                {
                    saveGameManager.DeleteSaveDataFromServer(saveGame);
                }
            }
        }

        // The caller's callback runs before the popup closes.
        if (OnUseCurrent != null)
        {
            OnUseCurrent();
        }

        OnCloseButton();
    }

}
