/*
 * A one-button popup with a title, a message, an optional top-left icon and a callback that
 * receives the popup. A press is ignored while the popup is opening or after an earlier press.
 * Otherwise the press closes the popup and then runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using pellaNo.UI;

public class SimplePopup : Popup
{
    public delegate void PopupDelegate(SimplePopup popup);

    protected PopupDelegate buttonCallback;

    [SerializeField] private gtUIText title;
    [SerializeField] private gtUIText message;

    [SerializeField] private gtUIText buttonText;
    [SerializeField] private gtUIText buttonTextAlt;
    
    [SerializeField] private gtImage topLeftIcon;

    private bool buttonPressed;

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void SetMessage(string message)
    {
        this.message.text = message;
    }

    public void SetTopLeftIcon(Sprite sprite)
    {
        if (topLeftIcon != null && sprite != null)
        {
            topLeftIcon.sprite = sprite;
        }
    }

    public void SetButtonText(string buttonText)
    {
        // Both button labels are kept in sync.
        this.buttonText.text = buttonTextAlt.text = buttonText;
    }

    public void SetButtonCallback(PopupDelegate onClickCallback)
    {
        buttonCallback = onClickCallback;
    }

    public virtual void HandleButtonPressed()
    {
        // buttonPressed makes the button act at most once per popup instance, including presses
        // that arrive through AndroidClose.
        if (buttonPressed || IsOpening())
        {
            return;
        }

        HandleButtonClicked(buttonCallback);
        buttonPressed = true;
    }

    public override void AndroidClose()
    {
        HandleButtonPressed();
    }

    #region Helpers

    private void HandleButtonClicked(PopupDelegate callback)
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
