using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using pellaNo.UI;

//// BottomHUD /////////////////////////////////////////////////////////////////////////////////////
/// <summary>
/// Class for the UI bottom HUD component that handles the hub navigation buttons.
/// </summary>
/// 
public class BottomHUD : MonoBehaviour
{
    /// <summary>
    /// Signature shared by the OK/Done callback; HandleOkButtonPressed always invokes it with
    /// false, null, null and an empty screen name.
    /// </summary>
    public delegate void BottomHubButtonPressed(bool awardRewards = false, gtUIScreen.ScreenCallback postShutdown = null, gtUIScreen.ScreenCallback onCancelShutdown = null, string openingScreen = "");

    /// <summary>
    /// The button pressed method when okButton is shown when hubButtons are not
    /// </summary>
    private static BottomHubButtonPressed OnOkButtonPressed = null;


    /// <summary>
    /// Screens that get the pink OK button at Start when no screen has configured it first.
    /// </summary>
    private static readonly HashSet<string> OkButtonUIScreens = new HashSet<string>
    {
        "Customization",
        "Feed"
    };

    [SerializeField] private BottomHUDButton contactsButton;
    [SerializeField] private BottomHUDButton feedButton;
    [SerializeField] private BottomHUDButton customizationButton;
    [SerializeField] private BottomHUDButton selfieButton;
    [SerializeField] private BottomHUDButton giftboxButton;
    [SerializeField] private BottomHUDButton goalsButton;

    [SerializeField] private BottomHudOkButton okButton;
    [SerializeField] private GameObject doneButton;
    [SerializeField] private gtUIText doneButtonText;

    [SerializeField] private GameObject hudButtonContainer = null;
    [SerializeField] private GameObject giftboxSaleTag = null;
    [SerializeField] private GameObject clothesSaleTag = null;
    [SerializeField] private GameObject saveIcon = null;
    [SerializeField] private GameObject serverSaveIcon = null;

    private UIManager uiManagerReference = null;

    /// <summary>
    /// Keys are screen names as used by UIManager, so selection and callout lookups compare
    /// directly against CurrentUIScreenName.
    /// </summary>
    private Dictionary<string, BottomHUDButton> buttonMap = new Dictionary<string, BottomHUDButton>();

    /// <summary>
    /// Cleared by UpdateOkButton; if a screen configures the OK button before Start runs, Start
    /// leaves that setup alone.
    /// </summary>
    bool startOkButton = true;

    /// <summary>
    /// Method shows a callout for the button specified.
    /// </summary>
    /// <param name="buttonID">the button to show the callout for</param>
    public static void ShowButtonCallout(string buttonID)
    {
        // The Contacts callout is suppressed entirely once contacts_callout is 1.
        if (buttonID == "Contacts")
        {
            VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();

            if (gameVars.GetValue("contacts_callout") == 1)
            {
                return;
            }
        }        

        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        // No callout is raised for the screen the player is already on.
        if (uiManager && uiManager.CurrentUIScreenName != buttonID)
        {
            BottomHUD hud = uiManager.GetUIObjectComponent<BottomHUD>();

            if (hud)
            {
                hud.DoShowButtonCallout(buttonID);
            }
            else
            {
                // force the variable to be shown when we click into a different hubs
                VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();

                // With no HUD loaded, the flag is persisted so Awake shows the callout when the
                // HUD next appears.
                gameVars.SetValue(buttonID + "_calloutVisible", 1);
            }
        }
    }

    /// <summary>
    /// Method hides the callout for the button specified.
    /// </summary>
    /// <param name="buttonID">the button to hide the callout for</param>
    public static void HideButtonCallout(string buttonID)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();

