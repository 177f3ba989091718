using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using pellaNo.Manager;
using pellaNo.UI;

/// <summary>
/// Class for a HUD button that can be clicked to navigate to different UI 'sections' or 'screens'.
/// </summary>
public class BottomHUDButton : MonoBehaviour, IPointerClickHandler
{
    public string ScreenName
    {
        get
        {
            return screenName;
        }
        set
        {
            screenName = value;
        }
    }

    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
    }

    #region Inspector Variables
    //graphic that indicates that this is the currently displayed 'screen' button
    [SerializeField]
    private GameObject selectedIndicator = null;

    //graphics that need to be retinted when the selected state changes
    [SerializeField]
    private Graphic[] selectionTintGraphics = null;

    [SerializeField]
    protected GameObject callout = null;

    [SerializeField]
    protected gtImage icon = null;
    #endregion

    #region Private Variables
    private string screenName = string.Empty;
    #endregion

    //rendering tint color for selected buttons
    [SerializeField]
    private Color selectedTintColour = new Color(0.93333334f, 0.13333333f, 0.4f);

    //used for unlocking away screens
    [SerializeField]
    private string lockVariableName = string.Empty;

    /// <summary>
    /// Method called when the button is clicked.
    /// </summary>
    /// <param name="eventData"></param>
    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        AudioManager audioManager = GameManager.Instance.GetGtComponent<AudioManager>();

        // Locked buttons neither play the click sound nor run the callback.
        if (!isLocked && audioManager != null)
        {
            audioManager.PlaySoundById("click_02", true);
        }

        if (!isLocked && OnButtonPressed != null)
        {
            OnButtonPressed();

        }
    }

    /// <summary>
    /// Method called from the button container to set the selected state of this button ('screen')
    /// </summary>
    /// <param name="isSelected">Whether this button ('screen') is to be selected or not</param>
    public void SetSelected(bool isSelected)
    {
        selectedIndicator.SetActive(isSelected);

        // Deselected buttons go back to white.
        Color tintColour = isSelected ? selectedTintColour : Color.white;

        for (int i = 0; i < selectionTintGraphics.Length; ++i)
        {
            selectionTintGraphics[i].color = tintColour;
        }
    }

    /// <summary>
    /// Displays the callout for this button. Used to draw the players attention to something new.
    /// </summary>
    public virtual void ShowCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        // The flag is persisted even while locked, so SetLockedState shows the callout once the
        // button unlocks.
        if (!callout.activeSelf)
        {
            if(!isLocked)
            {
                callout.SetActive(true);
            }
            
            VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();
            gameVars.SetValue(ScreenName + "_calloutVisible", 1);
        }
    }

    /// <summary>
    /// Hides the callout on this button.
    /// </summary>
    public virtual void HideCallout()
    {
        if (!callout)
        {
            gtLogger.LogWarning("game", "No callout object defined for this button!");
            return;
        }

        // The flag is only cleared when the callout was active, so a hidden-but-flagged callout
        // keeps its saved state.
        if (callout.activeSelf)
        {
            callout.SetActive(false);

            VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();
            gameVars.SetValue(ScreenName + "_calloutVisible", 0);
        }
    }

    public virtual bool IsCalloutVisible()
    {
        VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();
        return gameVars.GetValue(ScreenName + "_calloutVisible") == 1;
    }

    protected virtual void Awake()
    {
        VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();
        // A missing or empty lock variable presumably reads as 0, leaving the button locked until
        // it becomes 1.
        if (gameVars.GetValue(lockVariableName) == 0)
        {
            SetLockedState(true);
        }
    }

    protected virtual void Update()
    {
        VariableTable gameVars = GameManager.Instance.GetGtComponent<VariableTable>();
        // Unlocking happens by polling; on unlock the callout is forced on to announce the new
        // screen.
        if (isLocked && gameVars.GetValue(lockVariableName) == 1)
        {
            SetLockedState(false);
            ShowCallout();
        }
    }

    protected virtual void SetLockedState(bool isLocked)
    {
        this.isLocked = isLocked;
        if (icon && icon.gameObject)
        {
            icon.gameObject.SetActive(!isLocked);
        }

        if (callout == null)
        {
            return;
        }
        if (isLocked)
        {
            callout.SetActive(false);
        }
        else
        {
            // On unlock, the callout follows the persisted flag rather than its previous active
            // state.
            callout.SetActive(IsCalloutVisible());
        }
    }

    protected bool isLocked = false;

    public System.Action OnButtonPressed;
}
