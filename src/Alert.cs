/*
 * Configures and runs a two-button alert dialog. Callers fill in the title, body, optional
 * top-left icon, button labels and callbacks, and can give the positive button a gem cost. Each
 * button press closes the popup through HandleButtonClicked and then passes this alert to the
 * stored callback. When a cost is set, the positive press closes the popup and then asks
 * GameManager whether the player can pay. It opens either a not-enough-currency popup or a
 * spend-gems popup that receives the positive callback. The Android back action follows the
 * negative path.
 */
using UnityEngine;

public class Alert : Popup
{
    #region Fields
    [SerializeField]
    private pellaNo.UI.gtUIText title;

    [SerializeField]
    private pellaNo.UI.gtUIText text;

    [SerializeField]
    private pellaNo.UI.gtUIText positiveButtonText;

    [SerializeField]
    private pellaNo.UI.gtUIText positiveButtonTextAlt;

    [SerializeField]
    private pellaNo.UI.gtUIText negativeButtonText;

    [SerializeField]
    private pellaNo.UI.gtUIText negativeButtonTextAlt;

    [SerializeField]
    private pellaNo.UI.gtImage topLeftIcon;

    [SerializeField]
    private pellaNo.UI.gtUIText posButtonHardCostText;
    
    [SerializeField]
    private GameObject posButtonHardCostObject;

    [SerializeField]
    private pellaNo.UI.gtUIText posButtonHardCostTextAlt;

    [SerializeField]
    private GameObject posButtonHardCostObjectAlt;

    /// <summary>
    /// Stored by SetPositiveButton and SetNegativeButton and left null until then; a null callback
    /// means the press only closes the popup.
    /// </summary>
    private AlertDelegate positiveButtonCallback;
    private AlertDelegate negativeButtonCallback;

    /// <summary>
    /// Zero means the positive button is free; only SetAcceptButtonCost changes it, and only to a
    /// positive value.
    /// </summary>
    private int acceptButtonCost = 0;

    private string additionalData = string.Empty;
    #endregion

    #region Properties
    /// <summary>
    /// Stored and returned unchanged; callbacks get the alert itself, so they can read it there.
    /// </summary>
    public string AdditionalData { get { return additionalData; } set { additionalData = value; } }
    #endregion

    #region Methods
    public void SetTitle(string titleString)
    {
        title.text = titleString;
    }

    public void SetContentString(string contentString)
    {
        text.text = contentString;
    }

    public void SetTopLeftIcon(Sprite sprite)
    {
        if (topLeftIcon != null && sprite != null)
        {
            topLeftIcon.sprite = sprite;
        }
    }

    public void SetPositiveButton(string buttonText, AlertDelegate onClickCallback)
    {
        // The main and alternate labels both get the same text.
        positiveButtonText.text = positiveButtonTextAlt.text = buttonText;
        positiveButtonCallback = onClickCallback;
    }

    public void SetNegativeButton(string buttonText, AlertDelegate onClickCallback)
    {
        negativeButtonText.text = negativeButtonTextAlt.text = buttonText;
        negativeButtonCallback = onClickCallback;
    }

    public void SetAcceptButtonCost(int cost)
    {
        // A cost of zero or less is ignored, so any earlier cost and the visible cost objects stay
        // as they were; a cost of 5 sets both cost texts to "5" and shows both cost objects.
        if (cost > 0)
        {
            acceptButtonCost = cost;
            posButtonHardCostText.SetText(cost.ToString());
            posButtonHardCostObject.SetActive(true);

            posButtonHardCostTextAlt.SetText(cost.ToString());
            posButtonHardCostObjectAlt.SetActive(true);
        }
    }

    public void HandlePositiveButtonPressed()
    {
        if (acceptButtonCost > 0)
        {
            // With a cost, the positive callback is not called here; for a cost of 10 the player
            // either sees the not-enough-currency popup, and the callback never runs, or the
            // spend-gems popup, which is handed the callback.
            HandleButtonClicked((popup) =>
            {
                if (!GameManager.Instance.CheckCost("gems", acceptButtonCost))
                {
                    GameManager.Instance.GetGtComponent<PopupManager>().PopupNotEnoughCurrency("gems", acceptButtonCost, string.Empty, null);
                }
                else
                {
                    GameManager.Instance.GetGtComponent<PopupManager>().PopupSpendGems(acceptButtonCost, positiveButtonCallback, null);
                }
            });
        }
        else
        {
            HandleButtonClicked(positiveButtonCallback); 
        }
    }

    public void HandleNegativeButtonPressed()
    {
        HandleButtonClicked(negativeButtonCallback);
    }

    public override void AndroidClose()
    {
        HandleNegativeButtonPressed();
    }

    private void HandleButtonClicked(AlertDelegate callback)
    {
        // Presses are ignored while IsOpened is false.
        if (!IsOpened())
        {
            return;
        }

        // The popup is closed first, then the callback runs with this alert as its argument.
        OnCloseButton();

        if (callback != null)
        {
            callback(this);
        }
    }

    public delegate void AlertDelegate(Alert popup);
    #endregion
}
