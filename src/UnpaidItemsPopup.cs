/*
 * A popup with a title, a message and buttons that each raise one of three events: buy now, remove
 * done and keep looking. A press is ignored unless the popup is opened. Otherwise the popup closes
 * first, and then the event's subscribers receive the popup.
 */
using UnityEngine;
using pellaNo.UI;

public class UnpaidItemsPopup : Popup
{
    public delegate void UnpaidItemsDelegate(UnpaidItemsPopup popup);

    [SerializeField]
    private gtUIText title;
    
    [SerializeField]
    private gtUIText message;
    
    [SerializeField]
    private gtButton sendBackButton;
    
    [SerializeField]
    private gtButton viewButton;

    public event UnpaidItemsDelegate OnBuyNowEvent;
    public event UnpaidItemsDelegate OnRemoveDoneEvent;
    public event UnpaidItemsDelegate OnKeepLookingEvent;

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetMessage(string message)
    {
        this.message.text = message;
    }

    /// <summary>
    /// Null button references are skipped, so a layout that lacks either button can still call
    /// this.
    /// </summary>
    public void SetButtonsVisibility(bool visible)
    {
        if (sendBackButton != null)
        {
            sendBackButton.gameObject.SetActive(visible);
        }
        
        if (viewButton != null)
        {
            viewButton.gameObject.SetActive(visible);
        }
    }

    public void HandleBuyNowButtonPressed()
    {
        HandleButtonPressed(OnBuyNowEvent);
    }

    public void HandleRemoveDoneButtonPressed()
    {
        HandleButtonPressed(OnRemoveDoneEvent);
    }

    public void HandleKeepLookingButtonPressed()
    {
        HandleButtonPressed(OnKeepLookingEvent);
    }

    /// <summary>
    /// Closing through AndroidClose counts as keep looking.
    /// </summary>
    public override void AndroidClose()
    {
        HandleKeepLookingButtonPressed();
    }

    #region Helpers

    private void HandleButtonPressed(UnpaidItemsDelegate callback)
    {
        if (!IsOpened())
        {
            return;
        }

        OnCloseButton();
        if (callback != null)
        {
            callback(this);
        }
    }

    #endregion Helpers
}