        if (uiManager)
        {
            BottomHUD hud = uiManager.GetUIObjectComponent<BottomHUD>();

            if (hud)
            {
                hud.DoHideButtonCallout(buttonID);
            }
        }
    }

    /// <summary>
    /// IsButtonLocked checks to see if a hub button is locked
    /// </summary>
    /// <param name="screenName">The button variable to check</param>
    /// <returns>If the button is locked</returns>
    public static bool IsButtonLocked(string screenName)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        if (uiManager)
        {
            BottomHUD hud = uiManager.GetUIObjectComponent<BottomHUD>();
            if (hud)
            {
                // The indexer throws KeyNotFoundException for a name outside buttonMap while the
                // HUD exists; without a HUD every name reads as unlocked.
                BottomHUDButton button = hud.buttonMap[screenName];
                return button.IsLocked;
            }
        }
        return false;
    }

    /// <summary>
    /// UpdateOkButton updates the callback from UpdateOkButton in UIScreen.cs, this allows 
    /// BottomHud to take control over callbacks dynamically.
    /// </summary>
    /// <param name="isOkButtonVisible">Indicates if OK Button is visible or hidden</param>
    /// <param name="buttonText">Sets the text on the ok button</param>
    /// <param name="cartAmount">Amount to display on cart amount</param>
    /// <param name="costAmount">Amount to display on cost amount</param>
    /// <param name="oldCostAmount">Old Cost Amount for strikethough</param>
    /// <param name="currencyIcon">Icon to display for cost field</param>
    /// <param name="buttonCallback">The button callback to bind</param>
    /// <param name="useBlackButton">Indicates whether or not to use the black Ok/Checkout button</param>
    public static void UpdateOkButton(bool isOkButtonVisible, string buttonText = "OK",
        int cartAmount = 0, int oldCostAmount = 0, int costAmount = 0, Sprite currencyIcon = null, BottomHubButtonPressed buttonCallback = null, 
        bool useBlackButton = false)
    {
        UIManager uiManager = GameManager.Instance.GetGtComponent<UIManager>();
        if (uiManager)
        {
            string currentScreen = uiManager.CurrentUIScreenName;
            bool useBlackOkButton = false;

            // IAP, Options and non-friend-list Contacts always get the black Done button;
            // useBlackButton can only add to that set.
            if (currentScreen == "IAP" ||
                currentScreen == "Options" ||
                useBlackButton)
            {
                useBlackOkButton = true;
            }
            else if (currentScreen == "Contacts")
            {
                ContactsScreen screen = uiManager.CurrentUIScreen as ContactsScreen;

                if (screen != null && screen.CurrentType != ContactsScreen.ScreenType.Normal)
                {
                    useBlackOkButton = true;
                }
            }

            BottomHUD hubHud = uiManager.GetUIObjectComponent<BottomHUD>();   
            if (hubHud && hubHud.okButton && hubHud.doneButton)
            {
                // Both buttons are hidden first so exactly one of them, or neither, ends up shown.
                hubHud.okButton.gameObject.SetActive(false);
                hubHud.doneButton.SetActive(false);

                if (useBlackOkButton)
                {
                    hubHud.doneButton.SetActive(isOkButtonVisible);
                    hubHud.doneButtonText.SetText(buttonText);
                    // The hub buttons and the OK/Done button share the same slot, so one is hidden
                    // whenever the other is shown.
                    hubHud.hudButtonContainer.SetActive(!isOkButtonVisible);
                    OnOkButtonPressed = buttonCallback;
                    hubHud.startOkButton = false;
                }
                else
                {
                    hubHud.okButton.gameObject.SetActive(isOkButtonVisible);
                    hubHud.hudButtonContainer.SetActive(!isOkButtonVisible);
                    // Cart and cost values are only forwarded to the pink button; the black one
                    // shows text alone.
                    hubHud.okButton.Init(buttonText, cartAmount, oldCostAmount, costAmount, currencyIcon);
                    OnOkButtonPressed = buttonCallback;
                    hubHud.startOkButton = false;
                }
            }
        }
    }

    void Awake()
    {
        uiManagerReference = GameManager.Instance.GetGtComponent<UIManager>();

        buttonMap["Contacts"] = contactsButton;
        buttonMap["Feed"] = feedButton;
        buttonMap["Customization"] = customizationButton;
        buttonMap["Selfie"] = selfieButton;
        // The goals button is keyed by "Quest" and the giftbox by "Gacha", the screen names they
        // open.
        buttonMap["Quest"] = goalsButton;
        buttonMap["Gacha"] = giftboxButton;

        foreach (KeyValuePair<string, BottomHUDButton> kvp in buttonMap)
        {
            string screenName = kvp.Key;

            // the giftbox button sets its own callback
            if (screenName != "Gacha")
            {
                // screenName is a fresh local per iteration, so each lambda captures its own key.
                kvp.Value.OnButtonPressed = () => HandleScreenButtonPressed(screenName);
            }
            kvp.Value.ScreenName = screenName;

            // Restores callouts persisted in the VariableTable.
            if (kvp.Value.IsCalloutVisible())
            {
                kvp.Value.ShowCallout();
            }
        }

    }

    void Start()
    {
        if (uiManagerReference)
        {
            // make sure starting screen is selected
            HandleUIScreenChanged(uiManagerReference.CurrentUIScreenName);
            uiManagerReference.OnUIScreenChanged += HandleUIScreenChanged;
            // set ok button visibility
            if (startOkButton)
            {
                // Uses the default pink button, which becomes black if the current screen is IAP,
                // Options or non-friend-list Contacts.
                UpdateOkButton(OkButtonUIScreens.Contains(uiManagerReference.CurrentUIScreenName));
            }
        }

    }

    void OnDestroy()
    {
        if(uiManagerReference)
        {
            uiManagerReference.OnUIScreenChanged -= HandleUIScreenChanged;
        }
    }

    /// <summary>
    /// Polled every frame, so sale tags follow SaleManager without any event.
    /// </summary>
    void Update()
    {
        SaleManager sm = GameManager.Instance.GetGtComponent<SaleManager>();
        giftboxSaleTag.SetActive(sm.GetSaleActive("giftbox"));
        clothesSaleTag.SetActive(sm.GetSaleActive("clothing"));
    }

    /// <summary>
    /// method that is called when an Ok button is pressed in BottomHUDOkButton
    /// </summary>
    public void HandleOkButtonPressed()
    {
        if (OnOkButtonPressed != null)
        {
            OnOkButtonPressed(false, null, null, string.Empty);
        }
    }

    private void HandleUIScreenChanged(string uiScreenName)
    {
        foreach (KeyValuePair<string, BottomHUDButton> kvp in buttonMap)
        {
            kvp.Value.SetSelected(kvp.Key == uiScreenName);
        }

        // Arriving at a screen clears its own button's callout.
        DoHideButtonCallout(uiScreenName);
    }

    private void HandleScreenButtonPressed(string screenName)
    {
        if (uiManagerReference.CurrentUIScreenName != screenName)
        {
            // Selected immediately for feedback; HandleUIScreenChanged then reconciles all buttons
            // when the screen actually changes.
            this.buttonMap[screenName].SetSelected(true);

            uiManagerReference.OpenScreen(screenName);
        }
    }

    private void DoShowButtonCallout(string buttonID)
    {
        // Ignores IDs with no hub button, so callers may pass any screen name.
        if (!string.IsNullOrEmpty(buttonID) && this.buttonMap.ContainsKey(buttonID))
        {
            this.buttonMap[buttonID].ShowCallout();
        }
    }

    private void DoHideButtonCallout(string buttonID)
    {
        if (!string.IsNullOrEmpty(buttonID) && this.buttonMap.ContainsKey(buttonID))
        {
            this.buttonMap[buttonID].HideCallout();
        }
    }
}
