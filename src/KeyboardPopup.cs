/*
 * Shows an on-screen text entry for a named variable and, on submit, checks and stores the typed
 * text. Init sets the character limit and extra symbol by variable name, seeds the text and
 * header, and subscribes to the keyboard's select and submit events. Both the submit event and the
 * submit button end in OnSubmitButton. Empty, whitespace-only or profane input closes this popup
 * and shows a simple message whose OK reopens a new keyboard popup with the text and header given
 * to Init. Accepted input goes into the variable table, the friend record is saved, chat windows
 * refresh and the popup closes.
 */
using pellaNo;
using pellaNo.GameSystems;
using pellaNo.Manager;
using pellaNo.Objects;
using pellaNo.UI;
using System;
using UnityEngine;

/// <summary>
/// Handles initialization of the keyboard popup
/// </summary>
public class KeyboardPopup: Popup
{
    [SerializeField]
    private GameObject socialSymbol;

    [SerializeField]
	private GameObject instructionalText;

    [SerializeField]
	private gtUIText headerText;

    [SerializeField]
	private KeyboardText keyboardText;

	/// <summary>
	/// Kept so both the save step and ReopenKeyboardPopup know which variable this entry is for.
	/// </summary>
	private string variableName;

	/// <summary>
	/// Holds the Init text, not the edited text, so a reopened popup starts from the same default.
	/// </summary>
	private string originalText = String.Empty;
    private string headerString = String.Empty;

    /// <summary>
    /// Initializes keyboard text element and pops the screen up
    /// </summary>
    /// <param name="variableName">is the name of the variable to save into (ex player_name)</param>
    /// <param name="inputString">is the default value to display in the keyboard</param>
    public void Init(string variableName, string inputString, string headerString = "")
    {
        this.variableName = variableName;
        instructionalText.SetActive(false);
        // Other variable names keep the keyboard's existing limit and leave the symbol hidden.
        if (variableName == "player_name")
        {
            keyboardText.CharacterLimit = 17;
        }
        else if (variableName == "player_username")
        {
            // One less than the name limit, because the stored value gains an "@" on submit: 16
            // typed characters become 17 stored.
            keyboardText.CharacterLimit = 16;
            socialSymbol.SetActive(true);
        }
        // Null or empty input leaves the keyboard text as it was and originalText empty.
        if (!string.IsNullOrEmpty(inputString))
        {
            keyboardText.Text = inputString;
            originalText = inputString;
        }
        if (!string.IsNullOrEmpty(headerString))
        {
            headerText.text = headerString;
            this.headerString = headerString;
        }
		keyboardText.OnKeyboardSelected += HandleOnKeyboardSelected;
		keyboardText.OnKeyboardSubmitted += HandleOnKeyboardSubmitted;
    }

    /// <summary>
    /// This handler gets called when the user pressed the submit button
    /// </summary>
    public void OnSubmitButton()
    {
        // Ignores submits unless the animator is in "open_idle", so nothing is saved during the
        // open or close animation.
        if(!IsOpened())
	    {
            return;
	    }
		// Unsubscribing first means later submit or select events from the keyboard no longer
		// reach this popup.
		keyboardText.OnKeyboardSubmitted -= HandleOnKeyboardSubmitted;
		keyboardText.OnKeyboardSelected -= HandleOnKeyboardSelected;
		if(keyboardText.IsKeyboardActive())
        {
			keyboardText.CloseKeyboard();
        }
	    PopupManager popupManager = GameManager.Instance.GetGtComponent<PopupManager>();
	    ListManager listManager = GameManager.Instance.GetGtComponent<ListManager>();
		// Whitespace counts as empty: "   " trims to length 0 and is rejected.
		if (string.IsNullOrEmpty(keyboardText.Text) || keyboardText.Text.Trim().Length <= 0)
        {
	        // The popup closes before the message appears, and the message's OK builds a new
	        // keyboard popup, so the rejected text is dropped.
	        OnCloseButton();
			string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:name_too_short_title"));
	        string body = listManager.GetRandomItem(gtHelpers.Hash("popup_text:name_too_short"));
	        popupManager.PopupSimple(title, body, "ok", ReopenKeyboardPopup);
			return;
	    }
		bool doPopup = gtScriptableObject<gtStringManager>.Instance.DoesStringContainProfanity(keyboardText.Text);
		if (doPopup)
		{
			OnCloseButton();
			string title = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity_title"));
			string body = listManager.GetRandomItem(gtHelpers.Hash("popup_text:profanity"));
			popupManager.PopupSimple(title, body, "ok", ReopenKeyboardPopup);
			return;
		}
        // With no variable name nothing is stored, but chat windows still refresh and the popup
        // still closes.
        if (!string.IsNullOrEmpty(variableName))
        {
            gtVariableTable variableTable = GameManager.Instance.GetGtComponent<gtVariableTable>();
			Player player = GameManager.Instance.GetGtComponent<Player>();
            if (variableName == "player_name")
			{
			    variableTable.SetString(variableName, keyboardText.Text);
			    // The username mirrors the name only until one starting with "@" has been set.
			    if (variableTable.GetString("player_username")[0] != '@')
			    {
			        variableTable.SetString("player_username", keyboardText.Text);
			    }
			    variableTable.SetValue("player_name_set", 1);
                player.SaveFriendRecord();
            }
			else if (variableName == "player_username")
			{
                variableTable.SetString(variableName, "@" + keyboardText.Text);
                variableTable.SetValue("player_username_set", 1);
				player.SaveFriendRecord();
			}

        }
        GameManager.Instance.GetGtComponent<QuestManager>().RefreshAllChatWindows();
	    OnCloseButton();
    }

    private void HandleOnKeyboardSelected(bool isSelected)
    {
        // Deselecting with text present leaves the hint as it is, and only an empty field shows it
        // again.
        if (!isSelected && string.IsNullOrEmpty(keyboardText.Text))
        {
            instructionalText.SetActive(true);
        }
        else if(isSelected)
        {
            instructionalText.SetActive(false);
        }
    }

    private void HandleOnKeyboardSubmitted(string text)
    {
        OnSubmitButton();
    }

    private void ReopenKeyboardPopup(SimplePopup popup)
    {
        PopupManager p = GameManager.Instance.GetGtComponent<PopupManager>();
        p.PopupKeyboard(variableName, originalText, headerString);
    }

}
